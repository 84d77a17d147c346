/*
 * Serves the KuaiYin pages and takes the files a logged-in user uploads, either as a posted form
 * file or as photos fetched by media id through the WeChat media API with a cached access token.
 * Each upload action reads the user from the session open id and writes under the configured
 * UploadPath in a files/yyyyMMdd/ folder. It then adds one wky_file row and answers with a JsonMsg
 * whose msg holds the new row's Id on success. The pages that take photos build a JS-SDK signature
 * package for their own URL and hand it to the view through ViewBag. The two photo actions draw
 * the downloaded pictures onto one white 1240 by 1754 canvas and save that single image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using Senparc.Weixin.MP;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.Containers;
using Senparc.Weixin.MP.Helpers;

namespace SharePint.Controllers
{
    public partial class KuaiYinController : Controller
    {
        /// <summary>
        /// Landing page; it fills the same three ViewBag entries as Home.
        /// </summary>
        public ActionResult Index()
        {
            // Passes this page's own path to the login-state check before the session is read.
            PubVar.UserLoginState("/KuaiYin/Index");
            using (var db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Menu entries in ascending Sort order.
                ViewBag.menuList = db.wky_menu.OrderBy(m => m.Sort).ToList();
                // True when at least one message for this user still has IsRead equal to 0.
                ViewBag.isread = db.wky_message.Count(m => m.UserId == user.Id && m.IsRead == 0) > 0;
                // Flash items limited to Type 2 with PressId 0, sorted by Sort.
                ViewBag.flash = db.web_flash.Where(m => m.Type == 2 && m.PressId == 0).OrderBy(m => m.Sort).ToList();
            }
            return View();
        }
        /// <summary>
        /// Same queries as Index; only the path given to the login-state check differs.
        /// </summary>
        public ActionResult Home()
        {
            PubVar.UserLoginState("/KuaiYin/Home");
            using (var db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                ViewBag.menuList = db.wky_menu.OrderBy(m => m.Sort).ToList();
                ViewBag.isread = db.wky_message.Count(m => m.UserId == user.Id && m.IsRead == 0) > 0;
                ViewBag.flash = db.web_flash.Where(m => m.Type == 2 && m.PressId == 0).OrderBy(m => m.Sort).ToList();
            }
            return View();
        }

        /// <summary>
        /// Only checks login state and renders the upload form.
        /// </summary>
        public ActionResult UploadFile()
        {
            PubVar.UserLoginState("/KuaiYin/UploadFile");
            return View();
        }

        /// <summary>
        /// 用户上传文件
        /// </summary>
        /// <returns></returns>
        public JsonResult UserUploadImage()
        {
            // Without a login this returns the expired-login message and touches neither the disk
            // nor the database.
            if (PubVar.UserIsLogin())
            {
                using (var db = new SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    try
                    {
                        // The file must arrive under the form field name Img_btn; any other name
                        // gives null and the "select a document" reply.
                        var file = Request.Files["Img_btn"];
                        if (file != null && file.FileName != "")
                        {
                            // The base folder from UploadPath must already exist; only the dated
                            // subfolder below it is created on demand.
                            var savePath = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                            if (System.IO.Directory.Exists(savePath))
                            {
                                var name = file.FileName;
                                var extension = Path.GetExtension(name);
                                // Path.GetExtension gives an empty string, not null, for a name
                                // with no dot, so such a file reaches IsAllowedUploadExtension and
                                // is stored with no extension and FileClass 2.
                                if (extension != null && IsAllowedUploadExtension(extension))
                                {
                                    var fileTypes = extension.ToLower();
                                    if (file.InputStream != null)
                                    {
                                        // The stream length must be strictly below the ImageSize
                                        // setting; a file of exactly that many bytes falls through
                                        // to the size-limit reply.
                                        if (file.InputStream != null &&
                                            file.InputStream.Length < ConfigHelper.GetConfigInt("ImageSize"))
                                        {

                                            // Invariant culture keeps the folder name in Western
                                            // digits whatever the server culture is.
                                            var ymd = DateTime.Now.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
                                            savePath = savePath + "files/" + ymd + "/";
                                            if (!Directory.Exists(savePath))
                                            {
                                                Directory.CreateDirectory(savePath);
                                            }

                                            // The stored name is the user id, an underscore, a
                                            // timestamp down to ten-thousandths of a second and
                                            // the lower-cased extension, so user 7 uploading
                                            // "A.PNG" gets "7_<yyyyMMddHHmmss_ffff>.png".
                                            var fileUrl = string.Format("{0}_{1}{2}", user.Id, DateTime.Now.ToString("yyyyMMddHHmmss_ffff", DateTimeFormatInfo.InvariantInfo), fileTypes);
                                            var path = savePath + fileUrl;
                                            // showPath is the configured relative URL rather than
                                            // the mapped disk path, and it is what goes into
                                            // FileUrl.
                                            var showPath = ConfigHelper.GetConfigString("UploadPath") + "files/" + ymd + "/" + fileUrl;
                                            file.SaveAs(path);
                                            // FileClass is 1 for the five image extensions listed
                                            // here and 2 for anything else; the comparison uses
                                            // the lower-cased extension.
                                            var fileModel = new wky_file { FileType = 1, UserId = user.Id, FileName = name, FileUrl = showPath, AddTime = DateTime.Now, FileClass = fileTypes == ".jpg" || fileTypes == ".png" || fileTypes == ".jpeg" || fileTypes == ".gif" || fileTypes == ".svg" ? 1 : 2 };
                                            db.wky_file.Add(fileModel);
                                            // The file is already on disk at this point, so a
                                            // failed save leaves it there without a row.
                                            if (db.SaveChanges() <= 0)
                                            {
                                                return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                                            }
                                            // Id is only filled in after SaveChanges, which is why
                                            // the reply is built after it.
                                            return Json(new JsonMsg { state = true, msg = fileModel.Id.ToString() });
                                        }
                                    }
                                    return Json(new JsonMsg { state = false, msg = "文档大小超出10M限制" });
                                }
                                return Json(new JsonMsg { state = false, msg = "请选择要上传的文档" });
                            }
                            return Json(new JsonMsg { state = false, msg = "上传目录不存在" });
                        }
                        return Json(new JsonMsg { state = false, msg = "请选择要上传的文档" });
                    }
                    catch
                    {
                        // Every exception inside the try, from saving the file or from the
                        // database, comes back with this same message.
                        return Json(new JsonMsg { state = false, msg = "文档大小超出10M限制" });
                    }
                }
            }
            // Reached only when the login check at the top fails.
            return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
        }


        /// <summary>
        /// Returns true when the extension is allowed; the caller passes it with its leading dot,
        /// as Path.GetExtension gives it.
        /// </summary>
        internal static bool IsAllowedUploadExtension(string extension)
        {
            var ext = extension.ToLower();
            // Skip(1) drops the leading dot, so ".jpg" passes while ".as p" or ".jpg;" fail; an
            // empty string has nothing to test and passes.
            if (!ext.Skip(1).All(char.IsLetterOrDigit))
            {
                return false;
            }
            // Matching is exact against the lower-cased value, so ".ASPX" is blocked but only
            // names in this list are refused.
            var blocked = new[] { ".asp", ".aspx", ".asa", ".asax", ".ascx", ".ashx", ".asmx", ".axd", ".cer", ".cdx", ".config", ".cshtml", ".vbhtml", ".rem", ".soap", ".svc", ".shtml", ".shtm", ".stm", ".php", ".jsp", ".cgi", ".pl", ".exe", ".dll", ".bat", ".cmd" };
            return !blocked.Contains(ext);
        }

        #region 图片处理

        #region WX
        /// <summary>
        /// 多图片上传
        /// </summary>
        /// <returns></returns>
        public ActionResult UploadImages()
        {
            // Photo page for several images; the signature below must be built for this exact URL
            // or the client-side JS-SDK calls fail their check.
            PubVar.UserLoginState("/KuaiYin/UploadImages");
            string curUrl = string.Format("{0}/KuaiYin/UploadImages", WebDomian);
            var signaturePackage = JSSDKHelper.GetJsSdkUiPackage(WxAppId, WxAppSecret, curUrl);
            ViewBag.jssdkUiPackage = signaturePackage;
            return View();
        }
        /// <summary>
        /// 用户上传多图片
        /// </summary>
        /// <returns></returns>
        public JsonResult UserUploadImages(string serverIds)
        {
            // The raw id list is logged before the login check, and a trailing comma is trimmed
            // first.
            FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【多图上传-serverIds】{0}", serverIds.TrimEnd(',')));
            try
            {

                if (PubVar.UserIsLogin())
                {
                    using (var db = new SPContext())
                    {
                        var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                        // One access token is fetched and reused for every media download in the
                        // loop.
                        string accToken = AccessTokenContainer.GetAccessToken(WxAppId);
                        // A single stream is shared across all downloads and is emptied at the end
                        // of each pass.
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // Ids are comma separated; "a,b," becomes two items after the trailing
                            // comma is trimmed.
                            var items = serverIds.TrimEnd(',').Split(',');
                            if (items.Length > 0)
                            {
                                string fileUrlAll = "";
                                foreach (var item in items)
                                {
                                    // A GUID in N format makes each name unique even when several
                                    // images land in the same second, and every image is saved
                                    // under .jpg.
                                    var fileUrl = string.Format("{0}_{1:N}.jpg", user.Id, Guid.NewGuid());
                                    // Writes the media bytes into ms at its current position,
                                    // which is why the stream must start empty.
                                    MediaApi.Get(accToken, item, ms);
                                    // Rewinds so Image.FromStream reads from the first byte rather
                                    // than from the end of what was just written.
                                    ms.Seek(0, SeekOrigin.Begin);
                                    Image _img = Image.FromStream(ms);
                                    var savePath = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                                    var ymd = DateTime.Now.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
                                    savePath = savePath + "files/" + ymd + "/";
                                    if (!Directory.Exists(savePath))
                                    {
                                        Directory.CreateDirectory(savePath);
                                    }
                                    var path = savePath + fileUrl;
                                    var showPath = ConfigHelper.GetConfigString("UploadPath") + "files/" + ymd + "/" + fileUrl;
                                    _img.Save(path);
                                    // Each URL is added with a trailing comma, which is trimmed
                                    // when the row is built.
                                    fileUrlAll += string.Format("{0},", showPath);
                                    // Clearing the length as well as the position stops bytes of a
                                    // longer earlier image from trailing a shorter one.
                                    ms.SetLength(0);
                                    ms.Position = 0;
                                }
                                // All images from one call share one wky_file row, whose FileUrl
                                // is the comma-joined list and whose name is DT plus a timestamp.
                                var fileModel = new wky_file { FileType = 1, UserId = user.Id, FileName = string.Format("DT{0:yyyyMMddHHmmss}.jpg", DateTime.Now), FileUrl = fileUrlAll.TrimEnd(','), AddTime = DateTime.Now, FileClass = 1 };
                                db.wky_file.Add(fileModel);
                                if (db.SaveChanges() <= 0)
                                {
                                    return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                                }
                                return Json(new JsonMsg { state = true, msg = fileModel.Id.ToString() });
                            }
                            return Json(new JsonMsg { state = false, msg = "未选择图片！" });
                        }
                    }
                }
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
            catch (Exception ex)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【多图上传】{0}", ex));
                return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
            }
        }
        #endregion

        #region  身份证照片
        /// <summary>
        /// Photo page for the two sides of an ID card; the signature is built for this page's URL.
        /// </summary>
        public ActionResult UserCard()
        {
            PubVar.UserLoginState("/KuaiYin/UserCard");

            string curUrl = string.Format("{0}/KuaiYin/UserCard", WebDomian);
            var signaturePackage = JSSDKHelper.GetJsSdkUiPackage(WxAppId, WxAppSecret, curUrl);
            ViewBag.jssdkUiPackage = signaturePackage;
            return View();
        }

        /// <summary>
        /// 身份证拍照
        /// </summary>
        /// <param name="serverId1"></param>
        /// <param name="serverId2"></param>
        /// <returns></returns>
        public JsonResult UserCard_Action(string serverId1, string serverId2)
        {
            // Any exception in download, drawing, saving or the database is logged with its full
            // text and answered with the busy message.
            try
            {
                if (PubVar.UserIsLogin())
                {
                    using (var db = new SPContext())
                    {
                        var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                        string accToken = AccessTokenContainer.GetAccessToken(WxAppId);
                        // The name is fixed before drawing, so the timestamp reflects when the
                        // request began.
                        var fileUrl = string.Format("{0}_{1}.jpg", user.Id, DateTime.Now.ToString("yyyyMMddHHmmss_ffff", DateTimeFormatInfo.InvariantInfo));
                        // The stream, the canvas and its Graphics are disposed together when the
                        // block ends, on every return path.
                        using (MemoryStream ms = new MemoryStream())
                        using (Bitmap bit2 = new Bitmap(1240, 1754))
                        using (Graphics g2 = Graphics.FromImage(bit2))
                        {
                            // Anti-aliasing is set before anything is drawn on the canvas.
                            g2.SmoothingMode = SmoothingMode.AntiAlias;
                            // The canvas starts blank, so areas the two photos do not cover stay
                            // white in the saved file.
                            g2.Clear(Color.FromArgb(255, 255, 255));//绘制白色背景
                            //正面
                            MediaApi.Get(accToken, serverId1, ms);
                            // Rewinds after the download so decoding starts at the first byte.
                            ms.Seek(0, SeekOrigin.Begin);
                            Image img = Image.FromStream(ms);
                            // Each side goes through the same ZoomImage call with 500 and 662, and
                            // it is drawn at the size ZoomImage returns.
                            Image _img = ImgHelper.ZoomImage(img, 500, 662);
                            // The first side has its top-left at (350, 170); the second is placed
                            // at y 800, 630 pixels lower, so a zoomed first image taller than 630
                            // would run into it.
                            g2.DrawImage(_img, new Rectangle(350, 170, _img.Width, _img.Height), new Rectangle(0, 0, _img.Width, _img.Height), GraphicsUnit.Pixel);
                            _img.Dispose();
                            img.Dispose();
                            // The stream is emptied so the second download does not land after the
                            // first side's bytes.
                            ms.SetLength(0);
                            ms.Position = 0;
                            //反面
                            MediaApi.Get(accToken, serverId2, ms);
                            // Same rewind for the second download.
                            ms.Seek(0, SeekOrigin.Begin);
                            img = Image.FromStream(ms);
                            _img = ImgHelper.ZoomImage(img, 500, 662);
                            // Same x as the first side, so both pictures line up on one left edge.
                            g2.DrawImage(_img, new Rectangle(350, 800, _img.Width, _img.Height), new Rectangle(0, 0, _img.Width, _img.Height), GraphicsUnit.Pixel);
                            _img.Dispose();
                            img.Dispose();

                            var savePath = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                            var ymd = DateTime.Now.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
                            savePath = savePath + "files/" + ymd + "/";
                            if (!Directory.Exists(savePath))
                            {
                                Directory.CreateDirectory(savePath);
                            }
                            var path = savePath + fileUrl;
                            var showPath = ConfigHelper.GetConfigString("UploadPath") + "files/" + ymd + "/" + fileUrl;
                            // Bitmap.Save without a format argument; the .jpg suffix comes only
                            // from the name built earlier.
                            bit2.Save(path);
                            // Both sides end up as one image and one row under a fixed display
                            // name.
                            var fileModel = new wky_file { FileType = 1, UserId = user.Id, FileName = "身份证.jpg", FileUrl = showPath, AddTime = DateTime.Now, FileClass = 1 };
                            db.wky_file.Add(fileModel);
                            if (db.SaveChanges() <= 0)
                            {
                                return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                            }
                            return Json(new JsonMsg { state = true, msg = fileModel.Id.ToString() });
                        }
                    }
                }
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
            catch (Exception ex)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【身份证拍照上传错误】{0}", ex));
                return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
            }
        }
        #endregion

        #region  名片照片
        /// <summary>
        /// Photo page for a card; the signature is built for this page's URL.
        /// </summary>
        public ActionResult Card()
        {
            PubVar.UserLoginState("/KuaiYin/Card");

            string curUrl = string.Format("{0}/KuaiYin/Card", WebDomian);
            var signaturePackage = JSSDKHelper.GetJsSdkUiPackage(WxAppId, WxAppSecret, curUrl);
            ViewBag.jssdkUiPackage = signaturePackage;
            return View();
        }

        /// <summary>
        /// 名片拍照
        /// </summary>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public JsonResult Card_Action(string serverId)
        {
            // Exceptions are logged under the same label as the ID card action and answered with
            // the busy message.
            try
            {
                if (PubVar.UserIsLogin())
                {
                    using (var db = new SPContext())
                    {
                        var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                        string accToken = AccessTokenContainer.GetAccessToken(WxAppId);
                        // Uses the same user-id and timestamp naming as the ID card action.
                        var fileUrl = string.Format("{0}_{1}.jpg", user.Id, DateTime.Now.ToString("yyyyMMddHHmmss_ffff", DateTimeFormatInfo.InvariantInfo));
                        // Same canvas size and disposal scope as the ID card action, holding a
                        // single picture.
                        using (MemoryStream ms = new MemoryStream())
                        using (Bitmap bit2 = new Bitmap(1240, 1754))
                        using (Graphics g2 = Graphics.FromImage(bit2))
                        {
                            g2.SmoothingMode = SmoothingMode.AntiAlias;
                            g2.Clear(Color.FromArgb(255, 255, 255));//绘制白色背景
                            //正面
                            MediaApi.Get(accToken, serverId, ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            Image img = Image.FromStream(ms);
                            // One picture only, passed through ZoomImage with 1000 by 1000.
                            Image _img = ImgHelper.ZoomImage(img, 1000, 1000);
                            // Drawn with its top-left at (100, 300) at the size ZoomImage returns;
                            // the rest of the canvas stays white.
                            g2.DrawImage(_img, new Rectangle(100, 300, _img.Width, _img.Height), new Rectangle(0, 0, _img.Width, _img.Height), GraphicsUnit.Pixel);
                            _img.Dispose();
                            img.Dispose();

                            var savePath = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                            var ymd = DateTime.Now.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
                            savePath = savePath + "files/" + ymd + "/";
                            if (!Directory.Exists(savePath))
                            {
                                Directory.CreateDirectory(savePath);
                            }
                            var path = savePath + fileUrl;
                            var showPath = ConfigHelper.GetConfigString("UploadPath") + "files/" + ymd + "/" + fileUrl;
                            // The composed canvas is the only file written; the downloaded
                            // original is not kept.
                            bit2.Save(path);
                            // One row per card photo under a fixed display name, with FileClass 1.
                            var fileModel = new wky_file { FileType = 1, UserId = user.Id, FileName = "卡片.jpg", FileUrl = showPath, AddTime = DateTime.Now, FileClass = 1 };
                            db.wky_file.Add(fileModel);
                            if (db.SaveChanges() <= 0)
                            {
                                return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                            }
                            return Json(new JsonMsg { state = true, msg = fileModel.Id.ToString() });
                        }
                    }
                }
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
            catch (Exception ex)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【身份证拍照上传错误】{0}", ex));
                return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
            }
        }
        #endregion
        #endregion
    }
}
