/*
 * Runs the back office for a press account: sign-in, registration, sign-out, password change, a
 * dashboard of counts and money totals, WeChat and payment binding, a share QR code, and list,
 * add, edit and delete pages for the account's menu items and carousel images. Sign-in and
 * registration first compare the posted captcha with the DES-decrypted yzmcode cookie. They then
 * write the account id and user name, DES-encrypted, into two cookies whose names are MD5 hashes,
 * and LogOut expires those same cookies. The other actions get the current account from PubVar,
 * and every menu and carousel query or update is filtered by that account's Id. Data actions use a
 * short-lived SPContext in a using block and answer with a jsonback flag and message.
 */
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Areas.Press.Controllers
{   
    /// <summary>
    /// 总后台管理
    /// </summary>
    public class AdminController : Controller
    {
        /// <summary>
        /// 登录
        /// </summary>
        /// <returns></returns>
        public ActionResult Login() {           
            return View();
        }

        /// <summary>
        /// 登录操作
        /// </summary>
        public void LoginAction()
        {
            // The context lives for the whole try/catch/finally, so the user lookup and the error
            // paths share one connection scope.
            using (SPContext ctx = new SPContext()) {
                try
                {
                    // A missing form field gives null here. A null LogCode makes the ToLower call
                    // below throw, and the catch block then reports the generic system error.
                    string loginname = Request.Params["loginnametxt"];
                    string VPwd  = Request.Params["loginpwdtxt"];
                    string LogCode = Request.Params["logincodetxt"];

                    #region 验证码校验 
                    // The captcha is checked before any database lookup, so a wrong or missing
                    // code never reaches the user table. An absent cookie, an empty cookie and a
                    // mismatched code all give the same captcha-error message.
                    if (Request.Cookies["yzmcode"] == null) {
                        //验证码错误
                        json.write<jsonback>(new jsonback(false, "验证码错误"));
                        // Removing the cookie only drops it from this response's collection. The
                        // finally block below then adds it back as an empty, already expired
                        // cookie.
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    //获取验证码Cookie值
                    string logcookies = Request.Cookies["yzmcode"].Value;

                    if (logcookies == "") {
                        //验证码错误
                        json.write<jsonback>(new jsonback(false, "验证码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }                                        
                    // Both sides are lower-cased, so the captcha match ignores case. For example,
                    // a decrypted value of "AbC7" matches a typed "abc7".
                    if (Encrypt.CreateInstance().DecryptDES(logcookies).ToLower() != LogCode.ToLower())
                    {
                        //验证码错误
                        json.write<jsonback>(new jsonback(false, "验证码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    #endregion

                    // FirstOrDefault returns null when no row has this UserName, which leads to
                    // the "account does not exist" reply.
                    press_user VPolice = ctx.press_user.FirstOrDefault(m => m.UserName == loginname);
                    if (VPolice == null)
                    {
                        //该账户不存在
                        json.write<jsonback>(new jsonback(false, "该帐号不存在"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    // string.Equals is ordinal and case-sensitive, so a row that the database
                    // query matched with different letter case is still rejected here. The
                    // password is compared as the MD5 of the typed text against the stored
                    // UserPwd, the same form RegisterAction and press_updatepwd store.
                    if (string.Equals(VPolice.UserName, loginname) == false || string.Equals(VPolice.UserPwd, Encrypt.CreateInstance().MD5(VPwd)) == false)
                    {
                        //账户密码不同，返回
                        json.write<jsonback>(new jsonback(false, "账号/密码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }

                    string tip = "登录成功!";

                    // A Flag of 0 still logs the user in and sets the cookies. Only the success
                    // tip changes, asking the user to finish the binding information. New accounts
                    // from RegisterAction start with Flag 0.
                    if (VPolice.Flag == 0)
                    {
                        tip = "该账户未启用，请先完善账户绑定信息！";
                    }
                    #region 账户密码相同则设置登录信息
                    // The Response.Cookies indexer adds a cookie under this name when none is
                    // present. The cookie name is the MD5 of "PressId", and RegisterAction and
                    // LogOut use the same hashed names.
                    var cookiestr2 = Response.Cookies[Encrypt.CreateInstance().MD5("PressId")];
                    if (cookiestr2 != null)
                    {
                        cookiestr2.Value = Encrypt.CreateInstance().EncryptDES(VPolice.Id.ToString());
                    }
                    var cookiestr3 = Response.Cookies[Encrypt.CreateInstance().MD5("PressUserName")];
                    if (cookiestr3 != null)
                    {
                        cookiestr3.Value = Encrypt.CreateInstance().EncryptDES(VPolice.UserName);
                    }
                    #endregion                    
                    // This success reply is written only after both login cookies are set, so a
                    // client that sees true also receives the cookies in the same response.
                    json.write<jsonback>(new jsonback(true,tip));
                    return;

                }
                catch (Exception ex)
                {
                    // The exception text is logged with a method tag so failures from different
                    // actions can be told apart in the log.
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【LoginAction】" + ex);
                    //系统错误
                    json.write<jsonback>(new jsonback(false, "系统错误"));
                    Response.Cookies.Remove("yzmcode");
                    return;
                }
                finally
                {
                    // The finally block runs after every return above, success included. It
                    // overwrites the captcha cookie with an empty value that expired a day ago, so
                    // each captcha can be used for only one login attempt.
                    HttpCookie yzmcookie = Response.Cookies["yzmcode"];
                    yzmcookie.Value = "";
                    yzmcookie.Expires = DateTime.Now.AddDays(-1);
                }
            }
        }

        /// <summary>
        /// 注册
        /// </summary>
        /// <returns></returns>
        public ActionResult Register()
        {
            return View();
        }
        /// <summary>
        /// 注册操作
        /// </summary>
        public void RegisterAction()
        {
            using (SPContext ctx = new SPContext())
            {
                try
                {
                    string loginname = Request.Params["loginnametxt"];
                    string VPwd = Request.Params["loginpwdtxt"];
                    string LogCode = Request.Params["logincodetxt"];

                    #region 验证码校验 
                    // The same three-step captcha check as LoginAction runs here. RegisterAction
                    // has no finally block, so the captcha cookie is only dropped from the
                    // response on its failure paths.
                    if (Request.Cookies["yzmcode"] == null)
                    {
                        //验证码错误
                        json.write<jsonback>(new jsonback(false, "验证码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    //获取验证码Cookie值
                    string logcookies = Request.Cookies["yzmcode"].Value;

                    if (logcookies == "")
                    {
                        //验证码错误
                        json.write<jsonback>(new jsonback(false, "验证码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    if (Encrypt.CreateInstance().DecryptDES(logcookies).ToLower() != LogCode.ToLower())
                    {
                        //验证码错误
                        json.write<jsonback>(new jsonback(false, "验证码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    #endregion

                    // Registration is refused if any row already has this UserName, so names stay
                    // unique as far as this lookup sees them.
                    press_user VPolice = ctx.press_user.FirstOrDefault(m => m.UserName == loginname);
                    if (VPolice != null)
                    {
                        //该账户存在
                        json.write<jsonback>(new jsonback(false, "该帐号已注册"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }

                    // New accounts start with Flag 0, which LoginAction reports as not yet
                    // enabled. The password is stored as an MD5 string, the form LoginAction
                    // compares against.
                    press_user insOne = new press_user() {
                       UserName = loginname,
                        UserPwd = Encrypt.CreateInstance().MD5(VPwd),
                         Flag =0,
                          CreatTime =DateTime.Now
                    };
                    ctx.press_user.Add(insOne);
                    // SaveChanges returns the number of rows written. Any positive count counts as
                    // a successful insert.
                    if (ctx.SaveChanges() > 0)
                    {
                        string loginip = StringHelper.GetIP2();
                        #region 账户密码相同则设置登录信息
                        // insOne.Id is read after SaveChanges, when EF has written back any
                        // store-generated key. The new user is therefore logged in at once with
                        // the same two cookies LoginAction sets.
                        var cookiestr2 = Response.Cookies[Encrypt.CreateInstance().MD5("PressId")];
                        if (cookiestr2 != null)
                        {
                            cookiestr2.Value = Encrypt.CreateInstance().EncryptDES(insOne.Id.ToString());
                        }
                        var cookiestr3 = Response.Cookies[Encrypt.CreateInstance().MD5("PressUserName")];
                        if (cookiestr3 != null)
                        {
                            cookiestr3.Value = Encrypt.CreateInstance().EncryptDES(insOne.UserName);
                        }
                        #endregion
                        json.write<jsonback>(new jsonback(true, "注册成功!"));
                    }
                    else {
                        //注册失败
                        json.write<jsonback>(new jsonback(false, "注册失败!"));
                    }
                   return;
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【RegisterAction】" + ex);
                    //系统错误
                    json.write<jsonback>(new jsonback(false, "系统错误"));
                    Response.Cookies.Remove("yzmcode");
                    return;
                }
            }
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public void LogOut()
        {
            string loginip = StringHelper.GetIP2();

            // Setting Expires in the past tells the browser to drop the cookie. The names are the
            // same MD5-hashed names that the login and register actions write.
            var cookies = Response.Cookies[Encrypt.CreateInstance().MD5("PressId")];
            if (cookies != null)
            {
                cookies.Expires = DateTime.Now.AddDays(-1);
            }
            var cookies1 = Response.Cookies[Encrypt.CreateInstance().MD5("PressUserName")];
            if (cookies1 != null)
            {
                cookies1.Expires = DateTime.Now.AddDays(-10);
            }
            // Response.End stops further processing after the redirect header is set, so nothing
            // else is written to the response.
            Response.Redirect("/Press/Admin/Login");
            Response.End();
        }

        /// <summary>
        /// 密码修改
        /// </summary>
        /// <returns></returns>
        public ActionResult AdminPwdUpdate()
        {
            // PressViewLogin receives the request before the view is returned. Whatever it does
            // with an expired login happens before any page is produced.
            PubVar.PressViewLogin(HttpContext.Request);
            return View();
        }

        /// <summary>
        /// 修改
        /// </summary>        
        public void press_updatepwd()
        {
            using (SPContext ent = new SPContext())
            {
                try
                {
                    // Unlike the view actions, this command checks the login first and answers
                    // with a JSON error instead of producing any page.
                    if (PubVar.PressActionLogin(HttpContext.Request) == false)
                    {
                        json.write<jsonback>(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    // police holds the logged-in account as supplied by PubVar. It is used for the
                    // old-password check and its Id is used for the row lookup below.
                    press_user police = PubVar.GetLoginPress(HttpContext.Request);

                    string oldpwd = Request.Params["oldpwd"];
                    string newpwd = Request.Params["newpwd"];
                    string againpwd = Request.Params["confirmpwd"];

                    // All three fields must pass isString before anything is compared. Any one
                    // that fails gives the "illegal parameter" reply.
                    if (ValidataCommand.CreateInstance().isString(new string[] { oldpwd, newpwd, againpwd })==false)
                    {
                        json.write<jsonback>(new jsonback(false, "参数违法"));
                        return;
                    }
                    // The new password and its confirmation must match exactly (ordinal
                    // comparison) before the old password is checked.
                    if (newpwd != againpwd)
                    {
                        json.write<jsonback>(new jsonback(false, "新密码与确认密码不一致"));
                        return;
                    }

                    // Both passwords are reduced to MD5 strings so they can be compared with and
                    // stored in the same form as UserPwd.
                    string md5pwd = Encrypt.CreateInstance().MD5(oldpwd);
                    string md5newpwd = Encrypt.CreateInstance().MD5(againpwd);
                    if (police.UserPwd != md5pwd)
                    {
                        json.write<jsonback>(new jsonback(false, "旧密码错误"));
                        return;
                    }
                    // The row is loaded again through this method's own context. A change made to
                    // the police object would not be tracked by ent, so SaveChanges would not
                    // write it.
                    press_user news = ent.press_user.FirstOrDefault(m => m.Id == police.Id);
                    if (news != null)
                    {
                        news.UserPwd = md5newpwd;
                    }

                    // If the row was not found, or nothing changed, SaveChanges returns 0 and the
                    // caller sees "password update failed".
                    if (ent.SaveChanges() <= 0)
                    {
                        json.write<jsonback>(new jsonback(false, "密码更新失败"));
                        return;
                    }
                    json.write<jsonback>(new jsonback(true, "密码更新成功"));
                    return;

                }
                catch (Exception ex)
                {
                    PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.后台command错误, "press_updatepwd()-" + ex);
                    json.write<jsonback>(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }

        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        public ActionResult Index() {
            // Index and Main redirect to the login page themselves when PubVar yields no account,
            // instead of relying on PressViewLogin.
            press_user police = PubVar.GetLoginPress(HttpContext.Request);
            if (police != null)
            {
                return View(police);
            }
            return Redirect("/Press/Admin/Login");           
        }

        /// <summary>
        /// 主页
        /// </summary>
        /// <returns></returns>
        public ActionResult Main()
        {
            // Main fills v1 to v12 in ViewBag for the dashboard. Every figure is limited to rows
            // belonging to the logged-in account's Id.
            press_user police = PubVar.GetLoginPress(HttpContext.Request);
            if (police != null)
            {
                using (SPContext ctx = new SPContext())
                {
                    // v1 to v5 and v7 are plain row counts of the account's class types, albums,
                    // style types, users, words and courses.
                    ViewBag.v1 =ctx.web_classtype.Count(m => m.BelongId == police.Id);
                    ViewBag.v2 =ctx.web_album.Count(m => m.BelongId == police.Id);
                    ViewBag.v3 = ctx.web_styletype.Count(m => m.BelongId == police.Id);
                    ViewBag.v4 = ctx.web_user.Count(m => m.PressId == police.Id);
                    ViewBag.v5 = ctx.web_word.Count(m => m.BelongId == police.Id);

                    // Each Select(...).ToList().Sum() pulls the values into memory before summing,
                    // so an empty set gives 0 here. v6 is the total Price of this account's word
                    // purchases with Flag 1.
                    ViewBag.v6 = ctx.web_userwordbuy.Where(m => m.PressId == police.Id && m.Flag == 1).Select(q => q.Price).ToList().Sum();
                    ViewBag.v7 = ctx.web_course.Count(m => m.BelongId == police.Id);
                    // v8 totals Balance over orders with Fromid equal to this account, OrderFlag 1
                    // and OrderType 3 or 5.
                    ViewBag.v8 = ctx.web_userwxorder.Where(m => m.Fromid == police.Id && m.OrderFlag == 1 && (m.OrderType == 3 || m.OrderType == 5)).Select(q => q.Balance).ToList().Sum();

                    // v9 is the share amount: (order Balance where PressId is this account +
                    // word-purchase Price where FenxiaoId is this account) × ShareRate / 100. For
                    // example, 300 + 200 at ShareRate 20 gives 500 × 20 / 100 = 100.
                    ViewBag.v9 = (ctx.web_userwxorder.Where(m => m.PressId == police.Id && m.OrderFlag == 1 && (m.OrderType == 3 || m.OrderType == 5)).Select(q => q.Balance).ToList().Sum() + ctx.web_userwordbuy.Where(m => m.FenxiaoId == police.Id && m.Flag == 1).Select(q => q.Price).ToList().Sum()) * (decimal)police.ShareRate / 100m;

                    // v10 is v9 minus all DoBalance already recorded in press_shareputmoney for
                    // this account. With v9 = 100 and withdrawals of 30, v10 = 70.
                    ViewBag.v10 = ViewBag.v9- ctx.press_shareputmoney.Where(m => m.PressId == police.Id).Select(q => q.DoBalance).ToList().Sum();

                    // ViewBag is dynamic, so these sums are resolved at run time using the decimal
                    // values stored above.
                    ViewBag.v11 = ViewBag.v6 + ViewBag.v8;

                    // v12 is v11 minus every DoBalance recorded in press_putmoney for this
                    // account. For example, v6 = 400 and v8 = 100 give v11 = 500, and 120 already
                    // recorded leaves v12 = 380.
                    ViewBag.v12 = ViewBag.v11- ctx.press_putmoney.Where(m => m.PressId == police.Id).Select(q => q.DoBalance).ToList().Sum();
                }
                return View(police);
            }
            return Redirect("/Press/Admin/Login");

        }

        /// <summary>
        /// 绑定信息
        /// </summary>
        /// <returns></returns>
        public ActionResult BindingInfo()
        {
            // The view receives the account object from PubVar, so the form can show the currently
            // bound values.
            PubVar.PressViewLogin(HttpContext.Request);
            press_user police = PubVar.GetLoginPress(HttpContext.Request);
            return View(police);
        }


        /// <summary>
        /// 绑定
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult BindingInfoAction(string xname, string xaddname, string xappid,string xappsercet, string xapptoken, string xappaeskey, string xpayid, string xpaykey)
        {
            using (SPContext ctx = new SPContext())
            {
                // The account comes from PubVar, but the write below goes through a row loaded in
                // this context so SaveChanges persists it.
                press_user police = PubVar.GetLoginPress(HttpContext.Request);
                if (police != null)
                {
                    // An Appid already stored on any other account blocks the binding. The current
                    // account's own row is excluded, so it can save the same Appid again.
                    if (ctx.press_user.Count(m => m.Appid ==xappid && m.Id != police.Id) > 0)
                    {
                        return Json(new jsonback(false, "微信APPID已被绑定，如有问题请联系管理人员！"));
                    }

                    press_user news = ctx.press_user.FirstOrDefault(m => m.Id == police.Id);
                    // Binding fields are written only while Flag is not 1. Once Flag is 1 this
                    // action changes nothing and returns the same message used for a missing
                    // login.
                    if (news != null && news.Flag != 1)
                    {
                        news.Name = xname;
                        news.NameAbb = xaddname;

                        news.Appid = xappid;
                        news.Appserct = xappsercet;
                        news.Apptoken = xapptoken;
                        news.Appaeskey = xappaeskey;
                        news.Payid = xpayid;
                        news.Paykey = xpaykey;                       
                        // The SaveChanges result is not checked here. The success message is
                        // returned whether or not any column actually changed.
                        ctx.SaveChanges();
                        return Json(new jsonback(true, "账户信息绑定成功"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }
                }
                else
                {
                    return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                }
            }
        }

        /// <summary>
        /// 取消绑定
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult NoBindWeiXinAction()
        {
            using (SPContext ctx = new SPContext())
            {
                press_user police = PubVar.GetLoginPress(HttpContext.Request);
                if (police != null)
                {                   

                    // Unbinding only blanks PutName and PutOpenid. The WeChat Appid and payment
                    // fields set by BindingInfoAction stay as they are.
                    press_user news = ctx.press_user.FirstOrDefault(m => m.Id == police.Id);
                    if (news != null)
                    {
                        news.PutName = "";
                        news.PutOpenid = "";                        
                        ctx.SaveChanges();
                        return Json(new jsonback(true, "提现账户信息解绑成功"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }
                }
                else
                {
                    return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                }
            }
        }

        /// <summary>
        /// 是否绑定
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult IsBindWeiXinAction()
        {
            press_user police = PubVar.GetLoginPress(HttpContext.Request);
            // The answer is true only when an account is found and both PutName and PutOpenid are
            // non-empty. After NoBindWeiXinAction blanks them, this returns false with the
            // login-error text.
            if (police != null && !string.IsNullOrEmpty(police.PutName) && !string.IsNullOrEmpty(police.PutOpenid))
            {
                return Json(new jsonback(true, "微信绑定成功"));
            }
            else
            {
                return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
            }
        }

        /// <summary>
        /// 公司账户
        /// </summary>
        /// <returns></returns>
        public ActionResult CompanyAccount()
        {
            // Only PressViewLogin runs before the view, and the view receives no model.
            PubVar.PressViewLogin(HttpContext.Request);
            return View();
        }

        /// <summary>
        /// 转发二维码
        /// </summary>
        /// <returns></returns>
        public ActionResult ShowQrcode()
        {
            PubVar.PressViewLogin(HttpContext.Request);
            // The view gets the account so it can show the stored Tgqrcode and Tgcode values that
            // ShowQrcodeAction sets.
            press_user police = PubVar.GetLoginPress(HttpContext.Request);
            return View(police);
        }

        /// <summary>
        /// 操作
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ShowQrcodeAction(string xqrcode,string xcode)
        {
            using (SPContext ctx = new SPContext())
            {
                press_user police = PubVar.GetLoginPress(HttpContext.Request);
                if (police != null)
                {
                    press_user news = ctx.press_user.FirstOrDefault(m => m.Id == police.Id);
                    if (news != null)
                    {
                        // Both values are stored as posted, with no isString check. Whatever the
                        // client sends replaces the previous values.
                        news.Tgqrcode = xqrcode;
                        news.Tgcode = xcode;
                        ctx.SaveChanges();
                        return Json(new jsonback(true, "设置成功"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }
                }
                else
                {
                    return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                }
            }
        }

        /// <summary>
        /// 菜单体验
        /// </summary>
        /// <returns></returns>
        public ActionResult MenuList()
        {
            using (SPContext ctx = new SPContext())
            {
                PubVar.PressViewLogin(HttpContext.Request);
                press_user police = PubVar.GetLoginPress(HttpContext.Request);
                // Ten rows per page. pageidx starts at 1 and falls back to 1 on any problem.
                int pagesize = 10;
                int pageidx = 1;
                try
                {
                    // int.Parse throws on a missing or non-numeric page value, and the catch turns
                    // that into page 1. Zero or negative pages are also forced to 1.
                    pageidx = int.Parse(Request.QueryString["page"]);
                    if (pageidx <= 0)
                    {
                        pageidx = 1;
                    }
                }
                catch
                {
                    pageidx = 1;
                }
                // Only menu rows owned by the logged-in account are listed, ordered by Sort with
                // Id breaking ties, which gives paging a stable order.
                var query = ctx.press_menu.Where(m => m.PressId == police.Id).OrderBy(m=>m.Sort).ThenBy(m=>m.Id);
                // The total is counted separately from the paged fetch, and both the count and the
                // page are passed on for the pager.
                int queryCount = query.Count();
                var pagelist = query.ToPagedList(pageidx, pagesize);
                string url = Request.RawUrl;
                // When the query string has no page value, page=1 is appended so the url handed to
                // pageNav always carries a page parameter. For example, "/Press/Admin/MenuList"
                // becomes "…?page=1", and "…?x=2" becomes "…?x=2&page=1".
                if (Request.QueryString["page"] == null)
                {
                    if ((url.IndexOf("?", StringComparison.Ordinal) > 0) == true)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }                
                // pageNav receives the current page, page size, total count and the adjusted url,
                // and its result is placed in ViewBag for the view to render.
                ViewBag.pagefenyeInnerHtml = SharePint.Code.PublicCommand.PageCommand.CreateInstance().pageNav(pageidx, pagesize, queryCount, url);
                ViewBag.count = queryCount;
                ViewBag.list = pagelist.ToList();
                return View(police);
            }
        }


        /// <summary>
        /// 展示
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult SetShowNav(bool istip)
        {
            // The login is checked before a context is opened, so a failed check never touches the
            // database.
            if (PubVar.PressActionLogin(HttpContext.Request) == false)
            {
                return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
            }
            using (SPContext ctx = new SPContext())
            {
                press_user police = PubVar.GetLoginPress(HttpContext.Request);
                if (police != null)
                {

                    press_user news = ctx.press_user.FirstOrDefault(m => m.Id == police.Id);
                    if (news != null)
                    {
                        string tip = "";
                        // istip true sets IsNav to 1 (bottom menu on), and false sets it to 0.
                        // Each case gets its own message, and both report success after saving.
                        if (istip)
                        {
                            news.IsNav = 1;
                            tip = "个性化首页底部菜单开启成功！";
                        }
                        else {
                            news.IsNav = 0;
                            tip = "个性化首页底部菜单已关闭！";
                        }                       
                        ctx.SaveChanges();
                        return Json(new jsonback(true, tip));
                    }
                    else
                    {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }
                }
                else
                {
                    return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                }
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public JsonResult MenuDel()
        {
            using (SPContext ctx = new SPContext())
            {
                try
                {
                    // This delete takes its ids from Request.Params, so the ids can come from
                    // either the query string or the form.
                    if (PubVar.PressActionLogin(HttpContext.Request) == false)
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user police = PubVar.GetLoginPress(HttpContext.Request);
                    string delids = Request.Params["ids"];
                    // ids is expected as a comma-separated list such as "3,7,12". An empty result
                    // from StrsToInts stops the action before any lookup.
                    int[] ids = StringCommand.CreateInstance().StrsToInts(delids, ',');

                    if (ids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }

                    foreach (var cuid in ids)
                    {
                        // Each id is looked up together with PressId, so ids belonging to other
                        // accounts or already deleted are skipped without error.
                        press_menu delone = ctx.press_menu.FirstOrDefault(c => c.Id == cuid && c.PressId == police.Id);
                        if (delone != null)
                        {
                            ctx.press_menu.Remove(delone);
                        }
                    }
                    // All removals are saved in one SaveChanges call. If none of the ids matched,
                    // nothing is written and the reply is "delete failed".
                    return Json(ctx.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }


        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public ActionResult MenuAdd()
        {
            PubVar.PressViewLogin(HttpContext.Request);
            return View();
        }

        /// <summary>
        /// 操作
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult MenuAdd_Action(string fname, string purl,string fpic,int sort)
        {
            using (SPContext ctx = new SPContext())
            {
                try
                {
                    if (PubVar.PressActionLogin(HttpContext.Request) == false)
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user police = PubVar.GetLoginPress(HttpContext.Request);
                    // Name, Url and Pic must all pass isString before the row is added.
                    if (ValidataCommand.CreateInstance().isString(new string[] { fname,purl,fpic }) == false)
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // PressId comes from the logged-in account, never from the request. Flag
                    // starts at 0, the same value MenuEdit_Action resets edited rows to.
                    ctx.press_menu.Add(new press_menu()
                    {
                        Name= fname,
                        Pic= fpic,
                        Url = purl,
                        Sort =sort,
                        PressId= police.Id,
                        Flag=0
                    });
                     // A positive SaveChanges count means the new row was inserted.
                     return Json(ctx.SaveChanges() <= 0 ? new jsonback(false, "添加失败") : new jsonback(true, "添加成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }


        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        public ActionResult MenuEdit(int id)
        {
            using (SPContext ctx = new SPContext())
            {
                PubVar.PressViewLogin(HttpContext.Request);
                press_user police = PubVar.GetLoginPress(HttpContext.Request);
                // The lookup is limited to the logged-in account. An id belonging to another
                // account returns null and leads to the redirect to the error page.
                press_menu getone = ctx.press_menu.FirstOrDefault(c => c.Id == id && c.PressId == police.Id);
                if (getone == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(getone);
            }
        }



        /// <summary>
        /// 操作
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult MenuEdit_Action(int id,string fname, string purl, string fpic, int sort)
        {
            using (SPContext ctx = new SPContext())
            {
                try
                {
                    if (PubVar.PressActionLogin(HttpContext.Request) == false)
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user police = PubVar.GetLoginPress(HttpContext.Request);
                    // Only fname is passed to isString here. purl and fpic are stored as posted.
                    if (ValidataCommand.CreateInstance().isString(new string[] { fname }) == false)
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // The edit applies only to a row with both this id and this account's PressId.
                    // Otherwise the reply is "record does not exist".
                    press_menu getone = ctx.press_menu.FirstOrDefault(m => m.Id == id && m.PressId== police.Id);
                    if (getone != null)
                    {
                        getone.Name = fname;
                        getone.Url = purl;
                        getone.Pic = fpic;
                        getone.Sort = sort;
                        //改完之后保证为待审核
                        getone.Flag = 0;
                        // The success text tells the user that the change is shown only after
                        // back-office review, which matches resetting Flag to 0 above.
                        return Json(ctx.SaveChanges() <= 0 ? new jsonback(false, "修改失败") : new jsonback(true, "修改成功,后台管理人员审核之后显示！"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在"));
                    }
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }


        /// <summary>
        /// 轮播图
        /// </summary>
        /// <returns></returns>
        public ActionResult FlashList()
        {
            using (SPContext ctx = new SPContext()) {
                PubVar.PressViewLogin(HttpContext.Request);
                press_user police = PubVar.GetLoginPress(HttpContext.Request);
                int pagesize = 10;
                int pageidx = 1;
                try
                {
                    // This uses the same page parsing as MenuList: a missing, non-numeric, zero or
                    // negative page value becomes 1.
                    pageidx = int.Parse(Request.QueryString["page"]);
                    if (pageidx <= 0)
                    {
                        pageidx = 1;
                    }
                }
                catch
                {
                    pageidx = 1;
                }
                // Carousel rows are grouped by Type and then ordered by Sort within each type.
                // Only this account's rows are included.
                var query = ctx.web_flash.Where(m=>m.PressId== police.Id).OrderBy(m=>m.Type).ThenBy(m=>m.Sort);
                int queryCount = query.Count();
                var pagelist = query.ToPagedList(pageidx, pagesize);
                string url = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if ((url.IndexOf("?", StringComparison.Ordinal) > 0) == true)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }

                // The same pager inputs as MenuList are used. Here the view gets only ViewBag data
                // and no model.
                ViewBag.pagefenyeInnerHtml = SharePint.Code.PublicCommand.PageCommand.CreateInstance().pageNav(pageidx, pagesize, queryCount, url);
                ViewBag.count = queryCount;
                ViewBag.list = pagelist.ToList();

                return View();
            }           
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public JsonResult FlashDel()
        {
            using (SPContext ctx = new SPContext()) {
                try
                {
                    if (PubVar.PressActionLogin(HttpContext.Request) == false)
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user police = PubVar.GetLoginPress(HttpContext.Request);
                    string delids = Request.Params["ids"];
                    // This is the same comma-separated id parsing and account-scoped delete as
                    // MenuDel. Unlike MenuDel, exceptions are also written to the log.
                    int[] ids = StringCommand.CreateInstance().StrsToInts(delids, ',');

                    if (ids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }

                    foreach (var cuid in ids)
                    {
                        // Rows not owned by the current account are never matched, so they stay
                        // untouched even if their ids are posted.
                        web_flash delone = ctx.web_flash.FirstOrDefault(c => c.Id == cuid && c.PressId == police.Id);
                        if (delone != null)
                        {
                            ctx.web_flash.Remove(delone);
                        }
                    }
                    // A single SaveChanges covers every removal. If no listed id matched a row,
                    // the reply is "delete failed".
                    return Json(ctx.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【FlashDel()】" + ex);
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }


        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public ActionResult FlashAdd()
        {
            PubVar.PressViewLogin(HttpContext.Request);
            return View();
        }

        /// <summary>
        /// 操作
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult FlashAdd_Action(string fname, string purl,string furl, int sort, int ftype)
        {
            using (SPContext ctx = new SPContext()) {              
                try
                {
                    if (PubVar.PressActionLogin(HttpContext.Request) == false)
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user police = PubVar.GetLoginPress(HttpContext.Request);
                    // All three text fields are checked with isString. ftype and sort are bound as
                    // ints by MVC model binding.
                    if (ValidataCommand.CreateInstance().isString(new string[] { fname,purl,furl }) == false)
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
              
                    // purl is stored as Image and furl as Url, and PressId is taken from the
                    // logged-in account.
                    ctx.web_flash.Add(new web_flash()
                    {
                         Name=fname,
                          Image =purl,
                           Url=furl,
                            Sort=sort,
                             Type=ftype,
                              PressId =police.Id        
                    });
                  

                     return Json(ctx.SaveChanges() <= 0 ? new jsonback(false, "添加失败") : new jsonback(true, "添加成功"));
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【FlashAdd_Action】" + ex);
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }


        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        public ActionResult FlashEdit(int id)
        {
            using (SPContext ctx = new SPContext()) {
                PubVar.PressViewLogin(HttpContext.Request);
                press_user police = PubVar.GetLoginPress(HttpContext.Request);
                // As in MenuEdit, a row outside the current account is treated as not found and
                // leads to a redirect to the error page.
                web_flash getone = ctx.web_flash.FirstOrDefault(c => c.Id == id && c.PressId == police.Id);
                if (getone == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(getone);
            }
        }



        /// <summary>
        /// 操作
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult FlashEdit_Action(int id, string fname, string purl, string furl, int sort, int ftype)
        {
            using (SPContext ctx = new SPContext()) {
                try
                {
                    if (PubVar.PressActionLogin(HttpContext.Request) == false)
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user police = PubVar.GetLoginPress(HttpContext.Request);
                    // Unlike MenuEdit_Action, this checks all three text fields, and it leaves no
                    // review flag to reset.
                    if (ValidataCommand.CreateInstance().isString(new string[] { fname,purl,furl }) == false)
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // The update applies only to a row matching both id and the current account's
                    // PressId.
                    web_flash getone = ctx.web_flash.FirstOrDefault(m => m.Id == id && m.PressId==police.Id);
                    if (getone != null)
                    {
                        getone.Name = fname;
                        getone.Image = purl;
                        getone.Url = furl;
                        getone.Sort = sort;
                        getone.Type = ftype;
                        // If every posted value equals what is already stored, no column changes,
                        // SaveChanges returns 0, and the reply is "edit failed".
                        return Json(ctx.SaveChanges() <= 0 ? new jsonback(false, "修改失败") : new jsonback(true, "修改成功"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在"));
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged with the action name before the generic system-error
                    // reply is returned.
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【FlashEdit_Action】" + ex);
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
    }
}
