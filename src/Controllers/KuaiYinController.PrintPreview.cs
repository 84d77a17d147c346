/*
 * Prepares the print-preview page for a confirmed order. The id has the form
 * "kind-number-printer"; for example "file-15-P01" splits into "file", "15" and "P01". The printer
 * part is resolved first, then the number is looked up as an uploaded file or a scan record owned
 * by the logged-in user. ViewBag is then filled with the mode, a type code (1 PDF, 2 images, 3
 * Office, 4 other), the page range and the URLs the view needs. Any id or lookup that does not fit
 * redirects either back to the order page or to the error page.
 */
using Aspose.Cells;
using Aspose.Slides;
using Aspose.Words;
using Senparc.Weixin.MP.MvcExtension;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace SharePint.Controllers
{
    public partial class KuaiYinController : Controller
    {
        public ActionResult ConOrderPrint(string id)
        {
            // Called with this page's own path before any session lookups, so the login state is
            // known for returning here.
            PubVar.UserLoginState($"/KuaiYin/ConOrderPrint/{id}");
            if (!string.IsNullOrEmpty(id))
            {
                
                    var oids = id.Split('-');
                    // Only an id with exactly three dash-separated parts is handled; an id such as
                    // "file-15" redirects to the order page.
                    if (oids.Length == 3)
                    {
                        using (var dbm = new SPContext())
                        {
                            // The current user is found from the open id held in the session;
                            // every record query below filters on this user's Id.
                            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                            // A printer that cannot be resolved from the third part sends the user
                            // back to the order page rather than the error page.
                            var printer = PubVar.GetOyePrinterInfo(oids[2]);
                            if (printer != null)
                            {
                                ViewBag.oyeprint = printer;
                                // The kind and number are kept without the printer part, e.g.
                                // "file-15".
                                ViewBag.fid = $"{oids[0]}-{oids[1]}";
                                if (oids[0] == "file")
                                {
                                    ViewBag.moshi = "file";
                                    // IsInt is checked before int.Parse, so a non-numeric number
                                    // skips the query and reaches the error redirect without Parse
                                    // throwing.
                                    if (System.Web.WebPages.StringExtensions.IsInt(oids[1]))
                                    {
                                        var fid = int.Parse(oids[1]);
                                        var files = dbm.wky_file.FirstOrDefault(m => m.UserId == user.Id &&m.Id== fid);
                                        if (files != null)
                                        {
                                            ViewBag.name = files.FileName;
                                            ViewBag.startpage = 1;
                                            // The extension is taken after the last dot and
                                            // lowercased, so "Report.Final.DOCX" gives "docx".
                                            // With no dot, LastIndexOf returns -1, the +1 makes it
                                            // 0, and the whole lowercased name is compared.
                                            var extfile = files.FileName.Substring(files.FileName.LastIndexOf(".", StringComparison.Ordinal) + 1).ToLower();
                                            if (extfile == "pdf")
                                            {
                                                ViewBag.ext = 1;

                                                // The viewer reads the file path from the URL
                                                // fragment, which climbs three folders up from the
                                                // plugin to reach FileUrl.
                                                ViewBag.fileurl = "/Assets/plugins/viewerjs/#../../.." + files.FileUrl;
                                            
                                                // The page count is read from the stored PDF on
                                                // disk; the reader is closed right after
                                                // NumberOfPages is read.
                                                var reader = new iTextSharp.text.pdf.PdfReader(Server.MapPath($"~{files.FileUrl}"));
                                            
                                                ViewBag.endpage = reader.NumberOfPages;
                                                reader.Close();
                                            }
                                            else if (extfile == "png" || extfile == "jpg" || extfile == "gif" || extfile == "bmp" || extfile == "jpeg")
                                            {
                                                ViewBag.ext = 2;
                                                // An image record can hold several comma-separated
                                                // URLs. For "/a.jpg,/b.jpg" the split gives two
                                                // entries, so isduo is true and endpage is 2.
                                                var files_imgs = files.FileUrl.Split(',');

                                                if (files_imgs.Length > 1)
                                                {
                                                    ViewBag.isduo = true;
                                                    ViewBag.name = files.FileName;
                                                    ViewBag.startpage = 1;
                                                    ViewBag.endpage = files_imgs.Length;


                                                    ViewBag.imgs = files_imgs;
                                                    ViewBag.imgs_jq = files.FileUrl;
                                                }
                                                else
                                                {
                                                    // A single image gets one page and is passed as a
                                                    // plain fileurl instead of the imgs list.
                                                    ViewBag.isduo = false;
                                                    ViewBag.fileurl = files.FileUrl;
                                                    ViewBag.endpage = 1;
                                                }
                                            }
                                            else if (extfile == "doc" || extfile == "docx" || extfile == "docm" || extfile == "dot" || extfile == "ppt" || extfile == "pptx" || extfile == "pptm" || extfile == "xls" || extfile == "xlsb" || extfile == "xlsm" || extfile == "xlsx")
                                            {
                                                ViewBag.ext = 3;
                                            
                                                // Office files are shown through an online viewer,
                                                // given the full site address built from WebDomian
                                                // and FileUrl.
                                                ViewBag.fileurl = $"https://owa-box.example/op/view.aspx?src={WebDomian}{files.FileUrl}";
                                                // Set before the try so that, if loading or
                                                // converting throws, the preview still opens with
                                                // one page and the error is only logged.
                                                ViewBag.endpage = 1;
                                                try
                                                {
                                                    if (extfile == "doc" || extfile == "docx" || extfile == "docm" || extfile == "dot")
                                                    {
                                                        // Each Aspose license is set before that library's
                                                        // document object is created.
                                                        AsposeLicenseHelper.SetWordsLicense();
                                                        var doc = new Document(Server.MapPath($"~{files.FileUrl}"));
                                                        ViewBag.endpage = doc.PageCount;
                                                    
                                                        // The PDF copy is named by a millisecond timestamp
                                                        // plus the user id, e.g.
                                                        // "/Upload/down/20240101120000123_7.pdf".
                                                        var nfilename = $"/Upload/down/{DateTime.Now:yyyyMMddHHmmssfff}_{user.Id}.pdf";
                                                        doc.Save(Server.MapPath($"~{nfilename}"), Aspose.Words.SaveFormat.Pdf);
                                                    
                                                    }

                                                    if ( extfile == "ppt" || extfile == "pptx" || extfile == "pptm")
                                                    {
                                                        AsposeLicenseHelper.SetSlidesLicense();
                                                        var pre =new Presentation(Server.MapPath($"~{files.FileUrl}"));
                                                        // For presentations the page count is the number of
                                                        // slides.
                                                        ViewBag.endpage = pre.Slides.Count;

                                                        var nfilename = $"/Upload/down/{DateTime.Now:yyyyMMddHHmmssfff}_{user.Id}.pdf";
                                                        pre.Save(Server.MapPath($"~{nfilename}"),Aspose.Slides.Export.SaveFormat.Pdf);
                                                    }

                                                    if (extfile == "xls" || extfile == "xlsb" || extfile == "xlsm" || extfile == "xlsx")
                                                    {
                                                        AsposeLicenseHelper.SetCellsLicense();

                                                        // The workbook exposes no page count here, so it is
                                                        // first saved as PDF and that PDF's pages are
                                                        // counted instead.
                                                        var excel = new Workbook(Server.MapPath($"~{files.FileUrl}"));

                                                        var nfilename = $"/Upload/down/{DateTime.Now:yyyyMMddHHmmssfff}_{user.Id}.pdf";
                                                        excel.Save(Server.MapPath($"~{nfilename}"), Aspose.Cells.SaveFormat.Pdf);

                                                        using (var reader = new iTextSharp.text.pdf.PdfReader(Server.MapPath($"~{nfilename}")))
                                                        {
                                                            ViewBag.endpage = reader.NumberOfPages;
                                                        }
                                                    }
                                                }
                                                catch (Exception exp)
                                                {
                                                    // The exception is logged and endpage keeps its
                                                    // earlier value; View() is still returned below.
                                                    FileCommand.CreateInstance().WriteLog(ErrorType.Api方法错误, $"【获取文档页数:】：{exp}");
                                                }
                                            }
                                            else
                                            {
                                                // Any other extension gets type 4 with one page and
                                                // no URL.
                                                ViewBag.ext = 4;
                                                ViewBag.endpage = 1;
                                            }
                                            return View();
                                        }
                                    }
                                    // Reached when the number is not an integer or no file with
                                    // that Id belongs to the user.
                                    return Redirect($"/KuaiYin/Error");
                                }
                                else if (oids[0] == "scan")
                                {
                                    ViewBag.moshi = "scan";
                                    if (System.Web.WebPages.StringExtensions.IsInt(oids[1]))
                                    {
                                        var sid = int.Parse(oids[1]);
                                        // Scan records are looked up in their own table, also
                                        // limited to the current user's records.
                                        var files = dbm.wky_scanfile.FirstOrDefault(m => m.UserId == user.Id && m.Id == sid);
                                        if (files != null)
                                        {
                                            // Scans are always shown as an image list: one page
                                            // per comma-separated URL, with no isduo flag set.
                                            var urls2 = files.FilesUrl.Split(',');
                                            ViewBag.name = files.FileName;
                                            ViewBag.startpage = 1;
                                            ViewBag.endpage = urls2.Count();
                                            ViewBag.ext = 2;
                                            ViewBag.imgs = urls2;
                                            // The unsplit URL string is passed alongside the
                                            // array.
                                            ViewBag.imgs_jq = files.FilesUrl;
                                            return View();
                                        }
                                    }
                                    return Redirect($"/KuaiYin/Error");
                                }
                                else
                                {
                                    // Any kind other than "file" or "scan" goes to the error page.
                                    return Redirect($"/KuaiYin/Error");
                                }
                            }
                            else
                            {
                                // No resolvable printer: the user returns to the order page with
                                // the same id.
                                return Redirect($"/KuaiYin/ConOrder/{id}");
                            }
                        }
                    }
                    else
                    {
                        return Redirect($"/KuaiYin/ConOrder/{id}");
                    }
               
            }
            // Reached only when id is null or empty.
            return Redirect($"/KuaiYin/ConOrder/{id}");
        }
    }
}
