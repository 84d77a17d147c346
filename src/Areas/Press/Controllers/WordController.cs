/*
 * Serves the press-side pages and AJAX endpoints that manage four kinds of records, each scoped to
 * the logged-in press user: style categories (web_styletype), class categories (web_classtype),
 * albums (web_album), and words (web_word) with their attached images (web_file), plus a read-only
 * profit listing. Every action opens its own SPContext, checks login through PubVar, reads the
 * current press_user, and filters every lookup by BelongId == user.Id (PressId for profits). Page
 * actions pass lists and pager HTML through ViewBag, while POST actions return a jsonback carrying
 * a success flag and a message. Share toggles cascade downward: a class category passes its flag
 * to its albums and their words, and an album passes its flag to its words.
 */
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Areas.Press.Controllers
{
    /// <summary>
    /// 印文管理
    /// </summary>
    public class WordController : Controller
    {
        #region 印文大类管理
        /// <summary>
        /// 印文大类管理
        /// </summary>
        /// <returns></returns>
        public ActionResult StyleTypeList()
        {
            // A fresh context is created for each request and disposed at the end of the using
            // block, so no tracked entity is shared between actions.
            using (var db = new SPContext())
            {
                // Page actions run the view-level login check first. GetLoginPress then supplies
                // the user whose Id scopes every query below.
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                // Each list page shows a fixed ten rows.
                int pagesize = 10;
                int pageindex = 1;
                // Convert.ToInt32 turns a missing page parameter into 0, which the check below
                // raises to 1. Text such as "abc" throws, and the catch also falls back to 1. For
                // example, ?page=-3 gives 1 and ?page=4 gives 4.
                try
                {
                    pageindex = Convert.ToInt32(Request.QueryString["page"]);
                    if (pageindex <= 0)
                    {
                        pageindex = 1;
                    }
                }
                catch
                {
                    pageindex = 1;
                }
                // Ordering by Sort and then by Id gives a stable order, so rows with equal Sort
                // values keep the same page across requests.
                var items = db.web_styletype.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ThenBy(m => m.Id);
                // Count runs as its own query on the owner-filtered set. The result feeds both the
                // pager and ViewBag.count.
                int total = items.Count();
                // ToPagedList skips (pageindex - 1) * pagesize rows. Page 3 with size 10 shows
                // rows 21–30, and a page past the end gives an empty list.
                var list = items.ToPagedList(pageindex, pagesize);
                // RawUrl keeps any existing query parameters, so the pager links built from it
                // carry them forward.
                var urlreq = Request.RawUrl;
                // When no page parameter was sent, page=1 is appended so the pager always has a
                // page value in the URL. Because the URL starts with the path, an index above 0
                // means a query string already exists, and '&' is used. "/x?a=1" becomes
                // "/x?a=1&page=1", and "/x" becomes "/x?page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (urlreq.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        urlreq += "&page=1";
                    }
                    else
                    {
                        urlreq += "?page=1";
                    }
                }
                // pageNav builds the pager markup from the current page, the page size, the
                // filtered total and the adjusted URL.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, total, urlreq);//绑定分页控件
                ViewBag.count = total;//赋值总数量
                // The page is read into a list here, while the context is still open, because the
                // view renders after the using block has disposed it.
                ViewBag.list = list.ToList();
                return View();
            }
        }
        /// <summary>
        /// 删除印文大类
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult StyleTypeDel()
        {
            // The list page's delete button calls this JSON endpoint. The anti-forgery attribute
            // requires the posted token before the action runs.
            using (var db = new SPContext())
            {
                try
                {
                    // PressActionLogin returns a bool. When it is false, a JSON error is returned
                    // instead of a redirect, so the AJAX caller can show the message.
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // ids arrives as comma-separated text, for example "3,7,12", which StrsToInts
                    // turns into an int array.
                    string ids = Request.Params["ids"];
                    int[] uids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    // An empty id list is rejected before the database is touched.
                    if (uids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    // Each id is looked up one query at a time together with the owner filter. Ids
                    // that do not exist or belong to another user are skipped silently.
                    foreach (var uid in uids)
                    {
                        var item = db.web_styletype.FirstOrDefault(c => c.Id == uid && c.BelongId == user.Id);
                        if (item != null)
                        {
                            db.web_styletype.Remove(item);
                        }
                    }
                    // All removals are committed by one SaveChanges, which returns the number of
                    // affected rows. If none of the ids matched, the result is 0 and the response
                    // is a failure. If some matched, the response is a success even though others
                    // were skipped.
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    // Any exception, including a database error, is reduced to a generic
                    // system-error message. No exception details reach the client.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 印文大类是否共享
        /// </summary>
        /// <param name="id"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult StyleTypeShare(int id, int flag)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // The record is found only if it belongs to the caller. A foreign id gets the
                    // same "编号错误" reply as a missing one.
                    var item = db.web_styletype.FirstOrDefault(c => c.Id == id && c.BelongId == user.Id);
                    if (item != null)
                    {
                        // flag is written exactly as posted. No value check is made here.
                        item.IsShare = flag;
                        // If flag equals the stored IsShare, the change tracker sees no change and
                        // SaveChanges returns 0, so re-sending the current state yields "设置失败".
                        return Json(db.SaveChanges() <= 0 ? new jsonback(false, "设置失败") : new jsonback(true, "设置成功"));
                    }
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 添加印文大类
        /// </summary>
        /// <returns></returns>
        public ActionResult StyleTypeAdd()
        {
            // Only the login check runs here. The form posts to StyleTypeAdd_Action.
            PubVar.PressViewLogin(this.HttpContext.Request);
            return View();
        }
        /// <summary>
        /// 提交添加印文大类
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="purl"></param>
        /// <param name="fremark"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult StyleTypeAdd_Action(string fname, string purl, string fremark, int sort)
        {
            // ValidateInput(false) on this action lets markup in the posted fields pass ASP.NET
            // request validation. Of the posted fields, only fname then goes through isString.
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // A failed isString check on fname rejects the request before anything is
                    // added. purl and fremark are stored as sent.
                    if (!ValidataCommand.CreateInstance().isString(fname))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    #region 创建对象，添加印文大类
                    // The new category is owned and created by the current user and starts
                    // unshared (IsShare 0). Its sort value is stored as sent.
                    db.web_styletype.Add(new web_styletype()
                    {
                        Name = fname,
                        Image = purl,
                        Remark = fremark,
                        Sort = sort,
                        BelongId = user.Id,
                        IsShare = 0,
                        CreatId = user.Id
                    });
                    // An insert affects at least one row, so a result of 0 or less reports "添加失败".
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "添加失败") : new jsonback(true, "添加成功"));
                    #endregion
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 编辑印文大类
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult StyleTypeEdit(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                // The id is accepted only when it belongs to the logged-in user.
                var item = db.web_styletype.FirstOrDefault(c => c.Id == id && c.BelongId == user.Id);
                if (item == null)
                {
                    // A missing or foreign id sends the browser to the shared error page.
                    Response.Redirect("/Manager/Admin/Error");
                }
                // The view receives the owned category as its model and fills the edit form with
                // it.
                return View(item);
            }
        }
        /// <summary>
        /// 提交编辑印文大类
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fname"></param>
        /// <param name="purl"></param>
        /// <param name="fremark"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult StyleTypeEdit_Action(int id, string fname, string purl, string fremark, int sort)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    if (!ValidataCommand.CreateInstance().isString(fname))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // The update goes through the same owner filter, so posting another user's id
                    // returns "记录不存在".
                    var item = db.web_styletype.FirstOrDefault(m => m.Id == id && m.BelongId == user.Id);
                    if (item != null)
                    {
                        // Only the four form fields change. BelongId, CreatId and IsShare keep
                        // their stored values.
                        item.Name = fname;
                        item.Image = purl;
                        item.Remark = fremark;
                        item.Sort = sort;
                        // Saving unchanged values affects no rows, so an edit that changes nothing
                        // reports "修改失败".
                        return Json(db.SaveChanges() <= 0 ? new jsonback(false, "修改失败") : new jsonback(true, "修改成功"));
                    }
                    else
                    {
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

        #region 文印专辑大类管理
        /// <summary>
        /// 文印专辑大类管理
        /// </summary>
        /// <returns></returns>
        public ActionResult ClassTypeList()
        {
            // Class categories use the same list pattern as style categories, reading from
            // web_classtype instead.
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                int pagesize = 10;
                int pageindex = 1;
                try
                {
                    pageindex = Convert.ToInt32(Request.QueryString["page"]);
                    if (pageindex <= 0)
                    {
                        pageindex = 1;
                    }
                }
                catch
                {
                    pageindex = 1;
                }
                // The query is scoped by owner and sorted by Sort then Id, the same order used for
                // the album form's dropdown in AlbumAdd and AlbumEdit.
                var items = db.web_classtype.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ThenBy(m => m.Id);
                int total = items.Count();
                var list = items.ToPagedList(pageindex, pagesize);
                var urlreq = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (urlreq.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        urlreq += "&page=1";
                    }
                    else
                    {
                        urlreq += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, total, urlreq);//绑定分页控件
                ViewBag.count = total;//赋值总数量
                // The list is read before the context is disposed, for the same reason as in
                // StyleTypeList.
                ViewBag.list = list.ToList();
                return View();
            }
        }
        /// <summary>
        /// 删除文印专辑大类
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult ClassTypeDel()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    string ids = Request.Params["ids"];
                    // The ids come in as comma-separated text, parsed the same way as in
                    // StyleTypeDel.
                    int[] uids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (uids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    foreach (var uid in uids)
                    {
                        // The lookup is owner-scoped, so only the caller's categories can be
                        // removed.
                        var item = db.web_classtype.FirstOrDefault(c => c.Id == uid && c.BelongId == user.Id);
                        if (item != null)
                        {
                            // Only the category rows are removed here. Albums whose ClassId points
                            // at them are not changed by this code.
                            db.web_classtype.Remove(item);
                        }
                    }
                    // All removals are committed together, and 0 affected rows means none of the
                    // ids matched.
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 文印专辑大类是否共享
        /// </summary>
        /// <param name="id"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult ClassTypeShare(int id, int flag)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // The category is located with the owner filter before any cascade starts.
                    var item = db.web_classtype.FirstOrDefault(c => c.Id == id && c.BelongId == user.Id);
                    if (item != null)
                    {
                        // The category's own flag is set first. The albums and words below are
                        // then given the same value.
                        item.IsShare = flag;
                        //更新下面的专辑和印文共享状态
                        var albums = db.web_album.Where(m => m.BelongId == user.Id && m.ClassId == id);
                        if (albums.Any())
                        {
                            // Each album gets the new flag, then its owned words are queried and
                            // given the flag as well.
                            foreach (web_album album in albums)
                            {
                                album.IsShare = flag;
                                var words = db.web_word.Where(m => m.BelongId == user.Id && m.AlbumId == album.Id);
                                if (words.Any())
                                {
                                    foreach (web_word word in words)
                                    {
                                        word.IsShare = flag;
                                    }
                                }
                            }
                        }

                        // The category, album and word changes are committed by one SaveChanges.
                        // For example, a category with two albums of three words each can update
                        // up to nine rows. The result is 0, and so a failure reply, only when
                        // every one of them already held the flag.
                        return Json(db.SaveChanges() <= 0 ? new jsonback(false, "设置失败") : new jsonback(true, "设置成功"));
                    }
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 添加文印专辑大类
        /// </summary>
        /// <returns></returns>
        public ActionResult ClassTypeAdd()
        {
            // Only the login check runs. The form posts to ClassTypeAdd_Action.
            PubVar.PressViewLogin(this.HttpContext.Request);
            return View();
        }
        /// <summary>
        /// 提交添加文印专辑大类
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="purl"></param>
        /// <param name="fremark"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ClassTypeAdd_Action(string fname, string purl, string fremark, int sort)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // isString is applied to fname only. purl and fremark are stored as sent.
                    if (!ValidataCommand.CreateInstance().isString(fname))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    #region 创建对象，添加文印专辑大类
                    // The new class category starts unshared and is owned and created by the
                    // current user, like a new style category.
                    db.web_classtype.Add(new web_classtype()
                    {
                        Name = fname,
                        Image = purl,
                        Remark = fremark,
                        Sort = sort,
                        BelongId = user.Id,
                        IsShare = 0,
                        CreatId = user.Id
                    });
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "添加失败") : new jsonback(true, "添加成功"));
                    #endregion
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 编辑文印专辑大类
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult ClassTypeEdit(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                // The id is resolved only within the caller's categories, and a miss redirects to
                // the error page.
                var item = db.web_classtype.FirstOrDefault(c => c.Id == id && c.BelongId == user.Id);
                if (item == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(item);
            }
        }
        /// <summary>
        /// 提交编辑文印专辑大类
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fname"></param>
        /// <param name="purl"></param>
        /// <param name="fremark"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ClassTypeEdit_Action(int id, string fname, string purl, string fremark, int sort)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    if (!ValidataCommand.CreateInstance().isString(fname))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // The update is owner-scoped, so another user's id yields "记录不存在".
                    var item = db.web_classtype.FirstOrDefault(m => m.Id == id && m.BelongId == user.Id);
                    if (item != null)
                    {
                        // Only the name, image, remark and sort change. The sharing flag is left
                        // as it is, and so are the flags on the category's albums and words.
                        item.Name = fname;
                        item.Image = purl;
                        item.Remark = fremark;
                        item.Sort = sort;
                        return Json(db.SaveChanges() <= 0 ? new jsonback(false, "修改失败") : new jsonback(true, "修改成功"));
                    }
                    else
                    {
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

        #region 文印专辑管理
        /// <summary>
        /// 文印专辑管理
        /// </summary>
        /// <returns></returns>
        public ActionResult AlbumList()
        {
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                int pagesize = 10;
                int pageindex = 1;
                try
                {
                    pageindex = Convert.ToInt32(Request.QueryString["page"]);
                    if (pageindex <= 0)
                    {
                        pageindex = 1;
                    }
                }
                catch
                {
                    pageindex = 1;
                }
                // Albums are listed with the same owner filter and Sort-then-Id order as the
                // category lists.
                var items = db.web_album.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ThenBy(m => m.Id);
                int total = items.Count();
                var list = items.ToPagedList(pageindex, pagesize);
                var urlreq = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (urlreq.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        urlreq += "&page=1";
                    }
                    else
                    {
                        urlreq += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, total, urlreq);//绑定分页控件
                ViewBag.count = total;//赋值总数量
                // The list is read before the context closes, so the view can still use it after
                // disposal.
                ViewBag.list = list.ToList();
                return View();
            }
        }
        /// <summary>
        /// 删除文印专辑
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult AlbumDel()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    string ids = Request.Params["ids"];
                    // The comma-separated ids are turned into integers. An empty result is
                    // rejected on the next line.
                    int[] uids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (uids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    foreach (var uid in uids)
                    {
                        // Each id must belong to the caller. Unmatched ids are skipped without an
                        // error.
                        var item = db.web_album.FirstOrDefault(c => c.Id == uid && c.BelongId == user.Id);
                        if (item != null)
                        {
                            // Only album rows are removed. Words that reference the album through
                            // AlbumId are not touched by this code.
                            db.web_album.Remove(item);
                        }
                    }
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 文印专辑是否共享
        /// </summary>
        /// <param name="id"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult AlbumShare(int id, int flag)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // Only an album owned by the caller can have its share flag changed.
                    var item = db.web_album.FirstOrDefault(c => c.Id == id && c.BelongId == user.Id);
                    if (item != null)
                    {
                        item.IsShare = flag;
                        //同步更新下面的印文状态
                        var words = db.web_word.Where(m => m.BelongId == user.Id && m.AlbumId == id);
                        if (words.Any())
                        {
                            foreach (web_word word in words)
                            {
                                word.IsShare = flag;
                            }
                        }
                        // The album and its words are committed together, and 0 affected rows
                        // means all of them already held the flag.
                        return Json(db.SaveChanges() <= 0 ? new jsonback(false, "设置失败") : new jsonback(true, "设置成功"));
                    }
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 添加文印专辑
        /// </summary>
        /// <returns></returns>
        public ActionResult AlbumAdd()
        {
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                // Fills the category dropdown for the album form with the caller's class
                // categories, in the same order as ClassTypeList.
                ViewBag.ClassList = db.web_classtype.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();
                return View();
            }
        }
        /// <summary>
        /// 提交添加文印专辑
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="fremark"></param>
        /// <param name="pimg"></param>
        /// <param name="classid"></param>
        /// <param name="ftroduce"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult AlbumAdd_Action(string fname, string fremark, string pimg, int classid, string ftroduce, int sort, string imga)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // isString is run over both fname and ftroduce. If either fails, the album is
                    // not created.
                    if (!ValidataCommand.CreateInstance().isString(fname, ftroduce))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    #region 创建对象
                    // UserId is left null, and PersonName is copied from the press user's Name at
                    // the moment of creation. AddTime uses the server's local clock. New albums
                    // start unshared.
                    db.web_album.Add(new web_album()
                    {
                        Name = fname,
                        Remark = fremark,
                        Image = pimg,
                        ClassId = classid,
                        PersonName = user.Name,
                        UserId = null,
                        Introduce = ftroduce,
                        Sort = sort,
                        AddTime = DateTime.Now,
                        ImageA = imga,
                        BelongId = user.Id,
                        IsShare = 0,
                        CreatId = user.Id
                    });
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "添加失败") : new jsonback(true, "添加成功"));
                    #endregion
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 编辑文印专辑
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult AlbumEdit(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                // The album must belong to the caller. Otherwise the browser is redirected to the
                // error page.
                var item = db.web_album.FirstOrDefault(c => c.Id == id && c.BelongId == user.Id);
                if (item == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                // The edit form gets the same category dropdown as the add form.
                ViewBag.ClassList = db.web_classtype.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();
                return View(item);
            }
        }
        /// <summary>
        /// 提交编辑文印专辑
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fname"></param>
        /// <param name="fremark"></param>
        /// <param name="pimg"></param>
        /// <param name="classid"></param>
        /// <param name="ftroduce"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult AlbumEdit_Action(int id, string fname, string fremark, string pimg, int classid, string ftroduce, int sort, string imga)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // The same two fields are validated as on add before any change is made.
                    if (!ValidataCommand.CreateInstance().isString(fname, ftroduce))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // The update is owner-scoped, so a foreign or missing id returns "记录不存在".
                    var item = db.web_album.FirstOrDefault(m => m.Id == id && m.BelongId == user.Id);
                    if (item != null)
                    {
                        item.Name = fname;
                        item.Remark = fremark;
                        item.Image = pimg;
                        item.ClassId = classid;
                        // Each edit copies the press user's current Name into PersonName again and
                        // resets UserId to null. AddTime and IsShare keep their stored values.
                        item.PersonName = user.Name;
                        item.UserId = null;
                        item.Introduce = ftroduce;
                        item.Sort = sort;
                        item.ImageA = imga;
                        return Json(db.SaveChanges() <= 0 ? new jsonback(false, "修改失败") : new jsonback(true, "修改成功"));
                    }
                    else
                    {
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

        #region 印文管理
        /// <summary>
        /// 印文列表
        /// </summary>
        /// <returns></returns>
        public ActionResult WordList()
        {
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                int pagesize = 10;
                int pageindex = 1;
                try
                {
                    pageindex = Convert.ToInt32(Request.QueryString["page"]);
                    if (pageindex <= 0)
                    {
                        pageindex = 1;
                    }
                }
                catch
                {
                    pageindex = 1;
                }
                // Words are shown newest first by Id. Each filter below narrows this query before
                // it runs.
                IQueryable<web_word> item = db.web_word.Where(m => m.BelongId == user.Id).OrderByDescending(m => m.Id);
                // The value 1000 serves as "no filter". A missing parameter, a non-integer value
                // or exactly 1000 leaves the query unfiltered and puts 1000 into ViewBag, so the
                // view's selector shows that choice. For example, classtype=5 restricts the
                // results to ClassId 5 and echoes 5.
                ViewBag.classtype = 1000;
                if (!string.IsNullOrEmpty(Request.Params["classtype"]) && Request.Params["classtype"].Is<int>() && int.Parse(Request.Params["classtype"]) != 1000)
                {
                    // The parsed value is held in a local variable so the query captures a plain
                    // int rather than re-reading the request.
                    int classtype = int.Parse(Request.Params["classtype"]);
                    item = item.Where(m => m.ClassId == classtype);
                    ViewBag.classtype = classtype;
                }
                ViewBag.styletype = 1000;
                if (!string.IsNullOrEmpty(Request.Params["styletype"]) && Request.Params["styletype"].Is<int>() && int.Parse(Request.Params["styletype"]) != 1000)
                {
                    int styletype = int.Parse(Request.Params["styletype"]);
                    item = item.Where(m => m.StyleId == styletype);
                    ViewBag.styletype = styletype;
                }
                ViewBag.flag = 1000;
                // flag filters on the word's Flag column, using the same 1000 rule as classtype
                // and styletype.
                if (!string.IsNullOrEmpty(Request.Params["flag"]) && Request.Params["flag"].Is<int>() && int.Parse(Request.Params["flag"]) != 1000)
                {
                    int flag = int.Parse(Request.Params["flag"]);
                    item = item.Where(m => m.Flag == flag);
                    ViewBag.flag = flag;
                }
                ViewBag.diff = 1000;
                // diff and rarity are compared as text, so only the exact string "1000" turns the
                // filter off. When either filter is applied, ViewBag receives the raw string
                // rather than an int.
                if (!string.IsNullOrEmpty(Request.Params["diff"]) && Request.Params["diff"] != "1000")
                {
                    string diff = Request.Params["diff"];
                    item = item.Where(m => m.Diff == diff);
                    ViewBag.diff = Request.Params["diff"];
                }
                ViewBag.rarity = 1000;
                if (!string.IsNullOrEmpty(Request.Params["rarity"]) && Request.Params["rarity"] != "1000")
                {
                    string rarity = Request.Params["rarity"];
                    item = item.Where(m => m.Rarity == rarity);
                    ViewBag.rarity = Request.Params["rarity"];
                }
                ViewBag.isshare = 1000;
                // isshare filters on IsShare using the same 1000 rule. For example, isshare=0
                // lists only unshared words.
                if (!string.IsNullOrEmpty(Request.Params["isshare"]) && Request.Params["isshare"].Is<int>() && int.Parse(Request.Params["isshare"]) != 1000)
                {
                    int isshare = int.Parse(Request.Params["isshare"]);
                    item = item.Where(m => m.IsShare == isshare);
                    ViewBag.isshare = isshare;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // A keyword matches when it appears anywhere inside Name, Remark or Tag.
                    item = item.Where(m => m.Name.Contains(keyword) || m.Remark.Contains(keyword) || m.Tag.Contains(keyword));
                    ViewBag.keyword = keyword;
                }
                // The count is taken after every filter, so the pager and the total reflect the
                // filtered set.
                int total = item.Count();
                var list = item.ToPagedList(pageindex, pagesize);
                // RawUrl still contains the filter parameters, so every pager link keeps the
                // current filters.
                var urlreq = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (urlreq.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        urlreq += "&page=1";
                    }
                    else
                    {
                        urlreq += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, total, urlreq);//绑定分页控件
                ViewBag.count = total;//赋值总数量
                ViewBag.list = list.ToList();
                // The dropdown lists are ordered by Sort only. The category list pages also order
                // by Id.
                ViewBag.classtypes = db.web_classtype.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ToList();
                ViewBag.styletypes = db.web_styletype.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ToList();
                return View();
            }
        }
        /// <summary>
        /// 删除印文
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult WordDel()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    string ids = Request.Params["ids"];
                    // The ids are parsed from comma-separated text as in the other delete actions.
                    int[] uids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (uids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    foreach (var uid in uids)
                    {
                        // Only words owned by the caller are matched. Unknown or foreign ids are
                        // ignored.
                        var item = db.web_word.FirstOrDefault(c => c.Id == uid && c.BelongId == user.Id);
                        if (item != null)
                        {
                            // Only word rows are removed. Their web_file image rows are not
                            // touched by this code.
                            db.web_word.Remove(item);
                        }
                    }
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 印文是否共享
        /// </summary>
        /// <param name="id"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult WordShare(int id, int flag)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // The word must belong to the caller before its flag can change.
                    var item = db.web_word.FirstOrDefault(c => c.Id == id && c.BelongId == user.Id);
                    if (item != null)
                    {
                        item.IsShare = flag;
                        // Only IsShare is set here. The success message adds that sharing takes
                        // effect after review.
                        return Json(db.SaveChanges() <= 0 ? new jsonback(false, "设置失败") : new jsonback(true, "设置成功（提示：审核通过后共享生效）"));
                    }
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 添加印文
        /// </summary>
        /// <returns></returns>
        public ActionResult WordAdd()
        {
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                // Supplies both category dropdowns for the add form from the caller's own records,
                // ordered by Sort.
                ViewBag.ClassList = db.web_classtype.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ToList();
                ViewBag.StyleList = db.web_styletype.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ToList();
                return View();
            }
        }
        /// <summary>
        /// 提交添加印文
        /// </summary>
        /// <param name="classid"></param>
        /// <param name="styleid"></param>
        /// <param name="fname"></param>
        /// <param name="fremark"></param>
        /// <param name="pimg"></param>
        /// <param name="price"></param>
        /// <param name="diff"></param>
        /// <param name="rarity"></param>
        /// <param name="ftag"></param>
        /// <param name="ftroduce"></param>
        /// <param name="filename"></param>
        /// <param name="fileurl"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult WordAdd_Action(int classid, int styleid, string fname, string fremark, string pimg, string pmp3, decimal price, string diff, string rarity, string ftag, string ftroduce, string filename, string fileurl, int fpages, string images, int albumid, string image1, string image2)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // Four fields go through isString. The remaining text fields and the image
                    // lists are stored as sent.
                    if (!ValidataCommand.CreateInstance().isString(fname, ftroduce, filename, fileurl))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    #region 创建对象
                    // A new word starts with Flag 0, IsShare 0, UserId 0 and LookSum 0. Its
                    // AlbumId, ClassId and StyleId are stored exactly as posted.
                    var word = new web_word()
                    {
                        ClassId = classid,
                        StyleId = styleid,
                        UserId = 0,
                        Flag = 0,
                        Name = fname,
                        Remark = fremark,
                        Image = pimg,
                        Music = pmp3,
                        Price = price,
                        Diff = diff,
                        Rarity = rarity,
                        Tag = ftag,
                        Introduce = ftroduce,
                        FileName = filename,
                        FileUrl = fileurl,
                        LookSum = 0,
                        AddTime = DateTime.Now,
                        Pages = fpages,
                        AlbumId = albumid,
                        Image1 = image1,
                        Image2 = image2,
                        BelongId = user.Id,
                        IsShare = 0,
                        CreatId = user.Id
                    };
                    db.web_word.Add(word);
                    // The word is saved before the image rows are built, so word.Id is read from
                    // the saved entity when each web_file row is created.
                    if (db.SaveChanges() > 0)
                    {
                        #region 添加附属图片
                        if (!string.IsNullOrEmpty(images))
                        {
                            // images is comma-separated, and each piece becomes one web_file row.
                            // For example, "a.jpg,b.jpg" adds two rows. Split keeps empty pieces,
                            // so a trailing comma adds a row with an empty Url.
                            var rule = images.Split(',');
                            foreach (var item in rule)
                            {
                                var add = new web_file
                                {
                                    UerId = 0,
                                    WordId = word.Id,
                                    Url = item,
                                    AddTime = DateTime.Now,
                                    DelFlag = 0,
                                };
                                db.web_file.Add(add);
                            }
                            // The result of this second save is not checked. If it throws, the
                            // catch reports a system error even though the word itself is already
                            // stored.
                            db.SaveChanges();
                        }
                        #endregion

                        // Success is reported once the word and its image rows have been saved.
                        return Json(new jsonback(true, "印文发布成功，请等待管理人员审核。（提示：审核通过后共享生效）"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "添加失败"));
                    }
                    #endregion
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 编辑印文
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult WordEdit(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                // The word must belong to the caller. A miss redirects to the error page.
                var item = db.web_word.FirstOrDefault(c => c.Id == id && c.BelongId == user.Id);
                if (item == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                // Only images with DelFlag 0 are listed, so files soft-deleted by WordFileDel do
                // not reappear.
                ViewBag.Images = db.web_file.Where(m => m.WordId == id && m.DelFlag == 0).ToList();
                ViewBag.ClassList = db.web_classtype.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ToList();
                ViewBag.StyleList = db.web_styletype.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ToList();
                // The album list is loaded so the edit form can show the word's album choice.
                ViewBag.Albums = db.web_album.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ToList();
                return View(item);
            }
        }
        /// <summary>
        /// 提交编辑印文
        /// </summary>
        /// <param name="id"></param>
        /// <param name="classid"></param>
        /// <param name="styleid"></param>
        /// <param name="fname"></param>
        /// <param name="fremark"></param>
        /// <param name="pimg"></param>
        /// <param name="price"></param>
        /// <param name="diff"></param>
        /// <param name="rarity"></param>
        /// <param name="ftag"></param>
        /// <param name="ftroduce"></param>
        /// <param name="filename"></param>
        /// <param name="fileurl"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult WordEdit_Action(int id, int classid, int styleid, string fname, string fremark, string pimg, string pmp3, decimal price, string diff, string rarity, string ftag, string ftroduce, string filename, string fileurl, int fpages, string images, int albumid, string image1, string image2)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // The same four fields are validated as on add.
                    if (!ValidataCommand.CreateInstance().isString(fname, ftroduce, filename, fileurl))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // The update is owner-scoped, so a foreign or missing id returns "记录不存在".
                    var item = db.web_word.FirstOrDefault(m => m.Id == id && m.BelongId == user.Id);
                    if (item != null)
                    {
                        item.ClassId = classid;
                        item.StyleId = styleid;
                        item.Name = fname;
                        item.Remark = fremark;
                        item.Image = pimg;
                        item.Music = pmp3;
                        item.Price = price;
                        item.Diff = diff;
                        item.Rarity = rarity;
                        item.Tag = ftag;
                        item.Introduce = ftroduce;
                        item.FileName = filename;
                        item.FileUrl = fileurl;
                        item.Pages = fpages;
                        item.AlbumId = albumid;
                        // Every edit puts Flag back to 0, the same value a new word starts with,
                        // while IsShare is kept.
                        item.Flag = 0;
                        item.Image1 = image1;
                        item.Image2 = image2;
                        #region 添加附属图片
                        // Posted images are only appended as new web_file rows. Existing images
                        // stay until they are removed through WordFileDel.
                        if (!string.IsNullOrEmpty(images))
                        {
                            var rule = images.Split(',');
                            foreach (var it in rule)
                            {
                                var add = new web_file
                                {
                                    UerId = 0,
                                    WordId = id,
                                    Url = it,
                                    AddTime = DateTime.Now,
                                    DelFlag = 0,
                                };
                                db.web_file.Add(add);
                            }
                        }
                        #endregion
                        // The word's fields and any new image rows are committed in one
                        // SaveChanges.
                        return Json(db.SaveChanges() <= 0 ? new jsonback(false, "修改失败") : new jsonback(true, "修改成功（提示：审核通过后共享生效）"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在"));
                    }
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 删除印文附图
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult WordFileDel(int id)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                    // web_file is not filtered by an owner column here. Instead, the subquery
                    // accepts the file only when its parent word belongs to the caller.
                    var item = db.web_file.FirstOrDefault(c => c.Id == id && db.web_word.Any(w => w.Id == c.WordId && w.BelongId == user.Id));
                    if (item != null)
                    {
                        // The file is only soft-deleted by setting DelFlag to 1, which hides it
                        // from the WordEdit image list.
                        item.DelFlag = 1;
                    }
                    // A missing or foreign id, or a file whose DelFlag is already 1, changes no
                    // rows and reports "删除失败".
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 获取小类对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetXl(int id)
        {
            using (var db = new SPContext())
            {
                // Without an action-level login, an empty string is returned, so the dropdown is
                // simply left empty.
                if (!PubVar.PressActionLogin(this.HttpContext.Request))
                {
                    return "";
                }
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                // Picks the caller's albums under the chosen class category. No ordering is
                // applied.
                var items = db.web_album.Where(m => m.ClassId == id && m.BelongId == user.Id);
                if (items.Any())
                {
                    var sb = new StringBuilder();
                    foreach (var item in items)
                    {
                        // Each album becomes an option element whose value is the album Id and
                        // whose text is its Name. The caller inserts this markup into a select
                        // element.
                        sb.Append(string.Format("<option value=\"{0}\">{1}</option>", item.Id, item.Name));
                    }
                    return sb.ToString();
                }
                // With no albums, one placeholder option with value 0 is returned.
                return "<option value=\"0\">暂无文印小类</option>";
            }
        }
        /// <summary>
        /// 印文查看
        /// </summary>
        /// <returns></returns>
        public ActionResult WordLook()
        {
            PubVar.PressViewLogin(this.HttpContext.Request);
            // u holds the file path to preview. Several image paths can be joined with commas.
            string filepath = Request.Params["u"];
            if (string.IsNullOrEmpty(filepath))
            {
                return Redirect("/Manager/Admin/Error");
            }
            // The extension is the lowercased text after the last dot. "/up/a.PDF" gives "pdf",
            // and a comma list such as "/a.png,/b.jpg" is judged by its last entry, giving "jpg".
            // With no dot, the whole string is used.
            string extname = filepath.Substring(filepath.LastIndexOf(".", StringComparison.Ordinal) + 1).ToLower();
            //如果是PDF
            if (extname == "pdf")
            {
                ViewBag.ext = 1;
                // PDFs are opened by the bundled viewerjs plugin, with the file path placed after
                // the hash and climbing back to the site root.
                ViewBag.fileurl = "/Assets/plugins/viewerjs/#../../.." + filepath;
            }
            else if (extname == "png" || extname == "jpg" || extname == "gif" || extname == "bmp" || extname == "jpeg")
            {
                ViewBag.ext = 2;
                // A comma in the path means several images. The view then gets the split array
                // plus page numbers 1 to n, and a path with no comma shows a single image.
                var rs = filepath.Split(',');
                if (rs.Length > 1)
                {
                    ViewBag.isduo = true;
                    ViewBag.name = "多图查看";
                    ViewBag.startpage = 1;
                    ViewBag.endpage = rs.Length;
                    ViewBag.imgs = rs;
                    ViewBag.imgs_jq = filepath;
                }
                else
                {
                    ViewBag.isduo = false;
                    ViewBag.fileurl = filepath;
                }
            }
            else if ((extname == "doc" || extname == "docx" || extname == "docm" || extname == "dot") ||
                (extname == "ppt" || extname == "pptx" || extname == "pptm") ||
                (extname == "xls" || extname == "xlsb" || extname == "xlsm" || extname == "xlsx"))
            {
                ViewBag.ext = 3;
                // Office documents are shown by an external online viewer, which receives the
                // site's configured Domain followed by the file path.
                ViewBag.fileurl = "https://owa-box.vips100.com/op/view.aspx?src=" + ConfigHelper.GetConfigString("Domain") + filepath;
            }
            // For any other extension, ViewBag.ext is never set and the view renders without a
            // file type.
            return View();
        }
        #endregion

        #region 收款管理
        /// <summary>
        /// 获取专辑分类
        /// </summary>
        /// <returns></returns>
        public ActionResult TypeList()
        {
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                // Lists the caller's class categories in the same Sort-then-Id order used
                // elsewhere in this controller.
                ViewBag.list = db.web_classtype.Where(m => m.BelongId == user.Id).OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();
                return View();
            }
        }
        /// <summary>
        /// 系统入账
        /// </summary>
        /// <returns></returns>
        public ActionResult ProfitList()
        {
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(this.HttpContext.Request);
                press_user user = PubVar.GetLoginPress(this.HttpContext.Request);
                int pagesize = 10;
                int pageindex = 1;
                try
                {
                    pageindex = Convert.ToInt32(Request.QueryString["page"]);
                    if (pageindex <= 0)
                    {
                        pageindex = 1;
                    }
                }
                catch
                {
                    pageindex = 1;
                }
                // Profit rows are scoped by PressId rather than BelongId and listed newest first.
                IQueryable<web_userprofit> lst = db.web_userprofit.Where(m => m.PressId == user.Id).OrderByDescending(m => m.AddTime);
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // GetUserIds turns the keyword into a set of user ids. When it finds none, the
                    // condition m => false empties the result, so an unmatched keyword shows no
                    // rows instead of all of them.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        // Only rows whose UerId is in the matched id list are kept.
                        lst = lst.Where(m => userids.Contains(m.UerId));
                    }
                    else
                    {
                        lst = lst.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }
                ViewBag.stime = "";
                // The start time is applied only when it parses as a DateTime, and the bound
                // includes that instant.
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    lst = lst.Where(m => m.AddTime >= stime);
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // An end time with no time of day would stop at midnight and drop that whole
                    // day. It is moved to one tick before the next midnight so the full day is
                    // included, while an end value that has a time is used exactly.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    lst = lst.Where(m => m.AddTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }
                int total = 0;
                if (lst != null)
                {
                    // The total is counted after the keyword and date filters, so the pager
                    // matches what is listed.
                    total = lst.Count();
                }
                // The filtered rows are paged ten at a time, the same way as the other list pages.
                var list = lst.ToPagedList(pageindex, pagesize);
                var urlreq = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (urlreq.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        urlreq += "&page=1";
                    }
                    else
                    {
                        urlreq += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, total, urlreq);//绑定分页控件
                ViewBag.count = total;//赋值总数量
                ViewBag.list = list.ToList();
                return View();
            }
        }
        #endregion
    }
}
