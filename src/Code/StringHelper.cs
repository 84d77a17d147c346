/*
 * Static helpers for random codes, Base64 text encoding, request details, file hashing, and email
 * and phone format checks. Random codes come from a cryptographic generator through the shared
 * Random helper. The request helpers need an active HTTP context.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace SharePint.Code
{
    /// <summary>
    /// 字符串工具
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// These 32 characters leave out I, O, 0 and 1.
        /// </summary>
        private const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        /// <summary>
        /// 随机码：flag 为 true 时字母加数字，否则纯数字
        /// </summary>
        public static string GetRecodeStr(int length, bool flag)
        {
            return Random(length, flag ? Letters : "0123456789");
        }

        /// <summary>
        /// 随机数字验证码
        /// </summary>
        public static string RandCode(int length)
        {
            return Random(length, "0123456789");
        }

        private static string Random(int length, string chars)
        {
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            var sb = new StringBuilder(length);
            // Each random byte picks chars[b % length]. With 32 characters each is equally likely
            // (256/32 = 8). With 10 digits, 0 to 5 each take 26 byte values and 6 to 9 take 25.
            foreach (var b in bytes) sb.Append(chars[b % chars.Length]);
            return sb.ToString();
        }

        /// <summary>
        /// 可逆编码（Cookie名与值）
        /// </summary>
        public static string Encode(string s)
        {
            // Produces Base64 of the UTF-8 bytes, so "ab" becomes "YWI="; this is encoding, not
            // encryption.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? ""));
        }

        /// <summary>
        /// Encode 的逆；无效输入返回空串
        /// </summary>
        public static string Decode(string s)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(s ?? ""));
            }
            catch (FormatException)
            {
                // Invalid Base64 gives an empty string, but bytes that are not valid UTF-8 do not
                // throw here.
                return "";
            }
        }

        /// <summary>
        /// 客户端IP
        /// </summary>
        public static string GetIP2()
        {
            var request = HttpContext.Current.Request;
            var forwarded = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            // Takes the first address in X-Forwarded-For when that header is present; otherwise it
            // uses the direct peer address.
            return string.IsNullOrEmpty(forwarded) ? request.UserHostAddress : forwarded.Split(',')[0].Trim();
        }

        public static bool isNull_str(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// 文件内容的MD5（小写十六进制）
        /// </summary>
        public static string GetMd5HashFromFile(this string fileName)
        {
            using (var file = File.OpenRead(fileName))
            using (var md5 = MD5.Create())
            {
                // Removes the dashes from BitConverter's output and lowercases it, unlike
                // Encrypt.MD5, which returns uppercase.
                return BitConverter.ToString(md5.ComputeHash(file)).Replace("-", "").ToLower();
            }
        }

        public static bool IsValidEmail(this string s)
        {
            return !string.IsNullOrEmpty(s) && Regex.IsMatch(s, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }

        /// <summary>
        /// 手机号码（11位，1开头）
        /// </summary>
        public static bool IsPhoneNo(this string s)
        {
            return !string.IsNullOrEmpty(s) && Regex.IsMatch(s, @"^1\d{10}$");
        }

        /// <summary>
        /// 当前地址：1 为完整URL，其他为路径加查询串
        /// </summary>
        public static string getNowURL(int mode)
        {
            var request = HttpContext.Current.Request;
            // Mode 1 returns scheme, host, path and query; any other mode returns the raw path and
            // query.
            return mode == 1 ? request.Url.AbsoluteUri : request.RawUrl;
        }
    }
}
