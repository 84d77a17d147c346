/*
 * Holds one file job within an order: file paths, page range and copies, paper options, job state,
 * price, money and page counts.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class y_orderinfo
    {
        public int Id { get; set; }
        public int OrderId { get; set; }
        public string OrderInfoNo { get; set; }
        public string FileType { get; set; }
        public string FilePath { get; set; }
        public string PdfFilePath { get; set; }
        public System.DateTime UploadTime { get; set; }
        /// <summary>
        /// The start and end page, copies, Pages and AllPage are stored separately. None is derived
        /// from the others or checked against them.
        /// </summary>
        public int PrintStartPage { get; set; }
        public int PrintEndPage { get; set; }
        public int PrintCopies { get; set; }
        public string PagerType { get; set; }
        public string PagerColor { get; set; }
        public string PagerDuplex { get; set; }
        public string PagerDirection { get; set; }
        public int PagerMulti { get; set; }
        public int JobFlag { get; set; }
        public int BackPages { get; set; }
        public System.DateTime JobCreatTime { get; set; }
        /// <summary>
        /// Price and Money are ints, with no rule here tying Money to Price and Pages.
        /// </summary>
        public int Price { get; set; }
        public int Money { get; set; }
        public int Pages { get; set; }
        public string FileName { get; set; }
        public string JobNo { get; set; }
        public int AllPage { get; set; }
        /// <summary>
        /// A separate string kept beside PdfFilePath.
        /// </summary>
        public string AdPdfFilePath { get; set; }
    }
}
