/*
 * Admin actions for professional materials, which are `s_project` rows whose type is 1. The list
 * action checks the admin view login and puts the admin, permission and permission type into
 * ViewBag. It then narrows the query by optional school, college and profession ids and a name
 * keyword, and shows ten rows per page with pager HTML built from the request URL. Add, edit and
 * delete are JSON endpoints that check the action login first and answer with a `jsonback` of
 * success flag and message. Any exception in them becomes a generic system-error reply, and each
 * action that touches the database opens its own `SPContext` and disposes it on return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using PagedList;
namespace SharePint.Areas.Manager.Controllers
{
    public partial class ServerController : Controller
    {
        #region 专业资料管理
        /// <summary>
        /// Renders the paged, filtered list of type-1 projects; the query stays deferred until
        /// `Count` and `ToPagedList` run it.
        /// </summary>
        public ActionResult ProfessionProject()
        {
            using (var dbContext = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                var admin = ToolCommand.CreateInstance().ValidataAdmin(Request);
                var permission = ToolCommand.CreateInstance().ValidataRoot(Request, admin);
                ViewBag.adminmodel = admin;
                ViewBag.permissionmodel = permission;
                // The permission type comes from the cached list by matching `pt_id` to the
                // permission's `p_ptid`, and is null when none matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permission.p_ptid);
                var pageSize = 10;
                var pageNum = 1;
                try
                {
                    // A missing or non-numeric `page` makes `int.Parse` throw and the catch falls
                    // back to 1; zero or negative values are also reset, so page=-3 gives page 1.
                    pageNum = int.Parse(Request.QueryString["page"]);
                    if (pageNum <= 0) { pageNum = 1; }
                }
                catch { pageNum = 1; }
                // Ordering by `sort` then `id` gives ties a fixed order, so rows do not shift
                // between pages.
                var lst = (from m in dbContext.s_project where m.type==1 select m).OrderBy(m => m.sort).ThenBy(m => m.id);
                ViewBag.sid = 0;
                // A filter applies only when the parameter is present, numeric and nonzero, so
                // sid=0 or sid=abc lists every school and leaves ViewBag.sid at 0.
                if (!string.IsNullOrEmpty(Request.Params["sid"]) && Request.Params["sid"].Is<int>() && int.Parse(Request.Params["sid"]) != 0)
                {
                    var sid = int.Parse(Request.Params["sid"]);
                    lst = (IOrderedQueryable<s_project>)lst.Where(m => m.schoolId == sid);
                    ViewBag.sid = sid;
                }
                ViewBag.cid = 0;
                if (!string.IsNullOrEmpty(Request.Params["cid"]) && Request.Params["cid"].Is<int>() && int.Parse(Request.Params["cid"]) != 0)
                {
                    var cid = int.Parse(Request.Params["cid"]);
                    // The filters stack as AND conditions, so sid=2 with cid=5 keeps only rows
                    // matching both.
                    lst = (IOrderedQueryable<s_project>)lst.Where(m => m.collegeId == cid);
                    ViewBag.cid = cid;
                }
                ViewBag.pid = 0;
                if (!string.IsNullOrEmpty(Request.Params["pid"]) && Request.Params["pid"].Is<int>() && int.Parse(Request.Params["pid"]) != 0)
                {
                    var pid = int.Parse(Request.Params["pid"]);
                    lst = (IOrderedQueryable<s_project>)lst.Where(m => m.professionId == pid);
                    ViewBag.pid = pid;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    // The keyword is a substring match on `name` only, and is echoed back through
                    // ViewBag so the search box keeps its text.
                    lst = (IOrderedQueryable<s_project>)lst.Where(m => m.name.Contains(keyword));
                    ViewBag.keyword = keyword;
                }
                // The count runs on the filtered query before paging, so the pager gets the full
                // match total and not just the ten shown.
                var total = lst.Count();
                var pagelist = lst.ToPagedList(pageNum, pageSize);
                var url = Request.RawUrl;
                // When the URL has no page parameter, page=1 is appended with `&` if a query
                // string exists and `?` otherwise, so /x?sid=2 becomes /x?sid=2&page=1.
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
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageNum, pageSize, total, url);
                ViewBag.count = total;
                ViewBag.list = pagelist.ToList();
                return View();
            }
        }
        public ActionResult ProfessionProjectAdd()
        {
            PubVar.AdminViewLogin(Request);
            return View();
        }
        /// <summary>
        /// Request validation is turned off, so posted fields such as `con` can carry HTML markup.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ProfessionProjectAdd_Action(int sid, int cid, int pid, string name, string banner,decimal oldprice,decimal price,string con,int sort, string fileurl, int pages, string word)
        {
            using (var dbContext = new SPContext())
            {
                try
                {
                    // The login and permission check runs before anything is validated or written.
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    // Only `name` goes through `isString`; the other values are stored as posted.
                    if (!ValidataCommand.CreateInstance().isString(new string[] { name }))
                    {
                        return Json(new jsonback(false, "参数违法", null));
                    }
                    // `type` is fixed at 1 so the new row appears in the ProfessionProject list.
                    dbContext.s_project.Add(new s_project(){
                        name=name,
                        banner=banner,
                        oldPrice=oldprice,
                        price=price,
                        con=con,
                        type=1,
                        schoolId=sid,
                        collegeId=cid,
                        professionId=pid,
                        sort=sort,
                        filePath= fileurl,
                        pages=pages,
                        word=word
                    });
                    // `SaveChanges` returns the number of rows written; zero or fewer is reported
                    // as a failed add.
                    return dbContext.SaveChanges() <= 0 ? Json(new jsonback(false, "添加失败", null)) : Json(new jsonback(true, "添加成功", null));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
        /// <summary>
        /// When no record has the given id, a redirect to the admin error page is issued.
        /// </summary>
        public ActionResult ProfessionProjectEdit(int id)
        {
            using (var dbContext = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                var model = dbContext.s_project.FirstOrDefault(c => c.id == id);
                if (model == null)
                { Response.Redirect("/Manager/Admin/Error"); }
                return View(model);
            }
        }
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ProfessionProjectEdit_Action(int id, int sid, int cid, int pid, string name, string banner, decimal oldprice, decimal price, string con, int sort, string fileurl , int pages, string word)
        {
            using (var dbContext = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    if (!ValidataCommand.CreateInstance().isString(new string[] { name }))
                    {
                        return Json(new jsonback(false, "参数违法", null));
                    }
                    // The row is loaded and tracked by the context, so the field assignments below
                    // are saved by `SaveChanges`; `type` is not changed.
                    var model = dbContext.s_project.FirstOrDefault(m => m.id == id);
                    if (model != null)
                    {
                        model.name = name;
                        model.banner = banner;
                        model.oldPrice=oldprice;
                        model.price=price;
                        model.con =con;
                        model.sort = sort;
                        model.schoolId = sid;
                        model.collegeId = cid;
                        model.professionId = pid;
                        model.filePath = fileurl;
                        model.pages = pages;
                        model.word = word;
                        return dbContext.SaveChanges()<=0?Json(new jsonback(false, "修改失败", null)):Json(new jsonback(true, "修改成功", null));
                    }
                    // An id with no matching row returns this message without saving.
                    return Json(new jsonback(false, "记录不存在", null));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
        public JsonResult ProfessionProjectDel()
        {
            using (var dbContext = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    // The `ids` value is a comma-separated list split into integers by
                    // `StrsToInts`, such as "3,7,9"; an empty result stops here.
                    var ids = Request.Params["ids"];
                    var intids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (intids.Length==0)
                    {
                        return Json(new jsonback(false, "编号错误", null));
                    }
                    // Ids with no matching row are skipped, and all found rows are removed in one
                    // `SaveChanges`, so a list where no id exists ends as a failed delete.
                    foreach (var id in intids)
                    {
                        var model = dbContext.s_project.FirstOrDefault(c => c.id == id);
                        if (model!=null)
                        {
                            dbContext.s_project.Remove(model);
                        }
                    }
                    return dbContext.SaveChanges() <= 0 ? Json(new jsonback(false, "删除失败", null)) : Json(new jsonback(true, "删除成功", null));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
        #endregion
    }
}
