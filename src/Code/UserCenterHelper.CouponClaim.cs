/*
 * Claims a coupon for a user and checks whether a user already holds one, each by posting a JSON
 * body of the class-level key, the unionId and the coupon id to the coupon platform. Both methods
 * build a new HttpHelper per call, send synchronously and read the reply's errno field, treating
 * an HTTP status other than 200 or a missing or non-zero errno as failure. When the shared debug
 * flag is 1, the raw reply and the request arguments are written to the log file.
 */
using System;
using System.Text;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 领取优惠券
        /// </summary>
        /// <param name="unionId"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        public static ReceiveCouponResult ReceiveUserCoupon(string unionId,int cid)
        {

            // The anonymous object's property names become the JSON field names, e.g.
            // {"key":...,"unionId":"u1","cid":5}.
            var postdata =new { key=key,unionId=unionId,cid=cid };
            CsharpHttpHelper.HttpHelper http = new CsharpHttpHelper.HttpHelper();
            CsharpHttpHelper.HttpItem item = new CsharpHttpHelper.HttpItem()
            {
                URL = "http://api.coupon-platform.example/platform-framework/api/coupon/userGetCoupon",//URL     必需项
                Method = "post",//URL     可选项 默认为Get

                Encoding = Encoding.UTF8,

                ContentType = "application/json",

                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(postdata),
                Expect100Continue = false, //是否Expect:   100-continue，默认是true
            };
            CsharpHttpHelper.HttpResult result = http.GetHtml(item);
            // Logging runs before the status check, so replies from failed requests are logged
            // too.
            if (debug == 1)
            {
                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, "领券指定优惠券" + result.Html+"[请求]"+"unionId="+unionId+",cid="+cid);
            }
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return new ReceiveCouponResult() { State = false, Msg = "领取失败，请稍后再试" };
            }
            var objs = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());
            // errno() asks DynamicJson whether the field exists, so a reply without errno fails
            // this test before errno is compared with 0.
            if (objs.errno() && objs.errno==0)
            {
                return new ReceiveCouponResult() { State = true, Msg = "领取成功" };
            }
            // Reached when errno is missing or non-zero; the message matches the HTTP-failure
            // case, so callers cannot tell the two apart.
            return new ReceiveCouponResult() { State = false, Msg = "领取失败，请稍后再试" };
        }

        /// <summary>
        /// 查询个人优惠券领取状态
        /// </summary>
        /// <param name="unionId"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        public static bool GetReceiveUserCouponState(string unionId, int cid)
        {
            var postdata = new { key = key, unionId = unionId, cid = cid };
            CsharpHttpHelper.HttpHelper http = new CsharpHttpHelper.HttpHelper();
            CsharpHttpHelper.HttpItem item = new CsharpHttpHelper.HttpItem()
            {
                URL = "http://api.coupon-platform.example/platform-framework/api/coupon/userHasGetCoupon",//URL     必需项
                Method = "post",//URL     可选项 默认为Get

                Encoding = Encoding.UTF8,

                ContentType = "application/json",

                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(postdata),
                Expect100Continue = false, //是否Expect:   100-continue，默认是true
            };
            CsharpHttpHelper.HttpResult result = http.GetHtml(item);
            // Unlike ReceiveUserCoupon, a non-200 reply returns here before the debug log, so it
            // is never logged.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return false;
            }
            if (debug == 1)
            {
                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, "[用户是否领取优惠券]" + result.Html+"[请求]"+"unionId="+unionId+",cid="+cid);
            }
            var objs = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());
            // A claimed result needs errno 0 and a data field; without both the method returns
            // false.
            if (objs.errno() && objs.errno == 0 && objs.data())
            {
                // "Not claimed" is signalled by this exact data text rather than by errno; any
                // other data value is read as claimed.
                if (objs.data == "未领取优惠券")
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
