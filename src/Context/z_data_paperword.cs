/*
 * Stores one submitted contact record with name, phone, school fields, a time and two ids.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class z_data_paperword
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string ZhuanYe { get; set; }
        public string NianJi { get; set; }
        public string XueXiao { get; set; }
        /// <summary>
        /// Non-nullable, so it is DateTime.MinValue if not set.
        /// </summary>
        public System.DateTime Time { get; set; }
        public string OpenId { get; set; }
        public string UnionId { get; set; }
    }
}
