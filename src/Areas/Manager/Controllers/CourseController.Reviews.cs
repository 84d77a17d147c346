/*
 * Admin actions for course groups and course reviews. Course-group edits and review checks come in
 * as JSON posts, and each result is wrapped in a jsonback of success flag and message. The review
 * list page pages a filtered query into ViewBag, and the check page loads one review for editing.
 * Each action opens its own SPContext and disposes it before returning.
 */
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;
using PagedList;
using System.Linq.Expressions;
using System.Drawing;
using System.Net.Http;
using Senparc.Weixin.TenPay.V3;
using Senparc.Weixin.TenPay;
using System.Drawing.Imaging;
namespace SharePint.Areas.Manager.Controllers
{
    public partial class CourseController : Controller
    {

        /// <summary>
        /// Updates one course group and returns jsonback. It needs a valid admin action login and a
        /// name that passes isString. Renaming is refused when another group (a different Id)
        /// already has that name. Keeping the group's own name passes, because the count excludes
        /// the current id.
        /// </summary>
        public JsonResult GroupEdit_Action(int id, string name, string allname, string logo, string image, int sort)
        {
            if (PubVar.AdminActionLogin(HttpContext.Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name))
                {
                    return Json(new jsonback(false, "参数违法"));
                }
                using (SPContext s = new SPContext())
                {
                    // A name equal to the group's current one does not count as a duplicate, since
                    // the row's own Id is excluded.
                    if (s.web_coursegroup.Count(m => m.Name == name && m.Id != id) == 0)
                    {
                        web_coursegroup c = s.web_coursegroup.FirstOrDefault(m => m.Id == id);
                        if (c != null)
                        {
                            c.Name = name;
                            c.AllName = allname;
                            c.Logo = logo;
                            c.Image = image;
                            c.Sort = sort;
                            // SaveChanges returns the number of rows written, so an edit that
                            // changes no values returns the failure message rather than success.
                            return Json(s.SaveChanges() > 0
                                ? new jsonback(true, "记录修改成功")
                                : new jsonback(false, "记录未修改"));

                        }
                        return Json(new jsonback(false, "该记录不存在"));

                    }
                    return Json(new jsonback(false, "该记录已存在"));
                }
            }
            return Json(new jsonback(false, "登录过期或没有该操作权限"));
        }

        /// <summary>
        /// Lists reviews ten per page, newest id first, optionally filtered by pass state. It fills
        /// ViewBag with admin, permission, list, total count and pager HTML.
        /// </summary>
        public ActionResult PingjiaList()
        {
            using (SPContext s = new SPContext())
            {

                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                int pageSize = 10;
                int pageIndex = 1;
                try
                {
                    // A missing, non-numeric or non-positive page value falls back to page 1; a
                    // missing value makes int.Parse throw, which the catch handles.
                    pageIndex = int.Parse(Request.QueryString["page"]);
                    if (pageIndex <= 0)
                    {
                        pageIndex = 1;
                    }
                }
                catch
                {
                    pageIndex = 1;
                }
                IQueryable<web_course_talk> array = s.web_course_talk.OrderByDescending(m => m.id);
                ViewBag.isflag = 1000;
                // The value 1000 means no filter: with isflag=2 only rows whose ispass is 2 are
                // listed, while isflag=1000 or a non-integer leaves all rows.
                if (!string.IsNullOrEmpty(Request.Params["isflag"]) && Request.Params["isflag"].Is<int>() && int.Parse(Request.Params["isflag"]) != 1000)
                {
                    var isflag = int.Parse(Request.Params["isflag"]);
                    array = array.Where(m => m.ispass == isflag);
                    ViewBag.isflag = isflag;
                }
                // The count runs on the filtered query before paging, so the pager sees the total
                // rows, not just this page's ten.
                var count = array.Count();
                var list = array.ToPagedList(pageIndex, pageSize).ToList();
                var realRawUrl = Request.RawUrl;
                // The pager needs a page parameter in the URL; for example
                // /Manager/Course/PingjiaList becomes /Manager/Course/PingjiaList?page=1, while a
                // URL with a query string gets &page=1.
                if (Request.QueryString["page"] == null)
                {
                    if (realRawUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        realRawUrl = realRawUrl + "&page=1";
                    }
                    else
                    {
                        realRawUrl = realRawUrl + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, count, realRawUrl);
                ViewBag.count = count;
                ViewBag.list = list;
                return View();
            }

        }

        public ActionResult PingjiaCheck(int id)
        {
            using (SPContext s = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var c = s.web_course_talk.FirstOrDefault(m => m.id == id);
                if (c == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(c);
            }
        }
        /// <summary>
        /// ValidateInput(false) lets the appraisal text contain markup without ASP.NET request
        /// validation rejecting the post.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult PingjiaCheck_Action(int id, int ispass, string con)
        {
            using (SPContext s = new SPContext())
            {
                // The login check is inside the try, so any exception from it or from the database
                // comes back as the generic system-error JSON instead of an error page.
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    var obj = s.web_course_talk.FirstOrDefault(m => m.id == id);
                    if (obj != null)
                    {
                        // Stores the new pass state and the admin's appraisal text together. An
                        // unchanged pair saves nothing and is reported as a failed check.
                        obj.ispass = ispass;
                        obj.appraisal = con;
                        return Json(s.SaveChanges() > 0 ? new jsonback(true, "审核成功") : new jsonback(false, "审核失败"));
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
