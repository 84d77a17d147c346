/*
 * Serves a manager page that lists web_user_integrals records, newest first, ten per page. The
 * action runs the admin login and permission checks, then narrows one IQueryable by the optional
 * userid, type, keyword, stime and etime request parameters. It counts and pages the result and
 * hands the rows, the current filter values and a pager HTML string to the view through ViewBag.
 * Because the filters are only chained onto the query, the database is not queried until Count and
 * ToPagedList run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using SharePint.Context;
using PagedList;
using SharePint.Code.PublicCommand;
using static SharePint.Code.PubVar;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class UserController : Controller
    {
        public ActionResult UserIntegral()
        {
            using (SPContext db = new SPContext())
            {
                // The admin checks run before any record is read, and the admin and permission
                // models they return are passed to the view.
                AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                //当前默认显示的数量
                int pageSize = 10;
                int page = 1;
                // A missing or non-numeric page makes int.Parse throw, and the catch turns that
                // into page 1. Zero or negative values are also reset to 1, so page=abc and
                // page=-3 both give page 1.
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

                IQueryable<web_user_integrals> i = db.web_user_integrals.OrderByDescending(m => m.time);
                ViewBag.userid = 0;
                // Only a positive integer userid adds a filter. Otherwise ViewBag.userid stays 0,
                // so the view shows no user filter.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    i = i.Where(m => m.userId == userid);
                    ViewBag.userid = userid;
                }
                // 1000 serves as the all-types value. That value, or any non-integer type, leaves
                // the change column unfiltered.
                ViewBag.type = 1000;
                if (!string.IsNullOrEmpty(Request.Params["type"]) && Request.Params["type"].Is<int>() && int.Parse(Request.Params["type"]) != 1000)
                {
                    int type = int.Parse(Request.Params["type"]);
                    i = i.Where(m => m.change == type);
                    ViewBag.type = type;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // GetUserIds maps the keyword to user ids. When it finds none, the
                    // always-false predicate returns an empty list rather than ignoring the
                    // keyword.
                    List<int> userids = GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        i = i.Where(m => (userids.Contains(m.userId)));
                    }
                    else
                    {
                        i = i.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    i = i.Where(m => m.time >= stime);
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // An end value with a time other than midnight is used as given.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    // The end bound is inclusive, and a date without a time covers that whole day.
                    i = i.Where(m => m.time <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }
                // The total is counted separately from the page because pageNav needs the size of
                // the whole filtered set, not just the ten rows.
                int count = 0;
                if (i != null)
                {
                    count = i.Count();
                }
                var list = i.ToPagedList(page, pageSize);
                string url = Request.RawUrl;
                // When the URL has no page parameter, one is appended, with "?" or "&" chosen by
                // whether a query string is already present. This way the URL passed to pageNav
                // always carries a page value.
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?") > 0)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, count, url);
                ViewBag.count = count;
                // ToList loads only the current page into memory for the view.
                ViewBag.list = list.ToList();

                return View();
            }
        }
    }
}
