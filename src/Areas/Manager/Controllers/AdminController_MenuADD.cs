/*
 * Serves the menu add page and handles its post, which inserts a new press_menu row. The post path
 * checks the admin action login, runs the three strings through the validator, then adds the row
 * and saves it in one step.
 */
using System;
using System.Web.Mvc;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// 媒体前台菜单添加
        /// </summary>
        public ActionResult MenuAdd()
        {
            PubVar.AdminViewLogin(Request);
            return View();
        }
        /// <summary>
        /// 添加媒体前台菜单
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult MenuAdd_Action(string fname, string purl, string fpic, int sort)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(fname, purl,fpic))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // Rows added here get PressId 0 and Flag 1, which is the same Flag value
                    // MenuTg sets on approval, so new rows start out approved.
                    db.press_menu.Add(new press_menu
                    {
                        Name = fname,
                        Pic=fpic,
                        Url=purl,
                        Sort = sort,
                        PressId=0,
                        Flag=1
                    });
                    return Json(db.SaveChanges() > 0 ? new jsonback(true, "添加成功") : new jsonback(false, "添加失败"));
                }
                catch (Exception)
                {
                    // Nothing is logged here, unlike FlashEdit_Action, so the caller only sees the
                    // generic system error.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
    }
}
