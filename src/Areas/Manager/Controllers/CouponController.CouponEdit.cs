/*
 * Lets an admin view and edit a coupon-grant record. The GET action loads the record by id, plus
 * the recharge options, for the edit form. The POST action checks the admin login and the remark
 * text, copies the posted values onto the stored record, saves it, and reports the outcome as a
 * jsonback message.
 */
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using PagedList;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CouponController : Controller
    {
        public ActionResult CouponEdit(int id)
        {
            using (SPContext context = new SPContext())
            {
                //验证登录
                PubVar.AdminViewLogin(HttpContext.Request);

                // FirstOrDefault gives null when no record has this id.
                web_givecoupon webusercoupon = context.web_givecoupon.FirstOrDefault(m => m.Id == id);
                if(webusercoupon == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }

                // Recharge options are sorted by Sort, then by Id, so entries with the same Sort
                // keep a fixed order.
                ViewBag.recharges = context.web_userrecharge.OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();

                return View(webusercoupon);
            }
        }

        /// <summary>
        /// ValidateInput(false) lets fremark pass request validation, so it is checked with
        /// isString below instead.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult CouponEdit_Action(int id, int type, int reid, int num, int day, int givenum, string fremark)
        {
            using (SPContext context = new SPContext())
            {
                try
                {
                    //验证登录
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }

                    if (!ValidataCommand.CreateInstance().isString(fremark))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    var data = context.web_givecoupon.FirstOrDefault(m => m.Id == id);
                    if (data != null)
                    {
                        data.CouponType = type;
                        data.RechargeId = reid;
                        data.PrintSum = num;
                        data.ValidDay = day;
                        data.GiveSum = givenum;
                        data.Instroduce = fremark;

                        // A count of zero written entries counts as failure; this can happen when
                        // the posted values equal the stored ones.
                        return Json(context.SaveChanges() > 0 ? new jsonback(true, "修改成功") : new jsonback(false, "修改失败"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在"));
                    }
                }
                catch (Exception)
                {
                    // Any exception, including one thrown while saving, becomes a generic error
                    // message.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
    }
}
