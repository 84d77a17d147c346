/*
 * Appends timestamped lines to one log file per category and per day under App_Data, through a
 * lazily created singleton that both WriteLog overloads share. The overload taking the
 * global-namespace ErrorType maps onto this enum by integer value, so the two enums must keep
 * their members in the same order.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace SharePint.Code.PublicCommand
{
    /// <summary>
    /// 日志类别（每类一个日志文件夹）
    /// </summary>
    public enum ErrorType
    {
        其他,
        后台command错误,
        微信支付错误,
        微信支付返回错误,
        错误日志,
        Api方法错误,
        订单,
        短信接口错误,
        文印,
        提示,
        快印服务,
        函数
    }

    /// <summary>
    /// 文件日志：App_Data/Log/{类别}/{yyyy-MM-dd}.log
    /// </summary>
    public class FileCommand
    {
        private static volatile FileCommand _instance = null;
        private static readonly object LockHelper = new object();

        protected FileCommand()
        {

        }

        public static FileCommand CreateInstance()
        {
            if (_instance == null)
            {
                lock (LockHelper) { if (_instance == null) _instance = new FileCommand(); }
            }

            return _instance;
        }

        /// <summary>
        /// 写日志
        /// </summary>
        public void WriteLog(ErrorType type, string message)
        {
            // MapPath gives null outside a hosted web app, so the fallback builds App_Data under
            // the application base directory.
            string root = HostingEnvironment.MapPath("~/App_Data") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            string folder = Path.Combine(root, "Log", type.ToString());
            // The same lock that guards creation also serialises writes, so concurrent callers in
            // this process don't collide on one file.
            lock (LockHelper)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}{2}", DateTime.Now, message, Environment.NewLine));
            }
        }

        /// <summary>
        /// 写日志（全局 PublicCommand.ErrorType）
        /// </summary>
        public void WriteLog(global::PublicCommand.ErrorType type, string message)
        {
            // The cast goes through int, so member 6 (订单) in the global enum becomes member 6
            // here.
            WriteLog((ErrorType)(int)type, message);
        }
    }
}
