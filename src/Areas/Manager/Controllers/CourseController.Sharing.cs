/*
 * Admin pages and JSON actions for shared courses and chapters. The two view actions follow the
 * same steps: they run the admin login check, put the admin and permission models into ViewBag,
 * read the page number, run a filtered query and build pager markup. CourseShared lists web_course
 * rows with BelongId 0 and non-zero CreatId and FromId, and CourseShared_Shared deletes one such
 * row. ChapterSharedNo lists shared chapters whose Id is not yet the FromId of a BelongId 0
 * chapter, and ChapterSharedNo_Shared writes such a chapter under a chosen course. The JSON
 * actions check the login first and report every outcome as a jsonback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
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
        /// 课程共享
        /// </summary>
        public ActionResult CourseShared()
        {
            // The count and the page are both read inside this block, so they run while the
            // context is still open.
            using (var db = new SPContext())
            {
                // 管理员权限登录检验
                PubVar.AdminViewLogin(Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                // page
                int pageSize = 10;
                int pageIndex = 1;
                // Int32.Parse throws when page is missing or not a number, and the catch sets page
                // 1. A zero or negative value is also set to 1, so "?page=abc" and "?page=-3" both
                // show page 1.
                try
                {
                    pageIndex = Int32.Parse(Request.QueryString["page"]);
                    if (pageIndex <= 0)
                    {
                        pageIndex = 1;
                    }
                }
                catch
                {
                    pageIndex = 1;
                }

                //list
                var list = from m in db.web_course
                           where m.BelongId == 0 && m.CreatId!=0 && m.FromId!=0 
                           orderby m.Id
                           select m;
                // The total is a separate count query. pageNav uses it to work out how many pages
                // there are.
                int recordCount = list.Count();
                // With pageSize 10, page 3 holds rows 21 to 30 in Id order.
                var items = list.ToPagedList(pageIndex, pageSize);

                var url = Request.RawUrl;
                // The pager is given a URL that always carries a page parameter.
                // "/Manager/Course/CourseShared" becomes ".../CourseShared?page=1", and a URL that
                // already has a query string gets "&page=1" added.
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url = url + "&page=1";
                    }
                    else
                    {
                        url = url + "?page=1";
                    }
                }
                // The current index, page size, total and URL produce the pager markup that the
                // view renders.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, recordCount, url);
                ViewBag.count = recordCount;
                ViewBag.list = items.ToList();
                return View();
            }
        }

        /// <summary>
        /// 取消共享
        /// </summary>
        public JsonResult CourseShared_Shared(int id)
        {
            using (var db = new SPContext())
            {
                try
                {
                    // The action returns here, before any lookup, when the login check fails.
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }

                    // BelongId 0 limits deletion to the rows CourseShared lists. Any other id
                    // gives "编号错误" and nothing is removed.
                    var item = db.web_course.FirstOrDefault(c => c.Id == id && c.BelongId==0);
                    if (item != null)
                    {
                        db.web_course.Remove(item);
                        // SaveChanges returns the number of rows written, so any value above 0
                        // means the delete was stored.
                        return Json(db.SaveChanges() > 0
                            ? new jsonback(true, "取消共享成功", null)
                            : new jsonback(false, "取消共享失败", null));
                    }
                    return Json(new jsonback(false, "编号错误", null));
                }
                catch (Exception)
                {
                    // Every exception, including database failures, gives the same generic message
                    // with no detail.
                    return Json(new jsonback(false, "系统错误", null));
                }

            }
        }



        /// <summary>
        /// 章节内容未接受共享章节
        /// </summary>
        public ActionResult ChapterSharedNo()
        {
            using (var db = new SPContext())
            {
                // 管理员权限登录检验
                PubVar.AdminViewLogin(Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                // page
                int pageSize = 10;
                int pageIndex = 1;
                try
                {
                    pageIndex = Int32.Parse(Request.QueryString["page"]);
                    if (pageIndex <= 0)
                    {
                        pageIndex = 1;
                    }
                }
                catch
                {
                    pageIndex = 1;
                }

                //已接受共享的章节
                var ids=new List<int>();
                // FromId on each BelongId 0 chapter holds the Id of the chapter it was taken from,
                // so these values mark chapters that have already been accepted.
                var yunlists = from m in db.web_chapter
                    where m.BelongId == 0 && m.CreatId != 0 && m.FromId!=0
                    select m;
                if (yunlists.Any())
                {
                    // This loads every matching row in order to collect FromId. When no rows
                    // match, ids stays empty and no chapter is excluded below.
                    foreach (var itemid in yunlists)
                    {
                        ids.Add(itemid.FromId);
                    }
                }

                //list
                var list = from m in db.web_chapter
                           where m.IsShare==1 && m.CreatId!=0 && !ids.Contains(m.Id)
                           orderby m.CourseId , m.Id 
                           select m;
                int recordCount = list.Count();
                var items = list.ToPagedList(pageIndex, pageSize);

                var url = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url = url + "&page=1";
                    }
                    else
                    {
                        url = url + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, recordCount, url);
                ViewBag.count = recordCount;
                ViewBag.list = items.ToList();
                // The BelongId 0 courses, newest first, are loaded alongside the page.
                ViewBag.CourseList = db.web_course.Where(m => m.BelongId == 0).OrderByDescending(m => m.Id).ToList();
                return View();
            }
        }

        /// <summary>
        /// 扫描未接受共享的章节，并接受共享
        /// </summary>
        public JsonResult ChapterSharedNo_Shared(int id,int cid)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }

                    // The lookup uses only id and puts no condition on IsShare or BelongId.
                    var item = db.web_chapter.FirstOrDefault(c => c.Id==id);
                    if (item != null)
                    {
                        // model is the same tracked object as item, so the assignments below
                        // change that entity before Add.
                        var model = item;
                        // For id 7 and cid 3 the values become CourseId 3, BelongId 0, FromId 7
                        // and IsShare 0. That is the BelongId 0 and FromId pattern ChapterSharedNo
                        // checks when it excludes accepted chapters.
                        model.CourseId =cid;
                        model.BelongId = 0;
                        model.FromId = id;
                        model.IsShare = 0;
                        db.web_chapter.Add(model);
                        // The result is success only when SaveChanges reports at least one row
                        // written.
                        return Json(db.SaveChanges() > 0
                            ? new jsonback(true, "接受共享成功", null)
                            : new jsonback(false, "接受共享失败", null));
                    }
                    return Json(new jsonback(false, "编号错误", null));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }

            }
        }
    }
}
