/*
 * Holds one coupon owned by a user, with issue and validity dates, usage flags and grouping ids,
 * and no logic of its own.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
 
namespace SharePint.Context
{
    public class web_usercoupon
    {
        public int Id { get; set; }
        public int UerId { get; set; }
        public int CouponId { get; set; }
        public System.DateTime GetTime { get; set; }
        /// <summary>
        /// ValidTime and ValidDay are stored side by side. Nothing here derives one from the other
        /// or checks expiry.
        /// </summary>
        public System.DateTime ValidTime { get; set; }
        public int IsRelation { get; set; }
        /// <summary>
        /// An int rather than a bool, so any value fits, and no rule here limits it.
        /// </summary>
        public int IsUsed { get; set; }
        public int PrintSum { get; set; }
        public string Instroduce { get; set; }
        public int GroupId { get; set; }
        public int PrivilegeId { get; set; }
        public int IsLimit { get; set; }
        public string CouponNo { get; set; }
        public int ValidDay { get; set; }

        public int ActivityId { get; set; }
  
    }
}
