/*
 * Handles messages pushed to a WeChat official account through the Senparc message handler
 * pipeline. A text message is answered by a fixed command or a keyword row from the database;
 * otherwise it is handed to customer service. A scan or subscribe event goes through ScanRecord
 * and RegisertUser to create or refresh the user, then through SendMessage to build a welcome text
 * naming them. PcPrintOrder then pushes a pending-print-order news message, and a short-lived
 * cache entry per openid suppresses repeat notices for the same order. Account and payment
 * settings are read from configuration once into static fields, and the domain and app credentials
 * are read again per instance.
 */
using LiYinPrint;
using Newtonsoft.Json;
using Senparc.CO2NET.Cache;
using Senparc.CO2NET.Extensions;
using Senparc.NeuChar.Context;
using Senparc.NeuChar.Entities;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.AdvancedAPIs.User;
using Senparc.Weixin.MP.Containers;
using Senparc.Weixin.MP.Entities;
using Senparc.Weixin.MP.Entities.Menu;
using Senparc.Weixin.MP.Entities.Request;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Web.WebPages;

namespace SharePint.Code.Weixin.MessageHandlers.CustomMessageHandler
{
    /// <summary>
    /// 自定义MessageHandler
    /// 把MessageHandler作为基类，重写对应请求的处理方法
    /// </summary>
    public sealed class CustomMessageHandler : Senparc.Weixin.MP.MessageHandlers.MessageHandler<CustomMessageContext>
    {
        /// <summary>
        /// Site domain read from configuration once per process; the instance field _webDomian
        /// holds the same setting, and that copy is prefixed to reply image paths.
        /// </summary>
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");

        /// <summary>
        /// 当前公众号AppId
        /// </summary>
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");

        /// <summary>
        /// 当前公众AppSecret
        /// </summary>
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");

        /// <summary>
        /// 支付商户号
        /// </summary>
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");

        /// <summary>
        /// 商户支付密钥
        /// </summary>
        public static readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");

        /// <summary>
        /// 商户支付密钥 Sign
        /// </summary>
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");

        /// <summary>
        /// 微信支付接收地址
        /// </summary>
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");

        /// <summary>
        /// 支付SSL安全证书
        /// </summary>
        public static readonly string Wxsslcertpath = ConfigHelper.GetConfigString("wxSSLCERT_PATH");

        /// <summary>
        /// 支付SSL安全证书密码
        /// </summary>
        public static readonly string Wxsslcertpassword = ConfigHelper.GetConfigString("wxSSLCERT_PASSWORD");

        private readonly string _webDomian;
        private readonly string _appId;
        private readonly string _appSecret;

        /// <summary>
        /// Each incoming request builds a new handler from the request stream and signature model;
        /// maxRecordCount and onlyAllowEcryptMessage pass straight to the base class.
        /// </summary>
        public CustomMessageHandler(Stream inputStream, PostModel postModel, int maxRecordCount = 0, bool onlyAllowEcryptMessage = false)
            : base(inputStream, postModel, maxRecordCount, onlyAllowEcryptMessage, null)
        {
            _webDomian = ConfigHelper.GetConfigString("Domain");
            _appId = ConfigHelper.GetConfigString("WxAppId");
            _appSecret = ConfigHelper.GetConfigString("WxAppSecret");

            //设置消息上下文本地消息的有效时间（分钟）
            GlobalMessageContext.ExpireMinutes = 3;

            // An AppId carried on the post model takes precedence over the configured one.
            if (!string.IsNullOrEmpty(postModel.AppId))
            {
                _appId = postModel.AppId;
            }

            // The predicate returns true for every request, so no message type is exempt from the
            // library's repeated-message omission.
            OmitRepeatedMessage = true;
            OmitRepeatedMessageFunc = requestMessage => true;
        }


        #region 用户消息

