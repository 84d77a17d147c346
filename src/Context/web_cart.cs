/*
 * Row class for one cart entry, holding UerId, WordId, a Sum count and a word name and image.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_cart
    {
        public int Id { get; set; }
        public int UerId { get; set; }
        public int WordId { get; set; }
        public int Sum { get; set; }
        /// <summary>
        /// WordName and WordImage are stored in the cart row itself rather than loaded through
        /// WordId, so they keep whatever was written.
        /// </summary>
        public string WordName { get; set; }
        public string WordImage { get; set; }
    }
}
