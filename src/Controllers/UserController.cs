/*
 * Serves the signed-in user's pages and AJAX endpoints for a print and document-sharing site. It
 * covers WeChat OAuth sign-in, profile fields, uploads, a personal file store, print orders,
 * WeChat Pay recharge, profit withdrawal, SMS verification, delivery addresses, coupons and a
 * shared QR poster. Almost every action finds the current user from the openid that BaseCallback
 * stores in session under PubVar.SessionOpenId. Page actions first pass their own path to
 * PubVar.UserLoginState; JSON actions check PubVar.UserIsLogin and answer with a JsonMsg carrying
 * state, msg and sometimes obj. Actions that touch the database open their own SPContext, so
 * entity changes persist only through that action's SaveChanges. Phone checks keep codes in
 * session: GetPhoneCode feeds SetProfitInfo, while GetVerificationCode and SendSms feed AddPhone
 * and AddPhoneAndSchoolInfo.
 */
using SharePint.Code;
using System.Web.Mvc;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web.WebPages;
using Senparc.CO2NET.Extensions;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.CommonAPIs;
using Senparc.Weixin.MP.Containers;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using Senparc.Weixin.MP;
using Senparc.Weixin.TenPay;
using SharePint.Code.PublicCommand;
using Senparc.Weixin.TenPay.V2;
using Senparc.Weixin.TenPay.V3;

namespace SharePint.Controllers
{
    /// <summary>
    /// MVC controller for the user area. Its static readonly fields are read from configuration
    /// once, when the type is first initialised, and are shared by every request.
    /// </summary>
    public class UserController : Controller
    {
        /// <summary>
        /// Site root placed in front of paths, as in "{0}/User/BaseCallback" for the OAuth redirect
        /// and in front of stored file URLs for the office viewer. A trailing slash here would
        /// produce a double slash in those addresses.
        /// </summary>
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");

        /// <summary>
        /// WeChat official-account credentials. They are used for the OAuth redirect and token
        /// exchange, for the access token behind ScanGetCoupon and the QR code, and as the appId
        /// inside payment requests and JSAPI signatures.
        /// </summary>
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");
        /// <summary>
        /// Merchant number sent with every unified order that Recharge creates.
        /// </summary>
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");
        /// <summary>
        /// Unlike its neighbours this key is an instance field, so it is read again each time MVC
        /// constructs the controller for a request. It is passed into the unified order request and
        /// is also the key for the JSAPI pay signature.
        /// </summary>
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");
        /// <summary>
        /// Notify address given to WeChat Pay for each recharge order. Orders are saved with
        /// OrderFlag 0, and nothing in this controller changes that flag afterwards.
        /// </summary>
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");

        /// <summary>
        /// Aliyun SMS settings read only by GetPhoneCode: endpoint registration, access key pair,
        /// signature name and template code. SendSms goes through SmsHelper and does not touch
        /// these fields.
        /// </summary>
        public static readonly string DxProduct = ConfigHelper.GetConfigString("dxProduct");
        public static readonly string DxDomain = ConfigHelper.GetConfigString("dxDomain");
        public static readonly string DxAccessId = ConfigHelper.GetConfigString("dxAccessId");
        public static readonly string DxAccessSecret = ConfigHelper.GetConfigString("dxAccessSecret");
        public static readonly string DxRegionIdForPop = ConfigHelper.GetConfigString("dxRegionIdForPop");
        public static readonly string DxSignName = ConfigHelper.GetConfigString("dxSignName");
        public static readonly string DxTemplateCode = ConfigHelper.GetConfigString("dxTemplateCode");




        #region 网页授权

        /// <summary>
        /// 网页授权
        /// </summary>
        public void Login()
        {
            // The state literal sent here is the one BaseCallback demands, so both must change
            // together or every sign-in ends on the error page. The snsapi_userinfo scope is
            // needed because the callback reads nickname, avatar and unionid through GetUserInfo.
            Response.Redirect(OAuthApi.GetAuthorizeUrl(UserController.WxAppId, string.Format("{0}/User/BaseCallback", UserController.WebDomian), "Torrevan", OAuthScope.snsapi_userinfo));
        }

