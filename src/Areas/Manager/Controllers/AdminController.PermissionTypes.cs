/*
 * Serves the manager area's admin controller actions for the error page, administrator login,
 * cache clearing and permission-type records. The view actions render pages after an admin view
 * check. The lowercase actions return no view and report a success flag with a message through
 * json.write. Each database action opens its own SPContext in a using block, so tracked entities
 * last only for that request. Login checks a captcha kept encrypted in the "yzmcode" cookie, then
 * the account and password, and on success writes encrypted admin id and name cookies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SharePint.Code.PublicCommand;
using SharePint.Code;
using SharePint.Context;
using PagedList;
using System.Web.WebPages;
using System.Data.SqlClient;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        #region 错误
        public ActionResult Error()
        {
            return View();
        }
        #endregion
        //登录验证
        public void Validatalogin()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    // Form fields: login name, plain password and the typed captcha.
                    string loginname = Request.Params["loginnametxt"];//账号
                    string loginpwd = Request.Params["loginpwdtxt"];//密码
                    string yzmtxt = Request.Params["logincodetxt"];//验证码
                    //判断验证码
                    if (Request.Cookies["yzmcode"] == null) { json.write(new jsonback(false, "验证码错误")); Response.Cookies.Remove("yzmcode"); return; }
                    if (Request.Cookies["yzmcode"].Value == "") { json.write(new jsonback(false, "验证码错误")); Response.Cookies.Remove("yzmcode"); return; }
                    // The cookie holds the captcha DES-encrypted. It is decrypted and compared
                    // case-insensitively, so "Ab3x" matches "ab3X". A missing logincodetxt makes
                    // yzmtxt null, so ToLower throws and the catch reports a system error.
                    if (Encrypt.CreateInstance().DecryptDES(Request.Cookies["yzmcode"].Value).ToLower() != yzmtxt.ToLower())
                    {
                        json.write(new jsonback(false, "验证码错误")); Response.Cookies.Remove("yzmcode"); return;
                    }
                    //验证管理员是否存在
                    admininfo admodel = db.admininfoes.FirstOrDefault(c => c.a_loginname == loginname);
                    // FirstOrDefault takes the first admin row with this login name, so duplicate
                    // names resolve to whichever row the database returns first.
                    if (admodel == null) { json.write(new jsonback(false, "该帐号不存在")); Response.Cookies.Remove("yzmcode"); return; }
                    //验证管理员密码和记录登录状态
                    if (admodel.a_loginname == loginname && admodel.a_password == Encrypt.CreateInstance().MD5(loginpwd))
                    {
                        //判断账号是否被禁用
                        if (!admodel.a_qiyong) { json.write(new jsonback(false, "该账号已被禁用")); Response.Cookies.Remove("yzmcode"); return; }
                        // The cookie names are the MD5 of fixed strings and the values are
                        // DES-encrypted, so code that reads these cookies must hash the same names
                        // and decrypt the values.
                        HttpCookie adminid = Response.Cookies[Encrypt.CreateInstance().MD5("AdminId")];
                        if (adminid != null) { adminid.Value = Encrypt.CreateInstance().EncryptDES(admodel.a_id.ToString()); }
                        HttpCookie adminname = Response.Cookies[Encrypt.CreateInstance().MD5("AdminName")];
                        if (adminname != null) { adminname.Value = Encrypt.CreateInstance().EncryptDES(admodel.a_loginname); }
                        json.write(new jsonback(true, "登录成功!"));
                    }
                    else
                    {
                        json.write(new jsonback(false, "账号/密码错误")); Response.Cookies.Remove("yzmcode"); return;
                    }
                }
                catch (Exception ex)
                {
                    // The log entry is prefixed with the method name so failures can be traced to
                    // this action.
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "validatalogin()-" + ex);
                    json.write(new jsonback(false, "系统错误")); Response.Cookies.Remove("yzmcode"); return;
                }
                finally
                {
                    // The finally block runs on every path, including the early returns, so each
                    // captcha allows one attempt. Giving the cookie an empty value and an expiry
                    // in the past tells the browser to delete it.
                    HttpCookie yzmcookie = Response.Cookies["yzmcode"];
                    yzmcookie.Value = "";
                    yzmcookie.Expires = DateTime.Now.AddDays(-1);
                }
            }
        }
        #region 清除系统缓存

        /// <summary>
        /// Empties everything held by MemoryCacheManager and then always reports success.
        /// </summary>
        public void Clear()
        {
            MemoryCacheManager.CreateInstance().Clear();
            json.write(new jsonback(true, "缓存清除成功"));
        }

        #endregion

        
        #region 权限类型

        public ActionResult PermissionTypeList()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);

                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Finds the current permission's type in the cached permission-type list by
                // p_ptid. If no cached entry matches, the value is null.
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype()
                        .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);


                int pageSize = 15;
                int pageIndex = 1;
                // A missing or non-numeric page falls to 1, and so do "0" and "-3"; "4" stays 4.
                try { pageIndex = int.Parse(Request.QueryString["page"]); if (pageIndex <= 0) { pageIndex = 1; } }
                catch { pageIndex = 1; }

                // Only rows with a positive pt_id are listed, highest sort value first.
                var list =
                db.permissiontypes.Where(m => m.pt_id > 0)
                .OrderByDescending(m => m.sort);
                // The count covers the whole filtered set, while the paged list holds at most 15
                // rows. With 40 rows, page 3 shows rows 31 to 40.
                var sellerCount = list.Count();
                var pagedList = list.ToPagedList(pageIndex, pageSize);
                string url = Request.RawUrl;
                // Makes sure the URL passed to the pager carries a page parameter: a URL without a
                // query string gets "?page=1", and one with a query string gets "&page=1".
                if (Request.QueryString["page"] == null) { if (url.IndexOf("?") > 0) { url += "&page=1"; } else { url += "?page=1"; } }

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, sellerCount, url);
                ViewBag.count = sellerCount;
                ViewBag.list = pagedList.ToList();
                return View();
            }
        }

        public ActionResult PermissionTypeAdd()
        {
            PubVar.AdminViewLogin(HttpContext.Request);

            return View();
        }

        public ActionResult PermissionTypeUpdate()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);

                int id = 0;
                // With one argument, Response.Redirect ends the request, so a non-numeric id
                // leaves on the error page before the lookup.
                try { id = int.Parse(Request.QueryString["id"]); }
                catch { Response.Redirect("/Manager/Admin/Error"); }

                permissiontype model = db.permissiontypes.FirstOrDefault(c => c.pt_id == id);
                // An id with no matching row also goes to the error page.
                if (model == null) { Response.Redirect("/Manager/Admin/Error"); }
                ViewBag.model = model;

                return View();
            }
        }

        public void permission_type_add()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    //权限校验
                    if (PubVar.AdminActionLogin(HttpContext.Request) == false) { json.write(new jsonback(false,"登录过期或没有该操作权限")); return; }

                    //参数
                    string nametxt = Request.Params["nametxt"];
                    string sort = Request.Params["sort"];

                    // Both fields must pass isString before any length check. The new row always
                    // gets an empty pt_img.
                    if (ValidataCommand.CreateInstance().isString(new string[] { sort, nametxt }) == false) { json.write(new jsonback(false, "参数违法")); return; }
                    // The name must be 2 to 20 characters and sort must be an integer, so "ab"
                    // with "5" passes but "a" fails. Either failure returns the name-length
                    // message.
                    if (nametxt.Length < 2 || nametxt.Length > 20 || sort.IsInt() == false) { json.write(new jsonback(false, "类型名称请输入2-20位字符")); return; }

                    //处理
                    db.permissiontypes.Add(new permissiontype() { pt_name = nametxt, pt_img = "", sort = int.Parse(sort) });

                    //保存
                    //判断保存成功 ?
                    if (db.SaveChanges() <= 0) { json.write(new jsonback(false, "添加失败")); return; }

                    // Success is reported only after SaveChanges returned a positive count of
                    // written rows.
                    json.write(new jsonback(true, "添加成功"));
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "permission_type_add()-" + ex);
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }

        public void permission_type_update()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    //权限校验
                    if (PubVar.AdminActionLogin(HttpContext.Request) == false) { json.write(new jsonback(false, "登录过期或没有该操作权限")); return; }

                    //参数
                    string currentid = Request.Params["currentid"];
                    string nametxt = Request.Params["nametxt"];
                    string sort = Request.Params["sort"];


                    // All three fields must pass isString before the format checks.
                    if (ValidataCommand.CreateInstance().isString(new string[] { currentid, nametxt, sort }) == false) { json.write(new jsonback(false, "参数违法")); return; }
                    //ID格式验证
                    if (ValidataCommand.CreateInstance().isNum(currentid) == false) { json.write(new jsonback(false, "编号参数错误")); return; }
                    if (nametxt.Length < 2 || nametxt.Length > 20) { json.write(new jsonback(false, "类型名称请输入2-20位字符")); return; }
                    if (sort.IsInt() == false) { json.write(new jsonback(false, "排序输入格式错误")); return; }

                    //转ID
                    int id = int.Parse(currentid);
                    //处理
                    permissiontype model = db.permissiontypes.FirstOrDefault(c => c.pt_id == id);
                    // An id that passes validation but matches no row is reported as "not found"
                    // rather than as an error.
                    if (model == null) { json.write(new jsonback(false, "没有找到要修改的数据")); return; }
                    model.pt_name = nametxt;
                    model.sort = int.Parse(sort);
                    //保存

                    //判断保存成功 ?
                    if (db.SaveChanges() <= 0) { json.write(new jsonback(false, "修改失败")); return; }
                    // Reached only when SaveChanges wrote at least one row.
                    json.write(new jsonback(true, "修改成功"));
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "permission_type_update()-" + ex);
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }

        public void permission_type_del()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    //权限校验
                    if (PubVar.AdminActionLogin(HttpContext.Request) == false) { json.write(new jsonback(false, "登录过期或没有该操作权限")); return; }

                    //参数
                    string ididstr = Request.Params["ids"];
                    //处理
                    int[] ididss = StringCommand.CreateInstance().StrsToInts(ididstr, ',');
                    // ids is a comma-separated string turned into integers by StrsToInts. An empty
                    // result is rejected before any lookup.
                    if (ididss.Length == 0) { json.write(new jsonback(false, "编号错误")); return; }

                    // Ids without a row are skipped. All removals are committed by one
                    // SaveChanges, which fails only if nothing was deleted, so "3,99" with no row
                    // 99 still deletes row 3 and reports success.
                    foreach (int cuid in ididss)
                    {
                        permissiontype model = db.permissiontypes.FirstOrDefault(c => c.pt_id == cuid);
                        if (model != null) { db.permissiontypes.Remove(model); }
                    }

                    //保存
                    //判断保存成功 ?
                    if (db.SaveChanges() <= 0) { json.write(new jsonback(false, "删除失败")); return; }
                    json.write(new jsonback(true, "删除成功"));
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "permission_type_del()-" + ex);
                    // Any exception, including one thrown by SaveChanges, is logged and answered
                    // with a generic system error.
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }

        #endregion
    }
}
