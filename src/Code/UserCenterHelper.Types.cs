/*
 * Declares plain data shapes with public get/set properties and no behaviour. They cover results
 * that carry a State flag with a message, an order number or amounts, and coupon records in two
 * shapes: CouponInfo with camel-cased names and NewCouponInfo with Pascal-cased names. They also
 * cover holders that split coupons into three lists, and recharge cards with their usage records
 * and a paged record list. Many amounts appear twice, as an int and as a string (satisfyMoney and
 * satisfyMoneyY, Balance and BalanceStr), and nothing here keeps the two in step. The list
 * properties in MyCoupons, UserCouponList and RechargeCardRecordPage start as null, not as empty
 * lists.
 */
using System;
using System.Collections.Generic;

namespace SharePint.Code
{
    public class ReceiveCouponResult
    {
        public bool State { get; set; }
        public string Msg { get; set; }
    }

    public class CouponInfo
    {
        public int couponid { get; set; }
        public string useModeName { get; set; }
        public string couponName { get; set; }
        public int satisfyMoney { get; set; }
        public string satisfyMoneyY { get; set; }
        public int reductionMoney { get; set; }
        public string reductionMoneyY { get; set; }
        /// <summary>
        /// Start and end times are kept as strings, not DateTime, so no parsing or range check
        /// happens when they are set.
        /// </summary>
        public string couponTimeStart { get; set; }
        public string couponTimeEnd { get; set; }
        public int useMode { get; set; }
        public int obtainSource { get; set; }
        public string printingidName { get; set; }
        /// <summary>
        /// Starts at 1 rather than the int default of 0, so an instance whose isUsed is never
        /// assigned reads as 1.
        /// </summary>
        public int isUsed { get; set; } = 1;
    }

    public class NewCouponInfo
    {
        public int Id { get; set; }
        public string CouponName { get; set; }
        public string CouponUseCondition { get; set; }
        public string CouponTimeStart { get; set; }
        public string CouponTimeEnd { get; set; }
        public int SatisfyMoney { get; set; }
        public string SatisfyMoneyStr { get; set; }
        public int ReductionMoney { get; set; }
        public string ReductionMoneyStr { get; set; }
        public int PrintingId { get; set; }
        public int UseMode { get; set; }
        public string UseModeStr { get; set; }
        public int UseType { get; set; }
        public int ObtainSource { get; set; }
        public int State { get; set; }
        public string MediaType { get; set; }
        public string PageSize { get; set; }
        public string Color { get; set; }
        public string Duplex { get; set; }
        public int GivePaperCount { get; set; }
        public string Memo { get; set; }
        public int Type { get; set; }
    }

    public class MyCoupons
    {
        public List<NewCouponInfo> CanUseList { get; set; }
        public List<NewCouponInfo> UsedList { get; set; }
        public List<NewCouponInfo> OutTimeList { get; set; }
    }

    public class UserCouponList
    {
        public List<CouponInfo> CouponList { get; set; }
        public List<CouponInfo> CouponUsedList { get; set; }
        public List<CouponInfo> CouponExpiredList { get; set; }
    }

    public class PrintOrderResult
    {
        public bool State { get; set; }
        public string OrderNo { get; set; }
    }

    public class RechargeCard
    {
        public int Id { get; set; }
        public int PrintingId { get; set; }
        public string PrintingName { get; set; }
        public string Name { get; set; }
        public string Memo { get; set; }
        public int Balance { get; set; }
        public string BalanceStr { get; set; }
        public int BuyMoney { get; set; }
        public string BuyMoneyStr { get; set; }
        public int Money { get; set; }
        public string MoneyStr { get; set; }
        public int IsLimit { get; set; }
        public int Valid { get; set; }
        public string StTime { get; set; }
        public string EdTime { get; set; }
        public string CardNumber { get; set; }
        public int Discount { get; set; }
    }

    public class RechargeCardConsumeResult
    {
        public bool State { get; set; }
        public string Msg { get; set; }
        public int Money { get; set; }
        public int WaitMoney { get; set; }
    }

    public class RechargeCardRecord
    {
        public int Id { get; set; }
        public int CardId { get; set; }
        /// <summary>
        /// Holds a whole RechargeCard object beside CardId; nothing here makes RechargeCard.Id
        /// equal CardId, and RechargeCard may be null.
        /// </summary>
        public RechargeCard RechargeCard { get; set; }
        public string CreateTime { get; set; }
        public string OrderNo { get; set; }
        public int PrintingId { get; set; }
        public string PrintingName { get; set; }
        public int PayMoney { get; set; }
        public string PayMoneyStr { get; set; }
        public int CardBalance { get; set; }
        public string CardBalanceStr { get; set; }
    }

    public class RechargeCardRecordPage
    {
        /// <summary>
        /// Count and TotalPages are set apart from List, so Count need not equal List.Count.
        /// </summary>
        public int Count { get; set; }
        public int TotalPages { get; set; }
        public List<RechargeCardRecord> List { get; set; }
    }
}
