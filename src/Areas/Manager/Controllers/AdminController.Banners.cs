/*
 * Serves the admin area's banner records (web_flash): a filtered, paged list view, bulk delete,
 * bulk approve, single reject, an add form with its JSON save action, and an edit view. Every
 * action opens its own SPContext in a using block, so tracked entities and pending changes never
 * outlive one request. JSON actions first call PubVar.AdminActionLogin and answer with a jsonback;
 * view actions call PubVar.AdminViewLogin. Approval writes Flag 1 and clears Bohui, while
 * rejection writes Flag 2 and stores the reason text in Bohui.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using Aspose.Words;
using System.Drawing;
using PagedList;
using System.Security.Cryptography;
using Senparc.Weixin.MP.AdvancedAPIs.QrCode;
using Senparc.Weixin.MP.CommonAPIs;
using Senparc.Weixin.MP.AdvancedAPIs;
using LiYinPrint;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Net.Http.Headers;
using EntityFramework.Extensions;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        public ActionResult FlashList()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);

                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);


                int pagesize = 10;
                int page = 1;
                // A missing, non-numeric or non-positive page falls back to 1: ?page=abc throws
                // inside int.Parse and is caught, ?page=-3 is clamped, and no page at all makes
                // int.Parse(null) throw and land in the catch.
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0)
                    {
                        page = 1;
                    }
                }
                catch
                {
                    page = 1;
                }


                // The base query is ordered by Type then Sort, and the filters below only add
                // Where clauses to this IQueryable, so they combine as AND and run in the database
                // when Count and ToPagedList execute.
                IQueryable<web_flash> list = db.web_flash.OrderBy(m => m.Type).ThenBy(m => m.Sort);
                // 1000 is the "nothing selected" sentinel: an absent, non-integer or 1000 pressid
                // skips the filter, and the chosen value is echoed to ViewBag so the view can
                // restore the selection.
                ViewBag.pressid = 1000;//未选择
                if (!string.IsNullOrEmpty(Request.Params["pressid"]) && Request.Params["pressid"].Is<int>() && int.Parse(Request.Params["pressid"]) != 1000)
                {
                    int pressid = int.Parse(Request.Params["pressid"]);
                    list = list.Where(m => m.PressId == pressid);
                    ViewBag.pressid = pressid;
                }

                ViewBag.flag = 1000;//未选择
                // Same sentinel pattern as pressid, here filtering on Flag, for example flag=2
                // lists only rejected banners.
                if (!string.IsNullOrEmpty(Request.Params["flag"]) && Request.Params["flag"].Is<int>() && int.Parse(Request.Params["flag"]) != 1000)
                {
                    int flag = int.Parse(Request.Params["flag"]);
                    list = list.Where(m => m.Flag == flag);
                    ViewBag.flag = flag;
                }

                ViewBag.pingtai = 1000;//未选择
                // The pingtai parameter filters the Type column, the same column used for the
                // primary sort order.
                if (!string.IsNullOrEmpty(Request.Params["pingtai"]) && Request.Params["pingtai"].Is<int>() && int.Parse(Request.Params["pingtai"]) != 1000)
                {
                    int pingtai = int.Parse(Request.Params["pingtai"]);
                    list = list.Where(m => m.Type == pingtai);
                    ViewBag.pingtai = pingtai;
                }


                ViewBag.keyword = "";//为空
                // Only a null or empty keyword skips this, so a keyword of spaces still applies a
                // substring filter on Name.
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    list = list.Where(m => m.Name.Contains(keyword));
                    ViewBag.keyword = keyword;
                }



                // The total is counted on the fully filtered query before paging, so pageNav sees
                // the number of matching rows and not the size of one page.
                int count = list.Count();
                var pagelist = list.ToPagedList(page, pagesize);
                string url = Request.RawUrl;
                // Without a page parameter, one is appended so pageNav receives a URL that already
                // carries it; a "?" after the first character means a query string exists, so
                // /Manager/Admin/FlashList?flag=1 becomes ...?flag=1&page=1.
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url += "&page=1";

                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pagesize, count, url);
                ViewBag.count = count;

                ViewBag.list = pagelist.ToList();

                // The complete press_user table, ordered by Id, goes to the view alongside the
                // filtered page.
                ViewBag.plist = db.press_user.OrderBy(m => m.Id).ToList();

                return View();

            }
        }

        public JsonResult FlashDel()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    // The login check runs before any request parameter is read.
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    string strid = Request.Params["ids"];
                    // ids arrives as a comma-separated list such as "3,7,9".
                    int[] ids = StringCommand.CreateInstance().StrsToInts(strid, ',');
                    if (ids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误", null));
                    }
                    // Ids are looked up one at a time, and unknown ids are skipped, so "3,999"
                    // still deletes record 3.
                    foreach (int cuid in ids)
                    {
                        var m = db.web_flash.FirstOrDefault(c => c.Id == cuid);
                        if (m != null)
                            db.web_flash.Remove(m);
                    }
                    // SaveChanges returns the number of rows written, so 0 means none of the given
                    // ids matched and is reported as a failure.
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "删除失败", null) : new jsonback(true, "删除成功", null));
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【FlashDel()】" + ex);

                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }

        public JsonResult FlashTg()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    string strid = Request.Params["ids"];
                    int[] ids = StringCommand.CreateInstance().StrsToInts(strid, ',');
                    if (ids.Length == 0) { return Json(new jsonback(false, "编号错误", null)); }
                    foreach (int cuid in ids)
                    {
                        var m = db.web_flash.FirstOrDefault(c => c.Id == cuid);
                        if (m != null)
                        {
                            // Clearing Bohui on approval removes any earlier rejection reason.
                            m.Flag = 1;
                            m.Bohui = "";
                        }
                    }
                    // If every listed banner already has Flag 1 and an empty Bohui, nothing
                    // changes, SaveChanges returns 0, and the request reports a failure even
                    // though the state is correct.
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "操作失败") : new jsonback(true, "审核已通过"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        public JsonResult FlashBh(int id, string text)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    var m = db.web_flash.FirstOrDefault(c => c.Id == id);
                    if (m != null)
                    {
                        // Rejection overwrites any earlier reason; rejecting again with the same
                        // text changes nothing and so also reports a failure.
                        m.Flag = 2;
                        m.Bohui = text;
                        return Json(db.SaveChanges() <= 0 ? new jsonback(false, "操作失败") : new jsonback(true, "已驳回"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        public ActionResult FlashAdd()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                return View();
            }
        }

        /// <summary>
        /// Request validation is switched off for this action, so fname, purl and furl can contain
        /// markup and are checked only by isString before being stored.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult FlashAdd_Action(string fname, string purl, string furl, int sort, int ftype)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    if (!ValidataCommand.CreateInstance().isString(fname, purl, furl))
                    {
                        return Json(new jsonback(false, "参数违法", null));
                    }
                    // New banners get PressId 0, so in FlashList they appear under pressid=0 or
                    // with no press filter. Flag is not set here.
                    var w = new web_flash()
                    {
                        Name = fname,
                        Image = purl,
                        Url = furl,
                        Sort = sort,
                        Type = ftype,
                        PressId = 0
                    };
                    db.web_flash.Add(w);
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "添加失败") : new jsonback(true, "添加成功"));
                }
                catch (Exception ex)
                {
                    // The exception goes to the log with the action name prefixed, and the client
                    // receives only a generic error.
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【FlashAdd_Action】" + ex);

                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        public ActionResult FlashEdit(int id)
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);

                var model = db.web_flash.FirstOrDefault(c => c.Id == id);
                // When no banner has this id, the browser is sent to the error page instead of the
                // edit form.
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }

                return View(model);
            }
        }

    }
}
