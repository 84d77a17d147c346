/*
 * Row class for an order header, holding the owner, order number, total money, creation time and
 * payment state.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class s_order
    {
        public int id { get; set; }
        public int userId { get; set; }
        public string orderNo { get; set; }
        public decimal money { get; set; }
        public System.DateTime time { get; set; }
        public int payState { get; set; }
        /// <summary>
        /// payTime is not nullable, so even an unpaid order carries a value, which is
        /// DateTime.MinValue if it was never assigned.
        /// </summary>
        public System.DateTime payTime { get; set; }
    }
}
