/*
 * Row class for a coupon type with a type code, name, code string and two counts.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_coupontype
    {
        public int Id { get; set; }
        public int type { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        /// <summary>
        /// validday and pagers are ints, so they hold whole numbers only, and an unset value is 0.
        /// </summary>
        public int validday { get; set; }
        public int pagers { get; set; }
    }
}
