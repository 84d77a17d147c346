/*
 * Builds the admin page that lists user coupons, with filters and paging. After checking the admin
 * login and loading permission data into ViewBag, it starts from coupons whose GroupId and
 * PrivilegeId are both 0, newest GetTime first. It then narrows that query with optional user id,
 * relation, used-state, keyword and time-range parameters. Each chosen filter value is echoed into
 * ViewBag so the view can refill its form. The filtered query is counted, one page is taken, and a
 * pager is built from the current URL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SharePint.Code.PublicCommand;
using SharePint.Code;
using SharePint.Context;
using System.Net.Http;
using System.Web.WebPages;
using PagedList;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CouponController : Controller
    {
        #region 用户优惠券管理
        public ActionResult UserCouponList()
        {
            // Every query built below has to run before this block ends, because the context is
            // disposed when it does.
            using (SPContext db = new SPContext())
            {
                // The login check runs first; the admin model found next is needed for the
                // permission lookup, and the permission model is needed for the permission type
                // lookup.
                PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // FirstOrDefault leaves null in ViewBag when no cached permission type has a
                // matching pt_id.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                int pageSize = 10;
                int pageIndex = 1;
                try
                {
                    // A missing or non-numeric page value makes int.Parse throw, and the catch
                    // falls back to page 1, as zero or negative values do.
                    pageIndex = int.Parse(Request.QueryString["page"]);
                    if (pageIndex <= 0)
                    {
                        pageIndex = 1;
                    }
                }
                catch (Exception)
                {
                    pageIndex = 1;
                }
                IQueryable<web_usercoupon> usercoupon = db.web_usercoupon.Where(m => m.GroupId == 0 && m.PrivilegeId == 0).OrderByDescending(m => m.GetTime);
                ViewBag.userid = 0;
                // The checks short-circuit, so int.Parse only runs on a value that Is<int>
                // accepts; a user id of 0 or below applies no filter.
                if(!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"])>0)
                {
                    int userid =int.Parse(Request.Params["userid"]);
                    usercoupon = usercoupon.Where(m => m.UerId == userid);
                    ViewBag.userid = userid;
                }
                // 1000 stands for "all" here: it is the default echoed to the view, and a request
                // carrying 1000 applies no IsRelation filter, the same as an absent value.
                ViewBag.isrelation = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>() && int.Parse(Request.Params["isrelation"]) != 1000)
                {
                    int isrelation = int.Parse(Request.Params["isrelation"]);
                    usercoupon = usercoupon.Where(m => m.IsRelation == isrelation);
                    ViewBag.isrelation = isrelation;
                }
                ViewBag.isused = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isused"]) && Request.Params["isused"].Is<int>() && int.Parse(Request.Params["isused"]) != 1000)
                {
                    int isused = int.Parse(Request.Params["isused"]);
                    usercoupon = usercoupon.Where(m => m.IsUsed == isused);
                    ViewBag.isused = isused;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // A null list and an empty list are treated alike, as a keyword that matched
                    // nobody.
                    List<int> userids = PubVar.GetUserIds(keyword);
                    if(userids!=null&& userids.Any())
                    {
                        // Entity Framework turns Contains on this list into an IN test on UerId.
                        usercoupon = usercoupon.Where(m => userids.Contains(m.UerId));
                    }
                    else
                    {
                        // A keyword that matches no user leaves an empty list and a count of 0.
                        usercoupon = usercoupon.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    if (usercoupon != null)
                    {
                        usercoupon = usercoupon.Where(m => m.GetTime >= stime);
                    }
                    // The raw text is echoed rather than the parsed DateTime, so the form shows
                    // exactly what was typed.
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // Only a midnight time is widened; a value with a time such as 18:30 is kept
                    // as given.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    if (usercoupon != null)
                    {
                        // The end time is inclusive, and a date-only value such as 2020-01-31
                        // covers that whole day.
                        usercoupon = usercoupon.Where(m => m.GetTime <= etime);
                    }
                    ViewBag.etime = Request.Params["etime"];
                }
                int totalCount = 0;
                if (usercoupon != null)
                {
                    // The count covers the whole filtered set, while the page below holds at most
                    // pageSize rows.
                    totalCount = usercoupon.Count();
                }
                var pageList = usercoupon.ToPagedList(pageIndex, pageSize);
                string pageUrl = Request.RawUrl;
                // When the URL has no page parameter, one is appended: "&page=1" after an existing
                // query string, otherwise "?page=1". This way the URL given to pageNav always
                // carries a page parameter.
                if (Request.QueryString["page"] == null)
                {
                    if (pageUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        pageUrl += "&page=1";
                    }
                    else
                    {
                        pageUrl += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, totalCount, pageUrl);
                ViewBag.count = totalCount;
                ViewBag.list = pageList.ToList();
                return View();
            }
        }
        #endregion
    }
}
