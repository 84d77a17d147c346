/*
 * Row class for a class type, with names, an image, a sort position, and the BelongId, IsShare,
 * CreatId and FromId group shared with web_album, web_chapter and web_course.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_classtype
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public string Image { get; set; }
        public int Sort { get; set; }
        public int BelongId { get; set; }
        public int IsShare { get; set; }
        public int CreatId { get; set; }
        public int FromId { get; set; }
    }
}
