/*
 * Finds the signed-in administrator from two DES-encrypted cookies, then checks that
 * administrator's permission list against cached permission records for the current request path.
 * ValidataAdmin runs first, and its result feeds ValidataRootCommand (exact match on an action
 * path) or ValidataRoot (substring match on a page URL). CreateInstance hands out one shared
 * instance.
 */
using System;
using System.Linq;
using System.Web;
using SharePint.Context;

namespace SharePint.Code
{
    public class ToolCommand
    {
        /// <summary>
        /// Marked volatile so the unlocked null check in CreateInstance sees an instance another
        /// thread has fully built.
        /// </summary>
        private static volatile ToolCommand _instance = null;
        private static readonly object LockHelper = new object();

        private ToolCommand()
        {

        }

        public static ToolCommand CreateInstance()
        {
            if (_instance == null)
            {
                // The second check inside the lock stops two threads that both passed the outer
                // check from each creating an instance.
                lock (LockHelper) { if (_instance == null) _instance = new ToolCommand(); }
            }

            return _instance;
        }

        /// <summary>
        /// 验证管理员账号密码
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public admininfo ValidataAdmin(HttpRequestBase request)
        {
            using (var context = new SPContext())
            {
                try
                {
                    var a_id = PublicCommand.Encrypt.CreateInstance().MD5("AdminId");
                    var a_name = PublicCommand.Encrypt.CreateInstance().MD5("AdminName");

                    // Cookie names are MD5 hashes of fixed labels, and a missing or empty cookie
                    // means not signed in.
                    if (request.Cookies[a_id] == null || request.Cookies[a_name] == null)
                    {
                        return null;
                    }

                    if (request.Cookies[a_id].Value == "" || request.Cookies[a_name].Value == "")
                    {
                        return null;
                    }

                    var aid = PublicCommand.Encrypt.CreateInstance().DecryptDES(request.Cookies[a_id].Value);
                    var loginname = PublicCommand.Encrypt.CreateInstance().DecryptDES(request.Cookies[a_name].Value);

                    // A failed decryption or a non-numeric id throws and is caught below, so any
                    // bad cookie gives null instead of an error.
                    var id = Int32.Parse(aid);
                    // The id and the login name must match the same row.
                    var admin = context.admininfoes.FirstOrDefault(c => c.a_id == id && c.a_loginname == loginname);
                    return admin;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 验证管理员是否具有该执行权限
        /// </summary>
        /// <returns></returns>
        public permissioninfo ValidataRootCommand(System.Web.HttpRequestBase request, admininfo admin)
        {
            string rooturl = request.CurrentExecutionFilePath;
            // Equality with the execution path, skipping entries whose p_zhixing is empty.
            var permissioninfo = WebCache.CreateInstance().Getpermissioninfo().FirstOrDefault(c => c.p_zhixing != "" && rooturl == c.p_zhixing);
            // A path with no permission record gives null, the same result as a denied one.
            if (permissioninfo == null) { return null; }
            // a_atid is a comma-separated id list, so "1,4,7" passes for p_id 4 and fails for 5.
            if (!PublicCommand.StringCommand.CreateInstance().StrsToInts(admin.a_atid, ',').Contains(permissioninfo.p_id))
            {
                return null;
            }

            return permissioninfo;
        }

        /// <summary>
        /// 验证管理员是否具有该页面访问权限
        /// </summary>
        /// <returns></returns>
        public permissioninfo ValidataRoot(System.Web.HttpRequestBase request, admininfo admin)
        {
            string rooturl = request.CurrentExecutionFilePath;
            // Substring match, so p_url "/Admin/User" matches "/Admin/User/Edit.aspx". The first
            // matching cached entry is used, even if a longer one also fits.
            var permissioninfo = WebCache.CreateInstance().Getpermissioninfo().FirstOrDefault(c => c.p_url != "" && rooturl.Contains(c.p_url));
            if (permissioninfo == null) { return null; }
            if (!PublicCommand.StringCommand.CreateInstance().StrsToInts(admin.a_atid, ',').Contains(permissioninfo.p_id))
            {
                return null;
            }

            return permissioninfo;
        }

    }
}
