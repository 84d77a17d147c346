/*
 * Join row pairing one GroupId with one ShopId. Nothing in this class prevents the same pair from
 * being stored twice.
 */
namespace SharePint.Context
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_coupongroupshop
    {
        public int Id { get; set; }
        public int GroupId { get; set; }
        public int ShopId { get; set; }
    }
}
