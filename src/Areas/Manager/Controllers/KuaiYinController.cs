/*
 * Backs the admin pages for the KuaiYin bottom-menu entries stored in wky_menu: paged listing,
 * batch delete, add and edit. Each method opens its own SPContext in a using block, so every query
 * and save happens inside one request. The view actions (MenuList, MenuAdd, MenuEdit) render Razor
 * views. The _Action methods and MenuDel are posted to by those pages. They check the admin login
 * first, then return a jsonback that carries a success flag and a message. In the JSON actions,
 * any exception is turned into a generic system-error reply rather than surfacing to the client.
 */
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Areas.Manager.Controllers
{
    /// <summary>
    /// 随机图片设置 海报管理
    /// </summary>
    public partial class KuaiYinController : Controller
    {

        #region 1、快印 底部菜单图片 
        /// <summary>
        /// 1、列表
        /// </summary>
        /// <returns></returns>
        public ActionResult MenuList()
        {
            // The context is disposed when the method returns, so the page of rows is materialized
            // with ToList before the view is returned.
            using (SPContext dbcontext = new SPContext())
            {
                // The login check runs before any admin or permission data is read from the
                // request.
                Code.PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Picks the cached permission type whose pt_id equals the admin permission's
                // p_ptid; the result is null when none matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                int pageSize = 10; //每页显示记录数
                int pageNum = 1; //当前页数
                // Every parse failure falls back to page 1: a missing parameter, non-numeric text
                // or a value that overflows int. For example, "?page=abc" gives 1 and "?page=-3"
                // also gives 1.
                try
                {
                    pageNum = Int32.Parse(Request.QueryString["page"]);//当前页数
                    if (pageNum <= 0)
                    {
                        pageNum = 1;
                    }
                }
                catch
                {
                    pageNum = 1;
                }
                // Ordering by Sort and then by Id gives a fixed row order, so ToPagedList skips
                // the same rows on every request.
                var itemsLessons = dbcontext.wky_menu.OrderBy(m => m.Sort).ThenBy(m => m.Id);
                // Total row count over the whole table, not just this page; pageNav and the view
                // both use it.
                int count = itemsLessons.Count();
                // With pageNum 3 and pageSize 10, this yields rows 21 to 30 of the ordered list.
                var ItemAdv = itemsLessons.ToPagedList(pageNum, pageSize);
                string pageUrl = Request.RawUrl;
                // Makes sure the URL handed to pageNav always carries a page parameter. For
                // example, "/Manager/KuaiYin/MenuList" becomes ".../MenuList?page=1", and
                // "...?x=1" becomes "...?x=1&page=1".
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
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageNum, pageSize, count, pageUrl);
                ViewBag.count = count;
                ViewBag.list = ItemAdv.ToList();
                return View();
            }
        }
        /// <summary>
        /// 删除 
        /// </summary>
        /// <returns></returns>
        public JsonResult MenuDel()
        {
            using (SPContext dbcontext = new SPContext())
            {
                try
                {
                    if (!Code.PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // Expected as a comma-separated list, for example "3,7,9".
                    string ids = Request.Params["ids"];//id组
                    int[] list_id = StringCommand.CreateInstance().StrsToInts(ids, ',');//数字数组
                    // Rejects the request when no number could be read from ids.
                    if (list_id.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    // Ids with no matching row are skipped. Removals are only queued here and are
                    // committed together by the single SaveChanges below.
                    foreach (int cuid in list_id)
                    {
                        wky_menu model = dbcontext.wky_menu.FirstOrDefault(c => c.Id == cuid);
                        if (model != null)
                        {
                            dbcontext.wky_menu.Remove(model);
                        }
                    }

                    // SaveChanges returns the number of affected rows. If none of the ids existed
                    // it returns 0, and the reply is the failure message.
                    if ((dbcontext.SaveChanges() > 0))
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
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public ActionResult MenuAdd()
        {
            // Only renders the form; the form data is submitted to MenuAdd_Action.
            Code.PubVar.AdminViewLogin(Request);
            return View();
        }
        /// <summary>
        /// 添加（提交）
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult MenuAdd_Action(string fname, string fremark, string pictures, string purl, string colors, int sort, string colors1, string colors2, string zhiling, int isad)
        {
            using (SPContext dbcontext = new SPContext())
            {
                try
                {
                    if (!Code.PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // Only fname, fremark, pictures, purl and colors go through this check;
                    // colors1, colors2 and zhiling are not passed to it.
                    if (!ValidataCommand.CreateInstance().isString(fname, fremark, pictures, purl, colors))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // Form fields map onto the entity as fname to Name, fremark to Describe,
                    // pictures to Picture and purl to Linker.
                    wky_menu model = new wky_menu();
                    model.Name = fname;
                    model.Describe = fremark;
                    model.Picture = pictures;
                    model.Linker = purl;
                    model.Color = colors;
                    model.Sort = sort;
                    model.Color1 = colors1;
                    model.Color2 = colors2;
                    model.Zhiling = zhiling;
                    model.IsAd = isad;

                    dbcontext.wky_menu.Add(model);
                    // A count above zero after Add means the new row was inserted.
                    if ((dbcontext.SaveChanges() > 0))
                    {
                        return Json(new jsonback(true, "添加成功"));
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
        /// 修改
        /// </summary>
        /// <returns></returns>
        public ActionResult MenuEdit(int id)
        {
            using (SPContext dbcontext = new SPContext())
            {
                Code.PubVar.AdminViewLogin(Request);
                // Loads the row so the edit form can be pre-filled.
                wky_menu model = dbcontext.wky_menu.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(model);
            }
        }
        /// <summary>
        /// 修改（提交）
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult MenuEdit_Action(int id, string fname, string fremark, string pictures, string purl, string colors, int sort, string colors1, string colors2, string zhiling, int isad)
        {
            using (SPContext dbcontext = new SPContext())
            {
                try
                {
                    if (!Code.PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(fname, fremark, pictures, purl, colors))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // The entity is tracked by this context, so assigning its properties and
                    // calling SaveChanges updates the row in place.
                    wky_menu model = dbcontext.wky_menu.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        model.Name = fname;
                        model.Describe = fremark;
                        model.Picture = pictures;
                        model.Linker = purl;
                        model.Color = colors;
                        model.Sort = sort;

                        model.Color1 = colors1;
                        model.Color2 = colors2;
                        model.Zhiling = zhiling;
                        model.IsAd = isad;
                        // With change tracking, resubmitting exactly the stored values issues no
                        // update. SaveChanges then returns 0, and the reply is the failure message
                        // even though the row is intact.
                        if ((dbcontext.SaveChanges() > 0))
                        {
                            return Json(new jsonback(true, "修改成功"));
                        }
                        else
                        {
                            return Json(new jsonback(false, "修改失败"));
                        }
                    }
                    else
                    {
                        // No row has this id, so nothing is saved.
                        return Json(new jsonback(false, "记录不存在"));
                    }

                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion
    }
}
