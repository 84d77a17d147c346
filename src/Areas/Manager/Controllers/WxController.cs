/*
 * Admin pages and JSON actions for a WeChat account's custom menu and keyword auto-replies, both
 * stored through SPContext in web_wxmenu and web_wxreply. Menu rows form a two-level tree: a
 * FatherId of 0 marks a top-level item, and any other value points to a parent's Id. Sort orders
 * the items inside each level. The list, add and edit actions edit only the database. The menu
 * reaches WeChat only when MenuUpload rebuilds the whole tree and sends it through the
 * Senparc.Weixin API. Each action opens its own context, and each JSON action replies with a
 * jsonback flag and message.
 */
using Senparc.Weixin.MP.CommonAPIs;
using Senparc.Weixin.MP.Entities.Menu;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using PagedList;

using Senparc.Weixin;
using Senparc.Weixin.MP;
using Senparc.Weixin.Entities;

namespace SharePint.Areas.Manager.Controllers
{
    /// <summary>
    /// Every view action calls PubVar.AdminViewLogin before it reads data, and every JSON action
    /// returns early unless PubVar.AdminActionLogin passes. Each request creates and disposes its
    /// own SPContext, so no tracked entities outlive a single action.
    /// </summary>
    public class WxController : Controller
    {
        /// <summary>
        /// These four settings are read from configuration once, when the class is first used.
        /// Changing them in config only takes effect after the application restarts.
        /// </summary>
        public readonly static string Token = ConfigHelper.GetConfigString("WxToken");

        public readonly static string EncodingAesKey = ConfigHelper.GetConfigString("WxEncodingAesKey");

        /// <summary>
        /// MenuUpload passes AppId as the account argument to CreateMenu.
        /// </summary>
        public readonly static string AppId = ConfigHelper.GetConfigString("WxAppId");

        public readonly static string AppSecret = ConfigHelper.GetConfigString("WxAppSecret");

        public ActionResult MenuList()
        {
            using (SPContext context = new SPContext())
            {
                // The admin and permission models go to the view. The permission type is found by
                // matching the permission's p_ptid against the cached permission-type list.
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                // Builds a flat, display-ordered list in which each top-level item is followed
                // directly by its children. For example, parents A (Sort 1) and B (Sort 2), with
                // children a1 and a2 under A, produce A, a1, a2, B. Children whose FatherId
                // matches no top-level row never appear.
                List<web_wxmenu> list = new List<web_wxmenu>();
                List<web_wxmenu> fs = context.web_wxmenu.Where(m => m.FatherId == 0).OrderBy(m => m.Sort).ToList();
                if (fs.Count > 0)
                {
                    foreach (web_wxmenu menu in fs)
                    {
                        list.Add(menu);
                        // Runs one extra query per top-level item, so the number of queries grows
                        // with the number of parents.
                        List<web_wxmenu> cs = context.web_wxmenu.Where(m => m.FatherId == menu.Id).OrderBy(m => m.Sort).ToList();
                        if (cs.Count > 0)
                        {
                            list.AddRange(cs);
                        }
                    }
                }

                // The count covers parents and children together.
                ViewBag.count = list.Count;
                ViewBag.list = list;
                return View();
            }
        }

        public JsonResult MenuDel()
        {
            using (SPContext context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));

                    // ids is a comma-separated list of menu Ids, turned into ints by StrsToInts.
                    // If nothing parses, the action stops with an id error.
                    string ids = Request.Params["ids"];

                    int[] coldel = StringCommand.CreateInstance().StrsToInts(ids, ',');

                    if (coldel.Length == 0)
                        return Json(new jsonback(false, "编号错误"));

                    // Ids are visited from highest to lowest. An item that still has child rows in
                    // the database is not removed. The check reads saved data, and removals made
                    // in this loop are not saved yet, so a parent stays even if all its children
                    // are in the same request.
                    foreach (int cuid in coldel.OrderByDescending(m => m))
                    {
                        if (context.web_wxmenu.Where(m => m.FatherId == cuid).Count() == 0)
                        {
                            // Ids with no matching row are skipped without an error.
                            var c = context.web_wxmenu.FirstOrDefault(m => m.Id == cuid);
                            if (c != null)
                            {
                                context.web_wxmenu.Remove(c);
                            }
                        }
                    }

                    // SaveChanges commits every removal at once. If every selected item was
                    // skipped, nothing changes, the count is 0 and failure is reported.
                    return Json(context.SaveChanges() > 0 ? new jsonback(true, "删除成功") : new jsonback(false, "删除失败"));

                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult MenuUpload()
        {
            using (SPContext context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));

