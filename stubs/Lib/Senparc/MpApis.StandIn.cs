// STAND-IN for the WeChat official-account server APIs that Senparc.Weixin.MP (not served) calls:
// access token, user info, web sign-in (OAuth), customer-service messages, media download, QR codes,
// JS-SDK ticket, menu. Nothing leaves this machine. What is sent is recorded, one line each, in
// ~/App_Data/WeixinStandIn.log; the answers have the shape the callers read.
// Sign-in: GetAuthorizeUrl leads to the page /wx-signin.html, where the tester gives the openid,
// nickname and whether that user follows the account; the page returns to the project's redirect_uri
// with code = "openid|nickname|1" (1 follows, 0 does not; nickname and flag may be left out).
// The access token of that sign-in is the code itself; unionid = "union_" + openid.
// UserApi.Info answers from what sign-in and the subscribe/unsubscribe messages told it; each user's
// avatar (headimgurl) is an address on the host wx-avatar.example, which the stand-in server draws.
// QR codes: a plain picture holding the scene id as text (not a scannable code), drawn into
// ~/Upload/wxqrcode/{ticket}.png; GetShowQrCodeUrl gives its address under the Domain setting.
// Media: MediaApi.Get writes the picture the tester put at ~/App_Data/WxMedia/{mediaId}.jpg.
// JS-SDK: the jsapi_ticket is a fixed local one; the signature over it is computed for real.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Senparc.NeuChar.Entities;
using Senparc.Weixin.Entities;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;
using Senparc.Weixin.MP.AdvancedAPIs.QrCode;
using Senparc.Weixin.MP.AdvancedAPIs.User;
using Senparc.Weixin.MP.Entities.Menu;

namespace Senparc.Weixin
{
    internal static class StandInLog
    {
        public static void Record(string api, object sent) =>
            LocalFiles.AppendLine("~/App_Data/WeixinStandIn.log", api + " " + JsonConvert.SerializeObject(sent));

        public static WxJsonResult Ok() => new WxJsonResult { errcode = ReturnCode.请求成功, errmsg = "ok" };
    }

    /// <summary>Users known to the stand-in: nickname and whether they follow the account.</summary>
    internal static class WeixinUsers
    {
        private static readonly Dictionary<string, (string nickname, bool follows)> Users = new Dictionary<string, (string, bool)>();

        /// <summary>Reads a sign-in code "openid|nickname|1"; null when it names no openid.</summary>
        public static string SignIn(string code)
        {
            string[] parts = (code ?? "").Split('|');
            if (parts[0].Trim() == "")
                return null;
            lock (Users)
                Users[parts[0]] = (parts.Length > 1 && parts[1] != "" ? parts[1] : parts[0], parts.Length < 3 || parts[2] != "0");
            return parts[0];
        }

        public static void SetFollows(string openId, bool follows)
        {
            lock (Users)
                Users[openId] = (Users.TryGetValue(openId, out var user) ? user.nickname : openId, follows);
        }

        /// <summary>The user's avatar address; the stand-in server (through the proxy setting) answers it with a picture.</summary>
        public static string Avatar(string openId) => "http://wx-avatar.example/mmopen/" + Uri.EscapeDataString(openId ?? "") + "/132";

        public static (string nickname, bool follows) Get(string openId)
        {
            lock (Users)
                return Users.TryGetValue(openId ?? "", out var user) ? user : (openId, false);
        }
    }
}

namespace Senparc.Weixin.MP
{
    public enum OAuthScope
    {
        snsapi_base,
        snsapi_userinfo
    }

    public enum QrCode_ActionName
    {
        QR_SCENE
    }
}

namespace Senparc.Weixin.MP.Containers
{
    public static class AccessTokenContainer
    {
        public static string GetAccessToken(string appId, bool getNewToken = false) => "standin_access_token_" + appId;

        /// <summary>Another account given by appId and appSecret (a print shop's): its token, as for the site's own.</summary>
        public static string TryGetAccessToken(string appId, string appSecret, bool getNewToken = false) => GetAccessToken(appId, getNewToken);
    }
}

