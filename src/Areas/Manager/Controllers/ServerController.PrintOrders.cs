/*
 * Serves the admin pages for print orders: a filtered, paged list and a single-order detail view.
 * Each action opens its own SPContext for the request and calls PubVar.AdminViewLogin before
 * reading data. The list action starts from all orders, adds one Where clause for each valid
 * request parameter, counts the matches and takes a ten-row page. It then builds the pager HTML
 * from a URL that is made to carry a page parameter.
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
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class ServerController : Controller
    {
        /// <summary>
        /// Filters combine with AND, and each one is copied into ViewBag so the view can show the
        /// current search again.
        /// </summary>
        public ActionResult PrintOrderList()
        {
            using (SPContext context = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Finds the cached permission type whose pt_id matches the admin's p_ptid, or null
                // when none matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                int pagenum = 10;
                int pageindex = 1;
                // A missing, non-numeric or non-positive page value falls back to 1. For example,
                // "page=abc" or no page at all gives 1, and "page=-3" also gives 1.
                try
                {
                    pageindex = int.Parse(Request.QueryString["page"]);
                    if (pageindex <= 0)
                    {
                        pageindex = 1;
                    }
                }
                catch
                {
                    pageindex = 1;
                }
                // Sorting by id descending lists the highest ids first and gives paging a fixed
                // order.
                IQueryable<s_printorder> query = context.s_printorder.OrderByDescending(m => m.id);
                ViewBag.userid = 0;
                // Only a positive integer user id filters the list; ViewBag.userid left at 0 means
                // no user filter.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    query = query.Where(m => m.userId == userid);
                    ViewBag.userid = userid;
                }
                // 1000 means all pay states; any other integer keeps only orders whose payState
                // equals it exactly.
                ViewBag.ispay = 1000;
                if (!string.IsNullOrEmpty(Request.Params["ispay"]) && Request.Params["ispay"].Is<int>() && int.Parse(Request.Params["ispay"]) != 1000)
                {
                    int ispay = int.Parse(Request.Params["ispay"]);
                    query = query.Where(m => m.payState == ispay);
                    ViewBag.ispay = ispay;
                }

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    List<int> userids = PubVar.GetUserIds(keyword);
                    // A keyword that matches no users gives an empty result, because Where(m =>
                    // false) is applied instead of ignoring the keyword.
                    if (userids != null && userids.Any())
                    {
                        query = query.Where(m => userids.Contains(m.userId));
                    }
                    else
                    {
                        query = query.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }

                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    query = query.Where(m => m.time >= stime);
                    // The raw text is echoed back, not the parsed DateTime, so the form shows what
                    // the user typed.
                    ViewBag.stime = Request.Params["stime"];
                }

                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // A midnight value becomes one tick before the next midnight.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    // The end bound is inclusive, and a date with no time part covers that whole
                    // day.
                    query = query.Where(m => m.time <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }
                int count = 0;

                if (query != null)
                {
                    // This is the total across all pages, which pageNav uses to work out how many
                    // pages there are.
                    count = query.Count();
                }


                var list = query.ToPagedList(pageindex, pagenum);
                //构建url
                string pageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    // For example, "/Manager/Server/PrintOrderList?ispay=1" becomes
                    // "...?ispay=1&page=1", and a URL without "?" gets "?page=1".
                    if (pageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        pageurl = pageurl + "&page=1";
                    }
                    else
                    {
                        pageurl = pageurl + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagenum, count, pageurl);
                ViewBag.count = count;
                // ToList loads the page's rows before the context is disposed at the end of the
                // using block.
                ViewBag.list = list.ToList();
                return View();
            }
        }

        public ActionResult PrintOrderDetails(int id)
        {
            using (SPContext context = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                var m = context.s_printorder.FirstOrDefault(c => c.id == id);
                // An unknown id redirects to the admin error page.
                if (m == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(m);
            }
        }
    }
}
