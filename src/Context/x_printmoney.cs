/*
 * Records one money entry of a print shop, with order number, amount, note, flag and times.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class x_printmoney
    {
        public int Id { get; set; }
        public int PrintShopId { get; set; }
        public string OrderNo { get; set; }
        public decimal DoBalance { get; set; }
        public string Introduce { get; set; }
        public int Flag { get; set; }
        public System.DateTime AddTime { get; set; }
        /// <summary>
        /// Nullable, while AddTime is not, so this can stay null after the row is created.
        /// </summary>
        public Nullable<System.DateTime> DoTime { get; set; }
    }
}