                    // Only saved rows are sent. With no top-level items, the action stops before
                    // any call to WeChat.
                    List<web_wxmenu> fs = context.web_wxmenu.Where(m => m.FatherId == 0).OrderBy(m => m.Sort).ToList();
                    if (fs.Count == 0)
                        return Json(new jsonback(false, "请先添加微信菜单"));

                    //创建菜单
                    GetMenuResultFull menu_get = new GetMenuResultFull();
                    // The full WeChat menu is rebuilt from the database on every upload, rather
                    // than being patched, so each upload sends the whole tree.
                    List<MenuFull_RootButton> buttonFulls = new List<MenuFull_RootButton>();
                    foreach (web_wxmenu menu in fs)
                    {
                        List<MenuFull_RootButton> sub_button = new List<MenuFull_RootButton>();
                        // Children are read per parent in Sort order, which becomes their order in
                        // the parent's sub_button list.
                        List<web_wxmenu> childs = context.web_wxmenu.Where(m => m.FatherId == menu.Id).OrderBy(m => m.Sort).ToList();
                        foreach (web_wxmenu child in childs)
                        {
                            MenuFull_RootButton childButton = new MenuFull_RootButton()
                            {
                                type = child.Type,
                                name = child.Name
                            };
                            // A "view" button takes KeyOrUrl as its url. A "miniprogram" button
                            // also takes url, plus appid and pagepath. A "media_id" or "view_limited"
                            // button takes MediaId as its media_id. Every other type stores
                            // KeyOrUrl in key, so a new type that needs a url must get its own
                            // case here and in the parent switch below.
                            switch (child.Type)
                            {
                                case "view":
                                    childButton.url = child.KeyOrUrl;
                                    break;
                                case "miniprogram":
                                    childButton.url = child.KeyOrUrl;
                                    childButton.appid = child.Appid;
                                    childButton.pagepath = child.Pagepath;
                                    break;
                                case "media_id":
                                case "view_limited":
                                    childButton.media_id = child.MediaId;
                                    break;
                                default:
                                    childButton.key = child.KeyOrUrl;
                                    break;
                            }

                            sub_button.Add(childButton);

                        }

                        // Every parent gets a sub_button list, which is empty when it has no
                        // children. Its own type, name and type-specific field are set the same
                        // way as for a child.
                        MenuFull_RootButton button = new MenuFull_RootButton()
                        {
                            type = menu.Type,
                            name = menu.Name,
                            sub_button = sub_button
                        };

                        // This switch mirrors the one for children above, so both must stay in
                        // step.
                        switch (menu.Type)
                        {
                            case "view":
                                button.url = menu.KeyOrUrl;
                                break;
                            case "miniprogram":
                                button.url = menu.KeyOrUrl;
                                button.appid = menu.Appid;
                                button.pagepath = menu.Pagepath;
                                break;
                            case "media_id":
                            case "view_limited":
                                button.media_id = menu.MediaId;
                                break;
                            default:
                                button.key = menu.KeyOrUrl;
                                break;
                        }

                        buttonFulls.Add(button);
                    }

                    // The group's button list keeps the Sort order of the top-level items.
                    MenuFull_ButtonGroup buttonGroup = new MenuFull_ButtonGroup()
                    {
                        button = buttonFulls
                    };


                    menu_get.menu = buttonGroup;

                    // GetMenuResultFull is the library's full-menu shape. GetMenuFromJsonResult
                    // converts it, using a fresh ButtonGroup as the target, into the button
                    // structure that CreateMenu accepts.
                    var result = CommonApi.GetMenuFromJsonResult(menu_get, new ButtonGroup()).menu;

                    // 10000 is the call's timeout in milliseconds. Exceptions from the call, such
                    // as network or API errors, fall through to the catch and give the generic
                    // system error.
                    WxJsonResult createResult = Senparc.Weixin.MP.CommonAPIs.CommonApi.CreateMenu(AppId, result, 10000);

