/*
 * Serves the admin pages and JSON endpoints that list, add, edit and delete coupon types whose
 * type field is 3, and that link each one to print shops through web_coupongroupshop rows keyed by
 * GroupId. Each action opens its own SPContext and disposes it on return, so no state is shared
 * between calls. View actions call PubVar.AdminViewLogin first. JSON actions return a failure
 * jsonback when PubVar.AdminActionLogin is false and turn any exception into a generic error
 * reply. The add and edit forms offer print shops with Flag equal to 1, and the chosen shop ids
 * come back as one comma-separated string.
 */
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using EntityFramework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CouponController : Controller
    {
        #region 活动优惠
        #region 活动优惠券
        /// <summary>
        /// 活动优惠券列表
        /// </summary>
        /// <returns></returns>
        public ActionResult ActivityCouponList()
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);

                var am = ToolCommand.CreateInstance().ValidataAdmin(Request);

                var pm = ToolCommand.CreateInstance().ValidataRoot(Request, am);

                ViewBag.adminmodel = am;
                ViewBag.permissionmodel = pm;
                // Picks the cached permission type whose pt_id matches the permission model's
                // p_ptid; FirstOrDefault leaves it null when none matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == pm.p_ptid);
                // Only type 3 rows are listed, the same type value that the add action writes and
                // the name checks filter on.
                ViewBag.list = db.web_coupontype.Where(m => m.type == 3).ToList();
                return View();
            }
        }
        /// <summary>
        /// 活动优惠券删除
        /// </summary>
        /// <returns></returns>
        public JsonResult ActivityCouponDel()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new SharePint.Code.jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    #region 参数
                    var ids = Request.Params["ids"];
                    // The posted ids arrive as one comma-separated string and are turned into an
                    // int array; an empty array is rejected just below before any lookup.
                    var idsc = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    #endregion
                    if (idsc.Length == 0)
                    {
                        return Json(new SharePint.Code.jsonback(false, "编号错误", null));
                    }
                    // Each id is looked up on its own and ids with no matching row are passed
                    // over, so a mix of known and unknown ids still removes the known ones.
                    foreach (var cuid in idsc)
                    {
                        web_coupontype coupontype = db.web_coupontype.FirstOrDefault(c => c.Id == cuid);
                        if (coupontype != null)
                        {
                            db.web_coupontype.Remove(coupontype);
                        }
                    }
                    // SaveChanges returns the count of rows written. For ids "4,9" where only 4
                    // exists, one row is deleted and success is reported; if neither exists the
                    // count is 0 and the reply is failure.
                    return Json((db.SaveChanges() <= 0) ? new SharePint.Code.jsonback(false, "删除失败", null) : new SharePint.Code.jsonback(true, "删除成功", null));
                }
                catch (Exception)
                {
                    return Json(new SharePint.Code.jsonback(false, "系统错误", null));
                }
            }
        }
        /// <summary>
        /// 进入添加活动优惠券
        /// </summary>
        /// <returns></returns>
        public ActionResult ActivityCouponAdd()
        {
            PubVar.AdminViewLogin(Request);

            using (var db = new SPContext())
            {
                // Only shops with Flag 1 are offered as choices for the coupon's shop group.
                ViewBag.shops = db.x_printshop.Where(m => m.Flag == 1).ToList();
                return View();
            }
        }
        /// <summary>
        /// 活动优惠券添加
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult ActivityCouponAdd_Action(string name, string rows, int validday, int pagers)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new SharePint.Code.jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    // The name must be unused among type 3 coupon types; if it is taken, nothing
                    // is written and the already-exists reply is returned.
                    if (db.web_coupontype.Count(m => m.name == name && m.type == 3) == 0)
                    {
                        // The new row is fixed to type 3 and gets a generated 16-character code
                        // alongside the posted name, validday and pagers.
                        web_coupontype coupontype = new web_coupontype
                        {
                            type = 3,
                            name = name,
                            code = StringHelper.GetRecodeStr(16, true),
                            validday = validday,
                            pagers = pagers
                        };
                        db.web_coupontype.Add(coupontype);
                        // The coupon type is saved before any link rows are built, so that
                        // coupontype.Id holds the stored row's key when it is used as GroupId
                        // below.
                        if (db.SaveChanges() > 0)
                        {
                            //优惠券分组
                            if (!string.IsNullOrEmpty(rows))
                            {
                                string[] sidsarr = rows.Split(',');
                                if (sidsarr.Length > 0)
                                {
                                    foreach (var m in sidsarr)
                                    {
                                        // Entries that are not integers are skipped; for example
                                        // "3,7," yields links for shops 3 and 7, because the
                                        // trailing empty entry fails IsInt.
                                        if (m.IsInt())
                                        {
                                            int shopid = int.Parse(m);
                                            db.web_coupongroupshop.Add(new web_coupongroupshop
                                            {
                                                GroupId = coupontype.Id,
                                                ShopId = shopid
                                            });
                                        }
                                    }
                                }
                            }
                            // When rows is empty or holds no integers, nothing is pending here and
                            // SaveChanges returns 0, which is still a success because the coupon
                            // type itself was already saved.
                            db.SaveChanges();
                            return Json(new SharePint.Code.jsonback(true, "添加成功", null));
                        }
                        // Reached when saving the new coupon type wrote no rows, in which case no
                        // shop links are attempted.
                        return Json(new SharePint.Code.jsonback(false, "添加失败", null));
                    }
                    return Json(new SharePint.Code.jsonback(false, "该记录已存在", null));
                }
                catch (Exception)
                {
                    return Json(new SharePint.Code.jsonback(false, "系统错误", null));
                }
            }
        }
        /// <summary>
        /// 进入修改活动优惠券
        /// </summary>
        /// <returns></returns>
        public ActionResult ActivityCouponEdit(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);

                var model = db.web_coupontype.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    // An id with no matching coupon type sends the browser to the admin error
                    // page.
                    Response.Redirect("/Manager/Admin/Error");
                }
                // The same Flag 1 shop list as the add page is supplied, so the edit form can show
                // which shops are chosen.
                ViewBag.shops = db.x_printshop.Where(m => m.Flag == 1).ToList();
                return View(model);
            }
        }
        /// <summary>
        /// 活动优惠券修改
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult ActivityCouponEdit_Action(int id, string name, string rows, int validday, int pagers)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new SharePint.Code.jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    // The row being edited is left out of the name check, so keeping its own name
                    // passes while taking another type 3 coupon's name fails.
                    if (db.web_coupontype.Count(m => m.name == name && m.type == 3 && m.Id != id) == 0)
                    {
                        var model = db.web_coupontype.FirstOrDefault(m => m.Id == id);
                        if (model != null)
                        {
                            model.name = name;
                            model.validday = validday;
                            model.pagers = pagers;
                            #region 优惠分组先删除，再添加
                            // Delete from EntityFramework.Extensions runs a batch delete straight
                            // in the database, outside the change tracker, so the group's shop
                            // links are replaced as a whole rather than merged with the posted
                            // list.
                            db.web_coupongroupshop.Where(m => m.GroupId == id).Delete();
                            // This SaveChanges writes the name, validday and pagers changes made
                            // above, so the final SaveChanges may see only the new shop rows and
                            // return 0 when rows is empty, which is still a success because the
                            // edit was stored.
                            db.SaveChanges();
                            // The posted shop ids are parsed the same way as in the add action,
                            // skipping entries that are not integers.
                            if (!string.IsNullOrEmpty(rows))
                            {
                                string[] sidsarr = rows.Split(',');
                                if (sidsarr.Length > 0)
                                {
                                    foreach (var m in sidsarr)
                                    {
                                        if (m.IsInt())
                                        {
                                            int shopid = int.Parse(m);
                                            // GroupId uses the posted id directly because the
                                            // coupon type row already exists.
                                            db.web_coupongroupshop.Add(new web_coupongroupshop
                                            {
                                                GroupId = id,
                                                ShopId = shopid
                                            });
                                        }
                                    }
                                }
                            }
                            #endregion
                            // Writes the new link rows. If rows is empty, the coupon ends up with
                            // no shop links, since the old ones were already removed.
                            db.SaveChanges();
                            return Json(new SharePint.Code.jsonback(true, "修改成功", null));
                        }
                        // Reached when the name check passed but no coupon type has this id.
                        return Json(new SharePint.Code.jsonback(false, "记录不存在", null));
                    }
                    return Json(new SharePint.Code.jsonback(false, "该记录已存在", null));
                }
                catch (Exception)
                {
                    return Json(new SharePint.Code.jsonback(false, "系统错误", null));
                }
            }
        }
        /// <summary>
        /// 进入查看二维码
        /// </summary>
        /// <returns></returns>
        public ActionResult ActivityCouponQCord(string id)
        {
            PubVar.AdminViewLogin(Request);
            // The id string is handed to the QR code view as ViewBag.no without any database
            // lookup.
            ViewBag.no = id;
            return View();
        }
        #endregion
        #endregion
    }
}
