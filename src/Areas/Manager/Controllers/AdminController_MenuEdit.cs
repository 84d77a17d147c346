/*
 * Loads one press_menu row for the edit view and applies the posted changes back to it. The view
 * action redirects to the admin error page when the id has no row. The post action checks the
 * action login and the validator, then overwrites name, url, picture and sort and saves.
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
        /// 媒体前台菜单编辑
        /// </summary>
        public ActionResult MenuEdit(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                // FirstOrDefault returns null for an unknown id, and that null sends the browser
                // to the error page.
                var model = db.press_menu.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(model);
            }
        }
        /// <summary>
        /// 编辑媒体前台菜单
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult MenuEdit_Action(int id, string fname, string purl, string fpic, int sort)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // Only fname is passed to the validator here, while purl and fpic are written
                    // as received.
                    if (!ValidataCommand.CreateInstance().isString(fname))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    var pressinfo = db.press_menu.FirstOrDefault(m => m.Id == id);
                    if (pressinfo != null)
                    {
                        pressinfo.Name = fname;
                        pressinfo.Url = purl;
                        pressinfo.Pic = fpic;
                        pressinfo.Sort = sort;
                        // Flag and Bohui are left untouched, so an edit does not change the row's
                        // review state.
                        return Json(db.SaveChanges() > 0 ? new jsonback(true, "修改成功") : new jsonback(false, "修改失败"));
                    }
                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
    }
}
