/*
 * Two static calls to the user-center HTTP API: one asks how much of a payment a recharge card can
 * cover, the other requests a deduction. Each builds an anonymous object, serializes it to JSON
 * and POSTs it synchronously through HttpHelper. When the partial class's debug flag is 1, it logs
 * the request and response. It then succeeds only on HTTP 200 with a JSON code of 0.
 */
using System;
using System.Text;
using System.Net;
using PublicCommand;
using CsharpHttpHelper;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// Returns a failure result rather than throwing for a non-200 reply or an unexpected JSON
        /// body.
        /// </summary>
        public static RechargeCardConsumeResult calcDeductionFee(string unionId, int printingId, string orderNo, int payMoney)
        {
            // The anonymous object's property names become the JSON keys, so renaming one changes
            // the request. The timestamp is local time in the given format.
            var data = new {
                sourceType = 0,
                timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                outTradeNo = orderNo,
                antiPyNum = 1,
                money = payMoney,
                printingId = printingId,
                unionId = unionId
            };
            HttpHelper httpHelper = new HttpHelper();
            HttpItem httpItem = new HttpItem()
            {
                URL = "http://api.usercenter.example/platform-framework/api/Si0036/calcDeductionFee",
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(data),
                Expect100Continue = false
            };
            HttpResult httpResult = httpHelper.GetHtml(httpItem);
            // Logging runs before the status check, so failed calls are logged too.
            if (UserCenterHelper.debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", httpItem.URL, httpItem.Postdata, httpResult.Html));
            }
            if (httpResult.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return new RechargeCardConsumeResult { State = false, Msg = "计算失败" };
            }
            dynamic json = Codeplex.Data.DynamicJson.Parse(httpResult.Html.Trim());
            // With DynamicJson, json.code() and json.data() test whether those keys exist, so a
            // reply missing either falls through to the failure result instead of throwing.
            if (json.code() && json.code == 0 && json.data())
            {
                // A reply {"code":0,"data":{"deduction":300,"nodeduction":200}} yields Money 300
                // and WaitMoney 200.
                return new RechargeCardConsumeResult { State = true, Msg = "计算成功", Money = (int)json.data.deduction, WaitMoney = (int)json.data.nodeduction };
            }
            return new RechargeCardConsumeResult { State = false, Msg = "计算失败" };
        }

        public static bool RechargeCardConsumeForOther(string unionId, int printingId, int payMoney)
        {
            // This request uses the lowercase key unionid and sends no order number, timestamp or
            // source type.
            var data = new
            {
                unionid = unionId,
                money = payMoney,
                printingId = printingId
            };
            HttpHelper httpHelper = new HttpHelper();
            HttpItem httpItem = new HttpItem()
            {
                URL = "http://api.usercenter.example/platform-framework/api/Si0036/deductionB",
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(data),
                Expect100Continue = false
            };
            HttpResult httpResult = httpHelper.GetHtml(httpItem);
            if (UserCenterHelper.debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", httpItem.URL, httpItem.Postdata, httpResult.Html));
            }
            if (httpResult.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return false;
            }
            dynamic json = Codeplex.Data.DynamicJson.Parse(httpResult.Html.Trim());
            // Only the code is checked here; the reply needs no data field.
            if (json.code() && json.code == 0)
            {
                return true;
            }
            return false;
        }
    }
}
