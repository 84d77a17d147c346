/*
 * Admin-area controller actions that manage two kinds of category record: template categories
 * (web_classtype) and text style types (web_styletype). The list actions show only top-level rows
 * (BelongId 0), sorted by Sort then Id, ten per page, and put the admin, permission and pager data
 * into ViewBag. The add, edit, delete and publish actions check the admin session with
 * PubVar.AdminActionLogin, change tracked entities and commit them with one SaveChanges call, and
 * answer with a jsonback carrying a success flag and a message. Each action opens and disposes its
 * own SPContext, so no state is shared between requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using PagedList;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class WordController : Controller
    {

        /// <summary>
        /// 模板分类管理
        /// </summary>
        /// <returns></returns>
        public ActionResult ClassTypeList()
        {
            // The context stays open until the list has been materialised by ToList below, so both
            // the count and the page query run before it is disposed.
            using (var context = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                // The admin model from ValidataAdmin is passed to ValidataRoot, so this call has
                // to come before the permission lookup.
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                //判断权限 将用户权限情况赋值到ViewBag中
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // The cached permission type whose pt_id equals the admin's p_ptid is chosen;
                // FirstOrDefault leaves ViewBag.permissiontypemodel null when none matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);


                //分页
                int pageSize = 10;
                int pageIndex = 1;
                // A missing or non-numeric page makes int.Parse throw, and the catch turns it into
                // page 1; zero or negative values are also forced to 1. For example, "?page=abc"
                // and "?page=-3" both give page 1, and "?page=2" gives rows 11 to 20.
                try
                {
                    pageIndex = int.Parse(Request.QueryString["page"]);
                    if (pageIndex <= 0)
                    {
                        pageIndex = 1;
                    }
                }
                catch
                {
                    pageIndex = 1;
                }
                // Only top-level categories are listed. ThenBy(Id) breaks ties between equal Sort
                // values so that rows keep a fixed order across pages.
                var listTemp = context.web_classtype.Where(m => m.BelongId == 0).OrderBy(m => m.Sort).ThenBy(m => m.Id);
                // The total is counted over the whole filtered query, not over one page, because
                // the pager needs it to work out the page count.
                int totalCount = listTemp.Count();
                var ipageList = listTemp.ToPagedList(pageIndex, pageSize);
                string path = Request.RawUrl;
                // Without a page parameter, page=1 is added to the URL handed to pageNav. A "?"
                // after the first character means a query string is already there, so "&" is used.
                // "/Manager/Word/ClassTypeList" becomes "...?page=1", and "...?x=1" becomes
                // "...?x=1&page=1". If page is already present, RawUrl is passed unchanged.
                if (Request.QueryString["page"] == null)
                {
                    if (path.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        path = path + "&page=1";
                    }
                    else
                    {
                        path = path + "?page=1";
                    }
                }
                // pageNav builds the pager HTML from the current page, the page size, the total
                // and the URL; the view renders it from ViewBag.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, totalCount, path);
                ViewBag.count = totalCount;
                ViewBag.list = ipageList.ToList();
                return View();
            }
        }

        /// <summary>
        /// 模板分类删除
        /// </summary>
        /// <returns></returns>
        public JsonResult ClassTypeDel()
        {
            using (var context = new SPContext())
            {
                try
                {
                    // Login is checked inside the try, so an exception raised by the check is
                    // reported as the generic system error too.
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    string ids = Request.Params["ids"];
                    // The "ids" parameter is a comma-separated list turned into ints; if nothing
                    // usable comes out, the request ends here.
                    var idarr = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (idarr.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    // Each id is looked up on its own and ids with no row are skipped without
                    // error. All removals are committed together below, so "3,7,99" with no row 99
                    // deletes two rows and still reports success.
                    foreach (int cuid in idarr)
                    {
                        var model = context.web_classtype.FirstOrDefault(c => c.Id == cuid);
                        if (model != null)
                        {
                            context.web_classtype.Remove(model);
                        }
                    }
                    // SaveChanges returns the number of affected rows; zero, for example when none
                    // of the ids existed, is reported as a failed delete.
                    return Json(context.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 模板分类发布
        /// </summary>
        /// <param name="id"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public JsonResult ClassTypeShare(int id, int flag)
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // Only top-level categories can be published or withdrawn; an id that is
                    // missing or has a non-zero BelongId gets the "编号错误" answer.
                    var model = context.web_classtype.FirstOrDefault(c => (c.Id == id && c.BelongId == 0));
                    if (model != null)
                    {
                        // The flag is stored exactly as sent; no range is checked here.
                        model.IsShare = flag;

                        //相关联的所属相册和所属文字 统一发布或者下架
                        var temp = context.web_album.Where(m => m.BelongId == 0 && m.ClassId == id);
                        if (temp.Any())
                        {
                            foreach (var a in temp)
                            {
                                a.IsShare = flag;
                                //相关的文字统一发布
                                var temp1 = context.web_word.Where(m => m.BelongId == 0 && m.AlbumId == a.Id);
                                if (temp1.Any())
                                {
                                    foreach (var w in temp1)
                                    {
                                        w.IsShare = flag;
                                    }
                                }
                            }
                        }

                        // The affected count includes the category, its albums and their words.
                        return Json(context.SaveChanges() <= 0 ? new jsonback(false, "设置失败") : new jsonback(true, "设置成功"));
                    }
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 模板分类添加
        /// </summary>
        /// <returns></returns>
        public ActionResult ClassTypeAdd()
        {
            // Renders the empty add form; the form itself is saved by ClassTypeAdd_Action.
            PubVar.AdminViewLogin(HttpContext.Request);
            return View();
        }

        /// <summary>
        /// 模板分类添加post
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="purl"></param>
        /// <param name="fremark"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ClassTypeAdd_Action(string fname, string purl, string fremark, int sort)
        {
            // ValidateInput(false) turns off ASP.NET request validation, so the posted fields may
            // contain markup. Of the posted fields, only fname goes through isString before it is
            // stored.
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(fname))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // New rows are created as top-level (BelongId 0) and unpublished (IsShare 0),
                    // so they appear in ClassTypeList but stay withdrawn until ClassTypeShare sets
                    // the flag.
                    context.web_classtype.Add(new web_classtype
                    {
                        Name = fname,
                        Image = purl,
                        Remark = fremark,
                        Sort = sort,
                        BelongId = 0,//默认为 0 预留admin商家权限 为0代表是admin后台添加 权限高
                        IsShare = 0,
                        CreatId = 0
                    });
                    return Json(context.SaveChanges() <= 0 ? new jsonback(false, "添加失败") : new jsonback(true, "添加成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 模板分类编辑
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult ClassTypeEdit(int id)
        {
            using (var context = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                // The lookup is by Id alone, with no BelongId filter, unlike the list and publish
                // actions.
                var model = context.web_classtype.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(model);
            }
        }

        /// <summary>
        /// 模板分类编辑post
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fname"></param>
        /// <param name="purl"></param>
        /// <param name="fremark"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ClassTypeEdit_Action(int id, string fname, string purl, string fremark, int sort)
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(fname))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // Editing overwrites only Name, Image, Remark and Sort; BelongId, IsShare and
                    // CreatId keep their stored values.
                    var model = context.web_classtype.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        model.Name = fname;
                        model.Image = purl;
                        model.Remark = fremark;
                        model.Sort = sort;
                        return Json(context.SaveChanges() <= 0 ? new jsonback(false, "修改失败") : new jsonback(true, "修改成功"));
                    }
                    // A valid login and name with an unknown id end here without any change.
                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        #region 文字风格类型管理
        /// <summary>
        /// 文字风格分类管理
        /// </summary>
        /// <returns></returns>
        public ActionResult StyleTypeList()
        {
            using (var context = new SPContext())
            {
                // Uses the same login, permission and ViewBag setup as ClassTypeList, but runs
                // over web_styletype.
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                //判断权限 将用户权限情况赋值到ViewBag中
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);


                //分页
                int pageSize = 10;
                int pageIndex = 1;
                try
                {
                    // Page parsing follows the same rules as in ClassTypeList: a page that is
                    // missing, non-numeric or less than 1 becomes 1.
                    pageIndex = int.Parse(Request.QueryString["page"]);
                    if (pageIndex <= 0)
                    {
                        pageIndex = 1;
                    }
                }
                catch
                {
                    pageIndex = 1;
                }
                // Top-level style types only, ordered by Sort and then Id so that pages stay
                // stable.
                var listTemp = context.web_styletype.Where(m => m.BelongId == 0).OrderBy(m => m.Sort).ThenBy(m => m.Id);
                int totalCount = listTemp.Count();
                var ipageList = listTemp.ToPagedList(pageIndex, pageSize);
                string path = Request.RawUrl;
                // Adds page=1 to the URL with "?" or "&" when the request has no page parameter,
                // exactly as in ClassTypeList.
                if (Request.QueryString["page"] == null)
                {
                    if (path.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        path = path + "&page=1";
                    }
                    else
                    {
                        path = path + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, totalCount, path);
                ViewBag.count = totalCount;
                ViewBag.list = ipageList.ToList();
                return View();
            }
        }

        /// <summary>
        /// 文字风格类型删除
        /// </summary>
        /// <returns></returns>
        public JsonResult StyleTypeDel()
        {
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    string ids = Request.Params["ids"];
                    // The ids come as a comma-separated list; an empty result ends the request
                    // with "编号错误".
                    var idarr = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (idarr.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    // Missing ids are skipped, and the removals are committed together, so success
                    // only needs at least one row to be deleted.
                    foreach (int cuid in idarr)
                    {
                        var model = context.web_styletype.FirstOrDefault(c => c.Id == cuid);
                        if (model != null)
                        {
                            context.web_styletype.Remove(model);
                        }
                    }
                    // A zero affected count, for example when every id was unknown, is reported as
                    // a failed delete.
                    return Json(context.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 文字风格类型添加
        /// </summary>
        /// <returns></returns>
        public ActionResult StyleTypeAdd()
        {
            // Renders the empty form whose post goes to StyleTypeAdd_Action.
            PubVar.AdminViewLogin(HttpContext.Request);
            return View();
        }


        /// <summary>
        /// 文字风格类型添加post
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="purl"></param>
        /// <param name="fremark"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult StyleTypeAdd_Action(string fname, string purl, string fremark, int sort)
        {
            // With request validation off, posted fields may contain markup; only fname is checked
            // by isString.
            using (var context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(fname))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // New style types start as top-level (BelongId 0) and unpublished (IsShare 0),
                    // the same defaults as new template categories.
                    context.web_styletype.Add(new web_styletype
                    {
                        Name = fname,
                        Image = purl,
                        Remark = fremark,
                        Sort = sort,
                        BelongId = 0,
                        IsShare = 0,
                        CreatId = 0
                    });
                    return Json(context.SaveChanges() <= 0 ? new jsonback(false, "添加失败") : new jsonback(true, "添加成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 文字风格类型编辑
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult StyleTypeEdit(int id)
        {
            using (var context = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                // The lookup is by Id alone, with no BelongId filter; the model found is passed to
                // the edit view.
                var model = context.web_styletype.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(model);
            }
        }
        #endregion

    }
}
