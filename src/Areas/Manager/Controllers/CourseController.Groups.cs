/*
 * Admin-area actions for shared chapters and course groups: paged list pages, JSON delete and add
 * actions, and add and edit forms. Each database-backed action opens its own SPContext and
 * disposes it before returning. The two list pages first run the view login check, then load the
 * admin and permission models into ViewBag. They then page a filtered query ten rows at a time and
 * build navigation HTML from the total count and a URL that already carries a page parameter. The
 * JSON actions check action login first and reply with a jsonback holding a success flag and a
 * message.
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
    public partial class CourseController : Controller
    {
        /// <summary>
        /// Lists chapters whose BelongId is 0 and whose CreatId and FromId are both nonzero,
        /// ordered by CourseId then Id.
        /// </summary>
        public ActionResult ChapterShared()
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                //取得相关信息
                var psize = 10; //每页显示数
                var page = 1; //页数

                try
                {
                    // int.Parse throws on a missing or non-numeric value, and the catch falls back
                    // to page 1; for example "?page=abc" and "?page=-3" both end up as page 1.
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }
                //页面逻辑处理部分
                var list = db.web_chapter.Where(m=>m.BelongId==0&&m.CreatId!=0&&m.FromId!=0).OrderBy(m => m.CourseId).ThenBy(m => m.Id);
                // Counted over the whole filtered query, not the page, so pageNav can work out how
                // many pages exist; 23 rows at psize 10 give three pages.
                var count = list.Count();

                IPagedList<web_chapter> picPagedList = list.ToPagedList(page, psize);

                //如果没有page参数的话 加上page参数
                var fs = Request.RawUrl;
                // pageNav receives a URL that always has a page parameter.
                // "/Manager/Course/GroupList?keyword=a" becomes "...&page=1", and a URL with no
                // "?" gets "?page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (fs.IndexOf("?", StringComparison.Ordinal) > 0)
                        fs += "&page=1";
                    else
                        fs += "?page=1";
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, psize, count, fs);
                ViewBag.count = count;
                ViewBag.list = picPagedList.ToList();
                return View();
            }
        }

        /// <summary>
        /// Deletes the web_chapter row with this id if its BelongId is 0, and reports the result as
        /// cancelling the share. Any other id gets the wrong-number message.
        /// </summary>
        public JsonResult ChapterShared_Shared(int id)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request)) return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    var cinfo = db.web_chapter.FirstOrDefault(c => c.Id == id && c.BelongId == 0);
                    if (cinfo != null)
                    {
                        db.web_chapter.Remove(cinfo);
                        // SaveChanges returns the number of affected rows, so any value above zero
                        // counts as success.
                        if (db.SaveChanges() > 0)
                            return Json(new jsonback(true, "取消共享成功", null));
                        return Json(new jsonback(false, "取消共享失败", null));
                    }
                    return Json(new jsonback(false, "编号错误", null));
                }
                catch (Exception)
                {
                    // Any exception becomes a generic system-error reply, and nothing is logged
                    // here.
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }



        public ActionResult GroupList()
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                //登录检测
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                //取得相关信息
                var psize = 10; //每页显示数
                var page = 1; //页数

                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }
                //页面逻辑处理部分
                IQueryable<web_coursegroup> list = db.web_coursegroup.OrderBy(m => m.Sort).ThenBy(m => m.Id);

                ViewBag.keyword = "";
                // Request.Params reads the query string and form alike. An empty or absent keyword
                // leaves the list unfiltered and ViewBag.keyword as an empty string.
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    list = list.Where(m => m.Name.Contains(keyword));
                    ViewBag.keyword = keyword;
                }
                var count = list.Count();

                IPagedList<web_coursegroup> picPagedList = list.ToPagedList(page, psize);
                //如果没有page参数的话 加上page参数
                var fs = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (fs.IndexOf("?", StringComparison.Ordinal) > 0)
                        fs += "&page=1";
                    else
                        fs += "?page=1";
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, psize, count, fs);
                ViewBag.count = count;
                ViewBag.list = picPagedList.ToList();
                // Every press_user row, ordered by Id, is handed to the view alongside the page of
                // groups.
                ViewBag.plist = db.press_user.OrderBy(m => m.Id).ToList();
                return View();
            }
        }
        /// <summary>
        /// Deletes every group in the comma-separated "ids" parameter in one SaveChanges. Ids with
        /// no matching row are skipped, so "3,7,9" with 7 missing still deletes 3 and 9 and reports
        /// success.
        /// </summary>
        public JsonResult GroupDel()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request)) return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    var ids = Request.Params["ids"];
                    var iids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    // An empty conversion result stops the action before the database is touched.
                    if (iids.Length == 0)
                        return Json(new jsonback(false, "编号错误", null));
                    foreach (var cuid in iids)
                    {
                        var cinfo = db.web_coursegroup.FirstOrDefault(c => c.Id == cuid);
                        if (cinfo != null)
                        {
                            db.web_coursegroup.Remove(cinfo);
                        }
                    }
                    if (db.SaveChanges() > 0)
                        return Json(new jsonback(true, "删除成功", null));
                    return Json(new jsonback(false, "删除失败", null));
                }
                catch (Exception ex)
                {
                    // The exception is written to the log file before the generic error reply.
                    FileCommand.CreateInstance().WriteLog(
                        ErrorType.后台command错误, "【SchoolAreaDel()】" + ex);
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }


        /// <summary>
        /// Renders the empty add form after the view login check.
        /// </summary>
        public ActionResult GroupAdd()
        {
            PubVar.AdminViewLogin(Request);
            return View();
        }
        /// <summary>
        /// Only name goes through isString; allname, logo and image are stored as given, and sort
        /// must bind as an int.
        /// </summary>
        public JsonResult GroupAdd_Action(string name, string allname, string logo, string image, int sort)
        {
            if (PubVar.AdminActionLogin(Request))
            {
                //逻辑判定处理部分
                if (!ValidataCommand.CreateInstance().isString(name)) return Json(new jsonback(false, "参数违法", null));
                using (var db = new SPContext())
                {

                    // Name must match no existing group exactly, or the add is refused as a
                    // duplicate.
                    if (db.web_coursegroup.Count(m => m.Name == name) == 0)
                    {
                        db.web_coursegroup.Add(new web_coursegroup { Name = name, AllName = allname, Logo = logo, Image = image, Sort = sort });
                        if (db.SaveChanges() > 0)
                            return Json(new jsonback(true, "添加成功", null));
                        return Json(new jsonback(false, "添加失败", null));
                    }
                    return Json(new jsonback(false, "该记录已存在", null));
                }
            }
            // Reached only when the action login check fails.
            return Json(new jsonback(false, "登录过期或没有该操作权限", null));
        }



        /// <summary>
        /// Loads the group by id and passes it to the edit view as its model. An unknown id
        /// triggers a redirect to the admin error page.
        /// </summary>
        public ActionResult GroupEdit(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);

                var m = db.web_coursegroup.FirstOrDefault(c => c.Id == id);
                if (m == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }

                return View(m);
            }

        }
    }
}
