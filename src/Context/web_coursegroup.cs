/*
 * Row class for a course group, with names, images and a sort position, followed by a second set
 * of package members.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_coursegroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string AllName { get; set; }
        public string Logo { get; set; }
        public string Image { get; set; }
        public int Sort { get; set; }
        // Course-package columns (Manager CourseController.9)
        public string GroupName { get; set; }
        public string Summary { get; set; }
        public string FengMian { get; set; }
        /// <summary>
        /// Price is decimal, and CreateTime is a plain DateTime that reads as DateTime.MinValue
        /// when unset.
        /// </summary>
        public decimal Price { get; set; }
        public int OrganId { get; set; }
        public int PressId { get; set; }
        public int State { get; set; }
        public System.DateTime CreateTime { get; set; }
    }
}
