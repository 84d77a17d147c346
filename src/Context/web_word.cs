/*
 * Describes one word entry with its classification ids, uploader, price, files, images, counters,
 * flags and text content. All of these are plain settable properties with no methods, so any rule
 * about their values applies wherever the record is read or written.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_word
    {
        public int Id { get; set; }
        public int ClassId { get; set; }
        public int StyleId { get; set; }
        /// <summary>
        /// Nullable, unlike CreatId, so an entry can exist with no user here.
        /// </summary>
        public System.Nullable<int> UserId { get; set; }
        public int Flag { get; set; }
        public string Reject { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public string Image { get; set; }
        public string Music { get; set; }
        /// <summary>
        /// Price and oldPrice are both decimal, and nothing here keeps them in any order.
        /// </summary>
        public decimal Price { get; set; }
        public string Diff { get; set; }
        public string Rarity { get; set; }
        public string Tag { get; set; }
        public string Introduce { get; set; }
        public string FileName { get; set; }
        public string FileUrl { get; set; }
        /// <summary>
        /// LookSum, Views, zanNum and shareNum are separate int counters, and none is derived from
        /// another.
        /// </summary>
        public int LookSum { get; set; }
        public System.DateTime AddTime { get; set; }
        public int Pages { get; set; }
        /// <summary>
        /// Nullable, so an entry outside any album leaves it null rather than 0.
        /// </summary>
        public Nullable<int> AlbumId { get; set; }
        public string Image1 { get; set; }
        public string Image2 { get; set; }
        public int BelongId { get; set; }
        public int IsShare { get; set; }
        public int CreatId { get; set; }
        public int FromId { get; set; }
        public int SchoolId { get; set; }
        public int CollegeId { get; set; }
        public int ProfessionId { get; set; }
        public int SubjectId { get; set; }
        public int SubjectClassId { get; set; }
        public int feat_a { get; set; }
        public int feat_b { get; set; }
        public int feat_c { get; set; }
        public decimal oldPrice { get; set; }
        public int zanNum { get; set; }
        public int shareNum { get; set; }
        public int feat_d { get; set; }
        public int feat_e { get; set; }
        public int downVoucher { get; set; }
        public int payType { get; set; }
        /// <summary>
        /// Text rather than a number, so no arithmetic works on it directly.
        /// </summary>
        public string fileSize { get; set; }
        public int isFreePrint { get; set; }
        // Written by Manager WordController.7 WordSharedNo_Shared (accepting a shared document)
        public string Content { get; set; }
        public int Views { get; set; }
        public string CreatOption { get; set; }
        public System.DateTime CreatTime { get; set; }
        public System.DateTime UpdatTime { get; set; }
        public int IsMsg { get; set; }
        /// <summary>
        /// Images, Image, Image1 and Image2 are all plain strings, and no format is checked.
        /// </summary>
        public string Images { get; set; }
    }
}
