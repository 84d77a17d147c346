// Stands in for Senparc.NeuChar (not served): the message interfaces, the reply base with its XML
// form (WeChat's documented passive-reply format) and the context-removed event. Local code.
using System;
using System.Xml.Linq;

namespace Senparc.NeuChar.Entities
{
    public interface IRequestMessageBase
    {
        string ToUserName { get; }
        string FromUserName { get; }
        DateTime CreateTime { get; }
        long MsgId { get; }
    }

    public interface IResponseMessageBase
    {
    }

    public abstract class ResponseMessageBase : IResponseMessageBase
    {
        public string ToUserName { get; set; }
        public string FromUserName { get; set; }
        public DateTime CreateTime { get; set; }
        public abstract string MsgType { get; }

        /// <summary>A reply to the request: addressed back to its sender, from the account it was sent to.</summary>
        public static T CreateFromRequestMessage<T>(IRequestMessageBase requestMessage) where T : ResponseMessageBase, new()
        {
            return new T { ToUserName = requestMessage.FromUserName, FromUserName = requestMessage.ToUserName, CreateTime = DateTime.Now };
        }

        /// <summary>&lt;xml&gt;&lt;ToUserName/&gt;&lt;FromUserName/&gt;&lt;CreateTime/&gt;&lt;MsgType/&gt;…&lt;/xml&gt;</summary>
        internal XDocument ToXml()
        {
            var xml = new XElement("xml",
                new XElement("ToUserName", new XCData(ToUserName ?? "")),
                new XElement("FromUserName", new XCData(FromUserName ?? "")),
                new XElement("CreateTime", new DateTimeOffset(CreateTime).ToUnixTimeSeconds()),
                new XElement("MsgType", new XCData(MsgType)));
            AddElements(xml);
            return new XDocument(xml);
        }

        internal virtual void AddElements(XElement xml) { }
    }

    public class Article
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string PicUrl { get; set; }
        public string Url { get; set; }
    }
}

namespace Senparc.NeuChar.Context
{
    public class WeixinContextRemovedEventArgs<TRequest, TResponse> : EventArgs
    {
        public WeixinContextRemovedEventArgs(object messageContext) { MessageContext = messageContext; }

        /// <summary>The per-user context that was dropped.</summary>
        public object MessageContext { get; }
    }
}
