/*
 * Holds one statistics row for a print order. It copies shop, printer, file, price and user
 * details into the row rather than linking to them through navigation properties.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class z_printorderstatistics
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public System.DateTime AddTime { get; set; }
        public int ShopId { get; set; }
        public string ShopName { get; set; }
        public int PrinterId { get; set; }
        public string PrinterName { get; set; }
        public string PrinterMac { get; set; }
        public string FileName { get; set; }
        public int FilePages { get; set; }
        public decimal Price { get; set; }
        public decimal Money { get; set; }
        /// <summary>
        /// Price, Money and TrueMoney are decimal and stored independently, and no relation among
        /// them is computed here.
        /// </summary>
        public decimal TrueMoney { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string OpenId { get; set; }
        public int OrderId { get; set; }
    }
}
