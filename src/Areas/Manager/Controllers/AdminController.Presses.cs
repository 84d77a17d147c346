/*
 * Serves the admin pages and request handlers for press_user records: a filtered, paged list page,
 * a detail page, and void actions that delete records, set Flag, set IsTui, reset the password and
 * set three rate fields. Every method opens its own SPContext and checks the admin login before
 * touching data, with AdminViewLogin for the two pages and AdminActionLogin for the actions. The
 * void actions return no view; they answer through json.write with a jsonback carrying a success
 * flag and a message. In those actions, exceptions are logged through FileCommand under
 * ErrorType.后台command错误 and answered with a generic error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using App.Utils;
using Newtonsoft.Json;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// Builds the list page by composing one IQueryable (newest CreatTime first, then optional
        /// filters), counting it, paging it and putting everything the view needs into ViewBag.
        /// </summary>
        public ActionResult PressList()
        {
            using (var db = new SPContext())
            {
                //验证是否登录
                PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // The permission type is looked up in the WebCache list by the permission's p_ptid
                // and is null when no entry matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pageSize = 15;
                int pageIndex = 1;
                // A missing or non-numeric page makes int.Parse throw, and the catch falls back to
                // 1; zero or negative values are also forced to 1, so "?page=-3" gives page 1.
                try { pageIndex = int.Parse(Request.QueryString["page"]); if (pageIndex <= 0) { pageIndex = 1; } }
                catch { pageIndex = 1; };
                //会员列表

                IQueryable<press_user> memberlist = db.press_user.OrderByDescending(m => m.CreatTime);
                // 1000 is the "all flags" value: it applies no filter. Any other integer filters
                // on Flag equality, so userflag=0 keeps only Flag == 0 rows. The chosen value is
                // echoed back to the view.
                ViewBag.userflag = 1000;//默认条件
                if (!string.IsNullOrEmpty(Request.Params["userflag"]) && Request.Params["userflag"].Is<int>() && int.Parse(Request.Params["userflag"]) != 1000)
                {
                    var userflag = int.Parse(Request.Params["userflag"]);
                    memberlist = memberlist.Where(m => m.Flag == userflag);
                    ViewBag.userflag = userflag;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    // The keyword matches as a substring of either Name or UserName, and is echoed
                    // back so the search box keeps its text.
                    memberlist = memberlist.Where(m => m.Name.Contains(keyword) || m.UserName.Contains(keyword));
                    ViewBag.keyword = keyword;
                }
                // The total is counted on the filtered query before paging, so the navigation
                // reflects every match and not just the current 15.
                var totalcount = memberlist.Count();
                // ToPagedList takes pageSize rows after skipping the earlier pages; page 3 covers
                // matches 31 to 45.
                var pagedlist = memberlist.ToPagedList(pageIndex, pageSize);
                string url = Request.RawUrl;
                // When the URL has no page parameter, one is appended before calling pageNav. "?"
                // is used if the URL has no query yet and "&" if it does, so
                // "/Manager/Admin/PressList?keyword=a" becomes "...?keyword=a&page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url = url + "&page=1";
                    }
                    else
                    {
                        url = url + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, totalcount,url);
                ViewBag.count = totalcount;
                ViewBag.list = pagedlist.ToList();
                return View();
            }
        }

        /// <summary>
        /// Shows one press_user chosen by the id query value.
        /// </summary>
        public ActionResult PressInfo()
        {
            using (var db = new SPContext())
            {
                //验证是否登录
                PubVar.AdminViewLogin(HttpContext.Request);
                ViewBag.adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
               
                int id = 0;
                try
                {
                    id = int.Parse(Request.QueryString["id"]);
                }
                catch
                {
                    // A missing or non-numeric id sends a redirect to the error page; id is left
                    // at 0 in that case.
                    Response.Redirect("/Manager/Admin/Error");
                }
                press_user model = db.press_user.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(model);
            }
        }

        /// <summary>
        /// Deletes every press_user whose id appears in the comma-separated ids parameter.
        /// </summary>
        public void Press_del()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    string ids = Request.Params["ids"];
                    // StrsToInts turns the raw string into ids; an empty result is answered with
                    // an id error before any lookup.
                    int[] arrayids = StringCommand.CreateInstance().StrsToInts(ids,',');
                    if (arrayids.Length == 0)
                    {
                        json.write(new jsonback(false, "编号错误"));
                        return;
                    }
                    foreach (int cuid in arrayids)
                    {
                        press_user c = db.press_user.FirstOrDefault(p => p.Id == cuid);
                        // Ids with no matching row are skipped silently; only found rows are
                        // marked for removal.
                        if (c != null) db.press_user.Remove(c);
                    }
                    // One SaveChanges commits all removals together. Success requires at least one
                    // affected row, so "3,7,99" with 99 missing deletes two rows and reports
                    // success, while a list of only unknown ids reports failure.
                    if (db.SaveChanges() > 0)
                    {
                        json.write(new jsonback(true, "删除成功"));
                        return;
                    }
                    else
                    {
                        json.write(new jsonback(false, "删除失败"));
                        return;
                    }
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "Press_del()-" + ex);
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }

        /// <summary>
        /// Sets a record's Flag to the rootid value, the same field the list page filters on.
        /// </summary>
        public void Press_qiyong()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    int currentid = 0;
                    try
                    {
                        // A currentid that is missing or not an integer gets a parameter error
                        // rather than the generic system error.
                        currentid = int.Parse(Request.Params["currentid"]);
                    }
                    catch
                    {
                        json.write(new jsonback(false, "参数错误"));
                        return;
                    }
                    press_user c = db.press_user.FirstOrDefault(p => p.Id == currentid);
                    if (c == null)
                    {
                        json.write(new jsonback(false, "没有找到数据"));
                        return;
                    }
                    // rootid is parsed outside the inner try, so a bad value reaches the outer
                    // catch. It is logged and answered with the system error, and nothing is
                    // saved.
                    c.Flag = int.Parse(Request.Params["rootid"]);
                    db.SaveChanges();
                    json.write(new jsonback(true, "修改成功"));
                    return;
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "Press_qiyong()-" + ex);
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }

        /// <summary>
        /// Same flow as Press_qiyong, but the rootid value is written to IsTui instead of Flag.
        /// </summary>
        public void Press_qrcode()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    int currentid = 0;
                    try
                    {
                        currentid = int.Parse(Request.Params["currentid"]);
                    }
                    catch
                    {
                        json.write(new jsonback(false, "参数错误"));
                        return;
                    }
                    press_user c = db.press_user.FirstOrDefault(p => p.Id == currentid);
                    if (c == null)
                    {
                        json.write(new jsonback(false, "没有找到数据"));
                        return;
                    }
                    // As in Press_qiyong, a non-numeric rootid goes to the outer catch and leaves
                    // the record unchanged.
                    c.IsTui = int.Parse(Request.Params["rootid"]);
                    db.SaveChanges();
                    json.write(new jsonback(true, "修改成功"));
                    return;
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "Press_qrcode()-" + ex);
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces a record's password with a newly generated one and reports it back to the
        /// caller.
        /// </summary>
        public void Press_repwd()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    int currentid = 0;
                    try
                    {
                        currentid = int.Parse(Request.Params["currentid"]);
                    }
                    catch
                    {
                        json.write(new jsonback(false, "参数错误"));
                        return;
                    }
                    press_user c = db.press_user.FirstOrDefault(p => p.Id == currentid);
                    if (c == null)
                    {
                        json.write(new jsonback(false, "没有找到数据"));
                        return;
                    }
                    // Only the MD5 hash is stored. The plain password appears only in the success
                    // message, so the response is the only place it can be read.
                    string newPwd = CreateResetPassword(10);
                    c.UserPwd = Encrypt.CreateInstance().MD5(newPwd);
                    db.SaveChanges();
                    json.write(new jsonback(true, "密码已重置为：" + newPwd));
                    return;
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "Press_repwd()-" + ex);
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }
        /// <summary>
        /// id and the three rates come from MVC parameter binding rather than Request.Params. x1,
        /// x2 and x3 map in order to ShareRate, SharePutRate and PutRate.
        /// </summary>
        public void PressInfoSet(int id,int x1,int x2,int x3)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    
                    press_user c = db.press_user.FirstOrDefault(p => p.Id == id);
                    if (c == null)
                    {
                        json.write(new jsonback(false, "没有找到数据"));
                        return;
                    }
                    c.ShareRate = x1;
                    c.SharePutRate = x2;
                    c.PutRate = x3;
                    db.SaveChanges();
                    json.write(new jsonback(true, "信息保存成功"));
                    return;
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "PressInfoSet()-" + ex);
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }
    }
}
