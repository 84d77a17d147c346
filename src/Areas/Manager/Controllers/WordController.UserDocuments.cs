/*
 * Two admin list pages for web_word records with a positive UserId: one shows records with Flag 0
 * and the other Flag 1. Each action checks the admin login and permissions, reads a page number
 * and an optional keyword from the request, and narrows the query. It then counts the matches,
 * fetches one page of 10 rows and builds pager HTML from the current URL, passing everything to
 * the view through ViewBag.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using LiYinPrint;
using PagedList;
using SharePint.Code;
using SharePint.Context;
using SharePint.Code.PublicCommand;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class WordController : Controller
    {
        public ActionResult WaitWordList()
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);

                //权限判断
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // The permission type is matched on the permission record's p_ptid; FirstOrDefault
                // leaves null when no cached type matches.
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance()
                        .Getpermissiontype()
                        .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pageSize = 10; //分页大小
                int pageNum = 1;
                try
                {
                    // A missing page parameter (null) or a non-number such as "abc" makes
                    // int.Parse throw, which the catch turns into page 1. A parsed value of 0 or
                    // -3 is also reset to 1.
                    pageNum = int.Parse(Request.QueryString["page"]);
                    if (pageNum <= 0) pageNum = 1;
                }
                catch
                {
                    pageNum = 1;
                }
                IQueryable<web_word> query = from m in db.web_word
                            where m.UserId > 0 && m.Flag == 0
                    orderby m.Id descending
                    select m;
                // Set to an empty string first so the view always gets a string, even when no
                // keyword was sent.
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    // This adds to the same IQueryable, so the filter applies to both the count
                    // and the page below. A row matches if any one of the three fields contains
                    // the keyword.
                    query = query.Where(m => m.Name.Contains(keyword) ||
                                             m.Remark.Contains(keyword) ||
                                             m.Tag.Contains(keyword) );

                    ViewBag.keyword = keyword;
                }

                // Both Count and ToPagedList run against db, so they must happen before the using
                // block disposes the context. With page 3, ToPagedList skips 20 rows and takes 10.
                var totalCount = query.Count();
                var pageList = query.ToPagedList(pageNum, pageSize);


                var url = Request.RawUrl; //获取url信息，重新组合包括分页的url信息

                //转化页数为空或者单页的时候
                if (Request.QueryString["page"] == null)
                {
                    // This picks the right separator. For example, "/Manager/Word/WaitWordList"
                    // becomes "...?page=1", and "...?keyword=a" becomes "...?keyword=a&page=1".
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                // pageNav gets the same URL used for the current request, so paging keeps the
                // keyword in its links.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageNum, pageSize, totalCount,
                    url);
                ViewBag.count = totalCount;
                // The page is copied to a plain list while still inside the using block.
                ViewBag.list = pageList.ToList();
            }
            return View();
        }




        public ActionResult PassWordList()
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);

                //权限判断
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance()
                        .Getpermissiontype()
                        .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);


                int pageSize = 10; //分页大小
                int pageNum = 1;
                try
                {
                    pageNum = int.Parse(Request.QueryString["page"]);
                    if (pageNum <= 0) pageNum = 1;
                }
                catch
                {
                    pageNum = 1;
                }
                // Same flow as WaitWordList; only the Flag value differs, 1 here instead of 0.
                IQueryable<web_word> query = from m in db.web_word
                            where m.UserId > 0 && m.Flag == 1
                    orderby m.Id descending
                    select m;
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    query = query.Where(m => m.Name.Contains(keyword) ||
                                             m.Remark.Contains(keyword) ||
                                             m.Tag.Contains(keyword));

                    ViewBag.keyword = keyword;
                }

                var totalCount = query.Count();
                var pageList = query.ToPagedList(pageNum, pageSize);


                var url = Request.RawUrl; //获取url信息，重新组合包括分页的url信息

                //转化页数为空或者单页的时候
                if (Request.QueryString["page"] == null)
                {
                    // Without a page parameter the URL gains page=1, using '&' or '?' depending on
                    // whether a query string is already present.
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageNum, pageSize, totalCount,
                    url);
                ViewBag.count = totalCount;
                ViewBag.list = pageList.ToList();
            }
            return View();
        }
    }
}
