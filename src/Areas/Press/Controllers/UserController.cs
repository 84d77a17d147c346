/*
 * Serves three list pages for the logged-in press account: its web users, their collections and
 * their purchase records. Each action runs the same steps in order: call PubVar.PressViewLogin,
 * load the press user, read the page number, build a query limited to that press's Id with the
 * newest rows first, and narrow it with optional request filters. It then counts the matches,
 * takes a page of 10 through PagedList, builds pager HTML with PageCommand and hands everything to
 * the view through ViewBag. Each filter value is also written to ViewBag so the view can show it
 * again, and 1000 (sex, type, flag) or 0 (userid) means no filter.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using SharePint.Context;
using PagedList;
using SharePint.Code.PublicCommand;

namespace SharePint.Areas.Press.Controllers
{
    /// <summary>
    /// Holds no fields, so actions share no state; each opens its own SPContext, and the query runs
    /// and its results are listed before the using block disposes the context.
    /// </summary>
    public class UserController : Controller
    {

        #region 用户管理
        /// <summary>
        /// Lists the press's web users, optionally filtered by sex and by a keyword searched across
        /// nine text columns.
        /// </summary>
        public ActionResult UserList()
        {
            using (var sele = new SPContext())
            {
                // PressViewLogin is called before the press user is read, and pressuser.Id then
                // limits every query in this action.
                PubVar.PressViewLogin(HttpContext.Request);
                press_user pressuser = PubVar.GetLoginPress(HttpContext.Request);
                int size = 10; //每次访问读取数量
                int pageNum = 1; //当前页码

                try
                {
                    // int.Parse throws when page is missing, not a number or out of int range, and
                    // the catch sets page 1; zero or negative values such as page=-3 also become
                    // 1.
                    pageNum = int.Parse(Request.QueryString["page"]);
                    if (pageNum <= 0)
                    {
                        pageNum = 1;
                    }
                }
                catch
                {
                    pageNum = 1;
                }
                //读取数据
                IQueryable<web_user> cont = from m in sele.web_user where m.PressId == pressuser.Id orderby m.AddTime descending select m;

                // 1000 is the "all" value: sex=1000, a missing sex or a non-integer sex leaves the
                // query unfiltered, and the view gets 1000 back.
                ViewBag.sex = 1000; //I先添加一个默认值
                if (!string.IsNullOrEmpty(Request.Params["sex"]) && Request.Params["sex"].Is<int>() &&
                    int.Parse(Request.Params["sex"])!=1000)
                {
                    int sex = int.Parse((Request.Params["sex"]));
                    // Where only adds to the deferred query, so nothing reads the database until
                    // Count or ToPagedList.
                    cont = cont.Where(m => m.Sex == sex); ;
                    ViewBag.sex = sex;
                }

                ViewBag.keyword = "";
                //根据关键词
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // A row matches if any one of these columns contains the keyword, so adding a
                    // column here widens the search for every user list request.
                    cont = cont.Where(m => m.NickName.Contains(keyword) || m.Remark.Contains(keyword) ||
                                           m.Country.Contains(keyword) || m.Province.Contains(keyword) ||
                                           m.City.Contains(keyword) || m.ZfbAccount.Contains(keyword) ||
                                           m.ZfbName.Contains(keyword) || m.Phone.Contains(keyword) ||
                                           m.Mail.Contains(keyword)
                        );

                    ViewBag.keyword = keyword;
                }

                // Count runs as its own query over the full filtered set and gives the pager its
                // total, while ToPagedList fetches only the size rows of page pageNum.
                int count = cont.Count(); //数据数量
                var list = cont.ToPagedList(pageNum, size); //获取指定页码的数据

                string url = Request.RawUrl; //当前地址
                // Without a page parameter, page=1 is added so pageNav gets a URL that already
                // carries page, with "&" or "?" chosen by whether a "?" is present:
                // "/Press/User/UserList?sex=1" becomes "...?sex=1&page=1", and
                // "/Press/User/UserList" becomes "...?page=1".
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
                //分页
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageNum, size, count, url);
                ViewBag.count = count;
                // ToList reads the page rows while the context is still open, so the view does not
                // touch a disposed SPContext.
                ViewBag.list = list.ToList();
                return View();
            }
        }
        #endregion

        #region 用户收藏/历史管理
        /// <summary>
        /// 用户收藏管理
        /// </summary>
        /// <returns></returns>
        public ActionResult UserCollectList()
        {
            using (var sele = new SPContext())
            {
                PubVar.PressViewLogin(HttpContext.Request);
                press_user pressuser = PubVar.GetLoginPress(HttpContext.Request); 
                int size = 10; //每次访问读取数量
                int pageNum = 1; //当前页码

                try
                {
                    pageNum = int.Parse(Request.QueryString["page"]);
                    if (pageNum <= 0)
                    {
                        pageNum = 1;
                    }
                }
                catch
                {
                    pageNum = 1;
                }
                //读取数据
                IQueryable<web_usercollection> cont = from m in sele.web_usercollection where m.PressId == pressuser.Id orderby m.AddTime descending select m;

                // 0 means no user filter; only a positive integer userid limits the collections to
                // that user's UerId.
                ViewBag.userid = 0; //我先添加一个默认值
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() &&
                    int.Parse(Request.Params["userid"])>0)
                {
                    int userid = int.Parse((Request.Params["userid"]));
                    cont = cont.Where(m => m.UerId == userid); ;
                    ViewBag.userid = userid;
                }

                // type uses the same 1000 "all" value as sex in UserList and filters on
                // CollectionType.
                ViewBag.type = 1000; //我先添加一个默认值
                if (!string.IsNullOrEmpty(Request.Params["type"]) && Request.Params["type"].Is<int>() &&
                    int.Parse(Request.Params["type"])!=1000)
                {
                    int type = int.Parse((Request.Params["type"]));
                    cont = cont.Where(m => m.CollectionType == type); 
                    ViewBag.type = type;
                }

                ViewBag.keyword = "";
                //根据关键词
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];

                    // The keyword is matched against users, not collections: PubVar.GetUserIds
                    // turns it into a set of user ids, and collections are kept when their UerId
                    // is in that set.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        // The Contains on the id collection is part of the query, so the ids are
                        // sent to the database along with it.
                        cont = cont.Where(m => userids.Contains(m.UerId));
                    }
                    else
                    {
                        // When no user matches the keyword, cont is left empty and count stays 0.
                        cont = cont.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }

                int count = 0;
                if (cont != null)
                {
                    count = cont.Count(); //数据数量
                }
                // cont is a deferred query here; count and list both come from the same filtered
                // set, so the total and the page agree.
                var list = cont.ToPagedList(pageNum, size); //获取指定页码的数据

                string url = Request.RawUrl; //当前地址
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
                //分页
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageNum, size, count, url);
                ViewBag.count = count;
                ViewBag.list = list.ToList();
                return View();
            }
        }
        #endregion

        #region 用户购买记录
        /// <summary>
        /// 用户购买记录
        /// </summary>
        /// <returns></returns>
        public ActionResult UserWordBuyList()
        {
            // Lists purchase records for the press, with filters for user, type, flag, keyword and
            // a PayTime range; rows are ordered by BugTime while the date filters use PayTime.
            using (var sele = new SPContext())
            {
                PubVar.PressViewLogin(HttpContext.Request);
                press_user pressuser = PubVar.GetLoginPress(HttpContext.Request); 
                int size = 10; //每次访问读取数量
                int pageNum = 1; //当前页码

                try
                {
                    pageNum = int.Parse(Request.QueryString["page"]);
                    if (pageNum <= 0)
                    {
                        pageNum = 1;
                    }
                }
                catch
                {
                    pageNum = 1;
                }
                //读取数据
                IQueryable<web_userwordbuy> cont = from m in sele.web_userwordbuy where m.PressId == pressuser.Id orderby m.BugTime descending select m;

                ViewBag.userid = 0; //我先添加一个默认值
                if (!string.IsNullOrEmpty(Request.Params["userid"]) && Request.Params["userid"].Is<int>() &&
                    int.Parse(Request.Params["userid"]) > 0)
                {
                    int userid = int.Parse((Request.Params["userid"]));
                    cont = cont.Where(m => m.UerId == userid); ;
                    ViewBag.userid = userid;
                }

                // type filters on BuyType, with 1000 meaning all types, as in the collection list.
                ViewBag.type = 1000; //我先添加一个默认值
                if (!string.IsNullOrEmpty(Request.Params["type"]) && Request.Params["type"].Is<int>() &&
                    int.Parse(Request.Params["type"]) != 1000)
                {
                    int type = int.Parse((Request.Params["type"]));
                    cont = cont.Where(m => m.BuyType == type); 
                    ViewBag.type = type;
                }

                // flag works the same way: 1000 or a missing or non-integer value leaves Flag
                // unfiltered.
                ViewBag.flag = 1000; //我先添加一个默认值
                if (!string.IsNullOrEmpty(Request.Params["flag"]) && Request.Params["flag"].Is<int>() &&
                    int.Parse(Request.Params["flag"]) != 1000)
                {
                    int flag = int.Parse((Request.Params["flag"])); 
                    cont = cont.Where(m => m.Flag == flag); ;
                    ViewBag.flag = flag;
                }


                ViewBag.keyword = "";
                //根据关键词
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];

                    // As in the collection list, the keyword is first resolved to user ids and the
                    // purchases are then limited to those users.
                    var userids = PubVar.GetUserIds(keyword);
                    if (userids != null && userids.Any())
                    {
                        cont = cont.Where(m => userids.Contains(m.UerId));
                    }
                    else
                    {
                        // When no user matches, the keyword still filters: the query gives no
                        // rows, so count is 0 and the page is empty, rather than the keyword being
                        // ignored and every purchase shown.
                        cont = cont.Where(m => false);
                    }
                    ViewBag.keyword = keyword;
                }


                ViewBag.stime = "";
                //根据开始时间
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    // The start bound is inclusive (PayTime >= stime); the text is parsed with
                    // DateTime.Parse after the Is<DateTime>() check has passed.
                    var stime = DateTime.Parse(Request.Params["stime"]);
                    if (cont != null)
                    {
                        cont = cont.Where(m => m.PayTime>=stime);
                    }
                    // The raw request text is passed back, not the parsed DateTime, so the field
                    // shows exactly what was typed.
                    ViewBag.stime = Request.Params["stime"];
                }


                ViewBag.etime = "";
                //根据结束时间
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    // The end bound is inclusive, and a date without a time covers that whole day.
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A bare date parses to midnight, and adding one day minus one tick moves it
                    // to 23:59:59.9999999 of that day; a value with a time, such as 18:30, is kept
                    // as entered.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                    if (cont != null)
                    {
                        cont = cont.Where(m => m.PayTime <= etime);
                    }
                    ViewBag.etime = Request.Params["etime"];
                }

                int count = 0;
                if (cont != null)
                {
                    count = cont.Count(); //数据数量
                }
                
                // Each filter above was applied only when its value passed the Is<T>() check, so a
                // badly formed stime or etime is ignored and no error is raised.
                var list = cont.ToPagedList(pageNum, size); //获取指定页码的数据

                string url = Request.RawUrl; //当前地址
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
                //分页
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageNum, size, count, url);
                ViewBag.count = count;
                ViewBag.list = list.ToList();
                return View();
            }
        }
        #endregion
    }
}
