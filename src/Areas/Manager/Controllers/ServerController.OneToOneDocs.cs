/*
 * Admin actions that list, add, edit and delete s_project records of type 2, which the summaries
 * call one-to-one printing. The list action filters by school, college, profession and name
 * keyword, then pages the query and builds its page navigation. Add and edit receive posted fields
 * and answer with a jsonback carrying a success flag and message. Delete takes a comma-separated
 * id list. Each action opens and disposes its own SPContext, so no state is shared between
 * requests.
 */
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using PagedList;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.CommonAPIs;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class ServerController : Controller
    {
        /// <summary>
        /// 一对一打印
        /// </summary>
        /// <returns></returns>
        public ActionResult OneToOneProject()
        {
            using (SPContext context = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                // The admin and permission records feed the view's ViewBag, and the permission's
                // p_ptid selects the matching cached permission type.
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(this.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(this.Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pageSize = 10;
                int page = 1;
                // int.Parse throws when page is missing or not numeric, and the catch falls back
                // to page 1; so "?page=abc", no page and "?page=-3" all show the first page.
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
                // Only type 2 rows are listed, and the add action stores type 2, so new records
                // appear here. Ordering by sort and then id gives the pager a stable order when
                // sort values tie.
                IQueryable<s_project> result = context.s_project.Where(m => m.type == 2).OrderBy(m => m.sort).ThenBy(m => m.id);

                ViewBag.sid = 0;
                // A sid of 0 or a non-integer value means no school filter; Is<int>() runs before
                // int.Parse, so bad input is ignored instead of throwing. The cid and pid filters
                // below follow the same rule, and the chosen ids go back to the view through
                // ViewBag.
                if (!string.IsNullOrEmpty(Request.Params["sid"]) && Request.Params["sid"].Is<int>() && int.Parse(Request.Params["sid"]) != 0)
                {
                    int sid = int.Parse(Request.Params["sid"]);
                    result = result.Where(m => m.schoolId == sid);
                    ViewBag.sid = sid;
                }

                ViewBag.cid = 0;
                if (!string.IsNullOrEmpty(Request.Params["cid"]) && Request.Params["cid"].Is<int>() && int.Parse(Request.Params["cid"]) != 0)
                {
                    int cid = int.Parse(Request.Params["cid"]);
                    result = result.Where(m => m.collegeId == cid);
                    ViewBag.cid = cid;
                }
                ViewBag.pid = 0;
                if (!string.IsNullOrEmpty(Request.Params["pid"]) && Request.Params["pid"].Is<int>() && int.Parse(Request.Params["pid"]) != 0)
                {
                    int pid = int.Parse(Request.Params["pid"]);
                    result = result.Where(m => m.professionId == pid);
                    ViewBag.pid = pid;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // In LINQ to Entities this Contains becomes a SQL substring match on name.
                    result = result.Where(m => m.name.Contains(keyword));
                    ViewBag.keyword = keyword;
                }
                // The total is counted on the filtered query before paging, because pageNav needs
                // the full count to work out how many pages there are.
                var count = result.Count();
                // ToPagedList takes a 1-based page number. With count 25 and pageSize 10, page 3
                // holds rows 21 to 25.
                var list = result.ToPagedList(page, pageSize);
                //--处理分页url
                string url = Request.RawUrl;
                // When the request has no page parameter, page=1 is added so the url passed to
                // pageNav always carries one. For example, "/Manager/Server/OneToOneProject?sid=4"
                // becomes "...?sid=4&page=1", and a url with no '?' gets "?page=1" instead.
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
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, count, url);
                ViewBag.count = count;
                ViewBag.list = list.ToList();

                return View();
            }
        }

        /// <summary>
        /// 一对一打印添加
        /// </summary>
        /// <returns></returns>
        public ActionResult OneToOneProjectAdd()
        {
            PubVar.AdminViewLogin(Request);

            return View();
        }

        /// <summary>
        /// ValidateInput(false) lets posted fields that contain HTML markup, such as con, pass
        /// request validation. Only name goes through isString; the other strings are stored as
        /// posted.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult OneToOneProjectAdd_Action(int sid, int cid, int pid, string name, string banner, decimal oldprice, decimal price, string con, int sort, string fileurl, int pages, string word)
        {
            using (SPContext context = new SPContext())
            {
                try
                {
                    #region--检测权限及参数
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(name))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    #endregion
                    #region --操作流程
                    // type is fixed at 2 so the record belongs to the one-to-one list. The sid,
                    // cid and pid values are stored as given, with no check that they exist.
                    context.s_project.Add(new s_project
                    {
                        name = name,
                        banner = banner,
                        oldPrice = oldprice,
                        price = price,
                        con = con,
                        type = 2,
                        schoolId = sid,
                        collegeId = cid,
                        professionId = pid,
                        sort = sort,
                        filePath = fileurl,
                        pages = pages,
                        word = word,
                    });
                    // SaveChanges returns the number of rows written; zero is reported as a failed
                    // add.
                    if (context.SaveChanges() <= 0)
                    {
                        return Json(new jsonback(false, "添加失败"));
                    }
                    else
                    {
                        return Json(new jsonback(true, "添加成功"));
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Any exception, including database errors, becomes a generic system-error
                    // response, and the exception itself is not logged.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 一对一打印编辑
        /// </summary>
        /// <returns></returns>
        public ActionResult OneToOneProjectEdit(int id)
        {
            using (SPContext context = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                var model = context.s_project.FirstOrDefault(c => c.id == id);
                // Response.Redirect(string) ends the response, so View(model) is reached only when
                // a record with this id exists.
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }

                return View(model);
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult OneToOneProjectEdit_Action(int id, int sid, int cid, int pid, string name, string banner, decimal oldprice, decimal price, string con, int sort, string fileurl, int pages, string word)
        {
            using (SPContext context = new SPContext())
            {
                try
                {
                    #region--检测权限及参数
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(name))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    #endregion
                    #region --操作流程
                    // The edit looks the record up by id only and does not check its type, so any
                    // s_project row can be overwritten through this action.
                    var model = context.s_project.FirstOrDefault(m => m.id == id);
                    if (model != null)
                    {
                        model.name = name;
                        model.banner = banner;
                        model.oldPrice = oldprice;
                        model.price = price;
                        model.con = con;
                        model.sort = sort;
                        model.schoolId = sid;
                        model.collegeId = cid;
                        model.professionId = pid;
                        model.filePath = fileurl;
                        model.pages = pages;
                        model.word = word;

                        // A result of zero rows counts as failure, even though the record was
                        // found.
                        if (context.SaveChanges() <= 0)
                        {
                            return Json(new jsonback(false, "修改失败"));
                        }
                        else
                        {
                            return Json(new jsonback(true, "修改成功"));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在"));
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 一对一打印删除
        /// </summary>
        /// <returns></returns>
        public JsonResult OneToOneProjectDel()
        {
            using (SPContext context = new SPContext())
            {
                try
                {
                    #region--检测权限及参数
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // ids is a comma-separated list such as "3,5,8". If StrsToInts yields no
                    // numbers, the request is rejected before any database work.
                    string ids = Request.Params["ids"];
                    int[] intids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (intids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    #endregion
                    #region--操作流程
                    // Each id is looked up on its own, and ids with no record are skipped.
                    // Removals are only marked here and are written together by the single
                    // SaveChanges call below.
                    foreach (var item in intids)
                    {
                        var model = context.s_project.FirstOrDefault(c => c.id == item);
                        if (model != null)
                        {
                            context.s_project.Remove(model);
                        }
                    }
                    // Success needs at least one deleted row. For "3,5" where only 3 exists, one
                    // row is removed and success is reported; if neither exists, the result is
                    // "删除失败".
                    if (context.SaveChanges() <= 0)
                    {
                        return Json(new jsonback(false, "删除失败"));
                    }
                    else
                    {
                        return Json(new jsonback(true, "删除成功"));
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
    }
}
