/*
 * Imports a spreadsheet of records for an admin user. The upload is saved under a dated folder,
 * reopened as an NPOI workbook, and each row after the first becomes a web_word entity added to an
 * SPContext. Rows that fail to convert are logged, counted and filled red in the in-memory
 * workbook, and all successfully built rows are committed with one SaveChanges call. If any row
 * failed, the workbook with its red rows is written to an error file and a download link is added
 * to the JSON summary.
 */
using System;
using System.Web.Mvc;
using PagedList;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using SharePint.Code;
using SharePint.Context;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using ICSharpCode.SharpZipLib.Zip;
using iTextSharp.text.pdf;
using iTextSharp.text.xml;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using System.Web;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class WordController : Controller
    {
        /// <summary>
        /// Returns a jsonback whose first argument is false for every rejected upload or caught
        /// error, and true only after the rows have been saved, with a message giving the counts of
        /// added and failed rows.
        /// </summary>
        public JsonResult WordImport_Action()
        {
            try
            {

                // Runs before any file is read, so an unauthorised request never touches the
                // upload folder.
                if (!PubVar.AdminActionLogin(HttpContext.Request))
                {
                    return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                }

                try
                {

                    // The form field must be named fileExcel, and an empty file name is treated
                    // the same as no file.
                    var file = Request.Files["fileExcel"];
                    if (file != null && file.FileName != "")
                    {
                        // Only the dated subfolder is created below; this base folder must already
                        // exist, or the request ends with the missing-folder message.
                        string filevirpath = Server.MapPath(ConfigHelper.GetConfigString("UploadPath") + "files/");
                        if (Directory.Exists(filevirpath))
                        {
                            var ufile = file.FileName;
                            var endstr = Path.GetExtension(ufile);
                            if (endstr != null)
                            {
                                string fileend = endstr.ToLower();//扩展名
                                if (file.InputStream != null)
                                {
                                    // The extension is lower-cased first, so "Data.XLS" passes
                                    // while ".xlsx" and every other extension is rejected.
                                    if (!string.IsNullOrEmpty(fileend) && fileend == ".xls")
                                    {
                                        // Uploads are grouped into one folder per day, named like
                                        // 20xx0315 from the yyyyMMdd pattern.
                                        string day = DateTime.Now.ToString("yyyyMMdd");
                                        filevirpath = filevirpath + day + "/";
                                        if (!Directory.Exists(filevirpath))
                                        {
                                            Directory.CreateDirectory(filevirpath);
                                        }

                                        // The stored name comes from the current time down to
                                        // ten-thousandths of a second, so the user's file name is
                                        // not used on disk.
                                        var newfilename = DateTime.Now.ToString("yyyyMMddHHmmss_ffff") + fileend;//自动生成新的文件名
                                        var filePath = filevirpath + newfilename;
                                        // The virtual path is built from the same pieces as
                                        // filePath, so the MapPath call that follows resolves back
                                        // to the file just saved.
                                        var virfilePath = ConfigHelper.GetConfigString("UploadPath") + "files/" + day + "/" +
                                                          newfilename;

                                        //保存文件
                                        file.SaveAs(filePath);

                                        string path = Server.MapPath(virfilePath); //Your Excel path
                                        NPOI.SS.UserModel.IWorkbook workBook = null;
                                        // Read-only access is enough because the workbook is
                                        // parsed into memory. Any error file is written to a
                                        // separate path later.
                                        FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                                        //初始化excel接口对象
                                        if (ufile.IndexOf(".xlsx", StringComparison.OrdinalIgnoreCase) > 0)
                                        {
                                            workBook = new XSSFWorkbook(fs);
                                        }
                                        else if (ufile.IndexOf(".xls", StringComparison.OrdinalIgnoreCase) > 0)
                                        {
                                            // Files that passed the .xls check reach this branch
                                            // and are parsed with HSSFWorkbook, the reader for the
                                            // binary Excel format.
                                            workBook = new HSSFWorkbook(fs);
                                        }

                                        // If neither extension match succeeded, no workbook is
                                        // built and the request ends with the no-sheet message.
                                        if (workBook != null)
                                        {
                                            //数据库操作对象
                                            ISheet sheet = workBook.GetSheetAt(0); //获取Excel第一个Sheet标签
                                            int rowstart = sheet.FirstRowNum; //起始行数
                                            using (SPContext db = new SPContext())
                                            {
                                                // badsum counts rows added to the context, not rows
                                                // saved; it is reported as the success count.
                                                int badsum = 0;//成功
                                                // Counts rows whose conversion threw; each of these
                                                // rows is also coloured red in the workbook.
                                                int badcount = 0;//失败

                                                // Starts at index 1, so the first row is treated as
                                                // a header. LastRowNum is inclusive, so the last
                                                // data row is processed.
                                                for (int i = (1); i <= sheet.LastRowNum; i++)
                                                {
                                                    IRow row = sheet.GetRow(i);
                                                    // GetRow returns null for rows with no cells, and
                                                    // such rows are skipped without being counted either
                                                    // way.
                                                    if (row != null)
                                                    {
                                                        try
                                                        {

                                                            // Columns 0 to 21 are mapped by position, and every
                                                            // other field is set to a constant. The whole
                                                            // initializer is evaluated before Add, so a row
                                                            // whose cell is missing (GetCell returns null) or
                                                            // whose text fails int.Parse or decimal.Parse throws
                                                            // before anything is added. For example, "abc" in
                                                            // column 12 goes to the catch, and no partial entity
                                                            // reaches the context.
                                                            db.web_word.Add(new web_word()
                                                            {
                                                                SchoolId = int.Parse(row.GetCell(0).ToString()),
                                                                CollegeId = int.Parse(row.GetCell(1).ToString()),
                                                                ProfessionId = int.Parse(row.GetCell(2).ToString()),
                                                                SubjectId = int.Parse(row.GetCell(3).ToString()),
                                                                SubjectClassId = int.Parse(row.GetCell(4).ToString()),

                                                                feat_a = int.Parse(row.GetCell(5).ToString()),
                                                                feat_b = int.Parse(row.GetCell(6).ToString()),
                                                                feat_c = int.Parse(row.GetCell(7).ToString()),
                                                                feat_d = int.Parse(row.GetCell(8).ToString()),
                                                                feat_e = 0,

                                                                ClassId = 0,
                                                                StyleId = 0,
                                                                UserId = 0,
                                                                Flag = 1,
                                                                Name = row.GetCell(9).ToString(),
                                                                Remark = "",
                                                                Image = row.GetCell(10).ToString(),
                                                                Music = "",
                                                                payType = int.Parse(row.GetCell(11).ToString()),
                                                                Price = decimal.Parse(row.GetCell(12).ToString()),
                                                                oldPrice = decimal.Parse(row.GetCell(13).ToString()),
                                                                downVoucher = int.Parse(row.GetCell(14).ToString()),
                                                                Diff = row.GetCell(15).ToString(),
                                                                Rarity = row.GetCell(16).ToString(),
                                                                Tag = "",
                                                                Introduce = row.GetCell(17).ToString(),
                                                                FileName = row.GetCell(18).ToString(),
                                                                FileUrl = row.GetCell(19).ToString(),
                                                                LookSum = 0,
                                                                AddTime = DateTime.Now,
                                                                Pages = int.Parse(row.GetCell(20).ToString()),
                                                                AlbumId = 0,

                                                                Image1 = "",
                                                                Image2 = "",
                                                                BelongId = 0,
                                                                IsShare = 0,

                                                                CreatId = 0,

                                                                fileSize = row.GetCell(21).ToString(),
                                                            });
                                                            // Reached only after Add succeeds, so the success
                                                            // count matches the entities waiting to be saved.
                                                            badsum++;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // The full exception text is logged for each failed
                                                            // row, and the loop then continues with the next
                                                            // row.
                                                            SharePint.Code.PublicCommand.FileCommand.CreateInstance().WriteLog(SharePint.Code.PublicCommand.ErrorType.后台command错误,
                                                            "【印文信息导入】" + ex);

                                                            badcount++;
                                                            // The red solid fill is applied only to cells the
                                                            // row actually has. Empty columns stay uncoloured in
                                                            // the error file.
                                                            ICellStyle dateStyle = workBook.CreateCellStyle();
                                                            dateStyle.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.Red.Index;
                                                            dateStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                                                            foreach (var cell in row.Cells)
                                                            {
                                                                cell.CellStyle = dateStyle;
                                                            }
                                                        }

                                                    }
                                                }
                                                // The workbook already holds the whole sheet in
                                                // memory, so closing the source stream here does not
                                                // prevent writing it out below.
                                                fs.Close();

                                                // One SaveChanges call commits every added row
                                                // together. If it throws, the inner catch logs the
                                                // error and returns the service-error message, and
                                                // the counts are never reported.
                                                db.SaveChanges();

                                                string reslink = "";
                                                if (badcount > 0)
                                                {
                                                    // The error file goes under UploadPath in an error
                                                    // folder, named result- plus a yyyyMMdd-HHmmff
                                                    // timestamp and the upload's extension.
                                                    // FileMode.Create overwrites any existing file of
                                                    // that name. This code does not create the error
                                                    // folder, so a missing folder makes FileStream
                                                    // throw, and the inner catch handles it.
                                                    string fileerr = string.Format("{0}/error/result-{1:yyyyMMdd-HHmmff}{2}", ConfigHelper.GetConfigString("UploadPath"), DateTime.Now, fileend);
                                                    using (var stream = new FileStream(Server.MapPath(fileerr), FileMode.Create))
                                                    {
                                                        // Writes the whole workbook, including the
                                                        // successful rows, so the user can see which rows
                                                        // were marked red.
                                                        workBook.Write(stream);
                                                        stream.Close();
                                                    }

                                                    // The link uses the virtual path, so the browser can
                                                    // fetch the file directly from the upload area.
                                                    reslink = string.Format("<br/>下载结果：<a href=\"{0}\" target=\"_blank\" class=\"c-red\">导入结果下载</a>", fileerr);
                                                }
                                                // Reports badsum as imported and badcount as failed.
                                                // The link is empty when no row failed.
                                                return Json(new jsonback(true, string.Format("成功导入信息<b class=\"c-red\">{0}</b>条，由于格式错误导入失败<b class=\"c-red\">{1}</b>条。{2}", badsum, badcount, reslink), null));
                                            }
                                        }

                                        // Returned when no workbook could be built from the saved
                                        // file.
                                        return Json(new jsonback(false, "文件不存在Sheet记录", null));
                                    }
                                    return Json(new jsonback(false, "上传格式只能为：xls", null));
                                }
                                // Responses from here outward match the guards above in reverse
                                // order: bad stream, missing extension, missing base folder, no
                                // file chosen.
                                return Json(new jsonback(false, "文件错误", null));
                            }
                            return Json(new jsonback(false, "文件错误", null));
                        }
                        return Json(new jsonback(false, "上传目录不存在", null));
                    }
                    return Json(new jsonback(false, "请选择文件", null));
                }
                catch (Exception ex)
                {
                    // Catches failures from saving, parsing the workbook, SaveChanges or writing
                    // the error file, and logs them under the import tag.
                    SharePint.Code.PublicCommand.FileCommand.CreateInstance().WriteLog(SharePint.Code.PublicCommand.ErrorType.后台command错误,
                       "【印文信息导入】" + ex);
                    return Json(new jsonback(false, "服务出错", null));
                }

            }
            catch (Exception ex)
            {
                // Outer safety net for anything the inner handler did not catch, including an
                // exception from the login check. It logs under the method name instead of the
                // import tag.
                SharePint.Code.PublicCommand.FileCommand.CreateInstance().WriteLog(SharePint.Code.PublicCommand.ErrorType.后台command错误,
"WordImport_Action()-" + ex);

                return Json(new jsonback(false, "系统错误", null));
            }

        }

    }
}
