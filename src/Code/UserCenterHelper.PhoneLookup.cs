/*
 * Looks up a user's phone number by posting the shared key and a union id as JSON to a remote
 * user-platform endpoint, then reading the phone from the reply, with an empty string returned
 * whenever it cannot be obtained.
 */
using CsharpHttpHelper;
using PublicCommand;
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using Codeplex.Data;
using System.Text;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 获取用户手机号
        /// </summary>
        /// <param name="unionId"></param>
        /// <returns></returns>
        public static string GetUserPhone(string unionId)
        {
            var args = new
            {
                key = UserCenterHelper.key,
                unionId = unionId
            };

            var http = new HttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = "http://api.userplatform.example/platform-framework/api/coupon/getUserPhone",	//URL     必需项    
                Method = "post",//URL     可选项 默认为Get   
                Encoding = Encoding.UTF8,
                ContentType = "application/json",

                PostEncoding = Encoding.UTF8,
                Postdata = DynamicJson.Serialize(args),
                Expect100Continue = false,
            }; 

            HttpResult result = http.GetHtml(item);
            if (debug == 1)
            {
                // The raw reply is logged before the status check, so failed calls are recorded
                // too.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, "获取用户手机号" + result.Html + "[请求]" + unionId);
            }

            // Any non-200 status returns an empty string without parsing the body.
            if (result.StatusCode != System.Net.HttpStatusCode.OK) { return ""; }
           
            var json = DynamicJson.Parse(result.Html.Trim());
            // Calling a member like a method tests whether it exists, so errno must be 0 and
            // data.phone must be present before phone is read.
            if (json.errno() && json.errno == 0 && json.data() && json.data.phone())
            {
                // A phone that is present but null or empty also yields an empty string.
                if (json.data.phone != null && !string.IsNullOrEmpty(json.data.phone.ToString()))
                {
                    return json.data.phone.ToString();
                }
                return "";
            }
            return "";


        }

    }
}