        /// <summary>
        /// OAuth redirect target. It exchanges the code for an access token and openid, stores the
        /// openid in session, syncs the WeChat profile to the user center, then updates the
        /// matching web_user or creates a new one. Finally it sends the browser to
        /// PubVar.GetFromUrl().
        /// </summary>
        public void BaseCallback(string code, string state)
        {
            // Without a code there is nothing to exchange, so no WeChat call is made.
            if (string.IsNullOrEmpty(code))
            {
                Response.Redirect("/Error/Index");
                return;
            }
            // Callbacks whose state differs from the literal sent by Login are rejected before any
            // token request.
            if (state != "Torrevan")
            {
                Response.Redirect("/Error/Index");
                return;
            }
            // The code can be exchanged only once; an error result sends its errmsg to the error
            // page as the last path segment.
            var res = OAuthApi.GetAccessToken(UserController.WxAppId, UserController.WxAppSecret, code);
            if (res.errcode != Senparc.Weixin.ReturnCode.请求成功)
            {
                Response.Redirect(string.Format("/Error/Index/{0}", res.errmsg));
                return;
            }
            // The openid goes into session before the database lookup. It is the key every later
            // action uses to find the web_user row.
            SessionHelper.SetSession(PubVar.SessionOpenId, res.openid);

            using (SPContext context = new SPContext())
            {
                var user = context.web_user.FirstOrDefault(m => m.OpenId == res.openid);
                var fromUrl = PubVar.GetFromUrl();
                // A second WeChat call, made with the token just obtained, fetches the profile.
                // Its fields feed both the user-center sync and the local row.
                var userInfoResult = OAuthApi.GetUserInfo(res.access_token, res.openid);
                UserCenterHelper.SyncUserInfo(userInfoResult.openid, userInfoResult.unionid, userInfoResult.headimgurl, userInfoResult.nickname, userInfoResult.sex, userInfoResult.country, userInfoResult.province, userInfoResult.city);
                // Looks the phone up by unionid in the user center. When it is non-empty it
                // overwrites the local Phone and Userdianhua, so the user center's number wins
                // over one entered on this site.
                var usercenterPhone = UserCenterHelper.GetUserPhone(userInfoResult.unionid);
                if (user != null)
                {
                    #region 更新个人信息
                    user.unionId = userInfoResult.unionid;
                    // Nickname and avatar are refreshed from WeChat on every sign-in. This
                    // replaces values set earlier through NicknamesettingAction or
                    // UserHeadImgUpload.
                    user.NickName = userInfoResult.nickname;
                    user.HeadImgUrl = userInfoResult.headimgurl;
                    if (!usercenterPhone.IsNullOrEmpty())
                    {
                        // The chained assignment gives Phone and Userdianhua the same value.
                        user.Phone = user.Userdianhua = usercenterPhone;
                    }
                    context.SaveChanges();
                    #endregion
                    // Existing users are redirected with the default overload, which ends the
                    // response; no try block surrounds this branch.
                    Response.Redirect(fromUrl);
                }
                else
                {
                    try
                    {
                        // PressId defaults to 0. The cookie is used only when it is present and
                        // parses as an int, and any exception while reading it is swallowed so a
                        // bad cookie never blocks registration.
                        var pressId = 0;
                        try
                        {
                            // The cookie is read three times here (for the null check, the int
                            // check and the parse), all through CookieHelper.
                            if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                            {
                                pressId = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // New accounts start with Balance and Profit at 0 and the current time as
                        // AddTime. Remark is seeded with the WeChat nickname.
                        var userInfo = new web_user()
                        {
                            OpenId = userInfoResult.openid,
                            NickName = userInfoResult.nickname,
                            Remark = userInfoResult.nickname,
                            HeadImgUrl = userInfoResult.headimgurl,
                            Sex = userInfoResult.sex,
                            Country = userInfoResult.country,
                            Province = userInfoResult.province,
                            City = userInfoResult.city,
                            Balance = 0,
                            Profit = 0,
                            AddTime = DateTime.Now,
                            PressId = pressId,
                            unionId = userInfoResult.unionid
                        };
                        // A user-center phone, when known, fills both phone columns from the
                        // start, the same as in the update branch.
                        if (!usercenterPhone.IsNullOrEmpty())
                        {
                            userInfo.Phone = usercenterPhone;
                            userInfo.Userdianhua = usercenterPhone;
                        }
                        // The row is only added here; the save in the next line decides where the
                        // browser goes.
                        context.web_user.Add(userInfo);
                        // Passing false stops Redirect from ending the response with a thread
                        // abort. The catch below would otherwise intercept that abort and replace
                        // this redirect. A save reporting zero rows goes to the error page instead
                        // of fromUrl.
                        Response.Redirect(context.SaveChanges() > 0 ? fromUrl : "/Error/Login/系统错误,请稍后再试", false);
                    }
                    catch (Exception)
                    {
                        // Any exception while building or saving the new row ends here, with no
                        // logging.
                        Response.Redirect("/Error/Login/暂无微信授权");
                    }
                }
            }
        }
        #endregion

        #region 一面

        /// <summary>
        /// Profile home page. The model is the web_user returned by PubVar.GetLoginUser for the
        /// session openid.
        /// </summary>
        public ActionResult Index()
        {
            // UserLoginState receives this page's own path before the session value is read on the
            // next line.
            PubVar.UserLoginState("/User/Index");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            return View(user);
        }

        //邮箱地址
        [HttpPost]
        public JsonResult SetUserMail(string mail)
        {
            // Saves the user's e-mail address. Success is reported only when SaveChanges writes at
            // least one row.
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    // Two checks return the same message: isString on the single value first, then
                    // IsValidEmail on its format.
                    if (!ValidataCommand.CreateInstance().isString(new[] { mail }))
                    {
                        return Json(new JsonMsg { state = false, msg = "请输入正确的邮箱！" });
                    }

                    else if (!mail.IsValidEmail())
                    {
                        return Json(new JsonMsg { state = false, msg = "请输入正确的邮箱！" });
                    }

                    else
                    {
                        // The user is loaded into this context rather than through
                        // PubVar.GetLoginUser, so the Mail change is tracked and saved here.
                        string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                        var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                        if (user != null)
                        {
                            // Submitting the stored address again returns state false, so the
                            // client can tell that nothing was written.
                            if (user.Mail != mail)
                            {
                                user.Mail = mail;
                                // A SaveChanges result of 0 or less is reported as server busy.
                                return Json(context.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } :
                                    new JsonMsg { state = true, msg = "邮箱信息提交成功！" });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "您的邮箱信息未做更改！" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
                        }
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
            }
        }
        #endregion

        #region 二面

        //我的订单记录
        //个人订单普通版本
        public ActionResult MyOrder()
        {
            // Lists the user's print orders, newest Id first, for the order-history view.
            PubVar.UserLoginState("/User/MyOrder");
            using (SPContext context = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Orders are matched on UerId against the Id of the user returned by GetLoginUser;
                // that user object is not tracked by this context.
                var data = context.web_userprintorder.Where(m => m.UerId == user.Id).OrderByDescending(m => m.Id).ToList();
                return View(data);
            }
        }

        //我的收藏记录
        public ActionResult MyCollect()
        {
            // Builds the favourites page from web_usercollection rows of the current user.
            PubVar.UserLoginState("/User/MyCollect");
            using (SPContext context = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // CollectionType 1 fills ViewBag.myWord and type 2 fills ViewBag.myAlbum. Rows
                // with any other type appear in neither list.
                ViewBag.myWord = context.web_usercollection.Where(m => m.UerId == user.Id && m.CollectionType == 1).OrderByDescending(m => m.Id).ToList();
                ViewBag.myAlbum = context.web_usercollection.Where(m => m.UerId == user.Id && m.CollectionType == 2).OrderByDescending(m => m.Id).ToList();
                return View(user);
            }
        }

        //我的下载记录
        public ActionResult MyFile()
        {
            // Collects three lists for the "my files" page: live files, purchases and words this
            // user published.
            PubVar.UserLoginState("/User/MyFile");
            using (SPContext db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                //1为已选择
                ViewBag.t = 0;
                // The optional t query value is passed to the view as ViewBag.t. A missing or
                // non-integer value leaves it at 0.
                if (!string.IsNullOrEmpty(Request.Params["t"]) && Request.Params["t"].IsInt())
                {
                    ViewBag.t = int.Parse(Request.Params["t"]);
                }
                // Only files with DelFlag 0 are shown. Files soft-deleted by DelMyFile, or still
                // hidden after UserSendWordUploadfile, stay out of this list.
                ViewBag.myFile = db.web_file.Where(m => m.UerId == user.Id && m.DelFlag == 0).OrderByDescending(m => m.AddTime).ToList();
                ViewBag.myBuy = db.web_userwordbuy.Where(m => m.UerId == user.Id && m.BuyType == 1).OrderByDescending(m => m.BugTime).ToList();
                ViewBag.mySend = db.web_word.Where(m => m.UserId == user.Id).OrderByDescending(m => m.AddTime).ToList();
                return View(user);
            }
        }

        /// <summary>
        /// Lets the owner set Flag on one of their published words. The flag is stored as given.
        /// </summary>
        [HttpPost]
        public JsonResult SetWordFlagAction(int id, int flag)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext db = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = db.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        // Matching on both Id and UserId means an id belonging to another user
                        // returns the not-found message.
                        var word = db.web_word.FirstOrDefault(m => m.Id == id && m.UserId == user.Id);
                        if (word != null)
                        {
                            word.Flag = flag;
                            db.SaveChanges();
                            return Json(new JsonMsg { state = true, msg = "操作成功！" });
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "印文信息不存在！" });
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
        /// Copies a published word into the user's file store as a web_file row that points at the
        /// word's own FileUrl; no file bytes are copied. DownId keeps the word id so repeat
        /// requests can be detected, and Type 1 makes the row visible in MyPan.
        /// </summary>
        [HttpPost]
        public JsonResult DownloadFileAction(int id)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext db = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = db.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        //获取资料
                        var word = PubVar.GetWord(id);
                        //判断当前用户相同的资料文件是否存在
                        if (db.web_file.Count(m => m.UerId == user.Id && m.DownId == id && m.DelFlag == 0) == 0)
                        {
                            // A missing word and a word with an empty FileUrl both produce the
                            // not-found message.
                            if (!string.IsNullOrEmpty(word?.FileUrl))
                            {
                                // The extension is the text after the last dot, lowercased:
                                // "/up/a.PDF" gives "pdf". With no dot, LastIndexOf is -1, so the
                                // start is 0, the length is the whole string, and the full URL
                                // becomes the extension.
                                var ext = word.FileUrl.Substring(word.FileUrl.LastIndexOf(".") + 1, word.FileUrl.Length - word.FileUrl.LastIndexOf(".") - 1).ToLower(); ;
                                // IsPic is 1 only for png, jpg, gif, bmp and jpeg, which is the
                                // same image list MyPanLook uses to choose its picture viewer.
                                db.web_file.Add(new web_file()
                                {
                                    UerId = user.Id,
                                    WordId = 0,
                                    Name = $"{word.FileName}",
                                    Url = word.FileUrl,
                                    AddTime = DateTime.Now,
                                    DelFlag = 0,
                                    IsPic = ext == "png" || ext == "jpg" || ext == "gif" || ext == "bmp" || ext == "jpeg" ? 1 : 0,
                                    Ext = ext,
                                    Type = 1,
                                    DownId = id
                                });
                                // The save result is not inspected; only an exception from
                                // SaveChanges would prevent the success reply.
                                db.SaveChanges();
                                return Json(new JsonMsg { state = true, msg = "印文下载成功！" });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "印文信息不存在！" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = true, msg = "印文已存在云盘！" });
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

        //我的云盘
        public ActionResult MyPan()
        {
            // Cloud-drive page listing live files with Type 1, newest first.
            PubVar.UserLoginState("/User/MyPan");
            using (SPContext db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Of the methods in this controller, only DownloadFileAction sets Type to 1. Rows
                // added by the upload actions do not set Type, so they are listed only if
                // web_file's default for Type is 1.
                ViewBag.myFile = db.web_file.Where(m => m.UerId == user.Id && m.DelFlag == 0 && m.Type == 1).OrderByDescending(m => m.AddTime).ToList();
                return View(user);
            }
        }

        //我的云盘详细
        public ActionResult MyPanLook(int id)
        {
            // Shows one of the user's live files. ViewBag.ext picks the viewer from the URL
            // extension: 1 for pdf, 2 for images, 3 for office formats. Any other extension leaves
            // ViewBag.ext unset.
            PubVar.UserLoginState($"/User/MyPanLook/{id}");
            using (SPContext db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Matching Id, owner and DelFlag 0 together means deleted files and other users'
                // files both redirect to the not-found error page.
                var data = db.web_file.FirstOrDefault(m => m.UerId == user.Id && m.DelFlag == 0 && m.Id == id);
                if (data != null)
                {
                    // The extension is taken after the last dot of the whole Url. For a
                    // comma-separated list such as "/a/1.jpg,/a/2.png" it comes from the last path
                    // and gives "png".
                    var ext = data.Url.Substring(data.Url.LastIndexOf(".") + 1).ToLower();
                    if (ext == "pdf")
                    {
                        //1为pdf
                        ViewBag.ext = 1;
                        // The viewer page reads the document path after '#'. "../../.." climbs
                        // from /Assets/plugins/viewerjs/ back to the site root before the stored
                        // URL is appended.
                        ViewBag.fileurl = $"/Assets/plugins/viewerjs/#../../..{data.Url}";
                    }
                    else if (ext == "png" || ext == "jpg" || ext == "gif" || ext == "bmp" || ext == "jpeg")
                    {
                        //2为图片
                        ViewBag.ext = 2;
                        // Url may hold several image paths joined by commas. With more than one,
                        // the view pages from 1 to the count (three paths give endpage 3) and also
                        // gets the raw string for script use.
                        var imgs = data.Url.Split(',');
                        if (imgs.Length > 1)
                        {
                            ViewBag.isduo = true;
                            ViewBag.name = data.Name;
                            ViewBag.startpage = 1;
                            ViewBag.endpage = imgs.Length;
                            ViewBag.imgs = imgs;
                            ViewBag.imgs_jq = data.Url;
                        }
                        else
                        {
                            ViewBag.isduo = false;
                            ViewBag.fileurl = data.Url;
                        }

                    }
                    else if (ext == "doc" || ext == "docx" || ext == "docm" || ext == "dot" || ext == "ppt" || ext == "pptx" || ext == "pptm" || ext == "xls" || ext == "xlsb" || ext == "xlsm" || ext == "xlsx")
                    {
                        //3为office文档
                        ViewBag.ext = 3;
                        // The external office viewer downloads the file itself, so it needs an
                        // absolute address made of WebDomian plus the stored path.
                        ViewBag.fileurl = "https://office-viewer.example/op/view.aspx?src=" + WebDomian + data.Url;
                    }
                    return View(data);
                }
                else
                {
                    // The error page receives its message as the last path segment.
                    return Redirect("/Error/Index/资料不存在！");
                }
            }
        }

        /// <summary>
        /// Soft delete: DelFlag 1 hides the row from MyFile, MyPan, MyPanLook and the duplicate
        /// check in DownloadFileAction. The row and the file on disk remain.
        /// </summary>
        [HttpPost]
        public JsonResult DelMyFile(int id)
        {
            if (PubVar.UserIsLogin())
            {
                string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                using (SPContext db = new SPContext())
                {
                    // The user comes from PubVar.GetLoginUser, not from this context. Only its Id
                    // is used, inside the ownership filter.
                    var user = PubVar.GetLoginUser(session);
                    var data = db.web_file.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (data != null)
                    {
                        // UserSendWordToPan can set this flag back to 0 for the same row.
                        data.DelFlag = 1;
                        return Json(db.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } :
                            new JsonMsg { state = true, msg = "资料删除成功！" });
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "您的资料已丢失，请刷新该页面！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
        }

        /// <summary>
        /// Unlike DelMyFile, this removes the purchase row outright, so it no longer appears in
        /// MyFile's purchase list.
        /// </summary>
        [HttpPost]
        public JsonResult DelMyBuy(int id)
        {
            if (PubVar.UserIsLogin())
            {
                string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                using (SPContext db = new SPContext())
                {
                    var user = PubVar.GetLoginUser(session);
                    var data = db.web_userwordbuy.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (data != null)
                    {
                        // Matching on the owner's UerId keeps a user from removing another user's
                        // purchase by guessing its id.
                        db.web_userwordbuy.Remove(data);
                        return Json(db.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } :
                            new JsonMsg { state = true, msg = "当前资料支付信息删除成功！" });
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "您的资料支付信息已丢失，请刷新该页面！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
        }

        #endregion

        #region 三面

        //资料打印
        [HttpPost]
        public JsonResult CreatPrintOrder(int id)
        {
            // Creates a print order for one of the user's files with printer, place, coupon and
            // prices all empty or zero. The client receives the new order Id in obj so the order
            // can be completed later.
            using (SPContext db = new SPContext())
            {
                if (PubVar.UserIsLogin())
                {
                    // The file lookup checks ownership but not DelFlag, so a soft-deleted file can
                    // still be ordered.
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    var dataFile = db.web_file.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (dataFile != null)
                    {
                        // OrderNo joins a yyMMddHHmmssfff timestamp with the user id, giving
                        // fifteen digits followed by the id, for example the timestamp followed by
                        // "42" for user 42.
                        var addData = new web_userprintorder()
                        {
                            UerId = user.Id,
                            PrinterNo = "",
                            PrinterName = "",
                            Lng = "",
                            Lat = "",
                            PrintPlaceId = "",
                            PrintPlaceName = "",
                            PrintPlaceAddress = "",
                            CouponId = 0,
                            WordPrice = 0,
                            PrintPrice = 0,
                            PrintSetting = 1,
                            AddTime = DateTime.Now,
                            OrderNo = $"{DateTime.Now:yyMMddHHmmssfff}{user.Id}",
                            PorP = 0
                        };
                        db.web_userprintorder.Add(addData);
                        // The order is saved first so that EF fills addData.Id, which the detail
                        // row needs as OrderId.
                        if (db.SaveChanges() > 0)
                        {
                            try
                            {
                                // Md5No is a new GUID in 32-hex "N" form. FilesMd5 and PrintPage
                                // are both computed from the disk path mapped from the stored URL,
                                // so an unreadable file ends in the catch below.
                                db.web__userprintorderdetial.Add(new web__userprintorderdetial
                                {
                                    OrderId = addData.Id,
                                    Md5No = Guid.NewGuid().ToString("N"),
                                    WordId = 0,
                                    FilesUrl = dataFile.Url,
                                    FilesMd5 = Server.MapPath($"~{dataFile.Url}").GetMd5HashFromFile(),
                                    PrinterOrderNo = "",
                                    PrintPage = PubVar.GetWordPage(Server.MapPath($"~{dataFile.Url}")),
                                    PrintSum = 1,
                                    PrintPrice = 0,
                                    PrintState = 0
                                });
                                return Json(db.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "订单创建失败，请刷新页面重试！" } :
                                    new JsonMsg { state = true, msg = "订单创建成功", obj = addData.Id });
                            }
                            catch (Exception ex)
                            {
                                // Compensation: the failure is logged with the file id, and the
                                // order saved just before is removed so that no order is left
                                // without a detail row.
                                FileCommand.CreateInstance().WriteLog(ErrorType.其他, $"【打印订单创建失败(个人资料):{id}】：{ex}");
                                db.web_userprintorder.Remove(addData);
                                db.SaveChanges();
                                return Json(new JsonMsg { state = false, msg = "订单创建失败，请刷新页面重试！" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "订单创建失败，请刷新页面重试！" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "资料信息不存在！" });
                    }
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
                }
            }
        }

        //投稿页面
        public ActionResult SendWord(int? id)
        {
            // Submission form. When id names one of the user's own files, its name and URL prefill
            // the form.
            PubVar.UserLoginState($"/User/SendWord/{id}");
            using (SPContext context = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Category and style options for the form, each ordered by Sort.
                ViewBag.clist = context.web_classtype.OrderBy(m => m.Sort).ToList();
                ViewBag.slist = context.web_styletype.OrderBy(m => m.Sort).ToList();
                // id is int?, so a null id compares false against 0 and falls into the else
                // branch, the same as an id the user does not own.
                if (id > 0 && context.web_file.Count(m => m.Id == id && m.UerId == user.Id) > 0)
                {
                    var md = context.web_file.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    ViewBag.sname = md?.Name;
                    ViewBag.imgurl = md?.Url;
                    //true 已上传(上传成功用户就不能修改)
                    ViewBag.isup = false;
                }
                else
                {
                    //false 未上传(未上传用户可以修改)
                    ViewBag.isup = true;
                }
                return View(user);
            }
        }

        //异步获取小类
        public string GetXl(int id)
        {
            // Returns raw HTML option elements listing the albums of one class, for a select box
            // filled by script.
            using (SPContext context = new SPContext())
            {
                // The query is deferred: Any() and the foreach below each send their own query to
                // the database.
                var xllist = context.web_album.Where(m => m.ClassId == id);
                if (xllist.Any())
                {
                    var strb = new StringBuilder();
                    foreach (var item in xllist)
                    {
                        // Each option's value is the album Id and its text is the album Name,
                        // inserted as stored.
                        strb.Append($"<option value=\"{item.Id}\">{item.Name}</option>");
                    }
                    return strb.ToString();
                }
                else
                {
                    // With no albums, a single placeholder option with value 0 is returned.
                    return "<option value=\"0\">暂无文印小类</option>";
                }
            }
        }

        //用户投稿页面发布
        [HttpPost]
        public JsonResult UserSendWord(string cname, string cauthor, decimal price, int cclassid, int cstyleid, string cimg, string wfile
            , string ccon, string cimg1, string cimg2, int xpage)
        {
            // Publishes a word the user submitted. It validates the inputs, resolves or creates a
            // style from the author text, and saves the new web_word.
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    // Either id being 0 fails, which covers the 0-valued placeholder option from
                    // GetXl.
                    if (cclassid == 0 || cstyleid == 0)
                    {
                        return Json(new JsonMsg { state = false, msg = "参数错误！" });
                    }
                    if (!ValidataCommand.CreateInstance().isString(new[] { cname, wfile, ccon }))
                    {
                        return Json(new JsonMsg { state = false, msg = "参数错误！" });
                    }
                    // Only a negative price is refused; 0 is accepted.
                    if (price < 0)
                    {
                        return Json(new JsonMsg { state = false, msg = "参数错误！" });
                    }
                    // The word starts with Flag 0, LookSum 0 and StyleId 0. StyleId is replaced
                    // below when an author is given.
                    var classinfo = new web_word()
                    {
                        ClassId = cstyleid,
                        StyleId = 0,
                        UserId = user.Id,
                        Flag = 0,
                        Name = cname,
                        Remark = cauthor,
                        Image = cimg,
                        Image1 = cimg1,
                        Image2 = cimg2,
                        Music = "",
                        Price = price,
                        Diff = "1",
                        Rarity = "1",
                        Tag = "",
                        Introduce = ccon,
                        FileName = cname,
                        FileUrl = wfile,
                        LookSum = 0,
                        AddTime = DateTime.Now,
                        Pages = xpage,
                        AlbumId = cclassid
                    };

                    // The author text doubles as a style. An existing web_styletype with exactly
                    // that Name is reused; otherwise a new one is created with a default image and
                    // Sort 999, which places it after lower Sort values in SendWord's ordered
                    // list.
                    if (!string.IsNullOrEmpty(cauthor))
                    {
                        var typeInfo = context.web_styletype.FirstOrDefault(m => m.Name == cauthor);
                        if (typeInfo != null)
                        {
                            classinfo.StyleId = typeInfo.Id;
                        }
                        else
                        {
                            var styleInfo = new web_styletype()
                            {
                                Name = cauthor,
                                Image = "/Assets/images/wjwy.jpg",
                                Remark = cauthor,
                                Sort = 999
                            };
                            context.web_styletype.Add(styleInfo);
                            // The style is saved before the word so that its generated Id can be
                            // assigned. If the later save fails, the new style row remains.
                            context.SaveChanges();
                            classinfo.StyleId = styleInfo.Id;
                        }
                    }
                    // The second SaveChanges decides the reply; a result of 0 or less is reported
                    // as server busy.
                    context.web_word.Add(classinfo);
                    return Json(context.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } :
                        new JsonMsg { state = true, msg = "印文发布成功！" });
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
        }

        //一键投稿到云盘页面
        [HttpPost]
        public JsonResult UserSendWordToPan(int filesid)
        {
            // Makes a document uploaded by UserSendWordUploadfile visible. That upload saves its
            // row with DelFlag 1, and setting DelFlag to 0 here lets MyFile list it.
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    var userFiles = context.web_file.FirstOrDefault(m => m.UerId == user.Id && m.Id == filesid);
                    if (userFiles != null)
                    {
                        // Only a row owned by the current user is found; the save result is not
                        // checked.
                        userFiles.DelFlag = 0;
                        context.SaveChanges();
                        return Json(new JsonMsg { state = true, msg = "文件成功上传个人云盘" });
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "文件上传错误" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
        }
        #endregion

        #region 四面

        //我的钱包
        public ActionResult MyWallet()
        {
            // Wallet page showing recharge packages and the user's balance history.
            PubVar.UserLoginState("/User/MyWallet");
            using (SPContext db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Packages are ordered by Sort, with Id breaking ties. Balance entries are shown
                // newest Id first.
                ViewBag.recharges = db.web_userrecharge.OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();
                ViewBag.balances = db.web__userbalance.Where(m => m.UerId == user.Id).OrderByDescending(m => m.Id).ToList();
                return View(user);
            }
        }

        //充值页面
        public ActionResult Recharge(int? id)
        {
            // Uses StringHelper.getNowURL(2) instead of a fixed path, since this page arrives with
            // either an id segment or a v query value.
            PubVar.UserLoginState(StringHelper.getNowURL(2));
            // Starts a WeChat Pay recharge in one of two ways. An id selects a web_userrecharge
            // package whose coupon count is shown and whose id is kept in the order's IsCoupon.
            // Without an id, query value v gives the amount. Both ways save a web_userwxorder
            // before calling WeChat, then hand the JSAPI parameters to the view.
            using (SPContext context = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // id is int?, so a null id goes to the direct-amount branch.
                if (id > 0)
                {
                    ViewBag.isCoupon = true;
                    var rechargeInfo = context.web_userrecharge.FirstOrDefault(m => m.Id == id);
                    if (rechargeInfo != null)
                    {
                        // OrderNo is yyMMddHHmmss plus four random characters from TenPayUtil: 16
                        // characters, which WeChat receives as the out_trade_no.
                        var wxorder = new web_userwxorder()
                        {
                            OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + TenPayUtil.BuildRandomStr(4),
                            UerId = user.Id,
                            Balance = rechargeInfo.Rechargebalance,
                            OrderType = 1,
                            Instroduce = $"充值{rechargeInfo.Rechargebalance}元赠送{rechargeInfo.GiveSum}张打印券",
                            AddTime = DateTime.Now,
                            OrderFlag = 0,
                            PrintOrderId = 0,
                            IsCoupon = id,
                            CourseId = 0,
                            WordId = 0,
                        };
                        context.web_userwxorder.Add(wxorder);
                        // Saving first means the order row exists before WeChat knows its number.
                        // If the unified order fails afterwards, the row stays with OrderFlag 0.
                        if (context.SaveChanges() > 0)
                        {
                            try
                            {
                                string timeStamp = TenPayV3Util.GetTimestamp();
                                string nonceStr = TenPayV3Util.GetNoncestr();
                                #region 新版（适用于3.9.1以后，具体支付方式由TradeType确定）
                                // WeChat Pay takes amounts in fen, so the yuan value is multiplied
                                // by 100 and truncated by the int cast: 12.5 becomes 1250 and
                                // 0.015 becomes 1. The client address and openid go with the JSAPI
                                // trade type.
                                TenPayV3UnifiedorderRequestData dataInfo = new TenPayV3UnifiedorderRequestData(WxAppId, WxMchid, wxorder.Instroduce, wxorder.OrderNo, (int)(wxorder.Balance * 100), Request.UserHostAddress, WxNotifyUrl, TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);
                                var result = TenPayV3.Unifiedorder(dataInfo);//统一订单  10秒超时
                                // An empty prepay_id means WeChat did not accept the order.
                                // Throwing sends it to the catch, which logs return_msg with the
                                // package id and redirects to the error page.
                                if (string.IsNullOrEmpty(result.prepay_id))
                                    throw new InvalidOperationException(result.return_msg);
                                #endregion
                                // The JSAPI call expects package in the form "prepay_id=...".
                                string package = $"prepay_id={result.prepay_id}";

                                ViewData["appId"] = WxAppId;
                                ViewData["timeStamp"] = timeStamp;
                                ViewData["nonceStr"] = nonceStr;
                                ViewData["package"] = package;
                                // paySign is an MD5 signature over appId, timeStamp, nonceStr and
                                // package using WxPayKey. The same timeStamp and nonceStr must
                                // reach the page unchanged or the client-side payment is rejected.
                                ViewData["paySign"] = TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, package, WxPayKey, "MD5");
                                ViewBag.givesum = rechargeInfo.GiveSum;
                                ViewBag.balance = rechargeInfo.Rechargebalance;
                                return View();
                            }
                            catch (Exception ex)
                            {
                                FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, $"【充值赠打印券ID:{id}】：" + ex);
                                return Redirect("/Error/Index/充值订单创建失败");
                            }
                        }
                        else
                        {
                            return Redirect("/Error/Index/充值订单创建失败");
                        }
                    }
                    else
                    {
                        return Redirect("/Error/Index/优惠券信息错误");
                    }
                }
                else
                {
                    ViewBag.isCoupon = false;
                    // v must parse as an int greater than 0, so only whole yuan can be recharged
                    // here: "10.5" and "0" both go to the parameter error page.
                    if (!string.IsNullOrEmpty(Request.Params["v"]) && Request.Params["v"].IsInt() && int.Parse(Request.Params["v"]) > 0)
                    {
                        // decimal.Parse works on the same string already checked to be an integer.
                        decimal mBalance = decimal.Parse(Request.Params["v"]);
                        // The direct path keeps IsCoupon at 0, which distinguishes it from package
                        // orders, whose IsCoupon holds the package id.
                        var wxorder = new web_userwxorder()
                        {
                            OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + TenPayUtil.BuildRandomStr(4),
                            UerId = user.Id,
                            Balance = mBalance,
                            OrderType = 1,
                            Instroduce = $"用户直接充值{mBalance}元赠",
                            AddTime = DateTime.Now,
                            OrderFlag = 0,
                            PrintOrderId = 0,
                            IsCoupon = 0,
                            CourseId = 0,
                            WordId = 0,
                        };
                        context.web_userwxorder.Add(wxorder);
                        if (context.SaveChanges() > 0)
                        {
                            try
                            {
                                string timeStamp = TenPayV3Util.GetTimestamp();
                                string nonceStr = TenPayV3Util.GetNoncestr();
                                #region 新版（适用于3.9.1以后，具体支付方式由TradeType确定）
                                TenPayV3UnifiedorderRequestData dataInfo = new TenPayV3UnifiedorderRequestData(WxAppId, WxMchid, wxorder.Instroduce, wxorder.OrderNo, (int)(wxorder.Balance * 100), Request.UserHostAddress, WxNotifyUrl, TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);
                                var result = TenPayV3.Unifiedorder(dataInfo);//统一订单  10秒超时
                                if (string.IsNullOrEmpty(result.prepay_id))
                                    throw new InvalidOperationException(result.return_msg);
                                #endregion
                                string package = $"prepay_id={result.prepay_id}";
                                ViewData["appId"] = WxAppId;
                                ViewData["timeStamp"] = timeStamp;
                                ViewData["nonceStr"] = nonceStr;
                                ViewData["package"] = package;
                                ViewData["paySign"] = TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, package, WxPayKey, "MD5");
                                ViewBag.balance = mBalance;
                                return View();
                            }
                            catch (Exception ex)
                            {
                                FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, $"【直接充值:{mBalance}】：" + ex);
                                return Redirect("/Error/Index/充值订单创建失败");
                            }
                        }
                        else
                        {
                            return Redirect("/Error/Index/充值订单创建失败");
                        }
                    }
                    else
                    {
                        return Redirect("/Error/Index/参数类型错误");
                    }
                }
            }
        }

        //关于我们
        public ActionResult About(int? id)
        {
            // Shows one cpconfiginfoes row chosen by c_id.
            PubVar.UserLoginState($"/User/About/{id}");
            using (SPContext context = new SPContext())
            {
                // A null, zero or negative id, or an id with no row, redirects to the parameter
                // error page.
                if (id > 0)
                {
                    var config = context.cpconfiginfoes.FirstOrDefault(m => m.c_id == id);
                    if (config != null)
                    {
                        return View(config);
                    }
                    else
                    {
                        return Redirect("/Error/Index/参数错误");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/参数错误");
                }
            }
        }
        #endregion

        #region 我的收益

        //我的收益
        public ActionResult MyProfit()
        {
            // Profit page with two histories, both sorted by AddTime, newest first.
            PubVar.UserLoginState("/User/MyProfit");
            using (SPContext db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Earnings come from web_userprofit and withdrawal requests from web_userwithdraw,
                // which ApplyNowWithDraw writes.
                ViewBag.profits = db.web_userprofit.Where(m => m.UerId == user.Id).OrderByDescending(m => m.AddTime).ToList();
                ViewBag.withdraws = db.web_userwithdraw.Where(m => m.UerId == user.Id).OrderByDescending(m => m.AddTime).ToList();
                return View(user);
            }
        }

        //个人收益账户页面
        public ActionResult MyProfitInfo()
        {
            // Shows the withdrawal-account form; the model comes from GetLoginUser, and the
            // context opened here is not queried.
            PubVar.UserLoginState("/User/MyProfitInfo");
            using (SPContext context = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                return View(user);
            }
        }

        //验证码发送
        [HttpPost]
        public JsonResult GetPhoneCode(string phone)
        {
            // Sends a six-digit SMS code through Aliyun, for the withdrawal-account form handled
            // by SetProfitInfo.
            if (PubVar.UserIsLogin())
            {
                // The phone must be non-empty and pass IsPhoneNo before any rate check or SMS
                // call.
                if (!string.IsNullOrEmpty(phone) && phone.IsPhoneNo())
                {
                    // Rate limit: SessionIsSendCode is written only after a successful send, with
                    // lifetime value 2 passed to SessionHelper.Add. While it exists, every request
                    // gets the too-frequent message.
                    if (SessionHelper.GetSession(PubVar.SessionIsSendCode) == null)
                    {
                        // Phone and code are stored with lifetime value 10 before the SMS goes
                        // out, so a failed send still replaces any earlier pair. SetProfitInfo
                        // compares against these two keys.
                        string code = StringHelper.RandCode(6);
                        SessionHelper.Add(PubVar.SessionUserPhone, phone, 10);
                        SessionHelper.Add(PubVar.SessionUserCode, code, 10);
                        // A new profile and client are built on every call from the Dx settings.
                        IClientProfile profile = DefaultProfile.GetProfile(UserController.DxRegionIdForPop, UserController.DxAccessId, UserController.DxAccessSecret);
                        // The region id is passed both as the endpoint name and as the region,
                        // followed by the product and its domain.
                        DefaultProfile.AddEndpoint(UserController.DxRegionIdForPop, UserController.DxRegionIdForPop, UserController.DxProduct, UserController.DxDomain);
                        IAcsClient client = new DefaultAcsClient(profile);
                        SendSmsRequest request = new SendSmsRequest();
                        try
                        {
                            request.PhoneNumbers = phone;
                            request.SignName = UserController.DxSignName;
                            request.TemplateCode = UserController.DxTemplateCode;
                            // The template variable is filled as a JSON object: code 123456 gives
                            // {"code":"123456"}. The key must match the variable named in the SMS
                            // template.
                            request.TemplateParam = "{\"code\":\"" + code + "\"}";
                            SendSmsResponse SmsResponse = client.GetAcsResponse(request);
                            // Only the response Code "OK" counts as sent. Any other code returns
                            // the busy message without setting the rate-limit flag.
                            if (SmsResponse.Code == "OK")
                            {
                                // The flag's value is the send time; only its presence is checked
                                // above.
                                SessionHelper.Add(PubVar.SessionIsSendCode, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 2);
                                return Json(new JsonMsg { state = true, msg = "短信发送成功，请注意查收！" });
                            }
                            return Json(new JsonMsg { state = false, msg = "短信服务器繁忙，请稍后再试！" });
                        }
                        catch (ClientException ex)
                        {
                            // Only ClientException is caught here and logged with the phone
                            // number; other exception types leave the method.
                            FileCommand.CreateInstance().WriteLog(ErrorType.短信接口错误, $"【手机号码:{phone}】：{ex}");
                            return Json(new JsonMsg { state = false, msg = "短信服务器繁忙，请稍后再试！" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "发送过于频繁，请稍后再试！" });
                    }
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "请输入正确的手机号码！" });
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
            }
        }
        //提现帐号设置
        [HttpPost]
        public JsonResult SetProfitInfo(string zaccount, string zname, string zphone, string zcode)
        {
            // Saves the withdrawal account: ZfbAccount, ZfbName and Phone. The submitted phone and
            // code must equal the pair GetPhoneCode stored in session.
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    // All four inputs go through isString together; a failure asks the user to
                    // complete every field.
                    if (!ValidataCommand.CreateInstance().isString(new[] { zaccount, zname, zphone, zcode }))
                    {
                        return Json(new JsonMsg { state = false, msg = "请把信息填写完整！" });
                    }

                    else
                    {
                        // Phone and code are read from the keys GetPhoneCode writes, not from the
                        // SessionPhone and SessionPhoneCode pair that SendSms writes.
                        string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                        string phone = SessionHelper.Get(PubVar.SessionUserPhone);
                        string code = SessionHelper.Get(PubVar.SessionUserCode);
                        // The phone is compared first, so a correct code sent to a different
                        // number is reported as the wrong phone.
                        if (phone == zphone)
                        {
                            if (code == zcode)
                            {
                                var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                                if (user != null)
                                {
                                    // The verified number also becomes Phone, but Userdianhua is
                                    // left as it was.
                                    user.ZfbAccount = zaccount;
                                    user.ZfbName = zname;
                                    user.Phone = zphone;
                                    context.SaveChanges();
                                    return Json(new JsonMsg { state = true, msg = "提现信息修改成功！" });
                                }
                                else
                                {
                                    return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
                                }

                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "验证码错误！" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "请填写接收短信的手机号" });
                        }
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
            }
        }

        //我要提现
        public ActionResult NowWithDraw()
        {
            PubVar.UserLoginState("/User/NowWithDraw");
            using (SPContext context = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                return View(user);
            }
        }

        //我要提现
        [HttpPost]
        public JsonResult ApplyNowWithDraw(decimal xmoney)
        {
            // Files a profit withdrawal. The amount is deducted from Profit at once, the fee is
            // computed from a setting, and a web_userwithdraw record with Flag 0 is added.
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        // Zero and negative amounts are refused before the balance is checked.
                        if (xmoney <= 0)
                        {
                            return Json(new JsonMsg { state = false, msg = "参数错误！" });
                        }
                        // Profit must cover the whole amount; the fee comes out of it rather than
                        // being added on top.
                        if (user.Profit >= xmoney)
                        {
                            int shouxu = 0;
                            decimal mPoundage;
                            try
                            {
                                //设置的提现百分比
                                string cashPercent = PubVar.GetSetting(10012);
                                // The fee percentage comes from setting 10012 as a whole number;
                                // missing or non-integer leaves 0. Setting "5" with xmoney 100
                                // gives 100*5/100 = 5 and ArrivalBalance 95. Decimal arithmetic
                                // keeps fractions: 33.33 at 5 gives 1.6665.
                                if (!string.IsNullOrEmpty(cashPercent) && cashPercent.IsInt())
                                {
                                    shouxu = int.Parse(cashPercent);
                                }
                                mPoundage = xmoney * shouxu / 100;
                            }
                            catch (Exception)
                            {
                                // Any exception while reading the setting falls back to no fee.
                                shouxu = 0;
                                mPoundage = 0;
                            }
                            // The deduction is saved before the withdrawal record exists.
                            // StartBalance is therefore rebuilt as the new Profit plus xmoney:
                            // with Profit 150 and a request of 100, StartBalance is 150 and
                            // EndBalance 50.
                            user.Profit -= xmoney;
                            if (context.SaveChanges() > 0)
                            {
                                // The record is added in a second save, and that save's result
                                // decides the reply.
                                context.web_userwithdraw.Add(new web_userwithdraw()
                                {
                                    UerId = user.Id,
                                    DoBalance = xmoney,
                                    Poundage = mPoundage,
                                    ArrivalBalance = xmoney - mPoundage,
                                    StartBalance = user.Profit + xmoney,
                                    EndBalance = user.Profit,
                                    Flag = 0,
                                    Introduce = $"用户收益提现",
                                    AddTime = DateTime.Now,
                                    OrderNo = $"SY{DateTime.Now:YYMMddHHmmss}{TenPayUtil.BuildRandomStr(4)}"
                                });
                                return Json(context.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } :
                                    new JsonMsg { state = true, msg = "提现申请提交成功！" });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "提现金额不能大于账户收益金额！" });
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
        #endregion

        #region 课堂课程
        public ActionResult MyCourse()
        {
            // Course list built from paid WeChat orders rather than from a separate enrolment
            // table.
            PubVar.UserLoginState("/User/MyCourse");
            using (SPContext context = new SPContext())
            {
                // Orders qualify when OrderType is 3 or 5, OrderFlag is 1 and CourseId is set.
                // Sorting by CourseId keeps each course's orders together.
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                //支付
                var data = context.web_userwxorder.Where(m => m.UerId == user.Id && (m.OrderType == 3 || m.OrderType == 5) && m.OrderFlag == 1 && m.CourseId > 0).OrderBy(m => m.CourseId).ToList();
                return View(data);
            }
        }
        #endregion

        #region 优惠券
        //我的优惠券
        public ActionResult MyCoupon()
        {
            // Coupon page sorting the user's coupons into three lists, each in Id order.
            PubVar.UserLoginState("/User/MyCoupon");
            using (SPContext context = new SPContext())
            {
                // Available means unexpired, IsRelation 0 and IsUsed 0. Used means both flags are
                // 1. Expired means past ValidTime with both flags still 0. A row with only one of
                // the two flags set appears in none of the lists.
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                //未使用未赠送
                ViewBag.toUses = context.web_usercoupon.Where(m => m.UerId == user.Id && m.ValidTime > DateTime.Now && m.IsRelation == 0 && m.IsUsed == 0).OrderBy(m => m.Id).ToList();
                //已使用
                ViewBag.useds = context.web_usercoupon.Where(m => m.UerId == user.Id && m.IsRelation == 1 && m.IsUsed == 1).OrderBy(m => m.Id).ToList();
                //过期
                ViewBag.valids = context.web_usercoupon.Where(m => m.UerId == user.Id && m.ValidTime < DateTime.Now && m.IsRelation == 0 && m.IsUsed == 0).OrderBy(m => m.Id).ToList();
                return View(user);
            }
        }
        #endregion

        #region 八面
        //用户上传打印文档
        [HttpPost]
        public JsonResult UserUploadImage()
        {
            // Stores a document from form field Img_btn under UploadPath/files/yyyyMMdd/ with a
            // generated name. It records the document as a visible web_file row (DelFlag 0), so
            // MyFile lists it at once.
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    try
                    {
                        // Request.Files yields null when the field is absent, and an empty
                        // FileName when it was posted with no file chosen; both get the
                        // choose-a-file message.
                        var uploadfile = Request.Files["Img_btn"];
                        if (uploadfile != null && uploadfile.FileName != "")
                        {
                            // The configured upload root must already exist on disk; only the
                            // per-day folder below it is created here.
                            string path = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                            if (System.IO.Directory.Exists(path))
                            {
                                string filename = uploadfile.FileName;
                                string fileEx = System.IO.Path.GetExtension(filename);
                                // GetExtension keeps the dot: "Report.PDF" gives ".PDF".
                                // KuaiYinController.IsAllowedUploadExtension decides on that
                                // value, and the lowercase ".pdf" is used after that.
                                if (fileEx != null && KuaiYinController.IsAllowedUploadExtension(fileEx))
                                {
                                    var ext = fileEx.ToLower();
                                    if (uploadfile.InputStream != null)
                                    {
                                        // Uploads are grouped in one folder per day, created on
                                        // first use.
                                        string date = DateTime.Now.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                        path += "files/" + date + "/";
                                        if (!System.IO.Directory.Exists(path))
                                        {
                                            System.IO.Directory.CreateDirectory(path);
                                        }
                                        //用户ID+时间+类型
                                        string newname = $"{user.Id}_{DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo)}{ext}";
                                        // The stored name is the user id, then a
                                        // yyyyMMddHHmmss_ffff timestamp, then the lowercased
                                        // extension, e.g. "42_" followed by the timestamp and
                                        // ".pdf". The user's own file name survives only in Name.
                                        // alldir is the disk path and imgurl the site path saved
                                        // as Url.
                                        string alldir = path + newname;
                                        string imgurl = ConfigHelper.GetConfigString("UploadPath") + "files/" + date + "/" + newname;
                                        uploadfile.SaveAs(alldir);

                                        // IsPic is 1 for jpg, png, jpeg, gif and svg; Ext is
                                        // stored without the dot.
                                        context.web_file.Add(new web_file
                                        {
                                            UerId = user.Id,
                                            WordId = 0,
                                            Name = filename,
                                            Url = imgurl,
                                            AddTime = DateTime.Now,
                                            DelFlag = 0,
                                            IsPic = ext == ".jpg" || ext == ".png" || ext == ".jpeg" || ext == ".gif" || ext == ".svg" ? 1 : 0,
                                            Ext = ext.Replace(".", "")
                                        });

                                        return Json(context.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } :
                                            new JsonMsg { state = true, msg = "上传成功，请在我的文件中查看！" });
                                    }
                                    else
                                    {
                                        return Json(new JsonMsg { state = false, msg = "文档上传错误" });
                                    }
                                }
                                else
                                {
                                    return Json(new JsonMsg { state = false, msg = "请选择要上传的文档" });
                                }
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "上传目录不存在" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "请选择要上传的文档" });
                        }
                    }
                    catch
                    {
                        // Any exception, including a failed SaveAs, gets the same generic
                        // upload-error message.
                        return Json(new JsonMsg { state = false, msg = "文档上传错误" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
        }
        //用户上传印文图片
        [HttpPost]
        public JsonResult UserSendWordUploadImage()
        {
            // Image upload for the submission form. It saves the image under image/yyyyMMdd/, adds
            // a visible web_file row, and on success puts the site URL in msg for the page to use.
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    try
                    {
                        var uploadfile = Request.Files["Img_btn"];
                        if (uploadfile != null && uploadfile.FileName != "")
                        {
                            // Allowed image extensions come from the AllowImages setting as one
                            // comma-separated string.
                            System.Collections.Hashtable hs = new System.Collections.Hashtable
                            {
                                {"image", ConfigHelper.GetConfigString("AllowImages")}
                            };
                            string path = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                            if (System.IO.Directory.Exists(path))
                            {
                                string filename = uploadfile.FileName;
                                string fileEx = System.IO.Path.GetExtension(filename);
                                if (fileEx != null)
                                {
                                    string ext = fileEx.ToLower();
                                    if (uploadfile.InputStream != null)
                                    {
                                        // The extension is compared without its dot and in lower
                                        // case: ".JPG" becomes "jpg" and is looked up in the split
                                        // list. List entries must match exactly, so an entry with
                                        // a space, such as " png", never matches.
                                        if (string.IsNullOrEmpty(ext) || Array.IndexOf(((string)hs["image"]).Split(','), ext.Substring(1).ToLower()) >= 0)
                                        {
                                            string date = DateTime.Now.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                            path += "image/" + date + "/";
                                            if (!System.IO.Directory.Exists(path))
                                            {
                                                System.IO.Directory.CreateDirectory(path);
                                            }
                                            //用户ID+时间+类型
                                            string newname = $"{user.Id}_{DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo)}{ext}";
                                            string alldir = path + newname;
                                            string imgurl = ConfigHelper.GetConfigString("UploadPath") + "image/" + date + "/" + newname;
                                            uploadfile.SaveAs(alldir);

                                            // uploadFileEx is taken again from the generated name
                                            // and equals ext without its dot.
                                            string uploadFileEx = newname.Substring(newname.LastIndexOf(".") + 1, newname.Length - newname.LastIndexOf(".") - 1).ToLower();
                                            context.web_file.Add(new web_file
                                            {
                                                UerId = user.Id,
                                                WordId = 0,
                                                Name = filename,
                                                Url = imgurl,
                                                AddTime = DateTime.Now,
                                                DelFlag = 0,
                                                IsPic = uploadFileEx == "png" || uploadFileEx == "jpg" || uploadFileEx == "gif" || uploadFileEx == "bmp" || uploadFileEx == "jpeg" ? 1 : 0,
                                                Ext = uploadFileEx
                                            });

                                            // On success msg carries imgurl instead of a text
                                            // message.
                                            return Json(context.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } :
                                                new JsonMsg { state = true, msg = imgurl });
                                        }
                                        else
                                        {
                                            return Json(new JsonMsg { state = false, msg = "图片格式只能为：png、jpg、gif" });
                                        }
                                    }
                                    else
                                    {
                                        return Json(new JsonMsg { state = false, msg = "图片上传错误" });
                                    }
                                }
                                else
                                {
                                    return Json(new JsonMsg { state = false, msg = "请选择要上传的图片" });
                                }
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "上传目录不存在" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "请选择要上传的图片" });
                        }
                    }
                    catch
                    {
                        // Every exception is answered with the size-limit message, whatever its
                        // cause.
                        return Json(new JsonMsg { state = false, msg = "图片大小超出10M限制" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
        }
        //用户上传印文文件
        [HttpPost]
        public JsonResult UserSendWordUploadfile()
        {
            // Uploads the submission's document from field Img_btn1. Its row is saved with DelFlag
            // 1 so it stays hidden, and its Id is returned in obj for a later UserSendWordToPan
            // call.
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    try
                    {
                        var uploadfile = Request.Files["Img_btn1"];
                        if (uploadfile != null && uploadfile.FileName != "")
                        {
                            // Here the list of allowed extensions is written in code rather than
                            // read from configuration.
                            System.Collections.Hashtable hs = new System.Collections.Hashtable
                            {
                                {"file", "bmp,jpeg,pdf,doc,docx,ppt,pptx,xls,xlsx,png,jpg,gif"}
                            };
                            string path = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                            if (System.IO.Directory.Exists(path))
                            {
                                string filename = uploadfile.FileName;
                                string fileEx = System.IO.Path.GetExtension(filename);
                                if (fileEx != null)
                                {
                                    string ext = fileEx.ToLower();
                                    if (uploadfile.InputStream != null)
                                    {
                                        // Same check as the image upload: the extension is
                                        // lowercased, stripped of its dot and looked up in the
                                        // fixed list.
                                        if (string.IsNullOrEmpty(ext) || Array
                                                .IndexOf(((string)hs["file"]).Split(','), ext.Substring(1).ToLower()) >= 0)
                                        {
                                            string date = DateTime.Now.ToString("yyyyMMdd",
                                                System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                            path += "files/" + date + "/";
                                            if (!System.IO.Directory.Exists(path))
                                            {
                                                System.IO.Directory.CreateDirectory(path);
                                            }

                                            //用户ID+时间+类型
                                            string newname =
                                                $"{user.Id}_{DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo)}{ext}";
                                            string alldir = path + newname;
                                            string imgurl =
                                                ConfigHelper.GetConfigString("UploadPath") + "files/" + date + "/" + newname;
                                            uploadfile.SaveAs(alldir);

                                            string uploadFileEx = newname.Substring(
                                                newname.LastIndexOf(".", StringComparison.Ordinal) + 1,
                                                newname.Length - newname.LastIndexOf(".", StringComparison.Ordinal) - 1).ToLower();

                                            // DelFlag 1 keeps this file out of MyFile and MyPan
                                            // until UserSendWordToPan clears it.
                                            var fileInfo = new web_file
                                            {
                                                UerId = user.Id,
                                                WordId = 0,
                                                Name = filename,
                                                Url = imgurl,
                                                AddTime = DateTime.Now,
                                                DelFlag = 1,
                                                IsPic = uploadFileEx == "png" || uploadFileEx == "jpg" || uploadFileEx == "gif" || uploadFileEx == "bmp" || uploadFileEx == "jpeg" ? 1 : 0,
                                                Ext = uploadFileEx
                                            };
                                            context.web_file.Add(fileInfo);
                                            context.SaveChanges();

                                            // SaveChanges has filled fileInfo.Id by this point;
                                            // the page gets the URL in msg and the Id in obj.
                                            return Json(new JsonMsg { state = true, msg = imgurl, obj = fileInfo.Id });
                                        }
                                        else
                                        {
                                            return Json(new JsonMsg { state = false, msg = "文件格式格式" });
                                        }
                                    }
                                    else
                                    {
                                        return Json(new JsonMsg { state = false, msg = "文件上传错误" });
                                    }
                                }
                                else
                                {
                                    return Json(new JsonMsg { state = false, msg = "请选择要上传的文件" });
                                }
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "上传目录不存在" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "请选择要上传的文件" });
                        }
                    }
                    catch
                    {
                        return Json(new JsonMsg { state = false, msg = "文件上传错误" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
        }

        //图片裁切上传
        [HttpPost]
        public JsonResult UploadImage()
        {
            // Upload for cropped images. It saves under image/yyyyMMdd/ and returns the URL
            // without adding a web_file row or opening a database context.
            if (PubVar.UserIsLogin())
            {
                // The user is needed only for the Id that starts the generated file name.
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                try
                {
                    // The first present field among cbtn, cbtn1 and cbtn2, in that order, is used,
                    // so one request handles one image.
                    var uploadfile = Request.Files["cbtn"] ?? Request.Files["cbtn1"] ?? Request.Files["cbtn2"];
                    if (uploadfile != null && uploadfile.FileName != "")
                    {
                        System.Collections.Hashtable hs = new System.Collections.Hashtable
                        {
                            {"image", ConfigHelper.GetConfigString("AllowImages")}
                        };
                        string path = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                        if (System.IO.Directory.Exists(path))
                        {
                            string filename = uploadfile.FileName;
                            string fileEx = System.IO.Path.GetExtension(filename);
                            if (fileEx != null)
                            {
                                string ext = fileEx.ToLower();
                                if (uploadfile.InputStream != null)
                                {
                                    if (string.IsNullOrEmpty(ext) || Array.IndexOf(((string)hs["image"]).Split(','), ext.Substring(1).ToLower()) >= 0)
                                    {
                                        string date = DateTime.Now.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                        path += "image/" + date + "/";
                                        if (!System.IO.Directory.Exists(path))
                                        {
                                            System.IO.Directory.CreateDirectory(path);
                                        }
                                        //用户ID+时间+类型
                                        string newname = $"{user.Id}_{DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo)}{ext}";
                                        string alldir = path + newname;
                                        string imgurl = ConfigHelper.GetConfigString("UploadPath") + "image/" + date + "/" + newname;
                                        uploadfile.SaveAs(alldir);
                                        // The URL goes back in msg; nothing records the file, so
                                        // the form must submit this URL itself, as UserSendWord
                                        // does with cimg, cimg1 and cimg2.
                                        return Json(new JsonMsg { state = true, msg = imgurl });
                                    }
                                    else
                                    {
                                        return Json(new JsonMsg { state = false, msg = "图片格式只能为：png、jpg、gif" });
                                    }
                                }
                                else
                                {
                                    return Json(new JsonMsg { state = false, msg = "图片上传错误" });
                                }
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "请选择要上传的图片" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "上传目录不存在" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "请选择要上传的图片" });
                    }
                }
                catch
                {
                    return Json(new JsonMsg { state = false, msg = "图片大小超出10M限制" });
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
        }

        //关闭二维码显示
        public JsonResult SetShowQrcode()
        {
            // Turns off the QR prompt for the user by setting ShowQrcode to 0.
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        // The change is saved on this context's tracked user, and the reply
                        // depends on the save result.
                        user.ShowQrcode = 0;
                        return Json(context.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } :
                            new JsonMsg { state = true, msg = "邮箱信息提交成功！" });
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

        //认证页面
        public ActionResult RenZheng()
        {
            // Verification page; the model is the logged-in user.
            PubVar.UserLoginState("/User/RenZheng");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            return View(user);
        }

        #endregion

        #region 验证码及个人资料设置

        //获取图片验证码
        public void GetVerificationCode()
        {
            //数字或字母  
            string code = string.Empty;

            //生成随机数  
            var rng = System.Security.Cryptography.RandomNumberGenerator.Create();
            // Builds a four-character picture captcha. For each character, four bytes from the
            // cryptographic generator become an int.
            byte[] buffer = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                rng.GetBytes(buffer);
                // The mask clears the sign bit, so r is never negative and both modulo results
                // below stay in range.
                int r = BitConverter.ToInt32(buffer, 0) & int.MaxValue;

                // Even values take one of ten consecutive characters starting at '1'; odd values
                // take an uppercase letter from 'A'. For example r = 7 is odd, 7 % 26 = 7, and 'A'
                // + 7 gives 'H'.
                if ((r % 2) == 0)
                {
                    code += (char)((r % 10) + 0x31);
                }
                else
                {
                    code += (char)((r % 26) + 0x41);
                }
            }
            rng.Dispose();

            // The code is kept for SendSms to compare. SessionSendCodeTime gets its fixed past
            // value only when absent, so an earlier send time survives a new captcha and the
            // two-minute wait still applies.
            SessionHelper.Add(PubVar.SessionSendCode, code, 30);
            if (string.IsNullOrEmpty(SessionHelper.Get(PubVar.SessionSendCodeTime)))
            {
                SessionHelper.Add(PubVar.SessionSendCodeTime, "1900-01-01 00:00:00", 30);
            }

            if (code.Trim() == string.Empty)
                return;

            // A 110x39 white bitmap gets the code in bold italic 24pt Arial with an orange-to-gold
            // gradient at (2, 2), plus a one-pixel gold border. The image is written to the
            // response as GIF, which is why the action returns void.
            System.Drawing.Bitmap image = new System.Drawing.Bitmap(110, 39);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image);
            try
            {
                //生成画布  
                //清空画布并以白色背景色填充  
                g.Clear(System.Drawing.Color.White);

                //字体  
                System.Drawing.Font f = new System.Drawing.Font("Arial", 24, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);

                //画刷  
                System.Drawing.Drawing2D.LinearGradientBrush b = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), System.Drawing.Color.DarkOrange, System.Drawing.Color.Gold, 1.5f, true);

                //绘制字符串  
                g.DrawString(code, f, b, 2, 2);

                //绘制边框  
                g.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.Gold), 0, 0, image.Width - 1, image.Height - 1);
                //内存数据流  
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                //将生成的图片以gif格式保存到内存数据流中  
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);

                //清除缓冲区文件流  
                Response.ClearContent();
                //ContentType属性指定目标输出媒体类型,将其设为"image/Gif"告诉浏览器输出的文件是图片类型的  
                Response.ContentType = "image/Gif";

                //资源的二进制流  
                Response.BinaryWrite(ms.ToArray());
            }
            finally
            {
                // Graphics and Bitmap are released in finally, even if encoding or writing fails.
                g.Dispose();
                image.Dispose();
            }
        }

        /// <summary>
        /// Sends the phone code used by AddPhone and AddPhoneAndSchoolInfo. It requires a captcha
        /// session, a gap of more than 120 seconds since the last successful send, and a matching
        /// captcha. On success the send time, phone and code are recorded in session.
        /// </summary>
        [HttpPost]
        public JsonResult SendSms(string phone, string code)
        {
            try
            {
                var time = SessionHelper.Get(PubVar.SessionSendCodeTime);
                // Every call is logged with the stored send time and the phone, before any check.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, $"【图片验证码】：{time}" + " " + phone);
                if (!string.IsNullOrEmpty(time))
                {
                    // An empty time means GetVerificationCode never ran in this session. The fixed
                    // past value means no SMS was sent yet. Otherwise the gap must exceed 120
                    // seconds: a last send at 10:00:00 refuses 10:01:30 (90 s) and allows 10:02:01
                    // (121 s).
                    if (time == "1900-01-01 00:00:00" || (DateTime.Now - Convert.ToDateTime(time)).TotalSeconds > 120)
                    {
                        // The captcha comparison ignores case, so "h7k2" matches a stored "H7K2".
                        if (string.Equals(SessionHelper.Get(PubVar.SessionSendCode), code, StringComparison.CurrentCultureIgnoreCase))
                        {
                            string okcode = StringHelper.RandCode(6);
                            // SmsHelper sends a new six-digit code. Only a true result updates the
                            // session, so a failed send keeps the earlier wait and pair.
                            if (SmsHelper.SendSms(phone, okcode))
                            {
                                // SetSession is used here rather than Add, so these values get no
                                // lifetime argument, unlike the captcha keys.
                                SessionHelper.SetSession(PubVar.SessionSendCodeTime, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                SessionHelper.SetSession(PubVar.SessionPhone, phone);
                                SessionHelper.SetSession(PubVar.SessionPhoneCode, okcode);
                                return Json(new JsonMsg { state = true, msg = "短信发送成功" });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "短信接口错误，请联系客服" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "图片验证码错误" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "验证码发送频繁" });
                    }
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "图片验证码错误001" });
                }
            }
            catch
            {
                return Json(new JsonMsg { state = false, msg = "验证码发送失败" });
            }
        }

        /// <summary>
        /// 设置头像
        /// </summary>
        /// <param name="base64"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult UserHeadImgUpload(string base64)
        {
            // Replaces the avatar with an uploaded base64 image. The image is decoded, re-encoded
            // as PNG under image/yyyyMMdd/, and its site URL is stored in HeadImgUrl and returned
            // in msg.
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        try
                        {
                            // Everything up to the first comma is dropped, so
                            // "data:image/png;base64,<payload>" leaves only the payload. Without a
                            // comma, IndexOf gives -1, the start becomes 0, and the whole string
                            // is decoded.
                            byte[] arr = Convert.FromBase64String(base64.Substring(base64.IndexOf(",", StringComparison.Ordinal) + 1));
                            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(arr))
                            {
                                // Any format GDI+ can read is accepted; it is always saved as PNG,
                                // whatever the input format.
                                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ms);
                                System.Drawing.Bitmap map = bmp;
                                string path = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                                string date = DateTime.Now.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                path += $"image/{date}/";
                                if (!System.IO.Directory.Exists(path))
                                {
                                    System.IO.Directory.CreateDirectory(path);
                                }
                                string newname = $"{user.Id}_{DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo)}.png";
                                string alldir = path + newname;
                                string imgurl = ConfigHelper.GetConfigString("UploadPath") + "image/" + date + "/" + newname;
                                // The file is written before HeadImgUrl is saved, so a failed
                                // database save leaves the file on disk.
                                map.Save(alldir, System.Drawing.Imaging.ImageFormat.Png);
                                ms.Close();
                                user.HeadImgUrl = imgurl;
                                return Json(context.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } :
                                    new JsonMsg { state = true, msg = imgurl });
                            }
                        }
                        catch (Exception ex)
                        {
                            return Json(new JsonMsg { state = false, msg = ex.ToString() });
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
        /// 昵称设置
        /// </summary>
        /// <returns></returns>
        public ActionResult Nicknamesetting()
        {
            // Nickname form page; the model is the logged-in user.
            PubVar.UserLoginState("/User/Nicknamesetting");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());

            return View(user);
        }

