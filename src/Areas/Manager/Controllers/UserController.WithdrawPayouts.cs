/*
 * Lets administrators review user withdrawal requests and pay them out through WeChat Pay
 * enterprise transfers. WithdrawDoList builds a query over withdrawal records whose Flag is 0,
 * narrows it by optional user id, keyword and date range, then pages it for the view. ToUserMoney
 * shows the payment page for one record, and ToUserMoney_Action sends the transfer and sets Flag
 * to 1 once WeChat reports SUCCESS. After that the record no longer appears in the list and cannot
 * be paid again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using SharePint.Context;
using SharePint.Code.PublicCommand;
using PagedList;
using Senparc.Weixin.TenPay.V3;
using StringHelper = SharePint.Code.StringHelper;

namespace SharePint.Areas.Manager.Controllers {
    public partial class UserController : Controller {
        /// <summary>
        /// 用户提现列表
        /// </summary>
        public ActionResult WithdrawDoList() {
            using (SPContext hist = new SPContext()) {
                PubVar.AdminViewLogin(HttpContext.Request);

                //当前登录管理员
                admininfo admininfo = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, admininfo);

                ViewBag.adminmodel = admininfo;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);



                int pagesize = 10;
                int pageindex = 1;
                // A missing or non-numeric page makes int.Parse throw, and the catch falls back to
                // page 1, as does any value of zero or below; for example "?page=abc" and
                // "?page=-3" both show page 1.
                try
                {
                    pageindex = int.Parse(Request.QueryString["page"]);
                    if (pageindex <= 0)
                    {
                        pageindex = 1;
                    }
                }
                catch (Exception)
                {
                    pageindex = 1;
                }

                // Only records with Flag 0 are listed, largest DoBalance first; the query stays
                // deferred, so each filter below is added to the same database query.
                IQueryable<web_userwithdraw> iquserwidthdraw = hist.web_userwithdraw.Where(m => m.Flag == 0).OrderByDescending(m => m.DoBalance);

                ViewBag.userid = 0;

                // The user filter applies only to a positive integer; otherwise ViewBag.userid
                // keeps 0 and all users are shown.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    iquserwidthdraw = iquserwidthdraw.Where(m => m.UerId == userid);

                    ViewBag.userid = userid;
                }

                ViewBag.keyword = "";

                if (!string.IsNullOrEmpty(Request.Params["keyword"])) {
                    string keyword = Request.Params["keyword"];
                    List<int> userids=PubVar.GetUserIds(keyword);
                    // The keyword is resolved to user ids first, and the withdrawals are then
                    // filtered by those ids.
                    if (userids!=null && userids.Any()) {
                        iquserwidthdraw = iquserwidthdraw.Where(m => userids.Contains(m.UerId));
                    }
                   else {
                       // A keyword that matches no user gives an empty result instead of being
                       // ignored, so the page never shows unrelated records for a search.
                       iquserwidthdraw = iquserwidthdraw.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }

                ViewBag.stime = "";

                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>()) {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    iquserwidthdraw = iquserwidthdraw.Where(m => m.AddTime >= stime);

                    ViewBag.stime = Request.Params["stime"];
                }

                ViewBag.etime = "";

                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>()) {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // A date-only end time is moved to the last tick of that day, so a value
                    // parsed as 00:00 becomes 23:59:59.9999999 and the whole end day is included.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    iquserwidthdraw = iquserwidthdraw.Where(m => m.AddTime <= etime);

                    ViewBag.etime = Request.Params["etime"];
                }

                int count = 0;
                if (iquserwidthdraw != null) {
                    // The count covers every filtered row, not just the current page, and the
                    // pager uses it to work out the number of pages.
                    count = iquserwidthdraw.Count();
                }
                IPagedList<web_userwithdraw> userwidthdrawlist = iquserwidthdraw.ToPagedList(pageindex, pagesize);
                string linkstl = Request.RawUrl;
                // When the URL has no page parameter, page=1 is appended, joined with "&" if a
                // query string already exists and "?" if not. This gives the pager a link to work
                // from.
                if (Request.QueryString["page"] == null) {
                    if (linkstl.IndexOf("?", StringComparison.Ordinal) > 0) {
                        linkstl += "&page=1";
                    }
                    else {
                        linkstl += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, count, linkstl);

                ViewBag.count = count;
                ViewBag.list = userwidthdrawlist.ToList();

                return View();
            }
        }

        /// <summary>
        /// 打款
        /// </summary>
        public ActionResult ToUserMoney(int id) {
            using (SPContext hist = new SPContext()) {
                PubVar.AdminViewLogin(HttpContext.Request);

                // The page shows ArrivalBalance, which is the amount the transfer will actually
                // send. A missing id leads to the admin error page.
                web_userwithdraw userdowithdawmodel = hist.web_userwithdraw.FirstOrDefault(c => c.Id == id);
                if (userdowithdawmodel != null) {
                    web_user usermodel = PubVar.GetUser(userdowithdawmodel.UerId);
                    ViewBag.balance = userdowithdawmodel.ArrivalBalance;
                    ViewBag.id = id;
                    return View(usermodel);
                }
                return Redirect("/Manager/Admin/Error");
            }
        }

        /// <summary>
        /// 打款
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ToUserMoney_Action(int id) {
            using (SPContext hist = new SPContext()) {
                try {
                    // The login and permission check comes before any database work or payment
                    // call.
                    if (!PubVar.AdminActionLogin(HttpContext.Request)) {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    web_userwithdraw userdowithdawmodel = hist.web_userwithdraw.FirstOrDefault(m => m.Id == id);
                    // Records already marked with Flag 1 are refused, which keeps one withdrawal
                    // from being paid twice.
                    if (userdowithdawmodel != null && userdowithdawmodel.Flag != 1) {
                        web_user usermodel = PubVar.GetUser(userdowithdawmodel.UerId);
                        if (usermodel != null)
                        {
                            // The transfer uses the record's OrderNo as the trade number and
                            // ArrivalBalance as the amount, and pays the user's OpenId. "NO_CHECK"
                            // skips the real-name check, and Introduce is the description.
                            TenPayV3TransfersRequestData data = new TenPayV3TransfersRequestData(WxAppId, WxMchid, null, Senparc.Weixin.MP.Helpers.JSSDKHelper.GetNoncestr(), userdowithdawmodel.OrderNo, usermodel.OpenId, WxPayKey, "NO_CHECK", null, userdowithdawmodel.ArrivalBalance, userdowithdawmodel.Introduce, Code.StringHelper.GetIP2());                            
                            // The merchant certificate file is named in the system config and read
                            // from the site's Config folder.
                            string samplePath = Server.MapPath("~/Config/" + WebCache.CreateInstance().GetSysConfig().WxPayCert);
                            var result = TenPayV3.Transfers(null, data, samplePath, Wxsslcertpassword);
                            if (result.result_code == "SUCCESS")
                            {
                                // Flag changes only after a SUCCESS result_code; any other result
                                // leaves the record unchanged so it can be retried.
                                userdowithdawmodel.Flag = 1;
                                return Json(hist.SaveChanges() > 0 ? new jsonback(true, "打款记录处理成功") : new jsonback(false, "服务器繁忙，请稍后再试！"));
                            }
                            else
                            {
                                // WeChat's error code and description are returned to the admin as
                                // "【code】description".
                                return Json(new jsonback(false, string.Format("【{0}】{1}", result.err_code, result.err_code_des)));
                                 
                            }
                        }
                        return Json(new jsonback(false, "用户不存在"));
                    }
                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception ex)
                {
                    // Any exception, including a failed payment call, is written to the log under
                    // the enterprise payment label, and only a generic error goes back to the
                    // client.
                    FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【企业打款】：{0}", ex));                   
                    return Json(new jsonback(false, "系统错误"));                   
                }
                
            }
        }
    }
}
