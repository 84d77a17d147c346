/*
 * Sends XML messages to /Wx the way WeChat's server does, signing each query with the token, a
 * timestamp and a nonce, then checks the reply XML and the site's database. Every test shares the
 * single running site of the "site" collection, so each one uses its own openid to keep its
 * web_user rows apart. The keyword test first writes its own reply row into web_wxreply, and its
 * second message falls through to customer service.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>The official account's message endpoint /Wx, posted to as WeChat's server would.</summary>
    [Collection("site")]
    public class WeixinEndpointTests
    {
        /// <summary>
        /// This must equal the token the site checks signatures against, or every post is refused.
        /// </summary>
        private const string Token = "localtoken"; // WxToken in src/Web.config
        private readonly SiteFixture site;

        public WeixinEndpointTests(SiteFixture site)
        {
            this.site = site;
        }

        private string Post(string xml, bool goodSignature = true)
        {
            string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(), nonce = Guid.NewGuid().ToString("N");
            // The three strings are sorted ordinally and joined before hashing; an all-digit
            // timestamp sorts ahead of "localtoken".
            string signature = string.Concat(new[] { Token, timestamp, nonce }.OrderBy(s => s, StringComparer.Ordinal));
            using (var sha1 = SHA1.Create())
                signature = string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(signature)).Select(b => b.ToString("x2")));
            // Forty zeros keep the length of a SHA-1 hex digest, so only the value is wrong.
            if (!goodSignature) signature = new string('0', 40);
            using (var client = site.NewClient())
            {
                var url = $"/Wx?signature={signature}&timestamp={timestamp}&nonce={nonce}";
                return client.PostAsync(url, new StringContent(xml, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// The account name is fixed; body adds the elements that belong to the message type.
        /// </summary>
        private static string Message(string openId, string type, string body) =>
            $"<xml><ToUserName><![CDATA[gh_account]]></ToUserName><FromUserName><![CDATA[{openId}]]></FromUserName>" +
            $"<CreateTime>{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}</CreateTime><MsgType><![CDATA[{type}]]></MsgType>{body}</xml>";

        [Fact]
        public void SubscribeRegistersTheUserAndAnswersTheWelcome()
        {
            string answer = Post(Message("o-subscriber", "event", "<Event><![CDATA[subscribe]]></Event><EventKey><![CDATA[]]></EventKey>"));

            Assert.Contains("<MsgType><![CDATA[text]]></MsgType>", answer);
            Assert.Contains("热烈欢迎这位爱学习的“o-subscriber”同学", answer);
            Assert.Single(site.Sql("select Id from web_user where OpenId = @p0", "o-subscriber"));
        }

        [Fact]
        public void BadSignatureIsRefused()
        {
            // The refusal is compared whole, and no user row may appear for the sender.
            Assert.Equal("参数错误！", Post(Message("o-intruder", "text", "<Content><![CDATA[hi]]></Content><MsgId>1</MsgId>"), false));
            Assert.Empty(site.Sql("select Id from web_user where OpenId = @p0", "o-intruder"));
        }

        [Fact]
        public void KeywordAnswersItsReplyAndOtherTextGoesToCustomerService()
        {
            // This is the row whose keyword the first message below matches.
            site.Sql("insert into web_wxreply (KeyWord, TypeReply, Title, Context, ImgUrl, LinkUrl, IsUsed) values ('价格', 0, '', '黑白一毛一页', '', '', 1)");

            Assert.Contains("<Content><![CDATA[黑白一毛一页]]></Content>", Post(Message("o-asker", "text", "<Content><![CDATA[价格]]></Content><MsgId>101</MsgId>")));
            Assert.Contains("transfer_customer_service", Post(Message("o-asker", "text", "<Content><![CDATA[别的]]></Content><MsgId>102</MsgId>")));
        }
    }
}
