using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;

namespace SharePint.Controllers
{
    public class AoPrinterController : Controller
    {
        /// <summary>
        /// 文印打印的打印机的APPID
        /// </summary>
        public readonly string PrintAppId = "1001";

        /// <summary>
        /// App域名
        /// </summary>
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");


        /// <summary>
        /// 小程序的AppId
        /// </summary>
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");

        /// <summary>
        /// 小程序的AppSecret密钥
        /// </summary>
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");

        /// <summary>
        /// 微信支付秘钥
        /// </summary>
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");

        /// <summary>
        /// 微信商户号
        /// </summary>
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");

        /// <summary>
        /// 微信V3密钥
        /// </summary>
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");

        /// <summary>
        /// 微信回调链接
        /// </summary>
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");


        /// <summary>
        /// 生成打印订单
        /// </summary>
        /// <param name="carts"></param>
        /// <returns></returns>
        public JsonResult CreatOrder(string carts)
        {
            using (var db = new Context.SPContext())
            {
                if (PubVar.UserIsLogin())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    if (!string.IsNullOrEmpty(carts))
                    {
                        #region 创建订单

                        var order = new Context.web_userprintorder
                        {
                            UerId = user.Id,
                            PrinterNo = "",
                            PrinterName = "",
                            Lng = "",
                            Lat = "",
                            PrintPlaceId = "",
                            PrintPlaceName = "",
                            PrintPlaceAddress = "",
                            CouponId = 0,
                            WordPrice = 0,
                            PrintPrice = 0,
                            PrintSetting = 1,
                            AddTime = DateTime.Now,
                            OrderNo = $"{DateTime.Now:yyMMddHHmmssfff}{user.Id}",
                            PorP = 1,
                            tongdao = 0,
                            multi = 1,
                            pageType = "",
                            colour = "",
                            duplex = "",
                            direction = ""
                        };
                        db.web_userprintorder.Add(order);
                        if (db.SaveChanges() > 0)
                        {
                            try
                            {
                                decimal allPrice = 0;
                                var carIds = carts.Split(',');
                                foreach (var cart in carIds)
                                {
                                    if (cart.IsInt())
                                    {
                                        var cartId = int.Parse(cart);
                                        var carmodel = db.web_cart.FirstOrDefault(m => m.Id == cartId && m.UerId == user.Id);
                                        if (carmodel != null)
                                        {
                                            var activewordmodel = db.web_word.FirstOrDefault(m => m.Id == carmodel.WordId);
                                            if (activewordmodel != null)
                                            {
                                                if (!PubVar.GetWordUserBuyState(user.Id, carmodel.WordId))
                                                {
                                                    allPrice += activewordmodel.Price;
                                                }
                                                db.web__userprintorderdetial.Add(new Context.web__userprintorderdetial
                                                {
                                                    OrderId = order.Id,
                                                    Md5No = Guid.NewGuid().ToString("N"),
                                                    WordId = carmodel.WordId,
                                                    FilesUrl = activewordmodel.FileUrl,
                                                    FilesMd5 = StringHelper.GetMd5HashFromFile(
                                                        Server.MapPath($"~{activewordmodel.FileUrl}")),
                                                    PrinterOrderNo = "",
                                                    PrintPage = activewordmodel.Pages,
                                                    PrintSum = carmodel.Sum,
                                                    PrintPrice = 0,
                                                    PrintState = 0
                                                });
                                                db.web_cart.Remove(carmodel);
                                            }
                                        }
                                    }

                                }
                                order.WordPrice = allPrice;
                                return db.SaveChanges() <= 0 ? Json(new JsonMsg().TransmitResult(false, "订单创建失败，请刷新页面重试！")) : Json(new JsonMsg().TransmitResult(true, "订单创建成功", order.Id));
                            }
                            catch (Exception e)
                            {
                                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, $"【打印订单创建失败:{carts}】：{e}");
                                // Only the order is removed: the lines and cart removals queued before the failure are dropped first.
                                foreach (var entry in db.ChangeTracker.Entries().ToList()) entry.State = entry.State == System.Data.Entity.EntityState.Added ? System.Data.Entity.EntityState.Detached : System.Data.Entity.EntityState.Unchanged;
                                db.web_userprintorder.Remove(order);
                                db.SaveChanges();
                                return Json(new JsonMsg().TransmitResult(false, "订单创建失败，请刷新页面重试！"));
                            }
                        }

                        return Json(new JsonMsg().TransmitResult(false, "订单创建失败，请刷新页面重试！"));
                        #endregion
                    }
                    return Json(new JsonMsg().TransmitResult(false, "您未选择任何资料！"));
                }
                return Json(new JsonMsg().TransmitResult(false, "登录信息过期，请刷新该页面！"));
            }
        }

        #region 选择打印机
        /// <summary>
        /// 选择打印机
        /// </summary>
        /// <param name="id">订单ID</param>
        /// <returns></returns>
        public ActionResult SelectPrinter(int? id)
        {
            PubVar.UserLoginState($"/AoPrinter/SelectPrinter/{id}");
            using (var db = new Context.SPContext())
            {
                if (id > 0)
                {
                    var allPrints = db.x_syvenia_printers.Where(m => m.Enabled == 1 && !string.IsNullOrEmpty(m.Point) && m.Point != "NULL").ToList();

                    var sbPoint = new StringBuilder();
                    var sbMarkers = new StringBuilder();
                    var sbInfoWindow = new StringBuilder();

                    if (allPrints.Any())
                    {
                        var num = 0;
                        foreach (var print in allPrints)
                        {
                            sbPoint.Append($"new BMap.Point({print.Point}),");
                            sbMarkers.Append($"var marker{print.Id} = new BMap.Marker(point[{num}], {{ icon: myIcon }}); marker{print.Id}.setZIndex(1); map.addOverlay(marker{print.Id});");
                            sbInfoWindow.Append($"var infoWindow{print.Id} = new BMap.InfoWindow(\"<div style='line-height:1.8em;font-size:11px;'><b>地址：</b>{print.Address}</br><b>电话：</b>{print.Tel}</br><a style='text-decoration:none;color:#2679BA;float:right' href='/AoPrinter/BuyWordOk/{id}?printer={print.Mac}'>选择本打印机>></a></div>\", {{ title: '<span style=\"font-size:14px;color:#0A8021\">{print.Name}</span>' }});marker{print.Id}.addEventListener(\"click\", function () {{ this.openInfoWindow(infoWindow{print.Id}); }});");
                            num += 1;
                        }
                    }

                    ViewBag.sbPoint = sbPoint.ToString().TrimEnd(',');
                    ViewBag.sbMarkers = sbMarkers.ToString();
                    ViewBag.sbinfoWindows = sbInfoWindow.ToString();

                    return View(allPrints);
                }
                return Redirect("/Error/Index/打印订单信息不存在");
            }
        }

        /// <summary>
        /// 选择哦耶打印机
        /// </summary>
        /// <param name="id">订单ID</param>
        /// <returns></returns>
        public ActionResult SelectOyePrinter(int? id)
        {
            PubVar.UserLoginState($"/AoPrinter/SelectOyePrinter/{id}");
            using (var db = new Context.SPContext())
            {
                if (id > 0)
                {
                    var reqUrl = HttpContext.Request.RequestContext.HttpContext.Request.Url.AbsoluteUri;

                    var jssdkUiPackage = Senparc.Weixin.MP.Helpers.JSSDKHelper.GetJsSdkUiPackage(WxAppId, WxAppSecret, reqUrl);
                    ViewBag.jssdkUiPackage = jssdkUiPackage;

                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    ViewBag.myPrints = db.web_userprinters.Where(m => m.UerId == user.Id)
                        .OrderByDescending(m => m.Sort).ToList();
                    ViewBag.id = id;

                    return View();
                }
                return Redirect("/Error/Index/打印订单信息不存在");
            }
        }

        /// <summary>
        /// 获取打印机列表
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        public JsonResult GetPrinterList(string lat, string lng)
        {
            if (PubVar.UserIsLogin())
            {
                if (PublicCommand.ValidataCommand.CreateInstance().isString(lat, lng))
                {
                    using (var db = new Context.SPContext())
                    {
                        var printList = db.x_syvenia_printers.Where(m => m.PublicUse == 1 && !string.IsNullOrEmpty(m.Point) && m.Point != "NULL").ToList();
                        var resultList = new List<Code.Models.OyePrinter>();
                        var points = new List<String>();

                        if (printList.Any())
                        {
                            foreach (var print in printList)
                            {
                                resultList.Add(new Code.Models.OyePrinter
                                {
                                    mac = print.Mac,
                                    state = print.Enabled,
                                    name = print.Name,
                                    address = print.Address,
                                    point = print.Point,
                                    distance = MapHelper.DistanceOfTwoPoints($"{lng},{lat}", print.Point, MapHelper.GaussSphere.Wgs84)
                                });
                                points.Add(print.Point);
                            }
                            var fd = resultList.OrderBy(m => m.distance);
                            var sb = new StringBuilder();
                            foreach (var p in fd)
                            {
                                var cate = "<div class=\"ui-col m-a bb\">正常</div>";
                                if (p.state == 2)
                                    cate = "<div class=\"ui-col m-a aa\">维护中</div>";
                                if (p.state == 0)
                                    cate = "<div class=\"ui-col m-a aa\">已下线</div>";

                                sb.Append($"<li data-state=\"{p.state}\" data-td=\"2\" data-no=\"{p.mac}\" data-name=\"{p.name}\" data-point=\"{p.point}\" data-address=\"{p.address}\"><div class=\"ui-row-flex ui-whitespace\">{cate}<div class=\"ui-col ui-col-3 m-b\"><p class=\"ui-nowrap title\">{p.name}</p><p class=\"ui-nowrap\">{p.address}</p></div></div></li>");
                            }
                            return Json(new JsonMsg().TransmitResult(true, sb.ToString(), points));
                        }
                        return Json(new JsonMsg().TransmitResult(false, "当前没有可以的打印机"));
                    }
                }
                return Json(new JsonMsg().TransmitResult(false, "经纬度坐标不能为空"));
            }
            return Json(new JsonMsg().TransmitResult(false, "登录信息过期，请刷新该页面！"));
        }

        /// <summary>
        /// 按照关键字获取打印机列表
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public JsonResult GetPrinterListByKey(string key)
        {
            if (PubVar.UserIsLogin())
            {
                if (PublicCommand.ValidataCommand.CreateInstance().isString(key))
                {
                    using (var db = new Context.SPContext())
                    {
                        var printList = db.x_syvenia_printers.Where(m => m.PublicUse == 1 && !string.IsNullOrEmpty(m.Point) && m.Point != "NULL" && (m.Name.Contains(key) || m.Address.Contains(key))).ToList();


                        if (printList.Any())
                        {
                            var points = new List<String>();
                            var sb = new StringBuilder();
                            foreach (var p in printList)
                            {
                                points.Add(p.Point);
                                var cate = "<div class=\"ui-col m-a bb\">正常</div>";
                                if (p.Enabled == 2)
                                    cate = "<div class=\"ui-col m-a aa\">维护中</div>";
                                if (p.Enabled == 0)
                                    cate = "<div class=\"ui-col m-a aa\">已下线</div>";

                                sb.Append($"<li data-state=\"{p.Enabled}\" data-td=\"2\" data-no=\"{p.Mac}\" data-name=\"{p.Name}\" data-point=\"{p.Point}\" data-address=\"{p.Address}\"><div class=\"ui-row-flex ui-whitespace\">{cate}<div class=\"ui-col ui-col-3 m-b\"><p class=\"ui-nowrap title\">{p.Name}</p><p class=\"ui-nowrap\">{p.Address}</p></div></div></li>");
                            }
                            return Json(new JsonMsg().TransmitResult(true, sb.ToString(), points));
                        }
                        return Json(new JsonMsg().TransmitResult(false, "暂无相关打印机"));
                    }
                }
                return Json(new JsonMsg().TransmitResult(false, "关键字不能为空"));
            }
            return Json(new JsonMsg().TransmitResult(false, "登录信息过期，请刷新该页面！"));
        }

        /// <summary>
        /// 获取所有打印机列表
        /// </summary>
        /// <returns></returns>
        public JsonResult GetAllPrinterList()
        {
            if (PubVar.UserIsLogin())
            {
                using (var db = new Context.SPContext())
                {
                    var printList =
                    db.x_syvenia_printers.Where(
                        m => m.PublicUse == 1 && !string.IsNullOrEmpty(m.Point) && m.Point != "NULL").ToList();
                    var points = new List<String>();

                    if (printList.Any())
                    {
                        foreach (var print in printList)
                        {
                            points.Add(print.Point);
                        }
                        return Json(new JsonMsg().TransmitResult(true, "所有打印机获取成功", points));
                    }
                    return Json(new JsonMsg().TransmitResult(false, "当前没有可以的打印机"));
                }
            }
            return Json(new JsonMsg().TransmitResult(false, "登录信息过期，请刷新该页面！"));
        }
        #endregion

        #region 购买资料
        /// <summary>
        /// 购买资料
        /// </summary>
        public ActionResult BuyWord(int? id)
        {
            var printermac = Request.Params["printer"];

            if (!string.IsNullOrEmpty(printermac) && printermac.IsInt())
            {
                PubVar.UserLoginState($"/AoPrinter/BuyWord/{id}?printer={printermac}");
                using (var db = new Context.SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    ViewBag.user = user;
                    if (id > 0)
                    {
                        var order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                        if (order != null)
                        {
                            var printDetails = db.web__userprintorderdetial.Where(m => m.OrderId == id).ToList();
                            if (printDetails.Any())
                            {
                                #region 一通道打印机
                                var pid = int.Parse(printermac);
                                var print = LiYinPrint.Api.Query.GetPrinter(pid);
                                if (print != null)
                                {
                                    order.PrinterNo = printermac;
                                    order.PrinterName = print.printerName;
                                    order.Lng = print.lon.ToString(CultureInfo.InvariantCulture);
                                    order.Lat = print.lat.ToString(CultureInfo.InvariantCulture);
                                    order.tongdao = 1;
                                    #region 订单信息
                                    decimal wordPrice = 0;
                                    decimal allPrice = 0;
                                    var pageAndTypes = new { PagerType = "A4", PagerColor = "黑白", PagerDuplex = "单面" };
                                    var setting = LiYinPrint.Api.Query.GetPrinterSetting(pid);
                                    if (setting != null)
                                    {
                                        pageAndTypes = new { PagerType = setting.page.Split(',')[0], PagerColor = setting.colour.Split(',')[0], PagerDuplex = setting.duplex.Split(',')[0] };
                                    }
                                    var priceAll = LiYinPrint.Api.Query.GetPrinterPrice(print.printingid, print.printerId, pageAndTypes.PagerColor, pageAndTypes.PagerType, pageAndTypes.PagerDuplex);
                                    order.price = priceAll;
                                    var danjia = decimal.Parse(priceAll.ToString()) / 100;
                                    var fCount = 0;
                                    foreach (var item in printDetails)
                                    {
                                        if (item.WordId > 0)
                                        {
                                            var activeWord = db.web_word.FirstOrDefault(m => m.Id == item.WordId);
                                            var wPage = activeWord?.Pages ?? 0;
                                            if (pageAndTypes.PagerDuplex.Contains("双面"))
                                            {
                                                wPage = wPage % 2 == 0 ? wPage / 2 : wPage / 2 + 1;
                                            }
                                            if (activeWord != null)
                                            {
                                                if (PubVar.IsFreePrint(activeWord.isFreePrint, activeWord.Id, user.Id))
                                                {
                                                    if (item.PrintSum > 1)
                                                    {
                                                        var meprice = (decimal.Parse(wPage.ToString()) * (item.PrintSum - 1)) * danjia;
                                                        allPrice += meprice;
                                                        item.PrintPrice = meprice;
                                                    }
                                                    fCount += 1;
                                                }
                                                else
                                                {
                                                    var meprice = (decimal.Parse(wPage.ToString()) * item.PrintSum) * danjia;
                                                    allPrice += meprice;
                                                    item.PrintPrice = meprice;
                                                }
                                            }
                                            if (order.PorP == 1)
                                            {
                                                if (activeWord != null)
                                                    if (!PubVar.GetWordUserBuyState(user.Id, item.WordId))
                                                    {
                                                        wordPrice += activeWord.Price;
                                                    }
                                            }
                                        }
                                        else
                                        {
                                            var meprice = (decimal.Parse(item.PrintPage.ToString()) * item.PrintSum) * danjia;
                                            allPrice += meprice;
                                            item.PrintPrice = meprice;
                                        }
                                    }
                                    order.WordPrice = wordPrice;
                                    order.PrintPrice = allPrice;
                                    db.SaveChanges();

                                    ViewBag.freePrintNum = fCount;
                                    ViewBag.freePrint = (printDetails.Count == fCount ? 1 : 0);
                                    ViewBag.orderDetails = printDetails;
                                    ViewBag.wordPrice = wordPrice;
                                    ViewBag.printPrice = allPrice;
                                    ViewBag.allPrice = (wordPrice + allPrice).ToString("F2");
                                    ViewBag.danjia = danjia;
                                    #endregion
                                    #region 储值卡
                                    ViewBag.isPayBalance = false;
                                    ViewBag.balance = "0.00";
                                    ViewBag.cardBalance = "0.00";
                                    int cost = (int)(wordPrice * 100 + allPrice * 100);
                                    List<RechargeCard> cards = UserCenterHelper.GetUserRechargeCardList(print.printingid, user.unionId);
                                    if (cards != null && cards.Count > 0)
                                    {
                                        int accountBalance = cards.Sum(m => m.Balance);
                                        if (accountBalance >= cost)
                                        {
                                            RechargeCardConsumeResult result = UserCenterHelper.calcDeductionFee(user.unionId, print.printingid, order.OrderNo, cost);
                                            if (result.State)
                                            {
                                                ViewBag.isPayBalance = true;
                                                ViewBag.balance = string.Format("{0:F}", (decimal)result.Money / new decimal(100));
                                                ViewBag.cardBalance = string.Format("{0:F}", (decimal)accountBalance / new decimal(100));
                                            }
                                        }
                                    }
                                    #endregion
                                    return View(order);
                                }
                                return Redirect("/Error/Index/打印机不存在");
                                #endregion
                            }
                            return Redirect("/Error/Index/打印订单信息不存在");
                        }
                        return Redirect("/Error/Index/订单信息错误");
                    }
                    return Redirect("/Error/Index/打印订单信息不存在");
                }
            }
            return Redirect("/Error/Index/未选择打印机");
        }

        /// <summary>
        /// 购买资料
        /// </summary>
        public ActionResult BuyWordOk(int? id)
        {
            var printermac = Request.Params["printer"];
            var td = 1;
            if (!string.IsNullOrEmpty(Request.Params["td"]) && Request.Params["td"].IsInt())
            {
                td = int.Parse(Request.Params["td"]);
            }
            else
            {
                if (printermac.IsInt())
                    td = 1;
                else
                    td = 2;
            }

            if (!string.IsNullOrEmpty(printermac))
            {
                PubVar.UserLoginState($"/AoPrinter/BuyWordOk/{id}?printer={printermac}");
                using (var db = new Context.SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    if (id > 0)
                    {
                        var order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                        if (order != null)
                        {
                            var printDetails = db.web__userprintorderdetial.Where(m => m.OrderId == id).ToList();
                            if (printDetails.Any())
                            {
                                if (td == 2)
                                {
                                    #region 一哦耶打印机
                                    var printer = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == printermac);
                                    if (printer != null)
                                    {
                                        order.PrinterNo = printer.Mac;
                                        order.PrinterName = printer.Name;
                                        order.tongdao = 2;
                                        order.Lng = "0";
                                        order.Lat = "0";
                                        decimal wordPrice = 0;
                                        decimal allPrice = 0;
                                        var danjia = decimal.Parse(printer.Price.ToString()) / 100;
                                        foreach (var item in printDetails)
                                        {
                                            if (item.WordId > 0)
                                            {
                                                var activeWord = db.web_word.FirstOrDefault(m => m.Id == item.WordId);
                                                if (activeWord != null && activeWord.isFreePrint == 0)
                                                {
                                                    var meprice = activeWord.Pages * item.PrintSum * danjia;
                                                    allPrice += meprice;
                                                    item.PrintPrice = meprice;
                                                }
                                                if (order.PorP == 1)
                                                {
                                                    if (activeWord != null)
                                                        if (!PubVar.GetWordUserBuyState(user.Id, item.WordId))
                                                        {
                                                            wordPrice += activeWord.Price;
                                                        }
                                                }
                                            }
                                            else
                                            {
                                                var meprice = int.Parse(item.PrintPage.ToString()) * item.PrintSum * danjia;
                                                allPrice += meprice;
                                                item.PrintPrice = meprice;
                                            }
                                        }
                                        order.WordPrice = wordPrice;
                                        order.PrintPrice = allPrice;
                                        db.SaveChanges();

                                        ViewBag.orderDetails = printDetails;
                                        ViewBag.wordPrice = wordPrice;
                                        ViewBag.printPrice = allPrice;
                                        ViewBag.allPrice = wordPrice + allPrice;
                                        ViewBag.danjia = danjia;
                                        return View(order);
                                    }
                                    return Redirect("/Error/Index/打印机不存在");
                                    #endregion
                                }
                                else
                                {
                                    #region 一通道打印机
                                    var pid = int.Parse(printermac);
                                    var print = LiYinPrint.Api.Query.GetPrinter(pid);
                                    if (print != null)
                                    {
                                        order.PrinterNo = printermac;
                                        order.PrinterName = print.printerName;
                                        order.Lng = print.lon.ToString(CultureInfo.InvariantCulture);
                                        order.Lat = print.lat.ToString(CultureInfo.InvariantCulture);
                                        order.tongdao = 1;
                                        #region 订单信息
                                        decimal wordPrice = 0;
                                        decimal allPrice = 0;
                                        var pageAndTypes = new { PagerType = "A4", PagerColor = "黑白", PagerDuplex = "单面" };
                                        var setting = LiYinPrint.Api.Query.GetPrinterSetting(pid);
                                        if (setting != null)
                                        {
                                            pageAndTypes = new { PagerType = setting.page.Split(',')[0], PagerColor = setting.colour.Split(',')[0], PagerDuplex = setting.duplex.Split(',')[0] };
                                        }
                                        var priceAll = LiYinPrint.Api.Query.GetPrinterPrice(print.printingid, print.printerId, pageAndTypes.PagerColor, pageAndTypes.PagerType, pageAndTypes.PagerDuplex);
                                        var danjia = decimal.Parse(priceAll.ToString()) / 100;
                                        foreach (var item in printDetails)
                                        {
                                            if (item.WordId > 0)
                                            {
                                                var activeWord = db.web_word.FirstOrDefault(m => m.Id == item.WordId);

                                                var wPage = activeWord?.Pages ?? 0;
                                                if (pageAndTypes.PagerDuplex.Contains("双面"))
                                                {
                                                    wPage = wPage % 2 == 0 ? wPage / 2 : wPage / 2 + 1;
                                                }

                                                if (activeWord != null && activeWord.isFreePrint == 0)
                                                {
                                                    var meprice = (decimal.Parse(wPage.ToString()) * item.PrintSum) * danjia;
                                                    allPrice += meprice;
                                                    item.PrintPrice = meprice;
                                                }
                                                if (order.PorP == 1)
                                                {
                                                    if (activeWord != null)
                                                        if (!PubVar.GetWordUserBuyState(user.Id, item.WordId))
                                                        {
                                                            wordPrice += activeWord.Price;
                                                        }
                                                }
                                            }
                                            else
                                            {
                                                var meprice = (decimal.Parse(item.PrintPage.ToString()) * item.PrintSum) * danjia;
                                                allPrice += meprice;
                                                item.PrintPrice = meprice;
                                            }
                                        }
                                        order.WordPrice = wordPrice;
                                        order.PrintPrice = allPrice;
                                        db.SaveChanges();

                                        ViewBag.orderDetails = printDetails;
                                        ViewBag.wordPrice = wordPrice;
                                        ViewBag.printPrice = allPrice;
                                        ViewBag.allPrice = wordPrice + allPrice;
                                        ViewBag.danjia = danjia;
                                        #endregion
                                        return View(order);
                                    }
                                    return Redirect("/Error/Index/打印机不存在");
                                    #endregion
                                }
                            }
                            return Redirect("/Error/Index/打印订单信息不存在");
                        }
                        return Redirect("/Error/Index/订单信息错误");
                    }
                    return Redirect("/Error/Index/打印订单信息不存在");
                }
            }
            return Redirect("/Error/Index/未选择打印机");
        }
        #endregion

        #region 优惠券
        /// <summary>
        /// 获取优惠券列表
        /// </summary>
        /// <returns></returns>
        public ActionResult GetCoupons(int id, string mac, int couponId = 0)
        {
            using (var db = new Context.SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (id > 0)
                {
                    var order = db.web_userprintorder.FirstOrDefault(m => m.Id == id);
                    if (order != null)
                    {
                        var pid = int.Parse(mac);
                        var print = LiYinPrint.Api.Query.GetPrinter(pid);
                        if (print != null)
                        {
                            var newCouponsApiResult = UserCenterHelper.GetOrderUseCouponList(user.unionId, print.printingid, int.Parse((order.PrintPrice * 100).ToString("F0")));
                            if (newCouponsApiResult != null && newCouponsApiResult.Any())
                            {
                                var sb = new StringBuilder();
                                foreach (var coupon in newCouponsApiResult)
                                {
                                    if (coupon.UseMode == 0 || coupon.UseMode == 3)
                                    {
                                        var cls = couponId == coupon.Id ? "on" : "";
                                        if (coupon.Type == 1) //金额券
                                        {
                                            sb.Append($"<li class=\"{cls}\" onclick=\"selectCoupon(this,{coupon.Id})\" data-type=\"{coupon.UseMode}\">" +
                                                                    $"<div class=\"cone\">" +
                                                                        $"<div class=\"d2\">金额券</div>" +
                                                                        $"<div class=\"d1\">" +
                                                                            $"<div><span>{coupon.ReductionMoneyStr}</span><span>元</span></div>" +
                                                                            $"<div>" +
                                                                                $"<p>满{coupon.SatisfyMoneyStr}元可用</p>" +
                                                                                $"<p>{coupon.CouponName}</p>" +
                                                                            $"</div>" +
                                                                        $"</div>" +
                                                                        $"<div class=\"d3\"><p>{coupon.CouponTimeStart} ~ {coupon.CouponTimeEnd}（{coupon.UseModeStr}）</p></div>" +
                                                                    $"</div>" +
                                                                $"</li>");
                                        }
                                        else//纸张券
                                        {
                                            sb.Append($"<li class=\"{cls}\" onclick=\"selectCoupon(this,{coupon.Id})\" data-type=\"{coupon.UseMode}\">" +
                                                                $"<div class=\"cone\">" +
                                                                    $"<div class=\"d2\">纸张券</div>" +
                                                                    $"<div class=\"d1\">" +
                                                                        $"<div><span>{coupon.GivePaperCount}</span><span>张</span></div>" +
                                                                        $"<div>" +
                                                                            $"<p>{coupon.MediaType} {coupon.PageSize} {coupon.Color} {coupon.Duplex}</p>" +
                                                                            $"<p>{coupon.CouponName}</p>" +
                                                                        $"</div>" +
                                                                    $"</div>" +
                                                                    $"<div class=\"d3\"><p>{coupon.CouponTimeStart} ~ {coupon.CouponTimeEnd}（{coupon.UseModeStr}）</p></div>" +
                                                                $"</div>" +
                                                            $"</li>");
                                        }
                                    }
                                }
                                return Json(new JsonMsg().TransmitResult(true, sb.ToString()));
                            }
                            return Json(new JsonMsg().TransmitResult(false, "暂无可用优惠券"));
                        }
                        return Json(new JsonMsg().TransmitResult(false, "打印机不存在！"));
                    }
                    return Json(new JsonMsg().TransmitResult(false, "打印订单信息不存在！"));
                }
                return Json(new JsonMsg().TransmitResult(false, "打印订单信息不存在！"));
            }
        }
        #endregion
        #region 获取数据
        /// <summary>
        /// 获取订单信息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="td"></param>
        /// <param name="mac"></param>
        /// <param name="copies"></param>
        /// <param name="type"></param>
        /// <param name="color"></param>
        /// <param name="duplex"></param>
        /// <param name="direction"></param>
        /// <param name="multi"></param>
        /// <param name="couponId"></param>
        /// <returns></returns>
        public JsonResult GetOrderMoney(int id, int td, string mac, int copies, string type, string color, string duplex, string direction, int multi, int couponId = 0)
        {
            using (var db = new Context.SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (td == 1)
                {
                    #region 一通道打印机
                    var print = LiYinPrint.Api.Query.GetPrinter(int.Parse(mac));
                    if (print != null)
                    {
                        var order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                        if (order != null)
                        {
                            order.pageType = type;
                            order.colour = color;
                            order.duplex = duplex;
                            order.direction = direction;
                            order.multi = multi;
                            var printDetails = db.web__userprintorderdetial.Where(m => m.OrderId == id).ToList();
                            if (printDetails.Any())
                            {
                                #region 订单信息
                                decimal wordPrice = 0;
                                decimal allPrice = 0;

                                var priceAll = LiYinPrint.Api.Query.GetPrinterPrice(print.printingid, print.printerId, color, type, duplex);
                                var danjia = decimal.Parse(priceAll.ToString()) / 100;
                                foreach (var item in printDetails)
                                {
                                    item.PrintSum = copies;
                                    if (item.WordId > 0)
                                    {
                                        var activeWord = db.web_word.FirstOrDefault(m => m.Id == item.WordId);
                                        if (activeWord != null)
                                        {
                                            if (PubVar.IsFreePrint(activeWord.isFreePrint, activeWord.Id, user.Id))
                                            {
                                                if (copies > 1)
                                                {
                                                    int a = activeWord.Pages % multi == 0
                                                            ? activeWord.Pages / multi
                                                            : activeWord.Pages / multi + 1;
                                                    if (duplex.Contains("双面"))
                                                    {
                                                        a = a % 2 == 0 ? a / 2 : a / 2 + 1;
                                                    }
                                                    var me = (decimal.Parse((a * (copies - 1)).ToString()) * danjia);
                                                    allPrice += me;
                                                    item.PrintPrice = me;
                                                }
                                            }
                                            else
                                            {
                                                int a = activeWord.Pages % multi == 0
                                                        ? activeWord.Pages / multi
                                                        : activeWord.Pages / multi + 1;

                                                if (duplex.Contains("双面"))
                                                {
                                                    a = a % 2 == 0 ? a / 2 : a / 2 + 1;
                                                }

                                                var me = (decimal.Parse((a * copies).ToString()) * danjia);
                                                allPrice += me;
                                                item.PrintPrice = me;
                                            }
                                        }

                                        if (order.PorP == 1)
                                        {
                                            if (activeWord != null)
                                                if (!PubVar.GetWordUserBuyState(user.Id, item.WordId))
                                                {
                                                    wordPrice += activeWord.Price;
                                                }
                                        }
                                    }
                                    else
                                    {
                                        int a = int.Parse(item.PrintPage.ToString()) % multi != 0
                                                ? int.Parse(item.PrintPage.ToString()) / multi + 1
                                                : int.Parse(item.PrintPage.ToString()) / multi;
                                        if (duplex.Contains("双面"))
                                        {
                                            a = a % 2 == 0 ? a / 2 : a / 2 + 1;
                                        }
                                        var me = (decimal.Parse((a * copies).ToString()) * danjia);
                                        allPrice += me;
                                        item.PrintPrice = me;
                                    }
                                }
                                order.WordPrice = wordPrice;
                                order.PrintPrice = allPrice;

                                var y = allPrice * 100;
                                int fee = int.Parse(y.ToString("F0"));

                                int couponMoney = 0;
                                decimal paymentMoney = allPrice;
                                string couponMoneyStr = "0元";

                                if (couponId > 0)
                                {
                                    NewCouponInfo coupon = UserCenterHelper.GetUserNewCouponInfo(couponId);
                                    if (coupon != null)
                                    {
                                        if (coupon.Type == 1)
                                        {
                                            couponMoneyStr = $"{coupon.ReductionMoneyStr}元";
                                            if (fee >= coupon.SatisfyMoney)
                                            {
                                                if (fee > coupon.ReductionMoney)
                                                {
                                                    couponMoney = fee - coupon.ReductionMoney;
                                                    paymentMoney = Convert.ToDecimal(fee - coupon.ReductionMoney) / 100;
                                                }
                                                else
                                                {
                                                    paymentMoney = 0;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (type == coupon.PageSize && color == coupon.Color && duplex.Contains(coupon.Duplex))
                                            {
                                                couponMoneyStr = $"{coupon.GivePaperCount}张";
                                                int total = coupon.GivePaperCount;
                                                int eachPrice = int.Parse((danjia * 100).ToString("F0"));
                                                couponMoney = total * eachPrice;
                                                if (fee > couponMoney)
                                                {
                                                    paymentMoney = Convert.ToDecimal(fee - couponMoney) / 100;
                                                }
                                                else
                                                {
                                                    paymentMoney = 0;
                                                }
                                            }
                                            else
                                            {
                                                return Json(new JsonMsg().TransmitResult(false, "优惠券不满足打印条件！"));
                                            }
                                        }
                                    }
                                }

                                #region 计算储值卡消费情况
                                db.SaveChanges();
                                bool isPayBalance = false;
                                string balance = "0.00";
                                string cardBalance = "0.00";


                                var cost = (int)((wordPrice * 100) + (allPrice * 100));
                                List<RechargeCard> cards = UserCenterHelper.GetUserRechargeCardList(print.printingid, user.unionId);
                                if (cards != null && cards.Count > 0)
                                {
                                    int accountBalance = cards.Sum(m => m.Balance);
                                    if (accountBalance >= cost)
                                    {
                                        RechargeCardConsumeResult result = UserCenterHelper.calcDeductionFee(user.unionId, print.printingid, order.OrderNo, cost);
                                        if (result.State)
                                        {
                                            isPayBalance = true;
                                            balance = string.Format("{0:F}", (decimal)result.Money / new decimal(100));
                                            cardBalance = string.Format("{0:F}", (decimal)accountBalance / new decimal(100));
                                        }
                                    }
                                }
                                #endregion

                                return Json(new JsonMsg().TransmitResult(true, "SUCCESS", new
                                {
                                    danjiaStr = $"{Convert.ToDouble(danjia):0.00}",
                                    dyfStr = $"{Convert.ToDouble(wordPrice):0.00}",
                                    dyzfStr = $"{Convert.ToDouble(allPrice):0.00}",
                                    youhuijiaStr = $"{Convert.ToDouble(paymentMoney):0.00}",
                                    alljiaStr = $"￥{Convert.ToDouble(paymentMoney + wordPrice):0.00}",
                                    couponMoneyStr,
                                    couponMoney,
                                    isPayBalance,
                                    balance,
                                    cardBalance

                                }));
                                #endregion
                            }
                            return Json(new JsonMsg().TransmitResult(false, "订单信息错误！"));
                        }
                        return Json(new JsonMsg().TransmitResult(false, "订单信息错误！"));
                    }
                    return Json(new JsonMsg().TransmitResult(false, "打印机不存在！"));
                    #endregion
                }
                else
                {
                    #region 一哦耶打印机
                    var print = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
                    if (print != null)
                    {
                        var order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                        if (order != null)
                        {
                            order.pageType = type;
                            order.colour = color;
                            order.duplex = duplex;
                            order.direction = direction;
                            order.multi = multi;
                            var printDetails = db.web__userprintorderdetial.Where(m => m.OrderId == id).ToList();
                            if (printDetails.Any())
                            {
                                #region 订单信息
                                decimal wordPrice = 0;
                                decimal allPrice = 0;
                                var danjia = decimal.Parse(print.Price.ToString()) / 100;
                                foreach (var item in printDetails)
                                {
                                    item.PrintSum = copies;
                                    if (item.WordId > 0)
                                    {
                                        var activeWord = db.web_word.FirstOrDefault(m => m.Id == item.WordId);
                                        if (activeWord != null)
                                        {
                                            if (PubVar.IsFreePrint(activeWord.isFreePrint, activeWord.Id, user.Id))
                                            {
                                                if (copies > 1)
                                                {
                                                    int a = activeWord.Pages % multi == 0
                                                            ? activeWord.Pages / multi
                                                            : activeWord.Pages / multi + 1;
                                                    if (duplex.Contains("双面"))
                                                    {
                                                        a = a % 2 == 0 ? a / 2 : a / 2 + 1;
                                                    }
                                                    var me = (decimal.Parse((a * (copies - 1)).ToString()) * danjia);
                                                    allPrice += me;
                                                    item.PrintPrice = me;
                                                }
                                            }
                                            else
                                            {
                                                int a = activeWord.Pages % multi == 0
                                                        ? activeWord.Pages / multi
                                                        : activeWord.Pages / multi + 1;
                                                if (duplex.Contains("双面"))
                                                {
                                                    a = a % 2 == 0 ? a / 2 : a / 2 + 1;
                                                }
                                                var me = (decimal.Parse((a * copies).ToString()) * danjia);
                                                allPrice += me;
                                                item.PrintPrice = me;
                                            }
                                        }
                                        if (order.PorP == 1)
                                        {
                                            if (activeWord != null)
                                                if (!PubVar.GetWordUserBuyState(user.Id, item.WordId))
                                                {
                                                    wordPrice += activeWord.Price;
                                                }
                                        }
                                    }
                                    else
                                    {
                                        int a = int.Parse(item.PrintPage.ToString()) % multi == 0
                                                ? int.Parse(item.PrintPage.ToString()) / multi
                                                : int.Parse(item.PrintPage.ToString()) / multi + 1;
                                        if (duplex.Contains("双面"))
                                        {
                                            a = a % 2 == 0 ? a / 2 : a / 2 + 1;
                                        }
                                        var me = (decimal.Parse((a * item.PrintSum).ToString()) * danjia);
                                        allPrice += me;
                                        item.PrintPrice = me;
                                    }
                                }

                                order.WordPrice = wordPrice;
                                order.PrintPrice = allPrice;
                                db.SaveChanges();
                                return Json(new JsonMsg().TransmitResult(true, "SUCCESS", new
                                {
                                    danjiaStr = $"{Convert.ToDouble(danjia):0.00}",
                                    alljiaStr = $"￥{Convert.ToDouble(wordPrice + allPrice):0.00}",
                                }));
                                #endregion
                            }
                            return Json(new JsonMsg().TransmitResult(false, "订单信息错误！"));
                        }
                        return Json(new JsonMsg().TransmitResult(false, "订单信息错误！"));
                    }
                    return Json(new JsonMsg().TransmitResult(false, "打印机不存在！"));

                    #endregion
                }
            }
        }
        #endregion

        #region 支付订单

        /// <summary>
        /// 支付打印订单
        /// </summary>
        public JsonResult PayPrint(int id, int couponId = 0)
        {
            using (var db = new Context.SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                var activeOrder = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                if (activeOrder != null)
                {
                    var pressId = 0;

                    try
                    {
                        if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                        {
                            pressId = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                        }
                    }
                    catch (Exception)
                    {

                    }

                    var Entranceid = 0;
                    try
                    {
                        var ea = SessionHelper.Get(PubVar.SessionEntranceApp);

                        if (!string.IsNullOrEmpty(ea))
                        {
                            if (ea.IsInt())
                            {
                                Entranceid = int.Parse(ea);
                            }
                        }
                    }
                    catch
                    {
                        Entranceid = 0;
                    }


                    var wxorder = new Context.web_userwxorder
                    {
                        OrderNo = string.Concat(DateTime.Now.ToString("yyMMddHHmmss"),
                            Senparc.Weixin.TenPay.V2.TenPayUtil.BuildRandomStr(4)),
                        UerId = user.Id,
                        Balance = activeOrder.PrintPrice + activeOrder.WordPrice,
                        OrderType = 4,
                        Instroduce =
                            $"{activeOrder.PrinterNo}-{activeOrder.PrinterName}{PubVar.GetPrintSettingName(activeOrder.PrintSetting)}{PubVar.GetPrintToName(activeOrder.PorP)}资料",
                        AddTime = DateTime.Now,
                        OrderFlag = 0,
                        PrintOrderId = activeOrder.Id,
                        IsCoupon = 0,
                        CourseId = couponId,
                        WordId = 0,
                        PressId = pressId,
                        Entranceid = Entranceid
                    };

                    var print = activeOrder.tongdao == 2 ? null : LiYinPrint.Api.Query.GetPrinter(int.Parse(activeOrder.PrinterNo));
                    if (couponId > 0)
                    {
                        if (print != null)
                        {
                            var priceAll = LiYinPrint.Api.Query.GetPrinterPrice(print.printingid, print.printerId, activeOrder.colour, activeOrder.pageType, activeOrder.duplex);
                            var fee = int.Parse((activeOrder.PrintPrice * 100).ToString("F0"));
                            NewCouponInfo coupon = UserCenterHelper.GetUserNewCouponInfo(couponId);
                            if (coupon != null)
                            {
                                if (coupon.Type == 1)
                                {
                                    if (fee >= coupon.SatisfyMoney)
                                    {
                                        if (fee > coupon.ReductionMoney)
                                        {
                                            wxorder.Balance = activeOrder.WordPrice + Convert.ToDecimal(fee - coupon.ReductionMoney) / 100;
                                        }
                                        else
                                        {
                                            wxorder.Balance = activeOrder.WordPrice + 0;
                                        }
                                    }
                                    else
                                    {
                                        wxorder.CourseId = 0;
                                    }
                                }
                                else
                                {
                                    if (activeOrder.pageType == coupon.PageSize && activeOrder.colour == coupon.Color && activeOrder.duplex.Contains(coupon.Duplex))
                                    {
                                        if (fee > coupon.GivePaperCount * priceAll)
                                        {
                                            wxorder.Balance = activeOrder.WordPrice + Convert.ToDecimal(fee - coupon.GivePaperCount * priceAll) / 100;
                                        }
                                        else
                                        {
                                            wxorder.Balance = activeOrder.WordPrice + 0;
                                        }
                                    }
                                    else
                                    {
                                        wxorder.CourseId = 0;
                                    }
                                }
                                if (wxorder.CourseId > 0)
                                {
                                    activeOrder.CouponId = couponId;
                                    UserCenterHelper.SetCouponBindingNew(user.unionId, print.printingid, couponId, activeOrder.OrderNo);
                                }
                            }
                        }
                    }
                    if (wxorder.Balance <= 0)
                    {
                        wxorder.Balance = 0;
                        wxorder.OrderFlag = 1;
                        wxorder.DoTime = DateTime.Now;
                        var order = db.web_userprintorder.FirstOrDefault(m => m.Id == wxorder.PrintOrderId);
                        if (order != null)
                        {
                            order.PayFlag = 1;
                        }
                        db.web_userwxorder.Add(wxorder);
                        if (db.SaveChanges() > 0)
                        {
                            PubVar.DealFirstWordFreePrint(wxorder);
                            return Json(new JsonMsg().TransmitResult(false, "free_print", id));
                        }
                        return Json(new JsonMsg().TransmitResult(false, "支付订单提交失败！"));
                    }
                    db.web_userwxorder.Add(wxorder);
                    if (db.SaveChanges() > 0)
                    {
                        try
                        {
                            var timeStamp = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetTimestamp();
                            var nonceStr = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetNoncestr();

                            var data = new Senparc.Weixin.TenPay.V3.TenPayV3UnifiedorderRequestData(
                                WxAppId,
                                WxMchid,
                                wxorder.Instroduce,
                                wxorder.OrderNo,
                                (int)(wxorder.Balance * 100),
                                Request.UserHostAddress, WxNotifyUrl,
                                Senparc.Weixin.TenPay.TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);

                            var result = Senparc.Weixin.TenPay.V3.TenPayV3.Unifiedorder(data);

                            var package = $"prepay_id={result.prepay_id}";

                            var jsonData = new
                            {
                                appId = WxAppId,
                                timeStamp = timeStamp,
                                nonceStr = nonceStr,
                                package = package,
                                paySign = Senparc.Weixin.TenPay.V3.TenPayV3.GetJsPaySign(WxAppId, timeStamp,
                                    nonceStr, package, WxPayKey, "MD5"),
                                orderId = id
                            };
                            return Json(new JsonMsg().TransmitResult(true, "支付订单创建成功", jsonData));
                        }
                        catch (Exception e)
                        {
                            PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.微信支付错误, $"【印文打印:{id}】：{e}");
                            return Json(new JsonMsg().TransmitResult(false, "创建支付订单失败"));
                        }
                    }
                    return Json(new JsonMsg().TransmitResult(false, "支付订单提交失败！"));
                }
                return Json(new JsonMsg().TransmitResult(false, "订单信息错误！"));
            }
        }

        /// <summary>
        /// 更改选中的优惠券类型
        /// </summary>
        [HttpPost]
        public JsonResult ChangeCoupon(string mac, int couponId)
        {
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            if (user != null)
            {
                var print = LiYinPrint.Api.Query.GetPrinter(int.Parse(mac));
                if (print != null)
                {
                    bool rslt = UserCenterHelper.SetCouponType(user.unionId, print.printingid, couponId);
                    return Json(rslt
                        ? new
                        {
                            state = true,
                            msg = "优惠券类型转换成功",
                            type = 0
                        }
                        : new
                        {
                            state = false,
                            msg = "优惠券类型转换失败",
                            type = 0
                        });
                }
                return Json(new JsonMsg().TransmitResult(false, "打印机信息错误！"));
            }
            return Json(new JsonMsg().TransmitResult(false, "登录信息已过期！"));
        }

        //打印机获取储值卡二维码
        [HttpPost]
        public JsonResult GetRechargeQrCode(int id)
        {
            var print = LiYinPrint.Api.Query.GetPrinter(id);
            if (print != null)
            {
                CsharpHttpHelper.HttpHelper http = new CsharpHttpHelper.HttpHelper();
                CsharpHttpHelper.HttpItem item = new CsharpHttpHelper.HttpItem
                {
                    URL = $"https://print-api.example/Api/GetShopRechangerQrCode/{print.printingid}",
                    Method = "get",
                    Encoding = Encoding.UTF8,
                    ContentType = "\ttext",
                    PostEncoding = Encoding.UTF8,
                    Expect100Continue = false
                };
                CsharpHttpHelper.HttpResult result = http.GetHtml(item);
                if (!string.IsNullOrEmpty(result.Html))
                {
                    return Json(new JsonMsg().TransmitResult(true, result.Html));
                }
            }
            return Json(new JsonMsg().TransmitResult(false, ""));
        }


        //储值卡支付打印订单
        [HttpPost]
        public JsonResult PayPrintByBalance(int id, int couponId = 0)
        {
            using (var db = new Context.SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                var activeOrder = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                if (activeOrder != null)
                {
                    var pressId = 0;

                    try
                    {
                        if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                        {
                            pressId = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                        }
                    }
                    catch (Exception)
                    {

                    }

                    var Entranceid = 0;
                    try
                    {
                        var ea = SessionHelper.Get(PubVar.SessionEntranceApp);

                        if (!string.IsNullOrEmpty(ea))
                        {
                            if (ea.IsInt())
                            {
                                Entranceid = int.Parse(ea);
                            }
                        }
                    }
                    catch
                    {
                        Entranceid = 0;
                    }

                    var wxorder = new Context.web_userwxorder
                    {
                        OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + Senparc.Weixin.TenPay.V2.TenPayUtil.BuildRandomStr(4),
                        UerId = user.Id,
                        Balance = activeOrder.PrintPrice + activeOrder.WordPrice,
                        OrderType = 4,
                        Instroduce = $"{activeOrder.PrinterNo}-{activeOrder.PrinterName}{PubVar.GetPrintSettingName(activeOrder.PrintSetting)}{PubVar.GetPrintToName(activeOrder.PorP)}资料",
                        AddTime = DateTime.Now,
                        OrderFlag = 0,
                        PrintOrderId = activeOrder.Id,
                        IsCoupon = 0,
                        CourseId = couponId,
                        WordId = 0,
                        PressId = pressId,
                        Entranceid = Entranceid
                    };
                    var print = activeOrder.tongdao == 2 ? null : LiYinPrint.Api.Query.GetPrinter(int.Parse(activeOrder.PrinterNo));
                    if (couponId > 0)
                    {
                        if (print != null)
                        {
                            var priceAll = LiYinPrint.Api.Query.GetPrinterPrice(print.printingid, print.printerId, activeOrder.colour, activeOrder.pageType, activeOrder.duplex);
                            var fee = int.Parse((activeOrder.PrintPrice * 100).ToString("F0"));
                            NewCouponInfo coupon = UserCenterHelper.GetUserNewCouponInfo(couponId);
                            if (coupon != null)
                            {
                                if (coupon.Type == 1)
                                {
                                    if (fee >= coupon.SatisfyMoney)
                                    {
                                        if (fee > coupon.ReductionMoney)
                                        {
                                            wxorder.Balance = activeOrder.WordPrice + Convert.ToDecimal(fee - coupon.ReductionMoney) / 100;
                                        }
                                        else
                                        {
                                            wxorder.Balance = activeOrder.WordPrice + 0;
                                        }
                                    }
                                    else
                                    {
                                        wxorder.CourseId = 0;
                                    }
                                }
                                else
                                {
                                    if (activeOrder.pageType == coupon.PageSize && activeOrder.colour == coupon.Color && activeOrder.duplex.Contains(coupon.Duplex))
                                    {
                                        if (fee > coupon.GivePaperCount * priceAll)
                                        {
                                            wxorder.Balance = activeOrder.WordPrice + Convert.ToDecimal(fee - coupon.GivePaperCount * priceAll) / 100;
                                        }
                                        else
                                        {
                                            wxorder.Balance = activeOrder.WordPrice + 0;
                                        }
                                    }
                                    else
                                    {
                                        wxorder.CourseId = 0;
                                    }
                                }
                                if (wxorder.CourseId > 0)
                                {
                                    activeOrder.CouponId = couponId;
                                    UserCenterHelper.SetCouponBindingNew(user.unionId, print.printingid, couponId, activeOrder.OrderNo);
                                }
                            }
                        }
                    }

                    if (wxorder.Balance <= 0)
                    {
                        return Json(new JsonMsg().TransmitResult(false, "订单金额错误！"));
                    }

                    try
                    {

                        List<RechargeCard> cards = UserCenterHelper.GetUserRechargeCardList(print?.printingid ?? 0, user.unionId);
                        if (cards != null)
                        {
                            if (cards.Sum(m => m.Balance) >= (int)(wxorder.Balance * 100))
                            {
                                RechargeCardConsumeResult result = UserCenterHelper.RechargeCardConsume(user.unionId, print?.printingid ?? 0, wxorder.OrderNo, (int)(wxorder.Balance * 100));
                                if (result.State)
                                {
                                    wxorder.OrderFlag = 1;
                                    wxorder.DoTime = DateTime.Now;
                                    db.web_userwxorder.Add(wxorder);
                                    if (db.SaveChanges() > 0)
                                    {
                                        activeOrder.PayFlag = 1;
                                        var details = db.web__userprintorderdetial.Where(m => m.OrderId == activeOrder.Id).ToList();
                                        foreach (var item in details)
                                        {
                                            var activeWord = db.web_word.FirstOrDefault(m => m.Id == item.WordId);
                                            if (activeWord != null)
                                            {
                                                if (db.web_userwordbuy.Count(m => m.UerId == activeOrder.UerId && m.WordId == item.WordId && m.Flag == 1) == 0)
                                                {
                                                    db.web_userwordbuy.Add(new Context.web_userwordbuy
                                                    {
                                                        UerId = activeOrder.UerId,
                                                        WordId = activeWord.Id,
                                                        BuyType = 1,
                                                        BugTime = DateTime.Now,
                                                        Flag = 1,
                                                        PayTime = DateTime.Now,
                                                        Price = activeWord.Price,
                                                        PressId = activeWord.CreatId,
                                                        FenxiaoId = wxorder.PressId
                                                    });
                                                    if (activeWord.payType == 2) //如果是印作币
                                                    {
                                                        //上传者收益
                                                        if (activeWord.UserId > 0)
                                                        {
                                                            var creat =
                                                                    db.web_user.FirstOrDefault(
                                                                            m => m.Id == activeWord.UserId);
                                                            if (creat != null)
                                                            {
                                                                var ratio = int.Parse(PubVar.GetSettingByNo(20));
                                                                if (ratio > 0 && ratio <= 100)
                                                                {
                                                                    var prices = (activeWord.Price * ratio / 100);
                                                                    db.web_userprofit.Add(new Context.web_userprofit
                                                                    {
                                                                        UerId = creat.Id,
                                                                        WordId = activeWord.Id,
                                                                        DoBalance = prices,
                                                                        StartBalance = creat.Profit,
                                                                        EndBalance = creat.Profit + prices,
                                                                        Introduce = "用户购买印文",
                                                                        AddTime = DateTime.Now,
                                                                        PressId = activeWord.CreatId
                                                                    });
                                                                    creat.Profit = creat.Profit + prices;
                                                                }
                                                            }
                                                        }
                                                        //平台推广收益
                                                        int fenxiao = int.Parse(PubVar.GetSettingByNo(23));
                                                        if (fenxiao > 0 && fenxiao <= 100)
                                                        {
                                                            if (activeWord.UserId == null || activeWord.UserId == 0)
                                                            {
                                                                if (PubVar.GetSettingByNo(21) == "1")
                                                                {
                                                                    var shareRecord = db.web_usershareword.FirstOrDefault(m => m.UserId == user.Id && m.WordId == activeWord.Id);
                                                                    if (shareRecord != null && shareRecord.ExpireTime >= DateTime.Now)
                                                                    {
                                                                        var fenxiaoUser =
                                                                            db.web_user.FirstOrDefault(
                                                                                m => m.Id == shareRecord.FromUserId);
                                                                        if (fenxiaoUser != null)
                                                                        {
                                                                            var fenPrice = activeWord.Price * fenxiao / 100;
                                                                            db.web_userprofit.Add(new Context.web_userprofit
                                                                            {
                                                                                UerId = fenxiaoUser.Id,
                                                                                WordId = activeWord.Id,
                                                                                DoBalance = fenPrice,
                                                                                StartBalance = fenxiaoUser.Profit,
                                                                                EndBalance = fenxiaoUser.Profit + fenPrice,
                                                                                Introduce = "平台印文推广",
                                                                                AddTime = DateTime.Now,
                                                                                PressId = activeWord.CreatId
                                                                            });
                                                                            fenxiaoUser.Profit = fenxiaoUser.Profit + fenPrice;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            //作者推广收益
                                                            else
                                                            {
                                                                if (PubVar.GetSettingByNo(22) == "1")
                                                                {
                                                                    var shareRecord = db.web_usershareword.FirstOrDefault(m => m.UserId == user.Id && m.WordId == activeWord.Id);
                                                                    if (shareRecord != null && shareRecord.ExpireTime >= DateTime.Now)
                                                                    {
                                                                        var fenxiaoUser =
                                                                            db.web_user.FirstOrDefault(
                                                                                m => m.Id == shareRecord.FromUserId);
                                                                        if (fenxiaoUser != null)
                                                                        {
                                                                            var fenPrice = activeWord.Price * fenxiao / 100;
                                                                            db.web_userprofit.Add(new Context.web_userprofit
                                                                            {
                                                                                UerId = fenxiaoUser.Id,
                                                                                WordId = activeWord.Id,
                                                                                DoBalance = fenPrice,
                                                                                StartBalance = fenxiaoUser.Profit,
                                                                                EndBalance = fenxiaoUser.Profit + fenPrice,
                                                                                Introduce = "作者印文推广",
                                                                                AddTime = DateTime.Now,
                                                                                PressId = activeWord.CreatId
                                                                            });
                                                                            fenxiaoUser.Profit = fenxiaoUser.Profit + fenPrice;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (db.SaveChanges() > 0)
                                        {
                                            PubVar.DealFirstWordFreePrint(wxorder);
                                            return Json(new JsonMsg().TransmitResult(true, "储值卡支付成功", id));
                                        }
                                        return Json(new JsonMsg().TransmitResult(false, "创建支付订单失败"));
                                    }
                                    return Json(new JsonMsg().TransmitResult(false, "储值卡支付订单提交失败！"));
                                }
                                return Json(new JsonMsg().TransmitResult(false, "储值卡支付失败，推荐使用微信支付"));
                            }
                        }
                        return Json(new JsonMsg().TransmitResult(false, "储值卡余额不足"));
                    }
                    catch (Exception e)
                    {
                        PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.微信支付错误, $"【储值卡支付打印订单:{id}】：{e}");
                        return Json(new JsonMsg().TransmitResult(false, "创建支付订单失败"));
                    }
                }
                return Json(new JsonMsg().TransmitResult(false, "订单信息错误！"));
            }
        }
        #endregion

        /// <summary>
        /// 获取收费时的资料费
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult GetWordPrice(int id)
        {
            using (var db = new Context.SPContext())
            {
                if (PubVar.UserIsLogin())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    var order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (order != null)
                    {
                        var orderdetails = db.web__userprintorderdetial.Where(m => m.OrderId == id).ToList();
                        if (orderdetails.Any())
                        {
                            decimal wordPrice = 0;
                            foreach (var item in orderdetails)
                            {
                                if (order.PorP == 1)
                                {
                                    var activeWord = db.web_word.FirstOrDefault(m => m.Id == item.WordId);
                                    if (activeWord != null)
                                        if (!PubVar.GetWordUserBuyState(user.Id, item.WordId))
                                        {
                                            wordPrice += activeWord.Price;
                                        }
                                }
                            }
                            return Json(new JsonMsg().TransmitResult(true, "资料费用获取成功！", wordPrice));
                        }
                        return Json(new JsonMsg().TransmitResult(false, "订单信息错误，请刷新该页面！"));
                    }
                    return Json(new JsonMsg().TransmitResult(false, "订单信息错误，请刷新该页面！"));
                }
                return Json(new JsonMsg().TransmitResult(false, "登录信息过期，请刷新该页面！"));
            }
        }
        #region 购买资料

        /// <summary>
        /// 支付打印订单
        /// </summary>
        /// <returns></returns>
        public ActionResult PrintOrderPay(int? id)
        {
            PubVar.UserLoginState($"/AoPrinter/PrintOrderPay/{id}");
            using (var db = new Context.SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (id > 0)
                {
                    var order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (order != null)
                    {
                        if (order.PrintPrice + order.WordPrice == 0)
                        {
                            ViewBag.isPrint = true;
                        }
                        else
                        {
                            ViewBag.isPrint = false;
                            var pressId = 0;

                            try
                            {
                                if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                                {
                                    pressId = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                                }
                            }
                            catch (Exception)
                            {

                            }

                            var Entranceid = 0;
                            try
                            {
                                var ea = SessionHelper.Get(PubVar.SessionEntranceApp);

                                if (!string.IsNullOrEmpty(ea))
                                {
                                    if (ea.IsInt())
                                    {
                                        Entranceid = int.Parse(ea);
                                    }
                                }
                            }
                            catch
                            {
                                Entranceid = 0;
                            }

                            var wxorder = new Context.web_userwxorder
                            {
                                OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + Senparc.Weixin.TenPay.V2.TenPayUtil.BuildRandomStr(4),
                                UerId = user.Id,
                                Balance = order.PrintPrice + order.WordPrice,
                                OrderType = 4,
                                Instroduce = $"{order.PrinterNo}-{order.PrinterName}{PubVar.GetPrintSettingName(order.PrintSetting)}{PubVar.GetPrintToName(order.PorP)}资料",
                                AddTime = DateTime.Now,
                                OrderFlag = 0,
                                PrintOrderId = order.Id,
                                IsCoupon = 0,
                                CourseId = 0,
                                WordId = 0,
                                PressId = pressId,
                                Entranceid = Entranceid
                            };
                            db.web_userwxorder.Add(wxorder);
                            if (db.SaveChanges() > 0)
                            {
                                try
                                {
                                    var timeStamp = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetTimestamp();
                                    var nonceStr = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetNoncestr();
                                    var data = new Senparc.Weixin.TenPay.V3.TenPayV3UnifiedorderRequestData(
                                        WxAppId,
                                        WxMchid,
                                        wxorder.Instroduce,
                                        wxorder.OrderNo,
                                        (int)(wxorder.Balance * 100),
                                        Request.UserHostAddress, WxNotifyUrl,
                                        Senparc.Weixin.TenPay.TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);
                                    var result = Senparc.Weixin.TenPay.V3.TenPayV3.Unifiedorder(data);

                                    var package = $"prepay_id={result.prepay_id}";
                                    ViewData["appId"] = WxAppId;
                                    ViewData["timeStamp"] = timeStamp;
                                    ViewData["nonceStr"] = nonceStr;
                                    ViewData["package"] = package;
                                    ViewData["paySign"] = Senparc.Weixin.TenPay.V3.TenPayV3.GetJsPaySign(WxAppId,
                                        timeStamp, nonceStr, package, WxPayKey, "MD5");
                                }
                                catch (Exception e)
                                {
                                    PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.微信支付错误, $"【打印订单ID:{order.Id}】：{e}");
                                    return Redirect("/Error/Index/打印支付订单创建失败");
                                }
                            }
                            else
                            {
                                return Redirect("/Error/Index/打印支付订单创建失败");
                            }
                        }
                        return View(order);
                    }
                    return Redirect("/Error/Index/打印订单信息不存在");
                }
                return Redirect("/Error/Index/打印订单信息不存在");
            }
        }


        /// <summary>
        /// 支付打印订单
        /// </summary>
        /// <returns></returns>
        public JsonResult ZorePrint(int id)
        {
            using (var db = new Context.SPContext())
            {
                if (PubVar.UserIsLogin())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    var activeOrder = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (activeOrder != null)
                    {
                        if ((activeOrder.WordPrice + activeOrder.PrintPrice) == 0)
                        {
                            var wxorder = new Context.web_userwxorder
                            {
                                OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + Senparc.Weixin.TenPay.V2.TenPayUtil.BuildRandomStr(4),
                                UerId = user.Id,
                                Balance = 0,
                                OrderType = 4,
                                Instroduce = $"{activeOrder.PrintPlaceName}-{activeOrder.PrinterName}{PubVar.GetPrintSettingName(activeOrder.PrintSetting)}{PubVar.GetPrintToName(activeOrder.PorP)}资料",
                                AddTime = DateTime.Now,
                                OrderFlag = 1,
                                PrintOrderId = activeOrder.Id,
                                IsCoupon = 0,
                                CourseId = 0,
                                WordId = 0
                            };
                            activeOrder.PayFlag = 1;
                            db.web_userwxorder.Add(wxorder);
                            if (db.SaveChanges() > 0)
                            {
                                PubVar.DealFirstWordFreePrint(wxorder);
                                return Json(new JsonMsg().TransmitResult(true, "资料购买成功，请打印！"));
                            }
                            return Json(new JsonMsg().TransmitResult(false, "订单支付信息创建失败，请刷新该页面！"));
                        }
                        return Json(new JsonMsg().TransmitResult(false, "订单信息错误，请刷新该页面！"));
                    }
                    return Json(new JsonMsg().TransmitResult(false, "订单信息错误，请刷新该页面！"));
                }
                return Json(new JsonMsg().TransmitResult(false, "登录信息过期，请刷新该页面！"));
            }
        }
        #endregion
        #region 完成支付-准备打印
        /// <summary>
        /// 完成支付操作开始打印
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult PrintPay(int? id)
        {
            PubVar.UserLoginState($"/AoPrinter/PrintPay/{id}");
            using (var db = new Context.SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (id > 0)
                {
                    var order = db.web_userwxorder.FirstOrDefault(m => (m.OrderType == 4 || m.OrderType == 2) && m.PrintOrderId == id && m.OrderFlag == 1);
                    if (order != null)
                    {
                        var orderPrint = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                        if (orderPrint != null)
                        {
                            /*将打印记录保存在用户印文库*/
                            PubVar.WenYinPrintOrderAdd(orderPrint);
                            /*打印*/
                            if (orderPrint.tongdao == 2)
                            {
                                #region 一哦耶打印机
                                /*遍历打印文件*/
                                var wordList = db.web__userprintorderdetial.Where(m => m.OrderId == id);
                                if (wordList.Any())
                                {
                                    foreach (var word in wordList)
                                    {
                                        if (word.PrintState != 6)
                                        {
                                            #region 提交快印
                                            try
                                            {
                                                FileStream fs = new FileStream(Server.MapPath(word.FilesUrl), FileMode.Open, FileAccess.Read);
                                                byte[] body = new byte[fs.Length];
                                                fs.Read(body, 0, Convert.ToInt32(fs.Length));
                                                fs.Close();
                                                var stream = new System.IO.MemoryStream(body);

                                                var items = new List<FormItemModel>();
                                                items.Add(new FormItemModel() { Key = "client_file", Value = "", FileName = (word.FilesUrl).Remove(0, (word.FilesUrl).LastIndexOf('/') + 1), FileContent = stream });
                                                items.Add(new FormItemModel() { Key = "upload_printer_id", Value = orderPrint.PrinterNo });
                                                items.Add(new FormItemModel() { Key = "upload_user_type", Value = "wxpay" });
                                                items.Add(new FormItemModel() { Key = "upload_user_id", Value = "YOUR_UPLOAD_USER_ID" });
                                                items.Add(new FormItemModel()
                                                {
                                                    Key = "io_data",
                                                    Value =
                                                        $"{{\"io_printerid\":\"{orderPrint.PrinterNo}\",\"io_usertype\":\"wxpay\",\"io_userid\":\"YOUR_UPLOAD_USER_ID\",\"io_setting_page_start\":\"1\",\"io_setting_page_end\":\"{word.PrintPage}\",\"io_setting_page_size\":\"A4\",\"io_setting_page_color\":\"黑白\",\"io_setting_page_duplex\":\"单面\",\"io_setting_page_direction\":\"纵向\",\"io_setting_page_multi\":\"1\",\"io_setting_page_copies\":\"{word.PrintSum}\"}}"
                                                });

                                                var returnMsg = PubVar.PostForm(
                                                    "https://p.oyewifi.com/v20181217/api/v1/uploadFile.php",
                                                    items);
                                                var returnData = Codeplex.Data.DynamicJson.Parse(returnMsg.Trim());

                                                if (returnData.file_pages() && int.Parse(returnData.file_pages.ToString()) > 0)
                                                {
                                                    word.PrinterOrderNo = returnData.print_job_uuid.ToString();
                                                    word.PrintState = 6;
                                                }
                                                else
                                                {
                                                    word.PrinterOrderNo = returnData.print_job_uuid.ToString();
                                                }

                                                db.web_printlog.Add(new Context.web_printlog
                                                {
                                                    OrderNo = order.OrderNo,
                                                    OrderId = word.Id,
                                                    FilePath = word.FilesUrl,
                                                    JobId = returnData.print_job_uuid.ToString(),
                                                    Pages = int.Parse(returnData.file_pages.ToString()),
                                                    Json = returnMsg,
                                                    CreatTime = DateTime.Now
                                                });
                                                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, string.Format("【打印-哦耶打印】：订单号：{0}，打印订单详情ID：{1}，打印文件地址：{2}，打印订单号：{3},处理状态：{4}（大于0为打印成功)【{5}】", order.OrderNo, word.Id, word.FilesUrl, returnData.print_job_uuid.ToString(), returnData.file_pages.ToString(), returnMsg));
                                            }
                                            catch (Exception ex)
                                            {
                                                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, $"【打印-错误】：订单号：{order.OrderNo}，错误信息：【{ex}】");
                                            }
                                            #endregion

                                        }
                                    }
                                    #region 更新打印机列表
                                    var uPrint =
                                        db.web_userprinters.FirstOrDefault(
                                            m => m.UerId == order.UerId && m.PrinterNo == orderPrint.PrinterNo);
                                    if (uPrint != null)
                                    {
                                        uPrint.Sort += 1;
                                    }
                                    else
                                    {
                                        var allprintmodel =
                                            PubVar.GetOyePrinterInfo(orderPrint.PrinterNo);
                                        if (allprintmodel != null)
                                        {
                                            db.web_userprinters.Add(new Context.web_userprinters
                                            {
                                                UerId = orderPrint.UerId,
                                                Sort = 0,
                                                PrinterNo = orderPrint.PrinterNo,
                                                PrinterName = allprintmodel.Name,
                                                Lng = allprintmodel.Point.Split(',')[0],
                                                Lat = allprintmodel.Point.Split(',')[1],
                                                PrintPlaceId = allprintmodel.Id.ToString(),
                                                PrintPlaceName = allprintmodel.Tel,
                                                PrintPlaceAddress = allprintmodel.Address
                                            });
                                        }
                                    }
                                    #endregion
                                    db.SaveChanges();
                                    return View();
                                }
                                return Redirect("/Error/Index/打印订单信息不存在");
                                #endregion
                            }
                            else
                            {
                                #region 一通道打印机
                                var wordList = db.web__userprintorderdetial.Where(m => m.OrderId == id);
                                var print = LiYinPrint.Api.Query.GetPrinter(int.Parse(orderPrint.PrinterNo));
                                if (wordList.Any() && print != null)
                                {
                                    var no = 0;
                                    var tcount = 0;
                                    foreach (var word in wordList)
                                    {
                                        if (word.PrintState != 6)
                                        {
                                            try
                                            {
                                                int pagecount = word.PrintPage ?? 1;

                                                int dg = pagecount % orderPrint.multi == 0 ? pagecount / orderPrint.multi : pagecount / orderPrint.multi + 1;

                                                if (orderPrint.duplex == "双面")
                                                {
                                                    dg = dg % 2 == 0 ? dg / 2 : dg / 2 + 1;
                                                }

                                                int sumPage = dg * word.PrintSum;
                                                no += sumPage;

                                                int pagePrice = System.Convert.ToInt32(word.PrintPrice * 100);
                                                if (pagePrice == 0)
                                                {
                                                    pagePrice = sumPage * orderPrint.price;
                                                }
                                                tcount += pagePrice;
                                                try
                                                {
                                                    /*文件信息*/
                                                    var hz = word.FilesUrl.Substring(word.FilesUrl.LastIndexOf(".") + 1, word.FilesUrl.Length - word.FilesUrl.LastIndexOf(".") - 1).ToLower();
                                                    var result =
                                                                LiYinPrint.Api.Print.AddJob(print.printingid, print.printerId, PrintAppId, order.OrderNo,
                                                                    $"{PubVar.GetWordName(word.WordId)}.{hz}", "",
                                                                    "", "", orderPrint.colour, orderPrint.pageType,
                                                                    orderPrint.direction,
                                                                    orderPrint.duplex,
                                                                    orderPrint.multi,
                                                                    pagecount, 1, pagecount, word.PrintSum, sumPage,
                                                                    orderPrint.price,
                                                                    pagePrice, 1, DateTime.Now.ToString("yyyy-MM-dd HH:mm"),
                                                                    $"{WebDomian}{word.FilesUrl}");
                                                    if (result.state)
                                                    {
                                                        word.PrinterOrderNo = result.orderNo;
                                                        word.PrintState = 6;
                                                    }
                                                    PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, $"【1通道】：订单号：{order.OrderNo}，打印订单详情ID：{order.Id}，打印订单号：{result.orderNo},处理状态：{result.msg}】【其他信息】实际页数：{sumPage}，单价{orderPrint.price}，总价：{pagePrice}");
                                                }
                                                catch (Exception e)
                                                {
                                                    PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, $"【压缩文件出错】：{e}");
                                                }

                                                #region 打印记录
                                                var uPrint =
                                                    db.web_userprinters.FirstOrDefault(
                                                        m => m.UerId == order.UerId && m.PrinterNo == print.printerId.ToString());
                                                if (uPrint != null)
                                                {
                                                    uPrint.Sort += 1;
                                                }
                                                else
                                                {
                                                    db.web_userprinters.Add(new Context.web_userprinters
                                                    {
                                                        UerId = order.UerId,
                                                        Sort = 0,
                                                        PrinterNo = print.printerId.ToString(),
                                                        PrinterName = print.printerName,
                                                        Lng = print.lon.ToString(CultureInfo.InvariantCulture),
                                                        Lat = print.lat.ToString(CultureInfo.InvariantCulture),
                                                        PrintPlaceId = print.printingid.ToString(),
                                                        PrintPlaceName = print.printingName,
                                                        PrintPlaceAddress = print.address
                                                    });
                                                }
                                                #endregion
                                            }
                                            catch (Exception ex)
                                            {
                                                PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, $"【1通道-{order.OrderNo}】：{ex}");
                                            }
                                        }
                                    }
                                    /*创建订单*/
                                    var tprice = System.Convert.ToInt32(orderPrint.PrintPrice * 100);
                                    LiYinPrint.Api.Print.CreateOrder(print.printingid, print.printerId, user.unionId,
                                        PrintAppId,
                                        order.OrderNo, 1, no, wordList.Count(), tprice, orderPrint.CouponId, 0, tcount
                                        , order.OrderType, null, null, null, null, 0);
                                    db.SaveChanges();

                                    #region 优惠券
                                    if (order.CourseId > 0)
                                    {
                                        UserCenterHelper.SetCouponUsedNew(user.unionId, print.printingid, orderPrint.CouponId, orderPrint.OrderNo);
                                    }
                                    #endregion
                                    return View();
                                }
                                #endregion
                            }
                            return Redirect("/Error/Index/打印订单信息不存在");
                        }
                        return Redirect("/Error/Index/打印订单信息不存在");
                    }
                    return Redirect($"/AoPrinter/PrintOrderPay/{id}");
                }
                return Redirect("/Error/Index/打印订单信息不存在");
            }
        }
        #endregion
    }
}
