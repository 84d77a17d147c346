/*
 * Defines the per-user message context type that the custom WeChat handler works with. The
 * constructor subscribes to the library's context-removed event, so the handler below runs
 * whenever a context is dropped and receives that context cast back to this type.
 */
using LiYinPrint;
using Senparc.NeuChar.Context;
using Senparc.NeuChar.Entities;
using SharePint.Context;

namespace SharePint.Code.Weixin.MessageHandlers.CustomMessageHandler
{
    public class CustomMessageContext : Senparc.Weixin.MP.MessageContexts.DefaultMpMessageContext
    {
        public CustomMessageContext()
            : base()
        {
            MessageContextRemoved += CustomMessageContext_MessageContextRemoved;
        }
        /// <summary>
        /// 当上下文被移除是触发
        /// </summary>
        void CustomMessageContext_MessageContextRemoved(object sender, WeixinContextRemovedEventArgs<IRequestMessageBase, IResponseMessageBase> e)
        {
            var messageContext = e.MessageContext as CustomMessageContext;
        }
    }
}
