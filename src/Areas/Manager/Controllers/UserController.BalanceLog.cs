/*
 * Lists the user balance ledger for the admin area, filtered by query parameters and shown 10 rows
 * per page. The action first runs the admin login and permission checks and puts the admin,
 * permission and permission type models in the ViewBag. It then builds a single query, newest
 * first, and adds a Where clause for each valid filter: user id, balance type, customer keyword,
 * and start and end time. Each filter echoes its value back to the view through the ViewBag. The
 * filtered query is counted for the pager and then paged.
 */
using LiYinPrint;
using Newtonsoft.Json;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Dynamic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using Newtonsoft.Json.Linq;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class UserController : Controller
    {

        //User控制器 - 用户余额流水记录
        public ActionResult UserBalanceList()
        {
            // The context is disposed when the action returns, so the current page is turned into
            // a list before View is called.
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(this.HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(this.HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(this.HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // This is null when no permission type matches the permission's p_ptid.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                int pagesize = 10;
                int pageind = 1;
                try
                {
                    // Parse throws when page is missing or not a number, so the catch falls back
                    // to page 1. A value of zero or below, such as page=-3, is also reset to 1.
                    pageind = Int32.Parse(Request.QueryString["page"]);
                    if (pageind <= 0)
                    {
                        pageind = 1;
                    }
                }
                catch
                {
                    pageind = 1;
                }
                // Sorting before any filtering or paging keeps the page slices in a stable order.
                IQueryable<web__userbalance> q = db.web__userbalance.OrderByDescending(m => m.AddTime);
                ViewBag.userid = 0;
                // Only positive ids filter the list. Zero, a negative number or a non-number shows
                // all users and leaves ViewBag.userid at 0.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && Int32.Parse(Request.Params["userid"]) > 0)
                {
                    var userid = int.Parse(Request.Params["userid"]);
                    q = q.Where(m => m.UerId == userid);
                    ViewBag.userid = userid;
                }
                // A type of 1000, or one that is absent or not a number, leaves the types
                // unfiltered.
                ViewBag.type = 1000;
                if (!string.IsNullOrEmpty(Request.Params["type"]) && Request.Params["type"].Is<int>() && Int32.Parse(Request.Params["type"]) != 1000)
                {
                    var type = int.Parse(Request.Params["type"]);
                    q = q.Where(m => m.BalanceType == type);
                    ViewBag.type = type;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    var socialids = PubVar.GetUserIds(keyword);
                    if (socialids != null && socialids.Any())
                    {
                        q = q.Where(m => socialids.Contains(m.UerId));
                    }
                    else
                    {
                        // When the keyword matches no customer, the list is empty so the count
                        // stays 0 rather than listing every customer's records.
                        q = q.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    q = q.Where(m => m.AddTime >= stime);
                    // The raw string is echoed back rather than the parsed value, so the view
                    // shows what the user typed.
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // For example, an etime at 00:00 becomes 23:59:59.9999999 on that same day.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    // A date-only etime covers that whole day.
                    q = q.Where(m => m.AddTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }
                int count = 0;
                if (q != null)
                {
                    // The total is taken from the filtered query before paging, so the pager
                    // counts every matching row.
                    count = q.Count();
                }
                var list = q.ToPagedList(pageind, pagesize);
                string urls = Request.RawUrl;
                // This makes sure the URL given to pageNav always carries a page parameter. A URL
                // ending in ?type=2 gets &page=1, and one with no query string gets ?page=1.
                if (Request.QueryString["page"] == null)
                {
                    if (urls.IndexOf("?") > 0)
                    {
                        urls = urls + "&page=1";
                    }
                    else
                    {
                        urls = urls + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageind, pagesize, count, urls);
                ViewBag.count = count;
                ViewBag.list = list.ToList();
                return View();
            }
        }


    }
}
