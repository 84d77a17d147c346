/*
 * Serves the course ("微课") pages and the AJAX endpoints behind them, all reading and writing
 * through a fresh SPContext that each action disposes before returning. The listing actions
 * GetSearchLectures and GetCourses page course rows ten at a time, ordered by LookSum, and build
 * ready-made HTML list items that the page inserts directly. GetCourseGroup returns the same kind
 * of paged rows as plain JSON data instead. CourseInfo counts a visit and shows approved reviews.
 * GetChapterList and GetChapterListThis page a course's chapters as accordion HTML. SetPingJia
 * stores new reviews as unapproved, and UserCourseCollect toggles a favourite record for the
 * signed-in user.
 */
using SharePint.Code;
using SharePint.Context;
using Senparc.Weixin.MP.CommonAPIs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace SharePint.Controllers
{
    public partial class DocController : Controller
    {
        /// <summary>
        /// 文档搜索
        /// </summary>
        /// <param name="page"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public JsonResult GetSearchLectures(int page, string key)
        {
            // A null or empty key returns the "no data" message without opening a database
            // context.
            if (!string.IsNullOrEmpty(key))
            {
                using (SPContext context = new SPContext())
                {
                    // Pages are 1-based with ten rows each, so page 1 skips 0 rows and page 3
                    // skips 20, and the most-viewed matches come first.
                    List<web_course> flist = (from m in context.web_course.Where(m => m.CourseName.Contains(key)).OrderByDescending(m => m.LookSum).Skip((page - 1) * 10).Take(10) select m).ToList<web_course>();
                    // Returning state false for an empty page lets the client tell that it has
                    // scrolled past the last result.
                    if (flist.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (web_course wc in flist)
                        {
                            // A zero price is shown as free, with a chapter count; any other
                            // price, including a negative one, takes the paid branch, which shows
                            // the price instead.
                            if (wc.Price == 0)
                            {
                                sb.Append("<li>" +
                                            "<div class=\"img_box\">");
                                sb.Append(string.Format("<a href=\"/Doc/CourseInfo/{0}\"><img src=\"/Assets/doc/image/lectures/Free.png\" /></a>", wc.Id));
                                sb.Append("</div>" +
                                            "<div class=\"txt_box\">" +
                                                "<div class=\"txt_title\">");
                                // The name is HTML-encoded because it is inserted into markup, so
                                // characters such as < or & show as text and cannot break the list
                                // item.
                                sb.Append(string.Format("<a href=\"/Doc/CourseInfo/{0}\">{1}</a>", wc.Id, HttpUtility.HtmlEncode(wc.CourseName)));
                                sb.Append("</div>");
                                // This call runs once per row, so a full page of free courses
                                // makes ten separate chapter-count lookups.
                                sb.Append(string.Format("<div class=\"txt_chapter\">共{0}章节</div>", PubVar.GetCourseCharterNumCn(wc.Id)));
                                sb.Append(string.Format("<div class=\"txt_popeson\">{0}人已学习</div>", wc.LookSum));
                                sb.Append("</div><div class=\"clear\"></div></li>");
                            }
                            else
                            {
                                sb.Append("<li>" +
                                            "<div class=\"img_box\">");
                                sb.Append(string.Format("<a href=\"/Doc/CourseInfo/{0}\"><img src=\"/Assets/doc/image/lectures/charge.jpg\" /></a>", wc.Id));
                                sb.Append("</div>" +
                                            "<div class=\"txt_box\">" +
                                                "<div class=\"txt_title\">");
                                sb.Append(string.Format("<a href=\"/Doc/CourseInfo/{0}\">{1}</a>", wc.Id, HttpUtility.HtmlEncode(wc.CourseName)));
                                sb.Append("</div>");
                                sb.Append(string.Format("<div class=\"txt_money\">￥{0}</div>", wc.Price));
                                sb.Append(string.Format("<div class=\"txt_popeson\">{0}人已学习</div>", wc.LookSum));
                                sb.Append("</div><div class=\"clear\"></div></li>");
                            }
                        }
                        // The Json overload used here has no JsonRequestBehavior argument, so MVC
                        // refuses to serve this result to a GET request and the client has to
                        // POST.
                        return Json(new JsonMsg { state = true, msg = sb.ToString() });
                    }
                    else
                        return Json(new JsonMsg { state = false, msg = "暂无数据" });
                }
            }
            else
                return Json(new JsonMsg { state = false, msg = "暂无数据" });
        }

        /// <summary>
        /// 课程专区
        /// </summary>
        /// <returns></returns>
        public ActionResult CourseArea(int id)
        {
            //判断用户是否登录
            PubVar.UserLoginState(string.Format("/Doc/CourseArea/{0}", id));

            // The route id is passed to the view unchanged, where it becomes the type value the
            // view sends to GetCourses.
            ViewBag.type = id;
            return View();
        }

        /// <summary>
        /// 获取课程信息
        /// </summary>
        /// <param name="type"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public JsonResult GetCourses(int type, int page)
        {
            using (SPContext context = new SPContext())
            {
                // The page size is set once here so that both branches skip and take the same
                // number of rows.
                int size = 10;
                //免费
                if (type == 0)
                {
                    // Type 0 selects only courses with a price of exactly zero; every other type
                    // value falls through to the paid query.
                    List<web_course> flist = (from m in context.web_course.Where(m => m.Price == 0).OrderByDescending(m => m.LookSum).Skip((page - 1) * size).Take(size) select m).ToList<web_course>();
                    // Any() is used on the list that has already been loaded, so it does not run
                    // another query.
                    if (flist.Any())
                    {
                        StringBuilder sb = new StringBuilder();

                        foreach (web_course wc in flist)
                        {
                            sb.Append("<li>" +
                                        "<div class=\"img_box\">");
                            // Free items always show the free image and a chapter count, matching
                            // the free branch of GetSearchLectures.
                            sb.Append(string.Format("<a href=\"/Doc/CourseInfo/{0}\"><img src=\"/Assets/doc/image/lectures/Free.png\" /></a>", wc.Id));
                            sb.Append("</div>" +
                                        "<div class=\"txt_box\">" +
                                            "<div class=\"txt_title\">");
                            sb.Append(string.Format("<a href=\"/Doc/CourseInfo/{0}\">{1}</a>", wc.Id, HttpUtility.HtmlEncode(wc.CourseName)));
                            sb.Append("</div>");
                            sb.Append(string.Format("<div class=\"txt_chapter\">共{0}章节</div>", PubVar.GetCourseCharterNumCn(wc.Id)));
                            sb.Append(string.Format("<div class=\"txt_popeson\">{0}人已学习</div>", wc.LookSum));
                            sb.Append("</div><div class=\"clear\"></div></li>");
                        }
                        // The HTML string travels in msg, and state true tells the client to
                        // append it.
                        return Json(new JsonMsg { state = true, msg = sb.ToString() });
                    }
                    else
                        return Json(new JsonMsg { state = false, msg = "暂无数据" });
                }
                else
                {
                    //收费
                    List<web_course> mlist = (from m in context.web_course.Where(m => m.Price > 0).OrderByDescending(m => m.LookSum).Skip((page - 1) * size).Take(size) select m).ToList<web_course>();
                    // Paid courses require Price > 0, so a course with a negative price is left
                    // out of both type 0 and this list.
                    if (mlist.Any())
                    {
                        StringBuilder sb = new StringBuilder();

                        foreach (web_course wc in mlist)
                        {
                            sb.Append("<li>" +
                                        "<div class=\"img_box\">");
                            // Paid items use the paid image and show a ￥ price in place of the
                            // chapter count.
                            sb.Append(string.Format("<a href=\"/Doc/CourseInfo/{0}\"><img src=\"/Assets/doc/image/lectures/charge.jpg\" /></a>", wc.Id));
                            sb.Append("</div>" +
                                        "<div class=\"txt_box\">" +
                                            "<div class=\"txt_title\">");
                            sb.Append(string.Format("<a href=\"/Doc/CourseInfo/{0}\">{1}</a>", wc.Id, HttpUtility.HtmlEncode(wc.CourseName)));
                            sb.Append("</div>");
                            sb.Append(string.Format("<div class=\"txt_money\">￥{0}</div>", wc.Price));
                            sb.Append(string.Format("<div class=\"txt_popeson\">{0}人已学习</div>", wc.LookSum));
                            sb.Append("</div><div class=\"clear\"></div></li>");
                        }
                        // Same response shape as the free branch, so the client handles both types
                        // with one callback.
                        return Json(new JsonMsg { state = true, msg = sb.ToString() });
                    }
                    else
                        return Json(new JsonMsg { state = false, msg = "暂无数据" });
                }
            }
        }

        /// <summary>
        /// 微课分类
        /// </summary>
        /// <returns></returns>
        public ActionResult CourseGroup()
        {
            //判断用户是否登录
            PubVar.UserLoginState("/Doc/CourseGroup");

            // The group list is loaded with ToList inside the using block because the view renders
            // after the context has been disposed.
            using (SPContext context = new SPContext())
            {
                // Groups are shown in ascending Sort order.
                ViewBag.list = context.web_coursegroup.OrderBy(m => m.Sort).ToList();
                return View();
            }
        }

        /// <summary>
        /// 获取微课
        /// </summary>
        /// <param name="type"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public JsonResult GetCourseGroup(int type, int page)
        {
            // Unlike the other listing endpoints, this one returns data rather than HTML, so the
            // client builds the markup itself.
            using (SPContext context = new SPContext())
            {
                // type is matched against GroupId, so it holds a group id here, not the free or
                // paid flag used by GetCourses.
                var clist = (from m in context.web_course.Where(m => m.GroupId == type).
                                 OrderByDescending(m => m.LookSum).Skip((page - 1) * 10).Take(10)
                             select new
                             {
                                 // The projection keeps only the five fields the client needs and
                                 // renames them to short lowercase keys.
                                 id = m.Id,
                                 name = m.CourseName,
                                 time = m.CourseHour,
                                 look = m.LookSum,
                                 price = m.Price
                             }).ToList();
                // ToList above has already loaded the rows, so serializing clist after the context
                // is disposed still works; an empty page gives state false.
                return Json(!clist.Any() ? new JsonMsg { state = false, msg = "暂无数据" } 
                    : new JsonMsg { state = true, msg = "", obj = new { list = clist } });
            }
        }

        /// <summary>
        /// 考研一对一
        /// </summary>
        /// <returns></returns>
        public ActionResult KaoYanOneForOne()
        {
            // Only renders the view and does no login check, unlike the other page actions here.
            return View();
        }

        /// <summary>
        /// 课程详情
        /// </summary>
        /// <returns></returns>
        public ActionResult CourseInfo(int id)
        {
            //判断用户是否登录
            PubVar.UserLoginState(string.Format("/Doc/CourseInfo/{0}", id));

            using (SPContext context = new SPContext())
            {
                // The user is loaded before the id is checked and is handed to the view, so the
                // view can show user-specific content.
                web_user _user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // An id of zero or less skips the query and goes straight to the error page.
                if (id > 0)
                {
                    // Only a course with Flag 1 is shown; a course with any other flag gets the
                    // same "not found" redirect as a missing one.
                    web_course _course = context.web_course.FirstOrDefault(m => m.Id == id && m.Flag == 1);
                    if (_course != null)
                    {

                        // Every successful load adds one to LookSum and saves it straight away, so
                        // refreshes also count, and this counter drives the ordering of every
                        // listing above.
                        _course.LookSum = _course.LookSum + 1;
                        context.SaveChanges();


                        ViewBag.user = _user;
                        // Only talks with ispass 1 are listed, newest first, so reviews saved by
                        // SetPingJia with ispass 0 stay hidden until that flag changes.
                        ViewBag.talks = context.web_course_talk.Where(m => m.courseId == id && m.ispass == 1).OrderByDescending(m => m.time).ToList();
                        return View(_course);
                    }
                    else
                        return Redirect("/Error/Index/课程信息不存在");
                }
                else
                    return Redirect("/Error/Index/课程信息不存在");
            }
        }

        /// <summary>
        /// 获取微课章节
        /// </summary>
        /// <returns></returns>
        public JsonResult GetChapterList(int cid, int page)
        {

            // Chapters are paged ten at a time in ascending Id order, and only those with Flag 1
            // are included.
            using (SPContext context = new SPContext())
            {
                List<web_chapter> clist = (from m in context.web_chapter.Where(m => m.CourseId == cid && m.Flag == 1).OrderBy(m => m.Id).Skip((page - 1) * 10).Take(10) select m).ToList<web_chapter>();
                if (clist.Any())
                {
                    StringBuilder sb = new StringBuilder();

                    // The teacher name is fetched once per request, outside the loop, because
                    // every chapter of the course shows the same name.
                    string tName = PubVar.GetCourseTeacherName(cid);

                    foreach (web_chapter wc in clist)
                    {
                        sb.Append("<div class=\"hui-accordion\">");
                        // Both the clickable title div and the anchor inside it lead to the
                        // chapter page, so a click anywhere on the title navigates there.
                        sb.Append(string.Format("<div class=\"hui-accordion-title\" onclick=\"toUrl('/Doc/ChapterInfo/{0}')\">", wc.Id));
                        sb.Append(string.Format("<a href=\"/Doc/ChapterInfo/{0}\">{1}</a>", wc.Id, HttpUtility.HtmlEncode(wc.Name)));
                        // The empty ondd_ div gets an id based on the chapter id, so client script
                        // can find each chapter's slot.
                        sb.Append(string.Format("<div class=\"ondd\" id=\"ondd_{0}\"></div>", wc.Id));
                        sb.Append("</div>"
                                    + "<div class=\"hui-accordion-content hui-list\">");
                        // The lesson time and teacher name are HTML-encoded for the same reason as
                        // the chapter name.
                        sb.Append(string.Format("<label>课时：{0}</label>", HttpUtility.HtmlEncode(wc.coursetime)));
                        sb.Append(string.Format("<label>主讲老师：{0}</label>", HttpUtility.HtmlEncode(tName)));
                        sb.Append("</div></div>");
                    }
                    // An empty page returns "暂无章节" instead of the "暂无数据" used by the course
                    // listings.
                    return Json(new JsonMsg { state = true, msg = sb.ToString() });
                }
                else
                    return Json(new JsonMsg { state = false, msg = "暂无章节" });
            }
        }

        /// <summary>
        /// 获取微课章节
        /// </summary>
        /// <returns></returns>
        public JsonResult GetChapterListThis(int cid, int page, int id)
        {

            // Same paging and filtering as GetChapterList; the extra id parameter only marks the
            // current chapter.
            using (SPContext context = new SPContext())
            {
                List<web_chapter> clist = (from m in context.web_chapter.Where(m => m.CourseId == cid && m.Flag == 1).OrderBy(m => m.Id).Skip((page - 1) * 10).Take(10) select m).ToList<web_chapter>();
                if (clist.Any())
                {
                    StringBuilder sb = new StringBuilder();

                    string tName = PubVar.GetCourseTeacherName(cid);

                    foreach (web_chapter wc in clist)
                    {

                        // style stays empty for every chapter except the one whose Id equals id,
                        // so at most one chapter per page is highlighted.
                        string style = "";
                        if (wc.Id == id)
                        {
                            // The attribute text is placed inside the anchor tag by the {1} slot
                            // of the format below.
                            style = "style=\"color: #ffd738;\"";
                        }

                        sb.Append("<div class=\"hui-accordion\">");
                        sb.Append(string.Format("<div class=\"hui-accordion-title\" onclick=\"toUrl('/Doc/ChapterInfo/{0}')\">", wc.Id));
                        // If the current chapter falls on another page, nothing on this page is
                        // highlighted.
                        sb.Append(string.Format("<a href=\"/Doc/ChapterInfo/{0}\" {1}>{2}</a>", wc.Id, style, HttpUtility.HtmlEncode(wc.Name)));
                        sb.Append(string.Format("<div class=\"ondd\" id=\"ondd_{0}\"></div>", wc.Id));
                        sb.Append("</div>"
                                    + "<div class=\"hui-accordion-content hui-list\">");
                        sb.Append(string.Format("<label>课时：{0}</label>", HttpUtility.HtmlEncode(wc.coursetime)));
                        sb.Append(string.Format("<label>主讲老师：{0}</label>", HttpUtility.HtmlEncode(tName)));
                        sb.Append("</div></div>");
                    }
                    // The markup has the same structure as GetChapterList's, so the same client
                    // code can render either.
                    return Json(new JsonMsg { state = true, msg = sb.ToString() });
                }
                else
                    return Json(new JsonMsg { state = false, msg = "暂无章节" });
            }
        }

        /// <summary>
        /// 课程评价
        /// </summary>
        /// <returns></returns>
        public JsonResult SetPingJia(int cid, int dafen, string pjcon)
        {
            using (SPContext context = new SPContext())
            {
                // Convert.ToString turns a missing session value into an empty string instead of
                // throwing, so an expired session finds no user and takes the else branch.
                web_user _user = PubVar.GetLoginUser(Convert.ToString(SessionHelper.GetSession(PubVar.SessionOpenId)));
                if (_user != null)
                {
                    // A user can post at most one review per course in any 30-minute window: for
                    // example, after a review at 10:00, another at 10:20 is rejected and one at
                    // 10:31 is accepted.
                    DateTime ago = DateTime.Now.AddMinutes(-30.00);
                    // The window only counts this user's reviews of this course, so reviews of
                    // other courses are not limited.
                    if (context.web_course_talk.Count(m => m.courseId == cid && m.userId == _user.Id && m.time >= ago) == 0)
                    {
                        // dafen and pjcon are stored as received, and ispass 0 keeps the new
                        // review out of the CourseInfo list.
                        context.web_course_talk.Add(new web_course_talk
                        {
                            courseId = cid,
                            userId = _user.Id,
                            score = dafen,
                            appraisal = pjcon,
                            ispass = 0,
                            time= DateTime.Now
                        });
                        // The success message is returned after SaveChanges without checking how
                        // many rows were written.
                        context.SaveChanges();
                        return Json(new JsonMsg { state = true, msg = "课程评价提交成功" });
                    }
                    else
                        return Json(new JsonMsg { state = false, msg = "您刚刚提交了新的课程评价，请过段时间再评价吧。" });
                }
                else
                    return Json(new JsonMsg { state = false, msg = "请刷新页面充值" });
            }
        }

        /// <summary>
        /// 收藏微课
        /// </summary>
        /// <returns></returns>
        public JsonResult UserCourseCollect(int cid)
        {
            using (SPContext context = new SPContext())
            {
                // The user is looked up by OpenId directly through this context; a missing session
                // gives an empty string and so no user.
                string openid = Convert.ToString(SessionHelper.GetSession(PubVar.SessionOpenId));
                web_user _user = context.web_user.FirstOrDefault(m => m.OpenId == openid);
                if (_user != null)
                {
                    // Course favourites are records with type 3 and conId set to the course id,
                    // which lets the same table hold other kinds of content.
                    web_con_collect cc = context.web_con_collect.FirstOrDefault(m => m.userId == _user.Id && m.type == 3 && m.conId == cid);
                    if (cc != null)
                    {
                        // An existing record means the course is already a favourite, so this call
                        // removes it; each call toggles the state.
                        context.web_con_collect.Remove(cc);
                        // obj carries the button label to show next: "收藏" after removal, or "已收藏"
                        // if the delete wrote nothing and the course is still a favourite.
                        return context.SaveChanges() > 0 ? Json(new JsonMsg { state = true, msg = "已取消收藏", obj = "收藏" }) : Json(new JsonMsg { state = false, msg = "微课取消收藏失败", obj = "已收藏" });
                    }
                    else
                    {
                        // @class is always 0 for course favourites.
                        context.web_con_collect.Add(new web_con_collect
                        {
                            userId = _user.Id,
                            type = 3,
                            @class = 0,
                            conId = cid,
                            time = DateTime.Now
                        });
                        // A successful insert returns "已收藏" as the new label; if nothing was
                        // written, the label stays "收藏".
                        return context.SaveChanges() > 0 ? Json(new JsonMsg { state = true, msg = "已收藏", obj = "已收藏" }) : Json(new JsonMsg { state = false, msg = "微课收藏失败", obj = "收藏" });
                    }
                }
                else
                    return Json(new JsonMsg { state = false, msg = "用户信息已过期，请刷新页面后重试！" });
            }
        }
    }
}
