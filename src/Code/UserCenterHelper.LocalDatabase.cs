/*
 * Reads and updates an account's coupons and recharge cards through a SharePrintEntities data
 * context that each public method creates for itself, so calls share no context. A coupon claim's
 * state is stored in t_user_coupon.isUsed. ReceiveCoupon inserts a pending claim, PrintOrder locks
 * a pending claim and creates an unpaid print order for it, and MyCouponList and MyCoupons group
 * claims by state for display. Recharge cards are filtered against an order amount and machine
 * code, charged through RechargeCardHelper.ConsumeCard, and their spending records are paged.
 * Amounts are stored as integers in hundredths and shown as two-decimal strings, so 1250 becomes
 * "12.50".
 */
using Com.Alipay;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using SharePrint.Models;
using SharePrint.Common;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// Claims a coupon for an account. It returns false with a reason in msg when the coupon is
        /// missing, disabled (couponState 0), past couponTimeEnd or fully claimed. Otherwise it
        /// inserts a pending t_user_coupon row and returns true with msg empty.
        /// </summary>
        public static bool ReceiveCoupon(int accountid, int couponid, out string msg)
        {
            msg = "";
            SharePrintEntities _sharePrintEntities = new SharePrintEntities();
            // A coupon with couponState 0 is handled the same as an unknown id, so both give the
            // same message.
            var coupon = _sharePrintEntities.t_coupon.Where(n => n.id == couponid && n.couponState != 0).FirstOrDefault();
            if (coupon == null)
            {
                msg = "优惠券不存在或者不可用";
                return false;
            }
            // Only the end time is checked here, so a coupon whose couponTimeStart is still ahead
            // can be claimed; PrintOrder refuses it until that start time.
            if (coupon.couponTimeEnd < DateTime.Now)
            {
                msg = "已经超过可领取时间";
                return false;
            }

            //获取已领取优惠券数量
            int count = _sharePrintEntities.t_user_coupon.Where(n => n.couponId == couponid).Count();
            // The count covers every claim of this coupon in any state, so used and expired claims
            // still use up the total. With couponTotalCount 100 and 100 rows already present, 100
            // <= 100 rejects the claim.
            if (coupon.couponTotalCount <= count)
            {
                msg = "优惠券已领取完";
                return false;
            }
            t_user_coupon userCoupon = new t_user_coupon();
            userCoupon.accountId = accountid;
            userCoupon.couponId = couponid;
            userCoupon.isUsed = (int)UserCouponState.待使用;
            userCoupon.obtainTime = DateTime.Now;
            // The commission rate is copied onto the claim when it is made, so each claim keeps
            // the rate that applied at that moment.
            userCoupon.commissionRate = coupon.commissionRate;
            _sharePrintEntities.t_user_coupon.Add(userCoupon);
            _sharePrintEntities.SaveChanges();
            return true;
        }

        /// <summary>
        /// 领取优惠券
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="CouponId"></param>
        /// <returns></returns>
        public static ReceiveCouponResult ReceiveCoupon(int accountid, int couponid)
        {
            // Wraps the out-parameter overload in a result object: State carries its return value
            // and Msg its message, which is empty on success.
            ReceiveCouponResult result = new ReceiveCouponResult();
            string msg;
            result.State = UserCenterHelper.ReceiveCoupon(accountid, couponid, out msg);
            result.Msg = msg;
            return result;
        }

        /// <summary>
        /// 我的优惠券
        /// </summary>
        /// <param name="AccountId"></param>
        /// <returns></returns>
        public static UserCouponList MyCouponList(int accountId)
        {
            // Builds three lists for the account from a join of t_user_coupon and t_coupon:
            // pending, used and expired claims. Each is sorted by end date (newest first), then
            // obtainSource ascending, then coupon id (newest first).
            using (SharePrintEntities DB = new SharePrintEntities())
            {
                // The pending query is only composed here. It runs at list.ToList() below, still
                // inside the using block, because the context is disposed when the block ends.
                IEnumerable<CouponInfo> list = from userCoupon in DB.t_user_coupon
                                               join coupon in DB.t_coupon on userCoupon.couponId equals coupon.id
                                               orderby coupon.couponTimeEnd descending, coupon.obtainSource, coupon.id descending
                                               where userCoupon.accountId == accountId && userCoupon.isUsed == (int)UserCouponState.待使用
                                               select new { coupon, commissionRate = userCoupon.commissionRate } into f
                                               select new CouponInfo
                                               {
                                                   // A non-positive threshold shows as 1 and "1.00"
                                                   // instead of its stored value, while 2500 shows as
                                                   // 2500 and "25.00". useModeName is "机器可用" only for
                                                   // the 打印 mode and "通用" for any other mode.
                                                   // printingidName is empty for 通用 coupons and
                                                   // otherwise comes from the coupon's t_printing.
                                                   // isUsed here is a display flag, not the stored
                                                   // state: 1 in this pending list and 0 in the other
                                                   // two lists.
                                                   couponid = f.coupon.id,
                                                   couponName = f.coupon.couponName,
                                                   satisfyMoney = (f.coupon.satisfyMoney <= 0) ? 1 : f.coupon.satisfyMoney,
                                                   satisfyMoneyY = ((f.coupon.satisfyMoney <= 0) ? 1.0 : ((double)f.coupon.satisfyMoney / 100.0)).ToString("F2"),
                                                   reductionMoney = f.coupon.reductionMoney,
                                                   reductionMoneyY = ((double)f.coupon.reductionMoney / 100.0).ToString("F2"),
                                                   couponTimeStart = f.coupon.couponTimeStart.ToString("yyyy-MM-dd"),
                                                   couponTimeEnd = f.coupon.couponTimeEnd.ToString("yyyy-MM-dd"),
                                                   useMode = f.coupon.useMode,
                                                   useModeName = ((f.coupon.useMode == (int)CouponUseMode.打印) ? "机器可用" : "通用"),
                                                   obtainSource = f.coupon.obtainSource,
                                                   isUsed = 1,
                                                   printingidName = ((f.coupon.useMode == (int)CouponUseMode.通用) ? "" : f.coupon.t_printing.name)
                                               };
                IEnumerable<CouponInfo> list2 = from coupon in DB.t_coupon
                                                join userCoupon in DB.t_user_coupon on coupon.id equals userCoupon.couponId
                                                orderby coupon.couponTimeEnd descending, coupon.obtainSource, coupon.id descending
                                                where userCoupon.accountId == accountId && userCoupon.isUsed == (int)UserCouponState.已过期
                                                select new { coupon, commissionRate = userCoupon.commissionRate } into f
                                                select new CouponInfo
                                                {
                                                    // Same projection as the pending query, but for
                                                    // claims in the 已过期 state. It also runs only at its
                                                    // ToList() call below.
                                                    couponid = f.coupon.id,
                                                    couponName = f.coupon.couponName,
                                                    satisfyMoney = (f.coupon.satisfyMoney <= 0) ? 1 : f.coupon.satisfyMoney,
                                                    satisfyMoneyY = ((f.coupon.satisfyMoney <= 0) ? 1.0 : ((double)f.coupon.satisfyMoney / 100.0)).ToString("F2"),
                                                    reductionMoney = f.coupon.reductionMoney,
                                                    reductionMoneyY = ((double)f.coupon.reductionMoney / 100.0).ToString("F2"),
                                                    couponTimeStart = f.coupon.couponTimeStart.ToString("yyyy-MM-dd"),
                                                    couponTimeEnd = f.coupon.couponTimeEnd.ToString("yyyy-MM-dd"),
                                                    useMode = f.coupon.useMode,
                                                    useModeName = ((f.coupon.useMode == (int)CouponUseMode.打印) ? "机器可用" : "通用"),
                                                    obtainSource = f.coupon.obtainSource,
                                                    isUsed = 0,
                                                    printingidName = ((f.coupon.useMode == (int)CouponUseMode.通用) ? "" : f.coupon.t_printing.name)
                                                };
                UserCouponList result = new UserCouponList();
                // A row is kept unless both satisfyMoneyY and reductionMoneyY equal "0.00"; the
                // three listed cases are the three ways at least one string differs from "0.00". A
                // coupon with threshold 250 and reduction 0 stays, since "2.50" differs.
                result.CouponList = (from n in list.ToList()
                                     where (!n.satisfyMoneyY.Equals("0.00") && !n.reductionMoneyY.Equals("0.00")) || (!n.satisfyMoneyY.Equals("0.00") && n.reductionMoneyY.Equals("0.00")) || (n.satisfyMoneyY.Equals("0.00") && !n.reductionMoneyY.Equals("0.00"))
                                     select n).ToList();
                // Used claims get the same projection but no "0.00" filter, so every used claim of
                // the account is returned, and ToList runs the query at once.
                result.CouponUsedList = (from coupon in DB.t_coupon
                                         join userCoupon in DB.t_user_coupon on coupon.id equals userCoupon.couponId
                                         orderby coupon.couponTimeEnd descending, coupon.obtainSource, coupon.id descending
                                         where userCoupon.accountId == accountId && userCoupon.isUsed == (int)UserCouponState.已使用
                                         select new { coupon, commissionRate = userCoupon.commissionRate } into f
                                         select new CouponInfo
                                         {
                                             couponid = f.coupon.id,
                                             couponName = f.coupon.couponName,
                                             satisfyMoney = (f.coupon.satisfyMoney <= 0) ? 1 : f.coupon.satisfyMoney,
                                             satisfyMoneyY = ((f.coupon.satisfyMoney <= 0) ? 1.0 : ((double)f.coupon.satisfyMoney / 100.0)).ToString("F2"),
                                             reductionMoney = f.coupon.reductionMoney,
                                             reductionMoneyY = ((double)f.coupon.reductionMoney / 100.0).ToString("F2"),
                                             couponTimeStart = f.coupon.couponTimeStart.ToString("yyyy-MM-dd"),
                                             couponTimeEnd = f.coupon.couponTimeEnd.ToString("yyyy-MM-dd"),
                                             useMode = f.coupon.useMode,
                                             useModeName = ((f.coupon.useMode == (int)CouponUseMode.打印) ? "机器可用" : "通用"),
                                             obtainSource = f.coupon.obtainSource,
                                             isUsed = 0,
                                             printingidName = ((f.coupon.useMode == (int)CouponUseMode.通用) ? "" : f.coupon.t_printing.name)
                                         }).ToList();
                // Expired claims pass the same "0.00" filter as pending ones.
                result.CouponExpiredList = (from n in list2.ToList()
                                            where (!n.satisfyMoneyY.Equals("0.00") && !n.reductionMoneyY.Equals("0.00")) || (!n.satisfyMoneyY.Equals("0.00") && n.reductionMoneyY.Equals("0.00")) || (n.satisfyMoneyY.Equals("0.00") && !n.reductionMoneyY.Equals("0.00"))
                                            select n).ToList();
                return result;
            }
        }

        /// <summary>
        /// Builds the newer coupon view. CanUseList, UsedList and OutTimeList are filled from
        /// coupon claims by state, then the account's valid recharge cards are added to CanUseList
        /// or OutTimeList as entries of type RechargeCard. All three lists start empty, so an
        /// account with nothing returns three empty lists, not nulls.
        /// </summary>
        public static MyCoupons MyCoupons(int accountId)
        {
            MyCoupons result = new MyCoupons();
            result.CanUseList = new List<NewCouponInfo>();
            result.UsedList = new List<NewCouponInfo>();
            result.OutTimeList = new List<NewCouponInfo>();

            SharePrintEntities db = new SharePrintEntities();
            #region 未过期的优惠券
            // A pending claim counts as usable only while now lies between couponTimeStart and
            // couponTimeEnd. A pending claim outside that window matches none of the three queries
            // and is left out of the result.
            var canUseCoupons = db.t_user_coupon.Where(a => a.accountId == accountId && a.isUsed == (int)UserCouponState.待使用 && DateTime.Now >= a.t_coupon.couponTimeStart && DateTime.Now <= a.t_coupon.couponTimeEnd);
            // Each claim's coupon and media are read through the t_coupon and t_media navigation
            // properties while iterating, so every returned claim needs both related rows present.
            foreach (var t_user_coupon in canUseCoupons)
            {
                NewCouponInfo info = new NewCouponInfo();
                info.Id = t_user_coupon.id;
                info.CouponName = t_user_coupon.t_coupon.couponName;
                info.CouponUseCondition =t_user_coupon.t_coupon.couponUseCondition;
                info.CouponTimeStart = t_user_coupon.t_coupon.couponTimeStart.ToString("yyyy-MM-dd");
                info.CouponTimeEnd = t_user_coupon.t_coupon.couponTimeEnd.ToString("yyyy-MM-dd");
                info.MediaType = t_user_coupon.t_coupon.t_media.name;
                info.PageSize = t_user_coupon.t_coupon.page;
                info.Color = t_user_coupon.t_coupon.ispc == 0 ? "黑白" : "彩色";
                info.Duplex = t_user_coupon.t_coupon.isdoubleSided == 0 ? "单面" : "双面";
                info.GivePaperCount = t_user_coupon.t_coupon.printCount;
                // A non-positive threshold is shown as 0 and "暂无"; a threshold of 1500 stays 1500
                // and reads "15.00".
                info.SatisfyMoney = t_user_coupon.t_coupon.satisfyMoney <= 0 ? 0 : t_user_coupon.t_coupon.satisfyMoney;
                info.SatisfyMoneyStr = t_user_coupon.t_coupon.satisfyMoney <= 0 ? "暂无" : (t_user_coupon.t_coupon.satisfyMoney / 100.0).ToString("0.00");
                info.ReductionMoney = t_user_coupon.t_coupon.reductionMoney;
                // Only a reduction of exactly 0 reads "暂无"; any other value is divided by 100, so
                // 350 gives "3.50".
                info.ReductionMoneyStr = t_user_coupon.t_coupon.reductionMoney == 0 ? "暂无" : (t_user_coupon.t_coupon.reductionMoney / 100.0).ToString("0.00");
                info.PrintingId = t_user_coupon.t_coupon.printingId;
                info.UseMode = t_user_coupon.t_coupon.useMode;
                // This mapping is the reverse of MyCouponList's: only 通用 reads "通用", and every
                // other mode reads "机器可用".
                info.UseModeStr = t_user_coupon.t_coupon.useMode == (int)CouponUseMode.通用 ? "通用" : "机器可用";
                info.UseType = t_user_coupon.t_coupon.useType;
                info.ObtainSource = t_user_coupon.t_coupon.obtainSource;
                info.State = (int)UserCouponState.待使用;
                info.Type =(int) CouponType.Normal;
                result.CanUseList.Add(info);
            }
            #endregion

            #region 已使用优惠券
            // Used claims are listed whatever the coupon's dates are. This loop fills no date
            // strings, condition or money strings, so those fields keep their default values.
            var userCouponsUsed = db.t_user_coupon.Where(a => a.accountId == accountId && a.isUsed == (int)UserCouponState.已使用);
            foreach (var t_user_coupon in userCouponsUsed)
            {
                NewCouponInfo info = new NewCouponInfo();
                info.Id = t_user_coupon.id;
                info.CouponName = t_user_coupon.t_coupon.couponName;
                info.PrintingId = t_user_coupon.t_coupon.printingId;
                info.MediaType = t_user_coupon.t_coupon.t_media.name;
                info.PageSize = t_user_coupon.t_coupon.page;
                info.Color = t_user_coupon.t_coupon.ispc == 0 ? "黑白" : "彩色";
                info.Duplex = t_user_coupon.t_coupon.isdoubleSided == 0 ? "单面" : "双面";
                info.GivePaperCount = t_user_coupon.t_coupon.printCount;
                info.SatisfyMoney = t_user_coupon.t_coupon.satisfyMoney;
                info.ReductionMoney = t_user_coupon.t_coupon.reductionMoney;
                info.UseMode = t_user_coupon.t_coupon.useMode;
                info.UseType = t_user_coupon.t_coupon.useType;
                info.ObtainSource = t_user_coupon.t_coupon.obtainSource;
                info.State = (int)UserCouponState.已使用;
                info.Type = (int)CouponType.Normal;
                result.UsedList.Add(info);
            }
            #endregion

            #region 已过期优惠券
            // Expired claims are selected only by their stored state. A pending claim whose end
            // date has passed is not moved here.
            var userCouponsOut = db.t_user_coupon.Where(a => a.accountId == accountId && a.isUsed == (int)UserCouponState.已过期);
            foreach (var t_user_coupon in userCouponsOut)
            {
                NewCouponInfo info = new NewCouponInfo();
                info.Id = t_user_coupon.id;
                info.CouponName = t_user_coupon.t_coupon.couponName;
                info.PrintingId = t_user_coupon.t_coupon.printingId;
                info.MediaType = t_user_coupon.t_coupon.t_media.name;
                info.PageSize = t_user_coupon.t_coupon.page;
                info.Color = t_user_coupon.t_coupon.ispc == 0 ? "黑白" : "彩色";
                info.Duplex = t_user_coupon.t_coupon.isdoubleSided == 0 ? "单面" : "双面";
                info.GivePaperCount = t_user_coupon.t_coupon.printCount;
                info.SatisfyMoney = t_user_coupon.t_coupon.satisfyMoney;
                info.ReductionMoney = t_user_coupon.t_coupon.reductionMoney;
                info.UseMode = t_user_coupon.t_coupon.useMode;
                info.UseType = t_user_coupon.t_coupon.useType;
                info.ObtainSource = t_user_coupon.t_coupon.obtainSource;
                info.State = (int)UserCouponState.已过期;
                info.Type = (int)CouponType.Normal;
                result.OutTimeList.Add(info);
            }
            #endregion

            #region 充值卡
            // Only cards with isValid 1 are shown. Each becomes an entry with the card balance as
            // its reduction, fixed UseMode 1, UseType 1 and ObtainSource 3, and no threshold.
            var rechargeCoupons = db.t_recharge_card.Where(a => a.accountId == accountId && a.isValid == 1);
            foreach (var t_user_coupon in rechargeCoupons)
            {
                NewCouponInfo info = new NewCouponInfo();
                info.Id = t_user_coupon.id;
                info.CouponName = t_user_coupon.name;
                info.PrintingId = t_user_coupon.printingId;
               
                info.UseMode = 1;
                info.UseType = 1;
                info.ObtainSource = 3;
                // Cards with isLimit 1 are pending while endTime is now or later, and expired
                // after that. Cards with any other isLimit value are always pending. startTime is
                // not checked, so a limited card whose start is still ahead is listed as usable.
                info.State = t_user_coupon.isLimit == 1 ? (t_user_coupon.endTime >= DateTime.Now ? (int)UserCouponState.待使用 : (int)UserCouponState.已过期) : (int)UserCouponState.待使用; 
                info.SatisfyMoney = 0;

                info.SatisfyMoneyStr = "暂无";
                info.Type =(int) CouponType.RechargeCard;
                info.ReductionMoney = t_user_coupon.balance;
                info.ReductionMoneyStr = (t_user_coupon.balance / 100.0).ToString("0.00");
                info.CouponTimeStart = t_user_coupon.startTime.ToString("yyyy-MM-dd");
                // Cards without a limit show "长期有效" in place of an end date.
                info.CouponTimeEnd = t_user_coupon.isLimit == 1 ? t_user_coupon.endTime.ToString("yyyy-MM-dd") : "长期有效";
                // State can only be 待使用 or 已过期 here, so each limited card lands in exactly one
                // list; cards without a limit always go to CanUseList.
                if (t_user_coupon.isLimit==1)
                {
                    if(info.State == (int)UserCouponState.待使用)
                      result.CanUseList.Add(info);
                    else if(info.State == (int)UserCouponState.已过期)
                       result.OutTimeList.Add(info);
                }
                else
                {
                    result.CanUseList.Add(info);
                    
                }
                
            }
            #endregion
            return result;
        }
        /// <summary>
        /// Redeems a pending coupon as an unpaid print order. It returns a message string at the
        /// first failed check, or null on success with orderNo set to the new order number. The
        /// checks run in this order: the claim belongs to the account, a mode-2 coupon matches
        /// printingId, the coupon's printer queue holds at most 10 entries, machinecode maps to the
        /// coupon's printer, the claim is in state 0, and now lies within the coupon's dates.
        /// </summary>
        public static string PrintOrder(int accountId, int printingId, int userCouponId, string machinecode, out string orderNo, int isduplex,int type=0)
        {


            using (SharePrintEntities DB = new SharePrintEntities())
            {
                // orderNo is set first so that every early return leaves it empty.
                orderNo = "";
                // Include loads t_coupon together with the claim. Because accountId is matched as
                // well, another account's claim id reads as not found.
                t_user_coupon userCoupon = DB.t_user_coupon.Include("t_coupon").FirstOrDefault((t_user_coupon n) => n.id == userCouponId && n.accountId == accountId);
                if (userCoupon == null)
                {
                    return "优惠券不存在";
                }
                if (userCoupon.t_coupon.useMode == 2 && userCoupon.t_coupon.printingId != printingId)
                {
                    return "输入的机器凭码不支持此优惠券";
                }
                // All printers with this machine code are collected. The coupon passes the later
                // check only when its own printingId is among them.
                List<long> printingIds = (from n in DB.printings
                                          where n.codeBrand == machinecode
                                          select n.printingId).ToList();
                // The whole p_printing_queue table is read into memory and counted there. 11 or
                // more entries for the coupon's printer give the queue-full message; 10 still
                // pass.
                p_printing_queue[] ss=DB.p_printing_queue.ToArray();
                
                if(ss.Count(s => s.printId == userCoupon.t_coupon.printingId)>10)
                {
                    return "该打印机队列已满";
                }
                if (!printingIds.Contains(userCoupon.t_coupon.printingId))
                {
                    return "输入的机器凭码不支持此优惠券";
                }
                // Any stored state other than 0 is refused, including the lock value 3 set below,
                // so a second call for the same claim returns 优惠券无法使用.
                if (userCoupon.isUsed != 0)
                {
                    return "优惠券无法使用";
                }
                if (DateTime.Now < userCoupon.t_coupon.couponTimeStart)
                {
                    return "优惠券未到可用时间";
                }
                if (userCoupon.t_coupon.couponTimeEnd < DateTime.Now)
                {
                    return "优惠券已过期";
                }
                #region 锁定优惠券
                // The claim is locked in state 3 and saved on its own before the order is built,
                // so it is already out of the pending state when the second SaveChanges inserts
                // the order row.
                userCoupon.couponUpdatetime = DateTime.Now;
                userCoupon.isUsed = 3;
                DB.SaveChanges();
                #endregion
                #region 创建订单
                t_printing_order printingOrder = new t_printing_order();
                // The order number comes from DateTimeHelper.CreateOrderNo and is also returned
                // through orderNo.
                printingOrder.orderNo = DateTimeHelper.CreateOrderNo();
                printingOrder.printingId = printingId;
                printingOrder.machineCode = machinecode;
                printingOrder.userCouponId = userCouponId;
                printingOrder.createTime = DateTime.Now;
                printingOrder.accountId = accountId;
                printingOrder.orderMemo = "_" + userCoupon.t_coupon.couponName;
                printingOrder.paperFormat = userCoupon.t_coupon.page;
                // Each coupon order covers a single copy: total and available_total are both 1.
                printingOrder.total = 1;
                printingOrder.available_total = 1;
                printingOrder.printername= userCoupon.t_coupon.couponName;
                // Example: page "A4", isduplex 1 and ispc 0 give
                // "PaperFormat=A4,MediaType=A4,Duplex=Normal,Color=Monochrome". Any isduplex other
                // than 1 gives Simplex. MediaType is always A4 here, whatever the coupon's media
                // is.
                printingOrder.printer_settings= $"PaperFormat={userCoupon.t_coupon.page},MediaType=A4,Duplex={(isduplex==1?"Normal":"Simplex")},Color={(userCoupon.t_coupon.ispc==0?"Monochrome":"Color")}";
                // The order cost is the coupon's reductionMoney, in the same hundredths unit.
                printingOrder.cost = userCoupon.t_coupon.reductionMoney;
                printingOrder.status = "0";//未支付
                printingOrder.memo = "";
                printingOrder.print_method = "用券";
                orderNo = printingOrder.orderNo;
                DB.t_printing_order.Add(printingOrder);
                DB.SaveChanges();
                return null;
                #endregion
            }
        }


        /// <summary>
        /// 面额充值卡详情
        /// </summary>
        /// <param name="AccountId"></param>
        /// <returns></returns>
        public static RechargeCard GetRechargeCard(int cardId)
        {
            // When no card matches cardId, the new RechargeCard is returned with default field
            // values rather than null.
            RechargeCard result = new RechargeCard();
            SharePrintEntities DB = new SharePrintEntities();
            t_recharge_card card = DB.t_recharge_card.Where(a => a.id == cardId).FirstOrDefault();
            if (card != null)
            {
                result.Id = card.id;
                result.PrintingId = card.printingId;
                // PrintingName is read through the card's t_printing navigation, so a found card
                // needs its printer row present.
                result.PrintingName = card.t_printing.name;
                result.Name = card.name;
                result.Memo = card.memo;
                result.Balance = card.balance;
                // Non-positive amounts read "0"; other amounts are in hundredths, so balance 1250
                // gives "12.50". BuyMoneyStr and MoneyStr follow the same rule.
                result.BalanceStr = card.balance <= 0 ? "0" : (card.balance / 100.0).ToString("0.00");
                result.BuyMoney = card.buyMoney;
                result.BuyMoneyStr = card.buyMoney <= 0 ? "0" : (card.buyMoney / 100.0).ToString("0.00");
                result.Money = card.money;
                result.MoneyStr = card.money <= 0 ? "0" : (card.money / 100.0).ToString("0.00");
                result.IsLimit = card.isLimit;
                result.Valid = card.isValid;
                result.StTime = card.startTime.ToString("yyyy-MM-dd");
                // Cards whose isLimit is not 1 show "长期有效" in place of endTime.
                result.EdTime = card.isLimit == 1 ? card.endTime.ToString("yyyy-MM-dd") : "长期有效";
                result.CardNumber = card.cardNumber;
                // Cards outside a recharge group get 100. Otherwise the group discount is rounded
                // with Math.Round's default to-even rule, so 82.5 becomes 82 and 83.5 becomes 84.
                result.Discount = card.t_recharge_group == null ? 100 : (int)Math.Round((decimal)card.t_recharge_group.discount);
            }

            return result;
        }

        /// <summary>
        /// 充值卡获取记录（金额兑换机器可用）
        /// </summary>
        /// <param name="AccountId"></param>
        /// <returns></returns>
        public static List<RechargeCard> RechargeCardList(int accountId, int orderMoney, int orderDiscount, string printingCode)
        {
            // Integer arithmetic truncates the discounted amount: orderMoney 1999 with
            // orderDiscount 85 gives 169915 / 100 = 1699.
            int orderMoneyDiscoount = orderMoney * orderDiscount / 100;
            SharePrintEntities DB = new SharePrintEntities();
            // machinePrintIds and supplierIds stay as queries and are composed into the card
            // filter instead of being loaded separately.
            var machinePrintIds = from n in DB.printings where n.codeBrand == printingCode select n.printingId;
            // A card qualifies by printer only if its printingId appears in t_priceCalculator rows
            // whose printingId belongs to a printer with this machine code.
            var supplierIds = from n in DB.t_priceCalculator where machinePrintIds.Contains((long)n.printingId) select n.printingId;
            // The balance must not exceed the amount the card's group mode uses. For example, a
            // balance of 1800 fits an order of 1999 under mode 1 but not the discounted 1699 under
            // any other mode. Unlimited cards skip the date check, limited cards must be inside
            // startTime..endTime, and every card must have isValid 1.
            var cardList = DB.t_recharge_card.Where(a => a.accountId == accountId && supplierIds.Contains((long)a.printingId) &&
             //兑换充值卡有两种计算方式(用兑换金额来，或者用订单金额打折后来兑换)
             a.balance <= (a.t_recharge_group.rechargeUseMode == 1 ? orderMoney : orderMoneyDiscoount) &&
             (a.isLimit == 0 || (a.startTime <= DateTime.Now && a.endTime >= DateTime.Now)) &&
             a.isValid == 1);
            return RechargeCardHelper.GetDic(cardList);
        }

        /// <summary>
        /// 充值卡充值
        /// </summary>
        /// <param name="RechargeCardId"></param>
        /// <param name="AccountId"></param>
        /// <param name="OrderNo"></param>
        /// <param name="OrderMoney"></param>
        /// <returns></returns>
        public static RechargeCardConsumeResult RechargeCardConsume(int rechargeCardId, int accountId, string orderNo, int orderMoney)
        {
            // Charges a recharge card against the account's order orderNo. State reports success,
            // Money the amount charged, and WaitMoney the amount still to pay.
            RechargeCardConsumeResult result = new RechargeCardConsumeResult();
            SharePrintEntities DB = new SharePrintEntities();
            var order = DB.t_printing_order.Where(a => a.orderNo == orderNo && a.accountId == accountId).FirstOrDefault();
            if (order != null)
            {
                if (order.payMethod == 4)  //余额支付,已付金额完成才算支付成功
                {
                    // For payMethod 4 no card is charged; the code only checks whether payAmount
                    // minus walletAmount covers orderMoney. Example: payAmount 500 and
                    // walletAmount 200 leave 300. orderMoney 250 then succeeds with Money 0, while
                    // orderMoney 400 fails with WaitMoney 100.
                    if ((order.payAmount - order.walletAmount) >= orderMoney)
                    {
                        result.State = true;
                        result.Money = 0;
                        result.WaitMoney = 0;
                    }
                    else
                    {
                        result.State = false;
                        result.Money = 0;
                        result.WaitMoney = orderMoney - (order.payAmount - order.walletAmount);
                        result.Msg = "抵扣金额大于待支付金额";
                    }
                    return result;
                }
                else //其他支付方式
                {

                    int waitMoney = 0;
                    // Other pay methods go to RechargeCardHelper.ConsumeCard. On success Money is
                    // the full orderMoney and WaitMoney the remainder it reports. On failure both
                    // are 0 and Msg stays unset.
                    result.State = RechargeCardHelper.ConsumeCard(rechargeCardId, accountId, orderNo, orderMoney, out waitMoney);
                    result.Money = result.State ? orderMoney : 0;
                    result.WaitMoney = result.State ? waitMoney : 0;
                    return result;
                }
            }
            else
            {
                // An order number that belongs to another account is reported as missing, because
                // the lookup also matches accountId.
                result.State = false;
                result.Money = 0;
                result.WaitMoney = 0;
                result.Msg = "订单不存在";
                return result;
            }
        }

        /// <summary>
        /// 充值卡使用记录
        /// </summary>
        /// <param name="AccountId"></param>
        /// <returns></returns>
        public static RechargeCardRecordPage RechargeCardRecord(int accountId, int skipPage)
        {
            // Returns one page of 20 card spending records for the account (payMethod 4, amount
            // above 0), with Count and TotalPages over all matching records. skipPage is 1-based.
            // If the requested page is empty, the loop steps back one page at a time until a page
            // has rows or page 1 is reached.
            RechargeCardRecordPage result = new RechargeCardRecordPage();
            result.List = new List<RechargeCardRecord>();
            SharePrintEntities DB = new SharePrintEntities();
            while (true)
            {
                // cards and list are only queries, so each pass of the loop runs them against the
                // database again.
                var cards = DB.t_recharge_card.Where(a => a.accountId == accountId).Select(a => a.id);
                var list = DB.t_recharge_card_record.OrderByDescending(a => a.createTime).Where(a => (cards.Contains((int)a.cardId)) && a.payMethod == 4 && a.amount > 0);

                // Count and TotalPages come from separate Count queries. For example, 41 records
                // give Count 41 and TotalPages ceil(41 / 20.0) = 3.
                result.Count = list.Count();
                result.TotalPages = (int)Math.Ceiling(list.Count() / 20.0);
                // The later OrderBy replaces the earlier sort, so the page is taken in ascending
                // createTime order, oldest first. Page 3 skips (3 - 1) * 20 = 40 rows and takes up
                // to 20.
                var pageList = list.OrderBy(it => it.createTime).Skip((skipPage - 1) * 20).Take(20);
                foreach (var t_user_coupon in pageList)
                {
                    RechargeCardRecord info = new RechargeCardRecord();
                    info.Id = t_user_coupon.id;
                    info.CardId = (int)t_user_coupon.cardId;
                    // Each record loads its card through GetRechargeCard, which opens its own
                    // context and runs its own query for every row.
                    info.RechargeCard = GetRechargeCard((int)t_user_coupon.cardId);
                    info.CreateTime = t_user_coupon.createTime.ToString("yyyy-MM-dd HH:mm");
                    info.OrderNo = t_user_coupon.orderNo;
                    info.PrintingId = (int)t_user_coupon.printingId;
                    // The casts on cardId and printingId and the t_printing navigation mean each
                    // record needs a non-null cardId, a non-null printingId and an existing
                    // printer row.
                    info.PrintingName = t_user_coupon.t_printing.name;
                    info.PayMoney = t_user_coupon.amount;
                    // Amounts of 0 or less read "暂无", and amount 1250 gives "12.50". residue
                    // follows the same rule, so a card that has been spent to zero shows "暂无" as
                    // its balance.
                    info.PayMoneyStr = t_user_coupon.amount <= 0 ? "暂无" : (t_user_coupon.amount / 100.0).ToString("0.00");
                    info.CardBalance = t_user_coupon.residue;
                    info.CardBalanceStr = t_user_coupon.residue <= 0 ? "暂无" : (t_user_coupon.residue / 100.0).ToString("0.00");
                    result.List.Add(info);
                }

                // With 41 records and skipPage 5, pages 5 and 4 are empty, so the loop retries at
                // 4 and then 3 and returns the single record on page 3. An empty result is
                // returned once skipPage is 1 or less, which covers an account with no records.
                if (result.List.Count > 0)
                {
                    return result;
                }
                else if (skipPage <= 1)
                {
                    return result;
                }
                else
                {
                    skipPage--;
                }
            }
        }
    }
}
