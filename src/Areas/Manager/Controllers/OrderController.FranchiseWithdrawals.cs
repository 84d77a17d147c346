/*
 * Gives back-office admins a paged, filterable list of press_putmoney payout records, a page
 * showing one record with its user, and a POST action that pays the record's ArrivalBalance to
 * that user's PutOpenid through a TenPay V3 enterprise transfer. Each action opens and disposes
 * its own SPContext. Flag 1 marks a record as paid: the action sets it only after a SUCCESS result
 * and refuses records that already have it, while the list sorts and filters on the same field.
 */
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using PagedList;
using Senparc.Weixin.TenPay.V3;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class OrderController : Controller
    {

        /// <summary>
        ///     出金列表
        /// </summary>
        /// <returns></returns>
        public ActionResult PutWithdraw()
        {
            using (var sp = new SPContext())
            {
                // 检查登陆
                PubVar.AdminViewLogin(Request);
                // The admin and permission models go to the view, and the permission type is found
                // in the cached list by p_ptid; FirstOrDefault leaves it null when no type
                // matches.
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                var pageSize = 10; // 每页显示数量
                var page = 1; // 起始页码
                try
                {
                    // int.Parse throws on a missing or non-numeric page, which the catch turns
                    // into page 1; zero or negative values are also reset to 1.
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0)
                        page = 1;
                }
                catch (Exception)
                {
                    page = 1;
                }
                //将记录以一定的排序规则排序
                IQueryable<press_putmoney> search = sp.press_putmoney.OrderBy(m => m.Flag).ThenByDescending(m => m.Id);
                // 1000 means no Flag filter: the filter applies only when isrelation parses as an
                // int other than 1000, and the chosen value is echoed to the view.
                ViewBag.isrelation = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>() && int.Parse(Request.Params["isrelation"]) != 1000)
                {
                    var isrelation = int.Parse(Request.Params["isrelation"]);
                    search = search.Where(m => m.Flag == isrelation);
                    ViewBag.isrelation = isrelation;
                }
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    // Both date bounds are inclusive, and a bare date given as etime covers that
                    // whole day.
                    search = search.Where(m => m.AddTime >= stime);
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A date with no time part parses to midnight, so adding one day and
                    // subtracting one tick gives 23:59:59.9999999 of that same day.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    search = search.Where(m => m.AddTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }
                // The total is counted on the filtered query before paging because pageNav needs
                // it.
                var count = search.Count();
                //将IQUERY类型转化为IPagedList
                var list = search.ToPagedList(page, pageSize);
                var dz = Request.RawUrl;
                // When the URL has no page parameter, page=1 is appended with ? or & depending on
                // whether a query string exists, so pageNav always receives a URL that carries
                // one.
                if (Request.QueryString["page"] == null)
                {
                    if (dz.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        dz += "&page=1";
                    }
                    else
                    {
                        dz += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, count, dz);
                ViewBag.count = count;
                ViewBag.list = list.ToList();
                return View();
            }
        }
        /// <summary>
        /// 出金处理
        /// </summary>
        /// <returns></returns>
        public ActionResult PutWithdrawToMoney(int id)
        {
            using (SPContext sp = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                // A missing record or missing user both redirect to the admin error page;
                // otherwise the view gets the user as its model plus the record's ArrivalBalance
                // and id.
                var model = sp.press_putmoney.FirstOrDefault(c => c.Id == id);
                if (model != null)
                {

                    var pressuser = PubVar.GetPressUser(model.PressId);
                    if (pressuser != null)
                    {
                        ViewBag.balance = model.ArrivalBalance;
                        ViewBag.id = id;
                        return View(pressuser);
                    }
                    else
                    {
                        return Redirect("/Manager/Admin/Error");
                    }
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }
        /// <summary>
        /// 处理
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult PutWithdrawToMoney_Action(int id)
        {
            using (SPContext sp = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    var model = sp.press_putmoney.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        // Refusing Flag 1 records keeps a paid record from being transferred a
                        // second time.
                        if (model.Flag == 1)
                        {
                            return Json(new jsonback(false, "该打款记录已处理", null));
                        }
                        var pressuser = PubVar.GetPressUser(model.PressId);
                        if (pressuser != null)
                        {
                            //获得随机字符串
                            var nonceStr = Senparc.Weixin.MP.Helpers.JSSDKHelper.GetNoncestr();
                            // OrderNo serves as the transfer's trade number and Introduce as its
                            // description; NO_CHECK skips the payee name check, and the client IP
                            // comes from StringHelper.GetIP2.
                            var dataInfo = new TenPayV3TransfersRequestData(WxAppId, WxMchid, "",
                                nonceStr, model.OrderNo, pressuser.PutOpenid, WxPayKey, "NO_CHECK", "",
                                model.ArrivalBalance, model.Introduce, StringHelper.GetIP2(), null, null); //可以根据需要修改请求参数
                            var path = Server.MapPath("~/Config/apiclient_cert.p12");
                            // The transfer uses the merchant certificate file and
                            // Wxsslcertpassword, with 10000 as its timeout argument.
                            var result = Senparc.Weixin.TenPay.V3.TenPayV3.Transfers(null, dataInfo, path, Wxsslcertpassword, 10000);
                            // Only result_code SUCCESS marks the record paid; the reply reports
                            // success only if SaveChanges then writes at least one row.
                            if (result.result_code == "SUCCESS")
                            {
                                model.Flag = 1;
                                return Json(sp.SaveChanges() > 0
                                    ? new jsonback(true, "打款记录处理成功", null)
                                    : new jsonback(false, "服务器繁忙，请稍后再试！", null));
                            }
                            return Json(new jsonback(false, string.Format("【{0}】{1}",result.err_code,result.err_code_des), null));
                        }
                        return Json(new jsonback(false, "分号信息不存在", null));
                    }
                    return Json(new jsonback(false, "记录不存在", null));
                }
                catch (Exception ex)
                {
                    // Any exception, including one from the transfer call, is logged under
                    // ErrorType.其他 and answered with a generic system error.
                    FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【企业打款】：{0}", ex));
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
    }
}
