// Stands in for the message parts of Senparc.Weixin.MP (not served): the server-check signature,
// the callback's query model, and the typed request and reply messages of WeChat's documented
// message XML (plain-text mode). Local code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Senparc.NeuChar.Entities;

namespace Senparc.Weixin.MP
{
    public static class CheckSignature
    {
        /// <summary>SHA1 (lower-case hex) of token, timestamp and nonce sorted and joined.</summary>
        public static string GetSignature(string timestamp, string nonce, string token)
        {
            var parts = new[] { token ?? "", timestamp ?? "", nonce ?? "" };
            Array.Sort(parts, StringComparer.Ordinal);
            using (var sha1 = SHA1.Create())
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(parts))).Select(b => b.ToString("x2")));
        }

        public static bool Check(string signature, string timestamp, string nonce, string token)
        {
            return signature == GetSignature(timestamp, nonce, token);
        }
    }
}

namespace Senparc.Weixin.MP.Entities.Request
{
    /// <summary>Query of WeChat's callback (signature, timestamp, nonce) and the account's settings.</summary>
    public class PostModel
    {
        public string Signature { get; set; }
        public string Timestamp { get; set; }
        public string Nonce { get; set; }
        public string Token { get; set; }
        public string EncodingAESKey { get; set; }
        public string AppId { get; set; }
    }
}

namespace Senparc.Weixin.MP.Entities
{
    /// <summary>A received message; used as it is for the types without a class of their own.</summary>
    public class RequestMessageBase : IRequestMessageBase
    {
        public string ToUserName { get; set; }
        public string FromUserName { get; set; }
        public DateTime CreateTime { get; set; }
        public long MsgId { get; set; }
        internal string MsgType { get; set; }
        internal string Event { get; set; }

        /// <summary>Reads &lt;xml&gt;&lt;MsgType/&gt;[&lt;Event/&gt;]…&lt;/xml&gt; into the typed message.</summary>
        internal static RequestMessageBase FromXml(XDocument document)
        {
            XElement xml = document.Root;
            string Value(string name) => xml.Element(name)?.Value;
            string msgType = Value("MsgType"), evt = Value("Event");
            RequestMessageBase message;
            // This stub gives only text, subscribe and SCAN a typed message. Any other MsgType or
            // event is read as a bare RequestMessageBase, unlike the Senparc library, which has a
            // class for each documented type.
            if (msgType == "text")
                message = new RequestMessageText { Content = Value("Content") };
            else if (msgType == "event" && evt == "subscribe")
                message = new RequestMessageEvent_Subscribe { EventKey = Value("EventKey") };
            else if (msgType == "event" && evt == "SCAN")
                message = new RequestMessageEvent_Scan { EventKey = Value("EventKey") };
            else
                message = new RequestMessageBase();
            message.MsgType = msgType;
            message.Event = evt;
            message.ToUserName = Value("ToUserName");
            message.FromUserName = Value("FromUserName");
            message.CreateTime = DateTimeOffset.FromUnixTimeSeconds(long.Parse(Value("CreateTime") ?? "0")).LocalDateTime;
            message.MsgId = long.Parse(Value("MsgId") ?? "0");
            return message;
        }
    }

    public class RequestMessageText : RequestMessageBase
    {
        public string Content { get; set; }
    }

    public class RequestMessageEvent_Subscribe : RequestMessageBase
    {
        public string EventKey { get; set; }
    }

    public class RequestMessageEvent_Scan : RequestMessageBase
    {
        public string EventKey { get; set; }
    }

    public class ResponseMessageText : ResponseMessageBase
    {
        public override string MsgType => "text";
        public string Content { get; set; }

        internal override void AddElements(XElement xml) => xml.Add(new XElement("Content", new XCData(Content ?? "")));
    }

    public class ResponseMessageNews : ResponseMessageBase
    {
        public override string MsgType => "news";
        public List<Article> Articles { get; set; } = new List<Article>();

        internal override void AddElements(XElement xml)
        {
            xml.Add(new XElement("ArticleCount", Articles.Count),
                new XElement("Articles", Articles.Select(a => new XElement("item",
                    new XElement("Title", new XCData(a.Title ?? "")),
                    new XElement("Description", new XCData(a.Description ?? "")),
                    new XElement("PicUrl", new XCData(a.PicUrl ?? "")),
                    new XElement("Url", new XCData(a.Url ?? ""))))));
        }
    }

    /// <summary>Hands the conversation to the account's human customer service.</summary>
    public class ResponseMessageTransfer_Customer_Service : ResponseMessageBase
    {
        public override string MsgType => "transfer_customer_service";
    }
}
