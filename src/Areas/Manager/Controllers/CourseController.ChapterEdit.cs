/*
 * Serves the manager area's pages and JSON actions for course chapters and course activation
 * codes. The two chapter forms list courses newest first so a parent course can be picked. Their
 * post actions check admin login, require a name plus the media field matching the chapter type,
 * derive IsFree from the price, and save through SPContext. Every JSON action returns a jsonback
 * carrying a success flag and a message. CodeCreatList builds a filtered, paged course list, and
 * CodeAdd_Action creates random codes for the course ids it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System.Data.SqlClient;
using System.Data;
using SharePint.Code;
using System.Transactions;
using PagedList;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CourseController : Controller
    {
        public ActionResult ChapterAdd()
        {
            PubVar.AdminViewLogin(HttpContext.Request);
            using (SPContext ctx = new SPContext())
            {
                // ToList runs the query while the context is still open, so the view gets plain
                // objects and never queries after the using block disposes ctx.
                var list = ctx.web_course.OrderByDescending(m => m.Id).ToList();
                return View(list);
            }
        }
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ChapterAdd_Action(string fname, int courseid, int typeid, decimal fprice, string pmp4,
string pmp3, string ftroduce, string fileurl, string skimg, int sktime, string skmp4,string coursetime)
        {
            using (SPContext ctx = new SPContext())
            {
                try
                {
                    // The login check sits inside the try block, so an exception it throws is
                    // returned as the generic 系统错误 message, not as an error page.
                    if (PubVar.AdminActionLogin(HttpContext.Request) == false)
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (string.IsNullOrEmpty(fname))
                    {
                        return Json(new jsonback(false, "请填写课程章节名称"));
                    }
                    // Only the field that matches the type is required: 1 needs pmp4, 2 needs pmp3
                    // and 3 needs ftroduce. Any other typeid passes without a content check, and
                    // all media fields are stored whatever the type.
                    switch (typeid)
                    {
                        case 1:
                            if (string.IsNullOrEmpty(pmp4))
                            {
                                return Json(new jsonback(false, "请上传视频文件"));
                            }
                            break;
                        case 2:
                            if (string.IsNullOrEmpty(pmp3))
                            {
                                return Json(new jsonback(false, "请上传音频文件"));
                            }
                            break;
                        case 3:
                            if (string.IsNullOrEmpty(ftroduce))
                            {
                                return Json(new jsonback(false, "请填写章节图文内容"));
                            }
                            break;
                        default:
                            break;
                    }
                    // IsFree comes only from the price. For example, fprice 0 or 0.00 gives 1,
                    // while 9.90 or any other non-zero value, negative ones included, gives 0.
                    int isfree =0;
                    if (fprice ==0)
                    {
                        isfree = 1;
                    }
                    // A new chapter always gets Flag 1 and the server's current time as AddTime.
                    // The edit action instead takes Flag from the request.
                    ctx.web_chapter.Add(new web_chapter() { CourseId = courseid, Name = fname, ChapterType = typeid,

                        IsFree = isfree, VideoUrl = pmp4, MusicUrl = pmp3, ImageText = ftroduce,
                        FileUrl = fileurl, AddTime = DateTime.Now, Price = fprice, Flag = 1,
                        VideoImage=skimg,VideoTime=sktime,SeeVideoUrl=skmp4,coursetime= coursetime
                    });
    
                    // SaveChanges returns the number of rows written. One inserted chapter gives 1
                    // and the success message, and 0 gives 添加失败.
                    if (ctx.SaveChanges() > 0)
                    {
                        return Json(new jsonback(true, "添加成功"));
                    }
                    return Json(new jsonback(false, "添加失败"));
                }
                catch (Exception)
                {
                    // Every exception, including database errors, becomes the same message and its
                    // details are dropped.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        public ActionResult ChapterEdit(int id)
        {
            using (SPContext ctx = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                // FirstOrDefault yields null for an unknown id, which is the case the redirect
                // below handles.
                var model = ctx.web_chapter.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                // The chapter is the view model, and the course list for the parent picker travels
                // separately in ViewBag, loaded with ToList before ctx is disposed.
                ViewBag.list = ctx.web_course.OrderByDescending(m => m.Id).ToList();
                return View(model);
            }
        }
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ChapterEdit_Action(int id, string fname, int courseid, int typeid, decimal fprice, string pmp4, string pmp3, string ftroduce, string fileurl, int flag, string skimg, int sktime, string skmp4, string coursetime)
        {
            using (SPContext ctx = new SPContext())
            {
                try
                {
                    if (PubVar.AdminActionLogin(HttpContext.Request) == false)
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (string.IsNullOrEmpty(fname))
                    {
                        return Json(new jsonback(false, "请填写课程章节名称"));
                    }
                    switch (typeid)
                    {
                        case 1:
                            if (string.IsNullOrEmpty(pmp4))
                            {
                                return Json(new jsonback(false, "请上传视频文件"));
                            }
                            break;
                        case 2:
                            if (string.IsNullOrEmpty(pmp3))
                            {
                                return Json(new jsonback(false, "请上传音频文件"));
                            }
                            break;
                        case 3:
                            if (string.IsNullOrEmpty(ftroduce))
                            {
                                return Json(new jsonback(false, "请填写章节图文内容"));
                            }
                            break;
                        default:
                            break;
                    }
                    // IsFree is derived the same way as in ChapterAdd_Action: a zero price gives 1
                    // and anything else gives 0.
                    int isfree = 0;
                    if (fprice == 0)
                    {
                        isfree = 1;
                    }
                    // The chapter is loaded and its properties are overwritten in place. The same
                    // context saves it, so no new row is added. An id with no row returns 记录不存在
                    // and saves nothing.
                    var model= ctx.web_chapter.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        model.CourseId = courseid;
                        model.Name = fname;
                        model.ChapterType = typeid;
                        model.IsFree = isfree;
                        model.VideoUrl = pmp4;
                        model.MusicUrl = pmp3;
                        model.ImageText = ftroduce;
                        model.FileUrl = fileurl;
                        model.Price = fprice;
                        // Flag comes from the request here, so an edit can set any value, unlike
                        // the add action.
                        model.Flag = flag;
                        model.VideoImage = skimg;
                        model.VideoTime = sktime;
                        model.SeeVideoUrl= skmp4;
                        model.coursetime = coursetime;
                        if (ctx.SaveChanges() > 0)
                        {
                            return Json(new jsonback(true, "修改成功"));
                        }
                        return Json(new jsonback(false, "修改失败"));
                    }
                    else {
                        return Json(new jsonback(false, "记录不存在"));
                    }
                

                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        public ActionResult ChapterQCord(string id)
        {
            PubVar.AdminViewLogin(HttpContext.Request);
            // The id string goes to the view unchanged, with no lookup or check against stored
            // chapters.
            ViewBag.id = id;
            return View();
        }
        /// <summary>
        /// 激活码管理
        /// </summary>
        /// <returns></returns>
        public ActionResult CodeCreatList()
        {
            using (SPContext ctx = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                // The permission model is resolved from the admin just loaded. Its p_ptid then
                // selects the matching permission type from the cached list, and FirstOrDefault
                // leaves null when none matches.
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                int pagesize = 10;
                int pageindex = 1;
                try
                {
                    // A missing or non-numeric page value makes int.Parse throw, and the catch
                    // falls back to 1. Zero or a negative value is also raised to 1. For example,
                    // "abc" and "-3" both give page 1, while large values are not capped.
                    pageindex = int.Parse(Request.QueryString["page"]);
                    if (pageindex <= 0)
                    {
                        pageindex = 1;
                    }
                }
                catch
                {
                    pageindex = 1;
                }

                // Base set: courses with PayWay above 0 and with CreatId and BelongId both 0,
                // newest AddTime first. The filters below are added on top of this query.
                var dt = ctx.web_course.Where(m => m.PayWay > 0 && m.CreatId==0 && m.BelongId == 0).OrderByDescending(m => m.AddTime);

                // 1000 stands for no filter on ctype and isend. A value that is missing, not an
                // int, or equal to 1000 leaves the query unfiltered and puts 1000 in ViewBag, so
                // the view shows the unfiltered choice.
                ViewBag.ctype = 1000;
                if (!string.IsNullOrEmpty(Request.Params["ctype"]) && Request.Params["ctype"].Is<int>() && int.Parse(Request.Params["ctype"]) != 1000)
                {
                    int ctype = int.Parse(Request.Params["ctype"]);
                    // The cast lets the filtered query be stored back in dt. The Where comes after
                    // the AddTime ordering in the query, so the order is kept.
                    dt = (IOrderedQueryable<web_course>)dt.Where(m => m.CourseType == ctype);
                    ViewBag.ctype = ctype;
                }
                ViewBag.isend = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isend"]) && Request.Params["isend"].Is<int>() && int.Parse(Request.Params["isend"]) != 1000)
                {
                    int isend = int.Parse(Request.Params["isend"]);
                    dt = (IOrderedQueryable<web_course>)dt.Where(m => m.IsEnd == isend);
                    ViewBag.isend = isend;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // The keyword matches as a substring of either the course name or the teacher
                    // name. It is combined by AND with any ctype and isend filters.
                    dt = (IOrderedQueryable<web_course>)dt.Where(m => m.CourseName.Contains(keyword) || m.TeacherName.Contains(keyword));
                    ViewBag.keyword = keyword;
                }

                //获取行数和分页处理
                int totalRecord = dt.Count();
                // totalRecord counts the whole filtered set before paging, so page navigation gets
                // the full total while list holds at most 10 rows.
                var list = dt.ToPagedList(pageindex, pagesize);
                // fs is the base URL for the page links. When no page parameter is present, page=1
                // is appended. For example, "/Manager/Course/CodeCreatList?ctype=2" becomes
                // "...?ctype=2&page=1", and a URL without "?" gets "?page=1".
                string fs = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (fs.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        fs += "&page=1";
                    }
                    else
                    {
                        fs += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, totalRecord, fs);
                ViewBag.count = totalRecord;//数量


                ViewBag.list = list.ToList();
                return View();
            }
        }
        public JsonResult CodeAdd_Action()
        {
            using (SPContext ctx = new SPContext())
            {
                try
                {
                    if (PubVar.AdminActionLogin(HttpContext.Request) == false)
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    string ids = Request.Params["ids"];
                    // ids is a comma-separated list of course ids. When parsing yields no numbers,
                    // the action stops with 编号错误 before anything is generated.
                    int[] peids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (peids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }

                    // A missing or non-integer sum skips generation and returns the last message.
                    // A sum of 0 or less means the while loop never runs, so nothing is added,
                    // SaveChanges returns 0 and the reply is 激活码生成失败.
                    if (!string.IsNullOrEmpty(Request.Params["sum"]) && Request.Params["sum"].IsInt())
                    {
                        int sum = int.Parse(Request.Params["sum"]);
                        int outnum = sum;

                        List<web_coursecode> listcode = new List<web_coursecode>();
                        foreach (int cid in peids)
                        {
                            // The loop keeps drawing 10-character codes until sum of them are
                            // accepted for this course. A code is rejected if it already exists
                            // for the course with ChapterId 0, either in the database or in the
                            // pending list, and then the loop draws again. Each attempt runs one
                            // database count. Uniqueness is checked per course, so the same string
                            // may be issued to two courses.
                            while (sum>0)
                            {
                                string str = StringHelper.GetRecodeStr(10, false);
                                if (ctx.web_coursecode.Count(m => m.CourseId == cid && m.ChapterId == 0 && m.Code == str) == 0 && listcode.Count(m => m.CourseId == cid && m.ChapterId == 0 && m.Code == str) == 0)
                                {
                                    listcode.Add(new web_coursecode() { CourseId = cid, ChapterId = 0, Code = str,IsUsed=0,CreatTime=DateTime.Now });
                                    sum--;
                                }
                            }
                            // sum was counted down to 0, so it is reset for the next id. For
                            // example, ids "3,5" with sum 2 make 4 codes, 2 for each course. A
                            // repeated id such as "1,1" gives that course 2 × sum codes.
                            sum = outnum;
                
                        }
                        // All codes are inserted with a single SaveChanges. If it throws, no code
                        // is kept and the reply is 系统错误.
                        ctx.web_coursecode.AddRange(listcode);
                        if (ctx.SaveChanges() > 0)
                        {
                            return Json(new jsonback(true, "激活码生成成功"));
                        }
                        return Json(new jsonback(false, "激活码生成失败"));
                    }
                    return Json(new jsonback(false, "请输入正确的课程激活码生成数量！"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
    }
}
