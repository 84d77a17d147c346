/*
 * Row class for one print job order, holding the user, order number, device and job identifiers,
 * page range and print options, page counts, price and money, and payment fields.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class s_printorder
    {
        public int id { get; set; }
        public int userId { get; set; }
        public string orderNo { get; set; }
        public string mac { get; set; }
        public int serverId { get; set; }
        /// <summary>
        /// startPage and endPage are plain ints with no check here, so the range is whatever the
        /// writer stores.
        /// </summary>
        public int startPage { get; set; }
        public int endPage { get; set; }
        public int copies { get; set; }
        public string pageType { get; set; }
        public string colour { get; set; }
        public string duplex { get; set; }
        public string direction { get; set; }
        public int multi { get; set; }
        public int allPages { get; set; }
        /// <summary>
        /// Unlike the decimal amounts of s_order, price and money are ints here, so they hold whole
        /// units only and integer division on them truncates.
        /// </summary>
        public int price { get; set; }
        public int money { get; set; }
        public System.DateTime time { get; set; }
        public int payState { get; set; }
        /// <summary>
        /// payTime cannot be null, so unpaid rows still carry a date, which is DateTime.MinValue if
        /// it was never set.
        /// </summary>
        public System.DateTime payTime { get; set; }
        public string printJobId { get; set; }
        public int backPages { get; set; }
        public int tongdao { get; set; }
    }
}
