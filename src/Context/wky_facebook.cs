/*
 * Stores one feedback entry from a user, with a help type, printer number, description, pictures,
 * contact and a state.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class wky_facebook
    {
        public int Id { get; set; }
        public int HelpType { get; set; }
        public int UserId { get; set; }
        public string PrinterNo { get; set; }
        public string Describe { get; set; }
        /// <summary>
        /// A single string that the class does not split.
        /// </summary>
        public string Pictures { get; set; }
        public string ContactWay { get; set; }
        public System.DateTime AddTime { get; set; }
        public int State { get; set; }
    }
}
