/*
 * Fetches the coupons a user can apply to an order by posting the user, printing id and order
 * amount as JSON to the coupon service, then merges the two coupon lists in the reply into one
 * list of CouponInfo. Null means the call failed or the reply did not report success, while an
 * empty list means success with no coupons.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Linq.Expressions;
using System.Runtime.Serialization.Json;
using System.Net;
using System.Text;
using CsharpHttpHelper;
using PublicCommand;
using Codeplex.Data;
using Newtonsoft.Json;
using static PublicCommand.CommonPara;
namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
         public static List<CouponInfo> GetOrderCoupons(string unionId, int printingId, int satisfyMoney)
        {
            

            // The JSON body carries the key value in scope along with the caller's three values;
            // the property names become the JSON field names, so renaming one changes the request
            // the service receives.
            var RsaModel = new
            {
                key = key,
                unionId = unionId,
                printingId = printingId,
                satisfyMoney = satisfyMoney
            };
            HttpHelper h = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = string.Format("{0}/unifiedcoupon/getunifiedcouponlistbyprintingiduser", apiUrl),//URL      必需项
                Method = "post",//URL     可选项 默认为Get  
                Encoding = Encoding.UTF8,//编码格式，默认为NULL  
                ContentType = "application/json",//返回类型    可选项有默认值  
                PostEncoding = Encoding.UTF8,//Post的数据类型   可选项 默认为  Encoding.Default  
                Postdata = DynamicJson.Serialize(RsaModel),//Post数据       可选项 GET时不需要写  
                Expect100Continue = false
            };


            HttpResult result = h.GetHtml(item);
            // Any status other than 200 returns null without reading the body, so callers must
            // handle null.
            if (result.StatusCode != HttpStatusCode.OK)
                return null;
            // Only when debug equals 1 is the raw reply logged, together with the request values
            // but without the key.
            if (debug == 1)
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, "[获取订单可用优惠券]" + result.Html + "[请求]" + DynamicJson.Serialize(new { unionId = unionId, printingId = printingId, satisfyMoney = satisfyMoney }));
            // The body is trimmed before parsing. Calling a member as a method, as in state(),
            // asks DynamicJson whether that field exists, so a missing field reads as false
            // instead of throwing.
            var re = DynamicJson.Parse(result.Html.Trim());

            if (re.state() && re.state)
            {
                List<CouponInfo> sqlList = new List<CouponInfo>();
                // Platform coupons are added first, then those from CouponPrinngList: 2 and 3
                // entries give a list of 5 in that order. Either list may be absent or null and is
                // then skipped.
                if (re.data.CouponPlatformList() && re.data.CouponPlatformList != null)
                {
                    foreach (var i in re.data.CouponPlatformList)
                    {
                        // Platform entries get an empty printingidName.
                        sqlList.Add(new CouponInfo
                        {
                            couponid = (int)i.couponid,
                            useModeName = (string)i.useModeName,
                            couponName = (string)i.couponName,
                            satisfyMoney = (int)i.satisfyMoney,
                            satisfyMoneyY = (string)i.satisfyMoneyY,
                            reductionMoney = (int)i.reductionMoney,
                            reductionMoneyY = (string)i.reductionMoneyY,
                            couponTimeStart = (string)i.couponTimeStart,
                            couponTimeEnd = (string)i.couponTimeEnd,
                            useMode = (int)i.useMode,
                            obtainSource = (int)i.obtainSource,
                            printingidName = ""
                        });
                    }
                }
                if (re.data.CouponPrinngList() && re.data.CouponPrinngList != null)
                {
                    foreach (var j in re.data.CouponPrinngList)
                    {
                        // Entries from this list leave printingidName at its default instead of an
                        // empty string.
                        sqlList.Add(new CouponInfo
                        {
                            couponid = (int)j.couponid,
                            useModeName = (string)j.useModeName,
                            couponName = (string)j.couponName,
                            satisfyMoney = (int)j.satisfyMoney,
                            satisfyMoneyY = (string)j.satisfyMoneyY,
                            reductionMoney = (int)j.reductionMoney,
                            reductionMoneyY = (string)j.reductionMoneyY,
                            couponTimeStart = (string)j.couponTimeStart,
                            couponTimeEnd = (string)j.couponTimeEnd,
                            useMode = (int)j.useMode,
                            obtainSource = (int)j.obtainSource
                        });
                    }
                }

                return sqlList;
            }
            else
                return null;
        }
    }
}
