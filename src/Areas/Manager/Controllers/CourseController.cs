/*
 * Manager-area course administration: a filtered, paged course list, deletion of one or more
 * courses, setting a course's share value, and a form plus a post handler for adding a course.
 * Each action opens its own SPContext in a using block, so no entity tracking is shared between
 * requests. The view actions pass their data through ViewBag. The JSON actions check
 * PubVar.AdminActionLogin first and return a jsonback carrying a success flag and a message. Each
 * JSON action catches every exception and turns it into the "系统错误" reply, so callers never get an
 * error page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

using PagedList;

using SharePint;
using SharePint.Code;
using SharePint.Code.PublicCommand;

using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CourseController : Controller
    {
        /// <summary>
        /// 课程列表
        /// </summary>
        /// <returns></returns>
        public ActionResult CourseList()
        {
            using (SPContext db = new SPContext())
            {
                //绑定权限信息
                PubVar.AdminViewLogin(HttpContext.Request);
                // The admin and permission records go to the view. The permission record's p_ptid
                // is then used to find its permission type in the cached list.
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // FirstOrDefault leaves permissiontypemodel null when no cached type has a
                // matching pt_id, so the view must allow for that.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int PageSize = 10;
                int PageIndex = 1;
                try
                {
                    // A missing page parameter makes int.Parse throw on null, and text or an
                    // overflowing number also throws; the catch below sets page 1 in each case.
                    // For example, "?page=abc" gives page 1.
                    PageIndex = int.Parse(Request.QueryString["page"]);
                    // PagedList's ToPagedList rejects page numbers below 1, so zero and negative
                    // values are clamped here before paging.
                    if (PageIndex <= 0)
                    {
                        PageIndex = 1;
                    }
                }
                catch
                {
                    PageIndex = 1;
                }
                // Only the query is built here; nothing runs against the database until Count and
                // ToPagedList below. The Where clauses added later are combined with AND, and
                // newest courses come first.
                IQueryable<web_course> list = from m in db.web_course
                           where m.BelongId >= 0
                           orderby m.AddTime descending
                           select m;

                //搜索条件拼接
                ViewBag.ctype = 1000;
                // Each filter below uses 1000 to mean "no filter". A missing, non-integer or 1000
                // value leaves the query unchanged and keeps the ViewBag default of 1000, so the
                // view can show the current choice. For example, ctype=3 adds CourseType == 3 and
                // sets ViewBag.ctype to 3.
                if (!String.IsNullOrEmpty(Request.Params["ctype"]) && Request.Params["ctype"].Is<int>() && int.Parse(Request.Params["ctype"]) != 1000)
                {
                    int ctype = int.Parse(Request.Params["ctype"]);
                    list = from m in list
                           where m.CourseType == ctype
                           select m;
                    ViewBag.ctype = ctype;
                }

                //搜索条件拼接
                ViewBag.isend = 1000;
                if (!String.IsNullOrEmpty(Request.Params["isend"]) && Request.Params["isend"].Is<int>() && int.Parse(Request.Params["isend"]) != 1000)
                {
                    int isend = int.Parse(Request.Params["isend"]);
                    list = from m in list
                           where m.IsEnd == isend
                           select m;
                    ViewBag.isend = isend;
                }

                //搜索条件拼接
                ViewBag.isshare = 1000;
                if (!String.IsNullOrEmpty(Request.Params["isshare"]) && Request.Params["isshare"].Is<int>() && int.Parse(Request.Params["isshare"]) != 1000)
                {
                    int isshare = int.Parse(Request.Params["isshare"]);
                    list = from m in list
                           where m.IsShare == isshare
                           select m;
                    ViewBag.isshare = isshare;
                }

                //搜索条件拼接
                ViewBag.isflag = 1000;
                if (!String.IsNullOrEmpty(Request.Params["isflag"]) && Request.Params["isflag"].Is<int>() && int.Parse(Request.Params["isflag"]) != 1000)
                {
                    int isflag = int.Parse(Request.Params["isflag"]);
                    list = from m in list
                           where m.Flag == isflag
                           select m;
                    ViewBag.isflag = isflag;
                }

                //搜索条件拼接
                ViewBag.keyword = "";
                // The keyword matches as a substring of either the course name or the teacher
                // name; any non-empty text is used as it is.
                if (!String.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    list = from m in list
                           where (m.CourseName.Contains(keyword) || m.TeacherName.Contains(keyword))
                           select m;
                    ViewBag.keyword = keyword;
                }

                // The total count is taken from the fully filtered query, before paging, so the
                // pager sees every matching row.
                int allcount = list.Count();
                var ggg = list.ToPagedList(PageIndex, PageSize);
                string url = Request.RawUrl;
                // The pager needs a page parameter in the URL it is given, so one is appended when
                // the request has none. RawUrl starts with "/", so a "?" found after index 0 means
                // a query string exists. For example, "/Manager/Course/CourseList?ctype=2" becomes
                // "...?ctype=2&page=1", and "/Manager/Course/CourseList" becomes "...?page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?") > 0)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(PageIndex, PageSize, allcount, url);
                ViewBag.count = allcount;
                // ToList materializes the current page while the context is still open, because
                // the view runs after the using block has disposed it.
                ViewBag.list = ggg.ToList();
                return View();
            }
        }

        /// <summary>
        /// 课程删除
        /// </summary>
        /// <returns></returns>
        public JsonResult CourseDel()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null), JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        string ids = Request.Params["ids"];
                        // ids is a comma-separated list such as "3,7,12". An empty result, for
                        // example from a missing parameter, is rejected before any lookup.
                        int[] arrids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                        if (arrids.Length == 0)
                        {
                            return Json(new jsonback(false, "编号错误", null), JsonRequestBehavior.AllowGet);
                        }
                        // Each id is looked up on its own, and ids with no matching course are
                        // skipped silently. Removals are only marked here and are written together
                        // by the single SaveChanges below.
                        foreach (var cuid in arrids)
                        {
                            var adminmodel = (from m in db.web_course
                                              where (m.Id == cuid)
                                              select m).FirstOrDefault();
                            if (adminmodel != null)
                            {
                                db.web_course.Remove(adminmodel);
                            }
                        }
                        // h is the number of rows written. It is 0 only when none of the ids
                        // matched, and that is reported as a failure. For example, "3,999" with
                        // only course 3 existing still reports success.
                        int h = db.SaveChanges();
                        if (h > 0)
                        {
                            return Json(new jsonback(true, "删除成功", null), JsonRequestBehavior.AllowGet);
                        }
                        else
                        {
                            return Json(new jsonback(false, "删除失败", null), JsonRequestBehavior.AllowGet);
                        }
                    }
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null), JsonRequestBehavior.AllowGet);
                }
            }
        }


        /// <summary>
        /// 课程推荐
        /// </summary>
        /// <returns></returns>
        public JsonResult CourseShare(int id, int flag)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null), JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // Only a course whose BelongId is exactly 0 can be changed here, although
                        // the list shows every BelongId of 0 or more. Any other id gets the "编号错误"
                        // reply.
                        var adminmodel = (from m in db.web_course
                                          where (m.Id == id) && (m.BelongId == 0)
                                          select m).FirstOrDefault();
                        if (adminmodel != null)
                        {
                            // flag is stored as it is, with no range check. This is the same
                            // IsShare column the list filters on with the isshare parameter.
                            adminmodel.IsShare = flag;
                            // A zero count from SaveChanges is reported as "设置失败" even though the
                            // course was found.
                            int h = db.SaveChanges();
                            if (h > 0)
                            {
                                return Json(new jsonback(true, "设置成功", null), JsonRequestBehavior.AllowGet);
                            }
                            else
                            {
                                return Json(new jsonback(false, "设置失败", null), JsonRequestBehavior.AllowGet);
                            }
                        }
                        else
                        {
                            return Json(new jsonback(false, "编号错误", null), JsonRequestBehavior.AllowGet);
                        }
                    }
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null), JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// 课程添加
        /// </summary>
        /// <returns></returns>
        public ActionResult CourseAdd()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);

                // Course groups are passed to the add form in ascending Sort order. Their ids are
                // what CourseAdd_Action later receives as groupid.
                ViewBag.groups = (from m in db.web_coursegroup
                                  orderby m.Sort ascending
                                  select m).ToList();
                return View();
            }
        }
        /// <summary>
        /// 课程添加ACTION
        /// </summary>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        public JsonResult CourseAdd_Action(string fname, int typeid, int groupid, int fhour, string pimg, Decimal fprice, Decimal oldprice, string ftroduce, int endid, string tname, string timg, string tintroduce, int sort, string pmp4)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null), JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // Only the six text fields are passed to isString, and a false result
                        // stops the action before anything is written. pmp4 is stored without this
                        // check.
                        if (!ValidataCommand.CreateInstance().isString(fname, pimg, ftroduce, tname, timg, tintroduce))
                        {
                            return Json(new jsonback(false, "参数违法", null), JsonRequestBehavior.AllowGet);
                        }

                        // PayWay is derived from the price: exactly 0 gives 0, and any other
                        // value, negative included, gives 1. For example, fprice 0.00 gives 0 and
                        // 9.90 gives 1.
                        int payway = 1;
                        if (fprice == 0)
                        {
                            payway = 0;
                        }

                        // Server-side defaults are set here: a new course starts with LookSum 0
                        // and Flag 1, and AddTime and UpdateTime both take the server's local
                        // time. IsShare and BelongId are not set, so they keep the entity's
                        // defaults. BelongId matters because CourseShare only accepts a BelongId
                        // of 0.
                        db.web_course.Add(new web_course()
                        {
                            CourseName = fname,
                            CourseType = typeid,
                            CourseHour = fhour,
                            Image = pimg,
                            Price = fprice,
                            TeacherName = tname,
                            TeacherImage = timg,
                            TeacherInstroduce = tintroduce,
                            CourseInstroduce = ftroduce,
                            LookSum = 0,
                            AddTime = DateTime.Now,
                            UpdateTime = DateTime.Now,
                            IsEnd = endid,
                            PayWay = payway,
                            Sort = sort,
                            Flag = 1,
                            VideoUrl = pmp4,
                            GroupId = groupid,
                            oldPrice = oldprice
                        });
                        // One row is added, so h is normally 1. A zero count is reported as
                        // "添加失败", and exceptions from the database are turned into "系统错误" below.
                        int h = db.SaveChanges();
                        if (h > 0)
                        {
                            return Json(new jsonback(true, "添加成功", null), JsonRequestBehavior.AllowGet);
                        }
                        else
                        {
                            return Json(new jsonback(false, "添加失败", null), JsonRequestBehavior.AllowGet);
                        }
                    }
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null), JsonRequestBehavior.AllowGet);
                }
            }
        }
    }
}
