/*
 * Provides the manager-area screens and JSON actions for user coupons that carry a PrivilegeId,
 * meaning coupons granted by an administrator rather than claimed. The list page builds a
 * filtered, paged query and hands rows, filter values and pager HTML to its view through ViewBag.
 * The JSON actions check PubVar.AdminActionLogin first and return a jsonback holding a success
 * flag and a message. Administrators can look up a user by OpenId, grant them coupons, or delete
 * coupons by id. Each action opens its own SPContext and disposes it when the action ends.
 */
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using PagedList;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.WebPages;
using System.Collections.Generic;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class CouponController : Controller
    {
        public ActionResult SpecialCouponList()
        {
            using (SPContext ent = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                int pagesize = 10;
                //默认当前为首页
                int curpage = 1;
                //获取当前的页数 当前出示第一页
                try
                {
                    // A missing or non-numeric page makes int.Parse throw, and the catch falls
                    // back to 1. A zero or negative value such as -3 is also reset to 1.
                    curpage = int.Parse(Request.QueryString["page"]);
                    if (curpage <= 0)
                    {
                        curpage = 1;
                    }
                }
                catch
                {
                    curpage = 1;
                }
                // Only granted coupons (PrivilegeId > 0) are listed, newest Id first. Entity
                // Framework needs this ordering before ToPagedList can skip rows.
                IQueryable<web_usercoupon> query = ent.web_usercoupon.Where(m => m.PrivilegeId > 0).OrderByDescending(m => m.Id);
                // 1000 is the "all" value for the group dropdown and does not filter. Any other
                // integer filters by PrivilegeId, and non-integer input is ignored. The chosen
                // value is echoed so the view can reselect it.
                ViewBag.groupid = 1000; 
                if (!string.IsNullOrEmpty(Request.Params["groupid"]) && Request.Params["groupid"].Is<int>() && int.Parse(Request.Params["groupid"]) != 1000)
                {
                    int groupid = int.Parse(Request.Params["groupid"]);
                    query = query.Where(m => m.PrivilegeId == groupid);
                    ViewBag.groupid = groupid;
                }   
                // Uses the same 1000 "all" value as the group filter, here applied to IsUsed.
                ViewBag.isused = 1000;
                if (!string.IsNullOrEmpty(Request.Params["isused"]) && Request.Params["isused"].Is<int>() && int.Parse(Request.Params["isused"]) != 1000)
                {
                    int isused = int.Parse(Request.Params["isused"]);
                    query = query.Where(m => m.IsUsed == isused);
                    ViewBag.isused = isused;
                }
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // The keyword is turned into user ids through the OpenId lookup. If nothing
                    // matches, Where(m => false) returns an empty page instead of silently
                    // dropping the filter.
                    var userids = PubVar.GetUserIdsByOpenId(keyword);
                    if (userids!=null && userids.Any())
                    {
                        query = query.Where(m=>userids.Contains(m.UerId));
                    }
                    else {
                        query = query.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }
                int totalcount = 0;
                if (query != null)
                {
                    // The count runs on the filtered query before paging, so the total covers
                    // every page and not just the current one.
                    totalcount = query.Count();
                }
                // With pagesize 10, page 3 skips 20 rows and takes the next 10.
                IPagedList<web_usercoupon> templist = query.ToPagedList(curpage, pagesize);
                ViewBag.list = templist.ToList();
                string rawUrl = Request.RawUrl;
                // Adds page=1 to the URL when it is absent, so the URL given to pageNav always
                // carries a page parameter. It uses "&" when a query string already exists, so
                // "?groupid=5" becomes "?groupid=5&page=1".
                if (Request.QueryString["page"] == null)
                {
                    //如果不存在该参数条件，则默认添加该条件做为页码数
                    if (rawUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        rawUrl = rawUrl + "&page=1";
                    }
                    else
                    {
                        rawUrl = rawUrl + "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(curpage, pagesize, totalcount, rawUrl);
                ViewBag.count = totalcount; 
                // The group dropdown lists coupon types with type 2, the same set the add form
                // offers.
                ViewBag.groups = ent.web_coupontype.Where(m => m.type == 2).ToList();
                return View();
            }
        }

        public JsonResult SpecialCouponDel()
        {
            using (SPContext ent = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // StrsToInts turns a comma list such as "3,7,9" into ids. An empty result is
                    // rejected before anything is touched.
                    string ids = Request.Params["ids"];
                    int[] iids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (iids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    foreach (int cuid in iids)
                    {
                        // Ids with no matching row are skipped. All removals are committed by the
                        // single SaveChanges below.
                        var model = ent.web_usercoupon.FirstOrDefault(c => c.Id == cuid);
                        if (model != null)
                        {
                            ent.web_usercoupon.Remove(model);
                        }
                    }
                    // Returns failure when no rows were affected, for example when every id was
                    // missing.
                    return Json(ent.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
                }
                catch (Exception)
                {
                    // Any exception is reduced to a generic message, and nothing has been saved at
                    // that point.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        public ActionResult SpecialCouponAdd()
        {
            // Unlike the JSON actions, this page's result from the login check is not used to stop
            // the request. It only loads the type-2 groups for the form.
            PubVar.AdminViewLogin(Request);
            using (SPContext ent = new SPContext())
            {
                ViewBag.groups = ent.web_coupontype.Where(m => m.type == 2).ToList();
                return View();
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult SpecialCouponAdd_Action(string openid, int gid, int num,int pages,int day,string fremark)
        {
            using (SPContext ent = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // The user is matched by exact OpenId. An unknown OpenId returns the "member
                    // not found" message.
                    var userinfo = ent.web_user.FirstOrDefault(m=>m.OpenId== openid);
                    if (userinfo!=null)
                    {
                        // The default remark is built from the group's type name, and a non-empty
                        // fremark replaces it.
                        string remark = string.Format("{0}赠送打印券", PubVar.GetCouponTypeName(gid));
                        if (!string.IsNullOrEmpty(fremark)) {
                            remark = fremark;
                        }
                        // Adds num separate coupon rows. If num is zero or negative, nothing is
                        // added, SaveChanges returns 0 and the failure message is sent.
                        for (int i = 0; i < num; i++)
                        {
                            // ValidTime is the grant time plus day days, so day = 30 expires a
                            // month later, and ValidDay keeps the same number. PrivilegeId = gid
                            // means these rows show in SpecialCouponList only when gid is above
                            // zero.
                            ent.web_usercoupon.Add(new
                                Context.web_usercoupon
                            {
                                UerId = userinfo.Id,
                                CouponId = 0,
                                GetTime = DateTime.Now,
                                ValidTime = DateTime.Now.AddDays(day),
                                IsRelation = 0,
                                IsUsed = 0,
                                PrintSum = pages,
                                Instroduce = remark,
                                GroupId = 0,
                                PrivilegeId = gid,
                                IsLimit = 0
                                ,
                                CouponNo = ""
                                ,
                                ValidDay = day
                            });
                        }
                        // All num rows are saved in one SaveChanges call, and the result is
                        // reported as failure if nothing was written.
                        return Json(ent.SaveChanges() <= 0 ? new jsonback(false, "发放失败") : new jsonback(true, "打印券发放成功"));
                    }
                    return Json(new jsonback(false, "会员信息不存在"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult SpecialCouponQueryUser(string openid)
        {
            using (SPContext ent = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!string.IsNullOrEmpty(openid))
                    {
                        // Lets the admin confirm an OpenId before granting. On success the message
                        // field carries "[ID:12] nickname" rather than plain text.
                        var userinfo = ent.web_user.FirstOrDefault(m=>m.OpenId== openid);
                        if (userinfo!=null)
                        {
                            return Json(new jsonback(true, string.Format("[ID:{0}] {1}",userinfo.Id,userinfo.NickName)));
                        }
                        return Json(new jsonback(false, "会员信息不存在"));
                    }
                    return Json(new jsonback(false, "OPENID不能为空"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

    }
}
