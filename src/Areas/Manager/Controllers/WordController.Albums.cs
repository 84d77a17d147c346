/*
 * Admin-side JSON and view actions for editing style type records and managing top-level albums in
 * the document library, each opening its own SPContext for a single request. Each POST action
 * first checks the admin session with PubVar.AdminActionLogin, then validates some text fields,
 * changes tracked entities and maps the SaveChanges row count to a jsonback success or failure
 * message. Album listing, delete, share and add work only on rows whose BelongId is 0, while the
 * share action also pushes its flag down to the album's top-level words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    /// <summary>
    /// 管理后台-文库管理
    /// </summary>
    public partial class WordController : Controller
    {
        #region 字体操作
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult StyleTypeEdit_Action(int id, string fname, string purl, string fremark, int sort)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(new[] { fname }))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    var db_styletype = db.web_styletype.FirstOrDefault(m => m.Id == id);
                    if (db_styletype != null)
                    {
                        db_styletype.Name = fname;
                        db_styletype.Image = purl;
                        db_styletype.Remark = fremark;
                        db_styletype.Sort = sort;
                        // SaveChanges returns the number of rows written, so if no value actually
                        // differs from the stored row nothing is written and the client sees the
                        // failure message.
                        return Json(db.SaveChanges() > 0 ? new jsonback(true, "修改成功") : new jsonback(false, "修改失败"));
                    }
                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion

        #region 文库操作
        /// <summary>
        /// Renders one page of top-level albums and the pager HTML; the admin and permission models
        /// placed in ViewBag come from the request before any data is read.
        /// </summary>
        public ActionResult AlbumList()
        {
            using (SPContext db=new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                admininfo model_admin = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo model_permission= ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, model_admin);
                ViewBag.adminmodel = model_admin;
                ViewBag.permissionmodel = model_permission;
                // Looks up the permission type whose pt_id matches the admin's permission record,
                // so model_permission must not be null here.
                ViewBag.permissiontypemodel =WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == model_permission.p_ptid);
                #region 分页
                int pagesize = 10;
                int pageIndex = 1;
                try
                {
                    // A missing page parameter makes int.Parse throw and a value like "abc" throws
                    // too; both land in the catch and fall back to page 1, and "-3" or "0" is
                    // clamped to 1 just below.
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
                // Sorting by Sort and then by Id gives a stable order, so the same album does not
                // show on two pages when Sort values tie.
                var filter = db.web_album.Where(m => m.BelongId == 0).OrderBy(m => m.Sort).ThenBy(m => m.Id);
                // The total is counted separately from the paged slice because pageNav needs the
                // full count to build its page links.
                int cont = filter.Count();
                IPagedList<web_album> list = filter.ToPagedList(pageIndex, pagesize);
                //分页跳转url
                string backUrl = Request.RawUrl;
                //点击分页查询按钮的时候从第一页开始跳转
                if (Request.QueryString["page"] == null)
                {
                    // A URL with an existing query string, such as "...AlbumList?key=x", gets
                    // "&page=1", while a bare "...AlbumList" gets "?page=1", so pager links always
                    // carry a page parameter.
                    if (backUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        backUrl += "&page=1";
                    }
                    else
                    {
                        backUrl += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pagesize, cont,
                    backUrl);
                ViewBag.count = cont;
                ViewBag.list = list.ToList();
                #endregion
                return View();
            }
        }

        [HttpPost]
        public JsonResult AlbumDel()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    string strids = Request.Params["ids"];
                    // The ids parameter is a comma-separated list such as "3,7,9", turned into
                    // integers; an empty result is rejected before touching the database.
                    int[] ids = StringCommand.CreateInstance().StrsToInts(strids, ',');
                    if (ids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    // Ids with no matching album are skipped silently, and all removals are
                    // committed by the single SaveChanges below, so "删除成功" means at least one
                    // album was deleted.
                    foreach (var cuid in ids)
                    {
                        var db_cat = db.web_album.FirstOrDefault(c => c.Id == cuid);
                        if (db_cat != null)
                        {
                            db.web_album.Remove(db_cat);
                        }
                    }
                    return Json(db.SaveChanges() > 0 ? new jsonback(true, "删除成功") : new jsonback(false, "删除失败"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        [HttpPost]
        public JsonResult AlbumShare(int id,int flag)
        {
            using (SPContext db=new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // Only top-level albums (BelongId 0) can have their share flag set; any other
                    // id gets the "编号错误" reply.
                    var dbm = db.web_album.FirstOrDefault(c => c.Id == id&&c.BelongId==0);
                    if (dbm != null)
                    {
                        // flag is stored as sent, with no range check on its value.
                        dbm.IsShare = flag;

                        //将其下所有文档都设置为该权限
                        var worlist = db.web_word.Where(m => m.BelongId == 0 && m.AlbumId == id);
                        // Any() runs its own query, and the foreach then runs the query again to
                        // load the words it updates.
                        if (worlist.Any())
                        {
                            foreach (var web_Word in worlist)
                            {
                                web_Word.IsShare = flag;
                            }
                        }
                        // The album and word updates go through one SaveChanges; if the flag
                        // already matched everywhere, no rows change and the failure message is
                        // returned.
                        return Json(db.SaveChanges() > 0 ? new jsonback(true, "设置成功") : new jsonback(false, "设置失败"));
                    }
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        public ActionResult AlbumAdd()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                // The class types and VIP users loaded here fill the selection lists of the add
                // form, which posts to AlbumAdd_Action.
                ViewBag.ClassList = db.web_classtype.OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();
                //增加用户类型选择
                ViewBag.vipUser = db.web_user.Where(m => m.IsVip == 1).OrderBy(m => m.Id).ToList();
                return View();
            }
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult AlbumAdd_Action(string fname,string fremark,string pimg,int classid,string personname,int? userid, string ftroduce,int sort,string imga)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // fname, personname and ftroduce must pass isString; fremark and the image
                    // paths are not checked.
                    if (!ValidataCommand.CreateInstance().isString(new[] {fname,personname,ftroduce}))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // New albums always start as top-level (BelongId 0), not shared (IsShare 0)
                    // and with CreatId 0, so they show up in AlbumList and can be shared later;
                    // userid may be null when no VIP user is picked.
                    db.web_album.Add(new web_album()
                    {
                        Name = fname, Remark = fremark, Image = pimg,
                        ClassId = classid, PersonName = personname, UserId = userid, Introduce = ftroduce,
                        Sort = sort, AddTime = DateTime.Now,ImageA = imga,BelongId = 0,IsShare = 0,CreatId = 0
                    });
                    return Json(db.SaveChanges() > 0 ? new jsonback(true, "添加成功") : new jsonback(false, "添加失败"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        public ActionResult AlbumEdit(int id)
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                // Unlike the list, this lookup does not filter on BelongId, so any album id can be
                // opened for editing.
                var db_album = db.web_album.FirstOrDefault(c => c.Id == id);
                if (db_album == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                ViewBag.ClassList = db.web_classtype.OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();
                //增加用户类型选择
                ViewBag.vipUser = db.web_user.Where(m => m.IsVip == 1).OrderBy(m => m.Id).ToList();
                // The same class and VIP user lists as AlbumAdd are loaded so the edit form can
                // preselect the stored values.
                return View(db_album);
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult AlbumEdit_Action(int id,string fname, string fremark,string pimg, int classid, string personname, int? userid, string ftroduce, int sort,string imga)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(new[] {fname, personname, ftroduce}))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // Only the form fields are overwritten; BelongId, IsShare, AddTime and CreatId
                    // keep their stored values.
                    var db_album = db.web_album.FirstOrDefault(m => m.Id == id);
                    if (db_album != null)
                    {
                        db_album.Name = fname;
                        db_album.Remark = fremark;
                        db_album.Image = pimg;
                        db_album.ClassId = classid;
                        db_album.PersonName = personname;
                        db_album.UserId = userid;
                        db_album.Introduce = ftroduce;
                        db_album.Sort = sort;
                        db_album.ImageA = imga;
                        // A save with unchanged values writes no rows and reports "修改失败" even
                        // though the record is intact.
                        return Json(db.SaveChanges() > 0 ? new jsonback(true, "修改成功") : new jsonback(false, "修改失败"));
                    }
                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion
    }
}
