/*
 * Binds the WeChat user whose openid is held in session to an organisation sub-account or to a
 * print shop, so that the record keeps that user's nickname and openid. Each binding has a page
 * action and a JSON action. The page action calls PubVar.UserLoginState with its own path, loads
 * the target and shows it with the current user's nickname. The JSON action checks the login,
 * finds the user in web_user, and writes the binding only while the target's openid and name are
 * both empty. The external print-shop variant reads shop details from a remote HTTP endpoint and
 * sends the binding there instead of to the local database.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.Mvc;

using SharePint.Code;
using Senparc.Weixin.MP.CommonAPIs;
using System.Web.Security;
using SharePint.Context;
using Senparc.Weixin.MP;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;
using Senparc.Weixin.MP.AdvancedAPIs.User;
using App.Utils;
using CsharpHttpHelper;

using Newtonsoft.Json.Linq;

namespace SharePint.Controllers
{
    /// <summary>
    /// 用于微信登录验证的Controller
    /// </summary>
    public class OauthController : Controller
    {
        //实例化配置字符串
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");
        /// <summary>
        /// These settings are read from configuration once, when the class is first used, and all
        /// requests share them.
        /// </summary>
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");
        /// <summary>
        /// This field is an instance field, unlike the ones around it, so its value is read again
        /// for each controller instance.
        /// </summary>
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");
        //登陆指引页面（短链接平台轻应用）
        public ActionResult Index(string id)
        {
            // The id parameter is matched against press_user.Appid, not against the numeric Id.
            using (var db = new SPContext())
            {
                if (string.IsNullOrEmpty(id))
                {
                    // With no id the press cookie is removed, so a press id from an earlier visit
                    // does not stay in effect.
                    CookieHelper.delCookie(PubVar.CookiePressId);
                }
                else
                {
                    var press = db.press_user.FirstOrDefault(m => m.Appid == id);
                    // A press counts only when it exists and its Flag equals 1. Any other Flag
                    // value falls through to the "0" branch below.
                    if (press != null && press.Flag == 1)
                    {
                        // The cookie stores the press's numeric Id, not the Appid that was passed
                        // in, and it expires three days from now.
                        CookieHelper.SetCookie(PubVar.CookiePressId, press.Id.ToString(), DateTime.Now.AddDays(3));
                    }
                    else
                    {
                        // The value "0" marks an unknown or inactive code. This differs from the
                        // empty-id case, which removes the cookie entirely.
                        CookieHelper.SetCookie(PubVar.CookiePressId, "0", DateTime.Now.AddDays(3));
                    }
                }
            }
            // Every branch ends on the same redirect. Only the cookie state differs.
            return Redirect("/Doc/Index");
        }

        /// <summary>
        /// 机构微信分号绑定页面
        /// </summary>
        public ActionResult PressBindWeiXin(int id)
        {
            // The login-state check is given the path back to this exact page, with its id, before
            // anything else runs.
            PubVar.UserLoginState(string.Format("/Oauth/PressBindWeiXin/{0}", id));
            using (var db = new SPContext())
            {
                var press = db.press_user.FirstOrDefault(m => m.Id == id);
                if (press != null)
                {
                    // The nickname is found through the session openid via ToString. This line
                    // therefore expects the login check above to have left an openid in session.
                    ViewBag.username = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString()).NickName;
                    return View(press);
                }
                else
                {
                    // The error text is passed as the last segment of the error page's URL.
                    return Redirect("/Error/Index/分号不存在");
                }
            }
        }
        /// <summary>
        /// 机构微信分号绑定操作方法
        /// </summary>
        public JsonResult PressBindWeiXin_Action(int id)
        {
            //判断用户是否登录
            if (PubVar.UserIsLogin())
            {
                using (var db = new SPContext())
                {
                    // The signed-in user is resolved from the session openid. A session that is
                    // valid but has no matching web_user row gets the same expired-login message
                    // as a missing login.
                    var sessionopenid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = db.web_user.FirstOrDefault(m => m.OpenId == sessionopenid);
                    //判断该用户是否存在
                    if (user != null)
                    {
                        // The sub-account is located by primary key here, unlike Index, which uses
                        // Appid.
                        var press = db.press_user.FirstOrDefault(m => m.Id == id);
                        //判断分号账户是否存在
                        if (press != null && string.IsNullOrEmpty(press.PutOpenid) && string.IsNullOrEmpty(press.PutName))
                        {
                            //机构微信绑定微信登录人
                            press.PutName = user.NickName;
                            // Binding is allowed once. Both PutOpenid and PutName must be empty,
                            // and a missing press also gets the "already bound" reply.
                            press.PutOpenid = user.OpenId;
                            // A SaveChanges count of zero or less is reported as a busy-server
                            // failure. Otherwise the client gets state true.
                            return Json(db.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } : new JsonMsg { state = true, msg = "绑定成功！" });
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "分号提现微信账户已绑定！" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
            }
        }

        /// <summary>
        /// 机构微信分号绑定成功
        /// </summary>
        public ActionResult PressBindWeiXinSuccess()
        {
            // This view is rendered without a model or ViewBag data.
            return View();
        }

        /// <summary>
        /// 打印店微信绑定页面
        /// </summary>
        public ActionResult PrintShopBindWeiXin(int id)
        {
            // This is the same login-state step as the sub-account page, with the print-shop path
            // and id.
            PubVar.UserLoginState(string.Format("/Oauth/PrintShopBindWeiXin/{0}", id));
            using (var db = new SPContext())
            {
                var print = db.x_printshop.FirstOrDefault(m => m.Id == id);
                if (print != null)
                {
                    ViewBag.username = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString()).NickName;
                    return View(print);
                }
                else
                {
                    return Redirect("/Error/Index/打印店不存在");
                }
            }
        }
        /// <summary>
        /// 打印店微信绑定操作方法
        /// </summary>
        public JsonResult PrintShopBindWeiXin_Action(int id)
        {
            //判断用户是否登录
            if (PubVar.UserIsLogin())
            {
                using (var db = new SPContext())
                {
                    var sessionopenid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = db.web_user.FirstOrDefault(m => m.OpenId == sessionopenid);
                    //判断该用户是否存在
                    if (user != null)
                    {
                        // Despite its name, this variable holds an x_printshop row.
                        var address = db.x_printshop.FirstOrDefault(m => m.Id == id);
                        //判断打印店是否存在
                        if (address != null && string.IsNullOrEmpty(address.WxOpenid) && string.IsNullOrEmpty(address.WxName))
                        {
                            //打印店绑定微信登录人
                            address.WxName = user.NickName;
                            // The shop is bound only while WxOpenid and WxName are both empty.
                            // Once set, they are not overwritten here.
                            address.WxOpenid = user.OpenId;
                            // Success depends on SaveChanges reporting at least one affected row.
                            return Json(db.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } : new JsonMsg { state = true, msg = "绑定成功！" });
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "打印店微信账户已绑定！" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
            }
        }

        /// <summary>
        /// PrintShopBindWeiXin绑定成功
        /// </summary>
        public ActionResult PrintShopBindWeiXinSuccess()
        {
            return View();
        }

        /// <summary>
        /// 打印店微信绑定页面（外部接口）
        /// </summary>
        public ActionResult PcPrintShopBindWeiXin(int id)
        {
            // The login-state check runs first here as well, although the shop data comes from the
            // remote service rather than SPContext.
            PubVar.UserLoginState(string.Format("/Oauth/PcPrintShopBindWeiXin/{0}", id));
            var loginUrl = "http://api.printpartner.example/api/user/register";
            HttpHelper http = new HttpHelper();
            // The request carries only the shop id, in name=value form, and is sent as a POST.
            HttpItem item = new HttpItem()
            {
                URL = loginUrl,
                Method = "post",
                PostEncoding = Encoding.UTF8,
                ContentType = "application/json",
                Postdata = "id=" + id
            };//请求的参数，以name=value&name2=value2 的形式
            // GetHtml performs the request and returns both the status code and the response body
            // in Html.
            HttpResult result = http.GetHtml(item);
            // Any status other than 200 goes to the network-error page without reading the body.
            if (result.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // The body is parsed as dynamic JSON, so member access below is resolved at run
                // time.
                var psnstr = Codeplex.Data.DynamicJson.Parse(result.Html);
                // Calling error_code as a method asks DynamicJson whether that property exists. A
                // reply without it, or with a non-zero code, goes to the not-found page.
                if (psnstr.error_code() && psnstr.error_code == 0)
                {
                    // The name, address, person and phone fields of data fill the view. The
                    // nickname still comes from the local user record.
                    ViewBag.name = psnstr.data.name.ToString();
                    ViewBag.address = psnstr.data.address.ToString();
                    ViewBag.person = psnstr.data.person.ToString();
                    ViewBag.phone = psnstr.data.phone.ToString();
                    ViewBag.username = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString()).NickName;
                    return View();
                }
                else
                {
                    return Redirect("/Error/Index/打印店不存在");
                }
            }
            else
            {
                return Redirect("/Error/Index/网络连接错误");
            }
        }
        /// <summary>
        /// 打印店微信绑定操作方法（外部接口）
        /// </summary>
        public JsonResult PcPrintShopBindWeiXin_Action(int id)
        {
            //判断用户是否登录
            if (PubVar.UserIsLogin())
            {
                using (var db = new SPContext())
                {
                    var sessionopenid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    // The local database is used only to find the user. The binding itself is
                    // recorded by the remote service, and nothing is saved locally.
                    var user = db.web_user.FirstOrDefault(m => m.OpenId == sessionopenid);
                    //判断该用户是否存在
                    if (user != null)
                    {
                        var loginUrl = "http://api.printpartner.example/api/user/register";
                        HttpHelper http = new HttpHelper();
                        HttpItem item = new HttpItem()
                        {
                            URL = loginUrl,
                            Method = "post",
                            PostEncoding = Encoding.UTF8,
                            ContentType = "application/json",
                            Postdata = "id=" + id + "&nickname=" + user.NickName + "&openid=" + sessionopenid
                        };//请求的参数，以name=value&name2=value2 的形式
                        HttpResult result = http.GetHtml(item);
                        if (result.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var psnstr = Codeplex.Data.DynamicJson.Parse(result.Html);
                            // Only error_code 0 counts as success. In both branches the remote
                            // service's msg text is passed to the client unchanged.
                            if (psnstr.error_code == 0)
                            {
                                return Json(new JsonMsg { state = true,msg=psnstr.msg.ToString() });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = psnstr.msg.ToString() });
                            }
                        }
                        else
                        {
                            // A non-200 reply yields a JSON failure, not a redirect, because the
                            // caller expects JSON.
                            return Json(new JsonMsg { state = false, msg = "网络连接错误！" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
            }
        }

        /// <summary>
        /// PcPrintShopBindWeiXin绑定成功
        /// </summary>
        public ActionResult PcPrintShopBindWeiXinSuccess()
        {
            // This view only confirms the result and takes no data.
            return View();
        }
    }
}
