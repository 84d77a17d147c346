/*
 * Admin pages and JSON endpoints for listing, adding, renaming, deleting and reporting on app
 * entrance records. Each request opens its own SPContext, checks admin login first, and then reads
 * or changes z_appentrance rows. Page actions render views through ViewBag or a model. Mutating
 * actions write a jsonback through json.write, while the two report actions return a JsonResult.
 * The reports add up paid y_order money and paid web_userwxorder balances that point at one
 * entrance through Entranceid, over fixed trailing windows or over a caller-supplied range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using PagedList;
using System.Dynamic;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public class EntranceController : Controller
    {
        /// <summary>
        /// Shows one page of entrance records for the list view, along with the admin, permission
        /// and permission-type models that the layout reads from ViewBag.
        /// </summary>
        public ActionResult EntranceAppList()
        {
            using (SPContext content = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                // The permission model comes from the admin model validated just above, so these
                // two calls must stay in this order.
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pageSize = 15;
                int pageNumber = 1;
                try
                {
                    // int.Parse throws on a missing or non-numeric page, and the catch turns that
                    // into page 1. Zero and negative values are clamped to 1 as well, so
                    // "page=abc" and "page=-3" both show the first page.
                    pageNumber = int.Parse(Request.QueryString["page"]);
                    if (pageNumber <= 0)
                    {
                        pageNumber = 1;
                    }
                }
                catch
                {
                    pageNumber = 1;
                }
                // Ordering by Id gives paging a stable order. The total count is taken over the
                // same query, so the navigation matches the pages.
                var ds = from m in content.z_appentrance
                         orderby m.Id
                         select m;
                int count = ds.Count();
                var pageList = ds.ToPagedList(pageNumber, pageSize);
                //生成分页导航
                string urlFormat = Request.RawUrl;
                // When the query string has no page parameter yet, one is appended so the URL
                // handed to pageNav always carries it. For example, a bare list URL gains
                // "?page=1", and a URL that already has a query gains "&page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (urlFormat.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        urlFormat += "&page=1";
                    }
                    else
                    {
                        urlFormat += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageNumber, pageSize, count, urlFormat);
                ViewBag.count = count;
                ViewBag.list = pageList.ToList();
                return View();
            }
        }

        #region 删除操作
        /// <summary>
        /// 删除操作
        /// </summary>
        public void EntranceAppDel()
        {
            using (SPContext content = new SPContext())
            {
                try
                {
                    if (PubVar.AdminActionLogin(Request) == false)
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    string ids = Request.Params["ids"];
                    //判断是否多选
                    int[] delids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    // An empty result from StrsToInts stops the request before any query runs.
                    if (delids.Length == 0)
                    {
                        json.write(new jsonback(false, "编号错误"));
                        return;
                    }
                    foreach (int cuid in delids)
                    {
                        // Ids with no matching row are skipped silently, so a mixed list still
                        // deletes the rows that do exist.
                        z_appentrance delmodel = content.z_appentrance.FirstOrDefault(c => c.Id == cuid);
                        if (delmodel != null)
                        {
                            content.z_appentrance.Remove(delmodel);
                        }
                    }
                    // SaveChanges returns the number of affected rows. If none of the ids matched,
                    // nothing was removed and the failure message is written.
                    if (content.SaveChanges() > 0)
                    {
                        json.write(new jsonback(true, "删除成功"));
                        return;
                    }
                    json.write(new jsonback(false, "删除失败"));
                    return;
                }
                catch (Exception)
                {
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }
        #endregion

        #region 添加操作
        public ActionResult EntranceAppAdd()
        {
            PubVar.AdminViewLogin(Request);
            return View();
        }

        /// <summary>
        /// Creates an entrance from the "nametxt" parameter. Its Code is generated by
        /// StringHelper.GetRecodeStr(6, true) and is not taken from the request.
        /// </summary>
        public void EntranceAppAdd_Action()
        {
            using (SPContext content = new SPContext())
            {
                try
                {
                    if (PubVar.AdminActionLogin(Request) == false)
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    string nametxt = Request.Params["nametxt"];

                    // The name must pass isString before anything is added to the context.
                    if (ValidataCommand.CreateInstance().isString(nametxt) == false)
                    {
                        json.write(new jsonback(false, "入口名称不能为空"));
                        return;
                    }

                    content.z_appentrance.Add(new z_appentrance()
                    {
                        Name = nametxt,
                        Code = StringHelper.GetRecodeStr(6, true)
                    });
                    if (content.SaveChanges() > 0)
                    {
                        json.write(new jsonback(true, "添加成功"));
                        return;
                    }
                    json.write(new jsonback(false, "添加失败"));
                    return;
                }
                catch (Exception)
                {
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }
        #endregion

        #region 编辑
        /// <summary>
        /// Loads one entrance into ViewBag.model for the edit form.
        /// </summary>
        public ActionResult EntranceAppEdit()
        {
            using (SPContext content = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                int currid = 0;
                // A missing or non-numeric id, or an id with no matching row, sends the browser to
                // the admin error page.
                try
                {
                    currid = int.Parse(Request.QueryString["id"]);
                }
                catch
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                var model = content.z_appentrance.FirstOrDefault(c => c.Id == currid);
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                ViewBag.model = model;
                return View();
            }
        }

        /// <summary>
        /// Renames an existing entrance and reports the result as JSON. Only Name changes; Code
        /// stays as it was generated at creation.
        /// </summary>
        public void EntranceAppEdit_Action()
        {
            using (SPContext content = new SPContext())
            {
                try
                {
                    if (PubVar.AdminActionLogin(Request) == false)
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    string currentid = Request.Params["currentid"];
                    string nametxt = Request.Params["nametxt"];

                    // Both parameters are checked for presence first. isNum then guards the
                    // int.Parse below, so a bad id gets its own message instead of reaching the
                    // catch.
                    if (ValidataCommand.CreateInstance().isString(currentid, nametxt) == false)
                    {
                        json.write(new jsonback(false, "参数违法"));
                        return;
                    }

                    if (ValidataCommand.CreateInstance().isNum(currentid) == false)
                    {
                        json.write(new jsonback(false, "编号参数错误"));
                        return;
                    }
                    int currid = int.Parse(currentid);
                    var model = content.z_appentrance.FirstOrDefault(c => c.Id == currid);
                    if (model == null)
                    {
                        json.write(new jsonback(false, "没有找到要修改的数据"));
                        return;
                    }
                    model.Name = nametxt;
                    // If the submitted name equals the stored one, no change is tracked,
                    // SaveChanges returns 0, and the failure message is written.
                    if (content.SaveChanges() > 0)
                    {
                        json.write(new jsonback(true, "修改成功"));
                        return;
                    }
                    json.write(new jsonback(false, "修改失败"));
                    return;
                }
                catch (Exception)
                {
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }
        #endregion



        /// <summary>
        /// Renders the count view with the entrance row as its model. The figures themselves are
        /// filled in by EntranceAppCount_Action.
        /// </summary>
        public ActionResult EntranceAppCount()
        {
            using (SPContext context = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                int eid = 0;
                // The id checks work the same way as in EntranceAppEdit: a bad or unknown id
                // redirects to the error page.
                try
                {
                    eid = int.Parse(Request.QueryString["id"]);
                }
                catch
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                var m = context.z_appentrance.FirstOrDefault(c => c.Id == eid);
                if (m == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(m);
            }
        }

        /// <summary>
        /// Returns paid totals for one entrance over the last day, 7 days, month and year, all
        /// measured back from a single moment.
        /// </summary>
        public JsonResult EntranceAppCount_Action(int id)
        {
            using (var context = new SPContext())
            {
                if (PubVar.AdminActionLogin(Request) == false)
                {
                    return Json(new jsonback(false, "登录过期或没有该操作权限"));
                }
                var model = context.z_appentrance.FirstOrDefault(c => c.Id == id);
                if (model != null)
                {
                    //周期数值，统计到的时间
                    var time = DateTime.Now;
                    //统计时间的起始天
                    var ountrecodeone = time.AddDays(-1);
                    //统计时间的起始周
                    var ountrecodesever = time.AddDays(-7);
                    //统计时间的起始月
                    var ountrecodeone_m = time.AddMonths(-1);
                    //统计时间的起始年
                    var ountrecodeone_y = time.AddYears(-1);

                    // Each query loads the matching rows with ToList and sums them in memory. An
                    // empty window therefore sums to 0.
                    var dayopayorders = context.y_order.Where(m => m.Entranceid == model.Id && m.OrderFlag == 1 && m.UpdateTime <= time && m.UpdateTime >= ountrecodeone).ToList().Sum(m => m.Money);
                    // This 7-day total is the value reported as the weekly figure.
                    var dayopaywopays = context.y_order.Where(m => m.Entranceid == model.Id && m.OrderFlag == 1 && m.UpdateTime <= time && m.UpdateTime >= ountrecodesever).ToList().Sum(m => m.Money);

                    var monthopayorders = context.y_order.Where(m => m.Entranceid == model.Id && m.OrderFlag == 1 && m.UpdateTime <= time && m.UpdateTime >= ountrecodeone_m).ToList().Sum(m => m.Money);

                    var yearopayorders = context.y_order.Where(m => m.Entranceid == model.Id && m.OrderFlag == 1 && m.UpdateTime <= time && m.UpdateTime >= ountrecodeone_y).ToList().Sum(m => m.Money);


                    // Orders from web_userwxorder are counted only when OrderType is 4 and
                    // OrderFlag is 1. They are windowed by AddTime, while y_order rows are
                    // windowed by UpdateTime.
                    var daywpayorders = context.web_userwxorder.Where(m => m.Entranceid == model.Id && m.OrderFlag == 1 && m.OrderType == 4 && m.AddTime <= time && m.AddTime >= ountrecodeone).ToList().Sum(m => m.Balance);
                    var daywpaywpays = context.web_userwxorder.Where(m => m.Entranceid == model.Id && m.OrderFlag == 1 && m.OrderType == 4 && m.AddTime <= time && m.AddTime >= ountrecodesever).ToList().Sum(m => m.Balance);

                    var monthwpayorders = context.web_userwxorder.Where(m => m.Entranceid == model.Id && m.OrderFlag == 1 && m.OrderType == 4 && m.AddTime <= time && m.AddTime >= ountrecodeone_m).ToList().Sum(m => m.Balance);

                    var yearwpayorders = context.web_userwxorder.Where(m => m.Entranceid == model.Id && m.OrderFlag == 1 && m.OrderType == 4 && m.AddTime <= time && m.AddTime >= ountrecodeone_y).ToList().Sum(m => m.Balance);

                    //求和
                    var dayordercount = (dayopayorders / 100m) + daywpayorders;

                    var weekordercount = (dayopaywopays / 100m) + daywpaywpays;

                    var mouthordercount = (monthopayorders / 100m) + monthwpayorders;

                    var yearordercount = (yearopayorders / 100m) + yearwpayorders;

                    // Every figure is sent as a "0.00" string, so the client receives fixed
                    // two-decimal text rather than numbers.
                    var all = new
                    {
                        dayopayorders = (dayopayorders/100m).ToString("0.00"),
                        dayopaywopays = (dayopaywopays / 100m).ToString("0.00"),
                        monthopayorders = (monthopayorders / 100m).ToString("0.00"),
                        yearopayorders = (yearopayorders / 100m).ToString("0.00"),

                        daywpayorders = daywpayorders.ToString("0.00"),
                        daywpaywpays = daywpaywpays.ToString("0.00"),
                        monthwpayorders = monthwpayorders.ToString("0.00"),
                        yearwpayorders = yearwpayorders.ToString("0.00"),

                        dayordercount = dayordercount.ToString("0.00"),
                        weekordercount = weekordercount.ToString("0.00"),
                        mouthordercount = mouthordercount.ToString("0.00"),
                        yearordercount = yearordercount.ToString("0.00")
                    };

                    return Json(new jsonback(true, "", all));
                }
                return Json(new jsonback(false,"记录不存在"));
            }
        }


        /// <summary>
        /// Same totals as EntranceAppCount_Action, but over the range given by the "s" and "e"
        /// request parameters instead of fixed windows.
        /// </summary>
        public JsonResult EntranceAppTimeCount_Action(int id)
        {
            using (var context = new SPContext())
            {
                if (PubVar.AdminActionLogin(Request) == false)
                {
                    return Json(new jsonback(false, "登录过期或没有该操作权限"));
                }
                var model = context.z_appentrance.FirstOrDefault(c => c.Id == id);
                if (model != null)
                {
                    // Both bounds must be present and pass the WebPages Is<DateTime> check before
                    // DateTime.Parse runs. Otherwise the time-error JSON is returned.
                    if (!string.IsNullOrEmpty(Request.Params["s"]) && Request.Params["s"].Is<DateTime>() && !string.IsNullOrEmpty(Request.Params["e"]) && Request.Params["e"].Is<DateTime>())
                    {
                        DateTime stime = DateTime.Parse(Request.Params["s"]);
                        DateTime etime = DateTime.Parse(Request.Params["e"]);
                        // An end value with no time part is stretched to the last tick of that
                        // day, so a bare date includes the whole of its final day. If e comes
                        // before s, no rows match and every total is 0.00.
                        if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);

                        var dayopayorders = context.y_order.Where(m => m.Entranceid == model.Id && m.OrderFlag == 1 && m.UpdateTime <= etime && m.UpdateTime >= stime).ToList().Sum(m => m.Money);
                        var daywpayorders = context.web_userwxorder.Where(m => m.Entranceid == model.Id && m.OrderFlag == 1 && m.OrderType == 4 && m.AddTime <= etime && m.AddTime >= stime).ToList().Sum(m => m.Balance);

                        // The same scaling applies as in the fixed-window report: y_order Money is
                        // divided by 100, and the web_userwxorder Balance is added unchanged.
                        var dayordercount = (dayopayorders / 100m) + daywpayorders;

                        var all = new
                        {
                            dayopayorders = (dayopayorders / 100m).ToString("0.00"),
                            daywpayorders= daywpayorders.ToString("0.00"),
                            dayordercount = dayordercount.ToString("0.00"),
                        };

                        return Json(new jsonback(true, "", all));
                    }
                    return Json(new jsonback(false, "时间错误"));
                }
                return Json(new jsonback(false, "记录不存在"));
            }
        }
    }
}
