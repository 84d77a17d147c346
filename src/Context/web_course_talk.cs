namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    /// <summary>
    /// Review of a course; ispass controls whether it is approved.
    /// </summary>
    public class web_course_talk
    {
        public int id { get; set; }
        public int courseId { get; set; }
        public int userId { get; set; }
        public int score { get; set; }
        public string appraisal { get; set; }
        public int ispass { get; set; }
        public System.DateTime time { get; set; }
        /// <summary>
        /// The key under the name Manager CourseController.9 reads it by: the same value as id (no column of its own).
        /// </summary>
        [NotMapped]
        public int Id { get { return id; } set { id = value; } }
        // Talk columns of a course-package module (Manager CourseController.9)
        public string Title { get; set; }
        public string FengMian { get; set; }
        public string Summary { get; set; }
        public string SourceFile { get; set; }
        public string SourceFile_All { get; set; }
        public decimal ShowPrice { get; set; }
        public int IsForce { get; set; }
        public int ChapterId { get; set; }
        public int GroupId { get; set; }
        public int State { get; set; }
        public int OrganId { get; set; }
        public System.DateTime CreateTime { get; set; }
    }
}
