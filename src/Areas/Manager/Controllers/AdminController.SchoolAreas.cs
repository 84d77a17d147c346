/*
 * Adds two admin features to the partial AdminController: school area records (stu_schoolarea),
 * with a paged and searchable list, a bulk delete, an add and an edit, and a batch job that backs
 * up and removes web_word rows within an Id range. Each action opens its own SPContext and
 * disposes it before returning. Pages call PubVar.AdminViewLogin, while JSON actions check
 * PubVar.AdminActionLogin and answer with a jsonback failure when it returns false. The batch job
 * copies each file to a backup folder, deletes the original and removes the row. After the
 * database save succeeds, it writes an Excel list of the processed rows and returns a link to it.
 */
using App.Utils;
using Microsoft.Win32;
using SharePint.Context;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using LiYinPrint;
using ICSharpCode.SharpZipLib.Zip;
using Aspose.Cells;
using System.Data;
using Aspose.Words;
using Aspose.Slides;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Senparc.Weixin.MP;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using Senparc.CO2NET.Extensions;
using System.IO;
using PagedList;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Drawing;

namespace SharePint.Areas.Manager.Controllers
{
    #region 学校片区管理
    public partial class AdminController
    {
        /// <summary>
        /// 学校片区
        /// </summary>
        /// <returns></returns>
        public ActionResult SchoolArea()
        {
            // Everything the view needs is put into ViewBag as lists built inside this block,
            // because the context is disposed when the block ends.
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
                int pagesize = 10;
                int page = 1;
                // A missing or non-numeric page value makes int.Parse throw, and the catch falls
                // back to 1; zero or negative values are also reset to 1, so "?page=abc" and
                // "?page=-3" both show the first page.
                try { page = int.Parse(Request.QueryString["page"]); if (page <= 0) page = 1; }
                catch { page = 1; }
                // Sort first and Id as a tie-breaker gives a fixed order, so rows with equal Sort
                // values keep their place from one page to the next.
                IQueryable<stu_schoolarea> model = db.stu_schoolarea.OrderBy(m => m.Sort).ThenBy(m => m.Id);
                ViewBag.keyword = "";
                // Request.Params reads the query string and the form, so the search works from
                // either; the keyword is echoed back so the search box keeps its text.
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string keyword = Request.Params["keyword"];
                    // A substring match on Name, so "a" finds every area whose name contains it.
                    model = model.Where(m => m.Name.Contains(keyword));
                    ViewBag.keyword = keyword;
                }
                // The total is counted after the keyword filter, so the pager counts only matching
                // rows.
                int count = model.Count();
                var plist = model.ToPagedList(page, pagesize);
                string url = Request.RawUrl;
                // The pager builds its links from the current URL, so a page parameter is added
                // when none is present: "/Manager/Admin/SchoolArea" becomes "...?page=1", and
                // "...?keyword=x" becomes "...&page=1".
                if (Request.QueryString["page"] == null)
                {
                    if (url.IndexOf("?", StringComparison.Ordinal) > 0)
                        url += "&page=1";
                    else
                        url += "?page=1";
                }
                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(page, pagesize, count, url);
                ViewBag.count = count;
                ViewBag.list = plist.ToList();
                // The whole press_user table, ordered by Id, is also handed to the view.
                ViewBag.plist = db.press_user.OrderBy(m => m.Id).ToList();
                return View();
            }
        }
        /// <summary>
        /// Deletes the areas whose Ids arrive as a comma-separated "ids" value, and reports success
        /// only when at least one row was actually removed.
        /// </summary>
        public JsonResult SchoolAreaDel()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                        return Json(new jsonback(false, "登录过期或没有该操作权限", null));
                    string ids = Request.Params["ids"];
                    // The parsed Ids drive the loop below; an empty result stops the request
                    // before any query runs.
                    int[] idlist = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (idlist.Length == 0)
                        return Json(new jsonback(false, "编号错误", null));
                    foreach (int cuid in idlist)
                    {
                        // Ids with no matching row are skipped without error; for "3,999" where
                        // only 3 exists, one row is removed.
                        stu_schoolarea model = db.stu_schoolarea.FirstOrDefault(c => c.Id == cuid);
                        if (model != null)
                            db.stu_schoolarea.Remove(model);
                    }
                    // All removals are committed together. SaveChanges returns the number of rows
                    // affected, so 0 means none of the Ids matched.
                    if (db.SaveChanges() <= 0)
                        return Json(new jsonback(false, "删除失败", null));
                    else
                        return Json(new jsonback(true, "删除成功", null));
                }
                catch (Exception ex)
                {
                    // Any exception is logged with the method name as a tag, and the client
                    // receives only a generic error message.
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【SchoolAreaDel()】" + ex);
                    return Json(new jsonback(false, "系统错误", null));
                }
            }
        }
        /// <summary>
        /// 学校片区添加
        /// </summary>
        /// <returns></returns>
        public ActionResult SchoolAreaAdd()
        {
            PubVar.AdminViewLogin(Request);
            return View();
        }
        /// <summary>
        /// Adds an area whose name must not already exist. AllName is filled with the same value as
        /// Name, and logo, image and sort are stored as given.
        /// </summary>
        [HttpPost]
        public JsonResult SchoolAreaAdd_Action(string name,string logo,string image,int sort)
        {
            if (!PubVar.AdminActionLogin(Request))
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));

            // The name must pass isString, or the request is rejected before the database is
            // opened.
            if (!ValidataCommand.CreateInstance().isString(name))
                return Json(new jsonback(false, "参数违法", null));

            using (SPContext db = new SPContext())
            {
                // Exact equality on Name: adding "East" when an "East" row exists returns the
                // "already exists" message.
                if(db.stu_schoolarea.Count(m=>m.Name==name)==0)
                {
                    db.stu_schoolarea.Add(new stu_schoolarea
                    {
                        Name=name,
                        AllName=name,
                        Logo=logo,
                        Image=image,
                        Sort=sort
                    });
                    if(db.SaveChanges()<=0)
                        return Json(new jsonback(false, "添加失败", null));
                    else
                    return Json(new jsonback(true, "添加成功", null));
                }
                else
                    return Json(new jsonback(false, "该记录已存在", null));

            }
        }
        /// <summary>
        /// 学校片区编辑
        /// </summary>
        /// <returns></returns>
        public ActionResult SchoolAreaEdit(int id)
        {
            // Loads the area to edit by Id. When no row matches, the browser is redirected to the
            // admin error page.
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                stu_schoolarea model = db.stu_schoolarea.FirstOrDefault(c => c.Id == id);
                if (model == null)
                    Response.Redirect("/Manager/Admin/Error");
                return View(model);
            }
        }
        /// <summary>
        /// Updates an area while keeping names unique. The record's own row is excluded from the
        /// check, so saving with an unchanged name still goes through.
        /// </summary>
        [HttpPost]
        public JsonResult SchoolAreaEdit_Action(int id, string name, string logo, string image, int sort)
        {
            if (!PubVar.AdminActionLogin(Request))
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));

            if (!ValidataCommand.CreateInstance().isString(name))
                return Json(new jsonback(false, "参数违法", null));

            using (SPContext db = new SPContext())
            {
                // Counts other rows with the new name: renaming Id 5 to a name held only by Id 5
                // gives 0 and proceeds, while a name held by Id 8 gives 1 and is refused.
                if (db.stu_schoolarea.Count(m => m.Name == name&&m.Id!=id) == 0)
                {
                    stu_schoolarea model= db.stu_schoolarea.FirstOrDefault(m=>m.Id==id);
                    if (model!=null)
                    {
                        model.Name = name;
                        model.AllName = name;
                        model.Logo = logo;
                        model.Image = image;
                        model.Sort = sort;
                        // If every submitted value equals the stored one, change tracking finds
                        // nothing to write, SaveChanges returns 0, and the client is told the
                        // record was not modified.
                        if (db.SaveChanges() <= 0)
                            return Json(new jsonback(false, "记录未修改", null));
                        else
                            return Json(new jsonback(true, "记录修改成功", null));
                    }
                    else
                        return Json(new jsonback(false, "该记录不存在", null));
                }
                else
                    return Json(new jsonback(false, "该记录已存在", null));

            }
        }
        #endregion
        

        #region 印文未发布文件
        /// <summary>
        /// 未发布文件
        /// </summary>
        /// <returns></returns>
        public ActionResult OldWordDeal()
        {
            // Shows the batch page with the same admin and permission data that the area list
            // uses.
            PubVar.AdminViewLogin(Request);
            admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
            permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
            ViewBag.adminmodel = adminmodel;
            ViewBag.permissionmodel = permissionmodel;
            ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);
            return View();
        }
        /// <summary>
        /// 处理
        /// </summary>
        /// <returns></returns>
        public JsonResult OldWord_Action(int s, int e)
        {
            try
            {
                // The login check sits in the outer try; everything after it is handled by the
                // inner try, whose catch logs under its own tag.
                if (!PubVar.AdminActionLogin(Request))
                    return Json(new jsonback(false, "登录过期或没有该操作权限", null));

                try
                {
                    using (SPContext db = new SPContext())
                    {
                        // Only rows whose feat_a and feat_b are both 0 are taken. If s is greater
                        // than e, nothing matches and the "no data" reply is sent.
                        var updlist = db.web_word.Where(m => m.Id >= s && m.Id <= e && m.feat_a == 0 && m.feat_b == 0);
                        if (updlist.Any())
                        {
                            // The Aspose.Cells license is applied before any workbook is created.
                            AsposeLicenseHelper.SetCellsLicense();
                            Workbook workbook = new Workbook();//工作簿
                            Worksheet sheet = workbook.Worksheets[0];//工作表
                            Cells cells = sheet.Cells;//单元格集合
                            // The bold, wrapped, centered style is for the header row. The style
                            // named styletitle, size 10, is used for the data rows.
                            Aspose.Cells.Style style0 = workbook.Styles[workbook.Styles.Add()];
                            style0.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center;
                            style0.Font.Name = "宋体";
                            style0.Font.Size = 11;
                            style0.Font.IsBold = true;//粗体
                            style0.IsTextWrapped = true;//自动换行
                            style0.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                            style0.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                            style0.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                            style0.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                            /////////正文//////////////
                            Aspose.Cells.Style styletitle = workbook.Styles[workbook.Styles.Add()];
                            styletitle.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center;
                            styletitle.Font.Name = "宋体";
                            styletitle.Font.Size = 10;
                            styletitle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                            styletitle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                            styletitle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                            styletitle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                            //标题设置
                            string[] ssp = "ID,印文名称,文件地址".Split(',');
                            // Writes the three header cells (Id, name, file path) in row 0, with
                            // column widths of 25, 75 and 150.
                            for (int i = 0; i < 3; i++)
                            {
                                //单元格赋值  
                                cells[0, i].PutValue(ssp[i]);
                                cells[0, i].SetStyle(style0);
                                cells.SetRowHeight(0, 25);
                                if (i == 0)
                                    cells.SetColumnWidth(i, 25);
                                else if (i == 1)
                                    cells.SetColumnWidth(i, 75);
                                else if (i == 2)
                                    cells.SetColumnWidth(i, 150);
                                else
                                    cells.SetColumnWidth(i, 25);
                            }
                            // j counts the data rows; each is written at row 1 + j, because row 0
                            // holds the header.
                            int j = 0;
                            foreach (web_word model in updlist)
                            {
                                cells[1 + j, 0].PutValue(model.Id);
                                cells[1 + j, 0].SetStyle(styletitle);
                                cells[1 + j, 1].PutValue(model.Name);
                                cells[1 + j, 1].SetStyle(styletitle);
                                cells[1 + j, 2].PutValue(model.FileUrl);
                                cells[1 + j, 2].SetStyle(styletitle);
                                cells.SetRowHeight(1 + j, 24.0);
                                j++;
                                //备份文件
                                string dir = Server.MapPath(model.FileUrl);
                                string backdir = Server.MapPath("~/Upload/Back/Words/");
                                // The backup happens only when the file exists, but the row is
                                // removed either way, so a row whose file is missing is still
                                // listed and deleted.
                                if (System.IO.File.Exists(dir))
                                {
                                    if (!System.IO.Directory.Exists(backdir))
                                        System.IO.Directory.CreateDirectory(backdir);
                                    // The backup name is the row Id followed by the file name, and
                                    // overwrite is on, so files sharing a name in different folders
                                    // each keep their own copy in the backup folder.
                                    System.IO.File.Copy(dir, backdir + model.Id + "_" + System.IO.Path.GetFileName(dir), true);
                                    // The original file is deleted only after the copy returns. If
                                    // either call throws, control jumps to the catch before
                                    // SaveChanges, so no row removal is committed, while files
                                    // already moved for earlier rows stay in the backup folder.
                                    System.IO.File.Delete(dir);
                                }
                                    // Remove only marks the row for deletion; nothing leaves the
                                    // table until SaveChanges below.
                                    db.web_word.Remove(model);
                            }
                            //返回
                            if (db.SaveChanges() > 0)
                            {
                                // The list is named after the range and the run day, for example
                                // "back-[100~200][yyyy-MM-dd].xls" for s=100 and e=200.
                                string url = string.Format("/Upload/Back/Down/back-[{0}~{1}][{2:yyyy-MM-dd}].xls", s, e, DateTime.Now);
                                // The workbook is written only after the database commit, so a
                                // list exists only for a run whose removals were saved.
                                System.IO.Directory.CreateDirectory(Server.MapPath("/Upload/Back/Down/"));
                                // FileMode.Create replaces an existing file, so running the same
                                // range twice on the same day overwrites the earlier list.
                                using (System.IO.FileStream fs = new System.IO.FileStream(Server.MapPath(url), System.IO.FileMode.Create))
                                {
                                    workbook.Save(fs, new XlsSaveOptions(Aspose.Cells.SaveFormat.Xls));
                                    fs.Close();
                                }
                                // The message carries an HTML link to the saved list, for the page
                                // to show as a download.
                                return Json(new jsonback(true, string.Format("备份成功。<br/>下载备份EXCEL：<a href=\"{0}\" target=\"_blank\" class=\"c-red\">备份结果下载</a>", url), null));
                            }
                            else
                                return Json(new jsonback(false, "数据保存错误，请重试！", null));
                        }
                        else
                            return Json(new jsonback(false, "暂无数据处理", null));
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the database, the file operations or the workbook are logged
                    // under this tag.
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "【印文备份并删除】" + ex);
                    return Json(new jsonback(false, "服务出错", null));
                }
            }
            catch (Exception ex)
            {
                // Reached only by an exception thrown outside the inner try, such as from the
                // login check.
                FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "OldWord_Action()-" + ex);
                return Json(new jsonback(false, "系统错误", null));
            }
        }
        #endregion

    }
}
