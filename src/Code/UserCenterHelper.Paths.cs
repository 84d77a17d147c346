namespace SharePint.Code
{
    public static partial class UserCenterHelper
    {
        /// <summary>
        /// 打印平台接口地址（与 UserCenterHelper.25 的平台地址相同）
        /// </summary>
        private static readonly string pathurl = "http://api.print-platform.example/";
    }
}
