/*
 * Handles the review actions on press_menu rows: batch approval, single rejection with a reason,
 * and batch deletion. Each action first checks the admin action login. It then loads the target
 * rows through the same context, so every change is tracked and written by one SaveChanges call.
 * Flag 1 with an empty Bohui marks approval, and Flag 2 with the reason text marks rejection.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// 媒体前台菜单审核通过
        /// </summary>
        public JsonResult MenuTg()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var ids = Request.Params["ids"];
                    // The comma-separated ids become an int array, and an empty result stops the
                    // action before any query runs.
                    var idss = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (idss.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    // Each id is looked up on its own and unknown ids are skipped. For example, a
                    // list of 3,99 with no row 99 still approves row 3.
                    foreach (int cuid in idss)
                    {
                        var cms = db.press_menu.FirstOrDefault(c => c.Id == cuid);
                        if (cms != null)
                        {
                            cms.Flag = 1;
                            cms.Bohui = "";
                        }
                    }
                    // All changes are saved together. The reply reports success when SaveChanges
                    // writes at least one entry, and failure when it writes none, for example when
                    // no id matched a row.
                    return Json(db.SaveChanges() > 0 ? new jsonback(true, "审核已通过") : new jsonback(false, "操作失败"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 媒体前台菜单驳回
        /// </summary>
        public JsonResult MenuBh(int id, string text)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var cms = db.press_menu.FirstOrDefault(c => c.Id == id);
                    if (cms != null)
                    {
                        // The rejection reason is stored in Bohui and stays there until MenuTg
                        // clears it.
                        cms.Flag = 2;
                        cms.Bohui = text;
                        return Json(db.SaveChanges() > 0 ? new jsonback(true, "已驳回") : new jsonback(false, "操作失败"));
                    }
                    return Json(new jsonback(false, "编号错误"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        /// <summary>
        /// 媒体菜单批量删除
        /// </summary>
        public JsonResult MenuDel()
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var ids = Request.Params["ids"];
                    var idss = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (idss.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    foreach (int cuid in idss)
                    {
                        var cms = db.press_menu.FirstOrDefault(c => c.Id == cuid);
                        if (cms != null)
                        {
                            // Remove only marks the row for deletion, and the deletes run in the
                            // single SaveChanges call below. An exception there yields the system
                            // error reply.
                            db.press_menu.Remove(cms);
                        }
                    }
                    return Json(db.SaveChanges() > 0 ? new jsonback(true, "删除成功") : new jsonback(false, "删除失败"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
    }
}
