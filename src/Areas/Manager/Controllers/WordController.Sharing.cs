/*
 * Admin pages for sharing word records between users, each backed by a short-lived SPContext.
 * WordSharedNo lists every record marked as shared that has not yet been accepted.
 * WordSharedNo_Shared accepts one by saving a copy with FromId set to the source Id. WordShared
 * lists those accepted copies, and WordShared_Shared deletes one, which puts its source back into
 * the first list once no other copy points to it. Both list pages read the page number from the
 * query string and show 10 rows per page, and WordImport only loads the admin and permission data
 * for its view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    /// <summary>
    /// Word控制器
    /// </summary>
    public partial class WordController : Controller
    {
      

        #region 分享空间

        /// <summary>
        /// 分享空间
        /// </summary>
        /// <returns></returns>
        public ActionResult WordSharedNo()
        {
            // All queries run inside this using block, and the page is turned into a list before
            // the block ends, so the view never touches the disposed context.
            using (SPContext spc = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);

                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Finds the cached permission type whose pt_id matches the admin's p_ptid; it is
                // null when nothing matches.
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance()
                        .Getpermissiontype()
                        .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pageSize = 10;
                var pageIndex = 1;
                // A missing, non-numeric or non-positive page value falls back to 1: int.Parse
                // throws on null or "abc", both caught below, and "-3" passes parsing but is then
                // reset to 1.
                try
                {
                    pageIndex = int.Parse(Request.QueryString["page"]);
                    if (pageIndex <= 0)
                    {
                        pageIndex = 1;
                    }
                }
                catch (Exception)
                {
                    pageIndex = 1;
                }


                // Gathers the FromId of every accepted copy (BelongId 0, CreatId and FromId
                // non-zero), so the query below can hide source records that already have a copy.
                var ids = new List<int>();
                var sls = spc.web_word.Where(m => m.BelongId == 0 && m.CreatId != 0 && m.FromId != 0);
                if (sls.Any())
                {
                    foreach (var cll in sls)
                    {
                        ids.Add(cll.FromId);
                    }
                }
                // Shared records with a creator, minus those already accepted: if a copy with
                // FromId 7 exists, record 7 is left out. The OrderBy is needed because Entity
                // Framework cannot skip rows for paging on an unordered query.
                var dbs = spc.web_word.Where(m=>m.IsShare==1&&m.CreatId!=0).Where(m=>!ids.Contains(m.Id)).OrderBy(m => m.Id);
                var count = dbs.Count();
                // The page index starts at 1, so page 3 with size 10 returns rows 21 to 30. The
                // total comes from the separate Count above and drives the page navigation.
                var list = dbs.ToPagedList(pageIndex, pageSize);

                var pageAction = Request.RawUrl;
                // Makes sure the navigation base URL carries a page parameter: "/x" becomes
                // "/x?page=1" and "/x?a=2" becomes "/x?a=2&page=1"; a URL that already has page is
                // kept as it is.
                if (Request.QueryString["page"] == null)
                {
                    if (pageAction.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        pageAction = pageAction + "&page=1";
                    }
                    else
                    {
                        pageAction = pageAction + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, count,
                    pageAction);
                ViewBag.count = count;

                ViewBag.list = list.ToList();

                // Class types are sorted by Sort and then Id, style types by Sort only; both keep
                // only rows with BelongId 0.
                ViewBag.ClassList =
                    spc.web_classtype.Where(m => m.BelongId == 0).OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();
                ViewBag.StyleList = spc.web_styletype.Where(m => m.BelongId == 0).OrderBy(m => m.Sort).ToList();

                return View();
            }
        }

        /// <summary>
        /// 分享 接受
        /// </summary>
        /// <param name="id"></param>
        /// <param name="cid"></param>
        /// <param name="aid"></param>
        /// <param name="fid"></param>
        /// <returns></returns>
        public JsonResult WordSharedNo_Shared(int id, int cid, int aid, int fid)
        {
            using (SPContext spc = new SPContext())
            {
                try
                {
                    // The login and permission check runs before any database lookup, and a
                    // failure returns a JSON error rather than a redirect.
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }

                    var model = spc.web_word.FirstOrDefault(c => c.Id == id);

                    if (model != null)
                    {

                        // The copy takes the content and creator of the source, the class, album
                        // and style chosen by the caller, and FromId pointing back to the source.
                        // Its views are reset, it has an empty image object, and IsShare is 0, so
                        // the copy never appears as a shared record itself. Nothing checks for an
                        // existing copy, so accepting twice makes two.
                        var nmodel = new web_word()
                        {
                            ClassId = cid,
                            AlbumId = aid,
                            StyleId = fid,
                            CreatId = model.CreatId,
                            FromId = model.Id,
                            BelongId = 0,
                            Content = model.Content,
                            Views = 0,
                            CreatOption = "接受共享",
                            CreatTime = DateTime.Now,
                            UpdatTime = DateTime.Now,
                            IsMsg = 0,
                            Images = "{}",
                            IsShare = 0
                        };
                        spc.web_word.Add(nmodel);

                        // SaveChanges returns the number of rows written, and any count of zero or
                        // less is reported as a failure.
                        return Json(spc.SaveChanges() <= 0
                            ? new jsonback(false, "接受共享失败", null)
                            : new jsonback(true, "接受共享成功", null));
                    }
                    return Json(new jsonback(false, "编号错误", null));
                }
                catch (Exception)
                {
                    // Any exception, including a database error during save, is turned into a
                    // generic JSON failure instead of an error page.
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
        #endregion
        #region 我的共享

        /// <summary>
        /// 我的共享
        /// </summary>
        /// <returns></returns>
        public ActionResult WordShared()
        {
            using (SPContext spc = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);

                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance()
                        .Getpermissiontype()
                        .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pageSize = 10;
                var pageIndex = 1;
                try
                {
                    pageIndex = int.Parse(Request.QueryString["page"]);
                    if (pageIndex <= 0)
                    {
                        pageIndex = 1;
                    }
                }
                catch (Exception)
                {
                    pageIndex = 1;
                }

                // Uses the same filter that WordSharedNo uses to build its exclusion list, so
                // these rows are exactly the ones that hide their sources there.
                var dbs = spc.web_word.Where(m => m.BelongId == 0 && m.CreatId != 0 && m.FromId != 0).OrderBy(m => m.Id);
                var count = dbs.Count();
                var list = dbs.ToPagedList(pageIndex, pageSize);

                var pageAction = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (pageAction.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        pageAction = pageAction + "&page=1";
                    }
                    else
                    {
                        pageAction = pageAction + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, count,
                    pageAction);
                ViewBag.count = count;

                ViewBag.list = list.ToList();

                return View();
            }
        }

        /// <summary>
        /// 分享 取消
        /// </summary>
        public JsonResult WordShared_Shared(int id)
        {
            using (SPContext spc = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }

                    // Only records with BelongId 0 can be deleted through this action; any other
                    // id returns the invalid-number response.
                    var model = spc.web_word.FirstOrDefault(c => c.Id == id&&c.BelongId==0);

                    if (model != null)
                    {
                        // Deleting the copy removes its FromId from the exclusion list, so the
                        // source shows up again in WordSharedNo unless another copy still points
                        // to it.
                        spc.web_word.Remove(model);

                        return Json(spc.SaveChanges() <= 0
                            ? new jsonback(false, "取消共享失败", null)
                            : new jsonback(true, "取消共享成功", null));
                    }
                    return Json(new jsonback(false, "编号错误", null));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
        #endregion

        #region word批量导入
        /// <summary>
        /// WORD批量导入  
        /// </summary>
        /// <returns></returns>
        public ActionResult WordImport()
        {
            // Does the same login and permission setup as the list pages but opens no database
            // context, because the view only needs the admin data.
            PubVar.AdminViewLogin(HttpContext.Request);

            var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
            var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

            ViewBag.adminmodel = adminmodel;
            ViewBag.permissionmodel = permissionmodel;
            ViewBag.permissiontypemodel =
                WebCache.CreateInstance()
                    .Getpermissiontype()
                    .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

            return View();
        }

        #endregion
    }
}
