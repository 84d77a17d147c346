/*
 * Each of these admin actions first checks the admin login, loads the admin and permission records
 * and puts them in ViewBag with the matching cached permission type. It then queries a fresh
 * SPContext and gives the view a materialized list. BackWordList and FileList show ten rows a
 * page: they read the page number from the query string, count the rows and build a pager fragment
 * from the raw URL. BackWordList also narrows words with Flag 2 by an optional keyword, while
 * TypeList returns its rows unpaged.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
namespace SharePint.Areas.Manager.Controllers
{
    public partial class WordController : Controller
    {
        /// <summary>
        /// Lists words with UserId above 0 and Flag equal to 2, newest Id first, optionally
        /// filtered by a keyword.
        /// </summary>
        public ActionResult BackWordList()
        {
            using (SPContext sp = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);

                // ValidataRoot takes the admin model, so ValidataAdmin must run first.
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // If no cached permission type has pt_id equal to p_ptid, the view gets null here.
                ViewBag.permissiontypemodel =
                   WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                //权限

                int PageSize = 10;
                int CurrentPageIndex = 1;
                // A missing "page" makes int.Parse throw and so does text such as "abc"; both fall
                // back to page 1, as does a value like -3 or 0.
                try
                {
                    CurrentPageIndex = int.Parse(Request.QueryString["page"]);
                    if (CurrentPageIndex <= 0)
                    {
                        CurrentPageIndex = 1;
                    }
                }
                catch
                {
                    CurrentPageIndex = 1;
                }

                // Nothing runs yet; the keyword filter, the count and the paging all build on this
                // query.
                var list = sp.web_word.Where(m => m.UserId > 0 && m.Flag == 2).OrderByDescending(m => m.Id);
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];

                    // Keyword matches are substring matches on Name, Remark or Tag, and the cast
                    // lets the filtered query go back into the ordered variable.
                    list = (IOrderedQueryable<web_word>)
                        list.Where(
                            m => m.Name.Contains(keyword) || m.Remark.Contains(keyword) || m.Tag.Contains(keyword));
                    ViewBag.keyword = keyword;
                }

                // The count covers the filtered set, not just the current page, and feeds the
                // pager.
                var count = list.Count();
                var pagedlist = list.ToPagedList(CurrentPageIndex, PageSize);
                var url = Request.RawUrl;
                // Without a page parameter the pager gets an explicit page=1 added:
                // "/Word/BackWordList" becomes "/Word/BackWordList?page=1", while "...?keyword=a"
                // becomes "...?keyword=a&page=1".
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

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance()
                .pageNav(CurrentPageIndex, PageSize, count, url);
                ViewBag.count = count;
                // ToList runs the page query while the context is still open, since it is disposed
                // when the using block ends.
                ViewBag.list = pagedlist.ToList();
                return View();
            }
        }
        /// <summary>
        /// Lists all files, newest Id first, with the same paging and pager as BackWordList but no
        /// filter.
        /// </summary>
        public ActionResult FileList()
        {
            using (SPContext sp = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);

                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                   WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                //权限

                int PageSize = 10;
                int CurrentPageIndex = 1;
                try
                {
                    CurrentPageIndex = int.Parse(Request.QueryString["page"]);
                    if (CurrentPageIndex <= 0)
                    {
                        CurrentPageIndex = 1;
                    }
                }
                catch
                {
                    CurrentPageIndex = 1;
                }

                var list = sp.web_file.OrderByDescending(m => m.Id);
                var count = list.Count();
                var pagedlist = list.ToPagedList(CurrentPageIndex, PageSize);
                var url = Request.RawUrl;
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

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance()
                .pageNav(CurrentPageIndex, PageSize, count, url);
                ViewBag.count = count;
                ViewBag.list = pagedlist.ToList();
                return View();
            }
        }
        /// <summary>
        /// Returns every class type with BelongId 0, ordered by Sort, with Id breaking ties, with
        /// no paging.
        /// </summary>
        public ActionResult TypeList()
        {
            using (SPContext sp = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);

                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                   WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                //权限


                ViewBag.list = sp.web_classtype.Where(m => m.BelongId == 0).OrderBy(m => m.Sort).ThenBy(m => m.Id)
                    .ToList();
                return View();
            }
        }
    }
}
