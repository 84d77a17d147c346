/*
 * Holds only a shop id alongside its own row id.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;

namespace SharePint.Context
{
    public class web_usersharedshop
    {
        public int Id { get; set; }
        public int ShopId { get; set; }
    }
}
