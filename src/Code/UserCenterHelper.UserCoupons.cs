/*
 * Fetches all of a user's coupons from the remote coupon service and turns the JSON reply into a
 * UserCouponList. The method posts the class's appkey and the given union id as JSON and, when
 * debug is on, logs the raw exchange. It then copies three arrays from the reply's data object
 * into three CouponInfo lists. It returns null instead of throwing when the HTTP status is not OK
 * or the reply's state flag is missing or false, so callers must check for null before reading any
 * list.
 */
using Codeplex.Data;
using CsharpHttpHelper;
using PublicCommand;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// unionId is sent exactly as given, with no check for null or empty here.
        /// </summary>
        public static UserCouponList GetUserCoupons(string unionId)
        {
            // DynamicJson serializes this anonymous object, so its property names appkey and
            // unionid become the JSON keys the service receives.
            var postData = new
            {
                appkey = key,
                unionid = unionId
            };
            HttpHelper http = new HttpHelper();
            // Expect100Continue is turned off, so the request body goes out with the headers
            // instead of waiting for a 100 Continue reply first.
            HttpItem item = new HttpItem
            {
                URL = string.Format("{0}/unifiedcoupon/getunifiedcouponlistbyuserall", apiUrl),
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = DynamicJson.Serialize(postData),
                Expect100Continue = false
            };
            HttpResult result = http.GetHtml(item);
            // The log entry holds the raw response and the request body, and that body includes
            // the appkey.
            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, "[获取用户全部优惠券]" + result.Html + "[请求]" + item.Postdata);
            }
            // Any status other than 200, redirects included, gives null, and the body is never
            // parsed.
            if (result.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }

            dynamic json = DynamicJson.Parse(result.Html.Trim());
            // With DynamicJson, calling state() as a method asks whether the property exists, so a
            // reply without state is handled like state false instead of failing on member access.
            if (json.state() && json.state)
            {
                List<CouponInfo> couponList = new List<CouponInfo>();
                // Both the existence check and the null check must pass before the array is read,
                // so an absent or null array leaves its list empty rather than null, and all three
                // lists in the result are non-null.
                if (json.data.CouponList() && json.data.CouponList != null)
                {
                    foreach (var coupon in json.data.CouponList)
                    {
                        // JSON numbers are cast to int, while the Y-suffixed fields are read as
                        // strings beside their int counterparts.
                        couponList.Add(new CouponInfo
                        {
                            couponid = (int)coupon.couponid,
                            useModeName = (string)coupon.useModeName,
                            couponName = (string)coupon.couponName,
                            satisfyMoney = (int)coupon.satisfyMoney,
                            satisfyMoneyY = (string)coupon.satisfyMoneyY,
                            reductionMoney = (int)coupon.reductionMoney,
                            reductionMoneyY = (string)coupon.reductionMoneyY,
                            couponTimeStart = (string)coupon.couponTimeStart,
                            couponTimeEnd = (string)coupon.couponTimeEnd,
                            useMode = (int)coupon.useMode,
                            obtainSource = (int)coupon.obtainSource,
                            printingidName = (string)coupon.printingidName,
                            isUsed = 1
                        });
                    }
                }

                List<CouponInfo> expiredList = new List<CouponInfo>();
                // Expired coupons are mapped field for field like the list above, under the same
                // existence and null guard.
                if (json.data.CouponExpiredList() && json.data.CouponExpiredList != null)
                {
                    foreach (var coupon in json.data.CouponExpiredList)
                    {
                        expiredList.Add(new CouponInfo
                        {
                            couponid = (int)coupon.couponid,
                            useModeName = (string)coupon.useModeName,
                            couponName = (string)coupon.couponName,
                            satisfyMoney = (int)coupon.satisfyMoney,
                            satisfyMoneyY = (string)coupon.satisfyMoneyY,
                            reductionMoney = (int)coupon.reductionMoney,
                            reductionMoneyY = (string)coupon.reductionMoneyY,
                            couponTimeStart = (string)coupon.couponTimeStart,
                            couponTimeEnd = (string)coupon.couponTimeEnd,
                            useMode = (int)coupon.useMode,
                            obtainSource = (int)coupon.obtainSource,
                            printingidName = (string)coupon.printingidName,
                            isUsed = 0
                        });
                    }
                }

                List<CouponInfo> usedList = new List<CouponInfo>();
                // Used coupons are mapped the same way, so an empty or absent array gives an empty
                // list.
                if (json.data.CouponUsedList() && json.data.CouponUsedList != null)
                {
                    foreach (var coupon in json.data.CouponUsedList)
                    {
                        usedList.Add(new CouponInfo
                        {
                            couponid = (int)coupon.couponid,
                            useModeName = (string)coupon.useModeName,
                            couponName = (string)coupon.couponName,
                            satisfyMoney = (int)coupon.satisfyMoney,
                            satisfyMoneyY = (string)coupon.satisfyMoneyY,
                            reductionMoney = (int)coupon.reductionMoney,
                            reductionMoneyY = (string)coupon.reductionMoneyY,
                            couponTimeStart = (string)coupon.couponTimeStart,
                            couponTimeEnd = (string)coupon.couponTimeEnd,
                            useMode = (int)coupon.useMode,
                            obtainSource = (int)coupon.obtainSource,
                            printingidName = (string)coupon.printingidName,
                            isUsed = 0
                        });
                    }
                }

                // The lists are placed by their array of origin, so callers rely on which list a
                // coupon is in rather than on any field inside it.
                return new UserCouponList
                {
                    CouponList = couponList,
                    CouponUsedList = usedList,
                    CouponExpiredList = expiredList
                };
            }
            // Reached only when the reply parsed but its state is false or missing.
            return null;
        }
    }
}
