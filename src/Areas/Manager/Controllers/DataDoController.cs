/*
 * Lists z_data_paperword records for the manager area, newest Id first, with an optional keyword
 * filter and pages of 20. The action checks the admin and their permission from the request and
 * puts both, plus the matching permission type, in ViewBag. It then filters, counts and pages the
 * query, and builds pager HTML from the raw URL.
 */
using Newtonsoft.Json;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Areas.Manager.Controllers
{
    public class DataDoController : Controller
    {
        public ActionResult UserInfo_PaperWord_List()
        {



            using (var db = new SPContext())
            {

                PubVar.AdminViewLogin(HttpContext.Request);
                //session是否存在，如果不存在则重新登录
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // If no permission type matches p_ptid, FirstOrDefault leaves this ViewBag entry
                // null.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pageSize = 20;//每页条数  
                int pageind = 1;//当前页码  
                try
                {
                    // A missing, non-numeric or non-positive page becomes 1; e.g. page=abc throws
                    // and is caught, and page=-3 is reset.
                    pageind = int.Parse(Request.QueryString["page"]);
                    if (pageind <= 0)
                    {
                        pageind = 1;
                    }
                }
                catch (Exception)
                {
                    pageind = 1;
                }

                var users = from m in db.z_data_paperword
                            
                            orderby m.Id descending
                            select m;

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // The cast lets the filtered query be stored back in users. OpenId and UnionId
                    // must match exactly; the other fields match on a substring.
                    users = (IOrderedQueryable<z_data_paperword>)users.Where(m => m.OpenId==keyword|| m.UnionId==keyword || m.Phone.Contains(keyword) || m.Phone.Contains(keyword) || m.ZhuanYe.Contains(keyword) || m.NianJi.Contains(keyword) || m.XueXiao.Contains(keyword));
                    ViewBag.keyword = keyword;
                }

                // The count covers the filtered query before paging, so the pager gets the full
                // total.
                int count = users.Count();
                IPagedList<z_data_paperword> list = users.ToPagedList(pageind, pageSize);
                //设置分页控件


                string url = Request.RawUrl;

                if (Request.QueryString["page"] == null)
                {

                    // A URL such as ?keyword=x gets &page=1, while a URL without a query string
                    // gets ?page=1.
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {

                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageind, pageSize, count, url);

                ViewBag.count = count;
                // ToList loads the current page before the context is disposed.
                ViewBag.list = list.ToList();


                return View();
            }

        } 

    }
}
