/*
 * Admin-side endpoints for managing library documents (web_word rows) and their attachment rows
 * (web_file). Each action first checks the admin session through PubVar, then reads or writes
 * through a fresh SPContext that is disposed when the request ends. JSON actions wrap each outcome
 * in a jsonback carrying a success flag and a message or value. Add and edit take flat form
 * fields, parse an optional original price, and turn a comma-separated images list into web_file
 * rows tied to the document id. Helper actions compute a readable file size, render a text cover
 * image to disk, build option markup for album subcategories, and choose how a preview page embeds
 * a file by its extension.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using Aspose.Cells;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System.Drawing;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class WordController : Controller
    {
        #region 添加数据

        /// <summary>
        /// Creates a document and its attachments in two saves. The word must be saved first so
        /// that word.Id is assigned before any web_file row references it. ValidateInput(false)
        /// lets HTML in the form fields reach the action unchanged. Any exception, from either save
        /// or elsewhere, yields the generic system-error response.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult WordAdd_Action(int sid, int cid, int pid, int suid, int sucid,string fname,
            string fremark, string pimg, string pmp3, decimal price, string diff, string rarity, string ftag, string ftroduce,
            string filename, string fileurl, int fpages, string images, string image1, string image2, int id_a, int id_b, int id_c, int id_d,string oldprice, string filesize, int downtype, int downvoucher, int isfreeprint)
        {
            using (var user = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // Only these four fields go through isString; every other string field is
                    // stored exactly as received.
                    if (!ValidataCommand.CreateInstance().isString(fname, ftroduce, filename, fileurl))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    // oldprice arrives as a string so that an empty or non-numeric value falls
                    // back to 0 instead of failing model binding. For example, "12.5" gives 12.5,
                    // while "" or "abc" give 0.
                    decimal doldprice = 0;
                    if (!string.IsNullOrEmpty(oldprice) && oldprice.IsDecimal())
                    {
                        doldprice = decimal.Parse(oldprice);
                    }
                    // Fixed values mark a back-office upload: no owning user, review flag 1,
                    // library ownership (BelongId 0), not shared, and LookSum starting at 0.
                    var word = new web_word
                    {
                        SchoolId = sid,
                        CollegeId = cid,
                        ProfessionId = pid,
                        SubjectId = suid,
                        SubjectClassId = sucid,
                        ClassId = 0,//文印小类为0
                        StyleId = 0,//装订方式为0
                        UserId = 0,//上传用户，后台上传跟用户无关
                        Flag = 1,//审核状态：1
                        Name = fname,
                        Remark = fremark,
                        Image = pimg,
                        Music = pmp3,
                        Price = price,
                        Diff = diff,
                        Rarity = rarity,
                        Tag = ftag,
                        Introduce = ftroduce,
                        FileName = filename,
                        FileUrl = fileurl,
                        LookSum = 0,
                        AddTime = DateTime.Now,
                        Pages = fpages,
                        AlbumId = 0,//文印大类ID
                        Image1 = image1,
                        Image2 = image2,
                        BelongId = 0,//0：文库，1：自定义
                        IsShare = 0,//是否公开
                        CreatId = 0,//创建类型
                        feat_a = id_a,
                        feat_b = id_b,
                        feat_c = id_c,
                        feat_d = id_d,
                        oldPrice = doldprice, //原价
                        fileSize = filesize,
                        payType = downtype, //下载方式
                        downVoucher = downvoucher,//用户下载券数
                        isFreePrint = isfreeprint //是否免费购买打印
                    };
                    user.web_word.Add(word);
                    // Attachments are written only when the document insert reports at least one
                    // affected row.
                    if (user.SaveChanges() > 0)
                    {
                        //附件集
                        if (!string.IsNullOrEmpty(images))
                        {
                            // Each comma-separated entry becomes one web_file row, so
                            // "a.pdf,b.pdf" gives two rows. "a,,b" gives three rows, because the
                            // empty piece is kept with an empty Url.
                            var arr = images.Split(',');
                            foreach (var t in arr)
                            {
                                var file = new web_file
                                {
                                    UerId = 0,
                                    WordId = word.Id,
                                    Url = t,
                                    AddTime = DateTime.Now,
                                    DelFlag = 0
                                };
                                user.web_file.Add(file);
                            }
                            // The response depends only on the first save, and this save's row
                            // count is not inspected. An exception thrown here still lands in the
                            // catch.
                            user.SaveChanges();
                        }
                        return Json(new jsonback(true, "内容添加成功"));
                    }
                    return Json(new jsonback(false, "添加失败"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion
        #region 修改内容
        /// <summary>
        /// Loads the document for the edit view after the admin view check. When no row matches, it
        /// issues a redirect to the error page through Response.
        /// </summary>
        public ActionResult WordEdit(int id)
        {
            using (var user = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var uac = user.web_word.FirstOrDefault(f => f.Id == id);

                if (uac == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(uac);
            }
        }

        /// <summary>
        /// Overwrites every editable field of an existing document, including its review Flag and
        /// Reject reason, and appends any new attachments. Both go into a single SaveChanges.
        /// Unlike the add action, the attachments use the incoming id directly, since the row
        /// already exists.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult WordEdit_Action(int id, int sid, int cid, int pid, int suid, int sucid, string fname,
            string fremark, string pimg, string pmp3, decimal price, string diff, string rarity, string ftag, string ftroduce,
            string filename, string fileurl, int fpages, string images, int flag, string image1, string image2, int id_a, int id_b, int id_c, int id_d, string oldprice, string filesize, int downtype, int downvoucher, int isfreeprint, string reject)
        {
            using (var user = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(fname,ftroduce,filename,fileurl))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    decimal doldprice = 0;
                    if (!string.IsNullOrEmpty(oldprice) && oldprice.IsDecimal())
                    {
                        doldprice = decimal.Parse(oldprice);
                    }
                    // The lookup runs after validation. A missing id returns the not-found message
                    // without saving anything.
                    var uac = user.web_word.FirstOrDefault(f => f.Id == id);
                    if (uac != null)
                    {
                        uac.SchoolId = sid;
                        uac.CollegeId = cid;
                        uac.ProfessionId = pid;
                        uac.SubjectId = suid;
                        uac.SubjectClassId = sucid;
                        uac.Name = fname;
                        uac.Remark = fremark;
                        uac.Image = pimg;
                        uac.Music = pmp3;
                        uac.Price = price;
                        uac.Diff = diff;
                        uac.Rarity = rarity;
                        uac.Tag = ftag;
                        uac.Introduce = ftroduce;
                        uac.FileName = filename;
                        uac.FileUrl = fileurl;
                        uac.Pages = fpages;
                        uac.Flag = flag;
                        uac.Image1 = image1;
                        uac.Image2 = image2;
                        uac.feat_a = id_a;
                        uac.feat_b = id_b;
                        uac.feat_c = id_c;
                        uac.feat_d = id_d;
                        uac.oldPrice = doldprice;
                        uac.fileSize = filesize;
                        uac.payType = downtype;
                        uac.downVoucher = downvoucher;
                        uac.isFreePrint = isfreeprint;
                        uac.Reject = reject; //拒绝理由

                        // New images are added next to the document's existing web_file rows.
                        // Earlier attachments are only flagged as deleted through WordFileDel.
                        if (!string.IsNullOrEmpty(images))
                        {
                            var arr = images.Split(',');
                            foreach (var t in arr)
                            {
                                var file = new web_file
                                {
                                    UerId = 0,
                                    WordId = id,
                                    Url = t,
                                    AddTime = DateTime.Now,
                                    DelFlag = 0
                                };
                                user.web_file.Add(file);
                            }
                        }

                        // One save commits both the field updates and the new attachments. A
                        // result of zero affected rows is reported as failure.
                        return Json(user.SaveChanges() <= 0
                            ? new jsonback(false, "修改失败")
                            : new jsonback(true, "修改成功"));
                    }
                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// Soft-deletes an attachment by setting DelFlag to 1 instead of removing the row. When the
        /// id matches nothing, no change is tracked, SaveChanges returns 0 and the failure message
        /// comes back.
        /// </summary>
        public JsonResult WordFileDel(int id)
        {
            using (var user = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }

                    var uac = user.web_file.FirstOrDefault(f => f.Id == id);
                    if (uac != null)
                    {
                        uac.DelFlag = 1;
                    }
                    return Json(user.SaveChanges() <= 0
                        ? new jsonback(false, "删除失败")
                        : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// Maps a site-relative url to a physical path and returns the file's size, rounded up once
        /// for each unit step.
        /// </summary>
        public JsonResult GetFileSize(string url)
        {
            try
            {
                if (!PubVar.AdminActionLogin(HttpContext.Request))
                {
                    return Json(new jsonback(false, "登录过期或没有该操作权限"));
                }
                
                var curl = Server.MapPath(url);
                if (System.IO.File.Exists(curl))
                {
                    var ls = new System.IO.FileInfo(curl);
                    // Worked example: 1,500,000 bytes / 1024 = 1464.84, and the ceiling is 1465
                    // KB. Since 1465 > 1024, 1465 / 1024 = 1.43, and the ceiling gives "2.00MB".
                    // Every step rounds up, and F formatting prints the whole number with two
                    // decimals.
                    double xx =Math.Ceiling(ls.Length / 1024.00); //几K
                    var filesize = string.Format("{0:F}KB", xx);

                    if (xx > 1024)
                    {
                        double xx2 = Math.Ceiling(xx / 1024.00); //几M
                        filesize = string.Format("{0:F}MB", xx2);

                        // The gigabyte step runs only when the rounded megabytes exceed 1024, that
                        // is, for files above roughly one gigabyte.
                        if (xx2 > 1024)
                        {
                            double xx3 = Math.Ceiling(xx2 / 1024.00); //几G
                            filesize = string.Format("{0:F}G", xx3);
                        }
                    }
                    return Json(new jsonback(true, filesize));
                }
                return Json(new jsonback(false, "文件不存在"));
            }
            catch (Exception)
            {
                return Json(new jsonback(false, "系统错误"));
            }
        }

        /// <summary>
        /// Renders txt centred in a 500x300 bitmap and saves it as a PNG in a per-day folder. It
        /// returns the site-relative path so the caller can store it as a cover image. An empty txt
        /// returns the failure message without drawing.
        /// </summary>
        public JsonResult GenerateWordImage(string txt)
        {
            try
            {
                if (!PubVar.AdminActionLogin(HttpContext.Request))
                {
                    return Json(new jsonback(false, "登录过期或没有该操作权限"));
                }
               
                if (!string.IsNullOrEmpty(txt))
                {
                    var img = new Bitmap(500, 300);//创建一个图片
                    using (Graphics g = Graphics.FromImage(img))
                    {
                        g.Clear(Color.FromArgb(245, 245, 242));//使用该颜色清除整个绘图面并以指定背景色填充。
                        Font font = new Font("微软雅黑", 50);//字体
                        // The 460x180 rectangle leaves a 20-pixel margin on each side. DrawString
                        // wraps text inside it, and at size 50 only a few lines fit, so text
                        // beyond the rectangle is clipped.
                        RectangleF rect = new RectangleF(20, 60, 460, 180);//文章的矩形区域
                        Brush brush = new SolidBrush(Color.Black);//文章笔刷
                        StringFormat sf = new StringFormat();//格式
                        sf.Alignment = StringAlignment.Center;//水平居中显示
                        g.DrawString(txt, font, brush, rect, sf);

                        // The folder is named by the current year, month and day in yyyyMMdd form
                        // and is created the first time a cover is made that day.
                        var datepath = DateTime.Now.ToString("yyyyMMdd");
                        var path1 = "/Upload/Bt/" + datepath + "/";
                        if (!System.IO.Directory.Exists(Server.MapPath(path1)))
                        {
                            System.IO.Directory.CreateDirectory(Server.MapPath(path1));
                        }

                        // The file name carries the time down to ten-thousandths of a second,
                        // which keeps covers generated within the same second apart.
                        var path = path1 + string.Format("BT{0:yyyyMMddHHmmss_ffff}.png", DateTime.Now);
                        img.Save(Server.MapPath(path));
                        return Json(new jsonback(true, path));
                    }
                }
                return Json(new jsonback(false, "文档名称不能为空或印文不存在"));
            }
            catch (Exception ex)
            {
                // This action logs the exception through FileCommand before returning the generic
                // error; the other actions here do not log.
                FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【生成印文封面】" + ex);
                return Json(new jsonback(false, "系统错误"));
            }
        }
        #endregion

        /// <summary>
        /// Returns option tags for every album whose ClassId equals id, ready to insert into a
        /// select element. Names are HTML-encoded and values are the integer ids. With no matches,
        /// a single placeholder option with value 0 is returned.
        /// </summary>
        public string GetXl(int id)
        {
            using (var user = new SPContext())
            {
                var pro = user.web_album.Where(t => t.ClassId == id);
                // Any() and the following foreach each run their own query against the database.
                if (pro.Any())
                {
                    var stb = new System.Text.StringBuilder();
                    foreach (var t in pro)
                    {
                        stb.Append($"<option value=\"{t.Id}\">{HttpUtility.HtmlEncode(t.Name)}</option>");
                    }
                    return stb.ToString();
                }
                return "<option value=\"0\">暂无文印小类</option>";
            }
        }

        /// <summary>
        /// Chooses a viewer mode from the text after the last dot of the u parameter. Mode 1 is PDF
        /// through the bundled viewer, 2 is images, and 3 is Office formats through an external
        /// online viewer. Any other extension leaves ViewBag.ext unset.
        /// </summary>
        public ActionResult WordLook()
        {
            PubVar.AdminViewLogin(HttpContext.Request);//验证是否登录 不是的话踢到认证
            var url = Request.Params["u"];
            if (string.IsNullOrEmpty(url))
            {
                return Redirect("/Manager/Admin/Error");
            }

            // The extension is lowercased so that ".PDF" also matches. With no dot, LastIndexOf
            // returns -1 and the whole string becomes the extension.
            var extid = url.Substring(url.LastIndexOf(".", StringComparison.Ordinal) + 1).ToLower();
            if (extid == "pdf")
            {
                ViewBag.ext = 1;
                // The prefix climbs three folders from the viewer page back to the site root so
                // that the site-relative url resolves there.
                ViewBag.fileurl = "/Assets/plugins/viewerjs/#../../.." + url;
            }
            else if (extid == "png" || extid == "jpg" || extid == "gif" || extid == "bmp" || extid == "jpeg")
            {
                ViewBag.ext = 2;
                // For images, u may hold several comma-separated urls, but the extension test
                // above looks only at the last one. The number of pieces sets endpage, with paging
                // from 1, and the raw string is also passed on for client-side script.
                var urls = url.Split(',');
                if (urls.Length > 1)
                {
                    ViewBag.isduo = true;
                    ViewBag.name = "多图查看";
                    ViewBag.startpage = 1;
                    ViewBag.endpage = urls.Length;
                    ViewBag.imgs = urls;
                    ViewBag.imgs_jq = url;
                }
                else
                {
                    ViewBag.isduo = false;
                    ViewBag.fileurl = url;
                }
            }
            else if (extid == "doc" || extid == "docx" || extid == "docm" || extid == "dot" || extid == "ppt" ||
                     extid == "pptx" || extid == "pptm" || extid == "xls" || extid == "xlsb" || extid == "xlsm" || extid == "xlsx")
            {
                ViewBag.ext = 3;
                // The external viewer fetches the file itself, so it needs an absolute address,
                // built from the configured Domain setting plus the relative url.
                ViewBag.fileurl = "https://office-viewer.example/op/view.aspx?src=" + ConfigHelper.GetConfigString("Domain") + url;
            }
            return View();
        }

        /// <summary>
        /// Runs the admin view check and passes id through to the view unchanged.
        /// </summary>
        public ActionResult WordQCord(string id)
        {
            PubVar.AdminViewLogin(HttpContext.Request);//验证是否登录 不是的话踢到认证
            ViewBag.id = id;
            return View();
        }
    }
}
