/*
 * Serves a WeChat-hosted site's share poster and the signed-in user's order pages. ShareGetCoupon
 * finds a user by OpenId and gets a temporary scene QR code from WeChat. If the config rows in
 * cpconfiginfoes allow it, the QR code is drawn onto a background image, with an optional round
 * avatar and an optional nickname, and the result is saved as that user's poster. Every order
 * action opens its own SPContext and resolves the current user from the session OpenId through
 * PubVar. Each order lookup is then scoped to that user's Id. OrderRePay either requests a WeChat
 * Pay JSAPI prepay id and returns signed parameters to the page, passing NotifyUrl as the callback
 * address, or settles zero-amount orders directly.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Senparc.Weixin.TenPay.V3;//微信支付
using Senparc.Weixin.MP.AdvancedAPIs;//生成二维码
using SharePint.Code;
using SharePint.Context;
using Senparc.Weixin.MP.Helpers;

namespace SharePint.Controllers
{
    public partial class DoController : Controller
    {
        /// <summary>
        /// 网站网址
        /// </summary>
        public static readonly string WebDomian = SharePint.Code.ConfigHelper.GetConfigString("Domain");
        /// <summary>
        /// 微信appid
        /// </summary>
        public static readonly string WxAppId = SharePint.Code.ConfigHelper.GetConfigString("WxAppId");
        /// <summary>
        /// 微信appsecret
        /// </summary>
        public static readonly string WxAppSecret = SharePint.Code.ConfigHelper.GetConfigString("WxAppSecret");

        /// <summary>
        ///  微信支付中的商户密钥
        /// </summary>
        public readonly string WxPayKey = SharePint.Code.ConfigHelper.GetConfigString("wxPay_Key");

        /// <summary>
        /// 商户号
        /// </summary>
        public static readonly string WxMchid = SharePint.Code.ConfigHelper.GetConfigString("wxMCHID");

        /// <summary>
        /// 支付回调地址
        /// </summary>
        public static readonly string NotifyUrl = $"{WebDomian}/Do/PayNotifyUrl";

        /// <summary>
        /// 支付绑定的Session字段，支付回调会用到
        /// </summary>
        public readonly string SessionPrintMac = "Ma-p_mac";
        /// <summary>
        /// These strings are only session key names; renaming one changes which session slot is
        /// read and written wherever the key is used.
        /// </summary>
        public readonly string SessionPrintName = "Ma-P_name";
        public readonly string SessionPrintAddress = "Ma-P_address";
        public readonly string SessionPrintPrice = "Ma-P_price";

        /// <summary>
        /// 绑定的文件ID会话信息
        /// </summary>
        public readonly string SessionJobId = "Ma-Job-ID";
        /// <summary>
        /// 分享输出二维码功能
        /// </summary>
        public ActionResult ShareGetCoupon(string id)
        {
            // An empty id gets the same "share user does not exist" redirect as an unknown OpenId.
            if (!string.IsNullOrEmpty(id))
            {
                using (SPContext db = new SPContext())
                {
                    try
                    {
                        // isshare starts true and is reset to false only if building the JS-SDK
                        // package throws; the rest of the action runs either way.
                        ViewBag.isshare = true;

                        // The JS-SDK signature is computed over the current absolute URL with any
                        // ":8001" text removed, so the signed URL differs from the request URL
                        // whenever that text is present.
                        JsSdkUiPackage jssdkUiPackage = JSSDKHelper.GetJsSdkUiPackage(WxAppId, WxAppSecret, Request.Url.AbsoluteUri.Replace(":8001", ""));
                        ViewBag.jssdkUiPackage = jssdkUiPackage;
                        ViewBag.webUrl = WebDomian;
                    }
                    catch (Exception)
                    {
                        ViewBag.isshare = false;
                    }
                    // The id parameter is matched against OpenId, not the numeric user Id.
                    var user = db.web_user.FirstOrDefault(m => m.OpenId == id);
                    if (user != null)
                    {
                        // A poster is regenerated when SharedTime is null or no later than one day
                        // from now. Example: a poster built at hour 0 sets SharedTime to hour 30,
                        // so requests before hour 6 skip regeneration and requests from hour 6 on
                        // rebuild it.
                        if (user.SharedTime == null || user.SharedTime <= DateTime.Now.AddDays(1))
                        {
                            // The scene id is the user's numeric Id, so the QR code carries the
                            // sharer's Id to WeChat when scanned.
                            var qrcodeInfo = QrCodeApi.Create(WxAppId, 2592000, user.Id, Senparc.Weixin.MP.QrCode_ActionName.QR_SCENE);
                            // An empty ticket means WeChat did not issue a code, and the user is
                            // sent to the interface-error page without saving anything.
                            if (!string.IsNullOrEmpty(qrcodeInfo.ticket))
                            {
                                //在这个页面中，需要展示1、分享方的头像和名称；2、分享方的分享图片
                                string getUrl = QrCodeApi.GetShowQrCodeUrl(qrcodeInfo.ticket);

                                // This provisional value is saved only if the poster branch
                                // completes, and that branch overwrites it with 30 hours from now
                                // before saving; every redirect below leaves the database
                                // unchanged.
                                user.SharedTime = DateTime.Now.AddDays(30);
                                var cpinfo = db.cpconfiginfoes.FirstOrDefault(m => m.no == 10001);
                                // Config row 10001 must hold exactly "1" to enable sharing; a
                                // missing row gives null here and the sharing-closed redirect.
                                if (cpinfo?.c_ht == "1")
                                {
                                    // The background path comes from row 10010 and is taken as
                                    // relative to the site root; if the row is missing, the path
                                    // maps to the root folder, File.Exists is false, and the M1001
                                    // redirect follows.
                                    string backimgPath = db.cpconfiginfoes.FirstOrDefault(m => m.no == 10010)?.c_ht;
                                    if (System.IO.File.Exists(Server.MapPath($"~{backimgPath}")))
                                    {
                                        string wxheadpath = "";
                                        // A HeadImgUrl containing "http" is downloaded, and the
                                        // field is rewritten to the local /Upload/down/qrcode
                                        // path, so later requests take the local-file branch.
                                        if(user.HeadImgUrl.Contains("http"))
                                        {
                                            wxheadpath=Code.ImgHelper.DownloadImg(user.HeadImgUrl, $"{user.Id}_head.png");
                                            user.HeadImgUrl =$"/Upload/down/qrcode/{user.Id}_head.png";
                                        }
                                        else
                                        {
                                            // A local path whose file is gone is handed to
                                            // DownloadImg anyway, and the field is rewritten to
                                            // the same local path as in the remote case.
                                            if (!System.IO.File.Exists(Server.MapPath($"~{user.HeadImgUrl}")))
                                            {
                                                wxheadpath = Code.ImgHelper.DownloadImg(user.HeadImgUrl, $"{user.Id}_head.png");
                                                user.HeadImgUrl = $"/Upload/down/qrcode/{user.Id}_head.png";
                                            }
                                            else
                                            {
                                                wxheadpath = Server.MapPath($"~{user.HeadImgUrl}");
                                            }
                                         }
                                        // The QR image is fetched into {Id}.png; the stored
                                        // SharedQrcodeUrl assumes DownloadImg writes into
                                        // /Upload/down/qrcode.
                                        string filePath = Code.ImgHelper.DownloadImg(getUrl, $"{user.Id}.png");
                                        if (System.IO.File.Exists(filePath))
                                        {
                                            user.SharedQrcodeUrl =$"/Upload/down/qrcode/{user.Id}.png";

                                            // int.Parse throws on a non-numeric config value, and
                                            // nothing in this block catches it; the default 200
                                            // applies only when the row is missing.
                                            int qrceoSize = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10011)?.c_ht??"200");
                                            Bitmap originalImg = new Bitmap(System.Drawing.Image.FromFile(filePath));
                                            var dstImg = Code.ImgHelper.ZoomImage(originalImg, qrceoSize, qrceoSize);

                                            Bitmap originbitmap = new Bitmap(System.Drawing.Image.FromFile(Server.MapPath($"~{backimgPath}")));
                                            // A blank canvas the size of the background is created
                                            // so the background, QR code, avatar and name can be
                                            // layered onto it in that order.
                                            var bitmap = new Bitmap(originbitmap.Width, originbitmap.Height);

                                            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);

                                            graphics.DrawImage(originbitmap, 0, 0, originbitmap.Width, originbitmap.Height);

                                            // The QR code's top-left corner comes from rows 10012
                                            // and 10013, each defaulting to 200 pixels.
                                            int qrceo_x = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10012)?.c_ht??"200");
                                            int qrceo_y = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10013)?.c_ht??"200");
                                            graphics.DrawImage(dstImg, qrceo_x, qrceo_y, dstImg.Width, dstImg.Height);
                                            //头像是否显示
                                            int imgshow = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10015)?.c_ht ?? "0");
                                            // The avatar layer is drawn only when row 10015 parses
                                            // to exactly 1; a missing row defaults to 0, which
                                            // means off.
                                            if (imgshow == 1)
                                            {
                                                //头像图层
                                                int imgti_size= int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10016)?.c_ht ?? "200");
                                                Bitmap originalImg_head = new Bitmap(System.Drawing.Image.FromFile(wxheadpath));
                                                var dstImg_head = Code.ImgHelper.ZoomImage(originalImg_head, imgti_size, imgti_size);
                                                // The avatar is drawn onto a square of side
                                                // imgti_size clipped by the inscribed circle, so the
                                                // pixels outside the circle stay transparent before
                                                // the square is placed on the poster.
                                                Bitmap bitMap_head = new Bitmap(imgti_size, imgti_size);
                                                Graphics graphics_head = Graphics.FromImage(bitMap_head);
                                                System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
                                                //绘制一个圆形的图形
                                                path.AddEllipse(0, 0, imgti_size, imgti_size);
                                                //然后使用该图形来截取图片
                                                graphics_head.SetClip(path);
                                                graphics_head.DrawImage(dstImg_head, 0, 0);
                                                int imgti_x= int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10017)?.c_ht ?? "200");
                                                int imgti_y = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10018)?.c_ht ?? "200");
                                                // The avatar square is placed at rows 10017/10018
                                                // (default 200 each) and sized to the zoomed
                                                // avatar's width and height.
                                                graphics.DrawImage(bitMap_head, imgti_x, imgti_y, dstImg_head.Width, dstImg_head.Height);
                                                originalImg_head.Dispose();
                                            }
                                            //昵称是否显示
                                            int nameshow = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10019)?.c_ht ?? "0");
                                            // The nickname is drawn only when row 10019 parses to
                                            // 1, in white anti-aliased text; the font size comes
                                            // from row 10020 (default 12) and the position from
                                            // rows 10021/10022.
                                            if(nameshow==1)
                                            {
                                                int name_fontsize = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10020)?.c_ht??"12");
                                                int name_x= int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10021)?.c_ht ?? "200");
                                                int name_y = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10022)?.c_ht ?? "200");
                                                System.Drawing.Font baseFont = new Font("微软雅黑", name_fontsize);

                                                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                                                graphics.DrawString(user.NickName, baseFont, new SolidBrush(Color.White), name_x, name_y);
                                            }
                                            
                                            // The source bitmaps are disposed before saving;
                                            // bitmap must stay alive until Save below.
                                            originalImg.Dispose();
                                            originbitmap.Dispose();

                                            // The poster path depends only on user.Id, so each
                                            // regeneration overwrites the previous file.
                                            string savepath = $"/Upload/images/{user.Id}.png";
                                            bitmap.Save(Server.MapPath($"~{savepath}"));

                                            bitmap.Dispose();

                                            user.SharedImage = savepath;
                                            // The 30-hour expiry set here, together with the
                                            // one-day test above, decides when the next visit
                                            // rebuilds the poster.
                                            user.SharedTime = DateTime.Now.AddHours(30);
                                        }
                                        else
                                        {
                                            // A failed QR download aborts with code M1002; the
                                            // user changes made above are not saved.
                                            return Redirect($"/Error/ScanGetCoupon/分享活动已关闭（M1002）");
                                        }
                                    }
                                    else
                                    {
                                        return Redirect($"/Error/ScanGetCoupon/分享活动已关闭（M1001）");
                                    }
                                }
                                else
                                {
                                    return Redirect($"/Error/ScanGetCoupon/分享活动已关闭");
                                }
                                // One SaveChanges persists HeadImgUrl, SharedQrcodeUrl,
                                // SharedImage and SharedTime together.
                                db.SaveChanges();
                                return View(user);
                            }
                            else
                            {
                                return Redirect($"/Error/ScanGetCoupon/微信服务器接口错误！");
                            }
                        }
                        // Inside the reuse window the existing user row is rendered without any
                        // database write.
                        return View(user);
                    }
                    else
                    {
                        return Redirect($"/Error/ScanGetCoupon/分享用户不存在");
                    }
                }
            }
            else
            {
                return Redirect($"/Error/ScanGetCoupon/分享用户不存在");
            }
        }
        /// <summary>
        /// 判断是否是本用户
        /// </summary>
        public JsonResult IsThisUser(string no)
        {
            try
            {
                // Returns true only when a logged-in user's OpenId equals no; a missing session or
                // user throws into the catch and yields false.
                if (PubVar.UserIsLogin())
                {
                    var objSession = SessionHelper.GetSession(PubVar.SessionOpenId);
                    var _user = PubVar.GetLoginUser(objSession.ToString());
                    if (_user.OpenId == no)
                    {
                        return Json(new JsonMsg() { state = true, msg = "分享用户" });
                    }
                    else
                    {
                        return Json(new JsonMsg() { state = false, msg = "不是分享用户" });
                    }
                }
                else
                {
                    return Json(new JsonMsg() { state = false, msg = "不是分享用户" });
                }
            }
            catch
            {
                return Json(new JsonMsg() { state = false, msg = "不是分享用户" });
            }
        }

        /// <summary>
        /// 所有订单信息
        /// </summary>
        public ActionResult Order()
        {
            // The login check is given this action's own path; the lines below assume the session
            // OpenId is present.
            PubVar.UserLoginState("/Do/Order");
            using (SPContext db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Only orders with OrderFlag 1 to 3 inclusive are listed, newest first by Id; flag
                // 0 and flags of 4 or more are hidden.
                ViewBag.list = db.y_order.Where(m => m.UserId == user.Id && m.OrderFlag > 0 && m.OrderFlag < 4).OrderByDescending(m => m.Id).ToList();
                return View();
            }
        }
        /// <summary>
        /// 订单详情
        /// </summary>
        public ActionResult MyOrderInfo(int id)
        {
            PubVar.UserLoginState($"/Do/MyOrderInfo/{id}");
            using (SPContext db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // The order must belong to the current user before its line items are loaded; the
                // items themselves are fetched by OrderId alone.
                if (db.y_order.Count(m => m.Id == id && m.UserId == user.Id) > 0)
                {
                    ViewBag.list = db.y_orderinfo.Where(m => m.OrderId == id).OrderBy(m => m.Id).ToList();
                    return View();
                }
                else
                {
                    return Redirect("/Error/Print/无权查看其他用户的订单");
                }
            }
        }
        /// <summary>
        /// 取消订单
        /// </summary>
        public JsonResult CancelUserOrder(int id)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext db = new SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    // Scoping by UserId makes another user's order id behave like a missing order.
                    var order = db.y_order.FirstOrDefault(m => m.Id == id && m.UserId == user.Id);
                    // Any order of this user except a paid one (flag 1) or an already cancelled
                    // one (flag 3) can be cancelled.
                    if (order != null && order.OrderFlag != 1 && order.OrderFlag != 3)
                    {
                        order.OrderFlag = 3;
                        order.UpdateTime = DateTime.Now;

                        // Cancelling releases the order's coupon by clearing IsRelation and
                        // IsUsed, so it can be used again. A CouponId of 0 or a coupon that no
                        // longer exists is skipped.
                        if (order.CouponId > 0)
                        {
                            var db_qrconpon = db.web_usercoupon.FirstOrDefault(m => m.Id == order.CouponId);
                            if (db_qrconpon != null)
                            {
                                db_qrconpon.IsRelation = 0;
                                db_qrconpon.IsUsed = 0;
                            }
                        }
                        // The flag change and the coupon release are saved in a single call.
                        db.SaveChanges();
                        return Json(new JsonMsg() { state = true, msg = "订单取消成功" });
                    }
                    else
                    {
                        return Json(new JsonMsg() { state = false, msg = "订单信息错误！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg() { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
            }
        }

        /// <summary>
        /// 已经完成订单支付的操作(包括微信支付操作)
        /// </summary>
        public ActionResult PayOrder(string id)
        {
            PubVar.UserLoginState($"/Do/PayOrder/{id}");
            using (SPContext db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Unlike the other order actions, this one matches on OrderNo, and only flag 2
                // orders render.
                var order = db.y_order.FirstOrDefault(m => m.OrderNo == id && m.UserId == user.Id);
                if (order != null && order.OrderFlag == 2)
                {
                    ViewBag.list = db.y_orderinfo.Where(m => m.OrderId == order.Id).ToList();
                    return View(order);
                }
                else
                {
                    return Redirect("/Error/Print/订单信息错误");
                }
            }
        }

        /// <summary>
        /// 历史订单支付
        /// 微信支付
        /// </summary>
        public JsonResult OrderRePay(int id)
        {
            using (SPContext db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                var order = db.y_order.FirstOrDefault(m => m.Id == id && m.UserId == user.Id);
                // Any missing order or order whose flag is not 2 gets the "already paid" message.
                if (order != null && order.OrderFlag == 2)
                {
                    // Money is passed as the unified-order total fee, which WeChat Pay reads in
                    // fen, so 350 charges 3.50 yuan; zero or less skips WeChat entirely.
                    if (order.Money > 0)
                    {
                        // The file count is used only in the payment description text.
                        int documentCount = db.y_orderinfo.Count(m => m.OrderId == order.Id);
                        try
                        {
                            // The same timestamp and nonce must appear both in the returned
                            // parameters and in the JS pay signature; generating them once keeps
                            // the two consistent.
                            string timestamp = TenPayV3Util.GetTimestamp();
                            string nonceStr = TenPayV3Util.GetNoncestr();
                            var requestData = new TenPayV3UnifiedorderRequestData(WxAppId, WxMchid, $"极速打印{documentCount}份文件费用支付", order.OrderNo, order.Money, Request.UserHostAddress, NotifyUrl, Senparc.Weixin.TenPay.TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);
                            // The unified order call is given a 10000 millisecond timeout.
                            var resultUnifiedorder = TenPayV3.Unifiedorder(requestData, 10000);
                            // A missing prepay_id is turned into an exception carrying WeChat's
                            // return_msg so the catch below logs it; the order keeps flag 2 and
                            // can be retried.
                            if (string.IsNullOrEmpty(resultUnifiedorder.prepay_id))
                                throw new InvalidOperationException(resultUnifiedorder.return_msg);
                            // WeChat's JSAPI expects the package field in the form
                            // prepay_id=value.
                            string packageManager = $"prepay_id={resultUnifiedorder.prepay_id}";
                            // paySign is computed over exactly these appId, timeStamp, nonceStr
                            // and package values with the merchant key, so the page must pass them
                            // unchanged to the payment call; orderNo is echoed back for the page's
                            // use.
                            var ret = new { appId = WxAppId, timeStamp = timestamp, nonceStr, package = packageManager, signType = TenPayV3.GetJsPaySign(WxAppId, timestamp, nonceStr, packageManager, WxPayKey), orderNo = order.OrderNo };
                            return Json(new JsonMsg() { state = true, msg = "支付订单创建成功", obj = ret });
                        }
                        catch (Exception ex)
                        {
                            // The log entry is tagged with the order Id so failed payment attempts
                            // can be traced.
                            PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.微信支付错误, $"【极速打印:{order.Id}】：" + ex);
                            return Json(new JsonMsg() { state = false, msg = "创建支付订单失败" });
                        }
                    }
                    // Zero-amount orders are marked paid (flag 1) immediately, and their coupon is
                    // marked used without touching IsRelation.
                    order.OrderFlag = 1;
                    order.UpdateTime = DateTime.Now;
                    if (order.CouponId > 0)
                    {
                        var db_qrconpon = db.web_usercoupon.FirstOrDefault(m => m.Id == order.CouponId);
                        if (db_qrconpon != null)
                        {
                            db_qrconpon.IsUsed = 1;
                        }
                    }
                    db.SaveChanges();
                    // For this direct settlement, msg is "10000" and obj holds the order number
                    // instead of payment parameters.
                    return Json(new JsonMsg() { state = true, msg = "10000", obj = order.OrderNo });
                }
                else
                {
                    return Json(new JsonMsg() { state = false, msg = "订单已支付" });
                }
            }
        }

        /// <summary>
        /// 服务页面
        /// </summary>
        public ActionResult Service()
        {
            // Gated like the order pages, with this action's path passed to the login check.
            PubVar.UserLoginState("/Do/Service");
            return View();
        }

        /// <summary>
        /// 活动说明页
        /// </summary>
        public ActionResult EventDescription()
        {
            // Unlike Service, this page runs no login check.
            return View();
        }
    }
}
