/*
 * Serves two admin pages for orders: a filtered, paged order list and one order's details with its
 * line items. OrderList starts from all orders sorted newest first and narrows the query with the
 * optional userid, ispay, keyword, stime and etime request values. It then counts the matches,
 * takes one page of them, and builds pager HTML from the raw URL. Each filter value is echoed into
 * ViewBag so the view can refill its form. Both actions call PubVar.AdminViewLogin before reading
 * data and dispose their SPContext at the end of the using block.
 */
using SharePint.Code;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PagedList;
using SharePint.Code.PublicCommand;

using System.Data.Entity;
using EntityFramework.Extensions;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class ServerController : Controller
    {
        public ActionResult OrderList()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(this.HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(this.HttpContext.Request);
                // ValidataRoot takes the admin model from the line above, so these two calls must
                // stay in this order.
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(this.HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // FirstOrDefault gives null when no cached permission type has the permission
                // model's p_ptid.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);


                int pageSize = 10;//每页显示条数
                int pageIndex = 1; //当前页数 
                try
                {
                    // int.Parse throws when page is missing or not numeric, and the catch below
                    // then falls back to page 1; a value like -3 is clamped to 1 here.
                    pageIndex = int.Parse(Request.QueryString["page"]); //如果能捕获到当前页数，就赋值给pageIndex
                    if (pageIndex <= 0)
                    {
                        pageIndex = 1; //小于等于0都为第1页
                    }
                }
                catch
                {
                    pageIndex = 1; //不能解析页数，就为null，跳转后，下面的方法会默认为第1页
                }




                //设定subject为从conn取出的所有符合条件的对象
                //IQueryable言query
                IQueryable<s_order> _queryable = db.s_order.OrderByDescending(m => m.id);
                //1.按方法中传进来的参数标题过滤
                ViewBag.userid = 0;
                // Only a positive integer filters by user; 0, a negative number or text leaves all
                // users in the list.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    _queryable = _queryable.Where(m => m.userId == userid);
                    ViewBag.userid = userid;
                }
                //1.按方法中传进来的参数标题过滤
                ViewBag.ispay = 1000;
                // 1000 means no payment filter, matching the ViewBag default; any other integer,
                // including 0, filters on payState.
                if (!string.IsNullOrEmpty(Request.Params["ispay"]) && Request.Params["ispay"].Is<int>() && int.Parse(Request.Params["ispay"]) != 1000)
                {
                    int ispay = int.Parse(Request.Params["ispay"]);
                    _queryable = _queryable.Where(m => m.payState == ispay);
                    ViewBag.ispay = ispay;
                }
                //3.最基本的查询参数
                //3.1关键词
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];

                    // The keyword is resolved to user ids first, and orders are then matched by
                    // those ids.
                    List<int> userids = Code.PubVar.GetUserIds(keyword);
                    if (userids!=null&& userids.Any())
                    {
                        _queryable = _queryable.Where(m => userids.Contains(m.userId));
                    }
                    else
                    {
                        // When no user matches the keyword, the list is forced to be empty rather
                        // than ignoring the keyword.
                        _queryable = _queryable.Where(m => false);
                    }
                    

                    ViewBag.keyword = keyword;
                }
                //3.2开始时间
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    if (_queryable != null)
                    {
                        _queryable = _queryable.Where(m => m.time >= stime);
                    }
                    ViewBag.stime = Request.Params["stime"];
                }
                //3.3结束时间
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // An end date with no time part becomes the last tick of that day, so midnight
                    // on a day becomes 23:59:59.9999999 of the same day and the whole day is
                    // included; a value with a time is used as it is.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    if (_queryable != null)
                    {
                        _queryable = _queryable.Where(m => m.time <= etime);
                    }
                    ViewBag.etime = Request.Params["etime"];
                }
                //4.计算总条数
                int count = 0;
                if (_queryable != null)
                {
                    // The total is counted before paging, because the pager needs the count of all
                    // matching rows, not just one page.
                    count = _queryable.Count();
                }
                //5.分页方法
                IPagedList<s_order> query = _queryable.ToPagedList(pageIndex, pageSize);
                //5.2. 执行发页方法
                string canshu = Request.RawUrl;
                // When the URL has no page value, page=1 is added, joined with & if a query string
                // already exists and with ? if not, so pageNav always gets a URL with a page
                // value.
                if (Request.QueryString["page"] == null)
                {
                    if (canshu.IndexOf("?", StringComparison.Ordinal) > 0)
                        canshu += "&page=1";
                    else
                        canshu += "?page=1";
                }
                ViewBag.pagefenyeInnerHtml = Code.PublicCommand.PageCommand.CreateInstance().pageNav(pageIndex, pageSize, count, canshu);
                //6.记录总数
                ViewBag.count = count;
                //7.最终取得
                ViewBag.list = query.ToList();
                // The view reads only ViewBag values, and all of them were loaded inside the using
                // block.
                return View();
            }
        }
        /// <summary>
        /// Loads the order with this id and its s_orderinfo rows whose orderId matches.
        /// </summary>
        public ActionResult OrderDetails(int id)
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(this.HttpContext.Request);
                var model = db.s_order.FirstOrDefault(c => c.id == id);
                if (model == null)
                {
                    // An unknown order id sends the browser to the admin error page.
                    Response.Redirect("/Manager/Admin/Error");
                }
                ViewBag.list = db.s_orderinfo.Where(m => m.orderId == id).ToList();
                return View(model);
            }
        }
    }
}
