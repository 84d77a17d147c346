/*
 * Admin pages for courses (web_coursegroup), their chapters (web_chapter), the talks in each
 * chapter (web_course_talk) and each chapter's list of source files. Courses, chapters and talks
 * each get a paged list, an add, an edit and a soft delete that sets State to 0. The list actions
 * share the page-parsing and page-link pattern. Source files are stored as JSON arrays of
 * SourceFile in text columns: GetFileListBySf parses them, and Mapping merges two lists by file,
 * keeping the first list's entry. UpdateChapter and ModuleSourceFileUpdate change a chapter's
 * list, then rebuild SourceFile on each talk of that chapter whose IsForce is 1, so those talks
 * follow the chapter. MulitUpload stores a posted file through OssClient and returns its path as
 * JSON.
 */
using App.Utils;
using Com.Bravelio.Order;
using LiYinPrint;
using Newtonsoft.Json;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CourseController : Controller
    {
        // GET: Manager/Course
        public ActionResult Index()
        {
            // Lists courses newest Id first, 20 per page, optionally filtered by a keyword on
            // GroupName.
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                //session是否存在，如果不存在则重新登录
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Looks up the permission type in the cached list by the admin's p_ptid. It is
                // null when no type matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pageSize = 20;//每页条数  
                int pageind = 1;//当前页码  
                try
                {
                    // A missing or non-numeric page makes int.Parse throw, and the catch resets to
                    // page 1. Values of 0 or less are also reset to 1.
                    pageind = int.Parse(Request.QueryString["page"]);
                    if (pageind <= 0)
                    {
                        pageind = 1;
                    }
                }
                catch (Exception)
                {
                    pageind = 1;
                }

                var users = from m in db.web_coursegroup
                            orderby m.Id descending
                            select m;

                ViewBag.keyword = "";
                // Request.Params searches the query string, form, cookies and server variables, so
                // the keyword may arrive from any of them.
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // The filter is added to the already ordered query and cast back to the
                    // declared ordered type. The keyword is echoed to the view, and an empty
                    // string is sent when there is none.
                    users = (IOrderedQueryable<web_coursegroup>)users.Where(m => m.GroupName.Contains(keyword));
                    ViewBag.keyword = keyword;
                }

                // Counted after the keyword filter, so the pager reflects only the matching
                // courses.
                int count = users.Count();

                IPagedList<web_coursegroup> list = users.ToPagedList(pageind, pageSize);
                //设置分页控件


                string url = Request.RawUrl;

                // Ensures the link passed to pageNav carries a page parameter, using & when the
                // URL already has a query and ? otherwise.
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
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageind, pageSize, count, url);

                ViewBag.count = count;
                ViewBag.list = list.ToList();

                return View();
            }
        }
        /// <summary>
        /// ValidateInput(false) turns off ASP.NET request validation for this action, so posted
        /// fields may contain HTML markup.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult Add(web_coursegroup model)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    ViewBag.adminmodel = adminmodel;
                    ViewBag.permissionmodel = permissionmodel;
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                    // A GET shows the empty form. A POST saves the bound model.
                    if (Request.HttpMethod == "POST")
                    {

                        // A new course starts active (State 1), is stamped with the current time
                        // and is owned by the admin's GroupId.
                        model.State = 1;
                        model.CreateTime = System.DateTime.Now;
                        model.OrganId = adminmodel.GroupId;
                        db.web_coursegroup.Add(model);

                        // This log call happens before SaveChanges, so it runs whether or not the
                        // insert succeeds. The second call runs only after a successful save and
                        // passes 0 as the last argument.
                        LogCommand.CreateInstance().AddOrderLog("doadmin", "add", "course", "添加课程" + model.GroupName, adminmodel.a_id);

                        if (db.SaveChanges() > 0)
                        {
                            LogCommand.CreateInstance().AddOrderLog("doadmin", "all", "course", "添加课程" + model.GroupName, 0);


                            // After SaveChanges, EF has filled model.Id with the new identity, so
                            // the admin lands on the edit page of the new course.
                            return Redirect("/Manager/Course/Edit?id=" + model.Id);
                        }
                        else
                        {
                            // The error is shown on the same form when no row was written.
                            ViewBag.error = "添加课程失败！";
                            return View();
                        }



                    }

                    return View();
                }
            }
        }
        [ValidateInput(false)]
        public ActionResult Edit(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    ViewBag.adminmodel = adminmodel;
                    ViewBag.permissionmodel = permissionmodel;
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                    // Loaded before the method check, so both the POST update and the GET view use
                    // this tracked entity.
                    web_coursegroup model = db.web_coursegroup.Find(id);
                    if (Request.HttpMethod == "POST")
                    {
                        // Posted fields go into a separate object, and only GroupName, Summary,
                        // FengMian and Price are copied, so the stored row's other columns keep
                        // their values.
                        web_coursegroup updatemodel = Request.Form.Deserialize<web_coursegroup>();
                        model.GroupName = updatemodel.GroupName;
                        
                        model.Summary = updatemodel.Summary;
                        model.FengMian = updatemodel.FengMian;
                        model.Price = updatemodel.Price;
                        // The owner fields are overwritten from the current admin on each save.
                        model.OrganId = adminmodel.GroupId;
                        model.PressId = adminmodel.a_pressid;
                        // If every assigned value equals the stored one, EF finds no change and
                        // SaveChanges returns 0, which leads to the error message.
                        if (db.SaveChanges() > 0)
                        {

                            return Redirect("/Manager/Course/Edit?id=" + model.Id);
                        }
                        else
                        {
                            ViewBag.error = "修改课程失败！";
                            return View();
                        }
                    }

                    // The course's chapters in ascending NumId, shown on the edit page. NumId is
                    // the value EditModule lets the admin change.
                    List<web_chapter> list = db.web_chapter.Where(c=>c.GroupId==id).OrderBy(c => c.NumId).ToList();

                    ViewBag.list = list;

                    return View(model);
                }
            }
        }
        public ActionResult Del(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    // Soft delete: the row stays in the table with State 0.
                    web_coursegroup model = db.web_coursegroup.Find(id);

               

                    model.State = 0;
                    // Setting the entry to Modified makes EF write every column of the row, not
                    // only State.
                    db.Entry<web_coursegroup>(model).State = System.Data.Entity.EntityState.Modified;

                
                    if (db.SaveChanges() > 0)
                    {

                        // Returns to the course list whether or not a row was written.
                        return Redirect("/Manager/Course/Index");
                    }
                    else
                    {
                        ViewBag.error = "删除课程失败！";
                        return Redirect("/Manager/Course/Index");
                    }

                }
            }
        }


        public ActionResult ModuleList(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    ViewBag.adminmodel = adminmodel;
                    ViewBag.permissionmodel = permissionmodel;
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                    // Here id is the course id. cg and cgid pass the course and its id to the
                    // view.
                    web_coursegroup cg = db.web_coursegroup.Find(id);
                    ViewBag.cg = cg;
                    ViewBag.cgid = id;

                    int pageSize = 20;//每页条数  
                    int pageind = 1;//当前页码  
                    try
                    {
                        pageind = int.Parse(Request.QueryString["page"]);
                        if (pageind <= 0)
                        {
                            pageind = 1;
                        }
                    }
                    catch (Exception)
                    {
                        pageind = 1;
                    }

                    // The course's chapters, highest NumId first. The optional keyword matches
                    // ModuleName.
                    var users = from m in db.web_chapter
                                where m.GroupId == id
                                orderby m.NumId descending
                                select m;

                    ViewBag.keyword = "";
                    if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                    {
                        string keyword = Request.Params["keyword"];
                        // Same cast-back pattern as Index, keeping the ordering set on the query.
                        users = (IOrderedQueryable<web_chapter>)users.Where(m => m.ModuleName.Contains(keyword));
                        ViewBag.keyword = keyword;
                    }

                    int count = users.Count();
                    IPagedList<web_chapter> list = users.ToPagedList(pageind, pageSize);
                    //设置分页控件


                    string url = Request.RawUrl;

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
                    ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageind, pageSize, count, url);

                    ViewBag.count = count;
                    ViewBag.list = list.ToList();

                    return View();
                }
            }
        }

        public ActionResult AddModule(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    ViewBag.adminmodel = adminmodel;
                    ViewBag.permissionmodel = permissionmodel;
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                    // id is the course the new chapter will belong to.
                    ViewBag.cg = db.web_coursegroup.Find(id);
                    ViewBag.cgid = id;
                    if (Request.HttpMethod == "POST")
                    {
                        web_chapter model = Request.Form.Deserialize<web_chapter>();
                        // A new chapter starts active with Count 0. It is linked to course id and
                        // to the admin's GroupId.
                        model.State = 1;
                        model.CreateTime = System.DateTime.Now;

                        model.OrganId = adminmodel.GroupId;

                        model.Count = 0;
                        model.GroupId = id;
                        db.web_chapter.Add(model);






                        db.SaveChanges();
                        // Goes straight to the new chapter's source-file list, using the id EF
                        // assigned on insert.
                        return Redirect("/Manager/Course/ModuleSourceFileList?id=" + model.Id);

                    }

                    return View();
                }
            }
        }


        public ActionResult EditModule(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    ViewBag.adminmodel = adminmodel;
                    ViewBag.permissionmodel = permissionmodel;
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                    // The chapter is passed through SetIn with the ViewBag before being used as
                    // the model. Its GroupId then supplies the course name shown with it.
                    web_chapter model = db.web_chapter.Find(id).SetIn((object)ViewBag);
                    ViewBag.groupname= db.web_coursegroup.Find(model.GroupId).GroupName;
                    return View(model);
                }
            }
        }

        /// <summary>
        /// The POST overload takes no id. The chapter is chosen by the Id in the posted form.
        /// </summary>
        [HttpPost]
        public ActionResult EditModule()
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    ViewBag.adminmodel = adminmodel;
                    ViewBag.permissionmodel = permissionmodel;
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                    if (Request.HttpMethod == "POST")
                    {
                        web_chapter updatemodel = Request.Form.Deserialize<web_chapter>();
                        // If no chapter has the posted Id, the update is skipped and the plain
                        // view is returned at the end.
                        web_chapter model = db.web_chapter.Find(updatemodel.Id);
                        if (model != null)
                        {
                            // Only cover, name, summary and NumId are copied. NumId sets the
                            // chapter's place in the Edit and ModuleList orderings.
                            model.FengMian = updatemodel.FengMian;
                            model.ModuleName = updatemodel.ModuleName;
                            model.Summary = updatemodel.Summary;
                            model.NumId =updatemodel.NumId;
                            
                            if (db.SaveChanges() > 0)
                            {

                                return Redirect("/Manager/Course/EditModule?id=" + model.Id);
                            }
                            else
                            {
                                ViewBag.error = "修改课程失败！";
                                return View();
                            }

                        }
                    }



                    return View();
                }
            }
        }


        public ActionResult DelModule(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    // Soft delete of a chapter. Its talks and codes are not touched here.
                    web_chapter model = db.web_chapter.Find(id);



                    model.State = 0;
                    db.Entry<web_chapter>(model).State = System.Data.Entity.EntityState.Modified;


                    if (db.SaveChanges() > 0)
                    {

                        // Returns to the chapter list of the course the chapter belongs to.
                        return Redirect("/Manager/Course/ModuleList?id="+model.GroupId);
                    }
                    else
                    {
                        ViewBag.error = "删除课程失败！";
                        return Redirect("/Manager/Course/ModuleList?id=" + model.GroupId);
                    }

                }
            }
        }

        public ActionResult TalkList(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    ViewBag.adminmodel = adminmodel;
                    ViewBag.permissionmodel = permissionmodel;
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                    // Here id is a chapter id. The course is found through the chapter's GroupId,
                    // and cgid is set to the chapter id, unlike ModuleList where it is the course
                    // id.
                    web_chapter cp = db.web_chapter.Find(id);

                    web_coursegroup cg = db.web_coursegroup.Find(cp.GroupId);


                    ViewBag.cg = cg;
                    ViewBag.cgid = id;

                    int pageSize = 20;//每页条数  
                    int pageind = 1;//当前页码  
                    try
                    {
                        pageind = int.Parse(Request.QueryString["page"]);
                        if (pageind <= 0)
                        {
                            pageind = 1;
                        }
                    }
                    catch (Exception)
                    {
                        pageind = 1;
                    }

                    // Talks of this chapter, highest id first. The optional keyword matches Title.
                    var users = from m in db.web_course_talk
                                where m.ChapterId == id
                                orderby m.id descending
                                select m;

                    ViewBag.keyword = "";
                    if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                    {
                        string keyword = Request.Params["keyword"];
                        users = (IOrderedQueryable<web_course_talk>)users.Where(m => m.Title.Contains(keyword));
                        ViewBag.keyword = keyword;
                    }

                    int count = users.Count();
                    IPagedList<web_course_talk> list = users.ToPagedList(pageind, pageSize);
                    //设置分页控件


                    string url = Request.RawUrl;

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
                    ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageind, pageSize, count, url);

                    ViewBag.count = count;
                    ViewBag.list = list.ToList();

                    return View();
                }
            }
        }

        public ActionResult AddTalk(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    ViewBag.adminmodel = adminmodel;
                    ViewBag.permissionmodel = permissionmodel;
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                    if (Request.HttpMethod == "POST")
                    {
                        // A new talk starts active, owned by the admin's GroupId and linked to
                        // chapter id.
                        web_course_talk model = Request.Form.Deserialize<web_course_talk>();
                        model.CreateTime = System.DateTime.Now;

                        model.State = 1;
                        model.OrganId = adminmodel.GroupId;
                        model.ChapterId = id;

                        // The chapter and course are looked up only to copy the course id into
                        // GroupId, so a talk records both its chapter and its course.
                        web_chapter cp = db.web_chapter.Find(id);

                        web_coursegroup cg = db.web_coursegroup.Find(cp.GroupId);

                        model.GroupId = cg.Id;

                        db.web_course_talk.Add(model);

                        db.SaveChanges();
                        // Opens the edit page of the new talk, using the id EF assigned on insert.
                        return Redirect("/Manager/Course/EditTalk?id=" + model.Id);

                    }

                    return View();
                }
            }
        }


        public ActionResult EditTalk(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    ViewBag.adminmodel = adminmodel;
                    ViewBag.permissionmodel = permissionmodel;
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                    if (Request.HttpMethod == "POST")
                    {
                        // POST copies FengMian, Title, Summary, SourceFile and ShowPrice.
                        // SourceFile_All and IsForce are not changed here.
                        web_course_talk updatemodel = Request.Form.Deserialize<web_course_talk>();
                        web_course_talk model = db.web_course_talk.Find(updatemodel.Id);
                        if (model != null)
                        {
                            model.FengMian = updatemodel.FengMian;
                            model.Title = updatemodel.Title;
                            model.Summary = updatemodel.Summary;

                            model.SourceFile = updatemodel.SourceFile;
                            model.ShowPrice = updatemodel.ShowPrice;

                            if (db.SaveChanges() > 0)
                            {

                                return Redirect("/Manager/Course/EditTalk?id=" + model.Id);
                            }
                            else
                            {
                                ViewBag.error = "修改课程失败！";
                                return View();
                            }

                        }
                    }
                    // Runs on GET, and on a POST whose Id matched no talk. It loads the talk, then
                    // its chapter, then its course to give the view their names.
                    web_course_talk cm = db.web_course_talk.Find(id);
                    web_chapter cp = db.web_chapter.Find(cm.ChapterId);
                    web_coursegroup cg = db.web_coursegroup.Find(cp.GroupId);
                    ViewBag.cgname = cg.GroupName;
                    ViewBag.zhangname = cp.ModuleName;
                    return View(cm);
                }
            }
        }


        public ActionResult DelTalk(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    // Soft delete of a talk by setting State 0 and writing the whole row.
                    web_course_talk model = db.web_course_talk.Find(id);



                    model.State = 0;
                    db.Entry<web_course_talk>(model).State = System.Data.Entity.EntityState.Modified;


                    if (db.SaveChanges() > 0)
                    {

                        // Returns to the talk list of the talk's chapter.
                        return Redirect("/Manager/Course/TalkList?id=" + model.ChapterId);
                    }
                    else
                    {
                        ViewBag.error = "删除课程失败！";
                        return Redirect("/Manager/Course/TalkList?id=" + model.ChapterId);
                    }

                }
            }
        }

        public ActionResult SourceList(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    ViewBag.adminmodel = adminmodel;
                    ViewBag.permissionmodel = permissionmodel;
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                    web_chapter cp = db.web_chapter.Find(id);

                    web_coursegroup cg = db.web_coursegroup.Find(cp.GroupId);


                    ViewBag.cg = cg;
                    ViewBag.cgid = id;

                    int pageSize = 20;//每页条数  
                    int pageind = 1;//当前页码  
                    try
                    {
                        pageind = int.Parse(Request.QueryString["page"]);
                        if (pageind <= 0)
                        {
                            pageind = 1;
                        }
                    }
                    catch (Exception)
                    {
                        pageind = 1;
                    }

                    // Same talk query and paging as TalkList and ModuleSourceFileList. The actions
                    // differ only in the view they render.
                    var users = from m in db.web_course_talk
                                where m.ChapterId == id
                                orderby m.id descending
                                select m;

                    ViewBag.keyword = "";
                    if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                    {
                        string keyword = Request.Params["keyword"];
                        users = (IOrderedQueryable<web_course_talk>)users.Where(m => m.Title.Contains(keyword));
                        ViewBag.keyword = keyword;
                    }

                    int count = users.Count();
                    IPagedList<web_course_talk> list = users.ToPagedList(pageind, pageSize);
                    //设置分页控件


                    string url = Request.RawUrl;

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
                    ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageind, pageSize, count, url);

                    ViewBag.count = count;
                    ViewBag.list = list.ToList();

                    return View();
                }
            }
        }

        public ActionResult ModuleSourceFileList(int id)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    ViewBag.adminmodel = adminmodel;
                    ViewBag.permissionmodel = permissionmodel;
                    ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);


                    // This is the page AddModule redirects to. id is the chapter whose talks are
                    // listed.
                    web_chapter cp = db.web_chapter.Find(id);

                    web_coursegroup cg = db.web_coursegroup.Find(cp.GroupId);


                    ViewBag.cg = cg;
                    ViewBag.cgid = id;

                    int pageSize = 20;//每页条数  
                    int pageind = 1;//当前页码  
                    try
                    {
                        pageind = int.Parse(Request.QueryString["page"]);
                        if (pageind <= 0)
                        {
                            pageind = 1;
                        }
                    }
                    catch (Exception)
                    {
                        pageind = 1;
                    }

                    // Same query as TalkList: the chapter's talks, newest first, with the optional
                    // Title keyword.
                    var users = from m in db.web_course_talk
                                where m.ChapterId == id
                                orderby m.id descending
                                select m;

                    ViewBag.keyword = "";
                    if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                    {
                        string keyword = Request.Params["keyword"];
                        users = (IOrderedQueryable<web_course_talk>)users.Where(m => m.Title.Contains(keyword));
                        ViewBag.keyword = keyword;
                    }

                    int count = users.Count();
                    IPagedList<web_course_talk> list = users.ToPagedList(pageind, pageSize);
                    //设置分页控件


                    string url = Request.RawUrl;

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
                    ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageind, pageSize, count, url);

                    ViewBag.count = count;
                    ViewBag.list = list.ToList();

                    return View();
                }
            }
        }

        public ActionResult ChangeScore()
        {
            // Uses the action login check and answers with plain text when it fails.
            if (!PubVar.AdminActionLogin(Request))
            {
                return Content("登录过期或没有该操作权限");
            }
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    // ToList loads every talk into memory, tracked by db, so the SourceFile
                    // changes made inside Select are saved by SaveChanges. The trailing ToList
                    // forces the Select to run for each row.
                    var newlist = db.web_course_talk.ToList().Select(c =>
                     {
                         var sourcefilelist = GetFileListBySf(c.SourceFile);
                         var sourcefilelist_all = GetFileListBySf(c.SourceFile_All);
                         // Entries already in SourceFile win. Files found only in SourceFile_All
                         // are appended. For example, SourceFile [a] and SourceFile_All [a, b]
                         // give [a, b], keeping SourceFile's a.
                         sourcefilelist = Mapping(sourcefilelist, sourcefilelist_all);

                         c.SourceFile = JsonConvert.SerializeObject(sourcefilelist);

                         return c;
                     }).ToList();



                   
                    // The number of rows written is returned in the text, for example OK12.
                    int aa = db.SaveChanges();
                  
                    return Content("OK"+ aa);

                }
            }
        }



        [HttpPost]
        public ActionResult MulitUpload(string action)
        {
            // Upload failures are reported as JSON text with a state message and empty paths.
            if (!PubVar.AdminActionLogin(Request))
            {
                return Content(JsonConvert.SerializeObject(new { state = "登录过期或没有该操作权限", tempPath = "", path = "" }));
            }
            try
            {
                // The action argument is replaced by the query string value. If action is missing,
                // ToString throws and the catch returns the FAILED result.
                action = Request.QueryString["action"].ToString();
                // The file must arrive in the form field Filedata. If it is absent, file is null
                // and the next line throws into the catch.
                System.Web.HttpPostedFile file = System.Web.HttpContext.Current.Request.Files["Filedata"];

                long filesize = file.ContentLength;

                // The whole upload is buffered in memory as a byte array of ContentLength bytes
                // before it is sent on.
                byte[] b = new byte[filesize];
                System.IO.Stream stream = file.InputStream;
                stream.Read(b, 0, (int)filesize);


                OssClient ossclient = new OssClient();

                // OssClient.UploadFile receives the bytes and the client's file name. The path it
                // returns is used for both tempPath and path.
                var path = ossclient.UploadFile(b, file.FileName);
                var result = new
                {
                    state = "SUCCESS",
                    tempPath = path,
                    path = path
                };

                // Success is sent as serialized JSON text through Content, with state SUCCESS.
                return Content(JsonConvert.SerializeObject(result));

            }
            catch (Exception e)
            {
                // Failure reports state FAILED with a placeholder image path, sent through Json.
                var result = new
                {
                    state = "FAILED",
                    tempPath = "",
                    path = "/uploads/nopic.png"
                };

                return Json(result);
            }



        }
        public ActionResult ModuleSourceFileADD(int id, string resource)
        {
            // Adding sources is UpdateChapter with type ADD, the chapter id and a JSON array of
            // SourceFile in resource.
            return UpdateChapter("ADD", id, resource);



        }


        /// <summary>
        /// type ADD merges resource into the chapter's file list, and type DELETE removes the entry
        /// at the index in Request.Params. Any other type leaves data unchanged and only renders
        /// the view with the current list.
        /// </summary>
        public ActionResult UpdateChapter(string type,int id,string resource)
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    // Both cp and id carry the chapter id.
                    ViewBag.cp =id;
                    ViewBag.id = id;


                    ViewBag.sourceResource = resource;
                    // SourceType stays 0 when resource was supplied. It becomes 1 below when a
                    // talk's SourceFile_All is used in its place.
                    ViewBag.SourceType = 0;







                    web_chapter model = db.web_chapter.Find(id);
                    ViewBag.count = model.Count;


                    // All talks of the chapter. They are used for the fallback resource and for
                    // pushing changes to forced talks.
                    List<web_course_talk> list = db.web_course_talk.Where(c=>c.ChapterId==id).ToList();


                 
                
                    // The chapter's current file list, which is empty when SourceFile is null or
                    // empty.
                    List<SourceFile> sourcelist = GetFileListBySf(model.SourceFile);


                    // With no resource, and with talks passing the IsNull check, the first talk in
                    // list order supplies both the resource and the working list. This replaces
                    // the chapter's own list.
                    if (string.IsNullOrEmpty(ViewBag.sourceResource) && !list.IsNull())
                    {


                        web_course_talk mod = list[0];
                        ViewBag.sourceResource = mod.SourceFile_All;
                        ViewBag.SourceType = 1;

                        sourcelist = GetFileListBySf(mod.SourceFile_All);

                    }

                    switch (type)
                    {
                        case "ADD":

                           
                            // The (string) cast binds the dynamic ViewBag value to
                            // GetFileListBySf. Entries already in the working list win by file.
                            // For example, chapter [a, b] and resource [b, c] give [a, b, c], with
                            // the chapter's b kept.
                            sourcelist = Mapping(sourcelist, GetFileListBySf((string)ViewBag.sourceResource));
                            model.SourceFile = JsonConvert.SerializeObject(sourcelist);

                        
                            // Marks the whole chapter row as changed before saving the new JSON.
                            db.Entry(model).State = System.Data.Entity.EntityState.Modified;

                            db.SaveChanges();
                            // Each talk with IsForce 1 gets SourceFile rebuilt as the chapter list
                            // merged with its own SourceFile_All, chapter entries first. Talks
                            // with any other IsForce keep their SourceFile. Each talk is saved on
                            // its own.
                            list.ForEach(c =>
                            {
                                if (c.IsForce == 1)
                                {
                                    
                                    

                                    var newfilelist = GetFileListBySf(c.SourceFile_All);
                                    newfilelist = Mapping(sourcelist, newfilelist);
                                    c.SourceFile = JsonConvert.SerializeObject(newfilelist);


                                    db.Entry(c).State = System.Data.Entity.EntityState.Modified;

                                    db.SaveChanges();
                                }
                            });

                            break;


                     
                        case "DELETE":
                       
                            // Zero-based index of the entry to remove. RemoveAt throws when it is
                            // outside the list.
                            int aa=Request.Params["index"].ToInt();


                              
                            // The removed entry is kept so its file can also be stripped from
                            // forced talks.
                            var removed = sourcelist[aa];
                            sourcelist.RemoveAt(aa);
                            model.SourceFile = JsonConvert.SerializeObject(sourcelist);


                            db.Entry(model).State = System.Data.Entity.EntityState.Modified;

                            db.SaveChanges();
                            list.ForEach(c =>
                            {
                                if (c.IsForce == 1)
                                {


                                    var newfilelist = GetFileListBySf(c.SourceFile_All);
                                    newfilelist = Mapping(sourcelist, newfilelist);
                                    // Needed because the merge adds back files still present in
                                    // the talk's SourceFile_All. For example, the chapter after
                                    // removal is [a], the talk's SourceFile_All is [b, c] and b
                                    // was removed: the merge gives [a, b, c], and removing b
                                    // leaves [a, c].
                                    newfilelist.RemoveAll(m => m.file == removed.file);
                                    c.SourceFile = JsonConvert.SerializeObject(newfilelist);


                                    db.Entry(c).State = System.Data.Entity.EntityState.Modified;

                                    db.SaveChanges();
                                }
                            });

                            break;
                       
                    }

                    // The final working list is serialized for the view, whether or not it was
                    // changed.
                    string scorelist = JsonConvert.SerializeObject(sourcelist);
                    ViewBag.allscorelist = scorelist;




                    return View();
                }
            }
        }



        [HttpPost]
        public ActionResult ModuleSourceFileUpdate()
        {
            using (var postdb = new PostContext())
            {
                using (var db = new SPContext())
                {
                    PubVar.AdminViewLogin(HttpContext.Request);
                    //session是否存在，如果不存在则重新登录
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                    permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                    // The form posts one SourceFile: file selects the entry, and name and jifen
                    // are its new values.
                    SourceFile mdifymodel = Request.Form.Deserialize<SourceFile>();

                    // The chapter id is read from the form field id.
                    int id = Request.Form["id"].ToInt();

                    web_chapter model = db.web_chapter.Find(id);


                    

                    List<SourceFile> sourcelist = GetFileListBySf(model.SourceFile);

                    // Every entry whose file matches gets the new name and jifen. If none match,
                    // the list is saved unchanged.
                    sourcelist.ForEach(c =>
                    {

                        if (c.file == mdifymodel.file)
                        {
                            c.name = mdifymodel.name;
                            c.jifen = mdifymodel.jifen;
                        }

                    });

                    model.SourceFile = JsonConvert.SerializeObject(sourcelist);


                    db.Entry(model).State = System.Data.Entity.EntityState.Modified;

                    db.SaveChanges();


                    // Talks are loaded after the chapter save, and each forced talk is rebuilt and
                    // saved on its own.
                    List<web_course_talk> list = db.web_course_talk.Where(c => c.ChapterId == id).ToList();



                    list.ForEach(c =>
                    {
                        if (c.IsForce == 1)
                        {



                            // Mapping keeps one entry per file, so at most one entry matches.
                            // Single throws when the file is in neither the chapter list nor the
                            // talk's SourceFile_All.
                            var newfilelist = Mapping(sourcelist, GetFileListBySf(c.SourceFile_All));
                            var nmewmodel = newfilelist.Single(m => m.file == mdifymodel.file);
                            nmewmodel.name = mdifymodel.name;
                            nmewmodel.jifen = mdifymodel.jifen;
                            c.SourceFile = JsonConvert.SerializeObject(newfilelist);


                            db.Entry(c).State = System.Data.Entity.EntityState.Modified;

                            db.SaveChanges();
                        }
                    });



                    // The redirect uses the id bound onto the posted SourceFile.
                    return Redirect("/Manager/Course/SourceList?id=" + mdifymodel.id);
                }
            }
            
        }

        public List<SourceFile> Mapping(List<SourceFile> orginal,List<SourceFile> nsdata)
        {

            // Concatenates the lists, groups by file and keeps the first entry of each group.
            // Order follows each file's first appearance, and on a duplicate file the entry from
            // orginal wins. For example, orginal [a1, b1] and nsdata [b2, c2] give [a1, b1, c2].
            // Duplicates within one list also collapse to their first entry.
            return orginal.Concat(nsdata).GroupBy(d => d.file)
    .Select(d => d.First()).ToList();
        }

        public List<SourceFile> GetFileListBySf(string sf)
        {
            // A null or empty column yields a new empty list. Anything else is parsed as a JSON
            // array of SourceFile, and Json.NET throws on malformed text.
            if (string.IsNullOrEmpty(sf))
            {
                return new List<SourceFile>();
            }else
            {

                return JsonConvert.DeserializeObject<List<SourceFile>>(sf);
                
            }
        }
    }
}
