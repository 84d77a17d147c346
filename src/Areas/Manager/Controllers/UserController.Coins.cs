/*
 * Shows a paged list of web_user_downVouchers records, newest first, for the manager area. Admin
 * checks run first, then query-string or form parameters narrow the query: a user id, a change
 * type, a user keyword, and a start and end time. The page, the total count, the pager HTML and
 * the filter values are passed to the view through ViewBag, so the form can show what was entered.
 * The static payment and config fields are read from config once and are not used by this action.
 */
using System;
using System.Linq;
using PagedList;
using SharePint;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using Senparc.Weixin.MP.AdvancedAPIs;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class UserController : Controller
    {
        /// <summary>
        /// 微信支付密钥
        /// </summary>
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");


        #region 公用信息数据
        /// <summary>
        /// 域名
        /// </summary>
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");

        /// <summary>
        /// 微信APPid
        /// </summary>
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");

        /// <summary>
        /// 微信秘密
        /// </summary>
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");
        #endregion

        #region 微信支付信息
        /// <summary>
        /// 微信商户ID
        /// </summary>
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");

        /// <summary>
        /// 微信支付秘钥
        /// </summary>
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");

        /// <summary>
        /// 微信支付成功处理的URL
        /// </summary>
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");

        /// <summary>
        /// 微信支付证书
        /// <para>路径是项目所在电脑的硬盘上的真实路径，不是网站路径</para>
        /// </summary>
        public static readonly string Wxsslcertpath = ConfigHelper.GetConfigString("wxSSLCERT_PATH");
        /// <summary>
        /// 微信支付证书
        /// <para>证书的密钥</para>
        /// </summary>
        public static readonly string Wxsslcertpassword = ConfigHelper.GetConfigString("wxSSLCERT_PASSWORD");
        #endregion

        /// <summary>
        /// 用户金币明细
        /// </summary>
        /// <returns></returns>
        public ActionResult UserDownVouchers()
        {
            // The context is disposed when the action returns, before the view renders, so the
            // page rows are loaded with ToList before this block ends.
            using (SPContext context = new SPContext())
            {
                // The admin checks run before any records are read. FirstOrDefault leaves the
                // permission type null when no cached type matches p_ptid.
                PubVar.AdminViewLogin(Request);
                ViewBag.adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, ViewBag.adminmodel);
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                // The page size is fixed at 10 rows.
                int pagesize = 10;
                int pageindex = 1;

                try
                {

                    // int.Parse throws on a missing or non-numeric value, and the catch turns that
                    // into page 1. For example, page=abc and page=-3 both show page 1.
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

                // Each filter below adds a Where to this query, and nothing runs against the
                // database until Count is called.
                IQueryable<web_user_downVouchers> list = context.web_user_downVouchers.OrderByDescending(m => m.time);

                ViewBag.userid = 0;
                // Only positive integers filter by user. A ViewBag.userid of 0 tells the view that
                // no user filter is set.
                if (!String.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    list = list.Where(m => m.userId == userid);
                    ViewBag.userid = userid;
                }

                ViewBag.type = 1000;
                // A type of 1000 means all types, so only other integers filter on change. For
                // example, type=5 keeps only rows whose change is 5.
                if (!String.IsNullOrEmpty(Request.Params["type"]) && Request.Params["type"].Is<int>() && int.Parse(Request.Params["type"]) != 1000)
                {
                    int type = int.Parse(Request.Params["type"]);
                    list = list.Where(m => m.change == type);
                    ViewBag.type = type;
                }

                ViewBag.keyword = "";
                if (!String.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];

                    // The keyword is turned into a set of user ids, and a row matches when its
                    // userId is in that set.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        list = list.Where(m => userids.Contains(m.userId));
                    }
                    else
                    {
                        // A keyword that matches no user leaves an empty query.
                        list = list.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }



                ViewBag.stime = "";
                if (!String.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {

                    // The start bound is inclusive. The raw string, not the parsed time, is sent
                    // back to the view.
                    DateTime time = DateTime.Parse(Request.Params["stime"]);
                    list = list.Where(m => m.time >= time);
                    ViewBag.stime = Request.Params["stime"];
                }

                ViewBag.etime = "";
                if (!String.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    // This bound is also inclusive, and a date-only value covers that whole day.
                    DateTime time = DateTime.Parse(Request.Params["etime"]);
                    // A midnight value becomes the last tick of that same day, so every record
                    // from that day is included.
                    if (time.TimeOfDay == TimeSpan.Zero) time = time.AddDays(1).AddTicks(-1);
                    list = list.Where(m => m.time <= time);
                    ViewBag.etime = Request.Params["etime"];
                }


                int count = 0;
                if (list != null)
                {
                    // The total is counted over all filtered rows in its own query, before paging.
                    count = list.Count();
                }
                // ToPagedList skips (pageindex - 1) × 10 rows. Page 3 gives rows 21 to 30, and a
                // page past the end gives an empty list.
                var pagelist = list.ToPagedList(pageindex, pagesize);

                string myRawUrl = Request.RawUrl;
                // With no page parameter, page=1 is added so the pager has one in the URL. For
                // example, ?userid=5 becomes ?userid=5&page=1.
                if (Request.QueryString["page"] == null)
                {
                    if (myRawUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                        myRawUrl = myRawUrl + @"&page=1";
                    else
                        myRawUrl = myRawUrl + @"?page=1";
                }

                // The pager HTML is built from the current page, the page size, the total count
                // and the URL.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, count, myRawUrl);
                ViewBag.count = count;
                ViewBag.list = pagelist.ToList();

                return View();
            }
        }
    }
}
