/*
 * Sends a card purchase request for a user and printing point to a remote endpoint as a JSON POST,
 * and returns the order number the service assigns. It returns null when the HTTP status is not
 * OK, or when the reply lacks code 0 or an OrderNo.
 */
using CsharpHttpHelper;
using PublicCommand;
using System;
using System.Text;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 用户购买充值卡
        /// </summary>
        public static string UserWillBuyRechargeCard(string unionId, int printingId, int cardId)
        {
            var invoiceRequest = new { cardId = cardId, unionId = unionId, printingId = printingId };
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = $"http://api.printservice.example/platform-framework/api/Si0036/willbuycard",
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(invoiceRequest),
                Expect100Continue = false
            };
            HttpResult httpResult = http.GetHtml(item);
            // Logging runs before the status check, so failed replies are recorded too.
            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", item.URL, item.Postdata, httpResult.Html));
            }
            // Callers get null both here and on a rejected purchase, so the two cases look the
            // same to them.
            if (httpResult.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }
            var result = Codeplex.Data.DynamicJson.Parse(httpResult.Html.Trim());
            // With DynamicJson, calling a member as a method tests whether it exists. This lets a
            // reply missing code or OrderNo fall through to null instead of failing.
            if (result.code() && result.code == 0 && result.OrderNo())
            {
                return result.OrderNo.ToString();
            }
            return null;
        }

    }
}