                    // Success is reported only when WeChat's errcode equals the library's success
                    // code. Any other code gives the sync-failure message, and the database is
                    // unchanged either way.
                    return Json(createResult.errcode == ReturnCode.请求成功 ? new jsonback(true, "微信菜单同步成功,半小时后生效") : new jsonback(false, "微信菜单同步失败（是否未删除微信服务器旧菜单）"));

                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        public ActionResult MenuAdd()
        {
            using (SPContext context = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                // Only top-level rows are offered as parents, which keeps the menu at two levels
                // at most.
                ViewBag.fathers = context.web_wxmenu.Where(m => m.FatherId == 0).OrderBy(m => m.Sort).ToList();
                return View();
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult MenuAdd_Action(int mfid, string mname, string mtype, string mkeyurl, string mmediaid, string mappid, string mpagepath, int msort)
        {
            using (SPContext context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));

                    // Only mname and mkeyurl go through the ValidataCommand check. The remaining
                    // strings reach the database without it.
                    if (!ValidataCommand.CreateInstance().isString(new string[] { mname, mkeyurl }))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    context.web_wxmenu.Add(new web_wxmenu()
                    {
                        FatherId = mfid,
                        Name = mname,
                        Type = mtype,
                        KeyOrUrl = mkeyurl,
                        MediaId = mmediaid,
                        Appid = mappid,
                        Pagepath = mpagepath,
                        Sort = msort
                    });

                    // A successful add has no effect on WeChat until MenuUpload runs.
                    return Json(context.SaveChanges() > 0 ? new jsonback(true, "添加成功") : new jsonback(false, "添加失败"));

                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        public ActionResult MenuEdit(int id)
        {
            using (SPContext context = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                // The parent list is loaded for the edit form's parent picker. It includes the
                // item itself when the item is top-level.
                ViewBag.fathers = context.web_wxmenu.Where(m => m.FatherId == 0).OrderBy(m => m.Sort).ToList();
                var modelmenu = context.web_wxmenu.FirstOrDefault(c => c.Id == id);
                if (modelmenu == null)
                    Response.Redirect("/Manager/Admin/Error");
                return View(modelmenu);
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult MenuEdit_Action(int id, int mfid, string mname, string mtype, string mkeyurl, string mmediaid, string mappid, string mpagepath, int msort)
        {
            using (SPContext context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));

                    if (!ValidataCommand.CreateInstance().isString(new string[] { mname, mkeyurl }))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    var model = context.web_wxmenu.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        model.FatherId = mfid;
                        model.Name = mname;
                        model.Type = mtype;
                        model.KeyOrUrl = mkeyurl;
                        model.MediaId = mmediaid;
                        model.Appid = mappid;
                        model.Pagepath = mpagepath;
                        model.Sort = msort;

                        // Entity Framework saves only changed columns. If the submitted values
                        // equal the stored ones, SaveChanges returns 0 and the edit-failure
                        // message is returned.
                        return Json(context.SaveChanges() > 0 ? new jsonback(true, "修改成功") : new jsonback(false, "修改失败"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在"));
                    }

                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        public ActionResult ReplyList()
        {
            using (SPContext context = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                // Ten replies per page. A missing, non-numeric or non-positive page value falls
                // back to page 1, because int.Parse throws on null or bad input and the catch
                // resets the index. For example, page=abc and page=-3 both become 1.
                const int pagesize = 10;
                int pageindex = 1;

                try
                {
                    pageindex = int.Parse(Request.QueryString["page"]);
                    if (pageindex <= 0)
                        pageindex = 1;
                }
                catch
                {
                    pageindex = 1;
                }

                // Newest replies come first, by descending Id. The filters below are added to this
                // same query, so they combine with AND.
                IQueryable<web_wxreply> xpress = context.web_wxreply.OrderByDescending(m => m.Id);

                // A t value of 10000, or none at all, leaves the reply-type filter off. ViewData
                // keeps the chosen value, or 10000, so the view can show the current selection.
                ViewData["replytype"] = 10000;
                if (!StringHelper.isNull_str(Request.QueryString["t"]) && ValidateHelper.IsNumber(Request.QueryString["t"]) && int.Parse(Request.QueryString["t"]) != 10000)
                {
                    int replytype = int.Parse(Request.QueryString["t"]);
                    xpress = xpress.Where(m => m.TypeReply == replytype);
                    ViewData["replytype"] = replytype;
                }

                // u filters on IsUsed the same way, and 10000 again means no filter.
                ViewData["usedtype"] = 10000;
                if (!StringHelper.isNull_str(Request.QueryString["u"]) && ValidateHelper.IsNumber(Request.QueryString["u"]) && int.Parse(Request.QueryString["u"]) != 10000)
                {
                    int usedtype = int.Parse(Request.QueryString["u"]);
                    xpress = xpress.Where(m => m.IsUsed == usedtype);
                    ViewData["usedtype"] = usedtype;
                }

                // k matches any reply whose keyword contains the text, not just exact matches.
                if (!StringHelper.isNull_str(Request.QueryString["k"]))
                {
                    string key = Request.QueryString["k"];
                    xpress = xpress.Where(m => m.KeyWord.Contains(key));
                    ViewData["key"] = key;
                }

                // The total is counted on the filtered query before paging, so the page navigation
                // reflects every match and not just the current page.
                int count = xpress.Count();
                var list = xpress.ToPagedList(pageindex, pagesize);


                // pageNav receives a URL that already carries a page parameter. For example,
                // /Manager/Wx/ReplyList becomes /Manager/Wx/ReplyList?page=1, and ...?t=1 becomes
                // ...?t=1&page=1. RawUrl starts with a path, so an existing query mark is never at
                // index 0.
                string url = Request.RawUrl;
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
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, count, url);

                ViewBag.count = count;
                ViewBag.list = list.ToList();
                return View();
            }
        }

        public JsonResult ReplyDel()
        {
            using (SPContext context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));

                    // Each parsed Id is looked up and removed if found, and missing Ids are
                    // skipped. Unlike menu deletion, no parent check applies.
                    string ids = Request.Params["ids"];

                    int[] coldel = StringCommand.CreateInstance().StrsToInts(ids, ',');

                    if (coldel.Length == 0)
                        return Json(new jsonback(false, "编号错误"));

                    int[] cols = coldel;
                    for (int i = 0; i < cols.Length; i++)
                    {
                        int cuid = cols[i];
                        var c = context.web_wxreply.FirstOrDefault(m => m.Id == cuid);
                        if (c != null)
                        {
                            context.web_wxreply.Remove(c);
                        }
                    }

                    // The deletion counts as successful if at least one row was removed.
                    return Json(context.SaveChanges() > 0 ? new jsonback(true, "删除成功") : new jsonback(false, "删除失败"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        public ActionResult ReplyAdd()
        {
            PubVar.AdminViewLogin(HttpContext.Request);
            return View();
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ReplyAdd_Action(string keyword, int type, string title, string context, string imgurl, string linkurl, int isused)
        {
            using (SPContext sp_context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));

                    if (!ValidataCommand.CreateInstance().isString(new string[] { keyword, context }))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    // Keywords are unique across replies, and adding one that already exists is
                    // rejected before anything is written.
                    if (sp_context.web_wxreply.Count(m => m.KeyWord == keyword) > 0)
                        return Json(new jsonback(false, "该关键字已添加"));

                    sp_context.web_wxreply.Add(new web_wxreply()
                    {
                        KeyWord = keyword,
                        TypeReply = type,
                        Title = title,
                        Context = context,
                        ImgUrl = imgurl,
                        LinkUrl = linkurl,
                        IsUsed = isused
                    });

                    return Json(sp_context.SaveChanges() > 0 ? new jsonback(true, "添加成功") : new jsonback(false, "添加失败"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        public ActionResult ReplyEdit(int id)
        {
            using (SPContext context = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var model = context.web_wxreply.FirstOrDefault(c => c.Id == id);
                if (model == null)
                    Response.Redirect("/Manager/Admin/Error");
                return View(model);
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public JsonResult ReplyEdit_Action(int id, string keyword, int type, string title, string context, string imgurl, string linkurl, int isused)
        {
            using (SPContext sp_context = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    if (!ValidataCommand.CreateInstance().isString(new string[] { keyword, context }))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    // The uniqueness check leaves out the row being edited, so saving a reply
                    // under its own keyword is allowed. A keyword used by any other reply is
                    // rejected.
                    if (sp_context.web_wxreply.Count(m => m.KeyWord == keyword && m.Id != id) > 0)
                        return Json(new jsonback(false, "该关键字已添加"));

                    var model = sp_context.web_wxreply.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        model.KeyWord = keyword;
                        model.TypeReply = type;
                        model.Title = title;
                        model.Context = context;
                        model.ImgUrl = imgurl;
                        model.LinkUrl = linkurl;
                        model.IsUsed = isused;

                        // As with menu edits, submitting values identical to the stored ones saves
                        // nothing and returns the edit-failure message.
                        return Json(sp_context.SaveChanges() > 0 ? new jsonback(true, "修改成功") : new jsonback(false, "修改失败"));
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在！"));
                    }
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
    }
}
