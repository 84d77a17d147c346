/*
 * Serves the press area's sharing screens for five kinds of record: class types, albums, word
 * papers, courses and chapters. For each kind, one page lists records other users have shared that
 * the caller has not yet taken, and one action takes such a record into the caller's account.
 * Another page lists the records the caller has taken, and one action deletes a taken record. A
 * taken record is recognised by BelongId equal to the caller, CreatId different from the caller
 * and a non-zero FromId holding the source record's Id; the accept actions write those fields and
 * set IsShare to 0, and the listing pages filter on them. Each action opens its own SPContext and
 * reads the logged-in user through PubVar, and the pages show ten rows at a time using PagedList
 * and PageCommand.
 */
using System;
using System.Data.Entity;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Web.Mvc;
using System.Xml.Linq;
using SharePint.Code;
using SharePint.Context;
using SharePint.Code.PublicCommand;
using Senparc.Weixin.MP.Helpers;
using Newtonsoft.Json;
using PagedList;
using System.Collections.Generic;

namespace SharePint.Areas.Press.Controllers
{
    /// <summary>
    /// The controller holds no fields. Each action creates and disposes its own SPContext in a
    /// using block, so no entity or tracked state survives between requests. The page actions fill
    /// ViewBag.list, ViewBag.count and ViewBag.pagefenyeInnerHtml, and some add selection lists.
    /// The JSON actions answer with a jsonback carrying a success flag and a message.
    /// </summary>
    public class ShareController : Controller
    {
        #region 课堂共享(课堂管理)
        /// <summary>
        /// 课堂共享(课堂管理) - 未共享页面
        /// </summary>
        /// <returns></returns>
        public ActionResult ClassTypeShareNo()
        {
            // The context is disposed as soon as the action returns, before the view renders, so
            // everything placed in ViewBag must already be a materialised list rather than a live
            // query.
            using (SPContext db = new SPContext())
            {
                // Runs the view login check before the current press user is read from the
                // request; its return value is not inspected here.
                PubVar.PressViewLogin(Request);
                press_user presser = PubVar.GetLoginPress(Request);
                // The same page size is passed both to ToPagedList and to pageNav, so the slice
                // shown and the link bar agree.
                int pageSize = 10; // 分页大小
                int currentIndex = 1; // 当前页
                try
                {
                    // int.Parse throws for a missing page parameter (null), for non-numeric text
                    // and for a value outside Int32, and the catch turns each of these into page
                    // 1. For example, no query string, page=abc and page=99999999999 all give 1.
                    currentIndex = int.Parse(Request.QueryString["page"]);
                    // PagedList page numbers start at 1 and it rejects anything lower, so page=0
                    // or page=-3 is clamped to 1 instead of being passed on.
                    if (currentIndex <= 0) currentIndex = 1; //如果是0或负数
                }
                catch (Exception)
                {
                    currentIndex = 1; //捕获到错误则重置为1
                }

                // Source Ids of the class types the caller has already taken; these are removed
                // from the shared list so the same source is not offered twice to one user.
                var idlist = new List<int>();
                // Matches the caller's taken class types: owned by the caller, created by someone
                // else, and with a FromId that points back at the source record.
                var self = db.web_classtype.Where(m => m.BelongId == presser.Id && m.CreatId != presser.Id && m.FromId != 0);
                // When nothing has been taken, the list stays empty and the Contains filter below
                // excludes nothing.
                if (self.Any())
                {
                    foreach (var item in self)
                    {
                        idlist.Add(item.FromId);
                    }
                }

                // Offers class types that are marked shared and not created by the caller, minus
                // those whose Id already appears as a FromId. For example, if the caller holds
                // taken records with FromId 7 and 12, sources 7 and 12 are hidden. The OrderBy is
                // required because LINQ to Entities supports Skip, which paging uses, only on
                // sorted input.
                var model =
                    db.web_classtype.Where(m => m.IsShare == 1 && m.CreatId != presser.Id)
                        .Where(m => !idlist.Contains(m.Id))
                        .OrderBy(m => m.Id);

                // Counted on the whole filtered query before paging, so pageNav can work out the
                // page count. With 23 rows and a page size of 10 there are three pages, and the
                // third holds three rows.
                int totalcount = model.Count(); //记录总数
                // Pages are 1-based, so page 2 holds rows 11 to 20 in Id order. A page number past
                // the end yields an empty list, while totalcount still reflects all rows.
                var pmodel = model.ToPagedList(currentIndex, pageSize); //分页
                #region 分页
                string uppageurl = Request.RawUrl;
                // A page parameter is appended only when the request has none, so pageNav always
                // receives a URL that already contains page.
                if (Request.QueryString["page"] == null)
                {
                    // A '?' after the first character means a query string already exists, so the
                    // parameter is joined with '&'. For example, /Press/Share/ClassTypeShareNo?x=1
                    // becomes .../ClassTypeShareNo?x=1&page=1, while a URL with no '?' gets
                    // ?page=1.
                    if (uppageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        uppageurl = uppageurl + "&page=1";
                    }
                    else
                    {
                        uppageurl = uppageurl + "?page=1";
                    }
                }
                // pageNav turns the current page, page size, total and base URL into the
                // navigation markup that the view reads from this ViewBag entry.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentIndex, pageSize, totalcount, uppageurl);
                ViewBag.count = totalcount;
                #endregion
                // The view receives only the rows of the requested page, as a plain list.
                ViewBag.list = pmodel.ToList();

                return View();
            }
        }

