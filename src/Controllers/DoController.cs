/*
 * Lets a user pick a printer, keeps that choice in the session and shows printer details and
 * prices. Index and SelectPrint_Action both look a printer up by its Mac and write its Mac, Name
 * and Address under the same session keys with a lifetime of 30. Index without an id reads those
 * keys back, so a later visit restores the earlier choice. SelectPrint_Action also stores a
 * formatted price and, when the session holds a job id, moves that order to the chosen printer. It
 * then clears the order's coupon, saves, and calls UpdateOrder.
 */
using LiYinPrint;
using System;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.WebPages;

using Senparc.Weixin.MP;
using Senparc.Weixin.TenPay.V3;
using SharePint.Code;
using SharePint.Context;

using System.Net.Http;
using System.Web.Script.Serialization;
using App.Utils;


namespace SharePint.Controllers
{
    public partial class DoController : Controller
    {
        /// <summary>
        /// 打印控制页面
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(string id)
        {
            // The return path passed here is built from id, so it points back to this same printer
            // page.
            PubVar.UserLoginState(string.Format("/Do/Index/{0}", id));
            using (SPContext sp = new SPContext())
            {
                if (!string.IsNullOrEmpty(id))
                {
                    // FirstOrDefault yields null when no printer has this Mac, which selects the
                    // placeholder branch below.
                    var print = sp.x_syvenia_printers.FirstOrDefault(m => m.Mac == id);
                    if (print != null)
                    {
                        // These session values are what a later Index call without an id reads
                        // back in the else branch.
                        SharePint.Code.SessionHelper.Add(SessionPrintMac, id, 30);
                        SharePint.Code.SessionHelper.Add(SessionPrintName, print.Name, 30);
                        SharePint.Code.SessionHelper.Add(SessionPrintAddress, print.Address, 30);
                        ViewBag.PrintMac = id;
                        ViewBag.PrintName = print.Name;
                        ViewBag.PrintAddress = print.Address;
                    }
                    else
                    {
                        // An unknown id shows placeholders but leaves any earlier session choice
                        // in place.
                        ViewBag.PrintMac = "";
                        ViewBag.PrintName = "选择打印机";
                        ViewBag.PrintAddress = "点击地图上的图标选择打印机";
                    }
                }
                else
                {
                    ViewBag.PrintMac = "";

                    ViewBag.PrintName = "选择打印机";
                    ViewBag.PrintAddress = "点击地图上的图标选择打印机";

                    if (!string.IsNullOrEmpty(SessionHelper.Get(SessionPrintMac)))
                    {
                        ViewBag.PrintMac = SessionHelper.Get(SessionPrintMac);

                        ViewBag.PrintName = SessionHelper.Get(SessionPrintName);
                        ViewBag.PrintAddress = SessionHelper.Get(SessionPrintAddress);

                    }
                }
                // Keeps only flash items with Type 2 and PressId 0, in ascending Sort order.
                ViewBag.flash = sp.web_flash.Where(m => m.Type == 2 && m.PressId == 0).OrderBy(m => m.Sort).ToList();
                return View();
            }
        }

        public ActionResult PrinterPrice(string id)
        {
            try
            {
                using (SPContext sp = new SPContext())
                {
                    // The printer is found by Mac, but its prices are matched on the printer's
                    // numeric Id.
                    var print = sp.x_syvenia_printers.FirstOrDefault(m => m.Mac == id);
                    if (print != null)
                    {
                        ViewBag.list = sp.x_printprice.Where(m => m.PrintId == print.Id).ToList();
                        return View();
                    }
                    else
                    {
                        return Redirect("/Error/Print/打印机不存在");
                    }
                }
            }
            catch
            {
                // Any exception in the lookup sends the user back to the printer control page.
                return Redirect("/Do/Index");
            }
        }

        /// <summary>
        /// 选择打印机
        /// </summary>
        /// <returns></returns>
        public ActionResult SelectPrinter()
        {
            try
            {
                using (SPContext sp = new SPContext())
                {
                    // If the open-id session value is null, ToString throws and the catch
                    // redirects to /Do/Index.
                    var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());

                    // The user's saved printers are listed with the highest Sort first.
                    ViewBag.myPrints = sp.web_userprinters.Where(m => m.UerId == user.Id).OrderByDescending(m => m.Sort).ToList();
                    ViewBag.t = 0;
                    // t stays 0 unless the parameter is present and parses as an int.
                    if (!string.IsNullOrEmpty(Request.Params["t"]) && Request.Params["t"].IsInt())
                        ViewBag.t = int.Parse(Request.Params["t"]);
                    return View();
                }
            }
            catch
            {
                return Redirect("/Do/Index");
            }
        }

        public JsonResult SelectPrint_Action(string no)
        {
            using (SPContext sp = new SPContext())
            {
                var print = sp.x_syvenia_printers.FirstOrDefault(m => m.Mac == no);
                if (print != null)
                {
                    SharePint.Code.SessionHelper.Add(SessionPrintMac, no, 30);
                    SharePint.Code.SessionHelper.Add(SessionPrintName, print.Name, 30);
                    SharePint.Code.SessionHelper.Add(SessionPrintAddress, print.Address, 30);
                    // Price is treated as hundredths, so a Price of 150 becomes 1.50 and is stored
                    // as "1.50￥".
                    SharePint.Code.SessionHelper.Add(SessionPrintPrice, string.Format("{0:0.00}￥", Convert.ToDouble(print.Price) / 100), 30);
                    // A numeric job id in the session means an existing order, which is re-pointed
                    // to the newly chosen printer.
                    if (!string.IsNullOrEmpty(SessionHelper.Get(SessionJobId)) && SessionHelper.Get(SessionJobId).IsInt())
                    {
                        var jobId = int.Parse(SessionHelper.Get(SessionJobId));
                        var job = sp.y_order.FirstOrDefault(m => m.Id == jobId);
                        if (job != null)
                        {
                            job.PrintNo = no;
                            // Changing the printer detaches any coupon. The coupon row gets
                            // IsRelation 0 if it exists, and the order's CouponId is reset either
                            // way.
                            if (job.CouponId > 0)
                            {
                                var coupon = sp.web_usercoupon.FirstOrDefault(m => m.Id == job.CouponId);
                                if (coupon != null)
                                {
                                    coupon.IsRelation = 0;
                                }
                                job.CouponId = 0;
                            }
                            // UpdateOrder receives only the id, so the printer and coupon changes
                            // are committed before it runs.
                            sp.SaveChanges();
                            UpdateOrder(jobId);
                        }
                    }

                    return Json(new JsonMsg() { state = true, msg = "打印机选择成功" });
                }
                // When no printer matches, the session and any pending order are left unchanged.
                return Json(new JsonMsg() { state = false, msg = "打印机离线啦", obj = null });
            }
        }
    }
}
