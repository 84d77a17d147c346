/*
 * Carries one print order from placement through payment and printing: the printer and place, page
 * range, counts, prices, file details, states and print settings.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class wky_order
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string OrderNo { get; set; }
        public string XmOrderNo { get; set; }
        public string PrinterNo { get; set; }
        public string PrinterName { get; set; }
        public string Lng { get; set; }
        public string Lat { get; set; }
        public string PrintPlaceId { get; set; }
        public string PrintPlaceName { get; set; }
        public string PrintPlaceAddress { get; set; }
        public int PrintSum { get; set; }
        /// <summary>
        /// PrintPrice and PrintMoney are both stored decimals. The class never works out a total
        /// from PrintSum or the pages, so whatever writes them must keep them consistent.
        /// </summary>
        public decimal PrintPrice { get; set; }
        public decimal PrintMoney { get; set; }
        public int PrintSetting { get; set; }
        /// <summary>
        /// The page range is two ints, with no check that the start is at most the end.
        /// </summary>
        public int PrintStartPage { get; set; }
        public int PrintEndPage { get; set; }
        public System.DateTime AddTime { get; set; }
        public string FileName { get; set; }
        public string FileUrl { get; set; }
        public Nullable<int> FileType { get; set; }
        public int PayState { get; set; }
        /// <summary>
        /// PayTime and PrintTime are nullable and stay null until a time is written, while PayState
        /// and PrintState default to 0.
        /// </summary>
        public Nullable<System.DateTime> PayTime { get; set; }
        public int PrintState { get; set; }
        public Nullable<System.DateTime> PrintTime { get; set; }
        public string FilesMd5 { get; set; }
        public string Md5No { get; set; }
        /// <summary>
        /// Text rather than a number, unlike PrinterPapers.
        /// </summary>
        public string SuccessPaperCount { get; set; }
        public string TypeFileId { get; set; }
        public int PrintPinYe { get; set; }
        public int PrinterPapers { get; set; }
        /// <summary>
        /// The settings are strings, except Set_Multi, which is an int.
        /// </summary>
        public string Set_PageSize { get; set; }
        public string Set_PrintColor { get; set; }
        public string Set_Duplex { get; set; }
        public string Set_Direction { get; set; }
        public int Set_Multi { get; set; }
    }
}
