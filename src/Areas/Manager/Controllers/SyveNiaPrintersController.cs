/*
 * Runs the back-office pages and JSON actions for managing printers, their print logs and their
 * per-printer print price rules. Page actions check the admin session, load admin and permission
 * data into ViewBag, and build a newest-first or grouped list that is filtered, counted and paged
 * 20 rows at a time. JSON actions check login with PubVar.AdminActionLogin, validate the posted
 * values, change rows through a short-lived SPContext and answer with a jsonback result. The
 * import action saves an uploaded .xls into a per-day folder and reads its first sheet, updating
 * printers whose Ayid already exists and inserting the rest. No state is kept between requests;
 * each action opens and disposes its own context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Spatial;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using System.Web.WebPages;
using EntityFramework.Extensions;
using PagedList;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using Aspose.Cells;
using System.Collections;
using System.IO;

namespace SharePint.Areas.Manager.Controllers
{
    //易印终端设备统计表
    public class SyveNiaPrintersController : Controller
    {
        #region 易印机器管理
        /// <summary>
        /// 易印机器管理
        /// </summary>
        /// <returns></returns>
        public ActionResult PrinterList()
        {
            // The context is disposed when the action returns, so every query built below is run
            // (Count, ToPagedList, ToList) inside this block and the view gets in-memory lists,
            // not open queries.
            using (var db = new SPContext())
            {
                // The session check runs first, before any admin or permission data is looked up
                // for the view.
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                // The permission record is derived from the admin record, so ValidataAdmin must
                // run before ValidataRoot.
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // The permission type is picked from the cached type list by matching pt_id to the
                // permission's p_ptid; FirstOrDefault leaves it null when no type matches.
                ViewBag.permissiontypemodel = WebCache.CreateInstance()
                    .Getpermissiontype()
                    .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                // Page number handling: a missing or non-numeric page value makes int.Parse throw
                // and the catch falls back to 1; zero or negative values are clamped to 1. For
                // example "?page=abc" gives 1, "?page=-3" gives 1 and "?page=4" gives 4.
                var pageSize = 20;
                var page = 1;
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }

                // Newest printers come first; the ordering is needed because Entity Framework only
                // allows the Skip used by paging on a sorted query.
                var list = db.x_syvenia_printers.OrderByDescending(m => m.Id);
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    // The filter matches a substring of either the name or the MAC address; the
                    // cast only restores the variable type, and the descending Id order set above
                    // stays in the query.
                    list = (IOrderedQueryable<x_syvenia_printers>)list.Where(m => (m.Name.Contains(keyword) || m.Mac.Contains(keyword)));
                    // The keyword is echoed back through ViewBag; it stays an empty string when no
                    // filter was sent.
                    ViewBag.keyword = keyword;
                }
                // The total is counted over the filtered rows so the page navigation reflects the
                // search, not the whole table.
                var count = list.Count();
                // Only one page is fetched: page 3 with 20 per page skips 40 rows and takes up to
                // 20.
                var returnlist = list.ToPagedList(page, pageSize);
                var url = Request.RawUrl;
                // The URL given to pageNav must always carry a page parameter, so one is appended
                // when absent: "/Manager/X?keyword=a" becomes "/Manager/X?keyword=a&page=1" and a
                // bare path gets "?page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0) url += "&page=1";
                    else url += "?page=1";
                }
                // pageNav builds the paging HTML from the current page, the page size, the
                // filtered total and the URL above.
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, count, url);
                ViewBag.count = count;
                // ToList copies the page into memory while the context is still open.
                ViewBag.list = returnlist.ToList();
                return View();
            }
        }
        /// <summary>
        /// 删除打印机（可多选）
        /// </summary>
        /// <returns></returns>
        public JsonResult SyveNiaPrintersDel()
        {
            // Deletes every printer whose Id appears in the comma-separated "ids" value; it is not
            // limited to POST.
            using (var db = new SPContext())
            {
                try
                {
                    // A failed login check returns before the ids are read, so nothing is touched.
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    #region 选择栏目才能删除
                    var ids = Request.Params["ids"];
                    // The id text such as "3,7,9" is converted by StrsToInts; an empty result
                    // stops here with an error reply and no database work.
                    var idlistT = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (idlistT.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误", null));
                    }
                    var cuids = idlistT;
                    // Each id is loaded with its own query and marked for removal; ids with no
                    // matching row are skipped without error.
                    foreach (var cuid in cuids)
                    {
                        var cummodel = db.x_syvenia_printers.FirstOrDefault(c => c.Id == cuid);
                        if (cummodel != null)
                        {
                            db.x_syvenia_printers.Remove(cummodel);
                        }
                    }
                    #endregion

                    // All removals are committed by one SaveChanges, which Entity Framework runs
                    // in a single transaction; it returns the number of affected rows, so a
                    // request whose ids all miss (for example "5,6" when neither exists) gets the
                    // failure reply.
                    if (db.SaveChanges() > 0)
                    {
                        return Json(new jsonback(true, "删除成功", null));
                    }
                
                    return Json(new jsonback(false, "删除失败", null));
                }
                catch (Exception)
                {
               
                    // Any exception, including one from SaveChanges, becomes the same generic
                    // error reply and is not logged here.
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
        /// <summary>
        /// 导入易印打印机信息
        /// </summary>
        /// <returns></returns>
        public ActionResult PrinterImport()
        {
            // Only renders the upload page, with the same admin and permission ViewBag data as the
            // printer list; the file itself is posted to PrinterImport_Action.
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance()
                    .Getpermissiontype()
                    .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                return View();
            }
        }
        /// <summary>
        /// 导入打印机信息
        /// </summary>
        /// <returns></returns>
        public JsonResult PrinterImport_Action()
        {
            // The outer handler covers the login check, which sits outside the inner try; both
            // handlers log the exception and reply with different messages.
            try
            {
                if (!PubVar.AdminActionLogin(Request))
                {
                    return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                }
                try
                {
                    // The upload is read from the multipart form field named "fileExcel"; a
                    // missing field or empty file name gets the "select a file" reply.
                    HttpPostedFileBase postdata = Request.Files["fileExcel"];
                    if (postdata != null && postdata.FileName != "")
                    {
                        Hashtable info = new Hashtable {{"file", ConfigHelper.GetConfigString("AllowFiles")}};
                        // The upload root comes from the UploadPath setting plus "files/"; this
                        // folder must already exist, because only the per-day subfolder below is
                        // created on demand.
                        string serverpath = Server.MapPath(ConfigHelper.GetConfigString("UploadPath") + "files/");
                        if (Directory.Exists(serverpath))
                        {
                            string fileName = postdata.FileName;
                            string fileExtension = Path.GetExtension(fileName);
                            // Path.GetExtension returns null only for a null name; a name without
                            // an extension gives an empty string, which the .xls check below
                            // rejects.
                            if (fileExtension == null)
                            {
                                return Json(new jsonback(false, "文件错误", null));
                            }
                            string fileType = fileExtension.ToLower();
                            if (postdata.InputStream != null)
                            {
                                // The extension was lowercased, so "Book.XLS" is accepted while
                                // "book.xlsx" or "book.csv" get the format error.
                                if (!string.IsNullOrEmpty(fileType) && fileType == ".xls")
                                {
                                    // Uploads are grouped in one yyyyMMdd folder per day, created
                                    // the first time a file arrives that day.
                                    string filedir = System.DateTime.Now.ToString("yyyyMMdd");
                                    serverpath = serverpath + filedir + "/";
                                    if (!Directory.Exists(serverpath))
                                    {
                                        Directory.CreateDirectory(serverpath);
                                    }
                                    // The stored file name comes from the server clock down to
                                    // ten-thousandths of a second plus the extension; the client's
                                    // file name is never used on disk.
                                    string newFileName = DateTime.Now.ToString("yyyyMMddHHmmss_ffff") + fileType;
                                    string fileFullPath = serverpath + newFileName;
                                    string relativepath = ConfigHelper.GetConfigString("UploadPath") + "files/" +
                                                          filedir + "/" + newFileName;
                                    postdata.SaveAs(fileFullPath);

                                    // Mapping the relative path again resolves to the same
                                    // physical file just written by SaveAs.
                                    string froot = Server.MapPath(relativepath);

                                    NPOI.SS.UserModel.IWorkbook workbook = null;
                                    var fs = new FileStream(froot, FileMode.Open, FileAccess.Read);
                                    // The NPOI workbook class is chosen from the client's file
                                    // name; IndexOf must be greater than zero, so a name that is
                                    // only ".xls" leaves workbook null and the request ends with
                                    // the "no sheet" reply.
                                    if (fileName.IndexOf(".xlsx", System.StringComparison.OrdinalIgnoreCase) > 0)
                                    {
                                        // 2007版本  
                                        workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(fs);
                                    }
                                    else if (fileName.IndexOf(".xls", System.StringComparison.OrdinalIgnoreCase) > 0)
                                    {
                                        // 2003版本  
                                        workbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                                    }
                                    // A null workbook skips the whole import and falls through to
                                    // the "no sheet" reply below.
                                    if (workbook != null)
                                    {
                                        // Only the first worksheet is read; any other sheets in
                                        // the file are ignored.
                                        NPOI.SS.UserModel.ISheet sheet = workbook.GetSheetAt(0);  //读取第一个sheet


                                        using (var db = new SPContext())
                                        {
                                            // num counts inserted printers and unum counts updated
                                            // ones; both are only used in the final message.
                                            var num = 0;
                                            var unum = 0;
                                            // Rows are zero-based and LastRowNum is the index of
                                            // the last row, so "<=" includes it; data starts at
                                            // the third row. A sheet with rows 0 to 9 imports rows
                                            // 2 to 9, eight rows.
                                            for (int i = 2; i <= sheet.LastRowNum; i++) //LastRowNum 是当前表的总行数-1（注意）
                                            {
                                                // GetRow returns null for rows that were never
                                                // written, and those are skipped.
                                                NPOI.SS.UserModel.IRow row = sheet.GetRow(i);  //读取当前行数据 
                                                if (row != null)
                                                {
                                                    // Column A holds the Ayid used as the matching key;
                                                    // a blank cell or non-integer text throws here, the
                                                    // inner handler logs and replies with an error, and
                                                    // since SaveChanges comes only after the loop none
                                                    // of the file's rows are stored.
                                                    var aypid= int.Parse(row.GetCell(0).ToString());
                                                    // FirstOrDefault queries the database, not the
                                                    // additions pending in this context, so two rows in
                                                    // one file with the same Ayid that is not yet stored
                                                    // both become inserts.
                                                    var listm = db.x_syvenia_printers.FirstOrDefault(m => m.Ayid == aypid);
                               
                                                    if (listm != null)
                                                    {
                                                         // Columns B to V (indexes 1 to 21) map in fixed
                                                         // order onto the printer fields; text columns are
                                                         // copied with ToString and numeric ones go through
                                                         // int.Parse, so any column holding non-integer text
                                                         // aborts the whole import as described above.
                                                         listm.Mac = row.GetCell(1).ToString();
                                           listm.Logo = row.GetCell(2).ToString();
                                           listm.Name = row.GetCell(3).ToString();
                                           // CreatTime is a string column, so the cell text is
                                           // kept as written in the sheet, not converted to a
                                           // date.
                                           listm.CreatTime = row.GetCell(4).ToString();
                                           listm.Price = int.Parse(row.GetCell(5).ToString());
                                           listm.Address = row.GetCell(6).ToString();
                                           listm.PublicUse = int.Parse(row.GetCell(7).ToString());
                                           listm.Point = row.GetCell(8).ToString();
                                           listm.Tel = row.GetCell(9).ToString();
                                           listm.Level = int.Parse(row.GetCell(10).ToString());
                                           listm.Notes = row.GetCell(11).ToString();
                                           listm.Enabled = int.Parse(row.GetCell(12).ToString());
                                           listm.WireOpenid = row.GetCell(13).ToString();
                                           listm.Percentage = int.Parse(row.GetCell(14).ToString());
                                           listm.WiredealerOpenid = row.GetCell(15).ToString();
                                           listm.DealerPercentage = int.Parse(row.GetCell(16).ToString());
                                           listm.PrinterServer = row.GetCell(17).ToString();
                                           listm.PrinterPortNumber = int.Parse(row.GetCell(18).ToString());
                                           listm.Connection =row.GetCell(19).ToString();
                                           listm.Modelid = int.Parse(row.GetCell(20).ToString());
                                           listm.SyncCups = int.Parse(row.GetCell(21).ToString());
                                           // UpdateTime is set to the server time on every matched
                                           // row, so each update changes at least this column.
                                           listm.UpdateTime = DateTime.Now;
                                           unum++;
                                                    }
                                                    else
                                                    {
                                                        // New printers get the same column mapping as
                                                        // updates, with Ayid parsed again from column A.
                                                        db.x_syvenia_printers.Add(new x_syvenia_printers()
                                                        {
                                                            Ayid = int.Parse(row.GetCell(0).ToString()),
                                                            Mac = row.GetCell(1).ToString(),
                                                            Logo = row.GetCell(2).ToString(),
                                                            Name = row.GetCell(3).ToString(),
                                                            CreatTime = row.GetCell(4).ToString(),
                                                            Price = int.Parse(row.GetCell(5).ToString()),
                                                            Address = row.GetCell(6).ToString(),
                                                            PublicUse = int.Parse(row.GetCell(7).ToString()),
                                                            Point = row.GetCell(8).ToString(),
                                                            Tel = row.GetCell(9).ToString(),
                                                            Level = int.Parse(row.GetCell(10).ToString()),
                                                            Notes = row.GetCell(11).ToString(),
                                                            Enabled = int.Parse(row.GetCell(12).ToString()),
                                                            WireOpenid = row.GetCell(13).ToString(),
                                                            Percentage = int.Parse(row.GetCell(14).ToString()),
                                                            WiredealerOpenid = row.GetCell(15).ToString(),
                                                            DealerPercentage = int.Parse(row.GetCell(16).ToString()),
                                                            PrinterServer = row.GetCell(17).ToString(),
                                                            PrinterPortNumber = int.Parse(row.GetCell(18).ToString()),
                                                            Connection = row.GetCell(19).ToString(),
                                                            Modelid = int.Parse(row.GetCell(20).ToString()),
                                                            SyncCups = int.Parse(row.GetCell(21).ToString()),
                                                            UpdateTime = DateTime.Now
                                                        });
                                                        // Inserts and updates are counted separately so the
                                                        // reply can report both numbers.
                                                        num++;
                                                    }
                                                }
                                            }
                                             // The file stream is closed before the changes are
                                             // saved; the workbook has already been read into
                                             // memory.
                                             fs.Close();
                                            // One SaveChanges commits all inserts and updates
                                            // together; because every processed row changes
                                            // UpdateTime, it returns zero only when no row was
                                            // processed. A file with 3 new and 2 known Ayids
                                            // replies with the counts 3 and 2.
                                            return Json(db.SaveChanges() > 0 ? new jsonback(true, "成功导入打印机信息"+num+"条，更新"+unum+"条", null) : new jsonback(false, "无数据导入", null));
                                        }
                                    }
                                    // Reached when no workbook could be created from the saved
                                    // file.
                                    return Json(new jsonback(false, "文件不存在Sheet记录", null));
                                }
                                return Json(new jsonback(false, "上传格式只能为：xls", null));
                            }
                            return Json(new jsonback(false, "文件错误", null));
                        }
                        return Json(new jsonback(false, "上传目录不存在", null));
                    }
                    return Json(new jsonback(false, "请选择文件", null));
                }
                catch (Exception ex)
                {
                    // Errors inside the import body are written to the log with the full exception
                    // text before a generic failure reply.
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误,
                        "【基站信息导入】" + ex);
                    return Json(new jsonback(false, "服务出错", null));
                }
            }
            catch (Exception ex)
            {
                FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误,
                    "base_import()-" + ex);
                return Json(new jsonback(false, "系统错误", null));
            }
        }
        #endregion

        #region 添加到易印按钮
        /// <summary>
        /// 添加数据GET
        /// </summary>
        /// <returns></returns>
        public ActionResult SyveNiaPrintersAdd()
        {
            // Renders only the empty form; the data is posted to SyveNiaPrintersAdd_Action.
            PubVar.AdminViewLogin(Request);
            return View();
        }
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult SyveNiaPrintersAdd_Action(int ayid, string mac, string name, int price, string address, string point, string tell, int isused, int isenabled, int isblack)
        {
            // Request validation is turned off for this POST, so markup-like text in the fields
            // reaches the action; the int parameters are not nullable, so MVC rejects a request
            // that omits any of them before this body runs.
            using (var db = new SPContext())
            {
                try
                {
                    #region 验证登录
                    // The login check comes before any validation, so an expired session never
                    // reaches the database.
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    #endregion
                    #region 参数验证
                    //基本数据验证
                    if (!ValidataCommand.CreateInstance().isString(new[] {mac,name,address,point}))
                    {
                        return Json(new jsonback(false, "参数违法", null));
                    }
                    // Only the presence of a comma is checked: "113.26,23.13" passes, while
                    // "113.26 23.13" is rejected; the two parts are not checked to be numbers.
                    if (!point.Contains(','))
                    {
                        return Json(new jsonback(false, "经纬度坐标错误，请用英文逗号隔开！", null));
                    }
                    #endregion
                    #region 数据库中创建记录
                    // Fields not on the form get fixed values: Level 1, Percentage 100,
                    // DealerPercentage 5, port and model 0, empty openid fields, and the literal
                    // text "NULL" for Logo and Connection rather than a database null. CreatTime
                    // is stored as an invariant-culture string in "MM/dd/yyyy HH:mm:ss" form. No
                    // lookup is made for an existing Ayid here, whereas the import uses Ayid to
                    // decide between update and insert.
                    db.x_syvenia_printers.Add(new x_syvenia_printers()
                    {
                        Ayid=ayid,
                        Mac = mac,
                        Logo = "NULL",
                        Name = name,
                        CreatTime = DateTime.Now.ToString(CultureInfo.InvariantCulture),
                        Price = price,
                        Address = address,
                        PublicUse = isused,
                        Point = point,
                        Tel = tell,
                        Level = 1,
                        Notes = "",
                        Enabled = isenabled,
                        WireOpenid = "",
                        Percentage = 100,
                        WiredealerOpenid = "",
                        DealerPercentage = 5, 
                        PrinterServer = "",
                        PrinterPortNumber = 0,
                        Connection = "NULL",
                        Modelid = 0,
                        SyncCups = 0,
                        UpdateTime=DateTime.Now,
                        OnlyBlackPrint = isblack
                    });

                    // SaveChanges reports the inserted row count; zero means nothing was stored
                    // and the failure reply is sent.
                    if (db.SaveChanges() <= 0) return Json(new jsonback(false, "添加失败", null));
                    #endregion
                    return Json(new jsonback(true, "添加成功", null));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
        #endregion

        #region 修改易印按钮
        /// <summary>
        /// 修改程序数据GET
        /// </summary>
        /// <returns></returns>
        public ActionResult SyveNiaPrintersEdit(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                // The printer is looked up by its primary key Id, not by Ayid.
                var model = db.x_syvenia_printers.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    Response.Redirect(@"/Manager/Admin/Error");
                }
                return View(model);
            }
        } 
        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult SyveNiaPrintersEdit_Action(int id, int ayid, string mac, string name, int price, string address, string point, string tell, int isused, int isenabled, int isblack)
        {
            // Applies the same login and field checks as the add action, then overwrites only the
            // form-editable columns; imported columns such as the server, percentages and model
            // stay as they were.
            using (var db = new SPContext())
            {
                try
                {
                    #region 验证登录
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    #endregion
                    #region 参数验证
                    //基本数据验证
                    if (!ValidataCommand.CreateInstance().isString(new[] { mac, name, address, point }))
                    {
                        return Json(new jsonback(false, "参数违法", null));
                    }
                    if (!point.Contains(','))
                    {
                        return Json(new jsonback(false, "经纬度坐标错误，请用英文逗号隔开！", null));
                    }
                    #endregion
                    // The row is loaded by primary key; a missing Id gets the "record does not
                    // exist" reply.
                    var tmodel = db.x_syvenia_printers.FirstOrDefault(m => m.Id == id);
                    if (tmodel != null)
                    {
                        tmodel.Mac = mac;
                        tmodel.Name = name;
                        tmodel.Price = price;
                        tmodel.Address = address;
                        tmodel.Point = point;
                        tmodel.Tel = tell;
                        tmodel.PublicUse = isused;
                        tmodel.Enabled = isenabled;
                        tmodel.OnlyBlackPrint = isblack;
                        tmodel.UpdateTime = DateTime.Now;
                        // UpdateTime always changes, so SaveChanges returns a nonzero count
                        // whenever the record was found and saved.
                        return Json(db.SaveChanges() <= 0 ? new jsonback(false, "修改失败", null) : new jsonback(true, "修改成功", null));
                    }
                    return Json(new jsonback(false, "记录不存在", null));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
        #endregion

        #region 打印日志表管理
        /// <summary>
        /// 打印日志表管理
        /// </summary>
        /// <returns></returns>
        public ActionResult PrinterLogList()
        {
            // Same paging and URL handling as the printer list, over the print log table, newest
            // first.
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance()
                    .Getpermissiontype()
                    .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                var pageSize = 20;
                var page = 1;
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }

                var list = db.web_printlog.OrderByDescending(m => m.Id);
                ViewBag.keyword = "";
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var keyword = Request.Params["keyword"];
                    // The keyword matches any part of the order number only.
                    list = (IOrderedQueryable<web_printlog>)list.Where(m => (m.OrderNo.Contains(keyword)));
                    ViewBag.keyword = keyword;
                }
                var count = list.Count();
                var returnlist = list.ToPagedList(page, pageSize);
                var url = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0) url += "&page=1";
                    else url += "?page=1";
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, count, url);
                ViewBag.count = count;
                ViewBag.list = returnlist.ToList();
                return View();
            }
        }
        #endregion

        #region 打印价格管理

        /// <summary>
        /// 打印价格管理
        /// </summary>
        /// <returns></returns>
        public ActionResult PrintPriceList()
        {
            // pageSize is the number of rows per list page; it has nothing to do with the
            // "pagesize" filter below, which compares against the PageSize column.
            var pageSize = 20;
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance()
                    .Getpermissiontype()
                    .FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                var page = 1;
                try
                {
                    page = int.Parse(Request.QueryString["page"]);
                    if (page <= 0) page = 1;
                }
                catch
                {
                    page = 1;
                }
                // Price rows are grouped by printer and then ordered by Id, so all rules of one
                // printer sit together.
                var list = db.x_printprice.OrderBy(m => m.PrintId).ThenBy(m => m.Id);
                // 1000 is the "no filter" value for every filter here: it is the ViewBag default,
                // and a request value of 1000 skips that filter.
                ViewBag.printid = 1000;
                // Is<int>() confirms the text converts to an integer before int.Parse runs, so
                // "?printid=abc" is ignored instead of throwing.
                if (!string.IsNullOrEmpty(Request.Params["printid"]) && Request.Params["printid"].Is<int>() &&
                    int.Parse(Request.Params["printid"]) != 1000)
                {
                    var printid = int.Parse(Request.Params["printid"]);
                    list = (IOrderedQueryable<x_printprice>)list.Where(m => m.PrintId == printid);
                    ViewBag.printid = printid;
                }
                ViewBag.pagesize = 1000;
                // The remaining filters compare the request text exactly against string columns;
                // each one narrows the query further, so they combine with AND.
                if (!string.IsNullOrEmpty(Request.Params["pagesize"]) && Request.Params["pagesize"] != "1000")
                {
                    var pagesize = Request.Params["pagesize"];
                    list = (IOrderedQueryable<x_printprice>)list.Where(m => m.PageSize == pagesize);
                    ViewBag.pagesize = pagesize;
                }
                ViewBag.printcolor = 1000;
                if (!string.IsNullOrEmpty(Request.Params["printcolor"]) && Request.Params["printcolor"] != "1000")
                {
                    var printcolor = Request.Params["printcolor"];
                    list = (IOrderedQueryable<x_printprice>)list.Where(m => m.PrintColor == printcolor);
                    ViewBag.printcolor = printcolor;
                }
                ViewBag.duplex = 1000;
                if (!string.IsNullOrEmpty(Request.Params["duplex"]) && Request.Params["duplex"] != "1000")
                {
                    var duplex = Request.Params["duplex"];
                    list = (IOrderedQueryable<x_printprice>)list.Where(m => m.Duplex == duplex);
                    ViewBag.duplex = duplex;
                }
                var count = list.Count();
                var returnlist = list.ToPagedList(page, pageSize);
                var url = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0) url += "&page=1";
                    else url += "?page=1";
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pageSize, count, url);
                ViewBag.count = count;
                ViewBag.list = returnlist.ToList();
                // The full printer list is loaded for the view alongside the page of price rows.
                ViewBag.printers = db.x_syvenia_printers.OrderBy(m => m.Id).ToList();
                return View();
            }
        }

        /// <summary>
        /// 删除打印价格（可多选）
        /// </summary>
        /// <returns></returns>
        public JsonResult PrinterPriceDel()
        {
            // Same delete flow as the printer delete, on price rows: parse the ids, remove the
            // rows found, and judge success by the SaveChanges count.
            using (var db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    #region 选择栏目才能删除
                    var ids = Request.Params["ids"];
                    var idlistT = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (idlistT.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误", null));
                    }
                    var cuids = idlistT;
                    foreach (var cuid in cuids)
                    {
                        var cummodel = db.x_printprice.FirstOrDefault(c => c.Id == cuid);
                        if (cummodel != null)
                        {
                            db.x_printprice.Remove(cummodel);
                        }
                    }
                    #endregion

                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "删除失败", null) : new jsonback(true, "删除成功", null));
                }
                catch (Exception)
                {

                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }

        /// <summary>
        /// 打印价格添加
        /// </summary>
        /// <returns></returns>
        public ActionResult PrintPriceAdd()
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                // The printer list is loaded so the form can offer the printers a price rule can
                // belong to.
                ViewBag.printers = db.x_syvenia_printers.OrderBy(m => m.Id).ToList();
                return View();
            }

        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult PrintPriceAdd_Action(int printid, string pagesize, string printcolor, string duplex, int price,int flag ,int pagea, int pricea, int pageb, int priceb, int pagec,int pricec)
        {
            // Adds one price rule with a base price and three page/price pairs (A, B, C); the tier
            // values are stored as given, with no checks on their order or range.
            using (var db = new SPContext())
            {
                try
                {
                    #region 验证登录
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    #endregion
                    #region 参数验证
                    //基本数据验证
                    if (!ValidataCommand.CreateInstance().isString(new[] { pagesize,printcolor,duplex }))
                    {
                        return Json(new jsonback(false, "参数违法", null));
                    }

                    // One price rule per combination of printer, page size, color and duplex; a
                    // second rule for the same combination is refused before any insert.
                    if (db.x_printprice.Count(m => m.PrintId == printid && m.PageSize == pagesize && m.PrintColor == printcolor && m.Duplex == duplex) > 0)
                    {
                        return Json(new jsonback(false, "当前打印机的打印价格已设置", null));
                    }

                    #endregion
                    #region 数据库中创建记录
                    // PrintShopId is always stored as 0 for rules created here.
                    db.x_printprice.Add(new x_printprice()
                    {
                        PrintShopId=0,
                        PrintId=printid,
                        PageSize=pagesize,
                        PrintColor=printcolor,
                        Duplex=duplex,
                        Price=price,
                        PagesA=pagea,
                        PriceA=pricea,
                        PagesB=pageb,
                        PriceB=priceb,
                        PagesC=pagec,
                        PriceC=pricec,
                        Flag=flag
                    });

                    // Zero affected rows means the insert did not happen and the failure reply is
                    // sent.
                    return Json(db.SaveChanges() <= 0 ? new jsonback(false, "添加失败", null) : new jsonback(true, "添加成功", null));
                    #endregion
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }


        /// <summary>
        /// 打印价格修改
        /// </summary>
        /// <returns></returns>
        public ActionResult PrintPriceEdit(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                // The price rule is loaded by primary key; the printer list is then loaded for the
                // form as in the add page.
                var model = db.x_printprice.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    Response.Redirect(@"/PrintShop/Admin/Error");
                }
                ViewBag.printers = db.x_syvenia_printers.OrderBy(m => m.Id).ToList();
                return View(model);
            }

        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult PrintPriceEdit_Action(int id, int printid, string pagesize, string printcolor, string duplex, int price, int flag, int pagea, int pricea, int pageb, int priceb, int pagec, int pricec)
        {
            using (var db = new SPContext())
            {
                try
                {
                    #region 验证登录
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    }
                    #endregion
                    #region 参数验证
                    //基本数据验证
                    if (!ValidataCommand.CreateInstance().isString(new[] { pagesize, printcolor, duplex }))
                    {
                        return Json(new jsonback(false, "参数违法", null));
                    }
                    // The same uniqueness rule as on add, but the row being edited is excluded;
                    // otherwise saving rule 7 with its own unchanged combination would match
                    // itself and be refused.
                    if (db.x_printprice.Count(m => m.PrintId == printid && m.PageSize == pagesize && m.PrintColor == printcolor && m.Duplex == duplex && m.Id != id) > 0)
                    {
                        return Json(new jsonback(false, "当前打印机的打印价格已设置", null));
                    }
                    #endregion
                    // A missing Id gets the "record does not exist" reply after the duplicate
                    // check has run.
                    var tmodel = db.x_printprice.FirstOrDefault(m => m.Id == id);
                    if (tmodel != null)
                    {
                        tmodel.PrintId = printid;
                        tmodel.PageSize = pagesize;
                        tmodel.PrintColor = printcolor;
                        tmodel.Duplex = duplex;
                        tmodel.Price = price;
                        tmodel.PagesA = pagea;
                        tmodel.PriceA = pricea;
                        tmodel.PagesB = pageb;
                        tmodel.PriceB = priceb;
                        tmodel.PagesC = pagec;
                        tmodel.PriceC = pricec;
                        tmodel.Flag = flag;
                        // No field here changes on every save, so submitting identical values
                        // leaves Entity Framework with nothing to update; SaveChanges returns 0
                        // and the "record unchanged" reply is sent instead of success.
                        return Json(db.SaveChanges() <= 0 ? new jsonback(false, "记录未变更", null) : new jsonback(true, "修改成功", null));
                    }
                    return Json(new jsonback(false, "记录不存在", null));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }

        /// <summary>
        /// 打印价格详情
        /// </summary>
        /// <returns></returns>
        public ActionResult PrintPrice(int id)
        {
            using (var db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                // Lists every price rule of one printer, where id is the printer's Id matched
                // against PrintId, ordered by Id.
                ViewBag.list = db.x_printprice.Where(m => m.PrintId == id).OrderBy(m => m.PrintId).ThenBy(m => m.Id).ToList();
                return View();
            }

        }


        /// <summary>
        /// 打印小票二维码
        /// </summary>
        /// <returns></returns>
        public ActionResult PrintQCord(string id)
        {
            // No database access here: the id is passed straight to the view as the printer MAC
            // for the receipt QR code page.
            PubVar.AdminViewLogin(Request);
            ViewBag.mac = id;
            return View();
        }
        #endregion


    }
}
