/*
 * Row class for a subject, holding its display names, images and sort position.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class stu_subject
    {
        public int Id { get; set; }
        /// <summary>
        /// Each row stores the full chain of SchoolId, CollegeId and ProfessionId rather than only
        /// its nearest parent, so filtering by any level needs no join.
        /// </summary>
        public int SchoolId { get; set; }
        public int CollegeId { get; set; }
        public int ProfessionId { get; set; }
        public string Name { get; set; }
        public string AllName { get; set; }
        public string Logo { get; set; }
        public string Image { get; set; }
        public int Sort { get; set; }
    }
}
