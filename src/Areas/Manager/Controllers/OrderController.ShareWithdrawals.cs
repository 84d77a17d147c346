/*
 * Admin pages for profit-share withdrawal requests: a filtered, paged list of withdrawal records,
 * a confirmation page for one record, and a POST action that pays the record out through a WeChat
 * Pay (TenPay V3) enterprise transfer. The list and the confirmation page only read records. The
 * POST action is the only step that changes one: it sets Flag to 1 once the transfer reports
 * SUCCESS. Each action opens and disposes its own SPContext, so no entity state is shared between
 * requests.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using PagedList;
using System.Data;
using Senparc.Weixin.TenPay;
using Senparc.Weixin.MP.Helpers;
using Senparc.Weixin.TenPay.V3;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class OrderController : System.Web.Mvc.Controller
    {
        #region 分润提现管理

        /// <summary>
        /// 分润提现管理
        /// </summary>
        /// <returns></returns>
        public ActionResult ShareWithdraw()
        {
            using (SPContext db = new SPContext())
            {
                //检查登录
                PubVar.AdminViewLogin(HttpContext.Request);

                //判断权限
                var admodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                // The permission record from this check is used below to look up the matching
                // permission type, and both are passed to the view.
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, admodel);

                ViewBag.adminmodel = admodel;
                ViewBag.permissionmodel = permissionmodel;
                // FirstOrDefault leaves permissiontypemodel null when the cached permission types
                // hold no entry with this p_ptid.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                #region 查询

                int pagesize = 10; //一個頁面顯示多少條信息
                int pageindex = 1; //第幾頁
                // A missing, non-numeric, zero or negative page value falls back to page 1, so
                // paging always starts from a valid index.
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

                // Sorting by Flag ascending puts records with lower flag values (unpaid ones,
                // since paid is 1) ahead of the rest, newest first within each flag.
                IQueryable<press_shareputmoney> list = db.press_shareputmoney.OrderBy(m => m.Flag).ThenByDescending(m => m.Id);
                // 1000 works as an "all statuses" value: it is the default, and a request that
                // sends 1000 skips the Flag filter.
                ViewBag.isrelation = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>() &&
                    int.Parse(Request.Params["isrelation"]) != 1000)
                {
                    var isrelation = int.Parse(Request.Params["isrelation"]);
                    list = list.Where(m => m.Flag == isrelation);
                    ViewBag.isrelation = isrelation;
                }
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    // A date-only etime covers that whole day.
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    list = list.Where(m => m.AddTime >= stime);
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // For example, an etime given without a time parses to midnight; adding a day
                    // and subtracting one tick moves it to 23:59:59.9999999 of the same day, so
                    // the <= test still matches records added late that day.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    list = list.Where(m => m.AddTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }

                #endregion

                // The total is counted on the filtered query, so the pager reflects only the
                // matching records.
                int totalrecord = list.Count(); //总记录数
                IPagedList<press_shareputmoney> model = list.ToPagedList(pageindex, pagesize);
                //填充分頁控件
                string ajaxpager = Request.RawUrl;
                // When the URL has no page parameter, "page=1" is appended with "&" or "?",
                // depending on whether a query string already exists, so the URL given to pageNav
                // always carries a page value.
                if (Request.QueryString["page"] == null)
                {
                    if (ajaxpager.IndexOf("?", StringComparison.Ordinal) > 0)
                        ajaxpager = ajaxpager + "&page=1";
                    else
                        ajaxpager = ajaxpager + "?page=1";
                }

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, totalrecord, ajaxpager);

                ViewBag.count = totalrecord;
                ViewBag.list = model.ToList();

                return View();
            }
        }


        /// <summary>
        /// 打款
        /// </summary>
        /// <returns></returns>
        public ActionResult ShareWithdrawToMoney(int id)
        {
            using (SPContext db = new SPContext())
            {
                //检查登录
                PubVar.AdminViewLogin(HttpContext.Request);
                // A missing record or a missing press user both redirect to the same error page
                // instead of rendering the view.
                var pmModel = db.press_shareputmoney.FirstOrDefault(c => c.Id == id);
                if (pmModel != null)
                {
                    var pressmodel = PubVar.GetPressUser(pmModel.PressId);
                    if (pressmodel != null)
                    {
                        // The amount shown is the record's ArrivalBalance, which is also the
                        // amount the POST action transfers.
                        ViewBag.balance = pmModel.ArrivalBalance;
                        ViewBag.id = id;
                        return View(pressmodel);
                    }
                    return Redirect("/Manager/Admin/Error");
                }
                return Redirect("/Manager/Admin/Error");
            }
        }

        /// <summary>
        /// 打款
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ShareWithdrawToMoney_Action(int id)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    // This action reports a failed login or permission check as a JSON message
                    // rather than redirecting, because it is called by script.
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var pmModel = db.press_shareputmoney.FirstOrDefault(m => m.Id == id);
                    if (pmModel != null)
                    {
                        // A Flag of 1 marks a paid record; rejecting it here prevents the same
                        // withdrawal from being paid twice.
                        if (pmModel.Flag == 1)
                        {
                            return Json(new jsonback(false, "该记录已打款"));
                        }
                        var pressmodel = PubVar.GetPressUser(pmModel.PressId);
                        if (pressmodel != null)
                        {
                            // The record's OrderNo is the trade number for the transfer, PutOpenid
                            // is the payee, "NO_CHECK" skips the real-name check, ArrivalBalance
                            // is the amount, Introduce is the description, and the caller's IP is
                            // sent as the client IP.
                            var requestNew = new TenPayV3TransfersRequestData(WxAppId, WxMchid, "",
                                                                              JSSDKHelper
                                                                                  .GetNoncestr(),
                                                                              pmModel.OrderNo,
                                                                              pressmodel.PutOpenid, WxPayKey,
                                                                              "NO_CHECK", "", pmModel.ArrivalBalance,
                                                                              pmModel.Introduce,
                                                                              StringHelper.GetIP2());

                            // The transfer call needs the merchant's .p12 client certificate from
                            // the site's Config folder, opened with Wxsslcertpassword.
                            string xmlCertificatePath = Server.MapPath("~/Config/apiclient_cert.p12");

                            var resultNew = TenPayV3.Transfers(null, requestNew, xmlCertificatePath, Wxsslcertpassword);
                            //更改订单状态
                            if (resultNew.result_code == "SUCCESS")
                            {
                                // The record is marked paid only after the transfer reports
                                // SUCCESS; SaveChanges returning zero gives a "server busy" reply.
                                pmModel.Flag = 1;
                                return Json(db.SaveChanges() > 0 ? new jsonback(true, "打款记录处理成功") : new jsonback(false, "服务器繁忙，请稍后再试！"));
                            }
                            else
                            {
                                // A failed transfer returns WeChat Pay's error code in brackets,
                                // followed by its description, and the record's Flag stays
                                // unchanged.
                                return Json(new jsonback(false,
                                    string.Format("【{0}】{1}", resultNew.err_code,
                                                  resultNew.err_code_des)));
                            }
                        }
                        return Json(new jsonback(false, "分号信息不存在"));
                    }
                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception ex)
                {
                    // Any exception, including one thrown by the transfer call, is written to the
                    // log with its full text, while the client only receives a generic error
                    // message.
                    FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【企业打款】：{0}", ex));
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        #endregion
    }
}
