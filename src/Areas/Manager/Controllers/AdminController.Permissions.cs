/*
 * Serves the manager area's pages and form handlers for permission records, plus a paged list of
 * admin accounts. The list actions read a page number from the query string, load rows through
 * their own SPContext and pass the rows, a total count and pager HTML to the view through ViewBag.
 * The void handlers check the admin login first, validate fields from Request.Params, change
 * permissioninfoes and answer through json.write with a success flag and a message. Permissions
 * form a two-level tree: rows saved with parent id 0 get level 0, and every other row gets level 1
 * and points at its parent through p_pid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SharePint.Code;
using SharePint.Context;
using PagedList;
using System.Data;
using Senparc.Weixin.MP.AdvancedAPIs.User;

using SharePint.Code.PublicCommand;
using Senparc.Weixin.MP.CommonAPIs;

using System.Data.Entity;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {

        //权限管理
        public ActionResult PermissionInfoList()
        {
            // The context is disposed when the action returns, so every query and paging step must
            // finish inside this block.
            using (SPContext instance = new SPContext())
            {
                //判断是否已经登录，没有登录则跳转
                PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                //常规变量
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Finds the cached permission type whose pt_id matches the current permission's
                // p_ptid; FirstOrDefault leaves null when no type matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                //分页数据
                int pagesize = 15;
                int currentpage = 1;
                //获取当前分页
                try
                {
                    // A missing page value makes int.Parse throw on null, and text such as "abc"
                    // makes it throw on format; both are caught below and fall back to page 1. A
                    // value of 0 or -3 parses but is clamped to 1 here.
                    currentpage = int.Parse(Request.QueryString["page"]);
                    if (currentpage <= 0) { currentpage = 1; };
                }
                catch (Exception)
                {
                    currentpage = 1;
                }
                //当前分页编号
                List<permissioninfo> listdata = new List<permissioninfo>();
                // Builds a flattened tree: each level-0 row, in p_ptid order, is followed directly
                // by the rows whose p_pid equals its id. This runs one extra query per top-level
                // row. Rows whose parent is not a level-0 row never reach the list.
                List<permissioninfo> list = instance.permissioninfoes.Where(m => m.p_level == 0).OrderBy(m => m.p_ptid).ToList();
                if (list.Count > 0)
                {                    
                    foreach (permissioninfo per in list)
                    {
                        listdata.Add(per);
                        List<permissioninfo> temp = instance.permissioninfoes.Where(m => m.p_pid == per.p_id).ToList();
                        if (temp.Count > 0)
                        {
                            foreach (permissioninfo permission in temp)
                            {
                                listdata.Add(permission);
                            }
                        }
                    }                    
                }
               

                // The count covers parents and children together, so the pager counts child rows
                // as items too.
                int count = listdata.Count();

                // Paging happens in memory over the full flattened list. For example, with 40 rows
                // and page 3, the page holds rows 31 to 40; a page past the end yields no rows.
                IPagedList<permissioninfo> plist = listdata.ToList().ToPagedList(currentpage, pagesize);
                //分页                        
                string liststate = Request.RawUrl;
                // When the URL has no page parameter, one is appended so the string handed to
                // pageNav always carries it. "/Manager/Admin/PermissionInfoList" becomes
                // "...?page=1", while a URL that already has "?x=1" gets "&page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (liststate.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        liststate += "&page=1";
                    }
                    else
                    {
                        liststate += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentpage, pagesize, count, liststate);

                ViewBag.count = count;
                ViewBag.list = plist.ToList();
                return View();
            }

        }
        //新增权限
        public ActionResult PermissionInfoAdd()
        {
            PubVar.AdminViewLogin(HttpContext.Request);
            return View();
        }
        //修改权限
        public ActionResult PermissionInfoUpdate()
        {
            using (SPContext instance = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                int currentid = 0;
                try
                {
                    // A missing or non-numeric id goes to the error page; the id is left at 0 in
                    // that case.
                    currentid = int.Parse(Request.QueryString["id"]);
                }
                catch (Exception)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                // An id with no matching row also goes to the error page before the model reaches
                // the view.
                permissioninfo model = instance.permissioninfoes.FirstOrDefault(c => c.p_id == currentid);
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                ViewBag.model = model;
                return View();
            }
        }

        //添加权限
        public void permission_info_add()
        {
            using (SPContext instance = new SPContext())
            {
                try
                {
                    //判断是否登录
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        // Nothing is read from the request until the login check passes.
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    string nametxt = Request.Params["nametxt"];
                    string urltxt = Request.Params["urltxt"];
                    string ptidtxt = Request.Params["ptidtxt"];
                    string pidtxt = Request.Params["pidtxt"];
                    string zhixingtxt = Request.Params["zhixingtxt"];

                    // A missing nametxt is null here, so .Length throws and the outer catch
                    // answers "系统错误" instead of the length message.
                    if (nametxt.Length < 2 || nametxt.Length > 20)
                    {
                        json.write(new jsonback(false, "名称请输入2-20位字符"));
                        return;
                    }
                    // Both ids are checked with isNum before int.Parse runs below. A digit string
                    // too large for int still makes int.Parse throw, which ends in the system
                    // error reply.
                    if (!ValidataCommand.CreateInstance().isNum(ptidtxt))
                    {
                        json.write(new jsonback(false, "导航类型错误"));
                        return;
                    }
                    if (!ValidataCommand.CreateInstance().isNum(pidtxt))
                    {
                        json.write(new jsonback(false, "上级类型错误"));
                        return;
                    }
                    // The level is derived from the parent id: pidtxt "0" gives level 0 and p_pid
                    // 0, while "7" gives level 1 and p_pid 7. urltxt and zhixingtxt are stored as
                    // sent, without checks.
                    instance.permissioninfoes.Add(new permissioninfo()
                    {
                        p_name = nametxt,
                        p_level = int.Parse(pidtxt) == 0 ? 0 : 1,
                        p_pid = int.Parse(pidtxt),
                        p_ptid = int.Parse(ptidtxt),
                        p_url = urltxt,
                        p_zhixing = zhixingtxt
                    });
                    // SaveChanges returns the number of written rows, so 0 or less is reported as
                    // a failure.
                    int effect = instance.SaveChanges();
                    if (effect <= 0)
                    {
                        json.write(new jsonback(false, "添加失败"));
                        return;
                    }
                    json.write(new jsonback(true, "添加成功"));
                }
                catch (Exception ex)
                {
                    // Every exception in this handler is logged with the handler name as a prefix,
                    // and the client only sees a generic error.
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, ("permission_info_add()-") + ex);
                    json.write(new jsonback(false, "系统错误"));
                }
            }
        }
        //修改权限
        public void permission_info_update()
        {
            using (SPContext instance = new SPContext())
            {
                try
                {
                    //判断是否登录
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    string currentid = Request.Params["currentid"];

                    string nametxt = Request.Params["nametxt"];
                    string urltxt = Request.Params["urltxt"];
                    string ptidtxt = Request.Params["ptidtxt"];
                    string pidtxt = Request.Params["pidtxt"];
                    string zhixingtxt = Request.Params["zhixingtxt"];

                    // All fields are validated before the row is looked up, so a bad field is
                    // reported even when the id does not exist.
                    if (!ValidataCommand.CreateInstance().isNum(currentid))
                    {
                        json.write(new jsonback(false, "编号参数错误"));
                        return;
                    }
                    if (nametxt.Length < 2 || nametxt.Length > 20)
                    {
                        json.write(new jsonback(false, "名称请输入2-20位字符"));
                        return;
                    }

                    if (!ValidataCommand.CreateInstance().isNum(ptidtxt))
                    {
                        json.write(new jsonback(false, "导航类型错误"));
                        return;
                    }
                    if (!ValidataCommand.CreateInstance().isNum(pidtxt))
                    {
                        json.write(new jsonback(false, "上级类型错误"));
                        return;
                    }
                    int id = int.Parse(currentid);
                    // The loaded row is tracked by this context, so assigning its properties below
                    // is enough for SaveChanges to write them.
                    permissioninfo model = instance.permissioninfoes.FirstOrDefault(c => c.p_id == id);
                    if (model == null)
                    {
                        json.write(new jsonback(false, "没有找到要修改的数据"));
                        return;
                    }
                    model.p_name = nametxt;
                    // The level is re-derived from the new parent id, so moving a row under parent
                    // 0 turns it back into a top-level entry.
                    model.p_level = int.Parse(pidtxt) == 0 ? 0 : 1;
                    model.p_pid = int.Parse(pidtxt);
                    model.p_ptid = int.Parse(ptidtxt);
                    model.p_url = urltxt;
                    model.p_zhixing = zhixingtxt;
                    // If every submitted value equals the stored one, Entity Framework finds no
                    // changes and returns 0, and the handler then answers "修改失败".
                    int effect = instance.SaveChanges();
                    if (effect <= 0)
                    {
                        json.write(new jsonback(false, "修改失败"));
                        return;
                    }
                    json.write(new jsonback(true, "修改成功"));
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, ("permission_info_update()-") + ex);
                    json.write(new jsonback(false, "系统错误"));
                }
            }
        }
        //删除权限
        public void permission_info_del()
        {
            using (SPContext instance = new SPContext())
            {
                try
                {
                    //判断是否登录
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    string idlist = Request.Params["ids"];
                    // ids is a list split on commas; an empty result is rejected before any query
                    // runs.
                    int[] numberarr = StringCommand.CreateInstance().StrsToInts(idlist, ',');
                    if (numberarr.Length == 0)
                    {
                        json.write(new jsonback(false, "编号错误"));
                        return;
                    }
                    // Each id costs one query, and ids with no row are skipped silently. Only the
                    // listed rows are removed; their child rows stay as they are.
                    foreach (int cuid in numberarr)
                    {
                        permissioninfo model = instance.permissioninfoes.FirstOrDefault(c => c.p_id == cuid);
                        if (model != null)
                        {
                            instance.permissioninfoes.Remove(model);
                        }
                    }
                    // All removals are saved together in one call. If none of the ids matched,
                    // nothing is written and the handler answers "删除失败".
                    int effect = instance.SaveChanges();
                    if (effect <= 0)
                    {
                        json.write(new jsonback(false, "删除失败"));
                        return;
                    }
                    json.write(new jsonback(true, "删除成功"));
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, ("permission_info_del()-") + ex);
                    json.write(new jsonback(false, "系统错误"));
                }
            }
        }
        
        //后台管理员列表
        public ActionResult AdminInfoList()
        {
            using (SPContext instance = new SPContext())
            {
                //判断是否已经登录，没有登录则跳转
                PubVar.AdminViewLogin(HttpContext.Request);
                //分页数据
                int pagesize = 15;
                // Paging input is handled the same way as in PermissionInfoList: unreadable or
                // non-positive values become page 1.
                int currentpage = 1;
                //获取当前分页
                try
                {
                    currentpage = int.Parse(Request.QueryString["page"]);
                    if (currentpage <= 0) { currentpage = 1; };
                }
                catch (Exception)
                {
                    currentpage = 1;
                }
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                //常规变量
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // As in PermissionInfoList, this is null when no cached permission type matches
                // the permission's p_ptid.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                //当前分页编号
                var listdata = instance.admininfoes.Where(m => m.a_id > 0).OrderBy(m => m.a_id);

                // listdata is still a query here, so Count runs in the database rather than on
                // loaded rows.
                int count = listdata.Count();

                // ToPagedList on the query makes the database return only the current page. The
                // OrderBy above is needed for that, because Entity Framework cannot skip rows of
                // an unordered query.
                IPagedList<admininfo> list = listdata.ToPagedList(currentpage, pagesize);
                //分页                        
                string liststate = Request.RawUrl;
                // The page parameter is appended to the URL the same way as in PermissionInfoList
                // before pageNav builds the pager.
                if (Request.QueryString["page"] == null)
                {
                    if (liststate.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        liststate += "&page=1";
                    }
                    else
                    {
                        liststate += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentpage, pagesize, count, liststate);

                ViewBag.count = count;
                // Only the rows of the current page are materialized into the list passed to the
                // view.
                ViewBag.list = list.ToList();
                return View();
            }

        }
    }
}
