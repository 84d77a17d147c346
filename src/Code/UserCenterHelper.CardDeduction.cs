/*
 * Sends recharge-card deduction requests for an order to a remote user-center service as JSON
 * POSTs and turns each reply into a RechargeCardConsumeResult. Both overloads build the same kind
 * of request body, send it, optionally log the exchange, and then read the JSON reply. The first
 * overload includes the card id as the deduction type and only reports success. The second omits
 * the type, calls a different endpoint and also returns the deducted and undeducted amounts.
 */
using CsharpHttpHelper;
using Newtonsoft.Json;
using System;
using System.Web;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 充值卡扣费
        /// </summary>
        /// <returns></returns>
        public static RechargeCardConsumeResult RechargeCardConsume(string unionId, int printingId, int orderType, int cardId, string orderNo, int payMoney)
        {
            // The anonymous object becomes the JSON body: the card id is sent as deductionType and
            // the order number as number. The deduction time comes from the server's local clock
            // in 24-hour form.
            var param = new
            {
                unionId = unionId,
                deductionType = cardId,
                number = orderNo,
                operatorPlatform = 1,
                deductionMoney = payMoney,
                departmentId = printingId,
                deductionTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            var http = new HttpHelper();
            var item = new HttpItem()
            {
                URL = "http://api.usercenter.example/platform-framework/api/Si0036/deduction",
                Method = "post",
                Encoding = System.Text.Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = System.Text.Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(param),
                Expect100Continue = false,     //设置100-continue  
            };
            // GetHtml performs the POST and returns the status code and body text that every check
            // below uses.
            var result = http.GetHtml(item);
            //测试log
            if (debug == 1)
            {
                // When debug equals 1, the URL, request JSON and raw response are written as one
                // log entry.
                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, String.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", item.URL, item.Postdata, result.Html));
            }
            // Any non-200 status returns failure before parsing, so an error page never reaches
            // the JSON parser.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return new RechargeCardConsumeResult() { State = false, Msg = "充值卡扣费失败" };
            }
            var res = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());
            // Calling code() as a method asks DynamicJson whether the key exists. A reply without
            // code, or with code 1, therefore fails.
            if (res.code() && res.code == 0)
            {
                return new RechargeCardConsumeResult() { State = true, Msg = "充值卡扣费成功" };
            }
            return new RechargeCardConsumeResult() { State = false, Msg = "充值卡扣费失败" };
        }

        /// <summary>
        /// 充值卡扣费（不区分扣款类型）
        /// </summary>
        /// <returns></returns>
        public static RechargeCardConsumeResult RechargeCardConsume(string unionId, int printingId, string orderNo, int payMoney)
        {
            // This body matches the other overload except that it has no deductionType, and it is
            // posted to the deductionA endpoint.
            var param = new
            {
                unionId = unionId,
                number = orderNo,
                operatorPlatform = 1,
                deductionMoney = payMoney,
                departmentId = printingId,
                deductionTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            var http = new HttpHelper();
            var item = new HttpItem()
            {
                URL = "http://api.usercenter.example/platform-framework/api/Si0036/deductionA",
                Method = "post",
                Encoding = System.Text.Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = System.Text.Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(param),
                Expect100Continue = false,     //设置100-continue  
            };
            var result = http.GetHtml(item);
            //测试log
            if (debug == 1)
            {
                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, String.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", item.URL, item.Postdata, result.Html));
            }
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return new RechargeCardConsumeResult() { State = false, Msg = "充值卡扣费失败" };
            }
            var res = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());
            // The data key must also exist, because the success result reads two of its fields. A
            // code 0 reply without data still counts as failure.
            if (res.code() && res.code == 0 && res.data())
            {
                // Money takes data.deduction and WaitMoney takes data.nodeduction, each converted
                // to int.
                return new RechargeCardConsumeResult { State = true, Msg = "充值卡扣费成功", Money = (int)res.data.deduction, WaitMoney = (int)res.data.nodeduction };
            }
            return new RechargeCardConsumeResult() { State = false, Msg = "充值卡扣费失败" };
        }
    }
}
