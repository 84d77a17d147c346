/*
 * Serves the coupon pages: a plain card-print view, a list of the logged-in user's usable coupons,
 * and a share page. The share action finds the user by the session open id and prepares WeChat
 * JS-SDK data for the view. When the user's SharedTime is missing or less than a day away, it asks
 * WeChat for a temporary QR code that carries the user's Id. It then builds a poster from a
 * background image, that QR code and, if enabled, the user's round head image and nickname, with
 * positions read from cpconfiginfoes rows, and saves the poster path on the user. Each failed step
 * redirects to an error page before anything is saved.
 */
using SharePint.Code;
using SharePint.Context;
using Senparc.Weixin.MP;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.AdvancedAPIs.QrCode;
using Senparc.Weixin.MP.Helpers;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Web.Mvc;

namespace SharePint.Controllers
{
    public partial class DoController : Controller
    {
        /// <summary>
        /// Renders its view with no model and no data.
        /// </summary>
        public ActionResult CardPrint()
        {
            return View();//返回视图
        }

        /// <summary>
        /// 领取优惠券
        /// </summary>
        /// <returns></returns>
        public ActionResult Coupon()
        {
            // 判断用户是否登录
            PubVar.UserLoginState("/Do/Coupon");

            // 打开数据库
            using (var db = new SPContext())
            {
                // The view gets the user as model and, in ViewBag.coupons, the user's coupons that
                // are unexpired, with IsRelation and IsUsed both 0, sorted by Id.
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());

                // 优惠券数量
               ViewBag.coupons = db.web_usercoupon.Where(m=>m.UerId==user.Id && m.ValidTime>DateTime.Now && m.IsRelation==0 && m.IsUsed==0).OrderBy(m=>m.Id).ToList();

                // 跳转到领取优惠券界面
                return View(user);
            }
        }

