/*
 * Serves as the endpoint for the WeChat official account and mini-program servers. GET verifies
 * the request signature and echoes back echostr. POST verifies the signature again, fills the
 * PostModel with the configured Token, AES key and AppId, and passes the request body to
 * CustomMessageHandler, whose response is returned. Further actions expose the cached access
 * token, a subscription lookup, and local-only customer-service pushes of text and news. All
 * actions share the static configuration fields read at the bottom of the class, and the signature
 * check always runs before any handler is built.
 */
using Senparc.Weixin;
using LiYinPrint;
using SharePint.Code;
using Senparc.Weixin.MP;
using Senparc.Weixin.MP.Entities.Menu;
using Senparc.Weixin.MP.Entities.Request;
using Senparc.Weixin.MP.MvcExtension;
using SharePint.Code.Weixin.MessageHandlers.CustomMessageHandler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;
using Senparc.Weixin.Entities;
using Newtonsoft.Json.Linq;
using Senparc.Weixin.MP.AdvancedAPIs.User;
using Senparc.Weixin.MP.Containers;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.CO2NET.Utilities;

namespace SharePint.Controllers
{
    public class WxController : Controller
    {
        /// <summary>
        /// 加密/校验流程如下：
        /// 1. 将token、timestamp、nonce三个参数进行字典序排序
        /// 2. 将三个参数字符串拼接成一个字符串进行sha1加密
        /// 3. 开发者获得加密后的字符串可与signature对比，标识该请求来源于微信
        /// </summary>
        [HttpGet]
        [ActionName("Index")]
        public ActionResult Get(PostModel postModel, string echostr)
        {
            // Check sorts Token, timestamp and nonce, hashes them and compares the result with the
            // signature, so a Token that differs from the account backend fails every request
            // here.
            if (CheckSignature.Check(postModel.Signature, postModel.Timestamp, postModel.Nonce, Token))
            {
                // Returning echostr unchanged is what completes the platform's URL verification.
                return Content(echostr);
            }
            else
            {
                return Content("failed:" + postModel.Signature + "。" +
                                 "如果你在浏览器中看到这句话，说明此地址可以被作为微信公众账号后台的Url，请注意保持Token一致。");
            }
        }

        /// <summary>
        /// 最简化的处理流程（加密）（本方法适合完全不了解微信公众平台，又想最快速的接入进行开发的朋友）：
        /// 处理微信服务器发来的消息
        /// </summary>
        [HttpPost]
        [ActionName("Index")]
        public ActionResult Post(PostModel postModel)
        {
            // An unsigned or mismatched POST gets plain text back and never reaches the handler.
            if (!CheckSignature.Check(postModel.Signature, postModel.Timestamp, postModel.Nonce, Token))
            {
                return Content("参数错误！");
            }

            // These must be set before the handler is constructed, because it reads them from
            // postModel to decrypt the body when the account uses encrypted mode.
            postModel.Token = Token;
            postModel.EncodingAESKey = EncodingAesKey;//根据自己后台的设置保持一致
            postModel.AppId = AppId;//根据自己后台的设置保持一致

            // Passed to the handler as its per-context record limit.
            int maxRecordCount = 10;

            //自定义MessageHandler，对微信请求的详细判断操作都在这里面。
            var messageHandler = new CustomMessageHandler(Request.InputStream, postModel, maxRecordCount, false);
            messageHandler.OmitRepeatedMessage = true;


            /* 如果需要添加消息去重功能，只需打开OmitRepeatedMessage功能，SDK会自动处理。
             * 收到重复消息通常是因为微信服务器没有及时收到响应，会持续发送2-5条不等的相同内容的RequestMessage*/
            try
            {
                // The request log is saved before Execute, so a message is still logged when
                // handling throws.
                messageHandler.SaveRequestMessageLog();//保存Request官方消息日志（已过期，如果重写了OnExecutingAsync()方法，无效）
                messageHandler.Execute();//执行微信处理过程
                messageHandler.SaveResponseMessageLog();//保存Response官方消息日志（已过期，如果重写了OnExecutedAsync()方法，无效）

                // This is reached only if logging, execution and response logging all finish
                // without throwing.
                return new FixWeixinBugWeixinResult(messageHandler);
            }
            catch (Exception ex)
            {
                // Each failure also writes its own file under App_Data, named by
                // _getRandomFileName, so that two errors in the same second still land in
                // different files.
                WeixinTrace.Log("MessageHandler错误：{0}", ex.Message);
                using (TextWriter tw =
                    new StreamWriter(ServerUtility.ContentRootMapPath("~/App_Data/Error_" + _getRandomFileName() + ".txt")))
                {
                    tw.WriteLine("ExecptionMessage:" + ex.Message);
                    tw.WriteLine(ex.Source);
                    tw.WriteLine(ex.StackTrace);

                    // ResponseDocument can be null when Execute failed before building a reply, so
                    // it is written only when present.
                    if (messageHandler.ResponseDocument != null)
                    {
                        tw.WriteLine(messageHandler.ResponseDocument.ToString());
                    }

                    // Only one level of inner exception is written, and deeper causes are not
                    // followed.
                    if (ex.InnerException != null)
                    {
                        tw.WriteLine("========= InnerException =========");
                        tw.WriteLine(ex.InnerException.Message);
                        tw.WriteLine(ex.InnerException.Source);
                        tw.WriteLine(ex.InnerException.StackTrace);
                    }

                    tw.Flush();
                    tw.Close();
                }
                // The error is swallowed and an empty body is returned instead of an error page.
                return Content("");
            }
        }

