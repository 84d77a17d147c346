/*
 * Serves an admin page that lists x_printmoney records, highest Id first, ten per page. It filters
 * them by shop, by Flag and by an AddTime range taken from request parameters. After the admin and
 * permission checks, one query is built by stacking Where clauses. That query is counted for the
 * pager and then cut to the requested page. Each filter value is echoed into ViewBag for the view,
 * along with the print shops whose Flag is 1.
 */
#region Using

using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.WebPages;
using LiYinPrint;
using SharePint.Code;
using PagedList;
using SharePint.Context;
using SharePint.Code.PublicCommand;

using System.Net.Http;
using System.Web.Configuration;
using PagedList;
using System.Linq.Expressions;
using Senparc.Weixin.MP.Helpers;
using System.Security.Cryptography;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;

using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using System.Web.Configuration;

#endregion Using

namespace SharePint.Areas.Manager.Controllers {
    public partial class OrderController : Controller
    {
        public ActionResult PrintShopRealTimeArrival()
        {
            using (SPContext dbContext = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                ViewBag.adminmodel = adminmodel;
                // The permission lookup takes the admin model returned by ValidataAdmin, so that
                // call has to run first.
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.permissionmodel = permissionmodel;

                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().Where(c => c.pt_id == permissionmodel.p_ptid).FirstOrDefault();
                int pageSize = 10;
                int page = 1;
                // A missing or non-numeric page makes int.Parse throw, and that falls back to page
                // 1. A zero or negative value such as -3 also becomes 1.
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }

                IQueryable<x_printmoney> queryList = dbContext.x_printmoney.OrderByDescending(m => m.Id);
                // When shopid is absent, not an integer or not positive, the query stays
                // unfiltered and ViewBag.shopid keeps 1000.
                ViewBag.shopid = 1000;
                if (!string.IsNullOrEmpty(Request.Params["shopid"]) && Request.Params["shopid"].Is<int>() && int.Parse(Request.Params["shopid"]) > 0)
                {
                    int shopid = int.Parse(Request.Params["shopid"]);
                    queryList = queryList.Where(m => m.PrintShopId == shopid);
                    ViewBag.shopid = shopid;
                }

                ViewBag.fromid = 1000;
                // Here 1000 is the value that skips filtering, so any other integer fromid,
                // including 0 or a negative number, filters on Flag.
                if (!string.IsNullOrEmpty(Request.Params["fromid"]) &&  Request.Params["fromid"].Is<int>() && int.Parse(Request.Params["fromid"]) != 1000)
                {
                    int fromid = int.Parse(Request.Params["fromid"]);
                    queryList = queryList.Where(m => m.Flag == fromid);
                    ViewBag.fromid = fromid;
                }

                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    queryList = queryList.Where(m => m.AddTime >= stime);
                    ViewBag.stime = Request.Params["stime"];
                }

                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // A bare date has a zero time of day, so it moves forward one day and back one
                    // tick, which is 23:59:59.9999999 of that date.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    // The end time is inclusive, and a date with no time covers that whole day.
                    queryList = queryList.Where(m => m.AddTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }

                int totalItemCount = 0;
                // The count runs on the filtered query before paging, so the pager gets the full
                // number of matches and not just the size of one page.
                totalItemCount = queryList.Count();

                //Set up paged data
                IPagedList<x_printmoney> pagingList = queryList.ToPagedList(page, pageSize);
                string url = Request.RawUrl;
                // This makes sure the URL given to pageNav always carries a page parameter. It is
                // appended with "&" when a query string already exists and with "?" otherwise.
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
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, totalItemCount, url);

                ViewBag.count = totalItemCount;
                // The page is materialized here because dbContext is disposed when the using block
                // ends, which is before the view renders.
                ViewBag.list = pagingList.ToList();

                ViewBag.shops = dbContext.x_printshop.Where(m => m.Flag == 1).OrderBy(m => m.Id).ToList();

                return View();
            }
        }

    }
}
