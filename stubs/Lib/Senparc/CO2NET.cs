// Stands in for Senparc.CO2NET (not served): the object cache, the string/object extensions, the
// site path helper and SystemTime. Local code: the cache is ASP.NET's in-process cache.
using System;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using Newtonsoft.Json;

namespace Senparc.CO2NET.Cache
{
    public static class CacheStrategyFactory
    {
        public static ObjectCacheStrategy GetObjectCacheStrategyInstance() => new ObjectCacheStrategy();
    }

    /// <summary>Keys are used as given (isFullKey is accepted for the callers' form).</summary>
    public class ObjectCacheStrategy
    {
        public T Get<T>(string key, bool isFullKey) => HttpRuntime.Cache.Get(key) is T value ? value : default(T);

        public void Set(string key, object value, TimeSpan expiry, bool isFullKey)
        {
            if (value == null)
                HttpRuntime.Cache.Remove(key);
            else
                HttpRuntime.Cache.Insert(key, value, null, DateTime.UtcNow.Add(expiry), System.Web.Caching.Cache.NoSlidingExpiration);
        }
    }
}

namespace Senparc.CO2NET.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

        public static string ToJson(this object o) => JsonConvert.SerializeObject(o);
    }
}

namespace Senparc.CO2NET.Utilities
{
    public static class ServerUtility
    {
        /// <summary>Maps "~/..." to a file path under the site root (the program's folder outside a site).</summary>
        public static string ContentRootMapPath(string virtualPath) => HostingEnvironment.IsHosted
            ? HostingEnvironment.MapPath(virtualPath)
            : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, virtualPath.TrimStart('~', '/'));
    }

    public static class SystemTime
    {
        public static DateTimeOffset Now => DateTimeOffset.Now;
    }
}
