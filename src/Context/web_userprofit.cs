/*
 * Records one profit change for a user tied to a word, keeping the amount and the balance before
 * and after.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_userprofit
    {
        public int Id { get; set; }
        public int UerId { get; set; }
        public int WordId { get; set; }
        public decimal DoBalance { get; set; }
        /// <summary>
        /// No check here ties EndBalance to StartBalance plus DoBalance.
        /// </summary>
        public decimal StartBalance { get; set; }
        public decimal EndBalance { get; set; }
        public string Introduce { get; set; }
        public System.DateTime AddTime { get; set; }
        public int PressId { get; set; }
    }
}
