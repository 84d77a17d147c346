/*
 * Holds one admin account as plain auto-properties with no logic: identifiers, login name and
 * password, display name, phone, a time stamp, the a_qiyong flag and organisation and press ids.
 */
using System;

namespace SharePint.Context
{
   public class admininfo
    {
       public int a_id { get;set;}
       public string a_atid { get; set; }
       public int a_ciid { get; set; }
       public string a_loginname { get; set; }
       public string a_password { get; set; }
       public DateTime a_time { get; set; }
       public string a_name { get; set; }
       public string a_phone { get; set; }
       public bool a_qiyong { get; set; }
       // organisation and press of the admin (Manager CourseController.9)
       public int GroupId { get; set; }
       public int a_pressid { get; set; }
    }
}
