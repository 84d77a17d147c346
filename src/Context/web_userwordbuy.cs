/*
 * Records one purchase of a word by a user, with buy type, price, a payment flag and times.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_userwordbuy
    {
        public int Id { get; set; }
        public int UerId { get; set; }
        public int WordId { get; set; }
        public int BuyType { get; set; }
        public System.DateTime BugTime { get; set; }
        public int Flag { get; set; }
        /// <summary>
        /// PayTime is nullable while BugTime is not, so an unpaid purchase can leave PayTime null.
        /// </summary>
        public Nullable<System.DateTime> PayTime { get; set; }
        public decimal Price { get; set; }
        public int PressId { get; set; }
        public int FenxiaoId { get; set; }
    }
}
