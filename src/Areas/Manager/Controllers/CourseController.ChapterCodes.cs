/*
 * Admin actions for a chapter's activation codes and for taking over courses that others share.
 * The two code listings and the download all look up the chapter first, then filter web_coursecode
 * by that chapter's CourseId, the chapter id and IsUsed. IsUsed is 0 for the unused listing and
 * the download, and 1 for the used listing. Both listings follow one paging pattern: read page
 * from the query string, count the rows, take one page and pass a page link to PageCommand.pageNav
 * for the pager markup. CourseSharedNo lists shared courses not yet taken over.
 * CourseSharedNo_Shared marks a take-over by writing FromId, and that value is what drops a course
 * out of the list.
 */
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Text;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CourseController : Controller
    {
        #region 课程章节激活码

        /// <summary>
        /// 课程章节激活码
        /// </summary>
        /// <param name="id">章节ID</param>
        /// <returns></returns>
        public ActionResult ChapterCodeNoUsed(int id)
        {
            // Runs the admin login check before any data is read, as the other view actions of
            // this controller do.
            PubVar.AdminViewLogin(HttpContext.Request);
            using (SPContext s = new SPContext())
            {
                // The chapter supplies the CourseId used to filter codes. If no chapter has this
                // id, everything below is skipped and the action returns null, which MVC sends as
                // an empty response.
                var chapter = s.web_chapter.FirstOrDefault(m => m.Id == id);
                if (chapter != null)
                {
                    const int pagesize = 20;
                    int pageindex = 1;
                    try
                    {
                        // int.Parse throws when page is missing or not a number (for example
                        // page=abc), and the catch turns that into page 1. Zero or negative values
                        // are also forced to 1, so pageindex is always at least 1.
                        pageindex = int.Parse(Request.QueryString["page"]);
                        if (pageindex <= 0)
                            pageindex = 1;
                    }
                    catch
                    {
                        pageindex = 1;
                    }

                    // Only unused codes (IsUsed 0) that match both the chapter and its course,
                    // newest Id first. The query stays deferred, so Count and ToPagedList each run
                    // their own database query.
                    var listtemp = s.web_coursecode.Where(m => m.CourseId == chapter.CourseId && m.ChapterId == id && m.IsUsed == 0).OrderByDescending(m => m.Id);
                    // Total over all pages, counted after filtering. The pager needs it to work
                    // out how many pages to draw, and the view shows it.
                    int count = listtemp.Count();
                    // Takes one page of 20 rows. For page 3 it skips 40 rows and returns rows 41
                    // to 60, or fewer on the last page.
                    var list = listtemp.ToPagedList(pageindex, pagesize);

                    var linkpage = Request.RawUrl;
                    // When the URL has no page parameter yet, page=1 is appended so the link given
                    // to pageNav always carries one. For example, a path with no query gets
                    // ?page=1, while ...?id=5 becomes ...?id=5&page=1.
                    if (Request.QueryString["page"] == null)
                    {
                        if (linkpage.IndexOf("?", StringComparison.Ordinal) > 0)
                            linkpage = linkpage + "&page=1";
                        else
                            linkpage = linkpage + "?page=1";
                    }
                    ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, count, linkpage);
                    ViewBag.count = count;
                    // Hands the view the current page as a plain List.
                    ViewBag.list = list.ToList();
                    ViewBag.id = id;
                    return View();
                }
                return null;
            }
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="id">章节ID</param>
        public void ChapterCodeDown(int id)
        {
            PubVar.AdminViewLogin(HttpContext.Request);
            using (SPContext s = new SPContext())
            {
                // Same chapter lookup as the listing. If the chapter is missing, the else branch
                // still sends a spreadsheet, but with only the header row and a fixed file name.
                var model = s.web_chapter.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    // Same unused-code filter as ChapterCodeNoUsed but without paging, so the file
                    // holds every unused code of the chapter.
                    var list = s.web_coursecode.Where(m => m.CourseId == model.CourseId && m.ChapterId == id && m.IsUsed == 0).OrderByDescending(m => m.Id);

                    // The export is an HTML table sent under an Excel content type with a .xls
                    // file name, not a native spreadsheet file.
                    StringBuilder strHTML = new StringBuilder();
                    strHTML.Append("<html><head><meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">");
                    strHTML.Append("<table borderColor=#000000 cellSpacing=0 align=center bgColor=#ffffff border=1>");
                    strHTML.Append("<tr><th>编号</th><th>激活码</th><th>生成时间</th><th>状态</th></tr>");
                    if (list.Any())
                    {
                        // Row numbers start at 1 and follow the newest-first order, so the first
                        // row is the highest Id. The number is a position, not the code's Id.
                        int i = 1;
                        foreach (var item in list)
                        {
                            strHTML.Append("<tr>");
                            strHTML.Append(string.Format("<td>{0}</td>", i));
                            strHTML.Append(string.Format("<td>{0}</td>", item.Code));
                            strHTML.Append(string.Format("<td>{0:yyyy-MM-dd HH:mm:ss}</td>", item.CreatTime));
                            // The status column is a fixed "unused" label, because the query
                            // returns only IsUsed 0 rows.
                            strHTML.Append("<td>未使用</td>");
                            strHTML.Append("</tr>");
                            i++;
                        }
                    }
                    strHTML.Append("</table>");
                    strHTML.Append("</body></html>");
                    // Clear discards anything already buffered, so the response holds only the
                    // table.
                    Response.Clear();
                    Response.Charset = "gb2312";
                    Response.ContentType = "application/ms-excel";
                    Response.ContentEncoding = Encoding.UTF8;
                    //设置文件名    
                    Response.AddHeader("content-disposition", string.Format("attachment;filename={0}未使用激活码({1}个).xls", model.Name, list.Count()));
                    Response.Write(strHTML.ToString());
                    Response.Flush();
                    Response.Close();
                }
                else
                {
                    StringBuilder strHTML = new StringBuilder();
                    strHTML.Append("<html><head><meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">");
                    strHTML.Append("<table borderColor=#000000 cellSpacing=0 align=center bgColor=#ffffff border=1>");
                    strHTML.Append("<tr><th>编号</th><th>激活码</th><th>生成时间</th><th>状态</th></tr>");
                    strHTML.Append("</table>");
                    strHTML.Append("</body></html>");
                    Response.Clear();
                    Response.Charset = "gb2312";
                    Response.ContentType = "application/ms-excel";
                    Response.ContentEncoding = Encoding.UTF8;
                    //设置文件名    
                    Response.AddHeader("content-disposition", "attachment;filename=课程章节不存在.xls");
                    Response.Write(strHTML.ToString());
                    Response.Flush();
                    Response.Close();
                }
            }
        }

        /// <summary>
        /// 已使用激活码
        /// </summary>
        /// <param name="id">章节ID</param>
        /// <returns></returns>
        public ActionResult ChapterUsed(int id)
        {
            PubVar.AdminViewLogin(HttpContext.Request);
            using (SPContext s = new SPContext())
            {
                // Same flow as ChapterCodeNoUsed. If the chapter id is unknown, the action returns
                // null.
                var chapter = s.web_chapter.FirstOrDefault(m => m.Id == id);
                if (chapter != null)
                {
                    const int pagesize = 20;
                    int pageindex = 1;
                    try
                    {
                        pageindex = int.Parse(Request.QueryString["page"]);
                        if (pageindex <= 0)
                            pageindex = 1;
                    }
                    catch
                    {
                        pageindex = 1;
                    }

                    // The only difference from the unused listing is IsUsed 1. A change to the
                    // paging must be made in each of these copies.
                    var listtemp = s.web_coursecode.Where(m => m.CourseId == chapter.CourseId && m.ChapterId == id && m.IsUsed == 1).OrderByDescending(m => m.Id);
                    int count = listtemp.Count();
                    var list = listtemp.ToPagedList(pageindex, pagesize);

                    var linkpage = Request.RawUrl;
                    if (Request.QueryString["page"] == null)
                    {
                        if (linkpage.IndexOf("?", StringComparison.Ordinal) > 0)
                            linkpage = linkpage + "&page=1";
                        else
                            linkpage = linkpage + "?page=1";
                    }
                    ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, count, linkpage);
                    ViewBag.count = count;
                    ViewBag.list = list.ToList();
                    ViewBag.id = id;
                    return View();
                }
                return null;
            }
        }
        #endregion

        #region 产品共享
        /// <summary>
        /// 产品共享
        /// </summary>
        /// <returns></returns>
        public ActionResult CourseSharedNo()
        {
            using (SPContext s = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                // The admin and permission models feed the layout. permissiontypemodel is the
                // cached permission type whose pt_id equals the admin's p_ptid, or null when none
                // matches.
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                // This list uses 10 rows per page, unlike the 20 of the code listings.
                const int pagesize = 10;
                int pageindex = 1;
                try
                {
                    pageindex = int.Parse(Request.QueryString["page"]);
                    if (pageindex <= 0)
                        pageindex = 1;
                }
                catch
                {
                    pageindex = 1;
                }

                // Collects the FromId of every course that is already a taken-over copy: BelongId
                // 0, CreatId not 0 and FromId not 0. These are the values CourseSharedNo_Shared
                // writes.
                var ids = new List<int>();
                //查询所有已经确实的（放在产品上）
                var myapplys = s.web_course.Where(m => m.BelongId==0&&m.CreatId!=0&&m.FromId!=0 );
                if (myapplys.Any())
                {
                    foreach (var myapply in myapplys)
                    {
                        ids.Add(myapply.FromId);
                    }
                }

                // Shared courses (IsShare 1, CreatId not 0) whose Id is not in ids, oldest Id
                // first. ids.Contains becomes an IN list in SQL. For example, if course 7 has
                // FromId 3, course 3 is left out of this list.
                var listtemp = s.web_course.Where(m => m.IsShare == 1&&m.CreatId!=0).Where(m => !ids.Contains(m.Id)).OrderBy(m => m.Id);
                int count = listtemp.Count();
                var list = listtemp.ToPagedList(pageindex, pagesize);

                var linkpage = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (linkpage.IndexOf("?", StringComparison.Ordinal) > 0)
                        linkpage = linkpage + "&page=1";
                    else
                        linkpage = linkpage + "?page=1";
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, count, linkpage);
                ViewBag.count = count;
                ViewBag.list = list.ToList();
                return View();
            }
        }

        /// <summary>
        /// 产品共享
        /// </summary>
        /// <param name="id"> 课程ID</param>
        /// <returns></returns>
        public JsonResult CourseSharedNo_Shared(int id)
        {
            using (SPContext s = new SPContext())
            {
                try
                {
                    // This is a JSON endpoint, so a failed login check returns a failure message
                    // instead of a redirect.
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    //旗舰版产品接受采纳
                    var course = s.web_course.FirstOrDefault(c => c.Id == id);
                    if (course != null)
                    {
                        // model refers to the same tracked object as course. BelongId 0 and FromId
                        // = id match the filter CourseSharedNo uses to hide the source course, and
                        // IsShare 0 keeps the record out of the shared list.
                        var model = course;
                        model.BelongId = 0;
                        model.FromId = id;
                        model.IsShare = 0;
                        // Passes the entity to Add. The reply depends only on whether SaveChanges
                        // reports more than zero rows written.
                        s.web_course.Add(model);
                        return Json(s.SaveChanges() <= 0 ?
                            new jsonback(false, "接受共享失败") :
                            new jsonback(true, "接受共享成功"));
                    }
                    // Reached when no course has this id.
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    // Any exception, including one thrown by SaveChanges, becomes the generic
                    // system-error JSON result.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion
    }
}
