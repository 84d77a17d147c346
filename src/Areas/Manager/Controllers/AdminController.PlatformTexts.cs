/*
 * Two admin actions read and write four text entries in the cpconfiginfoes table, found by the
 * fixed ids 10001, 10002, 10019 and 10020. The GET action loads the admin and permission models
 * for the view and puts each entry's c_ht into ViewData. The POST action overwrites the same four
 * entries from form fields with matching names and replies with a jsonback result. Each action
 * opens its own SPContext and disposes it on return.
 */
using System;
using System.Linq;
using System.Transactions;
using System.Web;
using System.Web.Mvc;
using App.Utils;
using Newtonsoft.Json;
using PagedList;
using SharePint.Code;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        #region 平台设置
        /// <summary>
        /// 平台设置
        /// </summary>
        /// <returns></returns>
        public ActionResult DetialsSetting()
        {

            using (SPContext context = new SPContext())
            {
                #region 登录验证和权限验证
                PubVar.AdminViewLogin(Request);

                #endregion

                
                // adminmodel is passed into ValidataRoot, so it must be fetched first.
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                //获取要操作的管理员的权限
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // FirstOrDefault leaves this ViewBag entry null when no permission type matches
                // p_ptid.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                // The null-conditional turns a missing row into a null ViewData entry instead of
                // an exception.
                ViewData["chongzhixieyi"] = context.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10001)?.c_ht;
                ViewData["changjianwenti"] = context.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10002)?.c_ht;
                ViewData["xuebabangzhu"] = context.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10019)?.c_ht;
                ViewData["pingtaifenchengxieyi"] = context.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10020)?.c_ht;

                return View();
            }

        }

        
        /// <summary>
        /// ValidateInput(false) turns off request validation, so posted text that contains markup
        /// is not rejected.
        /// </summary>
        [HttpPost, ValidateInput(false)]
        public JsonResult DetialsSetting_Action(string chongzhixieyi,string changjianwenti,string xuebabangzhu, string pingtaifenchengxieyi )
        {
            using (SPContext context = new SPContext())
            {
                try
                {

                    #region 登录验证和具体操作权限验证
                    // Returning here stops before any row is read or changed.
                    if (!PubVar.AdminActionLogin(HttpContext.Request)) return Json(new jsonback(false, "登录过期或没有该操作权限"));

                    #endregion

                    #region 具体操作

                    var db1 = context.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10001);
                    // A missing row is skipped, not created, so its posted value is dropped.
                    if (db1 != null)
                    {
                        db1.c_ht = chongzhixieyi;
                    }

                    var db2 = context.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10002);
                    if (db2 != null)
                    {
                        db2.c_ht = changjianwenti;

                    }                    

                    var db3 = context.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10019);
                    if (db3 != null)
                    {
                        db3.c_ht = xuebabangzhu;
                    }
                    var db4 = context.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10020);
                    if (db4 != null)
                    {
                        db4.c_ht = pingtaifenchengxieyi;
                    }

                    #endregion


                    // SaveChanges returns the number of rows written. If every posted value equals
                    // the stored one, or none of the rows exist, the count is 0 and the "内容未更改"
                    // reply is sent.
                    return Json(context.SaveChanges() <= 0 ? new jsonback(false, "内容未更改") : new jsonback(true, "设置成功"));
                }
                catch (Exception)
                {
                    // Any exception, including one from SaveChanges, returns this generic failure,
                    // and unsaved edits are dropped with the context.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
        #endregion
    }
}
