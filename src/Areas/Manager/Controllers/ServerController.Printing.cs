/*
 * Submits a paid print order to a remote printing service from the manager area. The action checks
 * the admin session, loads the order and the project it points to, reads that project's file from
 * disk into memory, and posts it as a multipart form together with the order's print settings. The
 * service's JSON reply decides the outcome: a positive page count stores the job id and page count
 * on the order before the order is handed to Code.PubVar.ServerPrintOrderAdd. All outcomes,
 * failures included, are returned as a jsonback JSON result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class ServerController : Controller
    {
        /// <summary>
        /// 打印订单
        /// </summary>
        public JsonResult OrderPrint_Action(int id)
        {
            // One context serves every lookup and the single SaveChanges call, and it is disposed
            // when the action returns.
            using (var db = new Context.SPContext())
            {
                try
                {
                    // The permission check runs before any database read, so an expired session
                    // learns nothing about the order.
                    if (! Code.PubVar.AdminActionLogin(Request))
                    {
                        return Json(new Code.jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    var order = db.s_printorder.FirstOrDefault(m => m.id == id);
                    // Only orders with payState 1 go on to printing; a missing order or any other
                    // state gets the "not found or unpaid" reply.
                    if (order != null && order.payState == 1)
                    {
                        //获取文件路径
                        var project = db.s_project.FirstOrDefault(m => m.id == order.serverId);
                        // The project is found through order.serverId, and an empty filePath is
                        // treated the same as a missing project.
                        if (project != null && !string.IsNullOrEmpty(project.filePath))
                        {
                            // The whole file is read into a byte buffer and the stream is closed
                            // before the upload, so the form sends only the in-memory copy.
                            var fileStream = new FileStream(Server.MapPath(project.filePath), FileMode.Open, FileAccess.Read);
                            var bufferStream = new byte[fileStream.Length];
                            fileStream.Read(bufferStream, 0, Convert.ToInt32(fileStream.Length));
                            fileStream.Close();
                            var msBytes = new  MemoryStream(bufferStream);
                            
                            //提交打印
                            var io_data = "{\"io_printerid\":\"" + order.mac + "\",\"io_usertype\":\"wxpay\",\"io_userid\":\"" +
                                          "oExampleUser0000000000000000" + "\",\"io_setting_page_start\":\"" +
                                          order.startPage + "\",\"io_setting_page_end\":\"" + order.endPage + "\",\"io_setting_page_size\":\"" + order.pageType + "\",\"io_setting_page_color\":\"" + order.colour + "\",\"io_setting_page_duplex\":\"" + order.duplex + "\",\"io_setting_page_direction\":\"" + order.direction + "\",\"io_setting_page_multi\":\"" + order.multi + "\",\"io_setting_page_copies\":\"" + order.copies + "\"}";
                            // The file part is named after the project with a .pdf extension. The
                            // printer id and user fields are sent both as separate fields and
                            // inside io_data, where every setting is a quoted string, so startPage
                            // 1 becomes "1".
                            var formItems = new List<Code.FormItemModel>
                            {
                                new Code.FormItemModel() {Key = "client_file", Value ="",FileName = $"{project.name}.pdf",FileContent = msBytes},
                                new Code.FormItemModel() {Key = "upload_printer_id", Value = order.mac},
                                new Code.FormItemModel() {Key = "upload_user_type", Value = "wxpay"},
                                new Code.FormItemModel() {Key = "upload_user_id", Value = "oExampleUser0000000000000000"},
                                new Code.FormItemModel() {Key = "io_data", Value = io_data}
                            };
                            // This inner try keeps upload and parse failures apart, logging them
                            // with the order number and returning a distinct message.
                            try
                            {
                                var back = Code.PubVar.PostForm("https://p.oyewifi.com/v20181217/api/v1/uploadFile.php",
                                    formItems, null, null, null, 60000);
                                dynamic obj = Codeplex.Data.DynamicJson.Parse(back.Trim());
                                // Success means the reply has a file_pages member greater than
                                // zero; a reply with file_pages 0 leaves the order's job id and
                                // page count unchanged.
                                if (obj.file_pages() && int.Parse(obj.file_pages.ToString()) > 0)
                                {
                                    order.printJobId = obj.print_job_uuid.ToString();
                                    order.backPages = int.Parse(obj.file_pages.ToString());
                                }
                                //写入日志
                                db.web_printlog.Add(new Context.web_printlog()
                                {
                                    OrderNo = order.orderNo,
                                    OrderId = order.id,
                                    JobId = obj.print_job_uuid.ToString(),
                                    Pages = int.Parse(obj.file_pages.ToString()),
                                    FilePath = project.filePath,
                                    Json = back,
                                    CreatTime = DateTime.Now
                                });
                                // The print log row and the text log line are written whether or
                                // not printing succeeded, so failed submissions are recorded too.
                                Code.PublicCommand.FileCommand.CreateInstance().WriteLog(Code.PublicCommand.ErrorType.订单, $"【考研资料打印】：订单号：{order.orderNo}，打印订单详情ID：{order.id}，打印订单号：{obj.print_job_uuid.ToString()},处理状态：{obj.file_pages.ToString()}（大于0为打印成功)【{back}】【打印参数：{io_data}】");
                                // One save persists the log row together with any job id and page
                                // count set above.
                                db.SaveChanges();
                                // The success test is repeated only after saving, so a failure
                                // still keeps its log entries.
                                if (!(obj.file_pages() && int.Parse(obj.file_pages.ToString()) > 0))
                                {
                                    return Json(new Code.jsonback(false, "打印任务提交失败", null));
                                }

                                // Only orders the service accepted reach this hand-off.
                                Code.PubVar.ServerPrintOrderAdd(order);
                                return Json(new Code.jsonback(true, "任务提交成功", null));
                            }
                            catch (Exception er)
                            {
                                Code.PublicCommand.FileCommand.CreateInstance().WriteLog(Code.PublicCommand.ErrorType.其他, $"【考研资料打印-{order.orderNo}】：{er}");
                                return Json(new Code.jsonback(false, "未知错误，请联系维护人员。", null));
                            }
                        }
                        return Json(new Code.jsonback(false, "文件不存在", null));
                    }
                    return Json(new Code.jsonback(false, "订单不存在或未支付", null));
                }
                catch (Exception)
                {
                    // The outer catch covers database and file errors and returns a generic
                    // message without logging.
                    return Json(new Code.jsonback(false, "系统错误", null));
                }
            }
        }
    }
}
