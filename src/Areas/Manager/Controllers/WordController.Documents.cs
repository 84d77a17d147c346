/*
 * Lets admins work with word records: a filtered and paged list page, a bulk delete, a share-flag
 * setter and an add form. Each action opens its own SPContext and disposes it when the action
 * ends. The list action builds one query from request parameters, counts it, takes one page of it,
 * and passes the rows and the page-navigation HTML through ViewBag. The JSON actions check admin
 * login first and answer with a jsonback that holds a success flag and a message.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using PagedList;
using SharePint.Context;
using SharePint.Code;
using SharePint.Code.PublicCommand;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class WordController : Controller
    {
        public ActionResult WordList()
        {
            using (SPContext ent = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);

                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pageSize = 10;
                int pageIndex = 1;
                // A missing or non-numeric page value makes int.Parse throw, and the catch sets
                // page 1. Zero or a negative value is also raised to 1, so page=-3 and page=abc
                // both show page 1.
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

                // The base query keeps only rows with a non-negative BelongId, so the flag filter
                // below can select any state.
                IQueryable<web_word> list = ent.web_word.Where(m => m.BelongId >= 0).OrderByDescending(m => m.Id);

                // 1000 means no filter here, and it is sent back to the view so the selector shows
                // that state. With flag absent or 1000 the query is left as it is; flag=2 adds
                // Flag == 2. A value that is not an integer fails Is<int> and is ignored.
                ViewBag.flag = 1000;
                if (!string.IsNullOrEmpty(Request.Params["flag"]) && Request.Params["flag"].Is<int>() && int.Parse(Request.Params["flag"]) != 1000)
                {
                    int flag = int.Parse(Request.Params["flag"]);
                    list = list.Where(m => m.Flag == flag);
                    ViewBag.flag = flag;
                }

                // Diff and Rarity are compared as strings, so no integer check is made and only
                // the text "1000" is skipped. ViewBag.diff then holds either the integer 1000 or
                // the raw string.
                ViewBag.diff = 1000;
                if (!string.IsNullOrEmpty(Request.Params["diff"]) && Request.Params["diff"] != "1000")
                {
                    string diff = Request.Params["diff"];
                    list = list.Where(m => m.Diff == diff);
                    ViewBag.diff = Request.Params["diff"];
                }

                ViewBag.rarity = 1000;
                if (!string.IsNullOrEmpty(Request.Params["rarity"]) && Request.Params["rarity"] != "1000")
                {
                    string rarity = Request.Params["rarity"];
                    list = list.Where(m => m.Rarity == rarity);
                    ViewBag.rarity = Request.Params["rarity"];
                }

                ViewBag.isshare = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isshare"]) && Request.Params["isshare"].Is<int>() && int.Parse(Request.Params["isshare"]) != 1000)
                {
                    int isshare = int.Parse(Request.Params["isshare"]);
                    list = list.Where(m => m.IsShare == isshare);
                    ViewBag.isshare = isshare;
                }

                ViewBag.keyword = "";
                // Each Where narrows the same query, so all given filters must match together. The
                // keyword is a substring match on Name, Remark or Tag.
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    list = list.Where(m => m.Name.Contains(keyword) || m.Remark.Contains(keyword) || m.Tag.Contains(keyword));
                    ViewBag.keyword = keyword;
                }

                // The count runs on the filtered query before paging, so page navigation gets the
                // total number of matching rows.
                int count = list.Count();
                IPagedList<web_word> pagedList = list.ToPagedList(pageIndex, pageSize);
                string url = Request.RawUrl;
                // A page parameter is added when the URL has none. The separator depends on
                // whether a query string exists: /x?flag=2 becomes /x?flag=2&page=1, and /x
                // becomes /x?page=1.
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

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, count, url);
                ViewBag.count = count;
                ViewBag.list = pagedList.ToList();
                // Only class and style types with BelongId 0 are loaded, ordered by Sort, for the
                // view's lookups.
                ViewBag.classtypes = ent.web_classtype.Where(m => m.BelongId == 0).OrderBy(m => m.Sort).ToList();
                ViewBag.styletypes = ent.web_styletype.Where(m => m.BelongId == 0).OrderBy(m => m.Sort).ToList();
                return View();
            }
        }

        public JsonResult WordDel()
        {
            using (SPContext ent = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }

                    string ids = Request.Params["ids"];
                    int[] idList = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (idList.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误", null));
                    }

                    // Ids with no matching row are skipped. All removals are committed together by
                    // the single SaveChanges below.
                    foreach (int cuid in idList)
                    {
                        web_word model = ent.web_word.FirstOrDefault(c => c.Id == cuid);
                        if (model != null)
                        {
                            ent.web_word.Remove(model);
                        }
                    }

                    // SaveChanges returns the number of affected rows. If none of the ids exist,
                    // nothing is removed and the failure response is returned.
                    if (ent.SaveChanges() > 0)
                    {
                        return Json(new jsonback(true, "删除成功", null));
                    }
                    return Json(new jsonback(false, "删除失败", null));
                }
                catch (Exception)
                {
                    // Any exception, including one from SaveChanges, becomes a generic error
                    // response.
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }

        public JsonResult WordShare(int id, int flag)
        {
            using (SPContext ent = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }

                    // Only rows with BelongId 0 can be changed. Any other id gets the id-error
                    // response.
                    web_word model = ent.web_word.FirstOrDefault(c => c.Id == id && c.BelongId == 0);
                    if (model != null)
                    {
                        model.IsShare = flag;
                        // If IsShare already equals flag, change tracking sees no change and
                        // SaveChanges returns 0. The action then reports failure even though the
                        // value is already set.
                        if (ent.SaveChanges() > 0)
                        {
                            return Json(new jsonback(true, "设置成功（提示：审核通过后共享生效）", null));
                        }
                        return Json(new jsonback(false, "设置失败", null));
                    }
                    return Json(new jsonback(false, "编号错误", null));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }

        /// <summary>
        /// Only the view login check runs before the empty form is rendered. No data is loaded.
        /// </summary>
        public ActionResult WordAdd()
        {
            PubVar.AdminViewLogin(HttpContext.Request);
            return View();
        }
    }
}
