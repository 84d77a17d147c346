/*
 * Admin pages for company notices: a filtered, paged list, bulk delete, a send form with its JSON
 * handler, and a detail view. Each action opens its own SPContext in a using block and disposes it
 * before returning. The list action builds a query from optional request parameters, then counts
 * and pages it, and writes the search values back to ViewBag so the view can refill its filter
 * fields. Delete and send post JSON, check the admin session with PubVar.AdminActionLogin first,
 * and map any exception to a generic error reply.
 */
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class KuaiYinController : Controller
    {
        #region 系统管理--公司公告
        /// <summary>
        /// Renders the notice list, ten per page, newest Id first, with optional filters for user,
        /// read state, keyword and send-time range.
        /// </summary>
        public ActionResult MessageList()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Looks up the permission type whose pt_id equals the admin's p_ptid in the cached
                // list; null if none matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                int PageItemNumber = 10;//每页大小
                int page = 1; //当前页
                // A missing or non-numeric page throws in int.Parse and falls back to 1; zero or
                // negative values also become 1, so "page=-3" shows page 1.
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (!(page > 0)) { page = 1; }
                }
                catch (Exception)
                {
                    page = 1;
                }

                IQueryable<wky_message> vm = from m in db.wky_message orderby m.Id descending select m;

                #region 搜索
                // 0 tells the view that no user filter is set; the filter applies only to positive
                // integers.
                ViewBag.userid = 0;
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() && int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse(Request.Params["userid"]);
                    vm = vm.Where(m => m.UserId == userid);
                    ViewBag.userid = userid;
                }
                // 1000 means all read states; any other integer filters on an exact IsRead match.
                ViewBag.isread = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isread"]) && Request.Params["isread"].Is<int>() && int.Parse(Request.Params["isread"]) != 1000)
                {
                    int isread = int.Parse(Request.Params["isread"]);
                    vm = vm.Where(m => m.IsRead == isread);
                    ViewBag.isread = isread;
                }


                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // If the keyword matches known users, notices for those users also match, as
                    // well as titles that contain the keyword; otherwise only titles are searched.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        vm = vm.Where(m => userids.Contains(m.UserId) || m.Title.Contains(keyword));
                    }
                    else
                    {
                        vm = vm.Where(m => m.Title.Contains(keyword));
                    }
                    ViewBag.keyword = keyword;
                }
                ViewBag.stime = "";
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    DateTime stime = DateTime.Parse(Request.Params["stime"]);
                    if (vm != null)
                    {
                        vm = vm.Where(m => m.SendTime >= stime);
                    }
                    ViewBag.stime = Request.Params["stime"];
                }
                ViewBag.etime = "";
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    DateTime etime = DateTime.Parse(Request.Params["etime"]);
                    // A date with no time part is pushed to the last tick of that day, so an etime
                    // at midnight includes every notice sent that day.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    if (vm != null)
                    {
                        vm = vm.Where(m => m.SendTime <= etime);
                    }
                    ViewBag.etime = Request.Params["etime"];
                }
                int count = 0;
                if (vm != null)
                {
                    // The total is taken after all filters and before paging, and pageNav uses it
                    // to build the page links.
                    count = vm.Count();
                }
                // ToPagedList skips (page - 1) * 10 rows of the ordered query and takes the next
                // 10.
                var list = vm.ToPagedList(page, PageItemNumber);//获取分割后的
                //加载分割后的HTML
                string RawUrl = Request.RawUrl;
                // Adds page=1 when the URL has no page parameter, using & if a query string
                // already exists and ? otherwise, so pageNav gets a URL that contains a page
                // value.
                if (Request.QueryString["page"] == null)
                {
                    if (RawUrl.IndexOf("?") > 0)
                    {
                        RawUrl += "&page=1";
                    }
                    else
                    {
                        RawUrl += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, PageItemNumber, count, RawUrl);
                #endregion

                ViewBag.count = count;
                // Loads the page into a list while the context is still open, because the view
                // renders after it is disposed.
                ViewBag.list = list.ToList();
                return View();
            }
        }


        /// <summary>
        /// 公告删除
        /// </summary>
        public JsonResult MessageDel()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // ids is a comma-separated list of notice Ids, for example "5,9,12".
                    var ids = Request.Params["ids"];
                    int[] cuids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (cuids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    // Ids with no matching row are skipped; all removals are saved together in one
                    // SaveChanges call.
                    foreach (int cuid in cuids)
                    {
                        var m = db.wky_message.FirstOrDefault(c => c.Id == cuid);
                        if (m != null)
                        {
                            db.wky_message.Remove(m);
                        }
                    }
                    // Returns failure when no row was deleted, for example when none of the Ids
                    // exist.
                    if (db.SaveChanges() <= 0)
                    {
                        return Json(new jsonback(false, "删除失败"));
                    }
                    return Json(new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 发送公告
        /// </summary>
        public ActionResult MessageAdd()
        {
            using (SPContext db = new SPContext())
            {
                // Passes every user, ordered by Id, to the form as the list of possible
                // recipients.
                ViewBag.list = db.web_user.OrderBy(m => m.Id).ToList();
                return View();
            }
        }

        /// <summary>
        /// 公告发送处理
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult MessageAdd_Action(string fname,string fremark,string userids)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!(ValidataCommand.CreateInstance().isString(fname, fremark, userids)))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    // userids is a comma-separated list of user Ids; an empty result rejects the
                    // request before anything is added.
                    var ids = StringCommand.CreateInstance().StrsToInts(userids, ',');
                    if (ids.Length ==0)
                    {
                        return Json(new jsonback(false, "请选择接收通知的用户"));
                    }
                    // Adds one unread notice (IsRead 0) per listed Id, stamped with the server's
                    // local time, and saves them all in one SaveChanges call.
                    foreach (int id in ids)
                    {
                        db.wky_message.Add(new wky_message()
                        {
                            UserId = id,
                            Title = fname,
                            MContent = fremark,
                            SendTime = System.DateTime.Now,
                            IsRead = 0
                        });
                    }
                    if (db.SaveChanges() <= 0)
                    {
                        return Json(new jsonback(false, "发送失败"));
                    }
                    // The reported count is the number of Ids parsed, so three Ids give
                    // "成功发送3条通知".
                    return Json(new jsonback(true, $"成功发送{ids.Length}条通知"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 公告详情
        /// </summary>
        /// <param name="id"></param>
       public ActionResult MessageDetails(int id)
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                var m = db.wky_message.FirstOrDefault(c => c.Id == id);
                if (m == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(m);
            }
        }

        #endregion

    }
}
