/*
 * Sends a paid document order to a printer and renders the result view. It loads the logged-in
 * user's order by order number, requires payState 1, and finds the project that holds the file to
 * print. An order whose backPages is already above zero counts as submitted and only renders the
 * view, so a reload does not print twice. Otherwise channel 2 uploads the PDF as a multipart form
 * to a remote print service, and every other channel creates an order and job through the
 * LiYinPrint API and updates the user's printer list. Dispatch errors are logged rather than
 * thrown, so changes are still saved and the view still returned.
 */
using Senparc.Weixin.TenPay.V3;
using SharePint.Code;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using LiYinPrint.Api;
using PagedList;
using Senparc.Weixin.MP.Containers;
using System.Globalization;

namespace SharePint.Controllers
{
    public partial class DocController : Controller
    {
        public ActionResult AddJob(string id)
        {
            // Passes this action's own path so that login handling can come back to the same
            // order.
            PubVar.UserLoginState($"/Doc/AddJob/{id}");
            if (!string.IsNullOrEmpty(id))
            {
                using (var db = new SPContext())
                {
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    // Filtering on userId as well as orderNo means a user can only load their own
                    // orders; another user's number gives null and the unpaid redirect.
                    var order = db.s_printorder.FirstOrDefault(m => m.orderNo == id && m.userId == user.Id);
                    if (order != null && order.payState == 1)
                    {
                        // backPages is set only after a successful submission below, so a positive
                        // value marks a job already sent.
                        if (order.backPages > 0)
                        {
                            return View();
                        }
                        var project = db.s_project.FirstOrDefault(m => m.id == order.serverId);
                        if (project != null && !string.IsNullOrEmpty(project.filePath))
                        {
                            // Called before either channel runs, so it happens even when the print
                            // dispatch later fails.
                            PubVar.ServerPrintOrderAdd(order);
                            if (order.tongdao == 2)
                            {
                                FileStream pdfFile = new FileStream(Server.MapPath(project.filePath), FileMode.Open, FileAccess.Read);
                                // The whole file is read into memory and wrapped in a MemoryStream
                                // so the form upload can send it as the client_file part.
                                byte[] fileBuffer = new byte[pdfFile.Length];
                                pdfFile.Read(fileBuffer, 0, Convert.ToInt32(pdfFile.Length));
                                pdfFile.Close();
                                MemoryStream pdfMs = new MemoryStream(fileBuffer);
                                // Settings are spliced into a JSON string without escaping; for
                                // example startPage 1 and endPage 5 give
                                // "io_setting_page_start":"1","io_setting_page_end":"5".
                                string io_data = @"{""io_printerid"":""" + order.mac + @""",""io_usertype"":""wxpay"",""io_userid"":""oExampleUserId000000000000-x"",""io_setting_page_start"":""" + order.startPage + @""",""io_setting_page_end"":""" + order.endPage + @""",""io_setting_page_size"":""" + order.pageType + @""",""io_setting_page_color"":""" + order.colour + @""",""io_setting_page_duplex"":""" + order.duplex + @""",""io_setting_page_direction"":""" + order.direction + @""",""io_setting_page_multi"":""" + order.multi + @""",""io_setting_page_copies"":""" + order.copies + @"""}";
                                List<FormItemModel> _formItemParamsList = new List<FormItemModel>() {
                                                new FormItemModel() { Key = "client_file", Value = "", FileName = $"{project.name}.pdf", FileContent = pdfMs },
                                                  new FormItemModel() { Key = "upload_printer_id", Value = order.mac },
                                                    new FormItemModel() { Key = "upload_user_type", Value ="wxpay" },
                                                      new FormItemModel() { Key = "upload_user_id", Value ="oExampleUserId000000000000-x" },
                                      new FormItemModel() { Key = "io_data", Value = io_data }
                                        };
                                try
                                {
                                    // Upload waits up to 60000 ms (60 seconds) for the reply.
                                    string retString = PubVar.PostForm("https://p.oyewifi.com/v20181217/api/v1/uploadFile.php", _formItemParamsList, null, null, null, 60000);
                                    dynamic obj = Codeplex.Data.DynamicJson.Parse(retString.Trim());
                                    // With DynamicJson, calling a member as a method tests whether
                                    // that property exists, so the job id and page count are
                                    // stored only when file_pages is present and above zero.
                                    if (obj.file_pages() && int.Parse(obj.file_pages.ToString()) > 0)
                                    {
                                        order.printJobId = obj.print_job_uuid.ToString();
                                        order.backPages = int.Parse(obj.file_pages.ToString());
                                    }
                                    // Added for any reply that parses, even with zero pages; if
                                    // file_pages or print_job_uuid is missing, reading them throws
                                    // and control goes to the catch instead.
                                    db.web_printlog.Add(new web_printlog()
                                    {
                                        OrderNo = order.orderNo,
                                        OrderId = order.id,
                                        FilePath = project.filePath,
                                        JobId = obj.print_job_uuid.ToString(),
                                        Pages = int.Parse(obj.file_pages.ToString()),
                                        Json = retString,
                                        CreatTime = DateTime.Now
                                    });
                                    PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.提示, string.Format("【考研资料打印】：订单号：{0}，打印订单详情ID：{1}，打印订单号：{2},处理状态：{3}（大于0为打印成功)【{4}】【打印参数：{5}】", order.orderNo, order.id, obj.print_job_uuid.ToString(), obj.file_pages.ToString(), retString,
                                          io_data));
                                }
                                catch (Exception e)
                                {
                                    // The exception is logged with the order number and swallowed,
                                    // leaving order fields unchanged so a later visit can try
                                    // again.
                                    PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, string.Format("【考研资料打印-通道2-{0}】：{1}", order.orderNo, e));
                                }
                            }
                            else
                            {
                                try
                                {
                                    // On this channel mac holds a numeric printer id, so a
                                    // non-numeric value throws int.Parse and lands in the catch.
                                    LiYinPrint.Model.Printer printer = LiYinPrint.Api.Query.GetPrinter(int.Parse(order.mac));
                                    if (printer != null)
                                    {
                                        // The result of creating the order is not checked; AddJob
                                        // runs right after it with the same order number.
                                        LiYinPrint.Api.Print.CreateOrder(printer.printingid, printer.printerId, user.unionId, "1001", order.orderNo, 1, order.allPages, 1, order.money, 0, 0, order.money, 1, null, null, null, null, 0);
                                        // The printer fetches the file by URL, built by joining
                                        // WebDomian with the project's relative filePath; payTime
                                        // is sent as "yyyy-MM-dd HH:mm".
                                        LiYinPrint.Model.AddJobResult result = LiYinPrint.Api.Print.AddJob(printer.printingid, printer.printerId, "1001", order.orderNo, project.name, "",
                                            "", "", order.colour, order.pageType, order.direction, order.duplex, order.multi,
                                            order.endPage, order.startPage, order.endPage, order.copies, order.allPages, order.price,
                                            order.money, 2, order.payTime.ToString("yyyy-MM-dd HH:mm"),
                                            $"{WebDomian}{ project.filePath}");
                                        if (result.state)
                                        {
                                            order.printJobId = result.orderNo;
                                            // Here backPages records the order's end page rather
                                            // than a count returned by the service.
                                            order.backPages = order.endPage;
                                        }
                                        // Runs whether or not AddJob succeeded; the pair of user
                                        // and printer number is looked up to update or create the
                                        // user's printer entry.
                                        var wupr = db.web_userprinters.FirstOrDefault(m => m.UerId == user.Id && m.PrinterNo == printer.printerId.ToString());
                                        if (wupr != null)
                                        {
                                            // Sort counts repeat uses: a new entry starts at 0 and
                                            // each later print on the same printer adds 1.
                                            wupr.Sort++;
                                        }
                                        else
                                        {
                                            // Coordinates use the invariant culture so the decimal
                                            // separator is a dot whatever the server's culture.
                                            db.web_userprinters.Add(new web_userprinters() { UerId = user.Id, Sort = 0, PrinterNo = printer.printerId.ToString(), PrinterName = printer.printerName, Lng = printer.lon.ToString(CultureInfo.InvariantCulture), Lat = printer.lat.ToString(CultureInfo.InvariantCulture), PrintPlaceId = printer.printingid.ToString(), PrintPlaceName = printer.printingName, PrintPlaceAddress = printer.address });
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他, string.Format("【考研资料打印-通道1-{0}】：{1}", order.orderNo, e));
                                }
                            }
                            // Saves the order's job id and backPages, the print log and printer
                            // entries together in one call.
                            db.SaveChanges();
                            return View();
                        }
                        else
                        {
                            // Reached when the project is missing or has no file path.
                            return Redirect("/Error/Print/打印文件不存在");
                        }
                    }
                    // Reached when the order is not found for this user or payState is not 1.
                    return Redirect("/Error/Print/订单未支付");
                }
            }
            // Reached when no order number was given.
            return Redirect("/Error/Print/订单编号错误");
        }
    }
}
