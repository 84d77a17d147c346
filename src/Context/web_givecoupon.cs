/*
 * Row class for a coupon grant rule, holding the coupon type, an optional recharge id, print and
 * give counts, a validity length, an introduction text and an add time.
 */
namespace SharePint.Context
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class web_givecoupon
    {
        public int Id { get; set; }
        public int CouponType { get; set; }
        /// <summary>
        /// RechargeId is nullable, so a rule can exist without a recharge, and queries comparing it
        /// to an int must allow for null.
        /// </summary>
        public Nullable<int> RechargeId { get; set; }
        public int PrintSum { get; set; }
        public int ValidDay { get; set; }
        public int GiveSum { get; set; }
        public string Instroduce { get; set; }
        public System.DateTime AddTime { get; set; }
    }
}
