using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    /// <summary>
    /// Scan job for a user on a printer, followed by ScanState.
    /// </summary>
    public class wky_scanfile
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ScanType { get; set; }
        public string PrinterNo { get; set; }
        public string OrderNo { get; set; }
        public string FileName { get; set; }
        public string FilesUrl { get; set; }
        public string MD5 { get; set; }
        public string ScanId { get; set; }
        public int ScanState { get; set; }
        public System.DateTime AddTime { get; set; }
    }
}
