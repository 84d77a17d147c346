/*
 * Fetches one user's coupons from a remote coupon service and sorts them into usable, used and
 * expired lists. It posts the class's key and the unionId as JSON and parses the reply with
 * DynamicJson. Each entry of the reply's data array is mapped to a NewCouponInfo and then placed
 * in one of the three lists by its state and dates. A non-OK HTTP status, or a reply without a
 * zero errno and a data field, yields a MyCoupons whose three lists are all null, not empty.
 */
using CsharpHttpHelper;
using PublicCommand;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Codeplex.Data;
using Senparc.Weixin.MP.AdvancedAPIs;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 获取我的优惠券
        /// </summary>
        /// <param name="unionId"></param>
        /// <returns></returns>
        public static MyCoupons GetMyCoupons(string unionId)
        {
            // The request body pairs the class-level key with the caller's unionId.
            var obj = new
            {
                key = key,
                unionID = unionId
            };
            var http = new HttpHelper();
            var item = new HttpItem()
            {
                URL = "http://api.couponservice.example/platform-framework/api/coupon/userCouponList",
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(obj),
                Expect100Continue = false
            };
            var result = http.GetHtml(item);
            // Only when debug equals 1 is the raw response logged, together with the unionId.
            if (UserCenterHelper.debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, "[获取我的优惠券]" + result.Html + "[请求]" + unionId);
            }
            // Callers must be ready for null lists here, not empty ones.
            if (result.StatusCode != HttpStatusCode.OK)
            {
                return new MyCoupons
                {
                    CanUseList = null,
                    UsedList = null,
                    OutTimeList = null
                };
            }

            dynamic jo = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());
            // In DynamicJson, errno() and data() with parentheses test whether the property
            // exists. So errno must exist and equal 0, and data must exist, before the loop runs.
            if (jo.errno() && jo.errno == 0 && jo.data())
            {
                var CanUseList = new List<NewCouponInfo>();//可以使用的券
                var UsedList = new List<NewCouponInfo>();//已使用的券
                var OutTimeList = new List<NewCouponInfo>();//已失效的券
                foreach (var t in jo.data)
                {
                    // Money fields arrive in cents: a satisfymoney of 1500 becomes "15.00". The
                    // code fields map a single value to one label and everything else to another,
                    // so any other colour than 4001 reads 彩色. A missing or non-numeric field makes
                    // a cast throw.
                    var item1 = new NewCouponInfo()
                    {
                        Id = (int)t.id,
                        CouponName = t.couponname.ToString(),
                        CouponUseCondition = t.couponusecondition.ToString(),
                        CouponTimeStart = t.coupontimestart.ToString(),
                        CouponTimeEnd = t.coupontimeend.ToString(),
                        SatisfyMoney = (int)t.satisfymoney,
                        SatisfyMoneyStr = (((decimal)t.satisfymoney) / 100).ToString("F2"),
                        ReductionMoney = (int)t.reductionmoney,
                        ReductionMoneyStr = (((decimal)t.reductionmoney) / 100).ToString("F2"),
                        PrintingId = (int)t.printingid,
                        UseMode = (int)t.usemode,
                        UseModeStr = GetUseModelName((int)t.usemode),
                        UseType = (int)t.usetype,
                        ObtainSource = (int)t.obtainsource,
                        State = (int)t.state,

                        MediaType = (int)t.mediatype == 1001 ? "普通纸" : "",
                        PageSize = PageSizeChangeCode(t.pagesize.ToString()),
                        Color = (int)t.colour == 4001 ? "黑白" : "彩色",
                        Duplex = (int)t.duplex == 2001 ? "单面" : "双面",
                        GivePaperCount = (int)t.givepapercount,
                        Memo = t.memo.ToString(),
                        Type = (int)t.type
                    };
                    // A state-0 coupon that has started is usable or expired. A state-0 coupon
                    // that has not started but is past its end is expired. Every other coupon goes
                    // to UsedList, including state-0 coupons not yet started. DateTime.Parse
                    // throws on an unparsable date string.
                    if (item1.State == 0 && DateTime.Now >= DateTime.Parse(item1.CouponTimeStart))
                    {
                        // Adding one day keeps a bare end date usable through that whole day. An
                        // end of midnight on some day is still usable until midnight of the next
                        // day.
                        if (DateTime.Now < DateTime.Parse(item1.CouponTimeEnd).AddDays(1))
                            CanUseList.Add(item1); //有效期内且状态为可用
                        else
                            OutTimeList.Add(item1); //超过失效时间且状态为可用
                    }
                    else if (item1.State == 0 && DateTime.Now >= DateTime.Parse(item1.CouponTimeEnd).AddDays(1))
                        OutTimeList.Add(item1); //超过失效时间且状态为可用
                    else
                        UsedList.Add(item1);
                }
                return new MyCoupons
                {
                    CanUseList = CanUseList,
                    UsedList = UsedList,
                    OutTimeList = OutTimeList
                };
            }
            else
            {
                return new MyCoupons
                {
                    CanUseList = null,
                    UsedList = null,
                    OutTimeList = null
                };
            }
        }
    }
}
