/*
 * Holds fixed private settings for the user center helper: an encryption key, the API base address
 * and a debug flag.
 */
using Newtonsoft.Json;
namespace SharePint.Code
{
    //统一用户平台个人中心API帮助类
    public static partial class UserCenterHelper
    {
        //加密密钥

        static readonly string key = "YOUR_API_KEY";
        //API地址
        static readonly string apiUrl = "http://203.0.113.10:8080/api";
        /// <summary>
        /// An int rather than a bool, and readonly, so it can only change by editing this value.
        /// </summary>
        static readonly int debug = 1;//1-debug模式
    }
}
