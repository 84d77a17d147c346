/*
 * Serves permission categories and permission items from the data cache, queries SPContext for a
 * list ordered by id on a cache miss, and stores that list under its key. GetSysConfig returns a
 * fixed certificate file name, and MemoryCacheManager empties the whole HttpRuntime cache.
 */
using System.Collections.Generic;
using System.Linq;
using SharePint.Context;

namespace SharePint.Code
{
    /// <summary>
    /// 后台权限数据缓存
    /// </summary>
    public class WebCache
    {
        /// <summary>
        /// volatile makes the double-checked lock in CreateInstance see a fully built instance from
        /// other threads.
        /// </summary>
        private static volatile WebCache _instance = null;
        private static readonly object LockHelper = new object();

        internal const string PermissionTypeKey = "WebCache.permissiontype";
        internal const string PermissionInfoKey = "WebCache.permissioninfo";

        private WebCache()
        {

        }

        public static WebCache CreateInstance()
        {
            if (_instance == null)
            {
                // The second null test inside the lock stops two threads that both passed the
                // first test from each making an instance.
                lock (LockHelper) { if (_instance == null) _instance = new WebCache(); }
            }

            return _instance;
        }

        /// <summary>
        /// 权限分类
        /// </summary>
        public List<permissiontype> Getpermissiontype()
        {
            var list = DataCache.GetCache(PermissionTypeKey) as List<permissiontype>;
            // Two requests that miss at the same time both query and both store, and the later
            // store wins.
            if (list == null)
            {
                using (var db = new SPContext())
                {
                    // Without proxies the entities are plain objects, with no lazy loading that
                    // would reach back to the context after it is disposed.
                    db.Configuration.ProxyCreationEnabled = false;
                    list = db.permissiontypes.OrderBy(m => m.pt_id).ToList();
                }
                DataCache.SetCache(PermissionTypeKey, list);
            }
            return list;
        }

        /// <summary>
        /// 权限项
        /// </summary>
        public List<permissioninfo> Getpermissioninfo()
        {
            var list = DataCache.GetCache(PermissionInfoKey) as List<permissioninfo>;
            if (list == null)
            {
                using (var db = new SPContext())
                {
                    db.Configuration.ProxyCreationEnabled = false;
                    list = db.permissioninfoes.OrderBy(m => m.p_id).ToList();
                }
                DataCache.SetCache(PermissionInfoKey, list);
            }
            return list;
        }

        /// <summary>
        /// 系统配置：微信支付证书文件名（~/Config/ 下）
        /// </summary>
        public SysConfig GetSysConfig()
        {
            // Builds a new object on every call with a fixed name; nothing is read from storage or
            // the cache.
            return new SysConfig { WxPayCert = "apiclient_cert.p12" };
        }
    }

    public class SysConfig
    {
        public string WxPayCert { get; set; }
    }

    /// <summary>
    /// 清除应用缓存
    /// </summary>
    public class MemoryCacheManager
    {
        private static readonly MemoryCacheManager Instance = new MemoryCacheManager();

        public static MemoryCacheManager CreateInstance()
        {
            return Instance;
        }

        public void Clear()
        {
            var cache = System.Web.HttpRuntime.Cache;
            var keys = new List<string>();
            // All keys are gathered before any removal, so the loop does not change the cache it
            // is enumerating.
            foreach (System.Collections.DictionaryEntry entry in cache)
            {
                keys.Add((string)entry.Key);
            }
            keys.ForEach(k => cache.Remove(k));
        }
    }
}
