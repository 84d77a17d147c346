/*
 * Row class for a class under a subject, holding its display names, images and sort position.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class stu_subject_class
    {
        public int Id { get; set; }
        /// <summary>
        /// All four ancestor ids are stored on the row, and nothing here keeps them in agreement
        /// with the parent rows they name.
        /// </summary>
        public int SchoolId { get; set; }
        public int CollegeId { get; set; }
        public int ProfessionId { get; set; }
        public int SubjectId { get; set; }
        public string Name { get; set; }
        public string AllName { get; set; }
        public string Logo { get; set; }
        public string Image { get; set; }
        public int Sort { get; set; }
    }
}
