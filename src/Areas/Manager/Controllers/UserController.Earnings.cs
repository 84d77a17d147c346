/*
 * Shows the manager area's list of user profit records, newest first and ten per page. The action
 * first runs the admin login and permission checks and puts the admin and permission models into
 * ViewBag. It then narrows one query by the optional userid, keyword, stime and etime parameters,
 * echoing each value back through ViewBag. The filtered query is counted, paged and passed with
 * the request URL to PageCommand, which builds the pager HTML. One SPContext serves the whole
 * request and is disposed when the action returns.
 */
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class UserController : Controller
    {
//----------------------------------------------------------------------------------------------用户返利记录管理
        public ActionResult UserProfitList()
        {
            using (SPContext db = new SPContext())
            {


                #region 管理员权限验证
                PubVar.AdminViewLogin(Request);
                admininfo logininfo = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, logininfo);
                ViewBag.adminmodel = logininfo;
                ViewBag.permissionmodel = permissionmodel;
                // Picks the permission type whose id matches the permission model from the cached
                // list, or null when none matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                #endregion
                #region 分页

                int pageSize = 10;
                int pageNum = 1;
                try
                {
                    // A missing or non-numeric page makes int.Parse throw, so the catch falls back
                    // to 1; "page=-3" is also reset to 1.
                    pageNum = int.Parse(Request.QueryString["page"]);
                    if (pageNum <= 0)
                        pageNum = 1;
                }
                catch { pageNum = 1; }
                // The descending AddTime order is set before any filter, so every later Where
                // keeps it and pages come out in a stable order.
                IQueryable<web_userprofit> users = db.web_userprofit.OrderByDescending(m => m.AddTime);

                #endregion

                #region 条件过滤



                ViewBag.userid = 0;
                // Is<int> rejects text that isn't a whole number, and zero or negative ids leave
                // the list unfiltered with ViewBag.userid at 0.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    var userid = int.Parse(Request.Params["userid"]);
                    users = users.Where(m => m.UerId == userid);
                    ViewBag.userid = userid;
                }

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    // The keyword is first turned into a set of user ids. When no user matches,
                    // the list is empty and count stays 0.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                        users = users.Where(m => userids.Contains(m.UerId));
                    else users = users.Where(m => false);

                    ViewBag.keyword = keyword;
                }
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) &&Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    if (users != null)
                        users = users.Where(m => m.AddTime >= stime);
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    // A date given without a time covers that whole day.
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A bare date is moved to the last tick of that same day: one day forward,
                    // then back one tick.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    if (users != null)
                        users = users.Where(m => m.AddTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }

                int count = 0;
                if (users != null)
                {
                    // The total is counted on the fully filtered query, apart from the page fetch,
                    // so the pager knows how many records match.
                    count = users.Count();
                }
                //分页
                IPagedList<web_userprofit> pagelist = users.ToPagedList(pageNum, pageSize);

                string url = Request.RawUrl;

                // When no page parameter is present, one is appended to the URL given to pageNav:
                // "&page=1" after an existing query string, "?page=1" otherwise.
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


                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageNum, pageSize, count, url);
                ViewBag.count = count;
                // Only the current page's rows reach the view, as a list.
                ViewBag.list = pagelist.ToList();
                #endregion
                return View();
            }
        }



//----------------------------------------------------------------------------------------------用户返利记录管理
    }
}
