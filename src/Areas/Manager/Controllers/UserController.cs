/*
 * Serves the Manager area's user administration: a paged, filterable list of web users and a POST
 * action that changes a user's IsVip flag. Each action opens its own SPContext, which is disposed
 * when the action returns. The list action passes the admin, permission and permission-type data
 * to the view through ViewBag alongside the page of users. The VIP action answers with a jsonback
 * object carrying a success flag and a message.
 */
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class UserController : Controller
    {

        /// <summary>
        /// Starts from all users, newest AddTime first, then narrows the query with optional sex,
        /// isvip and keyword filters before counting and paging it.
        /// </summary>
        public ActionResult UserList()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                ToolCommand _ToolCommand = ToolCommand.CreateInstance();
                admininfo _admininfomodel = _ToolCommand.ValidataAdmin(this.HttpContext.Request);
                permissioninfo _permissionmodel = _ToolCommand.ValidataRoot(this.HttpContext.Request, _admininfomodel);
                ViewBag.adminmodel = _admininfomodel;
                ViewBag.permissionmodel = _permissionmodel;
                // Picks the cached permission type whose pt_id equals the permission's p_ptid; the
                // value is null when none matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == _permissionmodel.p_ptid);
                const int pagesize = 10;//每页显示记录
                var page = 1;//初始化页码
                // A missing or non-numeric page makes int.Parse throw, which lands in the catch
                // and gives 1; zero or negative values also become 1, so "page=abc" and "page=-3"
                // both show the first page.
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0)
                    {
                        page = 1;
                    }
                }
                catch
                {
                    page = 1;
                }

                //实例化搜索类
                IQueryable<web_user> list = db.web_user.OrderByDescending(m => m.AddTime);

                // 1000 means "all": when the parameter is absent, not an integer, or equal to
                // 1000, no filter is added and the view gets 1000 back as the selection.
                ViewBag.sex = 1000;
                if (!string.IsNullOrEmpty(Request.Params["sex"]) && Request.Params["sex"].Is<int>() && int.Parse(Request.Params["sex"]) != 1000)
                {
                    int _sex = int.Parse(Request.Params["sex"]);
                    list = list.Where(m => m.Sex == _sex);
                    ViewBag.sex = _sex;
                }

                ViewBag.isvip = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isvip"]) && Request.Params["isvip"].Is<int>() && int.Parse(Request.Params["isvip"]) != 1000)
                {
                    int _isvip = int.Parse(Request.Params["isvip"]);
                    list = list.Where(m => m.IsVip == _isvip);
                    ViewBag.isvip = _isvip;
                }

                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string _keyword = Request.Params["keyword"];
                    // The keyword is matched as a substring in any of nine text columns; a match
                    // in one column is enough to keep the row.
                    list = list.Where(m =>
                        m.NickName.Contains(_keyword) ||
                        m.Remark.Contains(_keyword) ||
                        m.Country.Contains(_keyword) ||
                        m.Province.Contains(_keyword) ||
                        m.City.Contains(_keyword) ||
                        m.ZfbAccount.Contains(_keyword) ||
                        m.ZfbName.Contains(_keyword) ||
                        m.Phone.Contains(_keyword) ||
                        m.Mail.Contains(_keyword)
                    );
                    ViewBag.keyword = _keyword;
                }

                //符合搜索条件的记录总数
                var count = list.Count();
                //取分页记录
                var result = list.ToPagedList(page, pagesize);
                // Makes sure the URL given to pageNav carries a page parameter:
                // "/Manager/User/UserList" becomes "...?page=1", while "...?sex=1" becomes
                // "...&page=1".
                var urlQuery = Request.RawUrl; //获取原始查询字符串
                if (Request.QueryString["page"] == null)
                {
                    if (urlQuery.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        urlQuery += "&page=1";
                    }
                    else
                    {
                        urlQuery += "?page=1";
                    }
                }

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pagesize, count, urlQuery);//分页导航
                ViewBag.count = count;//用户数量
                // Only the rows of the current page are materialized here; count was taken over
                // the whole filtered query.
                ViewBag.list = result.ToList();

                return View();
            }

        }





        /// <summary>
        /// Rejects callers that fail the admin action login check, then stores flag as IsVip
        /// exactly as given; the message calls the user a management user for any flag other than
        /// 0.
        /// </summary>
        [HttpPost]
        public JsonResult UserSetVip(int id, int flag)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }

                    var _model = db.web_user.FirstOrDefault(c => c.Id == id);
                    if (_model != null)
                    {
                        _model.IsVip = flag;
                        string _falgstr = "已成功设置该用户为管理用户";
                        if (flag == 0)
                        {
                            _falgstr = "已成功设置该用户为普通用户";
                        }
                        // Success depends on SaveChanges writing at least one row, so setting the
                        // value the user already has can come back as "设置失败".
                        return Json(db.SaveChanges() > 0 ? new jsonback(true, _falgstr, null) : new jsonback(false, "设置失败", null));
                    }
                    return Json(new jsonback(false, "记录不存在", null));
                }
                catch (Exception)
                {
                    // Any exception from the login check, lookup or save is reported only as a
                    // generic system error.
                    return Json(new jsonback(false, "系统错误", null));
                }
            }

        }
    }
}
