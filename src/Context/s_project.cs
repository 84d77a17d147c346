/*
 * Row class for one orderable item, with old and current decimal prices, placement by school,
 * college and profession ids, a file path with its page count, and a view counter.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class s_project
    {
        public int id { get; set; }
        public string name { get; set; }
        public string banner { get; set; }
        /// <summary>
        /// oldPrice and price are independent columns, and nothing here requires one to be lower
        /// than the other.
        /// </summary>
        public decimal oldPrice { get; set; }
        public decimal price { get; set; }
        public string con { get; set; }
        public int type { get; set; }
        public int schoolId { get; set; }
        public int collegeId { get; set; }
        public int professionId { get; set; }
        public int sort { get; set; }
        public string filePath { get; set; }
        public int pages { get; set; }
        public string word { get; set; }
        public int lookNum { get; set; }
    }
}
