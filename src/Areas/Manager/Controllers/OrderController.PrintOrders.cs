/*
 * Serves two admin pages for paid print orders: a filtered, paged list and a single order with its
 * detail rows. PrintOrder checks the admin login and puts the admin, permission and
 * permission-type records in ViewBag. It then narrows one deferred query by optional request
 * parameters, echoing each accepted value back so the view can redisplay the filters. The query is
 * run twice, once for the total count behind the page navigation and once for the requested page
 * of ten. Each action opens its own SPContext, which is disposed when the action returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class OrderController : Controller
    {
        /// <summary>
        /// 打印订单列表
        /// </summary>
        /// <returns></returns>
        public ActionResult PrintOrder()
        {
            using (SPContext db = new SPContext())
            {

                PubVar.AdminViewLogin(HttpContext.Request);
                //查询登录管理员信息
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel; //登录信息
                ViewBag.permissionmodel = permissionmodel; //权限信息
                // FirstOrDefault leaves this null when no cached permission type matches the
                // permission's p_ptid.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid); //权限名称
                //定义每页条数
                int pageSize = 10;
                //开始查询
                int page = 1;
                // A missing or non-numeric page throws inside int.Parse and falls to 1; zero or
                // negative values are also forced to 1, so "?page=-3" and "?page=abc" both show
                // page 1.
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

                // The filters below each add a Where to this query, so they combine with AND and
                // nothing reaches the database until the count or the paging runs.
                IQueryable<web_userprintorder> model = db.web_userprintorder.Where(m => m.PayFlag == 1).OrderByDescending(m => m.Id);
                #region 搜索条件
                //初始
                ViewBag.userid = 0;
                // Only a positive integer filters by user; anything else leaves ViewBag.userid at
                // 0, which means no user filter.
                if (!String.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    model = model.Where(m => m.UerId == userid);
                    ViewBag.userid = userid;
                }

                //下单渠道 1000全部
                ViewBag.isrelation = 1000;
                // 1000 is the "all channels" value, so any other integer filters on PorP equal to
                // it.
                if (!String.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>() && int.Parse(Request.Params["isrelation"]) != 1000)
                {
                    int isrelation = int.Parse(Request.Params["isrelation"]);
                    model = model.Where(m => m.PorP == isrelation);
                    ViewBag.isrelation = isrelation;
                }

                //打印设置
                ViewBag.printset = 1000;
                // The same 1000 "all" value applies to PrintSetting.
                if (!String.IsNullOrEmpty(Request.Params["printset"]) && Request.Params["printset"].Is<int>() && int.Parse(Request.Params["printset"]) != 1000)
                {
                    int printset = int.Parse(Request.Params["printset"]);
                    model = model.Where(m => m.PrintSetting == printset);
                    ViewBag.printset = printset;
                }

                //搜索
                ViewBag.keyword = "";
                if (!String.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];

                    // The keyword is matched through the user ids that PubVar.GetUserIds returns,
                    // not against order fields directly.
                    List<int> userids = PubVar.GetUserIds(@keyword);
                    if (userids != null && userids.Any())
                    {
                        model = model.Where(m => userids.Contains(m.UerId));
                    }
                    else
                    {
                        // When no user matches the keyword, the list is made empty rather than
                        // ignoring the keyword.
                        model = model.Where(m => false);
                    }


                    ViewBag.keyword = keyword;
                }

                //下单时间
                ViewBag.stime = "";
                if (!String.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);

                    if (model != null)
                    {
                        model = model.Where(m => m.AddTime >= stime);
                    }
                   
                    // The raw parameter text is echoed back, not the parsed DateTime.
                    ViewBag.stime = Request.Params["stime"];
                }
               
                ViewBag.etime = "";
                if (!String.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime= DateTime.Parse(Request.Params["etime"]);
                    // A date-only value parses to midnight and becomes 23:59:59.9999999 of that
                    // day; an explicit 00:00 time is widened the same way, while a time such as
                    // 18:30 is kept as given.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);

                    if (model != null)
                    {
                        // The end time is inclusive, and a date with no time part covers that whole
                        // day.
                        model = model.Where(m => m.AddTime <= etime);
                    }

                    ViewBag.etime = Request.Params["etime"];
                }
                #endregion
                // The count covers every filtered row across all pages and feeds the page
                // navigation.
                int count = 0;
                if (model != null)
                {
                    count = model.Count();
                }
                // With ten per page, page 3 skips 20 rows and holds rows 21 to 30 of the
                // newest-first order.
                IPagedList<web_userprintorder> list = model.ToPagedList(page, pageSize);
                //设置当前连接
                string oriUrl = Request.RawUrl;
                // When the URL has no page parameter, page=1 is appended, using "&" if a query
                // string already exists and "?" otherwise.
                if (Request.QueryString["page"] == null)
                {
                    //表示是第一次加载
                    if (oriUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        oriUrl += "&page=1";
                    }
                    else
                    {
                        oriUrl += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, count, @oriUrl);
                ViewBag.count = count;
                ViewBag.list = list.ToList();
                return View();
            }
        }

        /// <summary>
        /// 打印订单订单详情
        /// </summary>
        /// <returns></returns>
        public ActionResult PrintOrderDetails(int? id)
        {
            using (SPContext db = new SPContext())
            {
                // A null id compares as false here, so a missing id redirects just as zero or a
                // negative id does.
                if (id > 0)
                {
                    PubVar.AdminViewLogin(HttpContext.Request);


                    // This is null when no order has this id; the detail rows are still loaded by
                    // the same id and passed through ViewBag.list.
                    web_userprintorder model = db.web_userprintorder.FirstOrDefault(m => m.Id == id);

                    ViewBag.list = db.web__userprintorderdetial.Where(m => m.OrderId == id).ToList();


                    return View(model);
                }
                return Redirect("/Manager/Admin/Error");

            }
        }
    }
}
