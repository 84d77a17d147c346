/*
 * Admin-area actions for editing one course and for listing, deleting and share-flagging chapter
 * records. The page actions check `PubVar.AdminViewLogin` and load data into ViewBag. The JSON
 * actions check `PubVar.AdminActionLogin` first and reply with a `jsonback` that pairs a success
 * flag with a message. Each action that touches data opens its own `SPContext` in a using block.
 * Writes are committed by one `SaveChanges` call, and its row count decides between the success
 * and failure message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using PagedList;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using SharePint.Code;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CourseController : Controller
    {

        /// <summary>
        /// Loads the course by id, plus every course group ordered by Sort for the group picker in
        /// the view.
        /// </summary>
        public ActionResult CourseEdit(int id) {
            using (SPContext entity=new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var model = entity.web_course.FirstOrDefault(m => m.Id == id);
                if (model == null) {
                    Response.Redirect("/Manager/Admin/Error");
                }
                var list = entity.web_coursegroup.OrderBy(m => m.Sort).ToList();
                ViewBag.groups = list;
                return View(model);
            }
        }

        /// <summary>
        /// Request validation is turned off so HTML-bearing introductions can be posted. The
        /// free-text fields instead go through ValidataCommand's `isString` check before anything
        /// is written.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult CourseEdit_Action(int id,string fname,int typeid,int groupid,int fhour,string pimg,decimal fprice,decimal oldprice,string ftroduce,int endid,string tname,string timg,string tintroduce,int sort,int flag,string pmp4) {
            using (SPContext entity = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(new string[] { fname, pimg, ftroduce, tname, timg, tintroduce }))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // PayWay is derived from the price alone. For example, a price of 0 stores 0,
                    // and a price of 9.90 stores 1.
                    int payway = 1;
                    if (fprice == 0) { payway = 0; }
                    // Every editable column is overwritten from the posted values, and UpdateTime
                    // is reset to server local time on each call.
                    var model = entity.web_course.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        model.CourseName = fname;
                        model.CourseType = typeid;
                        model.CourseHour = fhour;
                        model.Image = pimg;
                        model.Price = fprice;
                        model.TeacherName = tname;
                        model.TeacherImage = timg;
                        model.TeacherInstroduce = tintroduce;
                        model.CourseInstroduce = ftroduce;
                        model.UpdateTime = DateTime.Now;
                        model.IsEnd = endid;
                        model.PayWay = payway;
                        model.Sort = sort;
                        model.Flag = flag;
                        model.VideoUrl = pmp4;
                        model.GroupId = groupid;
                        model.oldPrice = oldprice;
                        // `SaveChanges` returns the number of rows written; zero or fewer is
                        // reported as a failed edit.
                        return Json(entity.SaveChanges() <= 0 ? new jsonback(false, "修改失败") : new jsonback(true, "修改成功"));
                    }
                    else {
                        return Json(new jsonback(false, "记录不存在"));
                    }
                   
                }
                catch (Exception)
                {
                    // Any exception, including one thrown by `SaveChanges`, is reduced to a
                    // generic system-error message, and its details are not returned.
                    return Json(new jsonback(false, "系统错误"));   
                }
            }
        }

        public ActionResult CourseQCord(string id) {
            PubVar.AdminViewLogin(HttpContext.Request);
            // The raw id string goes to the view unchanged, with no lookup or conversion.
            ViewBag.id = id;
            return View();
        }

        /**
         * 课程课时
         * */

        public ActionResult ChapterList()
        {
            using (SPContext entity = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var admin = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var per = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, admin);
                ViewBag.adminmodel = admin;
                ViewBag.permissionmodel = per;
                // The permission type is found by `per.p_ptid` in the cached list and is null when
                // no entry matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == per.p_ptid);
                int pagesize = 10;
                int page = 1;
                // A missing or non-numeric page makes `int.Parse` throw, which falls back to 1,
                // and values of zero or below are also forced to 1. For example, page=abc gives 1
                // and page=-3 gives 1.
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) { page = 1; }
                }
                catch
                {
                    page = 1;
                }
                // Rows with a negative BelongId are excluded. The sort by CourseId descending,
                // then Id, gives `ToPagedList` a fixed order, so pages do not overlap or skip
                // rows.
                IQueryable<web_chapter> query = entity.web_chapter.Where(m=>m.BelongId>=0).OrderByDescending(m=>m.CourseId).ThenBy(m=>m.Id);
                // The value 1000 means no filter. A parameter narrows the query only if it is
                // non-empty, parses as an int and is not 1000. For example, ctype=2 adds
                // ChapterType == 2, while ctype=1000 or ctype=x leaves the query and ViewBag.ctype
                // unchanged. The filters combine with AND.
                ViewBag.ctype = 1000;
                if (!string.IsNullOrEmpty(Request.Params["ctype"]) && Request.Params["ctype"].Is<int>() && int.Parse(Request.Params["ctype"]) != 1000)
                {
                    int ctype = int.Parse(Request.Params["ctype"]);
                    query = query.Where(m => m.ChapterType == ctype);
                    ViewBag.ctype = ctype;
                }
                ViewBag.isfree = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isfree"]) && Request.Params["isfree"].Is<int>() && int.Parse(Request.Params["isfree"]) != 1000)
                {
                    int isfree = int.Parse(Request.Params["isfree"]);
                    query = query.Where(m => m.IsFree == isfree);
                    ViewBag.isfree = isfree;
                }
                ViewBag.isshare = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isshare"]) && Request.Params["isshare"].Is<int>() && int.Parse(Request.Params["isshare"]) != 1000)
                {
                    int isshare = int.Parse(Request.Params["isshare"]);
                    query = query.Where(m => m.IsShare == isshare);
                    ViewBag.isshare = isshare;
                }
                ViewBag.keyword = "";
                // The keyword is matched as a substring of the chapter name.
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    query = query.Where(m => m.Name.Contains(keyword));
                    ViewBag.keyword = keyword;
                }
                // The total is counted on the filtered query before paging, so pageNav sees the
                // full number of matches rather than one page.
                int count = query.Count();
                var list = query.ToPagedList(page, pagesize);

                String url = HttpContext.Request.RawUrl;
                // Ensures the URL given to pageNav has a page parameter, adding "&page=1" when a
                // query string already exists and "?page=1" otherwise.
                if (HttpContext.Request.QueryString["page"] == null) { if (url.IndexOf("?", StringComparison.Ordinal) > 0) { url += "&page=1"; } else { url += "?page=1"; } }

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pagesize, count, url);
                ViewBag.count = count;
                ViewBag.list = list.ToList();
                return View();
            }      
        }

        public JsonResult ChapterDel()
        {
            using (SPContext entity = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // The ids arrive as a comma-separated list and are turned into ints by
                    // `StrsToInts`. An empty result is rejected before any lookup.
                    string ids = Request.Params["ids"];
                    var idsarr = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (idsarr.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    // Ids with no matching row are skipped quietly. All removals are committed
                    // together by the single `SaveChanges`, so ids "3,999" with only chapter 3
                    // present delete one row and report success.
                    foreach (int cuid in idsarr)
                    {
                        var model = entity.web_chapter.FirstOrDefault(c => c.Id == cuid);
                        if (model != null)
                        {
                            entity.web_chapter.Remove(model);
                        }
                    }
                    return Json(entity.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }  
        }

        public JsonResult ChapterShare(int id,int flag) {
            using (SPContext entity = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // Only chapters with BelongId equal to 0 match, so any other chapter gets the
                    // id-error reply even if its id exists.
                    var model = entity.web_chapter.FirstOrDefault(c => c.Id == id && c.BelongId == 0);
                    if (model != null)
                    {
                        model.IsShare = flag;
                        // The flag is stored as given. Setting the value the row already has can
                        // leave nothing to write, and that yields the failure message.
                        return Json(entity.SaveChanges() <= 0 ? new jsonback(false, "设置失败") : new jsonback(true, "设置成功"));
                    }
                    else {
                        return Json(new jsonback(false, "编号错误"));
                    }
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

    }
}
