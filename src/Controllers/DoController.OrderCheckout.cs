/*
 * Runs the checkout stage of a print order for the signed-in WeChat user: cascading lookups of a
 * printer's paper, colour and duplex options, per-file print settings with page counting, file
 * removal and preview, coupon selection, starting payment, cancelling, and the WeChat Pay result
 * notification. The open order's id is kept in session under SessionJobId and the chosen printer's
 * mac under SessionPrintMac, and the user is resolved from the OpenId in session. After file
 * settings, file removals or coupon changes are saved, UpdateOrder is called with the order id,
 * and its integer result is shown divided by 100 as yuan. OrderFlag 1 marks a paid order and is
 * set by the zero-total branch of OrderPay or by PayNotifyUrl. OrderPay sets 2 once a WeChat
 * prepay order exists, and SetOrderCancel sets 3. A coupon carries IsRelation while it is tied to
 * an order and IsUsed once that order is paid.
 */
using Senparc.Weixin;
using PagedList;
using Senparc.Weixin.TenPay;
using Senparc.Weixin.TenPay.V3;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.WebPages;

namespace SharePint.Controllers
{
    public partial class DoController : Controller
    {
        /// <summary>
        /// 根据打印机mac获取支持纸张信息
        /// </summary>
        /// <param name="mac"></param>
        /// <returns></returns>
        public JsonResult GetPrinterPageType(string mac)
        {
            // Each action opens its own SPContext and disposes it on return, so entities loaded
            // here are tracked only for this request.
            using (SPContext db = new SPContext())
            {
                // The printer is matched by its exact Mac string; an unknown mac falls through to
                // the failure response with no option list.
                x_syvenia_printers print = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
                if (print != null)
                {
                    // Returns the distinct page sizes priced for this printer in x_printprice.
                    // This is the first step of a cascade in which the chosen size feeds
                    // GetPrinterColor and then GetPrinterDuplex.
                    List<string> cityStr = db.x_printprice.Where(m => m.PrintId == print.Id).OrderBy(m => m.Id).Select(m => m.PageSize).Distinct().ToList();
                    return Json(new { state = true, obj = cityStr, msg = "纸张信息获取成功" });
                }
                return Json(new { state = false, msg = "打印机纸张信息不存在" });
            }
        }
        /// <summary>
        /// 根据纸张信息获取支持颜色信息
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public JsonResult GetPrinterColor(string mac, string type)
        {
            using (SPContext db = new SPContext())
            {
                x_syvenia_printers print = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
                if (print != null)
                {
                    // Narrows the price rows to the chosen page size and returns its distinct
                    // colour values; a size with no rows gives an empty list with state still
                    // true.
                    List<string> cityStr = db.x_printprice.Where(m => m.PrintId == print.Id && m.PageSize == type).OrderBy(m => m.Id).Select(m => m.PrintColor).Distinct().ToList();
                    return Json(new { state = true, obj = cityStr, msg = "颜色信息获取成功" });
                }
                return Json(new { state = false, msg = "打印机纸张信息不存在" });
            }
        }
        /// <summary>
        /// 根据打印颜色获取支持单双面信息
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="type"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public JsonResult GetPrinterDuplex(string mac, string type, string color)
        {
            using (SPContext db = new SPContext())
            {
                x_syvenia_printers print = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
                if (print != null)
                {
                    // Last step of the cascade: the duplex options for the size and colour pair.
                    // The client must pass the same type and color strings that the two earlier
                    // calls returned.
                    List<string> cityStr = db.x_printprice.Where(m => m.PrintId == print.Id && m.PageSize == type && m.PrintColor == color).OrderBy(m => m.Id).Select(m => m.Duplex).Distinct().ToList();
                    return Json(new { state = true, obj = cityStr, msg = "单双面信息获取成功" });
                }
                return Json(new { state = false, msg = "打印机纸张信息不存在" });
            }
        }
        /// <summary>
        /// 设置文件打印参数
        /// </summary>
        /// <param name="id"></param>
        /// <param name="range_s"></param>
        /// <param name="range_e"></param>
        /// <param name="copies"></param>
        /// <param name="type"></param>
        /// <param name="color"></param>
        /// <param name="duplex"></param>
        /// <param name="direction"></param>
        /// <param name="multi"></param>
        /// <returns></returns>
        public JsonResult SetFileInfo(int id, int range_s, int range_e, int copies, string type, string color, string duplex, string direction, int multi)
        {
            using (SPContext db = new SPContext())
            {
                // The order lookup below filters by this user's Id, so a file in another user's
                // order gets the order error and is not changed.
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                y_orderinfo fileInfo = db.y_orderinfo.FirstOrDefault(m => m.Id == id);
                if (fileInfo != null)
                {
                    y_order order = db.y_order.FirstOrDefault(m => m.UserId == user.Id && m.Id == fileInfo.OrderId);
                    if (order != null)
                    {
                        // All eight print settings are written onto the tracked y_orderinfo entity
                        // and persisted together by the single SaveChanges below.
                        fileInfo.PrintStartPage = range_s;
                        fileInfo.PrintEndPage = range_e;
                        fileInfo.PrintCopies = copies;
                        fileInfo.PagerType = type;
                        fileInfo.PagerColor = color;
                        fileInfo.PagerDuplex = duplex;
                        fileInfo.PagerDirection = direction;
                        fileInfo.PagerMulti = multi;
                        // The page range counts both ends, so 3 to 7 gives 5 pages; a range_e
                        // below range_s yields zero or a negative count.
                        int pageSum = (range_e - range_s) + 1;
                        // Ceiling division by the pages-per-sheet value, so multi must be at least
                        // 1 because it is the divisor. For example, 10 pages at multi 4 give 10 /
                        // 4 + 1 = 3 sheets.
                        int pages = pageSum % multi == 0 ? pageSum / multi : pageSum / multi + 1;
                        // Duplex is detected by an exact match on the value 双面; any other string
                        // counts as single-sided.
                        if (duplex == "双面")
                        {
                            // Two sides go on each sheet, rounded up: 3 sides become 3 / 2 + 1 = 2
                            // sheets.
                            pages = pages % 2 == 0 ? pages / 2 : pages / 2 + 1;
                        }
                        // The stored figure is sheets times copies, so 2 sheets at 3 copies give
                        // Pages = 6.
                        fileInfo.Pages = pages * copies;
                        // SaveChanges returns the number of rows written. Zero means every
                        // submitted value matched what was stored, so the order is not
                        // recalculated and the reply still reports success.
                        if (db.SaveChanges() > 0)
                        {
                            // UpdateOrder receives only the order id and runs after the save, so
                            // it sees the committed file settings; its returned price is not used
                            // here.
                            UpdateOrder(order.Id);
                            return Json(new JsonMsg { state = true, msg = "打印信息设置成功！" });
                        }
                        return Json(new JsonMsg { state = true, msg = "打印信息未做更改！" });
                    }
                    return Json(new JsonMsg { state = false, msg = "订单信息错误" });
                }
                return Json(new JsonMsg { state = false, msg = "文件信息错误" });
            }
        }
        /// <summary>
        /// 删除订单文件
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult DelOrderFile(int id)
        {
            using (SPContext db = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                y_orderinfo fileInfo = db.y_orderinfo.FirstOrDefault(m => m.Id == id);
                if (fileInfo != null)
                {
                    y_order order = db.y_order.FirstOrDefault(m => m.UserId == user.Id && m.Id == fileInfo.OrderId);
                    if (order != null)
                    {
                        // The file row is deleted and saved before the order is recalculated, so
                        // the new total no longer includes it.
                        db.y_orderinfo.Remove(fileInfo);
                        if (db.SaveChanges() > 0)
                        {
                            // UpdateOrder's result is a price in hundredths of a yuan, and a
                            // negative value is clamped to zero before display.
                            int orderprice = UpdateOrder(order.Id);
                            if (orderprice < 0)
                            {
                                orderprice = 0;
                            }
                            // Hundredths are shown as yuan with two decimals: 1250 becomes ￥12.50
                            // and a clamped 0 becomes ￥0.00. obj carries the refreshed file list
                            // from GetOrderInfos so the page can redraw it.
                            return Json(new JsonMsg { state = true, msg = string.Format("￥{0:0.00}", Convert.ToDouble(orderprice) / 100), obj = GetOrderInfos(order.Id) });
                        }
                        return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                    }
                    return Json(new JsonMsg { state = false, msg = "订单信息错误" });
                }
                return Json(new JsonMsg { state = false, msg = "文件信息错误" });
            }
        }
        /// <summary>
        /// 文件预览
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult ViewFile(int id)
        {
            using (SPContext db = new SPContext())
            {
                y_orderinfo fileInfo = db.y_orderinfo.FirstOrDefault(m => m.Id == id);
                if (fileInfo != null)
                {
                    // Image types are matched by lower-case extension only, so an upper-case JPG
                    // takes the document branch. Image files are handed to ViewPhoto, which does
                    // its own ownership check.
                    if (fileInfo.FileType == "png" || fileInfo.FileType == "jpg" || fileInfo.FileType == "gif" || fileInfo.FileType == "bmp" || fileInfo.FileType == "jpeg")
                    {
                        return Redirect(string.Format("/Do/ViewPhoto/{0}", id));
                    }
                    else
                    {
                        // Non-image files are shown only if the file's order belongs to the
                        // session user; otherwise the error page is reached with the reason in the
                        // path.
                        web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                        y_order order = db.y_order.FirstOrDefault(m => m.UserId == user.Id && m.Id == fileInfo.OrderId);
                        if (order != null)
                        {
                            return View(fileInfo);
                        }
                        else
                        {
                            return Redirect("/Error/Print/无权操作该文件打印信息");
                        }
                    }
                }
                // A missing orderinfo row is treated as a deleted file.
                return Redirect("/Error/Print/订单文件已删除");
            }
        }
        /// <summary>
        /// 图片预览
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult ViewPhoto(int id)
        {
            // The whole lookup is wrapped, so any exception, including one from reading the
            // session or the database, sends the user back to /Do/Index instead of an error page.
            try
            {
                using (SPContext db = new SPContext())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    y_orderinfo fileInfo = db.y_orderinfo.FirstOrDefault(m => m.Id == id);
                    if (fileInfo != null)
                    {
                        y_order order = db.y_order.FirstOrDefault(m => m.UserId == user.Id && m.Id == fileInfo.OrderId);
                        if (order != null)
                        {
                            return View(fileInfo);
                        }
                        else
                        {
                            return Redirect("/Error/Print/无权操作该文件打印信息");
                        }
                    }
                    return Redirect("/Error/Print/订单文件已删除");
                }
            }
            catch
            {
                return Redirect("/Do/Index");
            }
        }
        /// <summary>
        /// 获取用户打印券信息
        /// </summary>
        /// <returns></returns>
        public JsonResult GetUserCoupon()
        {
            using (SPContext db = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // The printer comes from the mac stored in session under SessionPrintMac, not from
                // the order, so coupons are checked against the printer the user last selected.
                if (!string.IsNullOrEmpty(SessionHelper.Get(SessionPrintMac)))
                {
                    string mac = SessionHelper.Get(SessionPrintMac);
                    x_syvenia_printers printer = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
                    if (printer != null)
                    {
                        // Coupons are offered only for printers with OnlyBlackPrint set to 1;
                        // other printers get a refusal before any coupon query runs.
                        if (printer.OnlyBlackPrint == 1)
                        {
                            // Candidate coupons belong to the user, are unexpired and unused. The
                            // query stays deferred, so Any and the foreach below each hit the
                            // database.
                            var userCoupon = db.web_usercoupon.Where(m => m.UerId == user.Id && m.ValidTime >= DateTime.Now && m.IsUsed == 0);
                            if (userCoupon.Any())
                            {
                                // The current order id is read from session under SessionJobId and
                                // must parse as an integer; otherwise the order is reported
                                // missing.
                                if (!string.IsNullOrEmpty(SessionHelper.Get(SessionJobId)) && SessionHelper.Get(SessionJobId).IsInt())
                                {
                                    int jobId = int.Parse(SessionHelper.Get(SessionJobId));
                                    y_order order = db.y_order.FirstOrDefault(m => m.Id == jobId);
                                    if (order != null)
                                    {
                                        // A paid order (OrderFlag 1) is reported as missing, so
                                        // coupons cannot be listed for it after payment.
                                        if (order.OrderFlag != 1)
                                        {
                                            int defSum = 0;
                                            List<web_usercoupon> coupon = new List<web_usercoupon>();
                                            foreach (var item in userCoupon)
                                            {
                                                // defSum takes the PrintSum of the coupon already
                                                // attached to this order so the client can show the
                                                // current selection. It stays 0 when no listed
                                                // coupon matches order.CouponId.
                                                if (item.Id == order.CouponId)
                                                {
                                                    defSum = item.PrintSum;
                                                }
                                                // IsRelation 1 marks a coupon already tied to an
                                                // order. Such a coupon is listed only when it is
                                                // this order's own coupon, so coupons tied to other
                                                // orders are left out.
                                                if (item.IsRelation == 0 || (item.IsRelation == 1 && order.CouponId == item.Id))
                                                {
                                                    // PubVar.IsUseUserCoupon is given the printer's shop
                                                    // id and decides whether the coupon may be offered
                                                    // at this shop.
                                                    if (PubVar.IsUseUserCoupon(item, printer.PrintShopId))
                                                    {
                                                        coupon.Add(item);
                                                    }
                                                }
                                            }
                                            var data = new { couponId = order.CouponId, coupon = coupon, sumPrice = defSum };
                                            if (!coupon.Any())
                                            {
                                                return Json(new JsonMsg { state = false, msg = "暂无可用打印券" });
                                            }
                                            // On success, msg carries the count of usable coupons
                                            // as text, and obj carries the current coupon id, the
                                            // list and defSum.
                                            return Json(new JsonMsg { state = true, msg = coupon.Count().ToString(), obj = data });
                                        }
                                        else
                                        {
                                            return Json(new JsonMsg { state = false, msg = "订单不存在" });
                                        }
                                    }
                                    return Json(new JsonMsg { state = false, msg = "订单不存在" });
                                }
                                else
                                {
                                    return Json(new JsonMsg { state = false, msg = "订单不存在" });
                                }
                            }
                            return Json(new JsonMsg { state = false, msg = "暂无可用打印券" });
                        }
                        return Json(new JsonMsg { state = false, msg = "打印机不支持打印券" });
                    }
                    return Json(new JsonMsg { state = false, msg = "打印机不存在" });
                }
                return Json(new JsonMsg { state = false, msg = "未选择打印机" });
            }
        }
        /// <summary>
        /// 设置订单打印券信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult SetOrderCoupon(int id)
        {
            using (SPContext db = new SPContext())
            {
                // The order comes from session rather than from an argument. The id argument is
                // the coupon to attach, and 0 or any ineligible id clears the order's coupon.
                if (!string.IsNullOrEmpty(SessionHelper.Get(SessionJobId)) && SessionHelper.Get(SessionJobId).IsInt())
                {
                    int jobId = int.Parse(SessionHelper.Get(SessionJobId));
                    y_order order = db.y_order.FirstOrDefault(m => m.Id == jobId);
                    if (order != null)
                    {
                        if (order.OrderFlag != 1)
                        {
                            #region 消除原优惠券使用状态
                            // The previous coupon is released first by resetting IsRelation to 0,
                            // so it can be chosen again once this request saves.
                            if (order.CouponId > 0)
                            {
                                web_usercoupon coupon = db.web_usercoupon.FirstOrDefault(m => m.Id == order.CouponId);
                                if (coupon != null)
                                {
                                    coupon.IsRelation = 0;
                                }
                            }
                            #endregion
                            #region 更换订单优惠券
                            web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                            // The new coupon must belong to the session user and be unexpired,
                            // unused and not tied to any order before it is linked to this order.
                            web_usercoupon newCoupon = db.web_usercoupon.FirstOrDefault(m => m.Id == id && m.UerId == user.Id && m.ValidTime >= DateTime.Now && m.IsRelation == 0 && m.IsUsed == 0);
                            int defPrintSum = 0;
                            if (newCoupon != null)
                            {
                                newCoupon.IsRelation = 1;
                                order.CouponId = id;
                                defPrintSum = newCoupon.PrintSum;
                            }
                            else
                            {
                                order.CouponId = 0;
                            }
                            // Both coupon flags and the order's CouponId are written in one
                            // SaveChanges before UpdateOrder recalculates from the order id.
                            db.SaveChanges();
                            int price = UpdateOrder(jobId);
                            // orderprice is the recalculated total in hundredths shown as yuan, so
                            // 800 gives ￥8.00. defPrintSum is the new coupon's PrintSum, or 0 when
                            // the coupon was cleared.
                            var obj = new { orderprice = string.Format("￥{0:0.00}", Convert.ToDouble(price) / 100), defPrintSum = defPrintSum };
                            return Json(new JsonMsg { state = true, msg = "打印券设置成功", obj = obj });
                            #endregion
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "打印任务不存在" });
                        }
                    }
                    return Json(new JsonMsg { state = false, msg = "打印任务不存在" });
                }
                return Json(new JsonMsg { state = false, msg = "打印任务不存在" });
            }
        }
        /// <summary>
        /// 检测订单是否可以支付
        /// </summary>
        /// <returns></returns>
        public JsonResult IsComePay()
        {
            using (SPContext db = new SPContext())
            {
                // Payment is allowed only when the session order exists, is not yet paid and has
                // at least one file row; every other case gets the same upload prompt.
                if (!string.IsNullOrEmpty(SessionHelper.Get(SessionJobId)) && SessionHelper.Get(SessionJobId).IsInt())
                {
                    int jobId = int.Parse(SessionHelper.Get(SessionJobId));
                    y_order order = db.y_order.FirstOrDefault(m => m.Id == jobId);
                    if (order != null)
                    {
                        if (order.OrderFlag != 1)
                        {
                            var orderInfos = db.y_orderinfo.Count(m => m.OrderId == order.Id);
                            if (orderInfos > 0)
                            {
                                return Json(new JsonMsg { state = true, msg = "订单可以支付" });
                            }
                        }
                    }
                }
                return Json(new JsonMsg { state = false, msg = "请先上传文件" });
            }
        }
        /// <summary>
        /// 订单支付
        /// </summary>
        /// <returns></returns>
        public JsonResult OrderPay()
        {
            using (SPContext db = new SPContext())
            {
                if (!string.IsNullOrEmpty(SessionHelper.Get(SessionJobId)) && SessionHelper.Get(SessionJobId).IsInt())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    int jobId = int.Parse(SessionHelper.Get(SessionJobId));
                    y_order order = db.y_order.FirstOrDefault(m => m.Id == jobId);
                    if (order != null)
                    {
                        if (order.OrderFlag != 1)
                        {
                            #region 绑定该打印机到个人
                            // Paying records the order's printer in the user's printer list. An
                            // existing entry has its Sort count raised by one; otherwise a new
                            // entry starts at 0.
                            web_userprinters userprinter = db.web_userprinters.FirstOrDefault(m => m.UerId == user.Id && m.PrinterNo == order.PrintNo);
                            if (userprinter != null)
                            {
                                userprinter.Sort = userprinter.Sort + 1;
                            }
                            else
                            {
                                // Printer details come from PubVar.GetOyePrinterInfo; when it
                                // returns null, no entry is added and payment continues.
                                var oyePrinter = PubVar.GetOyePrinterInfo(order.PrintNo);
                                if (oyePrinter != null)
                                {
                                    // Point is split on a comma with longitude first, so
                                    // 113.2,23.1 gives Lng 113.2 and Lat 23.1. A value without a
                                    // comma makes the second index throw before any payment step.
                                    db.web_userprinters.Add(new web_userprinters
                                    {
                                        UerId = user.Id,
                                        Sort = 0,
                                        PrinterNo = order.PrintNo,
                                        PrinterName = oyePrinter.Name,
                                        Lng = oyePrinter.Point.Split(',')[0],
                                        Lat = oyePrinter.Point.Split(',')[1],
                                        PrintPlaceId = oyePrinter.Id.ToString(),
                                        PrintPlaceName = oyePrinter.Tel,
                                        PrintPlaceAddress = oyePrinter.Address
                                    });
                                }
                            }
                            #endregion
                            #region 检测订单支付类型微信支付\免密支付
                            // A Money value above zero goes through WeChat Pay, while zero or less
                            // completes the order at once. The printer list changes above are
                            // saved only by the SaveChanges in either branch, so they are lost
                            // when the WeChat step fails.
                            if (order.Money > 0)
                            {
                                #region 微信支付
                                // printSum counts the file rows in the order and appears only in
                                // the payment description text.
                                int printSum = db.y_orderinfo.Count(m => m.OrderId == order.Id);
                                try
                                {
                                    // The same nonce is sent with the unified order and signed
                                    // into the client payment data below.
                                    string timeStamp = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetTimestamp();
                                    string nonceStr = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetNoncestr();
                                    // A JSAPI unified order is placed for the user's OpenId with
                                    // OrderNo as the out trade number and order.Money as the
                                    // total, which WeChat Pay reads in fen. NotifyUrl is the
                                    // callback address WeChat Pay posts the result to.
                                    var data = new TenPayV3UnifiedorderRequestData(WxAppId, WxMchid, string.Format("极速打印{0}份文件费用支付", printSum), order.OrderNo, order.Money, this.Request.UserHostAddress, NotifyUrl, TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);
                                    var result = TenPayV3.Unifiedorder(data, 10000);
                                    // An empty prepay_id means WeChat refused the order. Throwing
                                    // sends that case into the same log-and-fail path as network
                                    // errors, with return_msg as the message.
                                    if (string.IsNullOrEmpty(result.prepay_id))
                                        throw new InvalidOperationException(result.return_msg);

                                    // WeChat's JS payment takes the package field as
                                    // prepay_id=<id>, and that same string is signed into
                                    // MySignature.
                                    string package = $"prepay_id={result.prepay_id}";
                                    var paymentInfo = new
                                    {
                                        AppId = WxAppId,
                                        TimeStamp = timeStamp,
                                        NonceStr = nonceStr,
                                        PrepayId = package,
                                        MySignature = TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, package, WxPayKey, "MD5"),
                                        OrderNo = order.OrderNo
                                    };
                                    // OrderFlag 2 marks a payment in progress; the order becomes
                                    // paid (1) only when PayNotifyUrl confirms it.
                                    order.OrderFlag = 2;
                                    db.SaveChanges();
                                    // Clearing SessionJobId ends this order's checkout in the
                                    // session, so later coupon, pay or cancel calls report no
                                    // order.
                                    SessionHelper.Del(SessionJobId);
                                    return Json(new JsonMsg { state = true, msg = "支付订单创建成功", obj = paymentInfo });
                                }
                                catch (Exception ex)
                                {
                                    // The error is logged with the order id and the client gets
                                    // only a generic failure. OrderFlag and the session job are
                                    // left unchanged, so the user can retry.
                                    FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, string.Format("【极速打印:{0}】：", order.Id) + ex.ToString());
                                    return Json(new JsonMsg { state = false, msg = "创建支付订单失败" });
                                }
                                #endregion
                            }
                            else
                            {
                                #region 免密支付
                                #region 设置订单为已支付
                                // A zero total needs no payment, so the order is marked paid here
                                // directly and its coupon, if any, is flagged as used, as
                                // PayNotifyUrl does on a confirmed payment.
                                order.OrderFlag = 1;
                                order.UpdateTime = DateTime.Now;
                                if (order.CouponId > 0)
                                {
                                    web_usercoupon coupon = db.web_usercoupon.FirstOrDefault(m => m.Id == order.CouponId);
                                    if (coupon != null)
                                    {
                                        coupon.IsUsed = 1;
                                    }
                                }
                                db.SaveChanges();
                                SessionHelper.Del(SessionJobId);
                                // msg 10000 marks this immediate completion, with the order number
                                // in obj, apart from the WeChat case, whose obj is payment data.
                                return Json(new JsonMsg { state = true, msg = "10000", obj = order.OrderNo });
                                #endregion
                                #endregion
                            }
                            #endregion
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "订单已支付" });
                        }
                    }
                    return Json(new JsonMsg { state = false, msg = "订单不存在" });
                }
                return Json(new JsonMsg { state = false, msg = "订单不存在" });
            }
        }
        /// <summary>
        /// 设置订单为取消支付
        /// </summary>
        /// <returns></returns>
        public JsonResult SetOrderCancel()
        {
            using (SPContext db = new SPContext())
            {
                if (!string.IsNullOrEmpty(SessionHelper.Get(SessionJobId)) && SessionHelper.Get(SessionJobId).IsInt())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    int jobId = int.Parse(SessionHelper.Get(SessionJobId));
                    // Unlike OrderPay, this lookup also requires the order to belong to the
                    // session user.
                    y_order order = db.y_order.FirstOrDefault(m => m.Id == jobId && m.UserId == user.Id);
                    if (order != null)
                    {
                        if (order.OrderFlag != 1)
                        {
                            // OrderFlag 3 marks the checkout as cancelled. Paid orders are
                            // refused, and the session job is cleared only on success.
                            order.OrderFlag = 3;
                            db.SaveChanges();
                            SessionHelper.Del(SessionJobId);
                            return Json(new JsonMsg { state = true, msg = "订单已取消支付" });
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "订单已支付" });
                        }
                    }
                    return Json(new JsonMsg { state = false, msg = "订单不存在" });
                }
                return Json(new JsonMsg { state = false, msg = "订单不存在" });
            }
        }
        /// <summary>
        /// 通知方法
        /// </summary>
        public void PayNotifyUrl()
        {
            string resultXml = "";
            // The handler is built with no context argument and reads the notification from the
            // current request. The payment key must be set before IsTenpaySign can check the
            // signature.
            ResponseHandler handler = new ResponseHandler(null);
            handler.SetKey(WxPayKey);//设置密钥
            // A notification that is unsigned or wrongly signed skips all database work and gets a
            // FAIL reply.
            if (handler.IsTenpaySign())//校验签名通过
            {
                string out_trade_no = handler.GetParameter("out_trade_no");
                string return_code = handler.GetParameter("return_code");
                // Both the transport code and the business result must be SUCCESS; any other
                // combination is answered with FAIL.
                if ("SUCCESS".Equals(return_code) && "SUCCESS".Equals(handler.GetParameter("result_code")))
                {
                    #region 订单支付成功
                    using (SPContext db = new SPContext())
                    {
                        // The order is found by out_trade_no, which OrderPay set to order.OrderNo.
                        var order = db.y_order.FirstOrDefault(m => m.OrderNo == out_trade_no);
                        if (order != null)
                        {
                            // WeChat Pay can send the same notification more than once. An order
                            // already at OrderFlag 1 is answered with SUCCESS without marking the
                            // coupon again or re-sending the print job.
                            if (order.OrderFlag != 1)
                            {
                                //设置订单为已支付
                                order.OrderFlag = 1;
                                order.UpdateTime = DateTime.Now;
                                if (order.CouponId > 0)
                                {
                                    web_usercoupon coupon = db.web_usercoupon.FirstOrDefault(m => m.Id == order.CouponId);
                                    if (coupon != null)
                                    {
                                        coupon.IsUsed = 1;
                                    }
                                }
                                //发送文件至打印机打印
                                PubVar.PrintShopInputByDoPrint(order);
                                // The print dispatch above runs before SaveChanges. The reply
                                // reports SUCCESS only if the save wrote rows, and FAIL otherwise.
                                resultXml = db.SaveChanges() > 0 ? "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[交易成功]]></return_msg></xml>" : "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                            }
                            else
                            {
                                resultXml = "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[订单不存在]]></return_msg></xml>";
                            }
                        }
                        else
                        {
                            // An unknown order number still returns SUCCESS, which tells WeChat
                            // Pay to stop retrying that notification.
                            resultXml = "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[订单不存在]]></return_msg></xml>";
                        }
                    }
                    #endregion
                }
                else
                {
                    resultXml = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                }
            }
            else
            {
                resultXml = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
            }
            // Clear drops any output already buffered so that the body holds only the XML reply,
            // and End stops the request there.
            Response.ContentType = "text/xml";
            Response.Clear();
            Response.Write(resultXml);
            Response.End();
        }
    }
}
