/*
 * Fetches one printing recharge card by id from a remote HTTP API and maps the JSON reply onto a
 * RechargeCard. The id travels in the query string of a POST with no body; the reply must have
 * status OK, a code of 0 and an si0035 object, or the method returns null. Money fields arrive as
 * integer hundredths and are also kept as two-decimal strings.
 */
using CsharpHttpHelper;
using Newtonsoft.Json;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.AdvancedAPIs.User;
using Senparc.Weixin.TenPay.V3;
using Senparc.Weixin.WxOpen.Containers;
using SharePint.Controllers;
using System;
using System.Text;
using System.Web;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 获取打印充值卡信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static RechargeCard GetPrintingRechargeCardInfo(int id)
        {
            // No Postdata is set, so the request body is empty and the id alone selects the card.
            var http = new HttpHelper();
            var item = new HttpItem
            {
                URL = "http://api.printcloud.example/platform-framework/api/Si0035/info?id=" + id,
                Method = "post",
                Encoding = System.Text.Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = System.Text.Encoding.UTF8,
                Expect100Continue = false
            };
            var result = http.GetHtml(item);
            // The URL, empty request and raw response are written to the log only when debug
            // equals 1.
            if (debug == 1)
            {
                //记录日志
                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他,
                    string.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", item.URL, item.Postdata, result.Html));
            }
            if (result.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Nothing here catches errors, so a malformed response body throws to the caller
                // instead of returning null.
                var json = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());
                // Calling json.code() or json.si0035() tests whether the property exists, so a
                // missing field falls through to null instead of throwing.
                if (json.code() && json.code == 0 && json.si0035())
                {
                    dynamic obj = json.si0035;
                    // Only memo is optional and becomes an empty string; for example, a balance of
                    // 1234 gives a BalanceStr of "12.34".
                    RechargeCard rc = new RechargeCard
                    {
                        Id = (int)obj.id,
                        PrintingId = (int)obj.printingid,
                        PrintingName = obj.printingname.ToString(),
                        Name = obj.name.ToString(),
                        Memo = obj.memo() ? obj.memo.ToString() : "",
                        Balance = (int)obj.balance,
                        BalanceStr = string.Format("{0:F}", (int)obj.balance / 100M),
                        BuyMoney = (int)obj.buymoney,
                        BuyMoneyStr = string.Format("{0:F}", (int)obj.buymoney / 100M),
                        Money = (int)obj.money,
                        MoneyStr = string.Format("{0:F}", (int)obj.money / 100M),
                        IsLimit = (int)obj.islimit,
                        Valid = (int)obj.valid,
                        StTime = obj.sttime.ToString(),
                        EdTime = obj.edtime.ToString()
                    };
                    return rc;
                }
            }
            return null;
        }
    }
}
