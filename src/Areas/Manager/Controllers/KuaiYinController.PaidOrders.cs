/*
 * Shows a paged list of orders whose OrderFlag is 1, newest Id first, ten per page, for the
 * manager area. The request's admin and permission checks run first, then optional keyword,
 * start-time and end-time filters narrow one shared query. The total count, the requested page and
 * the pager HTML all come from that same filtered query. Results and filter values reach the view
 * through ViewBag.
 */
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
namespace SharePint.Areas.Manager.Controllers
{
    public partial class KuaiYinController : Controller
    {

        public ActionResult OrderList()
        {
            // Every query runs inside this block, so the context is still open when the count and
            // page are read.
            using (SPContext data=new SPContext())
            {

                PubVar.AdminViewLogin(Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Looks up the permission type whose pt_id equals the permission's p_ptid; if none
                // matches, the view gets null.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c=>c.pt_id==permissionmodel.p_ptid);
                int pageSize = 10;

                int pageIdx = 1;
                try
                {
                    // A missing or non-numeric page throws and falls to 1, as does zero or below;
                    // for example, page=abc or page=-3 both give page 1.
                    pageIdx = int.Parse(Request.QueryString["page"]);
                    if (pageIdx <= 0)
                    {
                        pageIdx = 1;
                    }
                }
                catch
                {
                    pageIdx = 1;
                }
                //分页
                IQueryable<y_order> orderList=data.y_order.Where(m => m.OrderFlag == 1).OrderByDescending(m => m.Id);
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keywords = Request.Params["keyword"];
                    // If the keyword matches no user ids, the query is forced empty instead of the
                    // filter being dropped, so an unknown keyword shows no orders.
                    var useids = PubVar.GetUserIds(keywords);
                    if (useids != null && useids.Any())
                    {
                        orderList = orderList.Where(m => useids.Contains(m.UserId));
                    }
                    else
                    {
                        orderList = orderList.Where(m => false);
                    }

                    ViewBag.keyword = keywords;
                }
                ViewBag.stime = "";
                // Is<DateTime>() screens the value before DateTime.Parse, so an unparsable date is
                // ignored and the view's field stays blank.
                if (!string.IsNullOrEmpty(Request.Params["stime"])&&Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    orderList = orderList.Where(m=>m.CreatTime>=stime);
                   
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A value with a time part, such as 2020-05-01 08:30, is kept as is.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    // The end bound is inclusive; a date-only value such as 2020-05-01 covers that
                    // whole day.
                    orderList = orderList.Where(m => m.CreatTime<=etime);
                  
                    ViewBag.etime = Request.Params["etime"];
                }
                int count = 0;
                if (orderList != null)
                {
                    // The count uses the filtered query before paging and feeds both the pager and
                    // ViewBag.count.
                    count=orderList.Count();
                }
                var list=orderList.ToPagedList(pageIdx, pageSize);
                string url = Request.RawUrl;
                // Adds page=1 when it is absent, using & if a query string already exists, so the
                // URL given to pageNav always carries a page parameter.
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
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIdx, pageSize, count, url);
                ViewBag.count = count;
                // ToList materialises the page before the context is disposed.
                ViewBag.list = list.ToList();
                return View();
            }
        }

    }
}
