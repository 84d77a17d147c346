/*
 * Row class with the same members as press_putmoney but mapped to a separate table, so code
 * handling both must write to each set explicitly. A change to one class is not mirrored in the
 * other.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class press_shareputmoney
    {
        public int Id { get; set; }
        public int PressId { get; set; }
        public decimal DoBalance { get; set; }
        public int PutRate { get; set; }
        public decimal Poundage { get; set; }
        public decimal ArrivalBalance { get; set; }
        public int Flag { get; set; }
        public string Introduce { get; set; }
        public System.DateTime AddTime { get; set; }
        /// <summary>
        /// DoTime may be null, whereas AddTime is a plain DateTime that defaults to
        /// DateTime.MinValue when not set.
        /// </summary>
        public Nullable<System.DateTime> DoTime { get; set; }
        public string OrderNo { get; set; }
    }
}
