// Stands in for the local parts of Senparc.Weixin.WxOpen (not served): the mini-program login
// sessions (kept in ASP.NET's in-process cache, 2 days after last use) and the decryption of the
// mini program's encrypted data as WeChat documents it: AES-128-CBC, PKCS#7 padding, key =
// Base64-decoded session_key, IV = Base64-decoded iv, text = Base64-decoded encryptedData (JSON).
// Local code (the code-to-session call is in WxOpen.StandIn.cs).
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Caching;
using Newtonsoft.Json;

namespace Senparc.Weixin.WxOpen.Containers
{
    public class SessionBag
    {
        public string Key { get; set; }
        public string OpenId { get; set; }
        public string UnionId { get; set; }
        internal string SessionKey { get; set; }
        public Helpers.DecodedUserInfo DecodedUserInfo { get; set; }
    }

    public static class SessionContainer
    {
        /// <summary>Keeps a session under key (a new random key when null).</summary>
        public static SessionBag UpdateSession(string key, string openId, string sessionKey, string unionId)
        {
            var bag = new SessionBag { Key = key ?? Guid.NewGuid().ToString("N"), OpenId = openId, SessionKey = sessionKey, UnionId = unionId };
            HttpRuntime.Cache.Insert("WxOpenSession:" + bag.Key, bag, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromDays(2));
            return bag;
        }

        /// <summary>The session, or null when there is none (or it has expired).</summary>
        public static SessionBag GetSession(string key) => key == null ? null : HttpRuntime.Cache.Get("WxOpenSession:" + key) as SessionBag;
    }
}

namespace Senparc.Weixin.WxOpen.Helpers
{
    public class DecodedUserInfo
    {
        public string unionId { get; set; }
    }

    public class DecodedPhoneNumber
    {
        public string phoneNumber { get; set; }
        public string purePhoneNumber { get; set; }
        public string countryCode { get; set; }
        public Watermark watermark { get; set; }
    }

    public class Watermark
    {
        public string appid { get; set; }
        public long timestamp { get; set; }
    }

    public static class EncryptHelper
    {
        public static DecodedUserInfo DecodeUserInfoBySessionId(string sessionId, string encryptedData, string iv) =>
            JsonConvert.DeserializeObject<DecodedUserInfo>(Decrypt(sessionId, encryptedData, iv));

        public static DecodedPhoneNumber DecryptPhoneNumber(string sessionId, string encryptedData, string iv) =>
            JsonConvert.DeserializeObject<DecodedPhoneNumber>(Decrypt(sessionId, encryptedData, iv));

        private static string Decrypt(string sessionId, string encryptedData, string iv)
        {
            var session = Containers.SessionContainer.GetSession(sessionId) ?? throw new InvalidOperationException("No session " + sessionId);
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Convert.FromBase64String(session.SessionKey);
                aes.IV = Convert.FromBase64String(iv);
                byte[] data = Convert.FromBase64String(encryptedData);
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
