// The global namespace PublicCommand: the files that say `using PublicCommand;` and the controllers
// that write PublicCommand.X (outside namespace SharePint.Code) bind here. The classes are the same
// ones as in SharePint.Code.PublicCommand.
namespace PublicCommand
{
    /// <summary>
    /// 日志类别（与 SharePint.Code.PublicCommand.ErrorType 同值）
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

    public class FileCommand : SharePint.Code.PublicCommand.FileCommand { }

    public class PageCommand : SharePint.Code.PublicCommand.PageCommand { }

    public class ValidataCommand : SharePint.Code.PublicCommand.ValidataCommand { }

    public class StringCommand : SharePint.Code.PublicCommand.StringCommand { }

    /// <summary>
    /// 公共参数（只作 using static 的目标）
    /// </summary>
    public static class CommonPara { }

    /// <summary>
    /// 信息日志
    /// </summary>
    public static class Log
    {
        public static void Info(string message)
        {
            SharePint.Code.PublicCommand.FileCommand.CreateInstance().WriteLog(SharePint.Code.PublicCommand.ErrorType.提示, message);
        }
    }
}
