using CsharpHttpHelper;
using PublicCommand;
using System;
using System.Text;
using System.Web;

namespace SharePint.Code
{
    /// <summary>
    /// 用戶中心API接口調用幫助類
    /// </summary>
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 根據id 查詢卡充值記錄信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static RechargeCard GetUserRechargeCardInfo(int id)
        {
            // Returns the card record for the given id, or null when the request, the response
            // code or any field read fails.
            HttpHelper httpHelper = new HttpHelper();
            HttpItem httpItem = new HttpItem()
            {
                URL = "http://api.usercenter.example/platform-framework/api/Si0036/info?id=" + id,//URL     必需项
                Method = "post",//URL     可选项 默认为Get
                Encoding = Encoding.UTF8,//默认为GB2312
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Expect100Continue = false,
            };
            var html = httpHelper.GetHtml(httpItem);
            if (debug == 1)
            {
                // When debug equals 1, logs the URL, the post data and the raw response body
                // before anything is checked.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", httpItem.URL, httpItem.Postdata, html.Html));
            }
            // Any status other than 200 OK skips parsing and falls through to the final null.
            if (html.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string resultStr = html.Html.Trim();

                // This parse sits outside the try below, so a body that is not valid JSON throws
                // to the caller instead of returning null.
                dynamic dynObj = Codeplex.Data.DynamicJson.Parse(resultStr);
                // Calling a member as a method on a DynamicJson object tests whether it exists, so
                // the cast of code only runs once code is known to be present.
                if (dynObj.code() && (int)dynObj.code == 0 && dynObj.data())
                {
                    // A missing required field or a failed cast in the reads below throws and
                    // lands in the catch, which returns null.
                    try
                    {
                        RechargeCard rechargeCard = new RechargeCard();
                        {
                            rechargeCard.Id = (int)dynObj.data.id;
                            rechargeCard.PrintingId = (int)dynObj.data.printingid;
                            rechargeCard.PrintingName = dynObj.data.printingname.ToString();
                            rechargeCard.Name = dynObj.data.name.ToString();
                            rechargeCard.Memo = dynObj.data.memo() ? dynObj.data.memo.ToString() : "";
                            rechargeCard.Balance = (int)dynObj.data.balance;
                            // Amounts arrive as integers in hundredths; casting to decimal before
                            // dividing avoids integer division, so 1234 becomes "12.34" and 5
                            // becomes "0.05".
                            rechargeCard.BalanceStr = string.Format("{0:F}", (decimal)(int)dynObj.data.balance / 100);
                            rechargeCard.BuyMoney = (int)dynObj.data.buymoney;
                            rechargeCard.BuyMoneyStr = string.Format("{0:F}", (decimal)(int)dynObj.data.buymoney / 100);
                            rechargeCard.Money = (int)dynObj.data.money;
                            rechargeCard.MoneyStr = string.Format("{0:F}", (decimal)(int)dynObj.data.money / 100);
                            rechargeCard.IsLimit = (int)dynObj.data.islimit;
                            rechargeCard.Valid = (int)dynObj.data.valid;
                            // A null start or end time is stored as an empty string rather than
                            // failing.
                            rechargeCard.StTime = dynObj.data.sttime != null ? dynObj.data.sttime.ToString() : "";
                            rechargeCard.EdTime = dynObj.data.edtime != null ? dynObj.data.edtime.ToString() : "";
                            rechargeCard.CardNumber = dynObj.data.cardnumber.ToString();
                            return rechargeCard;
                        }

                    }
                    catch (Exception)
                    {
                        return null;
                    }


                }
            }
            // Reached when the status is not OK, code is absent or non-zero, or data is absent.
            return null;
        }
    }

}
