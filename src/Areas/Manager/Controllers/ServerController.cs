/*
 * Serves the admin pages and JSON endpoints that list, add, edit and delete s_project records
 * whose type is 0, plus a page that only echoes an id to its view. Each action opens its own
 * SPContext inside a using block, so nothing is shared between requests. Page actions call
 * PubVar.AdminViewLogin first. JSON actions call PubVar.AdminActionLogin and return a jsonback
 * holding a success flag and a message. The list page filters and pages the query, then builds
 * pager HTML from the same count and URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using PagedList;
using SharePint.Code;
using System.Data.Entity;
using System.Data;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class ServerController : Controller
    {
		public ActionResult ServerQCord(string id)
        {
            // The id is handed to the view as received, after the login check, without any
            // database lookup.
            PubVar.AdminViewLogin(HttpContext.Request);
			ViewBag.id = id;
            return View();
		}
		
		
		#region 公披项目
			
		/// <summary>
        /// 公披项目
        /// </summary>
        /// <returns></returns>
		public ActionResult PublicProject()
        {
            using (SPContext spcontext = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                // The permission model is derived from both the request and the admin model just
                // obtained, so these two calls must stay in this order.
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // FirstOrDefault leaves the permission type null when the cached list has no pt_id
                // equal to p_ptid.
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

				//分页参数
                int pageSize = 10;   //每页显示10条
                int pageIndex = 1;   //当前页码
                try
                {
                    // A missing page parameter makes int.Parse throw, and so does a non-numeric
                    // one; both fall into the catch and give page 1. A value of zero or below,
                    // such as "-3", is clamped to 1 here.
                    pageIndex = int.Parse(Request.QueryString["page"]);  //获取当前页码
                    if (pageIndex <= 0)
                    {
                        pageIndex = 1;
                    }
                }
                catch
                {
                    pageIndex = 1;  //如果类型转换出现异常，将当前页码设置为1
                }
				//查询结果
                IQueryable<s_project> oquery = spcontext.s_project.Where(m => m.type == 0).OrderBy(m => m.sort).ThenBy(m=>m.id);
                //搜索关键字
				ViewBag.keyword = "";
                // The keyword filter is added before counting and paging, so the total and the
                // page contents both reflect the filtered set. The query is already ordered by
                // sort and then id, which gives ToPagedList a fixed order to skip through.
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    var key = Request.Params["keyword"];
                    oquery = oquery.Where(m => m.name.Contains(key));
                    ViewBag.keyword = key;
                }
                //结果数量
                int count = oquery.Count();
                //分页
                var listpaging = oquery.ToPagedList(pageIndex, pageSize);
				
				//--------------------------分页处理
                string forward_url = Request.RawUrl;
                //当第一次打开分页时，如果没有page=1参数，则将参数加入URL地址后面，强制转到分页后的第一条记录
                if (Request.QueryString["page"] == null)
                {
                    //如果URL包含问号，则先附加 & 然后附加 page=1
                    if (forward_url.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        // The URL already has a query string, so page=1 is appended with "&"; for
                        // example, "/x?keyword=a" becomes "/x?keyword=a&page=1".
                        forward_url += "&page=1";
                    }
                    //如果URL不包含 ? 则附加 ?page=1
                    else
                    {
                        forward_url += "?page=1";
                    }
                }
				
				// The pager markup is generated from the same page index, page size and filtered
				// count used for the query above.
				ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(pageIndex, pageSize, count, forward_url);
                ViewBag.count = count;
                // The current page is loaded into a list here because the view renders after the
                // using block has disposed the context.
                ViewBag.list = listpaging.ToList();
                return View();
            }
        } 
		
		
		
		public ActionResult PublicProjectAdd()
        {
            PubVar.AdminViewLogin(HttpContext.Request);
            return View();
        }
		
		/// <summary>
        /// 增加提交
        /// </summary>
        /// <returns></returns>
		[HttpPost]
        [ValidateInput(false)]
		public JsonResult PublicProjectAdd_Action(string name, string banner, decimal oldprice, decimal price, string con,int sort,string fileurl,int pages,string word)
        {
            using (SPContext spcontext = new SPContext())
            {
                try
                {
                    // Authorization is checked before the input so that an expired session gets
                    // the login message and not a validation error.
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    // Only name is checked by isString. All other fields are stored as received.
                    // The new row is given type 0 and school, college and profession ids of 0,
                    // which puts it in the list shown by PublicProject.
                    if (!ValidataCommand.CreateInstance().isString(name))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    //保存
                    spcontext.s_project.Add(new s_project { 
                        name=name,
                        banner=banner,
                        oldPrice=oldprice,
                        price=price,
                        con=con,
						
						type=0,
						schoolId=0,
						collegeId=0,
						professionId=0,
						sort=sort,
						
						filePath=fileurl,
						pages=pages,
						word=word
                    });
                    // SaveChanges returns the number of rows written, so a count above zero means
                    // the insert took place.
                    return Json(spcontext.SaveChanges() > 0 ? new jsonback(true, "添加成功") : new jsonback(false, "添加失败"));
                }
                catch (Exception)
                {
                    // Any exception, including a database failure, is reported as the same generic
                    // error JSON.
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
		
		
		public ActionResult PublicProjectEdit(int id)
        {
            using (SPContext spcontext = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);
                var edit = spcontext.s_project.FirstOrDefault(c => c.id == id);
                if (edit == null)
                {
                    // The redirect does not end the method, so execution continues to View with a
                    // null model.
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(edit);
            }
        }



        /// <summary>
        /// 编辑提交
        /// </summary>
        /// <returns></returns>
		[HttpPost]
        [ValidateInput(false)]
		public JsonResult PublicProjectEdit_Action(int id, string name, string banner, decimal oldprice, decimal price, string con,int sort,string fileurl,int pages,string word)
        {
            using (SPContext spcontext = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    if (!ValidataCommand.CreateInstance().isString(name))
                    {
                        return Json(new jsonback(false, "参数违法"));
                    }
                    //保存
					var model=spcontext.s_project.FirstOrDefault(m=>m.id==id);
					// Only the posted fields are overwritten. The type and the school, college and
					// profession ids keep their stored values.
					if(model!=null){
						model.name=name;
						model.banner=banner;
						model.oldPrice=oldprice;
						model.price=price;
						model.con=con;
						
						model.sort=sort;
						
						
						model.filePath=fileurl;
						
						model.pages=pages;
						model.word=word;
                        // If every posted value equals the stored one, change tracking may find
                        // nothing to write and SaveChanges returns 0, which is then reported as a
                        // failure.
                        return Json(spcontext.SaveChanges() > 0 ? new jsonback(true, "修改成功") : new jsonback(false, "修改失败"));
					}else{
						return Json(new jsonback(false, "记录不存在"));
					}
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
		
		
		
		/// <summary>
        /// 删除单个或多个
        /// </summary>
        /// <returns></returns>
        public JsonResult PublicProjectDel()
        {
            using (SPContext spcontext = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        return Json(new jsonback(false, "登录过期或没有该操作权限"));
                    }
                    string strids = Request.Params["ids"];//传入多个用,分割
                    // The ids come from a comma-separated string such as "3,7,9". An empty result
                    // stops the request before any lookup.
                    int[] ids = StringCommand.CreateInstance().StrsToInts(strids, ',');
                    if (ids.Length == 0)
                    {
                        return Json(new jsonback(false, "编号错误"));
                    }
                    //删除主体
                    foreach (int cud in ids)
                    {
						// Each id is fetched separately, and ids that match no record are skipped
						// without an error.
						s_project model = spcontext.s_project.FirstOrDefault(c => c.id == cud);
                        if (model != null)
                        {
                            spcontext.s_project.Remove(model);
                        }
                    }
					
                    // Every removal is saved in one call. The result counts as success if at least
                    // one record was deleted, so a request in which no id matched reports a
                    // failure.
                    return Json(spcontext.SaveChanges() > 0 ? new jsonback(true, "删除成功") : new jsonback(false, "删除失败"));
                }
                catch (Exception)
                {
                    return Json(new jsonback(false, "系统错误"));
                }
            }
        }
		
		#endregion
		
    }//class_end
}//namespace_end
