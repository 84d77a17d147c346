/*
 * Calls three coupon endpoints of a remote API: one checks whether a coupon is usable, one marks
 * it exchanged, and one binds it to an order. Each method builds an anonymous object holding the
 * shared static key plus the user, printing and coupon identifiers, and posts it as UTF-8 JSON to
 * a path under apiUrl. It then reads a boolean state field from the reply. When debug equals 1,
 * the raw reply and the request body with the key masked are written to the file log.
 */
using Codeplex.Data;
using CsharpHttpHelper;
using ICSharpCode.SharpZipLib.Zip;
using PublicCommand;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace SharePint.Code
{
    /// <summary>
    /// 用户中心业务类
    /// </summary>
    public static partial class UserCenterHelper
    {
        #region 优惠券部分

        /// <summary>
        /// 获取优惠券是否可用
        /// </summary>
        /// <param name="unionId"></param>
        /// <param name="printingId"></param>
        /// <param name="couponId"></param>
        /// <returns></returns>
        public static bool GetCouponIsOk(string unionId, int printingId, int couponId)
        {
            // The key travels in the JSON body, not a header, which is why every debug log line
            // masks it inside Postdata.
            var par = new
            {
                key = key,
                unionId = unionId,
                printingId = printingId,
                couponId = couponId
            };

            HttpHelper helper = new HttpHelper();
            // Expect100Continue is off, so the body goes out with the first request instead of
            // waiting for a 100 Continue reply.
            HttpItem item = new HttpItem()
            {
                URL = string.Format("{0}/unifiedcoupon/getunifiedcoupontimebycidxxc", apiUrl),
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = DynamicJson.Serialize(par),
                Expect100Continue = false
            };

            HttpResult hr = helper.GetHtml(item);
            // Here the status is checked before logging, so a failed request leaves no debug
            // entry; the other two methods log first.
            if (hr.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return false;
            }
            if (debug == 1)
            {
                // Masking is skipped for a null or empty key because string.Replace throws when
                // the value to replace is null or empty.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("[获取优惠券是否可用]{0}[请求]{1}", hr.Html, string.IsNullOrEmpty(key) ? item.Postdata : item.Postdata.Replace(key, "***")));
            }
            var dyn = DynamicJson.Parse(hr.Html.Trim());
            // dyn.state() asks DynamicJson whether the reply has a state member, and true is
            // returned only when it exists and is true, so {"state":false} or {} both give false.
            if (dyn.state() && dyn.state)
            {
                return (bool)dyn.state;
            }
            return false;
        }

        /// <summary>
        /// 设置优惠券状态为已兑换
        /// </summary>
        /// <param name="unionId"></param>
        /// <param name="printingId"></param>
        /// <param name="couponId"></param>
        /// <returns></returns>
        public static bool SetCouponType(string unionId, int printingId, int couponId)
        {
            var par = new
            {
                key = key,
                unionId = unionId,
                printingId = printingId,
                couponId = couponId
            };
            HttpHelper helper = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = string.Format("{0}/unifiedcoupon/setunifiedcouponbyuserexchangexxc", apiUrl),
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = DynamicJson.Serialize(par),
                Expect100Continue = false
            };

            HttpResult hr = helper.GetHtml(item);
            // Logging comes before the status check, so a failed exchange still records its raw
            // reply when debug is on.
            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("[兑换小程序优惠券]{0}[请求]{1}", hr.Html, string.IsNullOrEmpty(key) ? item.Postdata : item.Postdata.Replace(key, "***")));
            }
            if (hr.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return false;
            }
            // Trim removes surrounding whitespace from the body before parsing.
            var dyn = DynamicJson.Parse(hr.Html.Trim());
            if (dyn.state() && dyn.state)
            {
                return (bool)dyn.state;
            }
            return false;
        }

        /// <summary>
        /// 设置优惠券状态为绑定
        /// </summary>
        /// <param name="unionId">UnionID</param>
        /// <param name="printingId">代理ID</param>
        /// <param name="couponId">优惠券ID</param>
        /// <param name="orderNo">订单号</param>
        /// <returns></returns>
        public static bool SetCouponBinding(string unionId, int printingId, int couponId, string orderNo)
        {
            // Besides the common fields, this request carries the order number and a fixed
            // useMoney of 1000 on every call.
            var par = new
            {
                key = key,
                unionId = unionId,
                printingId = printingId,
                couponId = couponId,
                useMoney = 1000,
                orderNo = orderNo
            };
            HttpHelper helper = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = string.Format("{0}/unifiedcoupon/setunifiedcouponbyuserboundxxc", apiUrl),
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = DynamicJson.Serialize(par),
                Expect100Continue = false
            };

            HttpResult hr = helper.GetHtml(item);
            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("[绑定优惠券]{0}[请求]{1}", hr.Html, string.IsNullOrEmpty(key) ? item.Postdata : item.Postdata.Replace(key, "***")));
            }
            if (hr.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return false;
            }
            var dyn = DynamicJson.Parse(hr.Html.Trim());
            // As in the other methods, a non-OK status, a missing state or a false state all yield
            // false.
            if (dyn.state() && dyn.state)
            {
                return (bool)dyn.state;
            }
            return false;
        }

        #endregion
    }
}
