/*
 * Lists courses, pages chapter lists as HTML inside JSON, and records course and chapter
 * subscriptions as web_userwxorder rows. Press stores the chosen press id in a three-day cookie;
 * Index then redirects to that press's list, and the paid and free ordering actions copy it into
 * PressId. Paid bookings first save a pending order (OrderFlag 0), then call WeChat Pay's unified
 * order through Senparc and place the JSAPI payment parameters in ViewData for the view. Free and
 * activation-code bookings save an already completed order (OrderFlag 1) in one step. Each action
 * opens its own SPContext and disposes it before returning.
 */
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using Senparc.Weixin.TenPay.V3;
using Senparc.Weixin.TenPay.V2;
using Senparc.Weixin.TenPay;
using Senparc.CO2NET.Utilities;
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Controllers
{
    /// <summary>
    /// 课程控制器
    /// </summary>
    public class CourseController : Controller
    {
        /// <summary>
        /// 课程列表展示
        /// </summary>
        /// <param name="id">查询关键字</param>
        public ActionResult Index(string id)
        {
            // Any exception from reading or parsing the cookie is swallowed, so a bad cookie falls
            // through to the normal course list instead of failing the request.
            try
            {
                // The cookie is only used when it is non-empty and passes IsInt; for example "12"
                // redirects to /Course/Press/12, while "abc" leaves the visitor on this page.
                if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                {
                    int pressid = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                    return Redirect(string.Format("/Course/Press/{0}", pressid));
                }
            }
            catch (Exception)
            {
            }

            // The URL handed to UserLoginState includes the search keyword, so the same filtered
            // list can be rebuilt from it.
            PubVar.UserLoginState(string.Format("/Course/Index/{0}", id));
            using (SPContext spc = new SPContext())
            {
                // The keyword comes from the route id segment and is null when the URL has none.
                ViewBag.key = id;
                if (!string.IsNullOrEmpty(id))
                {
                    // Only courses with Flag 1 whose name contains the keyword are listed, highest
                    // Sort first; among courses with equal Sort, the most recently added comes
                    // first.
                    var coursesearchlist = spc.web_course.Where(m => m.CourseName.Contains(id) && m.Flag == 1).OrderByDescending(m => m.Sort).ThenByDescending(m => m.AddTime).ToList();
                    return View(coursesearchlist);
                }
                // With no keyword, every course with Flag 1 is listed in the same
                // Sort-then-AddTime order.
                var courselist = spc.web_course.Where(m => m.Flag == 1).OrderByDescending(m => m.Sort).ThenByDescending(m => m.AddTime).ToList();
                return View(courselist);
            }
        }

        /// <summary>
        /// 出版社课程及资料下载列表
        /// </summary>
        /// <param name="id">菜单类型（0为课程资料下载）</param>
        public ActionResult Press(int id)
        {
            PubVar.UserLoginState(string.Format("/Course/Press/{0}", id));

            // The cookie is refreshed on each visit and expires three days later; until then Index
            // redirects here and new orders are stamped with this press id.
            CookieHelper.SetCookie(PubVar.CookiePressId, id.ToString(), DateTime.Now.AddDays(3));

            using (SPContext spc = new SPContext())
            {
                // The search keyword comes from the query string or form field "key", because the
                // route id here carries the press id.
                string key = Request.Params["key"];
                ViewBag.key = key;
                ViewBag.id = id;
                // The press record for this id is looked up through PubVar.GetPressUser and passed
                // to the view together with the id and keyword.
                ViewBag.press = PubVar.GetPressUser(id);
                if (!string.IsNullOrEmpty(key))
                {
                    // The press list is restricted to courses whose BelongId equals the press id
                    // and is ordered by AddTime alone, with no Sort ordering as in Index.
                    var courselist = spc.web_course.Where(m => m.CourseName.Contains(key) && m.Flag == 1 && m.BelongId == id).OrderByDescending(m => m.AddTime).ToList();
                    return View(courselist);
                }
                else
                {
                    // Without a keyword, all Flag 1 courses of this press are returned, newest
                    // first.
                    var courselist = spc.web_course.Where(m => m.Flag == 1 && m.BelongId == id).OrderByDescending(m => m.AddTime).ToList();
                    return View(courselist);
                }
            }
        }

        /// <summary>
        /// 课程介绍
        /// </summary>
        /// <param name="id">课程ID</param>
        public ActionResult Details(int? id)
        {
            // A null id still redirects, producing "/Doc/CourseInfo/" with an empty segment.
            return Redirect(string.Format("/Doc/CourseInfo/{0}", id));
        }

        /// <summary>
        /// 获取课程章节（异步）
        /// </summary>
        public JsonResult GetChapterList(int cid, int page, int uid)
        {
            using (SPContext spc = new SPContext())
            {
                // Pages are 1-based with ten chapters each, ordered by Id; page 3 skips 20 rows
                // and takes rows 21–30. A page past the last one yields an empty list and the "no
                // chapters" reply.
                var courseber = spc.web_chapter.Where(m => m.CourseId == cid && m.Flag == 1).OrderBy(m => m.Id).Skip((page - 1) * 10).Take(10).ToList();
                if (courseber.Any())
                {
                    // The uid argument is replaced by the id of the logged-in user taken from the
                    // session, or 0 when nobody is logged in, so subscription status always
                    // follows the session.
                    int loginuid = 0;
                    if (PubVar.UserIsLogin())
                    {
                        // The user is looked up by the OpenId stored in the session; if none is
                        // found, loginuid stays 0.
                        web_user loginuser = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                        if (loginuser != null)
                        {
                            loginuid = loginuser.Id;
                        }
                    }
                    uid = loginuid;

                    StringBuilder sbhtml = new StringBuilder();

                    foreach (var item in courseber)
                    {
                        // The per-chapter subscription flag is turned into "1" or "0" so it can be
                        // passed straight into the client-side getfiles call.
                        string isbook = PubVar.GetCourseChapterIsBook(uid, cid, item.Id) ? "1" : "0";
                        // The attachment link is emitted only when the chapter has a FileUrl; it
                        // carries the subscription flag, the file URL and the chapter id.
                        string filehtml = string.IsNullOrEmpty(item.FileUrl) ? "" : string.Format(@"<a onclick=""getfiles({0},'{1}',{2})"">获取课程附件</a>", isbook, item.FileUrl, item.Id);
                        // Each chapter becomes one list item: the clickable title calls toChapter
                        // with the chapter id, and the line below holds the status or price markup
                        // from GetCourseChapterHtml followed by the attachment link.
                        sbhtml.Append(string.Format(@"<li class=""ui-border-t""><div class=""ui-list-info""><h5 class=""ui-nowrap"" onclick=""toChapter({0})"">{1}</h5><p class=""ui-nowrap"">{2}{3}</p></div></li>", item.Id, item.Name, PubVar.GetCourseChapterHtml(uid, cid, item.Id, item.IsFree, item.Price), filehtml));
                    }

                    // The msg field carries the concatenated HTML fragment for the client to
                    // insert, not a plain message.
                    return Json(new JsonMsg() { state = true, msg = sbhtml.ToString() });
                }
                else
                    return Json(new JsonMsg() { state = false, msg = "暂无章节" });
            }
        }

        /// <summary>
        /// The values are read from configuration through ConfigHelper; WxPayKey is used both in
        /// the unified order request and when computing the JSAPI paySign.
        /// </summary>
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");       //微信支付API密钥（商户平台设置）
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");   //网站域名
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");    //微信公众号的appId
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");    //微信公众号的appSecret
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");    //商户号
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");    //签名签密
        /// <summary>
        /// The notify URL is sent with every unified order request as the address for payment
        /// result callbacks.
        /// </summary>
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");

        /// <summary>
        /// 订阅课程（微信支付）
        /// </summary>
        /// <param name="id">课程ID</param>
        public ActionResult BookCourse(int? id)
        {
            // The return URL includes the course id so the booking page can be reached again with
            // the same course.
            PubVar.UserLoginState(string.Format("/Course/BookCourse/{0}", id));
            using (SPContext spc = new SPContext())
            {
                // The current user is loaded by the OpenId held in the session and is used for the
                // booking check, the order owner and the payer's OpenId.
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // A null id fails this lifted comparison just like 0 or a negative id, and leads
                // to the generic order failure redirect.
                if (id > 0)
                {
                    var course = spc.web_course.FirstOrDefault(m => m.Id == id);
                    if (course != null)
                    {
                        // A course the user has already subscribed to skips payment and goes
                        // straight to its info page.
                        if (PubVar.GetCourseIsBook(id, user.Id))
                        {
                            return Redirect(string.Format("/Doc/CourseInfo/{0}", id));
                        }
                        // Free courses are shown without creating an order or payment data; free
                        // subscription goes through ZorePriceBook instead.
                        if (course.Price == 0)
                        {
                            return View(course);
                        }
                        // The press id stays 0 when the cookie is absent, non-numeric or
                        // unreadable.
                        int pressid = 0;
                        try
                        {
                            if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                            {
                                pressid = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                            }
                        }
                        catch (Exception)
                        {
                        }
                        //前台订单生成
                        web_userwxorder neworder = new web_userwxorder()
                        {
                            OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + TenPayUtil.BuildRandomStr(4),
                            UerId = user.Id,
                            Balance = course.Price,
                            OrderType = 3,
                            Instroduce = string.Format("【课程】{0}", course.CourseName),
                            AddTime = DateTime.Now,
                            OrderFlag = 0,
                            PrintOrderId = 0,
                            IsCoupon = 0,
                            CourseId = course.Id,
                            WordId = 0,
                            PressId = pressid,
                            Fromid = course.CreatId
                        };
                        // The order is saved with OrderFlag 0 before WeChat Pay is called, so its
                        // OrderNo exists in the database when it is sent as the merchant order
                        // number. OrderNo is a 12-digit yyMMddHHmmss timestamp followed by four
                        // random characters, 16 characters in all.
                        spc.web_userwxorder.Add(neworder);

                        // SaveChanges returns the number of rows written; zero means the order was
                        // not stored, and the user is sent to the error page without any payment
                        // call.
                        if (spc.SaveChanges() > 0)
                        {
                            try
                            {
                                //创建微信支付订单
                                string timeStamp = TenPayV3Util.GetTimestamp();
                                string nonceStr = TenPayV3Util.GetNoncestr();

                                // The amount is sent in the currency's smallest unit: Balance
                                // times 100, cast to int, which drops any remaining fraction;
                                // 19.99 becomes 1999. The order is a JSAPI payment bound to the
                                // user's OpenId and the client IP.
                                TenPayV3UnifiedorderRequestData requestdate = new TenPayV3UnifiedorderRequestData(WxAppId, WxMchid, neworder.Instroduce, neworder.OrderNo, (int)(neworder.Balance * 100), Request.UserHostAddress, WxNotifyUrl, TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);
                                var unifiedorderResult = TenPayV3.Unifiedorder(requestdate);//调用统一订单接口
                                // The package value passed to the page is the prepay_id returned
                                // by the unified order call, in the form "prepay_id=...".
                                string package = string.Format("prepay_id={0}", unifiedorderResult.prepay_id);

                                //设置支付参数
                                //这个参数是转化为json字符串后传给微信支付的
                                ViewData["appId"] = WxAppId;
                                ViewData["timeStamp"] = timeStamp;
                                ViewData["nonceStr"] = nonceStr;
                                ViewData["package"] = package;
                                // The signature covers appId, timeStamp, nonceStr and package, so
                                // the exact values placed in ViewData above must be the ones the
                                // page submits.
                                ViewData["paySign"] = TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, package, WxPayKey);
                            }
                            catch (Exception ex)
                            {
                                // Any failure in the payment call is logged with the course id and
                                // ends on an error page; the order row already saved stays with
                                // OrderFlag 0.
                                FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, string.Format("【课程ID:{0}】：", course.Id) + ex);
                                return Redirect("/Error/Index/课程订阅订单创建失败");
                            }
                        }
                        else
                        {
                            return Redirect("/Error/Index/课程订阅订单创建失败");
                        }

                        // The return URL defaults to the referring page when there is one.
                        if (Request.UrlReferrer != null)
                        {
                            ViewBag.url = Request.UrlReferrer.ToString();
                        }
                        // An explicit url request parameter overrides the referrer.
                        if (!string.IsNullOrEmpty(Request.Params["url"]))
                        {
                            ViewBag.url = Request.Params["url"];
                        }
                        return View(course);
                    }
                    else
                    {
                        return Redirect("/Error/Index/课程信息错误导致订单创建失败");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/订单创建失败");
                }
            }
        }

        /// <summary>
        /// 订阅课程（免付费专用）
        /// </summary>
        public JsonResult ZorePriceBook(int id)
        {
            // Unlike the page actions, this JSON endpoint reports a missing login as a message
            // rather than calling UserLoginState.
            if (PubVar.UserIsLogin())
            {
                using (SPContext spc = new SPContext())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    var course = spc.web_course.FirstOrDefault(m => m.Id == id);
                    // Only courses with Price 0 and PayWay 0 can be subscribed through this free
                    // path; any other course gets the course-information error.
                    if (course != null && course.Price == 0 && course.PayWay == 0)
                    {
                        //订单验证
                        var order = spc.web_userwxorder.Count(m => m.UerId == user.Id && m.OrderType == 3 && m.OrderFlag == 1 && m.CourseId == id);
                        // A completed (OrderFlag 1) type 3 order for this user and course counts
                        // as an existing subscription, and repeat requests are rejected.
                        if (order == 0)
                        {
                            int pressid = 0;
                            try
                            {
                                if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                                {
                                    pressid = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                                }
                            }
                            catch (Exception)
                            {
                            }
                            //前台订单生成
                            web_userwxorder neworder = new web_userwxorder()
                            {
                                OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + TenPayUtil.BuildRandomStr(4),
                                UerId = user.Id,
                                Balance = 0,
                                OrderType = 3,
                                Instroduce = string.Format("【课程】{0}订阅", course.CourseName),
                                AddTime = DateTime.Now,
                                OrderFlag = 1,
                                PrintOrderId = 0,
                                IsCoupon = 0,
                                CourseId = id,
                                WordId = 0,
                                PressId = pressid
                            };
                            // The free order is stored directly as completed with Balance 0, so no
                            // payment step follows; unlike BookCourse it sets no Fromid.
                            spc.web_userwxorder.Add(neworder);

                            // A zero row count from SaveChanges is reported to the client as a
                            // busy-server message.
                            if (spc.SaveChanges() <= 0)
                            {
                                return Json(new JsonMsg() { state = false, msg = "服务器繁忙，请稍后再试！" });
                            }
                            else
                            {
                                return Json(new JsonMsg() { state = true, msg = "课程订阅成功" });
                            }
                        }
                        else
                        {
                            return Json(new JsonMsg() { state = false, msg = "该课程已订阅！" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg() { state = false, msg = "课程信息错误，请刷新本页面后重新订阅！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg() { state = false, msg = "当前登录信息失效，请刷新本页面后重新订阅！" });
            }
        }

        /// <summary>
        /// 使用激活码订阅课程
        /// </summary>
        public ActionResult UseCode(int? id)
        {
            // This page only checks the subscription state and shows the code entry form; the code
            // itself is redeemed by CodeBook.
            PubVar.UserLoginState(string.Format("/Course/UseCode/{0}", id));
            using (SPContext spc = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (id > 0)
                {
                    var course = spc.web_course.FirstOrDefault(m => m.Id == id);
                    if (course != null)
                    {
                        if (PubVar.GetCourseIsBook(id, user.Id))
                        {
                            return Redirect(string.Format("/Doc/CourseInfo/{0}", id));
                        }
                        // The url request parameter, if given, becomes the return address;
                        // otherwise the page returns to the course info page.
                        ViewBag.url = !string.IsNullOrEmpty(Request.Params["url"]) ? Request.Params["url"] : string.Format("/Doc/CourseInfo/{0}", id);
                        return View(course);
                    }
                    else
                    {
                        return Redirect("/Error/Index/课程信息错误导致订单创建失败");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/订单创建失败");
                }
            }
        }

        /// <summary>
        /// 使用激活码订阅课程
        /// </summary>
        public JsonResult CodeBook(int id, string code)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext spc = new SPContext())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    var course = spc.web_course.FirstOrDefault(m => m.Id == id);
                    // Activation codes are accepted only for courses with a price above 0; free
                    // courses get the course-information error.
                    if (course != null && course.Price > 0)
                    {
                        // The code must belong to this course and have ChapterId 0, which marks a
                        // whole-course code rather than a chapter code.
                        var codemodel = spc.web_coursecode.FirstOrDefault(m => m.CourseId == id && m.Code == code && m.ChapterId == 0);
                        if (codemodel != null && codemodel.IsUsed == 0)
                        {
                            //订单验证
                            var order1 = spc.web_userwxorder.Count(m => m.UerId == user.Id && m.OrderType == 3 && m.OrderFlag == 1 && m.CourseId == id && (m.ChapterId == null || m.ChapterId == 0));
                            // A completed type 3 course-level order (ChapterId null or 0) means
                            // the course was already subscribed to.
                            if (order1 == 0)
                            {
                                // A completed type 5 course-level order already tied to this same
                                // code id also counts as subscribed.
                                var order2 = spc.web_userwxorder.Count(m => m.UerId == user.Id && m.OrderType == 5 && m.OrderFlag == 1 && m.CourseId == id && m.CodeId == codemodel.Id && (m.ChapterId == null || m.ChapterId == 0));
                                if (order2 == 0)
                                {
                                    //前台订单生成
                                    web_userwxorder neworder = new web_userwxorder()
                                    {
                                        OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + TenPayUtil.BuildRandomStr(4),
                                        UerId = user.Id,
                                        Balance = 0,
                                        OrderType = 5,
                                        Instroduce = string.Format("【激活码-课程】{0}", course.CourseName),
                                        AddTime = DateTime.Now,
                                        OrderFlag = 1,
                                        PrintOrderId = 0,
                                        IsCoupon = 0,
                                        CourseId = id,
                                        WordId = 0,
                                        CodeId = codemodel.Id
                                    };
                                    // The new order, with OrderType 5, Balance 0 and the code id,
                                    // and the code's used-state changes are written by the same
                                    // SaveChanges call.
                                    spc.web_userwxorder.Add(neworder);

                                    // The code is marked as used by this user at this moment, so a
                                    // later lookup fails the IsUsed == 0 check.
                                    codemodel.UseTime = DateTime.Now;
                                    codemodel.IsUsed = 1;
                                    codemodel.UserId = user.Id;

                                    if (spc.SaveChanges() <= 0)
                                    {
                                        return Json(new JsonMsg() { state = false, msg = "服务器繁忙，请稍后再试！" });
                                    }
                                    else
                                    {
                                        return Json(new JsonMsg() { state = true, msg = "课程订阅成功" });
                                    }
                                }
                            }
                            // Reached when either order check finds an existing subscription.
                            return Json(new JsonMsg() { state = false, msg = "该课程已订阅！" });
                        }
                        else
                        {
                            return Json(new JsonMsg() { state = false, msg = "激活码不存在或已被使用！" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg() { state = false, msg = "课程信息错误，请刷新本页面后重新订阅！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg() { state = false, msg = "当前登录信息失效，请刷新本页面后重新订阅！" });
            }
        }

        /// <summary>
        /// 跳转到章节详情页
        /// </summary>
        /// <param name="id">章节ID</param>
        public ActionResult Chapter(int? id)
        {
            // A null id redirects to "/Doc/ChapterInfo/" with an empty segment.
            return Redirect(string.Format("/Doc/ChapterInfo/{0}", id));
        }

        /// <summary>
        /// 订阅章节（微信支付）
        /// </summary>
        public ActionResult BookChapter(int? id)
        {
            // Follows the same flow as BookCourse, but for a single chapter, and stores the
            // chapter id on the order.
            PubVar.UserLoginState(string.Format("/Course/BookChapter/{0}", id));
            using (SPContext spc = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (id > 0)
                {
                    var chapter = spc.web_chapter.FirstOrDefault(m => m.Id == id);
                    if (chapter != null)
                    {
                        // A chapter the user already holds redirects to Chapter, which forwards on
                        // to the chapter info page.
                        if (PubVar.GetCourseChapterIsBook(user.Id, chapter.CourseId, chapter.Id))
                        {
                            return Redirect(string.Format("/Course/Chapter/{0}", id));
                        }
                        // Free chapters are shown without creating an order or payment data.
                        if (chapter.Price == 0)
                        {
                            return View(chapter);
                        }
                        int pressid = 0;
                        try
                        {
                            if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                            {
                                pressid = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                            }
                        }
                        catch (Exception)
                        {
                        }
                        //前台订单生成
                        web_userwxorder neworder = new web_userwxorder()
                        {
                            OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + TenPayUtil.BuildRandomStr(4),
                            UerId = user.Id,
                            Balance = chapter.Price,
                            OrderType = 5,
                            Instroduce = string.Format("【章节】{0}订阅", chapter.Name),
                            AddTime = DateTime.Now,
                            OrderFlag = 0,
                            PrintOrderId = 0,
                            IsCoupon = 0,
                            CourseId = chapter.CourseId,
                            WordId = 0,
                            ChapterId = chapter.Id,
                            PressId = pressid,
                            Fromid = chapter.CreatId
                        };
                        // The chapter order is type 5 with OrderFlag 0 and carries both the course
                        // id and the chapter id; it is saved before the payment call, as in
                        // BookCourse.
                        spc.web_userwxorder.Add(neworder);
                        if (spc.SaveChanges() > 0)
                        {
                            try
                            {
                                //创建微信支付订单
                                string timeStamp = TenPayV3Util.GetTimestamp();
                                string nonceStr = TenPayV3Util.GetNoncestr();

                                // The chapter price is converted to the smallest currency unit the
                                // same way, e.g. 2.5 becomes 250.
                                TenPayV3UnifiedorderRequestData requestdate = new TenPayV3UnifiedorderRequestData(WxAppId, WxMchid, neworder.Instroduce, neworder.OrderNo, (int)(neworder.Balance * 100), Request.UserHostAddress, WxNotifyUrl, TenPayV3Type.JSAPI, user.OpenId, WxPayKey, nonceStr);
                                var unifiedorderResult = TenPayV3.Unifiedorder(requestdate);//调用统一订单接口
                                string package = string.Format("prepay_id={0}", unifiedorderResult.prepay_id);

                                //设置支付参数
                                //这个参数是转化为json字符串后传给微信支付的
                                ViewData["appId"] = WxAppId;
                                ViewData["timeStamp"] = timeStamp;
                                ViewData["nonceStr"] = nonceStr;
                                ViewData["package"] = package;
                                // The page receives the same signed parameter set as in
                                // BookCourse.
                                ViewData["paySign"] = TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, package, WxPayKey);
                            }
                            catch (Exception ex)
                            {
                                // The failure is logged with the chapter id; the saved order stays
                                // pending.
                                FileCommand.CreateInstance().WriteLog(ErrorType.微信支付错误, string.Format("【课程章节ID:{0}】：", chapter.Id) + ex);
                                return Redirect("/Error/Index/章节订阅订单创建失败");
                            }
                        }
                        else
                        {
                            return Redirect("/Error/Index/章节订阅订单创建失败");
                        }
                        // Unlike BookCourse, no return URL is placed in ViewBag here.
                        return View(chapter);
                    }
                    else
                    {
                        return Redirect("/Error/Index/章节信息错误导致订单创建失败");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/订单创建失败");
                }
            }
        }

        /// <summary>
        /// 使用激活码订阅章节
        /// </summary>
        public ActionResult UseCodeChapter(int? id)
        {
            // This page only checks the chapter subscription state and shows the code form; the
            // code is redeemed by CodeBookChapter.
            PubVar.UserLoginState(string.Format("/Course/UseCodeChapter/{0}", id));
            using (SPContext spc = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (id > 0)
                {
                    var chapter = spc.web_chapter.FirstOrDefault(m => m.Id == id);
                    if (chapter != null)
                    {
                        // A chapter the user already holds skips the code form and goes to the
                        // chapter page.
                        if (PubVar.GetCourseChapterIsBook(user.Id, chapter.CourseId, chapter.Id))
                        {
                            return Redirect(string.Format("/Course/Chapter/{0}", id));
                        }
                        return View(chapter);
                    }
                    else
                    {
                        return Redirect("/Error/Index/章节信息错误导致订单创建失败");
                    }
                }
                else
                {
                    return Redirect("/Error/Index/订单创建失败");
                }
            }
        }

        /// <summary>
        /// 使用激活码订阅章节
        /// </summary>
        public JsonResult CodeBookChapter(int id, string code)
        {
            if (PubVar.UserIsLogin())
            {
                using (SPContext spc = new SPContext())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    var chapter = spc.web_chapter.FirstOrDefault(m => m.Id == id);
                    // Codes are accepted only for chapters with a price above 0.
                    if (chapter != null && chapter.Price > 0)
                    {
                        // The code must match the chapter's course, this chapter id and the
                        // entered text.
                        var codemodel = spc.web_coursecode.FirstOrDefault(m => m.CourseId == chapter.CourseId && m.ChapterId == id && m.Code == code);
                        if (codemodel != null && codemodel.IsUsed == 0)
                        {
                            //订单验证
                            var order1 = spc.web_userwxorder.Count(m => m.UerId == user.Id && m.OrderType == 3 && m.OrderFlag == 1 && m.CourseId == chapter.CourseId && m.ChapterId == id);
                            if (order1 == 0)
                            {
                                // A completed type 5 order for this chapter tied to the same code
                                // id also counts as subscribed.
                                var order2 = spc.web_userwxorder.Count(m => m.UerId == user.Id && m.OrderType == 5 && m.OrderFlag == 1 && m.CourseId == chapter.CourseId && m.ChapterId == id && m.CodeId == codemodel.Id);
                                if (order2 == 0)
                                {
                                    //前台订单生成
                                    web_userwxorder neworder = new web_userwxorder()
                                    {
                                        OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + TenPayUtil.BuildRandomStr(4),
                                        UerId = user.Id,
                                        Balance = 0,
                                        OrderType = 5,
                                        Instroduce = string.Format("【激活码-章节】{0}", chapter.Name),
                                        AddTime = DateTime.Now,
                                        OrderFlag = 1,
                                        PrintOrderId = 0,
                                        IsCoupon = 0,
                                        CourseId = chapter.CourseId,
                                        WordId = 0,
                                        CodeId = codemodel.Id,
                                        ChapterId = id
                                    };

                                    // The code's used-state changes are tracked on the loaded
                                    // entity, so the SaveChanges call below writes them together
                                    // with the new order.
                                    codemodel.UseTime = DateTime.Now;
                                    codemodel.IsUsed = 1;
                                    codemodel.UserId = user.Id;

                                    spc.web_userwxorder.Add(neworder);
                                    // A zero row count is reported as a busy-server message;
                                    // otherwise the chapter subscription is confirmed.
                                    if (spc.SaveChanges() <= 0)
                                    {
                                        return Json(new JsonMsg() { state = false, msg = "服务器繁忙，请稍后再试！" });
                                    }
                                    else
                                    {
                                        return Json(new JsonMsg() { state = true, msg = "章节订阅成功" });
                                    }
                                }
                            }
                            // Reached when either order check finds an existing chapter
                            // subscription.
                            return Json(new JsonMsg() { state = false, msg = "该章节已订阅！" });
                        }
                        else
                        {
                            return Json(new JsonMsg() { state = false, msg = "激活码不存在或已被使用！" });
                        }
                    }
                    else
                    {
                        return Json(new JsonMsg() { state = false, msg = "章节信息错误，请刷新本页面后重新订阅！" });
                    }
                }
            }
            else
            {
                return Json(new JsonMsg() { state = false, msg = "当前登录信息失效，请刷新本页面后重新订阅！" });
            }
        }
    }
}
