/*
 * Sends the files of a paid print order to a remote cloud print service and records the outcome on
 * the order. OyePrint checks the login and loads the order for the session user. While the order
 * is still unprinted, it uploads each document as a multipart form and reads the job id and page
 * count from the JSON reply. For multi-document orders, the comma-separated FileUrl list also
 * holds per-document progress, rewritten as "path|jobId|flag", so a later visit resubmits only the
 * documents not yet accepted. It then raises or creates the user's usage record for the printer
 * and saves its changes with one SaveChanges call at the end.
 */
using Senparc.Weixin.MP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Senparc.Weixin.MP.MvcExtension;

using System.Xml.Linq;

using System.Security.Cryptography;
using Senparc.Weixin.MP.Helpers;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using SharePint.Context;
using LiYinPrint;
using System.Web;
using Newtonsoft.Json;
using Senparc.Weixin.MP.AdvancedAPIs.User;
using Senparc.Weixin.MP.AdvancedAPIs;
using Senparc.Weixin.TenPay.V3;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using System.Dynamic;
using App.Utils;

namespace SharePint.Controllers
{
    public partial class KuaiYinController : Controller
    {
        /// <summary>
        /// Handles a visit for an order id. A null or non-positive id goes to the payment page. A
        /// missing, foreign or unpaid order goes to the error page. Otherwise the print attempt
        /// runs and the default view is returned. Visiting again is how failed documents get
        /// retried, since only PrintState and the FileUrl flags decide what is sent.
        /// </summary>
        public ActionResult OyePrint(int? id)
        {
            //验证登录状态
            PubVar.UserLoginState("/KuaiYin/OyePrint/" + id);
            // One context serves the whole request; order edits, print log rows and the usage
            // record are all tracked here and persisted together at the end.
            using (SPContext db = new SPContext())
            {

                // A null id compares as false here, so it also falls through to the payment
                // redirect below.
                if (id > 0)
                {
                    //获取当前登陆用户
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    //订单信息
                    var order = db.wky_order.FirstOrDefault(m => m.Id == id && m.UserId == user.Id);
                    // Filtering on UserId as well as Id keeps a user from triggering someone
                    // else's order; a miss and an unpaid order both end at the error redirect.
                    if (order != null && order.PayState == (int)payState.已付款)
                    {
                        #region 提交打印
                        //获取打印文档信息
                        string[] arr = order.FileUrl.Split(',');
                        // Entries are separated by commas; in a multi-document order each entry
                        // may later carry a job id and a flag after '|' characters.
                        if (arr.Length > 0)
                        {
                            #region 单一文档
                            // A single document keeps FileUrl as a plain path, and its progress
                            // lives only in PrintState, so no per-entry flags are written.
                            if (arr.Length == 1)
                            {
                                // An already printed order skips the upload, but the paper count
                                // below is still recomputed on each visit.
                                if (order.PrintState == (int)printState.未打印)
                                {
                                    string url = arr[0];
                                    // Server.MapPath turns the stored virtual path into a physical
                                    // one; the whole file is read into memory and wrapped in a
                                    // MemoryStream for the form post.
                                    FileStream fileStream = new FileStream(Server.MapPath(url), FileMode.Open, FileAccess.Read);
                                    //声明Byte类型的数组
                                    byte[] byteArray = new byte[fileStream.Length];
                                    //把关闭读取到的文件内容
                                    fileStream.Read(byteArray, 0, Convert.ToInt32(fileStream.Length));
                                    //关闭流
                                    fileStream.Close();
                                    var memstream = new MemoryStream(byteArray);

                                    List<FormItemModel> formItems = new List<FormItemModel>();
                                    // This is the file part. FileName is the text after the last
                                    // '/', so "/upload/doc/a.pdf" gives "a.pdf". A path with no
                                    // slash is used whole, because LastIndexOf returns -1 and
                                    // nothing is removed.
                                    formItems.Add(new FormItemModel()
                                    {
                                        Key = "client_file",//按服务器要求固定，否则打印失败
                                        Value = "",
                                        FileName = url.Remove(0, url.LastIndexOf('/') + 1),
                                        FileContent = memstream
                                    });
                                    formItems.Add(new FormItemModel()
                                    {
                                        Key = "upload_printer_id",//打印机编号
                                        Value = order.PrinterNo
                                    });
                                    // The user type and user id are sent as fixed literals here
                                    // and repeated again inside io_data.
                                    formItems.Add(new FormItemModel()
                                    {
                                        Key = "upload_user_type",//固定
                                        Value = "wxpay"
                                    });
                                    formItems.Add(new FormItemModel()
                                    {
                                        Key = "upload_user_id",//固定
                                        Value = "UPLOAD_USER_ID"
                                    });
                                    // Print settings travel as one hand-built JSON string: page
                                    // range, size, colour, duplex, direction, multi and copies,
                                    // each quoted as text from the order fields.
                                    formItems.Add(new FormItemModel()
                                    {
                                        Key = "io_data",//非必填
                                        Value = "{\"io_printerid\":\"" + order.PrinterNo + "\",\"io_usertype\":\"wxpay\",\"io_userid\":\"UPLOAD_USER_ID\",\"io_setting_page_start\":\"" + order.PrintStartPage + "\",\"io_setting_page_end\":\"" + order.PrintEndPage + "\",\"io_setting_page_size\":\"" + order.Set_PageSize + "\",\"io_setting_page_color\":\"" + order.Set_PrintColor + "\",\"io_setting_page_duplex\":\"" + order.Set_Duplex + "\",\"io_setting_page_direction\":\"" + order.Set_Direction + "\",\"io_setting_page_multi\":\"" + order.Set_Multi + "\",\"io_setting_page_copies\":\"" + order.PrintSum + "\"}"
                                    });

                                    // Posting, parsing and logging all sit inside this try. An
                                    // exception before the reply is accepted leaves PrintState
                                    // unprinted, so the next visit tries again.
                                    try
                                    {
                                        // PostForm sends the items as a form post to the service's
                                        // upload endpoint and hands back the raw response text.
                                        string str = PubVar.PostForm("https://p.oyewifi.com/v20181217/api/v1/uploadFile.php", formItems);

                                        // The reply is parsed with DynamicJson, so its fields are
                                        // read by name at run time.
                                        dynamic json = Codeplex.Data.DynamicJson.Parse(str.Trim());

                                        // Calling file_pages() as a method asks DynamicJson
                                        // whether the reply defines that field. Only a defined,
                                        // positive page count counts as an accepted job.
                                        if (json.file_pages() && int.Parse(json.file_pages.ToString()) > 0)
                                        {
                                            // The job uuid is kept in XmOrderNo, and the order
                                            // flips to printed with the current time.
                                            order.XmOrderNo = json.print_job_uuid.ToString();
                                            order.PrintState = (int)printState.已打印;
                                            order.PrintTime = DateTime.Now;
                                        }
                                        else
                                        {
                                            // A reply without a positive page count still stores
                                            // its job uuid. The order stays unprinted, so a later
                                            // visit uploads again.
                                            order.XmOrderNo = json.print_job_uuid.ToString();
                                        }
                                        // Each reply that gets this far gets a print log row
                                        // holding the raw JSON, whether or not the job was
                                        // accepted.
                                        db.web_printlog.Add(new web_printlog
                                        {
                                            OrderNo = order.OrderNo,
                                            OrderId = order.Id,
                                            FilePath = order.FileUrl,
                                            JobId = json.print_job_uuid.ToString(),
                                            Pages = int.Parse(json.file_pages.ToString()),
                                            Json = str,
                                            CreatTime = DateTime.Now
                                        });

                                        // Logs the order number, id, job uuid, page count and raw
                                        // reply; per the message text, a page count above zero
                                        // means success.
                                        FileCommand.CreateInstance().WriteLog(ErrorType.错误日志, string.Format("【快印-哦耶打印】：订单号：{0}，打印订单详情ID：{1}，打印订单号：{2},处理状态：{3}（大于0为打印成功)【{4}】", order.OrderNo, order.Id, json.print_job_uuid.ToString(), json.file_pages.ToString(), str));

                                    }
                                    catch (Exception ex)
                                    {
                                        // The exception is written to the file log together with
                                        // the order number.
                                        FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【快印-{0}】：{1}", order.OrderNo, ex));
                                    }
                                }
                                //精确总印刷页数
                                order.PrinterPapers = order.PrintSum * order.PrintEndPage;
                                // PrinterPapers, set just above as copies times end page, is
                                // copied into SuccessPaperCount as text. For example, PrintSum 2
                                // and PrintEndPage 5 give 10 and "10". In this branch it runs even
                                // when the upload was skipped or failed.
                                order.SuccessPaperCount = order.PrinterPapers.ToString();
                            }
                            #endregion
                            #region 多文档
                            else
                            {
                                // With several documents, each entry is handled in turn and the
                                // whole list is rebuilt in ff.
                                if (order.PrintState == (int)printState.未打印)
                                {
                                    // i counts documents known to be accepted, either now or on an
                                    // earlier visit; the order is marked printed only once i
                                    // equals the number of entries.
                                    int i = 0;
                                    // ff collects the rewritten entries, each prefixed with a
                                    // comma that is trimmed when the list is written back.
                                    string ff = "";
                                    foreach (var item in arr)
                                    {
                                        // An entry with no '|' has never been submitted. One with
                                        // fields reads "path|jobId|flag", where flag "1" means
                                        // accepted and "0" means the last attempt was not.
                                        string[] ary = item.Split('|');
                                        if (ary.Length == 1)
                                        {
                                            // Remembering ff's length lets the catch block tell
                                            // whether this document's entry was already appended
                                            // before the failure, so it is not added twice.
                                            int ffLen = ff.Length;
                                            try
                                            {
                                                // This is the same upload as in the single-document
                                                // branch, using this entry's path as the file.
                                                FileStream fileStream = new FileStream(Server.MapPath(ary[0]), FileMode.Open, FileAccess.Read);
                                                //声明Byte类型的数组
                                                byte[] byteArray = new byte[fileStream.Length];
                                                //把关闭读取到的文件内容
                                                fileStream.Read(byteArray, 0, Convert.ToInt32(fileStream.Length));
                                                //关闭流
                                                fileStream.Close();
                                                var memstream = new MemoryStream(byteArray);

                                                List<FormItemModel> formItems = new List<FormItemModel>();
                                                formItems.Add(new FormItemModel()
                                                {
                                                    Key = "client_file",//按服务器要求固定，否则打印失败
                                                    Value = "",
                                                    FileName = ary[0].Remove(0, ary[0].LastIndexOf('/') + 1),
                                                    FileContent = memstream
                                                });
                                                formItems.Add(new FormItemModel()
                                                {
                                                    Key = "upload_printer_id",//打印机编号
                                                    Value = order.PrinterNo
                                                });
                                                formItems.Add(new FormItemModel()
                                                {
                                                    Key = "upload_user_type",//固定
                                                    Value = "wxpay"
                                                });
                                                formItems.Add(new FormItemModel()
                                                {
                                                    Key = "upload_user_id",//固定
                                                    Value = "UPLOAD_USER_ID"
                                                });
                                                formItems.Add(new FormItemModel()
                                                {
                                                    Key = "io_data",//非必填
                                                    Value = "{\"io_printerid\":\"" + order.PrinterNo + "\",\"io_usertype\":\"wxpay\",\"io_userid\":\"UPLOAD_USER_ID\",\"io_setting_page_start\":\"" + order.PrintStartPage + "\",\"io_setting_page_end\":\"" + order.PrintEndPage + "\",\"io_setting_page_size\":\"" + order.Set_PageSize + "\",\"io_setting_page_color\":\"" + order.Set_PrintColor + "\",\"io_setting_page_duplex\":\"" + order.Set_Duplex + "\",\"io_setting_page_direction\":\"" + order.Set_Direction + "\",\"io_setting_page_multi\":\"" + order.Set_Multi + "\",\"io_setting_page_copies\":\"" + order.PrintSum + "\"}"
                                                });
                                                string str = PubVar.PostForm("https://p.oyewifi.com/v20181217/api/v1/uploadFile.php", formItems);

                                                dynamic json = Codeplex.Data.DynamicJson.Parse(str.Trim());

                                                if (json.file_pages() && int.Parse(json.file_pages.ToString()) > 0)
                                                {
                                                    order.XmOrderNo = json.print_job_uuid.ToString();
                                                    // Accepted: the entry becomes "path|jobId|1" and
                                                    // counts toward i.
                                                    ff += string.Format(",{0}|{1}|1", ary[0], json.print_job_uuid.ToString());
                                                    i++;
                                                }
                                                else
                                                {
                                                    order.XmOrderNo = json.print_job_uuid.ToString();
                                                    // Rejected: the entry becomes "path|jobId|0" so the
                                                    // next visit resubmits it, and it keeps the new job
                                                    // id in the meantime.
                                                    ff += string.Format(",{0}|{1}|0", ary[0], json.print_job_uuid.ToString());
                                                }
                                                // FilePath takes order.FileUrl as it stands now.
                                                // After the first document, that already holds the
                                                // entries rewritten so far rather than the original
                                                // list.
                                                db.web_printlog.Add(new web_printlog
                                                {
                                                    OrderNo = order.OrderNo,
                                                    OrderId = order.Id,
                                                    FilePath = order.FileUrl,
                                                    JobId = json.print_job_uuid.ToString(),
                                                    Pages = int.Parse(json.file_pages.ToString()),
                                                    Json = str,
                                                    CreatTime = DateTime.Now
                                                });

                                                FileCommand.CreateInstance().WriteLog(ErrorType.错误日志, string.Format("【快印-哦耶打印】：订单号：{0}，打印订单详情ID：{1}，打印订单号：{2},处理状态：{3}（大于0为打印成功)【{4}】", order.OrderNo, order.Id, json.print_job_uuid.ToString(), json.file_pages.ToString(), str));
                                            }
                                            catch (Exception ex)
                                            {
                                                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【快印-{0}】：{1}", order.OrderNo, ex));
                                                // If nothing was appended for this document, the
                                                // failure came before a reply was handled; the bare
                                                // path is kept so the next visit treats it as never
                                                // submitted.
                                                if (ff.Length == ffLen)
                                                {
                                                    ff += string.Format(",{0}", ary[0]);
                                                }
                                            }
                                            // FileUrl is rewritten after each document, so until
                                            // the loop ends it holds only the entries processed so
                                            // far; nothing reaches the database until SaveChanges.
                                            order.FileUrl = ff.TrimStart(',');
                                            // For example, with three entries of which two are
                                            // accepted, i ends at 2 and the order stays unprinted.
                                            if (i == arr.Length)
                                            {
                                                order.PrintState = (int)printState.已打印;
                                                order.PrintTime = DateTime.Now;
                                            }
                                        }
                                        else
                                        {
                                            // Only a flag of exactly "0" is resubmitted; any other
                                            // flag value is treated as already accepted.
                                            if (ary[2] == "0")
                                            {
                                                #region 调取接口打印
                                                // This plays the same role as above. If the retry
                                                // fails before a reply is handled, the entry is
                                                // restored with its previous job id and flag 0.
                                                int ffLen = ff.Length;
                                                try
                                                {
                                                    FileStream fileStream = new FileStream(Server.MapPath(ary[0]), FileMode.Open, FileAccess.Read);
                                                    //声明Byte类型的数组
                                                    byte[] byteArray = new byte[fileStream.Length];
                                                    //把关闭读取到的文件内容
                                                    fileStream.Read(byteArray, 0, Convert.ToInt32(fileStream.Length));
                                                    //关闭流
                                                    fileStream.Close();
                                                    var memstream = new MemoryStream(byteArray);

                                                    List<FormItemModel> formItems = new List<FormItemModel>();
                                                    formItems.Add(new FormItemModel()
                                                    {
                                                        Key = "client_file",//按服务器要求固定，否则打印失败
                                                        Value = "",
                                                        FileName = ary[0].Remove(0, ary[0].LastIndexOf('/') + 1),
                                                        FileContent = memstream
                                                    });
                                                    formItems.Add(new FormItemModel()
                                                    {
                                                        Key = "upload_printer_id",//打印机编号
                                                        Value = order.PrinterNo
                                                    });
                                                    formItems.Add(new FormItemModel()
                                                    {
                                                        Key = "upload_user_type",//固定
                                                        Value = "wxpay"
                                                    });
                                                    formItems.Add(new FormItemModel()
                                                    {
                                                        Key = "upload_user_id",//固定
                                                        Value = "UPLOAD_USER_ID"
                                                    });
                                                    formItems.Add(new FormItemModel()
                                                    {
                                                        Key = "io_data",//非必填
                                                        Value = "{\"io_printerid\":\"" + order.PrinterNo + "\",\"io_usertype\":\"wxpay\",\"io_userid\":\"UPLOAD_USER_ID\",\"io_setting_page_start\":\"" + order.PrintStartPage + "\",\"io_setting_page_end\":\"" + order.PrintEndPage + "\",\"io_setting_page_size\":\"" + order.Set_PageSize + "\",\"io_setting_page_color\":\"" + order.Set_PrintColor + "\",\"io_setting_page_duplex\":\"" + order.Set_Duplex + "\",\"io_setting_page_direction\":\"" + order.Set_Direction + "\",\"io_setting_page_multi\":\"" + order.Set_Multi + "\",\"io_setting_page_copies\":\"" + order.PrintSum + "\"}"
                                                    });
                                                    // A resubmission posts the file afresh, and the job
                                                    // uuid from this reply replaces the old one in the
                                                    // entry.
                                                    string str = PubVar.PostForm("https://p.oyewifi.com/v20181217/api/v1/uploadFile.php", formItems);

                                                    dynamic json = Codeplex.Data.DynamicJson.Parse(str.Trim());

                                                    if (json.file_pages() && int.Parse(json.file_pages.ToString()) > 0)
                                                    {
                                                        order.XmOrderNo = json.print_job_uuid.ToString();
                                                        ff += string.Format(",{0}|{1}|1", ary[0], json.print_job_uuid.ToString());
                                                        i++;
                                                    }
                                                    else
                                                    {
                                                        order.XmOrderNo = json.print_job_uuid.ToString();
                                                        ff += string.Format(",{0}|{1}|0", ary[0], json.print_job_uuid.ToString());
                                                    }
                                                    db.web_printlog.Add(new web_printlog
                                                    {
                                                        OrderNo = order.OrderNo,
                                                        OrderId = order.Id,
                                                        FilePath = order.FileUrl,
                                                        JobId = json.print_job_uuid.ToString(),
                                                        Pages = int.Parse(json.file_pages.ToString()),
                                                        Json = str,
                                                        CreatTime = DateTime.Now
                                                    });

                                                    FileCommand.CreateInstance().WriteLog(ErrorType.错误日志, string.Format("【快印-哦耶打印】：订单号：{0}，打印订单详情ID：{1}，打印订单号：{2},处理状态：{3}（大于0为打印成功)【{4}】", order.OrderNo, order.Id, json.print_job_uuid.ToString(), json.file_pages.ToString(), str));
                                                }
                                                catch (Exception ex)
                                                {
                                                    FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【快印-{0}】：{1}", order.OrderNo, ex));
                                                    if (ff.Length == ffLen)
                                                    {
                                                        // Restores the previous "path|jobId|0" entry
                                                        // unchanged, so the document stays queued for retry.
                                                        ff += string.Format(",{0}|{1}|0", ary[0], ary[1]);
                                                    }
                                                }
                                                #endregion
                                            }
                                            else
                                            {
                                                // Accepted on an earlier visit: it is counted
                                                // without uploading again and copied through as
                                                // "path|jobId|1".
                                                i++;
                                                ff += string.Format(",{0}|{1}|1", ary[0], ary[1]);
                                            }

                                            // For example, "a.pdf,b.pdf|J1|1,c.pdf|J2|0", where
                                            // a.pdf is accepted as J3 and c.pdf is rejected again
                                            // as J4, becomes "a.pdf|J3|1,b.pdf|J1|1,c.pdf|J4|0"
                                            // with i = 2. PrintState stays unprinted, and the next
                                            // visit sends only c.pdf.
                                            order.FileUrl = ff.TrimStart(',');
                                            if (i == arr.Length)
                                            {
                                                order.PrintState = (int)printState.已打印;
                                                order.PrintTime = DateTime.Now;
                                            }
                                        }
                                    }
                                    //精确总印刷页数
                                    order.PrinterPapers = order.PrintSum * order.PrintEndPage;
                                    // Unlike the single-document branch, the paper count here is
                                    // recomputed only while the order was still unprinted on
                                    // entry.
                                    order.SuccessPaperCount = order.PrinterPapers.ToString();
                                }
                            }
                            #endregion
                        }
                        #endregion
                        #region 更新快印使用记录
                        //更新快印使用记录
                        var info = db.web_userprinters.FirstOrDefault(m => m.UerId == user.Id && m.PrinterNo == order.PrinterNo);
                        // The usage record is keyed by user and printer number. It is touched on
                        // each visit that reaches here for a paid order, whether or not anything
                        // was uploaded.
                        if (info != null)
                        {
                            // Sort acts as a use counter and rises by one per visit.
                            info.Sort = info.Sort + 1;
                        }
                        else
                        {
                            // With no record yet, printer details are looked up by number; if none
                            // come back, no record is created.
                            var d = PubVar.GetOyePrinterInfo(order.PrinterNo);
                            if (d != null)
                            {
                                // Point is split on ','. The first part is stored as Lng and the
                                // second as Lat, so "120.1,30.2" gives Lng "120.1" and Lat "30.2".
                                // New records start with Sort 0.
                                db.web_userprinters.Add(new web_userprinters
                                {
                                    UerId = user.Id,
                                    Sort = 0,
                                    PrinterNo = order.PrinterNo,
                                    PrinterName = d.Name,
                                    Lng = d.Point.Split(',')[0],
                                    Lat = d.Point.Split(',')[1],
                                    PrintPlaceId = d.Id.ToString(),
                                    PrintPlaceName = d.Tel,
                                    PrintPlaceAddress = d.Address
                                });
                            }
                        }
                        #endregion
                        // Persists the order changes, log rows and usage record together; an
                        // exception outside the try blocks would skip this and discard them all.
                        db.SaveChanges();
                        // The view is returned whether the upload succeeded, failed or was
                        // skipped; the outcome shows only through the saved order.
                        return View();
                    }
                    return Redirect("/KuaiYin/Error");
                }
                return Redirect(string.Format("/KuaiYin/OrderPay/{0}", id));
            }
        }
    }
}
