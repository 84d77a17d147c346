/*
 * Holds one print order with black and colour page counts, unit prices, a Money total, a status,
 * times and an entrance id.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class y_order
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string OrderNo { get; set; }
        public string PrintNo { get; set; }
        public int CouponId { get; set; }
        public int BlackPrintPages { get; set; }
        public int BlackOfferPages { get; set; }
        public int ColorPrintPages { get; set; }
        /// <summary>
        /// The prices and Money are ints. Money is stored, not computed here from the pages and
        /// prices.
        /// </summary>
        public int BlackPrice { get; set; }
        public int ColorPrice { get; set; }
        public int Money { get; set; }
        public System.DateTime CreatTime { get; set; }
        public int OrderFlag { get; set; }
        public System.DateTime UpdateTime { get; set; }
        public int Entranceid { get; set; }
    }
}
