/*
 * Fetches one coupon from a remote API and maps its JSON reply into a CouponInfo. GetCoupon posts
 * a JSON body built from the shared key, the caller's ids and the satisfyMoney value to apiUrl. It
 * returns null for a non-OK status, and also for a reply whose state is missing or false. The key,
 * apiUrl and debug values are shared members of the partial class.
 */
using System;
using System.Web;
using PublicCommand;
using Codeplex.Data;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 获取优惠券
        /// </summary>
        /// <param name="unionId"></param>
        /// <param name="printingId"></param>
        /// <param name="couponId"></param>
        /// <returns></returns>
        public static CouponInfo GetCoupon(string unionId,int printingId,int couponId,int satisfyMoney)
        {
            CsharpHttpHelper.HttpHelper http = new CsharpHttpHelper.HttpHelper();
            CsharpHttpHelper.HttpItem item = new CsharpHttpHelper.HttpItem()
            {
                URL = string.Format("{0}/unifiedcoupon/getunifiedcouponbycid", apiUrl),
                Method = "post",
                Encoding = System.Text.Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = System.Text.Encoding.UTF8,
                Postdata = DynamicJson.Serialize(new ao<string, string, int, int, int,int>(key, unionId, printingId, couponId, satisfyMoney,2)),
                Expect100Continue = false
            };
            CsharpHttpHelper.HttpResult result = http.GetHtml(item);
            // A non-200 status returns null before the body is read or logged, so the caller
            // cannot tell a transport failure from a coupon that was not found.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }
            if (debug == 1)
            {
                // The key is replaced with asterisks in the logged request body; if the key is
                // empty or the body is null, the body is logged unchanged.
                string loggedPost = string.IsNullOrEmpty(key) || item.Postdata == null ? item.Postdata : item.Postdata.Replace(key, "***");
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, "[获取优惠券信息]" + result.Html + "[请求]" + loggedPost);
            }
            var o = DynamicJson.Parse(result.Html.Trim());
            // o.state() checks that the reply has a state member before it is read as a boolean,
            // so a reply without one returns null instead of throwing.
            if (o.state() && o.state)
            {
                CouponInfo info = new CouponInfo();
                info.couponid = (int)o.data.couponid;
                info.useModeName = (string)o.data.useModeName;
                info.couponName = (string)o.data.couponName;
                info.satisfyMoney = (int)o.data.satisfyMoney;
                info.satisfyMoneyY = (string)o.data.satisfyMoneyY;
                info.reductionMoney = (int)o.data.reductionMoney;
                info.reductionMoneyY = (string)o.data.reductionMoneyY;
                info.couponTimeStart = (string)o.data.couponTimeStart;
                info.couponTimeEnd = (string)o.data.couponTimeEnd;
                info.useMode = (int)o.data.useMode;
                info.obtainSource = (int)o.data.obtainSource;
                // The reply carries no printing name, so this is left empty.
                info.printingidName = "";
                // Unlike the casts above, isUsed goes through int.Parse, so the reply must give it
                // in a form int.Parse accepts, such as the string "1".
                info.isUsed = int.Parse(o.data.isUsed);
                return info;
            }
            return null;
        }

    }
}
