using System;
using System.Web;

namespace SharePint.Code
{
    /// <summary>
    /// Wraps the process-wide HttpRuntime.Cache shared by all requests. Entries can be evicted at
    /// any time, so GetCache may return null for a key that was set.
    /// </summary>
    public class DataCache
    {
        /// <summary>
        /// 根据键，获取指定的缓存
        /// </summary>
        /// <param name="CacheKey"></param>
        /// <returns>返回对象，可强制转换为相应类型</returns>
        public static object GetCache(string CacheKey)
        {
            var objCache = HttpRuntime.Cache;
            return objCache[CacheKey];
        }
        /// <summary>
        /// 写入指定的缓存
        /// </summary>
        /// <param name="CacheKey"></param>
        /// <param name="objObject"></param>
        public static void SetCache(string CacheKey, Object objObject)
        {
            var objCache = HttpRuntime.Cache;
            objCache.Insert(CacheKey, objObject);
        }
        /// <summary>
        /// 设置缓存
        /// </summary>
        /// <param name="CacheKey"></param>
        /// <param name="objObject"></param>
        /// <param name="absoluteExpiration"></param>
        /// <param name="slidingExpiration"></param>
        public static void SetCache(string CacheKey, Object objObject, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            var objCache = HttpRuntime.Cache;
            // Insert replaces any entry under the same key. Only one expiration may be real: pass
            // Cache.NoAbsoluteExpiration or Cache.NoSlidingExpiration for the other, or Insert
            // throws.
            objCache.Insert(CacheKey, objObject, null, absoluteExpiration, slidingExpiration);
        }
    }
}
