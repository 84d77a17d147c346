/*
 * Marks a coupon as used by posting the coupon, user, printing and order identifiers as JSON to
 * the coupon platform's use endpoint, then reduces the reply to one success flag. The call is
 * synchronous and returns true only when the platform answers HTTP 200 with an errno of zero.
 */
using System;
using System.Web;
using PublicCommand;
using System.Net;
using System.Text;

using System.Web.Configuration;

using CsharpHttpHelper;
using Codeplex.Data;
namespace SharePint.Code
{
    /// <summary>
    /// 用户中心
    /// </summary>
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// Read once when the class is first used; a missing or non-numeric "debug" setting makes
        /// that first use throw.
        /// </summary>
        /// <summary>
        /// 使用优惠券接口，防止二次使用
        /// </summary>
        public static bool SetCouponUsedNew(string unionId, int printingId, int couponId, string orderNo) 
        {
            // Request body: couponType and sproId are sent as the fixed values 1000 and 0 on every
            // call.
            var pa = new
            {
                key = key,
                couponId = couponId,
                unionid = unionId,
                printingId = printingId,
                couponType = 1000,
                orderNo=orderNo,
                sproId=0
            };

            HttpHelper hp = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = "http://api.coupon-platform.example/platform-framework/api/coupon/couponUse",
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = DynamicJson.Serialize(pa),
                Expect100Continue = false
            };
            // Blocks until the response arrives.
            HttpResult result = hp.GetHtml(item);

            //记日志
            if (debug == 1)
            {
                // Every occurrence of key in the logged request is replaced with ***.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, "[使用优惠券完成新接口]" + result.Html + "[请求]" + item.Postdata.Replace(key, "***"));
            }

            // Any status other than 200 yields false without reading the body.
            if (result.StatusCode == System.Net.HttpStatusCode.OK)
            {
                dynamic json = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());
                // errno() tests whether the field exists, so a reply without errno returns false
                // instead of failing on the int cast.
                if (json.errno() && (int)(json.errno) == 0)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
    }
}
