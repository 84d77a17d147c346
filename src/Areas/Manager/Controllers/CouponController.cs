/*
 * Admin actions for two tables: recharge options (web_userrecharge) and gift coupons
 * (web_givecoupon), where a coupon points to a recharge option through RechargeId. The list
 * actions call the admin view-login check, put the admin, permission and cached permission-type
 * models in ViewBag, and page the rows ten at a time with pager HTML built from the request URL.
 * The JSON actions first call AdminActionLogin, then change rows through a per-request SPContext
 * and answer with a jsonback flag and message, where a SaveChanges count of zero or less counts as
 * failure. Any exception inside those JSON actions becomes the generic system-error reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using SharePint.Context;
using SharePint.Code;
using PagedList;
using SharePint.Code.PublicCommand;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CouponController : Controller
    {
        /// <summary>
        /// 充值记录管理/！列表层
        /// </summary>
        /// <returns></returns>
        public ActionResult RechargeList()
        {
            // The count and the page rows are both read inside this using block, so the view only
            // gets in-memory lists and never a query over a disposed context.
            using (SPContext dal = new SPContext())
            {
                SharePint.Code.PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // FirstOrDefault yields null when no cached permission type has this pt_id, and
                // the view then receives null.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid); //获取缓存权限

                int pagesize = 10;
                int intPage = 1;
                // Page parsing: a missing "page" makes Int32.Parse(null) throw and falls back to
                // 1, so does "abc", while "0" or "-3" become 1 and "4" stays 4.
                try
                {
                    intPage = Int32.Parse(Request.QueryString["page"]);
                    if (intPage <= 0)
                    {
                        intPage = 1;
                    }
                }
                catch
                {
                    intPage = 1;
                }

                // Sort orders the rows and Id breaks ties, so rows with equal Sort keep a fixed
                // place across pages. Entity Framework also needs an ordered query before
                // PagedList can skip rows.
                var linq = dal.web_userrecharge.OrderBy(m => m.Sort).ThenBy(m => m.Id);
                int count = linq.Count();
                // With pagesize 10, page 3 skips 20 rows and takes the next 10.
                List<web_userrecharge> models = linq.ToPagedList(intPage, pagesize).ToList();
                string querystring = Request.RawUrl;
                // When the URL has no page parameter, page=1 is appended so pageNav always gets a
                // URL that carries one, e.g. "/Manager/Coupon/RechargeList" becomes
                // "/Manager/Coupon/RechargeList?page=1" and "...?k=v" becomes "...?k=v&page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (querystring.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        querystring = querystring + "&page=1";
                    }
                    else
                    {
                        querystring = querystring + "?page=1";
                    }
                }
                // pageNav takes the current page, page size, total row count and URL, and its
                // returned HTML is rendered by the view as the pager.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(intPage, pagesize, count, querystring);
                ViewBag.count = count;

                ViewBag.list = models.ToList();
                return View();
            }

        }
        /// <summary>
        /// 删除充值方式
        /// </summary>
        public JsonResult RechargeDel()
        {
            using (SPContext dal = new SPContext())
            {
                try
                {

                    // The login check sits inside the try, so an exception it throws is also
                    // answered with the system-error JSON.
                    if (!SharePint.Code.PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }

                    string ids = Request.Params["ids"];
                    // ids is a comma-separated list such as "3,7,9". When parsing yields no
                    // numbers, the request is rejected before any query runs.
                    int[] intids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (intids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误", null));
                    }
                    // Each id is looked up on its own. Ids with no matching row are skipped
                    // without any error.
                    foreach (int cuid in intids)
                    {
                        web_userrecharge rechargemodel = dal.web_userrecharge.FirstOrDefault(c => c.Id == cuid);
                        if (rechargemodel != null)
                        {
                            dal.web_userrecharge.Remove(rechargemodel);
                        }
                    }

                    // One SaveChanges commits every removal together. If none of the ids matched,
                    // nothing changes, it returns 0, and the reply is "删除失败".
                    return Json(dal.SaveChanges() <= 0 ? new jsonback(false, "删除失败", null) : new jsonback(true, "删除成功", null));

                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }

        /// <summary>
        /// 添加充值方式视图层
        /// </summary>
        /// <returns></returns>
        public ActionResult RechargeAdd()
        {
            // The form page needs no data, so only the login check runs.
            SharePint.Code.PubVar.AdminViewLogin(HttpContext.Request);
            return View();
        }
        /// <summary>
        /// 添加充值方式操作层
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult RechargeAdd_Action(decimal pice, int num, int sort)
        {
            // ValidateInput(false) turns off ASP.NET request validation for this post, so markup
            // in the posted fields reaches the action.
            using (SPContext dal = new SPContext())
            {
                try
                {
                    if (!SharePint.Code.PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }

                    // pice is stored as Rechargebalance, num as GiveSum and sort as Sort, exactly
                    // as bound, with no range check here.
                    dal.web_userrecharge.Add(new web_userrecharge() { Rechargebalance = pice, GiveSum= num, Sort = sort });

                    return Json(dal.SaveChanges() <= 0 ? new jsonback(false, "添加失败", null) : new jsonback(true, "添加成功", null));


                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }



        /// <summary>
        /// 编辑充值方式视图层
        /// </summary>
        /// <returns></returns>
        public ActionResult RechargeEdit(int id)
        {
            using (SPContext dal = new SPContext())
            {
                SharePint.Code.PubVar.AdminViewLogin(HttpContext.Request);

                // If no row has this id, the action calls Response.Redirect to the admin error
                // page. Otherwise the row is the view's model.
                web_userrecharge rechargemodel = dal.web_userrecharge.FirstOrDefault(c => c.Id == id);
                if (rechargemodel == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }

                return View(rechargemodel);
            }
        }
        /// <summary>
        /// 编辑充值方式操作层
        /// </summary>
        [HttpPost, ValidateInput(false)]
        public JsonResult RechargeEdit_Action(int id, decimal pice, int num, int sort)
        {
            using (SPContext dal = new SPContext())
            {
                try
                {
                    if (!SharePint.Code.PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }

                    // The row is tracked by the context, so setting its properties and calling
                    // SaveChanges writes an update.
                    web_userrecharge rechargemodel = dal.web_userrecharge.FirstOrDefault(m => m.Id == id);
                    if (rechargemodel != null)
                    {
                        rechargemodel.Rechargebalance = pice;
                        rechargemodel.GiveSum = num;
                        rechargemodel.Sort = sort;
                        // Posting the same values that are already stored changes no column, so
                        // SaveChanges returns 0 and the reply is "修改失败".
                        return Json(dal.SaveChanges() <= 0 ? new jsonback(false, "修改失败", null) : new jsonback(true, "修改成功", null));
                    }
                    return Json(new jsonback(false, "记录不存在", null));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }


        /// <summary>
        /// 代金券资源管理/！列表层
        /// </summary>
        /// <returns></returns>
        public ActionResult CouponList()
        {
            using (SPContext dal = new SPContext())
            {
                SharePint.Code.PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid); //获取缓存权限

                int pagesize = 10;
                int intPage = 1;
                try
                {
                    intPage = Int32.Parse(Request.QueryString["page"]);
                    if (intPage <= 0)
                    {
                        intPage = 1;
                    }
                }
                catch
                {
                    intPage = 1;
                }

                // Ordering by RechargeId groups coupons of the same recharge option together, and
                // Id keeps each page's order fixed.
                var linq = dal.web_givecoupon.OrderBy(m => m.RechargeId).ThenBy(m => m.Id);
                int count = linq.Count();
                List<web_givecoupon> models = linq.ToPagedList(intPage, pagesize).ToList();
                string querystring = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (querystring.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        querystring = querystring + "&page=1";
                    }
                    else
                    {
                        querystring = querystring + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(intPage, pagesize, count, querystring);
                ViewBag.count = count;

                ViewBag.list = models.ToList();
                return View();
            }

        }
        /// <summary>
        /// 删除代金券
        /// </summary>
        public JsonResult CouponDel()
        {
            using (SPContext dal = new SPContext())
            {
                try
                {

                    if (!SharePint.Code.PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }

                    // Same id handling as RechargeDel: comma-separated ids, unknown ids skipped,
                    // and one SaveChanges at the end.
                    string ids = Request.Params["ids"];
                    int[] intids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (intids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误", null));
                    }
                    foreach (int cuid in intids)
                    {
                        web_givecoupon couponmodel = dal.web_givecoupon.FirstOrDefault(c => c.Id == cuid);
                        if (couponmodel != null)
                        {
                            dal.web_givecoupon.Remove(couponmodel);
                        }
                    }

                    // A zero count from SaveChanges, such as when no id matched a row, is reported
                    // as "删除失败".
                    return Json(dal.SaveChanges() <= 0 ? new jsonback(false, "删除失败", null) : new jsonback(true, "删除成功", null));

                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
        /// <summary>
        /// 添加代金券视图层
        /// </summary>
        /// <returns></returns>
        public ActionResult CouponAdd()
        {
            // The login check runs before the context is opened.
            SharePint.Code.PubVar.AdminViewLogin(HttpContext.Request);
            using (SPContext dal = new SPContext())
            {
                // The recharge options are read in the same Sort-then-Id order as RechargeList and
                // copied to a list before the context is disposed. The form uses this list to
                // choose the RechargeId sent back as reid.
                ViewBag.recharges = dal.web_userrecharge.OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();//充值方式历表

            }
            return View();
        }
        /// <summary>
        /// 添加代金券操作层
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult CouponAdd_Action(int type,int reid, int num, int day, int givenum,string fremark)
        {
            using (SPContext dal = new SPContext())
            {
                try
                {
                    // The coupon add action is also exempt from request validation, so fremark can
                    // carry markup, and isString below is the only check on it.
                    if (!SharePint.Code.PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    // When ValidataCommand.isString rejects fremark, nothing is added and "参数违法"
                    // is returned.
                    if (!ValidataCommand.CreateInstance().isString(fremark))
                    {
                        return Json(new jsonback(false, "参数违法", null));
                    }

                    // Fields map as type to CouponType, reid to RechargeId, num to PrintSum, day
                    // to ValidDay, givenum to GiveSum and fremark to Instroduce. reid is not
                    // checked here against existing web_userrecharge rows.
                    dal.web_givecoupon.Add(new web_givecoupon()
                    {
                        CouponType = type,
                        RechargeId = reid,
                        PrintSum = num,
                        ValidDay = day,
                        GiveSum = givenum,
                        Instroduce = fremark,
                        AddTime= DateTime.Now,
                    });

                    // AddTime is set from DateTime.Now, the server's local clock, and a
                    // non-positive SaveChanges count is reported as "添加失败".
                    return Json(dal.SaveChanges() <= 0 ? new jsonback(false, "添加失败", null) : new jsonback(true, "添加成功", null));


                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }



    }
}
