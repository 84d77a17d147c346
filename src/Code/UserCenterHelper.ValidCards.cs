/*
 * Fetches a user's valid recharge cards for one printing location from a remote JSON service with
 * an HTTP POST, then filters the returned list and maps it into RechargeCard objects. It returns
 * null when the HTTP status is not OK or the response lacks a zero code or a list; otherwise it
 * returns a list that may be empty.
 */
using CsharpHttpHelper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 获取用户在打印点的有效充值卡列表
        /// </summary>
        /// <param name="id"></param>
        /// <param name="unionId"></param>
        /// <returns></returns>
        public static List<RechargeCard> GetUserRechargeCardList(int id, string unionId)
        {
            var http = new HttpHelper();
            // The unionId and printing id travel only in the query string, and no request body is
            // set here.
            var item = new HttpItem()
            {
                URL = string.Format("http://api.cardservice.example/platform-framework/api/Si0036/queryAllValid?unionid={0}&printingid={1}", unionId, id),
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Expect100Continue = false,
            };

            var result = http.GetHtml(item);

            // When debug equals 1, the URL, post data and raw response are logged as HTML
            // paragraphs before the status check, so failed calls are logged too.
            if (debug == 1)
            {
                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他,
                    string.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", item.URL, item.Postdata, result.Html));
            }

            // A non-OK status returns null, the same value as a bad payload, so callers cannot
            // tell the two apart from the result.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
                return null;

            var userCardJson = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());
            // code() and list() check that those members exist before they are read; a missing
            // code, a nonzero code or a missing list falls through to null.
            if (userCardJson.code() && userCardJson.code == 0 && userCardJson.list())
            {
                List<RechargeCard> rechargedRecords = new List<RechargeCard>();
                foreach (var item1 in userCardJson.list)
                {
                    // Only cards with a positive userpay and a positive balance are kept; all
                    // others are skipped.
                    if ((int)item1.userpay > 0 && (int)item1.balance > 0)
                    {
                        var c = new RechargeCard()
                        {
                            Id = (int)item1.id,
                            PrintingId = (int)item1.printingid,
                            PrintingName = item1.printingname.ToString(),
                            Name = item1.name.ToString(),
                            Memo = item1.memo() ? item1.memo.ToString() : "",
                            Balance = (int)item1.balance,
                            BalanceStr = string.Format("{0:F}", ((decimal)((int)item1.balance) / 100)),
                            BuyMoney = (int)item1.buymoney,
                            BuyMoneyStr = string.Format("{0:F}", ((decimal)((int)item1.buymoney) / 100)),
                            Money = (int)item1.money,
                            MoneyStr = string.Format("{0:F}", ((decimal)((int)item1.money) / 100)),
                            IsLimit = (int)item1.isLimit,
                            Valid = (int)item1.valid,
                            StTime = item1.sttime.ToString(),
                            EdTime = item1.edtime.ToString(),
                            CardNumber = item1.cardnumber.ToString(),
                            Discount = (int)item1.discount
                        };
                        rechargedRecords.Add(c);
                    }
                }
                // This returns an empty list, not null, when the call succeeds but no card passes
                // the filter.
                return rechargedRecords;
            }
            return null;
        }
    }
}
