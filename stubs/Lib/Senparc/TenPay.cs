// Stands in for the local parts of Senparc.Weixin.TenPay (not served): random strings, time stamps,
// the signed request data, the JSAPI pay signature and the check of a payment notice. Signing follows
// WeChat Pay's documented rule: parameters with a value, except sign, sorted by name (ASCII), joined
// as k=v&…, then "&key=" + merchant key, MD5 in upper-case hex. Local code (the server calls are in
// TenPay.StandIn.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace Senparc.Weixin.TenPay
{
    public enum TenPayV3Type
    {
        JSAPI
    }
}

namespace Senparc.Weixin.TenPay.V2
{
    public static class TenPayUtil
    {
        private static readonly Random Random = new Random();

        /// <summary>length random digits.</summary>
        public static string BuildRandomStr(int length)
        {
            lock (Random)
                return string.Concat(Enumerable.Range(0, length).Select(_ => Random.Next(10)));
        }
    }
}

namespace Senparc.Weixin.TenPay.V3
{
    public static class TenPayV3Util
    {
        /// <summary>Unix time in seconds.</summary>
        public static string GetTimestamp() => DateTimeOffset.Now.ToUnixTimeSeconds().ToString();

        /// <summary>32 random hex characters.</summary>
        public static string GetNoncestr() => Guid.NewGuid().ToString("N").ToUpper();

        internal static string CreateMd5Sign(IDictionary<string, string> parameters, string key)
        {
            string text = string.Join("&", parameters.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value))
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + "&key=" + key;
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }

        internal static Dictionary<string, string> Signed(Dictionary<string, string> parameters, string key)
        {
            parameters["sign"] = CreateMd5Sign(parameters, key);
            return parameters;
        }
    }

    /// <summary>The signed parameters of a JSAPI unified order (total_fee in fen).</summary>
    public class TenPayV3UnifiedorderRequestData
    {
        internal readonly string Key;
        internal readonly Dictionary<string, string> Parameters;

        public TenPayV3UnifiedorderRequestData(string appId, string mchId, string body, string outTradeNo, int totalFee, string spbillCreateIp,
            string notifyUrl, TenPayV3Type tradeType, string openid, string key, string nonceStr)
        {
            Key = key;
            Parameters = TenPayV3Util.Signed(new Dictionary<string, string>
            {
                ["appid"] = appId, ["mch_id"] = mchId, ["nonce_str"] = nonceStr, ["body"] = body, ["out_trade_no"] = outTradeNo,
                ["total_fee"] = totalFee.ToString(), ["spbill_create_ip"] = spbillCreateIp, ["notify_url"] = notifyUrl,
                ["trade_type"] = tradeType.ToString(), ["openid"] = openid
            }, key);
        }
    }

    /// <summary>The signed parameters of a payout to an openid (amount given in yuan, sent in fen).</summary>
    public class TenPayV3TransfersRequestData
    {
        internal readonly Dictionary<string, string> Parameters;

        public TenPayV3TransfersRequestData(string appId, string mchId, string deviceInfo, string nonceStr, string partnerTradeNo, string openId,
            string key, string checkName, string reUserName, decimal amount, string desc, string spbillCreateIp, string subAppId = null, string subMchId = null)
        {
            Parameters = TenPayV3Util.Signed(new Dictionary<string, string>
            {
                ["mch_appid"] = appId, ["mchid"] = mchId, ["device_info"] = deviceInfo, ["nonce_str"] = nonceStr,
                ["partner_trade_no"] = partnerTradeNo, ["openid"] = openId, ["check_name"] = checkName, ["re_user_name"] = reUserName,
                ["amount"] = ((int)Math.Round(amount * 100)).ToString(), ["desc"] = desc, ["spbill_create_ip"] = spbillCreateIp
            }, key);
        }
    }

    public static partial class TenPayV3
    {
        /// <summary>paySign for WeixinJSBridge: appId, nonceStr, package, signType, timeStamp signed as above.</summary>
        public static string GetJsPaySign(string appId, string timeStamp, string nonceStr, string package, string key, string signType = "MD5")
        {
            return TenPayV3Util.CreateMd5Sign(new Dictionary<string, string>
            {
                ["appId"] = appId, ["timeStamp"] = timeStamp, ["nonceStr"] = nonceStr, ["package"] = package, ["signType"] = signType
            }, key);
        }
    }

    /// <summary>A payment notice: the &lt;xml&gt; body of the current request, read as name/value pairs.</summary>
    public class ResponseHandler
    {
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();
        private string _key;

        public ResponseHandler(HttpContextBase httpContext)
        {
            Stream body = httpContext?.Request.InputStream ?? HttpContext.Current.Request.InputStream;
            if (body.CanSeek)
                body.Position = 0;
            try
            {
                foreach (XElement element in XDocument.Load(body).Root.Elements())
                    _parameters[element.Name.LocalName] = element.Value;
            }
            catch (XmlException)
            {
                // Not XML: no parameters, so the notice is not signed.
            }
        }

        public void SetKey(string key) => _key = key;

        public string GetParameter(string parameter) => _parameters.TryGetValue(parameter, out string value) ? value : "";

        public bool IsTenpaySign() =>
            GetParameter("sign") != "" && string.Equals(TenPayV3Util.CreateMd5Sign(_parameters, _key), GetParameter("sign"), StringComparison.OrdinalIgnoreCase);
    }
}
