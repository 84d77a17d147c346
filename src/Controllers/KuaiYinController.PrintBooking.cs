/*
 * Exposes the JSON and page endpoints that take a logged-in user from choosing print settings to
 * paying for a print order. GetPrintSettingPageType, GetPrintSettingPageColors and
 * GetPrintSettingPageDuplex read the same x_printprice rows for a printer, each filtered by the
 * choices made so far, so a client can narrow page size, then colour, then duplex. GetPrinterPrice
 * turns a page range into a sheet count and cost. ApplyOrder recomputes that cost on the server,
 * attaches the user's uploaded or scanned file and saves a wky_order. OrderPay then loads that
 * order for its owner and prepares a WeChat JSAPI payment through TenPayV3.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using System.Security.Cryptography;
using System.Web.Security;
using Microsoft.Ajax.Utilities;
using Newtonsoft.Json;
using SharePint.Context;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using LiYinPrint;
using PagedList;

using Senparc.Weixin.MP.MvcExtension;
using Senparc.Weixin;
using Senparc.Weixin.MP;
using Senparc.Weixin.MP.Helpers;
using Senparc.Weixin.Entities;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;
using Senparc.Weixin.MP.AdvancedAPIs.User;
using Senparc.Weixin.TenPay;
using Senparc.Weixin.TenPay.V3;
using System.Web.Configuration;

namespace SharePint.Controllers
{
    /// <summary>
    /// 打印控制器
    /// </summary>
    public partial class KuaiYinController : Controller
    {
        #region 快印打印
        #region 获取打印机价格
        /// <summary>
        /// 获取打印机价格
        /// </summary>
        /// <param name="pid">打印机ID</param>
        /// <param name="ps">起始页</param>
        /// <param name="pe">结束页</param>
        /// <param name="multi">页数</param>
        /// <param name="copies">份数</param>
        /// <returns></returns>
        public JsonResult GetPrinterPrice(int pid, int ps, int pe, int multi, int copies, string type, string color, string duplex)
        {
            using (SPContext db = new SPContext())
            {
                // Not logged in returns a JSON failure rather than a redirect, because the caller
                // is an AJAX request expecting JsonMsg.
                if (PubVar.UserIsLogin())   //是否用户已登录
                {
                    // The page range is inclusive, so ps=3 and pe=7 gives 5 pages; pe below ps
                    // gives zero or a negative count.
                    var _pages = pe - ps + 1;
                    // Pages are grouped multi per sheet, rounding up, then multiplied by copies:
                    // 10 pages with multi=4 gives 3 sheets, and 2 copies gives 6. A multi of zero
                    // throws DivideByZeroException.
                    var _printpages = (_pages % multi == 0 ? _pages / multi : _pages / multi + 1) * copies;

                    // Only an active (Flag == 1) price row matching all three settings counts; the
                    // first match is used if several exist.
                    x_printprice _pm = db.x_printprice.FirstOrDefault(m => m.PrintId == pid && m.PageSize == type && m.PrintColor == color && m.Duplex == duplex && m.Flag == 1);
                    if (_pm != null)
                    {
                        // The stored price is divided by 100, so a stored 50 becomes a unit price
                        // of 0.50 and 6 sheets cost 3.00.
                        decimal _unitprice = (decimal)_pm.Price / 100;
                        var _allprice = _unitprice * _printpages;
                        var _data = new { unitprice = _unitprice, printpages = _printpages, allprice = _allprice };
                        return Json(new JsonMsg { state = true, msg = "打印机费用获取成功！", obj = _data });
                    }
                    else
                    {
                        // With no matching settings row, the printer's own base price is used
                        // instead, so unknown type/color/duplex values still get a price.
                        x_syvenia_printers _p = db.x_syvenia_printers.FirstOrDefault(m => m.Id == pid);
                        if (_p != null)
                        {
                            decimal _unitprice = (decimal)_p.Price / 100;
                            var _allprice = _unitprice * _printpages;
                            var _data = new { unitprice = _unitprice, printpages = _printpages, allprice = _allprice };
                            return Json(new JsonMsg { state = true, msg = "打印机费用获取成功！", obj = _data });
                        }
                        else
                        {
                            // Only reached when the printer id itself is unknown.
                            return Json(new JsonMsg { state = false, msg = "打印机不存在！" });
                        }
                    }
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
                }
            }
        }
        #endregion

        #region 获取打印机价格设置的纸张类型
        /// <summary>
        /// 获取打印机价格设置的纸张类型
        /// </summary>
        /// <param name="pid">打印机ID</param>
        /// <returns></returns>
        public JsonResult GetPrintSettingPageType(int pid)
        {
            using (SPContext db = new SPContext())
            {
                // Rows are read regardless of Flag, so inactive prices still offer their page
                // sizes here although GetPrinterPrice ignores them.
                var list = db.x_printprice.Where(m => m.PrintId == pid).ToList();
                if (list.Any())
                {
                    // One row per distinct PageSize is returned; the client reads the page size
                    // from each row, and the other fields belong to whichever row was kept.
                    return Json(new JsonMsg { state = true, msg = "SUCCESS", obj = list.DistinctBy(m => m.PageSize) });
                }
                else
                {
                    // An empty list means no prices are configured for this printer, so the client
                    // cannot continue the cascade.
                    return Json(new JsonMsg { state = false, msg = "未设置打印价格", obj = null });
                }
            }
        }
        #endregion

        #region 获取打印机价格设置的打印颜色
        /// <summary>
        /// 获取打印机价格设置的打印颜色
        /// </summary>
        /// <param name="pid">打印机ID</param>
        /// <param name="type">纸张类型</param>
        /// <returns></returns>
        public JsonResult GetPrintSettingPageColors(int pid, string type)
        {
            using (SPContext db = new SPContext())
            {
                // Narrows to the page size chosen from GetPrintSettingPageType before collecting
                // colours.
                var list = db.x_printprice.Where(m => m.PrintId == pid && m.PageSize == type).ToList();
                if (list.Any())
                {
                    // Duplicate colours across duplex variants collapse to a single row.
                    return Json(new JsonMsg { state = true, msg = "SUCCESS", obj = list.DistinctBy(m => m.PrintColor) });
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "未设置打印价格", obj = null });
                }
            }
        }
        #endregion

        #region 获取打印机价格设置的纸张单双面
        /// <summary>
        /// 获取打印机价格设置的纸张单双面
        /// </summary>
        /// <param name="pid">打印机ID</param>
        /// <param name="type">纸张类型</param>
        /// <param name="color">打印颜色</param>
        /// <returns></returns>
        public JsonResult GetPrintSettingPageDuplex(int pid, string type, string color)
        {
            using (SPContext db = new SPContext())
            {
                // Last step of the cascade: page size and colour fixed, only duplex options
                // remain.
                var list = db.x_printprice.Where(m => m.PrintId == pid && m.PageSize == type && m.PrintColor == color).ToList();
                if (list.Any())
                {
                    return Json(new JsonMsg { state = true, msg = "SUCCESS", obj = list.DistinctBy(m => m.Duplex) });
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "未设置打印价格", obj = null });
                }
            }
        }
        #endregion

        #region 打印预约
        /// <summary>
        /// 预约打印订单
        /// </summary>
        /// <param name="fid">文件ID</param>
        /// <param name="pno">打印机No</param>
        /// <param name="pname">打印机名</param>
        /// <param name="lng">经度</param>
        /// <param name="lat">纬度</param>
        /// <param name="sid">场地Id</param>
        /// <param name="sname">打印场地名称</param>
        /// <param name="saddress">打印场地地址</param>
        /// <param name="printprice">打印单价</param>
        /// <param name="printpages">打印张数</param>
        /// <param name="printallprice">打印总价</param>
        /// <param name="ps">打印起始页</param>
        /// <param name="pe">打印结束页</param>
        /// <param name="type">纸张类型</param>
        /// <param name="color">打印颜色</param>
        /// <param name="duplex">纸张单双面</param>
        /// <param name="direction">打印方向</param>
        /// <param name="multi">打印叠加</param>
        /// <param name="copies">打印份数</param>
        /// <returns></returns>
        public JsonResult ApplyOrder(string fid, string pno, string pname, string lng, string lat, long sid, string sname, string saddress, decimal printprice, int printpages, decimal printallprice,
            int ps, int pe, string type, string color, string duplex, string direction, int multi, int copies)
        {
            using (SPContext db = new SPContext())
            {
                if (PubVar.UserIsLogin())   //当前用户已登录
                {
                    string[] paramsArray = { fid, pno, pname, lng, lat, sname, saddress };
                    // All seven string parameters must pass isString or the order is rejected
                    // before any database work.
                    if (!ValidataCommand.CreateInstance().isString(paramsArray))
                    {
                        return Json(new JsonMsg { state = false, msg = "参数错误" });
                    }
                    // The login user is looked up from the OpenId kept in session; the order and
                    // file lookups below are restricted to this user's Id.
                    var _userlogin = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    // The price is taken from the printer's price list, as GetPrinterPrice shows it, not from the form.
                    var _printer = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == pno);
                    // The printer is found by its Mac column, matched against the printer number
                    // sent by the client.
                    if (_printer == null)
                    {
                        return Json(new JsonMsg { state = false, msg = "打印机不存在！" });
                    }
                    // Same lookup as GetPrinterPrice, but keyed by the printer's Id found via pno.
                    x_printprice _pm = db.x_printprice.FirstOrDefault(m => m.PrintId == _printer.Id && m.PageSize == type && m.PrintColor == color && m.Duplex == duplex && m.Flag == 1);
                    var _pages = pe - ps + 1;
                    // The client's printpages, printprice and printallprice are overwritten with
                    // the same rounding and price rules as GetPrinterPrice, so the saved totals
                    // match what the server charges.
                    printpages = (_pages % multi == 0 ? _pages / multi : _pages / multi + 1) * copies;
                    printprice = (decimal)(_pm != null ? _pm.Price : _printer.Price) / 100;
                    printallprice = printprice * printpages;
                    // The order starts unpaid and unprinted (PayState and PrintState 0); OrderNo
                    // is "K", the user Id, and a millisecond timestamp, which OrderPay sends to
                    // WeChat as the merchant order number.
                    wky_order _order = new wky_order
                    {
                        UserId = _userlogin.Id,
                        OrderNo = string.Format("K{0}{1:yyMMddHHmmssfff}", _userlogin.Id, System.DateTime.Now),
                        PrinterNo = pno,
                        PrinterName = pname,
                        Lng = lng,
                        Lat = lat,
                        PrintPlaceId = sid.ToString(),
                        PrintPlaceName = sname,
                        PrintPlaceAddress = saddress,
                        PrintSum = copies,
                        PrintPrice = printprice,
                        PrintMoney = printallprice,
                        PrintSetting = 1,
                        PrintPinYe = multi,
                        PrintStartPage = ps,
                        PrintEndPage = pe,
                        AddTime = DateTime.Now,
                        PayState = 0,
                        PrintState = 0,
                        TypeFileId = fid,
                        PrinterPapers = printpages,
                        Set_PageSize = type,
                        Set_PrintColor = color,
                        Set_Duplex = duplex,
                        Set_Direction = direction,
                        Set_Multi = multi
                    };
                    // fid has the form "prefix-number": "file-12" points to an uploaded wky_file,
                    // any other prefix to a wky_scanfile.
                    string[] _fids = fid.Split('-');
                    if (_fids[0] == "file")
                    {
                        // A non-numeric file id is skipped silently and the order is saved without
                        // file details.
                        if (_fids[1].IsInt())
                        {
                            int tempFid = int.Parse(_fids[1]);
                            var _file = db.wky_file.FirstOrDefault(m => m.UserId == _userlogin.Id && m.Id == tempFid);
                            if (_file != null)
                            {
                                _order.FileName = _file.FileName;
                                _order.FileUrl = _file.FileUrl;
                                _order.FileType = _file.FileClass;
                                // Md5No is a fresh random GUID in 32-digit form, unrelated to the
                                // file content.
                                _order.Md5No = Guid.NewGuid().ToString("N");
                                // FileUrl may hold several comma-separated paths; only the first
                                // is hashed, otherwise the whole value is mapped as one path.
                                string[] tempList = _file.FileUrl.Split(',');
                                string _pfile = tempList.Length > 1 ? Server.MapPath(string.Format("~{0}", tempList[0])) : Server.MapPath(string.Format("~{0}", _file.FileUrl));
                                // FilesMd5 is the hash of the file on disk under the site root.
                                _order.FilesMd5 = StringHelper.GetMd5HashFromFile(_pfile);
                            }
                        }
                    }
                    else
                    {
                        // The scan branch parses without the IsInt check, so a non-numeric id
                        // throws here.
                        int tempSid = int.Parse(_fids[1]);
                        var _scanFile = db.wky_scanfile.FirstOrDefault(m => m.UserId == _userlogin.Id && m.Id == tempSid);
                        if (_scanFile != null)
                        {
                            _order.FileName = _scanFile.FileName;
                            _order.FileUrl = _scanFile.FilesUrl;
                            // Scanned files get FileType 1, and their MD5 is taken from the stored
                            // record rather than computed.
                            _order.FileType = 1;
                            _order.FilesMd5 = _scanFile.MD5;
                            _order.Md5No = Guid.NewGuid().ToString("N");
                        }
                    }
                    // The order is saved even if no matching file was found; file fields then stay
                    // unset.
                    db.wky_order.Add(_order);

                    if (db.SaveChanges() > 0)
                    {
                        // On success msg carries the new order Id, which the client uses for
                        // /KuaiYin/OrderPay/{id}.
                        return Json(new JsonMsg { state = true, msg = _order.Id.ToString() });
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                    }
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
                }
            }
        }

        /// <summary>
        /// 打印支付页
        /// </summary>
        /// <param name="id">预约订单ID</param>
        /// <returns></returns>
        public ActionResult OrderPay(int id)
        {
            // The current OrderPay URL is passed to the login-state check before any session data
            // is read.
            PubVar.UserLoginState(string.Format("/KuaiYin/OrderPay/{0}", id));
            using (SPContext db = new SPContext())
            {
                var _userlogin = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // The order must belong to the logged-in user; another user's id falls through to
                // the error redirect.
                var _orders = db.wky_order.FirstOrDefault(m => m.Id == id && m.UserId == _userlogin.Id);
                if (_orders != null)
                {
                    // Already-paid orders skip payment and go straight to the print page.
                    if (_orders.PayState == 1)
                    {
                        return Redirect(string.Format("/KuaiYin/OyePrint/{0}", id));
                    }

                    #region 微信输出支付的JSAPI
                    try
                    {
                        string timeStamp = TenPayV3Util.GetTimestamp();                              //时间戳
                        string nonceStr = TenPayV3Util.GetNoncestr();                                //随机字符串
                        string description = string.Format("打印费用支付(文件：{0})", _orders.FileName);          //支付描述
                        string outTradeNo = _orders.OrderNo;                                           //商户订单号
                        // PrintMoney is converted to the smallest currency unit and truncated:
                        // 3.00 becomes 300.
                        int totalFee = (int)(_orders.PrintMoney * 100);                                //支付金额

                        //统一下单参数
                        var data = new TenPayV3UnifiedorderRequestData(WxAppId, WxMchid, description, outTradeNo, totalFee, Request.UserHostAddress, WxKuaiYinNotifyUrl, TenPayV3Type.JSAPI, _userlogin.OpenId, WxPayKey, nonceStr);

                        //调用统一订单API
                        var result = TenPayV3.Unifiedorder(data);

                        //设置支付参数
                        string package = string.Format("prepay_id={0}", result.prepay_id);

                        // timeStamp and nonceStr are generated once and used both for the unified
                        // order and for the JS signature, so the values sent to the view match the
                        // signed ones.
                        var appId = WxAppId;
                        var paySign = TenPayV3.GetJsPaySign(appId, timeStamp, nonceStr, package, WxPayKey);

                        // The view uses these five values to invoke the WeChat JSAPI payment in
                        // the browser.
                        ViewData["appId"] = appId;
                        ViewData["timeStamp"] = timeStamp;
                        ViewData["nonceStr"] = nonceStr;
                        ViewData["package"] = package;
                        ViewData["paySign"] = paySign;
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the unified order or signing is logged with the order Id
                        // and the user is sent to the error page.
                        FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, string.Format("【打印订单ID:{0}】：", _orders.Id) + ex);
                        return Redirect("/KuaiYin/Error/打印支付订单创建失败");
                    }
                    #endregion
                    // The order entity is the model, so the view can show file name and amount.
                    return View(_orders);
                }
                else
                {
                    // Missing or foreign orders go to the generic error page.
                    return Redirect("/KuaiYin/Error");
                }
            }
        }
        #endregion
        #endregion
    }
}