namespace Senparc.Weixin.MP.AdvancedAPIs.User
{
    public class UserInfoJson
    {
        public int subscribe { get; set; }
        public string nickname { get; set; }
        public int sex { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string province { get; set; }
        public string headimgurl { get; set; }
        public string unionid { get; set; }
    }
}

namespace Senparc.Weixin.MP.AdvancedAPIs.OAuth
{
    public class OAuthAccessTokenResult : WxJsonResult
    {
        public string access_token { get; set; }
        public string openid { get; set; }
    }

    public class OAuthUserInfo
    {
        public string openid { get; set; }
        public string nickname { get; set; }
        public int sex { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string headimgurl { get; set; }
        public string unionid { get; set; }
    }
}

namespace Senparc.Weixin.MP.AdvancedAPIs.QrCode
{
    public class CreateQrCodeResult
    {
        public string ticket { get; set; }
    }
}

namespace Senparc.Weixin.MP.AdvancedAPIs
{
    public static class UserApi
    {
        public static UserInfoJson Info(string accessTokenOrAppId, string openId, Language lang = Language.zh_CN)
        {
            var user = WeixinUsers.Get(openId);
            return new UserInfoJson
            {
                subscribe = user.follows ? 1 : 0, nickname = user.nickname, sex = 0,
                city = "", country = "", province = "", headimgurl = WeixinUsers.Avatar(openId), unionid = "union_" + openId
            };
        }
    }

    public static class OAuthApi
    {
        public static string GetAuthorizeUrl(string appId, string redirectUrl, string state, OAuthScope scope) =>
            "/wx-signin.html?appid=" + HttpUtility.UrlEncode(appId) + "&redirect_uri=" + HttpUtility.UrlEncode(redirectUrl) +
            "&response_type=code&scope=" + scope + "&state=" + HttpUtility.UrlEncode(state);

        public static OAuthAccessTokenResult GetAccessToken(string appId, string secret, string code, string grantType = "authorization_code")
        {
            string openId = WeixinUsers.SignIn(code);
            return openId == null
                ? new OAuthAccessTokenResult { errcode = (ReturnCode)40029, errmsg = "invalid code" }
                : new OAuthAccessTokenResult { errcode = ReturnCode.请求成功, errmsg = "ok", access_token = code, openid = openId };
        }

        public static OAuthUserInfo GetUserInfo(string oauthAccessToken, string openId)
        {
            return new OAuthUserInfo
            {
                openid = openId, nickname = WeixinUsers.Get(openId).nickname, sex = 0,
                province = "", city = "", country = "", headimgurl = WeixinUsers.Avatar(openId), unionid = "union_" + openId
            };
        }
    }

    public static class CustomApi
    {
        public static WxJsonResult SendText(string accessTokenOrAppId, string openId, string content, int timeOut = 10000, string kfAccount = "")
        {
            StandInLog.Record("CustomApi.SendText", new { touser = openId, msgtype = "text", text = new { content } });
            return StandInLog.Ok();
        }

        public static WxJsonResult SendNews(string accessTokenOrAppId, string openId, List<Article> articles, int timeOut = 10000, string kfAccount = "")
        {
            StandInLog.Record("CustomApi.SendNews", new { touser = openId, msgtype = "news", news = new { articles } });
            return StandInLog.Ok();
        }
    }

    public static class MediaApi
    {
        /// <summary>Writes ~/App_Data/WxMedia/{mediaId}.jpg, or WeChat's error JSON when there is none.</summary>
        public static void Get(string accessTokenOrAppId, string mediaId, Stream stream)
        {
            StandInLog.Record("MediaApi.Get", new { media_id = mediaId });
            string path = LocalFiles.MapPath("~/App_Data/WxMedia/" + Path.GetFileName(mediaId ?? "") + ".jpg");
            byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : Encoding.UTF8.GetBytes("{\"errcode\":40007,\"errmsg\":\"invalid media_id\"}");
            stream.Write(data, 0, data.Length);
        }
    }

