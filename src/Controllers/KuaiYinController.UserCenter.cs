/*
 * Serves the signed-in user's center pages: stored files, messages, help lists, the profile page
 * and two feedback forms. Page actions call PubVar.UserLoginState with their own route, then load
 * the user from the open id kept in session through PubVar.GetLoginUser and query SPContext. JSON
 * actions check PubVar.UserIsLogin instead and answer with a JsonMsg whose state and msg fields
 * tell the page whether the write was saved. Each action opens its own SPContext and disposes it
 * before it returns. Domain and WeChat settings are read from ConfigHelper into fields shared by
 * every part of this partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Senparc.Weixin.Entities;
using Aspose.Cells;
using Newtonsoft.Json;

using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using Senparc.Weixin.MP.Helpers;

namespace SharePint.Controllers {
    public partial class KuaiYinController : Controller {
        /// <summary>
        /// Static, so this is read from configuration once for the type, not per request.
        /// </summary>
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");

        #region 微信参数
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");
        /// <summary>
        /// Unlike the static settings around it, this is an instance field, so the key is read
        /// again for each controller instance.
        /// </summary>
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");//APIKEY
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");//充值回调地址
        public static readonly string WxKuaiYinNotifyUrl = ConfigHelper.GetConfigString("wxKuaiYinNotifyUrl");//快印充值回调地址
        public static readonly string KuaiYinPrintTaskNotifyUrl = ConfigHelper.GetConfigString("kyPrintTaskNotifyUrl");//快印打印任务回调地址
        public static readonly string KuaiYinScanNotifyUrl = ConfigHelper.GetConfigString("kyScanNotifyUrl");//快印打印机扫描回调地址
        #endregion

        /// <summary>
        /// 我的文件
        /// </summary>
        /// <returns></returns>
        public ActionResult Files() {
            // The route given is this action's own URL; the check runs before the session value is
            // read below.
            PubVar.UserLoginState(@"/KuaiYin/Files");
            using (SPContext db = new SPContext()) {
                // The user comes from the session open id, not from a parameter, so each query
                // below is limited to the caller's own rows.
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                ViewBag.files = db.wky_file.Where(m => m.UserId == user.Id).OrderByDescending(m => m.AddTime).ToList();
                // Only collections with CollectionType 1 are listed; the owner column here is
                // UerId, not UserId.
                ViewBag.myWord = db.web_usercollection.Where(m => m.UerId == user.Id && m.CollectionType == 1).OrderByDescending(m => m.Id).ToList();
                // Only purchases with BuyType 1 are listed, newest BugTime first.
                ViewBag.myBuy = db.web_userwordbuy.Where(m => m.UerId == user.Id && m.BuyType == 1).OrderByDescending(m => m.BugTime).ToList();
                ViewBag.mySend = db.web_word.Where(m => m.UserId == user.Id).OrderByDescending(m => m.AddTime).ToList();
                return View();
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult DelMyFile(int id) {
            if (PubVar.UserIsLogin()) {
                using (SPContext db = new SPContext()) {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    // Matching on both UserId and Id means an id owned by another user finds
                    // nothing and gets the "record does not exist" reply, so no other user's file
                    // is removed.
                    var file = db.wky_file.FirstOrDefault(m => m.UserId == user.Id && m.Id == id);
                    if (file != null) {
                        db.wky_file.Remove(file);
                        // SaveChanges returns the number of rows written; zero or less is reported
                        // as a busy-server failure, one or more as success.
                        return Json(db.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } : new JsonMsg { state = true, msg = "文件删除成功！" });
                    } else {
                        return Json(new JsonMsg { state = false, msg = "记录不存在！" });
                    }
                }
            } else {
                // JSON actions never redirect; a lapsed login comes back as state false with a
                // message asking for a page refresh.
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
        }
        /// <summary>
        /// 客服中心
        /// </summary>
        /// <returns></returns>
        public ActionResult Service() {
            PubVar.UserLoginState(@"/KuaiYin/Service");
            return View();
        }
        /// <summary>
        /// 帮助中心
        /// </summary>
        /// <returns></returns>
        public ActionResult ServiceHelp(int id) {
            PubVar.UserLoginState(string.Format(@"/KuaiYin/ServiceHelp/{0}", id));
            // Only help types 1, 2 and 3 exist; any other id, for example 4, is sent to the Error
            // action.
            if (id == 1 || id == 2 || id == 3) {
                using (SPContext db = new SPContext()) {
                    // Rows are shown in ascending Sort order within the chosen type.
                    var list = db.wky_help.Where(m => m.HelpType == id).OrderBy(m => m.Sort).ToList();
                    return View(list);
                }
            } else {
                return Redirect(string.Format(@"/KuaiYin/Error"));
            }
        }
        /// <summary>
        /// 在线咨询客服提交
        /// </summary>
        /// <param name="mcontent">反馈内容</param>
        /// <param name="email">反馈邮箱</param>
        /// <param name="imgurls">报错截图</param>
        /// <returns></returns>
        public JsonResult SendHelp_Action(string mcontent, string email, string imgurls) {
            if (PubVar.UserIsLogin()) {
                using (SPContext db = new SPContext()) {
                    // Only mcontent and email go through isString; imgurls is not checked and is
                    // stored as given.
                    if (!ValidataCommand.CreateInstance().isString(new string[] { mcontent, email })) {
                        return Json(new JsonMsg { state = false, msg = "请把信息填写完整！" });
                    } else {
                        string sessionopenid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                        // The user is fetched directly from web_user by open id, so a session
                        // whose user row is gone gets the same expired-login reply as a missing
                        // session.
                        var user = db.web_user.FirstOrDefault(m => m.OpenId == sessionopenid);
                        if (user != null) {
                            // HelpType 2 marks online service requests, where SetFaceBook_Action
                            // writes 1; every new row starts at State 0 with an empty PrinterNo.
                            db.wky_facebook.Add(new wky_facebook {
                                HelpType = 2,
                                UserId = user.Id,
                                PrinterNo = "",
                                Describe = mcontent,
                                Pictures = imgurls,
                                ContactWay = email,
                                AddTime = DateTime.Now,
                                State = 0,


                            });
                            return Json(db.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } : new JsonMsg { state = true, msg = "问题反馈提交成功！" });
                        } else {
                            return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
                        }
                    }
                }
            } else {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
            }
        }
        /// <summary>
        /// 个人中心
        /// </summary>
        /// <returns></returns>
        public ActionResult My() {
            PubVar.UserLoginState(@"/KuaiYin/My");
            using (SPContext db = new SPContext()) {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // True when the user has at least one message with IsRead 0; MessageContent sets
                // IsRead to 1, which makes this false once every message has been opened.
                ViewBag.isread = db.wky_message.Count(m => m.UserId == user.Id && m.IsRead == 0) > 0;
                return View(user);
            }
        }
        /// <summary>
        /// 意见反馈
        /// </summary>
        /// <returns></returns>
        public ActionResult FaceBook() {
            PubVar.UserLoginState(@"/KuaiYin/FaceBook");
            using (SPContext db = new SPContext()) {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                return View(user);
            }
        }
        /// <summary>
        /// 意见反馈提交
        /// </summary>
        /// <param name="mcontent">反馈内容</param>
        /// <param name="email">反馈邮箱</param>
        /// <returns></returns>
        public JsonResult SetFaceBook_Action(string mcontent, string email) {
            if (PubVar.UserIsLogin()) {
                using (SPContext db = new SPContext()) {
                    // Both fields go through the same isString check as in SendHelp_Action.
                    if (!ValidataCommand.CreateInstance().isString(new string[] { mcontent, email })) {
                        return Json(new JsonMsg { state = false, msg = "请把信息填写完整！" });
                    } else {
                        string sessionopenid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                        var user = db.web_user.FirstOrDefault(m => m.OpenId == sessionopenid);
                        if (user != null) {
                            // HelpType 1 separates general feedback from service requests; no
                            // screenshots are taken here, so Pictures is stored empty.
                            db.wky_facebook.Add(new wky_facebook {
                                HelpType = 1,
                                UserId = user.Id,
                                PrinterNo = "",
                                Describe = mcontent,
                                Pictures = "",
                                ContactWay = email,
                                AddTime = DateTime.Now,
                                State = 0,


                            });
                            return Json(db.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } : new JsonMsg { state = true, msg = "意见反馈提交成功！" });
                        } else {
                            return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
                        }
                    }
                }
            } else {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
            }
        }
        /// <summary>
        /// 帮助中心-详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Help(int id) {
            // No login call comes before this lookup, and the id selects a cpconfiginfoes row by
            // c_id rather than a wky_help row.
            using (SPContext db = new SPContext()) {
                var model = db.cpconfiginfoes.FirstOrDefault(m => m.c_id == id);
                if (model != null) {
                    return View(model);
                } else {
                    // An unknown c_id sends the visitor to the Error action instead of rendering
                    // an empty view.
                    return Redirect(@"/KuaiYin/Error");
                }
            }
        }
        /// <summary>
        /// 我的消息
        /// </summary>
        /// <returns></returns>
        public ActionResult Message() {
            PubVar.UserLoginState(@"/KuaiYin/Message");
            using (SPContext db = new SPContext()) {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // All of the user's messages are listed, newest SendTime first, read and unread
                // alike.
                ViewBag.messages = db.wky_message.Where(m => m.UserId == user.Id).OrderByDescending(m => m.SendTime).ToList();
                return View(user);
            }
        }
        /// <summary>
        /// 我的消息-详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult MessageContent(int id) {
            PubVar.UserLoginState(string.Format(@"/KuaiYin/MessageContent/{0}", id));
            using (SPContext db = new SPContext()) {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Filtering on UserId as well as Id means another user's message id finds nothing
                // and leads to the Error action.
                var model = db.wky_message.FirstOrDefault(m => m.Id == id && m.UserId == user.Id);
                if (model != null) {
                    // Opening a message marks it read; the count of rows saved is not checked, and
                    // the view is returned either way.
                    model.IsRead = 1;
                    db.SaveChanges();
                    return View(model);
                } else {
                    return Redirect(@"/KuaiYin/Error");
                }
            }
        }
        /// <summary>
        /// 跳转错误
        /// </summary>
        /// <returns></returns>
        public ActionResult Error() {
            // Target of every redirect to /KuaiYin/Error in this controller; it renders its view
            // with no model.
            return View();
        }
    }
}
