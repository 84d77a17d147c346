// Stands in for the shared types of the Senparc.Weixin SDK (not served): the return codes, the
// language choice, the trace log and the common JSON result of the WeChat APIs. Local code.
using System;
using System.IO;
using Senparc.CO2NET.Utilities;

namespace Senparc.Weixin
{
    /// <summary>errcode of the WeChat APIs (0 = success); other codes are kept as numbers.</summary>
    public enum ReturnCode
    {
        请求成功 = 0
    }

    public enum Language
    {
        zh_CN
    }

    public static class WeixinTrace
    {
        /// <summary>Appends one line to ~/App_Data/WeixinTrace.log.</summary>
        public static void Log(string format, params object[] args)
        {
            LocalFiles.AppendLine("~/App_Data/WeixinTrace.log", string.Format(format, args));
        }
    }

    /// <summary>Files that the replacement writes under the site (folders made as needed).</summary>
    internal static class LocalFiles
    {
        public static string MapPath(string virtualPath)
        {
            string path = ServerUtility.ContentRootMapPath(virtualPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public static void AppendLine(string virtualPath, string line)
        {
            lock (typeof(LocalFiles))
                File.AppendAllText(MapPath(virtualPath), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
        }
    }
}

namespace Senparc.Weixin.Entities
{
    /// <summary>Common answer of the WeChat APIs: {"errcode":0,"errmsg":"ok"}.</summary>
    public class WxJsonResult
    {
        public ReturnCode errcode { get; set; }
        public string errmsg { get; set; }
        public int ErrorCodeValue => (int)errcode;
    }
}
