/*
 * Row class for one order line, holding orderId and projectId with a decimal unit price, a copy
 * count and a line amount.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class s_orderinfo
    {
        public int id { get; set; }
        public int orderId { get; set; }
        public int projectId { get; set; }
        public decimal price { get; set; }
        public int copies { get; set; }
        /// <summary>
        /// money is stored, not computed, so nothing in this class keeps it equal to price times
        /// copies.
        /// </summary>
        public decimal money { get; set; }
    }
}
