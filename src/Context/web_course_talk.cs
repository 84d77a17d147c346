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
    }
}
