/*
 * Builds the admin page that lists recharge orders, meaning web_userwxorder rows with OrderType 1,
 * newest Id first. It checks the admin login, loads the admin, permission and permission-type
 * records into ViewBag, then narrows one deferred query by the optional request values userid,
 * isrelation, keyword, stime and etime, echoing each back to the view. It then counts the matches,
 * takes one page of ten rows and renders pager HTML from a URL that is made to carry a page
 * parameter.
 */
using Newtonsoft.Json;
using PagedList;
using Senparc.Weixin.MP.Entities;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class OrderController : Controller
    {

        /// <summary>
        /// 获取充值记录
        /// </summary>
        /// <returns></returns>
        public ActionResult UserRechargeList()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(this.HttpContext.Request);//判断是否登陆
                //获取当前个人信息
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(this.HttpContext.Request);
                //获取当前权限信息
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(this.HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                //获取当前权限类型信息
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().Where(c => c.pt_id == permissionmodel.p_ptid).FirstOrDefault();
                int pagesize = 10;
                int pageindex = 1;
                try
                {
                    // A missing or non-numeric page value makes int.Parse throw, and the catch
                    // falls back to page 1; zero or negative values also become 1.
                    pageindex = int.Parse(Request.QueryString["page"]);
                    if (pageindex <= 0)
                        pageindex = 1;
                }
                catch
                {
                    pageindex = 1;
                }
                int total = 0;
                // The query stays deferred, so each filter below only adds a Where clause before
                // the single Count and the page fetch run against the database.
                IQueryable<web_userwxorder> dal = from m in db.web_userwxorder where m.OrderType==1 orderby m.Id descending select m;//充值记录

                ViewBag.userid = 0;
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    dal = dal.Where(m => m.UerId == userid);
                    ViewBag.userid = userid;
                }
                // 1000 means "no filter" for isrelation; any other integer keeps only rows whose
                // OrderFlag equals it, so isrelation=0 keeps OrderFlag 0 rows.
                ViewBag.isrelation = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>() && (int.Parse(Request.Params["isrelation"]) != 1000))
                {
                    int isrelation = int.Parse(Request.Params["isrelation"]);
                    dal = dal.Where(m => m.OrderFlag == isrelation);
                    ViewBag.isrelation = isrelation;
                }

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // The keyword is turned into matching user ids, and orders are filtered by
                    // those ids rather than by text on the order itself.
                    List<int> userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        dal = dal.Where(m => userids.Contains(m.UerId));
                    }
                    else
                    {
                        // When the keyword matches no user, the list comes back empty instead of
                        // ignoring the keyword.
                        dal = dal.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    dal = dal.Where(m => m.AddTime >= stime);
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // Midnight plus one day minus one tick gives 23:59:59.9999999 of the same day.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    // The end time is inclusive, and a date with no time part covers the whole day.
                    dal = dal.Where(m => m.AddTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }
                if (dal != null)
                {
                    // The total is counted on the fully filtered query, so the pager and count
                    // reflect the active filters.
                    total = dal.Count();
                }
                // With pagesize 10, page 3 skips 20 rows and shows rows 21 to 30 of the ordered
                // result.
                IPagedList<web_userwxorder> pagelist = dal.ToPagedList(pageindex, pagesize);
                string url = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    // A "?" is searched for after the first character to choose between adding
                    // "&page=1" and "?page=1", so the pager URL always holds a page parameter.
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url = url + "&page=1";
                    }
                    else
                    {
                        url = url + "?page=1";
                    }
                }
                //生成分页样式
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, total, url);
                ViewBag.count = total;
                ViewBag.list = pagelist.ToList();
                return View();
            }
        }
    }



}
