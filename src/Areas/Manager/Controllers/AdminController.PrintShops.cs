/*
 * Admin actions for managing print shops. PrintShopList and PrintShopInfo render views, while
 * PrintShop_del, PrintShop_qiyong and PrintShop_repwd write a jsonback result to the response
 * instead of returning a view. Each action opens its own SPContext for the length of the request.
 * The JSON actions check PubVar.AdminActionLogin before touching data, and they log any unexpected
 * exception through FileCommand before answering "系统错误". PrintShop_repwd relies on the private
 * CreateResetPassword helper to build the new password.
 */
namespace SharePint.Areas.Manager.Controllers
{
    using SharePint.Context;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.WebPages;
    using SharePint.Code;
    using PagedList;
    using SharePint.Code.PublicCommand;


    public partial class AdminController : Controller
    {
        /// <summary>
        /// 打印店管理
        /// </summary>
        public ActionResult PrintShopList()
        {
            using (var sp = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);

                // The admin and permission models returned here go to the view through ViewBag,
                // and the permission type is looked up in the cached list by
                // permissionmodel.p_ptid.
                var adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);
                var permissionmodel = ToolCommand.CreateInstance().ValidataRoot(HttpContext.Request, adminmodel);
                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel = WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                //每页显示数量
                int pagesize = 15;
                //当前页
                int currentpage = 1;
                // A missing or non-numeric "page" throws in int.Parse and falls back to page 1, as
                // does a zero or negative value.
                try
                {
                    currentpage = int.Parse(Request.QueryString["page"]);
                    if (currentpage <= 0)
                    {
                        currentpage = 1;
                    }
                }
                catch
                {
                    currentpage = 1;
                }


                // The query stays unexecuted while the filters below are chained onto it, so the
                // database only runs it at the Count and paging calls.
                IQueryable<x_printshop> liqulist = from m in sp.x_printshop
                               orderby m.CreatTime descending
                               select m;


                // The value 1000 means "no flag filter"; for example, userflag=0 narrows the list
                // to rows whose Flag is 0. Is<int> rejects non-numeric input before int.Parse can
                // throw.
                ViewBag.userflag = 1000;
                if (!string.IsNullOrEmpty(Request.Params["userflag"]) && Request.Params["userflag"].Is<int>() && int.Parse(Request.Params["userflag"]) != 1000)
                {
                    int userflag = int.Parse(Request.Params["userflag"]);
                    liqulist = (from m in liqulist where m.Flag == userflag select m);
                    ViewBag.userflag = userflag;
                }

                ViewBag.keyword = "";
                //关键词
                if (!string.IsNullOrEmpty(Request.Params["keyword"]))
                {
                    string word = Request.Params["keyword"];
                    // The keyword matches either the shop name or the login user name as a
                    // substring.
                    liqulist = (from m in liqulist where (m.Name.Contains(word) || m.UserName.Contains(word)) select m);

                    ViewBag.keyword = word;
                }
                
                // The total is counted before paging, because the page navigation needs the full
                // filtered count rather than the 15 rows of one page.
                int count = liqulist.Count();
                //显示的数据列表
                IPagedList<x_printshop> list = liqulist.ToPagedList(currentpage, pagesize);
                // The navigation builder receives a URL that always carries a page parameter. For
                // example, "/Manager/Admin/PrintShopList?keyword=a" becomes
                // "...?keyword=a&page=1", and a URL without "?" gets "?page=1".
                string cururl = Request.RawUrl;
                if (Request.QueryString["page"] == null)
                {
                    if (cururl.IndexOf("?", StringComparison.Ordinal) > 0)
                    {
                        cururl += "&page=1";
                    }
                    else
                    {
                        cururl += "?page=1";
                    }
                }

