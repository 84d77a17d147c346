/*
 * Serves the logged-in user's order pages and actions. The user is always found from the open id
 * stored in the session, and each action opens its own SPContext. Two JSON endpoints return one
 * page of print orders as ready-made HTML, split by payment flag. The s_order actions list,
 * cancel, pay or re-buy orders; paying and re-buying request a WeChat Pay JSAPI prepayment and
 * return the parameters the client needs to open the pay window. The two print-service pages show
 * a project only when a paid order of this user, given as the oid query value, contains it.
 */
using App.Utils;
using LiYinPrint;
using SharePint.Code;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Context;
using Senparc.Weixin.MP.Entities;
using Senparc.Weixin.MP.Entities.Request;
using Senparc.Weixin.MP.MessageHandlers;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;
using Senparc.Weixin.MP.MvcExtension;
using Senparc.Weixin;
using PagedList;
using Newtonsoft.Json;
using SharePint.Code.PublicCommand;
using Senparc.Weixin.TenPay.V3;
using Senparc.Weixin.TenPay;

namespace SharePint.Controllers
{
    public partial class DocController : Controller
    {
        /// <summary>
        /// 获取待支付的订单
        /// </summary>
        /// <param name="page">页数</param>
        /// <returns></returns>
        public JsonResult GetWaitWordOrder(int page = 1)
        {
            if (PubVar.UserIsLogin())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                using (SPContext db = new SPContext())
                {
                    // Pages are ten orders long, newest Id first: page 1 skips 0 rows, and page 3
                    // skips 20 and takes rows 21 to 30. PayFlag 0 selects the unpaid orders. This
                    // is still a query and not a list, so Any and the foreach below each run it
                    // against the database.
                    var orderInfo = db.web_userprintorder.Where(m => m.UerId == user.Id && m.PayFlag == 0).OrderByDescending(m => m.Id).Skip((page - 1) * 10).Take(10);
                    if (orderInfo.Any())
                    {
                        // The markup is built on the server and sent back as the msg string. The
                        // client inserts it as it is, so the class names must match the page's
                        // stylesheet.
                        StringBuilder builder = new StringBuilder();
                        foreach (var item in orderInfo)
                        {
                            builder.Append($@"<div class=""dingdan"" id=""wait_order_{item.Id}"">");
                            builder.Append($@"<div class=""danhao zi"">订单编号：<span class=""zi"">{item.OrderNo}</span></div>");
                            builder.Append($@"<div class=""shijian zi"">下单时间：<span class=""zi"">{item.AddTime:yyyy-MM-dd HH:mm:ss}</span></div>");
                            // Details are fetched once per order, so one page costs up to ten
                            // extra lookups plus one per detail row.
                            var detials = PubVar.GetPrintOrderDetial(item.Id);
                            //打印服务订单
                            if (detials.Any())
                            {
                                foreach (var d in detials)
                                {
                                    // The test uses the order's PorP, not the detail's, so it has
                                    // the same result for every detail of an order. Orders with
                                    // any other PorP show only their number, time and pay button.
                                    if (item.PorP == 1)
                                    {
                                        // A detail whose word no longer exists is skipped without
                                        // a message, so an order can show fewer item rows than it
                                        // has details.
                                        var project = PubVar.GetWord(d.WordId);
                                        if (project != null)
                                        {
                                            builder.Append($@"<div class=""dingdan-1"">");
                                            builder.Append($@"<img src=""{project.Image}"">");
                                            builder.Append($@"<div class=""ke""><div class=""zi"">{ project.Name}</div>");
                                            builder.Append($@"<div class=""hui-fl jiage"">￥{ project.Price} </div><div class=""hui-more yuanjia"">￥{ project.oldPrice} </div></div></div>");
                                        }
                                    }
                                }
                            }
                            // The client's payOrder function gets the print order Id, not the
                            // order number.
                            builder.Append($@"<div class=""zaici"" onclick=""payOrder({item.Id})"">支付打印</div>");
                            builder.Append($@"</div><div class=""xian""></div>");
                        }
                        // AllowGet lets this JSON answer a GET request. Without it, MVC refuses to
                        // return JSON to a GET.
                        return Json(new JsonMsg() { state = true, msg = builder.ToString() }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        // An empty page also reaches this branch, for example page 5 when the user
                        // has only 30 unpaid orders, so the client can treat it as the end of the
                        // list.
                        return Json(new JsonMsg() { state = false, msg = "暂无数据！" }, JsonRequestBehavior.AllowGet);
                    }
                }
            }
            else
            {
                return Json(new JsonMsg() { state = false, msg = "登录信息过期，请刷新该页面！" });
            }
        }

