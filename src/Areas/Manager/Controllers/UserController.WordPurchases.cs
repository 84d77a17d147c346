/*
 * Lists word-purchase records for the manager area, newest first by BugTime, narrowed by optional
 * request parameters and shown ten per page. The admin login and permission are resolved first and
 * stored in ViewBag with the matching permission type. One IQueryable is then narrowed step by
 * step, so all given filters combine with AND and run as one query. Each accepted filter value is
 * echoed back into ViewBag so the view can refill its form, while invalid values are ignored
 * rather than rejected.
 */
using Newtonsoft.Json.Linq;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Linq;
using System.Transactions;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.WebPages;


namespace SharePint.Areas.Manager.Controllers
{
    //用户管理、字数管理模块
    public partial class UserController : Controller
    {
        public ActionResult UserWordBuyList()
        {


            // All queries on this context must run inside this block, which is why the page is
            // turned into a list before the view is returned.
            using (SPContext webdata = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                // The permission model found here supplies p_ptid, which selects the permission
                // type from the cache.
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

               
                int pagecount = 10;
                int page = 1;
                // A missing, non-numeric or non-positive page falls back to 1: "0", "-3" and "abc"
                // all give page 1.
                try { page = int.Parse(Request.QueryString["page"]); if (page <= 0) { page = 1; } }
                catch { page = 1; }


               
                // 0 tells the view that no user filter is applied.
                ViewBag.userid = 0;
               

                IQueryable<web_userwordbuy> list = webdata.web_userwordbuy.OrderByDescending(m => m.BugTime);



                if (!string.IsNullOrEmpty(Request.Params["userid"]))
                {
                    // Only a positive integer filters by user; "0", "-5" or "x" leave all users
                    // listed and userid at 0.
                    if (Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                    {
                        int userid = int.Parse(Request.Params["userid"]);
                        list = list.Where(m => m.UerId == userid);
                        ViewBag.userid = userid;
                    }
                }



                // 1000 is the value for "no type filter": a type of 1000 or a non-integer leaves
                // the list unfiltered.
                ViewBag.type = 1000;
                if (!string.IsNullOrEmpty(Request.Params["type"]))
                {
                    if (Request.Params["type"].Is<int>())
                    {
                        if (int.Parse(Request.Params["type"]) != 1000)
                        {
                            int type = int.Parse(Request.Params["type"]);
                            list = list.Where(m => m.BuyType == type);
                            ViewBag.type = type;
                        }
                    }
                }


                // Flag follows the same rule as type, with 1000 meaning no flag filter.
                ViewBag.flag = 1000;
                if (!string.IsNullOrEmpty(Request.Params["flag"]))
                {
                    if (Request.Params["flag"].Is<int>())
                    {
                        if (int.Parse(Request.Params["flag"]) != 1000)
                        {
                            int flag = int.Parse(Request.Params["flag"]);
                            list = list.Where(m => m.Flag == flag);
                            ViewBag.flag = flag;
                        }
                    }
                }


                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // The keyword is turned into user ids, and records are matched by id rather
                    // than by text.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        list = list.Where(m => userids.Contains(m.UerId));
                    }
                    else
                    {
                        // When no user matches, the result is made empty instead of dropping the
                        // filter, so a search with no matches shows no rows.
                        list = list.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }


                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]))
                {
                    if (Request.Params["stime"].Is<DateTime>())
                    {
                        DateTime stime = DateTime.Parse(Request.Params["stime"]);
                        // The date range applies to PayTime, not to BugTime, which sets the order;
                        // the start bound is inclusive.
                        list = list.Where(m => m.PayTime >= stime);
                        ViewBag.stime = Request.Params["stime"];
                    }
                }

                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]))
                {
                    if (Request.Params["etime"].Is<DateTime>())
                    {
                        DateTime etime = DateTime.Parse(Request.Params["etime"]);
                        // Midnight becomes 23:59:59.9999999 of the same day; a value with a time
                        // of day is kept as given.
                        if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                        // The end bound is inclusive, and a date with no time covers that whole
                        // day.
                        list = list.Where(m => m.PayTime <= etime);
                        ViewBag.etime = Request.Params["etime"];
                    }
                }

                int count = 0;
                if (list != null)
                {
                    // The total is counted over the whole filtered query, before paging.
                    count = list.Count();
                }
                var comments = list.ToPagedList(page, pagecount);
                var url = Request.RawUrl;
                // This makes sure the URL given to pageNav always carries a page parameter:
                // "...List" becomes "...List?page=1", and "...List?type=2" becomes
                // "...List?type=2&page=1".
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

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pagecount, count, url);
                ViewBag.count = count;
                ViewBag.list = comments.ToList();
                return View();

            }

        }



    }
}
