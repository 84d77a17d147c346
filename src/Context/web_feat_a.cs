/*
 * Row class for a top-level feature entry with names, images, sort position, a code string and
 * several int switches.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_feat_a
    {
        public int id { get; set; }
        public string name { get; set; }
        public string logo { get; set; }
        public string banner { get; set; }
        public int sort { get; set; }
        /// <summary>
        /// isHaveSchool, isShowMenu, isShowProfession and isFreeDown are ints, not bools, so their
        /// meaning is set by reading code, and 0 is the unset value.
        /// </summary>
        public int isHaveSchool { get; set; }
        public int isShowMenu { get; set; }
        public int isShowProfession { get; set; }
        public string code { get; set; }
        public int isFreeDown { get; set; }
    }
}
