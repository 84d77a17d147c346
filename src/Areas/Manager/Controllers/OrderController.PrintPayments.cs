/*
 * Builds the manager list of print orders. PrintList records the admin view and loads the admin,
 * permission and permission-type models into the ViewBag. It then narrows a query over
 * web_userwxorder rows with OrderType 2 or 4 using optional request filters, counts the result and
 * pages it ten rows at a time. The page, the count and the pager HTML go to the view, and each
 * filter value is echoed back through the ViewBag so the form can show it again.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Mvc;
using System.Web.UI;
using iTextSharp.text;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System.Net.NetworkInformation;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class OrderController : Controller
    {
        public ActionResult PrintList()
        {
            // The context is disposed when this block ends, so the paged rows must be materialized
            // before the view renders.
            using (var cxt = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                ViewBag.adminmodel = adminmodel;
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pagesize = 10;
                int pageindex = 1;
                try
                {
                    // A missing page value makes int.Parse throw, and the catch turns that into
                    // page 1, as it does for non-numeric text; zero or negative values are also
                    // reset to 1.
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
                // Sorting by Id descending lists the newest ids first and gives the later
                // Skip/Take paging a fixed order.
                IQueryable<web_userwxorder> data = cxt.web_userwxorder.Where(m => m.OrderType == 2 || m.OrderType == 4).OrderByDescending(m => m.Id);
                ViewBag.userid = 0;
                // Only a positive integer filters by user; anything else leaves ViewBag.userid at
                // 0.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    data = data.Where(m => m.UerId == userid);
                    ViewBag.userid = userid;
                }
                ViewBag.isrelation = 1000;
                // 1000 means no OrderFlag filter; any other integer keeps only orders whose
                // OrderFlag equals it.
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>() && int.Parse(Request.Params["isrelation"]) != 1000)
                {
                    var isrelation = int.Parse(Request.Params["isrelation"]);
                    data = data.Where(m => m.OrderFlag == isrelation);

                    ViewBag.isrelation = isrelation;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    // The keyword is resolved to user ids first, and orders are then matched by
                    // UerId against that list.
                    List<int> userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        data = data.Where(m => userids.Contains(m.UerId));
                    }
                    else
                    {
                        // When the keyword matches no user, data is left empty and the count
                        // stays 0.
                        data = data.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }


                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    if (data != null)
                    {
                        data = data.Where(m => m.AddTime >= stime);
                    }

                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A date with no time part parses as midnight and is moved to the last tick of
                    // the same day, so 00:00 becomes 23:59:59.9999999 and orders from that whole
                    // day are kept.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    if (data != null)
                    {
                        data = data.Where(m => m.AddTime <= etime);
                    }
                    ViewBag.etime = Request.Params["etime"];
                }
                int count = 0;
                if (data != null)
                {
                    // Count runs on the fully filtered query, so the total covers all pages.
                    count = data.Count();
                }
                // Page numbers start at 1, so page 3 holds rows 21 to 30 of the sorted result.
                var list = data.ToPagedList(pageindex, pagesize);
                string urlStr = Request.RawUrl;
                // When the URL has no page parameter, page=1 is appended so the pager gets a URL
                // with a page value. A "?" after the first character means a query string already
                // exists, so "&" is used.
                if (Request.QueryString["page"] == null)
                {
                    if (urlStr.IndexOf("?", StringComparison.Ordinal) > 0)
                        urlStr = urlStr + "&page=1";
                    else
                        urlStr = urlStr + "?page=1";
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex,
                pagesize, count, urlStr);
                ViewBag.count = count;
                // ToList runs the page query while the context is still open.
                ViewBag.list = list.ToList();
                return View();
            }
        }
    }
}
