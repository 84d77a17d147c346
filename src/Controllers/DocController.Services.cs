/*
 * Serves the school, profession and service pages and takes a service purchase from cart text
 * through a stored order to WeChat Pay JSAPI parameters. Page actions first call
 * PubVar.UserLoginState with their own path, then open a short-lived SPContext, load one record by
 * id, and either render it or redirect to /Error/Index with a message. BuyService stores an unpaid
 * s_order and its s_orderinfo rows, then asks TenPay for a prepay id. ServerBuy later receives the
 * payment notification and marks the order with the matching orderNo as paid. ServerPaySuccess
 * shows that order only to the session user who owns it, while ScanPrintWord creates a print order
 * for one document before handing off to printer selection.
 */
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Controllers
{
    public partial class DocController : Controller
    {
        /// <summary>
        /// 院校详细页面
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult School(int id)
        {
            //用户状态
            PubVar.UserLoginState($"/Doc/School/{id}");
            //数据库操作
            using (SPContext sp = new SPContext())
            {
                //获取学校信息
                stu_school school = sp.stu_school.FirstOrDefault(m => m.Id == id);
                // A missing school ends in a redirect rather than a null model reaching the view,
                // and the college list is only queried once the school exists.
                if (school != null)
                {
                    //查询学校关联的学院
                    ViewBag.colleges = sp.stu_college.Where(m => m.SchoolId == id).ToList();
                    return View(school);
                }
                else { return Redirect("/Error/Index/学校不存在"); }
            }
        }

        /// <summary>
        /// 获取学院关联的专业集合
        /// </summary>
        /// <returns></returns>
        public JsonResult GetCollegeList(int id)
        {
            //数据库操作
            using (SPContext sp = new SPContext())
            {
                // The query is deferred, so Any() and the Select with ToList() each hit the
                // database and must run before the context is disposed; higher Sort values come
                // first.
                var list = sp.stu_profession.Where(m => m.CollegeId == id).OrderByDescending(m => m.Sort);
                // An id with no professions returns state false and leaves obj unset, so callers
                // should check state before reading obj.
                if (list.Any())
                {
                    JsonMsg jm = new JsonMsg { state = true, msg = "success" };
                    // Only id and name are projected; for example, a profession with Id 7 becomes
                    // {id:7,name:...}, which keeps the JSON small.
                    jm.obj = list.Select(m => new { id = m.Id, name = m.Name }).ToList();
                    // Json is called without JsonRequestBehavior.AllowGet, so ASP.NET MVC serves
                    // this and the other JsonResults here only to POST requests.
                    return Json(jm);
                }
                else { return Json(new JsonMsg { state = false, msg = "暂无记录" }); }
            }
        }

        /// <summary>
        /// 专业服务列表
        /// </summary>
        /// <returns></returns>
        public ActionResult Servers(int id)
        {
            //用户状态
            PubVar.UserLoginState($"/Doc/Servers/{id}");
            //数据库操作
            using (SPContext sp = new SPContext())
            {
                //获取专业
                stu_profession model = sp.stu_profession.FirstOrDefault(m => m.Id == id);
                // Projects are loaded only for an existing profession; a project whose type is
                // neither 复试资料 nor 提分服务 appears in neither ViewBag list.
                if (model != null)
                {
                    //查询专业服务
                    ViewBag.servers = sp.s_project.Where(m => m.professionId == id && m.type == (int)ProjectType.复试资料).ToList();
                    //查询一对一服务
                    ViewBag.onetoones = sp.s_project.Where(m => m.professionId == id && m.type == (int)ProjectType.提分服务).ToList();
                    return View(model);
                }
                else { return Redirect("/Error/Index/专业服务不存在"); }
            }
        }

        /// <summary>
        /// 专业服务详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Service(int id)
        {
            //用户状态
            PubVar.UserLoginState($"/Doc/Service/{id}");
            //数据库操作
            using (SPContext sp = new SPContext())
            {
                //获取专业服务
                s_project model = sp.s_project.FirstOrDefault(m => m.id == id);
                // The id is matched against s_project.id, the same key BuyService reads from each
                // cart entry.
                if (model != null) { return View(model); }
                else { return Redirect("/Error/Index/专业服务不存在"); }
            }
        }

        /// <summary>
        /// 购买服务
        /// </summary>
        /// <returns></returns>
        public JsonResult BuyService(string info)
        {
            //数据库操作
            using (SPContext sp = new SPContext())
            {
                // The session must hold a value under PubVar.SessionOpenId, since ToString() is
                // called on it directly; the user is then found by openid, so the order belongs to
                // whoever is signed in for this session.
                string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                web_user user = sp.web_user.FirstOrDefault(m => m.OpenId == openid);
                if (user != null)
                {
                    //购物车记录
                    string[] list = info.TrimEnd(',').Split(',');
                    // info is a comma-separated cart such as "12|2,15|1,", where each entry is
                    // projectId|copies; the trailing comma is trimmed so that it yields no empty
                    // last entry.
                    if (list.Any())
                    {
                        //创建订单
                        s_order order = new s_order
                        {
                            userId = user.Id,
                            orderNo = $"WD{user.Id}{DateTime.Now:yyMMddHHmmss}",
                            money = 0,
                            time = DateTime.Now,
                            payState = (int)PayState.未支付,
                            payTime = DateTime.Now
                        };
                        //保存数据
                        sp.s_order.Add(order);
                        // The order is saved before its lines so that the database assigns
                        // order.id, which every s_orderinfo row needs as orderId. From this point
                        // the order row exists even if no entry below is valid; money starts at 0
                        // and is set after the loop.
                        sp.SaveChanges();

                        //合计金额
                        decimal total = 0;
                        //遍历记录
                        foreach (string s in list)
                        {
                            //拆分记录
                            string[] arr = s.Split('|');
                            // Entries that do not split into exactly two integer parts are skipped
                            // with no error, so a malformed entry adds neither a detail row nor
                            // money.
                            if (arr.Length == 2 && arr[0].IsInt() && arr[1].IsInt())
                            {
                                //服务标识
                                int id = int.Parse(arr[0]);
                                //获取专业服务
                                s_project model = sp.s_project.FirstOrDefault(m => m.id == id);
                                //购买份数
                                int sum = int.Parse(arr[1]);
                                // The price comes from the database, not the request; for example,
                                // a price of 9.90 with 3 copies stores money 29.70 and adds 29.70
                                // to total, while unknown ids or copies of zero or less are
                                // skipped.
                                if (model != null && sum > 0)
                                {
                                    //保存订单详情
                                    sp.s_orderinfo.Add(new s_orderinfo { orderId = order.id, projectId = model.id, price = model.price, copies = sum, money = model.price * sum });
                                    //合计金额
                                    total += model.price * sum;
                                }
                            }
                        }
                        //修改订单合计金额
                        order.money = total;
                        //保存数据
                        sp.SaveChanges();
                        //微信支付
                        try
                        {
                            //转化为分
                            int feeMoney = decimal.ToInt32(total * 100);
                            //时间戳
                            string timeStamp = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetTimestamp();
                            //随机字符串
                            string nonceStr = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetNoncestr();
                            //构造支付参数
                            var xmlDataInfo = new Senparc.Weixin.TenPay.V3.TenPayV3UnifiedorderRequestData(WxAppId, WxMchid, "考研资料购买", order.orderNo, feeMoney, Request.UserHostAddress, NotifyUrl, Senparc.Weixin.TenPay.TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);
                            //统一下单
                            Senparc.Weixin.TenPay.V3.UnifiedorderResult uniResult = Senparc.Weixin.TenPay.V3.TenPayV3.Unifiedorder(xmlDataInfo);
                            // Unifiedorder was sent total in fen (29.70 becomes 2970) and
                            // order.orderNo as the trade number. An empty prepay_id means no
                            // payment was created, and throwing sends control to the catch with
                            // return_msg as the reason.
                            if (string.IsNullOrEmpty(uniResult.prepay_id))
                                throw new InvalidOperationException(uniResult.return_msg);
                            //支付包参数
                            string package = $"prepay_id={uniResult.prepay_id}";
                            //创建请求应答对象
                            var result = new
                            {
                                appId = WxAppId,
                                timestamp = timeStamp,
                                nonceStr = nonceStr,
                                package = package,
                                paySign = Senparc.Weixin.TenPay.V3.TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, package, WxPayKey, "MD5"),
                                orderno = order.orderNo
                            };
                            // paySign is an MD5 signature over appId, timestamp, nonce and package
                            // made with WxPayKey; orderno is the value ServerPaySuccess expects as
                            // its id.
                            return Json(new JsonMsg { state = true, msg = "支付订单创建成功", obj = result });
                        }
                        catch (Exception e)
                        {
                            // The s_order and its detail rows stay saved as unpaid on this path;
                            // only the log, keyed by order.id, records the cause.
                            FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, $"【考研资料购买:{order.id}】：" + e);
                            return Json(new JsonMsg { state = false, msg = "创建支付订单失败" });
                        }
                    }
                    else { return Json(new JsonMsg { state = false, msg = "请选择购买的课程。" }); }
                }
                else { return Json(new JsonMsg { state = false, msg = "用户信息过期，请刷新页面重试。" }); }
            }
        }

        /// <summary>
        /// 服务订单支付异步通知
        /// </summary>
        public void ServerBuy()
        {
            //返回数据
            string response_xml = "";
            //创建请求处理器对象
            var reqHandler = new Senparc.Weixin.TenPay.V3.ResponseHandler(null);
            //传入私钥
            reqHandler.SetKey(WxPayKey);
            // The notification is only acted on once its signature matches WxPayKey; a failed
            // check answers FAIL without touching the database.
            if (reqHandler.IsTenpaySign())
            {
                //商户订单号
                string outTradeNo = reqHandler.GetParameter("out_trade_no");
                // out_trade_no carries the orderNo that BuyService passed to Unifiedorder, so it
                // is the key used to find the s_order below.
                string return_code = reqHandler.GetParameter("return_code");
                // Only a SUCCESS return code and result code mark the order paid. Anything else
                // answers FAIL and leaves the order unchanged.
                if ("SUCCESS".Equals(return_code) && "SUCCESS".Equals(reqHandler.GetParameter("result_code")))
                {
                    using (SPContext sp = new SPContext())
                    {
                        // Matching is on orderNo alone, so the number is expected to identify
                        // exactly one order; FirstOrDefault takes the first if several match.
                        s_order order = sp.s_order.FirstOrDefault(m => m.orderNo == outTradeNo);
                        // An order already marked paid is not written again, so a repeated
                        // notification keeps the first payTime; it falls to the else branch, which
                        // answers SUCCESS just as for an unknown order number.
                        if (order != null && order.payState != (int)PayState.已支付)
                        {
                            //订单成功
                            order.payState = (int)PayState.已支付;
                            // This overwrites the creation time BuyService put into payTime with
                            // the time the notification was handled.
                            order.payTime = DateTime.Now;
                            //保存记录
                            response_xml = sp.SaveChanges() > 0 ? "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[交易成功]]></return_msg></xml>" : "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                        }
                        else
                        {
                            //订单不存在
                            response_xml = "<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[订单不存在]]></return_msg></xml>";
                        }
                    }
                }
                else
                {
                    //交易没有成功
                    response_xml = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
                }
            }
            else
            {
                //签名验证失败
                response_xml = "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[交易失败]]></return_msg></xml>";
            }
            // Every branch ends here: Clear drops any buffered output, the XML reply is written,
            // and Response.End stops the request, so no view is rendered for this void action.
            Response.ContentType = "text/xml";
            Response.Clear();
            Response.Write(response_xml);
            Response.End();
        }

        /// <summary>
        /// 服务订单支付成功
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult ServerPaySuccess(string id)
        {
            //用户状态
            PubVar.UserLoginState($"/Doc/ServerPaySuccess/{id}");
            //数据库操作
            using (SPContext sp = new SPContext())
            {
                // The owner is resolved from the session openid in the same way as BuyService, so
                // the same session value must be present.
                string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                web_user user = sp.web_user.FirstOrDefault(m => m.OpenId == openid);
                if (user != null)
                {
                    // Filtering on both userId and orderNo means an order number that belongs to
                    // another user redirects as not found.
                    s_order model = sp.s_order.FirstOrDefault(m => m.userId == user.Id && m.orderNo == id);
                    if (model != null) { return View(model); }
                    else { return Redirect("/Error/Index/订单不存在"); }
                }
                else { return Redirect("/Error/Index/用户信息不存在"); }
            }
        }

        /// <summary>
        /// 扫码打印文档
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult ScanPrintWord(int id)
        {
            //用户状态
            PubVar.UserLoginState($"/Doc/ScanPrintWord/{id}");
            //数据库操作
            using (SPContext sp = new SPContext())
            {
                //获取当前用户信息
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                //创建父订单
                web_userprintorder order = new web_userprintorder { UerId = user.Id, PrinterNo = "", PrinterName = "", Lng = "", Lat = "", PrintPlaceId = "", PrintPlaceName = "", PrintPlaceAddress = "", CouponId = 0, WordPrice = 0, PrintPrice = 0, PrintSetting = (int)PrintSetting.打印自己定义, AddTime = DateTime.Now, OrderNo = $"{DateTime.Now:yyMMddHHmmssfff}{user.Id}", PorP = (int)PorP.打印, tongdao = 0, multi = 1, pageType = "", colour = "", duplex = "", direction = "" };
                //保存订单
                sp.web_userprintorder.Add(order);
                //保存记录
                if (sp.SaveChanges() > 0)
                {
                    //获取文档信息
                    web_word word = sp.web_word.FirstOrDefault(m => m.Id == id);
                    // The parent order, with OrderNo built as a yyMMddHHmmssfff timestamp followed
                    // by the user id, is already saved at this point, so an unknown document id
                    // leaves it stored with WordPrice 0. For a found document, the detail records
                    // one copy, the page count, state 未打印 and an MD5 of the file on disk, found
                    // with Server.MapPath. WordPrice is copied from word.Price, and the detail and
                    // the price are saved together in the second SaveChanges before the redirect
                    // with the new order.Id.
                    if (word != null)
                    {
                        //创建文档订单
                        sp.web__userprintorderdetial.Add(new web__userprintorderdetial { OrderId = order.Id, Md5No = System.Guid.NewGuid().ToString("N"), WordId = id, FilesUrl = word.FileUrl, FilesMd5 = StringHelper.GetMd5HashFromFile(Server.MapPath($"~{word.FileUrl}")), PrinterOrderNo = "", PrintPage = word.Pages, PrintSum = 1, PrintPrice = 0, PrintState = (int)PrintState.未打印 });
                        //修改父订单价格
                        order.WordPrice = word.Price;
                        //保存记录
                        sp.SaveChanges();
                        //跳转到选择打印机页面
                        return Redirect($"/AoPrinter/SelectOyePrinter/{order.Id}");
                    }
                    else { return Redirect("/Error/Index/印文不存在"); }
                }
                else { return Redirect("/Error/Index/数据处理错误，请重新扫码打印"); }
            }
        }

        /// <summary>
        /// 文档阅读
        /// </summary>
        /// <returns></returns>
        public ActionResult WordView(int id)
        {
            //用户状态
            PubVar.UserLoginState($"/Doc/WordView/{id}");
            //获取当前用户
            web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            //数据库操作
            using (SPContext sp = new SPContext())
            {
                // The user was read from the session before the context opened and reaches the
                // view as ViewBag.user next to the document model.
                web_word model = sp.web_word.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    ViewBag.user = user;
                    return View(model);
                }
                else { return Redirect("/Error/Index/文档不存在"); }
            }
        }

        /// <summary>
        /// 专业服务查看
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult ServerView(int id)
        {
            //用户状态
            PubVar.UserLoginState($"/Doc/ServerView/{id}");
            //获取当前用户
            web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            //数据库操作
            using (SPContext sp = new SPContext())
            {
                // Works like WordView but loads an s_project, giving the view the project as model
                // and the session user in ViewBag.user.
                s_project model = sp.s_project.FirstOrDefault(m => m.id == id);
                if (model != null)
                {
                    ViewBag.user = user;
                    return View(model);
                }
                else { return Redirect("/Error/Index/文档不存在"); }
            }
        }

        /// <summary>
        /// 讲座
        /// </summary>
        /// <returns></returns>
        public ActionResult Lectures()
        {
            //用户状态
            PubVar.UserLoginState("/Doc/Lectures");
            //数据库操作
            using (SPContext sp = new SPContext())
            {
                //免费讲座
                ViewBag.Free = sp.web_course.Where(m => m.Price == 0).OrderByDescending(m => m.LookSum).Take(5).ToList();
                //付费讲座
                ViewBag.Pay = sp.web_course.Where(m => m.Price > 0).OrderByDescending(m => m.LookSum).Take(5).ToList();
                // Each list holds at most five courses ranked by LookSum; a price of exactly 0
                // counts as free, above 0 as paid, and a negative price falls into neither list.
                return View();
            }
        }

        /// <summary>
        /// 搜讲座
        /// </summary>
        /// <returns></returns>
        public ActionResult SearchLectures(string id)
        {
            //用户状态
            PubVar.UserLoginState($"/Doc/SearchLectures/{id}");
            // No query runs here; the route id is only passed through to the view as ViewBag.key.
            ViewBag.key = id;
            //返回视图
            return View();
        }
    }
}
