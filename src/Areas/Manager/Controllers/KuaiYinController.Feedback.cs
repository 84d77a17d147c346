/*
 * Admin pages for user feedback records (wky_facebook): a filtered, paged list, pages that show
 * one record, and two JSON POST actions that set a record's State and can also send the user a
 * message. Each action opens its own SPContext, which is disposed when its using block ends. The
 * page actions call PubVar.AdminViewLogin before reading data. The POST actions check
 * PubVar.AdminActionLogin and return a failure JSON result when it is false. List filters come
 * from request parameters and are echoed into ViewBag so the view can show the current filter
 * values again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;
using EntityFramework.Extensions;
using PagedList;
using SharePint.Code;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class KuaiYinController : Controller
    {
        /// <summary>
        /// Builds one IQueryable by adding optional filters to a newest-first ordering. The
        /// database is only queried by the Count and ToPagedList calls near the end.
        /// </summary>
        public ActionResult FaceList()
        {
            using (var spc = new SPContext())
            {
                PubVar.AdminViewLogin(this.HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(this.HttpContext.Request);
                // ValidataRoot takes the admin model, so the admin must be resolved first.
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(this.HttpContext.Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Looks up the admin's permission type in the cached list by p_ptid; it is null
                // when no entry matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                var pagesize = 10;
                var page = 1;
                // A missing or non-numeric page makes int.Parse throw, and the catch falls back to
                // page 1. Zero or negative values are also forced to 1, so ?page=-3 shows the
                // first page.
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0)
                        page = 1;
                }
                catch
                {
                    page = 1;
                }
                // Entity Framework needs an ordering before the Skip that paging uses. Ordering by
                // Id descending lists the newest records first.
                IQueryable<wky_facebook> query = spc.wky_facebook.OrderByDescending(m => m.Id);

                // 1000 is the "no filter" value and also the default shown in the view. Only an
                // integer other than 1000 narrows the list: isstate=1 keeps State 1, while
                // isstate=abc or 1000 leaves it unfiltered.
                ViewBag.isstate = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isstate"]) && Request.Params["isstate"].Is<int>() && int.Parse(Request.Params["isstate"]) != 1000)
                {
                    var state = int.Parse(Request.Params["isstate"]);
                    query = query.Where(m => m.State == state);
                    ViewBag.isstate = state;
                }

                // Same rule as the state filter, applied to HelpType, with 1000 meaning all types.
                ViewBag.istype = 1000;
                if (!string.IsNullOrEmpty(Request.Params["istype"]) && Request.Params["istype"].Is<int>() && int.Parse(Request.Params["istype"]) != 1000)
                {
                    var istype = int.Parse(Request.Params["istype"]);
                    query = query.Where(m => m.HelpType == istype);
                    ViewBag.istype = istype;
                }

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    // A keyword matches entries of matching users or entries whose description
                    // contains it. With no matched user, only the description is searched.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                        query = query.Where(m => userids.Contains(m.UserId) || m.Describe.Contains(keyword));
                    else
                    {
                        // No user matched, so only the description filter applies.
                        query = query.Where(m => m.Describe.Contains(keyword));
                    }
                    ViewBag.keyword = keyword;
                }

                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    // The date bounds are inclusive. A date-only stime such as 2020-01-05 means
                    // midnight, and an etime with the same date covers that whole day.
                    if (query != null)
                        query = query.Where(m => m.AddTime >= stime);
                    // Echoes the raw text rather than the parsed date, so the form shows exactly
                    // what was entered.
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // Only a midnight etime is widened: 2020-01-05 becomes 2020-01-05
                    // 23:59:59.9999999, while 2020-01-05 12:00 is used as given.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    if (query != null)
                        query = query.Where(m => m.AddTime <= etime);
                    ViewBag.etime = Request.Params["etime"];
                }


                int count = 0;
                if (query != null)
                {
                    // Runs a separate COUNT over the filtered query to get the total for the
                    // pager.
                    count = query.Count();
                }
                // ToPagedList loads only the rows of the requested page, at most pagesize (10).
                var list = query != null ? query.ToPagedList(page, pagesize) : new List<wky_facebook>().ToPagedList(page, pagesize);

                // The pager needs a URL that already carries a page parameter. When it is missing,
                // page=1 is appended with & if a query string exists, otherwise with ?. For
                // example, /Manager/KuaiYin/FaceList?istype=2 becomes
                // /Manager/KuaiYin/FaceList?istype=2&page=1.
                var url = Request.RawUrl + "";
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        url += "&page=1";
                    }
                    else
                    {
                        url += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PublicCommand.PageCommand.CreateInstance().pageNav(page, pagesize, count, url);

                ViewBag.count = count;
                // Materializes the current page as a list for the view.
                ViewBag.list = list.ToList();

                return View();
            }
        }

        //详情反馈信息
        public ActionResult FaceDetails(int id)
        {
            using (var spc = new SPContext())
            {
                PubVar.AdminViewLogin(this.HttpContext.Request);

                // Loads one feedback record by Id for the detail view.
                var model = spc.wky_facebook.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    this.Response.Redirect("/Manager/Admin/Error");
                }

                return View(model);
            }
        }

        //处理反馈信息
        public ActionResult FaceDo(int id)
        {
            using (var spc = new SPContext())
            {
                PubVar.AdminViewLogin(this.HttpContext.Request);

                // Loads the record for the processing form, which posts to FaceDo_Action.
                var model = spc.wky_facebook.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    this.Response.Redirect("/Manager/Admin/Error");
                }

                return View(model);
            }
        }
        /// <summary>
        /// ValidateInput(false) stops request validation from rejecting markup in hcontent. The
        /// action sets State to 1, and its success text calls that state "processing".
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult FaceDo_Action(int id, string title, string hcontent)
        {
            using (var spc = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }

                    var model = spc.wky_facebook.FirstOrDefault(m => m.Id == id);

                    if (model != null)
                    {
                        model.State = 1;

                        // A message to the feedback's user is queued only when both title and
                        // hcontent are non-empty. It is created unread (IsRead 0).
                        if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(hcontent))
                        {
                            spc.wky_message.Add(new wky_message()
                            {
                                UserId = model.UserId,
                                Title = title,
                                MContent = hcontent,
                                SendTime = DateTime.Now,
                                IsRead = 0
                            });
                        }
                        // One SaveChanges writes the state change and any message together; it
                        // returns the number of rows written. If the record already has State 1
                        // and no message is added, nothing changed, so 0 is returned and the
                        // failure reply is sent.
                        return Json(spc.SaveChanges() <= 0 ? new jsonback(false, "提交失败") : new jsonback(true, "反馈信息处理成功，现状态为“处理中”"));
                    }
                    // No feedback record has this id.
                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception)
                {
                    // Any exception, including one from SaveChanges, becomes a generic system
                    // error reply.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        //处理反馈信息
        public ActionResult FaceFinsh(int id)
        {
            using (var spc = new SPContext())
            {
                PubVar.AdminViewLogin(this.HttpContext.Request);

                // Loads the record for the completion form, which posts to FaceFinsh_Action.
                var model = spc.wky_facebook.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    this.Response.Redirect("/Manager/Admin/Error");
                }

                return View(model);
            }
        }
        /// <summary>
        /// Follows the same flow as FaceDo_Action but sets State to 2, which its success text calls
        /// "completed". The optional message is again sent only when both title and hcontent are
        /// present.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult FaceFinsh_Action(int id, string title, string hcontent)
        {
            using (var spc = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(this.HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }

                    var model = spc.wky_facebook.FirstOrDefault(m => m.Id == id);

                    if (model != null)
                    {
                        model.State = 2;

                        if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(hcontent))
                        {
                            spc.wky_message.Add(new wky_message()
                            {
                                UserId = model.UserId,
                                Title = title,
                                MContent = hcontent,
                                SendTime = DateTime.Now,
                                IsRead = 0
                            });
                        }

                        // As in FaceDo_Action, a record already in State 2 with no message gives 0
                        // saved rows and a failure reply.
                        return Json(spc.SaveChanges() <= 0 ? new jsonback(false, "提交失败") : new jsonback(true, "反馈信息处理完成"));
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
