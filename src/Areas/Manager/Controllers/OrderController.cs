/*
 * Builds an admin page listing orders of type 0, newest first, paged ten per page. The admin and
 * permission models are resolved from the request before the query is built. Optional user, flag,
 * keyword and date-range parameters then narrow the query one after another. A null query means
 * the keyword matched no users, and later steps then skip their filters and show an empty page.
 * The count, the current page of rows, the pager HTML and the echoed filter values all go to the
 * view through ViewBag.
 */
using Newtonsoft.Json;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class OrderController : Controller
    {
        public ActionResult WordList()
        {
            using (SPContext context = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo model;
                model = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo model2;
                model2 = ToolCommand.CreateInstance().ValidataRoot(Request, model);
                ViewBag.adminmodel = model;
                ViewBag.permissionmodel = model2;
                // FirstOrDefault yields null when no permission type matches the permission's
                // p_ptid, so the view receives null in that case.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == model2.p_ptid);
                int num = 10;
                int i;
                try
                {
                    // A missing or non-numeric page makes int.Parse throw, and the catch falls
                    // back to page 1; zero or negative values are also forced to 1.
                    i = int.Parse(Request.QueryString["page"]);
                    if (i <= 0)
                    {
                        i = 1;
                    }
                }
                catch
                {
                    i = 1;
                }

                // The descending Id order must be set before paging, because ToPagedList skips and
                // takes rows in this order; for example, page 3 skips 20 rows and takes 10.
                IQueryable<web_userwxorder> queryable =
                    context.web_userwxorder.Where(m => m.OrderType == 0).OrderByDescending(m => m.Id);
                //开始收集查询条件
                ViewBag.userid = 0;
                if (!string.IsNullOrEmpty(Request.Params["userid"])
                    && Request.Params["userid"].Is<int>()
                    && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    queryable = queryable.Where(m => m.UerId == userid);
                    ViewBag.userid = userid;
                }

                // 1000 is the value that turns the OrderFlag filter off, so it is also the default
                // echoed back to the view.
                ViewBag.isrelation = 1000;

                if (!string.IsNullOrEmpty(Request.Params["isrelation"])
                    && Request.Params["isrelation"].Is<int>()
                    && int.Parse(Request.Params["isrelation"]) != 1000)
                {
                    int isrelation = int.Parse(Request.Params["isrelation"]);
                    queryable = queryable.Where(m => m.OrderFlag == isrelation);
                    ViewBag.isrelation = isrelation;
                }

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    List<int> userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        queryable = queryable.Where(m => userids.Contains(m.UerId));
                    }
                    else
                    {
                        // Setting the query to null marks "no matching users" so the page shows
                        // nothing instead of dropping the keyword filter and showing every order.
                        queryable = null;
                    }
                    ViewBag.keyword = keyword;
                }

                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"])
                    && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    if (queryable != null)
                    {
                        queryable = queryable.Where(m => m.AddTime >= stime);
                    }
                    ViewBag.stime = Request.Params["stime"];
                }

                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"])
                    && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // An end date with no time part is moved to the last tick of that day, so
                    // orders placed at any time on that day are included.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    if (queryable != null)
                    {
                        queryable = queryable.Where(m => m.AddTime <= etime);
                    }
                    ViewBag.etime = Request.Params["etime"];
                }

                int result = 0;
                if (queryable != null)
                {
                    result = queryable.Count();
                }
                // An empty in-memory list is paged when the query is null, so the view always
                // receives a paged list.
                IPagedList<web_userwxorder> source = queryable != null
                    ? queryable.ToPagedList(i, num)
                    : new List<web_userwxorder>().ToPagedList(i, num);
                string value = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    // Adds page=1 when the URL has no page parameter, choosing "?" or "&" by
                    // whether a query string already exists.
                    value += ((value.IndexOf("?", StringComparison.Ordinal) <= 0) ? "?page=1" : "&page=1");
                }
                // pageNav builds the pager HTML from the current page, page size, total count and
                // this URL.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(i, num, result, value);
                ViewBag.count = result;
                ViewBag.list = source.ToList();

                return View();
            }
        }
    }
}