        /// <summary>
        /// 处理文字请求
        /// </summary>
        /// <returns></returns>
        public override IResponseMessageBase OnTextRequest(RequestMessageText requestMessage)
        {
            //回复文字类型
            var reMessage = CreateResponseMessage<ResponseMessageText>();

            // A null Content yields no reply at all; an empty string still goes on to the keyword
            // lookup.
            if (requestMessage.Content == null)
            {
                return null;
            }
            // Fixed commands are matched exactly: only "OPENID" or "openid" echo the id, so mixed
            // case such as "OpenId" falls through to the keyword table.
            if (requestMessage.Content == "开发者")
            {
                reMessage.Content = "某某工作室 - 开发者\r\n" + "联系电话：010-00000000";
                return reMessage;
            }
            else if (requestMessage.Content == "OPENID" || requestMessage.Content == "openid")
            {
                reMessage.Content = "您的OPENID：" + base.OpenId;
                return reMessage;
            }

            using (SPContext SPDb = new SPContext())
            {
                var keyword = requestMessage.Content;
                //匹配
                var autoReaplyData = SPDb.web_wxreply.FirstOrDefault(m => m.KeyWord == keyword && m.IsUsed == 1);
                if (autoReaplyData != null)
                {
                    //文本
                    if (autoReaplyData.TypeReply == 0)
                    {
                        var reMessageText = CreateResponseMessage<ResponseMessageText>();
                        reMessageText.Content = autoReaplyData.Context;
                        return reMessageText;
                    }
                    else//图文
                    {
                        var reMessageText = ResponseMessageBase.CreateFromRequestMessage<ResponseMessageNews>(requestMessage);
                        reMessageText.Articles.Add(new Article()
                        {
                            Description = autoReaplyData.Context,
                            PicUrl = _webDomian + autoReaplyData.ImgUrl,
                            Title = autoReaplyData.Title,
                            Url = autoReaplyData.LinkUrl
                        });
                        return reMessageText;
                    }
                }
            }

            //没有匹配到
            return CreateResponseMessage<ResponseMessageTransfer_Customer_Service>();
        }

        /// <summary>
        /// 默认回复
        /// </summary>
        /// <returns></returns>
        public override IResponseMessageBase DefaultResponseMessage(IRequestMessageBase requestMessage)
        {
            // Request types without their own override here get no response message.
            return null;
        }

        #endregion

        #region 事件请求

        /// <summary>
        /// 扫描带参数二维码
        /// </summary>
        /// <param name="requestMessage"></param>
        /// <returns></returns>
        public override IResponseMessageBase OnEvent_ScanRequest(RequestMessageEvent_Scan requestMessage)
        {
            var responseMessage = CreateResponseMessage<ResponseMessageText>();
            if (!string.IsNullOrEmpty(requestMessage.EventKey))
            {
                // Replace removes the "qrscene_" marker wherever it appears in the key, not just
                // as a prefix.
                var EventKey = requestMessage.EventKey.Replace("qrscene_", "");
                // Both branches register or refresh the user, greet them by the returned name and
                // then check for a pending print order, so the key's content does not change the
                // outcome.
                responseMessage.Content = SendMessage(base.OpenId, this.ScanRecord(EventKey, base.OpenId));
                this.PcPrintOrder(base.OpenId);
            }
            else
            {
                responseMessage.Content = SendMessage(base.OpenId, RegisertUser(base.OpenId));
                this.PcPrintOrder(base.OpenId);
            }
            return responseMessage;
        }

        /// <summary>
        /// 订阅（关注）事件
        /// </summary>
        public override IResponseMessageBase OnEvent_SubscribeRequest(RequestMessageEvent_Subscribe requestMessage)
        {
            var responseMessage = ResponseMessageBase.CreateFromRequestMessage<ResponseMessageText>(requestMessage);

            // Content is cleared first, and both branches below always overwrite it with the
            // welcome text.
            responseMessage.Content = null;

            if (!string.IsNullOrEmpty(requestMessage.EventKey))
            {
                var EventKey = requestMessage.EventKey.Replace("qrscene_", "");
                responseMessage.Content = SendMessage(base.OpenId, this.ScanRecord(EventKey, base.OpenId));
                this.PcPrintOrder(base.OpenId);
            }
            else
            {
                responseMessage.Content = SendMessage(base.OpenId, RegisertUser(base.OpenId));
                this.PcPrintOrder(base.OpenId);
            }

            return responseMessage;
        }

