/*
 * Fetches the recharge cards of one print booking from a remote platform API, passing the booking
 * id as a query parameter in a POST. It maps each JSON entry into a RechargeCard that holds both
 * raw integer amounts and formatted strings, and returns null when the HTTP call or the response
 * code fails.
 */
using Codeplex.Data;
using CsharpHttpHelper;
using PublicCommand;
using Senparc.Weixin.MP.CommonAPIs;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 获取打印预约下的充值卡
        /// </summary>
        public static List<RechargeCard> GetPrintingRechargeCardList(int id)
        {
            HttpHelper hp = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = string.Format("http://api.printplatform.example/platform-framework/api/Si0035/queryAll?printingid={0}", id),//URL     必需项    
                Method = "post",
                Encoding = System.Text.Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = System.Text.Encoding.UTF8,
                Expect100Continue = false
            };

            HttpResult result = hp.GetHtml(item);

            // When the shared debug flag is 1, the URL, request body and raw response are logged
            // before the status check, so failed calls are recorded too.
            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", item.URL, item.Postdata, result.Html));
            }
            // A non-200 status yields null rather than an empty list, so callers must handle null.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }

            var obj = DynamicJson.Parse(result.Html.Trim());
            // DynamicJson calls such as code() and list() test whether the property exists, so a
            // response missing either one falls through to null instead of throwing.
            if (obj.code() && obj.code == 0 && obj.list())
            {
                List<RechargeCard> list = new List<RechargeCard>();
                foreach (var info in obj.list)
                {
                    // Amounts are divided by 100 and formatted with F, so a balance of 1234
                    // becomes "12.34" under a culture with two default decimals. Memo defaults to
                    // empty when absent, while the other fields are read without checks.
                    list.Add(new RechargeCard()
                    {
                        Id = (int)info.id,
                        PrintingId = (int)info.printingid,
                        PrintingName = info.printingname.ToString(),
                        Name = info.name.ToString(),
                        Memo = info.memo() ? info.memo.ToString() : "",
                        Balance = (int)info.balance,
                        BalanceStr = string.Format("{0:F}", (decimal)(int)info.balance / 100),
                        BuyMoney = (int)info.buymoney,
                        BuyMoneyStr = string.Format("{0:F}", (decimal)(int)info.buymoney / 100),
                        Money = (int)info.money,
                        MoneyStr = string.Format("{0:F}", (decimal)(int)info.money / 100),
                        IsLimit = (int)info.islimit,
                        Valid = (int)info.valid,
                        StTime = info.sttime.ToString(),
                        EdTime = info.edtime.ToString()
                    });
                }
                // An empty list comes back when code is 0 but the list has no entries.
                return list;
            }

            // Reached when code is missing or non-zero, or when list is absent.
            return null;
        }
    }
}
