/*
 * Serves the back-office pages and AJAX actions for administrator accounts: the add, edit and
 * password pages, plus creating, editing, deleting, enabling or disabling accounts and changing
 * the signed-in administrator's own password. The page actions run PubVar.AdminViewLogin and
 * return a view; the edit page also loads the target account, chosen by the "id" query value, into
 * ViewBag.model. The void actions first check PubVar.AdminActionLogin, then read and validate
 * request parameters and change admininfo rows through their own SPContext. They reply with
 * json.write of a jsonback that carries a success flag and a message. An exception is logged
 * through FileCommand with the method name, and the client is told only "系统错误".
 */
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace SharePint.Areas.Manager.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// 管理员信息添加
        /// </summary>
        /// <returns></returns>
        public ActionResult AdminInfoAdd()
        {
            // The login check runs before the current administrator is read, so the view gets the
            // signed-in account in ViewBag.adminmodel.
            PubVar.AdminViewLogin(Request);
            ViewBag.adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
            return View();
        }
        /// <summary>
        /// 管理员信息修改
        /// </summary>
        /// <returns></returns>
        public ActionResult AdminInfoUpdate()
        {
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                ViewBag.adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                int amid = 0;
                try
                {
                    // A missing or non-numeric id makes int.Parse throw, which sends the browser
                    // to the error page; amid stays 0 in that case.
                    amid = (int.Parse(Request.QueryString["id"]));
                }
                catch { Response.Redirect("/Manager/Admin/Error"); }
                // The account is matched on a_id; null comes back when no row has that id, and
                // that leads to the redirect below.
                admininfo model = db.admininfoes.FirstOrDefault(c => c.a_id == amid);

                if (model == null) { Response.Redirect("/Manager/Admin/Error"); }
                // The edit view reads the account to edit from ViewBag.model, separate from the
                // signed-in account in ViewBag.adminmodel.
                ViewBag.model = model;
                return View();
            }
        }
        /// <summary>
        /// 管理员密码修改
        /// </summary>
        /// <returns></returns>
        public ActionResult AdminPwdUpdate()
        {
            // The page loads no record; the change itself is made by admin_info_updateadminpwd,
            // which finds the account from the request.
            PubVar.AdminViewLogin(Request);
            return View();
        }


        #region 增删改操作
        /// <summary>
        /// 管理员信息添加
        /// </summary>
        public void admin_info_add()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    // Rejects the call before any parameter is read, so an expired or unauthorised
                    // session never reaches the database.
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }

                    string loginname = Request.Params["logintxt"];
                    string password = Request.Params["passwordtxt"];
                    string name = Request.Params["nametxt"];
                    string phone = Request.Params["phonetxt"];
                    // "rows" is the permission ID string, stored unchanged in a_atid.
                    string atids = Request.Params["rows"];
                    // All five values are checked in one call. The length checks below read
                    // .Length on each value, so they run only after this check passes.
                    if (!ValidataCommand.CreateInstance().isString(loginname, password, name, phone, atids))
                    {
                        json.write(new jsonback(false, "参数违法"));
                        return;
                    }
                    // Bounds are inclusive: a 4- or 18-character login passes, while 3 or 19
                    // characters are rejected.
                    if (loginname.Length < 4 || loginname.Length > 18)
                    {
                        json.write(new jsonback(false, "账号请输入4-18位字符"));
                        return;
                    }
                    if (password.Length < 6 || password.Length > 18)
                    {
                        json.write(new jsonback(false, "密码请输入6-18位字符"));
                        return;
                    }
                    if (name.Length < 2 || name.Length > 10)
                    {
                        json.write(new jsonback(false, "名称请输入2-10位字符"));
                        return;
                    }
                    // Phone has only an upper bound in this method.
                    if (phone.Length > 20)
                    {
                        json.write(new jsonback(false, "联系电话请输入20字符以内"));
                        return;
                    }
                    // The MD5 of the password is stored, not the text. New accounts start enabled
                    // (a_qiyong true), are stamped with server time, and get a_ciid 0.
                    db.admininfoes.Add(new admininfo() { a_loginname = loginname, a_password = Encrypt.CreateInstance().MD5(password), a_phone = phone, a_qiyong = true, a_time = DateTime.Now, a_atid = atids, a_ciid = 0, a_name = name });
                    // SaveChanges returns the number of rows written, so a result of zero means
                    // the insert did not happen.
                    if (db.SaveChanges() <= 0)
                    {
                        json.write(new jsonback(false, "添加失败"));
                        return;
                    }
                    json.write(new jsonback(true, "添加成功"));
                    return;
                }
                catch (Exception er)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "admin_info_add()-" + er.ToString());
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }
        /// <summary>
        /// 管理员信息修改
        /// </summary>
        public void admin_info_update()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    //获取登录管理员
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                    // currentid names the account being edited. adminmodel is the account making
                    // the edit, and the two are compared below to stop an administrator from
                    // changing their own permissions.
                    string cids = Request.Params["currentid"];
                    string name = Request.Params["nametxt"];
                    string phone = Request.Params["phonetxt"];
                    string atids = Request.Params["rows"];//权限ID串
                    if (!ValidataCommand.CreateInstance().isString(cids, name, phone, atids))
                    {
                        json.write(new jsonback(false, "参数违法"));
                        return;
                    }
                    if (name.Length < 2 || name.Length > 10)
                    {
                        json.write(new jsonback(false, "名称请输入2-10位字符"));
                        return;
                    }
                    if (phone.Length > 20)
                    {
                        json.write(new jsonback(false, "联系电话请输入20字符以内"));
                        return;
                    }
                    // cids must be numeric and not "0" before int.Parse runs; for example, "12"
                    // gives cid 12, while "0" or "a1" stop here.
                    if (!ValidataCommand.CreateInstance().isNum(cids) || cids == "0")
                    {
                        json.write(new jsonback(false, "参数错误"));
                        return;
                    }
                    int cid = int.Parse(cids);
                    admininfo _model = db.admininfoes.FirstOrDefault(c => c.a_id == cid);
                    // When no row matches, nothing is changed and the method falls through to the
                    // final success reply.
                    if (_model != null)
                    {
                        // The account whose login name is "administrator" keeps every permission:
                        // the submitted rows value is ignored and a_atid is rebuilt from the
                        // permission table.
                        if (_model.a_loginname == "administrator")
                        {
                            //编辑管理员账号信息
                            List<permissioninfo> models = db.permissioninfoes.Where(m => m.p_id > 0).OrderBy(m => m.p_id).ToList();//保证权限升序
                            // For example, permissions 1, 2 and 5 build "1,2,5,", and TrimEnd
                            // removes the trailing comma to give "1,2,5"; an empty table gives an
                            // empty string.
                            StringBuilder sb = new StringBuilder();
                            foreach (permissioninfo model in models)
                            {
                                sb.Append(model.p_id + ",");
                            }
                            _model.a_name = name;
                            _model.a_phone = phone;
                            _model.a_ciid = 0;
                            _model.a_atid = sb.ToString().TrimEnd(',');
                            if (db.SaveChanges() <= 0)
                            {
                                json.write(new jsonback(false, "修改失败"));
                                return;
                            }
                        }
                        else
                        {
                            //编辑普通管理员账户信息
                            if (adminmodel.a_id == _model.a_id)
                            {
                                // This branch handles an editor changing their own account: name
                                // and phone are saved and a_atid is left as it was.
                                _model.a_name = name;
                                _model.a_phone = phone;
                                _model.a_ciid = 0;
                                if (db.SaveChanges() <= 0)
                                {
                                    json.write(new jsonback(false, "修改失败"));
                                    return;
                                }
                                // Returns here with its own message so the caller learns that the
                                // permission part of the request was not applied.
                                json.write(new jsonback(true, "个人权限不能修改，其他信息修改成功"));
                                return;
                            }
                            _model.a_name = name;
                            _model.a_phone = phone;
                            _model.a_ciid = 0;
                            // For any other administrator's account, the submitted permission
                            // string is taken as is.
                            _model.a_atid = atids;
                            if (db.SaveChanges() <= 0)
                            {
                                json.write(new jsonback(false, "修改失败"));
                                return;
                            }
                        }
                    }
                    json.write(new jsonback(true, "修改成功"));
                    return;
                }
                catch (Exception er)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "admin_info_update()-" + er.ToString());
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }
        /// <summary>
        /// 管理员信息删除
        /// </summary>
        public void admin_info_del()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    string ids = Request.Params["ids"];
                    // StrsToInts splits ids on commas; an empty result ends the call with "编号错误".
                    int[] cids = StringCommand.CreateInstance().StrsToInts(ids, ',');
                    if (cids.Length == 0)
                    {
                        json.write(new jsonback(false, "编号错误"));
                        return;
                    }
                    // Each id is looked up separately, and ids with no matching row are skipped.
                    foreach (int cuid in cids)
                    {
                        admininfo model = db.admininfoes.FirstOrDefault(c => c.a_id == cuid);
                        // a_id 10001 is protected. If it appears anywhere in the list, the method
                        // returns before SaveChanges, so removals already queued for earlier ids
                        // are not saved either.
                        if (model != null && model.a_id == 10001)
                        {
                            json.write(new jsonback(false, "系统设定无法删除超级管理员")); return;
                        }
                        if (model != null)
                            db.admininfoes.Remove(model);
                    }
                    // Zero rows here means none of the ids matched an account.
                    if (db.SaveChanges() <= 0)
                    {
                        json.write(new jsonback(false, "删除失败"));
                        return;
                    }

                    json.write(new jsonback(true, "删除成功"));
                    return;
                }
                catch (Exception er)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "admin_info_del()-" + er.ToString());
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }
        /// <summary>
        /// 管理员开启禁用
        /// </summary>
        public void admin_info_qiyong()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }
                    int cuid = 0;
                    try
                    {
                        // A missing or non-integer currentid makes int.Parse throw. It is caught
                        // locally, so the reply is "参数错误" and no log entry is written.
                        cuid = int.Parse(Request.Params["currentid"]);
                    }
                    catch
                    {
                        json.write(new jsonback(false, "参数错误"));
                        return;
                    }
                    admininfo model = db.admininfoes.FirstOrDefault(c => c.a_id == cuid);
                    if (model == null)
                    {
                        json.write(new jsonback(false, "没有找到数据"));
                        return;
                    }
                    // This is the same protected id, 10001, as in the delete action.
                    if (model.a_id == 10001)
                    {
                        json.write(new jsonback(false, "系统设定管理员账户状态不能修改"));
                        return;
                    }
                    // Only the exact string "true" enables the account; any other value, including
                    // a missing one, disables it.
                    model.a_qiyong = (Request.Params["rootid"] == "true" ? true : false);
                    // The row count from SaveChanges is not read here, so success is reported
                    // whenever no exception is thrown.
                    db.SaveChanges();
                    json.write(new jsonback(true, "修改成功"));
                    return;
                }
                catch (Exception er)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "admin_info_qiyong()-" + er.ToString());
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }

            }
        }
        /// <summary>
        /// 管理员修改自己密码
        /// </summary>
        public void admin_info_updateadminpwd()
        {
            using (SPContext db = new SPContext())
            {
                try
                {
                    if (!PubVar.AdminActionLogin(Request))
                    {
                        json.write(new jsonback(false, "登录过期或没有该操作权限"));
                        return;
                    }

                    // The account comes from the request rather than from a parameter, so this
                    // action only ever changes the signed-in administrator's password.
                    admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                    //原始密码
                    string oldpwd = Request.Params["oldpwd"];
                    //修改后的密码
                    string newpwd = Request.Params["newpwd"];
                    //修改后的密码确认
                    string confirmpwd = Request.Params["confirmpwd"];
                    if (!ValidataCommand.CreateInstance().isString(oldpwd, newpwd, confirmpwd))
                    {
                        json.write(new jsonback(false, "参数违法"));
                        return;
                    }
                    // The plain texts are compared before hashing; a mismatch ends the call
                    // without touching the database.
                    if (newpwd != confirmpwd)
                    {
                        json.write(new jsonback(false, "新密码与确认密码不一致"));
                        return;
                    }
                    string md5oldpwd = Encrypt.CreateInstance().MD5(oldpwd);
                    // confirmpwd equals newpwd at this point, so hashing either gives the same
                    // value.
                    string md5newpwd = Encrypt.CreateInstance().MD5(confirmpwd);
                    // The old password is checked against the hash held on the account returned by
                    // ValidataAdmin, not on the row reloaded below.
                    if (adminmodel.a_password != md5oldpwd)
                    {
                        json.write(new jsonback(false, "旧密码错误"));
                        return;
                    }
                    // The row is reloaded through db because SaveChanges only writes entities
                    // tracked by this context.
                    admininfo _model = db.admininfoes.FirstOrDefault(m => m.a_id == adminmodel.a_id);
                    if (_model != null)
                    {
                        // If no row is found, nothing is assigned, SaveChanges returns zero and
                        // the reply is "密码更新失败".
                        _model.a_password = md5newpwd;
                    }
                    if (db.SaveChanges() <= 0)
                    {
                        json.write(new jsonback(false, "密码更新失败"));
                        return;
                    }
                    json.write(new jsonback(true, "密码更新成功"));
                    return;
                }
                catch (Exception er)
                {
                    FileCommand.CreateInstance().WriteLog(ErrorType.后台command错误, "admin_info_updateadminpwd()-" + er.ToString());
                    json.write(new jsonback(false, "系统错误"));
                    return;
                }
            }
        }
        #endregion

    }
}
