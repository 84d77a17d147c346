/*
 * Row class for a feature entry with a parent id, names, images and a sort position.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_feat_d
    {
        public int id { get; set; }
        /// <summary>
        /// It has the same members as web_feat_e, but the two map to separate tables.
        /// </summary>
        public int fatherId { get; set; }
        public string name { get; set; }
        public string logo { get; set; }
        public string banner { get; set; }
        public int sort { get; set; }
    }
}
