/*
 * Serves a logged-in press user's order and withdrawal pages, and creates withdrawal requests
 * against that user's earnings. The four GET actions follow one pattern. Each reads the page
 * number, builds an IQueryable scoped to the user's Id, and narrows it with optional request
 * filters. It then counts and pages the result and passes the rows, the counts and the echoed
 * filter values to the view through ViewBag. Each of the two POST actions pairs with one list page
 * and recomputes the same balance formula that page shows. Under the shared static lock, it checks
 * the requested amount against that balance and inserts a pending withdrawal row.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using PagedList;
using SharePint.Context;
using SharePint.Code;
using SharePint.Code.PublicCommand;


namespace SharePint.Areas.Press.Controllers
{
    /// <summary>
    /// Every action creates and disposes its own SPContext, so no entity or query outlives a
    /// request. The only state shared across requests is the static WithdrawLock.
    /// </summary>
    public class OrderController : Controller
    {
        // Serialises the balance check and the insert of withdrawal requests.
        private static readonly object WithdrawLock = new object();

        /// <summary>
        /// 已购图文的订单列表
        /// </summary>
        /// <returns></returns>
        public ActionResult WordList()
        {
            // The page rows are materialised with ToList before this block disposes the context,
            // so the view receives in-memory objects rather than a live query.
            using (var db = new SPContext())
            {
                // PressViewLogin runs before GetLoginPress. The queries below read loginfo.Id
                // directly, so they depend on a logged-in press user being present.
                PubVar.PressViewLogin(HttpContext.Request);
                press_user loginfo = PubVar.GetLoginPress(HttpContext.Request);
                #region 分页数据
                //数据条数
                int pagesize = 10;
                //当前页数
                int currpage = 1;
                try
                {
                    // A missing or non-numeric page makes int.Parse throw, and the catch falls
                    // back to page 1. Zero or negative values are also clamped, so "?page=abc" and
                    // "?page=-3" both show page 1.
                    currpage = int.Parse(Request.QueryString["page"]);
                    if (currpage <= 0)
                    {
                        currpage = 1;
                    }
                }
                catch
                {
                    currpage = 1;
                }
                #endregion
                // Orders of type 0 for this press user, newest first by Id. Each filter below
                // composes onto this IQueryable, so nothing runs against the database until Count
                // and ToPagedList.
                IQueryable<web_userwxorder> li = from m in db.web_userwxorder where m.OrderType == 0 && m.PressId == loginfo.Id orderby m.Id descending select m;
                #region 查询处理
                //客户
                ViewBag.userid = 0;
                
                #region
                // The customer filter applies only to a positive integer. A value of 0, a negative
                // number or a non-number leaves every customer in the list, and ViewBag.userid
                // stays 0.
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>())
                {
                    if (int.Parse(Request.Params["userid"]) > 0)
                    {
                        var userid = int.Parse(Request.Params["userid"]);
                        li = from m in li where m.UerId == userid select m;
                        ViewBag.userid = userid;
                    }
                }
                #endregion
                //已处理 显示所有
                ViewBag.isrelation = 1000;
                #region
                // 1000 is the sentinel for "all flags". Any other integer keeps only orders whose
                // OrderFlag equals it exactly, and the chosen value is echoed back so the form
                // keeps its selection.
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>())
                {
                    if (int.Parse(Request.Params["isrelation"]) != 1000)
                    {
                        var isrelation = int.Parse(Request.Params["isrelation"]);
                        li = from m in li where m.OrderFlag == isrelation select m;
                        ViewBag.isrelation = isrelation;
                    }
                }
                #endregion
                //关键词
                ViewBag.keyword = "";
                #region
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    // The keyword is resolved to customer ids through PubVar.GetUserIds, and the
                    // orders are filtered by those ids.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        li = from m in li where userids.Contains(m.UerId) select m;
                    }
                    else
                    {
                        // When the keyword matches no customer, the query is replaced by an empty
                        // in-memory sequence. The page then shows zero rows instead of silently
                        // ignoring the keyword.
                        li = Enumerable.Empty<web_userwxorder>().AsQueryable();
                    }
                    
                    ViewBag.keyword = keyword;
                }
                #endregion
                //开始时间
                ViewBag.stime = "";
                #region
                // Is<DateTime> is checked before DateTime.Parse, so a malformed date is ignored
                // rather than throwing. The start bound is inclusive.
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    li = from m in li where m.AddTime >= stime select m;
                    ViewBag.stime = Request.Params["stime"];
                }
                #endregion
                //结束时间
                ViewBag.etime = "";
                #region
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // AddDays(1).AddTicks(-1) moves a bare date to the last tick of that same day.
                    // An end value that already carries a time other than midnight is used exactly
                    // as typed.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    // The end bound is inclusive, and a date typed without a time covers that whole
                    // day.
                    li = from m in li where m.AddTime <= etime select m;
                    ViewBag.etime = Request.Params["etime"];
                }
                #endregion
                #endregion
                #region 分页
                var count = 0;
                if (li != null)
                {
                      // The count covers the whole filtered result before paging. It feeds both
                      // the total shown in the view and the page navigation.
                      count = li.Count();
                }
              
                //数据分页集合
                var datalist = li.ToPagedList(currpage, pagesize);
                // When the URL has no page parameter, page=1 is appended. It uses "&" if a query
                // string already exists and "?" otherwise, so the URL given to pageNav always
                // carries a page value.
                string query = Request.RawUrl;
                //从页码
                if (Request.QueryString["page"] == null)
                {
                    if (query.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        query += "&page=1";
                    }
                    else
                    {
                        query += "?page=1";
                    }
                }
                // The navigation HTML is built from the current page, page size, total count and
                // the URL carrying the active filters, so page links keep the same filters.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currpage, pagesize, count, query);
                #endregion
               
                ViewBag.count = count;
                // Only the current page's rows are handed to the view.
                ViewBag.list = datalist.ToList();
                return View();
            }
        }

        /// <summary>
        /// 已购课程的订单列表
        /// </summary>
        /// <returns></returns>
        public ActionResult CourseList()
        {
            // Follows the same flow as WordList: page parsing, customer, flag, keyword and date
            // filters, then counting and paging. The only difference is the OrderType of the base
            // query.
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(HttpContext.Request);
                press_user loginfo = PubVar.GetLoginPress(HttpContext.Request);
                #region 分页数据
                //数据条数
                int pagesize = 10;
                //当前页数
                int currpage = 1;
                try
                {
                    currpage = int.Parse(Request.QueryString["page"]);
                    if (currpage <= 0)
                    {
                        currpage = 1;
                    }
                }
                catch
                {
                    currpage = 1;
                }
                #endregion
                // 订单类型 0文章；1课程；2专栏；3传媒；4购课
                IQueryable<web_userwxorder> li = from m in db.web_userwxorder where m.OrderType == 3 && m.PressId == loginfo.Id orderby m.Id descending select m;
                #region 查询处理
                //客户
                ViewBag.userid = 0;

                #region
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>())
                {
                    if (int.Parse(Request.Params["userid"]) > 0)
                    {
                        var userid = int.Parse(Request.Params["userid"]);
                        li = from m in li where m.UerId == userid select m;
                        ViewBag.userid = userid;
                    }
                }
                #endregion
                //已处理 显示所有
                ViewBag.isrelation = 1000;
                #region
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>())
                {
                    if (int.Parse(Request.Params["isrelation"]) != 1000)
                    {
                        var isrelation = int.Parse(Request.Params["isrelation"]);
                        li = from m in li where m.OrderFlag == isrelation select m;
                        ViewBag.isrelation = isrelation;
                    }
                }
                #endregion
                //关键词
                ViewBag.keyword = "";
                #region
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        li = from m in li where userids.Contains(m.UerId) select m;
                    }
                    else
                    {
                        // A keyword with no matching customer yields an empty list rather than an
                        // unfiltered one.
                        li = Enumerable.Empty<web_userwxorder>().AsQueryable();
                    }

                    ViewBag.keyword = keyword;
                }
                #endregion
                //开始时间
                ViewBag.stime = "";
                #region
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    li = from m in li where m.AddTime >= stime select m;
                    ViewBag.stime = Request.Params["stime"];
                }
                #endregion
                //结束时间
                ViewBag.etime = "";
                #region
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A date entered without a time is widened to the end of that day, so the end
                    // bound covers the whole day.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    li = from m in li where m.AddTime <= etime select m;
                    ViewBag.etime = Request.Params["etime"];
                }
                #endregion
                #endregion
                #region 分页
                var count = 0;
                if (li != null)
                {
                    count = li.Count();
                }

                //数据分页集合
                var datalist = li.ToPagedList(currpage, pagesize);
                string query = Request.RawUrl;
                //从页码
                if (Request.QueryString["page"] == null)
                {
                    if (query.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        query += "&page=1";
                    }
                    else
                    {
                        query += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currpage, pagesize, count, query);
                #endregion

                ViewBag.count = count;
                ViewBag.list = datalist.ToList();
                return View();
            }
        }

        /// <summary>
        /// 分发获得
        /// </summary>
        /// <returns></returns>
        public ActionResult ShareWithdraw()
        {
            // Lists this user's share withdrawal records (press_shareputmoney) with flag and date
            // filters only. It also computes the share balance that ShareWithdraw_Action checks
            // against.
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(HttpContext.Request);
                press_user loginfo = PubVar.GetLoginPress(HttpContext.Request);
                #region 分页数据
                //数据条数
                int pagesize = 10;
                //当前页数
                int currpage = 1;
                try
                {
                    currpage = int.Parse(Request.QueryString["page"]);
                    if (currpage <= 0)
                    {
                        currpage = 1;
                    }
                }
                catch
                {
                    currpage = 1;
                }
                #endregion
                // Withdrawal rows for this press user, newest first. Flag takes the place of
                // OrderFlag in the status filter below.
                IQueryable<press_shareputmoney> li = from m in db.press_shareputmoney where m.PressId == loginfo.Id orderby m.Id descending select m;
                #region 查询处理
                //区分已处理和未处理的
                ViewBag.isrelation = 1000;
                #region
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>())
                {
                    if (int.Parse(Request.Params["isrelation"]) != 1000)
                    {
                        var isrelation = int.Parse(Request.Params["isrelation"]);
                        // Only records whose Flag equals the chosen value are kept; 1000 skips
                        // this filter.
                        li = from m in li where m.Flag == isrelation select m;
                        ViewBag.isrelation = isrelation;
                    }
                }
                #endregion
                //开始时间
                ViewBag.stime = "";
                #region
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    li = from m in li where m.AddTime >= stime select m;
                    ViewBag.stime = Request.Params["stime"];
                }
                #endregion
                //结束时间
                ViewBag.etime = "";
                #region
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A bare end date is extended to its last tick, so records from that whole day
                    // are included.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    li = from m in li where m.AddTime <= etime select m;
                    ViewBag.etime = Request.Params["etime"];
                }
                #endregion
                #endregion
                #region 分页
                // Paging here works as in the order lists: a count of the filtered query, then 10
                // rows per page.
                var count = li.Count();
                //数据分页集合
                var datalist = li.ToPagedList(currpage, pagesize);
                string query = Request.RawUrl;
                //从页码
                if (Request.QueryString["page"] == null)
                {
                    if (query.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        query += "&page=1";
                    }
                    else
                    {
                        query += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currpage, pagesize, count, query);
                #endregion
                
                ViewBag.count = count;
                ViewBag.list = datalist.ToList();

                //账户余额 计算方式 SUM（已完成图文传媒的金额）* 分发分成比例 - SUM（提现的金额）
                //订单类型 0文章；1课程；2专栏；3传媒；4购课 订单标识 0未处理；1已处理 订单金额
                //左侧是通过传媒，图文获得的总收益；右侧是，已经提现的金额
                ViewBag.x1 = ((from m in db.web_userwxorder where m.PressId == loginfo.Id && m.OrderFlag == 1 && (m.OrderType == 3 || m.OrderType==5) select m.Balance).ToList().Sum() + (from m in db.web_userwordbuy where m.FenxiaoId == loginfo.Id && m.Flag==1 select m.Price).ToList().Sum()) * decimal.Parse(loginfo.ShareRate + "") / 100m;//分发的金额
                // This sums DoBalance over every share withdrawal record of the user, whatever its
                // Flag, so pending requests already reduce the available balance. The sum runs in
                // memory after ToList and is 0 when there are no rows.
                ViewBag.x2 = (from m in db.press_shareputmoney where m.PressId == loginfo.Id select m.DoBalance).ToList().Sum();

                // x1 is the type 3 and type 5 completed order balances plus the completed word
                // purchase prices, times ShareRate / 100. For example, (500 + 300) × 10 / 100 =
                // 80. With 30 already withdrawn, x3 = 80 − 30 = 50.
                ViewBag.x3 = ViewBag.x1 - ViewBag.x2;

                return View();
            }
        }

        /// <summary>
        /// 提交转账申请到提现金额的过程
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult ShareWithdraw_Action(decimal yuan)
        {
            // The endpoint returns a JSON result with a success flag and a message. It never
            // throws on a bad amount or missing login and instead reports the case in the message.
            using (SPContext db = new SPContext())
            {
                // This action does not call PressViewLogin. A null login falls through to the
                // final error response.
                press_user loginpress = PubVar.GetLoginPress(HttpContext.Request);
                if (loginpress != null)
                {
                    //此处需要判断用户是否绑定微信
                    if (string.IsNullOrEmpty(loginpress.PutOpenid))
                    {
                        // A withdrawal needs a bound payout account, so this check runs before the
                        // amount is validated.
                        return Json(new jsonback(false, "请先绑定提现的微信账户！", null));
                    }
                    // Only strictly positive amounts proceed, and zero or negative amounts get the
                    // amount error.
                    if (yuan > 0m)
                    {
                        // The lock covers recomputing the balance, checking it and inserting the
                        // row. Two requests in this process therefore cannot both pass the check
                        // against the same balance. The lock is shared with PutWithdraw_Action, so
                        // the two actions also wait on each other.
                        lock (WithdrawLock)
                        {
                            //获得的总收益
                            var xx0 = (from m in db.web_userwxorder where m.PressId == loginpress.Id && m.OrderFlag == 1 && (m.OrderType == 3 || m.OrderType == 5) select m.Balance).ToList().Sum() + (from m in db.web_userwordbuy where m.FenxiaoId == loginpress.Id && m.Flag==1 select m.Price).ToList().Sum(); //获取分发的余额
                            //已经提现的总余额 
                            var xx1 = (from m in db.press_shareputmoney where m.PressId == loginpress.Id select m.DoBalance).ToList().Sum();
                            // The same formula ShareWithdraw displays: earnings times ShareRate /
                            // 100, minus everything already requested. For example, 800 × 10 / 100
                            // − 30 = 50, so 50 passes and 50.01 is refused.
                            var xx = xx0 * decimal.Parse(loginpress.ShareRate + "") / 100m - xx1;//分发的余额
                            if (yuan <= xx)
                            {
                                // The new row is pending (Flag 0). DoBalance records the full
                                // requested amount, which is what later balance checks subtract.
                                // With yuan 50 and SharePutRate 2, Poundage is 1 and
                                // ArrivalBalance is 49. OrderNo is "FF", a yyMMddHHmmss timestamp
                                // and 4 random characters.
                                var model = new press_shareputmoney
                                {
                                    PressId = loginpress.Id,
                                    DoBalance = yuan,
                                    PutRate = loginpress.SharePutRate,
                                    Poundage = yuan * decimal.Parse(loginpress.SharePutRate + "") / 100m,
                                    ArrivalBalance = yuan - (yuan * decimal.Parse(loginpress.SharePutRate + "") / 100m),
                                    Flag = 0,
                                    Introduce = string.Format("{0}分发提现{1}元。", loginpress.Name, yuan),
                                    AddTime = DateTime.Now,
                                    OrderNo = string.Format("FF{0:yyMMddHHmmss}{1}", DateTime.Now, Senparc.Weixin.TenPay.V2.TenPayUtil.BuildRandomStr(4))
                                };
                                //保存到转账表
                                db.press_shareputmoney.Add(model);
                                // SaveChanges returns the number of rows written, and any positive
                                // count is reported as success. It runs inside the lock, so the
                                // next request's balance already includes this row.
                                return Json(db.SaveChanges() > 0 ? new jsonback(true, "提现申请提交成功", null) : new jsonback(false, "服务器繁忙，请稍后再试！", null));
                            }
                            else
                            {
                                // The refusal message includes the computed maximum, so the user
                                // sees how much can be withdrawn.
                                return Json(new jsonback(false, "提现金额超出可提现金额，最多可提现 " + xx + " 元！", null));
                            }
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "金额错误！", null));
                    }
                }
                // Reached only when no press user is logged in.
                return Json(new jsonback(false, "登录信息错误，请刷新后重试！", null));
            }
        }


        /// <summary>
        /// 获得
        /// </summary>
        /// <returns></returns>
        public ActionResult PutWithdraw()
        {
            // Lists this user's income withdrawal records (press_putmoney) and shows the income
            // balance. Unlike the share balance, no rate is applied to the income.
            using (var db = new SPContext())
            {
                PubVar.PressViewLogin(HttpContext.Request);
                press_user loginfo = PubVar.GetLoginPress(HttpContext.Request);
                #region 分页数据
                //数据条数
                int pagesize = 10;
                //当前页数
                int currpage = 1;
                try
                {
                    currpage = int.Parse(Request.QueryString["page"]);
                    if (currpage <= 0)
                    {
                        currpage = 1;
                    }
                }
                catch
                {
                    currpage = 1;
                }
                #endregion
                // Income withdrawal rows for this press user, newest first, filtered below by Flag
                // and date.
                IQueryable<press_putmoney> li = from m in db.press_putmoney where m.PressId == loginfo.Id orderby m.Id descending select m;
                #region 查询处理
                //区分已处理和未处理的
                ViewBag.isrelation = 1000;
                #region
                if (!string.IsNullOrEmpty(Request.Params["isrelation"]) && Request.Params["isrelation"].Is<int>())
                {
                    if (int.Parse(Request.Params["isrelation"]) != 1000)
                    {
                        var isrelation = int.Parse(Request.Params["isrelation"]);
                        li = from m in li where m.Flag == isrelation select m;
                        ViewBag.isrelation = isrelation;
                    }
                }
                #endregion
                //开始时间
                ViewBag.stime = "";
                #region
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    li = from m in li where m.AddTime >= stime select m;
                    ViewBag.stime = Request.Params["stime"];
                }
                #endregion
                //结束时间
                ViewBag.etime = "";
                #region
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A bare end date becomes the final tick of that day, so the filter includes
                    // the entire day.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    li = from m in li where m.AddTime <= etime select m;
                    ViewBag.etime = Request.Params["etime"];
                }
                #endregion
                #endregion
                #region 分页
                var count = li.Count();
                //数据分页集合
                var datalist = li.ToPagedList(currpage, pagesize);
                string query = Request.RawUrl;
                //从页码
                if (Request.QueryString["page"] == null)
                {
                    if (query.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        query += "&page=1";
                    }
                    else
                    {
                        query += "?page=1";
                    }
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currpage, pagesize, count, query);
                #endregion

                ViewBag.count = count;
                ViewBag.list = datalist.ToList();

                //账户余额 计算方式 SUM（已完成图文传媒的金额） - SUM（提现的金额）
                //订单类型 0文章；1课程；2专栏；3传媒；4购课 订单标识 0未处理；1已处理 订单金额
                //左侧是通过传媒，图文获得的总收益；右侧是，已经提现的金额 //获取传媒的相关数据
                ViewBag.x1 = (from m in db.web_userwxorder where m.Fromid == loginfo.Id && m.OrderFlag == 1 && (m.OrderType == 3 || m.OrderType == 5) select m.Balance).ToList().Sum(); //按课程收益
                // Course income comes from orders matched on Fromid. Per-use income comes from
                // completed word purchases matched on PressId.
                ViewBag.x2 = (from m in db.web_userwordbuy where m.PressId == loginfo.Id  && m.Flag==1 select m.Price).ToList().Sum(); //按次收益
                // ViewBag values are dynamic, so x3 is their runtime decimal sum; with 600 and 400
                // it is 1000.
                ViewBag.x3 = ViewBag.x1 + ViewBag.x2;
                // As with share withdrawals, every request counts toward x4, whatever its Flag.
                ViewBag.x4 = (from m in db.press_putmoney where m.PressId == loginfo.Id select m.DoBalance).ToList().Sum();
                // The available balance: with x3 = 1000 and x4 = 250, x5 = 750. PutWithdraw_Action
                // checks requests against this same figure.
                ViewBag.x5 = ViewBag.x3 - ViewBag.x4;
                

                return View();
            }
        }

        /// <summary>
        /// 提交转账申请到提现金额的过程
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult PutWithdraw_Action(decimal yuan)
        {
            // The income counterpart of ShareWithdraw_Action, with the same login, account binding
            // and positive amount checks, the same lock, and the same JSON responses.
            using (SPContext db = new SPContext())
            {
                press_user loginpress = PubVar.GetLoginPress(HttpContext.Request);
                if (loginpress != null)
                {
                    //此处需要判断用户是否绑定微信
                    if (string.IsNullOrEmpty(loginpress.PutOpenid))
                    {
                        return Json(new jsonback(false, "请先绑定提现的微信账户！", null));
                    }
                    if (yuan > 0m)
                    {
                        // The same static lock as the share withdrawal, so the balance check and
                        // insert cannot interleave with any other withdrawal in this process.
                        lock (WithdrawLock)
                        {
                            //获得的总收益
                            var xx0 = (from m in db.web_userwxorder where m.Fromid == loginpress.Id && m.OrderFlag == 1 && (m.OrderType == 3 || m.OrderType == 5) select m.Balance).ToList().Sum(); //按课程收益
                            var xx01 = (from m in db.web_userwordbuy where m.PressId == loginpress.Id && m.Flag==1 select m.Price).ToList().Sum(); //按次收益
                            //已经提现的总余额 
                            var xx1 = (from m in db.press_putmoney where m.PressId == loginpress.Id select m.DoBalance).ToList().Sum();
                            // Course income plus per-use income minus all earlier requests, with
                            // no rate applied. For example, 600 + 400 − 250 = 750.
                            var xx = xx0 + xx01 - xx1;
                            if (yuan <= xx)
                            {
                                // The pending row uses PutRate for the fee. With yuan 100 and
                                // PutRate 1, Poundage is 1 and ArrivalBalance is 99. OrderNo
                                // starts with "SR".
                                var model = new press_putmoney
                                {
                                    PressId = loginpress.Id,
                                    DoBalance = yuan,
                                    PutRate = loginpress.PutRate,
                                    Poundage = yuan * decimal.Parse(loginpress.PutRate + "") / 100m,
                                    ArrivalBalance = yuan - (yuan * decimal.Parse(loginpress.PutRate + "") / 100m),
                                    Flag = 0,
                                    Introduce = string.Format("{0}收入提现{1}元。", loginpress.Name, yuan),
                                    AddTime = DateTime.Now,
                                    OrderNo = string.Format("SR{0:yyMMddHHmmss}{1}", DateTime.Now, Senparc.Weixin.TenPay.V2.TenPayUtil.BuildRandomStr(4))
                                };
                                //保存到转账表
                                db.press_putmoney.Add(model);
                                // Any positive number of saved rows counts as success, and any
                                // other result returns the busy message.
                                return Json(db.SaveChanges() > 0 ? new jsonback(true, "提现申请提交成功", null) : new jsonback(false, "服务器繁忙，请稍后再试！", null));
                            }
                            else
                            {
                                // The maximum shown is the same balance the page displays as x5.
                                return Json(new jsonback(false, "提现金额超出可提现金额，最多可提现 " + xx + " 元！", null));
                            }
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "金额错误！", null));
                    }
                }
                // Returned only when GetLoginPress yields no press user.
                return Json(new jsonback(false, "登录信息错误，请刷新后重试！", null));
            }
        }
    }
}