        [HttpPost]
        public JsonResult NicknamesettingAction(string txt)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        if (string.IsNullOrEmpty(txt))
                        {
                            return Json(new JsonMsg { state = false, msg = "参数错误！" });
                        }

                        // Another user holding exactly this nickname blocks the change.
                        // Re-submitting one's own current nickname passes, because the user's own
                        // Id is excluded.
                        if (context.web_user.Count(m => m.NickName == txt && m.Id != user.Id) > 0)
                        {
                            return Json(new JsonMsg { state = false, msg = "昵称已存在！" });
                        }
                        // BaseCallback writes the WeChat nickname back at each sign-in, so this
                        // value lasts until the next OAuth login.
                        user.NickName = txt;

                        context.SaveChanges();
                        return Json(new JsonMsg { state = true, msg = "信息设置成功" });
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
        /// 生日设置
        /// </summary>
        /// <returns></returns>
        public ActionResult Birthsetting()
        {
            PubVar.UserLoginState("/User/Birthsetting");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());

            return View(user);
        }

        [HttpPost]
        public JsonResult BirthsettingAction(string txt)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        if (string.IsNullOrEmpty(txt))
                        {
                            return Json(new JsonMsg { state = false, msg = "参数错误！" });
                        }
                        // The birthday is stored as free text with no date parsing.
                        user.Usershengri = txt;

                        context.SaveChanges();
                        return Json(new JsonMsg { state = true, msg = "信息设置成功" });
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
        /// 电话设置
        /// </summary>
        /// <returns></returns>
        public ActionResult Phonesetting()
        {
            PubVar.UserLoginState("/User/Phonesetting");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());

            return View(user);
        }

        [HttpPost]
        public JsonResult PhonesettingAction(string txt)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        if (string.IsNullOrEmpty(txt))
                        {
                            return Json(new JsonMsg { state = false, msg = "参数错误！" });
                        }
                        // Only Userdianhua changes here, with no SMS check; Phone keeps its value.
                        user.Userdianhua = txt;

                        context.SaveChanges();
                        return Json(new JsonMsg { state = true, msg = "信息设置成功" });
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
        /// 地址列表
        /// </summary>
        /// <returns></returns>
        public ActionResult Addresssetting()
        {
            // Lists every delivery address of the user, in the order the database returns them.
            PubVar.UserLoginState("/User/Addresssetting");
            using (SPContext context = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // The view finds the default address by its Isone value.
                ViewBag.addresslist = context.web__useraddress.Where(m => m.UerId == user.Id).ToList();
                return View(user);
            }
        }
        /// <summary>
        /// 添加新地址
        /// </summary>
        /// <returns></returns>
        public ActionResult AddUserAddress()
        {
            // Form page for a new address; the model is the logged-in user.
            PubVar.UserLoginState("/User/AddUserAddress");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());

            return View(user);
        }

        [HttpPost]
        public JsonResult AddUserAddressAction(string txtname, string txtphone, string area1, string area2, string area3, string txtaddress)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        if (string.IsNullOrEmpty(txtname) || string.IsNullOrEmpty(txtphone) || string.IsNullOrEmpty(area1) || string.IsNullOrEmpty(area2) || string.IsNullOrEmpty(area3) || string.IsNullOrEmpty(txtaddress))
                        {
                            return Json(new JsonMsg { state = false, msg = "参数错误！" });
                        }
                        var info = new web__useraddress()
                        {
                            UerId = user.Id,
                            Name = txtname,
                            Phone = txtphone,
                            Sheng = area1,
                            Shi = area2,
                            Xian = area3,
                            Address = txtaddress,
                            Isone = 1

                        };
                        // A user's first address becomes the default (Isone 1). Any later address
                        // is added with 0. For example, with two stored addresses the third is
                        // saved as non-default.
                        if (context.web__useraddress.Count(m => m.UerId == user.Id) > 0)
                        {
                            info.Isone = 0;
                        }
                        context.web__useraddress.Add(info);
                        return Json(context.SaveChanges() <= 0 ? new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" } :
                            new JsonMsg { state = true, msg = "收货信息添加成功" });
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
        /// 编辑地址
        /// </summary>
        /// <returns></returns>
        public ActionResult EditUserAddress(int id)
        {
            PubVar.UserLoginState($"/User/EditUserAddress/{id}");
            using (SPContext context = new SPContext())
            {
                string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                // The address is found by both owner and id, so another user's id redirects to the
                // parameter error page.
                var useraddress = context.web__useraddress.FirstOrDefault(m => m.UerId == user.Id && m.Id == id);
                if (useraddress != null)
                {
                    return View(useraddress);
                }
                else
                {
                    return Redirect("/Error/Index/参数错误");
                }
            }

        }
        [HttpPost]
        public JsonResult EditUserAddressAction(int id, string txtname, string txtphone, string area1, string area2, string area3, string txtaddress)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        if (string.IsNullOrEmpty(txtname) || string.IsNullOrEmpty(txtphone) || string.IsNullOrEmpty(area1) || string.IsNullOrEmpty(area2) || string.IsNullOrEmpty(area3) || string.IsNullOrEmpty(txtaddress))
                        {
                            return Json(new JsonMsg { state = false, msg = "参数错误！" });
                        }

                        // Editing keeps Isone unchanged; OneUserAddressAction is the place that
                        // moves the default.
                        var useraddress = context.web__useraddress.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                        if (useraddress != null)
                        {
                            useraddress.Name = txtname;
                            useraddress.Phone = txtphone;
                            useraddress.Sheng = area1;
                            useraddress.Shi = area2;
                            useraddress.Xian = area3;
                            useraddress.Address = txtaddress;
                            context.SaveChanges();

                            return Json(new JsonMsg { state = true, msg = "收货信息修改成功" });
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "收货信息不存在！" });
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

        [HttpPost]
        public JsonResult DelUserAddressAction(int id)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {

                        var useraddress = context.web__useraddress.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                        if (useraddress != null)
                        {
                            // Deleting the default promotes one other address of the same user,
                            // the first the unordered query returns. With no other address the
                            // user simply has none left.
                            if (useraddress.Isone == 1)
                            {
                                var otheruser = context.web__useraddress.FirstOrDefault(m => m.Id != id && m.UerId == user.Id);
                                if (otheruser != null)
                                {
                                    otheruser.Isone = 1;

                                }
                            }
                            // The promotion and the removal are written by the same SaveChanges.
                            context.web__useraddress.Remove(useraddress);
                            context.SaveChanges();
                            return Json(new JsonMsg { state = true, msg = "收货信息删除成功" });
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "收货信息不存在！" });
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



        [HttpPost]
        public JsonResult OneUserAddressAction(int id)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {

                        var useraddress = context.web__useraddress.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                        if (useraddress != null)
                        {
                            // After this save exactly one address of the user has Isone 1.
                            useraddress.Isone = 1;
                            // The other addresses are loaded by the foreach as tracked entities,
                            // so clearing their flag is saved by the single SaveChanges below.
                            var otheruser = context.web__useraddress.Where(m => m.Id != id && m.UerId == user.Id);
                            if (otheruser.Any())
                            {
                                foreach (var otherinfo in otheruser)
                                {
                                    otherinfo.Isone = 0;
                                }
                            }
                            context.SaveChanges();
                            return Json(new JsonMsg { state = true, msg = "默认设置成功" });
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "收货信息不存在！" });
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
        /// 收货区域
        /// </summary>
        /// <returns></returns>
        public ActionResult Areasetting()
        {
            PubVar.UserLoginState("/User/Areasetting");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());

            return View(user);
        }

        [HttpPost]
        public JsonResult AreasettingAction(string txt)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        if (string.IsNullOrEmpty(txt))
                        {
                            return Json(new JsonMsg { state = false, msg = "参数错误！" });
                        }
                        // The delivery area is stored as the submitted text.
                        user.Userdiqu = txt;

                        context.SaveChanges();
                        return Json(new JsonMsg { state = true, msg = "信息设置成功" });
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
        /// 学校区域
        /// </summary>
        /// <returns></returns>
        public ActionResult Schoolsetting()
        {
            PubVar.UserLoginState("/User/Schoolsetting");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());

            return View(user);
        }

        [HttpPost]
        public JsonResult SchoolsettingAction(string txt)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        if (string.IsNullOrEmpty(txt))
                        {
                            return Json(new JsonMsg { state = false, msg = "参数错误！" });
                        }
                        // The school is stored as free text in Userxuexiao; the numeric
                        // stu_schoolid used by AddSchoolInfo is not touched.
                        user.Userxuexiao = txt;

                        context.SaveChanges();
                        return Json(new JsonMsg { state = true, msg = "信息设置成功" });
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
        /// 专业区域
        /// </summary>
        /// <returns></returns>
        public ActionResult Majorsetting()
        {
            PubVar.UserLoginState("/User/Majorsetting");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());

            return View(user);
        }

        [HttpPost]
        public JsonResult MajorsettingAction(string txt)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        if (string.IsNullOrEmpty(txt))
                        {
                            return Json(new JsonMsg { state = false, msg = "参数错误！" });
                        }
                        // The major is stored as free text in Userzhuanye, separate from the
                        // numeric stu_profession.
                        user.Userzhuanye = txt;

                        context.SaveChanges();
                        return Json(new JsonMsg { state = true, msg = "信息设置成功" });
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

        #endregion

        #region 扫码领取
        /// <summary>
        /// Lets a user claim a coupon from a scanned code whose id is the coupon's CouponNo. Users
        /// who do not follow the official account are sent to a follow prompt first.
        /// </summary>
        public ActionResult ScanGetCoupon(string id)
        {
            PubVar.UserLoginState($"/User/ScanGetCoupon/{id}");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            // AccessTokenContainer supplies the account access token that UserApi.Info needs.
            string token = AccessTokenContainer.GetAccessToken(WxAppId);
            var userinfoJson = UserApi.Info(token, user.OpenId);
            // subscribe 0 means the user does not follow the account. The id travels to
            // ScanSubscribe so the same coupon can be tried again. A null result skips this check.
            if (userinfoJson != null && userinfoJson.subscribe == 0)
            {
                return Redirect($"/User/ScanSubscribe/{id}");
            }
            if (!string.IsNullOrEmpty(id))
            {
                using (SPContext context = new SPContext())
                {
                    var coupon = context.web_usercoupon.FirstOrDefault(m => m.CouponNo == id);
                    if (coupon != null)
                    {
                        // A coupon can be claimed only while its UerId is 0, and each user gets at
                        // most one coupon per GroupId.
                        if (coupon.UerId == 0)
                        {
                            //判断当前用户是否已领取
                            if (context.web_usercoupon.Count(m => m.UerId == user.Id && m.GroupId == coupon.GroupId) == 0)
                            {
                                coupon.UerId = user.Id;
                                coupon.GetTime = DateTime.Now;
                                // Validity counts from the claim: ValidDay 7 gives seven days from
                                // now, and MyCoupon compares ValidTime with the current time.
                                coupon.ValidTime = DateTime.Now.AddDays(coupon.ValidDay);
                                context.SaveChanges();
                                return View(coupon);
                            }
                            else
                            {
                                return Redirect("/Error/ScanGetCoupon/本次活动您已参加并领取了打印券");
                            }
                        }
                        else
                        {
                            return Redirect("/Error/ScanGetCoupon/打印券已被领取");
                        }
                    }
                    else
                    {
                        return Redirect("/Error/ScanGetCoupon/打印券不存在");
                    }
                }
            }
            else
            {
                return Redirect("/Error/ScanGetCoupon/打印券不存在");
            }
        }
        #endregion

        #region 关注提示页面
        /// <summary>
        /// Follow-prompt page; it only passes the coupon id on to the view.
        /// </summary>
        public ActionResult ScanSubscribe(string id)
        {
            ViewBag.id = id;
            return View();
        }
        #endregion

        #region 我的推广二维码
        /// <summary>
        /// Shows the promotion QR page only while config row no 10001 has c_ht "1".
        /// </summary>
        public ActionResult MySharedCode()
        {
            PubVar.UserLoginState("/User/MySharedCode");
            using (SPContext context = new SPContext())
            {
                var config = context.cpconfiginfoes.FirstOrDefault(m => m.no == 10001);
                // A missing row makes the null-conditional give null, so it redirects to
                // MySharedCodeResult just like a value other than "1".
                if (config?.c_ht == "1")
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    return View(user);
                }
                else
                {
                    return Redirect("/User/MySharedCodeResult");
                }
            }
        }

        //获取文件二维码图片
        public ActionResult GetMySharedImage()
        {
            // Returns the user's promotion poster URL in msg and a remaining-days note in obj,
            // rebuilding the WeChat QR code and poster when the stored one is close to expiring.
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string session = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == session);
                    if (user != null)
                    {
                        // A new QR is made when SharedTime is unset or falls within one day from
                        // now. Otherwise the stored SharedImage is returned, with days from
                        // PubVar.GetSharedImageVailTime.
                        if (user == null || (!user.SharedTime.HasValue || user.SharedTime <= DateTime.Now.AddDays(1)))
                        {
                            // Temporary QR valid for 2592000 seconds, which is 30 days and matches
                            // SharedTime set 30 days ahead. Its scene value is the user's Id.
                            var result = QrCodeApi.Create(WxAppId, 2592000, user.Id);
                            if (!string.IsNullOrEmpty(result.ticket))
                            {
                                //用于返回客户端ticket对应的二维码图片URL，页面展示。根据ticket生成
                                var imgUrl = QrCodeApi.GetShowQrCodeUrl(result.ticket);
                                // SharedTime moves ahead as soon as the ticket exists, before the
                                // poster steps run.
                                user.SharedTime = DateTime.Now.AddDays(30);
                                var config = context.cpconfiginfoes.FirstOrDefault(m => m.no == 10001);
                                //分享二维码开关
                                if (config?.c_ht == "1")
                                {
                                    // Row 10010 holds the background image path. The poster is
                                    // composed only when that file exists.
                                    var bgimg = context.cpconfiginfoes.FirstOrDefault(m => m.no == 10010)?.c_ht;
                                    if (System.IO.File.Exists(Server.MapPath($"~{bgimg}")))
                                    {
                                        // DownloadImg saves the QR picture as {Id}.png and returns
                                        // its disk path. SharedQrcodeUrl is set only when that
                                        // file exists.
                                        string newImage = imgUrl.DownloadImg($"{user.Id}.png");
                                        if (System.IO.File.Exists(newImage))
                                        {
                                            user.SharedQrcodeUrl = $"/Upload/down/qrcode/{user.Id}.png";
                                            // Rows 10011, 10012 and 10013 give the QR size and its
                                            // x and y position, each 200 when the row or value is
                                            // missing. A non-numeric value makes int.Parse throw.
                                            int size = int.Parse(context.cpconfiginfoes.FirstOrDefault(m => m.no == 10011)?.c_ht ?? "200");
                                            Bitmap map1 = new Bitmap(System.Drawing.Image.FromFile(newImage));
                                            System.Drawing.Image image1 = ImgHelper.ZoomImage(map1, size, size);
                                            Bitmap temp = new Bitmap(System.Drawing.Image.FromFile(Server.MapPath($"~{bgimg}")));
                                            // The background is copied onto a new canvas of equal
                                            // size. The QR, scaled by ImgHelper.ZoomImage to size
                                            // by size, is drawn with its top-left corner at (x,
                                            // y), e.g. (200, 200).
                                            Bitmap map = new Bitmap(temp.Width, temp.Height);
                                            Graphics g = Graphics.FromImage(map);
                                            g.DrawImage(temp, 0, 0, temp.Width, temp.Height);
                                            int x = int.Parse(context.cpconfiginfoes.FirstOrDefault(m => m.no == 10012)?.c_ht ?? "200");
                                            int y = int.Parse(context.cpconfiginfoes.FirstOrDefault(m => m.no == 10013)?.c_ht ?? "200");

                                            g.DrawImage(image1, x, y, image1.Width, image1.Height);//画二维码
                                            map1.Dispose();
                                            temp.Dispose();
                                            string outImg = $"/Upload/images/{user.Id}.png";
                                            // The poster is written to /Upload/images/{Id}.png,
                                            // replacing the user's earlier one.
                                            map.Save(Server.MapPath($"~{outImg}"));
                                            map.Dispose();
                                            user.SharedImage = outImg;
                                        }
                                    }
                                }
                                // One save stores SharedTime and any new URLs. SharedTime advances
                                // even when the switch is off or a file is missing, and
                                // SharedImage then keeps its earlier value.
                                context.SaveChanges();
                                return Json(new JsonMsg { state = true, msg = user.SharedImage, obj = "您的专属分享码还有30天到期，请及时进入该页面重新生成！" });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "微信服务器接口错误！" });
                            }
                        }
                        else
                        {
                            // Inside the one-day window no WeChat call is made; the stored poster
                            // is returned with its remaining days.
                            return Json(new JsonMsg { state = true, msg = user.SharedImage, obj = $"您的专属分享码还有{PubVar.GetSharedImageVailTime(user.SharedTime)}天到期，请及时进入该页面重新生成！" });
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
        /// Result page shown when the sharing switch is off.
        /// </summary>
        public ActionResult MySharedCodeResult()
        {
            return View();
        }

        #endregion

        #region 绑定手机号
        /// <summary>
        /// Checks before payment whether the user has a phone. The user center is asked by unionid;
        /// a found number is copied locally and state true lets the page go straight to payment.
        /// </summary>
        [HttpPost]
        public JsonResult IsAddPhone()
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string jsessionid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == jsessionid);
                    if (user != null)
                    {
                        // Only the user-center value counts; a phone stored only locally still
                        // gets the complete-your-phone reply.
                        var userCenterPhone = UserCenterHelper.GetUserPhone(user.unionId);
                        if (userCenterPhone.IsNullOrEmpty())
                        {
                            return Json(new JsonMsg { state = false, msg = "需完善手机号" });
                        }
                        else
                        {
                            // Both local phone columns take the user-center number.
                            user.Phone = user.Userdianhua = userCenterPhone;
                            context.SaveChanges();
                            return Json(new JsonMsg { state = true, msg = "直接付款" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "需完善手机号" });
                    }

                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "需完善手机号" });
            }
        }

        /// <summary>
        /// Binds a phone after SMS verification against the pair SendSms stored in session.
        /// </summary>
        [HttpPost]
        public JsonResult AddPhone(string phone, string code)
        {
            if (PubVar.UserIsLogin())
            {
                // Phone and code are compared with SessionPhone and SessionPhoneCode, not with the
                // keys GetPhoneCode writes.
                if (phone == SessionHelper.Get(PubVar.SessionPhone))
                {
                    if (code == SessionHelper.Get(PubVar.SessionPhoneCode))
                    {
                        using (SPContext context = new SPContext())
                        {
                            string jsessionid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                            var user = context.web_user.FirstOrDefault(m => m.OpenId == jsessionid);
                            if (user != null)
                            {
                                // Only Userdianhua is set here; Phone keeps its value.
                                user.Userdianhua = phone;
                                context.SaveChanges();
                                // The user center is updated after the local save, keyed by
                                // unionid.
                                UserCenterHelper.SyncUserInfo(user.unionId, phone);
                                return Json(new JsonMsg { state = true, msg = "手机号设置成功" });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "用户不存在" });
                            }
                        }

                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "手机验证码错误" });
                    }
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "手机号码错误" });
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "刷新后重试" });
            }
        }
        #endregion

        #region 选择学校和学院绑定手机号
        /// <summary>
        /// Tells the payment page what is missing: obj 1 means no phone in Userdianhua, obj 2 means
        /// no school data, and state true means both are present.
        /// </summary>
        [HttpPost]
        public JsonResult IsAddPhoneAndSchoolInfo()
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string jsessionid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == jsessionid);
                    // A missing user record is reported the same way as a missing phone.
                    if (user != null && !string.IsNullOrEmpty(user.Userdianhua))
                    {
                        // School data counts as missing only when both stu_schoolid and
                        // stu_collegeid are 0; either one set is enough.
                        if (user.stu_schoolid == 0 && user.stu_collegeid == 0)
                        {
                            return Json(new JsonMsg { state = false, msg = "需完善学院信息", obj = 2 });
                        }
                        else
                        {
                            return Json(new JsonMsg { state = true, msg = "直接付款" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "需完善手机号", obj = 1 });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "刷新页面后重试" });
            }
        }

        /// <summary>
        /// Verifies the SMS pair from SendSms, then stores the phone and the school, college and
        /// profession ids together.
        /// </summary>
        [HttpPost]
        public JsonResult AddPhoneAndSchoolInfo(string phone, string code, int sid, int cid, int pid)
        {
            if (PubVar.UserIsLogin())
            {
                if (phone == SessionHelper.Get(PubVar.SessionPhone))
                {
                    if (code == SessionHelper.Get(PubVar.SessionPhoneCode))
                    {
                        using (SPContext context = new SPContext())
                        {
                            string jsessionid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                            var user = context.web_user.FirstOrDefault(m => m.OpenId == jsessionid);
                            if (user != null)
                            {
                                user.Userdianhua = phone;
                                user.stu_schoolid = sid;
                                user.stu_collegeid = cid;
                                // The ids are stored as given; they are not checked against any
                                // school table here.
                                user.stu_profession = pid;
                                context.SaveChanges();
                                //同时修改学院信息
                                string schoolName = PubVar.GetSchoolName(sid);
                                string collegeName = PubVar.GetCollegeName(cid);
                                string prfName = PubVar.GetProfessionName(pid);
                                // Names resolved through PubVar from the stored ids, plus the
                                // phone, are sent to the user center after the local save.
                                UserCenterHelper.SyncUserInfo(user.unionId, schoolName, collegeName, prfName, phone);
                                return Json(new JsonMsg { state = true, msg = "手机号和学院信息设置成功" });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "用户不存在" });
                            }
                        }

                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "手机验证码错误" });
                    }
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "手机号码错误" });
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "刷新后重试" });
            }
        }
        
        /// <summary>
        /// Stores school, college and profession ids without any SMS check, then sends the resolved
        /// names to the user center.
        /// </summary>
        [HttpPost]
        public JsonResult AddSchoolInfo(int sid, int cid, int pid)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext context = new SPContext())
                {
                    string jsessionid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = context.web_user.FirstOrDefault(m => m.OpenId == jsessionid);
                    if (user != null)
                    {
                        user.stu_schoolid = sid;
                        user.stu_collegeid = cid;
                        user.stu_profession = pid;
                        context.SaveChanges();
                        //同时修改学院信息
                        string schoolName = PubVar.GetSchoolName(sid);
                        string collegeName = PubVar.GetCollegeName(cid);
                        string prfName = PubVar.GetProfessionName(pid);
                        // This overload of SyncUserInfo gets no phone, unlike the call in
                        // AddPhoneAndSchoolInfo.
                        UserCenterHelper.SyncUserInfo(user.unionId, schoolName, collegeName, prfName);
                        return Json(new JsonMsg { state = true, msg = "学院信息设置成功" });
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "用户不存在" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "刷新后重试" });
            }
        }
        #endregion
    }
}
