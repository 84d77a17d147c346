/*
 * Admin actions that edit three fixed rich-text configuration entries and maintain a paged list of
 * help records with add, edit and batch delete. The settings and list pages call
 * PubVar.AdminViewLogin, put the admin, permission and permission-type models into ViewBag, and
 * then render their views. The JSON endpoints check PubVar.AdminActionLogin first and answer with
 * a jsonback that carries a success flag and a message. Each action opens its own SPContext in a
 * using block and writes its changes with one SaveChanges at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using PagedList;
using System.Drawing.Imaging;
using SharePint.Code;
using Senparc.Weixin;
using System.Transactions;
using Senparc.Weixin.MP.MvcExtension;
using Senparc.Weixin.WxOpen.Helpers;
using HttpHelper = System.Net.Http;

namespace SharePint.Areas.Manager.Controllers
{
	public partial class KuaiYinController : Controller
    {
        /// <summary>
        /// 帮助、声明、关于设置
        /// </summary>
        /// <returns></returns>
		public ActionResult HelperSet()
		{
			using (SPContext db = new SPContext())
			{
				PubVar.AdminViewLogin(Request);
				admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
				permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
				ViewBag.adminmodel = adminmodel;
				ViewBag.permissionmodel = permissionmodel;
				ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(
					c => c.pt_id == permissionmodel.p_ptid);
				// The three entries are fixed cpconfiginfoes rows keyed 10016, 10017 and 10018. A
				// missing row puts null into its ViewData slot instead of throwing.
				var bang = db.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10016);
				ViewData["bangzhu"] = bang?.c_ht ;
				var sheng = db.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10017);
				ViewData["shengming"] = sheng?.c_ht ;
				var guan = db.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10018);
				ViewData["guanyu"] = guan?.c_ht ;
				return View();
			}
		}

		/// <summary>
		/// Request validation is turned off, so posted fields that contain markup are not rejected
		/// before this action runs.
		/// </summary>
		[HttpPost, ValidateInput(false)]
		public JsonResult HelperSet_Action(string bangzhu, string shengming, string guanyu)
		{
			using (SPContext db = new SPContext())
			{
				try
				{
					if (!PubVar.AdminActionLogin(Request))
					{
						return Json(new jsonback(false, "登录过期或没有该操作权限"));
					}
					// Rows that are missing are skipped and never created, so a value posted for
					// one of them is dropped.
					var bang = db.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10016);
					if (bang != null)
					{
						bang.c_ht = bangzhu;
					}
					var sheng = db.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10017);
					if (sheng != null)
					{
						sheng.c_ht = shengming;
					}
					var guan = db.cpconfiginfoes.FirstOrDefault(m => m.c_id == 10018);
					if (guan != null)
					{
						guan.c_ht = guanyu;
					}

					// SaveChanges returns the number of rows written. When every posted value
					// equals the stored one, nothing is marked changed, and the 0 gives the "not
					// modified" message instead of an error.
					var isset = db.SaveChanges() > 0 ? new jsonback(true, "设置成功"):new jsonback(false, "信息未改动！") ;
					return Json(isset);
				}
				catch (Exception)
				{
					return Json(new jsonback(false, "系统错误"));
				}
			}
		}

		public ActionResult ServiceList()
		{
			using (SPContext db = new SPContext())
			{
				PubVar.AdminViewLogin(Request);
				admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
				permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);
				ViewBag.adminmodel = adminmodel;
				ViewBag.permissionmodel = permissionmodel;
				ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(
					c => c.pt_id == permissionmodel.p_ptid);

				int pageSize = 10;
				int pageIndex = 1;
				// A missing or non-numeric page value makes int.Parse throw, and the catch falls
				// back to page 1. Zero or a negative value is also clamped, so ?page=-3 gives page
				// 1.
				try
				{
					pageIndex = int.Parse(Request.QueryString["page"]);
					if (pageIndex <= 0)
					{
						pageIndex = 1;
					}
				}
				catch
				{
					pageIndex = 1;
				}
				// Records are sorted by HelpType and then by Sort before paging. The count covers
				// all records, not just the current page, because the pager needs the total.
				var list = db.wky_help.OrderBy(m => m.HelpType).ThenBy(m => m.Sort);
				int count = list.Count();
				var model = list.ToPagedList(pageIndex, pageSize);
				string url = Request.RawUrl;

				// This makes the URL passed to pageNav always carry a page parameter. IndexOf > 0
				// detects an existing query string, so "/x?a=1" becomes "/x?a=1&page=1" and "/x"
				// becomes "/x?page=1".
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
				ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, count, url);
				ViewBag.count = count;
				ViewBag.list = model.ToList();
				return View();
			}
		}

		public JsonResult ServiceDel()
		{
			using (SPContext db = new SPContext())
			{
				try
				{
					if (!PubVar.AdminActionLogin(Request))
					{
						return Json(new jsonback(false, "登录过期或没有该操作权限"));
					}
					string ids = Request.Params["ids"];
					// ids is a comma-separated list, so "3,7,9" gives [3,7,9]. An empty result is
					// rejected before any lookup is made.
					int[] aids = StringCommand.CreateInstance().StrsToInts(ids, ',');
					if (aids.Length == 0)
					{
						return Json(new jsonback(false, "编号错误"));
					}
					// Ids with no matching record are skipped. If none match, SaveChanges returns
					// 0 and the reply is the delete-failed message.
					foreach (var cuid in aids)
					{
						var model = db.wky_help.FirstOrDefault(c => c.Id == cuid);
						if (model != null)
						{
							db.wky_help.Remove(model);
						}
					}
					return Json(db.SaveChanges() <= 0 ? new jsonback(false, "删除失败") : new jsonback(true, "删除成功"));
				}
				catch (Exception)
				{
					return Json(new jsonback(false, "系统错误"));
				}
			}

		}	


		/// <summary>
		/// Renders the add form after only the view login check, without admin models or a database
		/// context.
		/// </summary>
		public ActionResult ServiceAdd()
		{
			PubVar.AdminViewLogin(Request);
			return View();
		}

		[HttpPost, ValidateInput(false)]
		public JsonResult ServiceAdd_Action(int atype, string title, string hcontent, int sort)
		{
			using (SPContext db = new SPContext())
			{
				try
				{
					if (!PubVar.AdminActionLogin(Request))
					{
						return Json(new jsonback(false, "登录过期或没有该操作权限"));
					}
					// Title and content must pass isString, otherwise the request is rejected
					// before anything is written.
					if (!ValidataCommand.CreateInstance().isString(new string[] { title, hcontent}))
					{
						return Json(new jsonback(false, "参数违法"));
					}
					db.wky_help.Add(
						new wky_help() { 
								HelpType = atype, Title = title, HContent = hcontent, Sort = sort
						});					
						return Json(db.SaveChanges() <= 0 ? new jsonback(false, "添加失败") : new jsonback(true, "添加成功"));
				}
				catch (Exception)
				{
					return Json(new jsonback(false, "系统错误"));
				}
			}
		}

		public ActionResult ServiceEdit(int id)
		{
			using (SPContext db = new SPContext())
			{
				PubVar.AdminViewLogin(Request);
				var model = db.wky_help.FirstOrDefault(c => c.Id == id);
				if (model == null)
				{
					Response.Redirect("/Manager/Admin/Error");
				}
				return View(model);
			}
		}

		[HttpPost, ValidateInput(false)]
		public JsonResult ServiceEdit_Action(int id, int atype, string title, string hcontent, int sort)
		{
			using (SPContext db = new SPContext())
			{
				try
				{
					if (!PubVar.AdminActionLogin(Request))
					{
						return Json(new jsonback(false, "登录过期或没有该操作权限"));
					}
					if (!ValidataCommand.CreateInstance().isString(new string[] { title, hcontent }))
					{
						return Json(new jsonback(false, "参数违法"));
					}
					var model = db.wky_help.FirstOrDefault(m => m.Id == id);
					if (model != null)
					{
						model.HelpType = atype;
						model.Title = title;
						model.HContent = hcontent;
						model.Sort = sort;
						// Posting identical values saves no rows, so the reply is the
						// modify-failed message even though the record exists.
						return Json(db.SaveChanges() <= 0 ? new jsonback(false, "修改失败") : new jsonback(true, "修改成功"));
					}
					return Json(new jsonback(false, "记录不存在"));
				}
				catch (Exception)
				{
					return Json(new jsonback(false, "系统错误"));
				}
			}
		}
    }
}
