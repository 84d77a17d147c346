/*
 * Drives the printer-scan entry flow and the printer lookup endpoints. Scan stores the scanned
 * printer in a cookie. When the printer's shop has full WeChat settings, Scan routes the user
 * through that shop's OAuth so Shop can check the follow state against the shop account; otherwise
 * the platform account is used. Scan, Shop, JsEntrance and WyEntrance share one counter pattern: a
 * first visit sets a cookie to 1 and skips the follow check, and later visits show a follow page
 * to users who have not followed. The list endpoints turn Query.GetPrinters results into HTML rows
 * and coordinates, and the option endpoints narrow paper size, then colour, then duplex.
 */
using LiYinPrint.Api;
using LiYinPrint.Model;
using SharePint.Code;
using SharePint.Code.Models;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using Senparc.Weixin.MP;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;
using Senparc.Weixin.MP.AdvancedAPIs.User;
using Senparc.Weixin.MP.Entities.Menu;
using Senparc.Weixin.MP.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.WebPages;
using System.Data.Entity;

namespace SharePint.Controllers
{
    /// <summary>
    /// 打印文件
    /// </summary>
    public class PrintController: System.Web.Mvc.Controller
    {


        /// <summary>
        /// Read once per controller instance from configuration; the static fields below are read
        /// once, when the class is first used.
        /// </summary>
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");
        /// <summary>
        /// Site base URL, prefixed directly to /Print/Shop/{id} in Scan, so it needs to be an
        /// absolute base with no trailing slash for the OAuth callback address to be well formed.
        /// </summary>
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");
        /// <summary>
        /// Platform service account id, used by Scan and JsEntrance for the follow check when no
        /// shop account applies, and by WyEntrance to fetch a cached access token.
        /// </summary>
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");

        /// <summary>
        /// 打印首页
        /// </summary>
        /// <returns></returns>
        [System.Web.Mvc.HttpGet]
        [System.Web.Mvc.ActionName("Index")]
        public System.Web.Mvc.ActionResult Get()
        {
            // Sends a returning user straight back to the last scanned printer, whose id Scan
            // saved in this cookie; with no cookie the user lands on /Do/.
            string mac = CookieHelper.getCookieValue(PubVar.CookiePrintMac);
            return Redirect(!string.IsNullOrEmpty(mac) ? $"/Print/Scan/{mac}" : $"/Do/");
        }

