/*
 * Serves the signed-in user's own pages: a course chapter view, lists of course and print orders,
 * the profile page, and the choice of school, college and profession. Page actions first call
 * PubVar.UserLoginState with their own path, then resolve the user from the open id held in
 * session. They read or update rows through an SPContext created and disposed within the request.
 * The selection endpoints feed cascading dropdowns (area, school, college, profession), each with
 * a placeholder entry of value 0, and SetUserMajor stores the chosen ids. GetAllWordOrder builds
 * the print order list as HTML on the server, ten orders per call.
 */
using SharePint.Code;
using SharePint.Context;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Controllers
{
    public partial class DocController : Controller
    {
        #region 课程
        /// <summary>
        /// Resolves chapter, then course, and answers a non-positive id, a missing chapter and a
        /// missing or unpublished course with the same error redirect, so the client cannot tell
        /// these cases apart.
        /// </summary>
        public ActionResult ChapterInfo(int id)
        {
            PubVar.UserLoginState(string.Format("/Doc/ChapterInfo/{0}", id));
            using (SPContext ctx = new SPContext())
            {
                // The user is fetched only after the login-state call, using the open id stored in
                // session under PubVar.SessionOpenId.
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (id > 0)
                {
                    var chapter = ctx.web_chapter.FirstOrDefault(m => m.Id == id);
                    if (chapter != null)
                    {
                        // Only a course with Flag equal to 1 is shown; a chapter whose course has
                        // any other Flag leads to the error redirect.
                        var course = ctx.web_course.FirstOrDefault(m => m.Id == chapter.CourseId && m.Flag == 1);
                        if (course != null)
                        {
                            // The view counter is incremented and saved before rendering, so every
                            // request, including a reload, adds one.
                            course.LookSum += 1;
                            ctx.SaveChanges();
                            ViewBag.user = user;
                            ViewBag.chapter = chapter;
                            // Talks are taken for the chapter's whole course, not just this
                            // chapter, limited to ispass equal to 1 and ordered newest first.
                            ViewBag.talks = ctx.web_course_talk.Where(m => m.courseId == chapter.CourseId && m.ispass == 1).OrderByDescending(m => m.time).ToList();
                            return View(course);
                        }
                        else
                            return Redirect("/Error/Index/课程信息不存在");
                    }
                    else
                        return Redirect("/Error/Index/课程信息不存在");
                }
                else
                    return Redirect("/Error/Index/课程信息不存在");
            }
        }
        #endregion

        #region 打印
        public ActionResult MyLectures()
        {
            PubVar.UserLoginState("/Doc/MyLectures");
            using (SPContext ctx = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Keeps order types 3 and 5 with OrderFlag 1 and a positive CourseId, sorted by
                // CourseId; several orders for one course each remain as separate rows.
                var result = ctx.web_userwxorder.Where(m => m.UerId == user.Id && (m.OrderType == 3 || m.OrderType == 5) && m.OrderFlag == 1 && m.CourseId > 0).OrderBy(m => m.CourseId).ToList();
                return View(result);
            }
        }
        #endregion

        #region 账号
        public ActionResult MyIndex()
        {
            PubVar.UserLoginState("/Doc/MyIndex");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            return View(user);
        }
        public ActionResult ProfessionApprove()
        {
            PubVar.UserLoginState("/Doc/ProfessionApprove");
            var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            return View(user);
        }
        /// <summary>
        /// The user row is loaded by open id from this same context rather than through
        /// GetLoginUser, so the changes are tracked and saved here; no matching user returns the
        /// expired-login message.
        /// </summary>
        public JsonResult SetUserMajor(int areaid, int schoolid, int collegeid, int professionid)
        {
            using (SPContext ctx = new SPContext())
            {
                string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                var user = ctx.web_user.FirstOrDefault(m => m.OpenId == openid);
                if (user != null)
                {
                    user.stu_schoolid = schoolid;
                    user.stu_collegeid = collegeid;
                    user.stu_profession = professionid;
                    // Names are resolved and synced through UserCenterHelper only after the save
                    // reports at least one written row; a save that writes nothing returns the
                    // retry message and skips the sync.
                    if (ctx.SaveChanges() > 0)
                    {
                        string SchoolName = PubVar.GetSchoolName(schoolid);
                        string CollegeName = PubVar.GetCollegeName(collegeid);
                        string ProfessionName = PubVar.GetProfessionName(professionid);
                        UserCenterHelper.SyncUserInfo(user.unionId, SchoolName, CollegeName, ProfessionName);
                        return Json(new JsonMsg() { state = true, msg = "专业设置成功" });
                    }
                    else
                        return Json(new JsonMsg() { state = false, msg = "服务器繁忙，请稍后重试！" });
                }
                else
                    return Json(new JsonMsg() { state = false, msg = "登录信息过期，请刷新页面重试！" });
            }
        }
        /// <summary>
        /// Every dropdown endpoint returns the same shape: a placeholder in first and rows as
        /// value/text pairs in list, ordered by Sort and then Id so rows with equal Sort keep a
        /// stable order. Json is called without AllowGet, so ASP.NET MVC answers GET requests to
        /// these endpoints with an error and they need POST.
        /// </summary>
        public JsonResult GetSchoolArea()
        {
            using (SPContext ctx = new SPContext())
            {
                var result = ctx.stu_schoolarea.OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new { value = m.Id, text = m.Name }).ToList();
                return Json(new { first = new { value = 0, text = "请选择学校所属地区" }, list = result });
            }
        }
        public JsonResult GetAllSchool()
        {
            using (SPContext ctx = new SPContext())
            {
                // The filter leaves out rows with Id 0 or below, so no school shares the
                // placeholder's value 0.
                var result = ctx.stu_school.Where(m => m.Id > 0).OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new { value = m.Id, text = m.Name }).ToList();
                return Json(new { first = new { value = 0, text = "请选择学校" }, list = result });
            }
        }
        /// <summary>
        /// Returns the schools whose areaId equals the argument; passing the placeholder value 0
        /// returns whatever rows carry area 0, possibly an empty list.
        /// </summary>
        public JsonResult GetSchool(int areaid)
        {
            using (SPContext ctx = new SPContext())
            {
                var result = ctx.stu_school.Where(m => m.areaId == areaid).OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new { value = m.Id, text = m.Name }).ToList();
                return Json(new { first = new { value = 0, text = "请选择学校" }, list = result });
            }
        }
        /// <summary>
        /// Same pattern as GetSchool, keyed on the school id, and feeds GetProfession's college
        /// selection.
        /// </summary>
        public JsonResult GetCollege(int schoolid)
        {
            using (SPContext ctx = new SPContext())
            {
                var result = ctx.stu_college.Where(m => m.SchoolId == schoolid).OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new { value = m.Id, text = m.Name }).ToList();
                return Json(new { first = new { value = 0, text = "请选择学院" }, list = result });
            }
        }
        /// <summary>
        /// Last step of the cascade; the chosen profession id is what SetUserMajor stores in
        /// stu_profession.
        /// </summary>
        public JsonResult GetProfession(int collegeid)
        {
            using (SPContext ctx = new SPContext())
            {
                var result = ctx.stu_profession.Where(m => m.CollegeId == collegeid).OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new { value = m.Id, text = m.Name }).ToList();
                return Json(new { first = new { value = 0, text = "请选择专业" }, list = result });
            }
        }
        #endregion

        #region 订单
        public ActionResult WordOrder()
        {
            PubVar.UserLoginState("/Doc/WordOrder");
            using (SPContext ctx = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Three separate count queries: all orders, PayFlag 0 and PayFlag 1; an order with
                // any other PayFlag is counted only in the total.
                ViewBag.all = ctx.web_userprintorder.Where(m => m.UerId == user.Id).Count();
                ViewBag.wait = ctx.web_userprintorder.Where(m => m.UerId == user.Id && m.PayFlag == 0).Count();
                ViewBag.pay = ctx.web_userprintorder.Where(m => m.UerId == user.Id && m.PayFlag == 1).Count();
                return View();
            }
        }
        /// <summary>
        /// Uses UserIsLogin and a JSON message instead of the redirecting login check, because this
        /// endpoint is called from script. Page 1 skips 0 rows and takes 10; page 3 skips 20.
        /// </summary>
        public JsonResult GetAllWordOrder(int page=1)
        {
            if (PubVar.UserIsLogin())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                using (SPContext ctx = new SPContext())
                {
                    // The query is deferred, so Any() and the foreach each run it against the
                    // database; ordering by descending Id lists the newest orders first.
                    var order = ctx.web_userprintorder.Where(m => m.UerId == user.Id).OrderByDescending(m => m.Id).Skip((page - 1) * 10).Take(10);
                    if (order.Any())
                    {
                        StringBuilder strbuider = new StringBuilder();
                        foreach (web_userprintorder m in order)
                        {
                            strbuider.Append(string.Format("<div class=\"dingdan\" id=\"wait_order_{0}\">", m.Id) +
                                    string.Format("<div class=\"danhao zi\">订单编号：<span class=\"zi\">{0}</span></div>", m.OrderNo) +
                                    string.Format("<div class=\"shijian zi\">下单时间：<span class=\"zi\">{0:yyyy-MM-dd HH:mm:ss}</span></div>", m.AddTime));
                            // Details are fetched once per order, so a full page of ten orders
                            // makes ten extra detail lookups.
                            var orderdetial = PubVar.GetPrintOrderDetial(m.Id);
                            if (orderdetial.Any())
                            {
                                foreach (web__userprintorderdetial item in orderdetial)
                                {
                                    // Only orders with PorP equal to 1 render their detail items;
                                    // items of other orders, and items whose word lookup returns
                                    // null, add no markup.
                                    if (m.PorP == 1)
                                    {
                                        var pubword = PubVar.GetWord(item.WordId);
                                        if (pubword != null)
                                            strbuider.Append("<div class=\"dingdan-1\">" +
                                                            string.Format("<img src=\"{0}\">", pubword.Image) +
                                                            string.Format("<div class=\"ke\"><div class=\"zi\">{0}</div>", pubword.Name) +
                                                        string.Format("<div class=\"hui-fl jiage\">￥{0} </div><div class=\"hui-more yuanjia\">￥{1} </div></div></div>", pubword.Price, pubword.oldPrice));
                                    }
                                }
                            }
                            // Any order not marked paid (PayFlag other than 1) gets a button that
                            // calls the page's payOrder function with the order id.
                            if (m.PayFlag != 1)
                            {
                                strbuider.Append(string.Format("<div class=\"zaici\" onclick=\"payOrder({0})\">支付打印</div>", m.Id));
                            }
                            // Closes the order div opened with the wait_order_{Id} id and appends
                            // a separator line.
                            strbuider.Append("</div><div class=\"xian\"></div>");
                        }
                        // The assembled HTML is sent in msg with state true; a page past the last
                        // order returns state false with the no-data message.
                        return Json(new JsonMsg()
                        {
                            state = true,
                            msg = strbuider.ToString()
                        });
                    }
                    else
                        return Json(new JsonMsg() { state = false, msg = "暂无数据！" });
                }
            }
            else
            {
                return Json(new JsonMsg() { state = false, msg = "登录信息过期，请刷新该页面！" });
            }
        }
        #endregion
    }
}
