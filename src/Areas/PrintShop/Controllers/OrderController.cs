/*
 * Serves a print shop's order pages. These are a paged, filterable list of print orders with an
 * Excel export of the same filtered set, a day-by-day reconciliation feed, a paged list and Excel
 * export of payout records, and a detail page for one payout with its orders. Every action opens
 * its own SPContext, gets the logged-in shop through PubVar and limits every query to that shop's
 * Id. Each list and its export apply the same fromid, stime and etime filters (the order pair also
 * applies keyword), so changing one means changing its twin to keep the download matching the
 * screen. Exports write straight to the response instead of returning a view.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using PagedList;
using Aspose.Cells;

namespace SharePint.Areas.PrintShop.Controllers
{
	public class OrderController : Controller
	{
		/// <summary>
		/// 要打印订单
		/// </summary>
		/// <returns></returns>
		public ActionResult PrintOrderList()
		{
			using (SPContext _db = new SPContext())
			{
				SharePint.Code.PubVar.PrintShopViewLogin(this.HttpContext.Request);
				// printshop.Id limits every query in this action to the logged-in shop's rows.
				x_printshop printshop = SharePint.Code.PubVar.GetLoginPrintShop(this.HttpContext.Request);
				// Ten rows per page. A missing, non-numeric or non-positive page value falls back
				// to page 1, because Int32.Parse throws on null or bad text and the catch absorbs
				// it.
				int pagesize = 10;
				int pageindex = 1;
				try
				{
					pageindex = Int32.Parse(this.Request.QueryString["page"]);
					if (pageindex <= 0)
					{
						pageindex = 1;
					}
				}
				catch
				{
					pageindex = 1;
				}
				// Newest orders come first by Id. Each filter below is composed onto this query,
				// and nothing runs against the database until Count and ToPagedList.
				IQueryable<x_printorder> list = _db.x_printorder.Where(m => m.PrintShopId == printshop.Id).OrderByDescending(m => m.Id);
				// 1000 means no source filter. The view gets it back when fromid is absent, not an
				// integer, or exactly 1000, and only other integers narrow FromId.
				ViewBag.fromid = 1000;
				IQueryable<x_printorder> xlist = list;
				if (!String.IsNullOrEmpty(this.Request.Params["fromid"]) && this.Request.Params["fromid"].Is<int>() && Int32.Parse(this.Request.Params["fromid"]) != 1000)
				{
					int fromid = Int32.Parse(this.Request.Params["fromid"]);
					xlist = xlist.Where(m => m.FromId == fromid);
					ViewBag.fromid = fromid;
				}
				ViewBag.keyword = "";
				if (!String.IsNullOrEmpty(this.Request.Params["keyword"]))
				{
					string keyword = this.Request.Params["keyword"];
					// The keyword matches as a substring of either the printer number or the
					// printer name.
					xlist = xlist.Where(m => m.PrinterNo.Contains(keyword) || m.PrinterName.Contains(keyword));
					ViewBag.keyword = keyword;
				}
				ViewBag.stime = "";
				if (!String.IsNullOrEmpty(this.Request.Params["stime"]) && this.Request.Params["stime"].Is<DateTime>())
				{
					DateTime stime = DateTime.Parse(this.Request.Params["stime"]);
					xlist = xlist.Where(m => m.AddTime >= stime);
					// The raw query text, not the parsed DateTime, is echoed back so the form
					// shows what was typed.
					ViewBag.stime = this.Request.Params["stime"];
				}
				ViewBag.etime = "";
				if (!String.IsNullOrEmpty(this.Request.Params["etime"]) && this.Request.Params["etime"].Is<DateTime>())
				{
					DateTime etime = DateTime.Parse(this.Request.Params["etime"]);
					// An end value with no time part is widened to the last tick of that day so
					// the whole day is included; a bare date D becomes D 23:59:59.9999999. An end
					// value that carries a time is used as given.
					if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
					xlist = xlist.Where(m => m.AddTime <= etime);
					ViewBag.etime = this.Request.Params["etime"];
				}
				int num = 0;
				if (xlist != null)
				{
					// The total is counted on the filtered query before paging and drives the
					// pager.
					num = xlist.Count();
				}
				IPagedList<x_printorder> pagelist = xlist.ToPagedList(pageindex, pagesize);
				string path = this.Request.RawUrl;
				// When the URL has no page parameter, page=1 is appended with & or ? depending on
				// whether a query string exists, so the path handed to pageNav always carries one.
				// For example, /x?keyword=a becomes /x?keyword=a&page=1.
				if (this.Request.QueryString["page"] == null)
				{
					if (path.IndexOf("?", StringComparison.Ordinal) > 0)
					{
						path = path + "&page=1";
					}
					else
					{
						path = path + "?page=1";
					}
				}
				ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, num, path);
				ViewBag.count = num;
				// The current page is materialized to a list before the context is disposed at the
				// end of the using block.
				ViewBag.list = pagelist.ToList();
				return this.View();
			}
		}

		/// <summary>
		/// Sends the shop's print orders as an .xls download, filtered exactly as PrintOrderList
		/// filters them but unpaged. When PrintShopActionLogin returns false or the result is
		/// empty, it sends a small text file instead.
		/// </summary>
		public void PrintOrderDataOutput()
		{
			using (SPContext _db = new SPContext())
			{
				if (SharePint.Code.PubVar.PrintShopActionLogin(this.HttpContext.Request))
				{
					x_printshop printshop = SharePint.Code.PubVar.GetLoginPrintShop(this.HttpContext.Request);
					IQueryable<x_printorder> list = _db.x_printorder.Where(m => m.PrintShopId == printshop.Id).OrderByDescending(m => m.Id);
					ViewBag.fromid = 1000;
					IQueryable<x_printorder> xlist = list;
					if (!String.IsNullOrEmpty(this.Request.Params["fromid"]) && this.Request.Params["fromid"].Is<int>() && Int32.Parse(this.Request.Params["fromid"]) != 1000)
					{
						int fromid = Int32.Parse(this.Request.Params["fromid"]);
						xlist = xlist.Where(m => m.FromId == fromid);
						ViewBag.fromid = fromid;
					}
					ViewBag.keyword = "";
					if (!String.IsNullOrEmpty(this.Request.Params["keyword"]))
					{
						string keyword = this.Request.Params["keyword"];
						xlist = xlist.Where(m => m.PrinterNo.Contains(keyword) || m.PrinterName.Contains(keyword));
						ViewBag.keyword = keyword;
					}
					ViewBag.stime = "";
					if (!String.IsNullOrEmpty(this.Request.Params["stime"]) && this.Request.Params["stime"].Is<DateTime>())
					{
						DateTime stime = DateTime.Parse(this.Request.Params["stime"]);
						xlist = xlist.Where(m => m.AddTime >= stime);
						ViewBag.stime = this.Request.Params["stime"];
					}
					ViewBag.etime = "";
					if (!String.IsNullOrEmpty(this.Request.Params["etime"]) && this.Request.Params["etime"].Is<DateTime>())
					{
						DateTime etime = DateTime.Parse(this.Request.Params["etime"]);
						if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
						xlist = xlist.Where(m => m.AddTime <= etime);
						ViewBag.etime = this.Request.Params["etime"];
					}
					// Any runs one query to choose between the workbook and the text fallback; the
					// foreach below runs the filtered query again to read the rows.
					if (xlist.Any())
					{
						// The Aspose license is applied before the Workbook is created.
						SharePint.Code.AsposeLicenseHelper.SetCellsLicense();
						Workbook workbook = new Workbook();//工作簿 
						Worksheet sheet = workbook.Worksheets[0];//工作表 
						Cells cells = sheet.Cells;//单元格
						// Two styles are registered. style (bold 11pt, wrapped) is for the header
						// row, style1 (10pt) is for data cells, and both are centered with thin
						// borders on all four sides.
						Style style = workbook.Styles[workbook.Styles.Add()];
						style.HorizontalAlignment = TextAlignmentType.Center;//文字居中
						style.Font.Name = "宋体";//文字字体
						style.Font.Size = 11;//文字大小
						style.Font.IsBold = true;//粗体
						style.IsTextWrapped = true;//单元格内容自动换行
						style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
						style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
						style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
						style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
						Style style1 = workbook.Styles[workbook.Styles.Add()];
						style1.HorizontalAlignment = TextAlignmentType.Center;//文字居中
						style1.Font.Name = "宋体";//文字字体
						style1.Font.Size = 10;//文字大小
						style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
						style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
						style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
						style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
						// Row 0 holds the eight headers. Column 2, the printer number, gets width
						// 40 and the rest get 25.
						string[] headerarr = new string[] { "订单编号", "订单来源", "打印机编号", "打印机名称", "打印页数(页)", "打印单价(元)", "打印总额(元)", "打印时间" };
						for (int i = 0; i < headerarr.Length; i++) //标题
						{
							cells[0, i].PutValue(headerarr[i]);
							cells[0, i].SetStyle(style);
							cells.SetRowHeight(0, 25.0);
							cells.SetColumnWidth(i, i == 2 ? 40.0 : 25.0);
						}
						int index = 0;
						foreach (x_printorder item in xlist)
						{
							// Data starts at row 1, so item n (counting from 0) lands on row n+1.
							cells[1 + index, 0].PutValue(item.OrderNo);
							cells[1 + index, 0].SetStyle(style1);
							// FromId 1 and 2 get their platform labels; any other value is written
							// as 其他.
							cells[1 + index, 1].PutValue(item.FromId == 1 ? "文印平台" : item.FromId == 2 ? "快印平台" : "其他");
							cells[1 + index, 1].SetStyle(style1);
							cells[1 + index, 2].PutValue(item.PrinterNo);
							cells[1 + index, 2].SetStyle(style1);
							cells[1 + index, 3].PutValue(item.PrinterName);
							cells[1 + index, 3].SetStyle(style1);
							cells[1 + index, 4].PutValue(item.Pages);
							cells[1 + index, 4].SetStyle(style1);
							cells[1 + index, 5].PutValue(item.UnitPrice);
							cells[1 + index, 5].SetStyle(style1);
							cells[1 + index, 6].PutValue(item.TotalPrice);
							cells[1 + index, 6].SetStyle(style1);
							// The time is written as formatted text, so the cell holds a string
							// rather than a spreadsheet date.
							cells[1 + index, 7].PutValue(item.AddTime.ToString("yyyy-MM-dd HH:mm:ss"));
							cells[1 + index, 7].SetStyle(style1);
							cells.SetRowHeight(1 + index, 24.0);
							index++;  //标题的下一行依次填写其他数据
						}
						HttpResponse response = System.Web.HttpContext.Current.Response;
						// The file name combines the shop name and today's date and is URL-encoded
						// as UTF-8 so non-ASCII characters survive the header. .xls is appended
						// after encoding, and the workbook is saved in Excel 97–2003 format as an
						// attachment.
						workbook.Save(response, HttpUtility.UrlEncode(String.Format("{0}打印订单统计({1:yyyy-MM-dd}导出)", printshop.Name, DateTime.Now), Encoding.UTF8) + ".xls", ContentDisposition.Attachment, new XlsSaveOptions(SaveFormat.Excel97To2003));
					}
					else
					{
						// With nothing to export, the buffered response is replaced by a GB2312
						// plain-text attachment, and Response.End stops the request after writing
						// it.
						this.Response.Clear();
						this.Response.Buffer = true;
						this.Response.Charset = "GB2312";
						this.Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");
						this.Response.ContentEncoding = Encoding.GetEncoding("GB2312");
						this.Response.ContentType = "text/plain";
						this.Response.Write("无数据导出");
						this.Response.End();
					}
				}
				else
				{
					// A failed login check gets the same text-file response as an empty result, so
					// the download alone does not tell the two apart.
					this.Response.Clear();
					this.Response.Buffer = true;
					this.Response.Charset = "GB2312";
					this.Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");
					this.Response.ContentEncoding = Encoding.GetEncoding("GB2312");
					this.Response.ContentType = "text/plain";
					this.Response.Write("无数据导出");
					this.Response.End();
				}
			}
		}

		/// <summary>
		/// 对帐中心
		/// </summary>
		/// <returns></returns>
		public ActionResult Reconciliation()
		{
			using (SPContext _db = new SPContext())
			{
				//登录验证
				SharePint.Code.PubVar.PrintShopViewLogin(this.HttpContext.Request);
				x_printshop printshop = SharePint.Code.PubVar.GetLoginPrintShop(this.HttpContext.Request);
				// The range defaults to the 30 days ending today: start is today minus 29 days and
				// end is today. Both are stored as yyyy-MM-dd strings for the view and parsed back
				// to midnight values.
				this.ViewData["stime"] = DateTime.Now.AddDays(-29.0).ToString("yyyy-MM-dd");
				DateTime stime = DateTime.Parse(this.ViewData["stime"].ToString());
				// A valid stime query value replaces the default. Formatting and re-parsing drops
				// any time part, so the loop below starts at midnight.
				if (!StringHelper.isNull_str(this.Request.QueryString["stime"]) && ValidateHelper.IsDate(this.Request.QueryString["stime"]))
				{
					this.ViewData["stime"] = DateTime.Parse(this.Request.QueryString["stime"]).ToString("yyyy-MM-dd");
					stime = DateTime.Parse(this.ViewData["stime"].ToString());
				}
				// The end date follows the same default-then-override rule, normalized to midnight
				// of the chosen day.
				this.ViewData["etime"] = DateTime.Now.ToString("yyyy-MM-dd");
				DateTime etime = DateTime.Parse(this.ViewData["etime"].ToString());
				if (!StringHelper.isNull_str(this.Request.QueryString["etime"]) && ValidateHelper.IsDate(this.Request.QueryString["etime"]))
				{
					this.ViewData["etime"] = DateTime.Parse(this.Request.QueryString["etime"]).ToString("yyyy-MM-dd");
					etime = DateTime.Parse(this.ViewData["etime"].ToString());
				}

				// Seven comma-separated series for the view. dt holds quoted day labels; mm and zz
				// hold total amount and pages for all sources; wymm/wyzz hold the same for FromId
				// 1; kymm/kyzz hold the same for FromId 2.
				string dt = "";
				string mm = "";
				string zz = "";
				string wymm = "";
				string wyzz = "";
				string kymm = "";
				string kyzz = "";
				// One iteration per calendar day, both ends included: start day 1 and end day 3
				// give 2+1 = 3 iterations. If etime precedes stime, the count is zero or less and
				// every series stays empty.
				for (int i = 0; i < (etime - stime).Days + 1; i++)
				{
					dt = dt + String.Format("'{0:yyyy-MM-dd}',", stime.AddDays(i));
					DateTime tmpstart = DateTime.Parse(String.Format("{0:yyyy-MM-dd} 00:00:00", stime.AddDays(i)));
					// Each day is the half-open window from midnight to the next midnight, so an
					// order at exactly midnight counts only for the day it opens.
					DateTime tmpend = DateTime.Parse(String.Format("{0:yyyy-MM-dd} 00:00:00", stime.AddDays(i + 1)));
					// Each of the six queries loads that day's matching rows and sums them in
					// memory, so a day with no orders yields 0 in every series.
					mm = mm + String.Format("{0},", _db.x_printorder.Where(m => m.PrintShopId == printshop.Id && m.AddTime >= tmpstart && m.AddTime < tmpend).ToList().Sum(m => m.TotalPrice));
					zz = zz + String.Format("{0},", _db.x_printorder.Where(m => m.PrintShopId == printshop.Id && m.AddTime >= tmpstart && m.AddTime < tmpend).ToList().Sum(m => m.Pages));
					wymm = wymm + String.Format("{0},", _db.x_printorder.Where(m => m.PrintShopId == printshop.Id && m.FromId == 1 && m.AddTime >= tmpstart && m.AddTime < tmpend).ToList().Sum(m => m.TotalPrice));
					wyzz = wyzz + String.Format("{0},", _db.x_printorder.Where(m => m.PrintShopId == printshop.Id && m.FromId == 1 && m.AddTime >= tmpstart && m.AddTime < tmpend).ToList().Sum(m => m.Pages));
					kymm = kymm + String.Format("{0},", _db.x_printorder.Where(m => m.PrintShopId == printshop.Id && m.FromId == 2 && m.AddTime >= tmpstart && m.AddTime < tmpend).ToList().Sum(m => m.TotalPrice));
					kyzz = kyzz + String.Format("{0},", _db.x_printorder.Where(m => m.PrintShopId == printshop.Id && m.FromId == 2 && m.AddTime >= tmpstart && m.AddTime < tmpend).ToList().Sum(m => m.Pages));
				}
				// Trailing commas are trimmed so each series is a plain list; for example,
				// '1','2', becomes '1','2'.
				ViewBag.dt = dt.TrimEnd(',');
				ViewBag.mm = mm.TrimEnd(',');
				ViewBag.zz = zz.TrimEnd(',');
				ViewBag.wymm = wymm.TrimEnd(',');
				ViewBag.wyzz = wyzz.TrimEnd(',');
				ViewBag.kymm = kymm.TrimEnd(',');
				ViewBag.kyzz = kyzz.TrimEnd(',');
				return this.View();
			}
		}

		/// <summary>
		/// 支付日志列表
		/// </summary>
		/// <returns></returns>
		public ActionResult PayLogList()
		{
			using (SPContext _db = new SPContext())
			{
				SharePint.Code.PubVar.PrintShopViewLogin(this.HttpContext.Request);
				x_printshop printshop = SharePint.Code.PubVar.GetLoginPrintShop(this.HttpContext.Request);
				// Same paging rule as the order list: ten rows, and a missing, bad or non-positive
				// page falls back to 1.
				int pagesize = 10;
				int pageindex = 1;
				try
				{
					pageindex = Int32.Parse(this.Request.QueryString["page"]);
					if (pageindex <= 0)
					{
						pageindex = 1;
					}
				}
				catch
				{
					pageindex = 1;
				}
				// Payout records come newest first. Here fromid filters on Flag, the payout
				// status, with the same rule that 1000 means no filter.
				IQueryable<x_printmoney> list = _db.x_printmoney.Where(m => m.PrintShopId == printshop.Id).OrderByDescending(m => m.Id);
				ViewBag.fromid = 1000;
				IQueryable<x_printmoney> xlist = list;
				if (!String.IsNullOrEmpty(this.Request.Params["fromid"]) && this.Request.Params["fromid"].Is<int>() && Int32.Parse(this.Request.Params["fromid"]) != 1000)
				{
					int fromid = Int32.Parse(this.Request.Params["fromid"]);
					xlist = xlist.Where(m => m.Flag == fromid);
					ViewBag.fromid = fromid;
				}
				ViewBag.stime = "";
				if (!String.IsNullOrEmpty(this.Request.Params["stime"]) && this.Request.Params["stime"].Is<DateTime>())
				{
					DateTime stime = DateTime.Parse(this.Request.Params["stime"]);
					xlist = xlist.Where(m => m.AddTime >= stime);
					ViewBag.stime = this.Request.Params["stime"];
				}
				ViewBag.etime = "";
				if (!String.IsNullOrEmpty(this.Request.Params["etime"]) && this.Request.Params["etime"].Is<DateTime>())
				{
					DateTime etime = DateTime.Parse(this.Request.Params["etime"]);
					// Same end-of-day widening as the order list: a bare end date covers that
					// whole day.
					if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
					xlist = xlist.Where(m => m.AddTime <= etime);
					ViewBag.etime = this.Request.Params["etime"];
				}
				int num = 0;
				// The count is taken on the filtered query before paging and feeds the pager.
				num = xlist.Count();
				IPagedList<x_printmoney> pagelist = xlist.ToPagedList(pageindex, pagesize);
				string path = this.Request.RawUrl;
				// page=1 is appended when absent so pageNav always receives a URL with a page
				// parameter.
				if (this.Request.QueryString["page"] == null)
				{
					if (path.IndexOf("?", StringComparison.Ordinal) > 0)
					{
						path = path + "&page=1";
					}
					else
					{
						path = path + "?page=1";
					}
				}
				ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageindex, pagesize, num, path);
				ViewBag.count = num;
				// The page is materialized before the context is disposed.
				ViewBag.list = pagelist.ToList();
				return this.View();
			}
		}

		/// <summary>
		/// Exports the payout records filtered as in PayLogList to .xls, with the same text-file
		/// fallback when the login check fails or there are no rows.
		/// </summary>
		public void PayLogDataOutput()
		{
			using (SPContext _db = new SPContext())
			{
				if (SharePint.Code.PubVar.PrintShopActionLogin(this.HttpContext.Request))
				{
					x_printshop printshop = SharePint.Code.PubVar.GetLoginPrintShop(this.HttpContext.Request);
					IQueryable<x_printmoney> list = _db.x_printmoney.Where(m => m.PrintShopId == printshop.Id).OrderByDescending(m => m.Id);
					ViewBag.fromid = 1000;
					IQueryable<x_printmoney> xlist = list;
					if (!String.IsNullOrEmpty(this.Request.Params["fromid"]) && this.Request.Params["fromid"].Is<int>() && Int32.Parse(this.Request.Params["fromid"]) != 1000)
					{
						int fromid = Int32.Parse(this.Request.Params["fromid"]);
						xlist = xlist.Where(m => m.Flag == fromid);
						ViewBag.fromid = fromid;
					}
					ViewBag.stime = "";
					if (!String.IsNullOrEmpty(this.Request.Params["stime"]) && this.Request.Params["stime"].Is<DateTime>())
					{
						DateTime stime = DateTime.Parse(this.Request.Params["stime"]);
						xlist = xlist.Where(m => m.AddTime >= stime);
						ViewBag.stime = this.Request.Params["stime"];
					}
					ViewBag.etime = "";
					if (!String.IsNullOrEmpty(this.Request.Params["etime"]) && this.Request.Params["etime"].Is<DateTime>())
					{
						DateTime etime = DateTime.Parse(this.Request.Params["etime"]);
						if (etime.TimeOfDay == TimeSpan.Zero) etime = etime.AddDays(1).AddTicks(-1);
						xlist = xlist.Where(m => m.AddTime <= etime);
						ViewBag.etime = this.Request.Params["etime"];
					}
					// Any picks between the workbook and the text fallback; the foreach below
					// queries again for the rows.
					if (xlist.Any())
					{
						SharePint.Code.AsposeLicenseHelper.SetCellsLicense();
						Workbook workbook = new Workbook();//工作簿 
						Worksheet sheet = workbook.Worksheets[0];//工作表 
						Cells cells = sheet.Cells;//单元格
						// Header and data styles match the order export: bold 11pt wrapped for
						// headers, 10pt for data, both centered with thin borders.
						Style style = workbook.Styles[workbook.Styles.Add()];
						style.HorizontalAlignment = TextAlignmentType.Center;//文字居中
						style.Font.Name = "宋体";//文字字体
						style.Font.Size = 11;//文字大小
						style.Font.IsBold = true;//粗体
						style.IsTextWrapped = true;//单元格内容自动换行
						style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
						style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
						style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
						style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
						Style style1 = workbook.Styles[workbook.Styles.Add()];
						style1.HorizontalAlignment = TextAlignmentType.Center;//文字居中
						style1.Font.Name = "宋体";//文字字体
						style1.Font.Size = 10;//文字大小
						style1.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
						style1.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
						style1.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
						style1.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
						// Five headers go in row 0. Widths are 25 for column 0, 30 for column 1,
						// 50 for column 3 (status) and 25 otherwise.
						string[] headerarr = new string[] { "订单编号", "打款金额(元)", "订单描述", "打款状态", "打款时间" };
						for (int i = 0; i < headerarr.Length; i++) //标题
						{
							cells[0, i].PutValue(headerarr[i]);
							cells[0, i].SetStyle(style);
							cells.SetRowHeight(0, 25.0);
							if (i == 0)
							{
								cells.SetColumnWidth(i, 25.0);
							}
							else if (i == 1)
							{
								cells.SetColumnWidth(i, 30.0);
							}
							else if (i == 3)
							{
								cells.SetColumnWidth(i, 50.0);
							}
							else
							{
								cells.SetColumnWidth(i, 25.0);
							}
						}
						int index = 0;
						foreach (x_printmoney item in xlist)
						{
							// Rows start at 1 beneath the header, one per payout record.
							cells[1 + index, 0].PutValue(item.OrderNo);
							cells[1 + index, 0].SetStyle(style1);
							cells[1 + index, 1].PutValue(item.DoBalance);
							cells[1 + index, 1].SetStyle(style1);
							cells[1 + index, 2].PutValue(item.Introduce);
							cells[1 + index, 2].SetStyle(style1);
							// Flag 1 and 2 map to the success and failure labels; any other value,
							// including 0, is shown as 处理中.
							cells[1 + index, 3].PutValue(item.Flag == 1 ? "打款成功" : item.Flag == 2 ? "打款失败" : "处理中");
							cells[1 + index, 3].SetStyle(style1);
							// DoTime is put as its own value, unlike the order export, which
							// writes its time as formatted text.
							cells[1 + index, 4].PutValue(item.DoTime);
							cells[1 + index, 4].SetStyle(style1);
							cells.SetRowHeight(1 + index, 24.0);
							index++;  //标题的下一行依次填写其他数据
						}
						HttpResponse response = System.Web.HttpContext.Current.Response;
						// The file name is shop name plus today's date, URL-encoded as UTF-8 with
						// .xls added, saved as an Excel 97–2003 attachment.
						workbook.Save(response, HttpUtility.UrlEncode(String.Format("{0}打款日志({1:yyyy-MM-dd}导出)", printshop.Name, DateTime.Now), Encoding.UTF8) + ".xls", ContentDisposition.Attachment, new XlsSaveOptions(SaveFormat.Excel97To2003));
					}
					else
					{
						// No rows: a GB2312 text attachment is written and Response.End stops the
						// request.
						this.Response.Clear();
						this.Response.Buffer = true;
						this.Response.Charset = "GB2312";
						this.Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");
						this.Response.ContentEncoding = Encoding.GetEncoding("GB2312");
						this.Response.ContentType = "text/plain";
						this.Response.Write("无数据导出");
						this.Response.End();
					}
				}
				else
				{
					// A failed login check produces the same text file as an empty result.
					this.Response.Clear();
					this.Response.Buffer = true;
					this.Response.Charset = "GB2312";
					this.Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");
					this.Response.ContentEncoding = Encoding.GetEncoding("GB2312");
					this.Response.ContentType = "text/plain";
					this.Response.Write("无数据导出");
					this.Response.End();
				}
			}
		}

		/// <summary>
		/// Shows one payout, looked up by its OrderNo within the logged-in shop, together with the
		/// print orders linked to it through Pmid, newest first. An id that matches no payout of
		/// this shop redirects to the error page.
		/// </summary>
		public ActionResult SettlementInfo(string id)
		{
			using (SPContext _db = new SPContext())
			{
				SharePint.Code.PubVar.PrintShopViewLogin(this.HttpContext.Request);
				x_printshop printshop = SharePint.Code.PubVar.GetLoginPrintShop(this.HttpContext.Request);
				// Matching on both OrderNo and PrintShopId means another shop's payout with the
				// same number is never returned here.
				x_printmoney pm = _db.x_printmoney.FirstOrDefault(m => m.OrderNo == id && m.PrintShopId == printshop.Id);
				if (pm != null)
				{
					// The order list is materialized before the context is disposed, and the view
					// receives the payout as its model.
					ViewBag.list = _db.x_printorder.Where(m => m.PrintShopId == printshop.Id && m.Pmid == pm.Id).OrderByDescending(m => m.Id).ToList();
					return this.View(pm);
				}
				return Redirect("/PrintShop/Admin/Error");
			}
		}
	}
}
