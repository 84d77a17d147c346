/*
 * Binds and unbinds a user's coupons by posting JSON to remote coupon endpoints and reading
 * success from the reply. Each method builds an anonymous payload carrying the shared key,
 * serializes it with DynamicJson and sends it through HttpHelper. When debug equals 1 it logs the
 * reply and request, with the key masked by MaskKey, and it returns false for any non-200 status.
 * The two New methods share one payload shape and count errno 0 as success, while SetCouponUnite
 * posts under apiUrl and reads a boolean state field.
 */
using CsharpHttpHelper;
using PublicCommand;
using System;
using System.Text;
using System.Web;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {

        #region 绑定

        public static bool SetCouponBindingNew(string unionId, int printingId, int couponId, string orderNo)
        {
            // Property names become the JSON field names exactly as written, so KEY, couponNumber
            // and tradeCode must match what the bind endpoint expects; money and money2 are fixed
            // on every call.
            var param = new
            {
                KEY = key,
                couponNumber = couponId,//优惠券编号
                unionId = unionId,
                printingId = printingId,
                money = 1000,
                tradeCode = orderNo,
                money2 = 0
            };
            var http = new HttpHelper();
            // Expect100Continue false makes the request send its body at once instead of waiting
            // for a 100 Continue reply first.
            var item = new HttpItem
            {
                URL = "http://api.coupon-service.example/platform-framework/api/coupon/couponBind",//URL  
                Method = "post",//URL     可选项 默认为Get 
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(param),
                Expect100Continue = false
            };

            var rd = http.GetHtml(item);
            if (debug == 1)
            {
                // Logging runs before the status check, so failed replies are logged too.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, "[绑定优惠券新接口]" + rd.Html + "[请求]" + MaskKey(item.Postdata));
            }
            // A non-200 reply returns false before parsing, so an error body never reaches the
            // JSON parser.
            if (rd.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return false;
            }
            var par = Codeplex.Data.DynamicJson.Parse(rd.Html.Trim());
            // With DynamicJson, errno() only tests that the field exists, so a reply without
            // errno, or with any nonzero value, gives false.
            if (par.errno() && (int)par.errno == 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region 解绑

        public static bool SetCouponUnite(string unionId, int printingId, int couponId)
        {
            // This payload uses a lowercase key and couponId, and it carries no order number,
            // unlike the New methods.
            var param = new
            {
                key = key,
                unionId = unionId,
                printingId = printingId,
                couponId = couponId
            };
            var http = new HttpHelper();
            var item = new HttpItem
            {
                URL = string.Format("{0}/unifiedcoupon/setunifiedcouponbyuserunboundxxc", apiUrl),//URL  
                Method = "post",//URL     可选项 默认为Get 
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(param),
                Expect100Continue = false
            };

            var rd = http.GetHtml(item);

            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, "[解绑优惠券]" + rd.Html + "[请求]" + MaskKey(item.Postdata));
            }

            if (rd.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return false;
            }
            var par = Codeplex.Data.DynamicJson.Parse(rd.Html.Trim());
            // state() checks the field exists and state must then be true: {"state":true} gives
            // true, while {"state":false} or a missing state gives false.
            if (par.state() && par.state)
            {
                return (bool)par.state;
            }
            return false;
        }

        /// <summary>
        /// Sends the same payload as SetCouponBindingNew and reads errno the same way; only the
        /// endpoint and the log tag differ.
        /// </summary>
        public static bool SetCouponUniteNew(string unionId, int printingId, int couponId, string orderNo)
        {
            var param = new
            {
                KEY = key,
                couponNumber = couponId,//优惠券编号
                unionId = unionId,
                printingId = printingId,
                money = 1000,
                tradeCode = orderNo,
                money2 = 0
            };
            var http = new HttpHelper();
            var item = new HttpItem
            {
                URL = "http://api.coupon-service.example/platform-framework/api/coupon/couponUnBind",//URL  
                Method = "post",//URL     可选项 默认为Get 
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(param),
                Expect100Continue = false
            };

            var rd = http.GetHtml(item);
            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, "[解绑优惠券新接口]" + rd.Html + "[请求]" + MaskKey(item.Postdata));
            }
            if (rd.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return false;
            }
            var par = Codeplex.Data.DynamicJson.Parse(rd.Html.Trim());
            if (par.errno() && (int)par.errno == 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        private static string MaskKey(string text)
        {
            // The guard keeps text unchanged when either string is empty, since string.Replace
            // throws ArgumentException for an empty oldValue.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(key))
            {
                return text;
            }
            return text.Replace(key, "***");
        }
    }



}
