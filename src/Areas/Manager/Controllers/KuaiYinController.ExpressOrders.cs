/*
 * Serves the admin order pages for the y_order table. DoOrderList checks the admin login and
 * permissions, then starts from all orders with the newest first. It narrows them by the optional
 * userid, ispay, keyword, stime and etime request values, and writes each one back into ViewBag so
 * the view can refill its filter form. It then counts the result, takes one page of ten and builds
 * pager HTML from the raw URL. DoOrderDetails loads one order and its y_orderinfo lines, and each
 * action disposes its own SPContext before returning.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class KuaiYinController : Controller
    {
        /// <summary>
        /// These three values are read from configuration once, when the type is first initialized.
        /// </summary>
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");
        public static readonly string KuaiYinTransferFileNotifyUrl = ConfigHelper.GetConfigString("kyTransferFileNotifyUrl");
        public static readonly string KuaiYinPrintTaskNotifyUrl = ConfigHelper.GetConfigString("kyPrintTaskNotifyUrl");
        public ActionResult DoOrderList()
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                int pageSize = 10;
                var pageIndex = 1;
                // A missing or non-numeric page value makes int.Parse throw, and the catch falls
                // back to 1; zero or negative values are also clamped to 1, so "?page=abc" and
                // "?page=-3" both show page 1.
                try
                {
                    pageIndex = int.Parse(Request.QueryString["page"]);
                    if (pageIndex <= 0)
                    {
                        pageIndex = 1;
                    }
                }
                catch
                {
                    pageIndex = 1;
                }
                // The query stays an IQueryable while the filters below are chained onto it, so
                // filtering, counting and paging run in the database.
                IQueryable<y_order> entitys = db.y_order.OrderByDescending(m => m.Id);
                ViewBag.userid = 0;
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    var userid = int.Parse(Request.Params["userid"]);
                    entitys = entitys.Where(m => m.UserId == userid);
                    ViewBag.userid = userid;

                }

                // 1000 marks "no payment filter": an absent or non-integer ispay, or one equal to
                // 1000, leaves OrderFlag unfiltered, and the view receives 1000.
                ViewBag.ispay = 1000;
                if (!string.IsNullOrEmpty(Request.Params["ispay"]) && Request.Params["ispay"].Is<int>() && int.Parse(Request.Params["ispay"]) != 1000)
                {
                    var ispay = int.Parse(Request.Params["ispay"]);
                    entitys = entitys.Where(m => m.OrderFlag == ispay);
                    ViewBag.ispay = ispay;

                }

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    ViewBag.keyword = keyword;
                    // The keyword is turned into user ids through PubVar.GetUserIds; when none
                    // match, a false predicate returns no orders instead of dropping the filter.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        entitys = entitys.Where(m => userids.Contains(m.UserId));
                    }
                    else
                    {
                        entitys = entitys.Where(m => false);
                    }
                }
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    entitys = entitys.Where(m => m.CreatTime >= stime);
                    ViewBag.stime = Request.Params["stime"];

                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    // The comparison is inclusive, and a date-only value such as "2020-01-31"
                    // covers that whole day.
                    entitys = entitys.Where(m => m.CreatTime <= etime);
                    ViewBag.etime = Request.Params["etime"];

                }
                // The total counts the whole filtered set before paging, and the pager uses it to
                // work out the page count.
                int totalItems = 0;
                if (entitys != null)
                {
                    totalItems = entitys.Count();
                }

                IPagedList<y_order> list = entitys.ToPagedList(pageIndex, pageSize);

                // The pager needs a page parameter in the URL, so one is appended when missing,
                // using "&" when a query string already exists;
                // "/Manager/KuaiYin/DoOrderList?userid=5" becomes "...?userid=5&page=1".
                var url = Request.RawUrl;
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

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, totalItems, url);
                ViewBag.count = totalItems;
                // The page is loaded into a List here, while the context is still open.
                ViewBag.list = list.ToList();
                return View();
            }
        }
        public ActionResult DoOrderDetails(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var model = db.y_order.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                // Order lines are matched by OrderId against the same id used to find the order.
                ViewBag.list = db.y_orderinfo.Where(m => m.OrderId == id).ToList();
                return View(model);
            }
        }


    }
}
