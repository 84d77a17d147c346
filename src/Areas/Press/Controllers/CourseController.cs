/*
 * Lets a logged-in press manage its own courses, the chapters under them, and activation codes for
 * those courses and chapters. Each action reads the press through PubVar.GetLoginPress, and every
 * course or chapter lookup filters on BelongId equal to that press's Id, so records are reached
 * only within the caller's own set. Page actions call PubVar.PressViewLogin and pass their data to
 * views through ViewBag; JSON actions check PubVar.PressActionLogin and reply with a jsonback
 * holding a success flag and a message. List pages share one shape: parse the page number, build a
 * query, narrow it by optional integer filters where 1000 means "all", count it, page it, and
 * build a pager from the raw URL. Code generation writes web_coursecode rows, with ChapterId 0
 * marking course-level codes, and the download actions export unused codes as an HTML table sent
 * as an Excel attachment.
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

namespace SharePint.Areas.Press.Controllers
{
    /// <summary>
    /// Holds no fields, so each action opens and disposes its own SPContext and no state carries
    /// over between requests.
    /// </summary>
    public class CourseController : Controller
    {
        #region 视频管理============================================================

        /// <summary>
        /// Shows the press's courses ten per page, narrowed by optional ctype, isend, isshare, flag
        /// and keyword request values, and echoes each chosen filter back through ViewBag so the
        /// view can keep it selected.
        /// </summary>
        public ActionResult CourseList()
        {
            // The context stays open until the view data is built. ToPagedList and ToList run the
            // query inside this block, so the view gets loaded entities and not a query over a
            // disposed context.
            using (var context = new SPContext())
            {
                // Runs the view login check before the press is read. Its return value is not used
                // here.
                PubVar.PressViewLogin(Request);
                var press = PubVar.GetLoginPress(Request);
                // Ten rows per page. The total count and the pager below use the same value, so a
                // change here must stay consistent with them.
                int pageSize = 10;
                var page = 1;
                try
                {
                    // int.Parse throws when page is missing, not numeric or out of int range. The
                    // catch below turns every such case into page 1. Zero and negative values are
                    // also set to 1, so "?page=abc" and "?page=-3" both give 1, while "?page=4"
                    // gives 4.
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }
                // Base set is the press's own courses, newest AddTime first. AsQueryable types the
                // variable as IQueryable, so the filtered results from the Where calls below can
                // be assigned back to it. Each Where is added to the same database query.
                var list =
                    context.web_course.Where(m => m.BelongId == press.Id)
                        .OrderByDescending(m => m.AddTime)
                        .AsQueryable();
                // 1000 is the "no filter" value. Missing, non-integer or 1000 values leave the
                // list unfiltered and ViewBag.ctype at 1000. For example, ctype=2 keeps only rows
                // with CourseType 2 and sets ViewBag.ctype to 2.
                ViewBag.ctype = 1000;
                if (!string.IsNullOrEmpty(Request.Params["ctype"]) && Request.Params["ctype"].Is<int>())
                {
                    if (int.Parse(Request.Params["ctype"]) != 1000)
                    {
                        // The parsed value goes into a local so the lambda captures a plain
                        // integer that the query provider can send as a parameter.
                        var ctype = int.Parse(Request.Params["ctype"]);
                        list = list.Where(m => m.CourseType == ctype);
                        ViewBag.ctype = ctype;
                    }
                }

                // Same sentinel pattern for the IsEnd column.
                ViewBag.isend = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isend"]) && Request.Params["isend"].Is<int>())
                {
                    if (int.Parse(Request.Params["isend"]) != 1000)
                    {
                        var isend = int.Parse(Request.Params["isend"]);
                        list = list.Where(m => m.IsEnd == isend);
                        ViewBag.isend = isend;
                    }
                }

                // Same sentinel pattern for IsShare, the column that CourseShare sets.
                ViewBag.isshare = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isshare"]) && Request.Params["isshare"].Is<int>())
                {
                    if (int.Parse(Request.Params["isshare"]) != 1000)
                    {
                        var isshare = int.Parse(Request.Params["isshare"]);
                        list = list.Where(m => m.IsShare == isshare);
                        ViewBag.isshare = isshare;
                    }
                }

                // Same sentinel pattern for Flag. The add and edit actions reset this column to 0.
                ViewBag.flag = 1000;
                if (!string.IsNullOrEmpty(Request.Params["flag"]) && Request.Params["flag"].Is<int>())
                {
                    if (int.Parse(Request.Params["flag"]) != 1000)
                    {
                        var flag = int.Parse(Request.Params["flag"]);
                        list = list.Where(m => m.Flag == flag);
                        ViewBag.flag = flag;
                    }
                }

                // An empty or missing keyword applies no filter. Otherwise a course matches when
                // the text appears anywhere in either its name or its teacher name.
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    list = list.Where(m => m.CourseName.Contains(keyword) || m.TeacherName.Contains(keyword));
                    ViewBag.keyword = keyword;
                }
                //计算总记录数
                int totalItemCount = list.Count();

                //取出数据分页
                IPagedList<web_course> lists = list.ToPagedList(page, pageSize);
                //当前Url
                string url = Request.RawUrl;
                // When the URL has no page value, page=1 is appended so the URL passed to pageNav
                // always carries one. A "?" after position 0 means a query string already exists,
                // so "/Press/Course/CourseList?ctype=2" gets "&page=1" and
                // "/Press/Course/CourseList" gets "?page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                // The pager receives the current page, the page size, the filtered total and the
                // adjusted URL. ViewBag.count is the filtered total, not the size of the current
                // page.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, totalItemCount, url);
                ViewBag.count = totalItemCount;
                ViewBag.list = lists.ToList();
                return View();
            }
        }

        /// <summary>
        /// Deletes the press's courses whose ids arrive as a comma-separated "ids" value. The
        /// request must be a POST carrying a valid anti-forgery token.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult CourseDel()
        {
            using (var context = new SPContext())
            {
                try
                {
                    // Login is checked before anything is read, so an expired session gets the
                    // JSON failure and not an exception.
                    if (!PubVar.PressActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"), JsonRequestBehavior.AllowGet);
                    }
                    var press = PubVar.GetLoginPress(Request);
                    var strids = Request.Params["ids"];
                    // StrsToInts splits the ids on commas. When it yields no ids, the action stops
                    // before any database work.
                    var ids = StringCommand.CreateInstance().StrsToInts(strids, ',');
                    if (ids.Length == 0)
                        return Json(new jsonback(false, "编号错误"), JsonRequestBehavior.AllowGet);
                    // Each id is looked up together with the owner filter, so ids that do not
                    // exist or belong to another press are skipped without an error. For example,
                    // ids "3,7,9" where 7 belongs elsewhere removes only 3 and 9.
                    foreach (var cuid in ids)
                    {
                        var model = context.web_course.FirstOrDefault(c => c.Id == cuid && c.BelongId == press.Id);
                        if (model != null)
                        {
                            context.web_course.Remove(model); //删除记录
                        }
                    }
                    // One SaveChanges commits every staged removal. Any positive count means
                    // success, so two of three deleted still reports success, and zero deleted
                    // reports failure.
                    return context.SaveChanges() > 0
                        ? Json(new jsonback(true, "删除成功"), JsonRequestBehavior.AllowGet)
                        : Json(new jsonback(false, "删除失败"), JsonRequestBehavior.AllowGet);
                }
                catch (Exception)
                {
                    // Every exception, including one from SaveChanges, becomes the same generic
                    // system-error reply, and the exception details are discarded.
                    return Json(new jsonback(false, "系统错误"), JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// Sets IsShare on one of the press's courses to the posted flag, storing the value exactly
        /// as given.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult CourseShare(int id, int flag)
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"), JsonRequestBehavior.AllowGet);
                    }
                    var press = PubVar.GetLoginPress(Request);
                    // The owner filter makes another press's course look the same as a missing
                    // one: both get the id-error reply.
                    var model = context.web_course.FirstOrDefault(c => c.Id == id && c.BelongId == press.Id);
                    if (model != null)
                    {
                        model.IsShare = flag;
                        // With Entity Framework change detection, posting the value IsShare
                        // already has leaves nothing to save. SaveChanges then returns 0 and the
                        // reply is the failure message.
                        return context.SaveChanges() > 0
                            ? Json(new jsonback(true, "设置成功"), JsonRequestBehavior.AllowGet)
                            : Json(new jsonback(false, "设置失败"), JsonRequestBehavior.AllowGet);
                    }
                    return Json(new jsonback(false, "编号错误"), JsonRequestBehavior.AllowGet);
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"), JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// Renders the empty course form after the view login check. It makes no database access.
        /// </summary>
        public ActionResult CourseAdd()
        {
            PubVar.PressViewLogin(Request);
            return View();
        }

        /// <summary>
        /// Creates a course owned by the logged-in press. ValidateInput(false) turns off ASP.NET
        /// request validation for this action, so posted fields may contain HTML markup.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult CourseAdd_Action(string fname, int typeid, int fhour, string pimg, decimal fprice,
            string ftroduce, int endid, string tname, string timg, string tintroduce,string pmp4)
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"), JsonRequestBehavior.AllowGet);
                    }
                    var press = PubVar.GetLoginPress(Request);
                    // Six text fields go through ValidataCommand.isString, and a rejection returns
                    // the illegal-parameter reply. pmp4 and the numeric arguments are not part of
                    // this check.
                    if (!ValidataCommand.CreateInstance().isString(new object[]
                    {fname, pimg, ftroduce, tname, timg, tintroduce}))
                    {
                        return Json(new jsonback(false, "参数违法"), JsonRequestBehavior.AllowGet);
                    }
                    // PayWay comes from the price alone: 0 gives 0, and any other value, including
                    // a negative one, gives 1. Decimal comparison treats 0.00 as equal to 0.
                    // CodeCreatList lists only courses with PayWay above 0.
                    int payway = 1;
                    if (fprice == 0)
                    {
                        payway = 0;
                    }
                    // A new course starts with LookSum, IsShare and Flag at 0. BelongId and
                    // CreatId are both set to the press, which CodeCreatList requires. AddTime and
                    // UpdateTime take the same local server time.
                    context.web_course.Add(new web_course()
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
                        BelongId = press.Id,
                        IsShare = 0,
                        CreatId = press.Id,
                        Flag = 0,
                        VideoUrl = pmp4
                    });
                    return context.SaveChanges() > 0
                        ? Json(new jsonback(true, "微课发布成功，请等待工作人员审核。（提示：审核通过后分享生效）"), JsonRequestBehavior.AllowGet)
                        : Json(new jsonback(false, "添加失败"), JsonRequestBehavior.AllowGet);
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"), JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// Opens the edit form for one of the press's own courses, passing the entity as the view
        /// model.
        /// </summary>
        public ActionResult CourseEdit(int id)
        {
            using (var context = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                var press = PubVar.GetLoginPress(Request);
                var model = context.web_course.FirstOrDefault(c => c.Id == id && c.BelongId == press.Id);
                // A course that is missing or owned by another press redirects the browser to the
                // manager error page.
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(model);
            }
        }

        /// <summary>
        /// Overwrites the editable fields of an owned course. It uses the same text check and
        /// PayWay rule as CourseAdd_Action, and the check runs before the lookup, so rejected input
        /// causes no query.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult CourseEdit_Action(int id, string fname, int typeid, int fhour, string pimg, decimal fprice,
            string ftroduce, int endid, string tname, string timg, string tintroduce,string pmp4)
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"), JsonRequestBehavior.AllowGet);
                    }
                    var press = PubVar.GetLoginPress(Request);
                    if (!ValidataCommand.CreateInstance().isString(new object[]
                    {fname, pimg, ftroduce, tname, timg, tintroduce}))
                    {
                        return Json(new jsonback(false, "参数违法"), JsonRequestBehavior.AllowGet);
                    }
                    int payway = 1;
                    if (fprice == 0)
                    {
                        payway = 0;
                    }
                    // The owner filter means an id from another press ends in the "record does not
                    // exist" reply, not an update.
                    var model = context.web_course.FirstOrDefault(m => m.Id == id && m.BelongId == press.Id);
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
                        // AddTime, LookSum, IsShare, BelongId and CreatId are left as they were.
                        // UpdateTime is refreshed, and Flag goes back to 0, the same value a new
                        // course starts with.
                        model.UpdateTime = DateTime.Now;
                        model.IsEnd = endid;
                        model.PayWay = payway;
                        model.Flag = 0;
                        model.VideoUrl = pmp4;
                        return context.SaveChanges() > 0
                            ? Json(new jsonback(true, "修改成功，请等待工作人员审核。（提示：审核通过后分享生效）"), JsonRequestBehavior.AllowGet)
                            : Json(new jsonback(false, "修改失败"), JsonRequestBehavior.AllowGet);
                    }
                    return Json(new jsonback(false, "记录不存在"), JsonRequestBehavior.AllowGet);
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"), JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// Passes the id string to the view unchanged. It makes no database lookup and no ownership
        /// check.
        /// </summary>
        public ActionResult CourseQCord(string id)
        {
            PubVar.PressViewLogin(Request);
            ViewBag.id = id;
            return View();
        }

        #endregion

        #region 课程章节管理======================================================

        /// <summary>
        /// Lists the press's chapters ten per page. Page parsing, the 1000 filter sentinel and
        /// pager building work as in CourseList.
        /// </summary>
        public ActionResult ChapterList()
        {
            using (var context = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                var press = PubVar.GetLoginPress(Request);
                int pageSize = 10;
                var page = 1;
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }
                // Rows are sorted by CourseId descending and then by chapter Id ascending, so each
                // course's chapters stay together in Id order and higher course ids come first.
                var list =
                    context.web_chapter.Where(m => m.BelongId == press.Id)
                        .OrderByDescending(m => m.CourseId)
                        .ThenBy(m => m.Id)
                        .AsQueryable();
                // ctype filters ChapterType here, not a course column.
                ViewBag.ctype = 1000;
                if (!string.IsNullOrEmpty(Request.Params["ctype"]) && Request.Params["ctype"].Is<int>())
                {
                    if (int.Parse(Request.Params["ctype"]) != 1000)
                    {
                        var ctype = int.Parse(Request.Params["ctype"]);
                        list = list.Where(m => m.ChapterType == ctype);
                        ViewBag.ctype = ctype;
                    }
                }

                // Sentinel filter on IsFree, which the add and edit actions set to 1 only for a
                // zero price.
                ViewBag.isfree = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isfree"]) && Request.Params["isfree"].Is<int>())
                {
                    if (int.Parse(Request.Params["isfree"]) != 1000)
                    {
                        var isfree = int.Parse(Request.Params["isfree"]);
                        list = list.Where(m => m.IsFree == isfree);
                        ViewBag.isfree = isfree;
                    }
                }

                ViewBag.isshare = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isshare"]) && Request.Params["isshare"].Is<int>())
                {
                    if (int.Parse(Request.Params["isshare"]) != 1000)
                    {
                        var isshare = int.Parse(Request.Params["isshare"]);
                        list = list.Where(m => m.IsShare == isshare);
                        ViewBag.isshare = isshare;
                    }
                }

                ViewBag.flag = 1000;
                if (!string.IsNullOrEmpty(Request.Params["flag"]) && Request.Params["flag"].Is<int>())
                {
                    if (int.Parse(Request.Params["flag"]) != 1000)
                    {
                        var flag = int.Parse(Request.Params["flag"]);
                        list = list.Where(m => m.Flag == flag);
                        ViewBag.flag = flag;
                    }
                }

                // The chapter keyword searches only Name. Chapters have no teacher column in this
                // search.
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    list = list.Where(m => m.Name.Contains(keyword));
                    ViewBag.keyword = keyword;
                }
                //计算总记录数
                int totalItemCount = list.Count();

                //取出数据分页
                IPagedList<web_chapter> lists = list.ToPagedList(page, pageSize);
                //当前Url
                string url = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, totalItemCount, url);
                ViewBag.count = totalItemCount;
                ViewBag.list = lists.ToList();
                return View();
            }
        }

        /// <summary>
        /// Deletes the press's chapters listed in the comma-separated "ids" value. Foreign or
        /// unknown ids are skipped, and a single SaveChanges decides success.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult ChapterDel()
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"), JsonRequestBehavior.AllowGet);
                    }
                    var press = PubVar.GetLoginPress(Request);
                    var strids = Request.Params["ids"];
                    var ids = StringCommand.CreateInstance().StrsToInts(strids, ',');
                    if (ids.Length == 0)
                        return Json(new jsonback(false, "编号错误"), JsonRequestBehavior.AllowGet);
                    foreach (var cuid in ids)
                    {
                        var model = context.web_chapter.FirstOrDefault(c => c.Id == cuid && c.BelongId == press.Id);
                        if (model != null)
                        {
                            context.web_chapter.Remove(model); //删除记录
                        }
                    }
                    return context.SaveChanges() > 0
                        ? Json(new jsonback(true, "删除成功"), JsonRequestBehavior.AllowGet)
                        : Json(new jsonback(false, "删除失败"), JsonRequestBehavior.AllowGet);
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"), JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// Sets IsShare on one owned chapter to the posted flag. The lookup, owner filter and reply
        /// rules match CourseShare.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public JsonResult ChapterShare(int id, int flag)
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"), JsonRequestBehavior.AllowGet);
                    }
                    var press = PubVar.GetLoginPress(Request);
                    var model = context.web_chapter.FirstOrDefault(c => c.Id == id && c.BelongId == press.Id);
                    if (model != null)
                    {
                        model.IsShare = flag;
                        return context.SaveChanges() > 0
                            ? Json(new jsonback(true, "设置成功"), JsonRequestBehavior.AllowGet)
                            : Json(new jsonback(false, "设置失败"), JsonRequestBehavior.AllowGet);
                    }
                    return Json(new jsonback(false, "编号错误"), JsonRequestBehavior.AllowGet);
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"), JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// Loads all of the press's courses, highest Id first, as the view model, so the new
        /// chapter can be assigned to one of them.
        /// </summary>
        public ActionResult ChapterAdd()
        {
            PubVar.PressViewLogin(Request);
            var press = PubVar.GetLoginPress(Request);
            using (var context = new SPContext())
            {
                // ToList materializes the courses before the using block disposes the context that
                // the view would otherwise need.
                List<web_course> crouselist =
                    context.web_course.Where(m => m.BelongId == press.Id).OrderByDescending(m => m.Id).ToList();
                return View(crouselist);
            }
        }

        /// <summary>
        /// Adds a chapter under one of the press's courses. ValidateInput(false) lets the
        /// image-text content and other fields carry markup.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ChapterAdd_Action(string fname, int courseid, int typeid, decimal fprice,
            string pmp4, string pmp3,
            string ftroduce, string fileurl,string skimg,int sktime,string skmp4)
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"), JsonRequestBehavior.AllowGet);
                    }
                    var press = PubVar.GetLoginPress(Request);
                    // The name is the only field required for every type. It is checked before the
                    // type-specific content.
                    if (string.IsNullOrEmpty(fname))
                    {
                        return Json(new jsonback(false, "请填写课程章节名称"), JsonRequestBehavior.AllowGet);
                    }
                    // The required content depends on typeid: 1 needs the video (pmp4), 2 needs
                    // the audio (pmp3), and 3 needs the image-text (ftroduce). Any other typeid
                    // passes with no content check.
                    switch (typeid)
                    {
                        case 1:
                            if (string.IsNullOrEmpty(pmp4))
                            {
                                return Json(new jsonback(false, "请上传视频文件"), JsonRequestBehavior.AllowGet);
                            }
                            break;
                        case 2:
                            if (string.IsNullOrEmpty(pmp3))
                            {
                                return Json(new jsonback(false, "请上传音频文件"), JsonRequestBehavior.AllowGet);
                            }
                            break;
                        case 3:
                            if (string.IsNullOrEmpty(ftroduce))
                            {
                                return Json(new jsonback(false, "请填写章节图文内容"), JsonRequestBehavior.AllowGet);
                            }
                            break;
                    }
                    // IsFree is the inverse of the course PayWay rule: price 0 gives 1, and any
                    // other price gives 0. For example, fprice 9.9 stores IsFree 0.
                    int isfree = 0;
                    if (fprice == 0)
                    {
                        isfree = 1;
                    }
                    // The target course must exist and belong to this press, so a chapter cannot
                    // be attached to another press's course by posting its id.
                    if (!context.web_course.Any(m => m.Id == courseid && m.BelongId == press.Id))
                    {
                        return Json(new jsonback(false, "编号错误"), JsonRequestBehavior.AllowGet);
                    }
                    // Every media and file field is stored whatever the type, so a video chapter
                    // still keeps any posted audio or text. The sk fields map to VideoImage,
                    // VideoTime and SeeVideoUrl.
                    context.web_chapter.Add(new web_chapter()
                    {
                        CourseId = courseid,
                        Name = fname,
                        ChapterType = typeid,
                        IsFree = isfree,
                        VideoUrl = pmp4,
                        MusicUrl = pmp3,
                        ImageText = ftroduce,
                        FileUrl = fileurl,
                        AddTime = DateTime.Now,
                        Price = fprice,
                        BelongId = press.Id,
                        IsShare = 0,
                        CreatId = press.Id,
                        Flag = 0,
                        VideoImage = skimg,
                        VideoTime = sktime,
                        SeeVideoUrl = skmp4
                    });
                    return context.SaveChanges() > 0
                        ? Json(new jsonback(true, "添加成功，请等待工作人员审核。（提示：审核通过后分享生效）"), JsonRequestBehavior.AllowGet)
                        : Json(new jsonback(false, "添加失败"), JsonRequestBehavior.AllowGet);
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"), JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// Loads one owned chapter as the model, plus the press's courses in ViewBag.list so the
        /// chapter can be moved to another course.
        /// </summary>
        public ActionResult ChapterEdit(int id)
        {
            using (var context = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                var press = PubVar.GetLoginPress(Request);
                var model = context.web_chapter.FirstOrDefault(c => c.Id == id && c.BelongId == press.Id);
                // A missing or foreign chapter redirects to the manager error page. The course
                // list is still queried after that.
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                var crouselist =
                    context.web_course.Where(m => m.BelongId == press.Id).OrderByDescending(m => m.Id).ToList();
                ViewBag.list = crouselist;
                return View(model);
            }
        }

        /// <summary>
        /// Updates an owned chapter using the same name, content-by-type and IsFree rules as
        /// ChapterAdd_Action.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ChapterEdit_Action(int id, string fname, int courseid, int typeid, decimal fprice,
            string pmp4,
            string pmp3,
            string ftroduce, string fileurl,string skimg,int sktime,string skmp4)
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"), JsonRequestBehavior.AllowGet);
                    }
                    var press = PubVar.GetLoginPress(Request);
                    if (string.IsNullOrEmpty(fname))
                    {
                        return Json(new jsonback(false, "请填写课程章节名称"), JsonRequestBehavior.AllowGet);
                    }
                    switch (typeid)
                    {
                        case 1:
                            if (string.IsNullOrEmpty(pmp4))
                            {
                                return Json(new jsonback(false, "请上传视频文件"), JsonRequestBehavior.AllowGet);
                            }
                            break;
                        case 2:
                            if (string.IsNullOrEmpty(pmp3))
                            {
                                return Json(new jsonback(false, "请上传音频文件"), JsonRequestBehavior.AllowGet);
                            }
                            break;
                        case 3:
                            if (string.IsNullOrEmpty(ftroduce))
                            {
                                return Json(new jsonback(false, "请填写章节图文内容"), JsonRequestBehavior.AllowGet);
                            }
                            break;
                    }
                    int isfree = 0;
                    if (fprice == 0)
                    {
                        isfree = 1;
                    }
                    var model = context.web_chapter.FirstOrDefault(m => m.Id == id && m.BelongId == press.Id);
                    if (model != null)
                    {
                        // The new course id is checked for ownership only after the chapter is
                        // found. A missing chapter reports "record does not exist" before the
                        // course check runs.
                        if (!context.web_course.Any(m => m.Id == courseid && m.BelongId == press.Id))
                        {
                            return Json(new jsonback(false, "编号错误"), JsonRequestBehavior.AllowGet);
                        }
                        // AddTime, IsShare, BelongId and CreatId keep their stored values. Flag
                        // returns to 0, the same value a new chapter starts with.
                        model.CourseId = courseid;
                        model.Name = fname;
                        model.ChapterType = typeid;
                        model.IsFree = isfree;
                        model.VideoUrl = pmp4;
                        model.MusicUrl = pmp3;
                        model.ImageText = ftroduce;
                        model.FileUrl = fileurl;
                        model.Price = fprice;
                        model.Flag = 0;
                        model.VideoImage = skimg;
                        model.VideoTime = sktime;
                        model.SeeVideoUrl = skmp4;
                        return context.SaveChanges() > 0
                            ? Json(new jsonback(true, "修改成功，请等待工作人员审核。（提示：审核通过后分享生效）"), JsonRequestBehavior.AllowGet)
                            : Json(new jsonback(false, "修改失败"), JsonRequestBehavior.AllowGet);
                    }
                    return Json(new jsonback(false, "记录不存在"), JsonRequestBehavior.AllowGet);
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"), JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// Passes the id string to the view unchanged, with no lookup or ownership check.
        /// </summary>
        public ActionResult ChapterQCord(string id)
        {
            PubVar.PressViewLogin(Request);
            ViewBag.id = id;
            return View();
        }
        #endregion

        #region 课程激活码管理============================================================

        /// <summary>
        /// Lists the priced courses (PayWay above 0) that this press both created and owns, ten per
        /// page, for choosing where to generate activation codes.
        /// </summary>
        public ActionResult CodeCreatList()
        {
            using (var context = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                var press = PubVar.GetLoginPress(Request);
                int pageSize = 10;
                var page = 1;
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }
                var list =
                    context.web_course.Where(m => m.PayWay > 0 && m.CreatId == press.Id && m.BelongId == press.Id)
                        .OrderByDescending(m => m.AddTime)
                        .AsQueryable();
                // Only ctype, isend and keyword apply here. The share and flag filters of
                // CourseList are not offered.
                ViewBag.ctype = 1000;
                if (!string.IsNullOrEmpty(Request.Params["ctype"]) && Request.Params["ctype"].Is<int>())
                {
                    if (int.Parse(Request.Params["ctype"]) != 1000)
                    {
                        var ctype = int.Parse(Request.Params["ctype"]);
                        list = list.Where(m => m.CourseType == ctype);
                        ViewBag.ctype = ctype;
                    }
                }

                ViewBag.isend = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isend"]) && Request.Params["isend"].Is<int>())
                {
                    if (int.Parse(Request.Params["isend"]) != 1000)
                    {
                        var isend = int.Parse(Request.Params["isend"]);
                        list = list.Where(m => m.IsEnd == isend);
                        ViewBag.isend = isend;
                    }
                }

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    list = list.Where(m => m.CourseName.Contains(keyword) || m.TeacherName.Contains(keyword));
                    ViewBag.keyword = keyword;
                }
                //计算总记录数
                int totalItemCount = list.Count();

                //取出数据分页
                IPagedList<web_course> lists = list.ToPagedList(page, pageSize);
                //当前Url
                string url = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, totalItemCount, url);
                ViewBag.count = totalItemCount;
                ViewBag.list = lists.ToList();
                return View();
            }
        }

        /// <summary>
        /// Generates "sum" activation codes for each course in the comma-separated "ids" value and
        /// saves them all in one commit.
        /// </summary>
        public JsonResult CodeAdd_Action()
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"), JsonRequestBehavior.AllowGet);
                    }
                    var press = PubVar.GetLoginPress(Request);
                    var strids = Request.Params["ids"];
                    var ids = StringCommand.CreateInstance().StrsToInts(strids, ',');
                    if (ids.Length == 0)
                        return Json(new jsonback(false, "编号错误"), JsonRequestBehavior.AllowGet);
                    // sum must be present and pass IsInt. Otherwise the reply asks for a valid
                    // count and nothing is generated.
                    if (!string.IsNullOrEmpty(Request.Params["sum"]) && Request.Params["sum"].IsInt())
                    {
                        int nums = int.Parse(Request.Params["sum"]);
                        // oldnum keeps the requested count so nums can be reset for each course,
                        // giving every owned course the full amount. For example, ids "5,8" with
                        // sum 3 creates six rows.
                        int oldnum = nums;
                        List<web_coursecode> codes = new List<web_coursecode>();
                        foreach (var cid in ids)
                        {
                            // Courses that are missing or owned by another press are skipped.
                            // Ownership is the only test here, so PayWay is not rechecked.
                            if (!context.web_course.Any(m => m.Id == cid && m.BelongId == press.Id))
                            {
                                continue;
                            }
                            // A sum of 0 or less never enters this loop. With no rows staged,
                            // SaveChanges returns 0 and the reply is the generation-failure
                            // message.
                            while (nums > 0)
                            {
                                var code = StringHelper.GetRecodeStr(10, false);
                                // A candidate is kept only when no stored row has the same course,
                                // ChapterId 0 and code, and none is already pending in the codes
                                // list. A clash just draws another candidate. Uniqueness is per
                                // course, so the same code may exist under another course or
                                // chapter.
                                if (context.web_coursecode.Count(m => m.CourseId == cid && m.ChapterId == 0 && m.Code == code) == 0)
                                {
                                    if (codes.Count(m => m.CourseId == cid && m.ChapterId == 0 && m.Code == code) == 0)
                                    {
                                        codes.Add(new web_coursecode()
                                        {
                                            CourseId = cid,
                                            ChapterId = 0,
                                            Code = code,
                                            CreatTime = DateTime.Now,
                                            IsUsed = 0
                                        });
                                        // nums drops only when a code is accepted, so the loop
                                        // runs until the course has exactly the requested number
                                        // of new codes.
                                        nums--;
                                    }
                                }
                            }
                            // Resetting here is what gives the next course the full count instead
                            // of continuing from 0.
                            nums = oldnum;
                        }
                        // All rows are inserted by one SaveChanges, so either the whole batch is
                        // committed or an exception leads to the system-error reply.
                        context.web_coursecode.AddRange(codes);
                        return context.SaveChanges() > 0
                            ? Json(new jsonback(true, "激活码生成成功"), JsonRequestBehavior.AllowGet)
                            : Json(new jsonback(false, "激活码生成失败"), JsonRequestBehavior.AllowGet);
                    }
                    return Json(new jsonback(false, "请输入正确的课程激活码生成数量！"), JsonRequestBehavior.AllowGet);
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"), JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// Lists the chapters of course id that this press owns, ordered by Id, ten per page. It
        /// has no filters, and the course id goes to ViewBag.cid for the generation request.
        /// </summary>
        public ActionResult ChapterCodeCreatList(int id)
        {
            using (var context = new SPContext())
            {
                PubVar.PressViewLogin(Request);
                var press = PubVar.GetLoginPress(Request);
                ViewBag.cid = id;
                int pageSize = 10;
                var page = 1;
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }
                var list = context.web_chapter.Where(m => m.CourseId == id && m.BelongId == press.Id).OrderBy(m => m.Id).AsQueryable();
                //计算总记录数
                int totalItemCount = list.Count();

                //取出数据分页
                IPagedList<web_chapter> lists = list.ToPagedList(page, pageSize);
                //当前Url
                string url = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, totalItemCount, url);
                ViewBag.count = totalItemCount;
                ViewBag.list = lists.ToList();
                return View();
            }
        }

        /// <summary>
        /// Generates "sum" chapter-level codes for each chapter in "ids" under the course given by
        /// "cid", using the same counting and reset logic as CodeAdd_Action.
        /// </summary>
        public JsonResult ChapterCodeAdd_Action()
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.PressActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"), JsonRequestBehavior.AllowGet);
                    }
                    var press = PubVar.GetLoginPress(Request);
                    // int.Parse throws when cid is missing or not numeric. The catch below turns
                    // that into the system-error reply.
                    int courseid = int.Parse(Request.Params["cid"]);
                    var strids = Request.Params["ids"];
                    var ids = StringCommand.CreateInstance().StrsToInts(strids, ',');
                    if (ids.Length == 0)
                        return Json(new jsonback(false, "编号错误"), JsonRequestBehavior.AllowGet);
                    if (!string.IsNullOrEmpty(Request.Params["sum"]) && Request.Params["sum"].IsInt())
                    {
                        int nums = int.Parse(Request.Params["sum"]);
                        int oldnum = nums;
                        List<web_coursecode> codes = new List<web_coursecode>();
                        foreach (var cid in ids)
                        {
                            // A chapter counts only when it belongs to this press and to the
                            // course in cid. Chapters that fail either test are skipped.
                            if (!context.web_chapter.Any(m => m.Id == cid && m.CourseId == courseid && m.BelongId == press.Id))
                            {
                                continue;
                            }
                            while (nums > 0)
                            {
                                var code = StringHelper.GetRecodeStr(10, false);
                                // Uniqueness is checked per course and chapter pair. Each stored
                                // row records the chapter's id in ChapterId instead of 0.
                                if (context.web_coursecode.Count(m => m.CourseId == courseid && m.ChapterId == cid && m.Code == code) == 0)
                                {
                                    if (codes.Count(m => m.CourseId == courseid && m.ChapterId == cid && m.Code == code) == 0)
                                    {
                                        codes.Add(new web_coursecode()
                                        {
                                            CourseId = courseid,
                                            ChapterId = cid,
                                            Code = code,
                                            CreatTime = DateTime.Now,
                                            IsUsed = 0
                                        });
                                        nums--;
                                    }
                                }
                            }
                            nums = oldnum;
                        }
                        context.web_coursecode.AddRange(codes);
                        return context.SaveChanges() > 0
                            ? Json(new jsonback(true, "激活码生成成功"), JsonRequestBehavior.AllowGet)
                            : Json(new jsonback(false, "激活码生成失败"), JsonRequestBehavior.AllowGet);
                    }
                    return Json(new jsonback(false, "请输入正确的章节激活码生成数量！"), JsonRequestBehavior.AllowGet);
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"), JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// Shows the unused course-level codes of an owned course, 20 per page, newest Id first.
        /// </summary>
        public ActionResult CodeNoUsed(int id)
        {
            PubVar.PressViewLogin(Request);
            var press = PubVar.GetLoginPress(Request);
            using (var context = new SPContext())
            {
                int pageSize = 20;
                var page = 1;
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }
                var model = context.web_course.FirstOrDefault(m => m.Id == id && m.BelongId == press.Id);
                // A missing or foreign course returns null. ASP.NET MVC turns a null action result
                // into an empty response.
                if (model == null)
                {
                    return null;
                }
                // ChapterId 0 limits the list to course-level codes, and IsUsed 0 to the unused
                // ones.
                var list =
                    context.web_coursecode.Where(m => m.CourseId == id && m.ChapterId == 0 && m.IsUsed == 0)
                        .OrderByDescending(m => m.Id)
                        .AsQueryable();
                //计算总记录数
                int totalItemCount = list.Count();

                //取出数据分页
                IPagedList<web_coursecode> lists = list.ToPagedList(page, pageSize);
                //当前Url
                string url = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, totalItemCount, url);
                ViewBag.count = totalItemCount;
                ViewBag.list = lists.ToList();
                ViewBag.id = id;
                return View();
            }
        }

        /// <summary>
        /// Writes the unused course-level codes straight into the response as an HTML table
        /// labelled as an Excel file. There are three outcomes: the owned course's codes, a
        /// header-only table named for a missing course, or a header-only table named for no
        /// permission.
        /// </summary>
        public void CodeDown(int id)
        {
            // Uses the action login check, not the view check. A failed check still sends a file,
            // just one with no data rows.
            if (PubVar.PressActionLogin(Request))
            {
                var press = PubVar.GetLoginPress(Request);
                using (var context = new SPContext())
                {
                    var model = context.web_course.FirstOrDefault(m => m.Id == id && m.BelongId == press.Id);
                    if (model != null)
                    {
                        // The list is an IQueryable, so the Any, foreach and Count below each send
                        // a separate query to the database.
                        var list =
                        context.web_coursecode.Where(m => m.CourseId == id && m.ChapterId == 0 && m.IsUsed == 0)
                            .OrderByDescending(m => m.Id)
                            .AsQueryable();
                        StringBuilder t = new StringBuilder();
                        t.Append("<html><head><meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">");
                        t.Append("<table borderColor=#000000 cellSpacing=0 align=center bgColor=#ffffff border=1>");
                        t.Append("<tr><th>编号</th><th>激活码</th><th>生成时间</th><th>状态</th></tr>");
                        if (list.Any())
                        {
                            // Row numbers start at 1 and follow the newest-first Id order, so they
                            // do not match the stored Ids.
                            int ix = 1;
                            foreach (var coursecode in list)
                            {
                                t.Append("<tr>");
                                t.Append(string.Format("<td>{0}</td>", ix));
                                t.Append(string.Format("<td>{0}</td>", coursecode.Code));
                                // CreatTime is written as year-month-day with 24-hour time, for
                                // example 2020-01-31 14:05:09.
                                t.Append(string.Format("<td>{0:yyyy-MM-dd HH:mm:ss}</td>", coursecode.CreatTime));
                                t.Append("<td>未使用</td>");
                                t.Append("</tr>");
                                ix++;
                            }
                        }
                        t.Append("</table>");
                        t.Append("</body></html>");

                        // Clear drops anything already buffered, so the attachment holds only the
                        // table. The body declares utf-8 in its meta tag, and ContentEncoding is
                        // set to UTF-8.
                        Response.Clear();
                        Response.Charset = "gb2312";
                        Response.ContentType = "application/ms-excel";
                        Response.ContentEncoding = Encoding.UTF8;
                        // The file name joins the course name, a fixed label and the unused-code
                        // count. For example, a course named Math with 3 unused codes gives a name
                        // starting "Math" with "(3" before the ".xls".
                        Response.AddHeader("content-disposition", string.Format("attachment;filename={0}未使用激活码({1}个).xls", model.CourseName, list.Count()));
                        Response.Write(t.ToString());
                        Response.Flush();
                        // Flush sends the table, and Close ends the connection, so nothing else
                        // reaches the client after this.
                        Response.Close();
                    }
                    else
                    {
                        // A missing or foreign course still gets a valid file containing only the
                        // header row.
                        StringBuilder t = new StringBuilder();
                        t.Append("<html><head><meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">");
                        t.Append("<table borderColor=#000000 cellSpacing=0 align=center bgColor=#ffffff border=1>");
                        t.Append("<tr><th>编号</th><th>激活码</th><th>生成时间</th><th>状态</th></tr>");
                        t.Append("</table>");
                        t.Append("</body></html>");

                        Response.Clear();
                        Response.Charset = "gb2312";
                        Response.ContentType = "application/ms-excel";
                        Response.ContentEncoding = Encoding.UTF8;
                        Response.AddHeader("content-disposition", "attachment;filename=课程不存在.xls");
                        Response.Write(t.ToString());
                        Response.Flush();
                        Response.Close();
                    }

                }
            }
            else
            {
                // Without login the same header-only table is sent under the no-permission file
                // name.
                StringBuilder t = new StringBuilder();
                t.Append("<html><head><meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">");
                t.Append("<table borderColor=#000000 cellSpacing=0 align=center bgColor=#ffffff border=1>");
                t.Append("<tr><th>编号</th><th>激活码</th><th>生成时间</th><th>状态</th></tr>");
                t.Append("</table>");
                t.Append("</body></html>");

                Response.Clear();
                Response.Charset = "gb2312";
                Response.ContentType = "application/ms-excel";
                Response.ContentEncoding = Encoding.UTF8;
                Response.AddHeader("content-disposition", "attachment;filename=无权下载.xls");
                Response.Write(t.ToString());
                Response.Flush();
                Response.Close();
            }
        }

        /// <summary>
        /// Shows the used course-level codes of an owned course (IsUsed 1), 20 per page. Ownership
        /// and null-result handling match CodeNoUsed.
        /// </summary>
        public ActionResult CodeUsed(int id)
        {
            PubVar.PressViewLogin(Request);
            var press = PubVar.GetLoginPress(Request);
            using (var context = new SPContext())
            {
                int pageSize = 20;
                var page = 1;
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }
                var model = context.web_course.FirstOrDefault(m => m.Id == id && m.BelongId == press.Id);
                if (model == null)
                {
                    return null;
                }
                var list =
                    context.web_coursecode.Where(m => m.CourseId == id && m.ChapterId == 0 && m.IsUsed == 1)
                        .OrderByDescending(m => m.Id)
                        .AsQueryable();
                //计算总记录数
                int totalItemCount = list.Count();

                //取出数据分页
                IPagedList<web_coursecode> lists = list.ToPagedList(page, pageSize);
                //当前Url
                string url = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, totalItemCount, url);
                ViewBag.count = totalItemCount;
                ViewBag.list = lists.ToList();
                ViewBag.id = id;
                return View();
            }
        }

        /// <summary>
        /// Shows the unused codes of one owned chapter, 20 per page, or returns null when the
        /// chapter is missing or foreign.
        /// </summary>
        public ActionResult ChapterCodeNoUsed(int id)
        {
            PubVar.PressViewLogin(Request);
            var press = PubVar.GetLoginPress(Request);
            using (var context = new SPContext())
            {
                var chapter = context.web_chapter.FirstOrDefault(m => m.Id == id && m.BelongId == press.Id);
                if (chapter != null)
                {
                    int pageSize = 20;
                    var page = 1;
                    try
                    {
                        page = int.Parse(Request.QueryString["page"]);
                        if (page <= 0) page = 1;
                    }
                    catch
                    {
                        page = 1;
                    }
                    // The chapter's own CourseId is paired with the chapter id, matching how
                    // ChapterCodeAdd_Action stores chapter-level rows.
                    var list =
                        context.web_coursecode.Where(m => m.CourseId == chapter.CourseId && m.ChapterId == id && m.IsUsed == 0)
                            .OrderByDescending(m => m.Id)
                            .AsQueryable();
                    //计算总记录数
                    int totalItemCount = list.Count();

                    //取出数据分页
                    IPagedList<web_coursecode> lists = list.ToPagedList(page, pageSize);
                    //当前Url
                    string url = Request.RawUrl;
                    if (Request.QueryString["page"] == null)
                    {
                        if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                        {
                            url += "&page=1";
                        }
                        else
                        {
                            url += "?page=1";
                        }
                    }
                    ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, totalItemCount, url);
                    ViewBag.count = totalItemCount;
                    ViewBag.list = lists.ToList();
                    ViewBag.id = id;
                    return View();
                }
                return null;
            }
        }

        /// <summary>
        /// Exports the unused codes of one owned chapter in the same HTML-as-Excel form as
        /// CodeDown, with the same three outcomes.
        /// </summary>
        public void ChapterCodeDown(int id)
        {
            if (PubVar.PressActionLogin(Request))
            {
                var press = PubVar.GetLoginPress(Request);
                using (var context = new SPContext())
                {
                    var model = context.web_chapter.FirstOrDefault(m => m.Id == id && m.BelongId == press.Id);
                    if (model != null)
                    {
                        // Codes are matched on both the chapter's CourseId and its Id, the same
                        // pair used when they were generated.
                        var list =
                        context.web_coursecode.Where(m => m.CourseId == model.CourseId && m.ChapterId == id && m.IsUsed == 0)
                            .OrderByDescending(m => m.Id)
                            .AsQueryable();
                        StringBuilder t = new StringBuilder();
                        t.Append("<html><head><meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">");
                        t.Append("<table borderColor=#000000 cellSpacing=0 align=center bgColor=#ffffff border=1>");
                        t.Append("<tr><th>编号</th><th>激活码</th><th>生成时间</th><th>状态</th></tr>");
                        if (list.Any())
                        {
                            int ix = 1;
                            foreach (var coursecode in list)
                            {
                                t.Append("<tr>");
                                t.Append(string.Format("<td>{0}</td>", ix));
                                t.Append(string.Format("<td>{0}</td>", coursecode.Code));
                                t.Append(string.Format("<td>{0:yyyy-MM-dd HH:mm:ss}</td>", coursecode.CreatTime));
                                t.Append("<td>未使用</td>");
                                t.Append("</tr>");
                                ix++;
                            }
                        }
                        t.Append("</table>");
                        t.Append("</body></html>");

                        Response.Clear();
                        Response.Charset = "gb2312";
                        Response.ContentType = "application/ms-excel";
                        Response.ContentEncoding = Encoding.UTF8;
                        // The attachment is named from the chapter's Name and the count of unused
                        // codes, counted by a fresh query at this point.
                        Response.AddHeader("content-disposition", string.Format("attachment;filename={0}未使用激活码({1}个).xls", model.Name, list.Count()));
                        Response.Write(t.ToString());
                        Response.Flush();
                        Response.Close();
                    }
                    else
                    {
                        // A missing or foreign chapter gets a header-only table under the
                        // missing-chapter file name.
                        StringBuilder t = new StringBuilder();
                        t.Append("<html><head><meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">");
                        t.Append("<table borderColor=#000000 cellSpacing=0 align=center bgColor=#ffffff border=1>");
                        t.Append("<tr><th>编号</th><th>激活码</th><th>生成时间</th><th>状态</th></tr>");
                        t.Append("</table>");
                        t.Append("</body></html>");

                        Response.Clear();
                        Response.Charset = "gb2312";
                        Response.ContentType = "application/ms-excel";
                        Response.ContentEncoding = Encoding.UTF8;
                        Response.AddHeader("content-disposition", "attachment;filename=课程章节不存在.xls");
                        Response.Write(t.ToString());
                        Response.Flush();
                        Response.Close();
                    }

                }
            }
            else
            {
                // Without login the header-only table is sent under the no-permission file name.
                StringBuilder t = new StringBuilder();
                t.Append("<html><head><meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">");
                t.Append("<table borderColor=#000000 cellSpacing=0 align=center bgColor=#ffffff border=1>");
                t.Append("<tr><th>编号</th><th>激活码</th><th>生成时间</th><th>状态</th></tr>");
                t.Append("</table>");
                t.Append("</body></html>");

                Response.Clear();
                Response.Charset = "gb2312";
                Response.ContentType = "application/ms-excel";
                Response.ContentEncoding = Encoding.UTF8;
                Response.AddHeader("content-disposition", "attachment;filename=无权下载.xls");
                Response.Write(t.ToString());
                Response.Flush();
                Response.Close();
            }
        }

        /// <summary>
        /// Shows the used codes (IsUsed 1) of one owned chapter, 20 per page, or returns null when
        /// the chapter is missing or owned by another press.
        /// </summary>
        public ActionResult ChapterUsed(int id)
        {
            PubVar.PressViewLogin(Request);
            var press = PubVar.GetLoginPress(Request);
            using (var context = new SPContext())
            {
                var chapter = context.web_chapter.FirstOrDefault(m => m.Id == id && m.BelongId == press.Id);
                if (chapter != null)
                {
                    int pageSize = 20;
                    var page = 1;
                    try
                    {
                        page = int.Parse(Request.QueryString["page"]);
                        if (page <= 0) page = 1;
                    }
                    catch
                    {
                        page = 1;
                    }
                    // The filter is the same as ChapterCodeNoUsed except IsUsed is 1, so the two
                    // pages together cover all of a chapter's codes.
                    var list =
                        context.web_coursecode.Where(m => m.CourseId == chapter.CourseId && m.ChapterId == id && m.IsUsed == 1)
                            .OrderByDescending(m => m.Id)
                            .AsQueryable();
                    //计算总记录数
                    int totalItemCount = list.Count();

                    //取出数据分页
                    IPagedList<web_coursecode> lists = list.ToPagedList(page, pageSize);
                    //当前Url
                    string url = Request.RawUrl;
                    if (Request.QueryString["page"] == null)
                    {
                        if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                        {
                            url += "&page=1";
                        }
                        else
                        {
                            url += "?page=1";
                        }
                    }
                    ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, totalItemCount, url);
                    ViewBag.count = totalItemCount;
                    ViewBag.list = lists.ToList();
                    ViewBag.id = id;
                    return View();
                }
                return null;
            }
        }

        #endregion
    }
}
