/*
 * Holds one order notice for a print shop, with the order number, printer name, page count,
 * amount, time and a flag.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class x_ordertip
    {
        public int Id { get; set; }
        public int PrintShopId { get; set; }
        public string OrderNo { get; set; }
        public string PrinterName { get; set; }
        public int Pages { get; set; }
        public decimal DoBalance { get; set; }
        public System.DateTime AddTime { get; set; }
        public int Flag { get; set; }
    }
}