    public static class QrCodeApi
    {
        public static CreateQrCodeResult Create(string accessTokenOrAppId, int expireSeconds, int sceneId, QrCode_ActionName actionName = QrCode_ActionName.QR_SCENE)
        {
            string ticket = "scene_" + sceneId + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            StandInLog.Record("QrCodeApi.Create", new { expire_seconds = expireSeconds, action_name = actionName.ToString(), scene_id = sceneId, ticket });
            using (var image = new Bitmap(430, 430))
            using (var graphics = Graphics.FromImage(image))
            using (var font = new Font(FontFamily.GenericSansSerif, 20))
            {
                graphics.Clear(Color.White);
                graphics.DrawRectangle(new Pen(Color.Black, 10), 5, 5, 420, 420);
                graphics.DrawString("QR (stand-in)\nscene " + sceneId, font, Brushes.Black, 40, 170);
                image.Save(LocalFiles.MapPath("~/Upload/wxqrcode/" + ticket + ".png"), ImageFormat.Png);
            }
            return new CreateQrCodeResult { ticket = ticket };
        }

        public static string GetShowQrCodeUrl(string ticket) =>
            ConfigurationManager.AppSettings["Domain"] + "/Upload/wxqrcode/" + HttpUtility.UrlEncode(ticket) + ".png";
    }
}

namespace Senparc.Weixin.MP.CommonAPIs
{
    public static class CommonApi
    {
        /// <summary>Local: the full menu as WeChat's menu JSON (a parent with sub-buttons keeps only its name).</summary>
        public static GetMenuResult GetMenuFromJsonResult(GetMenuResultFull resultFull, ButtonGroupBase buttonGroupBase)
        {
            MenuFull_RootButton Convert(MenuFull_RootButton b) => b.sub_button != null && b.sub_button.Count > 0
                ? new MenuFull_RootButton { name = b.name, sub_button = b.sub_button.Select(Convert).ToList() }
                : new MenuFull_RootButton { type = b.type, name = b.name, key = b.key, url = b.url, appid = b.appid, pagepath = b.pagepath, media_id = b.media_id };
            buttonGroupBase.button = resultFull.menu.button.Select(Convert).ToList();
            return new GetMenuResult { menu = buttonGroupBase };
        }

        public static WxJsonResult CreateMenu(string accessTokenOrAppId, ButtonGroupBase buttonData, int timeOut = 10000)
        {
            StandInLog.Record("CommonApi.CreateMenu", buttonData);
            return StandInLog.Ok();
        }
    }
}

namespace Senparc.Weixin.MP.Helpers
{
    public class JsSdkUiPackage
    {
        public string AppId { get; set; }
        public string Timestamp { get; set; }
        public string NonceStr { get; set; }
        public string Signature { get; set; }
    }

    public static class JSSDKHelper
    {
        /// <summary>Local: 32 random hex characters.</summary>
        public static string GetNoncestr() => Guid.NewGuid().ToString("N").ToUpper();

        /// <summary>The jsapi_ticket is the stand-in's own; the signature over it is computed as documented.</summary>
        public static JsSdkUiPackage GetJsSdkUiPackage(string appId, string appSecret, string url)
        {
            string timestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString(), nonceStr = GetNoncestr();
            return new JsSdkUiPackage
            {
                AppId = appId, Timestamp = timestamp, NonceStr = nonceStr,
                Signature = GetSignature("standin_jsapi_ticket_" + appId, nonceStr, timestamp, url)
            };
        }

        /// <summary>SHA1 (lower-case hex) of "jsapi_ticket=…&amp;noncestr=…&amp;timestamp=…&amp;url=…" (url without #…).</summary>
        internal static string GetSignature(string ticket, string nonceStr, string timestamp, string url)
        {
            string text = "jsapi_ticket=" + ticket + "&noncestr=" + nonceStr + "&timestamp=" + timestamp + "&url=" + url.Split('#')[0];
            using (var sha1 = SHA1.Create())
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}
