/*
 * Serves the admin pages and JSON actions for coupon types (web_coupontype rows) and the print
 * shops each type is linked to through web_coupongroupshop rows. The list, add and edit screens
 * load data into ViewBag for their views, and the delete, add and edit actions write changes and
 * answer with a jsonback of success flag and message. Each action opens its own SPContext and
 * disposes it at the end of its using block. The write actions check PubVar.AdminActionLogin first
 * and turn any exception into a generic error reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using SharePint.Context;
using SharePint.Code.PublicCommand;
using System.Data;
using EntityFramework.Extensions;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CouponController : Controller
    {
        // GET: /Manager/Coupon/

        /// <summary>
        /// 列表/显示界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CouponTypeList()
        {
            using (SPContext entities = new SPContext())
            {
                PubVar.AdminViewLogin(this.HttpContext.Request);
                // The admin model must be resolved first because the permission lookup on the next
                // line takes it as input.
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(this.HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(this.HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Picks the cached permission type whose pt_id matches the admin's p_ptid, or null
                // when none matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                // All coupon types are loaded unfiltered and unpaged, and ToList materializes them
                // before the context is disposed, since the view renders only after this method
                // returns.
                ViewBag.list = entities.web_coupontype.ToList();
                return View();
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public JsonResult CouponTypeDel()
        {
            using (SPContext entities = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    string ids = Request.Params["ids"];
                    // ids arrives as a comma-separated string, for example "3,7", which becomes
                    // the array the loop walks.
                    int[] intarr = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (intarr.Length == 0)
                        return Json(new jsonback(false, "编号错误"));
                    foreach (var uid in intarr)
                    {
                        // Ids with no matching row are skipped silently, and every removal stays
                        // pending until the single SaveChanges below.
                        var model = entities.web_coupontype.FirstOrDefault(c => c.Id == uid);
                        if (model != null)
                        {
                            entities.web_coupontype.Remove(model);
                        }
                    }

                    // SaveChanges returns the number of rows written: with ids "3,99" where only 3
                    // exists it returns 1 and reports success, while 0 means none of the ids
                    // existed.
                    return Json(entities.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    // Exceptions from parsing, lookup or saving all end in the same generic reply.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 添加界面
        /// </summary>
        /// <returns></returns>
        public ActionResult CouponTypeAdd()
        {
            PubVar.AdminViewLogin(this.HttpContext.Request);
            using (SPContext entities = new SPContext())
            {
                // Only shops with Flag 1 are offered for linking.
                ViewBag.shops = entities.x_printshop.Where(m => m.Flag == 1).ToList();
                // A valid integer type such as "2" is used as given; a missing or non-integer
                // value such as "abc" falls back to type 1.
                if (!string.IsNullOrEmpty(Request.Params["type"]) && ValidateHelper.IsValidInt(Request.Params["type"]))
                {
                    
                    ViewBag.type = int.Parse( Request.Params["type"]);
                }
                else
                {
                    ViewBag.type = 1;
                }
                return View();
            }
        }
        /// <summary>
        /// 添加操作
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <param name="rows"></param>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult CouponTypeAdd_Action(int type, string name, string rows)
        {
            using (SPContext entities = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    // A name must be unique only within its type, so the same name may exist under
                    // another type.
                    if (entities.web_coupontype.Count(m => m.name == name && m.type == type) == 0)
                    {
                        var model = new web_coupontype {type = type, name = name};
                        entities.web_coupontype.Add(model);
                        // The group is saved before its links are built so that the
                        // database-assigned model.Id is filled in for the GroupId of each link.
                        if (entities.SaveChanges() > 0)
                        {
                            if (!string.IsNullOrEmpty(rows))
                            {
                                // For rows "4,9,x" links to shops 4 and 9 are added and "x" is
                                // skipped; a repeated id adds a repeated link.
                                string[] arr = rows.Split(',');
                                if (arr.Length > 0)
                                {
                                    foreach (string item in arr)
                                    {
                                        if (item.IsInt())
                                        {
                                            int shopid = int.Parse(item);
                                            entities.web_coupongroupshop.Add(new web_coupongroupshop { GroupId = model.Id, ShopId = shopid });
                                        }
                                    }
                                }

                            }
                            // When rows is empty or has no integer items, this second SaveChanges
                            // has nothing to write and returns 0; the group itself was already
                            // stored, so the add still counts as done.
                            entities.SaveChanges();
                            return Json(new jsonback(true, "添加成功"));
                        }
                        // Reached when the first save wrote no rows.
                        return Json(new jsonback(false, "添加失败"));
                    }
                    return Json(new jsonback(false, "该记录已存在"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 编辑界面
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult CouponTypeEdit(int id)
        {
            using (SPContext entities = new SPContext())
            {
                PubVar.AdminViewLogin(this.HttpContext.Request);
                var model = entities.web_coupontype.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    // An unknown id sends the browser to the admin error page.
                    Response.Redirect("/Manager/Admin/Error");
                }
                ViewBag.shops = entities.x_printshop.Where(m => m.Flag == 1).ToList();
                return View(model);
            }
        }
        /// <summary>
        /// 编辑操作
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult CouponTypeEdit_Action(int id,string name,string rows)
        {
            using (SPContext entities = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    var model = entities.web_coupontype.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        // The type cannot be changed here, so uniqueness is checked against the
                        // record's current type while excluding the record itself, letting an
                        // unchanged name pass.
                        if (entities.web_coupontype.Count(m => m.name == name && m.type == model.type && m.Id != id) == 0)
                        {
                            model.name = name;
                            // The batch Delete from EntityFramework.Extensions runs as its own
                            // statement at once, outside the change tracker, so the old links are
                            // gone before the new ones are added and are not restored if a later
                            // save fails.
                            entities.web_coupongroupshop.Where(m => m.GroupId == id).Delete();
                            // Writes the new name on its own; the link rows are then rebuilt from
                            // rows, so an empty rows leaves the group with no shops.
                            entities.SaveChanges();
                            if (!string.IsNullOrEmpty(rows))
                            {
                                string[] arr = rows.Split(',');
                                if (arr.Length > 0)
                                {
                                    foreach (string item in arr)
                                    {
                                        if (item.IsInt())
                                        {
                                            int shopid = int.Parse(item);
                                            // Links use the route id, which equals model.Id, since
                                            // the record was found by it.
                                            entities.web_coupongroupshop.Add(new web_coupongroupshop { GroupId = id, ShopId = shopid });
                                        }
                                    }
                                }
                            }
                            // If rows holds no integers, nothing is pending at this point and
                            // SaveChanges returns 0; the name and link removal are already stored,
                            // so the edit still counts as done.
                            entities.SaveChanges();
                            return Json(new jsonback(true, "修改成功"));
                        }
                        return Json(new jsonback(false, "该记录已存在"));
                    }
                    // Reached when no coupon type has the given id.
                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
	}
}
