/*
 * Provides the self-service print order screens and endpoints for the logged-in user, plus two
 * callbacks from the external print and scan platform. Page actions check login with a return
 * path, resolve the user from the session open id and load one order filtered by that user. The
 * JSON actions return JsonMsg results for the client pages. The callbacks write the order's
 * integer PrintState and the scan record's ScanState. GetOrderPrintState and Order then read
 * PrintState by value: 6 means finished, 7 to 10 mean interrupted, and lower values mean printing.
 * Each action opens its own SPContext and disposes it before returning.
 */
using System;
using System.Data;
using System.Web.Mvc;
using System.Web;
using SharePint.Code;
using System.Web.Security;
using SharePint.Context;
using System.Collections.Generic;
using Aliyun.Acs.Core.Exceptions;
using System.Linq;
using System.Web.Script.Serialization;
using SharePint.Code.PublicCommand;
using Senparc.Weixin.MP.Helpers;
using Senparc.Weixin.MP.Containers;
using System.Web.WebPages;

namespace SharePint.Controllers
{
    /// <summary>
    /// 自助打印控制器
    /// </summary>
    public partial class KuaiYinController : Controller
    {
        /// <summary>
        /// 打印订单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult PrintOrder(int id)
        {
            // The return path carries the order id so that a login check can lead back to this
            // same order page; the session open id is then read to find the user.
            PubVar.UserLoginState("/KuaiYin/PrintOrder/" + id);
            using (SPContext db = new SPContext())
            {
                var suser = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Filtering on both the id and the current user's Id means an order owned by
                // someone else gives null and the same error redirect as an id that does not
                // exist.
                var om = db.wky_order.FirstOrDefault(m => m.Id == id && m.UserId == suser.Id);
                if (om != null)
                {
                    return View(om);
                }
                else
                {
                    return Redirect("/KuaiYin/Error");
                }
            }
        }
        /// <summary>
        /// 确认缺纸-已经在打印机哪里补纸了
        /// </summary>
        /// <param name="oid"></param>
        /// <returns></returns>
        public JsonResult ConBaoxiu_Action(int oid)
        {
            // Both failure paths, no login and no web_user row for the session open id, return the
            // same expired-login message, so the client cannot tell them apart.
            if (PubVar.UserIsLogin())
            {
                using (SPContext db = new SPContext())
                {
                    var SessionOpenId = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = db.web_user.FirstOrDefault(m => m.OpenId == SessionOpenId);
                    if (user != null)
                    {
                        var order = db.wky_order.FirstOrDefault(m => m.Id == oid && m.UserId == user.Id);
                        if (order != null)
                        {
                            #region---确认缺纸操作
                            // PrintState 10 places the order in the interrupted list of Order (7
                            // to 10), and GetOrderPrintState reports it as interrupted because it
                            // is at least 7.
                            order.PrintState = 10;//确认已补纸---缺纸再次打印
                            #endregion

                            #region---保存数据
                            // SaveChanges returns the number of rows written; a count of zero,
                            // which also happens when nothing changed, is reported as the busy
                            // message.
                            if (db.SaveChanges() <= 0)
                            {
                                return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                            }
                            else
                            {
                                return Json(new JsonMsg { state = true, msg = "" });
                            }
                            #endregion
                        }
                        else
                        {
                            return Json(new JsonMsg { state = false, msg = "订单记录不存在！" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
            }
        }
        /// <summary>
        /// 查询本次订单打印状态
        /// </summary>
        /// <returns></returns>
        public JsonResult GetOrderPrintState(int id)
        {
            using (SPContext db = new SPContext())
            {
                // The order is looked up by id alone, with no user filter, so any order id can be
                // polled.
                var order = db.wky_order.FirstOrDefault(m => m.Id == id);
                if (order != null)
                {
                    // state true means finished; an interruption and in-progress printing both
                    // return state false, and obj tells them apart (1 interrupted, 0 printing).
                    // For example, PrintState 8 gives "打印中断！" with obj 1, and PrintState 3 gives
                    // obj 0.
                    if (order.PrintState == 6)
                    {
                        return Json(new JsonMsg { state = true, msg = "打印完成" });
                    }
                    else if(order.PrintState >= 7)
                    {
                        return Json(new JsonMsg { state = false, msg = "打印中断！", obj = 1 });
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "文件打印中", obj = 0 });
                    }
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "订单不存在", obj = 0 });
                }
            }
        }
        /// <summary>
        /// 提交报修申请
        /// </summary>
        /// <param name="oid"></param>
        /// <returns></returns>
        public JsonResult BaoXiu_Action(int oid,string mcontent,string email,string imgurls)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext db = new SPContext())
                {
                    // Only mcontent and email are validated, and this happens before the user
                    // lookup; imgurls is stored as given in Pictures and may be empty.
                    if (!ValidataCommand.CreateInstance().isString(new[] { mcontent, email }))
                    {
                        return Json(new JsonMsg { state = false, msg = "请把信息填写完整！" });
                    }
                    var SessionOpenId = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user = db.web_user.FirstOrDefault(m => m.OpenId == SessionOpenId);
                    if (user != null)
                    {
                        // The report is saved as a wky_facebook row with HelpType 3 and State 0;
                        // Describe and PrinterNo are filled below depending on whether the order
                        // exists.
                        var ent = new wky_facebook
                        {
                            HelpType = 3,
                            UserId = user.Id,
                            Pictures = imgurls,
                            ContactWay = email,
                            AddTime = DateTime.Now,
                            State = 0
                        };
                        //定义订单模型
                        var order = db.wky_order.FirstOrDefault(m => m.Id == oid);
                        // The order is matched by id only; when no order matches, the report is
                        // still saved, with just the user's text as Describe and no printer
                        // number.
                        if (order != null)
                        {
                            ent.PrinterNo = order.PrinterNo;
                            // Describe is an HTML fragment joined with <br/> breaks that lists the
                            // order and printer details, with pay and print state turned into text
                            // by the PubVar helpers, followed by a blank line and the user's own
                            // text.
                            ent.Describe = string.Format("订单编号：{0}<br/>", order.OrderNo) +
                                string.Format("小马订单号：{0}<br/>", order.XmOrderNo) +
                                string.Format("打印机编号：{0}<br/>", order.PrinterNo) +
                                string.Format("打印机名称：{0}<br/>", order.PrinterName) +
                                string.Format("服务站名称：{0}<br/>", order.PrintPlaceName) +
                                string.Format("服务站详细地址：{0}<br/>", order.PrintPlaceAddress) +
                                string.Format("订单提交时间：{0}<br/>", order.AddTime) +
                                string.Format("订单支付状态：{0}<br/>", PubVar.GeOrderPayState(order.PayState)) +
                                string.Format("订单打印状态：{0}<br/><br/>", PubVar.GetPrintOrderState(order.PrintState)) +
                                string.Format("{0}", mcontent);
                        }
                        else
                        {
                            ent.Describe = mcontent;
                        }
                        // One new row is added, so a save count of zero is the only failure path
                        // reported to the client.
                        db.wky_facebook.Add(ent);
                        if (db.SaveChanges() <= 0)
                        {
                            return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                        }
                        else
                        {
                            return Json(new JsonMsg { state = true, msg = "报修问题提交成功！" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请重新刷新本页面！" });
            }
        }
        /// <summary>
        /// 继续打印订单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult ContinuePrintOrder(int id)
        {
            // Same owner-checked load as PrintOrder, used for the page that resumes printing an
            // order.
            PubVar.UserLoginState("/KuaiYin/ContinuePrintOrder/" + id);
            using (SPContext db = new SPContext())
            {
                var suser = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                var om = db.wky_order.FirstOrDefault(m => m.Id == id && m.UserId == suser.Id);
                if (om != null)
                {
                    return View(om);
                }
                else
                {
                    return Redirect("/KuaiYin/Error");
                }
            }
        }
        /// <summary>
        /// 完成订单打印
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult PrintOrderEnd(int id)
        {
            PubVar.UserLoginState("/KuaiYin/PrintOrderEnd/" + id);
            using (SPContext db = new SPContext())
            {
                var suser = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                var om = db.wky_order.FirstOrDefault(m => m.Id == id && m.UserId == suser.Id);
                if (om != null)
                {
                    // spc stays 0 unless SuccessPaperCount is non-empty and passes IsInt, so
                    // int.Parse is never reached with text such as "abc"; a stored value of "3"
                    // gives spc 3.
                    ViewBag.spc = 0;//默认设置值
                    if (!string.IsNullOrEmpty(om.SuccessPaperCount) && om.SuccessPaperCount.IsInt())
                    {
                        ViewBag.spc = int.Parse(om.SuccessPaperCount);
                    }
                    return View(om);
                }
                else
                {
                    return Redirect("/KuaiYin/Error");
                }
            }
        }
        /// <summary>
        /// 打印订单异常-打印中停止
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult OrderContentBad(int id)
        {
            // Same owner-checked load, used for the page shown when printing stops partway.
            PubVar.UserLoginState("/KuaiYin/OrderContentBad/" + id);
            using (SPContext db = new SPContext())
            {
                var suser = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                var om = db.wky_order.FirstOrDefault(m => m.Id == id && m.UserId == suser.Id);
                if (om != null)
                {
                    return View(om);
                }
                else
                {
                    return Redirect("/KuaiYin/Error");
                }
            }
        }
        /// <summary>
        /// 打印任务异步通知Url--已实现
        /// </summary>
        public void PrintTaskNotifyUrl()
        {
            // Incoming parameters are logged only when the PPDebug setting is exactly the string
            // "true".
            if (ConfigHelper.GetConfigString("PPDebug") == "true")
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【打印-打印任务异步通知】：处理状态：{0}，订单号：{1}，转打印状态：{2}", Request.Params["respCode"], Request.Params["orderNo"], Request.Params["orderStatus"]));
            }
            using (SPContext db = new SPContext())
            {
                // A missing orderNo or orderStatus returns with no body, so the platform does not
                // receive the "success" reply.
                if(string.IsNullOrEmpty(Request.Params["orderNo"])
                    || string.IsNullOrEmpty(Request.Params["orderStatus"]))
                {
                    return;
                }
                var orderNo = Request.Params["orderNo"].Trim();
                // Contains matches the first order whose XmOrderNo includes the trimmed number,
                // not only an exact match; with no match there is no reply body.
                var order = db.wky_order.FirstOrDefault(m => m.XmOrderNo.Contains(orderNo));
                if (order == null)
                {
                    return;
                }
                // An order already at PrintState 6 is left unchanged, but the "success" reply
                // below is still sent, so repeated notifications are acknowledged.
                if (order.PrintState != 6)
                {
                    //更新订单
                    try
                    {
                        // FileUrl is treated as a comma-separated list. With more than one file,
                        // the new status is stored and the success count is set to the file count
                        // whatever the status; for example, "a.pdf,b.pdf" gives "2".
                        if (order.FileUrl.Split(',').Length > 1)
                        {
                            int orderstate = int.Parse(Request.Params["orderStatus"].Trim());
                            order.PrintState = orderstate;
                            order.SuccessPaperCount = order.FileUrl.Split(',').Length.ToString();
                            order.PrintTime = DateTime.Now;
                            db.SaveChanges();
                        }
                        else
                        {
                            // For a single file, the untrimmed status is compared with "6". Status
                            // 6 takes successPaperCount from the request, and any other status
                            // stores "0".
                            if (Request.Params["orderStatus"] == "6")
                            {
                                int orderstate = int.Parse(Request.Params["orderStatus"].Trim());
                                order.PrintState = orderstate;
                                // If successPaperCount is absent, Trim throws here and control
                                // moves to the catch block.
                                order.SuccessPaperCount = Request.Params["successPaperCount"].Trim();
                                order.PrintTime = DateTime.Now;
                                db.SaveChanges();
                            }
                            else
                            {
                                int orderstate = int.Parse(Request.Params["orderStatus"].Trim());
                                order.PrintState = orderstate;
                                order.SuccessPaperCount = "0";
                                order.PrintTime = DateTime.Now;
                                db.SaveChanges();
                            }
                        }
                    }
                    catch (Exception e)//多文件容易报错
                    {
                        // Any exception in the branches above lands here: the status is parsed
                        // again, the success count falls back to PrintSum, the order is saved and
                        // the error is logged with the order Id.
                        int orderstate = int.Parse(Request.Params["orderStatus"].Trim());
                        order.PrintState = orderstate;
                        order.SuccessPaperCount = order.PrintSum.ToString();
                        order.PrintTime = DateTime.Now;
                        db.SaveChanges();

                        FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【打印-打印任务异步通知:{0}】：",order.Id) + e);
                    }
                }
                //响应报文
                Response.ContentType = "text/plain";
                // Clearing first makes the body exactly "success" in plain text, and End stops any
                // further output after this acknowledgement.
                Response.Clear();
                Response.Write("success");
                Response.End();
            }
        }
        /// <summary>
        /// 扫描任务异步通知URL---已实现
        /// </summary>
        public void ScanNotifyUrl()
        {
            // Logs all six scan parameters when the PPDebug setting is exactly the string "true".
            if (ConfigHelper.GetConfigString("PPDebug") == "true")
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【打印-扫描任务异步通知】：处理状态：{0}，扫描结果信息：{1}，第三方扫描编号：{2}，开放平台扫描订单编号：{3}，扫描文件名：{4}，扫描文件地址：{5}"
                    , Request.Params["scanCode"], Request.Params["scanMsg"], Request.Params["thirdScanNo"], Request.Params["scanId"], Request.Params["fileName"], Request.Params["scanFileUrl"]));
            }
            using (SPContext db = new SPContext())
            {
                // thirdScanNo and scanId are both required to find the record; without them the
                // method returns with no reply.
                if (string.IsNullOrEmpty(Request.Params["thirdScanNo"])
                    || string.IsNullOrEmpty(Request.Params["scanId"]))
                {
                    return;
                }
                var thirdScanNo = Request.Params["thirdScanNo"];
                var scanId = Request.Params["scanId"];
                var scanFileUrl = Request.Params["scanFileUrl"];
                var scanCode = Request.Params["scanCode"];
                var fileName = Request.Params["fileName"];
                var MD5 = Request.Params["MD5"];

                try
                {
                    // The scan row must match on both fields, OrderNo against thirdScanNo and
                    // ScanId against scanId; an unknown pair returns without replying.
                    var scan = db.wky_scanfile.FirstOrDefault(m => m.OrderNo == thirdScanNo && m.ScanId == scanId);
                    if (scan == null)
                    {
                        return;
                    }
                    scan.FileName = fileName;
                    scan.FilesUrl = scanFileUrl;
                    scan.MD5 = MD5;
                    // Only scanCode "00" counts as success (ScanState 1); any other code,
                    // including a missing one, gives 2. The file name, URL and MD5 are stored in
                    // either case.
                    scan.ScanState = (scanCode == "00" ? 1 : 2);
                    db.SaveChanges();
                    // A failed scan is saved but not acknowledged, so the platform gets no
                    // "success" body for it.
                    if (scan.ScanState != 1)
                    {
                        return;
                    }
                    //响应报文
                    Response.ContentType = "text/plain";
                    Response.Clear();
                    Response.Write("success");
                    Response.End();
                }
                catch (Exception er)
                {
                    // Errors are logged with the Api method error type, and the request ends
                    // without the "success" body.
                    FileCommand.CreateInstance().WriteLog(ErrorType.Api方法错误, "【快印扫描任务异步通知:】：" + er);
                }
            }
        }
        /// <summary>
        /// 我的订单
        /// </summary>
        /// <returns></returns>
        public ActionResult Order()
        {
            PubVar.UserLoginState(@"/KuaiYin/Order");
            using (SPContext db = new SPContext())
            {
                var suser = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // The query is deferred, so each ViewBag list below runs its own query over this
                // user's orders, sorted newest first by Id.
                var order = db.wky_order.Where(m => m.UserId == suser.Id);

                //打印成功订单
                ViewBag.order_jilu = order.Where(m => m.PayState == 1 && m.PrintState == 6).OrderByDescending(m => m.Id).ToList();
                //待支付订单
                ViewBag.order_weizhifu = order.Where(m => m.PayState == 0).OrderByDescending(m => m.Id).ToList();
                //打印中
                ViewBag.order_dayinzhong = order.Where(m => m.PayState == 1 && (m.PrintState == 0 || m.PrintState == 1 || m.PrintState == 2 || m.PrintState == 3 || m.PrintState == 5)).OrderByDescending(m => m.Id).ToList();//只接受打印状态！！
                //打印中断
                ViewBag.order_zhongduan = order.Where(m => m.PayState == 1 && (m.PrintState == 7 || m.PrintState == 8 || m.PrintState == 9 || m.PrintState == 10)).OrderByDescending(m => m.Id).ToList();
                // The view reads the four ViewBag lists and gets no model.
                return View();
            }
        }
        /// <summary>
        /// 删除我的订单记录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult DelMyOrder(int id)
        {
            // The user is resolved from the session open id, and the order is matched on both user
            // and id, so other users' orders report "记录不存在！".
            if (PubVar.UserIsLogin())
            {
                using (SPContext db = new SPContext())
                {
                    var suser = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    var order = db.wky_order.FirstOrDefault(m => m.UserId == suser.Id && m.Id == id);
                    if (order != null)
                    {
                        #region---删除订单操作
                        // The row is removed from the table once SaveChanges commits, and a save
                        // count of zero is reported as the busy message.
                        db.wky_order.Remove(order);
                        #endregion

                        #region---保存数据
                        if (db.SaveChanges() <= 0)
                        {
                            return Json(new JsonMsg { state = false, msg = "服务器繁忙，请稍后再试！" });
                        }
                        else
                        {
                            return Json(new JsonMsg { state = true, msg = "订单删除成功！" });
                        }
                        #endregion
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "记录不存在！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg { state = false, msg = "用户登录信息过期，请刷新该页面！" });
            }
        }
    }
}