        /// <summary>
        /// 分享优惠券
        /// </summary>
        /// <returns></returns>
        public ActionResult ShareCoupon()
        {
            // 判断用户是否登录
            PubVar.UserLoginState("/Do/ShareCoupon");

            // 打开数据库
            using (var db = new SPContext())
            {
                string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                // The user is loaded through this context, so the fields changed below are tracked
                // and written by db.SaveChanges.
                var user = db.web_user.FirstOrDefault(m => m.OpenId == openid);
                try
                {
                    ViewBag.isshare = true;
                    // The JS-SDK signature is made for the page URL with ":8001" removed from it.
                    var jssdkUiPackage = JSSDKHelper.GetJsSdkUiPackage(WxAppId, WxAppSecret, Request.Url.AbsoluteUri.Replace(":8001", ""));
                    ViewBag.jssdkUiPackage = jssdkUiPackage;
                    ViewBag.webUrl = WebDomian;
                }
                catch (Exception)
                {
                    // If building the JS-SDK package throws, the page still renders, with isshare
                    // set to false.
                    ViewBag.isshare = false;
                }
                if (user != null)
                {
                    // A new poster is made when SharedTime is null or not more than one day ahead.
                    // For example, 12 hours ahead means it is rebuilt; 3 days ahead goes straight
                    // to the view.
                    if (user.SharedTime == null || user.SharedTime <= DateTime.Now.AddDays(1))
                    {
                        //  如果该用户 二维码分享图片为空 或者 已经过期
                       
                            CreateQrCodeResult res = Senparc.Weixin.MP.AdvancedAPIs.QrCodeApi.Create(WxAppId, 30 * 24 * 60 * 60, user.Id, QrCode_ActionName.QR_SCENE);
                            // The QR code request asks for 30*24*60*60 = 2,592,000 seconds of
                            // validity and uses user.Id as the scene value. An empty ticket skips
                            // to the WeChat interface error redirect.
                            if (!string.IsNullOrEmpty(res.ticket))
                            {
                                // wayQook is the WeChat URL of the QR image for this ticket. It is
                                // downloaded below.
                                string wayQook = QrCodeApi.GetShowQrCodeUrl(res.ticket);
                                user.SharedTime = DateTime.Now.AddDays(30);

                            //生成分享二维码
                            if (db.cpconfiginfoes.FirstOrDefault(m => m.no == 10001)?.c_ht == "1")
                            {
                                // The config row numbered 10010 holds the background path relative
                                // to the site root, which MapPath resolves with a "~" prefix.
                                string BgImage = db.cpconfiginfoes.FirstOrDefault(m => m.no == 10010)?.c_ht;

                                if (System.IO.File.Exists(Server.MapPath(string.Format("~{0}", BgImage))))
                                {
                                    string headImg = "";
                                    // A remote head URL is downloaded to "{Id}_head.png", and
                                    // HeadImgUrl is rewritten to that local path so later runs use
                                    // the local file.
                                    if (user.HeadImgUrl.Contains("http"))
                                    {
                                        headImg = ImgHelper.DownloadImg(user.HeadImgUrl, string.Format("{0}_head.png", user.Id));
                                        user.HeadImgUrl = string.Format("/Upload/down/qrcode/{0}_head.png", user.Id);
                                    }
                                    else
                                    {
                                        // A local path whose file is missing is downloaded again
                                        // from the stored value. Otherwise the existing file is
                                        // used as it is.
                                        if (!System.IO.File.Exists(Server.MapPath(string.Format("~{0}", user.HeadImgUrl))))
                                        {
                                            headImg = ImgHelper.DownloadImg(user.HeadImgUrl, string.Format("{0}_head.png", user.Id));
                                            user.HeadImgUrl = string.Format("/Upload/down/qrcode/{0}_head.png", user.Id);
                                        }
                                        else
                                        {
                                            headImg = Server.MapPath(string.Format("~{0}", user.HeadImgUrl));
                                        }

                                    }

                                    // qrcodeImg is whatever path DownloadImg returns. The
                                    // existence check below decides whether the poster can be
                                    // built.
                                    string qrcodeImg = ImgHelper.DownloadImg(wayQook, string.Format("{0}.png", user.Id));

                                    if (System.IO.File.Exists(qrcodeImg))
                                    {
                                        user.SharedQrcodeUrl = string.Format("/Upload/down/qrcode/{0}.png", user.Id);

                                        // Size values come from config rows and default to 200
                                        // only when the row is missing. A stored value that is not
                                        // a number makes int.Parse throw.
                                        int qrCodeWidth = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10011)?.c_ht ?? "200");

                                        var qrcodeForUse = new Bitmap(Image.FromFile(qrcodeImg));//  读取保存的二维码
                                        var qrcode = ImgHelper.ZoomImage(qrcodeForUse, qrCodeWidth, qrCodeWidth);

                                        var qrcodeBg = new Bitmap(Image.FromFile(Server.MapPath(string.Format("~{0}", BgImage))));
                                        // The canvas has the background's size, so anything placed
                                        // outside it is cut off.
                                        var joinImg = new Bitmap(qrcodeBg.Width, qrcodeBg.Height);

                                        Graphics g = Graphics.FromImage(joinImg);
                                        g.DrawImage(qrcodeBg, 0, 0, qrcodeBg.Width, qrcodeBg.Height);


                                        //绘画二维码
                                        int qrCodeX = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10012)?.c_ht ?? "200");
                                        int qrCodeY = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10013)?.c_ht ?? "200");

                                        // The scaled QR code is drawn with its top-left corner at
                                        // the configured X and Y.
                                        g.DrawImage(qrcode, qrCodeX, qrCodeY, qrcode.Width, qrcode.Height);

                                        //绘图头像
                                        int headStatus = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10015)?.c_ht ?? "0");
                                        // The head image is drawn only when the config row
                                        // numbered 10015 holds exactly 1. A missing row counts as
                                        // 0.
                                        if (headStatus == 1)
                                        {
                                            int headSize = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10016)?.c_ht ?? "200");
                                            var src = new Bitmap(Image.FromFile(headImg));
                                            Image headImage = ImgHelper.ZoomImage(src, headSize, headSize);

                                            Bitmap headVS = new Bitmap(headSize, headSize);
                                            Graphics headgraphics = Graphics.FromImage(headVS);

                                            //设置为圆头像
                                            GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
                                            // The ellipse fills the headSize square, so clipping
                                            // to it turns the square image into a circle.
                                            gp.AddEllipse(0, 0, headSize, headSize);
                                            headgraphics.SetClip(gp);
                                            headgraphics.DrawImage(headImage, 0, 0);

                                            //绘制头像
                                            int headX = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10017)?.c_ht ?? "200");
                                            int headY = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10018)?.c_ht ?? "200");
                                            // The clipped image is drawn onto the poster at the
                                            // configured position.
                                            g.DrawImage(headVS, headX, headY, headImage.Width, headImage.Height);

                                            src.Dispose();
                                        }

                                        //昵称
                                        int nickStatus = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10019)?.c_ht ?? "0");
                                        // The nickname is drawn only when the config row numbered
                                        // 10019 holds 1. The font size defaults to 12 points and
                                        // the text is white and anti-aliased.
                                        if (nickStatus == 1)
                                        {
                                            int nickFontSize = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10020)?.c_ht ?? "12");
                                            int nickX = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10021)?.c_ht ?? "200");
                                            int nickY = int.Parse(db.cpconfiginfoes.FirstOrDefault(m => m.no == 10022)?.c_ht ?? "200");
                                            Font font = new Font("微软雅黑", nickFontSize);
                                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                                            g.DrawString(user.NickName, font, new System.Drawing.SolidBrush(Color.White), nickX, nickY);
                                        }


                                        qrcodeForUse.Dispose();
                                        qrcodeBg.Dispose();

                                        // Each user has one poster file named by Id, and a new one
                                        // replaces the old.
                                        string outImg = string.Format("/Upload/images/{0}.png", user.Id);
                                        Image image = joinImg;
                                        image.Save(Server.MapPath(string.Format("~{0}", outImg)));
                                        joinImg.Dispose();

                                        user.SharedImage = outImg;
                                        // The stored SharedTime ends up 30 hours ahead, so the
                                        // condition above triggers a rebuild once fewer than 24
                                        // hours remain.
                                        user.SharedTime = DateTime.Now.AddHours(30);
                                    }
                                    else
                                    {
                                        // Reached when the downloaded QR image is not on disk.
                                        return Redirect("/Error/ScanGetCoupon/分享活动已关闭（M1002）");
                                    }
                                }
                                else
                                {
                                    // Reached when the configured background image file does not
                                    // exist.
                                    return Redirect("/Error/ScanGetCoupon/分享活动已关闭（M1001）");
                                }
                            }
                            else
                            {
                                // Reached when the config row numbered 10001 is missing or not
                                // "1". These early returns skip SaveChanges, so no user changes
                                // are saved.
                                return Redirect("/Error/ScanGetCoupon/分享活动已关闭");
                            }



                            // Saves HeadImgUrl, SharedQrcodeUrl, SharedImage and SharedTime in one
                            // call.
                            db.SaveChanges();
                            return View(user);
                        }
                        return Redirect("/Error/ScanGetCoupon/微信服务器接口错误！");
                    }
                    else
                    {
                        // The poster is still current, so the stored SharedImage is shown without
                        // contacting WeChat.
                        return View(user);
                    }
                }
                else
                {
                    // Reached when no user row matches the session open id.
                    return Redirect("/Error/ScanGetCoupon/分享用户不存在");
                }
            }
        }
    }
}
