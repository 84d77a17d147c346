/*
 * Carries the header of one print order: the user, the chosen printer and place, price figures, a
 * pay flag and print options such as page type, colour, duplex and direction. It only holds these
 * values.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_userprintorder
    {
        public int Id { get; set; }
        public int UerId { get; set; }
        public string PrinterNo { get; set; }
        public string PrinterName { get; set; }
        public string Lng { get; set; }
        public string Lat { get; set; }
        public string PrintPlaceId { get; set; }
        public string PrintPlaceName { get; set; }
        public int CouponId { get; set; }
        /// <summary>
        /// WordPrice and PrintPrice are decimal, while price further down is an int. The class
        /// keeps them apart and computes no total.
        /// </summary>
        public decimal WordPrice { get; set; }
        public decimal PrintPrice { get; set; }
        public int PrintSetting { get; set; }
        public DateTime AddTime { get; set; }
        public string OrderNo { get; set; }
        public int PorP { get; set; }
        public string PrintPlaceAddress { get; set; }
        public int PayFlag { get; set; }
        public int tongdao { get; set; }
        /// <summary>
        /// The print options are free strings, and no set of allowed values is enforced.
        /// </summary>
        public string pageType { get; set; }
        public string colour { get; set; }
        public string duplex { get; set; }
        public string direction { get; set; }
       
        /// <summary>
        /// An int with no range check.
        /// </summary>
        public int multi { get; set; }
        public int price { get; set; }

    }
}
