/*
 * Fetches a user's recharge cards from a remote HTTP API and turns the JSON reply into
 * RechargeCard objects. The one static method builds a POST request that carries its parameters in
 * the query string, can log the exchange, then parses the body with DynamicJson and maps each row.
 * When the call or payload fails it returns null rather than an empty list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Net;
using System.Drawing.Imaging;
using System.Text;


using System.Security.Cryptography;

using Codeplex.Data;
using jc = Codeplex.Data.DynamicJson;

using System.Data.OleDb;
using System.Data.SqlClient;

using ICSharpCode.SharpZipLib.Zip;


namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// Returns null when the HTTP status is not OK, when the reply lacks code or list, or when
        /// code is nonzero, so callers must check for null. id defaults to 0 and is sent as
        /// printingid as given.
        /// </summary>
        public static List<SharePint.Code.RechargeCard> GetUserUsedRechargeCardList(string unionId, int id=0)
        {
            CsharpHttpHelper.HttpHelper http = new CsharpHttpHelper.HttpHelper();
            // unionId and id are put into the query string without URL encoding, and no Postdata
            // is set.
            CsharpHttpHelper.HttpItem _item = new CsharpHttpHelper.HttpItem()
            {
                URL = "http://api.print-platform.example/platform-framework/api/Si0036/queryAllInValid?unionid="+ unionId+"&printingid="+id,
                Method = "post",//URL     可选项 默认为Get   
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Expect100Continue = false,
            };
            CsharpHttpHelper.HttpResult _result = http.GetHtml(_item);
            // The log is written before the status check, so failed responses are recorded too.
            if (debug == 1)
            {
                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, string.Format(@"<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", _item.URL, _item.Postdata, _result.Html));
            }
            //取回网页     
            if (_result.StatusCode != HttpStatusCode.OK) return null;
            var jsonStr = _result.Html.Trim();
            var o = jc.Parse(jsonStr);

            // code() and list() test whether those members exist before they are read, so a
            // missing field gives null instead of an exception.
            if (o.code() && o.code == 0 && o.list())
            {
                List<SharePint.Code.RechargeCard> list = new List<SharePint.Code.RechargeCard>();
                foreach (var row in o.list)
                {
                    // Amounts arrive as integers in hundredths, and each Str field divides by 100
                    // as a decimal before formatting with F. For example, a balance of 1234
                    // becomes "12.34" in a culture with a dot and two decimal digits. Memo falls
                    // back to "" when it is absent. Every other field is read directly and throws
                    // if it is missing.
                    list.Add(new SharePint.Code.RechargeCard()
                    {
                        Id = (int)row.id,
                        PrintingId = (int)row.printingid,
                        PrintingName = row.printingname.ToString(),
                        Name = row.name.ToString(),
                        Memo = row.memo() ? row.memo.ToString() : "",
                        Balance = (int)row.balance,
                        BalanceStr = string.Format("{0:F}", (decimal)(int)row.balance / 100),
                        BuyMoney = (int)row.buymoney,
                        BuyMoneyStr = string.Format("{0:F}", (decimal)(int)row.buymoney / 100),
                        Money = (int)row.money,
                        MoneyStr = string.Format("{0:F}", (decimal)(int)row.money / 100),
                        IsLimit = (int)row.isLimit,
                        Valid = (int)row.valid,
                        StTime= row.sttime.ToString(),
                        EdTime = row.edtime.ToString(),
                        CardNumber= row.cardnumber.ToString(),

                    });
                }
                // An empty list array gives an empty list, which is not the same as the null
                // failure result.
                return list;
            }
            else
            {
                return null;
            }
        }

    }
}
