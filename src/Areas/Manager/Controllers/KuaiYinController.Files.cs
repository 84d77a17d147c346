/*
 * Serves admin pages for orders and uploaded files. OrderDetails loads one wky_order by id for its
 * view, and FileList builds a filtered, newest-first, paged list of wky_file rows. Both open an
 * SPContext per request and call PubVar.AdminViewLogin before querying. FileList adds each
 * optional request filter (user, type, keyword, start time, end time) onto one IQueryable. It then
 * counts the rows, takes one page of ten, and passes the list, the count, the echoed filter values
 * and a pager HTML string to the view through ViewBag.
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
        public ActionResult OrderDetails(int id)
        {
            using (var context = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var model = context.wky_order.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }

                return View(model);
            }
        }

        public ActionResult FileList()
        {
            using (var context = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Looks up the permission type whose pt_id equals the permission's p_ptid; the
                // result is null when none matches.
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance()
                            .Getpermissiontype()
                            .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                var length = 10; //每页条目数
                var page = 1;

                // A missing or non-numeric page makes int.Parse throw and falls back to 1; zero or
                // negative values such as -3 are also forced to 1.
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

                // Descending Id gives newest-first order and a fixed ordering for the paging step
                // below.
                IQueryable<wky_file> model = context.wky_file.OrderByDescending(m => m.Id);

                // Zero means no user filter; only a positive integer narrows the list to that
                // user's files.
                ViewBag.userid = 0;
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() &&
                    int.Parse(Request.Params["userid"]) > 0) //用户
                {
                    var userid = int.Parse(Request.Params["userid"]);
                    model = model.Where(m => m.UserId == userid);
                    ViewBag.userid = userid;
                }

                // 1000 means every type; any other integer restricts FileType to that value, and
                // it is echoed back so the view keeps the selection.
                ViewBag.istype = 1000;
                if (!string.IsNullOrEmpty(Request.Params["istype"]) && Request.Params["istype"].Is<int>() &&
                    int.Parse(Request.Params["istype"]) != 1000) //文件类型
                {
                    var istype = int.Parse(Request.Params["istype"]);
                    model = model.Where(m => m.FileType == istype);
                    ViewBag.istype = istype;
                }

                ViewBag.keyword = "";

                if (!string.IsNullOrEmpty(Request.Params["keyword"])) //关键字
                {
                    var keyword = Request.Params["keyword"];
                    //得到用户ID
                    var userids = PubVar.GetUserIds(keyword);
                    // When the keyword resolves to user ids, a file matches if its owner is one of
                    // them or its name contains the keyword.
                    if (userids != null && userids.Any())
                    {
                        model = model.Where(m => userids.Contains(m.UserId) || m.FileName.Contains(keyword));
                    }
                    else
                    {
                        // A keyword matching no user still filters on the file name alone.
                        model = model.Where(m => m.FileName.Contains(keyword));
                    }
                    ViewBag.keyword = keyword;
                }

                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    //开始时间
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    model = model.Where(m => m.AddTime >= stime);
                    ViewBag.stime = Request.Params["stime"];
                }

                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    //结束时间
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A time of exactly midnight moves the bound to one tick before the next
                    // midnight.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    // A date-only end value covers that whole day.
                    model = model.Where(m => m.AddTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }

                var count = 0;
                if (model != null)
                {
                    // The total is counted over the fully filtered query so the pager reflects all
                    // matching rows, not just this page.
                    count = model.Count();
                }

                // Page is already at least 1 here, which ToPagedList requires; the page size of
                // ten comes from length.
                var list = model.ToPagedList(page, length);

                //当前页面URL
                var pageurl = Request.RawUrl;
                // Ensures the URL given to pageNav always has a page parameter, adding it with '&'
                // when a query string exists and with '?' otherwise.
                if (Request.QueryString["page"] == null)
                {
                    if (pageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        pageurl += "&page=1";
                    }
                    else
                    {
                        pageurl += "?page=1";
                    }
                }

                //使用HTML转化后的字符串
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, length, count, pageurl);
                ViewBag.count = count;
                // The page is copied into a plain list for the view.
                ViewBag.list = list.ToList();

                return View();
            }
        }
    }
}
