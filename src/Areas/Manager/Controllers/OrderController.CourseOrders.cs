/*
 * Serves an admin list of orders whose OrderType is 3 or 5, narrowed by optional request
 * parameters and shown ten per page. CourseList checks the admin login and permissions first. It
 * then builds one deferred query step by step and counts it. It fetches the requested page and
 * puts the rows, the echoed filter values and a pager HTML string into ViewBag for the view.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using SharePint.Context;
using SharePint.Code.PublicCommand;
using PagedList;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class OrderController:Controller
    {
        public ActionResult CourseList()
        {
            using (var context = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var membermodels = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                // permissionmodel is dereferenced for p_ptid two lines down, so a null result here
                // throws before any order query runs.
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, membermodels);
               
                ViewBag.adminmodel =membermodels;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                // Page size; the same value feeds both ToPagedList and pageNav so the rows and the
                // pager agree.
                int ipage = 10;
                int page = 1;
                try
                {
                    // A missing page makes int.Parse throw, as does a non-numeric one, and both
                    // are caught. Zero or negative values are clamped, so every case ends at page
                    // 1 or higher.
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
                // Nothing runs yet: each filter below adds a Where to this IQueryable, and newest
                // orders come first by descending Id.
                IQueryable<web_userwxorder> companyorders = context.web_userwxorder.Where(m=>m.OrderType==3|| m.OrderType == 5).OrderByDescending(m=>m.Id);
                
                ViewBag.userid = 0;
                // Only a positive integer filters; userid=0 or userid=abc leaves all users and
                // echoes 0.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    var userid = int.Parse(Request.Params["userid"]);
                    companyorders = companyorders.Where(m => m.UerId == userid);
                    ViewBag.userid = userid;
                }
                // 1000 means no OrderFlag filter, so any other integer, including 0 or negative,
                // is applied as an exact match.
                ViewBag.isrelation = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>() && int.Parse(Request.Params["isrelation"])!=1000)
                {
                    var isrelation = int.Parse(Request.Params["isrelation"]);
                    companyorders = companyorders.Where(m => m.OrderFlag == isrelation);
                    ViewBag.isrelation = isrelation;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    // A keyword matching no users forces an empty result rather than dropping the
                    // filter.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                        companyorders = companyorders.Where(m => userids.Contains(m.UerId));
                    else
                        companyorders = companyorders.Where(m => false);
                    ViewBag.keyword = keyword;
                }
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    companyorders = companyorders.Where(m => m.AddTime >= stime);
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    // The comparison is inclusive, and a date-only etime covers that whole day.
                    companyorders = companyorders.Where(m => m.AddTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }
                // The total is counted over the whole filtered query, separately from the page
                // fetch, because the pager needs it.
                var count = 0;
                //是否有查询结果
                if (companyorders != null)
                    count = companyorders.Count();
                //查询分页
                var list = companyorders.ToPagedList(page, ipage);
                //分页Page
                var url = Request.RawUrl;
                // When page is absent, the URL gets page=1 appended with ? or & as needed; for
                // example, CourseList?userid=5 becomes CourseList?userid=5&page=1 before it is
                // passed to pageNav.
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
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, ipage, count, url);
                ViewBag.count = count;
                // ToList loads the rows while the context is still open; the using block disposes
                // it after View() returns.
                ViewBag.list =list.ToList();
                return View();
            }
        }
    }
}
