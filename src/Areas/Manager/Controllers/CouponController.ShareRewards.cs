/*
 * Lets an admin view and save a block of sharing and scanning settings, stored as cpconfiginfo
 * rows keyed 10001 to 10022, along with a set of shop ids kept in web_usersharedshop.
 * SetUserShared copies each row's c_ht into ViewData for the page and lists the shops whose Flag
 * is 1. SetUserShared_Action writes the posted strings back to the same keys and replaces the
 * stored shop ids with those in a comma-separated string. Both methods must use the same key for
 * each setting, because the field name is the only link between a displayed value and the row it
 * is saved to. ReCreatQrCode sets SharedTime to the current time on every user with Id above zero.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Context;
using SharePint.Code;
using System.Data;
using System.Data.Entity;
using System.Linq.Expressions;
using EntityFramework.Extensions;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CouponController : Controller
    {
         /// <summary>
         /// Renders the settings page. It reads the same 22 keys that SetUserShared_Action writes,
         /// so a key added to one method needs adding to the other.
         /// </summary>
         public ActionResult SetUserShared()
        {
            PubVar.AdminViewLogin(Request);
            admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
            permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
            ViewBag.adminmodel = adminmodel;
            ViewBag.permissionmodel = permissionmodel;
            // Finds the cached permission type whose pt_id matches the admin's permission. The
            // result is null when no type matches.
            ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
            using (SPContext sp = new SPContext())
            {
                // Only shops with Flag 1 are offered on the page. The save action does not check
                // posted ids against this list.
                ViewBag.shops = sp.x_printshop.Where(m=>m.Flag==1).ToList();
                DbSet<cpconfiginfo> cpconfiginfo = sp.cpconfiginfoes;

                // Each FirstOrDefault is a separate query, 22 in all. The ?. gives the view null
                // rather than throwing when a key has no row.
                ViewData["openclose"] = cpconfiginfo.FirstOrDefault(m=>m.no==10001)?.c_ht;
                ViewData["shareisget"] = cpconfiginfo.FirstOrDefault(m => m.no == 10002)?.c_ht;
                ViewData["sharenum"] = cpconfiginfo.FirstOrDefault(m => m.no == 10003)?.c_ht;
                ViewData["sharepage"] = cpconfiginfo.FirstOrDefault(m => m.no == 10004)?.c_ht;
                ViewData["shareday"] = cpconfiginfo.FirstOrDefault(m => m.no == 10005)?.c_ht;

                ViewData["scanisget"] = cpconfiginfo.FirstOrDefault(m => m.no == 10006)?.c_ht;
                ViewData["scannum"] = cpconfiginfo.FirstOrDefault(m => m.no == 10007)?.c_ht;
                ViewData["scanpage"] = cpconfiginfo.FirstOrDefault(m => m.no == 10008)?.c_ht;
                ViewData["scanday"] = cpconfiginfo.FirstOrDefault(m => m.no == 10009)?.c_ht;

                ViewData["imgbottom"] = cpconfiginfo.FirstOrDefault(m => m.no == 10010)?.c_ht;

                ViewData["qrcodewidth"] = cpconfiginfo.FirstOrDefault(m => m.no == 10011)?.c_ht;
                ViewData["qrcodex"] = cpconfiginfo.FirstOrDefault(m => m.no == 10012)?.c_ht;
                ViewData["qrcodey"] = cpconfiginfo.FirstOrDefault(m => m.no == 10013)?.c_ht;

                ViewData["description"] = cpconfiginfo.FirstOrDefault(m => m.no == 10014)?.c_ht;

                ViewData["showhead"] = cpconfiginfo.FirstOrDefault(m => m.no == 10015)?.c_ht;
                ViewData["headwidth"] = cpconfiginfo.FirstOrDefault(m => m.no == 10016)?.c_ht;
                ViewData["headx"] = cpconfiginfo.FirstOrDefault(m => m.no == 10017)?.c_ht;
                ViewData["heady"] = cpconfiginfo.FirstOrDefault(m => m.no == 10018)?.c_ht;

                ViewData["showname"] = cpconfiginfo.FirstOrDefault(m => m.no == 10019)?.c_ht;
                ViewData["namesize"] = cpconfiginfo.FirstOrDefault(m => m.no == 10020)?.c_ht;
                ViewData["namex"] = cpconfiginfo.FirstOrDefault(m => m.no == 10021)?.c_ht;
                ViewData["namey"] = cpconfiginfo.FirstOrDefault(m => m.no == 10022)?.c_ht;
                
                return View();
            }
        }

        /// <summary>
        /// MVC binds each parameter by form field name, so a field that is not posted arrives as
        /// null. That null is then written over the stored value. rows holds the selected shop ids,
        /// separated by commas.
        /// </summary>
        public JsonResult SetUserShared_Action(string openclose, string shareisget, string sharenum, string sharepage, string shareday, string scanisget, string scannum, string scanpage, string scanday, string imgbottom, string qrcodewidth, string qrcodex, string qrcodey, string description, string showhead, string headwidth, string headx, string heady, string showname, string namesize, string namex, string namey, string rows)
        {
            using (SPContext sp = new SPContext())
            {
                try
                {
                    // The check sits inside the try, so an exception it throws also returns the
                    // generic error jsonback.
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    DbSet<cpconfiginfo> cpconfiginfo = sp.cpconfiginfoes;
                    // When a key has no row, the posted value is dropped without an error. Rows
                    // are never created here, so only keys already in the table can be set.
                    cpconfiginfo openclosemodel = cpconfiginfo.FirstOrDefault(m => m.no == 10001);
                    if (openclosemodel != null)
                    {
                        openclosemodel.c_ht = openclose;
                    }
                    cpconfiginfo shareisgetmodel = cpconfiginfo.FirstOrDefault(m => m.no == 10002);
                    if (shareisgetmodel != null)
                    {
                        shareisgetmodel.c_ht = shareisget;
                    }
                    cpconfiginfo sharenummodel = cpconfiginfo.FirstOrDefault(m => m.no == 10003);
                    if (sharenummodel != null)
                    {
                        sharenummodel.c_ht = sharenum;
                    }
                    cpconfiginfo sharepagemodel = cpconfiginfo.FirstOrDefault(m => m.no == 10004);
                    if (sharepagemodel != null)
                    {
                        sharepagemodel.c_ht = sharepage;
                    }
                    cpconfiginfo sharedaymodel = cpconfiginfo.FirstOrDefault(m => m.no == 10005);
                    if (sharedaymodel != null)
                    {
                        sharedaymodel.c_ht = shareday;
                    }
                    cpconfiginfo scanisgetmodel = cpconfiginfo.FirstOrDefault(m => m.no == 10006);
                    if (scanisgetmodel != null)
                    {
                        scanisgetmodel.c_ht = scanisget;
                    }
                    cpconfiginfo scannummodel = cpconfiginfo.FirstOrDefault(m => m.no == 10007);
                    if (scannummodel != null)
                    {
                        scannummodel.c_ht = scannum;
                    }
                    cpconfiginfo scanpagemodel = cpconfiginfo.FirstOrDefault(m => m.no == 10008);
                    if (scanpagemodel != null)
                    {
                        scanpagemodel.c_ht = scanpage;
                    }
                    cpconfiginfo scandaymodel = cpconfiginfo.FirstOrDefault(m => m.no == 10009);
                    if (scandaymodel != null)
                    {
                        scandaymodel.c_ht = scanday;
                    }
                    cpconfiginfo imgbottommodel = cpconfiginfo.FirstOrDefault(m => m.no == 10010);
                    if (imgbottommodel != null)
                    {
                        imgbottommodel.c_ht = imgbottom;
                    }
                    cpconfiginfo qrcodewidthmodel = cpconfiginfo.FirstOrDefault(m => m.no == 10011);
                    if (qrcodewidthmodel != null)
                    {
                        qrcodewidthmodel.c_ht = qrcodewidth;
                    }
                    cpconfiginfo qrcodexmodel = cpconfiginfo.FirstOrDefault(m => m.no == 10012);
                    if (qrcodexmodel != null)
                    {
                        qrcodexmodel.c_ht = qrcodex;
                    }
                    cpconfiginfo qrcodeymodel = cpconfiginfo.FirstOrDefault(m => m.no == 10013);
                    if (qrcodeymodel != null)
                    {
                        qrcodeymodel.c_ht = qrcodey;
                    }
                    cpconfiginfo descriptionmodel = cpconfiginfo.FirstOrDefault(m => m.no == 10014);
                    if (descriptionmodel != null)
                    {
                        descriptionmodel.c_ht = description;
                    }
                    cpconfiginfo showheadmodel = cpconfiginfo.FirstOrDefault(m => m.no == 10015);
                    if (showheadmodel != null)
                    {
                        showheadmodel.c_ht = showhead;
                    }
                    cpconfiginfo headwidthmodel = cpconfiginfo.FirstOrDefault(m => m.no == 10016);
                    if (headwidthmodel != null)
                    {
                        headwidthmodel.c_ht = headwidth;
                    }
                    cpconfiginfo headxmodel = cpconfiginfo.FirstOrDefault(m => m.no == 10017);
                    if (headxmodel != null)
                    {
                        headxmodel.c_ht = headx;
                    }
                    cpconfiginfo headymodel = cpconfiginfo.FirstOrDefault(m => m.no == 10018);
                    if (headymodel != null)
                    {
                        headymodel.c_ht = heady;
                    }
                    cpconfiginfo shownamemodel = cpconfiginfo.FirstOrDefault(m => m.no == 10019);
                    if (shownamemodel != null)
                    {
                        shownamemodel.c_ht = showname;
                    }
                    cpconfiginfo namesizemodel = cpconfiginfo.FirstOrDefault(m => m.no == 10020);
                    if (namesizemodel != null)
                    {
                        namesizemodel.c_ht = namesize;
                    }
                    cpconfiginfo namexmodel = cpconfiginfo.FirstOrDefault(m => m.no == 10021);
                    if (namexmodel != null)
                    {
                        namexmodel.c_ht = namex;
                    }
                    cpconfiginfo nameymodel = cpconfiginfo.FirstOrDefault(m => m.no == 10022);
                    if (nameymodel != null)
                    {
                        nameymodel.c_ht = namey;
                    }
                    // The EntityFramework.Extensions batch Delete runs as one statement on the
                    // database when it is called, rather than waiting for SaveChanges. Every
                    // existing shop row is gone before the new ones are added.
                    sp.web_usersharedshop.Delete();
                    // Commits the config values changed above, separately from the shop rows added
                    // below.
                    sp.SaveChanges();
                    if (!string.IsNullOrEmpty(rows))
                    {
                        // Example: rows "12,abc,,7" splits into "12", "abc", "" and "7". Only 12
                        // and 7 pass IsInt, so two rows are added.
                        string[] arryid = rows.Split(',');
                        if (arryid.Length > 0)
                        {
                            foreach (string tmpId in arryid)
                            {
                                // Tokens that are not integers, including empty ones from doubled
                                // commas, are skipped. A repeated id is added once for each time
                                // it appears.
                                if (tmpId.IsInt())
                                {
                                    int id = int.Parse(tmpId);
                                    sp.web_usersharedshop.Add(new web_usersharedshop { ShopId = id });
                                }
                            }
                        }
                    }
                    // Inserts the new shop rows. If this throws, the catch returns an error, but
                    // the config values and the delete were already saved. The shop set can then
                    // be left empty.
                    sp.SaveChanges();
                    return Json(new jsonback(true, "设置成功", null));
                }
                catch (Exception)
                {
                    // The exception itself is discarded, so the caller only sees the generic
                    // failure message.
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }

        /// <summary>
        /// Unlike SetUserShared_Action, there is no try/catch here. A database error surfaces as an
        /// exception instead of a jsonback.
        /// </summary>
        public JsonResult ReCreatQrCode()
        {
            using (SPContext sp = new SPContext())
            {
                if (!PubVar.AdminActionLogin(Request))
                {
                    return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                }
                // The batch Update runs directly against every matching web_user row without
                // loading them. Each one gets the server's local DateTime.Now, and rows with Id 0
                // or below are left unchanged.
                sp.web_user.Where(m => m.Id >0).Update(t => new web_user { SharedTime = DateTime.Now });
                sp.SaveChanges();
                return Json(new jsonback(true, "重置成功", null));
            }
        }

    }
}
