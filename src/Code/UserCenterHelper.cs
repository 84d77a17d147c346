/*
 * Posts user profile data to a user-center HTTP API and reports whether the API accepted it. Each
 * of the three methods builds an anonymous object that carries the class's key value as "state"
 * plus the user fields, serializes it to JSON, POSTs it with HttpHelper to a path under apiUrl,
 * logs the reply when debug is 1, and returns true only for an HTTP 200 reply whose JSON has state
 * true and a data member. SyncUserInfoByScan and the eight-argument SyncUserInfo send identical
 * bodies to the same endpoint. The school/phone overload uses a second endpoint. Only
 * SyncUserInfoByScan catches exceptions; the other two let them reach the caller.
 */
using CsharpHttpHelper;
using PublicCommand;
using System;
using System.Text;


namespace SharePint.Code
{
    /// <summary>
    /// 用户中心Helper
    /// </summary>
    public static partial class UserCenterHelper
    {
        #region 数据同步接口
        /// <summary>
        /// 更同步微众平台用户信息到用户中心
        /// </summary>
        /// <param name="openid"></param>
        /// <param name="unionId"></param>
        /// <param name="headImg"></param>
        /// <param name="nickName"></param>
        /// <param name="sex"></param>
        /// <param name="country"></param>
        /// <param name="province"></param>
        /// <param name="city"></param>
        /// <returns></returns>
        public static bool SyncUserInfo(string openid,string unionId, string headImg, string nickName, int sex, string country, string province, string city)
        {
            // The property names of this anonymous object become the JSON field names, so renaming
            // one changes what the endpoint receives; sex is sent as a number.
            var userinfo = new
            {
                state = key,
                openid = openid,
                unionid = unionId,
                headimgurl = headImg,
                nickname = nickName,
                sex = sex,
                country = country,
                province = province,
                city = city
            };

            // 请求
            var instance = new HttpHelper();
            // Expect100Continue is off, so the body goes out with the headers instead of waiting
            // for an interim 100 Continue reply.
            var item = new HttpItem
            {
                URL = string.Format("{0}/unifieduser/setunifieduserbywy", apiUrl),
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(userinfo),
                Expect100Continue = false
            };

            // 日志记录
            HttpResult hr = instance.GetHtml(item);
            // Only the response body is written here, not the request, so the key sent in the body
            // stays out of this log.
            if (debug == 1)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【同步用户信息】：{0}", hr.Html));
            }

            // 状态
            if (hr.StatusCode != System.Net.HttpStatusCode.OK) return false;

            // 数据
            dynamic d = Codeplex.Data.DynamicJson.Parse(hr.Html.Trim());
            // Reached only after a 200 status. With DynamicJson, calling a member as a method
            // tests whether it exists, so the order matters: state() guards the read of state, and
            // data() checks presence only. For example, {"state":true} gives false because data is
            // absent, and {"state":false,"data":1} gives false at the second test. A body that is
            // not JSON throws here.
            return d.state() && d.state && d.data();
        }

        /// <summary>
        /// 通过微众平台关注后更新用户信息
        /// </summary>
        /// <param name="openid"></param>
        /// <param name="unionId"></param>
        /// <param name="headImg"></param>
        /// <param name="nickName"></param>
        /// <param name="sex"></param>
        /// <param name="country"></param>
        /// <param name="province"></param>
        /// <param name="city"></param>
        /// <returns></returns>
        public static bool SyncUserInfoByScan(string openid, string unionId, string headImg, string nickName, int sex, string country, string province, string city)
        {
            // Any failure in building, sending, parsing or reading the reply falls to the catch
            // below, so callers always get a bool.
            try
            {
                var userinfo = new
                {
                    state = key,
                    openid = openid,
                    unionid = unionId,
                    headimgurl = headImg,
                    nickname = nickName,
                    sex = sex,
                    country = country,
                    province = province,
                    city = city
                };

                // 请求
                var instance = new HttpHelper();
                var item = new HttpItem
                {
                    URL = string.Format("{0}/unifieduser/setunifieduserbywy", apiUrl),
                    Method = "post",
                    Encoding = Encoding.UTF8,
                    ContentType = "application/json",
                    PostEncoding = Encoding.UTF8,
                    Postdata = Codeplex.Data.DynamicJson.Serialize(userinfo),
                    Expect100Continue = false
                };

                // 日志记录
                HttpResult hr = instance.GetHtml(item);
                if (debug == 1)
                {
                    // The key is replaced with "***" before the request body is logged. The empty
                    // check is needed because string.Replace throws when the value to find is
                    // empty, and in that case there is nothing to mask.
                    string logData = string.IsNullOrEmpty(key) ? item.Postdata : item.Postdata.Replace(key, "***");
                    Log.Info(string.Format("【关注同步用户信息】：{0}【结果】：{1}", logData, hr.Html));
                }

                // 状态
                if (hr.StatusCode != System.Net.HttpStatusCode.OK) return false;

                // 数据
                dynamic d = Codeplex.Data.DynamicJson.Parse(hr.Html.Trim());
                return d.state() && d.state && d.data();
            }
            catch (Exception ex)
            {
                Log.Info(string.Format("【关注同步用户信息报错】：{0}", ex.ToString()));
                // Failures are logged and reported as false, the same result as a rejected update.
                return false;
            }
        }

        /// <summary>
        /// 更微众用户信息到用户中心
        /// </summary>
        /// <param name="unionId"></param>
        /// <param name="school"></param>
        /// <param name="college"></param>
        /// <param name="profession"></param>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static bool SyncUserInfo(string unionId, string school, string college, string profession, string phone)
        {
            // Identifies the user by unionid alone; no openid or profile fields are sent.
            var userinfo = new
            {
                state = key,
                unionid = unionId,
                school = school,
                college = college,
                profession = profession,
                phone = phone
            };

            // 请求
            var instance = new HttpHelper();
            var item = new HttpItem
            {
                URL = string.Format("{0}/unifieduser/setunifieduserinfobywy", apiUrl),
                Method = "post",
                Encoding = Encoding.UTF8,
                ContentType = "application/json",
                PostEncoding = Encoding.UTF8,
                Postdata = Codeplex.Data.DynamicJson.Serialize(userinfo),
                Expect100Continue = false
            };

            // 日志记录
            HttpResult hr = instance.GetHtml(item);
            if (debug == 1)
            {
                // As in the first method, only the reply body is logged.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【同步用户手机号码】：{0}", hr.Html));
            }

            // 状态
            if (hr.StatusCode != System.Net.HttpStatusCode.OK) return false;

            // 数据
            dynamic d = Codeplex.Data.DynamicJson.Parse(hr.Html.Trim());
            // Same acceptance test as the other methods: state must exist and be true, and data
            // must be present.
            return d.state() && d.state && d.data();
        }
        #endregion
    }
}
