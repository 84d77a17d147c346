/*
 * Builds the admin order list page. After the admin login and permission checks, it reads the
 * paging and filter values from the request and narrows a newest-first query over wky_order. It
 * then counts and pages that query and passes the rows, the total, the filter values and the pager
 * HTML to the view through ViewBag. The database context lives only for this action, so the page
 * is materialized before the using block ends.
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

        public ActionResult OrderList1()
        {
            using (SPContext _dBContext = new SPContext())
            {
                #region //权限验证
                {
                    PubVar.AdminViewLogin(Request);
                    var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                    ViewBag.adminmodel = adminmodel;
                    var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                    ViewBag.permissionmodel = permissionmodel;
                    // FirstOrDefault gives null when no cached permission type has the role's
                    // pt_id.
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                }
                #endregion

                #region //赋值
                // Despite the name, this is the page size: 10 orders per page.
                int currentPage = 10;
                int page = 1;
                try
                {
                    // A missing or non-numeric page value makes int.Parse throw, and the catch
                    // falls back to 1; values such as 0 or -3 are also reset to 1.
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
                IQueryable<wky_order> db = from m in _dBContext.wky_order
                                           orderby m.Id descending
                                           select m;
                ViewBag.userid = 0;
                // Only a positive integer userid filters the orders; otherwise ViewBag.userid
                // stays 0 and all users are shown.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    db = db.Where(m => m.UserId == userid);
                    ViewBag.userid = userid;
                }

                // 1000 is the value for no pay-state filter; any other integer keeps only orders
                // whose PayState equals it exactly.
                ViewBag.ispay = 1000;
                if (!string.IsNullOrEmpty(Request.Params["ispay"]) && Request.Params["ispay"].Is<int>() && int.Parse(Request.Params["ispay"]) != 1000)
                {
                    int l = int.Parse(Request.Params["ispay"]);
                    db = db.Where(m => m.PayState== l);
                    ViewBag.ispay = l;
                }

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string x = Request.Params["keyword"];
                    // The keyword is matched against users, not orders, and only the resulting
                    // user ids narrow the query.
                    var userids = PubVar.GetUserIds(x);
                    if (userids != null && userids.Any())
                    {
                        db = db.Where(m => userids.Contains(m.UserId));
                    }
                    else
                    {
                        // No customer matches the keyword, so the query is left empty and the
                        // record count stays 0.
                        db = db.Where(m => false);
                    }
                    ViewBag.keyword = x;
                }
                ViewBag.stime = "";
                if ((!string.IsNullOrEmpty(Request.Params["stime"])) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    if (db != null)
                    {
                        db = db.Where(m => m.AddTime >= stime);
                    }
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if ((!string.IsNullOrEmpty(Request.Params["etime"])) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // A date-only end value parses to midnight, which would drop that whole day.
                    // One day minus one tick is added, so an order added at any time on that day
                    // still passes the filter.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    if (db != null)
                    {
                        db = db.Where(m => m.AddTime <= etime);
                    }
                    ViewBag.etime = Request.Params["etime"];
                }
                int dbRecords = 0;
                if (db != null)
                {
                    // The count runs on the fully filtered query, giving the total that pageNav
                    // needs to work out the page links.
                    dbRecords = db.Count();
                }
                var list = db.ToPagedList(page, currentPage);//分页
                string rawUrl = Request.RawUrl;//获取分页url地址
                // If the URL has no page parameter, page=1 is appended, using & when a query
                // string already exists, so the URL given to pageNav always carries one.
                if (Request.QueryString["page"] == null)
                {
                    if (rawUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        rawUrl += "&page=1";
                    }
                    else
                    {
                        rawUrl += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, currentPage, dbRecords, rawUrl);
                #endregion
                ViewBag.count = dbRecords;
                // ToList runs the paged query now, while the context is still open.
                ViewBag.list = list.ToList();
                return View();
            }
        }
    }
}