                ViewBag.pagefenyeInnerHtml = PageCommand.CreateInstance().pageNav(currentpage, pagesize, count, cururl);
                ViewBag.count = count;
                // ToList materialises the page while the SPContext is still open, since the view
                // reads it only after the using block has disposed the context.
                ViewBag.list = list.ToList();
                return View();
            }
        }

        /// <summary>
        /// 打印店详情
        /// </summary>
        /// <returns></returns>
        public ActionResult PrintShopInfo()
        {
            using (var sp = new SPContext())
            {
                PubVar.AdminViewLogin(HttpContext.Request);

                ViewBag.adminmodel = ToolCommand.CreateInstance().ValidataAdmin(HttpContext.Request);

                // Any unparsable id triggers a redirect to the error page; the record lookup below
                // still runs with id 0.
                int id = 0;
                try
                {
                    id = int.Parse(Request.QueryString["id"]);
                }
                catch
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                x_printshop model = sp.x_printshop.FirstOrDefault(c => c.Id == id);
                if (model == null)
                {
                    Response.Redirect("/Manager/Admin/Error");
                }
                return View(model);
            }
        }

        /// <summary>
        /// 删除打印店
        /// </summary>
        public void PrintShop_del()
        {
            using (var sp = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        json.write<jsonback>(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }

                    //要删除的ID列表
                    string idlist = Request.Params["ids"];
                    // Ids arrive as a comma-separated string in "ids", and an empty result array
                    // is rejected as a numbering error.
                    int[] array = StringCommand.CreateInstance().StrsToInts(idlist, ',');
                    if (array.Length == 0)
                    {
                        json.write<jsonback>(new jsonback(false, "编号错误"));
                        return;
                    }
                    foreach (int cuid in array)
                    {
                        var model = sp.x_printshop.FirstOrDefault(c => c.Id == cuid);
                        // Ids with no matching row are skipped silently, so a list that mixes
                        // valid and unknown ids deletes only the valid ones.
                        if (model == null) continue;

                        sp.x_printshop.Remove(model);
                    }
                    // All removals are committed by one SaveChanges call. If nothing was affected,
                    // for example because every id was unknown, the action reports "删除失败".
                    if (sp.SaveChanges() <= 0)
                    {
                        json.write<jsonback>(new jsonback(false, "删除失败"));
                        return;
                    }
                    json.write<jsonback>(new jsonback(true, "删除成功"));
                    return;
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "PrintShop_del()-" + ex);
                    json.write<jsonback>(new jsonback(false, "系统错误"));
                }
            }
        }

        /// <summary>
        /// 启用/禁用打印店
        /// </summary>
        public void PrintShop_qiyong()
        {
            using (var sp = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        json.write<jsonback>(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }

                    int id = 0;
                    try
                    {
                        // "currentid" selects the shop, and a missing or non-numeric value is
                        // answered with "参数错误".
                        id = int.Parse(Request.Params["currentid"]);
                    }
                    catch
                    {
                        json.write<jsonback>(new jsonback(false, "参数错误"));
                        return;
                    }

                    var model = sp.x_printshop.FirstOrDefault(c => c.Id == id);
                    if (model == null)
                    {
                        json.write<jsonback>(new jsonback(false, "没有找到数据"));
                        return;
                    }

                    // The new flag value comes directly from "rootid". If it is not numeric,
                    // int.Parse throws and the outer catch logs the error and replies "系统错误".
                    model.Flag = int.Parse(Request.Params["rootid"]);
                    sp.SaveChanges();

                    json.write<jsonback>(new jsonback(true, "修改成功"));
                    return;
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "PrintShop_qiyong()-" + ex);
                    json.write<jsonback>(new jsonback(false, "系统错误"));

                }
            }
        }

        /// <summary>
        /// 重置打印店登录密码
        /// </summary>
        public void PrintShop_repwd()
        {

            using (var sp = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(HttpContext.Request))
                    {
                        json.write<jsonback>(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }

                    int id = 0;
                    try
                    {
                        id = int.Parse(Request.Params["currentid"]);
                    }
                    catch
                    {
                        json.write<jsonback>(new jsonback(false, "参数错误"));
                        return;
                    }

                    var model = sp.x_printshop.FirstOrDefault(c => c.Id == id);
                    if (model == null)
                    {
                        json.write<jsonback>(new jsonback(false, "没有找到数据"));
                        return;
                    }

                    // Only the output of Encrypt's MD5 method is saved in UserPwd. The
                    // 10-character plain password appears only in the success message returned to
                    // the admin.
                    string newpwd = CreateResetPassword(10);
                    model.UserPwd = Encrypt.CreateInstance().MD5(newpwd);
                    sp.SaveChanges();

                    json.write<jsonback>(new jsonback(true, "密码已重置为：" + newpwd));
                    return;
                }
                catch (Exception ex)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "PrintShop_repwd()-" + ex);
                    json.write<jsonback>(new jsonback(false, "系统错误"));

                }
            }
        }

        /// <summary>
        /// 生成随机重置密码
        /// </summary>
        private static string CreateResetPassword(int length)
        {
            // There are 36 possible characters, and 252 is 7 × 36, so bytes 0–251 map onto each
            // character exactly seven times.
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            var sb = new StringBuilder(length);
            var buffer = new byte[1];
            using (var rng = new RNGCryptoServiceProvider())
            {
                // The loop keeps drawing single bytes until the requested length is reached, so it
                // runs at least length times.
                while (sb.Length < length)
                {
                    rng.GetBytes(buffer);
                    // Bytes 252–255 are discarded, because keeping them would favour the first
                    // four characters; for example, byte 40 yields 40 % 36 = 4, which is 'e'.
                    if (buffer[0] >= 252) continue;
                    sb.Append(chars[buffer[0] % chars.Length]);
                }
            }
            return sb.ToString();
        }
    }
}
