/*
 * Asks the user center service whether a user may buy and activate a privilege card on a given
 * printer, and turns the reply into a bool. The query goes out as a POST with every value in the
 * URL. The reply is logged when debug is 1. The method returns true only when the status is OK,
 * the body parses as JSON, errno is 0 and both data flags read "true"; any other path returns
 * false.
 */
using System;
using System.Net;
using System.Text;
using Codeplex.Data;
using CsharpHttpHelper;
using PublicCommand;

namespace SharePint.Code
{
    /// <summary>
    /// 用户中心接口交互
    /// </summary>
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 根据unionid判断用户当前打印机能不能购买开通特权卡
        /// </summary>
        /// <param name="unionId">微信unionId</param>
        /// <param name="printingId">打印机id</param>
        /// <param name="balance">平台余额</param>
        /// <returns>是否可以购买开通</returns>
        public static bool UserBuyRechargeCardActive(string unionId, int printingId, int balance = 600)
        {
            HttpHelper httpHelper = new HttpHelper();
            HttpItem item;
            HttpResult result;

            // No Postdata is set, so the logged request part stays empty; the _T timestamp, down
            // to milliseconds, gives each call a distinct URL.
            item = new HttpItem()
            {
                URL = string.Format("http://api.usercenter.example/platform-framework/api/Si0036/queryUserHasCardAndPrintingHasCanBuyCard?unionid={0}&printingid={1}&balance={2}&_T={3:yyyyMMddHHmmssfff}", unionId, printingId, balance, DateTime.Now),         //URL     必需项    
                Method = "post",                                                                                                //URL     可选项 默认为Get  
                Encoding = Encoding.UTF8,
                ContentType = "application/json",      //返回类型    可选项有默认值  
                PostEncoding = Encoding.UTF8,
                Expect100Continue = false
            };
            result = httpHelper.GetHtml(item);
            //当前请求和响应存日志
            if (debug == 1) { FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("<p>【地址】{0}</p><p>【请求】{1}</p><p>【响应】{2}</p>", item.URL, item.Postdata, result.Html)); }
            // A non-OK status skips parsing entirely.
            if (result.StatusCode == HttpStatusCode.OK)
            {
                // Assumes a JSON body; text that DynamicJson cannot parse yields false.
                dynamic data;
                try { data = DynamicJson.Parse(result.Html.Trim()); }
                catch (Exception) { return false; }

                //处理异常情况
                if (data.errno() && data.errno == 0 && data.data() && data.data.PrintingHasCard() && data.data.userCarBalanceLessThenBlance())
                {
                    // Each flag's text must equal "true" exactly; any other value falls through to
                    // false.
                    if (data.data.PrintingHasCard.ToString() == "true" && data.data.userCarBalanceLessThenBlance.ToString() == "true")
                    {
                        return true;
                    }
                    // Both fields are present but at least one flag is not "true".
                    return false;
                }
                //处理完成
                return false;
            }
            return false;
        }
    }
}
