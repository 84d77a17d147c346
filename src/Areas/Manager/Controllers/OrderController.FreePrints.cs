/*
 * Builds the manager page that lists free-print records, newest first by Id. It puts the admin and
 * permission lookups in ViewBag, then reads the page number and narrows the query by optional
 * start and end times. It counts the matches, takes one page of ten and builds the pager from the
 * current URL. The query stays deferred until Count and ToPagedList run it, so the filters must be
 * added before those calls.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using PagedList;
using SharePint.Context;
using SharePint.Code.PublicCommand;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class OrderController : Controller
    {
        //
        // GET: /Manager/Order/

        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");
        /// <summary>
        /// These static readonly values are read from configuration once, when the class is first
        /// initialized; WxPayKey is an instance field and is read again for every new controller.
        /// </summary>
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");

        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");
        /// <summary>
        /// 微信支付通知地址
        /// </summary>
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");
        public static readonly string Wxsslcertpath = ConfigHelper.GetConfigString("wxSSLCERT_PATH");  //证书路径
        public static readonly string Wxsslcertpassword = ConfigHelper.GetConfigString("wxSSLCERT_PASSWORD");  //证书密码

        //对账信息
        public ActionResult UserFreePrintList()
        {
            using (SPContext db = new SPContext())
            {
                //权限判断
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Takes the first permission type whose pt_id matches the role's p_ptid, or null
                // when none matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().Where(c => c.pt_id == permissionmodel.p_ptid).FirstOrDefault();
                //页面变量初始化
                int psize = 10;//分页数量
                int page_index = 1; //当前页索引
                try
                {
                    // A missing or non-numeric page makes int.Parse throw, and the catch resets it
                    // to 1. Zero or negative values are also clamped to 1, so page=-3 gives 1.
                    page_index = int.Parse(Request.QueryString["page"]);
                    if (page_index <= 0)
                    {
                        page_index = 1;
                    }
                }
                catch
                {
                    page_index = 1;
                }

                IQueryable<web_word_freeprint> m = from c in db.web_word_freeprint orderby c.Id descending select c;
                ViewBag.stime = "";
                //开始时间
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    // The value is parsed only after Is<DateTime> accepts it, so a malformed date
                    // drops the filter instead of failing. ViewBag keeps the raw text to refill
                    // the form.
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    m = m.Where(c => c.PrintTime >= stime);
                    ViewBag.stime = Request.Params["stime"];
                }

                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // The comparison is inclusive, and an end date given without a time covers
                    // that whole day.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    m = m.Where(c => c.PrintTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }

                int totalcount = 0;
                if (m != null)
                {
                    // Count runs as a separate query over the filtered set. Its result feeds both
                    // the pager and ViewBag.count.
                    totalcount = m.Count();
                }

                // Paging follows the Id-descending order set above, so page 2 holds the 11th to
                // 20th newest matching rows.
                var m1 = m.ToPagedList(page_index, psize);

                //生成分页控件
                //获取当前请求地址，没有携带分页参数自动加page=1 
                string rawurl = HttpContext.Request.RawUrl;
                if (HttpContext.Request.QueryString["page"] == null)
                {
                    // IndexOf > 0 finds a '?' after the first character. A URL with a query string
                    // gets "&page=1" and a bare path gets "?page=1", so pageNav always receives a
                    // URL with a page parameter.
                    if (rawurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        rawurl += "&page=1";
                    }
                    else
                    {
                        rawurl += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page_index, psize, totalcount, rawurl);
                ViewBag.count = totalcount;
                // Only the rows of the current page are loaded into memory for the view.
                ViewBag.list = m1.ToList();//当前页主体数据
                return View();
            }
        }

    }
}
