/*
 * Runs a print shop's back-office pages for its own printers and their print prices: paged and
 * filtered lists, add and edit forms, deletes, and switches for public and enabled flags. Page
 * actions call PubVar.PrintShopViewLogin and then read the logged-in shop. JSON actions first
 * require PubVar.PrintShopActionLogin to succeed and otherwise reply with a jsonback carrying
 * false. Lookups of a single row by id also require its PrintShopId to match that shop's Id, so
 * ids owned by another shop are treated as missing. Actions that touch data open their own
 * SPContext, and writing actions commit with one SaveChanges call whose row count picks the
 * success or failure reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.WebPages;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.PrintShop.Controllers
{
    /// <summary>
    /// MVC controller in the PrintShop area. Page actions feed their views through ViewBag or a
    /// model, and the JSON actions reply with jsonback(success, message).
    /// </summary>
    public class DeviceController : Controller
    {
        /// <summary>
        /// Lists the shop's printers 20 per page, newest Id first, optionally filtered by a keyword
        /// found as a substring of Name or Mac. The view receives the page of rows, the total
        /// count, the keyword and prebuilt pager HTML.
        /// </summary>
        public ActionResult PrinterList()
        {
            using (SPContext db = new SPContext())
            {
                // Runs the view-side login step before the logged-in shop is read; no result is
                // checked here.
                PubVar.PrintShopViewLogin(HttpContext.Request);
                // The shop whose Id scopes the printer query in this action.
                x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                Int32 pagesize = 20; //每页显示多大条数据
                Int32 page = 1;
                // A missing, non-numeric or overflowing page value makes int.Parse throw, and the
                // catch falls back to 1; zero or negative values are also forced to 1. For
                // example, page=abc and page=-3 both show page 1.
                try { page = int.Parse(Request.QueryString["page"]); if (page <= 0) { page = 1; } }
                catch { page = 1; }

                // Ordering by descending Id gives paging a fixed order, so a page number maps to
                // the same slice while the data is unchanged.
                IQueryable<x_syvenia_printers> list = db.x_syvenia_printers.Where(m => m.PrintShopId == printshop.Id).OrderByDescending(m => m.Id);

                ViewBag.keyword = "";

                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // The keyword is held in a local for the query, and the two conditions are
                    // joined with OR, so a row matching either Name or Mac is kept.
                    list = list.Where(m => m.Name.Contains(keyword) || m.Mac.Contains(keyword));
                    ViewBag.keyword = keyword;
                }


                // Counts every matching row, not just the current page; this total goes both to
                // pageNav and to the view as count.
                int itemCount = list.Count();

                //获取当前分页数据
                IPagedList<x_syvenia_printers> pagelist = list.ToPagedList(page, pagesize);

                // Builds the pager's base URL from the raw request URL. When no page parameter
                // exists yet, page=1 is appended with & if a query string is present, else with ?.
                // For example, a URL ending in ?keyword=x gets &page=1, and a bare path gets
                // ?page=1.
                string pageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (pageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        pageurl += "&page=1";
                    }
                    else
                    {
                        pageurl += "?page=1";
                    }
                }

                // pageNav receives the current page, the page size, the filtered total and that
                // URL; its HTML result is stored for the view as it is.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pagesize, itemCount, pageurl);

                ViewBag.count = itemCount;

                // ToList materializes the page here, so the view does not run a query after the
                // context is disposed at the end of the using block.
                ViewBag.list = pagelist.ToList();

                return View();
            }
        }

        /// <summary>
        /// 删除打印机数据
        /// </summary>
        /// <returns></returns>
        public JsonResult SyveNiaPrintersDel()
        {
            // Deletes the printers named in the comma-separated ids parameter that belong to the
            // logged-in shop, and replies in JSON.
            using (SPContext db = new SPContext())
            {
                try
                {
                    // A failed login check returns a JSON error before any database work is done.
                    if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }

                    x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                    string ids = Request.Params["ids"];
                    // ids is turned into an int array by StrsToInts with a comma separator; an
                    // empty result is rejected as an id error.
                    int[] intids = StringCommand.CreateInstance().StrsToInts(ids, ',');

                    if (intids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }

                    foreach (int cuid in intids)
                    {
                        // Each id is matched together with the shop Id, so ids that do not exist
                        // or belong to another shop are skipped without error. Removals are only
                        // staged until SaveChanges.
                        x_syvenia_printers del = db.x_syvenia_printers.FirstOrDefault(c => c.Id == cuid && c.PrintShopId == printshop.Id);
                        if (del != null)
                        {
                            db.x_syvenia_printers.Remove(del);
                        }
                    }
                    // SaveChanges returns the number of rows written, and zero means none of the
                    // ids matched, which is reported as a failed delete. For example, ids=5,9
                    // where only 5 is owned removes one row and succeeds.
                    if (db.SaveChanges() <= 0)
                    {
                        return Json(new jsonback(false, "删除失败"));
                    }
                    else
                    {
                        return Json(new jsonback(true, "删除成功"));
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including one from SaveChanges, becomes a generic
                    // system-error reply, and its details are not returned.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 公开 No 公开 Yes
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public JsonResult SyveNiaPrintersSet(int state)
        {
            // Applies one change, chosen by state, to each listed printer owned by the shop. The
            // SetStateEnum values map PubicYes and PubicNo to PublicUse 1 and 0, and OpenYes,
            // OpenNo and OpenChoice to Enabled 1, 0 and 2.
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }

                    x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                    string ids = Request.Params["ids"];
                    // Uses the same id parsing and empty-list rejection as the printer delete.
                    int[] intids = StringCommand.CreateInstance().StrsToInts(ids, ',');

                    if (intids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }

                    foreach (int cuid in intids)
                    {
                        x_syvenia_printers set = db.x_syvenia_printers.FirstOrDefault(c => c.Id == cuid && c.PrintShopId == printshop.Id);
                        if (set != null)
                        {
                            // A state that matches no case leaves the row untouched; if no row
                            // changes, SaveChanges reports zero and the failure reply is sent.
                            switch (state)
                            {
                                case (int) SetStateEnum.PubicYes:
                                    set.PublicUse = 1;
                                    break;
                                case (int) SetStateEnum.PubicNo:
                                    set.PublicUse = 0;
                                    break;
                                case (int) SetStateEnum.OpenYes:
                                    set.Enabled = 1;
                                    break;
                                case (int) SetStateEnum.OpenNo:
                                    set.Enabled = 0;
                                    break;
                                // OpenChoice is the only case that stores 2 in Enabled, a value
                                // other than the 1 and 0 used by OpenYes and OpenNo.
                                case (int) SetStateEnum.OpenChoice:
                                    set.Enabled = 2;
                                    break;
                            }
                        }
                    }
                    if (db.SaveChanges() <= 0)
                    {
                        return Json(new jsonback(false, "删除失败"));
                    }
                    else
                    {
                        return Json(new jsonback(true, "删除成功"));
                    }
                }
                catch (Exception e)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }


        /// <summary>
        /// Shows the add-printer form. No data is loaded, so only the view login step runs.
        /// </summary>
        public ActionResult SyveNiaPrintersAdd()
        {
            PubVar.PrintShopViewLogin(HttpContext.Request);
            return View();
        }

        /// <summary>
        /// 管理员添加打印机
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult SyveNiaPrintersAdd_Action(
            string mac,
            string name,
            int price,
            string address,
            string point,
            string tell,
            int isused,
            int isenabled,
            int isblack)
        {
            // Creates a printer for the logged-in shop from the posted fields once they pass the
            // checks below. ValidateInput(false) turns off ASP.NET request validation for this
            // action, so markup-like text in the fields reaches these checks.
            using (SPContext db = new SPContext())
            {
                // A missing or non-numeric value for price, isused, isenabled or isblack fails MVC
                // parameter binding before this method body runs, so this try does not cover that
                // case.
                try
                {
                    if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }

                    x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                    // isString is applied to mac, name, address and point; tell is not among the
                    // checked values.
                    if (ValidataCommand.CreateInstance().isString(new string[] { mac, name, address, point }) == false)
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    // The MAC check counts printers of every shop, not only this one, so a MAC can
                    // be registered only once across all shops.
                    if (db.x_syvenia_printers.Count(m => m.Mac == mac) > 0)
                    {
                        return Json(new jsonback(false, "打印机MAC名称已存在"));
                    }

                    // Only the presence of a comma in point is tested, not that both parts are
                    // numbers; for example, 30.5,120.1 and a,b both pass.
                    if (!point.Contains(','))
                    {
                        return Json(new jsonback(false, "经纬度坐标错误，请用英文逗号隔开！"));
                    }

                    // PrintShopId and Ayid are both set to the shop Id. The fields not taken from
                    // the form get fixed starting values, such as Level 1, Percentage 100,
                    // DealerPercentage 5, PrinterPortNumber 0 and the text NULL for Logo and
                    // Connection. CreatTime is stored as formatted text in server local time,
                    // while UpdateTime holds a DateTime.
                    db.x_syvenia_printers.Add(new x_syvenia_printers()
                                               {
                                                   PrintShopId = printshop.Id,
                                                   Ayid = printshop.Id,
                                                   Mac = mac,
                                                   Name = name,
                                                   CreatTime = DateTime.Now.ToString("yyyy年MM月dd日 HH:mm:ss"),
                                                   Price = price,
                                                   Address = address,
                                                   PublicUse = isused,
                                                   Point = point,
                                                   Tel = tell,
                                                   Enabled = isenabled, //启用
                                                   Logo = "NULL",
                                                   Level = 1,
                                                   Notes = "",
                                                   WireOpenid = "",
                                                   Percentage = 100,
                                                   WiredealerOpenid = "",
                                                   DealerPercentage = 5,
                                                   PrinterServer = "",
                                                   PrinterPortNumber = 0,
                                                   Connection = "NULL",
                                                   Modelid = 0,
                                                   SyncCups = 0,
                                                   UpdateTime = DateTime.Now, //系统更新时间
                                                   OnlyBlackPrint = isblack
                                               });

                    // One inserted row makes SaveChanges return 1; zero is reported as a failed
                    // add.
                    if (db.SaveChanges() <= 0)
                    {
                        return Json(new jsonback(false, "添加失败"));
                    }
                    else
                    {
                        return Json(new jsonback(true, "添加成功"));
                    }
                }
                catch (Exception e)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// Shows the edit form for one printer, found only if its Id matches and it belongs to the
        /// logged-in shop.
        /// </summary>
        public ActionResult SyveNiaPrintersEdit(int id)
        {
            using (SPContext db = new SPContext())
            {
                PubVar.PrintShopViewLogin(HttpContext.Request);
                x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);
                x_syvenia_printers printer = db.x_syvenia_printers.FirstOrDefault(c => c.Id == id && c.PrintShopId == printshop.Id);
                if (printer == null)
                {
                    // Sends the browser to the shared error page when no owned printer has this
                    // id.
                    Response.Redirect("/PrintShop/Admin/Error");
                }
                return View(printer);
            }
        }


        [HttpPost, ValidateInput(false)]
        public JsonResult SyveNiaPrintersEdit_Action(
            int id,
            string mac,
            string name,
            int price,
            string address,
            string point,
            string tell,
            int isused,
            int isenabled,
            int isblack)
        {
            // Updates an existing printer of the logged-in shop with the posted fields, after the
            // same input checks as the add action.
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }

                    x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                    if (ValidataCommand.CreateInstance().isString(new string[] { mac, name, address, point }) == false)
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    // Excluding the row's own Id lets a printer keep its current MAC, while a MAC
                    // held by any other printer in any shop is refused.
                    if (db.x_syvenia_printers.Count(m => m.Mac == mac && m.Id != id) > 0)
                    {
                        return Json(new jsonback(false, "打印机MAC名称已存在"));
                    }

                    if (!point.Contains(','))
                    {
                        return Json(new jsonback(false, "经纬度坐标错误，请用英文逗号隔开！"));
                    }

                    // The record is fetched only after all checks pass, and only if it belongs to
                    // this shop; otherwise the not-found reply at the end is sent.
                    x_syvenia_printers printers =
                        db.x_syvenia_printers.FirstOrDefault(m => m.Id == id && m.PrintShopId == printshop.Id);

                    if (printers != null)
                    {
                        printers.Mac = mac;
                        printers.Name = name;
                        printers.Price = price;
                        printers.Address = address;
                        printers.Point = point;
                        printers.Tel = tell;
                        printers.PublicUse = isused;
                        printers.Enabled = isenabled;
                        printers.OnlyBlackPrint = isblack;
                        // UpdateTime is refreshed on each edit, while CreatTime, Ayid and the
                        // other fields set at creation keep their values.
                        printers.UpdateTime = DateTime.Now;

                        // Zero rows written is reported as no change instead of an error.
                        if (db.SaveChanges() <= 0)
                        {
                            return Json(new jsonback(false, "记录未变更"));
                        }
                        else
                        {
                            return Json(new jsonback(true, "修改成功"));
                        }
                    }

                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception e)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }



        }


        /// <summary>
        /// Writes the raw state value into Enabled on every printer of the logged-in shop at once,
        /// without mapping it through SetStateEnum, and replies in JSON.
        /// </summary>
        public JsonResult SyveNiaPrintersOnBtnSet(int state)
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }

                    x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                    var printershops = db.x_syvenia_printers.Where(c=>c.PrintShopId == printshop.Id);
                    // Any() runs first, so a shop with no printers gets a prompt to add one
                    // instead of a save failure.
                    if (printershops.Any())
                    {
                        
                        // Enumerating the query loads the rows into the context; all the changes
                        // are written together by the single SaveChanges below.
                        foreach (var printershop in printershops)
                        {
                            printershop.Enabled = state;
                        }

                        // Zero rows written gives the failure reply.
                        if (db.SaveChanges() <= 0)
                        {
                            return Json(new jsonback(false, "操作失败"));
                        }
                        else
                        {
                            return Json(new jsonback(true, "操作成功"));
                        }
                    }


                    return Json(new jsonback(false, "请先添加您的打印机！"));
                }
                catch (Exception e)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 打印价格表
        /// </summary>
        /// <returns></returns>
        public ActionResult PrintPriceList()
        {
            // Number of price rows per page. This is the paging size, not the paper-size filter
            // that the request parameter and the ViewBag entry also call pagesize.
            Int32 pagesize = 20; //每页显示多大条数据

            using (SPContext db = new SPContext())
            {
                PubVar.PrintShopViewLogin(HttpContext.Request);
                x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                Int32 page = 1;
                // Same page parsing as the printer list: an unparsable, zero or negative page
                // becomes 1.
                try { page = int.Parse(Request.QueryString["page"]); if (page <= 0) { page = 1; } }
                catch { page = 1; }

                // Selects the shop's price rows ordered by printer and then by Id, so rows of one
                // printer stay together across pages.
                IQueryable<x_printprice> list = from m in db.x_printprice
                           where m.PrintShopId == printshop.Id
                           orderby m.PrintId, m.Id
                           select m;



                // 1000 acts as the "all" value for each filter below. It is the default put in
                // ViewBag, and a request value of 1000 adds no filter.
                ViewBag.printid = 1000;
                // printid must pass the Is<Int32> check before Int32.Parse is reached, so
                // printid=abc is ignored instead of throwing. printid=7 keeps only rows with
                // PrintId 7 and puts 7 in ViewBag.
                if (!string.IsNullOrEmpty(Request.Params["printid"]) && Request.Params["printid"].Is<Int32>() && Int32.Parse(Request.Params["printid"]) != 1000)
                {
                    int printid = int.Parse(Request.Params["printid"]);
                    list = list.Where(m => m.PrintId == printid);
                    ViewBag.printid = printid;
                }


                // ViewBag.pagesize starts as the int 1000 but becomes the request string when a
                // paper-size filter is given, so the view can see either type.
                ViewBag.pagesize = 1000;//A4 A3 8K ,16K 等
                if (!string.IsNullOrEmpty(Request.Params["pagesize"]) && Request.Params["pagesize"] != "1000")
                {
                    // Named pagesize1 because pagesize already holds the page length in this
                    // method.
                    string pagesize1 = Request.Params["pagesize"];
                    list = list.Where(m => m.PageSize == pagesize1);
                    ViewBag.pagesize = pagesize1;
                }


                ViewBag.printcolor = 1000;// 彩色黑白--彩色，黑白
                // The color and duplex filters follow the same pattern as paper size: they compare
                // exact strings against PrintColor and Duplex, and are skipped when the value is
                // empty or 1000.
                if (!string.IsNullOrEmpty(Request.Params["printcolor"]) && Request.Params["printcolor"] != "1000")
                {
                    string printcolor = Request.Params["printcolor"];
                    list = list.Where(m => m.PrintColor == printcolor);
                    ViewBag.printcolor = printcolor;
                }


                ViewBag.duplex = 1000;//单面打  或双面打印------单面，双面
                if (!string.IsNullOrEmpty(Request.Params["duplex"]) && Request.Params["duplex"] != "1000")
                {
                    string duplex = Request.Params["duplex"];
                    list = list.Where(m => m.Duplex == duplex);
                    ViewBag.duplex = duplex;
                }


                // The count is taken after all filters, so the total and the pager reflect the
                // filtered set.
                int itemCount = list.Count();

                //获取当前分页数据
                IPagedList<x_printprice> pagelist = list.ToPagedList(page, pagesize);

                // Same pager URL rule as the printer list: page=1 is appended with & or ? when no
                // page parameter exists.
                string pageurl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (pageurl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        pageurl += "&page=1";
                    }
                    else
                    {
                        pageurl += "?page=1";
                    }
                }

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pagesize, itemCount, pageurl);

                ViewBag.count = itemCount;

                ViewBag.list = pagelist.ToList();
                // All printers of the shop, ordered by Id, are also passed to the view, whatever
                // filters are set.
                ViewBag.printers = db.x_syvenia_printers.Where(m => m.PrintShopId == printshop.Id).OrderBy(m=>m.Id).ToList();


                return View();
            }
        }


        /// <summary>
        /// 删除打印机价格数据
        /// </summary>
        /// <returns></returns>
        public JsonResult PrinterPriceDel()
        {
            // Deletes the price rows named in ids that belong to the shop, with the same parsing,
            // scoping and row-count rules as the printer delete.
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }

                    x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                    string ids = Request.Params["ids"];
                    int[] intids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (intids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }

                    foreach (int cuid in intids)
                    {
                        // Ownership is checked against the PrintShopId stored on the price row
                        // itself.
                        x_printprice del = db.x_printprice.FirstOrDefault(c => c.Id == cuid && c.PrintShopId == printshop.Id);
                        if (del != null)
                        {
                            db.x_printprice.Remove(del);
                        }
                    }
                    if (db.SaveChanges() <= 0)
                    {
                        return Json(new jsonback(false, "删除失败"));
                    }
                    else
                    {
                        return Json(new jsonback(true, "删除成功"));
                    }
                }
                catch (Exception e)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// Shows the add-price form, with the shop's printers, ordered by Id, passed to the view.
        /// </summary>
        public ActionResult PrintPriceAdd()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.PrintShopViewLogin(HttpContext.Request);
                x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                //打印机列表
                ViewBag.printers =
                    db.x_syvenia_printers.Where(m => m.PrintShopId == printshop.Id).OrderBy(m => m.Id).ToList();

                return View();
            }
        }

        /// <summary>
        /// 管理员添加打印机价格
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult PrintPriceAdd_Action(
            int printid,
            string pagesize,
            string printcolor,
            string duplex,
            int price,
            int flag,
            int pagea,
            int pricea,
            int pageb,
            int priceb,
            int pagec,
            int pricec)
        {
            // Adds a price row for one of the shop's printers, keyed by the paper size, color and
            // duplex strings. The price, the flag and the A, B and C page and price pairs are
            // stored as posted.
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录信息错误，请刷新后重试！"));
                    }

                    x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                    // Only the three key strings go through isString; the numeric fields are not
                    // range-checked, so zero or negative values are stored as given.
                    if (ValidataCommand.CreateInstance().isString(new string[] { pagesize, printcolor, duplex }) == false)
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    // printid must name a printer of this shop; otherwise the same
                    // invalid-parameter reply as for bad strings is returned.
                    if (!db.x_syvenia_printers.Any(m => m.Id == printid && m.PrintShopId == printshop.Id))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    // At most one price row may exist per printer for each combination of paper
                    // size, color and duplex; for example, a second row with the same three
                    // strings for printer 7 is refused. The query is not filtered by shop, but
                    // printid has already been confirmed to belong to this shop.
                    if (db.x_printprice.Count(m => m.PrintId == printid && m.PageSize == pagesize && m.PrintColor == printcolor && m.Duplex == duplex) > 0)
                    {
                        return Json(new jsonback(false, "当前打印机的打印价格已设置"));
                    }

                    db.x_printprice.Add(new x_printprice()
                    {
                        PrintShopId = printshop.Id,
                        PrintId = printid,
                        PageSize = pagesize,
                        PrintColor = printcolor,
                        Duplex = duplex,
                        Price = price,
                        PagesA = pagea,
                        PriceA = pricea,
                        PagesB = pageb,
                        PriceB = priceb,
                        PagesC = pagec,
                        PriceC = pricec,
                        Flag = flag
                    });

                    if (db.SaveChanges() <= 0)
                    {
                        return Json(new jsonback(false, "添加失败"));
                    }
                    else
                    {
                        return Json(new jsonback(true, "添加成功"));
                    }
                }
                catch (Exception e)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// Shows the edit form for one price row of the shop along with the shop's printers, and
        /// redirects to the error page when the row is not found.
        /// </summary>
        public ActionResult PrintPriceEdit(int id)
        {
            using (SPContext db = new SPContext())
            {
                PubVar.PrintShopViewLogin(HttpContext.Request);
                x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                x_printprice printprice = db.x_printprice.FirstOrDefault(c => c.Id == id && c.PrintShopId == printshop.Id);
                if (printprice == null)
                {
                    Response.Redirect("/PrintShop/Admin/Error");
                }

                //打印机列表
                ViewBag.printers =
                    db.x_syvenia_printers.Where(m => m.PrintShopId == printshop.Id).OrderBy(m => m.Id).ToList();

                return View(printprice);
            }
        }

        /// <summary>
        /// 编辑打印机价格
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false)]
        public JsonResult PrintPriceEdit_Action(
            int id,
            int printid,
            string pagesize,
            string printcolor,
            string duplex,
            int price,
            int flag,
            int pagea,
            int pricea,
            int pageb,
            int priceb,
            int pagec,
            int pricec)
        {
            // Updates a price row of the shop; its printer may be changed to any other printer of
            // the same shop.
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.PrintShopActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }

                    x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request);

                    if (ValidataCommand.CreateInstance().isString(new string[] { pagesize, printcolor, duplex }) == false)
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    if (!db.x_syvenia_printers.Any(m => m.Id == printid && m.PrintShopId == printshop.Id))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }

                    // The duplicate check skips this row's own Id, so saving without changing the
                    // key fields is allowed, while copying the key of another row of that printer
                    // is refused.
                    if (db.x_printprice.Count(m => m.PrintId == printid && m.PageSize == pagesize && m.PrintColor == printcolor && m.Duplex == duplex && m.Id != id) > 0)
                    {
                        return Json(new jsonback(false, "当前打印机的打印价格已设置"));
                    }


                    // The row is fetched after the checks and scoped to the shop; a row owned by
                    // another shop gives the not-found reply.
                    x_printprice printprice =
                        db.x_printprice.FirstOrDefault(m => m.Id == id && m.PrintShopId == printshop.Id);

                    if (printprice != null)
                    {
                        printprice.PrintId = printid;
                        printprice.PageSize = pagesize;
                        printprice.PrintColor = printcolor;
                        printprice.Duplex = duplex;
                        printprice.Price = price;
                        printprice.PagesA = pagea;
                        printprice.PriceA = pricea;
                        printprice.PagesB = pageb;
                        printprice.PriceB = priceb;
                        printprice.PagesC = pagec;
                        printprice.PriceC = pricec;
                        printprice.Flag = flag;

                        // No timestamp is set here, unlike the printer edit; zero rows written
                        // gives the no-change reply.
                        if (db.SaveChanges() <= 0)
                        {
                            return Json(new jsonback(false, "记录未变更"));
                        }
                        else
                        {
                            return Json(new jsonback(true, "修改成功"));
                        }
                    }

                    return Json(new jsonback(false, "记录不存在"));
                }
                catch (Exception e)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }


        /// <summary>
        /// Lists every price row of one printer of the logged-in shop, where id is the printer Id,
        /// without paging.
        /// </summary>
        public ActionResult PrintPrice(int id)
        {
            using (SPContext db = new SPContext())
            {
                PubVar.PrintShopViewLogin(HttpContext.Request);
                x_printshop printshop = PubVar.GetLoginPrintShop(HttpContext.Request); 

                // Every selected row has PrintId equal to id, so the OrderBy on PrintId does not
                // separate them and the order comes from the ThenBy on Id. An id belonging to
                // another shop's printer yields an empty list because of the shop filter.
                ViewBag.list =
                    db.x_printprice.Where(
                        m => m.PrintShopId == printshop.Id && m.PrintId == id)
                        .OrderBy(m => m.PrintId)
                        .ThenBy(m => m.Id).ToList();

                return View();
            }
        }

        /// <summary>
        /// Passes the id string to the view as ViewBag.mac after the view login step, without any
        /// database lookup.
        /// </summary>
        public ActionResult PrintQCord(string id)
        {
            PubVar.PrintShopViewLogin(HttpContext.Request);
            ViewBag.mac = id;
           
            return View();
        }
    }
}
