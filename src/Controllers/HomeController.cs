/*
 * An ASP.NET MVC controller for a mobile site where signed-in users browse albums and class types,
 * search and open documents (web_word), collect them, add them to a cart, and buy them with
 * account balance or WeChat JSAPI payment. Every action opens its own SPContext in a using block
 * and disposes it before returning. The current user is found through the openid kept in session,
 * either via PubVar.GetLoginUser or a direct web_user lookup. Page actions fill ViewBag and render
 * a view. POST and AJAX actions build HTML fragments in a StringBuilder and return them in
 * JsonMsg.msg, with state as a success flag and obj carrying extra signals. A press id cookie
 * written by Press is read later by BuyWordByBalance, WordBuy and SearchWord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using SharePint.Context;

namespace SharePint.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Unlike the static settings below, this key is an instance field, so it is read from
        /// config each time a controller is created. It is the key used both for the unified order
        /// request and for the JS pay signature in WordBuy.
        /// </summary>
        public readonly string WxPayKey = ConfigHelper.GetConfigString("wxPay_Key");
        /// <summary>
        /// Static readonly settings are read once, when the type is first used. This domain is
        /// handed to the Word view as ViewBag.webUrl.
        /// </summary>
        public static readonly string WebDomian = ConfigHelper.GetConfigString("Domain");
        /// <summary>
        /// App id and secret feed the JSSDK share package in Word, and the app id also goes into
        /// the unified order and pay sign in WordBuy.
        /// </summary>
        public static readonly string WxAppId = ConfigHelper.GetConfigString("WxAppId");
        public static readonly string WxAppSecret = ConfigHelper.GetConfigString("WxAppSecret");
        /// <summary>
        /// Merchant id sent with the unified order request in WordBuy.
        /// </summary>
        public static readonly string WxMchid = ConfigHelper.GetConfigString("wxMCHID");
        public static readonly string WxPaySignKey = ConfigHelper.GetConfigString("wxPay_SignKey");
        /// <summary>
        /// Callback URL given to the payment service in the unified order request.
        /// </summary>
        public static readonly string WxNotifyUrl = ConfigHelper.GetConfigString("wxNotifyUrl");

        /// <summary>
        /// The id argument is ignored; every request is sent to /Doc/Index.
        /// </summary>
        public ActionResult Index(int? id)
        {
           
            return Redirect("/Doc/Index");
        }

        /// <summary>
        /// 更新用户选择的分类
        /// </summary>
        public JsonResult UserCcIds(string ccids)
        {
            using (var db = new SPContext())
            {
                // The openid stored in session identifies the web_user row whose category choice
                // is overwritten.
                string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                var model =
                    db.web_user.FirstOrDefault(m => m.OpenId == openid);
                if (model != null)
                {
                    // Trailing commas are stripped before storing, so "3,5,7," is saved as
                    // "3,5,7". Press later splits this value on commas into ints.
                    model.Ccids = ccids.TrimEnd(',');
                    // A save that writes no rows is reported as state false with an empty message,
                    // not as the success text.
                    return Json(db.SaveChanges() <= 0
                       ? new JsonMsg() { state = false, msg = "" }
                       : new JsonMsg() { state = true, msg = "添加成功！" });
                }
                // No user row for the session openid is reported with the session-expired message.
                return Json(new JsonMsg() { state = false, msg = "登录信息过期，请刷新该页面！" });
            }
        }

        public ActionResult IndexNew()
        {
            using (var db = new SPContext())
            {
                // Shows the first four albums that have ClassId 0. ThenBy Id keeps the order
                // stable when several albums share the same Sort value.
                ViewBag.topList = db.web_album.Where(m => m.ClassId == 0).OrderBy(m=>m.Sort).ThenBy(m=>m.Id).Take(4).ToList();
                return View();
            };
        }

        /// <summary>
        /// Landing page for one press. The id is matched against BelongId on style types and words
        /// and against PressId on flash items.
        /// </summary>
        public ActionResult Press(int id)
        {
            // Passes this page's own path to PubVar.UserLoginState before any session value is
            // read below.
            PubVar.UserLoginState($"/Home/Press/{id}");
            using (var db = new SPContext())
            {
                // Remembers the press for three days. BuyWordByBalance and WordBuy record it as
                // the distributor id, and SearchWord uses it to narrow results to this press.
                CookieHelper.SetCookie(PubVar.CookiePressId, id.ToString(), DateTime.Now.AddDays(3));
                // styleList2 always holds every style type of the press. styleList, built below,
                // holds only the user's chosen subset.
                ViewBag.styleList2 = db.web_styletype.Where(m => m.BelongId == id).OrderBy(m => m.Sort).ToList();
                var openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                var user = PubVar.GetLoginUser(openid);
                // With no saved choice, the first three style types by Sort are shown.
                if (string.IsNullOrEmpty(user.Ccids))
                {
                    ViewBag.styleList = db.web_styletype.Where(m => m.BelongId == id).OrderBy(m => m.Sort).Take(3).ToList();
                }
                else
                {
                    // Turns the user's saved list into ints, for example "3,5" becomes [3, 5], so
                    // it can be matched against style type ids.
                    var ars = PublicCommand.StringCommand.CreateInstance().StrsToInts(user.Ccids, ',');
                    var list =
                        db.web_styletype.Where(m => m.BelongId == id && ars.Contains(m.Id))
                            .OrderBy(m => m.Sort)
                            .ToList();
                    // If none of the saved ids belong to this press, for example ids chosen under
                    // another press, the view falls back to the first three style types instead of
                    // an empty list.
                    ViewBag.styleList = list.Any()
                        ? db.web_styletype.Where(m => m.BelongId == id && ars.Contains(m.Id))
                            .OrderBy(m => m.Sort)
                            .ToList()
                        : db.web_styletype.Where(m => m.BelongId == id).OrderBy(m => m.Sort).Take(3).ToList();
                }
          

                // Defaults used by the view's class filter, meaning no class is selected.
                ViewBag.ClassName = "全部课程";
                ViewBag.cid = 0;
                // Banners with PressId 0 are shared by all presses. The next query picks only this
                // press's own banners. Both keep only Type 1 and Flag 1 rows.
                ViewBag.flash = db.web_flash.Where(m=>m.Type==1&&m.PressId==0&&m.Flag==1).OrderBy(m=>m.Sort).ToList();
                ViewBag.pressflash = db.web_flash.Where(m => m.Type == 1 && m.PressId == id&&m.Flag==1).OrderBy(m => m.Sort).ToList();
                // The twelve most viewed documents of this press.
                ViewBag.Words12 = db.web_word.Where(m => m.BelongId == id).OrderByDescending(m=>m.LookSum).Take(12).ToList();
                // The view model is the press record that PubVar resolves from the id, not a
                // database row loaded in this action.
                var pressmodel = PubVar.GetPressUser(id);
                return View(pressmodel);
            }

        }

        /// <summary>
        /// Builds the home category block. Each class type gets a titled section holding up to four
        /// album boxes, and a "more" link appears when the class has more than four albums.
        /// </summary>
        [HttpPost]
        public JsonResult GetAllWord()
        {
            using (var db = new SPContext())
            {
                StringBuilder sb = new StringBuilder();
                List<web_classtype> dlList = db.web_classtype.OrderBy(m => m.Sort).ToList();
                // state is false only when there are no class types at all. If classes exist but
                // none has albums, state is true and msg is an empty string.
                if (dlList.Any())
                {
                    foreach (web_classtype item in dlList)
                    {
                        List<web_album> xxlist =
                            db.web_album.Where(m => m.ClassId == item.Id).OrderBy(m => m.Sort).ToList();
                        // Classes with no albums produce no markup.
                        if (xxlist.Any())
                        {
                            sb.Append("<div class=\"hxs_con\"><div class=\"h_c_title\"><span class=\"h_title\">" + item.Name + "</span>");
                            // Example: with 5 albums the title gets a "more" span carrying the
                            // class id and only the first 4 boxes are written. With exactly 4, no
                            // span is added and all 4 are written.
                            if (xxlist.Count()>4)
                            {
                                // The data-id here is the class id, which GetXiaoWord takes as
                                // dlid to return the full album list.
                                sb.Append("<span class=\"h_more gengduo\" data-id=\"" + item.Id + "\">更多内容 ></span></div>");
                                sb.Append("<div class=\"h_c_con\" id=\"dlbox_" + item.Id + "\">");
                                foreach (web_album xx in xxlist.Take(4))
                                {
                                    sb.Append("<div class=\"h_box\" onclick=\"toUrl('/Home/Album/" + xx.Id +
                                              "')\"><img src=\"" + xx.ImageA + "\"/><p>" + xx.Name + "</p></div>");
                                }
                            }
                            else
                            {
                                // In this branch no "more" span is written, so the title div is
                                // closed immediately. The other branch closes it at the end of the
                                // span.
                                sb.Append("</div>");
                                sb.Append("<div class=\"h_c_con\" id=\"dlbox_" + item.Id + "\">");
                                foreach (web_album xx in xxlist)
                                {
                                    sb.Append("<div class=\"h_box\" onclick=\"toUrl('/Home/Album/" + xx.Id +
                                              "')\"><img src=\"" + xx.ImageA + "\"/><p>" + xx.Name + "</p></div>");
                                }
                            }
                            sb.Append("</div></div></div>");
                        }
                    }
                    return Json(new JsonMsg { state = true, msg = sb.ToString() });
                }
                return Json(new JsonMsg { state = false, msg = "暂无数据" });
            }
        }

        /// <summary>
        /// ids is a comma-separated list of style ids. Finds every class that has documents under
        /// those styles and renders an album grid for each of those classes.
        /// </summary>
        [HttpPost]
        public JsonResult GetAllWord_display(string ids)
        {
            using (var db = new SPContext())
            {
                // Entries that are not integers are skipped below, so "4,x,9" runs queries only
                // for styles 4 and 9.
                string[] strids = ids.Split(',');
                List<web_word> aabblist = new List<web_word>();
                foreach (string id in strids)
                {
                    if (id.IsInt())
                    {
                        int sid = int.Parse(id);
                        // Loads whole word rows for each style, but only their ClassId values are
                        // used afterwards.
                        aabblist.AddRange(db.web_word.Where(m => m.StyleId == sid).ToList());
                    }
                }
                List<int> strlist = new List<int>();
                // When none of the styles has documents, the "no data" reply is returned.
                if (aabblist.Any())
                {
                    foreach (web_word word in aabblist)
                    {
                        strlist.Add(word.ClassId);
                    }
                    // Removes duplicates and sorts ascending, so classes appear in id order, for
                    // example [7, 3, 7] becomes [3, 7].
                    List<int> join0 = (from s in strlist.Distinct().ToList() orderby s select s).ToList();

                 

                    StringBuilder sb = new StringBuilder();
                    foreach (int item in join0)
                    {
                        var daleimodel = db.web_classtype.FirstOrDefault(m => m.Id == item);
                        // Class ids with no matching class row are skipped silently.
                        if (daleimodel != null)
                        {
                            List<web_album> xxlist =
                                db.web_album.Where(m => m.ClassId == daleimodel.Id).OrderBy(m => m.Sort).ToList();
                            if (xxlist.Any())
                            {
                                sb.Append(
                                    $"<div class=\"mp-box\"><section class=\"title1\"><div class=\"conimg\"><img src=\"/Assets/web/img/icon/xuexi.png\"/></div><div class=\"contxt\">{daleimodel.Name}</div></section><div class=\"ms-line-2\"></div>");
                                sb.Append($"<ul class=\"alldc\"  id=\"dlbox_{daleimodel.Id}\">");
                                // The grid holds at most eight tiles. With 9 or more albums, seven
                                // album tiles plus a "more" tile are written. With 8 or fewer, all
                                // albums are listed. So 8 albums give 8 tiles, and 9 give 7 plus
                                // "more".
                                if (xxlist.Count() > 8)
                                {
                                    foreach (web_album xx in xxlist.Take(7))
                                    {
                                        // Each tile shows the album's document count from
                                        // PubVar.GetWordAlbumSum, which costs one extra call per
                                        // album.
                                        sb.Append(
                                            $"<li class=\"kemu\"><div class=\"mp-box-div\"><a href=\"/Home/Album/{xx.Id}\"><p><img src=\"{xx.ImageA}\"/></p><p>{xx.Name}</p><span>{PubVar.GetWordAlbumSum(xx.Id)}</span></a></div></li>");
                                    }
                                    // The "more" tile carries the class id so the client can
                                    // request the full list from GetXiaoWord_display.
                                    sb.Append($"<li class=\"kemu gengduo\" data-id=\"{daleimodel.Id}\"><div class=\"mp-box-div\"><a><p><img src=\"/Assets/web/img/icon/ke-icon-hui.png\"/></p><p>更多</p></a></div></li>");
                                }
                                else
                                {
                                    foreach (web_album xx in xxlist)
                                    {
                                        sb.Append(
                                          $"<li class=\"kemu\"><div class=\"mp-box-div\"><a href=\"/Home/Album/{xx.Id}\"><p><img src=\"{xx.ImageA}\"/></p><p>{xx.Name}</p><span>{PubVar.GetWordAlbumSum(xx.Id)}</span></a></div></li>");
                                    }
                                }
                                sb.Append("<div style=\"clear: both;\"></div></ul><div class=\"ms-line-5\"></div></div>");
                            }
                        }
                    }
                    return Json(new JsonMsg { state = true, msg = sb.ToString() });
                }
                return Json(new JsonMsg { state = false, msg = "暂无数据" });
            }
        }

        /// <summary>
        /// Returns every album of class dlid, with no cap, in the same h_box markup that GetAllWord
        /// uses. An empty class still gives state true with an empty msg.
        /// </summary>
        [HttpPost]
        public JsonResult GetXiaoWord(int dlid)
        {
            using (var db = new SPContext())
            {
                StringBuilder sb = new StringBuilder();
                List<web_album> xxlist = db.web_album.Where(m => m.ClassId == dlid).OrderBy(m => m.Sort).ToList();
                foreach (web_album xx in xxlist)
                {
                    sb.Append("<div class=\"h_box\" onclick=\"toUrl('/Home/Album/" + xx.Id + "')\"><img src=\"" + xx.ImageA +
                              "\"/><p>" + xx.Name + "</p></div>");
                }
                return Json(new JsonMsg { state = true, msg = sb.ToString() });
            }
        }


        /// <summary>
        /// Full, uncapped album list for class dlid, in the same li markup as GetAllWord_display's
        /// tiles. It ends with a clearing div so the floated tiles are followed by a clear.
        /// </summary>
        [HttpPost]
        public JsonResult GetXiaoWord_display(string ids, int dlid)
        {
            using (var db = new SPContext())
            {
                StringBuilder sb = new StringBuilder();
                List<web_album> xxlist = db.web_album.Where(m => m.ClassId == dlid).OrderBy(m => m.Sort).ToList();
                foreach (web_album xx in xxlist)
                {
                    sb.Append($"<li class=\"kemu\"><div class=\"mp-box-div\"><a href=\"/Home/Album/{xx.Id}\"><p><img src=\"{xx.ImageA}\"/></p><p>{xx.Name}</p><span>{PubVar.GetWordAlbumSum(xx.Id)}</span></a></div></li>");

                }
                sb.Append("<div style=\"clear: both;\"></div>");
                return Json(new JsonMsg { state = true, msg = sb.ToString() });
            }
        }

        #region 频道列表


        /// <summary>
        /// First page of the channel list. The rest is loaded through GetAlbums in pages of ten.
        /// </summary>
        public ActionResult Albums(int? id)
        {
            PubVar.UserLoginState($"/Home/Albums/{id}");
            using (var db = new SPContext())
            {
                ViewBag.classList = db.web_classtype.OrderBy(m => m.Sort).ToList();
                // A missing id or 0 means all classes. For example, /Home/Albums gives the first
                // ten albums by Sort across every class.
                ViewBag.albums = !id.HasValue||id==0 ? db.web_album.OrderBy(m => m.Sort).Take(10).ToList() : db.web_album.Where(m => m.ClassId == id).OrderBy(m => m.Sort).Take(10).ToList();
                // A null id is normalised to 0 so the view and later GetAlbums calls use 0 for all
                // classes.
                ViewBag.id = id ?? 0;
                return View();
            }

        }

        /// <summary>
        /// page is 1-based, and each page holds ten albums. For example, page 3 skips 20 rows and
        /// takes the next 10. An id of 0 or below means all classes.
        /// </summary>
        [HttpPost]
        public JsonResult GetAlbums(int page, int id)
        {
            using (var db = new SPContext())
            {
                if (id > 0)
                {
                    var results = db.web_album.Where(m => m.ClassId == id).OrderBy(m => m.Sort).Skip((page - 1) * 10).Take(10);
                    StringBuilder sb = new StringBuilder();
                    // Materialised once, so the Count and Any checks below work on the same ten
                    // rows without querying again.
                    var enumerable = results.ToArray();
                    foreach (var item in enumerable)
                    {
                        sb.Append(
                            $"<li class=\"ui-col ui-col-50\"><a href=\"/Home/Album/{item.Id}\"><div><span class=\"ms-tag\">{PubVar.GetClasstypeName(item.ClassId)}</span><img src=\"{item.Image}\" /></div><div>{item.Name}</div></a></li>");
                    }
                    // obj is true when a full page of ten rows came back, and false for a shorter
                    // page.
                    bool isend = enumerable.Count() >= 10;
                    return Json(!enumerable.Any() ? new JsonMsg { state = false, msg = "暂无数据", obj = isend } : new JsonMsg { state = true, msg = sb.ToString(), obj = isend });
                }
                else
                {
                    // This branch leaves results as a query. The foreach runs it, and the Any
                    // check below runs another query. No obj value is set in this branch's reply.
                    var results = db.web_album.OrderBy(m => m.Sort).Skip((page - 1) * 10).Take(10);
                    StringBuilder sb = new StringBuilder();
                    foreach (var item in results)
                    {
                        sb.Append($"<li class=\"ui-col ui-col-50\"><a href=\"/Home/Album/{item.Id}\"><div><span class=\"ms-tag\">{PubVar.GetClasstypeName(item.ClassId)}</span><img src=\"{item.Image}\" /></div><div>{item.Name}</div></a></li>");
                    }
                    return Json(!results.Any() ? new JsonMsg { state = false, msg = "暂无数据" } : new JsonMsg { state = true, msg = sb.ToString() });
                }
            }
        }

        #endregion

        #region 频道详情

        /// <summary>
        /// Album detail page. It loads the album, all documents whose AlbumId matches, and the
        /// current user for the view.
        /// </summary>
        public ActionResult Album(int id)
        {
            PubVar.UserLoginState($"/Home/Album/{id}");
            using (var db = new SPContext())
            {
                var user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                var model = db.web_album.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    ViewBag.user = user;
                    ViewBag.words = db.web_word.Where(m => m.AlbumId == id).ToList();
                    return View(model);
                }
                // An unknown album id redirects to the error page, with the message carried in the
                // URL path.
                return Redirect($"/Error/Index/频道信息不存在");
            }
        }

        /// <summary>
        /// Toggles an album collection. flag 1 adds one; any other value removes it. The userid
        /// sent by the client must equal the signed-in user's id, or the session-expired reply is
        /// returned.
        /// </summary>
        public JsonResult UserCollect(int albumid,int userid,int flag)
        {
            using (var db = new SPContext())
            {
                var loginuser = PubVar.UserIsLogin() ? PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString()) : null;
                if (loginuser == null || loginuser.Id != userid)
                {
                    return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
                }
                // The existing-row check matches on AlbumId and user only, not on CollectionType.
                var  usercollection=
                    db.web_usercollection.FirstOrDefault(
                        m => m.AlbumId == albumid && m.UerId == userid);
                if (flag == 1)
                {
                    if (usercollection!=null)
                    {
                        return Json(new JsonMsg() { state = false, msg = "该频道已收藏" });
                    }
                    var albummodel =
                        db.web_album.FirstOrDefault(m => m.Id == albumid);
                    if (albummodel != null)
                    {
                        // Album collections are written with CollectionType 2 and WordId 0, while
                        // UserWordCollect writes 1 with AlbumId 0. PressId is taken from the
                        // album's CreatId.
                        db.web_usercollection.Add(new web_usercollection()
                        {
                            UerId = userid,
                            CollectionType = 2,
                            WordId = 0,
                            AlbumId = albumid,
                            AddTime =DateTime.Now,
                            PressId = albummodel.CreatId
                        });
                        return
                            Json(db.SaveChanges() > 0
                                ? new JsonMsg() { state = true, msg = "频道收藏成功" }
                                : new JsonMsg() { state = false, msg = "频道收藏失败" });
                    }
                    return Json(new JsonMsg() { state = false, msg = "频道不存在" });
                }
                // Removal only succeeds when a matching row exists. Otherwise the reply says the
                // item is not collected.
                if (usercollection != null)
                {
                    db.web_usercollection.Remove(usercollection);
                    return Json(db.SaveChanges() > 0
                        ? new JsonMsg() {state = true, msg = "频道取消收藏成功"}
                        : new JsonMsg() {state = false, msg = "频道取消收藏失败"});
                }
                return Json(new JsonMsg() { state = false, msg = "该频道未收藏"});
            }
        }
        #endregion

        #region 资料搜索
        /// <summary>
        /// First page of the document search. An id above 0 limits results to one class, and a
        /// keyword in the request parameters matches Name or Remark.
        /// </summary>
        public ActionResult List(int? id)
        {
            PubVar.UserLoginState($"/Home/List/{id}");
            using (var db = new SPContext())
            {
                ViewBag.cid = 0;
                // The Id > 0 condition gives an IQueryable starting point that the optional
                // filters below can extend.
                IQueryable<web_word> results=db.web_word.Where(m=>m.Id>0);
                if (id>0)
                {
                    ViewBag.cid = id;
                    ViewBag.ClassName = PubVar.GetClasstypeName(id);
                    results=results.Where(m => m.ClassId == id);
                }
                else
                {
                    ViewBag.ClassName = "全部课程";
                }
                ViewBag.keyword = "请输入关键字";
                // The placeholder text the form posts when left untouched is treated the same as
                // no keyword.
                if (!string.IsNullOrEmpty(Request.Params["keyword"])&&Request.Params["keyword"]!="请输入关键字")
                {
                    string keyword = Request.Params["keyword"];
                    results = results.Where(m => m.Name.Contains(keyword)||m.Remark.Contains(keyword));
                    ViewBag.keyword = keyword;
                }
                // Sorted by UserId ascending and then Rarity descending, keeping the first ten.
                // This matches sort code 0 in GetWordList, which serves the following pages.
                ViewBag.words = results.OrderBy(m => m.UserId).ThenByDescending(m => m.Rarity).Take(10).ToList();
                return View();
            }
        }

        /// <summary>
        /// Paged document list with ten rows per page. Only Flag 1 rows are included. cid and sid
        /// filter by class and style only when above 0, and keyword behaves as in List.
        /// </summary>
        public JsonResult GetWordList(int page,int cid,int sid,int mysort,string keyword)
        {
            using (var db = new SPContext())
            {
                IQueryable<web_word> results = db.web_word.Where(m => m.Flag==1);
                if (cid > 0)
                {
                    results = results.Where(m => m.ClassId == cid);
                }
                if (sid>0)
                {
                    results = results.Where(m => m.StyleId == sid);
                }
                if (!string.IsNullOrEmpty(keyword) && keyword != "请输入关键字")
                {
                    results = results.Where(m => m.Name.Contains(keyword) || m.Remark.Contains(keyword));
                }
                // Sort codes: 0 and 11 give the default UserId and Rarity order, 1 newest first, 2
                // most viewed, 12 and 13 price up and down, 14 and 15 Diff up and down. Other
                // values add no ordering.
                switch (mysort)
                {
                    case 0:
                        results = results.OrderBy(m => m.UserId).ThenByDescending(m => m.Rarity);
                        break;
                    case 1:
                        results = results.OrderByDescending(m => m.AddTime);
                        break;
                    case 2:
                        results = results.OrderByDescending(m => m.LookSum);
                        break;
                    case 11:
                        results = results.OrderBy(m => m.UserId).ThenByDescending(m => m.Rarity);
                        break;
                    case 12:
                        results = results.OrderBy(m => m.Price);
                        break;
                    case 13:
                        results = results.OrderByDescending(m => m.Price);
                        break;
                    case 14:
                        results = results.OrderBy(m => m.Diff);
                        break;
                    case 15:
                        results = results.OrderByDescending(m => m.Diff);
                        break;
                }
                // page is 1-based. For example, page 2 returns rows 11 to 20 of the sorted set.
                var results2 = results.Skip((page - 1) * 10).Take(10).ToList();
                StringBuilder sb = new StringBuilder();
                foreach (var item in results2)
                {
                    // Name and Remark are HTML-encoded here. Tags are rendered by
                    // PubVar.GetAllTag, and the collect count comes from one PubVar call per row.
                    sb.Append("<li class=\"ui-border-t\" onclick=\"toUrl('/Home/Word/" + item.Id + "')\"><div class=\"ui-list-img ms-album-imgbox\"><span style=\"background-image:url(" +
                                item.Image + ")\"></span></div><div class=\"ui-list-info\"><h5 class=\"ui-nowrap mx-h5\"><a href=\"/Home/Word/" + item.Id + "\">" +
                                HttpUtility.HtmlEncode(item.Name) + "</a></h5><p class=\"ui-nowrap mx-p\">" + HttpUtility.HtmlEncode(item.Remark) +
                                "</p><div class=\"ui-label-list-a\">" + PubVar.GetAllTag(item.Tag) +
                                "<label class=\"ui-label-b\"><img src=\"/Assets/images/ico/ico1.png\"> " + item.LookSum +
                                "</label><label class=\"ui-label-b\"><img src=\"/Assets/images/ico/ico2.png\"> " +
                                PubVar.GetWordCollectSum(item.Id) + "</label></div></div></li>");
                }
                // Same signal as in GetAlbums: obj is true when ten rows came back.
                bool isend = results2.Count() >= 10;
                return Json(!results2.Any() ? new JsonMsg { state = false, msg = "暂无数据", obj = isend } : new JsonMsg { state = true, msg = sb.ToString(), obj = isend });
            }
        }
        #endregion

        #region 资料详情
        /// <summary>
        /// Document detail page. Only documents with Flag 1 are shown. A null or non-positive id,
        /// or a missing document, redirects to the error page.
        /// </summary>
        public ActionResult Word(int? id)
        {
            if (id.HasValue && id>0)
            {
                PubVar.UserLoginState($"/Home/Word/{id}");
                using (var db = new SPContext())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    web_word wordModel = db.web_word.FirstOrDefault(m => m.Id == id&&m.Flag==1);
                    if (wordModel != null)
                    {
                        // Each page load adds one view and saves it at once, before the rest of
                        // the view data is gathered.
                        wordModel.LookSum++;
                        db.SaveChanges();
                        ViewBag.user = user;
                        // Only files with DelFlag 0 are listed, in Id order.
                        ViewBag.imgs = db.web_file.Where(m => m.WordId == id && m.DelFlag == 0).OrderBy(m => m.Id).ToList();
                        try
                        {
                            // isshare starts as true and is switched to false in the catch, so the
                            // view offers sharing only when the JSSDK package was built.
                            ViewBag.isshare = true;
                            string Url = HttpContext.Request.RequestContext.HttpContext.Request.Url.AbsoluteUri;
                            // The JS-SDK package is built for the exact absolute URL of this
                            // request, including any query string.
                            var jssdkUiPackage = Senparc.Weixin.MP.Helpers.JSSDKHelper.GetJsSdkUiPackage(WxAppId,
                                WxAppSecret, Url);
                            ViewBag.jssdkUiPackage = jssdkUiPackage;//将配置参数传递至View
                            ViewBag.webUrl = WebDomian;
                            ViewBag.Url = $"/Home/Word/{id}";

                           
                        }
                        catch (Exception)
                        {
                            // A failure in the share setup still renders the page, just without
                            // sharing.
                            ViewBag.isshare = false;
                        }
                
                        return View(wordModel);
                    }
                    return Redirect($"/Error/Index/资料信息不存在");
                }
            }
            return Redirect($"/Error/Index/资料信息不存在");
        }

        /// <summary>
        /// Buys a document from the user's balance. The balance debit, balance ledger row, purchase
        /// row and any owner profit are all saved by the single SaveChanges call at the end.
        /// </summary>
        public JsonResult BuyWordByBalance(int id)
        {
            using (var db = new SPContext())
            {
                if (PubVar.UserIsLogin())
                {
                    string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user =
                        db.web_user.FirstOrDefault(m => m.OpenId == openid);
                    if (user != null)
                    {
                        // An existing purchase with Flag 1 returns state true without charging
                        // again.
                        if (db.web_userwordbuy.Count(m => m.UerId == user.Id && m.WordId == id&&m.Flag==1) > 0)
                        {
                            return Json(new JsonMsg { state = true, msg = "文档已购买" });
                        }
                        var word =
                       db.web_word.FirstOrDefault(m => m.Id == id);
                        if (word != null)
                        {
                            // A price equal to the balance is allowed. For example, a balance of
                            // 20 buys a price-20 document and leaves 0.
                            if (word.Price <= user.Balance)
                            {
                                // Example: balance 50 and price 20 give a new balance of 30. The
                                // ledger row then records DoBalance 20, StartBalance 30 + 20 = 50,
                                // and EndBalance 30.
                                user.Balance = user.Balance - word.Price;
                                db.web__userbalance.Add(new web__userbalance()
                                {
                                    UerId = user.Id,
                                    DoBalance = word.Price,
                                    StartBalance = user.Balance+word.Price,
                                    EndBalance = user.Balance,
                                    BalanceType = 2,
                                    Introduce = "余额购买资料内容",
                                    AddTime = DateTime.Now
                                });
                                // The distributor id defaults to 0 when the press cookie is
                                // missing, is not an integer, or cannot be read.
                                int pid = 0;
                                try
                                {
                                    if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                                    {
                                        pid = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                                    }
                                }
                                catch (Exception)
                                {

                                }
                                db.web_userwordbuy.Add(new web_userwordbuy()
                                {
                                    UerId = user.Id,
                                    WordId = id,
                                    BuyType = 1,
                                    BugTime = DateTime.Now,
                                    Flag = 1,
                                    PayTime = DateTime.Now,
                                    Price = word.Price,
                                    PressId = word.CreatId,
                                    FenxiaoId = pid
                                });
                                // Documents with a positive UserId credit that user's Profit with
                                // the full price. For example, a profit of 100 plus a price of 20
                                // is recorded as Start 100 and End 120. This row takes PressId
                                // from BelongId, while the purchase row above takes it from
                                // CreatId.
                                if (word.UserId > 0)
                                {
                                    var vipuser = db.web_user.FirstOrDefault(m => m.Id == word.UserId);
                                    if (vipuser != null)
                                    {
                                        db.web_userprofit.Add(new web_userprofit()
                                        {
                                            UerId = vipuser.Id,
                                            WordId = id,
                                            DoBalance = word.Price,
                                            StartBalance = vipuser.Profit,
                                            EndBalance = vipuser.Profit + word.Price,
                                            Introduce = "用户购买您的资料内容收益",
                                            AddTime = DateTime.Now,
                                            PressId = word.BelongId
                                        });
                                        vipuser.Profit = vipuser.Profit + word.Price;
                                    }
                                }
                                //发送邮件
                                if (!string.IsNullOrEmpty(user.Mail) && StringHelper.IsValidEmail(user.Mail))
                                {
                                    // The mail, with the document file path resolved on the
                                    // server, is sent before the SaveChanges call below runs.
                                    PubVar.SendWordMail(user.Mail, word.Name, Server.MapPath($"~{word.FileUrl}"));
                                }
                                // On success obj is 3. The insufficient-balance reply below uses
                                // obj 2 so the client can switch to WeChat payment.
                                return Json(db.SaveChanges() <= 0
                                     ? new JsonMsg() { state = false, msg = "服务器繁忙，请稍后再试！" }
                                     : new JsonMsg() { state = true, msg = "余额购买成功！",obj = 3});
                            }
                            return Json(new JsonMsg {state = false, msg = "您的余额不足，请使用微信支付！",obj=2});
                        }
                        return Json(new JsonMsg { state = false, msg = "资料信息错误，无法购买！" });
                    }
                    return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
                }
                return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
            }
        }
        #endregion

        #region 资料下单
        /// <summary>
        /// Creates a WeChat JSAPI payment for a document. An order row is saved first, then a
        /// prepay id is requested, and the values the page's pay call needs are placed in ViewData.
        /// </summary>
        public ActionResult WordBuy(int? id)
        {
            if (id.HasValue && id > 0)
            {
                PubVar.UserLoginState($"/Home/WordBuy/{id}");
                using (var db = new SPContext())
                {
                    web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                    var wordModel =
                        db.web_word.FirstOrDefault(m => m.Id == id);
                    if (wordModel != null)
                    {
                        // If a Flag 1 purchase already exists, the user is sent back to the
                        // document page instead of getting a new order.
                        if (db.web_userwordbuy.Count(m => m.UerId == user.Id && m.WordId == id && m.Flag == 1) == 0)
                        {
                            int pid = 0;
                            try
                            {
                                if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                                {
                                    pid = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                                }
                            }
                            catch (Exception)
                            {

                            }
                            // OrderNo is a 12-digit yyMMddHHmmss timestamp followed by four random
                            // characters, 16 characters in all. The order starts with OrderFlag 0,
                            // and PressId holds the cookie's press id.
                            web_userwxorder model = new web_userwxorder()
                            {
                                OrderNo = DateTime.Now.ToString("yyMMddHHmmss") + Senparc.Weixin.TenPay.V2.TenPayUtil.BuildRandomStr(4),
                                UerId = user.Id,
                                Balance = wordModel.Price,
                                OrderType = 0,
                                Instroduce = $"购买资料内容{wordModel.Name}",
                                AddTime = DateTime.Now,
                                OrderFlag = 0,
                                PrintOrderId = 0,
                                IsCoupon = 0,
                                CourseId = 0,
                                WordId = id,
                                PressId = pid
                            };
                            db.web_userwxorder.Add(model);
                            // The order must be stored before the unified order call, because its
                            // OrderNo is the merchant order number sent to the payment service.
                            if (db.SaveChanges() > 0)
                            {
                                //微信预支付
                                try
                                {
                                    //统一下单
                                    string timeStamp = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetTimestamp();
                                    string nonceStr = Senparc.Weixin.TenPay.V3.TenPayV3Util.GetNoncestr();
                                    // The amount is sent in hundredths of the price, cut to an
                                    // int. For example, a price of 12.5 is sent as 1250. JSAPI
                                    // mode needs the payer's OpenId.
                                    Senparc.Weixin.TenPay.V3.TenPayV3UnifiedorderRequestData unifiedorderData =
                                        new Senparc.Weixin.TenPay.V3.TenPayV3UnifiedorderRequestData(WxAppId,
                                            WxMchid, model.Instroduce, model.OrderNo,
                                            (int)(model.Balance * 100), Request.UserHostAddress,
                                            WxNotifyUrl, Senparc.Weixin.TenPay.TenPayV3Type.JSAPI, user.OpenId,
                                            WxPayKey, nonceStr);
                                    Senparc.Weixin.TenPay.V3.UnifiedorderResult resultv3 =
                                        Senparc.Weixin.TenPay.V3.TenPayV3.Unifiedorder(unifiedorderData);
                                    // The JS pay call expects the package in the form
                                    // prepay_id=<id>.
                                    string package = $"prepay_id={resultv3.prepay_id}";
                                    ViewData["appId"] = WxAppId;
                                    ViewData["timeStamp"] = timeStamp;
                                    ViewData["nonceStr"] = nonceStr;
                                    ViewData["package"] = package;
                                    // paySign is computed from the same appId, timestamp, nonce
                                    // and package placed in ViewData, so the page must send
                                    // exactly these values.
                                    ViewData["paySign"] = Senparc.Weixin.TenPay.V3.TenPayV3.GetJsPaySign(WxAppId, timeStamp, nonceStr, package,
                                        WxPayKey);
                                    return View(wordModel);
                                }
                                catch (Exception e)
                                {
                                    // Any failure in the payment request is logged with the
                                    // document id and redirects to the error page. The saved order
                                    // row stays in the database with OrderFlag 0.
                                    PublicCommand.FileCommand.CreateInstance().WriteLog(PublicCommand.ErrorType.微信支付错误, $"【购买资料订单创建失败 - 内容ID:{id}】：{e}");
                                    return Redirect("/Error/Index/购买资料订单创建失败");
                                }
                            }
                            return Redirect("/Error/Index/购买资料订单创建失败");
                        }
                        return Redirect($"/Home/Word/{id}");
                    }
                    return Redirect("/Error/Index/资料信息错误，无法创建订单");
                }
            }
            return Redirect("/Error/Index/资料信息错误，无法创建订单");
        }
        #endregion

        #region 内容收藏

        /// <summary>
        /// Same toggle as UserCollect but for documents. flag 1 adds a CollectionType 1 row with
        /// AlbumId 0; any other value removes the existing row. The userid must match the signed-in
        /// user.
        /// </summary>
        public JsonResult UserWordCollect(int wordid, int userid, int flag)
        {
            using (var db = new SPContext())
            {
                var loginuser = PubVar.UserIsLogin() ? PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString()) : null;
                if (loginuser == null || loginuser.Id != userid)
                {
                    return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
                }
                // The existing-row check matches on WordId and user only.
                var usercollection =
                    db.web_usercollection.FirstOrDefault(
                        m => m.WordId == wordid && m.UerId == userid);
                if (flag == 1)
                {
                    if (usercollection != null)
                    {
                        return Json(new JsonMsg() { state = false, msg = "该内容已收藏" });
                    }
                    var wordmodel =
                        db.web_word.FirstOrDefault(m => m.Id == wordid);
                    if (wordmodel != null)
                    {
                        db.web_usercollection.Add(new web_usercollection()
                        {
                            UerId = userid,
                            CollectionType = 1,
                            WordId = wordid,
                            AlbumId = 0,
                            AddTime = DateTime.Now,
                            PressId = wordmodel.CreatId
                        });
                        return
                            Json(db.SaveChanges() > 0
                                ? new JsonMsg() { state = true, msg = "内容收藏成功" }
                                : new JsonMsg() { state = false, msg = "内容收藏失败" });
                    }
                    return Json(new JsonMsg() { state = false, msg = "印文不存在" });
                }
                if (usercollection != null)
                {
                    db.web_usercollection.Remove(usercollection);
                    return Json(db.SaveChanges() > 0
                        ? new JsonMsg() { state = true, msg = "内容取消收藏成功" }
                        : new JsonMsg() { state = false, msg = "内容取消收藏失败" });
                }
                return Json(new JsonMsg() { state = false, msg = "该内容未收藏" });
            }
        }
        #endregion

        #region 资料加入印文

        /// <summary>
        /// Adds a document to the user's cart. Each user and document pair has at most one row, and
        /// repeat adds raise its Sum.
        /// </summary>
        public JsonResult AddWordToCart(int id)
        {
            using (var db = new SPContext())
            {
                if (PubVar.UserIsLogin())
                {
                    string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    var user =
                        db.web_user.FirstOrDefault(m => m.OpenId == openid);
                    if (user != null)
                    {
                        var word = db.web_word.FirstOrDefault(m => m.Id == id);
                        if (word != null)
                        {
                            var cartModel = db.web_cart.FirstOrDefault(m => m.UerId == user.Id && m.WordId == id);
                            if (cartModel == null)
                            {
                                // The first add copies the document's name and image into the cart
                                // row with Sum 1.
                                db.web_cart.Add(new web_cart
                                {
                                    UerId = user.Id,
                                    WordId = id,
                                    Sum = 1,
                                    WordName = word.Name,
                                    WordImage = word.Image
                                });
                            }
                            else
                            {
                                // For example, adding the same document three times leaves one row
                                // with Sum 3.
                                cartModel.Sum = cartModel.Sum + 1;
                            }
                            return Json(db.SaveChanges() <= 0
                                ? new JsonMsg() { state = false, msg = "服务器繁忙，请稍后再试！" }
                                : new JsonMsg() { state = true, msg = "资料内容已经成功加入待印！" });
                        }
                        return Json(new JsonMsg { state = false, msg = "资料内容不存在！" });
                    }
                    return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
                }
                return Json(new JsonMsg { state = false, msg = "登录信息过期，请刷新该页面！" });
            }
        }
        #endregion

        #region 资料搜索
        /// <summary>
        /// Name search where the search text comes in as the route id. An empty id redirects to
        /// /Home/Index. Results are not paged, so all matching Flag 1 documents are loaded.
        /// </summary>
        public ActionResult SearchWord(string id)
        {
            PubVar.UserLoginState($"/Home/SearchWord/{id}");
            using (var db = new SPContext())
            {
                if (!string.IsNullOrEmpty(id))
                {
                    try
                    {
                        // When a valid press cookie is present, results are limited to that
                        // press's documents.
                        if (!string.IsNullOrEmpty(CookieHelper.getCookieValue(PubVar.CookiePressId)) && CookieHelper.getCookieValue(PubVar.CookiePressId).IsInt())
                        {
                            int pressid = int.Parse(CookieHelper.getCookieValue(PubVar.CookiePressId));
                            ViewBag.words = db.web_word.Where(m => m.BelongId == pressid&&m.Name.Contains(id)&&m.Flag==1).ToList();
                        }
                        else
                        {

                            ViewBag.words = db.web_word.Where(m => m.Name.Contains(id) && m.Flag == 1).ToList();
                        }
                   
                    }
                    catch (Exception)
                    {

                        // If reading the cookie throws, the search falls back to all presses.
                        ViewBag.words = db.web_word.Where(m => m.Name.Contains(id) && m.Flag == 1).ToList();
                    }
                    ViewBag.key = id;
                    return View();
                }
                return Redirect("/Home/Index");
            } 
        } 
        #endregion
    }
}
