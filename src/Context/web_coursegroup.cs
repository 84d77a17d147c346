namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    /// <summary>
    /// Group of courses that web_course points to through GroupId.
    /// </summary>
    public class web_coursegroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string AllName { get; set; }
        public string Logo { get; set; }
        public string Image { get; set; }
        public int Sort { get; set; }
    }
}
