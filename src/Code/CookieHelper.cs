/*
 * Wraps cookies for the current HttpContext. The "En/De" methods pass names and values through
 * StringHelper.Encode and then URL encoding before reaching the plain set, read and delete logic,
 * and they reverse that order when reading. A cookie written by addEnCookie is found only through
 * getDeCookie or delEDCookie, because those rebuild the same encoded name. GetCookieFromString
 * separately parses text into a System.Net CookieCollection.
 */
using System;
using System.Net;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;

namespace SharePint.Code
{
    public class CookieHelper
    {
        /// <summary>
        /// StringHelper.Encode runs first and UrlEncode second; getDeCookie undoes the two steps in
        /// reverse order.
        /// </summary>
        public static void addEnCookie(string cookiename, string cookievalue,DateTime expires)
        {
            SetCookie(HttpUtility.UrlEncode(StringHelper.Encode(cookiename)), HttpUtility.UrlEncode(StringHelper.Encode(cookievalue)), expires);
        }
        public static void addEnCookie(string cookiename, string cookievalue)
        {
            SetCookie(HttpUtility.UrlEncode(StringHelper.Encode(cookiename)), HttpUtility.UrlEncode(StringHelper.Encode(cookievalue)), DateTime.Now.AddDays(3));
        }
        public static string getDeCookie(string cookiename)
        {
            // The name is encoded exactly as on write so it matches the stored key; a missing
            // cookie reaches the decoders as an empty string.
            return StringHelper.Decode(HttpUtility.UrlDecode(getCookieValue(HttpUtility.UrlEncode(StringHelper.Encode(cookiename)))));
        }
        public static void delEDCookie(string cookiename)
        {
            
            var cookie = HttpContext.Current.Request.Cookies[HttpUtility.UrlEncode(StringHelper.Encode(cookiename))];
            if (cookie != null)
            {
                // A cookie is removed by sending the request copy back with an expiry three years
                // in the past, so the browser drops it; when the cookie is absent nothing is
                // written.
                cookie.Expires = DateTime.Now.AddYears(-3);
                HttpContext.Current.Response.Cookies.Add(cookie);
            }
        }

        /// <summary> 
        /// 写cookie值 
        /// </summary> 
        /// <param name="cookiename">名称</param> 
        /// <param name="cookievalue">值</param> 
        /// <param name="expires">过期时间</param>
        public static void SetCookie(string cookiename, string cookievalue, DateTime expires)
        {
            HttpCookie myCookie = new HttpCookie(cookiename)
            {
                Value = cookievalue,
                Expires = expires
            };
            HttpContext.Current.Response.Cookies.Add(myCookie);
        }
        /// <summary> 
        /// 写cookie值 
        /// </summary> 
        /// <param name="cookiename">名称</param> 
        /// <param name="cookievalue">值</param> 
        public static void SetCookie(string cookiename, string cookievalue)
        {
            SetCookie(cookiename, cookievalue, DateTime.Now.AddDays(1));
        }

        /// <summary> 
        /// 读cookie值 
        /// </summary> 
        /// <param name="cookiename">名称</param> 
        public static string getCookieValue(string cookiename)
        {
            HttpCookie myCookie = HttpContext.Current.Request.Cookies[cookiename];

            string str = string.Empty;
            if (myCookie != null)
            {
                str = myCookie.Value;
            }
            return str;
        }
        /// <summary>
        /// 删除cookie
        /// </summary>
        /// <param name="cookiename"></param>
        public static void delCookie(string cookiename)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies[cookiename];
            if (cookie != null)
            {
                cookie.Expires = DateTime.Now.AddYears(-3);
                HttpContext.Current.Response.Cookies.Add(cookie);
            }
        }

        /// <summary>
        /// 将字符串转成cookie
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static CookieCollection GetCookieFromString(string str)
        {
            // Each match is one or more name=value pairs, each ended by ':' or ',', followed by a
            // Domain and a Path shared by those pairs. For "a=1,b=2,Domain=x.com,Path=/;" group 1
            // captures twice, giving cookies a=1 and b=2, both with domain x.com and path /.
            const string pattern = @"((?<name>.+?)=(?<value>.+?)[:,])+?Domain=(?<domain>.+?),Path=(?<path>[^;]+);?";
            var cookieCollection = new CookieCollection();
            // Capture i of the name group and capture i of the value group come from the same
            // repetition of group 1, so indexing both by i pairs each name with its own value.
            Regex.Matches(str, pattern).Cast<Match>()
                .SelectMany(m => Enumerable.Range(0, m.Groups[1].Captures.Count).Select(i => new Cookie(m.Groups["name"].Captures[i].Value, m.Groups["value"].Captures[i].Value, m.Groups["path"].Value, m.Groups["domain"].Value)))
                .ToList()
                .ForEach(c => cookieCollection.Add(c));
            return cookieCollection;
        }
    }
}
