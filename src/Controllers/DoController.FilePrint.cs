/*
 * Handles the print-upload flow. FilePrint renders the print page for the printer already chosen.
 * UploadFile saves an uploaded document and records it as a print line of an order. GetOrderInfos
 * returns the order total and its lines as JSON. The actions share state through session keys:
 * SessionPrintMac and SessionPrintName hold the printer, and SessionJobId holds the open order,
 * which UploadFile creates on the first upload and reads on later uploads while the session keeps
 * it. Each upload is converted to PDF where needed so its pages can be counted, then stored as a
 * y_orderinfo row, after which UpdateOrder's int result, in fen, is shown as yuan.
 */
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Controllers
{
    /// <summary>
    /// 文档处理
    /// </summary>
    public partial class DoController : Controller
    {
        #region 文件打印
        /// <summary>
        /// Renders the print page for the printer held in session and shows the current order
        /// amount when an open order exists. It needs no order: without one the page still renders,
        /// with a zero amount.
        /// </summary>
        public ActionResult FilePrint()
        {
            // Any exception from session or database access sends the user to /Do/Index instead of
            // showing an error page.
            try
            {
                // A printer must be chosen before printing, so a missing printer MAC in session
                // redirects to the printer selection page.
                if (string.IsNullOrEmpty(SessionHelper.Get(SessionPrintMac)))
                {
                    return Redirect("/Do/SelectPrinter");
                }
                using (var pc = new SPContext())
                {
                    // The MAC and display name come from the session values set when the printer
                    // was selected.
                    ViewBag.PrintMac = SessionHelper.Get(SessionPrintMac);
                    ViewBag.PrintName = SessionHelper.Get(SessionPrintName);

                    // This default is what the view shows when there is no open order or its row
                    // cannot be found.
                    ViewBag.Monry = "￥0";

                    // The IsInt check runs before int.Parse, so a non-numeric session value falls
                    // through to the default amount rather than throwing.
                    if (!string.IsNullOrEmpty(SessionHelper.Get(SessionJobId)) && SessionHelper.Get(SessionJobId).IsInt())
                    {
                        var JobId = int.Parse(SessionHelper.Get(SessionJobId));
                        // FirstOrDefault yields null when the session refers to an order that no
                        // longer exists; the page then keeps the zero amount.
                        var query = pc.y_order.FirstOrDefault(m => m.Id == JobId);
                        if (query != null)
                        {
                            // UpdateOrder is called for the order here, but the amount shown below
                            // is read from the row fetched on the line above.
                            this.UpdateOrder(JobId);

                            //获取订单信息
                            var orderinfo = query;
                            int sum = orderinfo.Money; //以分为单位
                            // A negative stored amount is clamped to zero so the page never shows
                            // a negative price.
                            if (sum < 0)
                            {
                                sum = 0;
                            }
                            // The amount is in fen and is divided by 100 to give yuan with two
                            // decimals. For example, 1234 becomes "￥12.34" and 5 becomes "￥0.05".
                            ViewBag.Monry = string.Format("￥{0:0.00}", Convert.ToDouble((sum)) / 100);
                        }
                    }
                    return View();
                }
            }
            catch
            {

                return Redirect("/Do/Index");
            }
        }

        /// <summary>
        /// JSON form of the order summary, used by the page after it loads. Unlike FilePrint, the
        /// amount here is UpdateOrder's return value, not the stored Money field.
        /// </summary>
        public JsonResult GetOrderInfos()
        {
            using (SPContext pc = new SPContext())
            {
                // The open order is found only through SessionJobId. A missing or non-numeric
                // value goes straight to the failure reply at the end.
                if (!string.IsNullOrEmpty(SessionHelper.Get(SessionJobId)) && SessionHelper.Get(SessionJobId).IsInt())
                {
                    var JobId = int.Parse(SessionHelper.Get(SessionJobId));
                    y_order _orderinfo = pc.y_order.FirstOrDefault(m => m.Id == JobId);
                    if (_orderinfo != null)
                    {
                        // UpdateOrder returns the order amount in fen, and negative results are
                        // clamped to zero. For example, -20 is shown as "￥0.00".
                        int sum = this.UpdateOrder(_orderinfo.Id); //以分为单位
                        if (sum < 0)
                        {
                            sum = 0;
                        }

                        // state true tells the caller an order exists. msg carries the formatted
                        // yuan amount, and obj carries the order lines from the int overload of
                        // GetOrderInfos. AllowGet lets the reply be fetched with a GET request.
                        return Json(new JsonMsg()
                        {
                            state = true,
                            msg = string.Format("￥{0:0.00}", Convert.ToDouble((sum)) / 100),
                            obj = GetOrderInfos(_orderinfo.Id)

                        }, JsonRequestBehavior.AllowGet);
                    }
                }
                // Returned both when no order is in session and when the session's order id has no
                // row.
                return Json(new JsonMsg() { state = false, msg = "未上传文件" }, JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <returns></returns>
        public JsonResult UploadFile()
        {
            // Only logged-in users may upload; otherwise the reply at the end asks the user to
            // refresh. The checks run in a fixed order, and each failure returns its own JSON
            // message: file present, upload directory exists, extension allowed, size under the
            // limit. Only then is the file saved and the order written.
            if (PubVar.UserIsLogin())
            {
                using (SPContext pc = new SPContext())
                {
                    // The user is looked up from the OpenId kept in session, and its Id goes into
                    // file names and order numbers.
                    web_user _user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    // These page size, colour and duplex defaults apply when no printer is chosen,
                    // or when the chosen printer has no price row.
                    var printPrice = new bb<string, string, string>("A4", "黑白", "单面");
                    //判断是否选择课外打印机
                    if (!string.IsNullOrEmpty(SessionHelper.Get(SessionPrintMac)))
                    {
                        // This printer lookup runs outside the try block below, so its failures
                        // are not caught by the upload error handler.
                        string printMac = SessionHelper.Get(SessionPrintMac);
                        x_syvenia_printers print = pc.x_syvenia_printers.FirstOrDefault(m => m.Mac == printMac);
                        if (print != null)
                        {
                            // When a printer has several price rows, the one with the lowest Id
                            // supplies the default page size, colour and duplex for new lines.
                            var price = pc.x_printprice.Where(m => m.PrintId == print.Id).OrderBy(m => m.Id).FirstOrDefault();
                            if (price != null)
                            {
                                printPrice = new bb<string, string, string>(price.PageSize, price.PrintColor, price.Duplex);
                            }
                        }
                    }

                    // From here on, any exception is logged and turned into a generic busy message
                    // instead of propagating.
                    try
                    {
                        // The file must be posted in the form field named "Img_btn".
                        HttpPostedFileBase __file = Request.Files["Img_btn"];
                        // An empty file name means the field was sent without a chosen file; that
                        // case gets the same reply as a missing field.
                        if (__file != null && __file.FileName != "")
                        {
                            // UploadPath is an application-relative setting. Its mapped physical
                            // directory must already exist, because only the per-day subfolder
                            // below is created automatically.
                            string FileDir = Server.MapPath(ConfigHelper.GetConfigString("UploadPath"));//文件存放路径

                            if (Directory.Exists(FileDir))
                            {

                                var name = __file.FileName;
                                // GetExtension returns null only for a null path, so a missing
                                // extension normally reaches the whitelist as an empty string and
                                // is rejected there.
                                var _extension = Path.GetExtension(name);
                                if (_extension != null)
                                {
                                    // Lower-casing lets names such as "REPORT.PDF" match the
                                    // lower-case whitelist and the branches below.
                                    var extension = _extension.ToLower();
                                    // Only these extensions are accepted, and each one has a
                                    // matching branch below that sets the page count and the PDF
                                    // path.
                                    string[] arrFIle = ".pdf,.txt,.png,.jpg,.gif,.bmp,.jpeg,.doc,.docx,.docm,.dot,.ppt,.pptx,.pptm,.xls,.xlsb,.xlsm,.xlsx".Split(',');
                                    if (arrFIle.Contains(extension))
                                    {
                                        if (__file.InputStream != null)
                                        {
                                            // The size limit comes from the ImageSize setting and
                                            // the comparison is strict. A file exactly at the
                                            // limit is rejected with the size message.
                                            if (__file.InputStream != null && __file.InputStream.Length < ConfigHelper.GetConfigInt("ImageSize"))
                                            {
                                                // Invariant culture keeps the day folder name in
                                                // Gregorian digits whatever the server culture is.
                                                string _year = DateTime.Now.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);

                                                // Uploads are grouped into one "Do/<yyyyMMdd>/"
                                                // folder per day beneath the upload root.
                                                FileDir += "Do/" + _year + "/";

                                                if (!Directory.Exists(FileDir))
                                                {
                                                    Directory.CreateDirectory(FileDir);
                                                }
                                                // Stored names are built from the user Id, an
                                                // underscore, a timestamp down to ten-thousandths of
                                                // a second, and the lower-cased extension. The
                                                // user's own file name is kept only in the FileName
                                                // column.
                                                string _fileiname = string.Format("{0}_{1}{2}", _user.Id, DateTime.Now.ToString("yyyyMMddHHmmssffff", DateTimeFormatInfo.InvariantInfo), extension);
                                                var filepath = FileDir + _fileiname;
                                                // PathDir is the application-relative form saved to
                                                // the database, while filepath is the physical path
                                                // used for reading and writing on disk.
                                                string PathDir = ConfigHelper.GetConfigString("UploadPath") + "Do/" + _year + "/" + _fileiname;
                                                // The file is written before any conversion, so it
                                                // stays on disk even when a later step returns an
                                                // error.
                                                __file.SaveAs(filepath);

                                                // An order already open in session receives this
                                                // file as a new line; otherwise the else branch
                                                // creates the order first.
                                                if (!string.IsNullOrEmpty(SessionHelper.Get(SessionJobId)) && SessionHelper.Get(SessionJobId).IsInt())
                                                {
                                                    var JobId = int.Parse(SessionHelper.Get(SessionJobId));

                                                    // pages stays 1 for images, which have no PDF to
                                                    // count. pdffile stays empty unless a branch below
                                                    // sets it.
                                                    var pages = 1;
                                                    var pdffile = "";

                                                    // A PDF is counted directly and also serves as its
                                                    // own print file.
                                                    if (extension == ".pdf")
                                                    {
                                                        // The reader is closed explicitly once the page
                                                        // count has been read.
                                                        iTextSharp.text.pdf.PdfReader pdfReader = new iTextSharp.text.pdf.PdfReader(filepath);
                                                        pages = pdfReader.NumberOfPages;
                                                        pdfReader.Close();
                                                        pdffile = PathDir;
                                                    }

                                                    // A text file is rendered into a new A4 PDF, one
                                                    // paragraph per line, and that PDF's pages are
                                                    // counted.
                                                    if (extension == ".txt")
                                                    {
                                                        // Lines are read as UTF-8, and a file with no lines
                                                        // is rejected before any PDF is created.
                                                        string[] readText = System.IO.File.ReadAllLines(filepath, System.Text.Encoding.GetEncoding("utf-8"));
                                                        if (readText.Length == 0)
                                                        {
                                                            return Json(new JsonMsg() { state = false, msg = "文件内容为空！" }, JsonRequestBehavior.AllowGet);
                                                        }

                                                        // A4 page with a 50-point left margin and 20-point
                                                        // right, top and bottom margins.
                                                        iTextSharp.text.Document doc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4, 50, 20, 20, 20);
                                                        //创建PDF文件路径  
                                                        var PDFpath = PathDir.Replace(extension, ".pdf");
                                                        //创建PDF文档  
                                                        iTextSharp.text.pdf.PdfWriter.GetInstance(doc, new FileStream(Server.MapPath(string.Format("~{0}", PDFpath)), FileMode.Create));
                                                        //打开文本  
                                                        doc.Open();

                                                        #region 读取文件
                                                        // The font file is loaded from the application's
                                                        // Assets folder. Identity-H with embedding enabled
                                                        // lets Chinese characters render in the generated
                                                        // PDF.
                                                        var arr_ = "/Assets/fonts/MicrosoftYaHei.ttf";
                                                        //获取指定字体
                                                        iTextSharp.text.pdf.BaseFont bfChinese = iTextSharp.text.pdf.BaseFont.CreateFont(Server.MapPath(string.Format("~{0}", arr_)), "Identity-H", true);

                                                        //自定义字体风格  
                                                        iTextSharp.text.Font titleFont = new iTextSharp.text.Font(bfChinese, 11f, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black);
                                                        //附件行数据  
                                                        foreach (var text in readText)
                                                        {
                                                            // Each input line becomes its own paragraph, so the
                                                            // text's line breaks are kept in the PDF.
                                                            iTextSharp.text.Paragraph Ptext = new iTextSharp.text.Paragraph(text, titleFont); //将数据装入到新的段落
                                                            doc.Add(Ptext);
                                                        }
                                                        #endregion

                                                        // Closing the document finishes writing the PDF,
                                                        // which must happen before it can be reopened to
                                                        // count its pages.
                                                        doc.Close();

                                                        // The generated PDF is reopened from disk to read
                                                        // its page count. The "~" prefix maps PDFpath from
                                                        // the application root.
                                                        using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(Server.MapPath(string.Format("~{0}", PDFpath))))
                                                        {
                                                            pages = reader.NumberOfPages;
                                                        }
                                                        pdffile = PDFpath;
                                                    }

                                                    // Images keep a page count of 1 and point pdffile at
                                                    // the image itself, since no conversion is done.
                                                    if (extension == ".png" || extension == ".jpg" || extension == ".gif" || extension == ".bmp" || extension == ".jpeg")
                                                    {
                                                        pdffile = PathDir;
                                                    }

                                                    // Word files are converted by FileTransform into a
                                                    // PDF beside the original, and that PDF's pages are
                                                    // counted. For example, "7_<stamp>.docx" gets
                                                    // "7_<stamp>.pdf".
                                                    if (extension == ".doc" || extension == ".docx" || extension == ".docm" || extension == ".dot")
                                                    {
                                                        var PDFpath = PathDir.Replace(extension, ".pdf");
                                                        FileTransform.WordToPdf(filepath, Server.MapPath(string.Format("~{0}", PDFpath)));
                                                        using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(Server.MapPath(string.Format("~{0}", PDFpath))))
                                                        {
                                                            pages = reader.NumberOfPages;
                                                        }
                                                        pdffile = PDFpath;
                                                    }

                                                    // PowerPoint files follow the same
                                                    // convert-then-count steps as Word files.
                                                    if (extension == ".ppt" || extension == ".pptx" || extension == ".pptm")
                                                    {
                                                        var PDFpath = PathDir.Replace(extension, ".pdf");
                                                        FileTransform.PptToPdf(filepath, Server.MapPath(string.Format("~{0}", PDFpath)));
                                                        using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(Server.MapPath(string.Format("~{0}", PDFpath))))
                                                        {
                                                            pages = reader.NumberOfPages;
                                                        }
                                                        pdffile = PDFpath;
                                                    }

                                                    // Excel files follow the same convert-then-count
                                                    // steps, writing the PDF beside the original.
                                                    if (extension == ".xls" || extension == ".xlsb" || extension == ".xlsm" || extension == ".xlsx")
                                                    {
                                                        var PDFpath = PathDir.Replace(extension, ".pdf");
                                                        FileTransform.ExcelToPdf(filepath, Server.MapPath(string.Format("~{0}", PDFpath)));
                                                        using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(Server.MapPath(string.Format("~{0}", PDFpath))))
                                                        {
                                                            pages = reader.NumberOfPages;
                                                        }
                                                        pdffile = PDFpath;
                                                    }

                                                    // New lines default to printing every page once, one
                                                    // page per side, in portrait ("纵向"), using the
                                                    // printer defaults chosen above. Price and Money
                                                    // start at 0, and JobFlag and BackPages start at 0.
                                                    // OrderInfoNo is "F" followed by the current second
                                                    // and the user Id.
                                                    y_orderinfo _orderinfo = new y_orderinfo()
                                                    {
                                                        OrderId = JobId,
                                                        OrderInfoNo = string.Format("F{0:yyyyMMddHHmmss}{1}", DateTime.Now, _user.Id),
                                                        FileName = name,
                                                        FileType = extension.Replace(".", ""),
                                                        FilePath = PathDir,
                                                        PdfFilePath = pdffile,
                                                        AllPage = pages,
                                                        UploadTime = DateTime.Now,
                                                        PrintStartPage = 1,
                                                        PrintEndPage = pages,
                                                        PrintCopies = 1,
                                                        PagerType = printPrice.PagerType,
                                                        PagerColor = printPrice.PagerColor,
                                                        PagerDuplex = printPrice.PagerDuplex,
                                                        PagerDirection = "纵向",
                                                        PagerMulti = 1,
                                                        JobFlag = 0,
                                                        BackPages = 0,
                                                        JobCreatTime = DateTime.Now,
                                                        Price = 0,
                                                        Money = 0,
                                                        Pages = 0,
                                                    };

                                                    // Pages in the selected range, inclusive. With the
                                                    // defaults set above, this is the whole document.
                                                    var pageindex = (_orderinfo.PrintEndPage - _orderinfo.PrintStartPage) + 1;  //打印的总页数
                                                    // Ceiling division by PagerMulti gives the number of
                                                    // page faces. For example, 7 pages with PagerMulti 2
                                                    // gives 4, and with PagerMulti 1 gives 7.
                                                    var sumpages = pageindex % (int)_orderinfo.PagerMulti == 0 ? pageindex / (int)_orderinfo.PagerMulti : (pageindex / (int)_orderinfo.PagerMulti) + 1;
                                                    // For the duplex value "双面", faces are halved with
                                                    // rounding up to give sheets. For example, 7 faces
                                                    // become 4 sheets.
                                                    if (_orderinfo.PagerDuplex == "双面")
                                                    {
                                                        sumpages = sumpages % 2 == 0 ? sumpages / 2 : (sumpages / 2) + 1;
                                                    }
                                                    _orderinfo.Pages = sumpages;

                                                    // The line is saved before UpdateOrder is called, so
                                                    // the order's recalculation can include it.
                                                    pc.y_orderinfo.Add(_orderinfo);
                                                    pc.SaveChanges();

                                                    // UpdateOrder's int result, in fen, is the amount
                                                    // returned to the client. Negative values are shown
                                                    // as zero.
                                                    int sum = this.UpdateOrder(JobId); //以分为单位
                                                    if (sum < 0)
                                                    {
                                                        sum = 0;
                                                    }


                                                    // The reply has the same shape as GetOrderInfos, so
                                                    // the page can refresh its total and list from
                                                    // either call.
                                                    return Json(new JsonMsg()
                                                    {
                                                        state = true,
                                                        msg = string.Format("￥{0:0.00}", Convert.ToDouble((sum)) / 100),
                                                        obj = GetOrderInfos(JobId)
                                                    }, JsonRequestBehavior.AllowGet);
                                                }
                                                else
                                                {
                                                    #region 订单信息
                                                    // The entrance id defaults to 0. Any missing,
                                                    // non-numeric or failing session value leaves it at
                                                    // 0 instead of aborting the upload.
                                                    var CallUpId = 0;
                                                    try
                                                    {
                                                        var _sessioncallid = SessionHelper.Get(PubVar.SessionEntranceApp);
                                                        if (!string.IsNullOrEmpty(_sessioncallid) && _sessioncallid.IsInt())
                                                        {
                                                            CallUpId = int.Parse(_sessioncallid);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        CallUpId = 0;
                                                    }
                                                    // The new order starts with zero counts, prices and
                                                    // money and OrderFlag 0. PrintNo is the printer MAC
                                                    // from session, which may be empty when no printer
                                                    // was chosen. OrderNo is "JD" followed by the
                                                    // current second and the user Id.
                                                    var _orderinfo = new y_order()
                                                    {
                                                        UserId = _user.Id,
                                                        OrderNo = string.Format("JD{0:yyyyMMddHHmmss}{1}", DateTime.Now, _user.Id),
                                                        PrintNo = SessionHelper.Get(SessionPrintMac),
                                                        CouponId = 0,
                                                        BlackPrintPages = 0,
                                                        BlackOfferPages = 0,
                                                        ColorPrintPages = 0,
                                                        BlackPrice = 0,
                                                        ColorPrice = 0,
                                                        Money = 0,
                                                        CreatTime = DateTime.Now,
                                                        OrderFlag = 0,
                                                        UpdateTime = DateTime.Now,
                                                        Entranceid = CallUpId,
                                                    };
                                                    pc.y_order.Add(_orderinfo);
                                                    // Only after a successful save does the order carry
                                                    // its database Id. That Id is stored in session so
                                                    // later uploads and GetOrderInfos reuse this order,
                                                    // and it links the new line below.
                                                    if (pc.SaveChanges() > 0)
                                                    {
                                                        //保存SESSION
                                                        SessionHelper.Add(SessionJobId, _orderinfo.Id.ToString(), 30);

                                                        // From here, the conversion and page counting match
                                                        // the existing-order branch above, applied to the
                                                        // newly created order.
                                                        var pages = 1;
                                                        var pdffile = "";

                                                        // A PDF is counted directly and used as its own
                                                        // print file.
                                                        if (extension == ".pdf")
                                                        {
                                                            iTextSharp.text.pdf.PdfReader pdfReader = new iTextSharp.text.pdf.PdfReader(filepath);
                                                            pages = pdfReader.NumberOfPages;
                                                            pdfReader.Close();
                                                            pdffile = PathDir;
                                                        }

                                                        // A text file becomes an A4 PDF with one paragraph
                                                        // per line, using the same font and margins as
                                                        // above.
                                                        if (extension == ".txt")
                                                        {
                                                            string[] readText = System.IO.File.ReadAllLines(filepath, System.Text.Encoding.GetEncoding("utf-8"));
                                                            if (readText.Length == 0)
                                                            {
                                                                // This empty-file reply comes after the new order
                                                                // has already been saved and put in session.
                                                                return Json(new JsonMsg() { state = false, msg = "文件内容为空！" }, JsonRequestBehavior.AllowGet);
                                                            }

                                                            // The document margins, the font embedding and the
                                                            // closing order are the same as in the
                                                            // existing-order branch.
                                                            iTextSharp.text.Document doc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4, 50, 20, 20, 20);
                                                            //创建PDF文件路径  
                                                            var PDFpath = PathDir.Replace(extension, ".pdf");
                                                            //创建PDF文档  
                                                            iTextSharp.text.pdf.PdfWriter.GetInstance(doc, new FileStream(Server.MapPath(string.Format("~{0}", PDFpath)), FileMode.Create));
                                                            //打开文本  
                                                            doc.Open();

                                                            #region 读取文件
                                                            var arr_ = "/Assets/fonts/MicrosoftYaHei.ttf";
                                                            //获取指定字体
                                                            iTextSharp.text.pdf.BaseFont bfChinese = iTextSharp.text.pdf.BaseFont.CreateFont(Server.MapPath(string.Format("~{0}", arr_)), "Identity-H", true);

                                                            //自定义字体风格  
                                                            iTextSharp.text.Font titleFont = new iTextSharp.text.Font(bfChinese, 11f, iTextSharp.text.Font.NORMAL, iTextSharp.text.BaseColor.Black);
                                                            //附件行数据  
                                                            foreach (var text in readText)
                                                            {
                                                                iTextSharp.text.Paragraph Ptext = new iTextSharp.text.Paragraph(text, titleFont); //将数据装入到新的段落
                                                                doc.Add(Ptext);
                                                            }
                                                            #endregion

                                                            doc.Close();

                                                            using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(Server.MapPath(string.Format("~{0}", PDFpath))))
                                                            {
                                                                pages = reader.NumberOfPages;
                                                            }
                                                            pdffile = PDFpath;
                                                        }

                                                        // Images keep one page and print from the image file
                                                        // itself.
                                                        if (extension == ".png" || extension == ".jpg" || extension == ".gif" || extension == ".bmp" || extension == ".jpeg")
                                                        {
                                                            pdffile = PathDir;
                                                        }

                                                        // Office files (Word here, then PowerPoint and
                                                        // Excel) are converted to a sibling PDF by
                                                        // FileTransform, then that PDF is counted.
                                                        if (extension == ".doc" || extension == ".docx" || extension == ".docm" || extension == ".dot")
                                                        {
                                                            var PDFpath = PathDir.Replace(extension, ".pdf");
                                                            FileTransform.WordToPdf(filepath, Server.MapPath(string.Format("~{0}", PDFpath)));
                                                            using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(Server.MapPath(string.Format("~{0}", PDFpath))))
                                                            {
                                                                pages = reader.NumberOfPages;
                                                            }
                                                            pdffile = PDFpath;
                                                        }

                                                        if (extension == ".ppt" || extension == ".pptx" || extension == ".pptm")
                                                        {
                                                            var PDFpath = PathDir.Replace(extension, ".pdf");
                                                            FileTransform.PptToPdf(filepath, Server.MapPath(string.Format("~{0}", PDFpath)));
                                                            using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(Server.MapPath(string.Format("~{0}", PDFpath))))
                                                            {
                                                                pages = reader.NumberOfPages;
                                                            }
                                                            pdffile = PDFpath;
                                                        }

                                                        if (extension == ".xls" || extension == ".xlsb" || extension == ".xlsm" || extension == ".xlsx")
                                                        {
                                                            var PDFpath = PathDir.Replace(extension, ".pdf");
                                                            FileTransform.ExcelToPdf(filepath, Server.MapPath(string.Format("~{0}", PDFpath)));
                                                            using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(Server.MapPath(string.Format("~{0}", PDFpath))))
                                                            {
                                                                pages = reader.NumberOfPages;
                                                            }
                                                            pdffile = PDFpath;
                                                        }


                                                        // This line takes the same defaults as in the
                                                        // existing-order branch and is linked to the order
                                                        // created just above.
                                                        y_orderinfo _orderinfo1 = new y_orderinfo()
                                                        {
                                                            OrderId = _orderinfo.Id,
                                                            OrderInfoNo = string.Format("F{0:yyyyMMddHHmmss}{1}", DateTime.Now, _user.Id),
                                                            FileName = name,
                                                            FileType = extension.Replace(".", ""),
                                                            FilePath = PathDir,
                                                            PdfFilePath = pdffile,
                                                            AllPage = pages,
                                                            UploadTime = DateTime.Now,
                                                            PrintStartPage = 1,
                                                            PrintEndPage = pages,
                                                            PrintCopies = 1,
                                                            PagerType = printPrice.PagerType,
                                                            PagerColor = printPrice.PagerColor,
                                                            PagerDuplex = printPrice.PagerDuplex,
                                                            PagerDirection = "纵向",
                                                            PagerMulti = 1,
                                                            JobFlag = 0,
                                                            BackPages = 0,
                                                            JobCreatTime = DateTime.Now,
                                                            Price = 0,
                                                            Money = 0,
                                                            Pages = 0,
                                                        };

                                                        // Same sheet calculation as above: inclusive page
                                                        // range, ceiling-divided by PagerMulti, then halved
                                                        // with rounding up for "双面".
                                                        var pageindex = (_orderinfo1.PrintEndPage - _orderinfo1.PrintStartPage) + 1;  //打印的总页数
                                                        var sumpages = pageindex % (int)_orderinfo1.PagerMulti == 0 ? pageindex / (int)_orderinfo1.PagerMulti : (pageindex / (int)_orderinfo1.PagerMulti) + 1;
                                                        if (_orderinfo1.PagerDuplex == "双面")
                                                        {
                                                            sumpages = sumpages % 2 == 0 ? sumpages / 2 : (sumpages / 2) + 1;
                                                        }
                                                        _orderinfo1.Pages = sumpages;

                                                        // Saving the line before UpdateOrder lets the new
                                                        // order's total include it.
                                                        pc.y_orderinfo.Add(_orderinfo1);
                                                        pc.SaveChanges();


                                                        // The amount comes back in fen and is clamped at
                                                        // zero before being formatted as yuan.
                                                        int sum = this.UpdateOrder(_orderinfo.Id); //以分为单位
                                                        if (sum < 0)
                                                        {
                                                            sum = 0;
                                                        }

                                                        // obj lists the new order's lines through the int
                                                        // overload of GetOrderInfos.
                                                        return Json(new JsonMsg()
                                                        {
                                                            state = true,
                                                            msg = string.Format("￥{0:0.00}", Convert.ToDouble((sum)) / 100),
                                                            obj = GetOrderInfos(_orderinfo.Id)
                                                        }, JsonRequestBehavior.AllowGet);
                                                    }
                                                    // Reached when SaveChanges reports no rows written
                                                    // for the new order. No line is added and the
                                                    // session is left unchanged.
                                                    return Json(new JsonMsg() { state = false, msg = "服务器繁忙，请稍后再试！" }, JsonRequestBehavior.AllowGet);
                                                    #endregion

                                                }


                                            }
                                        }
                                        // Returned when the size check fails, or when no input
                                        // stream is available.
                                        return Json(new JsonMsg() { state = false, msg = "最大只能上传100M的文件" }, JsonRequestBehavior.AllowGet);
                                    }
                                    // The extension is not in the whitelist.
                                    return Json(new JsonMsg() { state = false, msg = "文件格式错误" }, JsonRequestBehavior.AllowGet);
                                }
                                // The file name had no extension that GetExtension could return.
                                return Json(new JsonMsg() { state = false, msg = "请选择要上传的文档" }, JsonRequestBehavior.AllowGet);
                            }
                            // The mapped UploadPath directory is missing, so nothing is saved.
                            return Json(new JsonMsg() { state = false, msg = "上传目录不存在" }, JsonRequestBehavior.AllowGet);
                        }
                        // No file was posted in "Img_btn", or it was posted with an empty name.
                        return Json(new JsonMsg() { state = false, msg = "请选择要上传的文档" }, JsonRequestBehavior.AllowGet);
                    }
                    catch (Exception e)
                    {
                        // The full exception text is logged under the "其他" error type before a
                        // generic reply is sent.
                        FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【文件上传错误】：{0}", e));
                        return Json(new JsonMsg() { state = false, msg = "服务器繁忙，刷新后重试！" }, JsonRequestBehavior.AllowGet);
                    }
                }
            }

            // Shown whenever PubVar reports no logged-in user, for example after the session has
            // expired.
            return Json(new JsonMsg() { state = false, msg = "用户登录信息过期，请刷新该页面！" }, JsonRequestBehavior.AllowGet);
        }
        #endregion


    }
}