        /// <summary>
        /// OAuth callback that Scan sets up: WeChat returns here with code and state, and id is the
        /// shop id taken from the callback path. The printer id for every redirect comes from the
        /// cookie Scan wrote, not from state.
        /// </summary>
        public System.Web.Mvc.ActionResult Shop(int id)
        {
            string mac = CookieHelper.getCookieValue(PubVar.CookiePrintMac);
            using (var db = new SPContext())
            {
                string tempcode = Request.Params["code"];
                string tempstate = Request.Params["state"];
                // Without both OAuth values there is no openid to check, so the user goes straight
                // to the print page.
                if (string.IsNullOrEmpty(tempcode) || string.IsNullOrEmpty(tempstate))
                {
                    return Redirect($"/Do/Index/{mac}");
                }
                // The shop must still have all four WeChat fields set, the same test Scan applies
                // before starting OAuth; if they were cleared in between, control falls through to
                // the plain redirect at the end.
                var shop = db.x_printshop.FirstOrDefault(m => m.Id == id);
                if (shop != null && !string.IsNullOrEmpty(shop.WxAppName) && !string.IsNullOrEmpty(shop.WxAppid) && !string.IsNullOrEmpty(shop.WxAppsecret) && !string.IsNullOrEmpty(shop.WxQrCode))
                {
                    // Exchanges the one-time code for the user's openid under the shop's own app;
                    // any non-success return code sends the user on without a follow check.
                    var temp = OAuthApi.GetAccessToken(shop.WxAppid, shop.WxAppsecret, tempcode, "authorization_code");
                    if (temp.errcode != Senparc.Weixin.ReturnCode.请求成功)
                    {
                        return Redirect($"/Do/Index/{mac}");
                    }
                    // Visit counter shared with Scan; only a positive integer value triggers the
                    // follow check. Example: no cookie, so it is set to 1 and the user is
                    // redirected; on the next visit the value 1 triggers the check, and a
                    // following user gets 2.
                    var tempnum = CookieHelper.getCookieValue(PubVar.CookieUserSacn);
                    if (tempnum != null && tempnum.IsInt() && int.Parse(tempnum) > 0)
                    {
                        // The user-info call is given the shop service account's token.
                        var shopToken = Senparc.Weixin.MP.Containers.AccessTokenContainer.TryGetAccessToken(shop.WxAppid, shop.WxAppsecret);
                        var userinfo = UserApi.Info(shopToken, temp.openid);

                        // subscribe 0 means the openid does not follow the shop account, so the
                        // shop view is rendered with the shop as model, and the counter is left
                        // unchanged so the check repeats on the next visit.
                        if (userinfo.subscribe == 0)
                        {
                            return View(shop);
                        }
                        // The counter grows only for following users; int.Parse here reads a value
                        // IsInt has already accepted.
                        var newnum = int.Parse(tempnum) + 1;
                        CookieHelper.SetCookie(PubVar.CookieUserSacn, newnum.ToString());
                        return Redirect($"/Do/Index/{mac}");
                    }
                    // A missing, non-numeric or non-positive counter is reset to 1, so the first
                    // visit never checks following.
                    CookieHelper.SetCookie(PubVar.CookieUserSacn, "1");
                    return Redirect($"/Do/Index/{mac}");
                }

                // A shop without complete WeChat settings gets no follow check at all.
                return Redirect($"/Do/Index/{mac}");
            }
        }

        /// <summary>
        /// 二维码接口
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public System.Web.Mvc.ActionResult Scan(string id)
        {
            // Runs the login-state check with this action's own path.
            PubVar.UserLoginState($"/Print/Scan/{id}");
            // Remembers the scanned printer id so Index and Shop can find it again; it is written
            // before any redirect, including the OAuth one.
            CookieHelper.SetCookie(PubVar.CookiePrintMac, id);
            using (var db = new SPContext())
            {
                // id is matched against the printer's Mac column; an unknown id or a printer with
                // no shop falls through to the platform-account check.
                var printer = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == id);
                if (printer != null && printer.PrintShopId > 0)
                {
                    var shop = db.x_printshop.FirstOrDefault(m => m.Id == printer.PrintShopId);
                    // With full shop settings the user is sent to the shop app's silent
                    // snsapi_base authorization, with Shop/{shop id} as callback and the printer
                    // id as state; snsapi_base yields only the openid, which is all Shop needs for
                    // its follow lookup.
                    if (shop != null && !string.IsNullOrEmpty(shop.WxAppName) && !string.IsNullOrEmpty(shop.WxAppid) && !string.IsNullOrEmpty(shop.WxAppsecret) && !string.IsNullOrEmpty(shop.WxQrCode))
                    {
                        //店铺授权
                        return Redirect(OAuthApi.GetAuthorizeUrl(shop.WxAppid, $"{WebDomian}/Print/Shop/{printer.PrintShopId}", id, OAuthScope.snsapi_base));
                    }
                }
                // Same counter as Shop, but here the follow check runs against the platform
                // account using the openid held in session.
                var tempnum = CookieHelper.getCookieValue(PubVar.CookieUserSacn);
                if (tempnum != null && tempnum.IsInt() && int.Parse(tempnum) > 0)
                {
                    var openId = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var userinfo = UserApi.Info(WxAppId, openId);

                    // Not following: the follow view is shown and the counter stays as it is.
                    if (userinfo.subscribe == 0)
                    {
                        return View();
                    }
                    var newnum = int.Parse(tempnum) + 1;
                    CookieHelper.SetCookie(PubVar.CookieUserSacn, newnum.ToString());
                    return Redirect($"/Do/Index/{id}");
                }
                // First visit or unreadable counter: start at 1 and skip the check.
                CookieHelper.SetCookie(PubVar.CookieUserSacn, "1");

                return Redirect($"/Do/Index/{id}");
            }
        }

