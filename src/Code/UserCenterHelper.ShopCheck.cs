/*
 * Asks a remote coupon service whether a user's coupon can be used at a given printing shop, and
 * holds lookups that turn page-size codes and coupon use-model ids into display names. The check
 * posts a JSON body and reads a status field and a data message from the reply.
 */
using System;
using System.Web;
using CsharpHttpHelper;
using System.Text;
using PublicCommand;
using System.Net;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {

        #region 自定义方法方法

        /// <summary>
        /// Any code not listed, including null, yields an empty string.
        /// </summary>
        private static string PageSizeChangeCode(string size) {
            switch (size) {
                case "3004": return "A0";
                case "3005": return "A1";
                case "3006": return "A2";
                case "3003": return "A3";
                case "3001": return "A4";
                case "3007": return "A5";
                case "3008": return "A6";
                case "3021": return "B1";
                case "3020": return "B2";
                case "3010": return "B4";
                case "3002": return "B5";
                case "3022": return "B6";
                case "3011": return "Letter";
                default: return "";
            }
        }

        //获取优惠券适用类型名称：0 通用券；1 PC券；2 快印券；3 文印券
        private static string GetUseModelName(int id) {
            // Ids outside 0 to 3 fall back to the "unknown" label.
            switch (id) {
                case 0:return "通用券";
                case 1:return "PC券";
                case 2:return "快印券";
                case 3:return "文印券";
                default:return "未知";
            }
        }


        public static bool GetUserCouponInPrintingCanUse(int printingId, int id) {
            // The anonymous object's member names become the JSON field names, so renaming them
            // changes the request body.
            var par = new { key, printingId, id };
            HttpHelper http = new HttpHelper();
            string access_tokenUrl = "http://api.coupon-service.example/platform-framework/api/coupon/getUserCanUse";
            HttpItem item = new HttpItem() {
                URL = access_tokenUrl,
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(par),
                Expect100Continue = false,
            };
            HttpResult result = http.GetHtml(item);
            // Any non-200 status counts as unusable, and the reply is neither logged nor parsed.
            if (result.StatusCode != HttpStatusCode.OK) {
                return false;
            }
            if (debug == 1) {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, "[打印券店铺是否可用]" + result.Html + "[请求]printingId=" + printingId + ",id=" + id);
            }

            dynamic jsonData = Codeplex.Data.DynamicJson.Parse(result.Html.Trim());
            // Calling errno() and data() as methods asks DynamicJson whether those fields exist,
            // so a reply missing either one gives false instead of throwing.
            if (jsonData.errno() && jsonData.errno == 0 && jsonData.data()) {
                // Only the exact text 可用 ("usable") gives true; any other data value gives false.
                if (jsonData.data == "可用") {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
