/*
 * Row class for a course, with title, type, hours, image, decimal price and old price, teacher and
 * course text, a view count, two timestamps, state flags and ownership and sharing ids.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_course
    {
        public int Id { get; set; }
        public string CourseName { get; set; }
        public int CourseType { get; set; }
        public int CourseHour { get; set; }
        public string Image { get; set; }
        /// <summary>
        /// Price and oldPrice are independent decimal columns, and nothing here requires one to be
        /// lower than the other.
        /// </summary>
        public decimal Price { get; set; }
        public string TeacherName { get; set; }
        public string TeacherImage { get; set; }
        public string TeacherInstroduce { get; set; }
        public string CourseInstroduce { get; set; }
        public int LookSum { get; set; }
        public System.DateTime AddTime { get; set; }
        /// <summary>
        /// AddTime and UpdateTime are both non-nullable, so a new row that sets only one still
        /// stores DateTime.MinValue in the other.
        /// </summary>
        public System.DateTime UpdateTime { get; set; }
        public int IsEnd { get; set; }
        public int PayWay { get; set; }
        public int BelongId { get; set; }
        public int IsShare { get; set; }
        public int CreatId { get; set; }
        public int FromId { get; set; }
        public int Sort { get; set; }
        public int Flag { get; set; }
        public string VideoUrl { get; set; }
        /// <summary>
        /// GroupId is a plain int with no navigation property, so the group row is fetched by a
        /// separate query on this id.
        /// </summary>
        public int GroupId { get; set; }
        public decimal oldPrice { get; set; }
    }
}
