/*
 * Stores one printer saved by a user, with its number, name, place and coordinates, plus a Sort
 * value.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_userprinters
    {
        public int Id { get; set; }
        public int UerId { get; set; }
        public int Sort { get; set; }
        public string PrinterNo { get; set; }
        public string PrinterName { get; set; }
        /// <summary>
        /// The coordinates are strings, so no numeric range or format is checked here.
        /// </summary>
        public string Lng { get; set; }
        public string Lat { get; set; }
        public string PrintPlaceId { get; set; }
        public string PrintPlaceName { get; set; }
        public string PrintPlaceAddress { get; set; }
    }
}
