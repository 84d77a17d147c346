/*
 * Records one withdrawal with its amount, fee, arriving amount, balances before and after, a flag,
 * a note and an order number.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_userwithdraw
    {
        public int Id { get; set; }
        public int UerId { get; set; }
        public decimal DoBalance { get; set; }
        public decimal Poundage { get; set; }
        /// <summary>
        /// Stored rather than computed from DoBalance and Poundage.
        /// </summary>
        public decimal ArrivalBalance { get; set; }
        public decimal StartBalance { get; set; }
        public decimal EndBalance { get; set; }
        public int Flag { get; set; }
        public string Introduce { get; set; }
        public System.DateTime AddTime { get; set; }
        /// <summary>
        /// Nullable, so it stays null until a time is written, unlike AddTime.
        /// </summary>
        public Nullable<System.DateTime> DoTime { get; set; }
        public string OrderNo { get; set; }
    }
}
