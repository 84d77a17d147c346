/*
 * Serves six manager-area list pages over the x_printorder, x_printorder_wechat,
 * web_word_freeprint and web_user_buyvip tables. Each action runs the same pipeline. It checks the
 * login, then checks permission against permissionTypes.OrderList, then reads optional filters
 * from the query string. It narrows one table of a fresh CoreDBContext with chained Where calls,
 * orders by autokeyid descending and cuts one page with PagedList. The filter strings are then
 * copied into ViewBag beside the page. Each action opens and disposes its own context, and a
 * failed check yields an empty page instead of data.
 */
using App.Utils;
using PagedList;
using SharePint.Content.Settings;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace SharePint.Areas.Manager.Controllers
{
    /// <summary>
    /// Holds no fields, so every action keeps its filters, page number and database context in
    /// locals, and nothing carries over between requests.
    /// </summary>
    public class OrderController : Controller
    {
        //网上订单列表
        public ActionResult OrderList()
        {
            // The two checks are nested so that data is loaded only when both IsLogin and
            // CheckAction return true; if either returns false, control falls past both blocks to
            // the empty-page return at the end of the method.
            if (HtmlHelp.IsLogin(this.HttpContext))
            {
                if (HtmlHelp.CheckAction(this.HttpContext, (int)permissionTypes.OrderList))
                {
                    // Stores the name of the OrderList enum member, obtained through Enum.GetName,
                    // for the view; every action in this class sets the same value.
                    ViewBag.lipagelistname = Enum.GetName(typeof(permissionTypes), permissionTypes.OrderList);
                    var admin = this.HttpContext.Session["admininfo"] as admininfo;

                    // Defaults used when a parameter is absent: page 1, the manager page size from
                    // ShareSettings, and empty strings that the later checks read as "no filter".
                    int page = 1;
                    int pagesize = ShareSettings.Page_manageSize;
                    string key = "";
                    string mobile = "";
                    string username = "";
                    string status = "";
                    string printtype = "";
                    string startweek = "";
                    string endweek = "";

                    int printshopid = 0;

                    // Each parameter is copied only when it has non-whitespace content, so a blank
                    // or whitespace-only value leaves the empty default and adds no filter.
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["page"]))
                    {
                        // The page number goes through CalcHelp.CheckInt, and whatever it returns
                        // is passed straight to ToPagedList as the one-based page index.
                        page = CalcHelp.CheckInt(Request.QueryString["page"]);
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["key"]))
                    {
                        key = Request.QueryString["key"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["mobile"]))
                    {
                        mobile = Request.QueryString["mobile"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["username"]))
                    {
                        username = Request.QueryString["username"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["status"]))
                    {
                        status = Request.QueryString["status"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["printtype"]))
                    {
                        printtype = Request.QueryString["printtype"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["startweek"]))
                    {
                        startweek = Request.QueryString["startweek"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["endweek"]))
                    {
                        endweek = Request.QueryString["endweek"];
                    }

                    // Declared outside the using block so the fetched page can still be returned
                    // after the context is disposed.
                    IPagedList<x_printorder> xorders = null;
                    using (var coreDB = new CoreDBContext())
                    {
                        // AsQueryable keeps the variable typed as IQueryable, so each conditional
                        // Where below is appended to one expression and the database sees a single
                        // combined query when the page is fetched.
                        var printqueryable = coreDB.x_printorder.AsQueryable();

                        if (printshopid > 0)
                        {
                            printqueryable = printqueryable.Where(m => m.printshop_id == printshopid);
                        }

                        // Contains is a substring match, so a key of "123" matches any order id
                        // containing 123 anywhere, not only ids equal to it.
                        if (!key.IsNullOrWhiteSpace())
                        {
                            printqueryable = printqueryable.Where(m => m.printorder_id.Contains(key));
                        }
                        if (!mobile.IsNullOrWhiteSpace())
                        {
                            // Mobile and username are substring matches as well; an omitted value
                            // never reaches these lines, so it excludes no rows.
                            printqueryable = printqueryable.Where(m => m.mobile.Contains(mobile));
                        }
                        if (!username.IsNullOrWhiteSpace())
                        {
                            printqueryable = printqueryable.Where(m => m.username.Contains(username));
                        }

                        // String2Int turns the status text into an int; a result of 0, whether
                        // from "0" or from any text it converts to 0, adds no filter, so status 0
                        // cannot be selected through this parameter.
                        if (!status.String2Int().Equals(0))
                        {
                            // The value is converted once into a local so the lambda captures a
                            // plain int rather than a call to String2Int inside the query
                            // expression.
                            int realStatus = status.String2Int();
                            printqueryable = printqueryable.Where(m => m.printorder_status == realStatus);
                        }
                        if (!printtype.String2Int().Equals(0))
                        {
                            // Same rule as status: a printtype that converts to 0 means no
                            // link-type filter, and any other value must equal
                            // printorder_linktype.
                            int realType = printtype.String2Int();
                            printqueryable = printqueryable.Where(m => m.printorder_linktype == realType);
                        }
                        //week
                        if (!startweek.IsDatetime() && !endweek.IsDatetime())
                        {
                            // Reached when neither bound is a valid date, including when both are
                            // empty. The window ends at tomorrow's midnight and starts seven days
                            // earlier. If today is day D, it runs from D−6 at 00:00 to D+1 at
                            // 00:00, covering the seven calendar days D−6 through D.
                            var endweekTime = DateTime.Now.Date.AddHours(24);
                            var startweekTime = endweekTime.AddDays(-7);

                            // Both ends are inclusive, so an order stamped exactly at the closing
                            // midnight also falls inside the window.
                            printqueryable = printqueryable.Where(m => m.printorder_timeadd >= startweekTime && m.printorder_timeadd <= endweekTime);
                            // The computed bounds are written back into startweek and endweek, so
                            // ViewBag carries the default window instead of empty strings.
                            startweek = startweekTime.ToStringDate();
                            endweek = endweekTime.ToStringDate();
                        }
                        else
                        {
                            // Reached when at least one bound is a valid date; an empty start
                            // falls back to today's midnight, so giving only an end date searches
                            // from today onward.
                            var startweekTime = DateTime.Now.Date;
                            if (!String.IsNullOrEmpty(startweek))
                            {
                                startweekTime = startweek.String2Datetime();
                            }
                            var endweekTime = DateTime.Now.Date.AddHours(24);
                            if (!String.IsNullOrEmpty(endweek))
                            {
                                // One day is added so the whole end day is included. For an end
                                // value parsed as day E at 00:00, the upper bound becomes E+1 at
                                // 00:00. An empty end falls back to tomorrow's midnight, as in the
                                // default branch.
                                endweekTime = endweek.String2Datetime().AddDays(1);
                            }
                            // In this branch startweek and endweek keep the raw query strings, so
                            // the view gets back exactly what was submitted.
                            printqueryable = printqueryable.Where(m => m.printorder_timeadd >= startweekTime && m.printorder_timeadd <= endweekTime);
                        }
                        // Sorting comes after every filter and before paging, newest autokeyid
                        // first, and gives the Skip and Take inside ToPagedList a defined order.
                        printqueryable = printqueryable.OrderByDescending(m => m.autokeyid);
                        // ToPagedList runs the query here, while coreDB is still open; moving this
                        // call after the using block would query a disposed context.
                        xorders = printqueryable.ToPagedList(page, pagesize);
                    }

                    // The filter strings go back to the view unchanged so it can show the current
                    // search state.
                    ViewBag.key = key;
                    ViewBag.mobile = mobile;
                    ViewBag.username = username;
                    ViewBag.status = status;
                    ViewBag.printtype = printtype;
                    ViewBag.startweek = startweek;
                    ViewBag.endweek = endweek;

                    return View(xorders);
                }

            }
            // Fallback for a failed login or permission check: an empty list wrapped as page 1
            // with page size 10, so the view still gets an IPagedList model, with no ViewBag
            // filters set.
            return View(new List<x_printorder>().ToPagedList(1, 10));
        }
        //微信订单列表
        public ActionResult OrderWechatList()
        {
            // Lists x_printorder_wechat rows with the same checks, text filters and paging as
            // OrderList. It adds a pay-type filter and applies no date window, so matching rows
            // from all dates are paged.
            if (HtmlHelp.IsLogin(this.HttpContext))
            {
                if (HtmlHelp.CheckAction(this.HttpContext, (int)permissionTypes.OrderList))
                {
                    ViewBag.lipagelistname = Enum.GetName(typeof(permissionTypes), permissionTypes.OrderList);
                    var admin = this.HttpContext.Session["admininfo"] as admininfo;

                    int page = 1;
                    int pagesize = ShareSettings.Page_manageSize;
                    string key = "";
                    string mobile = "";
                    string username = "";
                    string status = "";
                    string printtype = "";
                    string paytype = "";

                    int printshopid = 0;

                    if (!string.IsNullOrWhiteSpace(Request.QueryString["page"]))
                    {
                        page = CalcHelp.CheckInt(Request.QueryString["page"]);
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["key"]))
                    {
                        key = Request.QueryString["key"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["mobile"]))
                    {
                        mobile = Request.QueryString["mobile"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["username"]))
                    {
                        username = Request.QueryString["username"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["status"]))
                    {
                        status = Request.QueryString["status"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["printtype"]))
                    {
                        printtype = Request.QueryString["printtype"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["paytype"]))
                    {
                        paytype = Request.QueryString["paytype"];
                    }

                    IPagedList<x_printorder_wechat> xorders = null;
                    using (var coreDB = new CoreDBContext())
                    {
                        // Starts from the whole x_printorder_wechat table; key is matched against
                        // printorder_wechat_id instead of printorder_id.
                        var printqueryable = coreDB.x_printorder_wechat.AsQueryable();

                        if (printshopid > 0)
                        {
                            printqueryable = printqueryable.Where(m => m.printshop_id == printshopid);
                        }

                        if (!key.IsNullOrWhiteSpace())
                        {
                            printqueryable = printqueryable.Where(m => m.printorder_wechat_id.Contains(key));
                        }
                        if (!mobile.IsNullOrWhiteSpace())
                        {
                            printqueryable = printqueryable.Where(m => m.mobile.Contains(mobile));
                        }
                        if (!username.IsNullOrWhiteSpace())
                        {
                            printqueryable = printqueryable.Where(m => m.username.Contains(username));
                        }

                        if (!status.String2Int().Equals(0))
                        {
                            int realStatus = status.String2Int();
                            printqueryable = printqueryable.Where(m => m.printorder_status == realStatus);
                        }
                        if (!printtype.String2Int().Equals(0))
                        {
                            int realType = printtype.String2Int();
                            printqueryable = printqueryable.Where(m => m.printorder_linktype == realType);
                        }
                        // paytype follows the status rule: a value converting to 0 adds no filter,
                        // and any other value must equal printorder_paytype.
                        if (!paytype.String2Int().Equals(0))
                        {
                            int realType = paytype.String2Int();
                            printqueryable = printqueryable.Where(m => m.printorder_paytype == realType);
                        }

                        // Same ordering and in-context paging as OrderList.
                        printqueryable = printqueryable.OrderByDescending(m => m.autokeyid);
                        xorders = printqueryable.ToPagedList(page, pagesize);
                    }

                    ViewBag.key = key;
                    ViewBag.mobile = mobile;
                    ViewBag.username = username;
                    ViewBag.status = status;
                    ViewBag.printtype = printtype;
                    ViewBag.paytype = paytype;

                    return View(xorders);
                }

            }
            // Empty x_printorder_wechat page for a failed check, matching the model type of the
            // success path.
            return View(new List<x_printorder_wechat>().ToPagedList(1, 10));
        }

        //微信订单列表-主动用户
        public ActionResult OrderWechatUserList()
        {
            // Identical to OrderWechatList, except that the base query is narrowed to one
            // printorder_source value before any filter from the query string.
            if (HtmlHelp.IsLogin(this.HttpContext))
            {
                if (HtmlHelp.CheckAction(this.HttpContext, (int)permissionTypes.OrderList))
                {
                    ViewBag.lipagelistname = Enum.GetName(typeof(permissionTypes), permissionTypes.OrderList);
                    var admin = this.HttpContext.Session["admininfo"] as admininfo;

                    int page = 1;
                    int pagesize = ShareSettings.Page_manageSize;
                    string key = "";
                    string mobile = "";
                    string username = "";
                    string status = "";
                    string printtype = "";
                    string paytype = "";

                    int printshopid = 0;

                    if (!string.IsNullOrWhiteSpace(Request.QueryString["page"]))
                    {
                        page = CalcHelp.CheckInt(Request.QueryString["page"]);
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["key"]))
                    {
                        key = Request.QueryString["key"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["mobile"]))
                    {
                        mobile = Request.QueryString["mobile"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["username"]))
                    {
                        username = Request.QueryString["username"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["status"]))
                    {
                        status = Request.QueryString["status"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["printtype"]))
                    {
                        printtype = Request.QueryString["printtype"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["paytype"]))
                    {
                        paytype = Request.QueryString["paytype"];
                    }

                    IPagedList<x_printorder_wechat> xorders = null;
                    using (var coreDB = new CoreDBContext())
                    {
                        // Only rows whose printorder_source equals 2 enter the query. The later
                        // Where calls narrow this set further and cannot widen it, so no query
                        // parameter reaches rows with another source.
                        var printqueryable = coreDB.x_printorder_wechat.Where(m=>m.printorder_source==2).AsQueryable();

                        if (printshopid > 0)
                        {
                            printqueryable = printqueryable.Where(m => m.printshop_id == printshopid);
                        }

                        if (!key.IsNullOrWhiteSpace())
                        {
                            printqueryable = printqueryable.Where(m => m.printorder_wechat_id.Contains(key));
                        }
                        if (!mobile.IsNullOrWhiteSpace())
                        {
                            printqueryable = printqueryable.Where(m => m.mobile.Contains(mobile));
                        }
                        if (!username.IsNullOrWhiteSpace())
                        {
                            printqueryable = printqueryable.Where(m => m.username.Contains(username));
                        }

                        if (!status.String2Int().Equals(0))
                        {
                            int realStatus = status.String2Int();
                            printqueryable = printqueryable.Where(m => m.printorder_status == realStatus);
                        }
                        if (!printtype.String2Int().Equals(0))
                        {
                            int realType = printtype.String2Int();
                            printqueryable = printqueryable.Where(m => m.printorder_linktype == realType);
                        }
                        if (!paytype.String2Int().Equals(0))
                        {
                            int realType = paytype.String2Int();
                            printqueryable = printqueryable.Where(m => m.printorder_paytype == realType);
                        }

                        // Newest first by autokeyid, then one page is taken while the context is
                        // open.
                        printqueryable = printqueryable.OrderByDescending(m => m.autokeyid);
                        xorders = printqueryable.ToPagedList(page, pagesize);
                    }

                    ViewBag.key = key;
                    ViewBag.mobile = mobile;
                    ViewBag.username = username;
                    ViewBag.status = status;
                    ViewBag.printtype = printtype;
                    ViewBag.paytype = paytype;

                    return View(xorders);
                }

            }
            return View(new List<x_printorder_wechat>().ToPagedList(1, 10));
        }

        //微信免费打印列表
        public ActionResult FreePrintList()
        {
            // Pages web_word_freeprint rows with the same checks and paging; its query filters
            // come from key, wechatname, username and status.
            if (HtmlHelp.IsLogin(this.HttpContext))
            {
                if (HtmlHelp.CheckAction(this.HttpContext, (int)permissionTypes.OrderList))
                {
                    ViewBag.lipagelistname = Enum.GetName(typeof(permissionTypes), permissionTypes.OrderList);
                    var admin = this.HttpContext.Session["admininfo"] as admininfo;

                    int page = 1;
                    int pagesize = ShareSettings.Page_manageSize;
                    string key = "";
                    string wechatname = "";
                    string username = "";
                    string status = "";
                    string printtype = "";
                    string paytype = "";

                    int printshopid = 0;

                    if (!string.IsNullOrWhiteSpace(Request.QueryString["page"]))
                    {
                        page = CalcHelp.CheckInt(Request.QueryString["page"]);
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["key"]))
                    {
                        key = Request.QueryString["key"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["wechatname"]))
                    {
                        wechatname = Request.QueryString["wechatname"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["username"]))
                    {
                        username = Request.QueryString["username"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["status"]))
                    {
                        status = Request.QueryString["status"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["printtype"]))
                    {
                        printtype = Request.QueryString["printtype"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["paytype"]))
                    {
                        paytype = Request.QueryString["paytype"];
                    }

                    IPagedList<web_word_freeprint> xorders = null;
                    using (var coreDB = new CoreDBContext())
                    {
                        // No base restriction applies: all free-print rows are candidates until
                        // the filters below narrow them.
                        var printqueryable = coreDB.web_word_freeprint.AsQueryable();

                        if (printshopid > 0)
                        {
                            printqueryable = printqueryable.Where(m => m.printshop_id == printshopid);
                        }

                        if (!key.IsNullOrWhiteSpace())
                        {
                            // key is a substring match on freeprint_id.
                            printqueryable = printqueryable.Where(m => m.freeprint_id.Contains(key));
                        }
                        if (!wechatname.IsNullOrWhiteSpace())
                        {
                            printqueryable = printqueryable.Where(m => m.wechatname.Contains(wechatname));
                        }
                        if (!username.IsNullOrWhiteSpace())
                        {
                            // The username parameter is compared with file_name, so a value
                            // entered as a user name matches file names that contain it.
                            printqueryable = printqueryable.Where(m => m.file_name.Contains(username));
                        }

                        if (!status.String2Int().Equals(0))
                        {
                            int realStatus = status.String2Int();
                            // status is compared with dealstatus, with a value converting to 0
                            // again meaning no filter.
                            printqueryable = printqueryable.Where(m => m.dealstatus == realStatus);
                        }

                        printqueryable = printqueryable.OrderByDescending(m => m.autokeyid);
                        // Same in-context paging, newest autokeyid first.
                        xorders = printqueryable.ToPagedList(page, pagesize);
                    }

                    ViewBag.key = key;
                    ViewBag.wechatname = wechatname;
                    ViewBag.username = username;
                    ViewBag.status = status;
                    ViewBag.printtype = printtype;
                    ViewBag.paytype = paytype;

                    return View(xorders);
                }

            }
            // Empty web_word_freeprint page for a failed check.
            return View(new List<web_word_freeprint>().ToPagedList(1, 10));
        }

        //微信会员购买记录
        public ActionResult VipUserList()
        {
            // Pages web_user_buyvip rows; here printtype and paytype map onto different columns
            // than in the order lists.
            if (HtmlHelp.IsLogin(this.HttpContext))
            {
                if (HtmlHelp.CheckAction(this.HttpContext, (int)permissionTypes.OrderList))
                {
                    ViewBag.lipagelistname = Enum.GetName(typeof(permissionTypes), permissionTypes.OrderList);
                    var admin = this.HttpContext.Session["admininfo"] as admininfo;

                    int page = 1;
                    int pagesize = ShareSettings.Page_manageSize;
                    string key = "";
                    string buyuserid = "";
                    string mobile = "";
                    string printtype = "";
                    string paytype = "";

                    if (!string.IsNullOrWhiteSpace(Request.QueryString["page"]))
                    {
                        page = CalcHelp.CheckInt(Request.QueryString["page"]);
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["key"]))
                    {
                        key = Request.QueryString["key"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["buyuserid"]))
                    {
                        buyuserid = Request.QueryString["buyuserid"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["mobile"]))
                    {
                        mobile = Request.QueryString["mobile"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["printtype"]))
                    {
                        printtype = Request.QueryString["printtype"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["paytype"]))
                    {
                        paytype = Request.QueryString["paytype"];
                    }

                    IPagedList<web_user_buyvip> xorders = null;
                    using (var coreDB = new CoreDBContext())
                    {
                        // The whole web_user_buyvip table is the starting set.
                        var printqueryable = coreDB.web_user_buyvip.AsQueryable();                        

                        if (!key.IsNullOrWhiteSpace())
                        {
                            printqueryable = printqueryable.Where(m => m.buyvip_id.Contains(key));
                        }
                        if (!buyuserid.IsNullOrWhiteSpace())
                        {
                            // buyuserid is a substring match, not an equality test, so a short
                            // value can match many rows.
                            printqueryable = printqueryable.Where(m => m.buyuserid.Contains(buyuserid));
                        }
                        if (!mobile.IsNullOrWhiteSpace())
                        {
                            // One mobile value is tested against two columns with OR, so a row
                            // matches when either rebate_mobile or buy_mobile contains it.
                            printqueryable = printqueryable.Where(m => m.rebate_mobile.Contains(mobile) || m.buy_mobile.Contains(mobile));
                        }
                        if (!printtype.IsNullOrWhiteSpace())
                        {
                            // printtype is used as text, not converted to an int: it matches rows
                            // whose buy_content_Titel contains it.
                            printqueryable = printqueryable.Where(m => m.buy_content_Titel.Contains(printtype));
                        }

                        // paytype is converted to an int and compared with buy_status; a result of
                        // 0 skips the filter.
                        if (!paytype.String2Int().Equals(0))
                        {
                            int realStatus = paytype.String2Int();
                            printqueryable = printqueryable.Where(m => m.buy_status == realStatus);
                        }

                        printqueryable = printqueryable.OrderByDescending(m => m.autokeyid);
                        // Paged inside the using block like the other lists.
                        xorders = printqueryable.ToPagedList(page, pagesize);
                    }

                    ViewBag.key = key;
                    ViewBag.buyuserid = buyuserid;
                    ViewBag.mobile = mobile;
                    ViewBag.printtype = printtype;
                    ViewBag.paytype = paytype;

                    return View(xorders);
                }

            }
            // Empty web_user_buyvip page for a failed check.
            return View(new List<web_user_buyvip>().ToPagedList(1, 10));
        }

        //微信会员列表
        public ActionResult VipList()
        {
            // Reads the same web_user_buyvip table as VipUserList but filters by key, mobile,
            // nikename and status instead of buyer id, title and pay type.
            if (HtmlHelp.IsLogin(this.HttpContext))
            {
                if (HtmlHelp.CheckAction(this.HttpContext, (int)permissionTypes.OrderList))
                {
                    ViewBag.lipagelistname = Enum.GetName(typeof(permissionTypes), permissionTypes.OrderList);
                    var admin = this.HttpContext.Session["admininfo"] as admininfo;

                    int page = 1;
                    int pagesize = ShareSettings.Page_manageSize;
                    string key = "";
                    string mobile = "";
                    string nikename = "";
                    string status = "";

                    if (!string.IsNullOrWhiteSpace(Request.QueryString["page"]))
                    {
                        page = CalcHelp.CheckInt(Request.QueryString["page"]);
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["key"]))
                    {
                        key = Request.QueryString["key"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["mobile"]))
                    {
                        mobile = Request.QueryString["mobile"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["nikename"]))
                    {
                        nikename = Request.QueryString["nikename"];
                    }
                    if (!string.IsNullOrWhiteSpace(Request.QueryString["status"]))
                    {
                        status = Request.QueryString["status"];
                    }
                    
                    IPagedList<web_user_buyvip> xorders = null;
                    using (var coreDB = new CoreDBContext())
                    {
                        // Every row of web_user_buyvip starts in the query.
                        var printqueryable = coreDB.web_user_buyvip.AsQueryable();

                        if (!key.IsNullOrWhiteSpace())
                        {
                            printqueryable = printqueryable.Where(m => m.buyvip_id.Contains(key));
                        }
                        if (!mobile.IsNullOrWhiteSpace())
                        {
                            // Same two-column OR match on mobile as VipUserList.
                            printqueryable = printqueryable.Where(m => m.rebate_mobile.Contains(mobile) || m.buy_mobile.Contains(mobile));
                        }
                        if (!nikename.IsNullOrWhiteSpace())
                        {
                            // nikename is a substring match on user_nikename.
                            printqueryable = printqueryable.Where(m => m.user_nikename.Contains(nikename));
                        }

                        // status filters buy_status and is skipped when it converts to 0;
                        // VipUserList filters the same column through its paytype parameter.
                        if (!status.String2Int().Equals(0))
                        {
                            int realStatus = status.String2Int();
                            printqueryable = printqueryable.Where(m => m.buy_status == realStatus);
                        }

                        printqueryable = printqueryable.OrderByDescending(m => m.autokeyid);
                        // Newest first, one page fetched while the context is open.
                        xorders = printqueryable.ToPagedList(page, pagesize);
                    }

                    ViewBag.key = key;
                    ViewBag.mobile = mobile;
                    ViewBag.nikename = nikename;
                    ViewBag.status = status;

                    return View(xorders);
                }

            }
            // Empty page with the same model type for a failed check.
            return View(new List<web_user_buyvip>().ToPagedList(1, 10));
        }
    }
}
