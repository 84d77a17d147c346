/*
 * Pushes a user's profile fields to the user-center HTTP API, identified by unionId and
 * authenticated with the class's shared key. Each overload builds an anonymous object, serializes
 * it to a JSON POST at its own endpoint under apiUrl, and optionally logs the raw reply. It
 * returns true only for an HTTP 200 reply whose JSON carries a true state and has a data member.
 */
using System;
using System.Net;
using System.Text;
using System.Web;
using CsharpHttpHelper;

namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 同步用户学校信息
        /// </summary>
        /// <param name="unionId"></param>
        /// <param name="school"></param>
        /// <param name="college"></param>
        /// <param name="profession"></param>
        /// <returns></returns>
        public static bool SyncUserInfo(string unionId, string school, string college, string profession)
        {
            // Property names become the JSON field names the endpoint reads, so renaming any of
            // them changes the request body.
            var data = new
            {
                key = SharePint.Code.UserCenterHelper.key,
                unionId = unionId,
                schoolName = school,
                collegeName = college,
                professionName = profession
            };
            var httpHelper = new HttpHelper();
            // With Expect100Continue off, the body goes with the headers instead of waiting for a
            // 100-continue reply.
            var httpItem = new HttpItem
            {
                URL = string.Format("{0}/unifieduser/setunifieduserschoolbywy",UserCenterHelper.apiUrl),
                Method = "post",
                Encoding = System.Text.Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = System.Text.Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(data),
                Expect100Continue = false
            };
            var httpResult = httpHelper.GetHtml(httpItem);
            // Logging happens before the status check, so non-200 replies are logged too, but only
            // when debug is exactly 1.
            if (debug == 1)
            {
                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, string.Format("【同步用户学校信息】：{0}", httpResult.Html));
            }
            // A non-200 status returns false without parsing the body.
            if (httpResult.StatusCode != System.Net.HttpStatusCode.OK) return false;
            var result = Codeplex.Data.DynamicJson.Parse(httpResult.Html.Trim());
            // In DynamicJson, state() and data() test whether the member exists, so state is read
            // only when present; for example {"state":true} yields false because data is missing.
            return result.state() && result.state && result.data();
        }

        /// <summary>
        /// 同步用户手机号码
        /// </summary>
        /// <param name="unionId"></param>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static bool SyncUserInfo(string unionId, string phone)
        {
            // Same request shape as the school overload, carrying only the phone number.
            var data = new
            {
                key = SharePint.Code.UserCenterHelper.key,
                unionId = unionId,
                phone = phone
            };
            var httpHelper = new HttpHelper();
            var httpItem = new HttpItem
            {
                URL = string.Format("{0}/unifieduser/setunifieduserphonebywy",UserCenterHelper.apiUrl),
                Method = "post",
                Encoding = System.Text.Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = System.Text.Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(data),
                Expect100Continue = false
            };
            var httpResult = httpHelper.GetHtml(httpItem);
            if (debug == 1)
            {
                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, string.Format("【同步用户手机号码信息】：{0}", httpResult.Html));
            }
            if (httpResult.StatusCode != System.Net.HttpStatusCode.OK) return false;
            var result = Codeplex.Data.DynamicJson.Parse(httpResult.Html.Trim());
            // Success rules match the school overload: status 200, state present and true, data
            // present.
            return result.state() && result.state && result.data();
        }
    }
}
