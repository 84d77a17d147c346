/*
 * Fetches one page of a user's recharge-card usage records from the print service API and maps
 * them into a RechargeCardRecordPage. The request carries the union id and page number with a
 * fixed page size of 10. When the class's debug flag is 1, the exchange is logged. A non-OK status
 * or a reply missing the expected fields yields null. Each record also triggers a
 * GetUserRechargeCardInfo lookup for its card.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using CsharpHttpHelper;
using PublicCommand;
using Codeplex.Data;

namespace SharePint.Code
{
    /// <summary>
    /// 用户中心
    /// </summary>
    public static partial class UserCenterHelper
    {
        public static RechargeCardRecordPage GetUserRechargeCardRecords(string unionId, int page)
        {
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = string.Format("http://api.printservice.example/platform-framework/api/Si0037/list?unionid={0}&page={1}&size=10",unionId,page),
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Expect100Continue = false
            };
            HttpResult result = http.GetHtml(item);
            if(debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", item.URL, item.Postdata, result.Html));
            }
            if(result.StatusCode != HttpStatusCode.OK)
            {
                // Callers get the same null here as for a malformed or non-zero-code reply, so
                // they cannot tell the two apart.
                return null;
            }
            //解析
            dynamic o = DynamicJson.Parse(result.Html.Trim());
            // The calls with no arguments test whether a field is present. count() only checks
            // that the field exists, so a count of 0 still passes.
            if(o.code() && (int)o.code == 0 && o.list() && o.list.count() && o.list.totalPages() && o.list.data())
            {
                List<RechargeCardRecord> ls = new List<RechargeCardRecord>();
                foreach(dynamic r in o.list.data)
                {
                    ls.Add(new RechargeCardRecord()
                    {
                        Id = (int)r.id,
                        CardId = (int)r.cardId,
                        RechargeCard = GetUserRechargeCardInfo((int)r.cardId),             //充值卡
                        CreateTime = r.createTime.ToString(),
                        OrderNo = r.orderNo.ToString(),
                        PrintingId = (int)r.printingid,
                        PrintingName = r.printingname() ? r.printingname.ToString() : "********",
                        PayMoney = (int)r.paymoney,
                        PayMoneyStr = string.Format("{0:F}", ((decimal)(int)r.paymoney) / 100),
                        CardBalance = (int)r.cardbalance,        //充值卡余额,单位分
                        CardBalanceStr = string.Format("{0:F}", ((decimal)(int)r.cardbalance) / 100),   //充值卡余额,单位元
                    });
                }
                return new RechargeCardRecordPage()
                {
                    Count = (int)o.list.count,
                    TotalPages = (int)o.list.totalPages,
                    List = ls
                };
            }
            return null;
        }
    }
}
