/*
 * Plain data holder for one balance change of a user, with no logic of its own. Every value comes
 * from whatever fills the object.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web__userbalance
    {
        public int Id { get; set; }
        public int UerId { get; set; }
        /// <summary>
        /// These amounts are decimal, and the class never checks that EndBalance follows from
        /// StartBalance and DoBalance.
        /// </summary>
        public decimal DoBalance { get; set; }
        public decimal StartBalance { get; set; }
        public decimal EndBalance { get; set; }
        public int BalanceType { get; set; }
        public string Introduce { get; set; }
        public System.DateTime AddTime { get; set; }
    }
}
