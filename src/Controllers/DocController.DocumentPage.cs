/*
 * Serves the document pages of the DocController, together with the JSON endpoints those pages
 * call to bookmark a document, add it to a print cart, record a share, pay for it with download
 * vouchers and check whether it was bought. Each action opens its own SPContext and disposes it
 * before returning. Actions first resolve the current user from the OpenId stored in session,
 * either through PubVar.GetLoginUser or by querying web_user directly. Word is the main entry
 * point: it counts the view, builds share data and records which friend's link brought the viewer.
 * The JSON endpoints change rows in web_con_collect, web_cart, web_word, web_user,
 * web_user_downVouchers and web_word_down, and read web_userwordbuy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using SharePint.Context;
using Senparc.CO2NET.Extensions;
using Senparc.Weixin.MP.Helpers;

namespace SharePint.Controllers
{
    public partial class DocController : Controller
    {
        /// <summary>
        /// 文档页面
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Word(int id)
        {
            // The login check gets this page's own path, including the incoming f share parameter,
            // before the session OpenId is read on the next line.
            PubVar.UserLoginState(string.Format("/Doc/Word/{0}?f={1}", id, Request.Params["f"]));
            web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (SPContext db = new SPContext())
            {
                // Only documents whose Flag equals WordFlag.通过 are shown. Any other id, or a
                // missing row, falls through to the error redirect at the end of the method.
                web_word model = db.web_word.FirstOrDefault(m => m.Id == id && m.Flag == (int)WordFlag.通过);
                if (model != null)
                {
                    // The view counter is incremented and saved before the user-agent branch, so a
                    // request that is then redirected is still counted.
                    model.LookSum += 1;
                    db.SaveChanges();
                    if (Request.UserAgent != null)
                    {
                        string userAgent = Request.UserAgent.ToLower();
                        bool isMobile = Request.Browser.IsMobileDevice;
                        if (!isMobile && (!userAgent.Contains("iphone") && !userAgent.Contains("blackberry") && !userAgent.Contains("mobile") && !userAgent.Contains("android") && !userAgent.Contains("ipod")))
                        {
                            return Redirect(string.Format("/Doc/PhoneWord/{0}", id));
                        }
                    }


                    ViewBag.webUrl = WebDomian;
                    // The share links carry the viewer's own Id as f. Someone who opens a link
                    // shared by this viewer is credited to them by the block below.
                    ViewBag.Url = string.Format("/Doc/Word/{0}?f={1}", id, user.Id);
                    ViewBag.WordUrl = string.Format("{0}/Doc/Word/{1}?f={2}", WebDomian, id, user.Id);
                    // The JS-SDK package is signed for the exact absolute URL of this request. Any
                    // exception only sets isshare to false, so the page still renders without
                    // share support.
                    try
                    {
                        ViewBag.isshare = true;
                        string linkUrl = Request.RequestContext.HttpContext.Request.Url.AbsoluteUri;
                        JsSdkUiPackage jssdkUiPackage = JSSDKHelper.GetJsSdkUiPackage(WxAppId, WxAppSecret, linkUrl);
                        ViewBag.jssdkUiPackage = jssdkUiPackage;
                    }
                    catch (Exception)
                    {
                        ViewBag.isshare = false;
                    }
                    // Share credit is considered only when f is present and parses as an integer
                    // that matches an existing user.
                    if (!Request.Params["f"].IsNullOrEmpty() && Request.Params["f"].IsInt())
                    {
                        int fid = int.Parse(Request.Params["f"]);
                        web_user shareUser = db.web_user.FirstOrDefault(m => m.Id == fid);
                        if (shareUser != null)
                        {
                            // Opening a link that carries your own Id grants nothing.
                            if (fid != user.Id)
                            {
                                // sday is the number of days a share grant lasts. int.Parse throws
                                // if the 分享时长 setting is not numeric.
                                int sday = int.Parse(PubVar.GetSettingByNo((int)WebSetting.分享时长));
                                // A document with no UserId (null or 0) is governed by the
                                // 分享打文档全免费 setting. A document that has an uploader is governed by
                                // 分享打自己文档全免费 instead. Both must equal "1" for a grant to be
                                // written.
                                if (model.UserId == null || model.UserId == 0)
                                {
                                    if (PubVar.GetSettingByNo((int)WebSetting.分享打文档全免费) == "1")
                                    {
                                        // One row is kept per viewer and document. A repeat visit
                                        // through any friend's link overwrites FromUserId and
                                        // moves the expiry forward. For example, with sday = 3, a
                                        // visit today sets ExpireTime to now + 3 days, and a new
                                        // visit tomorrow resets it to that moment + 3 days.
                                        web_usershareword wordshareModel = db.web_usershareword.FirstOrDefault(m => m.UserId == user.Id && m.WordId == id);
                                        if (wordshareModel != null)
                                        {
                                            wordshareModel.FromUserId = fid;//获取免费分享人为最近分享的好友
                                            wordshareModel.ExpireTime = DateTime.Now.AddDays(sday);
                                            db.SaveChanges();
                                        }
                                        else
                                        {
                                            db.web_usershareword.Add(new web_usershareword { UserId = user.Id, WordId = id, FromUserId = fid, ExpireTime = DateTime.Now.AddDays(sday) });
                                            db.SaveChanges();
                                        }
                                    }
                                }
                                else if (PubVar.GetSettingByNo((int)WebSetting.分享打自己文档全免费) == "1")
                                {
                                    // Same upsert as the branch above, applied to documents that
                                    // have an uploader.
                                    web_usershareword wordshareModel = db.web_usershareword.FirstOrDefault(m => m.UserId == user.Id && m.WordId == id);
                                    if (wordshareModel != null)
                                    {
                                        wordshareModel.FromUserId = fid;//获取免费分享人为最近分享的好友
                                        wordshareModel.ExpireTime = DateTime.Now.AddDays(sday);
                                        db.SaveChanges();
                                    }
                                    else
                                    {
                                        db.web_usershareword.Add(new web_usershareword { UserId = user.Id, WordId = id, FromUserId = fid, ExpireTime = DateTime.Now.AddDays(sday) });
                                        db.SaveChanges();
                                    }
                                }
                            }


                        }
                    }

                    // The resolved user is handed to the view alongside the document model.
                    ViewBag.user = user;
                    return View(model);
                }

                return Redirect("/Error/Index/文档不存在或未通过审核");

            }
        }

        /// <summary>
        /// 3g版
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult PhoneWord(int id)
        {
            // No document lookup happens here. The id only goes to the view and into WordUrl,
            // which has the same format as the share link built in Word.
            PubVar.UserLoginState(string.Format("/Doc/PhoneWord/{0}", id));

            web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            ViewBag.WordUrl = string.Format("{0}/Doc/Word/{1}?f={2}", WebDomian, id, user.Id);
            ViewBag.id = id;
            return View();
        }

        /// <summary>
        /// 将文档收藏
        /// </summary>
        /// <returns></returns>
        public JsonResult UserWordCollect(int wordid, int classid)
        {
            using (SPContext db = new SPContext())
            {
                string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                web_user user = db.web_user.FirstOrDefault(m => m.OpenId == openid);
                if (user != null)
                {
                    // A toggle: an existing bookmark of this document is removed, otherwise one is
                    // added. In each reply, obj is the label the button should show next.
                    web_con_collect model = db.web_con_collect.FirstOrDefault(m => m.userId == user.Id && m.type == (int)CollectType.文档 && m.conId == wordid);
                    if (model != null)
                    {
                        db.web_con_collect.Remove(model);
                        // A removal counts as failed when SaveChanges reports no affected rows.
                        // The button label then stays 已收藏.
                        bool state = db.SaveChanges() > 0;
                        if (!state)
                        {
                            return Json(new JsonMsg { state = false, msg = "内容取消收藏失败", obj = "已收藏" });
                        }
                        return Json(new JsonMsg { state = true, msg = "已取消收藏", obj = "收藏" });
                    }
                    else
                    {
                        // classid is only stored when a bookmark is created. The lookup above
                        // matches on user, type and document id alone.
                        db.web_con_collect.Add(new web_con_collect { userId = user.Id, type = (int)CollectType.文档, @class = classid, conId = wordid, time = DateTime.Now });
                        bool state = db.SaveChanges() > 0;
                        if (!state)
                        {
                            return Json(new JsonMsg { state = false, msg = "内容收藏失败", obj = "收藏" });
                        }
                        return Json(new JsonMsg { state = true, msg = "已收藏", obj = "已收藏" });
                    }
                }
                return Json(new JsonMsg { state = false, msg = "用户信息已过期，请刷新页面后重试！" });
            }
        }

        /// <summary>
        /// 检测文档是否已經被收藏
        /// </summary>
        /// <param name="wordid"></param>
        /// <param name="classid"></param>
        /// <returns></returns>
        public JsonResult UserWordIsCollect(int wordid, int classid)
        {
            using (SPContext db = new SPContext())
            {
                string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                web_user user = db.web_user.FirstOrDefault(m => m.OpenId == openid);
                if (user != null)
                {
                    // state is true in every reply of this method. Only msg differs, carrying the
                    // button label: 已收藏 when a bookmark row exists, 收藏 otherwise.
                    web_con_collect model = db.web_con_collect.FirstOrDefault(m => m.userId == user.Id && m.type == (int)CollectType.文档 && m.conId == wordid);
                    if (model == null)
                    {
                        return Json(new JsonMsg { state = true, msg = "收藏" });
                    }
                    else
                    {
                        return Json(new JsonMsg { state = true, msg = "已收藏" });
                    }
                }
                // An unknown session user gets the same reply as a document that is not
                // bookmarked.
                return Json(new JsonMsg { state = true, msg = "收藏" });
            }
        }

        /// <summary>
        /// 将文档添加到打印车
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult AddWordToCart(int id)
        {
            using (SPContext db = new SPContext())
            {
                // Both a failed login check and an OpenId with no matching user return the same
                // expired-login message.
                if (PubVar.UserIsLogin())//必须验证用户是否登陆了
                {
                    string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                    web_user user = db.web_user.FirstOrDefault(m => m.OpenId == openid);
                    if (user != null)
                    {
                        // Unlike Word, this lookup does not filter on Flag, so any existing
                        // document id can be added.
                        web_word model = db.web_word.FirstOrDefault(m => m.Id == id);
                        if (model != null)
                        {
                            // The cart holds one row per user and document. Adding again
                            // increments Sum instead of duplicating the row, so a Sum of 2 becomes
                            // 3. The name and image are copied only when the row is first created.
                            web_cart cart = db.web_cart.FirstOrDefault(m => m.UerId == user.Id && m.WordId == id);
                            if (cart == null)
                            {
                                db.web_cart.Add(new web_cart()
                                {
                                    UerId = user.Id,
                                    WordId = id,
                                    Sum = 1,
                                    WordName = model.Name,
                                    WordImage = model.Image
                                });
                            }
                            else
                            {
                                cart.Sum += 1;
                            }
                            // The insert or the increment is committed in a single SaveChanges
                            // call. Zero affected rows is reported as a busy server.
                            bool state = db.SaveChanges() > 0;
                            if (!state)
                                return Json(new JsonMsg() { state = false, msg = "服务器繁忙，请稍后再试！" });
                            return Json(new JsonMsg() { state = true, msg = "资料内容已经成功加入待印！" });
                        }
                        else
                        {
                            return Json(new JsonMsg() { state = false, msg = "资料内容不存在！" });
                        }
                    }
                    return Json(new JsonMsg() { state = false, msg = "登录信息过期，请刷新该页面！" });
                }
                else
                {
                    return Json(new JsonMsg() { state = false, msg = "登录信息过期，请刷新该页面！" });
                }
            }
        }

        /// <summary>
        /// 印文车
        /// </summary>
        /// <returns></returns>
        public ActionResult Cart()
        {
            PubVar.UserLoginState("/Doc/Cart");
            using (SPContext db = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // Lists the user's cart rows in ascending Id order.
                List<web_cart> list = db.web_cart.Where(m => m.UerId == user.Id).OrderBy(m => m.Id).ToList();
                return View(list);
            }
        }

        /// <summary>
        /// 分享回掉方法
        /// </summary>
        /// <returns></returns>
        public JsonResult WordShareOk(int id)
        {
            using (SPContext db = new SPContext())
            {
                web_word model = db.web_word.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    // The share counter is incremented only for an existing id. The reply reports
                    // success either way.
                    model.shareNum += 1;
                    db.SaveChanges();
                }
                return Json(new JsonMsg { state = true, msg = "分享成功" });
            }
        }

        /// <summary>
        /// 使用下载券支付
        /// </summary>
        /// <returns></returns>
        public JsonResult BuyWordByVoucher(int id)
        {
            using (SPContext db = new SPContext())
            {
                string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                web_user user = db.web_user.FirstOrDefault(m => m.OpenId == openid);
                if (user != null)
                {
                    // An existing web_word_down row for this user and document short-circuits with
                    // success, so nothing is charged twice.
                    if (db.web_word_down.Count(m => m.userId == user.Id && m.wordId == id) > 0)
                    {
                        return Json(new JsonMsg { state = true, msg = "文档已购买" });
                    }
                    else
                    {
                        web_word model = db.web_word.FirstOrDefault(m => m.Id == id);
                        // Only documents with payType 1 can be bought with vouchers. Every other
                        // case ends at the reply that says the document does not support this
                        // payment.
                        if (model != null && model.payType == 1)
                        {
                            // The balance must cover the price. For example, a balance of 5 and a
                            // price of 3 leaves 2, while a balance of 2 against a price of 3 is
                            // refused without any change.
                            if (user.downVouher >= model.downVoucher)
                            {
                                // The deduction is logged with change 0. The download right is
                                // recorded in web_word_down, which the check above and WordIsCopy
                                // both read.
                                user.downVouher -= model.downVoucher;
                                db.web_user_downVouchers.Add(new web_user_downVouchers
                                {
                                    userId = user.Id,
                                    voucher = model.downVoucher,
                                    change = 0,
                                    con = string.Format("下载文档《{0}》消耗打印券{1}张。", model.Name, model.downVoucher),
                                    time = DateTime.Now
                                });
                                db.web_word_down.Add(new web_word_down
                                {
                                    userId = user.Id,
                                    wordId = id,
                                    time = DateTime.Now
                                });
                                // When the document has an uploader, that user is credited the
                                // same number of vouchers, logged with change 1.
                                if (model.UserId > 0)
                                {
                                    web_user shareUser = db.web_user.FirstOrDefault(m => m.Id == model.UserId);
                                    if (shareUser != null)
                                    {
                                        db.web_user_downVouchers.Add(new web_user_downVouchers
                                        {
                                            userId = shareUser.Id,
                                            voucher = model.downVoucher,
                                            change = 1,
                                            con = string.Format("用户下载您的上传文档获取下载券{0}张", model.downVoucher),
                                            time = DateTime.Now
                                        });
                                        shareUser.downVouher += model.downVoucher;
                                    }
                                }

                                // The buyer's deduction, both log rows, the download record and
                                // the uploader's credit are all saved by this single SaveChanges
                                // call.
                                if (db.SaveChanges() <= 0)
                                    return Json(new JsonMsg() { state = false, msg = "文档下载失败" });
                                return Json(new JsonMsg() { state = true, msg = "文档支付成功" });
                            }
                            else
                            {
                                return Json(new JsonMsg() { state = false, msg = "您的下载券不足，请兑换后重新购买！" });
                            }
                        }
                        return Json(new JsonMsg() { state = false, msg = "印文不支持积分下载" });
                    }
                }
                else
                {
                    return Json(new JsonMsg() { state = false, msg = "用户信息已过期，请刷新重试！" });
                }
            }
        }

        /// <summary>
        /// 检测文档是否已被支付
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult WordIsCopy(int id)
        {
            using (SPContext db = new SPContext())
            {
                string openid = SessionHelper.GetSession(PubVar.SessionOpenId).ToString();
                web_user model = db.web_user.FirstOrDefault(m => m.OpenId == openid);
                if (model != null)
                {
                    // A document counts as bought when there is either a voucher download in
                    // web_word_down or a web_userwordbuy row with Flag 1. Each of these returns
                    // the same reply.
                    if (db.web_word_down.Count(m => m.userId == model.Id && m.wordId == id) > 0)
                    {
                        return Json(new JsonMsg { state = true, msg = "文档已购买" });
                    }
                    else if (db.web_userwordbuy.Count(m => m.UerId == model.Id && m.WordId == id && m.Flag == 1) > 0)
                    {
                        return Json(new JsonMsg { state = true, msg = "文档已购买" });
                    }
                    else
                    {
                        return Json(new JsonMsg { state = false, msg = "文档未购买！" });
                    }
                }
                else
                {
                    return Json(new JsonMsg { state = false, msg = "用户信息已过期，请刷新重试！" });
                }
            }
        }


        /// <summary>
        /// 资料专区
        /// </summary>
        /// <returns></returns>
        public ActionResult PublicClass()
        {
            PubVar.UserLoginState("/Doc/PublicClass");
            using (SPContext db = new SPContext())
            {
                // Lists s_project rows with type 0, highest sort value first, through ViewBag
                // rather than the view model.
                ViewBag.list = db.s_project.Where(m => m.type == 0).OrderByDescending(m => m.sort).ToList();
                return View();
            }
        }

    }
}
