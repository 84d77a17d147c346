using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using NPOI.XWPF.UserModel;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>KuaiYin quick print (J18-J21): capture files, order, pay and print, track, files and help.</summary>
    [Collection("site")]
    public class KuaiYinTests
    {
        private const string PayKey = "localtestpaykey0123456789abcdef0"; // wxPay_Key in src/Web.config
        private readonly SiteFixture site;

        public KuaiYinTests(SiteFixture site)
        {
            this.site = site;
        }

        private HttpClient User(string openId) => site.SignIn(openId);

        private static string Get(HttpClient client, string url) => client.GetAsync(url).Result.Content.ReadAsStringAsync().Result;

        private static string Location(HttpClient client, string url) => client.GetAsync(url).Result.Headers.Location?.OriginalString;

        private static string Post(HttpClient client, string url, params string[] pairs)
        {
            var form = new FormUrlEncodedContent(Enumerable.Range(0, pairs.Length / 2).Select(i => new KeyValuePair<string, string>(pairs[2 * i], pairs[2 * i + 1])));
            return client.PostAsync(url, form).Result.Content.ReadAsStringAsync().Result;
        }

        private long Id(string sql, params object[] args) => Convert.ToInt64(site.Sql(sql, args).Single()[0]);

        /// <summary>An Oye printer with a black A4 single-sided price of 0.20 (as an admin enters them); its id.</summary>
        private long Printer(string mac)
        {
            site.Sql("insert into x_syvenia_printers (Mac, Name, Price, Address, Point, Tel, Enabled) values (@p0, '一号机', 50, '图书馆一楼', '116.30,39.90', '图书馆', 1)", mac);
            long id = Id("select Id from x_syvenia_printers where Mac = @p0", mac);
            site.Sql("insert into x_printprice (PrintId, PageSize, PrintColor, Duplex, Price, Flag) values (@p0, 'A4', '黑白', '单面', 20, 1)", id);
            return id;
        }

        /// <summary>A picture the WeChat media stand-in hands out for this media id.</summary>
        private static void Media(string mediaId, int width, int height)
        {
            Directory.CreateDirectory(Path.Combine(SiteFixture.Root, "src", "App_Data", "WxMedia"));
            using (var image = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(image)) g.Clear(Color.SteelBlue);
                image.Save(Path.Combine(SiteFixture.Root, "src", "App_Data", "WxMedia", mediaId + ".jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        /// <summary>A Word document of two pages, uploaded through the document upload; its wky_file id.</summary>
        private static string UploadDocx(HttpClient client)
        {
            var doc = new XWPFDocument();
            var run = doc.CreateParagraph().CreateRun();
            run.SetText("第一页");
            run.AddBreak(BreakType.PAGE);
            run.SetText("第二页");
            var bytes = new MemoryStream();
            doc.Write(bytes);
            var form = new MultipartFormDataContent { { new ByteArrayContent(bytes.ToArray()), "Img_btn", "讲义.docx" } };
            string answer = client.PostAsync("/KuaiYin/UserUploadImage", form).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("\"state\":true", answer);
            return Msg(answer);
        }

        private static string Msg(string json) => Newtonsoft.Json.Linq.JObject.Parse(json)["msg"].ToString();

        /// <summary>WeChat Pay's paid notice for an order, signed with the merchant key (MD5, as WeChat Pay documents).</summary>
        private static string PaidNotice(string orderNo, int fee)
        {
            var values = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["return_code"] = "SUCCESS", ["result_code"] = "SUCCESS", ["appid"] = "wxlocaltestappid", ["mch_id"] = "1900000001",
                ["nonce_str"] = Guid.NewGuid().ToString("N"), ["out_trade_no"] = orderNo, ["total_fee"] = fee.ToString(),
                ["transaction_id"] = "42000" + DateTime.Now.Ticks, ["openid"] = "o-ky-payer",
            };
            using (var md5 = MD5.Create())
                values["sign"] = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("&", values.Select(v => v.Key + "=" + v.Value)) + "&key=" + PayKey)).Select(b => b.ToString("X2")));
            return "<xml>" + string.Concat(values.Select(v => $"<{v.Key}><![CDATA[{v.Value}]]></{v.Key}>")) + "</xml>";
        }

        [Fact]
        public void PhotosFromWeChatAreComposedOntoAnA4PageOrKeptAsASeries()
        {
            var client = User("o-ky-photo");
            Media("ky-front", 800, 500);
            Media("ky-back", 800, 500);

            string card = Post(client, "/KuaiYin/UserCard_Action", "serverId1", "ky-front", "serverId2", "ky-back");
            string url = (string)site.Sql("select FileUrl from wky_file where Id = @p0", long.Parse(Msg(card))).Single()[0];
            using (var page = Image.FromFile(Path.Combine(SiteFixture.Root, "src") + url))
                Assert.Equal(new Size(1240, 1754), page.Size);

            string series = Post(client, "/KuaiYin/UserUploadImages", "serverIds", "ky-front,ky-back,");
            Assert.Equal(2, ((string)site.Sql("select FileUrl from wky_file where Id = @p0", long.Parse(Msg(series))).Single()[0]).Split(',').Length);
            Assert.Contains("页码 1 - 2", Get(client, $"/KuaiYin/ConOrderPrint/file-{Msg(series)}-KY:PHOTO"));

            // A media id WeChat does not know gives no picture.
            Assert.Contains("服务器繁忙", Post(client, "/KuaiYin/Card_Action", "serverId", "ky-unknown"));
        }
    }
}
