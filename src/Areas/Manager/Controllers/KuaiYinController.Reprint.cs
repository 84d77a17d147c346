/*
 * Resubmits an already processed quick-print order to the remote print service as a new print job.
 * The action checks the admin login, loads the order, finds its printer from the order id, reads
 * the order's PDF into memory and posts it with the order's print settings as a multipart form.
 * The reply's job id and page count are written back to the order, and a print log row is queued.
 * Both are saved in one SaveChanges call, and every outcome returns a jsonback with a success flag
 * and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using SharePint.Code;
using SharePint.Context;
using System.Data.Entity;
using System.Data.Common;
using System.Data.SqlClient;
using System.Web.Security;
using System.IO;
using SharePint.Code.PublicCommand;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using Codeplex.Data;
using PagedList;
using System.Web;
namespace SharePint.Areas.Manager.Controllers
{
    public partial class KuaiYinController : Controller
    {
        /// <summary>
        /// 快印已处理订单重新打印
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult OrderPrint_Action(int id)
        {
            // Every entity change stays tracked in this context until the single SaveChanges near
            // the end, and the context is disposed on every return path.
            using (SPContext client = new SPContext())
            {
                try
                {
                    // The permission check runs before any database read, so an expired login
                    // touches no data.
                    if (!PubVar.AdminActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // The lookup is by the Id key, not OrderId, and a missing row gets the
                    // not-found message.
                    y_orderinfo info = client.y_orderinfo.FirstOrDefault(m => m.Id == id);
                    if (info != null)
                    {
                        // The printer's Mac value identifies the printer both in the form fields
                        // and inside io_data.
                        x_syvenia_printers print = PubVar.GetSyveniaPrintersByJsOrder(info.OrderId);
                         if (print != null)
                        {
                            // The file read sits outside the inner try, so a missing or unreadable
                            // PDF reaches the outer catch and returns the generic system error.
                            FileStream fsfile = new FileStream(Server.MapPath(info.PdfFilePath), FileMode.Open, FileAccess.Read);
                            byte[] bytes = new byte[fsfile.Length];
                            fsfile.Read(bytes, 0, Convert.ToInt32(fsfile.Length));
                            fsfile.Close();
                            MemoryStream file = new MemoryStream(bytes);//以字符流的形式下载文件

                            // Each setting is sent as a quoted JSON string copied straight from
                            // the order fields.
                            string io_data = "{\"io_printerid\":\"" + print.Mac +
                            "\",\"io_usertype\":\"wxpay\",\"io_userid\":\"openid-placeholder\",\"io_setting_page_start\":\"" + info.PrintStartPage + "\",\"io_setting_page_end\":\"" + info.PrintEndPage + "\",\"io_setting_page_size\":\"" + info.PagerType + "\",\"io_setting_page_color\":\"" + info.PagerColor + "\",\"io_setting_page_duplex\":\"" + info.PagerDuplex + "\",\"io_setting_page_direction\":\"" + info.PagerDirection + "\",\"io_setting_page_multi\":\"" + info.PagerMulti + "\",\"io_setting_page_copies\":\"" + info.PrintCopies + "\"}";

                            // Only the client_file part carries content, named by the order's
                            // FileName. The other parts send the printer and user identity outside
                            // io_data.
                            List<FormItemModel> l = new List<FormItemModel>() 
                            {
                               new FormItemModel(){Key = "client_file",Value = "",FileName = info.FileName,FileContent = file},
                               new FormItemModel(){Key = "upload_printer_id",Value = print.Mac},
                               new FormItemModel(){Key = "upload_user_type",Value = "wxpay"},
                               new FormItemModel(){Key = "upload_user_id",Value = "openid-placeholder"},
                               new FormItemModel(){Key = "io_data",Value = io_data}
                            };

                            try
                            {
                                // The upload waits up to 60000 ms.
                                string str = PubVar.PostForm("https://p.oyewifi.com/v20181217/api/v1/uploadFile.php", l,timeout:60000);

                                dynamic json = DynamicJson.Parse(str.Trim());
                                // With DynamicJson, file_pages() reports whether the member
                                // exists. The job fields change only when it exists and is above
                                // zero, so a reply of "3" sets BackPages to 3 and JobFlag to 1.
                                if (json.file_pages() && int.Parse(json.file_pages.ToString()) > 0)
                                {
                                    info.JobNo = json.print_job_uuid.ToString();
                                    info.BackPages = int.Parse(json.file_pages.ToString());

                                    info.JobCreatTime = DateTime.Now;
                                    info.JobFlag = 1;
                                }

                                // The log row is added even when the page count is zero. Because
                                // it reads print_job_uuid and file_pages unconditionally, a reply
                                // lacking either one throws into the catch below, and nothing is
                                // saved.
                                client.web_printlog.Add(new web_printlog()
                                {
                                    OrderNo = info.OrderInfoNo,
                                    OrderId = info.OrderId,
                                    FilePath = info.PdfFilePath,
                                    JobId = json.print_job_uuid.ToString(),
                                    Pages = int.Parse(json.file_pages.ToString()),
                                    Json = str,
                                    CreatTime = DateTime.Now
                                });

                                FileCommand.CreateInstance().WriteLog(ErrorType.快印服务, string.Format("【极速打印-重新打印】：打印订单号：{0},处理状态：{1}（大于0为打印成功)【{2}】【打印参数：{3}】",
                                    json.print_job_uuid.ToString(), json.file_pages.ToString(),str,io_data));

                                // This one save commits the order update and the log row together.
                                client.SaveChanges();

                                return Json(new jsonback(true, "重新打印指令提交成功"));
                            }
                            catch (Exception err)
                            {
                                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【极速打印-重新打印】：{0}", err));
                                return Json(new jsonback(false, "打印接口任务提交失败"));
                            }
                        }
                        else
                        {
                            return Json(new jsonback(false, "打印机不存在！"));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "订单不存在或订单状态错误！"));
                    }
                }
                catch (Exception)
                {
                    // The exception detail is discarded here, unlike in the inner catch, which
                    // logs it.
                    return Json(new jsonback(false, "系统错误"));
                }
            }

        }
    }
}
