/*
 * Updates one web_flash row from an admin form post and answers with a jsonback result. The caller
 * must pass the admin action login check and the string validator before any lookup. The row is
 * then overwritten field by field and written in one SaveChanges call, and any exception is logged
 * and turned into a generic error reply.
 */
using System;
using System.Data.Entity.Validation;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using LiYinPrint;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// Request validation is switched off, so markup in the posted fields reaches this method
        /// and is stored as received.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult FlashEdit_Action(int id, string fname, string purl, string furl, int sort,int ftype)
        {
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(fname, purl, furl))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    // An unknown id gives null here and leads to the not-found reply instead of an
                    // exception.
                    var pressinfo = db.web_flash.FirstOrDefault(m => m.Id == id);
                    if (pressinfo != null)
                    {
                        pressinfo.Name = fname;
                        pressinfo.Image = purl;
                        pressinfo.Url = furl;
                        pressinfo.Sort = sort;
                        pressinfo.Type = ftype;
                        // SaveChanges returns the number of entries written, and zero is reported
                        // as failure.
                        var i = db.SaveChanges();
                        if (i > 0)
                        {
                            return Json(new jsonback(true, "修改成功"));
                        }
                        return Json(new jsonback(false, "修改失败"));
                    }
                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception ex)
                {
                    // The method name is prefixed to the full exception text so the log entry
                    // shows which action failed.
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误,
                        "【FlashEdit_Action】" + ex.ToString());
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
    }
}
