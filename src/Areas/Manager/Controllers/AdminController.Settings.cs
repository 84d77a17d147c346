/*
 * Shows and saves site-wide settings that are stored as rows of the cpconfiginfoes table, with
 * each value kept as text in c_ht. Setting loads the signed-in admin and its permission data into
 * ViewBag. It then reads each setting row into ViewData, finding some rows by c_id and others by
 * no. Setting_Action takes the posted form and looks up the same rows by the same keys. It
 * overwrites c_ht, clamps a few numbers, commits with one SaveChanges and answers with a jsonback
 * result. If the key for a value differs between the two methods, a saved value will not show on
 * the page again.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SharePint.Context;
using SharePint.Code;
using Senparc.Weixin.MP.AdvancedAPIs;
namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// Renders the settings page. Each value comes from a row lookup on one SPContext, which is
        /// disposed when the using block ends. The view therefore gets plain strings, not live
        /// entities.
        /// </summary>
        public ActionResult Setting()
        {
            using (SPContext sp = new SPContext())
            {
                // Runs the admin login check for a page view before anything is read.
                // ValidataAdmin and ValidataRoot then resolve the admin record and its permission
                // record from the same request.
                PubVar.AdminViewLogin(HttpContext.Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Looks up the permission type in the WebCache list by the permission's p_ptid.
                // The ViewBag entry is null when no cached type matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                // Rows found by c_id hand c_ht straight to the view with no default, so a missing
                // row leaves the ViewData entry null. Setting_Action writes these same ids.
                ViewData["w400"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10003)?.c_ht;
                ViewData["wname"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10004)?.c_ht;
                ViewData["whead"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10005)?.c_ht;
                ViewData["juli"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10015)?.c_ht;

                ViewData["mail_server"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10006)?.c_ht;
                ViewData["mail_point"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10007)?.c_ht;
                ViewData["mail_account"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10008)?.c_ht;
                ViewData["mail_pwd"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10009)?.c_ht;
                ViewData["mail_sender"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10010)?.c_ht;
                ViewData["mail_con"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10011)?.c_ht;
                ViewData["withfat"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10012)?.c_ht;
                ViewData["withcon"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10013)?.c_ht;
                ViewData["withconx"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10014)?.c_ht;
                //广告设置
                ViewData["ad_open"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10021)?.c_ht;
                ViewData["ad_miao"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10022)?.c_ht;
                ViewData["ad_html"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10023)?.c_ht;
                //二维码
                ViewData["qrcode"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10024)?.c_ht;
                ViewData["tgcode"] = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10025)?.c_ht;

                // These rows are found by the no column, not c_id, and fall back to a default
                // string when the row is absent. The defaults are only displayed, because
                // Setting_Action updates rows that exist and never creates one. A missing row
                // therefore stays missing after saving. The ViewData keys here carry a d_ prefix,
                // while the matching post parameters are sid, cid, pid, suid and sucid.
                ViewData["d_sid"] = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 11)?.c_ht ?? "0";
                ViewData["d_cid"] = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 12)?.c_ht ?? "0";
                ViewData["d_pid"] = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 13)?.c_ht ?? "0";
                ViewData["d_suid"] = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 14)?.c_ht ?? "0";
                ViewData["d_sucid"] = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 15)?.c_ht ?? "0";
                // Shows "40" when the no 20 row is missing. On save this value is clamped to the
                // range 0 to 100.
                ViewData["zuozhe"] = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 20)?.c_ht ?? "40";
                ViewData["share001"] = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 21)?.c_ht ?? "0"; 
                ViewData["share002"] = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 22)?.c_ht ?? "0"; 
                // share003 shows "30" when missing and is clamped to 0 to 100 on save. share004
                // below shows "7" and on save is only kept from going negative.
                ViewData["share003"] = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 23)?.c_ht ?? "30"; 
                ViewData["share004"] = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 24)?.c_ht ?? "7"; 
                return View();
            }
        }
        /// <summary>
        /// ValidateInput(false) turns off ASP.NET request validation for this post, so fields such
        /// as ad_html can carry markup without the request being rejected. The values are then
        /// stored as posted.
        /// </summary>
        [HttpPost, ValidateInput(false)]
        public JsonResult Setting_Action(string w400, string wname, string whead, string mail_server, string mail_point, string mail_account, string mail_pwd, string mail_sender, string mail_con, string withfat, string withcon, string withconx, int juli, string ad_open, string ad_miao, string ad_html, string qrcode, string tgcode, int sid, int cid, int pid, int suid, int sucid, int zuozhe, int share001, int share002,  int share003,int share004)
        {
            // One context serves the whole update, so every row changed below is tracked by it
            // until the single SaveChanges call.
            using (SPContext sp = new SPContext())
            {
                try
                {
                    // Checked before any row is touched. On failure the reply is a failed jsonback
                    // saying the login expired or the admin lacks permission, and nothing is
                    // changed.
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    // Every setting follows the same pattern: fetch the row, then overwrite c_ht
                    // only if the row exists. A missing row is skipped silently, so the reply
                    // still reports success even when some values had nowhere to go. String
                    // parameters are stored as given, including null when a field is not posted.
                    cpconfiginfo model = sp.cpconfiginfoes.FirstOrDefault(m=>m.c_id==10003);
                    if (model != null)
                    {
                        model.c_ht = w400;
                    }
                    cpconfiginfo model0 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10015);
                    if (model0 != null)
                    {
                        // juli is bound as an int and saved in its decimal text form, so 500
                        // becomes "500".
                        model0.c_ht =juli.ToString() ;
                    }
                    cpconfiginfo model2 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10004);
                    if (model2 != null)
                    {
                        model2.c_ht = wname;
                    }
                    cpconfiginfo model3 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10005);
                    if (model3 != null)
                    {
                        model3.c_ht = whead;
                    }
                    //mail
                  
                    cpconfiginfo model6= sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10006);
                    if (model6 != null)
                    {
                        model6.c_ht = mail_server;
                    }
                    cpconfiginfo model7 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10007);
                    if (model7 != null)
                    {
                        model7.c_ht = mail_point;
                    }
                    cpconfiginfo model8 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10008);
                    if (model8 != null)
                    {
                        model8.c_ht = mail_account;
                    }
                    cpconfiginfo model9 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10009);
                    if (model9 != null)
                    {
                        model9.c_ht = mail_pwd;
                    }
                    cpconfiginfo model10 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10010);
                    if (model10 != null)
                    {
                        model10.c_ht = mail_sender;
                    }
                    cpconfiginfo model11 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10011);
                    if (model11 != null)
                    {
                        model11.c_ht = mail_con;
                    }

                    cpconfiginfo model12 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10012);
                    if (model12 != null)
                    {
                        model12.c_ht = withfat;
                    }
                    cpconfiginfo model13 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10013);
                    if (model13 != null)
                    {
                        model13.c_ht = withcon;
                    }
                    cpconfiginfo model14 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10014);
                    if (model14 != null)
                    {
                        model14.c_ht = withconx;
                    }
                    //广告设置
                    cpconfiginfo adv1 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10021);
                    if (adv1 != null)
                    {
                        adv1.c_ht = ad_open;
                    }
                    cpconfiginfo adv2 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10022);
                    if (adv2 != null)
                    {
                        adv2.c_ht = ad_miao;
                    }
                    cpconfiginfo adv3 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10023);
                    if (adv3 != null)
                    {
                        adv3.c_ht = ad_html;
                    }
                    //二维码
                    cpconfiginfo adv4 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10024);
                    if (adv4 != null)
                    {
                        adv4.c_ht = qrcode;
                    }
                    cpconfiginfo adv5 = sp.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10025);
                    if (adv5 != null)
                    {
                        adv5.c_ht = tgcode;
                    }


                    // From here rows are keyed on no instead of c_id, matching the lookups in
                    // Setting. The int parameters are turned into text with ToString.
                    cpconfiginfo adv6 = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 11);
                    if (adv6 != null)
                    {
                        adv6.c_ht =sid.ToString();
                    }
                    cpconfiginfo adv7 = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 12);
                    if (adv7 != null)
                    {
                        adv7.c_ht = cid.ToString();
                    }
                    cpconfiginfo adv8 = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 13);
                    if (adv8 != null)
                    {
                        adv8.c_ht = pid.ToString();
                    }
                    cpconfiginfo adv9 = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 14);
                    if (adv9 != null)
                    {
                        adv9.c_ht = suid.ToString();
                    }
                    cpconfiginfo adv10 = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 15);
                    if (adv10 != null)
                    {
                        adv10.c_ht = sucid.ToString();
                    }
                    cpconfiginfo adv11 = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 20);
                    if (adv11 != null)
                    {
                        // Clamps zuozhe into 0..100 before storing: 150 is stored as "100" and -5
                        // as "0". The clamp sits inside the null check, so it runs only when the
                        // row exists.
                        if (zuozhe > 100) { zuozhe = 100; }
                        if (zuozhe < 0) { zuozhe = 0; }
                        adv11.c_ht = zuozhe.ToString();
                    }

                    cpconfiginfo adv12 = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 21);
                    if (adv12 != null)
                    {
                        adv12.c_ht = share001.ToString();
                    }
                    cpconfiginfo adv13 = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 22);
                    if (adv13 != null)
                    {
                        adv13.c_ht = share002.ToString();
                    }
                    cpconfiginfo adv14 = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 23);
                    if (adv14 != null)
                    {
                        // Uses the same 0..100 clamp as zuozhe, so 120 is stored as "100" and -1
                        // as "0".
                        if (share003 > 100) { share003 = 100; }
                        if (share003 < 0) { share003 = 0; }
                        adv14.c_ht = share003.ToString();
                    }
                    cpconfiginfo adv15 = sp.cpconfiginfoes.FirstOrDefault(m => m.no == 24);
                    if (adv15 != null)
                    {
                        // Only a lower bound applies here: -3 is stored as "0", while 500 is kept
                        // as "500".
                        if (share004 < 0) {  share004 = 0; }
                        adv15.c_ht = share004.ToString();
                    }
                    // Writes every change made to rows loaded through sp in one call. If it
                    // throws, the catch below answers with the generic failure instead of the
                    // success reply.
                    sp.SaveChanges();
                    
                    return Json(new jsonback(true, "设置成功", null));
                }
                catch (Exception)
                {
                    // Any exception from the lookups or the save ends here as a failed jsonback
                    // with a generic system error message. The exception itself is discarded,
                    // neither logged nor returned to the caller.
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
    }
}
