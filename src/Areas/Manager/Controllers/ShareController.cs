/*
 * Runs the admin pages that offer, accept and cancel sharing of menu columns (web_classtype) and
 * album folders (web_album). For each kind, the "not yet accepted" list pages over rows with
 * IsShare 1. It drops any row whose Id already appears as the FromId of a row with BelongId 0.
 * Accepting writes a row with BelongId 0 and FromId set to the source Id, which then shows in the
 * "shared" list. Cancelling removes that row, so its source can be offered again. Each action
 * opens and disposes its own SPContext, and each list action passes ten rows, the total count and
 * the pager HTML to its view through ViewBag.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

#endregion

namespace SharePint.Areas.Manager.Controllers
{
    /// <summary>
    /// Each action follows the same shape: a PubVar login check, a query, then either a paged view
    /// or a jsonback JSON reply. The class holds no fields, so nothing is kept between requests.
    /// </summary>
    public class ShareController : Controller
    {
        #region 菜单栏目共享------开始

        #region 菜单栏目共享

        /// <summary>
        ///     菜单栏目共享
        /// </summary>
        /// <returns></returns>
        public ActionResult ClassTypeShareNo()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                const int pageSize = 10;
                var pageNumber = 1;
                // A missing page value makes int.Parse throw on null, and text such as "abc"
                // throws a format error. Both land in the catch and give page 1, as does a zero or
                // negative value such as page=-3.
                try
                {
                    pageNumber = int.Parse(Request.QueryString["page"]);
                    if (pageNumber <= 0) pageNumber = 1;
                }
                catch
                {
                    pageNumber = 1;
                }
                List<int> ids = new List<int>();
                // Collects the FromId of every accepted row (BelongId 0, non-zero creator and
                // source), so the query below can hide sources already taken. With no such rows,
                // ids stays empty and nothing is hidden.
                var k = db.web_classtype.Where(m => m.BelongId == 0 && m.CreatId != 0 && m.FromId != 0);
                if (k.Any())
                {
                    foreach (var v in k)
                    {
                        ids.Add(v.FromId);
                    }
                }
                // Offered rows are those shared (IsShare 1) by a non-zero creator, minus the
                // accepted sources. Ordering by Id gives the pager a fixed sequence across pages.
                var classList = db.web_classtype.Where(m => m.IsShare == 1 && m.CreatId != 0).Where(m => !ids.Contains(m.Id))
                                .OrderBy(m => m.Id);

                // record counts the whole filtered query, not just one page. With ten rows a page,
                // page 3 holds the 21st to 30th rows.
                int record = classList.Count();
                var list = classList.ToPagedList(pageNumber, pageSize);
                ///加上page=1
                var dt = Request.RawUrl;
                // The pager always gets a URL carrying a page parameter. For example,
                // /Manager/Share/ClassTypeShareNo becomes .../ClassTypeShareNo?page=1, while a URL
                // already holding ?x=2 gets &page=1 appended.
                if (Request.QueryString["page"] == null)
                {
                    if (dt.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        dt = dt + "&page=1";
                    }
                    else
                    {
                        dt = dt + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml =
                    PageCommand.CreateInstance().pageNav(pageNumber, pageSize, record, dt);
                ViewBag.count = record;
                ViewBag.list = list.ToList();
                return View();
            }
        }

        #region 接受菜单栏目共享

        /// <summary>
        ///     接受菜单栏目共享
        /// </summary>
        /// <param name="id">栏目编号</param>
        /// <returns></returns>
        public JsonResult ClassTypeShareNo_Shared(int id)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    // Login and permission are checked before any database read, and a refusal
                    // comes back as a JSON message rather than an exception.
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var q = db.web_classtype.FirstOrDefault(c => c.Id == id);
                    if (q != null)
                    {
                        // add is the same object as q, so the field changes below are made on the
                        // loaded entity before it is passed to Add.
                        var add = q;
                        // BelongId 0 with FromId = id is exactly what ClassTypeShare lists and
                        // what ClassTypeShareNo excludes. After saving, the source leaves the
                        // offered list. IsShare 0 stops the accepted row from being offered
                        // itself. CreatId stays as loaded, and both lists need it non-zero.
                        add.BelongId = 0;
                        add.FromId = id;
                        add.IsShare = 0;
                        db.web_classtype.Add(add);
                        var count = db.SaveChanges();
                        // SaveChanges returns the number of rows written, and zero is reported as
                        // a failed acceptance.
                        return Json(count <= 0 ? new jsonback(false, "接受共享失败") : new jsonback(true, "接受共享成功"));
                    }
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion

        #endregion

        #region 共享的菜单栏目

        /// <summary>
        ///     共享的菜单栏目
        /// </summary>
        /// <returns></returns>
        public ActionResult ClassTypeShare()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                const int pageSize = 10;
                var pageNumber = 1;
                // Uses the same page parsing as ClassTypeShareNo: a value that is missing,
                // unparsable or below 1 gives page 1.
                try
                {
                    pageNumber = int.Parse(Request.QueryString["page"]);
                    if (pageNumber <= 0) pageNumber = 1;
                }
                catch
                {
                    pageNumber = 1;
                }
                // Only accepted rows appear here. The filter is the same one ClassTypeShareNo uses
                // to build its exclusion list, so the two pages never show the same row.
                var classList = db.web_classtype.Where(m => m.BelongId == 0 && m.CreatId != 0 && m.FromId != 0).OrderBy(m => m.Id);

                int record = classList.Count();
                var list = classList.ToPagedList(pageNumber, pageSize);
                ///加上page=1
                var dt = Request.RawUrl;
                // Appends page=1 to the pager URL when it is absent, with ? or & chosen by whether
                // a query string is already present.
                if (Request.QueryString["page"] == null)
                {
                    if (dt.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        dt = dt + "&page=1";
                    }
                    else
                    {
                        dt = dt + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml =
                    PageCommand.CreateInstance().pageNav(pageNumber, pageSize, record, dt);
                ViewBag.count = record;
                ViewBag.list = list.ToList();
                return View();
            }
        }

        #region 取消菜单栏目共享

        /// <summary>
        ///     取消菜单栏目共享
        /// </summary>
        /// <param name="id">栏目编号</param>
        /// <returns></returns>
        public JsonResult ClassTypeShare_Shared(int id)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // The BelongId 0 condition limits removal to accepted rows. An Id whose row
                    // has another BelongId gets the 编号错误 reply.
                    var q = db.web_classtype.FirstOrDefault(c => c.Id == id && c.BelongId == 0);
                    if (q != null)
                    {
                        // Once this row is gone, its FromId drops out of ClassTypeShareNo's
                        // exclusion list, so the source, if still IsShare 1, is offered again.
                        db.web_classtype.Remove(q);
                        var count = db.SaveChanges();
                        return Json(count <= 0 ? new jsonback(false, "取消共享失败") : new jsonback(true, "取消共享成功"));
                    }
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion

        #endregion

        #endregion

        #region 菜单栏目共享------结束

        #endregion

        #region 菜单相册夹共享------开始

        #region 菜单相册夹共享

        /// <summary>
        ///     菜单相册夹共享
        /// </summary>
        /// <returns></returns>
        public ActionResult AlbumShareNo()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                const int pageSize = 10;
                var pageNumber = 1;
                // The page parsing matches the column pages, with page 1 used for missing,
                // unparsable or non-positive values.
                try
                {
                    pageNumber = int.Parse(Request.QueryString["page"]);
                    if (pageNumber <= 0) pageNumber = 1;
                }
                catch
                {
                    pageNumber = 1;
                }
                List<int> ids = new List<int>();
                // Applies the same exclusion scheme as ClassTypeShareNo to web_album: album Ids
                // already recorded as FromId of an accepted album are hidden below.
                var k = db.web_album.Where(m => m.BelongId == 0 && m.CreatId != 0 && m.FromId != 0);
                if (k.Any())
                {
                    foreach (var v in k)
                    {
                        ids.Add(v.FromId);
                    }
                }
                // Offered albums are those with IsShare 1 and a non-zero creator that no accepted
                // album points back to.
                var albumList = db.web_album.Where(m => m.IsShare == 1 && m.CreatId != 0).Where(m => !ids.Contains(m.Id))
                                  .OrderBy(m => m.Id);

                int record = albumList.Count();
                var list = albumList.ToPagedList(pageNumber, pageSize);
                ///加上page=1
                var dt = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (dt.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        dt = dt + "&page=1";
                    }
                    else
                    {
                        dt = dt + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml =
                    PageCommand.CreateInstance().pageNav(pageNumber, pageSize, record, dt);
                ViewBag.count = record;
                ViewBag.list = list.ToList();
                // Columns with BelongId 0, ordered by Sort and then Id, go to the view as the
                // choices for the cid column when an album is accepted.
                ViewBag.ClassList = db.web_classtype.Where(m => m.BelongId == 0).OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();
                return View();
            }
        }

        #region 接受菜单相册夹共享

        /// <summary>
        ///     接受菜单相册夹共享
        /// </summary>
        /// <param name="id">相册编号</param>
        /// <param name="cid">存放栏目编号</param>
        /// <returns></returns>
        public JsonResult AlbumShareNo_Shared(int id, int cid)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var q = db.web_album.FirstOrDefault(c => c.Id == id);
                    if (q != null)
                    {
                        // q and add are one object. Besides the fields the column version sets,
                        // the album is placed in column cid before being passed to Add.
                        var add = q;
                        q.ClassId = cid;
                        add.BelongId = 0;
                        // FromId = id and BelongId 0 make the album appear in AlbumShare and
                        // vanish from AlbumShareNo after saving.
                        add.FromId = id;
                        add.IsShare = 0;
                        db.web_album.Add(add);
                        var count = db.SaveChanges();
                        return Json(count <= 0 ? new jsonback(false, "接受共享失败") : new jsonback(true, "接受共享成功"));
                    }
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion

        #endregion

        #region 共享的菜单相册夹

        /// <summary>
        ///     共享的菜单相册夹
        /// </summary>
        /// <returns></returns>
        public ActionResult AlbumShare()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                const int pageSize = 10;
                var pageNumber = 1;
                // Parses the page the same way, falling back to page 1 on anything missing,
                // unparsable or below 1.
                try
                {
                    pageNumber = int.Parse(Request.QueryString["page"]);
                    if (pageNumber <= 0) pageNumber = 1;
                }
                catch
                {
                    pageNumber = 1;
                }
                // Lists accepted albums using the same filter AlbumShareNo uses for its exclusion
                // list.
                var albumList = db.web_album.Where(m => m.BelongId == 0 && m.CreatId != 0 && m.FromId != 0).OrderBy(m => m.Id);

                int record = albumList.Count();
                var list = albumList.ToPagedList(pageNumber, pageSize);
                ///加上page=1
                var dt = Request.RawUrl;
                // Ensures the pager URL carries a page parameter, adding ?page=1 or &page=1 as the
                // URL requires.
                if (Request.QueryString["page"] == null)
                {
                    if (dt.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        dt = dt + "&page=1";
                    }
                    else
                    {
                        dt = dt + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml =
                    PageCommand.CreateInstance().pageNav(pageNumber, pageSize, record, dt);
                ViewBag.count = record;
                ViewBag.list = list.ToList();
                return View();
            }
        }

        #region 取消菜单相册夹共享

        /// <summary>
        ///     取消菜单相册夹共享
        /// </summary>
        /// <param name="id">相册编号</param>
        /// <returns></returns>
        public JsonResult AlbumShare_Shared(int id)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // Removal is limited to albums with BelongId 0. Deleting one returns its
                    // source album to the AlbumShareNo list if that source still has IsShare 1.
                    var q = db.web_album.FirstOrDefault(c => c.Id == id && c.BelongId == 0);
                    if (q != null)
                    {
                        db.web_album.Remove(q);
                        // A zero row count from SaveChanges is reported as a failed cancellation.
                        var count = db.SaveChanges();
                        return Json(count <= 0 ? new jsonback(false, "取消共享失败") : new jsonback(true, "取消共享成功"));
                    }
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion

        #endregion

        #endregion

        #region 菜单相册夹共享------结束

        #endregion
    }
}
