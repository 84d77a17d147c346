/*
 * Row class for one payout record of a press account, keyed by Id and carrying an OrderNo, amounts
 * and timestamps.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class press_putmoney
    {
        public int Id { get; set; }
        public int PressId { get; set; }
        /// <summary>
        /// The three amounts are decimal, which keeps currency values exact in base ten. PutRate is
        /// an int, so it holds only whole numbers.
        /// </summary>
        public decimal DoBalance { get; set; }
        public int PutRate { get; set; }
        public decimal Poundage { get; set; }
        public decimal ArrivalBalance { get; set; }
        public int Flag { get; set; }
        public string Introduce { get; set; }
        public System.DateTime AddTime { get; set; }
        /// <summary>
        /// DoTime may be null, but AddTime is a plain DateTime that holds DateTime.MinValue until
        /// it is assigned.
        /// </summary>
        public Nullable<System.DateTime> DoTime { get; set; }
        public string OrderNo { get; set; }
    }
}
