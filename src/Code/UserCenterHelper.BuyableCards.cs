/*
 * Fetches the recharge cards for one printing id from the remote service and keeps only those the
 * given user may buy. It posts a JSON request and parses the reply dynamically. Each card's
 * integer amounts are copied into RechargeCard objects together with display strings that divide
 * them by 100. The method returns null on any failure.
 */
using CsharpHttpHelper;
using System;
using System.Collections.Generic;
using System.Web;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {

        #region 充值相关接口
        /// <summary>
        /// Returns null when the HTTP status is not OK, or when the reply lacks a zero code or a
        /// list. Returns an empty list when no card passes the purchase check.
        /// </summary>
        public static List<RechargeCard> GetPrintingRechargeCardListForUser(int id, string unionId)
        {

            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = $"http://api.printservice.example/platform-framework/api/Si0035/queryAll?printingid={id}",
                Method = "post",    //URL     可选项 默认为Get  
                Encoding = System.Text.Encoding.UTF8, //编码格式（utf-8,gb2312,gbk）     可选项 默认类会自动识别  
                ContentType = "application/json",    //返回类型    可选项有默认值  
                PostEncoding = System.Text.Encoding.UTF8,     //Post的数据编码格式（utf-8,gb2312,gbk）     可选项 默认为utf-8（以当前配置文件中指定的编码格式为准）  
                Expect100Continue = false, //Expect的值。资料特殊情况下该值需要设置为False表示为永久
            };

            HttpResult result = http.GetHtml(item);

            // Logging happens before the status check, so the URL, request and response are
            // written even for failed calls.
            if (debug == 1)
            {
                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他,
                    $@"<p>【地址】{item.URL}</p><p>【请求】{item.Postdata}</p><p>【响应】{result.Html}</p>");
            }

            if (result.StatusCode != System.Net.HttpStatusCode.OK) return null;

            dynamic res = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());

            // res.code() and res.list() test that those JSON members exist before they are read,
            // so a reply missing either falls through to the null return.
            if (res.code() && res.code == 0 && res.list())
            {
                List<RechargeCard> lists = new List<RechargeCard>();

                // 获取数据
                foreach (var r in res.list)
                {
                    // 检查是否可以购买
                    if (!UserCanBuyRechargeCard(unionId, id, (int)r.id)) continue;

                    // Cards that UserCanBuyRechargeCard rejects for this unionId are skipped
                    // above. Each Str field divides the integer amount by 100M and formats it with
                    // F, so a balance of 1250 becomes 12.50 in a culture using two decimal digits.
                    // Memo becomes an empty string when absent.
                    RechargeCard t = new RechargeCard
                    {
                        Id = (int)r.id,
                        PrintingId = (int)r.printingid,
                        PrintingName = r.printingname.ToString(),
                        Name = r.name.ToString(),
                        Memo = r.memo() ? r.memo.ToString() : "",
                        Balance = (int)r.balance,
                        BalanceStr = $"{(int)r.balance / 100M:F}",
                        BuyMoney = (int)r.buymoney,
                        BuyMoneyStr = $"{(int)r.buymoney / 100M:F}",
                        Money = (int)r.money,
                        MoneyStr = $"{(int)r.money / 100M:F}",
                        IsLimit = (int)r.islimit,
                        Valid = (int)r.valid,
                        StTime = r.sttime.ToString(),
                        EdTime = r.edtime.ToString()
                    };

                    lists.Add(t);
                }
                return lists;
            }
            return null;
        }
        #endregion
    }

}
