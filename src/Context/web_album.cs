/*
 * Row class for an album, with names, two image fields, a class id, a sort position, an add time,
 * and the BelongId, IsShare, CreatId and FromId group also found on web_chapter, web_classtype and
 * web_course.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_album
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public string Image { get; set; }
        public int ClassId { get; set; }
        public string PersonName { get; set; }
        /// <summary>
        /// UserId is nullable, unlike the other ids here, so queries comparing it to an int must
        /// allow for rows where it is null.
        /// </summary>
        public Nullable<int> UserId { get; set; }
        public string Introduce { get; set; }
        public int Sort { get; set; }
        /// <summary>
        /// AddTime is a plain DateTime and reads as DateTime.MinValue until assigned.
        /// </summary>
        public System.DateTime AddTime { get; set; }
        public string ImageA { get; set; }
        public int BelongId { get; set; }
        public int IsShare { get; set; }
        public int CreatId { get; set; }
        public int FromId { get; set; }
    }
}
