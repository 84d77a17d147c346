/*
 * Fetches the print order for an openId from a remote HTTP service and returns a PrintOrderResult
 * whose State is true only for an HTTP 200 reply whose JSON code is 0; every other outcome yields
 * State false.
 */
using Codeplex.Data;
using CsharpHttpHelper;
using PublicCommand;
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        //pc自助打印
        public static PrintOrderResult GetPcPrintOrder(string openId)
        {
            //1.获取订单
            try
            {

                //订单
                HttpHelper httpHelper = new HttpHelper();
                HttpItem httpItem = new HttpItem()
                {
                    URL = "http://api.printorders.example/wx/wxGetOrder?openId=" + openId,
                    Method = "get",
                    Encoding = Encoding.UTF8,
                    ContentType = "application/json",
                    PostEncoding = Encoding.UTF8,
                    Expect100Continue = false
                };
                HttpResult httpResult = httpHelper.GetHtml(httpItem);
                // Any status other than 200 fails without reading the body.
                if (httpResult.StatusCode != HttpStatusCode.OK)
                {
                    return new PrintOrderResult() { State = false };
                }
                dynamic json = DynamicJson.Parse(httpResult.Html.Trim());

                // Calling json.code() first checks that the member exists, so a reply lacking code
                // takes the failure branch instead of throwing on the cast.
                if (json.code() && (int)json.code == 0)
                {
                    // The data member is turned into the order number via ToString.
                    return new PrintOrderResult() { State = true, OrderNo = json.data.ToString() };
                }
                else
                {
                    return new PrintOrderResult() { State = false };
                }
            }
            catch (Exception e)
            {
                // Any exception, such as malformed JSON or a non-numeric code, is logged and
                // reported as State false, so callers never receive an exception.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【PC自助打印订单】：{0}", e));
                return new PrintOrderResult() { State = false };
            }

        }

    }
}
