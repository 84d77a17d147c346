/*
 * Admin actions for course activation codes: a paged list of a course's chapters, bulk generation
 * of unique chapter codes, paged lists of unused and used course-level codes, and an export of
 * unused codes as an HTML table sent as an .xls download. Course-level codes are the rows with
 * ChapterId 0, and IsUsed 0 or 1 separates unused from used. Each listing action opens its own
 * SPContext, reads "page" from the query string, slices the ordered query with ToPagedList and
 * puts the pager HTML, total count and page rows in ViewBag for its view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CourseController : Controller
    {
        #region 所有章节激活码管理

        /// <summary>
        /// Lists chapters of course id, ordered by Id, ten per page; ViewBag.cid carries the course
        /// id to the view.
        /// </summary>
        public ActionResult ChapterCodeCreatList(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                ViewBag.cid = id;
                var pagesize = 10; // 每页10条
                var page = 1;
                // A missing or non-numeric "page" makes int.Parse throw, and the catch falls back
                // to page 1; values of zero or below are also forced to 1, so "page=-3" shows the
                // first page.
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0)
                    {
                        page = 1;
                    }
                }
                catch
                {
                    page = 1;
                }
                var data = db.web_chapter.Where(m => m.CourseId == id).OrderBy(m => m.Id);
                // Count runs as its own query before the page is fetched; pageNav needs the full
                // total, not the size of the current slice.
                var count = data.Count();
                var list = data.ToPagedList(page, pagesize);
                var currRawUrl = Request.RawUrl;
                // When the URL has no "page" parameter, "page=1" is appended, with "&" if a query
                // string already exists and "?" otherwise, so the URL given to pageNav always
                // carries a page parameter.
                if (Request.QueryString["page"] == null)
                {
                    if (currRawUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                        currRawUrl += "&page=1";
                    else
                    {
                        currRawUrl += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pagesize, count, currRawUrl);
                ViewBag.count = count;
                ViewBag.list = list.ToList();
                return View();
            }
        }
        /// <summary>
        /// Generates "sum" random 10-character codes for each chapter id in "ids" under course
        /// "cid" and saves them in one SaveChanges call.
        /// </summary>
        public JsonResult ChapterCodeAdd_Action()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }

                    // A missing or non-numeric cid throws here and ends in the catch below, which
                    // returns the generic system-error message.
                    int cid = int.Parse(Request.Params["cid"]);
                    string ids = Request.Params["ids"];
                    int[] idarr = StringCommand.CreateInstance().StrsToInts(ids);
                    if (idarr.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    // "sum" must be present and pass IsInt; a value of 0 or below passes but adds
                    // nothing, so SaveChanges returns 0 and the failure message is returned.
                    if (!string.IsNullOrEmpty(Request.Params["sum"]) && Request.Params["sum"].IsInt())
                    {
                        int sum = int.Parse(Request.Params["sum"]);
                        // cs keeps the requested count so sum can be restored after each chapter's
                        // loop, which counts it down to zero.
                        int cs = sum;
                        List<web_coursecode> list = new List<web_coursecode>();
                        foreach (int id in idarr)
                        {
                            // The loop repeats until sum unique codes exist for this chapter; a
                            // collision leaves sum unchanged and draws again. Example: ids "3,5"
                            // with sum 4 gives 8 new rows, 4 per chapter.
                            while (sum > 0)
                            {
                                string code = StringHelper.GetRecodeStr(10, false);
                                // A code is unique only within the same course and chapter; it is
                                // checked against saved rows by one query per draw and against the
                                // pending list, since new rows are not in the database until
                                // SaveChanges. A chapter id repeated in ids gets its codes again,
                                // still unique.
                                if (db.web_coursecode.Count(m => m.CourseId == cid && m.ChapterId == id && m.Code == code) == 0 && list.Count(m => m.CourseId == cid && m.ChapterId == id && m.Code == code) == 0)
                                {
                                    list.Add(new web_coursecode()
                                    {
                                        CourseId = cid,
                                        ChapterId = id,
                                        Code = code,
                                        CreatTime = DateTime.Now,
                                        IsUsed = 0
                                    });
                                    sum--;
                                }
                            }
                            sum = cs;
                        }
                        db.web_coursecode.AddRange(list);
                        // Any positive count of written rows counts as success; nothing is written
                        // to the database before this call.
                        return Json(db.SaveChanges() > 0 ? new jsonback(true, "激活码生成成功") : new jsonback(false, "激活码生成失败"));
                    }
                    return Json(new jsonback(false, "请输入正确的章节激活码生成数量！"));
                }
                catch (Exception e)
                {
                    // Any exception, from parsing or from the database, gives the same error reply
                    // and no rows are saved.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion
        #region 未使用激活码
        /// <summary>
        /// Lists unused course-level codes for course id, newest Id first, twenty per page.
        /// </summary>
        public ActionResult CodeNoUsed(int id)
        {
            PubVar.AdminViewLogin(Request);
            using (var db = new SPContext())
            {
                var pagesize = 20; // 每页20条
                var page = 1;
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0)
                    {
                        page = 1;
                    }
                }
                catch
                {
                    page = 1;
                }
                // ChapterId 0 limits the list to course-level codes, so codes made per chapter
                // above never appear here.
                var data = db.web_coursecode.Where(m => m.CourseId == id && m.ChapterId == 0 && m.IsUsed == 0).OrderByDescending(m => m.Id);
                var count = data.Count();
                var list = data.ToPagedList(page, pagesize);
                var currRawUrl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (currRawUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                        currRawUrl += "&page=1";
                    else
                    {
                        currRawUrl += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pagesize, count, currRawUrl);
                ViewBag.count = count;
                ViewBag.list = list.ToList();
                ViewBag.id = id;
                return View();
            }
        }


        /// <summary>
        /// Writes unused course-level codes of course id straight to the response as an HTML table
        /// with an .xls name; it returns nothing, so no view is rendered.
        /// </summary>
        public void CodeDown(int id)
        {
            PubVar.AdminViewLogin(Request);
            using (var db = new SPContext())
            {
                var course = db.web_course.FirstOrDefault(m => m.Id == id);
                if (course != null)
                {
                    //查询当前课程的未使用激活码
                    var data = db.web_coursecode.Where(m => m.CourseId == id && m.ChapterId == 0 && m.IsUsed == 0).OrderByDescending(m => m.Id);

                    StringBuilder sb = new StringBuilder();
                    sb.Append("<html><head><meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">");
                    sb.Append("<table borderColor=#000000 cellSpacing=0 align=center bgColor=#ffffff border=1>");
                    sb.Append("<tr><th>编号</th><th>激活码</th><th>生成时间</th><th>状态</th></tr>");
                    if (data.Any())
                    {
                        // i numbers the rows from 1 in the same newest-first order used by
                        // CodeNoUsed, not by the database Id.
                        int i = 1;
                        foreach (var d in data)
                        {
                            sb.Append("<tr>");
                            sb.Append(string.Format("<td>{0}</td>", i));
                            sb.Append(string.Format("<td>{0}</td>", d.Code));
                            // CreatTime is written as year-month-day hours:minutes:seconds, e.g.
                            // 2024-01-02 13:05:09 style.
                            sb.Append(string.Format("<td>{0:yyyy-MM-dd HH:mm:ss}</td>", d.CreatTime));
                            sb.Append(string.Format("<td>未使用</td>"));
                            sb.Append("</tr>");
                            i++;
                        }
                    }
                    sb.Append("</table>");
                    sb.Append("</body></html>");
                    Response.Clear();
                    Response.Charset = "gb2312";
                    Response.ContentType = "application/ms-excel";
                    Response.ContentEncoding = Encoding.UTF8;
                    // The file name joins the course name and the code total; data.Count() queries
                    // again, so a course with 37 unused codes gives a name ending "(37个).xls".
                    Response.AddHeader("content-disposition", string.Format("attachment;filename={0}未使用激活码({1}个).xls", course.CourseName, data.Count()));
                    Response.Write(sb.ToString());
                    Response.Flush();
                    Response.Close();
                }
                else
                {
                    // For an unknown course id the same header-only table is sent under a fixed
                    // file name, so the download still opens as an empty sheet.
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<html><head><meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">");
                    sb.Append("<table borderColor=#000000 cellSpacing=0 align=center bgColor=#ffffff border=1>");
                    sb.Append("<tr><th>编号</th><th>激活码</th><th>生成时间</th><th>状态</th></tr>");
                    sb.Append("</table>");
                    sb.Append("</body></html>");
                    Response.Clear();
                    Response.Charset = "gb2312";
                    Response.ContentType = "application/ms-excel";
                    Response.ContentEncoding = Encoding.UTF8;
                    Response.AddHeader("content-disposition", "attachment;filename=课程不存在.xls");
                    Response.Write(sb.ToString());
                    Response.Flush();
                    Response.Close();
                }
            }
        }
        #endregion

        #region 已使用激活码
        /// <summary>
        /// Same paging as CodeNoUsed, but over course-level codes with IsUsed 1.
        /// </summary>
        public ActionResult CodeUsed(int id)
        {
            PubVar.AdminViewLogin(Request);
            using (var db = new SPContext())
            {
                var pagesize = 20; // 每页20条
                var page = 1;
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0)
                    {
                        page = 1;
                    }
                }
                catch
                {
                    page = 1;
                }
                var data = db.web_coursecode.Where(m => m.CourseId == id && m.ChapterId == 0 && m.IsUsed == 1).OrderByDescending(m => m.Id);
                var count = data.Count();
                var list = data.ToPagedList(page, pagesize);
                var currRawUrl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (currRawUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                        currRawUrl += "&page=1";
                    else
                    {
                        currRawUrl += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pagesize, count, currRawUrl);
                ViewBag.count = count;
                ViewBag.list = list.ToList();
                ViewBag.id = id;
                return View();
            }
        }
        #endregion
    }
}
