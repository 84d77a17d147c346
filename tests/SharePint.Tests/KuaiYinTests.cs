/*
 * Tests the quick-print flow over HTTP against the shared site fixture, from capturing files to a
 * finished print. Files come from WeChat media ids or a generated Word upload; orders are priced,
 * paid through a payment notice and sent to a printer; printer and scanner callbacks then move the
 * orders on. The private helpers block on each async call with .Result and read the site's JSON
 * answers by their "msg" field, which carries new ids. Printers, sent orders, scans and help rows
 * are written straight into the database with site.Sql. Each test uses its own OpenId, printer MAC
 * and job id, so lookups through One's Single find exactly one row in the shared database.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using NPOI.XWPF.UserModel;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>KuaiYin quick print: capture files, order, pay and print, track a print, files and help.</summary>
    [Collection("site")]
    public class KuaiYinTests
    {
        /// <summary>
        /// The fixture is shared by every class in the "site" collection, so its database and job
        /// list hold rows from other tests as well.
        /// </summary>
        private readonly SiteFixture site;

        public KuaiYinTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Blocks on the request and returns the body whatever the status code is. Redirect and
        /// error pages come back as text rather than as exceptions.
        /// </summary>
        private static string Get(HttpClient client, string url) => client.GetAsync(url).Result.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Returns null when the response carries no Location header. Tests compare this with a
        /// path to check where a redirect leads.
        /// </summary>
        private static string Location(HttpClient client, string url) => client.GetAsync(url).Result.Headers.Location?.OriginalString;

        /// <summary>
        /// Takes alternating names and values, so ("a", "1", "b", "2") posts a=1&amp;b=2. An odd
        /// trailing element is dropped, because only pairs.Length / 2 pairs are built.
        /// </summary>
        private static string Post(HttpClient client, string url, params string[] pairs) =>
            client.PostAsync(url, new FormUrlEncodedContent(Enumerable.Range(0, pairs.Length / 2)
                .Select(i => new KeyValuePair<string, string>(pairs[2 * i], pairs[2 * i + 1])))).Result.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// JObject.Parse throws if the answer is not a JSON object, so a redirect or an HTML error
        /// page fails the test here instead of yielding a wrong id.
        /// </summary>
        private static string Msg(string json) => (string)JObject.Parse(json)["msg"];

        /// <summary>
        /// Single throws unless the query returns exactly one row. This is why each printer MAC,
        /// OpenId and job id must appear only once across the shared database.
        /// </summary>
        private object One(string sql, params object[] args) => site.Sql(sql, args).Single()[0];

        /// <summary>An Oye printer (black A4 single-sided 0.20 a page, otherwise 0.50), as an admin enters it; its id.</summary>
        private string Printer(string mac)
        {
            // Price 50 is the printer's own per-page price and 20 is the A4 black single-sided
            // price. With them, 4 sheets cost 0.8 and 9 colour sheets cost 4.5 in the price tests.
            site.Sql("insert into x_syvenia_printers (Mac, Name, Price, Address, Point, Tel, Enabled) values (@p0, '一号机', 50, '图书馆一楼', '116.30,39.90', '图书馆', 1)", mac);
            // The id is read back by MAC, so calling Printer twice with one MAC makes One throw.
            var id = One("select Id from x_syvenia_printers where Mac = @p0", mac);
            site.Sql("insert into x_printprice (PrintId, PageSize, PrintColor, Duplex, Price, Flag) values (@p0, 'A4', '黑白', '单面', 20, 1)", id);
            return id.ToString();
        }

        /// <summary>A picture the WeChat media stand-in hands out for this media id.</summary>
        private static void Media(string mediaId)
        {
            // The file is named after the media id, so a test that passes "ky-front" as a serverId
            // refers to the picture written as ky-front.jpg.
            string folder = Path.Combine(SiteFixture.Root, "src", "App_Data", "WxMedia");
            Directory.CreateDirectory(folder);
            using (var image = new Bitmap(800, 500))
            {
                // SteelBlue has a red component of 70, under the threshold of 150 that the photo
                // test uses, while the white page background has 255.
                using (var g = Graphics.FromImage(image)) g.Clear(Color.SteelBlue);
                image.Save(Path.Combine(folder, mediaId + ".jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        /// <summary>Uploads a Word document of two pages through the document upload; its file id.</summary>
        private static string UploadDocx(HttpClient client)
        {
            // One run holds the first text followed by a page break, and a second paragraph
            // follows it, so the document has two pages. The order pages then expect the range 1 -
            // 2.
            var doc = new XWPFDocument();
            var run = doc.CreateParagraph().CreateRun();
            run.SetText("第一页");
            run.AddBreak(BreakType.PAGE);
            doc.CreateParagraph().CreateRun().SetText("第二页");
            var bytes = new MemoryStream();
            doc.Write(bytes);
            // The site's upload action reads the field "Img_btn", and the ".docx" file name marks
            // the bytes as a Word document. ToArray copies the whole stream whatever its position,
            // so no rewind is needed.
            var form = new MultipartFormDataContent { { new ByteArrayContent(bytes.ToArray()), "Img_btn", "notes.docx" } };
            return Msg(client.PostAsync("/KuaiYin/UserUploadImage", form).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>A paid order on the printer the way OyePrint leaves it (sent, printer job id jobId); its id.</summary>
        private string SentOrder(string openId, string jobId)
        {
            var user = One("select Id from web_user where OpenId = @p0", openId);
            // PayState 1 and PrintState 1 give an order already paid and sent. OrderNo and
            // XmOrderNo both hold jobId, so the printer callbacks, which name the order by job id,
            // find this row.
            site.Sql("insert into wky_order (UserId, OrderNo, XmOrderNo, PrinterNo, PrinterName, PrintSum, PrintMoney, PrintStartPage, PrintEndPage, FileName, FileUrl, PayState, PrintState)" +
                     " values (@p0, @p1, @p1, 'KYTRACK', '一号机', 1, 0.4, 1, 2, '讲义.pdf', '/Upload/files/x.pdf', 1, 1)", user, jobId);
            // Reads the row back by XmOrderNo, so each jobId must be used only once in the
            // database.
            return One("select Id from wky_order where XmOrderNo = @p0", jobId).ToString();
        }

        /// <summary>
        /// Each photo comes first as a two-sided card composed onto one page, then as a series of
        /// single pages that is ordered, paid and printed.
        /// </summary>
        [Fact]
        public void PhotosFromWeChatAreComposedOntoAnA4PageOrKeptAsAPageEach()
        {
            var client = site.SignInUser("o-ky-photo");
            Media("ky-front");
            Media("ky-back");
            string pid = Printer("KYPHOTO");

            // The two media ids become the front and back of one card file; "msg" holds that
            // file's id.
            string card = Msg(Post(client, "/KuaiYin/UserCard_Action", "serverId1", "ky-front", "serverId2", "ky-back"));
            string url = (string)One("select FileUrl from wky_file where Id = @p0", card);
            using (var page = new Bitmap(Path.Combine(SiteFixture.Root, "src") + url))
            {
                // 1240 x 1754 pixels is A4 (210 x 297 mm) at 150 dpi.
                Assert.Equal(new Size(1240, 1754), page.Size);
                // Each 800 x 500 photo keeps its proportions in its 500 x 662 box (500 x 312, at y 170 and 800): blue, white between, blue.
                Assert.Equal(new[] { true, false, true }, new[] { 300, 650, 900 }.Select(y => page.GetPixel(600, y).R < 150));
            }

            string series = Msg(Post(client, "/KuaiYin/UserUploadImages", "serverIds", "ky-front,ky-back,"));
            Assert.Contains("页码 1 - 2", Get(client, $"/KuaiYin/ConOrderPrint/file-{series}-KYPHOTO"));
            // Printed as a page each: a photo whose file is gone is skipped, and the one sent is kept as sent.
            string order = Msg(Post(client, "/KuaiYin/ApplyOrder", "fid", "file-" + series, "pno", "KYPHOTO", "pname", "一号机", "lng", "116.30", "lat", "39.90",
                "sid", pid, "sname", "图书馆", "saddress", "图书馆一楼", "printprice", "0.2", "printpages", "2", "printallprice", "0.4",
                "ps", "1", "pe", "2", "type", "A4", "color", "黑白", "duplex", "单面", "direction", "1", "multi", "1", "copies", "1"));
            // Without this notice the order stays unpaid, and OyePrint redirects to the error page
            // instead of printing.
            site.PayNotice("/Pay/KuaiYinNotifyUrl", (string)One("select OrderNo from wky_order where Id = @p0", order));
            // Index 1 is the second photo's path; removing its file exercises the skip of a
            // missing page.
            File.Delete(Path.Combine(SiteFixture.Root, "src") + ((string)One("select FileUrl from wky_file where Id = @p0", series)).Split(',')[1]);
            Get(client, "/KuaiYin/OyePrint/" + order);
            // The second OyePrint call must not send the order again; the Single check on the job
            // list below fails if it did.
            Get(client, "/KuaiYin/OyePrint/" + order);
            // A fresh HttpClient with no session is enough to read the job list at the fixture's
            // StandinUrl.
            var jobs = JArray.Parse(new HttpClient().GetStringAsync(site.StandinUrl + "/_standin/state/jobs").Result);
            Assert.Single(jobs, j => (string)j["printer"] == "KYPHOTO");

            // A media id WeChat does not know gives no picture.
            Assert.Contains("服务器繁忙", Post(client, "/KuaiYin/Card_Action", "serverId", "ky-unknown"));
        }

        /// <summary>
        /// Follows one Word document from page count and price through order, payment and printing,
        /// then the sign-in return.
        /// </summary>
        [Fact]
        public void ADocumentIsCountedPricedPaidAndSentToThePrinter()
        {
            var client = site.SignInUser("o-ky-doc");
            string pid = Printer("KYDOC");
            string file = UploadDocx(client);

            Assert.Contains("页码 1 - 2", Get(client, $"/KuaiYin/ConOrderPrint/file-{file}-KYDOC"));
            // Pages 1–2, one page a sheet, two copies give 4 sheets; at the 0.20 A4 black price
            // that is 0.8.
            string price = Post(client, "/KuaiYin/GetPrinterPrice", "pid", pid, "ps", "1", "pe", "2", "multi", "1", "copies", "2", "type", "A4", "color", "黑白", "duplex", "单面");
            Assert.Contains("\"allprice\":0.8", price);
            string order = Msg(Post(client, "/KuaiYin/ApplyOrder", "fid", "file-" + file, "pno", "KYDOC", "pname", "一号机", "lng", "116.30", "lat", "39.90",
                "sid", pid, "sname", "图书馆", "saddress", "图书馆一楼", "printprice", "0.2", "printpages", "2", "printallprice", "0.4",
                "ps", "1", "pe", "2", "type", "A4", "color", "黑白", "duplex", "单面", "direction", "1", "multi", "1", "copies", "2"));
            // The form still holds the total priced for one copy; the order is priced for the two copies asked.
            Assert.Equal(0.8m, Convert.ToDecimal(One("select PrintMoney from wky_order where Id = @p0", order)));
            // The pay page holds the prepay_id parameter of a payment request, and the order is
            // still unpaid at this point.
            Assert.Contains("prepay_id=", Get(client, "/KuaiYin/OrderPay/" + order));
            Assert.Equal("/KuaiYin/Error", Location(client, "/KuaiYin/OyePrint/" + order)); // unpaid: nothing printed

            string orderNo = (string)One("select OrderNo from wky_order where Id = @p0", order);
            // The notice carries the OrderNo read just above, which is how the site finds the
            // order to mark as paid.
            Assert.Contains("交易成功", site.PayNotice("/Pay/KuaiYinNotifyUrl", orderNo));
            // Once paid, the print page links to PrintOrder for this order.
            Assert.Contains("/KuaiYin/PrintOrder/" + order, Get(client, "/KuaiYin/OyePrint/" + order));

            var jobs = JArray.Parse(new HttpClient().GetStringAsync(site.StandinUrl + "/_standin/state/jobs").Result);
            var job = jobs.Single(j => (string)j["printer"] == "KYDOC");
            // The job's io_data field holds the job settings as JSON text. The copies setting of 2
            // comes from the "copies" form field.
            Assert.Contains("\"io_setting_page_copies\":\"2\"", (string)job["io_data"]);
            var row = site.Sql("select PrintState, XmOrderNo from wky_order where Id = @p0", order).Single();
            // PrintState 1 is the sent state that SentOrder also writes.
            Assert.Equal(1L, Convert.ToInt64(row[0]));
            // The site stores the printer's job id in XmOrderNo, and the callbacks later look the
            // order up by that id.
            Assert.Equal((string)job["id"], row[1]);

            // Coming back later without a session: the sign-in returns to the print page.
            var later = site.NewClient();
            // A client with no session is sent to sign in first.
            Assert.Equal("/User/Login", Location(later, "/KuaiYin/OyePrint/" + order));
            // The same client makes both requests, so the callback returns it to the print page it
            // was turned away from.
            Assert.Equal("/KuaiYin/OyePrint/" + order, Location(later, "/User/BaseCallback?code=o-ky-doc%7Ctester%7C1&state=Torrevan"));
        }

        /// <summary>
        /// Printer callbacks for two sent orders: one finishes, and one is interrupted, reported
        /// for repair and then deleted.
        /// </summary>
        [Fact]
        public void APrintIsFollowedToItsEndOrInterruptedAndReported()
        {
            var client = site.SignInUser("o-ky-track");
            // Each order gets its own job id so the callbacks below reach only one row.
            string done = SentOrder("o-ky-track", "job-done"), stuck = SentOrder("o-ky-track", "job-stuck");

            Assert.Contains("文件打印中", Post(client, "/KuaiYin/GetOrderPrintState", "id", done));
            // The callback comes from a client with no session and is answered with "success".
            // orderStatus 6 with successPaperCount 2 moves the order to finished.
            Assert.Equal("success", Get(site.NewClient(), "/KuaiYin/PrintTaskNotifyUrl?orderNo=job-done&orderStatus=6&successPaperCount=2"));
            Assert.Contains("打印完成", Post(client, "/KuaiYin/GetOrderPrintState", "id", done));
            Assert.Contains("成功打印 2 张", Get(client, "/KuaiYin/PrintOrderEnd/" + done));

            // orderStatus 8 with 0 sheets moves the order to the interrupted state, which the
            // order list then links to ContinuePrintOrder.
            Get(site.NewClient(), "/KuaiYin/PrintTaskNotifyUrl?orderNo=job-stuck&orderStatus=8&successPaperCount=0");
            Assert.Contains("/KuaiYin/ContinuePrintOrder/" + stuck, Get(client, "/KuaiYin/Order"));
            Assert.Contains("打印中断", Get(client, "/KuaiYin/ContinuePrintOrder/" + stuck));
            Assert.Contains("\"state\":true", Post(client, "/KuaiYin/ConBaoxiu_Action", "oid", stuck));
            // Confirming the repair request sets PrintState 10.
            Assert.Equal(10L, Convert.ToInt64(One("select PrintState from wky_order where Id = @p0", stuck)));
            Assert.Contains("BaoXiu_Action", Get(client, "/KuaiYin/OrderContentBad/" + stuck));
            Assert.Contains("报修问题提交成功", Post(client, "/KuaiYin/BaoXiu_Action", "oid", stuck, "mcontent", "卡纸了", "email", "a@b.cn", "imgurls", ""));
            // The repair feedback is stored with HelpType 3 under the order's printer number, and
            // its text names the job id.
            Assert.Contains("小马订单号：job-stuck", (string)One("select Describe from wky_facebook where HelpType = 3 and PrinterNo = 'KYTRACK'"));

            Assert.Contains("订单删除成功", Post(client, "/KuaiYin/DelMyOrder", "id", stuck));
            // Deletion removes the row instead of flagging it.
            Assert.Empty(site.Sql("select Id from wky_order where Id = @p0", stuck));
        }

        [Fact]
        public void AScanTheScannerReportsBecomesPrintable()
        {
            var client = site.SignInUser("o-ky-scan");
            Printer("KYSCAN");
            // A scan waiting for its file: ScanState 0, with OrderNo S-1 and ScanId scan-1
            // matching the callback's thirdScanNo and scanId.
            site.Sql("insert into wky_scanfile (UserId, ScanType, PrinterNo, OrderNo, ScanId, ScanState) values (@p0, 1, 'KYSCAN', 'S-1', 'scan-1', 0)", One("select Id from web_user where OpenId = 'o-ky-scan'"));
            string scan = One("select Id from wky_scanfile where OrderNo = 'S-1'").ToString();

            // scanFileUrl lists two comma-separated files, so the scan becomes two printable
            // pages.
            Assert.Equal("success", Get(site.NewClient(), "/KuaiYin/ScanNotifyUrl?thirdScanNo=S-1&scanId=scan-1&scanCode=00&fileName=scan.jpg&scanFileUrl=/s/1.jpg,/s/2.jpg&MD5=abc"));
            Assert.Contains("页码 1 - 2", Get(client, $"/KuaiYin/ConOrderPrint/scan-{scan}-KYSCAN"));
        }

        /// <summary>
        /// Covers the file list, help and feedback pages, and unread messages; the help and message
        /// rows are seeded directly.
        /// </summary>
        [Fact]
        public void FilesHelpFeedbackAndMessages()
        {
            var client = site.SignInUser("o-ky-files");
            var user = One("select Id from web_user where OpenId = @p0", "o-ky-files");
            string file = UploadDocx(client);
            site.Sql("insert into wky_help (HelpType, Title, HContent, Sort) values (2, '如何退款', '联系客服', 1)");
            site.Sql("insert into cpconfiginfo (c_title, c_ht, no) values ('快印说明', '先上传再打印', 1)");
            site.Sql("insert into wky_message (UserId, Title, MContent, IsRead) values (@p0, '打印完成', '您的文件已打印', 0)", user);

            // The file list links each file to its order page through the "file-" prefix and the
            // file id.
            Assert.Contains("/KuaiYin/ConOrder/file-" + file, Get(client, "/KuaiYin/Files"));
            Assert.Contains("文件删除成功", Post(client, "/KuaiYin/DelMyFile", "id", file));
            Assert.Contains("如何退款", Get(client, "/KuaiYin/ServiceHelp/2"));
            Assert.Contains("先上传再打印", Get(client, "/KuaiYin/Help/" + One("select c_id from cpconfiginfo where c_title = '快印说明'")));
            Assert.Contains("问题反馈提交成功", Post(client, "/KuaiYin/SendHelp_Action", "mcontent", "找不到打印机", "email", "a@b.cn", "imgurls", ""));
            Assert.Contains("意见反馈提交成功", Post(client, "/KuaiYin/SetFaceBook_Action", "mcontent", "很好用", "email", "a@b.cn"));
            // The problem report and the opinion feedback are each stored, one with HelpType 1 and
            // one with HelpType 2, giving a count of 2.
            Assert.Equal(2L, Convert.ToInt64(One("select count(*) from wky_facebook where UserId = @p0 and HelpType in (1, 2)", user)));

            Assert.Contains("有未读", Get(client, "/KuaiYin/My"));
            string message = One("select Id from wky_message where UserId = @p0", user).ToString();
            Assert.Contains("/KuaiYin/MessageContent/" + message, Get(client, "/KuaiYin/Message"));
            Assert.Contains("您的文件已打印", Get(client, "/KuaiYin/MessageContent/" + message));
            // Opening the message marked it read, so the unread marker on My is gone.
            Assert.DoesNotContain("有未读", Get(client, "/KuaiYin/My"));
        }

        [Fact]
        public void EveryPageWithoutAModelOpens()
        {
            var client = site.SignInUser("o-ky-pages");
            // "ConOrder/file-1" opens even though file 1 belongs to no one in this test.
            foreach (var page in new[] { "Index", "Home", "UploadFile", "UploadImages", "UserCard", "Card", "HomeCard", "A4Card", "ConOrder/file-1", "Order", "Service", "FaceBook", "Error" })
            {
                var response = client.GetAsync("/KuaiYin/" + page).Result;
                // The failure message names the page and its status, so a failing entry can be
                // identified in the loop.
                Assert.True(response.StatusCode == System.Net.HttpStatusCode.OK, page + ": " + response.StatusCode);
            }
        }

        /// <summary>
        /// Shows how the price multiplies pages per sheet by copies, and which per-page price
        /// applies.
        /// </summary>
        [Fact]
        public void PriceCountsSheetsOfSeveralPagesTimesCopies()
        {
            var client = site.SignInUser("o-ky-price");
            string pid = Printer("KYPRICE");
            string Price(string color) => Post(client, "/KuaiYin/GetPrinterPrice", "pid", pid, "ps", "1", "pe", "5", "multi", "2", "copies", "3", "type", "A4", "color", color, "duplex", "单面");

            // 5 pages, 2 to a sheet: 3 sheets, 3 copies: 9 sheets at the set price, or at the printer's own price when none is set.
            Assert.Contains("\"printpages\":9,\"allprice\":1.8", Price("黑白"));
            // Colour has no price row for this printer, so the 9 sheets are charged at its own
            // price of 0.50: 9 × 0.50 = 4.5.
            Assert.Contains("\"printpages\":9,\"allprice\":4.5", Price("彩色"));
            // An unknown printer id is answered with the "printer does not exist" text, not with a
            // price.
            Assert.Contains("打印机不存在", Post(client, "/KuaiYin/GetPrinterPrice", "pid", "999999", "ps", "1", "pe", "1", "multi", "1", "copies", "1", "type", "A4", "color", "黑白", "duplex", "单面"));
        }

        /// <summary>
        /// Another signed-in user is refused the owner's file and order; a client with no session
        /// is refused the file pages and actions.
        /// </summary>
        [Fact]
        public void AUserReachesNeitherAnotherUsersFilesNorOrders()
        {
            var owner = site.SignInUser("o-ky-owner");
            Printer("KYOWN");
            string file = UploadDocx(owner), order = SentOrder("o-ky-owner", "job-owner");
            var other = site.SignInUser("o-ky-other");

            // Refused pages redirect to the error page; refused form actions answer with the
            // "record does not exist" text.
            Assert.Equal("/KuaiYin/Error", Location(other, $"/KuaiYin/ConOrderPrint/file-{file}-KYOWN"));
            Assert.Contains("记录不存在", Post(other, "/KuaiYin/DelMyFile", "id", file));
            Assert.Equal("/KuaiYin/Error", Location(other, "/KuaiYin/PrintOrder/" + order));
            Assert.Equal("/KuaiYin/Error", Location(other, "/KuaiYin/OyePrint/" + order));
            Assert.Contains("记录不存在", Post(other, "/KuaiYin/DelMyOrder", "id", order));

            // With no session, pages redirect to the user login while actions answer with the
            // expired-login text.
            Assert.Equal("/User/Login", Location(site.NewClient(), "/KuaiYin/Files"));
            Assert.Contains("登录信息过期", Post(site.NewClient(), "/KuaiYin/DelMyFile", "id", file));
        }

        /// <summary>
        /// Incomplete forms and unknown choices are turned back with refusal text or a redirect.
        /// </summary>
        [Fact]
        public void IncompleteFormsAndUnknownChoicesAreTurnedBack()
        {
            var client = site.SignInUser("o-ky-slips");
            Assert.Contains("请把信息填写完整", Post(client, "/KuaiYin/SetFaceBook_Action", "mcontent", "", "email", "a@b.cn"));
            // An empty printer number is answered with the parameter-error text.
            Assert.Contains("参数错误", Post(client, "/KuaiYin/ApplyOrder", "fid", "file-1", "pno", "", "pname", "", "lng", "", "lat", "", "sid", "1", "sname", "", "saddress", "",
                "printprice", "0", "printpages", "1", "printallprice", "0", "ps", "1", "pe", "1", "type", "A4", "color", "黑白", "duplex", "单面", "direction", "1", "multi", "1", "copies", "1"));
            // An unknown printer sends the user back to the order page for the same file without a
            // printer.
            Assert.Equal("/KuaiYin/ConOrder/file-1-NOPRINTER", Location(client, "/KuaiYin/ConOrderPrint/file-1-NOPRINTER"));
            // Help type 4 is not shown; it redirects to the error page, while type 2 opens in the
            // files test.
            Assert.Equal("/KuaiYin/Error", Location(client, "/KuaiYin/ServiceHelp/4"));
        }
    }
}
