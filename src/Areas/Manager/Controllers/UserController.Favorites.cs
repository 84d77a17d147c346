/*
 * Builds the admin page that lists user collection records, newest first by AddTime, ten per page.
 * It checks the admin and their permission, then narrows one query with optional userid, type and
 * keyword filters taken from the request. It counts the filtered rows before paging and hands the
 * page, the total, the filter values and the navigation HTML to the view through ViewBag.
 */
using System;
using System.Linq;
using System.Web;
using SharePint.Code;
using SharePint.Context;
using PagedList;
using SharePint.Code.PublicCommand;
using Aspose.Words;
using ICSharpCode.SharpZipLib.Zip;
using System.Web.Mvc;
using System.Web.WebPages;
using Senparc.Weixin.MP.Entities;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class UserController : Controller
    {
        /// <summary>
        /// 收藏
        /// </summary>
        public ActionResult UserCollectList()
        {
            using (var db = new SPContext())
            {
                string token = PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                // Page size is fixed; the page index falls back to 1 when "page" is missing, not
                // an integer, or zero or negative.
                int intPageSize = 10;
                int intPageIndex = 1;
                try
                {
                    intPageIndex = int.Parse(Request.QueryString["page"]);
                    if (intPageIndex <= 0)
                    {
                        intPageIndex = 1;
                    }
                }
                catch
                {
                    intPageIndex = 1;
                }

                // The query stays deferred, so each Where below is added to it before any database
                // call.
                var resultlist = db.web_usercollection.OrderByDescending(m => m.AddTime) as IQueryable<web_usercollection>;

                ViewBag.userid = 0;
                // A userid filter applies only to a positive integer; "abc" or "0" leaves the list
                // unfiltered and ViewBag.userid at 0.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    resultlist = resultlist.Where(m => m.UerId == userid);
                    ViewBag.userid = userid;
                }

                // A type of 1000 means no type filter; it is also what the view gets when type is
                // absent or not an integer.
                ViewBag.type = 1000;
                if (!string.IsNullOrEmpty(Request.Params["type"]) && Request.Params["type"].Is<int>() && int.Parse(Request.Params["type"]) != 1000)
                {
                    int type = int.Parse(Request.Params["type"]);
                    resultlist = resultlist.Where(m => m.CollectionType == type);
                    ViewBag.type = type;
                }

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // The keyword does not match collection fields; it is turned into a set of
                    // user ids, and the list keeps only rows from those users.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        resultlist = resultlist.Where(m => userids.Contains(m.UerId));
                    }
                    else
                    {
                        // With no matching users the list is empty, so the total stays 0.
                        resultlist = resultlist.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }
                int totalItemCount = 0;
                if (resultlist != null)
                {
                    // The count runs on the filtered query before paging, so the pager sees the
                    // full total.
                    totalItemCount = resultlist.Count();
                }

                IPagedList<web_usercollection> list = resultlist.ToPagedList(intPageIndex, intPageSize);



                string path = Request.RawUrl;
                // With no page parameter, page=1 is added, using "&" if the URL already has a
                // query string, e.g. "/x?type=2" becomes "/x?type=2&page=1".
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
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(intPageIndex, intPageSize, totalItemCount, path);
                ViewBag.count = totalItemCount;
                ViewBag.list = list.ToList();
                return View();
            }
        }
    }
}
