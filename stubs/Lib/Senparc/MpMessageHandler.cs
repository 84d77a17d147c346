// Stands in for the message handler of Senparc.Weixin.MP and its MVC results (not served): reads
// WeChat's message XML (plain-text mode), keeps a context per user, drops repeated deliveries
// (MsgId, or CreateTime for events, as WeChat's documentation advises), calls the handler's
// overrides and writes the reply XML. Local code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Xml.Linq;
using Senparc.NeuChar.Context;
using Senparc.NeuChar.Entities;
using Senparc.Weixin.MP.Entities;
using Senparc.Weixin.MP.Entities.Request;
using Senparc.Weixin.MP.MessageContexts;

namespace Senparc.Weixin.MP.MessageContexts
{
    /// <summary>What is kept of one user's conversation.</summary>
    public class DefaultMpMessageContext
    {
        public event EventHandler<WeixinContextRemovedEventArgs<IRequestMessageBase, IResponseMessageBase>> MessageContextRemoved;

        internal DateTime LastActiveTime;
        internal readonly List<IRequestMessageBase> RequestMessages = new List<IRequestMessageBase>();

        internal void OnRemoved() =>
            MessageContextRemoved?.Invoke(this, new WeixinContextRemovedEventArgs<IRequestMessageBase, IResponseMessageBase>(this));
    }
}

namespace Senparc.Weixin.MP.MessageHandlers
{
    public interface IMessageHandlerDocument
    {
        XDocument ResponseDocument { get; }
    }

    /// <summary>The contexts of all users; one idle longer than ExpireMinutes is dropped (and its event raised).</summary>
    public class GlobalMessageContext<TC> where TC : DefaultMpMessageContext, new()
    {
        private readonly Dictionary<string, TC> _contexts = new Dictionary<string, TC>();

        public double ExpireMinutes { get; set; } = 30;

        internal TC GetContext(string userName)
        {
            List<TC> removed;
            TC context;
            lock (_contexts)
            {
                removed = _contexts.Values.Where(c => c.LastActiveTime.AddMinutes(ExpireMinutes) < DateTime.Now).ToList();
                foreach (var key in _contexts.Where(p => removed.Contains(p.Value)).Select(p => p.Key).ToList())
                    _contexts.Remove(key);
                if (!_contexts.TryGetValue(userName, out context))
                    _contexts[userName] = context = new TC();
                context.LastActiveTime = DateTime.Now;
            }
            removed.ForEach(c => c.OnRemoved());
            return context;
        }
    }

    public abstract class MessageHandler<TC> : IMessageHandlerDocument where TC : DefaultMpMessageContext, new()
    {
        public static GlobalMessageContext<TC> GlobalMessageContext { get; } = new GlobalMessageContext<TC>();

        private readonly XDocument _requestDocument;
        private readonly RequestMessageBase _requestMessage;
        private readonly int _maxRecordCount;
        private readonly string _logName = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff");

        /// <summary>Reads the message XML from the stream. Safe mode (encrypted messages) is not handled.</summary>
        protected MessageHandler(Stream inputStream, PostModel postModel, int maxRecordCount = 0, bool onlyAllowEncryptMessage = false, object developerInfo = null)
        {
            // Only the stream is used here. This stub ignores postModel, onlyAllowEncryptMessage
            // and developerInfo, whereas the Senparc library uses postModel to decrypt safe-mode
            // messages.
            _requestDocument = XDocument.Load(inputStream);
            _requestMessage = RequestMessageBase.FromXml(_requestDocument);
            _maxRecordCount = maxRecordCount;
        }

        public bool OmitRepeatedMessage { get; set; }
        public Func<IRequestMessageBase, bool> OmitRepeatedMessageFunc { get; set; }

        /// <summary>The reply to send back (null: no reply).</summary>
        public XDocument ResponseDocument { get; private set; }

        /// <summary>The sender.</summary>
        protected string OpenId => _requestMessage.FromUserName;

        public void Execute()
        {
            TC context = GlobalMessageContext.GetContext(OpenId ?? "");
            lock (context)
            {
                string key = Key(_requestMessage);
                bool repeated = context.RequestMessages.Any(m => Key(m) == key);
                if (repeated && OmitRepeatedMessage && (OmitRepeatedMessageFunc == null || OmitRepeatedMessageFunc(_requestMessage)))
                    return;
                if (!repeated)
                {
                    context.RequestMessages.Add(_requestMessage);
                    if (_maxRecordCount > 0 && context.RequestMessages.Count > _maxRecordCount)
                        context.RequestMessages.RemoveAt(0);
                }
            }
            // Who follows the account, for the stand-in UserApi.Info.
            if (_requestMessage.Event == "subscribe" || _requestMessage.Event == "unsubscribe")
                WeixinUsers.SetFollows(OpenId, _requestMessage.Event == "subscribe");

            IResponseMessageBase response;
            // This stub gives only three message kinds their own override. The Senparc library
            // sends each message and event type, such as image, location or a menu click, to its
            // own virtual method and falls back to DefaultResponseMessage only after that.
            switch (_requestMessage)
            {
                case RequestMessageText text: response = OnTextRequest(text); break;
                case RequestMessageEvent_Subscribe subscribe: response = OnEvent_SubscribeRequest(subscribe); break;
                case RequestMessageEvent_Scan scan: response = OnEvent_ScanRequest(scan); break;
                default: response = DefaultResponseMessage(_requestMessage); break;
            }
            ResponseDocument = (response as ResponseMessageBase)?.ToXml();
        }

        private static string Key(IRequestMessageBase message) =>
            message.MsgId != 0 ? "MsgId " + message.MsgId : "CreateTime " + message.CreateTime.Ticks;

        public virtual IResponseMessageBase OnTextRequest(RequestMessageText requestMessage) => DefaultResponseMessage(requestMessage);
        public virtual IResponseMessageBase OnEvent_SubscribeRequest(RequestMessageEvent_Subscribe requestMessage) => DefaultResponseMessage(requestMessage);
        public virtual IResponseMessageBase OnEvent_ScanRequest(RequestMessageEvent_Scan requestMessage) => DefaultResponseMessage(requestMessage);
        public abstract IResponseMessageBase DefaultResponseMessage(IRequestMessageBase requestMessage);

        protected T CreateResponseMessage<T>() where T : ResponseMessageBase, new() =>
            ResponseMessageBase.CreateFromRequestMessage<T>(_requestMessage);

        /// <summary>~/App_Data/WeixinMessageLogs/{time}_{OpenId}_Request.txt</summary>
        public void SaveRequestMessageLog() =>
            _requestDocument.Save(LocalFiles.MapPath($"~/App_Data/WeixinMessageLogs/{_logName}_{OpenId}_Request.txt"));

        public void SaveResponseMessageLog() =>
            File.WriteAllText(LocalFiles.MapPath($"~/App_Data/WeixinMessageLogs/{_logName}_{OpenId}_Response.txt"), ResponseDocument?.ToString() ?? "");
    }
}

namespace Senparc.Weixin.MP.MvcExtension
{
    /// <summary>Writes the handler's reply XML ("" when there is no reply).</summary>
    public class FixWeixinBugWeixinResult : ContentResult
    {
        public FixWeixinBugWeixinResult(MessageHandlers.IMessageHandlerDocument messageHandler)
        {
            Content = messageHandler.ResponseDocument?.ToString() ?? "";
            ContentType = "text/xml";
            ContentEncoding = Encoding.UTF8;
        }
    }

    public class WeixinResult : ContentResult
    {
        public WeixinResult(string content)
        {
            Content = content;
        }
    }
}
