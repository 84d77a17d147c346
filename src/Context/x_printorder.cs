/*
 * Records one printing done for a print shop, with printer, pages, unit price and total price.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class x_printorder
    {
        public int Id { get; set; }
        public int PrintShopId { get; set; }
        public int FromId { get; set; }
        public int PrinterId { get; set; }
        public string PrinterNo { get; set; }
        public string PrinterName { get; set; }
        public int Pages { get; set; }
        public decimal UnitPrice { get; set; }
        /// <summary>
        /// Stored rather than computed from Pages and UnitPrice, so both must be set together.
        /// </summary>
        public decimal TotalPrice { get; set; }
        public System.DateTime AddTime { get; set; }
        public string OrderNo { get; set; }
        public int Pmid { get; set; }
    }
}
