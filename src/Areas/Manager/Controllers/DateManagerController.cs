/*
 * Serves the admin screens for three kinds of print orders and for a per-printer statistics table.
 * Each list action opens its own data context and narrows a base query with optional keyword, id
 * or date filters read from Request.Params. It counts the matches, takes one page of ten, and
 * passes the rows, the count and pager input built from the current URL to the view through
 * ViewBag. Each export action applies the same filters and writes every match into a one-sheet
 * .xls workbook streamed as a download, or sends a short text file instead. The detail actions
 * load one order by id together with its line rows.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using System.Data.SqlClient;
using System.Data;



using System.Text;

using System.Web.UI;

using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.WebPages;

using Aspose.Cells;

using PagedList;

using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;


namespace SharePint.Areas.Manager.Controllers
{
    /// <summary>
    /// Each action creates and disposes its own SPContext and reads its inputs straight from the
    /// request. Results reach the views only through ViewBag or the model, so no field or other
    /// state is shared between actions or requests.
    /// </summary>
    public class DateManagerController : Controller
    {
        #region 文印订单 

        /// <summary>
        /// 文印订单
        /// </summary>
        /// <returns></returns>
        public ActionResult WenYinData()
        {
            // The context lives only for this action. Every query, including the ToList that fills
            // ViewBag.list, has to run before the using block ends, because MVC renders the view
            // after this method has returned.
            using (var _context = new SPContext())
            {
                // Runs first, ahead of the admin and permission lookups below.
                PubVar.AdminViewLogin(HttpContext.Request);
                // The admin model found for this request is passed on to ValidataRoot, so these
                // two calls must stay in this order.
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);                

                // The admin, permission and permission-type models go to the view alongside the
                // order list.
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // Picks the cached permission type whose pt_id equals the permission model's
                // p_ptid. FirstOrDefault leaves it null when nothing matches, so the view must
                // accept a null here.
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance()
                        .Getpermissiontype()
                        .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                //初始化页大小
                var pagesize = 10;

                // The page number starts at 1 and changes only when the query string holds a
                // positive integer.
                var pn = 1;

                try
                {
                    // int.Parse throws when "page" is missing, not a number, or out of int range,
                    // and the catch below turns each of those into page 1. A parsed value of 0 or
                    // less is also reset to 1, so ToPagedList never gets a page below 1. Example:
                    // page=3 stays 3, while page=-2 or page=abc both give 1.
                    pn = int.Parse(Request.QueryString["page"]);

                    if (pn <= 0)
                    {
                        pn = 1;
                    }
                }
                catch
                {
                    // Any parse failure lands here and falls back to the first page.
                    pn = 1;
                }
              
                //查询条件 
                var queryable = _context.web_userprintorder.Where(m => m.PayFlag == 1).OrderByDescending(m => m.Id);

                //查询条件
                ViewBag.keyword = "";

                // The keyword filter is added only when the parameter is present and non-empty.
                // Request.Params merges the query string, form fields, cookies and server
                // variables, so the value may come from a link or from a posted form.
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    // The value is used as given, with no trimming.
                    var keyword = Request.Params["keyword"];

                    // The variable was declared from an OrderByDescending call, so its type is
                    // IOrderedQueryable. Where returns a plain IQueryable, which cannot be
                    // assigned back, so every filter re-applies the ordering. This filter is a
                    // substring match on PrinterName, added to the PayFlag == 1 condition already
                    // in the query.
                    queryable = queryable.Where(m => m.PrinterName.Contains(keyword)).OrderByDescending(m => m.Id);

                    // The raw keyword goes back to the view. It stays "" when no keyword was
                    // given.
                    ViewBag.keyword = keyword;
                }

                //查询条件
                ViewBag.stime = "";

                // Is<DateTime>() checks that the text parses before DateTime.Parse runs, so an
                // unparsable start time is ignored instead of throwing. The lower bound on AddTime
                // is inclusive.
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    // Parsed with the server's current culture, the same one the Is<DateTime>()
                    // check uses.
                    var stime = DateTime.Parse(Request.Params["stime"]);

                    queryable = queryable.Where(m => m.AddTime >= stime).OrderByDescending(m => m.Id);

                    // The text as entered, not the parsed DateTime, is echoed back to the view.
                    ViewBag.stime = Request.Params["stime"];
                }

                //查询条件
                ViewBag.etime = "";

                // The end time gets the same parse check. When both bounds are given, the two
                // Where calls combine. An end time earlier than the start time simply yields no
                // rows.
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A value whose time of day is exactly 00:00:00 is moved to the last tick of
                    // that day: midnight plus one day minus one tick is 23:59:59.9999999 of the
                    // same date. Any other time of day is used unchanged, so "10:30" stops at
                    // 10:30.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);

                    // The upper bound is inclusive, and a date given without a time covers that
                    // whole day.
                    queryable = queryable.Where(m => m.AddTime <= etime).OrderByDescending(m => m.Id);

                    // The view gets the text as entered, not the widened end-of-day value.
                    ViewBag.etime = Request.Params["etime"];
                }

                //总数
                var totalcount = queryable.Count();

                //分页数据
                var query = queryable.ToPagedList(pn, pagesize);

                // RawUrl holds this request's path and query string, including any filters, so the
                // URL passed to pageNav carries the current filter values.
                var thisUrl = Request.RawUrl;

                // When the request has no page parameter, one is appended so pageNav always
                // receives a URL that already has a page value. IndexOf is above 0 only when a
                // query string exists, because RawUrl starts with the path. Example: a URL ending
                // in "?stime=x" gets "&page=1", and one with no "?" gets "?page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (thisUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        thisUrl += "&page=1";
                    }
                    else
                    {
                        thisUrl += "?page=1";
                    }
                }

                // pageNav receives the clamped page number, the page size of 10, the total from
                // Count() and the adjusted URL. Its result goes to the view as
                // ViewBag.pagefenyeInnerHtml.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pn, pagesize, totalcount, thisUrl);

                // The total counts every filtered row, not just the rows on the current page.
                ViewBag.count = totalcount;
                // ToList loads the current page into memory while the context is still open.
                ViewBag.list = query.ToList();
                
                // No model is passed; the view reads everything from ViewBag.
                return View();
            }
        }

        /// <summary>
        /// 文印下载
        /// </summary>
        public void WenYinDataOutput()
        {
            // Writes straight into the response and returns void, so MVC has no view to render for
            // this action.
            using (var _context = new SPContext())
            {
                // The list action calls AdminViewLogin, but the export calls AdminActionLogin and
                // branches on its result. A false result sends the same "no data" text file as an
                // empty result set, so a client cannot tell the two cases apart.
                if (PubVar.AdminActionLogin(HttpContext.Request))
                {
                    // Same base query and filters as WenYinData but without paging, so every
                    // matching row is exported.
                    var queryable = _context.web_userprintorder.Where(m => m.PayFlag == 1).OrderByDescending(m => m.Id);

                    //查询条件
                    ViewBag.keyword = "";

                    if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                    {
                        var keyword = Request.Params["keyword"];

                        queryable = queryable.Where(m => m.PrinterName.Contains(keyword)).OrderByDescending(m => m.Id);

                        ViewBag.keyword = keyword;
                    }

                    //查询条件
                    ViewBag.stime = "";

                    if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                    {
                        var stime = DateTime.Parse(Request.Params["stime"]);

                        queryable = queryable.Where(m => m.AddTime >= stime).OrderByDescending(m => m.Id);

                        ViewBag.stime = Request.Params["stime"];
                    }

                    //查询条件
                    ViewBag.etime = "";

                    if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                    {
                        var etime = DateTime.Parse(Request.Params["etime"]);
                        // Same end-of-day widening as the list: a midnight end time covers that
                        // whole day.
                        if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);

                        queryable = queryable.Where(m => m.AddTime <= etime).OrderByDescending(m => m.Id);

                        ViewBag.etime = Request.Params["etime"];
                    }

                    // Any() runs its own query first. The foreach below runs the filtered query
                    // again to read the rows.
                    if (queryable.Any())
                    {
                        // The license is set before the Workbook is created.
                        AsposeLicenseHelper.SetCellsLicense();

                        // A new workbook starts with one worksheet, and all output goes to that
                        // first sheet at index 0.
                        var book = new Workbook();

                        var sheet = book.Worksheets[0];

                        var cells = sheet.Cells;

                        // Styles.Add() returns the index of a new style, which is then fetched by
                        // that index. This style is used only for the header row.
                        var style = book.Styles[book.Styles.Add()]; //新增样式

                        style.HorizontalAlignment = TextAlignmentType.Center; //文字居中

                        style.Font.Name = "宋体"; //文字字体

                        style.Font.Size = 11; //文字大小

                        style.Font.IsBold = true; //粗体

                        style.IsTextWrapped = true; //单元格内容自动换行

                        style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin; //左边框

                        style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin; //右边框

                        style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin; //上边框

                        style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin; //下边框

                        // The data-cell style has the same centering, font and borders as the
                        // header style, but a smaller size, no bold and no wrapping.
                        var style2 = book.Styles[book.Styles.Add()]; //新增样式

                        style2.HorizontalAlignment = TextAlignmentType.Center; //文字居中

                        style2.Font.Name = "宋体"; //文字字体

                        style2.Font.Size = 10; //文字大小                        

                        style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin; //左边框

                        style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin; //右边框

                        style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin; //上边框

                        style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin; //下边框

                        // The seven titles must stay in step with the data columns below: 0
                        // AddTime, 1 PrinterName, 2 PrinterNo, 3 print-info name, 4 print-info
                        // pages, 5 PrintPrice, 6 the per-printer price lookup.
                        var row = "订单时间,店铺名称(打印机名称),设备ID,文件名,打印页数(张),实付金额(元),店铺单张收费(元)".Split(',');
                        
                        // Fills header row 0. Columns 1 and 3 get width 40 and all others get 25.
                        // The header height of 25 is set on each pass, with the same result every
                        // time.
                        for (var i = 0; i < 7; i++)
                        {
                            cells[0, i].PutValue(row[i]);

                            cells[0, i].SetStyle(style);

                            cells.SetRowHeight(0, 25);

                            if (i == 0)
                            {
                                cells.SetColumnWidth(i, 25);
                            }
                            else if (i == 1)
                            {
                                cells.SetColumnWidth(i, 40);
                            }
                            else if (i == 3)
                            {
                                cells.SetColumnWidth(i, 40);
                            }
                            else
                            {
                                cells.SetColumnWidth(i, 25);
                            }
                        }

                        // k counts the data rows written. Data goes to row k + 1 because row 0
                        // holds the headers, so the first order lands in row 1.
                        var k = 0;

                        // Rows are written in the query's order, highest Id first.
                        foreach (var m in queryable)
                        {
                            //打印脚本信息
                            var pinfo = PubVar.PrintOrderPrintInfo(m.Id);
                            
                            // The print info for this order, fetched just above by m.Id, supplies
                            // columns 3 and 4. That means one extra call per exported row. AddTime
                            // is written as text in yyyy-MM-dd HH:mm:ss form, not as a date value.
                            cells[k + 1, 0].PutValue(m.AddTime.ToString("yyyy-MM-dd HH:mm:ss"));

                            cells[k + 1, 0].SetStyle(style2);

                            cells[k + 1, 1].PutValue(m.PrinterName);

                            cells[k + 1, 1].SetStyle(style2);

                            cells[k + 1, 2].PutValue(m.PrinterNo);

                            cells[k + 1, 2].SetStyle(style2);

                            // Name and Pages come from the per-order print info, not from the
                            // order row itself.
                            cells[k + 1, 3].PutValue(pinfo.Name);

                            cells[k + 1, 3].SetStyle(style2);

                            cells[k + 1, 4].PutValue(pinfo.Pages);

                            cells[k + 1, 4].SetStyle(style2);

                            // PrintPrice is written unchanged, while the other two exports divide
                            // their amounts by 100 before writing.
                            cells[k + 1, 5].PutValue(m.PrintPrice);

                            cells[k + 1, 5].SetStyle(style2);

                            // The last column comes from a lookup by PrinterNo for each row, not
                            // from a field on the order.
                            cells[k + 1, 6].PutValue(PubVar.GetOyePrinterPrice(m.PrinterNo));

                            cells[k + 1, 6].SetStyle(style2);

                            // Data rows are 24 high, one less than the header row.
                            cells.SetRowHeight(k + 1, 24);

                            k++;
                        }

                        // This Save overload takes a System.Web.HttpResponse, while the
                        // controller's Response property is an HttpResponseBase, so the concrete
                        // object is taken from HttpContext.Current.
                        var response = System.Web.HttpContext.Current.Response;

                        // The file name is today's date in yyyy-MM-dd followed by a fixed title.
                        // It is URL-encoded as UTF-8 so the non-ASCII title survives in the
                        // download header. ".xls" is appended after encoding, and the Excel
                        // 97–2003 binary format matches that extension.
                        book.Save(response,
                            HttpUtility.UrlEncode(string.Format("{0:yyyy-MM-dd}文印打印订单统计", DateTime.Now), System.Text.Encoding.UTF8) +
                            ".xls", ContentDisposition.Attachment, new XlsSaveOptions(SaveFormat.Excel97To2003));
                    }
                    else
                    {
                        // Empty result: any buffered output is cleared and replaced by a short
                        // text file sent as an attachment.
                        Response.Clear();

                        Response.Buffer = true;

                        // Charset only names the charset in the Content-Type header.
                        // ContentEncoding below decides how the written text becomes bytes. Both
                        // name GB2312, so the header matches the bytes.
                        Response.Charset = "GB2312";

                        Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");

                        Response.ContentEncoding = Encoding.GetEncoding("GB2312");

                        Response.ContentType = "text/plain";

                        Response.Write("无数据导出");

                        // Response.End stops the request here, so nothing is written after the
                        // text.
                        Response.End();
                    }
                }
                else
                {
                    // Reached when AdminActionLogin returns false. The reply is byte-for-byte the
                    // same as the empty-export file.
                    Response.Clear();

                    Response.Buffer = true;

                    Response.Charset = "GB2312";

                    Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");

                    Response.ContentEncoding = Encoding.GetEncoding("GB2312");

                    Response.ContentType = "text/plain";

                    Response.Write("无数据导出");

                    Response.End();
                }
            }
        }







        /// <summary>
        /// 文印订单详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult WenYinOrderDetails(int id)
        {
            // The context stays open until the order and its lines are both loaded.
            using (var _context = new SPContext())
            {
                // Same login call as the list views.
                PubVar.AdminViewLogin(HttpContext.Request);

                //查询是否存在
                var wum =
                    _context.web_userprintorder.FirstOrDefault(c => c.Id == id);

                // Response.Redirect with a single argument ends the response, so for an unknown id
                // the lines below never run.
                if (wum == null)
                {
                    //不存在
                    Response.Redirect("/Manager/Admin/Error");
                }

                // Detail rows are matched by OrderId equal to the id that found the order, and
                // listed before the context closes.
                ViewBag.list =
                    _context.web__userprintorderdetial.Where(m => m.OrderId == id).ToList();

                // The order row is the view's model; its lines travel in ViewBag.list.
                return View(wum);
            }
        }

        #endregion

        #region 极速打印

        /// <summary>
        /// 极速打印
        /// </summary>
        /// <returns></returns>
        public ActionResult KuaiYinData()
        {
            using (var _context = new SPContext())
            {
                // Same login, admin and permission setup as the other list actions, in the same
                // order.
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance()
                        .Getpermissiontype()
                        .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                //初始化页大小
                var pagesize = 10;

                // Same page handling as WenYinData: anything but a positive integer gives page 1.
                var pn = 1;

                try
                {
                    pn = int.Parse(Request.QueryString["page"]);

                    if (pn <= 0)
                    {
                        pn = 1;
                    }
                }
                catch
                {
                    pn = 1;
                }

                //查询条件 

                var queryable =
                    _context.y_orderinfo.Where(m => m.JobFlag == 1)
                        .OrderByDescending(m => m.Id);

                // This list has no keyword filter. Only the time range on JobCreatTime narrows the
                // JobFlag == 1 rows.
                ViewBag.stime = "";

                //查询条件
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);

                    // Inclusive lower bound on JobCreatTime. The ordering is re-applied so the
                    // result still fits the IOrderedQueryable variable.
                    queryable = queryable.Where(m => m.JobCreatTime >= stime).OrderByDescending(m => m.Id);

                    ViewBag.stime = Request.Params["stime"];
                }

                ViewBag.etime = "";

                //查询条件
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A midnight end time is widened to the day's last tick, as in the other
                    // lists.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);

                    queryable = queryable.Where(m => m.JobCreatTime <= etime).OrderByDescending(m => m.Id);

                    ViewBag.etime = Request.Params["etime"];
                }

                //总数
                var totalcount = queryable.Count();

                //分页数据
                var query = queryable.ToPagedList(pn, pagesize);

                // The same URL adjustment as WenYinData gives pageNav a URL that already has a
                // page parameter.
                var thisUrl = Request.RawUrl;

                if (Request.QueryString["page"] == null)
                {
                    if (thisUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        thisUrl += "&page=1";
                    }
                    else
                    {
                        thisUrl += "?page=1";
                    }
                }

                // The pager gets the filtered total, not the size of the current page.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pn, pagesize, totalcount, thisUrl);

                ViewBag.count = totalcount;
                // The rows are y_orderinfo records, the same table whose rows DoOrderDetails lists
                // for a single order.
                ViewBag.list = query.ToList();
                
                return View();
            }
        }       

        /// <summary>
        /// 极速导出
        /// </summary>
        public void KuaiYinDataOutput()
        {
            // Builds the fast-print export from the same filters as KuaiYinData.
            using (var _context = new SPContext())
            {
                // Same login branch as the other exports; a false result gets the no-data text
                // file.
                if (PubVar.AdminActionLogin(HttpContext.Request))
                {
                    // Every JobFlag == 1 row within the optional time range is exported, without
                    // paging.
                    var queryable =
                        _context.y_orderinfo.Where(m => m.JobFlag == 1)
                            .OrderByDescending(m => m.Id);

                    ViewBag.stime = "";

                    //查询条件
                    if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                    {
                        var stime = DateTime.Parse(Request.Params["stime"]);

                        queryable = queryable.Where(m => m.JobCreatTime >= stime).OrderByDescending(m => m.Id);

                        ViewBag.stime = Request.Params["stime"];
                    }

                    ViewBag.etime = "";

                    //查询条件
                    if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                    {
                        var etime = DateTime.Parse(Request.Params["etime"]);
                        // Same end-of-day widening as the list, so the export and the list cover
                        // the same rows.
                        if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);

                        queryable = queryable.Where(m => m.JobCreatTime <= etime).OrderByDescending(m => m.Id);

                        ViewBag.etime = Request.Params["etime"];
                    }

                    // Checks for rows first, so an empty range gets the text file rather than a
                    // sheet with only headers.
                    if (queryable.Any())
                    {
                        // The license is set before the workbook is built, as in the other
                        // exports.
                        AsposeLicenseHelper.SetCellsLicense();

                        var book = new Workbook();

                        var sheet = book.Worksheets[0];

                        var cells = sheet.Cells;

                        var style = book.Styles[book.Styles.Add()]; //新增样式

                        style.HorizontalAlignment = TextAlignmentType.Center; //文字居中

                        style.Font.Name = "宋体"; //文字字体

                        style.Font.Size = 11; //文字大小

                        style.Font.IsBold = true; //粗体

                        style.IsTextWrapped = true; //单元格内容自动换行

                        style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin; //左边框

                        style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin; //右边框

                        style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin; //上边框

                        style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin; //下边框

                        var style2 = book.Styles[book.Styles.Add()]; //新增样式

                        style2.HorizontalAlignment = TextAlignmentType.Center; //文字居中

                        style2.Font.Name = "宋体"; //文字字体

                        style2.Font.Size = 10; //文字大小                        

                        style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin; //左边框

                        style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin; //右边框

                        style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin; //上边框

                        style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin; //下边框

                        // Same seven titles as the other exports. Here the name and device columns
                        // come from a printer lookup, and the file name comes from the row.
                        var row = "订单时间,店铺名称(打印机名称),设备ID,文件名,打印页数(张),实付金额(元),店铺单张收费(元)".Split(',');
                       

                        for (var i = 0; i < 7; i++)
                        {
                            cells[0, i].PutValue(row[i]);

                            cells[0, i].SetStyle(style);

                            cells.SetRowHeight(0, 25);

                            if (i == 0)
                            {
                                cells.SetColumnWidth(i, 25);
                            }
                            else if (i == 1)
                            {
                                cells.SetColumnWidth(i, 40);
                            }
                            else if (i == 3)
                            {
                                cells.SetColumnWidth(i, 40);
                            }
                            else
                            {
                                cells.SetColumnWidth(i, 25);
                            }
                        }
                        // Row 0 is the header, so data starts at row k + 1 = 1.
                        var k = 0;

                        foreach (var m in queryable)
                        {
                            // JobCreatTime is written as a formatted string, not as a date value.
                            cells[k + 1, 0].PutValue(m.JobCreatTime.ToString("yyyy-MM-dd HH:mm:ss"));

                            cells[k + 1, 0].SetStyle(style2);

                            //打印机信息
                            var printer = PubVar.GetSyveniaPrintersByJsOrder(m.OrderId);

                            // The printer is looked up by the row's OrderId. When none is found,
                            // both the name and device columns get placeholder text, so every row
                            // still has seven filled cells.
                            if (printer != null)
                            {
                                cells[k + 1, 1].PutValue(printer.Name);

                                cells[k + 1, 1].SetStyle(style2);

                                // The printer's Mac fills the device column.
                                cells[k + 1, 2].PutValue(printer.Mac);

                                cells[k + 1, 2].SetStyle(style2);
                            }
                            else
                            {
                                cells[k + 1, 1].PutValue("[打印机不存在]");

                                cells[k + 1, 1].SetStyle(style2);

                                cells[k + 1, 2].PutValue("[打印机不存在]");

                                cells[k + 1, 2].SetStyle(style2);
                            }
                            
                            // FileName and Pages come straight from the order-info row.
                            cells[k + 1, 3].PutValue(m.FileName);

                            cells[k + 1, 3].SetStyle(style2);

                            cells[k + 1, 4].PutValue(m.Pages);

                            cells[k + 1, 4].SetStyle(style2);

                            // Money is stored in hundredths and written as a two-decimal string:
                            // 1250 becomes "12.50" and 5 becomes "0.05". The cell therefore holds
                            // text.
                            cells[k + 1, 5].PutValue((Convert.ToDouble(m.Money) / 100).ToString("0.00"));

                            cells[k + 1, 5].SetStyle(style2);

                            // Price goes through the same conversion, so 30 is written as "0.30".
                            cells[k + 1, 6].PutValue((Convert.ToDouble(m.Price) / 100).ToString("0.00"));

                            cells[k + 1, 6].SetStyle(style2);

                            cells.SetRowHeight(k + 1, 24);

                            k++;
                        }

                        // The concrete HttpResponse is needed for the workbook's Save overload.
                        var response = System.Web.HttpContext.Current.Response;

                        // Same naming scheme as the other exports: an encoded date plus a fixed
                        // title, then ".xls".
                        book.Save(response,
                            HttpUtility.UrlEncode(string.Format("{0:yyyy-MM-dd}极速打印订单统计", DateTime.Now), System.Text.Encoding.UTF8) +
                            ".xls", ContentDisposition.Attachment, new XlsSaveOptions(SaveFormat.Excel97To2003));
                    }
                    else
                    {
                        // The no-rows reply is a GB2312 text attachment, ended with Response.End.
                        Response.Clear();

                        Response.Buffer = true;

                        Response.Charset = "GB2312";

                        Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");

                        Response.ContentEncoding = Encoding.GetEncoding("GB2312");

                        Response.ContentType = "text/plain";

                        Response.Write("无数据导出");

                        Response.End();
                    }
                }
                else
                {
                    // Sent when AdminActionLogin returns false; identical to the empty-result
                    // reply.
                    Response.Clear();

                    Response.Buffer = true;

                    Response.Charset = "GB2312";

                    Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");

                    Response.ContentEncoding = Encoding.GetEncoding("GB2312");

                    Response.ContentType = "text/plain";

                    Response.Write("无数据导出");

                    Response.End();
                }
            }
        }

        /// <summary>
        /// 极速打印订单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult DoOrderDetails(int id)
        {
            // The order is read from y_order, while its lines come from y_orderinfo.
            using (var _context = new SPContext())
            {
                // Same login call as the list views.
                PubVar.AdminViewLogin(HttpContext.Request);

                //查询是否存在
                var wum =
                    _context.y_order.FirstOrDefault(c => c.Id == id);

                // For a missing order, the redirect ends the response before the lines query runs.
                if (wum == null)
                {
                    //不存在
                    Response.Redirect("/Manager/Admin/Error");
                }

                // Lists every y_orderinfo row of this order, with no JobFlag filter.
                ViewBag.list =
                    _context.y_orderinfo.Where(m => m.OrderId == id).ToList();

                // The order row is the model, and its lines are in ViewBag.list.
                return View(wum);
            }
        }

        #endregion

        #region 考研打印

        /// <summary>
        /// 考研打印
        /// </summary>
        /// <returns></returns>
        public ActionResult ServerData()
        {
            using (var _context = new SPContext())
            {
                // Same login, admin and permission setup as the other list actions.
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);


                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance()
                        .Getpermissiontype()
                        .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                //初始化页大小
                var pagesize = 10;

                var pn = 1;

                try
                {
                    // Same page handling: any value that is not a positive integer gives 1.
                    pn = int.Parse(Request.QueryString["page"]);

                    if (pn <= 0)
                    {
                        pn = 1;
                    }
                }
                catch
                {
                    pn = 1;
                }

                //查询条件 
                var queryable =
                    _context.s_printorder.Where(m => m.backPages > 0)
                        .OrderByDescending(m => m.id);

                //查询条件
                ViewBag.stime = "";

                // Rows are already limited to backPages > 0. The optional start time is an
                // inclusive bound on the time field.
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);

                    queryable = queryable.Where(m => m.time >= stime).OrderByDescending(m => m.id);

                    ViewBag.stime = Request.Params["stime"];
                }

                ViewBag.etime = "";

                //查询条件
                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // A midnight end time covers that whole day.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);

                    // Inclusive upper bound on time; re-ordering by id keeps the IOrderedQueryable
                    // type.
                    queryable = queryable.Where(m => m.time <= etime).OrderByDescending(m => m.id);

                    ViewBag.etime = Request.Params["etime"];
                }

                //总数
                var totalcount = queryable.Count();

                //分页数据
                var query = queryable.ToPagedList(pn, pagesize);

                var thisUrl = Request.RawUrl;

                // Appends page=1 with "?" or "&" when the request has no page parameter.
                if (Request.QueryString["page"] == null)
                {
                    if (thisUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        thisUrl += "&page=1";
                    }
                    else
                    {
                        thisUrl += "?page=1";
                    }
                }

                // Pager input is the clamped page, page size 10, the filtered total and the
                // adjusted URL.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pn, pagesize, totalcount, thisUrl);

                ViewBag.count = totalcount;
                // Loads the current page of s_printorder rows while the context is open.
                ViewBag.list = query.ToList();

                
                return View();
            }
        }

        #endregion
        /// <summary>
        /// 考研导出
        /// </summary>
        public void ServerDataOutput()
        {
            // Builds the third export from the same backPages > 0 query and time filters as
            // ServerData.
            using (var _context = new SPContext())
            {
                // A failed AdminActionLogin check gets the same text file as an empty result.
                if (PubVar.AdminActionLogin(HttpContext.Request))
                {
                    // Without paging, every row with backPages > 0 in the chosen range is
                    // exported.
                    var queryable =
                        _context.s_printorder.Where(m => m.backPages > 0)
                            .OrderByDescending(m => m.id);

                    ViewBag.stime = "";

                    //查询条件
                    if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                    {
                        var stime = DateTime.Parse(Request.Params["stime"]);

                        queryable = queryable.Where(m => m.time >= stime).OrderByDescending(m => m.id);

                        ViewBag.stime = Request.Params["stime"];
                    }

                    ViewBag.etime = "";

                    //查询条件
                    if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                    {
                        var etime = DateTime.Parse(Request.Params["etime"]);
                        if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);

                        queryable = queryable.Where(m => m.time <= etime).OrderByDescending(m => m.id);

                        ViewBag.etime = Request.Params["etime"];
                    }

                    // The workbook is built only when at least one row matches.
                    if (queryable.Any())
                    {
                        AsposeLicenseHelper.SetCellsLicense();

                        var book = new Workbook();

                        var sheet = book.Worksheets[0];

                        var cells = sheet.Cells;

                        var style = book.Styles[book.Styles.Add()]; //新增样式

                        style.HorizontalAlignment = TextAlignmentType.Center; //文字居中

                        style.Font.Name = "宋体"; //文字字体

                        style.Font.Size = 11; //文字大小

                        style.Font.IsBold = true; //粗体

                        style.IsTextWrapped = true; //单元格内容自动换行

                        style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin; //左边框

                        style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin; //右边框

                        style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin; //上边框

                        style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin; //下边框

                        var style2 = book.Styles[book.Styles.Add()]; //新增样式

                        style2.HorizontalAlignment = TextAlignmentType.Center; //文字居中

                        style2.Font.Name = "宋体"; //文字字体

                        style2.Font.Size = 10; //文字大小

                        style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin; //左边框

                        style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin; //右边框

                        style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin; //上边框

                        style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin; //下边框

                        // Same seven titles and widths as the other exports.
                        var row = "订单时间,店铺名称(打印机名称),设备ID,文件名,打印页数(张),实付金额(元),店铺单张收费(元)".Split(',');

                        for (var i = 0; i < 7; i++)
                        {
                            cells[0, i].PutValue(row[i]);

                            cells[0, i].SetStyle(style);

                            cells.SetRowHeight(0, 25);

                            if (i == 0)
                            {
                                cells.SetColumnWidth(i, 25);
                            }
                            else if (i == 1)
                            {
                                cells.SetColumnWidth(i, 40);
                            }
                            else if (i == 3)
                            {
                                cells.SetColumnWidth(i, 40);
                            }
                            else
                            {
                                cells.SetColumnWidth(i, 25);
                            }
                        }
                        var k = 0;

                        foreach (var m in queryable)
                        {
                            // The first column shows payTime, while the date filters above compare
                            // against time, so the time shown need not be the value that was
                            // filtered on.
                            cells[k + 1, 0].PutValue(m.payTime.ToString("yyyy-MM-dd HH:mm:ss"));

                            cells[k + 1, 0].SetStyle(style2);                            

                            //打印机信息
                            var printer =
                                PubVar.GetOyePrinterInfo(m.mac);

                            // The printer is looked up by the row's mac. When none is found, the
                            // name and device columns get placeholder text.
                            if (printer != null)
                            {
                                cells[k + 1, 1].PutValue(printer.Name);

                                cells[k + 1, 1].SetStyle(style2);

                                cells[k + 1, 2].PutValue(printer.Mac);

                                cells[k + 1, 2].SetStyle(style2);
                            }
                            else
                            {
                                cells[k + 1, 1].PutValue("[打印机不存在]");

                                cells[k + 1, 1].SetStyle(style2);

                                cells[k + 1, 2].PutValue("[打印机不存在]");

                                cells[k + 1, 2].SetStyle(style2);
                            }
                            //信息
                            cells[k + 1, 3].PutValue(PubVar.GetServerInfoName(m.serverId));

                            // Column 3 holds the name returned for the row's serverId, not a file
                            // name.
                            cells[k + 1, 3].SetStyle(style2);

                            // Column 4 shows allPages, while the rows were selected on backPages >
                            // 0.
                            cells[k + 1, 4].PutValue(m.allPages);

                            cells[k + 1, 4].SetStyle(style2);

                            // money is stored in hundredths and written as a "0.00" string, so 199
                            // becomes "1.99".
                            cells[k + 1, 5].PutValue((Convert.ToDouble(m.money) / 100).ToString("0.00"));

                            cells[k + 1, 5].SetStyle(style2);

                            // price goes through the same division by 100 and two-decimal format.
                            cells[k + 1, 6].PutValue((Convert.ToDouble(m.price) / 100).ToString("0.00"));

                            cells[k + 1, 6].SetStyle(style2);

                            cells.SetRowHeight(k + 1, 24);

                            k++;
                        }

                        var response = System.Web.HttpContext.Current.Response;

                        // Today's date plus a fixed title, URL-encoded as UTF-8, with ".xls" added
                        // after encoding.
                        book.Save(response,
                            HttpUtility.UrlEncode(string.Format("{0:yyyy-MM-dd}考研打印订单统计", DateTime.Now), System.Text.Encoding.UTF8) +
                            ".xls", ContentDisposition.Attachment, new XlsSaveOptions(SaveFormat.Excel97To2003));
                    }
                    else
                    {
                        // No matching rows: a GB2312 text attachment is sent and the request ends.
                        Response.Clear();

                        Response.Buffer = true;

                        Response.Charset = "GB2312";

                        Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");

                        Response.ContentEncoding = Encoding.GetEncoding("GB2312");

                        Response.ContentType = "text/plain";

                        Response.Write("无数据导出");

                        Response.End();
                    }
                }
                else
                {
                    // Sent when AdminActionLogin returns false; identical to the empty-result
                    // reply.
                    Response.Clear();

                    Response.Buffer = true;

                    Response.Charset = "GB2312";

                    Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");

                    Response.ContentEncoding = Encoding.GetEncoding("GB2312");

                    Response.ContentType = "text/plain";

                    Response.Write("无数据导出");

                    Response.End();
                }
            }
        }


        #region 打印机统计

        /// <summary>
        /// 打印机订单统计
        /// </summary>
        /// <returns></returns>
        public ActionResult PrintOrder()
        {
            using (var _context = new SPContext())
            {
                // Same login, admin and permission setup as the other list actions.
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance()
                        .Getpermissiontype()
                        .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                //初始化页大小
                var pagesize = 10;

                var pn = 1;

                try
                {
                    // Any value that is not a positive integer gives page 1.
                    pn = int.Parse(Request.QueryString["page"]);

                    if (pn <= 0)
                    {
                        pn = 1;
                    }
                }
                catch
                {
                    pn = 1;
                }

                //查询条件 
                var queryable = _context.z_printorderstatistics.OrderByDescending(m => m.Id);

                //查询条件
                ViewBag.sid = 0;

                // sid filters by ShopId only when it parses as an int and is above 0, so 0 or a
                // negative value means all shops. ViewBag.sid starts as the int 0 and becomes the
                // raw string only when the filter is applied.
                if (!string.IsNullOrEmpty(Request.Params["sid"]) && Request.Params["sid"].IsInt())
                {
                    var sid = int.Parse(Request.Params["sid"]);

                    if (sid > 0)
                    {
                        queryable = queryable.Where(m => m.ShopId == sid).OrderByDescending(m => m.Id);

                        ViewBag.sid = Request.Params["sid"];
                    }
                }

                //查询条件
                ViewBag.pid = 0;

                // pid works the same way on PrinterId. With both sid and pid given, rows must
                // match both.
                if (!string.IsNullOrEmpty(Request.Params["pid"]) && Request.Params["pid"].IsInt())
                {
                    var pid = int.Parse(Request.Params["pid"]);

                    if (pid > 0)
                    {
                        queryable = queryable.Where(m => m.PrinterId == pid).OrderByDescending(m => m.Id);

                        ViewBag.pid = Request.Params["pid"];
                    }
                }

                //查询条件
                ViewBag.stime = "";

                // The start time is an inclusive bound on AddTime, checked with Is<DateTime>()
                // before parsing.
                if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                {
                    var stime = DateTime.Parse(Request.Params["stime"]);

                    queryable = queryable.Where(m => m.AddTime >= stime).OrderByDescending(m => m.Id);

                    ViewBag.stime = Request.Params["stime"];
                }                

                //查询条件
                ViewBag.etime = "";

                if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                {
                    var etime = DateTime.Parse(Request.Params["etime"]);
                    // Midnight is widened to 23:59:59.9999999 of the same date; any other time is
                    // kept as given.
                    if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);

                    // The end bound is inclusive, and a bare date covers that whole day, as in the
                    // other lists.
                    queryable = queryable.Where(m => m.AddTime <= etime).OrderByDescending(m => m.Id);

                    // The view gets the end time as entered.
                    ViewBag.etime = Request.Params["etime"];
                }

                //总数
                var totalcount = queryable.Count();

                //分页数据
                var query = queryable.ToPagedList(pn, pagesize);

                var thisUrl = Request.RawUrl;

                if (Request.QueryString["page"] == null)
                {
                    if (thisUrl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        thisUrl += "&page=1";
                    }
                    else
                    {
                        thisUrl += "?page=1";
                    }
                }

                // Builds the pager from the filtered total, which may be zero; the list is then
                // empty.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pn, pagesize, totalcount, thisUrl);

                ViewBag.count = totalcount;
                // Unlike the other lists, this one has no export action; only this paged view
                // reads z_printorderstatistics.
                ViewBag.list = query.ToList();
                
                return View();
            }
        }   

        #endregion


    }
}
