/*
 * Accepts one posted file, checks its extension against an allow-list read from configuration, and
 * saves it under the configured upload root in a per-kind, per-day folder. It answers with a
 * JsonMsg whose msg holds the saved path on success, or the reason or exception text on failure.
 * ImgUpload, MusicUpload, VideoUpload and FileUpload run the same sequence of checks. They differ
 * only in the allow-list config key, the subfolder name and the message wording, and each calls
 * IsAllowedExtension for the format check. WebUpLoadd instead hands the request to
 * Code.WebUploader.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Areas.Manager.Controllers
{
    /// <summary>
    /// Its public instance methods are inherited by every controller deriving from it, so each such
    /// controller exposes these upload actions.
    /// </summary>
    public class BaseController : Controller
    {
        #region 图片上传
        /// <summary>
        /// 图片上传（上传成功返回图片路径）
        /// </summary>
        public JsonResult ImgUpload()
        {
            // Any exception thrown inside, including from CreateDirectory or SaveAs, becomes a
            // failed JsonMsg instead of an error page.
            try
            {
                // Takes the first non-null entry among six form field names, so if several fields
                // carry files only the earliest in this order is saved.
                HttpPostedFileBase file = Request.Files["Img_btn"] ?? Request.Files["Img_btn1"] ?? Request.Files["Img_btn2"] ?? Request.Files["Img_btn3"] ?? Request.Files["Img_btn4"] ?? Request.Files["Img_btn5"];

                // A file input submitted with nothing selected arrives with an empty FileName and
                // is answered with the "select an image" message.
                if (file != null && file.FileName != "")
                {
                    // Only the root is checked, never created here; the dated subfolder below is
                    // created on demand. Because "image/" is appended by plain concatenation, the
                    // mapped root must end with a path separator.
                    string savePath = Server.MapPath(Code.ConfigHelper.GetConfigString("UploadPath"));
                    if (Directory.Exists(savePath))
                    {
                        string name = file.FileName;
                        // GetExtension gives the extension with its dot, or an empty string when
                        // the name has none, so a name like "photo" passes the null check. It then
                        // fails in IsAllowedExtension and gets the format message.
                        string fileType = Path.GetExtension(name);
                        if (fileType != null)
                        {
                            // The lowercased form is used only for the stored file name: for
                            // "Photo.JPG" the file is saved ending in ".jpg", while the allow
                            // check compares case-insensitively anyway.
                            string type = fileType.ToLower();
                            if (file.InputStream != null)
                            {
                                // For ".JPG", TrimStart leaves "JPG", which is matched against the
                                // entries of the AllowImages setting.
                                if (IsAllowedExtension(Code.ConfigHelper.GetConfigString("AllowImages"), fileType.TrimStart('.')))
                                {
                                    // Invariant culture keeps the folder name as Gregorian digits
                                    // whatever the thread culture is, so every upload on the same
                                    // day shares one folder.
                                    string fileDate = DateTime.Now.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                    savePath += "image/" + fileDate + "/";
                                    if (!Directory.Exists(savePath))
                                    {
                                        Directory.CreateDirectory(savePath);
                                    }
                                    // The stored name depends only on the clock, down to
                                    // ten-thousandths of a second, plus the lowercased extension;
                                    // the client's original file name is not kept.
                                    string filename = DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + type;

                                    var fullName = savePath + filename;
                                   // Built from the raw config value rather than the mapped disk
                                   // path, so the client gets the same path form as the configured
                                   // root, followed by the kind, date and file name.
                                   var uploadPath= Code.ConfigHelper.GetConfigString("UploadPath") + "image/" + fileDate + "/" + filename;
                                    // The file is written before success is reported; if SaveAs
                                    // throws, the catch block returns state false instead.
                                    file.SaveAs(fullName);
                                    return Json(new Code.JsonMsg() { state = true, msg = uploadPath }, JsonRequestBehavior.AllowGet);
                                }
                                // The message repeats the configured list so the caller sees which
                                // extensions are accepted.
                                return Json(new Code.JsonMsg() { state = false, msg = "上传图片格式只能为：" + Code.ConfigHelper.GetConfigString("AllowImages") }, JsonRequestBehavior.AllowGet);
                            }
                            return Json(new Code.JsonMsg() { state = false, msg = "上传流错误！" }, JsonRequestBehavior.AllowGet);
                        }
                        return Json(new Code.JsonMsg() { state = false, msg = "请选择图片" }, JsonRequestBehavior.AllowGet);
                    }
                    return Json(new Code.JsonMsg() { state = false, msg = "上传目录不存在" }, JsonRequestBehavior.AllowGet);
                }
                return Json(new Code.JsonMsg() { state = false, msg = "请选择图片" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // ex.ToString() carries the exception type, message and stack trace, all of which
                // are sent back in msg.
                return Json(new Code.JsonMsg() { state = false, msg = ex.ToString() }, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region 音乐上传
        /// <summary>
        /// 音乐上传（上传成功返回文件路径）
        /// </summary>
        public JsonResult MusicUpload()
        {
            try
            {
                // Uses the same six field names as ImgUpload, so one client form can post to any
                // of these actions.
                HttpPostedFileBase file = Request.Files["Img_btn"] ?? Request.Files["Img_btn1"] ?? Request.Files["Img_btn2"] ?? Request.Files["Img_btn3"] ?? Request.Files["Img_btn4"] ?? Request.Files["Img_btn5"];
                if (file != null && file.FileName != "")
                {
                    // The root must already exist on disk; the "audio/" folder is appended to it
                    // as with images.
                    string savePath = Server.MapPath(Code.ConfigHelper.GetConfigString("UploadPath"));
                    if (Directory.Exists(savePath))
                    {
                        string name = file.FileName;
                        string fileType = Path.GetExtension(name);
                        if (fileType != null)
                        {
                            string type = fileType.ToLower();
                            if (file.InputStream != null)
                            {
                                // Checked against the AllowMusic setting; an empty or missing
                                // setting makes IsAllowedExtension return false, rejecting every
                                // file.
                                if (IsAllowedExtension(Code.ConfigHelper.GetConfigString("AllowMusic"), fileType.TrimStart('.')))
                                {
                                    string fileDate = DateTime.Now.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                    // Audio goes to an "audio/" subfolder per day, kept apart from
                                    // images, video and other files.
                                    savePath += "audio/" + fileDate + "/";
                                    if (!Directory.Exists(savePath))
                                    {
                                        Directory.CreateDirectory(savePath);
                                    }
                                    string filename = DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + type;
                                    string fullName = savePath + filename;
                                  // The returned path mirrors the disk layout built above, root
                                  // then "audio/", date and file name.
                                  var uploadPath=Code.ConfigHelper.GetConfigString("UploadPath") + "audio/" + fileDate + "/" + filename;
                                    file.SaveAs(fullName);
                                    return Json(new Code.JsonMsg() { state = true, msg = uploadPath }, JsonRequestBehavior.AllowGet);
                                }
                                return Json(new Code.JsonMsg() { state = false, msg = "上传声音格式只能为：" + Code.ConfigHelper.GetConfigString("AllowMusic") }, JsonRequestBehavior.AllowGet);
                            }
                            return Json(new Code.JsonMsg() { state = false, msg = "上传流错误!" }, JsonRequestBehavior.AllowGet);
                        }
                        return Json(new Code.JsonMsg() { state = false, msg = "请选择声音文件" }, JsonRequestBehavior.AllowGet);
                    }
                    return Json(new Code.JsonMsg() { state = false, msg = "上传目录不存在" }, JsonRequestBehavior.AllowGet);
                }
                return Json(new Code.JsonMsg() { state = false, msg = "请选择声音文件" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new Code.JsonMsg() { state = false, msg = ex.ToString() }, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region 视频上传
        /// <summary>
        /// 视频上传（上传成功返回文件路径）
        /// </summary>
        public JsonResult VideoUpload()
        {
            try
            {
                // Same field lookup and order of checks as the other actions; only the AllowVideo
                // key and the "video/" folder differ.
                HttpPostedFileBase file = Request.Files["Img_btn"] ?? Request.Files["Img_btn1"] ?? Request.Files["Img_btn2"] ?? Request.Files["Img_btn3"] ?? Request.Files["Img_btn4"] ?? Request.Files["Img_btn5"];

                if (file != null && file.FileName != "")
                {
                    string savePath = Server.MapPath(Code.ConfigHelper.GetConfigString("UploadPath"));
                    if (Directory.Exists(savePath))
                    {
                        string name = file.FileName;
                        string fileType = Path.GetExtension(name);
                        if (fileType != null)
                        {
                            string type = fileType.ToLower();
                            if (file.InputStream != null)
                            {
                                if (IsAllowedExtension(Code.ConfigHelper.GetConfigString("AllowVideo"), fileType.TrimStart('.')))
                                {
                                    string fileDate = DateTime.Now.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                    // A new dated "video/" folder is created on the first accepted
                                    // upload of each day.
                                    savePath += "video/" + fileDate + "/";
                                    if (!Directory.Exists(savePath))
                                    {
                                        Directory.CreateDirectory(savePath);
                                    }
                                    string filename = DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + type;

                                    string fullName = savePath + filename;
                                   var uploadPath= Code.ConfigHelper.GetConfigString("UploadPath") + "video/" + fileDate + "/" + filename;
                                    file.SaveAs(fullName);
                                    return Json(new Code.JsonMsg() { state = true, msg = uploadPath }, JsonRequestBehavior.AllowGet);
                                }
                                // Reports the AllowVideo list when the extension is not in it.
                                return Json(new Code.JsonMsg() { state = false, msg = "上传视频格式只能为：" + Code.ConfigHelper.GetConfigString("AllowVideo") }, JsonRequestBehavior.AllowGet);
                            }
                            return Json(new Code.JsonMsg() { state = false, msg = "上传流错误" }, JsonRequestBehavior.AllowGet);
                        }
                        return Json(new Code.JsonMsg() { state = false, msg = "请选择视频文件" }, JsonRequestBehavior.AllowGet);
                    }
                    return Json(new Code.JsonMsg() { state = false, msg = "上传目录不存在" }, JsonRequestBehavior.AllowGet);
                }
                return Json(new Code.JsonMsg() { state = false, msg = "请选择视频文件" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new Code.JsonMsg() { state = false, msg = ex.ToString() }, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region 文件上传
        /// <summary>
        /// 文件上传
        /// </summary>
        public JsonResult FileUpload()
        {
            try
            {
                HttpPostedFileBase file = Request.Files["Img_btn"] ?? Request.Files["Img_btn1"] ?? Request.Files["Img_btn2"] ?? Request.Files["Img_btn3"] ?? Request.Files["Img_btn4"] ?? Request.Files["Img_btn5"];
                if (file != null && file.FileName != "")
                {
                    string savePath = Server.MapPath(Code.ConfigHelper.GetConfigString("UploadPath"));
                    if (Directory.Exists(savePath))
                    {
                        string name = file.FileName;
                        string fileType = Path.GetExtension(name);
                        if (fileType != null)
                        {
                            string type = fileType.ToLower();
                            if (file.InputStream != null)
                            {
                                // Generic files are checked against AllowFile and saved under
                                // "files/" with the same dated, time-based naming.
                                if (IsAllowedExtension(Code.ConfigHelper.GetConfigString("AllowFile"), fileType.TrimStart('.')))
                                {
                                    string fileDate = DateTime.Now.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                    savePath += "files/" + fileDate + "/";
                                    if (!Directory.Exists(savePath))
                                    {
                                        Directory.CreateDirectory(savePath);
                                    }
                                    string filename = DateTime.Now.ToString("yyyyMMddHHmmss_ffff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + type;
                                    string fullName = savePath + filename;
                                   // As in the other actions, the path in the reply is built from
                                   // the unmapped config value, not the disk path.
                                   var  uploadPath = Code.ConfigHelper.GetConfigString("UploadPath") + "files/" + fileDate + "/" + filename;
                                    file.SaveAs(fullName);
                                    return Json(new Code.JsonMsg() { state = true, msg = uploadPath }, JsonRequestBehavior.AllowGet);
                                }
                                return Json(new Code.JsonMsg() { state = false, msg = "上传格式只能为：" + Code.ConfigHelper.GetConfigString("AllowFile") }, JsonRequestBehavior.AllowGet);
                            }
                            return Json(new Code.JsonMsg() { state = false, msg = "上传流错误！" }, JsonRequestBehavior.AllowGet);
                        }
                        return Json(new Code.JsonMsg() { state = false, msg = "请选择文件文件" }, JsonRequestBehavior.AllowGet);
                    }
                    return Json(new Code.JsonMsg() { state = false, msg = "上传目录不存在" }, JsonRequestBehavior.AllowGet);
                }
                return Json(new Code.JsonMsg() { state = false, msg = "请选择文件文件" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new Code.JsonMsg() { state = false, msg = ex.ToString() }, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region 文件分片上传
        public JsonResult WebUpLoadd(string id)
        {
            // A millisecond timestamp is passed where the uploader takes its md5 argument, so two
            // calls in the same millisecond pass the same value.
            var md5 = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var wb = new Code.WebUploader();
            // The target folder string uses backslashes with the current date, unlike the
            // forward-slash paths above. The two delegates prefix every file name with "_" and
            // answer false for every input.
            var result = wb.Process(Request, md5, string.Format("Upload\\words\\{0:yyyyMMdd}", DateTime.Now), filename => "_" + filename, m => false);

            // No JsonRequestBehavior is given, so MVC refuses to return this JSON for a GET
            // request and this action only answers POSTs.
            return Json(result);
        }
        #endregion

        /// <summary>
        /// Separators come from the list itself: every character that is not a letter or digit. For
        /// "jpg,png|.gif" these are ',', '|' and '.', so the entries become jpg, png and gif. A
        /// request for "PNG" then matches png, and list entries written with or without a dot both
        /// work.
        /// </summary>
        private static bool IsAllowedExtension(string allowList, string extension)
        {
            // An empty list denies every file, and an extension-less file is denied whatever the
            // list holds.
            if (string.IsNullOrEmpty(allowList) || string.IsNullOrEmpty(extension))
            {
                return false;
            }
            char[] separators = allowList.Where(c => !char.IsLetterOrDigit(c)).Distinct().ToArray();
            return allowList.Split(separators, StringSplitOptions.RemoveEmptyEntries)
                .Any(e => string.Equals(e.Trim(), extension, StringComparison.OrdinalIgnoreCase));
        }

    }
}
