/*
 * Sends the not-yet-submitted documents of a user's order to a remote print service and records
 * the outcome. AddJob finds the order by number and current user, and goes on only when its flag
 * is 1. It then calls KuaiYinPrintOrderAdd on the order and uploads each detail row whose JobFlag
 * is 0 as a multipart form with its page settings. Accepted rows get the returned job id and page
 * count, and every parsed reply is queued as a print log row. One SaveChanges at the end persists
 * all of it together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using SharePint.Code;
using SharePint.Context;

namespace SharePint.Controllers
{

    public partial class DoController : Controller
    {
        

        public ActionResult AddJob(string id)
        {
            // Runs before any lookup and is handed this action's own path, including the order
            // number.
            PubVar.UserLoginState($"/Do/AddJob/{id}");
            // A null or empty id skips every lookup and goes straight to the last error redirect.
            if (!string.IsNullOrEmpty(id))
            {
                using (SPContext db = new SPContext())
                {
                    // Restricting the lookup by the session user's Id means another user's order
                    // number finds nothing.
                    web_user user = SessionHelper.GetSession(PubVar.SessionOpenId).ToString().GetLoginUser();
                    y_order model = db.y_order.FirstOrDefault(m => m.OrderNo == id && m.UserId == user.Id);
                    // A missing order and any flag other than 1 both lead to the same redirect at
                    // the end of this block.
                    if (model != null && model.OrderFlag == 1)
                    {
                        model.KuaiYinPrintOrderAdd();
                        // Any() and the foreach each execute this query, so the rows are read
                        // twice.
                        IQueryable<y_orderinfo> infos = db.y_orderinfo.Where(m => m.OrderId == model.Id);
                        if (infos.Any())
                        {
                            foreach (y_orderinfo item in infos)
                            {
                                // Rows already set to 1 are skipped, so repeating this request
                                // re-sends only documents that were not accepted before.
                                if (item.JobFlag == 0)
                                {
                                    // A failure on one document, its file included, is logged and
                                    // skipped, so the remaining documents still get their upload attempt.
                                    try
                                    {
                                        // MapPath turns the stored relative PDF path into a disk
                                        // path, and the whole file is read into memory.
                                        FileStream stream = new FileStream(Server.MapPath(item.PdfFilePath), FileMode.Open, FileAccess.Read);
                                        byte[] buffer = new byte[stream.Length];
                                        stream.Read(buffer, 0, Convert.ToInt32(stream.Length));
                                        stream.Close();

                                        MemoryStream newstream = new MemoryStream(buffer);
                                        // Each setting from the detail row is written into this
                                        // JSON text as a quoted string value. The same text is
                                        // also sent as the io_data field.
                                        string io = "{\"io_printerid\":\"" + model.PrintNo + "\",\"io_usertype\":\"wxpay\",\"io_userid\":\"oExampleUserOpenId000000000\",\"io_setting_page_start\":\"" + item.PrintStartPage + "\",\"io_setting_page_end\":\"" + item.PrintEndPage + "\",\"io_setting_page_size\":\"" + item.PagerType + "\",\"io_setting_page_color\":\"" + item.PagerColor + "\",\"io_setting_page_duplex\":\"" + item.PagerDuplex + "\",\"io_setting_page_direction\":\"" + item.PagerDirection + "\",\"io_setting_page_multi\":\"" + item.PagerMulti + "\",\"io_setting_page_copies\":\"" + item.PrintCopies + "\"}";
                                        List<FormItemModel> formItems = new List<FormItemModel>()
                                        {
                                            new FormItemModel(){
                                                // Only this entry carries file content; the other
                                                // entries are plain form values.
                                                Key="client_file",
                                                Value="",
                                                FileName=item.FileName,
                                                FileContent=newstream
                                            },
                                            new FormItemModel(){
                                                Key="upload_printer_id",
                                                Value=model.PrintNo
                                            },
                                            new FormItemModel(){
                                                Key="upload_user_type",
                                                Value="wxpay"
                                            },
                                            new FormItemModel(){
                                                Key="upload_user_id",
                                                Value="oExampleUserOpenId000000000"
                                            },
                                            new FormItemModel(){
                                                Key="io_data",
                                                Value=io
                                            }
                                        };
                                        // The reply body is expected to be JSON. The final
                                        // argument, 60000, is the request timeout handed to
                                        // PostForm.
                                        string msg = PubVar.PostForm(
                                            "https://p.oyewifi.com/v20181217/api/v1/uploadFile.php",
                                            formItems,
                                            null, null,
                                            null, 60000);
                                        // Codeplex DynamicJson lets a member be called with no
                                        // arguments to test whether that key exists, which the
                                        // next condition relies on.
                                        dynamic Model = Codeplex.Data.DynamicJson.Parse(msg.Trim());
                                        // The row counts as accepted only if file_pages exists and
                                        // is above zero. For example, a reply of "3" sets
                                        // BackPages to 3 and JobFlag to 1. A reply of "0" leaves
                                        // JobFlag at 0, so the row is tried again on a later
                                        // request.
                                        if (Model.file_pages() && int.Parse(Model.file_pages.ToString()) > 0)
                                        {
                                            item.JobNo = Model.print_job_uuid.ToString();
                                            item.BackPages = int.Parse(Model.file_pages.ToString());
                                            item.JobCreatTime = DateTime.Now;
                                            item.JobFlag = 1;
                                        }
                                        // A log row is queued whether or not the row was accepted.
                                        // Reading file_pages and print_job_uuid here throws if the
                                        // reply lacks them, and that throw is caught below.
                                        db.web_printlog.Add(new web_printlog()
                                        {
                                            OrderNo = item.OrderInfoNo,
                                            OrderId = model.Id,
                                            FilePath = item.PdfFilePath,
                                            JobId = Model.print_job_uuid.ToString(),
                                            Pages = int.Parse(Model.file_pages.ToString()),
                                            Json = msg,
                                            CreatTime = DateTime.Now
                                        });
                                        PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.函数,
                                            string.Format("【极速打印-哦耶打印】：订单号：{0}，打印订单详情ID：{1}，打印订单号：{2},处理状态：{3}（大于0为打印成功)【{4}】【打印参数：{5}】",
                                            model.OrderNo, model.Id, Model.print_job_uuid.ToString(), Model.file_pages.ToString(), msg, io));
                                    }
                                    catch (Exception ex)
                                    {
                                        // The exception is logged against the order number, and
                                        // the loop moves on to the next row.
                                        PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.其他,
                                            string.Format("【极速打印-{0}】：{1}", model.OrderNo, ex));
                                    }
                                }
                            }
                            // Job fields and log rows are only in memory until this call. If it
                            // throws, none of them are stored.
                            db.SaveChanges();

                            // The view is returned even when every upload failed.
                            return View();
                        }
                        return Redirect("/Error/Print/不存在需要打印的文件");
                    }
                    return Redirect("/Error/Print/订单未支付");
                }
            }
            // Only a null or empty id reaches this redirect.
            return Redirect("/Error/Print/订单编号错误");
        }
    }
}
