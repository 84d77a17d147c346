/*
 * Wraps the current ASP.NET session and keeps an optional per-key expiry time under a companion
 * key ending in ExpirySuffix. Add sets that time and SetSession clears it. GetSession checks it on
 * each read and deletes both entries once expired.
 */
using System;
using System.Web;

namespace SharePint.Code
{
    /// <summary>
    /// Session 读写。Add 的过期时间只管该键（分钟），不改整个会话的超时。
    /// </summary>
    public class SessionHelper
    {
        private const string ExpirySuffix = "#expires";

        /// <summary>
        /// 读取值（过期或不存在为 null）
        /// </summary>
        public static object GetSession(string key)
        {
            var session = HttpContext.Current.Session;
            if (session == null) return null;
            // A value stored without Add has no companion DateTime, so it never expires here.
            var expires = session[key + ExpirySuffix] as DateTime?;
            // Expiry is checked only on read, so an expired entry stays in the session until the
            // next GetSession or Del.
            if (expires.HasValue && expires.Value < DateTime.Now)
            {
                Del(key);
                return null;
            }
            return session[key];
        }

        /// <summary>
        /// 读取字符串值（过期或不存在为 null）
        /// </summary>
        public static string Get(string key)
        {
            return GetSession(key)?.ToString();
        }

        /// <summary>
        /// 写入值，expires 分钟后该键失效
        /// </summary>
        public static void Add(string key, string value, int expires)
        {
            HttpContext.Current.Session[key] = value;
            // A zero or negative expires makes the value stale at once, so the next read returns
            // null.
            HttpContext.Current.Session[key + ExpirySuffix] = DateTime.Now.AddMinutes(expires);
        }

        /// <summary>
        /// 写入值（随会话失效）
        /// </summary>
        public static void SetSession(string key, object value)
        {
            HttpContext.Current.Session[key] = value;
            // Removing the companion key stops a deadline from an earlier Add from expiring this
            // new value.
            HttpContext.Current.Session.Remove(key + ExpirySuffix);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public static void Del(string key)
        {
            HttpContext.Current.Session.Remove(key);
            HttpContext.Current.Session.Remove(key + ExpirySuffix);
        }
    }
}
