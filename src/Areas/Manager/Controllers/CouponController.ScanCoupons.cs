/*
 * Admin pages for coupons that belong to a coupon group (GroupId > 0): a filtered, paged list,
 * bulk deletion by a list of ids, a form and a POST action that generate batches of unbound
 * coupons with unique codes, and a page for a single coupon code. Each action opens its own
 * SPContext, which is disposed when the action returns. The list and the add form both load coupon
 * types with type 1 for the group selector. List filters travel as request parameters, where 1000
 * means "no filter" and is echoed back to the view.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CouponController : Controller
    {
        //
        // 小程序打印券管理
        public ActionResult GroupCouponList()
        {
            using (var db = new SPContext())
            {
                
                // Checks the admin login first, then loads the admin and permission models; the
                // permission type is looked up from the cache by the permission's p_ptid.
                PubVar.AdminViewLogin(Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request,adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c=>c.pt_id==permissionmodel.p_ptid);
                const int pageSize = 10;
                int pageNum = 1;
                // Any bad page value falls back to 1: a missing value or "abc" makes int.Parse
                // throw, which is caught, and "0" or "-2" is clamped.
                try
                {
                    pageNum = int.Parse(Request.QueryString["page"]);
                    if (pageNum <= 0)
                        pageNum = 1;
                }
                catch
                {
                    pageNum = 1;
                }
                // Entity Framework needs an ordered query before ToPagedList can skip rows, so
                // ordering by GroupId is required here.
                IQueryable<web_usercoupon> list = db.web_usercoupon.Where(m => m.GroupId > 0).OrderBy(m => m.GroupId);
                ViewBag.groupid = 1000;
                // A filter applies only when the parameter parses as an int other than the
                // sentinel 1000.
                if(!string.IsNullOrEmpty(Request.Params["groupid"])&&Request.Params["groupid"].Is<int>()&&int.Parse(Request.Params["groupid"])!=1000)
                {
                    var _groupid = int.Parse(Request.Params["groupid"]);
                    list = list.Where(m => m.GroupId == _groupid);
                    ViewBag.groupid = _groupid;
                }
                ViewBag.isrelation = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>() && int.Parse(Request.Params["isrelation"]) != 1000)
                {
                    var _isrelation = int.Parse(Request.Params["isrelation"]);
                    // 0 keeps coupons with no user (UerId == 0) and 1 keeps coupons bound to a
                    // user. Any other int adds no filter but is still echoed to the view.
                    if(_isrelation==0)
                        list = list.Where(m => m.UerId == 0);
                    if (_isrelation == 1)
                        list = list.Where(m => m.UerId > 0);
                    ViewBag.isrelation = _isrelation;
                }
                ViewBag.isused = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isused"]) && Request.Params["isused"].Is<int>() && int.Parse(Request.Params["isused"]) != 1000)
                {
                    var _isused = int.Parse(Request.Params["isused"]);
                    list = list.Where(m => m.IsUsed == _isused);
                    ViewBag.isused = _isused;
                }
                // The total is counted on the filtered query before paging, so the page navigation
                // covers all matching rows.
                var count = 0;
                if (list != null)
                {
                    count = list.Count();
                }
                var pageModel = list.ToPagedList(pageNum, pageSize);
                String url = Request.RawUrl;
                // Adds page=1 when it is absent, so the URL given to pageNav always carries a page
                // parameter; for example "...List?groupid=3" becomes "...List?groupid=3&page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0) url = url + "&page=1";
                    else url = url + "?page=1";
                }
                ViewBag.pagefenyeInnerHtml = SharePint.Code.PublicCommand.PageCommand.CreateInstance().pageNav(pageNum, pageSize, count, url);
                ViewBag.count = count;
                // Only the current page of at most 10 rows is loaded into memory.
                ViewBag.list = pageModel.ToList();
                ViewBag.groups = db.web_coupontype.Where(m=>m.type==1).ToList();
                return View();
            }
        }


        //
        // 删除小程序的赠送打印券
        public JsonResult GroupCouponDel()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // ids is a comma-separated list converted to ints; an empty result is rejected
                    // before touching the database.
                    var cids = Request.Params["ids"];
                    var cidsarry = StringCommand.CreateInstance().StrsToInts(cids, ',');
                    if (cidsarry.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    // Ids with no matching row are skipped without error, and all removals are
                    // saved in one SaveChanges call.
                    foreach (var cuid in cidsarry)
                    {
                        var model = db.web_usercoupon.FirstOrDefault(c => c.Id == cuid);
                        if (model != null)
                            db.web_usercoupon.Remove(model);
                    }
                    // SaveChanges returns the number of affected rows, so when none of the ids
                    // exist the result is 0 and the failure message is sent.
                    if (db.SaveChanges() > 0)
                    {
                        return Json(new jsonback(true, "删除成功"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "删除失败"));
                    }
                }
                catch (Exception)
                {
                    // Any exception, including one raised by the save, is reported only as a
                    // generic system error.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        //
        // 小程序打印券添加
        public ActionResult GroupCouponAdd()
        {
            PubVar.AdminViewLogin(HttpContext.Request);
            using (var db = new SPContext())
            {
                ViewBag.groups = db.web_coupontype.Where(m => m.type == 1).ToList();
                return View();
            }
        }

        //
        // 添加打印券
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult GroupCouponAdd_Action(int gid,int num,int pages,int day,string fremark)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // The default description is built from the coupon type name; a non-empty
                    // fremark replaces it.
                    var introduce = string.Format("{0}扫码赠送打印券", PubVar.GetCouponTypeName(gid));
                    if (!string.IsNullOrEmpty(fremark))
                    {
                        introduce = fremark;
                    }
                    // When a generated code already exists in the table, i-- repeats the
                    // iteration, so each collision costs one extra pass. For example, num=3 with
                    // one collision runs four passes. When num is 0 or less, nothing is added,
                    // SaveChanges returns 0 and "添加失败" is sent.
                    for (int i = 0; i < num; i++)
                    {
                        var newrecode = StringHelper.GetRecodeStr(10, true);
                        if (
                            db.web_usercoupon.Count(
                                m => m.CouponNo == newrecode) == 0)
                        {
                            // New coupons are unbound and unused (UerId 0, IsUsed 0). GetTime and
                            // ValidTime are both set to now, and the day count is kept in
                            // ValidDay.
                            db.web_usercoupon.Add(new web_usercoupon
                            {
                                UerId = 0,
                                CouponId = 0,
                                GetTime = DateTime.Now,
                                ValidTime = DateTime.Now,
                                IsRelation = 0,
                                IsUsed = 0,
                                PrintSum = pages,
                                Instroduce = introduce,
                                GroupId = gid,
                                PrivilegeId = 0,
                                IsLimit = 0,
                                CouponNo = newrecode,
                                ValidDay = day
                            });
                        }
                        else
                        {
                            i--;
                        }
                    }
                    // The whole batch is written in a single SaveChanges call.
                    if (db.SaveChanges() > 0)
                    {
                        return Json(new jsonback(true, "打印券生成成功"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "添加失败"));
                    }
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// Checks the admin login, then passes the coupon code from id to the view as ViewBag.no.
        /// </summary>
        public ActionResult PrintCouponQCord(string id)
        {
            PubVar.AdminViewLogin(HttpContext.Request);
            ViewBag.no = id;
            return View();
        }
    }
}
