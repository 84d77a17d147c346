/*
 * Holds one price rule for a printer and shop: page size, colour and duplex, a base Price, a flag
 * and three page-and-price pairs.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class x_printprice
    {
        public int Id { get; set; }
        public int PrintId { get; set; }
        public string PageSize { get; set; }
        public string PrintColor { get; set; }
        public string Duplex { get; set; }
        public int Price { get; set; }
        public int Flag { get; set; }
        public int PrintShopId { get; set; }
        /// <summary>
        /// PagesA through PriceC are ints. This class does not order the tiers or choose among
        /// them.
        /// </summary>
        public int PagesA { get; set; }
        public int PriceA { get; set; }
        public int PagesB { get; set; }
        public int PriceB { get; set; }
        public int PagesC { get; set; }
        public int PriceC { get; set; }
        
        
    }
}