        /// <summary>
        /// 课堂共享(课堂管理) - 未共享操作 - 接受共享
        /// </summary>
        /// <param name="id">课堂编号</param>
        /// <returns></returns>
        public JsonResult ClassTypeShareNo_Shared(int id)
        {
            // The whole body sits inside the try, so an exception from the login check, the lookup
            // or SaveChanges comes back as a jsonback with success false and the system-error
            // message instead of an error page.
            using (SPContext db = new SPContext())
            {
                try
                {
                    // The permission check runs before any read or write, so an expired or
                    // unauthorised session touches no data and gets the login-expired message.
                    if (!PubVar.PressActionLogin(Request)) //权限验证
                    {
                        // Json is called without JsonRequestBehavior.AllowGet, so MVC serves these
                        // answers only to non-GET requests.
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var presser = PubVar.GetLoginPress(Request);
                    // Only a record still marked IsShare == 1 can be taken. An unknown Id, or a
                    // record whose owner has stopped sharing it, gets the number-error answer.
                    var model = db.web_classtype.FirstOrDefault(c => c.Id == id && c.IsShare == 1);
                    if (model != null)
                    {
                        // The found entity is re-pointed at the caller. BelongId becomes the
                        // caller, FromId records the source Id, and IsShare is cleared so the
                        // taken record is not itself offered as a share. CreatId keeps the
                        // original creator, which is what makes the listing pages' CreatId !=
                        // caller test hold for it. The entity is then passed to Add.
                        var m = model;
                        m.BelongId = presser.Id;
                        m.FromId = id;
                        m.IsShare = 0;
                        db.web_classtype.Add(m);
                        // SaveChanges returns the number of rows written. Zero or fewer is
                        // reported as an accept failure, and anything above zero as success.
                        int b = db.SaveChanges();
                        return b <= 0 ? Json(new jsonback(false, "接受共享失败")) : Json(new jsonback(true, "接受共享成功"));
                    }
                    else
                        return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 课堂共享(课堂管理) - 已共享页面
        /// </summary>
        /// <returns></returns>
        public ActionResult ClassTypeShare()
        {
            // Lists the class types the caller has taken, using the same three-field test as the
            // exclusion list in ClassTypeShareNo. Once a record is taken, its source drops off the
            // unshared page and the taken record shows here.
            using (SPContext db = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                press_user presser = PubVar.GetLoginPress(Request);

                int pageSize = 10; // 分页大小
                int currentIndex = 1; // 当前页
                try
                {
                    currentIndex = int.Parse(Request.QueryString["page"]);
                    if (currentIndex <= 0) currentIndex = 1; //如果是0或负数
                }
                catch (Exception)
                {
                    currentIndex = 1; //捕获到错误则重置为1
                }

                // Sorted by Id so that paging can Skip over it. The count and the page are drawn
                // from this same query, so the total and the rows agree.
                var model =
                    db.web_classtype.Where(m => m.BelongId == presser.Id && m.CreatId != presser.Id && m.FromId != 0)
                        .OrderBy(m => m.Id);
                int totalcount = model.Count(); //记录总数
                var pmodel = model.ToPagedList(currentIndex, pageSize); //分页
                #region 分页
                // The same URL handling as the unshared page: page=1 is appended only when the
                // request has no page parameter.
                string uppageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (uppageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        uppageurl = uppageurl + "&page=1";
                    }
                    else
                    {
                        uppageurl = uppageurl + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentIndex, pageSize, totalcount, uppageurl);
                ViewBag.count = totalcount;
                #endregion
                // Only the current page's taken records reach the view; the total is in
                // ViewBag.count.
                ViewBag.list = pmodel.ToList();

                return View();
            }
        }

        /// <summary>
        /// 课堂共享(课堂管理) - 已共享操作 - 取消共享
        /// </summary>
        /// <param name="id">课堂编号</param>
        /// <returns></returns>
        public JsonResult ClassTypeShare_Shared(int id)
        {
            using (SPContext db = new SPContext())
            {
                // As with accepting, any exception is turned into a failed jsonback with the
                // system-error message.
                try
                {
                    if (!PubVar.PressActionLogin(Request)) //权限验证
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var presser = PubVar.GetLoginPress(Request);
                    // Matches on both Id and BelongId, so a caller can delete only a record in
                    // their own account. An Id belonging to another user gives the number-error
                    // answer.
                    var model = db.web_classtype.FirstOrDefault(c => c.Id == id && c.BelongId == presser.Id);
                    if (model != null)
                    {
                        // The row itself is deleted rather than flagged. The source record is not
                        // touched here, so once the caller holds no other record whose FromId
                        // points at it, it shows again on ClassTypeShareNo if it is still shared.
                        db.web_classtype.Remove(model);
                        int b = db.SaveChanges();
                        // A zero row count from SaveChanges is reported as a cancel failure.
                        return b <= 0 ? Json(new jsonback(false, "取消共享失败")) : Json(new jsonback(true, "取消共享成功"));
                    }
                    else
                        return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        #endregion

        #region 图册共享(图册管理)
        /// <summary>
        /// 图册共享(图册管理) - 未共享页面
        /// </summary>
        /// <returns></returns>
        public ActionResult AlbumShareNo()
        {
            // Follows the same flow as the class-type unshared page, applied to web_album, with
            // one extra list that supplies the target class for accepting.
            using (SPContext db = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                press_user presser = PubVar.GetLoginPress(Request);
                int pageSize = 10; // 分页大小
                int currentIndex = 1; // 当前页
                try
                {
                    currentIndex = int.Parse(Request.QueryString["page"]);
                    if (currentIndex <= 0) currentIndex = 1; //如果是0或负数
                }
                catch (Exception)
                {
                    currentIndex = 1; //捕获到错误则重置为1
                }

                var idlist = new List<int>();
                // The caller's taken albums; their FromId values become the exclusion list.
                var self = db.web_album.Where(m => m.BelongId == presser.Id && m.CreatId != presser.Id && m.FromId != 0);
                if (self.Any())
                {
                    foreach (var item in self)
                    {
                        idlist.Add(item.FromId);
                    }
                }

                // Shared albums not created by the caller and not already taken by them, in Id
                // order so that paging can skip rows.
                var model =
                    db.web_album.Where(m => m.IsShare == 1 && m.CreatId != presser.Id)
                        .Where(m => !idlist.Contains(m.Id))
                        .OrderBy(m => m.Id);

                // The total covers every matching album, not just the current page.
                int totalcount = model.Count(); //记录总数
                var pmodel = model.ToPagedList(currentIndex, pageSize); //分页
                #region 分页
                string uppageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (uppageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        uppageurl = uppageurl + "&page=1";
                    }
                    else
                    {
                        uppageurl = uppageurl + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentIndex, pageSize, totalcount, uppageurl);
                ViewBag.count = totalcount;
                #endregion
                ViewBag.list = pmodel.ToList();
                // The caller's own class types, ordered by Sort then Id, provide the choices for
                // the cid sent to AlbumShareNo_Shared. ToList runs the query now, while the
                // context is still open.
                ViewBag.ClassList =
                    db.web_classtype.Where(m => m.BelongId == presser.Id).OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();

                return View();
            }
        }

        /// <summary>
        /// 图册共享(图册管理) - 未共享操作 - 接受共享
        /// </summary>
        /// <param name="id">图册编号</param>
        /// <param name="cid">课堂编号</param>
        /// <returns></returns>
        public JsonResult AlbumShareNo_Shared(int id, int cid)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    // The session check runs first, so an expired login leaves the album
                    // untouched.
                    if (!PubVar.PressActionLogin(Request)) //权限验证
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var presser = PubVar.GetLoginPress(Request);
                    // As for class types, only a record with IsShare == 1 can be taken.
                    var model = db.web_album.FirstOrDefault(c => c.Id == id && c.IsShare == 1);
                    if (model != null)
                    {
                        var m = model;
                        // Besides the ownership fields, ClassId is replaced by the caller's chosen
                        // cid, so the taken album sits under a class type picked by the caller
                        // rather than keeping the sharer's ClassId.
                        m.ClassId = cid;
                        m.BelongId = presser.Id;
                        m.FromId = id;
                        m.IsShare = 0;
                        db.web_album.Add(m);
                        // A row count above zero means the taken album was written.
                        int b = db.SaveChanges();
                        return b <= 0 ? Json(new jsonback(false, "接受共享失败")) : Json(new jsonback(true, "接受共享成功"));
                    }
                    else
                        return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 图册共享(图册管理) - 已共享页面
        /// </summary>
        /// <returns></returns>
        public ActionResult AlbumShare()
        {
            // Lists the caller's taken albums ten per page, in the same way as the class-type
            // shared page.
            using (SPContext db = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                press_user presser = PubVar.GetLoginPress(Request);

                int pageSize = 10; // 分页大小
                int currentIndex = 1; // 当前页
                try
                {
                    currentIndex = int.Parse(Request.QueryString["page"]);
                    if (currentIndex <= 0) currentIndex = 1; //如果是0或负数
                }
                catch (Exception)
                {
                    currentIndex = 1; //捕获到错误则重置为1
                }

                // BelongId, CreatId and FromId together identify a taken album; albums the caller
                // created themselves are excluded by the CreatId test.
                var model =
                    db.web_album.Where(m => m.BelongId == presser.Id && m.CreatId != presser.Id && m.FromId != 0)
                        .OrderBy(m => m.Id);
                int totalcount = model.Count(); //记录总数
                var pmodel = model.ToPagedList(currentIndex, pageSize); //分页
                #region 分页
                // The base URL for page links gains page=1 only when no page parameter was sent.
                string uppageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (uppageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        uppageurl = uppageurl + "&page=1";
                    }
                    else
                    {
                        uppageurl = uppageurl + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentIndex, pageSize, totalcount, uppageurl);
                ViewBag.count = totalcount;
                #endregion
                ViewBag.list = pmodel.ToList();

                return View();
            }
        }

        /// <summary>
        /// 图册共享(图册管理) - 已共享操作 - 取消共享
        /// </summary>
        /// <param name="id">图册编号</param>
        /// <returns></returns>
        public JsonResult AlbumShare_Shared(int id)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request)) //权限验证
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var presser = PubVar.GetLoginPress(Request);
                    // The BelongId condition limits deletion to albums in the caller's own
                    // account.
                    var model = db.web_album.FirstOrDefault(c => c.Id == id && c.BelongId == presser.Id);
                    if (model != null)
                    {
                        // Deleting the taken album leaves its source as it was; the source can
                        // reappear on AlbumShareNo if it is still shared.
                        db.web_album.Remove(model);
                        int b = db.SaveChanges();
                        return b <= 0 ? Json(new jsonback(false, "取消共享失败")) : Json(new jsonback(true, "取消共享成功"));
                    }
                    else
                        return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        #endregion

        #region 试卷共享(试卷管理)
        /// <summary>
        /// 试卷共享(试卷管理) - 未共享页面
        /// </summary>
        /// <returns></returns>
        public ActionResult WordSharedNo()
        {
            // Follows the same flow for word papers, with one more condition on the offered list
            // and two selection lists for accepting.
            using (SPContext db = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                press_user presser = PubVar.GetLoginPress(Request);
                int pageSize = 10; // 分页大小
                int currentIndex = 1; // 当前页
                try
                {
                    currentIndex = int.Parse(Request.QueryString["page"]);
                    if (currentIndex <= 0) currentIndex = 1; //如果是0或负数
                }
                catch (Exception)
                {
                    currentIndex = 1; //捕获到错误则重置为1
                }

                var idlist = new List<int>();
                // The exclusion list is built from the caller's taken word papers without any Flag
                // test.
                var self = db.web_word.Where(m => m.BelongId == presser.Id && m.CreatId != presser.Id && m.FromId != 0);
                if (self.Any())
                {
                    foreach (var item in self)
                    {
                        idlist.Add(item.FromId);
                    }
                }

                // Besides being shared and not created by the caller, a word paper must have Flag
                // == 1 to be offered here.
                var model =
                    db.web_word.Where(m => m.IsShare == 1 && m.CreatId != presser.Id && m.Flag == 1)
                        .Where(m => !idlist.Contains(m.Id))
                        .OrderBy(m => m.Id);

                // Counted after all three conditions and the exclusion, so the page count matches
                // what the view can show.
                int totalcount = model.Count(); //记录总数
                var pmodel = model.ToPagedList(currentIndex, pageSize); //分页
                #region 分页
                string uppageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (uppageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        uppageurl = uppageurl + "&page=1";
                    }
                    else
                    {
                        uppageurl = uppageurl + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentIndex, pageSize, totalcount, uppageurl);
                ViewBag.count = totalcount;
                #endregion
                ViewBag.list = pmodel.ToList();
                // ClassList and StyleList provide the choices for cid and fid in
                // WordSharedNo_Shared.
                ViewBag.ClassList =
                    db.web_classtype.Where(m => m.BelongId == presser.Id).OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();
                // StyleList is ordered by Sort alone, so styles with equal Sort values come back
                // in no fixed order.
                ViewBag.StyleList =
                    db.web_styletype.Where(m => m.BelongId == presser.Id).OrderBy(m => m.Sort).ToList();

                return View();
            }
        }

        /// <summary>
        /// 试卷共享(试卷管理) - 未共享操作 - 接受共享
        /// </summary>
        /// <param name="id">试卷编号</param>
        /// <param name="cid">课堂编号</param>
        /// <param name="aid">图册编号</param>
        /// <param name="fid">样式编号</param>
        /// <returns></returns>
        public JsonResult WordSharedNo_Shared(int id, int cid, int aid, int fid)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request)) //权限验证
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var presser = PubVar.GetLoginPress(Request);
                    // The Flag condition of the listing page is not repeated here; only Id and
                    // IsShare == 1 are checked.
                    var model = db.web_word.FirstOrDefault(c => c.Id == id && c.IsShare == 1);
                    if (model != null)
                    {
                        var m = model;
                        // Three placement fields take the caller's choices: ClassId from cid,
                        // AlbumId from aid and StyleId from fid. The ownership fields are then set
                        // as for the other kinds.
                        m.ClassId = cid;
                        m.AlbumId = aid;
                        m.StyleId = fid;
                        m.BelongId = presser.Id;
                        m.FromId = id;
                        m.IsShare = 0;
                        db.web_word.Add(m);
                        // Success requires at least one row written.
                        int b = db.SaveChanges();
                        return b <= 0 ? Json(new jsonback(false, "接受共享失败")) : Json(new jsonback(true, "接受共享成功"));
                    }
                    else
                        return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 试卷共享(试卷管理) - 已共享页面
        /// </summary>
        /// <returns></returns>
        public ActionResult WordShared()
        {
            // Lists the caller's taken word papers in the same way as the other shared pages.
            using (SPContext db = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                press_user presser = PubVar.GetLoginPress(Request);

                int pageSize = 10; // 分页大小
                int currentIndex = 1; // 当前页
                try
                {
                    currentIndex = int.Parse(Request.QueryString["page"]);
                    if (currentIndex <= 0) currentIndex = 1; //如果是0或负数
                }
                catch (Exception)
                {
                    currentIndex = 1; //捕获到错误则重置为1
                }

                // No Flag test is applied here, so taken word papers show whatever their Flag
                // value is.
                var model =
                    db.web_word.Where(m => m.BelongId == presser.Id && m.CreatId != presser.Id && m.FromId != 0)
                        .OrderBy(m => m.Id);
                int totalcount = model.Count(); //记录总数
                var pmodel = model.ToPagedList(currentIndex, pageSize); //分页
                #region 分页
                string uppageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (uppageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        uppageurl = uppageurl + "&page=1";
                    }
                    else
                    {
                        uppageurl = uppageurl + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentIndex, pageSize, totalcount, uppageurl);
                ViewBag.count = totalcount;
                #endregion
                ViewBag.list = pmodel.ToList();

                return View();
            }
        }

        /// <summary>
        /// 试卷共享(试卷管理) - 已共享操作 - 取消共享
        /// </summary>
        /// <param name="id">试卷编号</param>
        /// <returns></returns>
        public JsonResult WordShared_Shared(int id)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request)) //权限验证
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var presser = PubVar.GetLoginPress(Request);
                    // Restricted to the caller's own records by BelongId.
                    var model = db.web_word.FirstOrDefault(c => c.Id == id && c.BelongId == presser.Id);
                    if (model != null)
                    {
                        // The source word paper is untouched when the taken one is deleted.
                        db.web_word.Remove(model);
                        int b = db.SaveChanges();
                        return b <= 0 ? Json(new jsonback(false, "取消共享失败")) : Json(new jsonback(true, "取消共享成功"));
                    }
                    else
                        return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        #endregion

        #region 课程共享(课程管理)
        /// <summary>
        /// 课程共享(课程管理) - 未共享页面
        /// </summary>
        /// <returns></returns>
        public ActionResult CourseSharedNo()
        {
            // Follows the same flow for courses; no selection lists are needed because accepting a
            // course takes only its Id.
            using (SPContext db = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                press_user presser = PubVar.GetLoginPress(Request);
                int pageSize = 10; // 分页大小
                int currentIndex = 1; // 当前页
                try
                {
                    currentIndex = int.Parse(Request.QueryString["page"]);
                    if (currentIndex <= 0) currentIndex = 1; //如果是0或负数
                }
                catch (Exception)
                {
                    currentIndex = 1; //捕获到错误则重置为1
                }

                var idlist = new List<int>();
                // The caller's taken courses, whose FromId values feed the exclusion list.
                var self = db.web_course.Where(m => m.BelongId == presser.Id && m.CreatId != presser.Id && m.FromId != 0);
                if (self.Any())
                {
                    foreach (var item in self)
                    {
                        idlist.Add(item.FromId);
                    }
                }

                // Shared courses from other creators, minus those already taken, in Id order for
                // paging.
                var model =
                    db.web_course.Where(m => m.IsShare == 1 && m.CreatId != presser.Id)
                        .Where(m => !idlist.Contains(m.Id))
                        .OrderBy(m => m.Id);

                int totalcount = model.Count(); //记录总数
                var pmodel = model.ToPagedList(currentIndex, pageSize); //分页
                #region 分页
                string uppageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (uppageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        uppageurl = uppageurl + "&page=1";
                    }
                    else
                    {
                        uppageurl = uppageurl + "?page=1";
                    }
                }
                // The page links are built from the same page size and total as the query above.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentIndex, pageSize, totalcount, uppageurl);
                ViewBag.count = totalcount;
                #endregion
                ViewBag.list = pmodel.ToList();

                return View();
            }
        }

