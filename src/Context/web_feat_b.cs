/*
 * Row class for a feature entry that points to a parent through fatherId and adds a template,
 * isHave and lookType.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_feat_b
    {
        public int id { get; set; }
        /// <summary>
        /// web_feat_a is the only one of the five feature classes without a fatherId, and none of
        /// them declares a navigation property.
        /// </summary>
        public int fatherId { get; set; }
        public string name { get; set; }
        public string logo { get; set; }
        public string banner { get; set; }
        public int template { get; set; }
        public int isHave { get; set; }
        public int sort { get; set; }
        public int lookType { get; set; }
    }
}
