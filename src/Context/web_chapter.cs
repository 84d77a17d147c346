/*
 * Row class for one chapter of a course, keyed by CourseId. It holds media URLs, a price and free
 * flag, ownership and sharing ids, and a second group of module members.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_chapter
    {
        public int Id { get; set; }
        public int CourseId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ChapterType, IsFree, IsShare and Flag are ints, not enums or bools, so their meanings
        /// live in the code that reads them, and an unset value is 0.
        /// </summary>
        public int ChapterType { get; set; }
        public int IsFree { get; set; }
        public string VideoUrl { get; set; }
        public string MusicUrl { get; set; }
        public string ImageText { get; set; }
        public System.DateTime AddTime { get; set; }
        public string FileUrl { get; set; }
        /// <summary>
        /// Price is decimal, keeping currency exact. IsFree is stored separately, so nothing here
        /// forces Price to zero for a free chapter.
        /// </summary>
        public decimal Price { get; set; }
        public int BelongId { get; set; }
        public int IsShare { get; set; }
        public int CreatId { get; set; }
        public int FromId { get; set; }
        public int Flag { get; set; }
        public string VideoImage { get; set; }
        public string SeeVideoUrl { get; set; }
        /// <summary>
        /// VideoTime is an int while coursetime is a string, so the two can hold the same duration
        /// in different forms, and nothing here keeps them in step.
        /// </summary>
        public int VideoTime { get; set; }
        public string coursetime { get; set; }
        // Module columns of a course package (Manager CourseController.9)
        public int GroupId { get; set; }
        public int NumId { get; set; }
        public string ModuleName { get; set; }
        public string FengMian { get; set; }
        public string Summary { get; set; }
        public int State { get; set; }
        /// <summary>
        /// CreateTime and AddTime are separate non-nullable DateTime columns. Each reads as
        /// DateTime.MinValue if the writer leaves it unset.
        /// </summary>
        public System.DateTime CreateTime { get; set; }
        public int OrganId { get; set; }
        public int Count { get; set; }
        public string SourceFile { get; set; }
    }
}
