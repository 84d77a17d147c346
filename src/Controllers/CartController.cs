/*
 * Takes a logged-in user's print cart through to a paid print order. The steps are: list cart
 * rows, change copy counts, remove rows, price a selection, turn selected rows into an order with
 * detail lines, attach a printer and print place, build a WeChat Pay JSAPI payment, then show the
 * result pages. Each action opens its own SPContext and looks up carts and orders by both id and
 * the session user's Id, so another user's id behaves as if it did not exist. The expected order
 * is CreatOrder, then SelectPrinter and RightPrinter, then PrintOrder and PrintOrderPay. After
 * that, GetOrderPrintState is polled while PrintTaskNotifyUrl records printer status on the detail
 * lines.
 */
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Controllers
{
    /// <summary>
    /// Holds no per-request state beyond the config-read fields below. Every action reads the
    /// logged-in user again from the session open id and disposes its own database context before
    /// returning.
    /// </summary>
    public class CartController : Controller
    {
        #region 公共函数
        /// <summary>
        /// Read once per controller instance, unlike the static fields below. It is the key given
        /// both to the unified-order request and to GetJsPaySign in PrintOrderPay.
        /// </summary>
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");
        /// <summary>
        /// Used twice in PrintOrderPay: as the app id of the unified-order request and as the appId
        /// handed to the page for the JSAPI payment call.
        /// </summary>
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");
        /// <summary>
        /// Merchant id sent with each unified-order request in PrintOrderPay.
        /// </summary>
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");
        /// <summary>
        /// Passed to WeChat Pay as the notify address for the payments started in PrintOrderPay.
        /// </summary>
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");
        #endregion
        #region 打印购物车
        /// <summary>
        /// 打印购物车
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            // Called with this page's own path before the session is read. The lookup below calls
            // ToString on the stored open id, so it relies on that value being present by this
            // point.
            PubVar.UserLoginState("/Cart/Index");
            using (SPContext db = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Only the current user's rows are returned, ordered by Id, and the list itself is
                // the view's model.
                List<web_cart> carts = db.web_cart.Where(m => m.UerId == user.Id).OrderBy(m => m.Id).ToList();
                return View(carts);
            }
        }
        #endregion
        #region 打印购物车修改打印份数
        /// <summary>
        /// 打印购物车修改打印份数
        /// </summary>
        /// <returns></returns>
        public JsonResult CartSumChange(int id, int flag)
        {
            using (SPContext db = new SPContext())
            {
                // JSON actions check login inside the context and answer with state false instead
                // of redirecting, so the page script shows the message.
                if (PubVar.UserIsLogin())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    // Matching on both Id and UerId makes a row owned by another user fall into
                    // the same not-found reply as a deleted one.
                    web_cart cart = db.web_cart.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (cart != null)
                    {
                        //增加
                        if (flag == 1)
                        {
                            // flag 1 is the only value that increments; any other flag value goes
                            // down the decrement branch.
                            cart.Sum += 1;
                        }
                        else
                        {
                            // The count never drops below 1. For example, Sum 2 with flag 0 saves
                            // Sum 1, and a second decrement then returns the minimum-count message
                            // without saving anything.
                            if (cart.Sum > 1)
                            {
                                cart.Sum -= 1;
                            }
                            else
                            {
                                return Json(new JsonMsg()
                                {
                                    state = false,
                                    msg = "资料最小数量为1份！"
                                });
                            }
                        }
                        // SaveChanges returns the number of rows written, and zero is reported as
                        // a busy server. A changed Sum always marks the row modified, so a normal
                        // call writes one row.
                        return Json(db.SaveChanges() <= 0 ? new JsonMsg()
                        {
                            state = false,
                            msg = "服务器繁忙，请稍后再试！"
                        } : new JsonMsg()
                        {
                            state = true,
                            msg = "资料数量修改成功！"
                        });
                    }
                    else
                    {
                        return Json(new JsonMsg()
                        {
                            state = false,
                            msg = "打印机资料不存在，请刷新该页面！"
                        });
                    }
                }
                else
                {
                    return Json(new JsonMsg()
                    {
                        state = false,
                        msg = "登录信息过期，请刷新该页面！"
                    });
                }
            }
        }
        #endregion
        #region 打印车移除打印机资料
        /// <summary>
        /// 打印车移除打印机资料
        /// </summary>
        /// <returns></returns>
        public JsonResult CartDel(int id)
        {
            using (SPContext db = new SPContext())
            {
                if (PubVar.UserIsLogin())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    // Same ownership filter as CartSumChange, so only the caller's own rows can be
                    // removed.
                    web_cart cart = db.web_cart.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (cart != null)
                    {
                        db.web_cart.Remove(cart);
                        // obj carries the user's remaining cart row count. It is queried after the
                        // delete is saved, so it already excludes the removed row.
                        return Json(db.SaveChanges() <= 0 ? new JsonMsg()
                        {
                            state = false,
                            msg = "服务器繁忙，请稍后再试！"
                        } : new JsonMsg()
                        {
                            state = true,
                            msg = "资料已移除！",
                            obj = db.web_cart.Count(m => m.UerId == user.Id)
                        });
                    }
                    else
                    {
                        return Json(new JsonMsg()
                        {
                            state = false,
                            msg = "打印机资料不存在，请刷新该页面！"
                        });
                    }
                }
                else
                {
                    return Json(new JsonMsg()
                    {
                        state = false,
                        msg = "登录信息过期，请刷新该页面！"
                    });
                }
            }
        }
        #endregion
        #region 获取打印份数及定价
        /// <summary>
        /// 获取打印份数及定价
        /// </summary>
        /// <param name="carts"></param>
        /// <returns></returns>
        public JsonResult GetCartMoney(string carts)
        {
            using (SPContext db = new SPContext())
            {
                if (PubVar.UserIsLogin())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    // An empty or null selection is rejected before any parsing.
                    if (!string.IsNullOrEmpty(carts))
                    {
                        int sum = 0;
                        decimal price = 0;
                        // carts is a comma-separated list of cart row ids. Tokens that are not
                        // integers, and ids not owned by the user, are skipped silently, and a
                        // repeated id is counted again.
                        string[] cartsn = carts.Split(',');
                        foreach (string n in cartsn)
                        {
                            if (n.IsInt())
                            {
                                int id = int.Parse(n);
                                web_cart cart = db.web_cart.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                                if (cart != null)
                                {
                                    // Copies are added for every owned row, even if its word
                                    // record is missing below.
                                    sum += cart.Sum;
                                    web_word word = db.web_word.FirstOrDefault(m => m.Id == cart.WordId);
                                    // The word price is added once per row, not multiplied by Sum,
                                    // and only when GetWordUserBuyState returns false for this
                                    // user and word. For example, "3,5,x" with row 3 at Sum 2 for
                                    // an unbought word priced 1.5 and row 5 at Sum 1 for a bought
                                    // word gives msg "3" and obj 1.5.
                                    if (word != null && !PubVar.GetWordUserBuyState(user.Id, cart.WordId))
                                    {
                                        price += word.Price;
                                    }
                                }
                            }
                        }
                        // On success msg holds the copy total as text and obj holds the decimal
                        // price, so the client reads both fields.
                        return Json(new JsonMsg()
                        {
                            state = true,
                            msg = sum.ToString(),
                            obj = price
                        });
                    }
                    else
                    {
                        return Json(new JsonMsg()
                        {
                            state = false,
                            msg = "您未选择任何资料！"
                        });
                    }
                }
                else
                {
                    return Json(new JsonMsg()
                    {
                        state = false,
                        msg = "登录信息过期，请刷新该页面！"
                    });
                }
            }
        }
        #endregion
        #region 创建打印订单
        /// <summary>
        /// 创建打印订单
        /// </summary>
        /// <param name="carts"></param>
        /// <returns></returns>
        public JsonResult CreatOrder(string carts)
        {
            using (SPContext db = new SPContext())
            {
                if (PubVar.UserIsLogin())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    if (!string.IsNullOrEmpty(carts))
                    {
                        // The order is saved first with empty printer fields and zero prices so
                        // that it gets an Id the detail lines can point to. RightPrinter fills the
                        // printer and place fields later. OrderNo is the time down to milliseconds
                        // (fifteen digits) followed by the user Id.
                        web_userprintorder order = new web_userprintorder()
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
                            OrderNo = string.Format("{0:yyMMddHHmmssfff}{1}", DateTime.Now, user.Id),
                            PorP = 1,
                            multi = 1
                        };
                        db.web_userprintorder.Add(order);
                        // If this first save writes nothing, no cart rows have been touched yet
                        // and the client just gets the failure message.
                        if (db.SaveChanges() > 0)
                        {
                            try
                            {
                                decimal printPrice = 0;
                                // The same comma-separated id parsing as GetCartMoney: non-integer
                                // tokens and rows not owned by the user are skipped.
                                string[] cartsn = carts.Split(',');
                                foreach (string n in cartsn)
                                {
                                    if (n.IsInt())
                                    {
                                        int id = int.Parse(n);
                                        web_cart cart = db.web_cart.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                                        if (cart != null)
                                        {
                                            web_word word = db.web_word.FirstOrDefault(m => m.Id == cart.WordId);
                                            // Rows whose word record is missing get no detail line
                                            // and stay in the cart.
                                            if (word != null)
                                            {
                                                // Pricing follows GetCartMoney, one word price per
                                                // row whatever its Sum, so the total matches what
                                                // the cart page showed for the same selection.
                                                if (!PubVar.GetWordUserBuyState(user.Id, cart.WordId))
                                                {
                                                    printPrice += word.Price;
                                                }
                                                // Each line gets a fresh 32-character hex Md5No from
                                                // a GUID and the MD5 of the file found at the word's
                                                // FileUrl under the site root. PrinterOrderNo starts
                                                // empty and PrintState starts at 0;
                                                // PrintTaskNotifyUrl later finds lines by
                                                // PrinterOrderNo and overwrites PrintState.
                                                db.web__userprintorderdetial.Add(new web__userprintorderdetial()
                                                {
                                                    OrderId = order.Id,
                                                    Md5No = Guid.NewGuid().ToString("N"),
                                                    WordId = cart.WordId,
                                                    FilesUrl = word.FileUrl,
                                                    FilesMd5 = StringHelper.GetMd5HashFromFile(Server.MapPath(string.Format("~{0}", word.FileUrl))),
                                                    PrinterOrderNo = "",
                                                    PrintPage = word.Pages,
                                                    PrintSum = cart.Sum,
                                                    PrintPrice = 0,
                                                    PrintState = 0
                                                });
                                                // The cart row is queued for deletion in the same
                                                // SaveChanges as its detail line, so a row leaves
                                                // the cart only when its line is written.
                                                db.web_cart.Remove(cart);
                                            }
                                        }
                                    }
                                }
                                // The order entity is still tracked from the first save, so
                                // setting WordPrice here is written by the SaveChanges that
                                // follows, together with the lines and cart removals.
                                order.WordPrice = printPrice;
                                // obj carries the new order Id. SelectPrinter, RightPrinter and
                                // PrintOrderPay take this value as their id.
                                return Json(db.SaveChanges() <= 0 ? new JsonMsg()
                                {
                                    state = false,
                                    msg = "订单创建失败，请刷新页面重试！"
                                } : new JsonMsg()
                                {
                                    state = true,
                                    msg = "订单创建成功",
                                    obj = order.Id
                                });
                            }
                            catch (Exception ex)
                            {
                                // The raw carts string is logged with the exception so the failed
                                // selection can be traced.
                                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【打印订单创建失败:{0}】：{1}", carts, ex));
                                // Only the order is removed: the lines and cart removals queued before the failure are dropped first.
                                foreach (var entry in db.ChangeTracker.Entries().ToList()) entry.State = entry.State == System.Data.Entity.EntityState.Added ? System.Data.Entity.EntityState.Detached : System.Data.Entity.EntityState.Unchanged;
                                db.web_userprintorder.Remove(order);
                                db.SaveChanges();
                                return Json(new JsonMsg()
                                {
                                    state = false,
                                    msg = "订单创建失败，请刷新页面重试！"
                                });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg()
                            {
                                state = false,
                                msg = "订单创建失败，请刷新页面重试！"
                            });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg()
                        {
                            state = false,
                            msg = "您未选择任何资料！"
                        });
                    }
                }
                else
                {
                    return Json(new JsonMsg()
                    {
                        state = false,
                        msg = "登录信息过期，请刷新该页面！"
                    });
                }
            }
        }
        #endregion
        #region 打印订单选择打印机
        /// <summary>
        /// 打印订单选择打印机
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult SelectPrinter(int? id)
        {
            // The return path includes the order id, so the page can be reached again for the same
            // order after login.
            PubVar.UserLoginState(string.Format("/Cart/SelectPrinter/{0}", id));
            using (SPContext db = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // A null id compares as false, so both null and non-positive ids take the
                // not-found redirect.
                if (id > 0)
                {
                    web_userprintorder order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (order != null)
                    {
                        ViewBag.id = id;
                        // The user's saved printers are handed to the view in descending Sort
                        // order. The choice made there is sent back through RightPrinter.
                        ViewBag.myPrints = db.web_userprinters.Where(m => m.UerId == user.Id).OrderByDescending(m => m.Sort).ToList();
                        return View();
                    }
                    else
                    {
                        return Redirect("/Error/Index/打印订单信息不存在");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/打印订单信息不存在");
                }
            }
        }
        /// <summary>
        /// 打印订单选择打印机
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult RightPrinter(int id, string pno, string pname, string lng, string lat, string sid, string sname, string saddress)
        {
            using (SPContext db = new SPContext())
            {
                if (PubVar.UserIsLogin())
                {
                    // A false result from isString is reported to the user as an offline printer.
                    // saddress is not passed to this check, so it is stored as received.
                    if (!ValidataCommand.CreateInstance().isString(pno, pname, lng, lat, sid, sname))
                    {
                        return Json(new JsonMsg()
                        {
                            state = false,
                            msg = "打印机已离线，请重新选择！"
                        });
                    }
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    // The order must belong to the user. Any order found here has its printer and
                    // place fields overwritten, even if they were already set.
                    web_userprintorder order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (order != null)
                    {
                        order.PrinterNo = pno;
                        order.PrinterName = pname;
                        order.Lng = lng;
                        order.Lat = lat;
                        order.PrintPlaceId = sid;
                        order.PrintPlaceName = sname;
                        order.PrintPlaceAddress = saddress;
                        // The reply is success whatever SaveChanges returns.
                        db.SaveChanges();
                        return Json(new JsonMsg() { state = true, msg = "打印机选择成功！" });
                    }
                    else
                    {
                        return Json(new JsonMsg()
                        {
                            state = false,
                            msg = "订单信息错误，请刷新该页面！"
                        });
                    }
                }
                else
                {
                    return Json(new JsonMsg()
                    {
                        state = false,
                        msg = "登录信息过期，请刷新该页面！"
                    });
                }
            }
        }
        #endregion
        #region 打印订单支付
        /// <summary>
        /// 打印订单支付
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult PrintOrder(int? id)
        {
            // Same login and id handling as SelectPrinter. Null and non-positive ids redirect to
            // the error page.
            PubVar.UserLoginState(string.Format("/Cart/PrintOrder/{0}", id));
            using (SPContext db = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (id > 0)
                {
                    web_userprintorder order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (order != null)
                    {
                        // Lines are read by OrderId only; ownership was already checked on the
                        // order itself.
                        ViewBag.orderDetails = db.web__userprintorderdetial.Where(m => m.OrderId == id).ToList();
                        // Coupons are offered only if they are the user's own, still valid, have
                        // IsRelation 0 and are unused. This action only lists them and changes
                        // nothing.
                        ViewBag.toUses = db.web_usercoupon.Where(m => m.UerId == user.Id && m.ValidTime > DateTime.Now && m.IsRelation == 0 && m.IsUsed == 0).OrderBy(m => m.Id).ToList();
                        return View(order);
                    }
                    else
                    {
                        return Redirect("/Error/Index/打印订单信息不存在");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/打印订单信息不存在");
                }
            }
        }
        /// <summary>
        /// 打印订单支付
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult PrintOrderPay(int? id)
        {
            PubVar.UserLoginState(string.Format("/Cart/PrintOrderPay/{0}", id));
            using (SPContext db = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (id > 0)
                {
                    web_userprintorder order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (order != null)
                    {
                        // A zero total skips payment entirely. isPrint true lets the view go
                        // straight on, and no payment record is created.
                        if ((order.PrintPrice + order.WordPrice) == 0)
                        {
                            ViewBag.isPrint = true;
                        }
                        else
                        {
                            ViewBag.isPrint = false;
                            //获取缓存促销ID
                            int presid = 0;
                            try
                            {
                                if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                                {
                                    presid = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                                }
                            }
                            catch (Exception)
                            {
                            }
                            //创建订单支付信息
                            web_userwxorder wxorder = new web_userwxorder()
                            {
                                OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + Senparc.Weixin.TenPay.V2.TenPayUtil.BuildRandomStr(4),
                                UerId = user.Id,
                                Balance = order.PrintPrice + order.WordPrice,
                                OrderType = 2,
                                Instroduce = string.Format("{0}-{1}{2}{3}资料", order.PrintPlaceName, order.PrinterName, PubVar.GetPrintSettingName(order.PrintSetting), PubVar.GetPrintToName(order.PorP)),
                                AddTime = DateTime.Now,
                                OrderFlag = 0,
                                PrintOrderId = order.Id,
                                IsCoupon = 0,
                                CourseId = 0,
                                WordId = 0
                            };
                            // A new payment record is added on every visit with a non-zero total,
                            // so reloading this page leaves several rows for the same print order.
                            // OrderType 2 and OrderFlag 0 mark an unpaid print-order payment; the
                            // result actions look for OrderType 2 with OrderFlag 1.
                            db.web_userwxorder.Add(wxorder);
                            // The payment row, with its OrderNo, is stored before WeChat is
                            // called, so a failed request still leaves a row with OrderFlag 0.
                            if (db.SaveChanges() > 0)
                            {
                                try
                                {
                                    string timeStamp = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetTimestamp();
                                    string nonceStr = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetNoncestr();
                                    // The amount is sent in fen as an int, and the cast truncates.
                                    // For example, a Balance of 3.50 becomes 350, and 0.015
                                    // becomes 1. JSAPI trade type requires the payer's OpenId,
                                    // taken from the session user.
                                    var dataInfo = new Senparc.Weixin.TenPay.V3.TenPayV3UnifiedorderRequestData(WxAppId, WxMchid, wxorder.Instroduce, wxorder.OrderNo, (int)(wxorder.Balance * 100), Request.UserHostAddress, WxNotifyUrl, Senparc.Weixin.TenPay.TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);
                                    var result = Senparc.Weixin.TenPay.V3.TenPayV3.Unifiedorder(dataInfo);
                                    // An empty prepay_id means the unified order was not accepted.
                                    // Throwing with return_msg sends it to the catch below, which
                                    // logs it and redirects.
                                    if (string.IsNullOrEmpty(result.prepay_id))
                                        throw new InvalidOperationException(result.return_msg);
                                    // The JSAPI payment call expects the package value in the form
                                    // prepay_id=<id>.
                                    string package = string.Format("prepay_id={0}", result.prepay_id);
                                    ViewData["appId"] = WxAppId;
                                    ViewData["timeStamp"] = timeStamp;
                                    ViewData["nonceStr"] = nonceStr;
                                    ViewData["package"] = package;
                                    // The signature covers these exact appId, timeStamp, nonceStr
                                    // and package values with WxPayKey. The view must pass the
                                    // same four values, or the payment call fails its signature
                                    // check.
                                    ViewData["paySign"] = Senparc.Weixin.TenPay.V3.TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, package, WxPayKey);
                                }
                                catch (Exception ex)
                                {
                                    FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, string.Format("【打印订单ID:{0}】：", order.Id) + ex);
                                    return Redirect("/Error/Index/打印支付订单创建失败");
                                }
                            }
                            else
                            {
                                return Redirect("/Error/Index/打印支付订单创建失败");
                            }
                        }
                        // Both the free path and a successful payment setup end here with the
                        // order as the model; only failures leave through a redirect.
                        return View(order);
                    }
                    else
                    {
                        return Redirect("/Error/Index/打印订单信息不存在");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/打印订单信息不存在");
                }
            }
        }
        /// <summary>
        /// 打印订单支付结果
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult PayResult(int? id)
        {
            PubVar.UserLoginState(string.Format("/Cart/PayResult/{0}", id));
            using (SPContext db = new SPContext())
            {
                if (id > 0)
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    web_userprintorder order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (order != null)
                    {
                        // The page is shown only if at least one payment row for this order has
                        // OrderType 2 and OrderFlag 1. Otherwise the user is sent back to
                        // PrintOrderPay, which starts a new payment.
                        if (db.web_userwxorder.Count(m => m.UerId == user.Id && m.OrderType == 2 && m.OrderFlag == 1 && m.PrintOrderId == id) == 0)
                        {
                            return Redirect(string.Format("/Cart/PrintOrderPay/{0}", id));
                        }
                        else
                        {
                            return View(order);
                        }
                    }
                    else
                    {
                        return Redirect("/Error/Index/打印订单信息不存在");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/打印订单信息不存在");
                }
            }
        }
        [HttpPost]
        public JsonResult GetOrderPrintState(int id)
        {
            using (SPContext db = new SPContext())
            {
                // When PubVar.PrintOrderState reports the order as done, state true carries the
                // success page path in msg for the polling page to navigate to.
                if (PubVar.PrintOrderState(id))
                {
                    return Json(new JsonMsg() { state = true, msg = string.Format("/Cart/PrintResultSuccess/{0}", id) });
                }
                else
                {
                    // Any detail line with PrintState above 6 counts as failed. For example, a
                    // notify with orderStatus 7 sends the poller to PrintResultError, unless
                    // PrintOrderState already returned true.
                    if (db.web__userprintorderdetial.Count(m => m.OrderId == id && m.PrintState > 6) > 0)
                    {
                        return Json(new JsonMsg() { state = true, msg = string.Format("/Cart/PrintResultError/{0}", id) });
                    }
                    else
                    {
                        // state false tells the poller the job is still running, so it should ask
                        // again.
                        return Json(new JsonMsg() { state = false, msg = "打印中" });
                    }
                }
            }
        }
        /// <summary>
        /// 打印订单支付成功
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult PrintResultSuccess(int? id)
        {
            PubVar.UserLoginState(string.Format("/Cart/PrintResultSuccess/{0}", id));
            using (SPContext db = new SPContext())
            {
                if (id > 0)
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    web_userprintorder order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (order != null)
                    {
                        // Same paid-payment check as PayResult, so the success page cannot be
                        // reached for an unpaid order.
                        if (db.web_userwxorder.Count(m => m.UerId == user.Id && m.OrderType == 2 && m.OrderFlag == 1 && m.PrintOrderId == id) == 0)
                        {
                            return Redirect(string.Format("/Cart/PrintOrderPay/{0}", id));
                        }
                        else
                        {
                            return View(order);
                        }
                    }
                    else
                    {
                        return Redirect("/Error/Index/打印订单信息不存在");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/打印订单信息不存在");
                }
            }
        }
        /// <summary>
        /// 打印订单支付失败
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult PrintResultError(int? id)
        {
            PubVar.UserLoginState(string.Format("/Cart/PrintResultError/{0}", id));
            using (SPContext db = new SPContext())
            {
                if (id > 0)
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    web_userprintorder order = db.web_userprintorder.FirstOrDefault(m => m.Id == id && m.UerId == user.Id);
                    if (order != null)
                    {
                        // Same paid-payment check as PayResult and PrintResultSuccess.
                        if (db.web_userwxorder.Count(m => m.UerId == user.Id && m.OrderType == 2 && m.OrderFlag == 1 && m.PrintOrderId == id) == 0)
                        {
                            return Redirect(string.Format("/Cart/PrintOrderPay/{0}", id));
                        }
                        else
                        {
                            return View(order);
                        }
                    }
                    else
                    {
                        return Redirect("/Error/Index/打印订单信息不存在");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/打印订单信息不存在");
                }
            }
        }
        #endregion
        #region API
        /// <summary>
        /// 打印任务状态通知
        /// </summary>
        /// <returns></returns>
        public void PrintTaskNotifyUrl()
        {
            using (SPContext db = new SPContext())
            {
                // Both parameters are required. Without them the method returns without writing
                // any reply body.
                if (string.IsNullOrEmpty(Request.Params["orderNo"]) || string.IsNullOrEmpty(Request.Params["orderStatus"]))
                {
                    return;
                }
                string orderNo = Request.Params["orderNo"].Trim();
                string orderStatus = Request.Params["orderStatus"].Trim();
                // The detail line is found by PrinterOrderNo alone. No user or order check
                // applies, because the caller is the printer service, not a logged-in user.
                web__userprintorderdetial orderDetail = db.web__userprintorderdetial.FirstOrDefault(m => m.PrinterOrderNo == orderNo);
                if (orderDetail == null)
                {
                    // An unknown orderNo also returns with no body, unlike a bad status value,
                    // which still gets the success reply.
                    return;
                }
                try
                {
                    // A non-numeric orderStatus makes int.Parse throw. The catch logs the detail
                    // Id and the code still falls through to answer "success", so the same notice
                    // is acknowledged rather than failed.
                    int status = int.Parse(orderStatus);
                    // The printer's status code is stored as it arrives. GetOrderPrintState treats
                    // values above 6 as failure.
                    orderDetail.PrintState = status;
                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.Api方法错误, string.Format("【打印任务异步通知:{0}】：", orderDetail.Id) + ex);
                }
                Response.ContentType = "text/plain";
                // Clear drops anything already buffered, so the body is exactly "success" as plain
                // text. End then stops the request after sending it.
                Response.Clear();
                Response.Write("success");
                Response.End();
            }
        }
        #endregion
    }
}
