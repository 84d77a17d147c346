/*
 * Exports payout records from x_printmoney as an Excel download and shows one payout's settlement
 * detail. DownPrintShopRealTimeArrival checks the admin login and narrows the query with optional
 * request filters. It then writes a styled sheet straight to the response, or a small text file
 * saying there is no data when the login check fails or nothing matches. SettlementInfo looks up
 * one payout by its order number and passes it to its view with the print orders that reference
 * it.
 */
using SharePint.Code;
using SharePint.Context;
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using Aspose.Cells;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class OrderController : Controller
    {

        /// <summary>
        /// Returns nothing, because the workbook or the text notice is written directly into the
        /// HTTP response. The ViewBag values set here do not reach any view.
        /// </summary>
        public void DownPrintShopRealTimeArrival()
        {
            using (var db = new SPContext())
            {
                //是否已登录
                if (PubVar.AdminActionLogin(HttpContext.Request))
                {

                    //查询条件
                    IQueryable<x_printmoney> propertylist = (from m in db.x_printmoney orderby m.Id descending select m);
                    ViewBag.shopid = 1000;
                    // The shop filter applies only to a positive integer. For example, shopid=5
                    // keeps rows with PrintShopId 5, while a missing, non-numeric, 0 or negative
                    // value leaves every shop included.
                    if (!string.IsNullOrEmpty(Request.Params["shopid"]) && Request.Params["shopid"].Is<int>() && int.Parse(Request.Params["shopid"]) > 0)
                    {
                        int shopid=int.Parse(Request.Params["shopid"]);
                        propertylist = propertylist.Where(m => m.PrintShopId == shopid);
                        ViewBag.shopid = shopid;
                    }
                    ViewBag.fromid = 1000;
                    // Here 1000 is the "no filter" value: any other integer keeps only rows whose
                    // Flag equals it. The same Flag drives the status text in the sheet.
                    if (!string.IsNullOrEmpty(Request.Params["fromid"]) && Request.Params["fromid"].Is<int>() && int.Parse(Request.Params["fromid"]) != 1000)
                    {
                        int fromid=int.Parse(Request.Params["fromid"]);
                        propertylist = propertylist.Where(m => m.Flag == fromid);
                        ViewBag.fromid = fromid;
                    }

                    ViewBag.stime = "";
                    // An unparseable stime is ignored rather than rejected, so the export quietly
                    // falls back to an open lower bound. The bound is inclusive from the parsed
                    // instant.
                    if (!string.IsNullOrEmpty(Request.Params["stime"]) && Request.Params["stime"].Is<DateTime>())
                    {
                        DateTime stime=DateTime.Parse(Request.Params["stime"]);
                        propertylist = propertylist.Where(m => m.AddTime >=stime);

                        ViewBag.stime = Request.Params["stime"];
                    }
                    ViewBag.etime = "";
                    if (!string.IsNullOrEmpty(Request.Params["etime"]) && Request.Params["etime"].Is<DateTime>())
                    {
                        DateTime etime = DateTime.Parse(Request.Params["etime"]);
                        if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
                        // The end bound is inclusive, and a date-only etime such as 2020-05-01
                        // covers that whole day.
                        propertylist = propertylist.Where(m => m.AddTime <= etime);

                        ViewBag.etime = Request.Params["etime"];
                    }
         
     

                    // Any() runs its own database query, so an empty result goes to the plain-text
                    // notice instead of producing an empty workbook.
                    if (propertylist.Any())
                    {
                        // The license is set before the Workbook is created so that the
                        // Aspose.Cells output is licensed for this export.
                        AsposeLicenseHelper.SetCellsLicense();
                        Workbook workbook = new Workbook();//工作簿 
                        Worksheet sheet = workbook.Worksheets[0];//工作表 
                        Cells cells = sheet.Cells;//单元格

                        // Two separate styles are registered on the workbook: this bold, wrapped
                        // one for the header row and a smaller, non-bold one for data cells.
                        Aspose.Cells.Style style = workbook.Styles[workbook.Styles.Add()]; //新增样式 
                        //样式1:表头样式
                        style.HorizontalAlignment = TextAlignmentType.Center;//文字居中
                        style.Font.Name = "宋体";//文字字体
                        style.Font.Size = 11;//文字大小
                        style.Font.IsBold = true;//粗体
                        style.IsTextWrapped = true;//单元格内容自动换行
                        style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;//应用边界：左边
                        style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;//应用边界：右边
                        style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;//应用边界：顶边
                        style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;//应用边界：底边


                        Aspose.Cells.Style style2 = workbook.Styles[workbook.Styles.Add()]; //新增样式 
                        //样式2:内容样式
                        style2.HorizontalAlignment = TextAlignmentType.Center;//文字居中
                        style2.Font.Name = "宋体";//文字字体
                        style2.Font.Size = 10;//文字大小
                        style2.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;//应用边界：左边
                        style2.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;//应用边界：右边
                        style2.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;//应用边界：顶边
                        style2.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;//应用边界：底边


                        //表头
                        string[] headerarray = "订单编号,打款金额(元),订单描述,打款状态,打款时间,店铺名称".Split(',');
                        // Row 0 holds the six headers. Column widths are 25 for columns 0, 2 and
                        // 4, then 30 for column 1, 50 for column 3 and 80 for column 5. The header
                        // row height is reset to 25 on each pass, which gives the same result.
                        for (int i = 0; i < headerarray.Length; i++)
                        {
                            cells[0, i].PutValue(headerarray[i]);
                            cells[0, i].SetStyle(style);

                            cells.SetRowHeight(0, 25);
                            if (i == 0)
                            {
                                cells.SetColumnWidth(i, 25);//第一列列宽
                            }
                            else if (i == 1)
                            {
                                cells.SetColumnWidth(i, 30);//列宽
                            }
                            else if (i == 3)
                            {
                                cells.SetColumnWidth(i, 50);//列宽
                            }
                            else if (i == 5)
                            {
                                cells.SetColumnWidth(i, 80);//列宽
                            }
                            else
                            {
                                cells.SetColumnWidth(i, 25);//列宽
                            }

                        }
                       
                  

                        // Data rows start at sheet row 1, below the header, so record n lands in
                        // row n + 1.
                        int index = 0;
                        foreach (var pmitem in propertylist)
                        {

                            cells[1 + index, 0].PutValue(pmitem.OrderNo);
                            cells[1 + index, 0].SetStyle(style2);
                            cells[1 + index, 1].PutValue(pmitem.DoBalance);
                            cells[1 + index, 1].SetStyle(style2);
                            cells[1 + index, 2].PutValue(pmitem.Introduce);
                            cells[1 + index, 2].SetStyle(style2);



                            // Flag 1 is shown as payout succeeded and 2 as payout failed. Every
                            // other value, including the 1000-free range used by the filter, is
                            // shown as processing.
                            cells[1 + index, 3].PutValue(pmitem.Flag == 1 ? "打款成功" : (pmitem.Flag == 2 ? "打款失败" : "处理中"));
                            cells[1 + index, 3].SetStyle(style2);

                            cells[1 + index, 4].PutValue(pmitem.DoTime);
                            cells[1 + index, 4].SetStyle(style2);
                            // The shop name is fetched once per exported row through PubVar, not
                            // joined into the query.
                            cells[1 + index, 5].PutValue(PubVar.GetPrintShopName(pmitem.PrintShopId));
                            cells[1 + index, 5].SetStyle(style2);

                            cells.SetRowHeight(1 + index, 24);

                            index++;
                        }

                        var response = System.Web.HttpContext.Current.Response;
                        // The file name contains today's date as yyyy-MM-dd and is URL-encoded as
                        // UTF-8 so the Chinese characters survive the header. The file is saved as
                        // an Excel 97-2003 attachment.
                        workbook.Save(response, HttpUtility.UrlEncode(string.Format("打款记录({0:yyyy-MM-dd}导出)", DateTime.Now), Encoding.UTF8) + ".xls", ContentDisposition.Attachment, new XlsSaveOptions(SaveFormat.Excel97To2003));

                        
                    }
                    else
                    {
                        // The no-match branch clears any buffered output and sends a GB2312 text
                        // attachment. Response.End then stops further processing of the request.
                        Response.Clear();
                        Response.Buffer = true;
                        Response.Charset = "GB2312";
                        Response.AppendHeader("Content-Disposition", "attachment;filename=" + "无数据导出.txt");
                        Response.ContentEncoding = System.Text.Encoding.GetEncoding("GB2312");
                        Response.ContentType = "text/plain";
                        Response.Write("无数据导出");
                        Response.End();
                    }



                }
                else
                {
                    // A failed login check gets the same "no data" text file as an empty result,
                    // so the caller cannot tell the two cases apart from the download.
                    Response.Clear();
                    Response.Buffer = true;
                    Response.Charset = "GB2312";
                    Response.AppendHeader("Content-Disposition", "attachment;filename=" + "无数据导出.txt");
                    Response.ContentEncoding = System.Text.Encoding.GetEncoding("GB2312");
                    Response.ContentType = "text/plain";
                    Response.Write("无数据导出");
                    Response.End();
                }
            }
        }



        /// <summary>
        /// The id is matched against OrderNo, not the numeric Id. A null or empty id, or one with
        /// no matching record, redirects to the manager error page.
        /// </summary>
        public ActionResult SettlementInfo(string id)
        {
            using (var db = new SPContext())
            {
                if (!string.IsNullOrEmpty(id))
                {
                    // The return value of this login call is not used here, so it does not decide
                    // whether the view is shown.
                    PubVar.AdminViewLogin(HttpContext.Request);
                    // If several records share the order number, only the first one the database
                    // returns is used.
                    var pm = db.x_printmoney.FirstOrDefault(m => m.OrderNo == id);
                    if (pm != null)
                    {

                        // ToList loads the print orders while the context is still open, because
                        // the view renders after the using block has disposed it. Orders are
                        // linked through Pmid, the payout's numeric Id, and sorted newest first.
                        ViewBag.list = db.x_printorder.Where(m => m.Pmid == pm.Id).OrderByDescending(m => m.Id).ToList();
                        return View(pm);
                    }
                    else
                    {
                        return Redirect("/Manager/Admin/Error");
                    }
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

    }
}