        /// <summary>
        /// 获取已支付的订单
        /// </summary>
        /// <param name="page">页数</param>
        /// <returns></returns>
        public JsonResult GetPayWordOrder(int page = 1)
        {
            if (PubVar.UserIsLogin())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                using (SPContext db = new SPContext())
                {
                    // Same paging as the unpaid list, but PayFlag 1 selects the paid orders.
                    var orderInfo = db.web_userprintorder.Where(m => m.UerId == user.Id && m.PayFlag == 1).OrderByDescending(m => m.Id).Skip((page - 1) * 10).Take(10);
                    if (orderInfo.Any())
                    {
                        StringBuilder builder = new StringBuilder();
                        foreach (var item in orderInfo)
                        {
                            builder.Append($@"<div class=""dingdan"" id=""wait_order_{item.Id}"">");
                            builder.Append($@"<div class=""danhao zi"">订单编号：<span class=""zi"">{item.OrderNo}</span></div>");
                            builder.Append($@"<div class=""shijian zi"">下单时间：<span class=""zi"">{item.AddTime:yyyy-MM-dd HH:mm:ss}</span></div>");
                            var detials = PubVar.GetPrintOrderDetial(item.Id);
                            //打印服务订单
                            if (detials.Any())
                            {
                                foreach (var d in detials)
                                {
                                    if (item.PorP == 1)
                                    {
                                        var project = PubVar.GetWord(d.WordId);
                                        if (project != null)
                                        {
                                            builder.Append($@"<div class=""dingdan-1"">");
                                            builder.Append($@"<img src=""{project.Image}"">");
                                            builder.Append($@"<div class=""ke""><div class=""zi"">{ project.Name}</div>");
                                            builder.Append($@"<div class=""hui-fl jiage"">￥{ project.Price} </div><div class=""hui-more yuanjia"">￥{ project.oldPrice} </div></div></div>");
                                        }
                                    }
                                }
                            }
                            // Paid orders get no pay button; the block is closed right after the
                            // item rows.
                            builder.Append($@"</div><div class=""xian""></div>");
                        }
                        return Json(new JsonMsg() { state = true, msg = builder.ToString() }, JsonRequestBehavior.AllowGet);
                    }
                    else
                    {
                        return Json(new JsonMsg() { state = false, msg = "暂无数据！" }, JsonRequestBehavior.AllowGet);
                    }
                }
            }
            else
            {
                // This branch of the paid list allows GET, as its data branches do.
                return Json(new JsonMsg() { state = false, msg = "登录信息过期，请刷新该页面！" }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// 我的订单
        /// </summary>
        /// <returns></returns>
        public ActionResult MyOrder()
        {
            // The action's own path is passed along before the session is read below.
            PubVar.UserLoginState("/Doc/MyOrder");
            using (SPContext db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // The full list has no state filter, so it also holds cancelled orders, with
                // payState 2, which the two filtered lists below leave out.
                ViewBag.all = (db.s_order.Where(m => m.userId == user.Id).OrderByDescending(m => m.time)).ToList();
                // payState 0 is waiting for payment and 1 is paid. Each list is a separate query,
                // materialised with ToList so the view can use it after the context is disposed.
                ViewBag.wait = (db.s_order.Where(m => m.userId == user.Id && m.payState == 0).OrderByDescending(m => m.time)).ToList();
                ViewBag.pay = (db.s_order.Where(m => m.userId == user.Id && m.payState == 1).OrderByDescending(m => m.time)).ToList();
                return View();
            }
        }

        /// <summary>
        /// 我的订单-取消订单
        /// </summary>
        /// <param name="id">订单ID</param>
        /// <returns></returns>
        public JsonResult MyOrderCancel(int id)
        {
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (SPContext db = new SPContext())
            {
                // Matching on both user and id means another user's order id finds nothing and
                // gets the error reply.
                var model = db.s_order.FirstOrDefault(m => m.userId == user.Id && m.id == id);
                // Any state other than paid can be cancelled. An order that is already cancelled
                // passes again and just stays at 2.
                if (model != null && model.payState != 1)
                {
                    // State 2 takes the order out of both the waiting and the paid lists in
                    // MyOrder, and MyOrderPay will no longer accept it.
                    model.payState = 2;
                    db.SaveChanges();
                    return Json(new JsonMsg() { state = true, msg = "订单已取消！" }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new JsonMsg() { state = false, msg = "订单信息错误！" }, JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// 我的订单-订单支付
        /// </summary>
        /// <param name="id">订单ID</param>
        /// <returns></returns>
        public JsonResult MyOrderPay(int id)
        {
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (SPContext db = new SPContext())
            {
                var model = db.s_order.FirstOrDefault(m => m.userId == user.Id && m.id == id);
                // Only orders still waiting for payment go to WeChat Pay; paid and cancelled
                // orders get the error reply.
                if (model != null && model.payState == 0)
                {
                    #region 小程序预下单接口
                    try
                    {
                        // Money is held in yuan and the payment API takes whole fen: 12.34 becomes
                        // 1234. decimal.ToInt32 truncates toward zero, so 12.345 becomes 1234.
                        int totalfee = decimal.ToInt32((decimal)(model.money * 100));
                        // The timestamp is used only in the client signature below. The nonce goes
                        // into both the prepayment request and that signature, so each must be
                        // created once and reused.
                        string timestamp = TenPayV3Util.GetTimestamp();
                        string nonceStr = TenPayV3Util.GetNoncestr();

                        // JSAPI mode names the payer by the user's OpenId. The order number is
                        // sent as the merchant's trade number, which is how the notification sent
                        // to NotifyUrl identifies this order.
                        TenPayV3UnifiedorderRequestData data = new TenPayV3UnifiedorderRequestData(WxAppId, WxMchid, "考研资料购买", model.orderNo, totalfee, Request.UserHostAddress, NotifyUrl, Senparc.Weixin.TenPay.TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);
                        // The second argument is the timeout in milliseconds. An empty prepay_id
                        // throws into the catch below.
                        var result = TenPayV3.Unifiedorder(data, 10000);//统一订单
                        if (string.IsNullOrEmpty(result.prepay_id))
                            throw new InvalidOperationException(result.return_msg);
                        // The client pay call expects the prepay id in exactly this
                        // "prepay_id=..." form, and the signature is computed over this same
                        // string.
                        string package = string.Format("prepay_id={0}", result.prepay_id);
                        // The signature covers the app id, timestamp, nonce and package, hashed
                        // with MD5 under the merchant pay key. If any value shown to the client
                        // differs from the signed one, the pay window refuses it. oper_id lets the
                        // client tell which order it is paying.
                        var modelss = new { app_id = WxAppId, time_stamp = timestamp, nonce_str = nonceStr, package = package, sign = TenPayV3.GetJsPaySign(WxAppId, timestamp, nonceStr, package, WxPayKey, "MD5"), oper_id = model.orderNo };
                        return Json(new JsonMsg() { state = true, msg = " 付款中", obj = modelss }, JsonRequestBehavior.AllowGet);
                    }
                    catch (Exception ex)
                    {
                        // Network errors, timeouts and a refused prepayment all end here; the full
                        // exception goes to the log, and the client only sees a generic failure.
                        FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, $"【我的订单 - 考研资料购买订单支付:{model.id}】：" + ex);
                        return Json(new JsonMsg() { state = false, msg = $"支付失败" }, JsonRequestBehavior.AllowGet);
                    }
                    #endregion
                }
                else
                {
                    return Json(new JsonMsg() { state = false, msg = "订单信息错误！" }, JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// 我的订单-重新购买
        /// </summary>
        /// <param name="id">订单ID</param>
        /// <returns></returns>
        public JsonResult MyOrderBuyTwo(int id)
        {
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (SPContext db = new SPContext())
            {
                // Any existing order of this user can be bought again, whatever its payState.
                var model = db.s_order.FirstOrDefault(m => m.userId == user.Id && m.id == id);
                if (model != null)
                {
                    // The new number is "DS", the user id and the current time to the second; user
                    // 42 gets DS42 followed by twelve time digits.
                    s_order order = new s_order()
                    {
                        userId = model.userId,
                        orderNo = $"DS{user.Id}{ DateTime.Now:yyMMddHHmmss}",
                        money = model.money,
                        time = DateTime.Now,
                        payState = 0,
                        payTime = DateTime.Now
                    };
                    db.s_order.Add(order);
                    // This first save makes the database assign order.id, which the copied detail
                    // rows need as their orderId.
                    db.SaveChanges();
                    // Each line of the old order is copied with its price, copies and money as
                    // stored, not read again from the project.
                    var d = db.s_orderinfo.Where(m => m.orderId == model.id);
                    foreach (var item in d)
                    {
                        db.s_orderinfo.Add(new s_orderinfo()
                        {
                            orderId = order.id,
                            projectId = item.projectId,
                            price = item.price,
                            copies = item.copies,
                            money = item.money
                        });
                    }
                    // The second save stores the copied lines. The new order already exists at
                    // this point, so a payment failure below still leaves it in the waiting state,
                    // where MyOrderPay can take it later.
                    db.SaveChanges();

                    #region 小程序预下单接口
                    try
                    {
                        // The amount comes from the old order, which equals the new order's money
                        // because it was copied above.
                        int totalfee = decimal.ToInt32((decimal)(model.money * 100));
                        string timestamp = TenPayV3Util.GetTimestamp();
                        string nonceStr = TenPayV3Util.GetNoncestr();

                        // The new order's number is sent, so the payment notification settles the
                        // new order and not the old one.
                        TenPayV3UnifiedorderRequestData data = new TenPayV3UnifiedorderRequestData(WxAppId, WxMchid, "考研资料购买", order.orderNo, totalfee, Request.UserHostAddress, NotifyUrl, Senparc.Weixin.TenPay.TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);
                        var result = TenPayV3.Unifiedorder(data, 10000);//统一订单
                        if (string.IsNullOrEmpty(result.prepay_id))
                            throw new InvalidOperationException(result.return_msg);
                        string package = string.Format("prepay_id={0}", result.prepay_id);
                        var modelss = new { app_id = WxAppId, time_stamp = timestamp, nonce_str = nonceStr, package = package, sign = TenPayV3.GetJsPaySign(WxAppId, timestamp, nonceStr, package, WxPayKey, "MD5"), oper_id = order.orderNo };
                        return Json(new JsonMsg() { state = true, msg = "支付订单创建成功", obj = modelss }, JsonRequestBehavior.AllowGet);
                    }
                    catch (Exception ex)
                    {
                        // The new order's id is logged, because it is the one that exists but
                        // could not get a prepayment.
                        FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, $"【考研资料重新购买:{order.id}】：" + ex);
                        return Json(new JsonMsg() { state = false, msg = $"创建支付订单失败" }, JsonRequestBehavior.AllowGet);
                    }
                    #endregion
                }
                else
                {
                    return Json(new JsonMsg() { state = false, msg = "订单信息错误！" });
                }
            }
        }

        /// <summary>
        /// 打印服务 - 立印打印文档服务
        /// </summary>
        /// <param name="id">项目ID</param>
        /// <returns></returns>
        public ActionResult PrintServer(int id)
        {
            // The return path carries the oid query value, so it is kept when this page is reached
            // again.
            PubVar.UserLoginState($"/Doc/PrintServer/{id}?oid={Request.Params["oid"]}");

            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (SPContext db = new SPContext())
            {
                var project = db.s_project.FirstOrDefault(m => m.id == id);
                if (project != null)
                {
                    // IsInt checks the text before int.Parse, so a value that is not a number is
                    // redirected instead of throwing.
                    if (!string.IsNullOrEmpty(Request.Params["oid"]) && Request.Params["oid"].IsInt())
                    {
                        int oid = int.Parse(Request.Params["oid"]);
                        // The order must be paid and belong to the current user; another user's
                        // paid order does not count.
                        if (db.s_order.Count(m => m.payState == 1 && m.userId == user.Id && m.id == oid) > 0)
                        {
                            // The paid order must also contain this project, so paying for one
                            // document does not open another.
                            if (db.s_orderinfo.Count(m => m.orderId == oid && m.projectId == id) > 0)
                            {
                                //文档浏览数量统计
                                project.lookNum = project.lookNum + 1;
                                // The view count is saved only after both order checks pass, so
                                // refused visits are not counted.
                                db.SaveChanges();
                                ViewBag.user = user;
                                ViewBag.sid = id;
                                //增加订单号
                                ViewBag.oid = oid;
                                return View(project);
                            }
                            // The three order checks all end at the same "order does not exist"
                            // page, so the user cannot tell which check failed.
                            return Redirect("/Error/Index/订单不存在");
                        }
                        return Redirect("/Error/Index/订单不存在");
                    }
                    else
                    {
                        return Redirect("/Error/Index/订单不存在");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/文档不存在");
                }
            }
        }

        /// <summary>
        /// 打印服务 - 预览文档
        /// </summary>
        /// <param name="id">项目ID</param>
        /// <returns></returns>
        public ActionResult PrintServerView(int id)
        {
            // Runs the same checks as PrintServer, but this preview page does not change lookNum
            // and passes nothing through ViewBag.
            PubVar.UserLoginState($"/Doc/PrintServerView/{id}?oid={Request.Params["oid"]}");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (SPContext db = new SPContext())
            {
                var project = db.s_project.FirstOrDefault(m => m.id == id);
                if (project != null)
                {
                    if (!string.IsNullOrEmpty(Request.Params["oid"]) && Request.Params["oid"].IsInt())
                    {
                        int oid = int.Parse(Request.Params["oid"]);
                        if (db.s_order.Count(m => m.payState == 1 && m.userId == user.Id && m.id == oid) > 0)
                        {
                            if (db.s_orderinfo.Count(m => m.orderId == oid && m.projectId == id) > 0)
                            {
                                // The view gets only the project; user, sid and oid are not set on
                                // this path.
                                return View(project);
                            }
                            return Redirect("/Error/Index/订单不存在");
                        }
                        return Redirect("/Error/Index/订单不存在");
                    }
                    else
                    {
                        return Redirect("/Error/Index/订单不存在");
                    }
                }
                else
                {
                    // A missing project gets its own "document does not exist" page, separate from
                    // the order errors.
                    return Redirect("/Error/Index/文档不存在");
                }
            }
        }
    }
}
