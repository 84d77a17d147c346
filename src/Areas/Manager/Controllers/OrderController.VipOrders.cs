/*
 * Lists paid VIP purchase orders for the admin area, ten per page, newest first. It reads the
 * logged-in admin and their permission, then builds one query from records with payState 1 and
 * narrows it by optional status and pay-time bounds from the request. Each filter value is written
 * back to ViewBag so the view can refill its form. The total count, the page-navigation HTML built
 * from the current URL and the current page's rows all go to ViewBag, and the query runs inside
 * the using block before the context is disposed.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using PagedList;
using App.Utils;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using Senparc.Weixin.MP.AdvancedAPIs;
using System.Dynamic;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class OrderController : Controller
    {

        #region 会员购买订单
        public ActionResult UserVipList()
        {
     
            using (var db = new SPContext())
            {

                Code.PubVar.AdminViewLogin(Request);
                admininfo adminmodel = Code.ToolCommand.CreateInstance().ValidataAdmin(this.Request);//用户登录
                permissioninfo permissionmodel = Code.ToolCommand.CreateInstance().ValidataRoot(this.Request, adminmodel);//资源
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = Code.WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                int pageSize = 10;
                int page = 1;
                // A missing or non-numeric page falls back to 1, and so does zero or a negative
                // value, so the paging always starts from a valid page.
                try { page = int.Parse(Request.QueryString["page"]); if (page <= 0) { page = 1; } } catch { page = 1; }
                IQueryable<web_user_buyvip> list = db.web_user_buyvip.Where(m => m.payState == 1).OrderByDescending(m=>m.id);
                //开始绑定
                ViewBag.isrelation = 1000;
                // The value 1000 means no status filter and is also the default echoed to the
                // view.
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>() && int.Parse(Request.Params["isrelation"]) != 1000)
                {
                    int isrelation = int.Parse(Request.Params["isrelation"]);
                    list = list.Where(m =>m.payState == isrelation);
                    ViewBag.isrelation = isrelation;
                }
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    list = list.Where(m => m.payTime >= stime);
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // Adding one day and then taking off one tick turns a midnight value into
                    // 23:59:59.9999999 of that same day.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    // A date with no time part covers the whole end day.
                    list = list.Where(m =>  m.payTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }


                // The total is counted separately so that pageNav gets the full number of rows,
                // not just one page.
                int count = 0;
                if (list != null)
                    count = list.Count();
                IPagedList<web_user_buyvip> listpag = list.ToPagedList(page, pageSize);
         
                string fs = Request.RawUrl;
                // Appending page=1 when it is missing means the URL given to pageNav always
                // carries a page parameter.
                if (Request.QueryString["page"] == null)
                {
                    if (fs.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        fs += "&page=1";
                    }
                    else
                    {
                        fs += "?page=1";
                    }

                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, count, fs);
                ViewBag.count = count;

                ViewBag.list = listpag.ToList();
             

                return View();
            }
    
        }

        #endregion

    }

}
