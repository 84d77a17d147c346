/*
 * Re-sends one stored print file to a remote print service when an administrator asks. The action
 * looks up a print-order detail row by its id and then its parent order, and reads the detail's
 * file from disk into memory. It builds multipart form items from the parent's printer number, the
 * detail's page count and copies, and fixed print settings, then posts them. The JSON reply sets
 * the detail's job number, and its state when pages were counted. A print-log row and a text log
 * entry are written before one save. Every failure path returns a JSON result whose success flag
 * is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json;
using App.Utils;
using EntityFramework.Extensions;
using SharePint.Code;
using System.IO;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using LiYinPrint;
using Newtonsoft.Json.Linq;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class OrderController : Controller
    {
        #region 重新打印
        /// <summary>
        /// ValidateInput(false) turns off ASP.NET request validation for this posted action.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult OrderPrint_Action(int id)
        {
            // Nothing is written until the single SaveChanges further down, and the context is
            // disposed on every return path.
            using (var db = new SPContext())
            {
                try
                {
                    // The permission check runs before any database read, so a rejected request
                    // touches no data.
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // The id is the id of a detail (file) row, not an order id.
                    var pon =
                           db.web__userprintorderdetial.FirstOrDefault(m => m.Id== id);
                    if (pon != null)
                    {
                        // The parent order supplies PrinterNo for the form and OrderNo for the
                        // logs.
                        var por =
                            db.web_userprintorder.FirstOrDefault(m => m.Id == pon.OrderId);
                        if (por != null)
                        {
                            // FilesUrl is an app-relative path that MapPath turns into a disk
                            // path; a missing file throws here and the outer catch answers with
                            // the generic system error.
                            var fs = new FileStream(Server.MapPath(pon.FilesUrl), FileMode.Open, FileAccess.Read);
                            var r = new byte[fs.Length];
                            fs.Read(r, 0, Convert.ToInt32(fs.Length));
                            fs.Close();
                            // The bytes are wrapped in a new stream so the form item still has
                            // content after the file is closed.
                            var stream = new MemoryStream(r);
                            var items =
                                new List<FormItemModel>();
                            // The file name is the text after the last slash, so
                            // "/upload/doc/a.pdf" gives "a.pdf"; with no slash, LastIndexOf
                            // returns -1, the count becomes 0 and nothing is removed.
                            items.Add(new FormItemModel
                            { Key = "client_file", Value = "", FileName = pon.FilesUrl.Remove(0, pon.FilesUrl.LastIndexOf('/') + 1), FileContent = stream });
                            items.Add(new FormItemModel { Key = "upload_printer_id", Value = por.PrinterNo });
                            items.Add(new FormItemModel { Key = "upload_user_type", Value = "wxpay" });
                            items.Add(new FormItemModel { Key = "upload_user_id", Value = "oExampleOpenId0000000000000" });
                            // The job prints pages 1 through PrintPage and PrintSum copies, with
                            // fixed A4, black-and-white, single-sided, portrait and
                            // one-page-per-sheet settings; PrintPage 5 and PrintSum 2 print pages
                            // 1–5 twice.
                            items.Add(new FormItemModel
                            {
                                Key = "io_data",
                                Value =
                                    "{\"io_printerid\":\"" + por.PrinterNo +
                                    "\",\"io_usertype\":\"wxpay\",\"io_userid\":\"oExampleOpenId0000000000000\",\"io_setting_page_start\":\"1\",\"io_setting_page_end\":\"" +
                                    pon.PrintPage +
                                    "\",\"io_setting_page_size\":\"A4\",\"io_setting_page_color\":\"黑白\",\"io_setting_page_duplex\":\"单面\",\"io_setting_page_direction\":\"纵向\",\"io_setting_page_multi\":\"1\",\"io_setting_page_copies\":\"" +
                                    pon.PrintSum +
                                    "\"}"
                            });
                            try
                            {
                                // Any failure from here on is logged and reported as a failed
                                // submission rather than as a system error.
                                var rms = PubVar.PostForm(
                                    "https://p.oyewifi.com/v20181217/api/v1/uploadFile.php", items);
                                dynamic rm = Codeplex.Data.DynamicJson.Parse(rms.Trim());
                                // Calling file_pages as a method asks DynamicJson whether the key
                                // exists; only a positive page count sets state 6, while any other
                                // reply still stores the job id.
                                if (rm.file_pages() && Int32.Parse(rm.file_pages.ToString()) > 0)
                                {
                                    pon.PrinterOrderNo = rm.print_job_uuid.ToString();
                                    pon.PrintState = 6;
                                }
                                else
                                {
                                    pon.PrinterOrderNo = rm.print_job_uuid.ToString();
                                }


                                #region 记录打印日志

                                // A missing or non-numeric file_pages makes this parse throw, so
                                // the catch returns before SaveChanges and neither the state
                                // change nor the log row is saved.
                                db.web_printlog.Add(new web_printlog
                                {
                                    OrderNo = por.OrderNo,//订单号
                                    OrderId = pon.Id,//文件订单ID
                                    FilePath = pon.FilesUrl,//文件地址
                                    JobId = rm.print_job_uuid.ToString(),//文印打印任务号
                                    Pages = Int32.Parse(rm.file_pages.ToString()),
                                    Json = rms,//打印接口返回信息
                                    CreatTime = DateTime.Now,
                                });

                                #endregion

                                #region 其他日志

                                // The dynamic values are copied into object locals so
                                // string.Format gets plain arguments.
                                object jobUuid = rm.print_job_uuid.ToString();
                                object filePages = rm.file_pages.ToString();
                                FileCommand.CreateInstance()
                                    .WriteLog(ErrorType.文印,
                                        string.Format(
                                            "【文印-重新打印】：订单号：{0}，打印订单详情ID：{1}，打印文件地址：{2}，打印订单号：{3},处理状态：{4}（大于0为打印成功)【{5}】",
                                            por.OrderNo,
                                            pon.Id,
                                            pon.FilesUrl,
                                            jobUuid,
                                            filePages, rms));

                                #endregion    
                                // One save stores the detail's new job number and state together
                                // with the new log row.
                                db.SaveChanges();
                                return Json(new jsonback(true, "重新打印指令提交成功"));
                            }
                            catch (Exception e)
                            {
                                FileCommand.CreateInstance()
                                    .WriteLog(ErrorType.其他, string.Format("【文印-重新打印】：订单号：{0}，错误信息：【{1}】", por.OrderNo, e));
                                return Json(new jsonback(false, "打印接口任务提交失败"));
                            }
                        }
                        else return Json(new jsonback(false, "订单不存在或订单状态错误！"));
                    }
                    else return Json(new jsonback(false, "订单不存在或订单状态错误！"));
                }
                catch (Exception)
                {
                    // This outer catch covers the lookups and the file read, and it logs nothing.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion
    }
}
