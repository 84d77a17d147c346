/*
 * Serves the admin page that lists user withdrawal records, newest first, ten to a page. It checks
 * the admin's login and permissions, then narrows one deferred query by the optional userid, type,
 * keyword, stime and etime parameters. It counts the filtered rows, takes the requested page, and
 * builds pager HTML from the current URL. Each filter value is echoed into ViewBag so the view can
 * refill the search form.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;
using OAuthAccessTokenResult = Senparc.Weixin.MP.AdvancedAPIs.OAuth.OAuthAccessTokenResult;
using System.Data.Entity.Infrastructure;
using App.Utils;
using System.Net.Http;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.AdvancedAPIs.User;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using System.Web.WebPages;
using  PagedList;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class UserController : Controller
    {
        #region 用户提现
        public ActionResult UserWithdrawList()
        {
            using (SPContext db = new SPContext())
            {
                // The admin and permission lookups come before any data is read; the permission
                // type is then matched by the permission's p_ptid for the view.
                PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
               
                int maxrecord = 10;
                //读取当前页码。
                int page = 1;
                try
                {
                    // A missing or non-numeric page makes int.Parse throw, and the catch falls
                    // back to 1; zero or negative values also become 1, so page=abc or page=-3
                    // both show the first page.
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) { page = 1; }
                }
                catch { page = 1; }

                // The query stays deferred, so each Where below composes onto it and the filtering
                // runs in the database when it is counted and paged.
                IQueryable<web_userwithdraw> userWithdrawpeplist = db.web_userwithdraw.OrderByDescending(m => m.AddTime);
                ViewBag.userid = 0;
                // Only a positive integer filters by user; anything else leaves ViewBag.userid at
                // 0 and shows all users.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() &&
                        int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);

                    userWithdrawpeplist = userWithdrawpeplist.Where(m => m.UerId == userid);
                    ViewBag.userid = userid;

                }
                // 1000 means no status filter; any other integer must match Flag exactly, so
                // type=2 keeps only rows whose Flag is 2.
                ViewBag.type = 1000;
                if (!string.IsNullOrEmpty(Request.Params["type"]) && Request.Params["type"].Is<int>() &&
                        int.Parse(Request.Params["type"]) != 1000)
                {
                    int type2 = int.Parse(Request.Params["type"]);
                    userWithdrawpeplist = userWithdrawpeplist.Where(m => m.Flag == type2);
                    ViewBag.type = type2;
                }

                //搜索结果
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // The keyword is resolved to matching user ids first, and the withdrawals are
                    // then filtered by those ids.
                    var userids = PubVar.GetUserIds(keyword);

                    if (userids != null && userids.Any())
                    {
                        userWithdrawpeplist = userWithdrawpeplist.Where(m => userids.Contains(m.UerId));

                    }
                    else
                    {
                        // A keyword that matched no users leaves the list empty and count 0.
                        userWithdrawpeplist = userWithdrawpeplist.Where(m => false);
                    }

                    ViewBag.keyword = keyword;

                }
                //开始时间
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    if (userWithdrawpeplist != null)
                    {
                        userWithdrawpeplist = userWithdrawpeplist.Where(m => m.AddTime >= stime);
                    }
                    // The raw string is echoed rather than the parsed value, so the form shows
                    // exactly what was typed.
                    ViewBag.stime = Request.Params["stime"];
                }

                //结束时间
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // An explicit midnight time cannot be told apart from a bare date, so it is
                    // also pushed to the last tick of that day.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    if (userWithdrawpeplist != null)
                    {
                        // The end bound is inclusive; a date given without a time covers that whole
                        // day.
                        userWithdrawpeplist = userWithdrawpeplist.Where(m => m.AddTime <= etime);
                    }
                    ViewBag.etime = Request.Params["etime"];
                }

                //统计
                int count = 0;
                if (userWithdrawpeplist != null)
                {
                    // The count runs on the same filtered query as the page, so the pager total
                    // matches the filters.
                    count = userWithdrawpeplist.Count();
                }
                //根据page进行分页数据
                var list = userWithdrawpeplist.ToPagedList(page, maxrecord);


                //传递url
                string url = Request.RawUrl;
                // Makes the URL passed to pageNav always carry a page parameter: a query string
                // gets &page=1 appended, otherwise ?page=1 is added.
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
                
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, maxrecord, count, url);
                ViewBag.count = count;
                // Materialises only the current page's rows for the view.
                ViewBag.list = list.ToList();
                
                return View();
            }
        }
        #endregion
    }
}
