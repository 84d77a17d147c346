/*
 * Creates WeChat Pay JSAPI orders for printing a document and handles the payment notification
 * that WeChat sends back. PayServerPrint reads the logged-in user and the selected document id
 * from the session, works out the billed page count and unit price for one of two printer
 * channels, and saves an unpaid s_printorder. It then requests a prepay id and returns the signed
 * parameters the browser needs to open the payment. ServerPrintBuy later receives the
 * notification, finds the order by its order number, and records the related purchase and shop
 * income. It then marks the order paid and answers with the XML acknowledgement WeChat expects.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Senparc.Weixin.TenPay.V3;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using LiYinPrint.Api;
using LiYinPrint.Model;

namespace SharePint.Controllers
{
    public partial class DocController : Controller
    {
        /// <summary>
        /// 创建支付订单
        /// </summary>
        /// <param name="td">通道(1:微打印，2易联云)</param>
        /// <param name="mac">易联云：打印机唯一编号 微打印：微打印机器ID</param>
        /// <param name="copies">份数</param>
        /// <param name="type">纸张</param>
        /// <param name="color">颜色：彩打、黑白</param>
        /// <param name="duplex">单双面</param>
        /// <param name="direction">装订方向</param>
        /// <param name="multi">多页</param>
        /// <param name="pay">是否是付费</param>
        /// <returns></returns>
        public JsonResult PayServerPrint(int td, string mac, int copies, string type, string color, string duplex, string direction, int multi, int pay)
        {
            // The user is looked up from the OpenId held in the session. The later steps rely on
            // that user's Id for the order and on its OpenId as the JSAPI payer.
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());//登录用户
            using (var db = new SPContext())
            {
                if (user != null)
                {
                    // The selected document (s_project) id comes only from the session, not from
                    // the request parameters. Without it the request ends with the parameter-error
                    // message at the bottom.
                    if (!string.IsNullOrEmpty(SessionHelper.Get(PubVar.SessionServerId)))
                    {
                        int sid = int.Parse(SessionHelper.Get(PubVar.SessionServerId));
                        // Channel 2 is handled fully inside this block and always returns from it.
                        // Every other td value, including 1, falls through to the numeric-printer
                        // path further down.
                        if (td == 2)
                        {
                            var print = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
                            if (print != null)
                            {
                                var project = db.s_project.FirstOrDefault(m => m.id == sid);
                                if (project != null)
                                {
                                    // fee stays zero unless pay is 1. In that case the document's
                                    // own price is charged on top of the printing cost, though it
                                    // is not stored in the order's money field.
                                    decimal fee = 0;
                                    if (pay == 1)
                                    {
                                        fee = project.price;//费用
                                    }
                                    //总页数
                                    var allPage = project.pages % multi == 0
                                        ? project.pages / multi
                                        : project.pages / multi + 1;

                                    //如果是双页
                                    if (duplex == "双面")
                                    {
                                        // Duplex halves the printed sides, rounding up. For
                                        // example, 3 sides become 3/2+1 = 2 sheets. The page count
                                        // above first divides pages by multi, rounding up: 10
                                        // pages at 4 per sheet give 10/4+1 = 3. multi must be
                                        // nonzero or the modulo throws DivideByZeroException.
                                        allPage = allPage % 2 == 0 ? allPage / 2 : allPage / 2 + 1;
                                    }

                                    // The billed count is sheets times copies, so 2 sheets and 3
                                    // copies give 6. Both the tier thresholds and the total use
                                    // this figure.
                                    var printAllPage = allPage * copies;//总页数
                                    // The printer's flat Price is the fallback unit price. It is
                                    // used when the printer has no price table or when no row
                                    // matches the chosen paper, colour and duplex.
                                    var price = print.Price;//单价
                                    var money = printAllPage * price;//总价

                                    var prices = db.x_printprice.Where(m => m.PrintId == print.Id);
                                    if (prices.Any())
                                    {
                                        // Only the first row matching paper size, colour and
                                        // duplex exactly is used. The strings must match the
                                        // stored values character for character.
                                        var printPrice = prices.FirstOrDefault(m =>
                                        m.PageSize == type
                                        && m.PrintColor == color
                                        && m.Duplex == duplex
                                        );
                                        if (printPrice != null)
                                        {
                                            price = printPrice.Price;

                                            // The tiers are checked A, then B, then C, and each
                                            // one that qualifies overwrites the price. So the last
                                            // qualifying tier wins. For example, with PagesA=10
                                            // and PagesB=50, an order of 60 pages gets PriceB. A
                                            // tier whose price is zero or less is skipped even if
                                            // its threshold is met.
                                            if (printAllPage >= printPrice.PagesA && printPrice.PriceA > 0)
                                            {
                                                price = printPrice.PriceA;
                                            }
                                            if (printAllPage >= printPrice.PagesB && printPrice.PriceB > 0)
                                            {
                                                price = printPrice.PriceB;
                                            }
                                            if (printAllPage >= printPrice.PagesC && printPrice.PriceC > 0)
                                            {
                                                price = printPrice.PriceC;
                                            }
                                        }
                                        // The total is recomputed with whatever price was chosen.
                                        // If no row matched, this gives the same value as the
                                        // earlier calculation.
                                        money = printAllPage * price;//总价
                                    }

                                    // The order starts unpaid (payState 0) with an empty print job
                                    // id. tongdao records channel 2 so the payment notification
                                    // can tell the channels apart. The order number is "KP", the
                                    // user id, and the current time down to the second.
                                    var newOrder = new s_printorder
                                    {
                                        userId = user.Id,
                                        orderNo = string.Format("KP{0}{1:yyMMddHHmmss}", user.Id, DateTime.Now),
                                        mac = mac,
                                        serverId = sid,
                                        startPage = 1,
                                        endPage = project.pages,
                                        copies = copies,//打印份数
                                        pageType = type,//纸张类型
                                        colour = color,//彩色还是黑白
                                        duplex = duplex,//单双面
                                        direction = direction,//左右装订，
                                        multi = multi,//多页
                                        allPages = printAllPage,//总页数
                                        price = price,//价格
                                        money = money,
                                        time = DateTime.Now,
                                        payState = 0,
                                        payTime = DateTime.Now,
                                        printJobId = "",
                                        backPages = 0,
                                        tongdao = 2,
                                    };

                                    db.s_printorder.Add(newOrder);

                                    // The order must be saved before payment is requested. Saving
                                    // assigns newOrder.id, which the error log uses, and the
                                    // notification handler later looks the order up by orderNo.
                                    if (db.SaveChanges() > 0)
                                    {
                                        //统一下单参数构造和参数说明请查看：
                                        //http://sdk.weixin.senparc.com/TenPay.V3/Api/Senparc.Weixin.TenPay.V3.TenPayV3.html#Senparc_Weixin_TenPay_V3_TenPayV3_Unifiedorder_Senparc_Weixin_TenPay_V3_TenPayV3UnifiedorderRequestData_
                                        try
                                        {
                                            var totalMoney = newOrder.money;
                                            // The document fee is multiplied by 100 and converted
                                            // to an int before it is added to the order's money.
                                            // The charged total therefore mixes both amounts into
                                            // the single figure sent to WeChat.
                                            if (fee > 0)
                                            {
                                                totalMoney = newOrder.money + Convert.ToInt32((fee*100));
                                            }

                                            string timeStamp = TenPayV3Util.GetTimestamp();
                                            string nonceStr = TenPayV3Util.GetNoncestr();
                                            var body = string.Format("考研资料打印，共{0}份{1}页。", newOrder.copies, newOrder.allPages);
                                            // The notify URL set here is the address WeChat calls
                                            // when payment completes. The payer's OpenId is
                                            // required for JSAPI trade type.
                                            var requestData = new TenPayV3UnifiedorderRequestData(WxAppId,
                                                WxMchid,
                                                body,
                                                newOrder.orderNo,
                                                totalMoney, Request.UserHostAddress,
                                                ServerPrintNotifyUrl,
                                                Senparc.Weixin.TenPay.TenPayV3Type.JSAPI,
                                                user.OpenId,
                                                WxPayKey,
                                                nonceStr);

                                            // The unified order call waits at most 10000 ms. An
                                            // empty prepay_id is turned into an exception carrying
                                            // WeChat's return message, so it ends in the catch
                                            // block below and the client gets a failure.
                                            var result = TenPayV3.Unifiedorder(requestData, 10000);
                                            if (string.IsNullOrEmpty(result.prepay_id))
                                                throw new InvalidOperationException(result.return_msg);

                                            // The JSAPI package must take the form "prepay_id=…".
                                            // The pay signature is computed over the same
                                            // timestamp and nonce that are returned, so those
                                            // three values must reach the client unchanged.
                                            var prepayId = $"prepay_id={result.prepay_id}";
                                            var paySign = TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, prepayId, WxPayKey);

                                            // These fields are what the page passes to WeChat's JS
                                            // payment call. orderNo is included so the client can
                                            // refer to the order afterwards.
                                            var obj = new
                                            {
                                                appId = WxAppId,
                                                timeStamp = timeStamp,
                                                nonceStr = nonceStr,
                                                package = prepayId,
                                                paySign = paySign,
                                                orderNo = newOrder.orderNo
                                            };

                                            return Json(new JsonMsg { state = true, msg = "支付订单创建成功", obj = obj });
                                        }
                                        catch (Exception ex)
                                        {
                                            // A payment-request failure leaves the saved order in
                                            // place, still unpaid. The log entry is tagged with
                                            // its id.
                                            FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, $"【考研资料打印:{newOrder.id}】：" + ex);
                                            return Json(new JsonMsg { state = false, msg = "创建支付订单失败" });
                                        }
                                    }
                                    else
                                    {
                                        // This message is returned when SaveChanges reported no
                                        // rows written.
                                        return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                                    }
                                }
                                else
                                {
                                    return Json(new JsonMsg { state = false, msg = "资料信息不存在！" });
                                }
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "打印机不存在！" });
                            }
                        }
                        // On this path mac holds a numeric printer id. A non-numeric value makes
                        // int.Parse throw FormatException, and nothing here catches it.
                        int printerId = int.Parse(mac);
                        // The printer comes from Query rather than the local printer table. Its
                        // printingid and printerId are used both for pricing and later for
                        // recording shop income.
                        var printerinfo = Query.GetPrinter(printerId);
                        if (printerinfo != null)
                        {
                            var project = db.s_project.FirstOrDefault(m => m.id == sid);
                            if (project != null)
                            {
                                decimal fee = 0;
                                if (pay == 1)
                                {
                                    fee = project.price;//费用
                                }
                                //总页数
                                var allPage = project.pages % multi == 0
                                    ? project.pages / multi
                                    : project.pages / multi + 1;

                                //如果是双页
                                if (duplex == "双面")
                                {
                                    // The sheet count is worked out the same way as on the other
                                    // channel: pages divided by multi rounded up, then halved
                                    // rounding up for duplex.
                                    allPage = allPage % 2 == 0 ? allPage / 2 : allPage / 2 + 1;
                                }

                                var printAllPage = allPage * copies;//总页数

                                // On this channel the unit price comes only from
                                // Query.GetPrinterPrice, keyed by printer, colour, paper and
                                // duplex. There is no page-count tiering here.
                                var price = Query.GetPrinterPrice(printerinfo.printingid, printerinfo.printerId, color, type, duplex);//单价
                                var money = printAllPage * price;//总价


                                // This order is saved with tongdao 1. The notification handler
                                // uses that value to choose the income-recording branch instead of
                                // PrintShopInputByServerPrint.
                                var newOrder = new s_printorder
                                {
                                    userId = user.Id,
                                    orderNo = string.Format("KP{0}{1:yyMMddHHmmss}", user.Id, DateTime.Now),
                                    mac = mac,
                                    serverId = sid,
                                    startPage = 1,
                                    endPage = project.pages,
                                    copies = copies,//打印份数
                                    pageType = type,//纸张类型
                                    colour = color,//彩色还是黑白
                                    duplex = duplex,//单双面
                                    direction = direction,//左右装订，
                                    multi = multi,//多页
                                    allPages = printAllPage,//总页数
                                    price = price,//价格
                                    money = money,
                                    time = DateTime.Now,
                                    payState = 0,
                                    payTime = DateTime.Now,
                                    printJobId = "",
                                    backPages = 0,
                                    tongdao = 1,
                                };

                                db.s_printorder.Add(newOrder);

                                if (db.SaveChanges() > 0)
                                {
                                    //统一下单参数构造和参数说明请查看：
                                    //http://sdk.weixin.senparc.com/TenPay.V3/Api/Senparc.Weixin.TenPay.V3.TenPayV3.html#Senparc_Weixin_TenPay_V3_TenPayV3_Unifiedorder_Senparc_Weixin_TenPay_V3_TenPayV3UnifiedorderRequestData_
                                    try
                                    {
                                        // The payment total is built the same way as on the other
                                        // channel: the document fee times 100, as an int, is added
                                        // to the order money only when fee is positive.
                                        var totalMoney = newOrder.money;
                                        if (fee > 0)
                                        {
                                            totalMoney = newOrder.money + Convert.ToInt32((fee * 100));
                                        }

                                        string timeStamp = TenPayV3Util.GetTimestamp();
                                        string nonceStr = TenPayV3Util.GetNoncestr();
                                        var body = string.Format("考研资料打印，共{0}份{1}页。", newOrder.copies, newOrder.allPages);
                                        var requestData = new TenPayV3UnifiedorderRequestData(WxAppId,
                                            WxMchid,
                                            body,
                                            newOrder.orderNo,
                                            totalMoney, Request.UserHostAddress,
                                            ServerPrintNotifyUrl,
                                            Senparc.Weixin.TenPay.TenPayV3Type.JSAPI,
                                            user.OpenId,
                                            WxPayKey,
                                            nonceStr);

                                        // Unlike the other channel, an empty prepay_id is not
                                        // checked here. The signed package is then built from
                                        // whatever value WeChat returned.
                                        var result = TenPayV3.Unifiedorder(requestData, 10000);

                                        var prepayId = $"prepay_id={result.prepay_id}";
                                        var paySign = TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, prepayId, WxPayKey);

                                        var obj = new
                                        {
                                            appId = WxAppId,
                                            timeStamp = timeStamp,
                                            nonceStr = nonceStr,
                                            package = prepayId,
                                            paySign = paySign,
                                            orderNo = newOrder.orderNo
                                        };

                                        return Json(new JsonMsg { state = true, msg = "支付订单创建成功", obj = obj });
                                    }
                                    catch (Exception ex)
                                    {
                                        // As on the other channel, the unpaid order stays in the
                                        // database when the payment request fails.
                                        FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, $"【考研资料打印:{newOrder.id}】：" + ex);
                                        return Json(new JsonMsg { state = false, msg = "创建支付订单失败" });
                                    }
                                }
                                else
                                {
                                    return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                                }
                            }
                            else
                            {
                                return Json(new JsonMsg { state = false, msg = "资料信息不存在！" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "打印机不存在！" });
                        }
                    }
                    // This is reached when no document id is held in the session.
                    return Json(new JsonMsg { state = false, msg = "参数错误！" });
                }
                // A null user means the session's OpenId did not resolve to a user. The client is
                // asked to refresh.
                return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新页面重试！" });
            }

        }

        /// <summary>
        /// 微信付款
        /// </summary>
        public void ServerPrintBuy()
        {
            // html holds the XML reply to WeChat. Every branch below sets it before it is written
            // out at the end.
            string html = "";
            //创建PaySignReqHandler对象
            var responseHandler = new ResponseHandler(null);
            // The merchant key must be set before IsTenpaySign. Verifying the notification's
            // signature depends on it.
            responseHandler.SetKey(WxPayKey);

            //判断签名
            if (responseHandler.IsTenpaySign())
            {
                // out_trade_no is the orderNo generated in PayServerPrint, which is how the
                // notification is matched to the saved order.
                string sOutTradeNo = responseHandler.GetParameter("out_trade_no"); //内部订单号
                string sResult = responseHandler.GetParameter("return_code");
                string sResultCode = responseHandler.GetParameter("result_code");

                // Both the communication result (return_code) and the business result
                // (result_code) must be SUCCESS before the order is treated as paid.
                if ("SUCCESS".Equals(sResult) && "SUCCESS".Equals(sResultCode))
                {
                    using (var db = new SPContext())
                    {
                        var order = db.s_printorder.FirstOrDefault(m => m.orderNo == sOutTradeNo);
                        // Skipping orders already marked paid means a repeated notification does
                        // not record the purchase or income again. The reply for a repeat is the
                        // "order not found" SUCCESS message.
                        if (order!=null && order.payState != 1)
                        {
                            if (order.tongdao == 2)
                            {
                                // Channel 2 orders go through PrintShopInputByServerPrint as soon
                                // as payment is confirmed, before the document-purchase checks
                                // below.
                                PubVar.PrintShopInputByServerPrint(order);
                            }

                            // This joins purchase line items to their parent orders, giving the
                            // document, user, pay state and money of each purchase. It is used to
                            // tell whether this user already paid for the document.
                            var payDoudle = (from m in db.s_orderinfo
                                            join n in db.s_order on m.orderId equals n.id
                                            select new
                                            {
                                                orderId = n.id,
                                                serverId = m.projectId,
                                                userId = n.userId,
                                                payState = n.payState,
                                                money = n.money
                                            });
                            // A paid s_order for the document is created only when some purchase
                            // rows exist and none of them is a paid purchase of this document by
                            // this user. Otherwise control goes to the else-if branch below.
                            if (payDoudle.Any() && payDoudle.Count(m => m.serverId == order.serverId && m.payState == 1 && m.userId==order.userId)==0)
                            {
                                var project = db.s_project.FirstOrDefault(m => m.id == order.serverId);
                                if (project != null)
                                {
                                    // The purchase record is created already paid (payState 1),
                                    // with the document's current price and a "WD" order number
                                    // built from the user id and time.
                                    var proj = new s_order
                                    {
                                        userId = @order.userId,
                                        orderNo = string.Format("WD{0}{1:yyMMddHHmmss}", @order.userId, DateTime.Now),
                                        money = project.price,
                                        time = DateTime.Now,
                                        payState = 1,
                                        payTime = DateTime.Now,
                                    };

                                    db.s_order.Add(proj);
                                    // This save runs before the line item is added so that proj.id
                                    // is assigned. The s_orderinfo row is written by the save near
                                    // the end of the method.
                                    db.SaveChanges();

                                    db.s_orderinfo.Add(new s_orderinfo
                                    {
                                        orderId = proj.id,
                                        projectId = project.id,
                                        price = project.price,
                                        copies = 1,
                                        money = project.price,
                                    });

                                    // Only channel 1 records shop income here, and only when both
                                    // the printer and the user are found.
                                    if (order.tongdao == 1)
                                    {
                                        int printerId = int.Parse(order.mac);
                                        var printerinfo = Query.GetPrinter(printerId);

                                        var pubUser = PubVar.GetUser(order.userId);
                                        if (printerinfo != null && pubUser != null)
                                        {
                                            // The document price is multiplied by 100 and
                                            // converted to an int before it is reported as income
                                            // for this order.
                                            var totalMoney = Convert.ToInt32((project.price * 100));
                                            PubVar.PrintShopGetMoney(order.orderNo, printerinfo.printerId, printerinfo.printingid,
                                                printerinfo.printerName, pubUser.OpenId, pubUser.NickName, pubUser.Userdianhua,
                                                project.name, 1, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), totalMoney);
                                        }
                                    }
                                }
                            }
                            else if (order.tongdao == 1)
                            {
                                // The current order is still payState 0 at this point. So this
                                // count finds only earlier paid print orders by the same user for
                                // the same document, and income is recorded only when there are
                                // none.
                                if (db.s_printorder.Count(m => m.serverId == order.serverId && m.userId == order.userId && m.payState == 1) == 0)
                                {
                                    int printerId = int.Parse(order.mac);
                                    var printerinfo = Query.GetPrinter(printerId);

                                    var pubUser = PubVar.GetUser(order.userId);
                                    var project = db.s_project.FirstOrDefault(m => m.id == order.serverId);
                                    if (printerinfo != null && pubUser != null && project != null)
                                    {
                                        var totalMoney = Convert.ToInt32((project.price * 100));
                                        PubVar.PrintShopGetMoney(order.orderNo, printerinfo.printerId, printerinfo.printingid,
                                            printerinfo.printerName, pubUser.OpenId, pubUser.NickName, pubUser.Userdianhua,
                                            project.name, 1, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), totalMoney);
                                    }
                                }
                            }

                            // The order is marked paid only after the purchase and income steps.
                            // This same save also writes the s_orderinfo row added above.
                            order.payState = 1;
                            order.payTime = DateTime.Now;
                            // The reply says SUCCESS only if the save wrote rows. Otherwise FAIL
                            // is returned, which leaves the order unpaid.
                            html = db.SaveChanges() > 0 ? "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[交易成功]]></return_msg></xml>" : "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";

                        }
                        else
                        {
                            // An unknown or already-paid order is still acknowledged with SUCCESS.
                            // Only the message text differs.
                            html = "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[订单不存在]]></return_msg></xml>";
                        }
                    }
                }
                else
                {
                    // A notification whose return or result code is not SUCCESS changes nothing in
                    // the database and gets a FAIL reply.
                    html = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                }
            }
            else
            {
                // A notification that fails signature verification is rejected without any
                // database access.
                html = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
            }
            // The body is cleared before the XML is written so that only the XML is sent as
            // text/xml. Response.End then finishes the request so that nothing else is appended.
            Response.ContentType = "text/xml";
            Response.Clear();
            Response.Write(html);
            Response.End();
        }
    }
}
