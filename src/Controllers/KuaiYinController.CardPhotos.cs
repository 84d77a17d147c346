/*
 * Turns a photo the user has uploaded through the WeChat JS-SDK into a stored file record, and
 * renders the pages that start and continue that flow. Each page action checks the login with a
 * return path and builds a JS-SDK signature package for its own URL. The matching JSON action
 * downloads the media by its serverId using the cached access token. It writes the image under a
 * per-day upload folder and inserts a wky_file row. It returns the new row's Id as the message
 * text. The session open id is read in every action, so all of them depend on the login state that
 * PubVar keeps.
 */
using Senparc.Weixin.MP;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.MP.Containers;
using Senparc.Weixin.MP.Helpers;
using SharePint.Code;
using SharePint.Context;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.IO;
using System.Drawing;
using App.Utils;
using SharePint.Code.PublicCommand;

namespace SharePint.Controllers
{
    public partial class KuaiYinController : Controller
    {
        public ActionResult HomeCard()
        {
            // The path passed here is the one the login check is given for this page, so it must
            // match the route of this action.
            PubVar.UserLoginState("/KuaiYin/HomeCard");
            string url = string.Format("{0}/KuaiYin/HomeCard", WebDomian);
            // The JS-SDK signature is bound to the exact page URL, so this string must equal the
            // address the browser shows, or the page's wx calls fail their config check.
            var jssdkUiPackage = JSSDKHelper.GetJsSdkUiPackage(WxAppId, WxAppSecret, url);
            ViewBag.jssdkUiPackage = jssdkUiPackage;
            return View();
        }
        public JsonResult HomeCard_Action(string serverId)
        {
            try
            {
                if (PubVar.UserIsLogin())
                {
                    using (SPContext context = new SPContext())
                    {
                        // The open id in the session is turned into the user record; its Id
                        // prefixes the saved file name and becomes the row's owner.
                        var u = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                        var token = AccessTokenContainer.GetAccessToken(WxAppId);
                        // The name is the user id plus a timestamp down to ten-thousandths of a
                        // second, so user 42 gets a name of the form 42_yyyyMMddHHmmss_ffff.jpg,
                        // and two uploads by the same user clash only within the same tick.
                        string imgURL = $"{u.Id}_{DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo)}.jpg";
                        using (Stream stream = new MemoryStream())
                        {
                            // A fixed white canvas is made first; the downloaded photo is later
                            // drawn onto it at an offset, not saved as it arrives.
                            Bitmap bitmap = new Bitmap(1240, 1754);
                            Graphics g = Graphics.FromImage(bitmap);
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                            g.Clear(Color.FromArgb(255, 255, 255));

                            MediaApi.Get(token, serverId, stream);
                            // MediaApi.Get leaves the stream position at the end of the written
                            // data, and Image.FromStream reads from the current position, so it is
                            // rewound first.
                            stream.Seek(0, SeekOrigin.Begin);
                            Image img = Image.FromStream(stream);
                            Image img2 = ImgHelper.ZoomImage(img, 1000, 1000);
                            // The scaled image is placed with its top-left corner at (100, 300) at
                            // its own size. If ZoomImage returns a width of 1000, it spans x from
                            // 100 to 1100, leaving 140 pixels on the right of the 1240-wide
                            // canvas.
                            g.DrawImage(img2, new Rectangle(100, 300, img2.Width, img2.Height), new Rectangle(0, 0, img2.Width, img2.Height), GraphicsUnit.Pixel);
                            img2.Dispose();
                            // The images are disposed while the MemoryStream is still open,
                            // because an image made by Image.FromStream needs its stream for as
                            // long as it lives.
                            img.Dispose();
                            g.Dispose();

                            var virtualpath = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                            //存储路径
                            var sf = DateTime.Now.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            // Files go into one folder per day under UploadPath; no separator is
                            // added before "files/", so the configured UploadPath is expected to
                            // end with one.
                            virtualpath += "files/" + sf + "/";
                            if (!Directory.Exists(virtualpath))
                            {
                                Directory.CreateDirectory(virtualpath);
                            }
                            var realpath = virtualpath + imgURL;
                            // The physical path is used for writing, while this config-relative
                            // path is what the database row stores.
                            var patch = ConfigHelper.GetConfigString("UploadPath") + "files/" + sf + "/" + imgURL;

                            bitmap.Save(realpath);
                            bitmap.Dispose();

                            wky_file file = new wky_file()
                            {
                                FileType = 1,
                                UserId = u.Id,
                                FileName = "户口本.jpg",
                                FileUrl = patch,
                                AddTime = DateTime.Now,
                                FileClass = 1
                            };
                            // FileType and FileClass use the same values here as in UserA4Card;
                            // only FileName differs between the two uploads.
                            context.wky_file.Add(file);

                            JsonMsg jr;
                            // When no row is written, the client gets the generic busy message.
                            // Otherwise msg carries the Id that the save has just filled in for
                            // the new row, as text.
                            if (context.SaveChanges() <= 0)
                            {
                                jr = new JsonMsg
                                {
                                    state = false,
                                    msg = "服务器繁忙，请稍后再试！"
                                };
                            }
                            else
                            {
                                jr = new JsonMsg
                                {
                                    state = true,
                                    msg = file.Id.ToString()
                                };
                            }
                            return Json(jr);
                        }
                    }
                }
                else
                {
                    // Only the login test leads here; the client is asked to reload, which runs
                    // the page action's login check again.
                    return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged with the full exception text, and the client gets the same
                // busy message as a failed save.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, $"【身份证拍照上传错误】{ex}");
                return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
            }
        }


        public ActionResult A4Card()
        {
            PubVar.UserLoginState("/KuaiYin/A4Card");
            string url = string.Format("{0}/KuaiYin/A4Card", WebDomian);
            var jssdkUiPackage = JSSDKHelper.GetJsSdkUiPackage(WxAppId, WxAppSecret, url);
            ViewBag.jssdkUiPackage = jssdkUiPackage;
            return View();
        }

        /// <summary>
        /// Follows the same flow as HomeCard_Action but skips the canvas: the downloaded image is
        /// written to disk unchanged.
        /// </summary>
        public JsonResult UserA4Card(string serverId)
        {
            try
            {
                if (PubVar.UserIsLogin())
                {
                    using (SPContext context = new SPContext())
                    {
                        var u = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                        var token = AccessTokenContainer.GetAccessToken(WxAppId);
                        string imgURL = $"{u.Id}_{DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo)}.jpg";
                        using (Stream stream = new MemoryStream())
                        {
                            MediaApi.Get(token, serverId, stream);
                            stream.Seek(0, SeekOrigin.Begin);
                            Image img = Image.FromStream(stream);

                            var virtualpath = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));
                            //存储路径
                            var sf = DateTime.Now.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            virtualpath += "files/" + sf + "/";
                            if (!Directory.Exists(virtualpath))
                            {
                                Directory.CreateDirectory(virtualpath);
                            }
                            var realpath = virtualpath + imgURL;
                            var patch = ConfigHelper.GetConfigString("UploadPath") + "files/" + sf + "/" + imgURL;


                            // The image is saved and disposed inside the stream's using block,
                            // since it still reads from that stream.
                            img.Save(realpath);
                            img.Dispose();

                            wky_file file = new wky_file()
                            {
                                FileType = 1,
                                UserId = u.Id,
                                FileName = "A4纸拍照打印.jpg",
                                FileUrl = patch,
                                AddTime = DateTime.Now,
                                FileClass = 1
                            };
                            context.wky_file.Add(file);
                            JsonMsg jr;
                            if (context.SaveChanges() <= 0)
                            {
                                jr = new JsonMsg
                                {
                                    state = false,
                                    msg = "服务器繁忙，请稍后再试！"
                                };

                            }
                            else
                            {
                                jr = new JsonMsg
                                {
                                    state = true,
                                    msg = file.Id.ToString()
                                };
                            }
                            return Json(jr);
                        }
                    }
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
                }
            }
            catch (Exception ex)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, $"【A4拍照上传错误】{ex}");
                return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
            }
        }


        /// <summary>
        /// The order page gets the current user's printers, highest Sort first, and passes the
        /// route id through unchanged as ViewBag.fid.
        /// </summary>
        public ActionResult ConOrder(string id)
        {
            PubVar.UserLoginState($"/KuaiYin/ConOrder/{id}");
            using (SPContext context = new SPContext())
            {
                // The user lookup comes after UserLoginState, so it depends on that call having
                // left a valid open id in the session.
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                ViewBag.myPrints = context.web_userprinters.Where(m => m.UerId == user.Id).OrderByDescending(m => m.Sort).ToList();
                ViewBag.fid = id;
                return View();
            }
        }
    }
}
