/*
 * Links one user coupon id to one shop id, with no navigation properties.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_usercouponshop
    {
        public int Id { get; set; }
        public int UserCouponId { get; set; }
        public int ShopId { get; set; }
    }
}
