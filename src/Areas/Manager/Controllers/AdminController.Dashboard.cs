/*
 * Builds the admin dashboard. The Main action passes the request to PubVar.AdminViewLogin and
 * ValidataAdmin, then fills numbered ViewBag entries with counts and sums from user, content,
 * message, feedback and order tables, and renders the default view.
 */
using PagedList;
using SharePint.Context;
using SharePint.Code;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Cache;
using System.Web.Mvc;
using System.Dynamic;
using System.Linq;


namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        public ActionResult Main()
        {
            PubVar.AdminViewLogin(HttpContext.Request);
            ViewBag.adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
            // Count, Any and Sum all run at once, so every figure is loaded before the context is
            // disposed.
            using (var db=new SPContext())
            {        
                ViewBag.v1 = db.web_classtype.Count();
                ViewBag.v2 = db.web_styletype.Count();
                ViewBag.v3 = db.web_user.Count();
                ViewBag.v4 = db.web_album.Count();
                ViewBag.v5 = db.web_word.Count(m=>m.Flag==1);
                // Any guards the Sum, because Entity Framework throws when summing a non-nullable
                // column over an empty table. With no users, v6 is 0.
                ViewBag.v6 = db.web_user.Any()?db.web_user.Sum(m=>m.Balance):0;
                ViewBag.v7 = db.web_user.Any()? db.web_user.Sum(m=>m.Profit) : 0;
                ViewBag.v8 = db.web_userwithdraw.Any()? db.web_userwithdraw.Sum(m => m.DoBalance) : 0;
                ViewBag.v9 = db.web_userwordbuy.Any()? db.web_userwordbuy.Sum(m => m.Price) :0;
                ViewBag.v10 = db.web_file.Count();
                // A coupon counts only if it is unused, has IsRelation 0 and its ValidTime is not
                // yet past.
                ViewBag.v11 = db.web_usercoupon.Count(m=>m.IsUsed==0&&m.IsRelation==0&&m.ValidTime>=DateTime.Now);
                ViewBag.v12 = db.web_course.Count();
                ViewBag.v13 = db.web_userwxorder.Count(m=>m.OrderFlag==1);
                // The guard uses the same OrderFlag filter as the Sum, so with no flagged orders
                // v14 is 0.
                ViewBag.v14 = db.web_userwxorder.Any(m=>m.OrderFlag==1)?db.web_userwxorder.Where(m=>m.OrderFlag==1).Sum(m=>m.Balance) : 0;


                // Reuses the user count from v3 instead of querying again.
                ViewBag.x1 = ViewBag.v3;
                ViewBag.x2 = db.wky_message.Count();
                ViewBag.x3 = db.wky_message.Count(m => m.IsRead == 1);
                ViewBag.x4 = db.wky_message.Count(m => m.IsRead == 0);
                ViewBag.x5 = db.wky_facebook.Count();
                ViewBag.x6 = db.wky_facebook.Count(m => m.HelpType == 1);
                ViewBag.x7 = db.wky_facebook.Count(m => m.HelpType == 2);
                ViewBag.x8 = db.wky_facebook.Count(m => m.HelpType == 3);
                ViewBag.x9 = db.wky_facebook.Count(m => m.State == 0);//处理
                // x10 to x12 split x9 by HelpType, so they add up to x9 only if HelpType is always
                // 1 to 3.
                ViewBag.x10 = db.wky_facebook.Count(m => m.HelpType == 1 && m.State == 0);
                ViewBag.x11 = db.wky_facebook.Count(m => m.HelpType == 2 && m.State == 0);
                ViewBag.x12 = db.wky_facebook.Count(m => m.HelpType == 3 && m.State == 0);
                ViewBag.x13 = db.wky_order.Count();
                ViewBag.x14 = db.wky_order.Count(m => m.PayState == 1);
                ViewBag.x15 = db.wky_order.Any() ? db.wky_order.Sum(m => m.PrintMoney) : 0;
                // Orders with a PayState other than 0 or 1 are in neither x14 nor x16.
                ViewBag.x16 = db.wky_order.Count(m => m.PayState == 0);


                return View();
            }
        }

        
    }
}
