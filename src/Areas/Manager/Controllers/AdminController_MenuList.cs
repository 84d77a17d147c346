/*
 * Builds the paged, filtered list of press_menu rows for the admin list view. It loads admin and
 * permission info into ViewBag and reads the page number and the optional pressid, flag and
 * keyword filters from the request. One ordered query is narrowed step by step, then counted and
 * cut to a page of ten, and the pager HTML is built from the current URL. Filter values are echoed
 * back through ViewBag so the view can keep them selected.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// 媒体前台菜单列表
        /// </summary>
        public ActionResult MenuList()
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                var admininfo = ToolCommand.CreateInstance().ValidataAdmin(Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, admininfo);
                ViewBag.adminmodel = admininfo;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pagesize = 10;
                int pageindex = 1;
                // A missing or non-numeric page value makes int.Parse throw, which lands on page
                // 1. Zero or negative values are also forced to 1, so ?page=-3 shows the first
                // page.
                try
                {
                    pageindex = int.Parse(Request.QueryString["page"]);
                    if (pageindex <= 0)
                    {
                        pageindex = 1;
                    }
                }
                catch
                {
                    pageindex = 1;
                }

                IQueryable<press_menu> pf = db.press_menu.OrderBy(m => m.Sort).ThenBy(m => m.Id);

                // 1000 works as the no-filter value. When pressid is absent, is not an int, or
                // equals 1000, no Where is added and the view gets 1000. The flag filter below
                // follows the same rule.
                ViewBag.pressid = 1000;
                if (!string.IsNullOrEmpty(Request.Params["pressid"]) && Request.Params["pressid"].Is<int>() &&
                    int.Parse(Request.Params["pressid"]) != 1000)
                {
                    int pressid = int.Parse(Request.Params["pressid"]);
                    pf = pf.Where(m => m.PressId == pressid);
                    ViewBag.pressid = pressid;
                }
                ViewBag.flag = 1000;
                if (!string.IsNullOrEmpty(Request.Params["flag"]) && Request.Params["flag"].Is<int>() &&
                    int.Parse(Request.Params["flag"]) != 1000)
                {
                    int flag = int.Parse(Request.Params["flag"]);
                    pf = pf.Where(m => m.Flag == flag);
                    ViewBag.flag = flag;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    pf = pf.Where(m => m.Name.Contains(keyword));
                    ViewBag.keyword = keyword;
                }

                // The count runs on the filtered query before paging, so the pager gets the total
                // number of matches and not the size of one page.
                var count = pf.Count();
                var list = pf.ToPagedList(pageindex, pagesize);//设置每页显示的记录
                string url = Request.RawUrl;//分页
                // The pager URL must carry a page parameter. For example, MenuList?flag=1 becomes
                // MenuList?flag=1&page=1, and a URL without a query string gets ?page=1.
                if (Request.QueryString["page"] == null && url.IndexOf("?", StringComparison.Ordinal) > 0)
                    url = url + "&page=1";
                else if (Request.QueryString["page"] == null)
                    url = url + "?page=1";
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, count, url);
                ViewBag.count = count;
                ViewBag.list = list.ToList();

                ViewBag.plist = db.press_user.OrderBy(m => m.Id).ToList();
                return View();
            }
        }

    }
}
