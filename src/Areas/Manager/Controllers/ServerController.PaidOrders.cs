/*
 * Two admin actions of ServerController: one builds a filtered, paged list of print orders for a
 * view, the other packs project files into a zip for download. PrintOrderPayList checks the
 * admin's login and permissions, then narrows a query that starts from orders with payState 1
 * using the optional userid, ispay, keyword, stime and etime parameters. It writes each accepted
 * filter back into ViewBag so the view can refill its form, and adds page links built from the
 * count. DownProject copies the stored file of each s_project of the given type into a new
 * timestamped folder, zips that folder into a shared download folder and returns JSON with either
 * a link or a failure message. Each action opens its own SPContext and disposes it before
 * returning.
 */
using System.Data.Entity;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Web;
using System.Web.Mvc;
using PagedList;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class ServerController : Controller
    {
        public ActionResult PrintOrderPayList()
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Picks the cached permission type whose pt_id matches the admin's p_ptid; this is
                // null if none matches.
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);


                //分页
                int pagesum = 10 /*每页显示的数量*/, page = 1 /*页码*/;
                // A missing or non-numeric page falls into the catch and becomes 1, and zero or
                // negative values are clamped, so "?page=-3" shows page 1.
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

                //搜索数据
                IQueryable<s_printorder> result = db.s_printorder.Where(m => m.payState == 1).OrderByDescending(m => m.id);
                ViewBag.userid = 0;
                // The user filter applies only to a numeric, positive userid; otherwise
                // ViewBag.userid keeps 0.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() &&
                    int.Parse(Request.Params["userid"]) > 0)
                {
                    int _userid = int.Parse(Request.Params["userid"]);
                    result = result.Where(m => m.userId == _userid);
                    ViewBag.userid = _userid;
                }
                // 1000 is the value meaning no extra payState filter, and it stays in ViewBag when
                // the parameter is absent, non-numeric or 1000.
                ViewBag.ispay = 1000;
                if (!string.IsNullOrEmpty(Request.Params["ispay"]) && Request.Params["ispay"].Is<int>() && int.Parse(Request.Params["ispay"]) != 1000)
                {
                    int _ispay = int.Parse(Request.Params["ispay"]);
                    result = result.Where(m => m.payState == _ispay);
                    ViewBag.ispay = _ispay;
                }

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string _k = Request.Params["keyword"];
                    // The keyword is turned into matching user ids; when none match, the query is
                    // forced empty instead of ignoring the keyword.
                    List<int> userids = PubVar.GetUserIds(_k);
                    if (userids != null && userids.Any())
                    {
                        result = result.Where(m => userids.Contains(m.userId));
                    }
                    else
                    {
                        result = result.Where(m => false);
                    }
                    ViewBag.keyword = _k;
                }

                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime _stime = DateTime.Parse(Request.Params["stime"]);
                    result = result.Where(m => m.time >= _stime);
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime _etime = DateTime.Parse(Request.Params["etime"]);
                    // An end time with no time-of-day part is moved to the last tick of that same
                    // day, so orders from the whole end day are included.
                    if (_etime.TimeOfDay == TimeSpan.Zero) _etime = _etime.AddDays(1).AddTicks(-1);
                    result = result.Where(m => m.time <= _etime);
                    ViewBag.etime = Request.Params["etime"];
                }


                int count = 0;
                if (result != null)
                {
                    // The count comes from the fully filtered query before paging and drives the
                    // page navigation.
                    count = result.Count();
                }
                var _list = result.ToPagedList(page, pagesum);
                string ip = Request.RawUrl;
                // When the URL has no page parameter, page=1 is appended with "&" or "?" depending
                // on whether a query string exists, so pageNav always receives a URL that carries
                // a page value.
                if (Request.QueryString["page"] == null)
                {
                    if (ip.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        ip = ip + "&page=1";
                    }
                    else
                    {
                        ip = ip + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pagesum, count, ip);
                ViewBag.count = count;
                // The page is materialized into a List while the context is still open, because
                // the context is disposed before the view renders.
                ViewBag.list = _list.ToList();
            }
            return View();
        }

        /// <summary>
        /// 打包下载
        /// </summary>
        /// <returns></returns>
        public JsonResult DownProject(int type=0)
        {
            using (var db = new SPContext())
            {
                try
                {
                    // Callers that fail the admin check get a JSON failure and nothing is touched
                    // on disk.
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return
                            Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    var list = db.s_project.Where(m => m.type == type);
                    if (list.Any())
                    {
                        // Naming the folder by the current time down to milliseconds gives each
                        // call its own staging folder.
                        string dir = string.Format("/Upload/Export/Server/{0:yyyyMMddHHmmssfff}",DateTime.Now);
                        if (!Directory.Exists(Server.MapPath(dir)))
                        {
                            Directory.CreateDirectory(Server.MapPath(dir));
                        }
                        string donwdir = "/Upload/Export/Down";
                        if (!Directory.Exists(Server.MapPath(donwdir)))
                        {
                            Directory.CreateDirectory(Server.MapPath(donwdir));
                        }
                        
                        foreach (var s_project in list)
                        {
                            string sourepath = Server.MapPath(s_project.filePath);
                            // Projects whose file is missing on disk are skipped without error.
                            if(System.IO.File.Exists(sourepath))
                            {
                                // The extension is the text after the last dot, lowercased, so
                                // "/files/report.PDF" gives "pdf".
                                string strhzm = s_project.filePath.Substring(s_project.filePath.LastIndexOf(".", StringComparison.Ordinal) + 1, s_project.filePath.Length - s_project.filePath.LastIndexOf(".", StringComparison.Ordinal) - 1).ToLower();
                                string targetpath = Server.MapPath(string.Format("{0}/{1}.{2}",dir,s_project.name, strhzm));
                                // File.Copy does not overwrite, so two projects with the same name
                                // and extension raise an exception that the outer catch turns into
                                // the system-error reply.
                                System.IO.File.Copy(sourepath, targetpath);
                            }
                        }
                        string filename = string.Format("{0:yyyyMMddHHmmssfff}.zip",DateTime.Now);
                        string filepath = string.Format("/Upload/Export/Down/{0}", filename);
                        // PackFiles zips the staging folder into the download path; a false result
                        // returns the packing-failure message.
                        if (ZipHelper.PackFiles(Server.MapPath(filepath), Server.MapPath(dir)))
                        {
                            // The success message embeds an HTML link to the zip's site-relative
                            // path for the page to display.
                            return
                                Json(new jsonback(true,
                                    string.Format("打包文件：<a href=\"{0}\" target=\"_blank\" class=\"c-red\">{1}</a>", filepath, filename), null));
                        }
                        return
                                Json(new jsonback(false, "无文档导致打包失败", null));
                    }
                    return Json(new jsonback(false, "暂无数据", null));
                }
                catch (Exception)
                {
                    // Any exception, from file copying or database access, is reported only as a
                    // generic system error.
                    return Json(new jsonback(false, "系统错误", null));
                }

            }
        }
    }
}