        /// <summary>
        /// 用户入口
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public System.Web.Mvc.ActionResult JsEntrance(string id)
        {
            PubVar.UserLoginState($"/Print/JsEntrance/{id}");
            using (var db = new SPContext())
            {
                // An entrance code that matches a z_appentrance row records that row's Id in
                // session, with 20 passed to SessionHelper.Add; an unknown code is ignored and the
                // flow continues.
                var appent = db.z_appentrance.FirstOrDefault(m => m.Code == id);
                if (appent != null)
                {
                    SessionHelper.Add(PubVar.SessionEntranceApp, appent.Id.ToString(), 20);
                }
                // Uses CookieEntranceNum, which WyEntrance also uses, so visits through either
                // entrance advance the same count; the scan flow's CookieUserSacn is separate.
                var tempnum = CookieHelper.getCookieValue(PubVar.CookieEntranceNum);
                if (tempnum != null && tempnum.IsInt() && int.Parse(tempnum) > 0)
                {
                    var openId = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var userinfo = UserApi.Info(WxAppId, openId);

                    if (userinfo.subscribe == 0)
                    {
                        return View();
                    }
                    var newnum = int.Parse(tempnum) + 1;
                    CookieHelper.SetCookie(PubVar.CookieEntranceNum, newnum.ToString());
                    // Following users go to the print index without a printer id, unlike Scan.
                    return Redirect($"/Do/Index/");
                }
                CookieHelper.SetCookie(PubVar.CookieEntranceNum, "1");
                return Redirect($"/Do/Index/");
            }
        }

        /// <summary>
        /// 服务号入口
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public System.Web.Mvc.ActionResult WyEntrance(string id)
        {
            PubVar.UserLoginState($"/Print/WyEntrance/{id}");
            using (var db = new SPContext())
            {
                var appent = db.z_appentrance.FirstOrDefault(m => m.Code == id);
                if (appent != null)
                {
                    SessionHelper.Add(PubVar.SessionEntranceApp, appent.Id.ToString(), 20);
                }
                var tempnum = CookieHelper.getCookieValue(PubVar.CookieEntranceNum);
                if (tempnum != null && tempnum.IsInt() && int.Parse(tempnum) > 0)
                {
                    // Takes the platform token from the Senparc container without forcing a
                    // refresh, then looks up the session openid with it.
                    var accToken = Senparc.Weixin.MP.Containers.AccessTokenContainer.GetAccessToken(WxAppId, getNewToken: false);
                    var openId = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var userinfo = UserApi.Info(accToken, openId);

                    // Only a returned user object with subscribe 0 shows the follow view; a null
                    // result is handled like a following user, and the counter still increases.
                    if (userinfo != null && userinfo.subscribe == 0)
                    {
                        return View();
                    }
                    var newnum = int.Parse(tempnum) + 1;
                    CookieHelper.SetCookie(PubVar.CookieEntranceNum, newnum.ToString());
                    // This entrance ends at /Home/IndexNew instead of the print index.
                    return Redirect($"/Home/IndexNew");
                }
                CookieHelper.SetCookie(PubVar.CookieEntranceNum, "1");
                return Redirect($"/Home/IndexNew");
            }
        }

