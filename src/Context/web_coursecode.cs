/*
 * Row class for one course code, holding its course and chapter ids, the code string, when it was
 * created and used, by whom, and a used flag.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_coursecode
    {
        public int Id { get; set; }
        public int CourseId { get; set; }
        public string Code { get; set; }
        public System.DateTime CreatTime { get; set; }
        /// <summary>
        /// UseTime is nullable while IsUsed is an int, so the two record the same event
        /// independently, and writers have to update both together.
        /// </summary>
        public Nullable<System.DateTime> UseTime { get; set; }
        public int IsUsed { get; set; }
        /// <summary>
        /// UserId and ChapterId are not nullable, so an unused code or a code for a whole course
        /// stores 0 in them rather than null.
        /// </summary>
        public int UserId { get; set; }
        public int ChapterId { get; set; }
    }
}