        /// <summary>
        /// Returns the name used in the welcome message. The numeric and non-numeric paths both end
        /// in RegisertUser(openid), so the key is only inspected. Any exception, for example from
        /// parsing, yields the generic fallback name "客户".
        /// </summary>
        private string ScanRecord(string key, string openid)
        {
            //判断是否是数字key
            try
            {
                if (key.IsInt())
                {
                    int keyTemp = int.Parse(key);

                    //注册成为用户
                    return RegisertUser(openid);
                }

                //不是数字Key  是用户的OpenId
                //注册成为用户
                return this.RegisertUser(openid);
            }
            catch (Exception e)
            {
                return "客户";
            }
        }

        /// <summary>
        /// 注册用户
        /// </summary>
        /// <param name="openid"></param>
        /// <returns></returns>
        private string RegisertUser(string openid)
        {
            try
            {
                using (SPContext SPDb = new SPContext())
                {
                    //查找用户信息
                    var vipData = SPDb.web_user.FirstOrDefault(m => m.OpenId == openid);
                    if (vipData == null)
                    {
                        //1.获取用户微信昵称、头像地址等信息
                        string at = AccessTokenContainer.GetAccessToken(WxAppId);
                        // The returned profile supplies every field of the new row, including
                        // unionid for the user-center sync.
                        var UserInfo = UserApi.Info(at, openid);

                        //2.写进数据库里面
                        var userData = new web_user
                        {
                            OpenId = openid,
                            NickName = UserInfo.nickname,
                            Remark = UserInfo.nickname,
                            HeadImgUrl = UserInfo.headimgurl,
                            Sex = UserInfo.sex,
                            Country = UserInfo.country,
                            Province = UserInfo.province,
                            City = UserInfo.city,
                            Balance = (decimal)0,
                            Profit = (decimal)0,
                            AddTime = DateTime.Now,
                            PressId=0,
                            unionId = UserInfo.unionid
                        };
                        SPDb.web_user.Add(userData);
                        // Syncing to the user center happens only after the insert reports at
                        // least one saved row; a zero count returns the fallback name without
                        // syncing.
                        if (SPDb.SaveChanges() > 0)
                        {
                            UserCenterHelper.SyncUserInfoByScan(openid, UserInfo.unionid, UserInfo.headimgurl, UserInfo.nickname, UserInfo.sex, UserInfo.country, UserInfo.province, UserInfo.city);

                            return UserInfo.nickname;
                        }
                        else
                        {
                            return "客户";
                        }
                    }
                    else
                    {
                        //* 每次扫码更新用户信息
                        string at = AccessTokenContainer.GetAccessToken(WxAppId, false);
                        var UserInfo = UserApi.Info(at, openid);
                        UserCenterHelper.SyncUserInfoByScan(openid, UserInfo.unionid, UserInfo.headimgurl, UserInfo.nickname, UserInfo.sex, UserInfo.country, UserInfo.province, UserInfo.city);

                        return string.Format("{0}", vipData.NickName);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including token, API or database errors, is logged and turned
                // into the fallback name, so the event reply is still sent.
                LiYinPrint.Log.Info(string.Format("【注册用户注册】：{0}", e));
                return "客户";
            }
        }

        #endregion

        #region 消息发送

        /// <summary>
        /// 欢迎消息
        /// </summary>
        /// <returns></returns>
        public string SendMessage(string openid, string name)
        {
            // Only name is inserted into the fixed welcome text, for example "小明" in the second
            // line; openid does not affect the result.
            var PSTNMessage = "打印不用等，学习更轻松！\r\n\r\n" +
                String.Format("热烈欢迎这位爱学习的“{0}”同学：\r\n\r\n", name) +
                "◆点击左下角【极速打印】可快速打印手机内自己的文件，告别排队，省时省力！\r\n\r\n" +
                "◆点击中间的【学霸秘籍】可查找海量学习资源，学霸笔记、历年真题、精品课件应有尽有！\r\n\r\n" +
                "◆如果你有好的学习资料，请回复您的姓名 + 电话 + 学校 + 专业；一旦资料审核通过，会帮你躺着赚钱哟！\r\n\r\n" +
                "\uFE0F1\uFE0F⃣如需打印退款请联系微信客服号：service_a01\r\n\r\n" +
                "\uFE0F2\uFE0F⃣如有学习需求请联系微信客服号：service_b02\r\n\r\n" +
                "\uFE0F3\uFE0F⃣如有社群问题请联系微信客服号：service_c03";
            return PSTNMessage;
        }

        /// <summary>
        /// 微信消息发送文字（异常不处理）
        /// </summary>
        /// <param name="openId">用户openId</param>
        /// <param name="con">消息主题</param>
        private void WeixinSendText(string openId, string con)
        {
            string at = AccessTokenContainer.GetAccessToken(WxAppId, false);
            // The send result is discarded, so a failed delivery is neither checked nor retried;
            // 10000 is the request timeout in milliseconds.
            var resultText = Senparc.Weixin.MP.AdvancedAPIs.CustomApi.SendText(at, openId, con, 10000, "");
        }

        /// <summary>
        /// 微信消息发送图文（封装好的方法，在出现异常的情况下，不做处理）
        /// </summary>
        /// <param name="weixinOpenId">微信openId</param>
        /// <param name="title">标题</param>
        /// <param name="con">内容</param>
        /// <param name="url">连接--Url 和 PicUrl 如果参数都为空，则图文消息显示为没有超链接的样式</param>
        /// <param name="image">图片--Url 和 PicUrl 如果参数都为空，则图文消息显示为没有超链接的样式</param>
        private void WeixinSendNews(string weixinOpenId, string title, string con, string url, string image)
        {
            string at = AccessTokenContainer.GetAccessToken(WxAppId, false);

            // The custom news API takes a list; here it always carries exactly one article built
            // from the arguments.
            var sendArticleList = new List<Senparc.NeuChar.Entities.Article>();
            var sendArticle = new Senparc.NeuChar.Entities.Article()
            {
                Title = title,
                Description = con,
                Url = url,
                PicUrl = image,
            };
            sendArticleList.Add(sendArticle);
            Senparc.Weixin.MP.AdvancedAPIs.CustomApi.SendNews(at, weixinOpenId, sendArticleList, 10000, "");
        }

        /// <summary>
        /// 文档打印  通知消息
        /// </summary>
        /// <param name="openId"></param>
        public void PcPrintOrder(string openId)
        {
            PrintOrderResult print_order_result = UserCenterHelper.GetPcPrintOrder(openId);
            // A false State means there is no order to announce, so nothing is sent or cached.
            if (print_order_result.State)
            {
                //Cache Key
                var cacheStrategy = CacheStrategyFactory.GetObjectCacheStrategyInstance();

                string _cacheKey = cacheStrategy.Get<string>(string.Format("OrderNo:{0}", openId), true);

                // The notice goes out when nothing is cached or the cached number differs.
                // Example: order A001 is notified and cached; a second event with A001 within the
                // window is skipped, while A002 is sent at once.
                if (_cacheKey.IsNullOrEmpty() || print_order_result.OrderNo != _cacheKey)
                {
                    // The message goes to the OpenId of the current request rather than the openId
                    // argument; every caller in this class passes that same value.
                    WeixinSendNews(base.OpenId, "您有一个待支付订单", "请点击支付", "http://weixin.printshop.example/wx/wxLogin?orderNumber=" + print_order_result.OrderNo, "https://www.printshop.example/Assets/images/wxPay.png");
                    //把当前订单放到缓存里面
                    cacheStrategy.Set(string.Format("OrderNo:{0}", openId), print_order_result.OrderNo, DateTime.Now.AddSeconds(10) - DateTime.Now, true);
                }
            }
        }

        #endregion

    }
}