        #region 附近打印机列表获取
        /// <summary>
        /// 获取附近打印机
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        public System.Web.Mvc.JsonResult GetPrinterList(string lat, string lng)
        {
            // isString receives both coordinates; the failure message states that they must not be
            // empty.
            if (!ValidataCommand.CreateInstance().isString(lat, lng))
            {
                //经纬度错误
                return Json(new JsonMsg() { state = false, msg = "经纬度坐标不能为空" }, System.Web.Mvc.JsonRequestBehavior.AllowGet);
            }
            //调用附近打印机接口
            var result = Query.GetPrinters(lng, lat);
            // Query.GetPrinters takes longitude first, hence the reversed argument order; a null
            // or empty result gives the no-printer message.
            if (result != null && result.Any())
            {
                List<OyePrinter> list = new List<OyePrinter>();
                List<string> pointlist = new List<string>();
                StringBuilder sb = new StringBuilder();
                foreach (var item in result)
                {
                    // Copies each result into an OyePrinter so the rows can be sorted; a missing
                    // distance counts as 0, which puts such printers first.
                    list.Add(new OyePrinter()
                    {
                        mac = item.printerId.ToString(),
                        state = item.state,
                        name = item.printerName,
                        address = item.address,
                        point = $"{item.lon},{item.lat}",
                        distance = item.distance ?? 0
                    });
                    // Points are collected in the order the query returned them, not in the
                    // distance order used for the HTML, so obj[i] need not belong to the i-th row.
                    pointlist.Add($"{item.lon},{item.lat}");

                }
                // Ascending by distance, keeping query order for ties. Example: distances 300,
                // null and 120 become rows in the order null (0), 120, 300.
                var ssss = list.OrderBy(m => m.distance);
                foreach (var item in ssss)
                {
                    // Any state other than 维护中 or 停用 shows the normal label.
                    string tempstr = "<div class=\"ui-col m-a bb\">正常</div>";
                    if (item.state == (int)PrinterStateEnum.维护中)
                    {
                        tempstr = "<div class=\"ui-col m-a aa\">维护中</div>";
                    }
                    if (item.state == (int)PrinterStateEnum.停用)
                    {
                        tempstr = "<div class=\"ui-col m-a aa\">已下线</div>";
                    }
                    // Every value placed in attributes or text is HTML-encoded first; state is an
                    // int and tempstr is fixed markup, so those two go in as they are.
                    var mac = HttpUtility.HtmlEncode(item.mac);
                    var name = HttpUtility.HtmlEncode(item.name);
                    var point = HttpUtility.HtmlEncode(item.point);
                    var address = HttpUtility.HtmlEncode(item.address);
                    // data-no carries the printer id, which the td == 1 branches of the option
                    // endpoints parse with int.Parse; data-td is always 1 here.
                    sb.Append($"<li data-state=\"{item.state}\" data-td=\"1\" data-no=\"{mac}\" data-name=\"{name}\" data-point=\"{point}\" data-address=\"{address}\"><div class=\"ui-row-flex ui-whitespace\">{tempstr}<div class=\"ui-col ui-col-3 m-b\"><p class=\"ui-nowrap title\">{name}</p><p class=\"ui-nowrap\">{address}</p></div></div></li>");
                }


                // msg holds the concatenated rows and obj holds the lng,lat strings; AllowGet is
                // needed because MVC refuses JSON responses to GET requests by default.
                return Json(new JsonMsg() { state = true, msg = sb.ToString(), obj = pointlist }, JsonRequestBehavior.AllowGet);
            }
            return Json(new JsonMsg() { state = false, msg = "当前没有可以的打印机" }, JsonRequestBehavior.AllowGet);
        }
        #endregion
        #region 根据关键字获取打印机列表
        /// <summary>
        /// 获取附近打印机
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        public System.Web.Mvc.JsonResult GetPrinterListByKey(string lat, string lng, string key)
        {
            if (!ValidataCommand.CreateInstance().isString(lat, lng))
            {
                //经纬度错误
                return Json(new JsonMsg() { state = false, msg = "经纬度坐标不能为空" }, System.Web.Mvc.JsonRequestBehavior.AllowGet);
            }
            // The keyword is validated separately, so the client gets a specific message for each
            // missing input.
            if (!ValidataCommand.CreateInstance().isString(key))
            {
                //关键字错误
                return Json(new JsonMsg() { state = false, msg = "关键字不能为空" }, System.Web.Mvc.JsonRequestBehavior.AllowGet);
            }
            //调用附近打印机接口
            var result = Query.GetPrinters(lng, lat, key);
            // Keyword results are written in query order with no distance sort, so here obj[i] and
            // the i-th row describe the same printer.
            if (result != null && result.Any())
            {
                List<string> pointlist = new List<string>();
                StringBuilder sb = new StringBuilder();
                foreach (var item in result)
                {
                    pointlist.Add($"{item.lon},{item.lat}");
                    string tempstr = "<div class=\"ui-col m-a bb\">正常</div>";
                    if (item.state == (int)PrinterStateEnum.维护中)
                    {
                        tempstr = "<div class=\"ui-col m-a aa\">维护中</div>";
                    }
                    if (item.state == (int)PrinterStateEnum.停用)
                    {
                        tempstr = "<div class=\"ui-col m-a aa\">已下线</div>";
                    }
                    // Same encoding and row markup as GetPrinterList, built straight from the
                    // query result.
                    var printerNo = HttpUtility.HtmlEncode(item.printerId.ToString());
                    var printerName = HttpUtility.HtmlEncode(item.printerName);
                    var point = HttpUtility.HtmlEncode($"{item.lon},{item.lat}");
                    var address = HttpUtility.HtmlEncode(item.address);
                    sb.Append($"<li data-state=\"{item.state}\" data-td=\"1\" data-no=\"{printerNo}\" data-name=\"{printerName}\" data-point=\"{point}\" data-address=\"{address}\"><div class=\"ui-row-flex ui-whitespace\">{tempstr}<div class=\"ui-col ui-col-3 m-b\"><p class=\"ui-nowrap title\">{printerName}</p><p class=\"ui-nowrap\">{address}</p></div></div></li>");
                }
                return Json(new JsonMsg() { state = true, msg = sb.ToString(), obj = pointlist }, JsonRequestBehavior.AllowGet);
            }
            return Json(new JsonMsg() { state = false, msg = "暂无相关打印机" }, JsonRequestBehavior.AllowGet);
        }
        #endregion
        #region 获取所有打印机列表
        /// <summary>
        /// 获取附近打印机
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        public System.Web.Mvc.JsonResult GetAllPrinterList(string lat, string lng)
        {
            if (!ValidataCommand.CreateInstance().isString(lat, lng))
            {
                //经纬度错误
                return Json(new JsonMsg() { state = false, msg = "经纬度坐标不能为空" }, System.Web.Mvc.JsonRequestBehavior.AllowGet);
            }
            using (var db = new SPContext())
            {
                //调用附近打印机接口
                var result = Query.GetPrinters(lng, lat);
                List<string> pointlist = new List<string>();
                // Returns only coordinates and no HTML, in the same lng,lat format as the list
                // endpoints.
                if (result != null && result.Any())
                {

                    foreach (var item in result)
                    {
                        pointlist.Add($"{item.lon},{item.lat}");
                    }

                    return Json(new JsonMsg() { state = true, msg = "所有打印机获取成功", obj = pointlist }, JsonRequestBehavior.AllowGet);
                }
                return Json(new JsonMsg() { state = false, msg = "当前没有可以的打印机" }, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        /// <summary>
        /// 获取纸张类型的列表
        /// </summary>
        /// <param name="mac">打印机编号</param>
        /// <returns></returns>
        public JsonResult GetPrinterPageType(int td, string mac)
        {
            // td 1 marks a printer from the remote query, whose id is numeric: its options come
            // from Query.GetPrinterSetting as comma-separated strings, and a non-numeric mac makes
            // int.Parse throw.
            if (td == 1)
            {
                var setting = Query.GetPrinterSetting(int.Parse(mac));
                if (!string.IsNullOrEmpty(setting.page))
                {
                    // Example: page "A4,A3" yields ["A4","A3"]; Split keeps empty entries, so
                    // "A4," yields an empty second item.
                    return Json(new JsonMsg1<bool, string[], string>(true, setting.page.Split(','), "纸张信息获取成功"));
                }
                else
                {
                    return Json(new JsonMsg1<bool, string>(false, "打印机纸张信息不存在"));
                }
            }
            // Any other td looks the printer up by Mac in the local database and offers each
            // distinct PageSize from its price rows; a known printer with no price rows returns
            // success with an empty list.
            using (var db = new SPContext())
            {
                var print = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
                if (print != null)
                {
                    var temp = db.x_printprice.Where(m => m.PrintId == print.Id).OrderBy(m => m.Id).Select(m => m.PageSize).Distinct().ToList();
                    // Like every return in the three option endpoints, this calls Json without
                    // AllowGet, so MVC refuses it for GET requests.
                    return Json(new JsonMsg1<bool, List<string>, string>(true, temp, "纸张信息获取成功"));
                }
                else
                {
                    return Json(new JsonMsg1<bool, string>(false, "打印机纸张信息不存在"));
                }
            }

        }
        /// <summary>
        /// 获取颜色
        /// </summary>
        /// <param name="mac">打印机编号</param>
        /// <returns></returns>
        public JsonResult GetPrinterColor(int td, string mac, string type)
        {
            // Second step of the option cascade: td 1 returns the printer's whole colour setting
            // and ignores type, while the database path keeps only the prices for the chosen page
            // size.
            if (td == 1)
            {
                var setting = Query.GetPrinterSetting(int.Parse(mac));
                if (!string.IsNullOrEmpty(setting.colour))
                {
                    return Json(new JsonMsg1<bool, string[], string>(true, setting.colour.Split(','), "颜色信息获取成功"));
                }
                else
                {
                    return Json(new JsonMsg1<bool, string>(false, "打印机纸张信息不存在"));
                }
            }
            using (var db = new SPContext())
            {
                var print = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
                if (print != null)
                {
                    // Example: price rows (A4, mono), (A4, colour) and (A3, mono) give both
                    // colours for type A4 but only mono for type A3.
                    var temp = db.x_printprice.Where(m => m.PrintId == print.Id && m.PageSize == type).OrderBy(m => m.Id).Select(m => m.PrintColor).Distinct().ToList();
                    return Json(new JsonMsg1<bool, List<string>, string>(true, temp, "颜色信息获取成功"));
                }
                else
                {
                    return Json(new JsonMsg1<bool, string>(false, "打印机纸张信息不存在"));
                }
            }
        }
        /// <summary>
        /// 获取单双面
        /// </summary>
        /// <param name="mac">打印机编号</param>
        /// <returns></returns>
        public JsonResult GetPrinterDuplex(int td, string mac, string type, string color)
        {
            // Last step: td 1 returns the whole duplex setting and ignores type and color; the
            // database path needs both to match exactly, so a value not offered by the earlier
            // steps yields an empty list rather than an error.
            if (td == 1)
            {
                var setting = Query.GetPrinterSetting(int.Parse(mac));
                if (!string.IsNullOrEmpty(setting.duplex))
                {
                    return Json(new JsonMsg1<bool, string[], string>(true, setting.duplex.Split(','), "单双面信息获取成功"));
                }
                else
                {
                    return Json(new JsonMsg1<bool, string>(false, "打印机纸张信息不存在"));
                }
            }
            using (var db = new SPContext())
            {
                var print = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
                if (print != null)
                {
                    var temp = db.x_printprice.Where(m => m.PrintId == print.Id && m.PageSize == type && m.PrintColor == color).OrderBy(m => m.Id).Select(m => m.Duplex).Distinct().ToList();
                    return Json(new JsonMsg1<bool, List<string>, string>(true, temp, "单双面信息获取成功"));
                }
                else
                {
                    return Json(new JsonMsg1<bool, string>(false, "打印机纸张信息不存在"));
                }
            }
        }


    }
}
