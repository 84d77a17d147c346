/*
 * Runs the print shop's back office: login and registration checked against a captcha, logout,
 * password change, account and WeChat binding, a dashboard of counts, a paged list of order tips
 * and the tip switch. Login state is held in two response cookies. Their names are MD5 hashes of
 * fixed labels, and their values are the DES-encrypted shop id and user name. Later actions ask
 * PubVar, given the request, whether a shop is logged in and which one. Results go back as
 * jsonback objects, either written with json.write from void methods or returned through Json(),
 * and each method opens its own SPContext.
 */
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using PagedList;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Senparc.Weixin.Entities;

namespace SharePint.Areas.PrintShop.Controllers {
    public class AdminController : Controller {
        public ActionResult Error() {
            return View();
        }

        //
        // GET: /PrintShop/Admin/
        public ActionResult Login() {
            return View();
        }

        /// <summary>
        /// 执行登陆操作
        /// </summary>
        public void LoginAction() {
            // The result is written to the response rather than returned. Each early exit writes
            // exactly one jsonback and returns, and the finally block then expires the captcha
            // cookie whatever the outcome.
            using (SPContext context = new SPContext()) {
                try {
                    string loginname = Request.Params["loginnametxt"];
                    string loginpwd = Request.Params["loginpwdtxt"];
                    string yzmtxt = Request.Params["logincodetxt"];
                    // A missing or empty captcha cookie fails before decryption, so DecryptDES is
                    // only ever given a non-empty value.
                    if (Request.Cookies["yzmcode"] == null) {
                        json.write(new jsonback(false, "验证码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    if (Request.Cookies["yzmcode"].Value == "") {
                        json.write(new jsonback(false, "验证码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    // The cookie holds the expected captcha DES-encrypted. Both sides are
                    // lowercased before comparing, so a code "aB3d" typed as "AB3D" passes. If
                    // logincodetxt is not posted, yzmtxt is null, ToLower throws, and the catch
                    // answers with the system error message.
                    string yzmcode = Encrypt.CreateInstance().DecryptDES(Request.Cookies["yzmcode"].Value);
                    if (yzmcode.ToLower() != yzmtxt.ToLower()) {
                        json.write(new jsonback(false, "验证码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    // An unknown user name gets its own message, separate from the wrong-password
                    // message below.
                    x_printshop value = context.x_printshop.FirstOrDefault(m => m.UserName == loginname);
                    if (value == null) {
                        json.write(new jsonback(false, "该帐号不存在"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    // Stored passwords are MD5 digests of the plain text, so the posted password
                    // is hashed the same way before the comparison.
                    if (value.UserName != loginname || value.UserPwd != Encrypt.CreateInstance().MD5(loginpwd)) {
                        json.write(new jsonback(false, "账号/密码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    string msg = "登录成功!";
                    // Login still succeeds when Flag is 0; only the message changes, prompting the
                    // shop to finish binding. BindingInfoAction refuses edits once Flag is 1.
                    if (value.Flag == 0) { // 如果 0 需要进入绑定页面，否则进入内容页
                        msg = "该账户未启用，请先完善账户绑定信息！";
                    }

                    // The cookie names must be built exactly the same way in RegisterAction and
                    // LogOut. Indexing Response.Cookies with a name that is not yet present adds
                    // that cookie, so these null checks pass. No Expires is set, so both cookies
                    // last only for the browser session.
                    HttpCookie loginid = Response.Cookies[Encrypt.CreateInstance().MD5("PrintShopId" )];
                    if (loginid != null) {
                        loginid.Value = Encrypt.CreateInstance().EncryptDES(value.Id.ToString());
                    }
                    HttpCookie loginunmae = Response.Cookies[Encrypt.CreateInstance().MD5("PrintShopUserName")];
                    if (loginunmae != null) {
                        loginunmae.Value = Encrypt.CreateInstance().EncryptDES(value.UserName);
                    }
                    json.write(new jsonback(true, msg));
                    return;
                }
                catch (Exception exception) {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【LoginAction】" + exception.ToString());
                    json.write(new jsonback(false, "系统错误"));
                    Response.Cookies.Remove("yzmcode");
                    return;
                }
                finally {
                    // Response.Cookies["yzmcode"] is re-created by the indexer even after Remove,
                    // so it is not null here. Dating it a day in the past tells the browser to
                    // drop the captcha after every attempt, whether it passed or failed.
                    HttpCookie yzmcookie = Response.Cookies["yzmcode"];
                    yzmcookie.Value = "";
                    yzmcookie.Expires = DateTime.Now.AddDays(-1);
                }
            }
        }

        public ActionResult Register() {
            return View();
        }

        public void RegisterAction() {
            // The captcha checks match LoginAction, but there is no finally block, so the captcha
            // cookie is not expired after a successful registration.
            using (SPContext context = new SPContext()) {
                try {
                    string loginname = Request.Params["loginnametxt"];
                    string loginpwd = Request.Params["loginpwdtxt"];
                    string yzmtxt = Request.Params["logincodetxt"];
                    if (Request.Cookies["yzmcode"] == null) {
                        json.write(new jsonback(false, "验证码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    if (Request.Cookies["yzmcode"].Value == "") {
                        json.write(new jsonback(false, "验证码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    string yzmcode = Encrypt.CreateInstance().DecryptDES(Request.Cookies["yzmcode"].Value);
                    if (yzmcode.ToLower() != yzmtxt.ToLower()) {
                        json.write(new jsonback(false, "验证码错误"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    // Registration stops if the user name is taken; the lookup and the insert are
                    // separate steps.
                    x_printshop value = context.x_printshop.FirstOrDefault(m => m.UserName == loginname);
                    if (value != null) {
                        json.write(new jsonback(false, "该帐号已注册"));
                        Response.Cookies.Remove("yzmcode");
                        return;
                    }
                    // New shops start with Flag 0, so their first login carries the binding
                    // prompt. The password is stored as its MD5 digest, matching the check in
                    // LoginAction.
                    x_printshop item = new x_printshop {
                        UserName = loginname,
                        UserPwd = Encrypt.CreateInstance().MD5(loginpwd),
                        Flag = 0,
                        CreatTime = DateTime.Now
                    };
                    context.x_printshop.Add(item);
                    // SaveChanges returns the number of rows written. The id cookie is set only in
                    // this branch, after the insert has given item its key. The new account is
                    // logged in immediately with the same two cookies LoginAction sets.
                    if (context.SaveChanges() > 0) {
                        string loginip = StringHelper.GetIP2();
                        HttpCookie loginid = Response.Cookies[Encrypt.CreateInstance().MD5("PrintShopId")];
                        if (loginid != null) {
                            loginid.Value = Encrypt.CreateInstance().EncryptDES(item.Id.ToString());
                        }
                        HttpCookie loginunmae = Response.Cookies[Encrypt.CreateInstance().MD5("PrintShopUserName")];
                        if (loginunmae != null) {
                            loginunmae.Value = Encrypt.CreateInstance().EncryptDES(item.UserName);
                        }
                        json.write(new jsonback(true, "注册成功!"));
                    }
                    else {
                        json.write(new jsonback(false, "注册失败!"));
                    }
                    return;
                }
                catch (Exception exception) {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【RegisterAction】" + exception.ToString());
                    json.write(new jsonback(false, "系统错误"));
                    Response.Cookies.Remove("yzmcode");
                    return;
                }
            }
        }

        public void LogOut() {
            string loginip = StringHelper.GetIP2();
            // Logging out only expires the two login cookies by dating them in the past. Because
            // the indexer creates a cookie when none is present, the expired versions are sent
            // even if the request carried none. Response.End stops the request after the redirect.
            HttpCookie loginid = Response.Cookies[Encrypt.CreateInstance().MD5("PrintShopId")];
            if (loginid != null) {
                loginid.Expires = DateTime.Now.AddDays(-1.0);
            }
            HttpCookie loginunmae = Response.Cookies[Encrypt.CreateInstance().MD5("PrintShopUserName")];
            if (loginunmae != null) {
                loginunmae.Expires = DateTime.Now.AddDays(-10.0);
            }
            Response.Redirect("/PrintShop/Admin/Login");
            Response.End();
        }

        /// <summary>
        /// 跳转到修改页
        /// </summary>
        /// <returns></returns>
        public ActionResult AdminPwdUpdate() {
            // PubVar.PrintShopViewLogin is called only for its effect on the request; the view
            // gets no model.
            PubVar.PrintShopViewLogin(HttpContext.Request);
            return View();
        }

        /// <summary>
        /// 执行修改操作
        /// </summary>
        public void printshop_updatepwd() {
            using (SPContext context = new SPContext()) {
                try {
                    // The login is checked before anything else, and the current shop is then read
                    // from the same request.
                    if (!PubVar.PrintShopActionLogin(HttpContext.Request)) {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);
                    string oldpwd = Request.Params["oldpwd"];
                    string newpassword = Request.Params["newpwd"];
                    string confirmpwd = Request.Params["confirmpwd"];
                    // isString is given all three values together, and a failing check returns
                    // before any hashing.
                    if (!ValidataCommand.CreateInstance().isString(oldpwd, newpassword, confirmpwd)) {
                        json.write(new jsonback(false, "参数违法"));
                        return;
                    }
                    // The new and confirmation passwords must match before the old one is checked,
                    // so a mismatch is reported even when the old password is wrong.
                    if (newpassword != confirmpwd) {
                        json.write(new jsonback(false, "新密码与确认密码不一致"));
                        return;
                    }
                    // confirmpwd is hashed for storage; after the equality check above, it has the
                    // same digest as newpwd.
                    string oldpassword = Encrypt.CreateInstance().MD5(oldpwd);
                    string pwd = Encrypt.CreateInstance().MD5(confirmpwd);
                    // The old password is compared against the shop object returned by PubVar, not
                    // against the row loaded through this context below.
                    if (printshop.UserPwd != oldpassword) {
                        json.write(new jsonback(false, "旧密码错误"));
                        return;
                    }
                    // The row is reloaded through this context so that the change is tracked. If
                    // the row is gone, nothing is modified, SaveChanges returns 0, and the failure
                    // message is sent.
                    x_printshop local = context.x_printshop.FirstOrDefault(m => m.Id == printshop.Id);
                    if (local != null) {
                        local.UserPwd = pwd;
                    }
                    if (context.SaveChanges() > 0) {
                        json.write(new jsonback(true, "密码更新成功"));
                    }
                    else {
                        json.write(new jsonback(false, "密码更新失败"));
                    }
                    return;
                }
                catch (Exception exception) {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "press_updatepwd()-" + exception.ToString());
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }

        public ActionResult Index() {
            // Here the login check is just the null test on the current shop; when there is none,
            // the user is redirected to the login page.
            x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);
            if (printshop != null) {
                return View(printshop);
            }
            return Redirect("/PrintShop/Admin/Login");
        }

        public ActionResult Main() {
            x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);
            if (printshop != null) {
                // The figures cover only the current shop's rows. v1 counts printers with Enabled
                // 1 that are also PublicUse 1; v2 and v3 count printers with Enabled 2 and 0; v4
                // counts all PublicUse 1 printers. v5 to v7 count all orders, then those with
                // FromId 1 and FromId 2.
                using (SPContext context = new SPContext()) {
                    ViewBag.v1 = context.x_syvenia_printers.Count(m => m.PrintShopId == printshop.Id && m.Enabled == 1 && m.PublicUse == 1);
                    ViewBag.v2 = context.x_syvenia_printers.Count(m => m.PrintShopId == printshop.Id && m.Enabled == 2);
                    ViewBag.v3 = context.x_syvenia_printers.Count(m => m.PrintShopId == printshop.Id && m.Enabled == 0);
                    ViewBag.v4 = context.x_syvenia_printers.Count(m => m.PrintShopId == printshop.Id && m.PublicUse == 1);
                    ViewBag.v5 = context.x_printorder.Count(m => m.PrintShopId == printshop.Id);
                    ViewBag.v6 = context.x_printorder.Count(m => m.PrintShopId == printshop.Id && m.FromId == 1);
                    ViewBag.v7 = context.x_printorder.Count(m => m.PrintShopId == printshop.Id && m.FromId == 2);
                    // v8 pulls the DoBalance values of money records with Flag 1 into memory
                    // before summing, so the in-memory Sum returns 0 when there are no rows.
                    ViewBag.v8 = context.x_printmoney.Where(m => m.PrintShopId == printshop.Id && m.Flag == 1).Select(q => q.DoBalance).ToList().Sum();
                    return View(printshop);
                }
            }
            return Redirect("/PrintShop/Admin/Login");
        }

        /// <summary>
        /// 绑定账户信息页面
        /// </summary>
        /// <returns></returns>
        public ActionResult BindingInfo() {
            // The model is whatever GetLoginPrintShop returns for this request.
            PubVar.PrintShopViewLogin(HttpContext.Request);
            x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);
            return View(printshop);
        }

        /// <summary>
        /// ValidateInput(false) lets the posted fields contain markup without request validation
        /// rejecting them, and the values are stored exactly as given.
        /// </summary>
        [HttpPost, ValidateInput(false)]
        public JsonResult BindingInfoAction(string xname, string xaddname, string xshopphone, string xshopaddress, string xshoppreson, string xpersonphone, string wxappname, string wxappid, string wxappsecret, string wxqrcode) {
            if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));

            using (SPContext context = new SPContext()) {
                x_printshop printShop = PubVar.GetLoginPrintShop(HttpContext.Request);
                if (printShop != null) {
                    // A shop name may belong to only one account. Any other row already using
                    // xname blocks the binding, while re-saving the current shop's own name is
                    // allowed because its Id is excluded.
                    int already_exist = context.x_printshop.Count(m => m.Name == xname && m.Id != printShop.Id);
                    if (already_exist > 0)
                        return Json(new jsonback(false, "打印店已被绑定，如有问题请联系管理人员！"));

                    x_printshop printShopObj = context.x_printshop.FirstOrDefault(m => m.Id == printShop.Id);
                    // Once Flag is 1, the binding is locked and the update is refused with the
                    // generic login message. Nothing here changes Flag, so a successful bind
                    // leaves the shop at its current Flag.
                    if (printShopObj != null && printShopObj.Flag != 1) {
                        printShopObj.Name = xname;
                        printShopObj.NameAbb = xaddname;
                        printShopObj.ShopPhone = xshopphone;
                        printShopObj.ShopAddress = xshopaddress;
                        printShopObj.ShopPerson = xshoppreson;
                        printShopObj.PersonPhone = xpersonphone;

                        printShopObj.WxAppName = wxappname;
                        printShopObj.WxAppid = wxappid;
                        printShopObj.WxAppsecret = wxappsecret;
                        printShopObj.WxQrCode = wxqrcode;
                        // The count from SaveChanges is not checked, so success is reported
                        // whether or not any value changed.
                        context.SaveChanges();
                        return Json(new jsonback(true, "账户信息绑定成功"));
                    }
                    else {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }
                }
                else {
                    return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                }
            }
        }

        [HttpPost, ValidateInput(false)]
        public JsonResult NoBindWeiXinAction() {
            if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));

            using (SPContext context = new SPContext()) {
                x_printshop printShop = PubVar.GetLoginPrintShop(HttpContext.Request);
                if (printShop != null) {
                    // Unbinding sets WxName and WxOpenid to empty strings, which is the state
                    // IsBindWeiXinAction reports as not bound.
                    x_printshop printShopObj = context.x_printshop.FirstOrDefault(m => m.Id == printShop.Id);
                    if (printShopObj != null) {
                        printShopObj.WxName = "";
                        printShopObj.WxOpenid = "";
                        context.SaveChanges();
                        return Json(new jsonback(true, "提现账户信息解绑成功"));
                    }
                    else {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }
                }
                else {
                    return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                }
            }
        }

        [HttpPost, ValidateInput(false)]
        public JsonResult IsBindWeiXinAction() {
            // The bracketed numbers tell apart which check failed: 10001 means no valid login,
            // 10002 means no current shop, and 10003 means the row is missing or its WeChat name
            // or openid is empty.
            if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                return Json(new jsonback(false, "【10001】登录信息错误，请刷新后重试！"));

            using (SPContext context = new SPContext()) {
                x_printshop printShop = PubVar.GetLoginPrintShop(HttpContext.Request);
                if (printShop != null) {
                    x_printshop printShopObj = context.x_printshop.FirstOrDefault(m => m.Id == printShop.Id);
                    // Both WxName and WxOpenid must be non-empty to count as bound; this method
                    // only reads and changes nothing.
                    if (printShopObj != null && !string.IsNullOrEmpty(printShopObj.WxName) && !string.IsNullOrEmpty(printShopObj.WxOpenid)) {
                        return Json(new jsonback(true, "微信绑定成功"));
                    }
                    else {
                        return Json(new jsonback(false, "【10003】登录信息错误，请刷新后重试！"));
                    }
                }
                else {
                    return Json(new jsonback(false, "【10002】登录信息错误，请刷新后重试！"));
                }
            }
        }

        public ActionResult TipList() {
            using (SPContext context = new SPContext()) {
                PubVar.PrintShopViewLogin(HttpContext.Request);
                x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);
                int pageSize = 10;//每页数据量
                int currentPageIndex = 1;//当前所在页码  
                // A missing or non-numeric page parameter makes int.Parse throw, and the catch
                // falls back to page 1. Zero or negative values are also forced to 1. For example,
                // ?page=abc gives 1 and ?page=3 gives 3.
                try {
                    currentPageIndex = int.Parse(Request.QueryString["page"]);
                    if (currentPageIndex <= 0) {
                        currentPageIndex = 1;
                    }
                }
                catch {
                    currentPageIndex = 1;
                }
                // Tips are sorted newest first by AddTime. The total comes from the unpaged query
                // for the pager, and ToPagedList then fetches only the requested page of 10.
                var pdata = context.x_ordertip.Where(m => m.PrintShopId == printshop.Id).OrderByDescending(m => m.AddTime);
                int count = pdata.Count();
                var enums = pdata.ToPagedList(currentPageIndex, pageSize);

                string url = System.Web.HttpContext.Current.Request.RawUrl;
                // The pager builds its links from this URL, so a page parameter is appended when
                // absent. /PrintShop/Admin/TipList becomes TipList?page=1, and TipList?x=2 becomes
                // TipList?x=2&page=1. Testing IndexOf > 0 works because RawUrl begins with a
                // slash, never with "?".
                if (System.Web.HttpContext.Current.Request.QueryString["page"] == null)
                { //没有page参数时默认在url后面添加页码参数
                    if (url.IndexOf("?",StringComparison.Ordinal) > 0)
                    {
                        url = url + "&page=1";
                    }
                    else
                    {
                        url = url + "?page=1";
                    }
                }
                // pageNav receives the current page, the page size, the unpaged total and the
                // adjusted URL, and the HTML it returns is placed in the view through ViewBag.
                ViewBag.pagefenyeInnerHtml =  PageCommand.CreateInstance().pageNav(currentPageIndex, pageSize, count, url);
                ViewBag.count = count;
                ViewBag.list = enums.ToList();

                return View(printshop);
            }
        }

        /// <summary>
        /// 订单提醒功能开关
        /// </summary>
        /// <param name="istip"></param>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult SetTipFlag(bool istip) {
            if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));

            using (SPContext context = new SPContext()) {
                x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);
                if (printshop != null) {
                    x_printshop printshopobj = context.x_printshop.FirstOrDefault(m => m.Id == printshop.Id);
                    if (printshopobj != null) {
                        // Istip stores the switch as 1 or 0. Success is reported after saving,
                        // even if the value was already set.
                        string msg = "";
                        if (istip) {
                            printshopobj.Istip = 1;
                            msg = "订单提醒功能开启成功！";
                        }
                        else {
                            printshopobj.Istip = 0;
                            msg = "订单提醒功能已关闭！";
                        }
                        context.SaveChanges();
                        return Json(new jsonback(true, msg));
                    }
                    else {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }
                }
                else {
                    return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                }
            }
        }
    }
}
