/*
 * Formats an operation record as one pipe-separated line and hands it to the FileCommand singleton
 * under the 提示 category. Those records therefore share a daily file with Log.Info messages.
 */
using System;

namespace SharePint.Code.PublicCommand
{
    /// <summary>
    /// 操作日志（写入文件日志“提示”类）
    /// </summary>
    public class LogCommand
    {
        private static volatile LogCommand _instance = null;
        private static readonly object LockHelper = new object();

        private LogCommand()
        {

        }

        public static LogCommand CreateInstance()
        {
            if (_instance == null)
            {
                lock (LockHelper) { if (_instance == null) _instance = new LogCommand(); }
            }

            return _instance;
        }

        /// <summary>
        /// 记录操作：操作人、动作、模块、内容、管理员ID
        /// </summary>
        public void AddOrderLog(string actor, string action, string module, string text, int adminId)
        {
            // AddOrderLog("admin","delete","order","id 5",3) writes 【操作日志】admin|delete|order|id
            // 5|管理员ID:3.
            FileCommand.CreateInstance().WriteLog(ErrorType.提示, string.Format("【操作日志】{0}|{1}|{2}|{3}|管理员ID:{4}", actor, action, module, text, adminId));
        }
    }
}
