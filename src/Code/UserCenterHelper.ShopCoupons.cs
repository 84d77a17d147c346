/*
 * Fetches a user's usable coupons for one print shop by posting JSON to a coupon endpoint and
 * mapping each returned entry to a NewCouponInfo. It optionally logs the exchange and returns null
 * on a non-OK status or an unexpected reply. Otherwise it drops type 1 coupons whose threshold the
 * order amount does not exceed, and converts amounts and codes to display strings.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Net;
using Codeplex.Data;
using PublicCommand;
using CsharpHttpHelper;

namespace SharePint.Code
{
    /// <summary>
    /// 用户中心相关帮助类
    /// </summary>
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 获取城市城市店铺当前可用优惠券
        /// </summary>
        /// <param name="orderMoney">订单金额</param>
        public static List<NewCouponInfo> GetShopUseCouponList(string unionId, int printingId, int orderMoney = 0)
        {
            // The serialized body uses these property names, including the class-level key value,
            // as the JSON field names.
            var postData = new
            {
                key,
                printingid = printingId,
                unionid = unionId,
                pagesize = 2
            };

            HttpHelper helper = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = "http://api.printshop.example/platform-framework/api/coupon/userCanUserCouponList",
                Method = "post",
                Encoding = System.Text.Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = System.Text.Encoding.UTF8,
                Postdata = DynamicJson.Serialize(postData),
                Expect100Continue = false
            };
            HttpResult result = helper.GetHtml(item);
            // The raw reply and request body are logged only when debug equals 1.
            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, $"[获取用户打印店可用打印券]{result.Html}[请求]{item.Postdata}");
            }

            // Failure gives null, not an empty list, so callers must check for null before
            // iterating.
            if (result.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }

            var rootObj = DynamicJson.Parse(result.Html.Trim());
            // errno() and data() test whether those members exist. If either is missing or errno
            // is nonzero, the method returns null.
            if (rootObj.errno() && rootObj.errno == 0 && rootObj.data())
            {
                List<NewCouponInfo> listCouponInfo = new List<NewCouponInfo>();
                foreach (var item2 in rootObj.data)
                {
                    // A type 1 coupon is kept only when orderMoney is strictly greater than
                    // satisfymoney. With 500 and 500 it is skipped, and with the default 0 every
                    // type 1 coupon with satisfymoney 0 or more is skipped.
                    if ((int)item2.type == 1)
                    {
                        if (orderMoney <= (int)item2.satisfymoney)
                        {
                            continue;
                        }
                    }

                    NewCouponInfo newCoupon = new NewCouponInfo();
                    newCoupon.Id = (int)item2.id;
                    newCoupon.CouponName = item2.couponname.ToString();
                    newCoupon.CouponUseCondition = item2.couponusecondition.ToString();
                    newCoupon.CouponTimeStart = item2.coupontimestart.ToString();
                    newCoupon.CouponTimeEnd = item2.coupontimeend.ToString();
                    newCoupon.SatisfyMoney = (int)item2.satisfymoney;
                    // The integer is divided by 100 and given two decimals, so 1250 becomes
                    // "12.50".
                    newCoupon.SatisfyMoneyStr = ((decimal)item2.satisfymoney / 100M).ToString("F2");
                    newCoupon.ReductionMoney = (int)item2.reductionmoney;
                    newCoupon.ReductionMoneyStr = ((decimal)item2.reductionmoney / 100M).ToString("F2");
                    newCoupon.PrintingId = (int)item2.printingid;
                    newCoupon.UseMode = (int)item2.usemode;
                    newCoupon.UseModeStr = GetUseModelName((int)item2.usemode);
                    newCoupon.UseType = (int)item2.usetype;
                    newCoupon.ObtainSource = (int)item2.obtainsource;
                    newCoupon.State = (int)item2.state;
                    // Only 1001 gets a label. Below, any value other than 4001 or 2001 falls to
                    // the second label.
                    newCoupon.MediaType = (int)item2.mediatype == 1001 ? "普通纸" : "";
                    newCoupon.PageSize = PageSizeChangeCode(item2.pagesize.ToString());
                    newCoupon.Color = (int)item2.colour == 4001 ? "黑白" : "彩色";
                    newCoupon.Duplex = (int)item2.duplex == 2001 ? "单面" : "双面";
                    newCoupon.GivePaperCount = (int)item2.givepapercount;
                    newCoupon.Memo = item2.memo.ToString();
                    newCoupon.Type = (int)item2.type;
                    listCouponInfo.Add(newCoupon);
                }
                // The list may be empty if every entry was filtered out.
                return listCouponInfo;
            }
            return null;
        }
    }
}