        /// <summary>
        /// 课程共享(课程管理) - 未共享操作 - 接受共享
        /// </summary>
        /// <param name="id">课程编号</param>
        /// <returns></returns>
        public JsonResult CourseSharedNo_Shared(int id)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request)) //权限验证
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var presser = PubVar.GetLoginPress(Request);
                    // A course must still be marked IsShare == 1 to be taken.
                    var model = db.web_course.FirstOrDefault(c => c.Id == id && c.IsShare == 1);
                    if (model != null)
                    {
                        var m = model;
                        // Only BelongId, FromId and IsShare change, as for class types; no
                        // placement field is reassigned.
                        m.BelongId = presser.Id;
                        m.FromId = id;
                        m.IsShare = 0;
                        db.web_course.Add(m);
                        int b = db.SaveChanges();
                        // Zero rows written is reported as an accept failure.
                        return b <= 0 ? Json(new jsonback(false, "接受共享失败")) : Json(new jsonback(true, "接受共享成功"));
                    }
                    else
                        return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 课程共享(课程管理) - 已共享页面
        /// </summary>
        /// <returns></returns>
        public ActionResult CourseShared()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                press_user presser = PubVar.GetLoginPress(Request);

                int pageSize = 10; // 分页大小
                int currentIndex = 1; // 当前页
                try
                {
                    currentIndex = int.Parse(Request.QueryString["page"]);
                    if (currentIndex <= 0) currentIndex = 1; //如果是0或负数
                }
                catch (Exception)
                {
                    currentIndex = 1; //捕获到错误则重置为1
                }

                // The caller's taken courses, identified by the same three-field test.
                var model =
                    db.web_course.Where(m => m.BelongId == presser.Id && m.CreatId != presser.Id && m.FromId != 0)
                        .OrderBy(m => m.Id);
                int totalcount = model.Count(); //记录总数
                var pmodel = model.ToPagedList(currentIndex, pageSize); //分页
                #region 分页
                string uppageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (uppageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        uppageurl = uppageurl + "&page=1";
                    }
                    else
                    {
                        uppageurl = uppageurl + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentIndex, pageSize, totalcount, uppageurl);
                ViewBag.count = totalcount;
                #endregion
                ViewBag.list = pmodel.ToList();

                return View();
            }
        }

        /// <summary>
        /// 课程共享(课程管理) - 已共享操作 - 取消共享
        /// </summary>
        /// <param name="id">课程编号</param>
        /// <returns></returns>
        public JsonResult CourseShared_Shared(int id)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request)) //权限验证
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var presser = PubVar.GetLoginPress(Request);
                    // A course Id belonging to someone else finds no row and gets the number-error
                    // answer.
                    var model = db.web_course.FirstOrDefault(c => c.Id == id && c.BelongId == presser.Id);
                    if (model != null)
                    {
                        // After deletion, the source course can be offered again on
                        // CourseSharedNo.
                        db.web_course.Remove(model);
                        int b = db.SaveChanges();
                        return b <= 0 ? Json(new jsonback(false, "取消共享失败")) : Json(new jsonback(true, "取消共享成功"));
                    }
                    else
                        return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        #endregion

        #region 章节共享(章节管理)
        /// <summary>
        /// 章节共享(章节管理) - 未共享页面
        /// </summary>
        /// <returns></returns>
        public ActionResult ChapterSharedNo()
        {
            // Follows the same flow for chapters, with a course list for choosing where a taken
            // chapter goes.
            using (SPContext db = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                press_user presser = PubVar.GetLoginPress(Request);
                int pageSize = 10; // 分页大小
                int currentIndex = 1; // 当前页
                try
                {
                    currentIndex = int.Parse(Request.QueryString["page"]);
                    if (currentIndex <= 0) currentIndex = 1; //如果是0或负数
                }
                catch (Exception)
                {
                    currentIndex = 1; //捕获到错误则重置为1
                }

                var idlist = new List<int>();
                // The caller's taken chapters, whose FromId values are excluded from the offer
                // below.
                var self = db.web_chapter.Where(m => m.BelongId == presser.Id && m.CreatId != presser.Id && m.FromId != 0);
                if (self.Any())
                {
                    foreach (var item in self)
                    {
                        idlist.Add(item.FromId);
                    }
                }

                // Ordered by CourseId and then Id, so chapters of one course stay together across
                // pages; the Id tiebreak keeps page boundaries stable between requests.
                var model =
                    db.web_chapter.Where(m => m.IsShare == 1 && m.CreatId != presser.Id)
                        .Where(m => !idlist.Contains(m.Id))
                        .OrderBy(m => m.CourseId).ThenBy(m => m.Id);

                // The total counts every offered chapter across all courses.
                int totalcount = model.Count(); //记录总数
                var pmodel = model.ToPagedList(currentIndex, pageSize); //分页
                #region 分页
                string uppageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (uppageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        uppageurl = uppageurl + "&page=1";
                    }
                    else
                    {
                        uppageurl = uppageurl + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentIndex, pageSize, totalcount, uppageurl);
                ViewBag.count = totalcount;
                #endregion
                ViewBag.list = pmodel.ToList();
                // The caller's courses, newest first (highest Id), provide the choices for the cid
                // sent to ChapterSharedNo_Shared.
                ViewBag.CourseList =
                    db.web_course.Where(m => m.BelongId == presser.Id).OrderByDescending(m => m.Id).ToList();

                return View();
            }
        }

        /// <summary>
        /// 章节共享(章节管理) - 未共享操作 - 接受共享
        /// </summary>
        /// <param name="id">章节编号</param>
        /// <param name="cid">课程编号</param>
        /// <returns></returns>
        public JsonResult ChapterSharedNo_Shared(int id, int cid)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request)) //权限验证
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var presser = PubVar.GetLoginPress(Request);
                    // A chapter must still be marked IsShare == 1 to be taken.
                    var model = db.web_chapter.FirstOrDefault(c => c.Id == id && c.IsShare == 1);
                    if (model != null)
                    {
                        var m = model;
                        // CourseId takes the caller's chosen cid, so the taken chapter is attached
                        // to one of the caller's courses instead of the sharer's.
                        m.CourseId = cid;
                        m.BelongId = presser.Id;
                        m.FromId = id;
                        m.IsShare = 0;
                        db.web_chapter.Add(m);
                        int b = db.SaveChanges();
                        // A row count above zero is reported as success.
                        return b <= 0 ? Json(new jsonback(false, "接受共享失败")) : Json(new jsonback(true, "接受共享成功"));
                    }
                    else
                        return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 章节共享(章节管理) - 已共享页面
        /// </summary>
        /// <returns></returns>
        public ActionResult ChapterShared()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                press_user presser = PubVar.GetLoginPress(Request);

                int pageSize = 10; // 分页大小
                int currentIndex = 1; // 当前页
                try
                {
                    currentIndex = int.Parse(Request.QueryString["page"]);
                    if (currentIndex <= 0) currentIndex = 1; //如果是0或负数
                }
                catch (Exception)
                {
                    currentIndex = 1; //捕获到错误则重置为1
                }

                // Uses the same CourseId-then-Id order as the unshared page, so taken chapters are
                // grouped by their course.
                var model =
                    db.web_chapter.Where(m => m.BelongId == presser.Id && m.CreatId != presser.Id && m.FromId != 0)
                        .OrderBy(m => m.CourseId).ThenBy(m => m.Id);
                int totalcount = model.Count(); //记录总数
                var pmodel = model.ToPagedList(currentIndex, pageSize); //分页
                #region 分页
                string uppageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (uppageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        uppageurl = uppageurl + "&page=1";
                    }
                    else
                    {
                        uppageurl = uppageurl + "?page=1";
                    }
                }
                // Page links are built from the current page, the page size and the total of taken
                // chapters.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentIndex, pageSize, totalcount, uppageurl);
                ViewBag.count = totalcount;
                #endregion
                ViewBag.list = pmodel.ToList();

                return View();
            }
        }

        /// <summary>
        /// 章节共享(章节管理) - 已共享操作 - 取消共享
        /// </summary>
        /// <param name="id">章节编号</param>
        /// <returns></returns>
        public JsonResult ChapterShared_Shared(int id)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request)) //权限验证
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var presser = PubVar.GetLoginPress(Request);
                    // Matches both Id and BelongId, so only a chapter in the caller's account can
                    // be deleted.
                    var model = db.web_chapter.FirstOrDefault(c => c.Id == id && c.BelongId == presser.Id);
                    if (model != null)
                    {
                        // The source chapter stays as it was, so it can be offered again on
                        // ChapterSharedNo.
                        db.web_chapter.Remove(model);
                        int b = db.SaveChanges();
                        return b <= 0 ? Json(new jsonback(false, "取消共享失败")) : Json(new jsonback(true, "取消共享成功"));
                    }
                    else
                        return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    // Any exception in the check, the lookup or the delete ends here as a failed
                    // jsonback with the system-error message.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        #endregion
    }
}
