/*
 * Takes a WeChat service-account user through ordering printouts of a stored study material (an
 * s_project) and quoting their price. ServerSelectPrinter checks the material id and stores it in
 * session, then shows the user's saved printers. ServerSetPrinter and GetServerPrintMoney read
 * that session id back, so they depend on ServerSelectPrinter running first in the same session.
 * Both resolve the printer in one of two ways: from the local x_syvenia_printers table by MAC when
 * td is 2, or from the LiYinPrint API by numeric printer id otherwise. Print prices are integers
 * in hundredths and are divided by 100 for display.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using Senparc.Weixin;
using Senparc.Weixin.MP.Helpers;
using Senparc.Weixin.MP.Containers;
using Aspose.Words;
using SharePint.Context;
using Aspose.Slides;
using Aspose.Cells;
using iTextSharp.text.pdf;
using Senparc.Weixin.MP.AdvancedAPIs.User;
using Senparc.Weixin.MP.MvcExtension;
using Senparc.Weixin.MP.CommonAPIs;
using Newtonsoft.Json;
using Senparc.Weixin.TenPay.V3;
using System.Data.Common;
using System.Data;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using PagedList;
using App.Utils;
using System.Drawing.Text;
using NPOI;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using Aliyun.Acs.Dysmsapi.Model;
using System.Web.Routing;
using System.IO.Compression;
using Senparc.NeuChar.Context;
using Senparc.Weixin.MP;

using System.Security.Cryptography;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;

using LiYinPrint.Model;
using LiYinPrint.Api;

namespace SharePint.Controllers
{
    public partial class DocController : Controller
    {
        //服务号资料下单
        public ActionResult ServerSelectPrinter()
        {
            // The id must be present and parse as an integer. If it does not, the action redirects
            // to the same error page used when the material is missing.
            if ((!string.IsNullOrEmpty(base.Request.Params["id"])) && Request.Params["id"].IsInt())
            {
                // The material id goes into session before the login check. ServerSetPrinter and
                // GetServerPrintMoney take the material id only from this session entry, never
                // from their own parameters.
                SessionHelper.Add(PubVar.SessionServerId, base.Request.Params["id"], 20);
                int sid = int.Parse(base.Request.Params["id"]);
                // The login check receives this same action's URL with the id, so the id survives
                // any round trip through the login handling.
                PubVar.UserLoginState($"/Doc/ServerSelectPrinter?id={sid}");
                // The user is looked up by the openid kept in session. The printer query below
                // uses user.Id, so it relies on this lookup returning a user.
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                using (SPContext db = new SPContext())
                {
                    s_project sp = db.s_project.FirstOrDefault(m => m.id == sid);
                    if (sp != null)
                    {
                        // The JS-SDK signature is computed over the exact page URL, including the
                        // query string, so the full absolute URI is passed rather than a path.
                        var url = Request.RequestContext.HttpContext.Request.Url.AbsoluteUri;
                        var jssdkUiPackage = JSSDKHelper.GetJsSdkUiPackage(WxAppId, WxAppSecret, url);
                        ViewBag.jssdkUiPackage = jssdkUiPackage;

                        // These are the user's saved printers, ordered with the highest Sort value
                        // first, so the view shows them in that order.
                        ViewBag.myPrints = db.web_userprinters.Where(m => m.UerId == user.Id).OrderByDescending(m => m.Sort).ToList();
                        return View();
                    }
                    else
                    {
                        // The id was well formed, but no s_project row has it.
                        return Redirect("/Error/Index/考研资料不存在");
                    }
                }
            }
            else
            {
                return Redirect("/Error/Index/考研资料不存在");
            }
        }

        //服务号资料
        public ActionResult ServerSetPrinter(string id)
        {
            // 打印机来源方式，默认为1
            int td = 1;
            // A missing or non-integer td leaves the default of 1. Only the value 2 selects the
            // MAC lookup below, and every other value takes the LiYinPrint path.
            if (!string.IsNullOrEmpty(Request.Params["td"]) && Request.Params["td"].IsInt())
            {
                td = int.Parse(Request.Params["td"]);
            }
            // The return URL keeps both the route id and td, so the same printer source is used
            // after login.
            PubVar.UserLoginState($"/Doc/ServerSetPrinter/{id}?td={td}");
            ViewBag.td = td;
            web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (SPContext db = new SPContext())
            {
                // This requires the material id stored by ServerSelectPrinter. Without it the
                // action redirects with a parameter error.
                if (!string.IsNullOrEmpty(SessionHelper.Get(PubVar.SessionServerId)))
                {
                    int sid = int.Parse(SessionHelper.Get(PubVar.SessionServerId));
                    //先判断是否已缴费
                    var spq = db.s_orderinfo.Join(db.s_order, m => m.orderId, n => n.id, (m, n) => new
                    {
                        orderId = n.id,
                        serverId = m.projectId,
                        userId = n.userId,
                        payState = n.payState,
                        money = n.money
                    });
                    // spq joins every order line to its order, across all users and materials. The
                    // Any check only asks whether any order exists at all. The filtered Count then
                    // decides the flag.
                    if (spq.Any())
                    {
                        //判断是否已支付
                        if (spq.Count(m => m.serverId == sid && m.payState == 1 && m.userId == user.Id) > 0)
                        {
                            // payServer is false when this user already has an order for this
                            // material with payState 1. For example, a paid order for material 7
                            // clears the fee on material 7 only, not on material 8.
                            ViewBag.payServer = false;
                        }
                        else
                        {
                            ViewBag.payServer = true;
                        }
                    }
                    else
                    {
                        ViewBag.payServer = true;
                    }
                    // With td 2, the route id is a printer MAC string matched against
                    // x_syvenia_printers.Mac.
                    if (td == 2)
                    {
                        //根据mac地址查询打印机
                        x_syvenia_printers print = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == id);
                        if (print != null)
                        {
                            s_project sp = db.s_project.FirstOrDefault(m => m.id == sid);
                            if (sp != null)
                            {
                                // The view receives the material and the printer's display name
                                // and identifier. On this path the identifier is the MAC itself.
                                ViewBag.server = sp;
                                ViewBag.PrintName = print.Name;
                                ViewBag.PrintMac = print.Mac;
                                return View();
                            }
                            else
                            {
                                return Redirect("/Error/Index/资料信息不存在");
                            }
                        }
                        else
                        {
                            return Redirect("/Error/Index/打印机不存在");
                        }
                    }
                    else
                    {
                        // On the LiYinPrint path the route id must be numeric. int.Parse throws on
                        // any other text, which does not lead to the error redirects below.
                        int pid = int.Parse(id);
                        LiYinPrint.Model.Printer print = LiYinPrint.Api.Query.GetPrinter(pid);
                        if (print != null)
                        {
                            s_project sp = db.s_project.FirstOrDefault(m => m.id == sid);
                            if (sp != null)
                            {
                                ViewBag.server = sp;
                                ViewBag.PrintName = print.printerName;
                                // PrintMac carries the LiYinPrint printerId here, so the view uses
                                // the same field for both identifier kinds.
                                ViewBag.PrintMac = print.printerId;
                                return View();
                            }
                            else
                            {
                                return Redirect("/Error/Index/资料信息不存在");
                            }
                        }
                        else
                        {
                            return Redirect("/Error/Index/打印机不存在");
                        }
                    }
                }
                else
                {
                    return Redirect("/Error/Index/参数错误");
                }
            }
        }

        /// <summary>
        /// 获取打印价格
        /// </summary>
        public JsonResult GetServerPrintMoney(int td, string mac, int copies, string type, string color, string duplex, string direction, int multi, int pay)
        {
            // A null user returns the login-expired message at the end, not an exception.
            web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            if (user != null)
            {
                // multi is used as a divisor in the page count, so values below 1 are rejected
                // before any division. copies below 1 would give a zero or negative sheet count.
                if (copies < 1 || multi < 1)
                {
                    return Json(new JsonMsg() { state = false, msg = "参数错误！" });
                }
                using (SPContext db = new SPContext())
                {
                    if (!string.IsNullOrEmpty(SessionHelper.Get(PubVar.SessionServerId)))
                    {
                        int sid = int.Parse(SessionHelper.Get(PubVar.SessionServerId));
                        // The mac argument holds a MAC when td is 2. Otherwise it holds the
                        // numeric LiYinPrint printer id.
                        if (td == 2)
                        {
                            //根据mac地址查询打印机
                            x_syvenia_printers print = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
                            if (print != null)
                            {
                                s_project sp = db.s_project.FirstOrDefault(m => m.id == sid);
                                if (sp != null)
                                {
                                    //资料费用
                                    decimal mon = 0;
                                    //判断是否要缴费
                                    if (pay == 1)
                                    {
                                        // The material fee is included only when pay is exactly 1.
                                        // Any other value leaves mon at 0.
                                        mon = sp.price;
                                    }
                                    //要打印的总页数
                                    int numpage = sp.pages % multi == 0 ? sp.pages / multi : sp.pages / multi + 1;
                                    if (duplex == "双面")
                                    {
                                        // Duplex halves the count, rounding up. The 13 sides
                                        // become 7 sheets, and 3 copies then give 21 sheets.
                                        numpage = numpage % 2 == 0 ? numpage / 2 : (numpage / 2) + 1;
                                    }
                                    //纸张数量
                                    int paperNum = numpage * copies;
                                    // These are the price rows configured for this printer. If
                                    // none exist, the else branch uses the printer's flat price.
                                    var pq = db.x_printprice.Where(m => m.PrintId == print.Id);
                                    if (pq.Any())
                                    {
                                        //打印机对应规格价格
                                        var sfp = pq.FirstOrDefault(m => m.PageSize == type && m.PrintColor == color && m.Duplex == duplex);
                                        //单价
                                        int itemPrice = print.Price;
                                        // A row matching the size, colour and duplex replaces the
                                        // printer's default unit price. The tiers are then checked
                                        // A, B, C in order, so the last tier whose sheet threshold
                                        // is met and whose price is positive wins.
                                        if (sfp != null)
                                        {
                                            //打印点价格
                                            itemPrice = sfp.Price;
                                            //判断是否达到优惠数量
                                            if (paperNum >= sfp.PagesA && sfp.PriceA > 0)
                                            {
                                                // For example, 21 sheets against PagesA 10 with
                                                // PriceA 18 uses 18, unless B or C also qualifies.
                                                itemPrice = sfp.PriceA;
                                            }
                                            // Tier B overrides A whenever its own threshold is
                                            // met. The thresholds are not required to increase
                                            // from A to C.
                                            if (paperNum >= sfp.PagesB && sfp.PriceB > 0)
                                            {
                                                itemPrice = sfp.PriceB;
                                            }
                                            if (paperNum >= sfp.PagesC && sfp.PriceC > 0)
                                            {
                                                itemPrice = sfp.PriceC;
                                            }
                                        }
                                        // The total is in hundredths. For example, 21 sheets at 18
                                        // gives 378, which displays as ￥3.78.
                                        int money = paperNum * itemPrice;
                                        // m1 is the print cost, m2 is the unit price without the
                                        // currency sign, and m3 is the print cost plus mon. mon is
                                        // added without the /100 scaling, so a fee of 5 makes
                                        // ￥3.78 into ￥8.78.
                                        return Json(new JsonMsg() { state = true, msg = "SUCCESS", obj = new { m1 = $"￥{Convert.ToDouble(money) / 100:0.00}", m2 = $"{Convert.ToDouble(itemPrice) / 100:0.00}", m3 = $"￥{Convert.ToDouble(money) / 100 + Convert.ToDouble(mon):0.00}" } });
                                    }
                                    else
                                    {
                                        //服务点价格
                                        int itemPrice = print.Price;
                                        // With no price rows, every sheet costs the printer's flat
                                        // Price, and no volume tiers apply.
                                        int money = paperNum * itemPrice;
                                        return Json(new JsonMsg() { state = true, msg = "SUCCESS", obj = new { m1 = $"￥{Convert.ToDouble(money) / 100:0.00}", m2 = $"{Convert.ToDouble(itemPrice) / 100:0.00}", m3 = $"￥{Convert.ToDouble(money) / 100 + Convert.ToDouble(mon):0.00}" } });
                                    }
                                }
                                else
                                {
                                    return Json(new JsonMsg() { state = false, msg = "资料信息不存在！" });
                                }
                            }
                            else
                            {
                                return Json(new JsonMsg() { state = false, msg = "打印机不存在！" });
                            }
                        }
                        else
                        {
                            //根据打印机id查询打印点
                            int mid = int.Parse(mac);
                            // A non-numeric mac makes int.Parse throw before this lookup. A null
                            // result yields the printer-not-found message.
                            LiYinPrint.Model.Printer print = LiYinPrint.Api.Query.GetPrinter(mid);
                            if (print != null)
                            {
                                s_project sp = db.s_project.FirstOrDefault(m => m.id == sid);
                                if (sp != null)
                                {
                                    //资料费用
                                    decimal mon = 0;
                                    //判断是否要缴费
                                    if (pay == 1)
                                    {
                                        mon = sp.price;
                                    }
                                    //要打印的总页数
                                    int numpage = sp.pages % multi == 0 ? sp.pages / multi : sp.pages / multi + 1;
                                    if (duplex == "双面")
                                    {
                                        numpage = numpage % 2 == 0 ? numpage / 2 : (numpage / 2) + 1;
                                    }
                                    //纸张数量
                                    int paperNum = numpage * copies;
                                    //单价
                                    int itemPrice = LiYinPrint.Api.Query.GetPrinterPrice(print.printingid, print.printerId, color, type, duplex);
                                    // The unit price comes from the LiYinPrint API for this
                                    // printing point, printer, colour, size and duplex. No volume
                                    // tiers are applied on this path.
                                    int money = paperNum * itemPrice;
                                    // The response has the same m1, m2 and m3 shape as the td 2
                                    // branch, so the page can read either the same way.
                                    return Json(new JsonMsg() { state = true, msg = "SUCCESS", obj = new { m1 = $"￥{Convert.ToDouble(money) / 100:0.00}", m2 = $"{Convert.ToDouble(itemPrice) / 100:0.00}", m3 = $"￥{Convert.ToDouble(money) / 100 + Convert.ToDouble(mon):0.00}" } });
                                }
                                else
                                {
                                    return Json(new JsonMsg() { state = false, msg = "资料信息不存在！" });
                                }

                            }
                            else
                            {
                                return Json(new JsonMsg() { state = false, msg = "打印机不存在！" });
                            }
                        }

                    }
                    else
                    {
                        // The session has no material id, for example when ServerSelectPrinter was
                        // not visited first or the session entry has expired.
                        return Json(new JsonMsg() { state = false, msg = "参数错误！" });
                    }
                }
            }
            else
            {
                // The user lookup by session openid returned null, so the page is asked to
                // refresh.
                return Json(new JsonMsg() { state = false, msg = "登录信息过期，请刷新页面重试！" });
            }
        }
    }
}
