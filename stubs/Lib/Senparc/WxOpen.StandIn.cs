// STAND-IN for the mini-program login call of Senparc.Weixin.WxOpen (not served; WeChat's
// sns/jscode2session). Nothing leaves this machine. The tester, acting as the mini program, chooses
// the user: code = "openid" (anything after a "|" is ignored). The answer: that openid,
// unionid = "union_" + openid, session_key = Base64(MD5(UTF-8 bytes of the code)), so the tester can
// encrypt the user data with it. An empty code answers errcode 40029 (invalid code).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Senparc.Weixin.WxOpen.AdvancedAPIs.Sns
{
    public class JsCode2JsonResult
    {
        public ReturnCode errcode { get; set; }
        public string errmsg { get; set; }
        public string openid { get; set; }
        public string session_key { get; set; }
        public string unionid { get; set; }
    }

    public static class SnsApi
    {
        public static JsCode2JsonResult JsCode2Json(string appId, string secret, string jsCode)
        {
            string openId = (jsCode ?? "").Split('|')[0].Trim();
            if (openId == "")
                return new JsCode2JsonResult { errcode = (ReturnCode)40029, errmsg = "invalid code" };
            using (var md5 = MD5.Create())
                return new JsCode2JsonResult
                {
                    errcode = ReturnCode.请求成功, errmsg = "ok", openid = openId, unionid = "union_" + openId,
                    session_key = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(jsCode)))
                };
        }
    }
}