        /// <summary>
        /// 小程序消息回调
        /// </summary>
        [HttpPost]
        [ActionName("MiniPost")]
        public ActionResult MiniPost(PostModel postModel)
        {
            // Uses the same Token check as Post but answers with WeixinResult. There is no
            // deduplication, logging or try/catch here, so exceptions from Execute propagate to
            // MVC.
            if (!CheckSignature.Check(postModel.Signature, postModel.Timestamp, postModel.Nonce, Token))
            {
                return new WeixinResult("参数错误！");
            }

            postModel.Token = Token;
            postModel.EncodingAESKey = EncodingAesKey;//根据自己后台的设置保持一致
            postModel.AppId = AppId;//根据自己后台的设置保持一致

            //自定义MessageHandler，对微信请求的详细判断操作都在这里面。
            var messageHandler = new CustomMessageHandler(Request.InputStream, postModel, 10, false);
            messageHandler.Execute();//执行微信处理过程
            return new FixWeixinBugWeixinResult(messageHandler);
        }

        [HttpGet]
        public string GetToken()
        {
            // false asks the container for its cached token rather than forcing a refresh.
            return AccessTokenContainer.GetAccessToken(AppId, false);
        }


        [HttpGet]
        public int GetUserIsSubscribe(string id)
        {
            // A null or empty id returns 0 without calling the API, so 0 covers not subscribed,
            // missing id and any API failure alike.
            if (!string.IsNullOrEmpty(id))
            {
                try
                {
                    string access_token = AccessTokenContainer.GetAccessToken(AppId, false);
                    UserInfoJson userinfo = UserApi.Info(access_token, id, Language.zh_CN);
                    // subscribe is 1 when the user follows the account and 0 otherwise.
                    return userinfo.subscribe;
                }
                catch (Exception ex)
                {
                    Log.Info("【GetUserIsSubscribe】" + ex);
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }
        #region 任务消息推送
        [HttpPost]
        public JsonResult PushText(string openid, string con)
        {
            // Pushed by the platform's own systems on this server: a request from another machine is refused.
            if (!Request.IsLocal)
            {
                // Remote callers get a JSON failure rather than an HTTP error status.
                return Json(new bh<bool, string>(false, "发送失败（无权限）"));
            }
            try
            {
                string access_token = AccessTokenContainer.GetAccessToken(AppId, false);
                // Each literal [换行] marker in con becomes CRLF, so "a[换行]b" is sent as two lines.
                var result = Senparc.Weixin.MP.AdvancedAPIs.CustomApi.SendText(access_token, openid, con.Replace("[换行]", "\r\n"));
                if (result.ErrorCodeValue == 0)
                {
                    return Json(new bh<bool, string>(true, "发送成功"));
                }
                else
                {
                    // Any nonzero platform error code is put into the message, for example
                    // "发送失败（45015）".
                    return Json(new bh<bool, string>(false, string.Format("发送失败（{0}）", result.ErrorCodeValue)));
                }
            }
            catch
            {
                // Every exception, including a failed token fetch or a null con, is reported with
                // this same fixed text.
                return Json(new bh<bool, string>(false, "发送失败（不存在用户对话）"));
            }
        }

        //NewsMessage
        [HttpPost]
        public JsonResult PushNews(string openid, string title, string con, string url, string image)
        {
            // Pushed by the platform's own systems on this server: a request from another machine is refused.
            if (!Request.IsLocal)
            {
                return Json(new bh<bool, string>(false, "发送失败（无权限）"));
            }
            try
            {
                string access_token = AccessTokenContainer.GetAccessToken(AppId, false);
                // The news message always holds exactly one article built from the parameters, and
                // image is used as the picture URL.
                List<Senparc.NeuChar.Entities.Article> articles = new List<Senparc.NeuChar.Entities.Article>()
                {
                    new Senparc.NeuChar.Entities.Article(){Title=title,Description=con,Url=url,PicUrl=image}
                };
                var result = Senparc.Weixin.MP.AdvancedAPIs.CustomApi.SendNews(access_token, openid, articles);
                if (result.ErrorCodeValue == 0)
                {
                    return Json(new bh<bool, string>(true, "发送成功"));
                }
                else
                {
                    return Json(new bh<bool, string>(false, string.Format("发送失败（{0}）", result.ErrorCodeValue)));
                }
            }
            catch
            {
                return Json(new bh<bool, string>(false, "发送失败（不存在用户对话）"));
            }
        }
        #endregion

        /// <summary>
        /// Produces names such as a yyyyMMdd-HHmmss timestamp followed by the first 6 hex
        /// characters of a new GUID.
        /// </summary>
        private readonly Func<string> _getRandomFileName = () => SystemTime.Now.ToString("yyyyMMdd-HHmmss") + Guid.NewGuid().ToString("n").Substring(0, 6);

        /// <summary>
        /// These values are read once, when the type initializes, and are shared by every request,
        /// so a configuration change takes effect only after the application restarts.
        /// </summary>
        public static readonly string Token = ConfigHelper.GetConfigString("WxToken");//与微信公众账号后台的Token设置保持一致，区分大小写。
        public static readonly string EncodingAesKey = ConfigHelper.GetConfigString("WxEncodingAesKey");//与微信公众账号后台的EncodingAesKey设置保持一致，区分大小写。
        public static readonly string AppId = ConfigHelper.GetConfigString("WxAppId");//与微信公众账号后台的Appid设置保持一致，区分大小写。
        public static readonly string AppSecret = ConfigHelper.GetConfigString("WxAppSecret");//与微信公众账号后台的AppSecret设置保持一致，区分大小写。
    }
}
