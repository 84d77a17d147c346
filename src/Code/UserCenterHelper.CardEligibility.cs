/*
 * Asks a remote canBuy endpoint whether a user may buy a recharge card and turns its answer into a
 * boolean. The method posts a JSON body and logs the exchange when debug is 1. It returns true
 * only on HTTP 200 with a JSON code of 0.
 */
namespace SharePint.Code{

    using CsharpHttpHelper;
    using Codeplex.Data;
    using PublicCommand;
    using System;
    using System.Text;

 public static partial class UserCenterHelper
    {
        /// <summary>
        /// 用户是否可以购买充值卡
        /// </summary>
        public static bool UserCanBuyRechargeCard(string unionId, int printingId, int cardId)
        {
           

            // The caller's values are renamed to the service's field names: cardId goes out as
            // cardQty and printingId as bizCode.
            var canBuy = new
            {
                cardQty = cardId,
                weiXinUnionId = unionId ,
                bizCode = printingId,
            };

            var httpHelper = new HttpHelper();
            var url = "http://api.platform.example/platform-framework/api/Si0036/canBuy";
            var httpItem = new HttpItem()
            {
                URL = url,
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = DynamicJson.Serialize(canBuy),
                Expect100Continue = false,
            };
            var result = httpHelper.GetHtml(httpItem);
            if (debug == 1)
            {
                // 调试代码 --start
                FileCommand.CreateInstance().WriteLog(ErrorType.其他,
                    string.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", httpItem.URL, httpItem.Postdata, result.Html));
                // 调试代码 --end
            }
            // A non-200 status is reported as not allowed, without reading the body.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return false;
            }
            dynamic value = DynamicJson.Parse(result.Html.Trim());

            // The code() call tests whether the code member exists, so a reply without it returns
            // false instead of throwing.
            if (value.code() && value.code == 0)
            {
                return true;
            }
            return false;
        }
    }
}
