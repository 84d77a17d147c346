/*
 * Plain record for one line of a print order, holding file details, copy count, price and a state,
 * with no behaviour.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web__userprintorderdetial
    {
        public int Id { get; set; }
        public int OrderId { get; set; }
        public string Md5No { get; set; }
        public int WordId { get; set; }
        public string FilesUrl { get; set; }
        public string FilesMd5 { get; set; }
        public string PrinterOrderNo { get; set; }
        /// <summary>
        /// Nullable, so a missing page count stays null rather than zero, unlike PrintSum, which
        /// defaults to 0.
        /// </summary>
        public Nullable<int> PrintPage { get; set; }
        public int PrintSum { get; set; }
        public decimal PrintPrice { get; set; }
        public int PrintState { get; set; }
    }
}
