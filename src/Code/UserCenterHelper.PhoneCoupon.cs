/*
 * Calls two coupon-platform endpoints over HTTP: one checks whether a phone number is already
 * bound, the other claims a coupon for a user. Both methods build an anonymous object that carries
 * the shared key field, serialize it to JSON and POST it, and log the exchange when debug is 1.
 * They then map the status code and the parsed errno and data fields to a result. Any non-200
 * response counts as failure without reading the body.
 */
using CsharpHttpHelper;
using PublicCommand;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 判断手机号是否已绑定
        /// </summary>
        public static bool IsPhoneUsed(string phone)
        {
            var obj = new
            {
                key = key,
                phone = phone,
            };

            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = "http://api.coupon-platform.example/platform-framework/api/coupon/getUserPhoneCount",
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(obj),
                Expect100Continue = false,
            };
            HttpResult result = http.GetHtml(item);
            if (debug == 1)
            {
                // Every occurrence of key in the body is replaced by "***" before logging; when
                // key is empty or there is no body, the body is logged unchanged, because Replace
                // throws on an empty search string.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, "判断手机号是否已绑定" + result.Html + "[请求]" + (string.IsNullOrEmpty(key) || item.Postdata == null ? item.Postdata : item.Postdata.Replace(key, "***")));
            }
            // A non-200 status returns false, so a failed call looks the same to callers as an
            // unbound phone.
            if (result.StatusCode != HttpStatusCode.OK)
            {
                return false;
            }

            dynamic json = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());
            // With DynamicJson, errno() and data() test that each property exists before it is
            // cast; only errno 0 with data exactly 1 means bound, so a count of 2 also returns
            // false.
            if (json.errno() && (int)json.errno == 0 && json.data() && (int)json.data == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 领取优惠券
        /// </summary>
        public static ReceiveCouponResult ReceiveUserCoupon(string openid, string unionId, string phone, string headImg,
        string nickName, int sex, string country, string province, string city, int cid
        )
        {
            // The user's profile fields and cid are sent together with the key in one JSON body.
            var obj = new
            {
                key = key,
                unionId = unionId,
                openId = openid,
                nickName = nickName,
                headImg = headImg,
                sex = sex,
                phone = phone,
                country = country,
                province = province,
                city = city,
                cid = cid,
            };

            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = "http://api.coupon-platform.example/platform-framework/api/coupon/userGetCoupon",
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(obj),
                Expect100Continue = false,
            };
            HttpResult result = http.GetHtml(item);
            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, "用户领取优惠券" + result.Html + "[请求]" + (string.IsNullOrEmpty(key) || item.Postdata == null ? item.Postdata : item.Postdata.Replace(key, "***")));
            }
            if (result.StatusCode != HttpStatusCode.OK)
            {
                // Transport failures and platform errors return the same message, so callers get
                // no detail from the platform.
                return new ReceiveCouponResult { State = false, Msg = "领取失败，请稍后再试" };
            }

            dynamic json = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());
            // Only errno is checked here: errno 0 means success and any data in the response is
            // ignored.
            if (json.errno() && json.errno == 0)
            {
                return new ReceiveCouponResult { State = true, Msg = "领取成功" };
            }
            return new ReceiveCouponResult { State = false, Msg = "领取失败，请稍后再试" };
        }
    }
}
