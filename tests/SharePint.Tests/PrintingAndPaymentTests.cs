/*
 * Drives the site's printing and payment pages end to end over HTTP and checks the results in the
 * database and in the print jobs recorded by the service at site.StandinUrl. A test seeds
 * printers, price rows, shops, coupons or cards with SQL, signs a user in through the shared
 * SiteFixture, and walks pages in order: upload or cart, price, pay, then send the job. Payment is
 * completed by posting a signed notice through site.PayNotice, so a job is sent only after that
 * notice. Because the helpers read back rows with max(Id), they assume no other test inserts into
 * the same tables at the same time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>
    /// Printing and payment on the front site (Do, Print, Pay, AoPrinter): printers, shops, prices and
    /// coupons are rows a tester enters; WeChat Pay answers unpaid, so a test's own signed notice pays.
    /// </summary>
    [Collection("site")]
    public class PrintingAndPaymentTests
    {
        /// <summary>
        /// Shared by every test in the "site" collection, so rows and files written by one test
        /// stay visible to the others; tests therefore use their own Mac, openId and order numbers.
        /// </summary>
        private readonly SiteFixture site;

        /// <summary>
        /// xUnit passes the one SiteFixture instance of the "site" collection, and tests in one
        /// collection do not run in parallel.
        /// </summary>
        public PrintingAndPaymentTests(SiteFixture site)
        {
            this.site = site;
        }

        // ---- helpers -------------------------------------------------------------------------

        /// <summary>The page, or where it redirects to.</summary>
        private static string Page(HttpClient client, string url)
        {
            // With a client that does not follow redirects, the Location header is read back as
            // Latin-1 bytes, decoded as UTF-8 and percent-unescaped, so a redirect such as
            // /Error/Print/订单未支付 compares equal to the plain string in the asserts.
            using (var response = client.GetAsync(url).Result)
                return response.Headers.Location == null ? response.Content.ReadAsStringAsync().Result
                    : Uri.UnescapeDataString(Encoding.UTF8.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(response.Headers.Location.OriginalString)));
        }

        /// <summary>
        /// Posts the pairs as a URL-encoded form and parses the answer as JSON; a page that answers
        /// HTML or a redirect makes JObject.Parse throw.
        /// </summary>
        private static JObject Post(HttpClient client, string url, params (string, object)[] form)
        {
            // Each value goes through ToString, so ints, decimals and JTokens from earlier answers
            // can be passed unchanged.
            var content = new FormUrlEncodedContent(form.Select(f => new System.Collections.Generic.KeyValuePair<string, string>(f.Item1, f.Item2.ToString())));
            return JObject.Parse(client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result);
        }

        private static JObject Upload(HttpClient client, string name, byte[] data)
        {
            // The file travels in the multipart field "Img_btn" under the given file name; the
            // tests read the answer's "obj" as the list of all files of the current order, in
            // upload order, and "msg" as the running total.
            var form = new MultipartFormDataContent { { new ByteArrayContent(data), "Img_btn", name } };
            return JObject.Parse(client.PostAsync("/Do/UploadFile", form).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Sets pages 1..pages on A4, portrait, one page per sheet; colour and duplex default to
        /// black and single-sided, which decide which price row the file is charged by.
        /// </summary>
        private static JObject SetFile(HttpClient client, object id, int pages, int copies, string color = "黑白", string duplex = "单面") =>
            Post(client, "/Do/SetFileInfo", ("id", id), ("range_s", 1), ("range_e", pages), ("copies", copies), ("type", "A4"),
                ("color", color), ("duplex", duplex), ("direction", "纵向"), ("multi", 1));

        /// <summary>
        /// The total of the current quick-print order as the page formats it, such as "￥0.40".
        /// </summary>
        private static string Total(HttpClient client) => (string)JObject.Parse(Page(client, "/Do/GetOrderInfos"))["msg"];

        /// <summary>A printer of this site (Mac keyed) with price rows "size,colour,duplex,price[,pagesA,priceA,pagesB,priceB]".</summary>
        private int Printer(string mac, int price = 30, int onlyBlack = 1, int shopId = 0, params string[] prices)
        {
            // The printer is public and enabled; Price is the per-sheet fallback, in hundredths of
            // a yuan, used when no price row matches the file's size, colour and duplex.
            site.Sql("insert into x_syvenia_printers (Mac, Name, Price, Address, PublicUse, Point, Enabled, PrintShopId, OnlyBlackPrint) values (@p0, @p1, @p2, '图书馆', 1, '116.39,39.90', 1, @p3, @p4)",
                mac, "打印机" + mac, price, shopId, onlyBlack);
            // Reads the id back by Mac, so each test needs its own Mac or it gets the first
            // printer with that Mac.
            int id = Convert.ToInt32(site.Sql("select Id from x_syvenia_printers where Mac = @p0", mac)[0][0]);
            // Fields after the price are optional: with five fields PagesA/PriceA are read, with
            // eight also PagesB/PriceB, and missing tiers are stored as 0.
            // "A4,黑白,单面,20,10,15,50,10" means 20 per sheet, 15 from 10 sheets, 10 from 50 sheets.
            foreach (var p in prices.Select(p => p.Split(',')))
                site.Sql("insert into x_printprice (PrintId, PageSize, PrintColor, Duplex, Price, PagesA, PriceA, PagesB, PriceB) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                    id, p[0], p[1], p[2], int.Parse(p[3]), p.Length > 4 ? int.Parse(p[4]) : 0, p.Length > 4 ? int.Parse(p[5]) : 0, p.Length > 6 ? int.Parse(p[6]) : 0, p.Length > 6 ? int.Parse(p[7]) : 0);
            return id;
        }

        /// <summary>
        /// Takes the first web_user row for the openId, so the user must already be signed in once.
        /// </summary>
        private int UserId(string openId) => Convert.ToInt32(site.Sql("select Id from web_user where OpenId = @p0", openId)[0][0]);

        private object Scalar(string sql, params object[] args) => site.Sql(sql, args)[0][0];

        /// <summary>
        /// Scalars are converted to long, so asserts on counts and flags compare against 0L, 1L and
        /// so on.
        /// </summary>
        private long Number(string sql, params object[] args) => Convert.ToInt64(Scalar(sql, args));

        private static byte[] Pdf(int pages)
        {
            using (var stream = new MemoryStream())
            {
                // Builds a PDF with one paragraph per page in memory; the page count equals pages,
                // which the AllPage and price checks depend on.
                var doc = new iTextSharp.text.Document();
                iTextSharp.text.pdf.PdfWriter.GetInstance(doc, stream);
                doc.Open();
                for (int i = 0; i < pages; i++)
                {
                    doc.NewPage();
                    doc.Add(new iTextSharp.text.Paragraph("page " + (i + 1)));
                }
                doc.Close();
                // ToArray is called after Close, once the writer has flushed the whole document
                // into the stream.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a table of recorded state (jobs, coupons, userCards) as a JSON array from the
        /// service behind site.StandinUrl.
        /// </summary>
        private JArray Standin(string table) => JArray.Parse(new HttpClient().GetStringAsync(site.StandinUrl + "/_standin/state/" + table).Result);

        /// <summary>
        /// Adds rows to that service's table; given a JSON array it answers the rows with their new
        /// ids, which the tests read as coupons[0]["id"] and card[0]["id"].
        /// </summary>
        private JToken StandinAdd(string table, string json) =>
            JToken.Parse(new HttpClient().PostAsync(site.StandinUrl + "/_standin/add/" + table, new StringContent(json)).Result.Content.ReadAsStringAsync().Result);

        /// <summary>A library document on disk, and a cart of it for the user; answers the new print order's id.</summary>
        private int CartOrder(HttpClient client, string openId, int pages, decimal price, int freePrint, int copies)
        {
            // One file name per openId, so a second call for the same user overwrites the first
            // PDF while the earlier web_word row keeps pointing at it.
            string file = $"/Upload/test-{openId}.pdf";
            // The file is written under src/Upload, where the FileUrl "/Upload/..." resolves on
            // the site.
            File.WriteAllBytes(Path.Combine(SiteFixture.Root, "src", "Upload", Path.GetFileName(file)), Pdf(pages));
            site.Sql("insert into web_word (Name, FileUrl, Pages, Price, isFreePrint, Flag) values (@p0, @p1, @p2, @p3, @p4, 1)", "资料" + openId, file, pages, price, freePrint);
            // Links the cart to the web_word row just inserted through max(Id), and Sum is the
            // number of copies.
            site.Sql("insert into web_cart (UerId, WordId, Sum) values (@p0, (select max(Id) from web_word), @p1)", UserId(openId), copies);
            // CreatOrder turns the listed cart ids into a print order; the assert message shows
            // the whole answer when it fails.
            var answer = Post(client, "/AoPrinter/CreatOrder", ("carts", Scalar("select max(Id) from web_cart")));
            Assert.True((bool)answer["state"], answer.ToString());
            // "obj" of the answer is the new web_userprintorder id used by the AoPrinter pages.
            return (int)answer["obj"];
        }

        // ---- quick print (Do) --------------------------------------------------------------------

        [Fact]
        public void QuickPrintFromScanToPrinter()
        {
            // One price row: A4 black single-sided at 20, so every file here is charged 0.20 per
            // sheet.
            Printer("T1-MAC", 30, 1, 0, "A4,黑白,单面,20");
            using (var client = site.SignInUser("o-quick"))
            {
                // Scanning the printer's code redirects to the quick-print page of that printer,
                // which fixes the printer for the uploads that follow.
                Assert.Equal("/Do/Index/T1-MAC", Page(client, "/Print/Scan/T1-MAC"));
                Assert.Contains("打印机T1-MAC", Page(client, "/Do/Index/T1-MAC"));
                Assert.Contains("<td>20</td>", Page(client, "/Do/PrinterPrice/T1-MAC"));

                // Totals are cumulative over the order: the first two-page PDF costs 2 x 0.20 =
                // ￥0.40, and the Word file adds two more pages for ￥0.80.
                Assert.Equal("￥0.40", (string)Upload(client, "two.pdf", Pdf(2))["msg"]);
                // Word goes through the conversion stand-in (LibreOffice); an RTF body is read as Word.
                Assert.Equal("￥0.80", (string)Upload(client, "two.doc", Encoding.ASCII.GetBytes(@"{\rtf1 one\page two}"))["msg"]);
                var files = Upload(client, "one.txt", Encoding.UTF8.GetBytes("第一行\nline two\n"))["obj"];
                // The text file becomes one page, so the order holds pages 2, 2 and 1 in upload
                // order.
                Assert.Equal(new[] { 2, 2, 1 }, files.Select(f => (int)f["AllPage"]));

                var pay = Post(client, "/Do/OrderPay");
                Assert.True((bool)pay["state"]);
                Assert.Matches("^prepay_id=wx", (string)pay["obj"]["PrepayId"]);
                string orderNo = (string)pay["obj"]["OrderNo"];
                // Before the payment notice the job is refused with an unpaid error, so nothing is
                // printed on a prepay id alone.
                Assert.Equal("/Error/Print/订单未支付", Page(client, "/Do/AddJob/" + orderNo));

                Assert.Contains("交易成功", site.PayNotice("/Do/PayNotifyUrl", orderNo));
                Assert.Contains("文件已发送到打印机", Page(client, "/Do/AddJob/" + orderNo));
                // Each file becomes its own job at this printer, with its page count, in order.
                Assert.Equal(new[] { 2, 2, 1 }, Standin("jobs").Where(j => (string)j["printer"] == "T1-MAC").Select(j => (int)j["pages"]));
                Assert.Contains(orderNo, Page(client, "/Do/Order"));

                // A document whose PDF is gone is skipped: the one sent is kept as sent and not sent again.
                Upload(client, "a.pdf", Pdf(1));
                Upload(client, "b.pdf", Pdf(1));
                string next = (string)Post(client, "/Do/OrderPay")["obj"]["OrderNo"];
                site.PayNotice("/Do/PayNotifyUrl", next);
                // Deletes the PDF of the order's last file (b.pdf), read from y_orderinfo by
                // highest Id; PdfFilePath starts with a slash, so it is appended to Root + "/src".
                File.Delete(SiteFixture.Root + "/src" + Scalar("select PdfFilePath from y_orderinfo where OrderId = (select Id from y_order where OrderNo = @p0) order by Id desc", next));
                Page(client, "/Do/AddJob/" + next);
                Page(client, "/Do/AddJob/" + next);
                // Three jobs from the first order plus a.pdf sent once makes 4; the second AddJob
                // neither resends a.pdf nor sends b.pdf.
                Assert.Equal(4, Standin("jobs").Count(j => (string)j["printer"] == "T1-MAC"));
            }
        }

        [Fact]
        public void QuickPrintPriceFollowsTiersPerSizeColourAndDuplexGroup()
        {
            // Black single-sided A4 has tiers (20, then 15 from 10 sheets, then 10 from 50
            // sheets); colour single-sided is a flat 100; black double-sided has no row.
            Printer("T2-MAC", 30, 1, 0, "A4,黑白,单面,20,10,15,50,10", "A4,彩色,单面,100");
            using (var client = site.SignInUser("o-tiers"))
            {
                Page(client, "/Do/Index/T2-MAC");
                // Index 0 of "obj" is this first file; the second upload is read at index 1
                // because "obj" lists every file of the order.
                var first = Upload(client, "a.pdf", Pdf(2))["obj"][0]["Id"];
                Assert.Equal("￥0.40", Total(client));        // 2 sheets at 20
                SetFile(client, first, 2, 6);
                Assert.Equal("￥1.80", Total(client));        // 12 sheets reach tier A: 15
                SetFile(client, first, 2, 25);
                Assert.Equal("￥5.00", Total(client));        // 50 sheets reach tier B: 10
                var second = Upload(client, "b.pdf", Pdf(2))["obj"][1]["Id"];
                Assert.Equal("￥5.20", Total(client));        // the group's 52 sheets all at 10
                SetFile(client, second, 2, 1, "彩色");
                // Changing the second file to colour moves its 2 sheets into another group, so the
                // black group falls back to 50 sheets and keeps tier B.
                Assert.Equal("￥7.00", Total(client));        // 50 at 10 + 2 colour at 100
                SetFile(client, second, 2, 1, "黑白", "双面");
                // Two pages double-sided make one sheet; with no matching row it is charged the
                // printer's Price of 30, added to the 5.00 of the black single-sided group.
                Assert.Equal("￥5.30", Total(client));        // no row for duplex: one sheet at the printer's 30
            }
        }

        [Fact]
        public void QuickPrintCouponFreesSingleThenDoubleSidedSheets()
        {
            // Separate rows for single- and double-sided black sheets let the coupon's order of
            // use be seen in the price; the second printer has OnlyBlackPrint 0.
            Printer("T3-MAC", 30, 1, 0, "A4,黑白,单面,20", "A4,黑白,双面,30");
            Printer("T3-NOCOUPON", 30, 0, 0, "A4,黑白,单面,20");
            using (var client = site.SignInUser("o-coupon"))
            {
                int user = UserId("o-coupon");
                // PrintSum is the number of sheets a coupon frees; ValidTime is moved from now by
                // the SQLite modifier in @p1.
                string insert = "insert into web_usercoupon (UerId, GetTime, ValidTime, IsRelation, IsUsed, PrintSum) values (@p0, datetime('now','localtime'), datetime('now','localtime', @p1), 0, 0, @p2)";
                site.Sql(insert, user, "+7 days", 3);
                site.Sql(insert, user, "-1 days", 3);
                // The expired coupon is taken to be the next Id after the valid one, since both
                // are inserted back to back.
                int valid = (int)Number("select min(Id) from web_usercoupon where UerId = @p0", user), expired = valid + 1;
                Page(client, "/Do/Index/T3-MAC");
                Upload(client, "single.pdf", Pdf(2));
                SetFile(client, Upload(client, "double.pdf", Pdf(4))["obj"][1]["Id"], 4, 1, "黑白", "双面");
                // Four pages double-sided make 2 sheets, so 2 x 20 + 2 x 30 = 100, shown as ￥1.00.
                Assert.Equal("￥1.00", Total(client));        // 2 at 20 + 2 double-sided sheets at 30

                Assert.Equal("1", (string)Post(client, "/Do/GetUserCoupon")["msg"]);   // the expired one is not offered
                // The 3 free sheets cover the 2 single-sided sheets first and then 1 of the 2
                // double-sided ones, leaving one sheet at 30.
                Assert.Equal("￥0.30", (string)Post(client, "/Do/SetOrderCoupon", ("id", valid))["obj"]["orderprice"]); // 2 singles + 1 double free
                Assert.Equal("￥1.00", (string)Post(client, "/Do/SetOrderCoupon", ("id", expired))["obj"]["orderprice"]);
                // After the order's coupon is switched to the expired one, the valid coupon is not
                // left marked as bound to the order.
                Assert.Equal(0L, Number("select IsRelation from web_usercoupon where Id = @p0", valid));

                site.Sql(insert, user, "+7 days", 10);
                int big = (int)Number("select max(Id) from web_usercoupon");
                // A 10-sheet coupon covers all 4 sheets, bringing the order to ￥0.00.
                Assert.Equal("￥0.00", (string)Post(client, "/Do/SetOrderCoupon", ("id", big))["obj"]["orderprice"]);
                var pay = Post(client, "/Do/OrderPay");
                // In this case "obj" is the order number itself rather than an object with
                // PrepayId.
                Assert.Equal("10000", (string)pay["msg"]);                               // free: paid without WeChat Pay
                Assert.Equal(1L, Number("select OrderFlag from y_order where OrderNo = @p0", (string)pay["obj"]));
                Assert.Equal(1L, Number("select IsUsed from web_usercoupon where Id = @p0", big));

                // Switching the order to the printer with OnlyBlackPrint 0 makes coupons
                // unavailable for it.
                Post(client, "/Do/SelectPrint_Action", ("no", "T3-NOCOUPON"));
                Assert.Equal("打印机不支持打印券", (string)Post(client, "/Do/GetUserCoupon")["msg"]);
            }
        }

        [Fact]
        public void QuickPrintOrdersAreRepaidOrCancelledByTheirOwnerOnly()
        {
            Printer("T4-MAC", 30, 1, 0, "A4,黑白,单面,20");
            using (var client = site.SignInUser("o-orders"))
            using (var other = site.SignInUser("o-other"))
            {
                // A one-sheet coupon for this user, valid for seven days, bound to the order
                // before payment.
                site.Sql("insert into web_usercoupon (UerId, GetTime, ValidTime, IsRelation, IsUsed, PrintSum) values (@p0, datetime('now','localtime'), datetime('now','localtime','+7 days'), 0, 0, 1)", UserId("o-orders"));
                int coupon = (int)Number("select max(Id) from web_usercoupon");
                Page(client, "/Do/Index/T4-MAC");
                Upload(client, "a.pdf", Pdf(3));
                Post(client, "/Do/SetOrderCoupon", ("id", coupon));
                string orderNo = (string)Post(client, "/Do/OrderPay")["obj"]["OrderNo"];
                int id = (int)Number("select Id from y_order where OrderNo = @p0", orderNo);
                Assert.Contains("/Do/PayOrder/" + orderNo, Page(client, "/Do/Order"));
                // Three pages at 20 is 60, less one free sheet is 40, shown on the pay page as
                // 0.40.
                Assert.Contains("0.40", Page(client, "/Do/PayOrder/" + orderNo));

                // Repaying an existing order answers fresh JSAPI pay parameters for the same
                // order.
                var repay = (JObject)Post(client, "/Do/OrderRePay", ("id", id))["obj"];
                var signed = new System.Collections.Generic.Dictionary<string, string>
                {
                    ["appId"] = (string)repay["appId"], ["timeStamp"] = (string)repay["timeStamp"], ["nonceStr"] = (string)repay["nonceStr"],
                    ["package"] = (string)repay["package"], ["signType"] = "MD5"
                };
                // The expected value is the MD5 pay signature over appId, timeStamp, nonceStr,
                // package and signType=MD5, computed by the fixture.
                Assert.Equal(SiteFixture.PayMd5Sign(signed), (string)repay["signType"]);   // the pay signature travels as signType

                // Another signed-in user can neither view nor cancel the order; only the owner's
                // cancel succeeds.
                Assert.Equal("/Error/Print/无权查看其他用户的订单", Page(other, "/Do/MyOrderInfo/" + id));
                Assert.False((bool)Post(other, "/Do/CancelUserOrder", ("id", id))["state"]);
                Assert.True((bool)Post(client, "/Do/CancelUserOrder", ("id", id))["state"]);
                // A cancelled order has OrderFlag 3 and its coupon is released (IsRelation 0),
                // after which its pay page reports an order error.
                Assert.Equal(3L, Number("select OrderFlag from y_order where Id = @p0", id));
                Assert.Equal(0L, Number("select IsRelation from web_usercoupon where Id = @p0", coupon));
                Assert.Equal("/Error/Print/订单信息错误", Page(client, "/Do/PayOrder/" + orderNo));
            }
        }

        [Fact]
        public void EntrancesAskNonFollowersToFollowAndRememberTheEntrance()
        {
            Printer("T5-MAC", 30, 1, 0, "A4,黑白,单面,20");
            // A print shop with its own WeChat app id; printers tied to it send non-followers to
            // sign in with that app.
            site.Sql("insert into x_printshop (Name, WxAppName, WxAppid, WxAppsecret, WxQrCode) values ('自有公众号店', '店铺号', 'wxshop5', 'secret', '/Upload/qr.png')");
            Printer("T5-SHOP", 30, 1, (int)Number("select max(Id) from x_printshop"), "A4,黑白,单面,20");
            site.Sql("insert into z_appentrance (Name, Code) values ('校园入口', 'E5')");
            // This user does not follow the site's official account, which decides what the scan
            // pages answer.
            using (var client = site.SignInUser("o-scan", follows: false))
            {
                Assert.Equal("/Do/Index/T5-MAC", Page(client, "/Print/Scan/T5-MAC"));   // first scan goes straight on
                // The second scan of the same printer shows the follow prompt instead of
                // redirecting.
                Assert.Contains("请先关注公众号", Page(client, "/Print/Scan/T5-MAC"));
                Assert.StartsWith("/wx-signin.html?appid=wxshop5", Page(client, "/Print/Scan/T5-SHOP"));

                // The entrance code redirects to the quick-print page and is remembered for the
                // session.
                Assert.Equal("/Do/Index/", Page(client, "/Print/JsEntrance/E5"));
                Page(client, "/Do/Index/T5-MAC");
                Upload(client, "a.pdf", Pdf(1));
                // The upload creates the y_order row, and that row carries the id of the entrance
                // used earlier.
                Assert.Equal(Number("select Id from z_appentrance where Code = 'E5'"),
                    Number("select Entranceid from y_order where UserId = @p0", UserId("o-scan")));
            }
        }

        // ---- printing library documents at a partner printer (AoPrinter) -----------------------

        [Fact]
        public void LibraryDocumentPrintsOnThisSitesPrinterAfterPayment()
        {
            // No price rows, so every sheet at this printer costs its Price of 30.
            Printer("T6-MAC", 30);
            using (var client = site.SignInUser("o-ao"))
            {
                // Three pages, a document price of 1.00, not free to print, one copy.
                int id = CartOrder(client, "o-ao", 3, 1.00m, 0, 1);
                Assert.Contains($"/AoPrinter/BuyWordOk/{id}?printer=T6-MAC", Page(client, "/AoPrinter/SelectPrinter/" + id));
                // The confirm page's fee is 3 pages x 0.30 = 0.9, plus the 1.00 document price
                // makes 1.9.
                Assert.Contains("打印费 0.9 元，合计 1.9 元", Page(client, $"/AoPrinter/BuyWordOk/{id}?printer=T6-MAC"));   // 3 pages at 0.30 + 1.00 document
                var money = Post(client, "/AoPrinter/GetOrderMoney", ("id", id), ("td", 2), ("mac", "T6-MAC"), ("copies", 2), ("type", "A4"),
                    ("color", "黑白"), ("duplex", "双面"), ("direction", "纵向"), ("multi", 1));
                // GetOrderMoney also stores these settings on the order, which is why the printed
                // job later carries two copies.
                Assert.Equal("￥2.20", (string)money["obj"]["alljiaStr"]);   // 3 pages two-sided = 2 sheets, x2 at 0.30, + 1.00 document

                Assert.True((bool)Post(client, "/AoPrinter/PayPrint", ("id", id))["state"]);
                // PayPrint creates the web_userwxorder row whose number the payment notice must
                // carry.
                string orderNo = (string)Scalar("select OrderNo from web_userwxorder where PrintOrderId = @p0", id);
                Assert.Matches(@"^\d{12}\w{4}$", orderNo);
                // Before payment, PrintPay redirects to the order's pay page instead of printing.
                Assert.Equal($"/AoPrinter/PrintOrderPay/{id}", Page(client, "/AoPrinter/PrintPay/" + id));

                Assert.Contains("交易成功", site.PayNotice("/Pay/NotifyUrl", orderNo));
                Assert.Equal(1L, Number("select PayFlag from web_userprintorder where Id = @p0", id));
                // The paid order also records one purchase of the document for the user.
                Assert.Single(site.Sql("select Id from web_userwordbuy where UerId = @p0", UserId("o-ao")));
                Assert.Contains("文件已发送到打印机", Page(client, "/AoPrinter/PrintPay/" + id));
                Assert.Contains("\"io_setting_page_copies\":\"2\"", (string)Assert.Single(Standin("jobs"), j => (string)j["printer"] == "T6-MAC")["io_data"]);   // the copies paid for

                // A document whose file is gone fails the whole order: both carts stay and no order line is left behind.
                site.Sql("insert into web_cart (UerId, WordId, Sum) values (@p0, (select max(Id) from web_word), 1)", UserId("o-ao"));
                // This cart refers to the document written by CartOrder above, whose file still
                // exists.
                long kept = Number("select max(Id) from web_cart");
                site.Sql("insert into web_word (Name, FileUrl, Pages, Price, isFreePrint, Flag) values ('资料缺失', '/Upload/missing-o-ao.pdf', 1, 0, 0, 1)");
                site.Sql("insert into web_cart (UerId, WordId, Sum) values (@p0, (select max(Id) from web_word), 1)", UserId("o-ao"));
                // The order mixes the good cart with one whose document file is absent, and
                // CreatOrder refuses it.
                Assert.False((bool)Post(client, "/AoPrinter/CreatOrder", ("carts", $"{kept},{Number("select max(Id) from web_cart")}"))["state"]);
                Assert.Equal(2L, Number("select count(*) from web_cart where UerId = @p0", UserId("o-ao")));
                // No detail row may point at a print order that does not exist, so a refused order
                // leaves nothing behind.
                Assert.Equal(0L, Number("select count(*) from web__userprintorderdetial where OrderId not in (select Id from web_userprintorder)"));

                // Printing two documents, the second of which is gone by then: the first is sent once and kept as sent.
                File.Copy(SiteFixture.Root + "/src/Upload/test-o-ao.pdf", SiteFixture.Root + "/src/Upload/test-o-ao-2.pdf", true);
                site.Sql("insert into web_word (Name, FileUrl, Pages, Price, isFreePrint, Flag) values ('资料二', '/Upload/test-o-ao-2.pdf', 3, 0, 0, 1)");
                site.Sql("insert into web_cart (UerId, WordId, Sum) values (@p0, (select max(Id) from web_word), 1)", UserId("o-ao"));
                // This order takes the kept cart and the new one for the copied file; the
                // missing-document cart is left out.
                int two = (int)Post(client, "/AoPrinter/CreatOrder", ("carts", $"{kept},{Number("select max(Id) from web_cart")}"))["obj"];
                Page(client, $"/AoPrinter/BuyWordOk/{two}?printer=T6-MAC");
                Post(client, "/AoPrinter/PayPrint", ("id", two));
                site.PayNotice("/Pay/NotifyUrl", (string)Scalar("select OrderNo from web_userwxorder where PrintOrderId = @p0", two));
                // The second document's file is deleted after payment and before printing.
                File.Delete(SiteFixture.Root + "/src/Upload/test-o-ao-2.pdf");
                Page(client, "/AoPrinter/PrintPay/" + two);
                Page(client, "/AoPrinter/PrintPay/" + two);
                // One job from the first paid order plus the first document of this order sent
                // once makes 2.
                Assert.Equal(2, Standin("jobs").Count(j => (string)j["printer"] == "T6-MAC"));

                // Searching by a word of the address lists public printers only.
                site.Sql("insert into x_syvenia_printers (Mac, Name, Price, Address, PublicUse, Point, Enabled) values ('T6-OWN', '内部打印机', 30, '图书馆', 0, '116.39,39.90', 1)");
                string found = (string)Post(client, "/AoPrinter/GetPrinterListByKey", ("key", "图书馆"))["msg"];
                Assert.Contains("T6-MAC", found);
                Assert.DoesNotContain("T6-OWN", found);
            }
        }

        [Fact]
        public void PartnerPrinterPricesFreeFirstCopyAndCoupons()
        {
            using (var client = site.SignInUser("o-liyin"))
            {
                // printer 1001 of the stand-in printer platform: A4 black single-sided at 0.20
                int id = CartOrder(client, "o-liyin", 3, 0m, 1, 2);
                Assert.Contains("打印费 0.6 元", Page(client, $"/AoPrinter/BuyWord/{id}?printer=1001"));   // first copy free
                // Amounts are in hundredths of a yuan: spend 0.50 to get 0.30 off, spend 1.00 to
                // get 0.30 off, and a coupon of two free sheets; all are keyed to this user's
                // unionid.
                var coupons = StandinAdd("coupons", "[{\"unionid\":\"union_o-liyin\",\"type\":1,\"satisfymoney\":50,\"reductionmoney\":30,\"printingid\":1,\"usemode\":3}," +
                    "{\"unionid\":\"union_o-liyin\",\"type\":1,\"satisfymoney\":100,\"reductionmoney\":30,\"printingid\":1,\"usemode\":3}," +
                    "{\"unionid\":\"union_o-liyin\",\"type\":0,\"givepapercount\":2,\"printingid\":1,\"usemode\":3}]");
                // Prices the order at printer 1001 with two copies and the given coupon, answering
                // the price after discount.
                string Pays(int couponId) => (string)Post(client, "/AoPrinter/GetOrderMoney", ("id", id), ("td", 1), ("mac", 1001), ("copies", 2), ("type", "A4"),
                    ("color", "黑白"), ("duplex", "单面"), ("direction", "纵向"), ("multi", 1), ("couponId", couponId))["obj"]["youhuijiaStr"];
                Assert.Equal("0.30", Pays((int)coupons[0]["id"]));   // 0.60 is over 0.50: 0.30 off
                Assert.Equal("0.60", Pays((int)coupons[1]["id"]));   // 0.60 does not reach 1.00
                // The order is 0.60; two free sheets at 0.20 take 0.40 off, leaving 0.20.
                Assert.Equal("0.20", Pays((int)coupons[2]["id"]));   // two A4 black single sheets free

                // A coupon whose threshold is not reached is not bound to the order.
                Assert.True((bool)Post(client, "/AoPrinter/PayPrint", ("id", id), ("couponId", (int)coupons[1]["id"]))["state"]);
                // With the unmet coupon the order is still paid for, but CouponId stays 0.
                Assert.Equal(0L, Number("select CouponId from web_userprintorder where Id = @p0", id));

                Assert.True((bool)Post(client, "/AoPrinter/PayPrint", ("id", id), ("couponId", (int)coupons[2]["id"]))["state"]);
                var wx = site.Sql("select OrderNo, Balance from web_userwxorder where PrintOrderId = @p0 order by Id desc", id)[0];
                // The latest wx order for this print order carries the discounted 0.20.
                Assert.Equal(0.2m, Convert.ToDecimal(wx[1]));
                site.PayNotice("/Pay/NotifyUrl", (string)wx[0]);
                Assert.Contains("文件已发送到打印机", Page(client, "/AoPrinter/PrintPay/" + id));
                // Exactly one job is sent for this order number, with both copies.
                Assert.Single(Standin("jobs"), j => (string)j["orderNo"] == (string)wx[0] && (int)j["copies"] == 2);
                Assert.Equal(2, (int)Standin("coupons").First(c => (int)c["id"] == (int)coupons[2]["id"])["state"]);   // used
                // Six pages (3 x 2 copies) at 0.20 each now that the free first copy is used up.
                Assert.Contains("打印费 1.2 元", Page(client, $"/AoPrinter/BuyWord/{id}?printer=1001"));   // the free copy is spent
            }
        }

        [Fact]
        public void RechargeCardPaysAndFreeOrdersPrintWithoutPayment()
        {
            using (var client = site.SignInUser("o-card"))
            {
                // Balances and prices are in hundredths of a yuan; the user first holds only the
                // 1.00 card.
                var card = StandinAdd("cards", "[{\"printingid\":1,\"name\":\"1元卡\",\"balance\":100,\"buymoney\":100},{\"printingid\":1,\"name\":\"5元卡\",\"balance\":500,\"buymoney\":450}]");
                StandinAdd("userCards", "{\"unionid\":\"union_o-card\",\"cardId\":" + card[0]["id"] + "}");
                // Four pages, free-print document, three copies.
                int id = CartOrder(client, "o-card", 4, 0m, 1, 3);
                Assert.Contains("打印费 1.6 元", Page(client, $"/AoPrinter/BuyWord/{id}?printer=1001"));   // 4 pages x2 at 0.20, the first copy free
                // 1.00 on the card is below the 1.60 to pay, so payment fails and the balance is
                // left at 100.
                Assert.Equal("储值卡余额不足", (string)Post(client, "/AoPrinter/PayPrintByBalance", ("id", id))["msg"]);
                Assert.Equal(100, (int)Standin("userCards").Single(c => (string)c["unionid"] == "union_o-card")["balance"]);
                StandinAdd("userCards", "{\"unionid\":\"union_o-card\",\"cardId\":" + card[1]["id"] + "}");
                Assert.Equal("储值卡支付成功", (string)Post(client, "/AoPrinter/PayPrintByBalance", ("id", id))["msg"]);
                Assert.Equal(1L, Number("select PayFlag from web_userprintorder where Id = @p0", id));
                // The two cards held 100 + 500 = 600; after paying 160 the user's cards sum to
                // 440.
                Assert.Equal(440, Standin("userCards").Where(c => (string)c["unionid"] == "union_o-card").Sum(c => (int)c["balance"]));
                // Four pages x 3 copies x 0.20 = 2.40 now that the free copy is spent.
                Assert.Contains("打印费 2.4 元", Page(client, $"/AoPrinter/BuyWord/{id}?printer=1001"));   // the free copy is spent

                int free = CartOrder(client, "o-card", 2, 0m, 1, 1);
                // Either the confirm page or the pay page of the order may show the free-order
                // text.
                Assert.Contains("本单免费", Page(client, $"/AoPrinter/BuyWord/{free}?printer=1001") + Page(client, "/AoPrinter/PrintOrderPay/" + free));
                // A free order is marked paid without any payment and can be printed straight
                // away.
                Assert.True((bool)Post(client, "/AoPrinter/ZorePrint", ("id", free))["state"]);
                Assert.Equal(1L, Number("select PayFlag from web_userprintorder where Id = @p0", free));
                Assert.Contains("文件已发送到打印机", Page(client, "/AoPrinter/PrintPay/" + free));
                // Spending the free print is recorded once for the latest document with that file.
                Assert.Equal(1L, Number("select count(*) from web_word_freeprint where WordId = (select max(Id) from web_word where FileUrl = @p0)", "/Upload/test-o-card.pdf"));
            }
        }

        // ---- WeChat Pay confirmations and print-shop settlement ---------------------------------

        [Fact]
        public void PayNoticeConfirmsEachOrderTypeOnceAndOnlyWhenSigned()
        {
            // Signs in only to create the web_user row, then drops the client.
            site.SignInUser("o-notify").Dispose();
            int user = UserId("o-notify");
            site.Sql("insert into web_word (Name, Price, Flag) values ('购买的文档', 2, 1)");
            site.Sql("insert into web_userrecharge (Rechargebalance, GiveSum) values (10, 2)");
            site.Sql("insert into web_givecoupon (RechargeId, PrintSum, ValidDay, GiveSum) values ((select max(Id) from web_userrecharge), 5, 7, 2)");
            // OrderType chooses how a paid notice is applied: 0 buys WordId, 1 is a recharge whose
            // IsCoupon holds the recharge id, 2 is a cart order.
            string insert = "insert into web_userwxorder (OrderNo, UerId, Balance, OrderType, AddTime, OrderFlag, WordId, IsCoupon) values (@p0, @p1, @p2, @p3, datetime('now','localtime'), 0, @p4, @p5)";
            site.Sql(insert, "N-WORD", user, 2, 0, Scalar("select max(Id) from web_word"), 0);
            site.Sql(insert, "N-RECHARGE", user, 10, 1, 0, Scalar("select max(Id) from web_userrecharge"));
            site.Sql(insert, "N-CART", user, 1, 2, 0, 0);

            // An unsigned notice is refused, as is a signed one reporting failure, and the user's
            // balance stays 0.
            Assert.Contains("FAIL", site.PayNotice("/Pay/NotifyUrl", "N-RECHARGE", signed: false));
            Assert.Contains("FAIL", site.PayNotice("/Pay/NotifyUrl", "N-RECHARGE", result: "FAIL"));   // signed, but the payment failed
            Assert.Equal(0m, Convert.ToDecimal(Scalar("select Balance from web_user where Id = @p0", user)));
            foreach (var no in new[] { "N-WORD", "N-RECHARGE", "N-CART" })
                Assert.Contains("交易成功", site.PayNotice("/Pay/NotifyUrl", no));
            // A second notice for a paid order is answered as not found and credits nothing.
            Assert.Contains("订单不存在", site.PayNotice("/Pay/NotifyUrl", "N-RECHARGE"));   // a repeated notice credits nothing

            Assert.Equal(3L, Number("select count(*) from web_userwxorder where UerId = @p0 and OrderFlag = 1", user));
            Assert.Equal(2m, Convert.ToDecimal(Scalar("select Price from web_userwordbuy where UerId = @p0", user)));
            // The balance is the recharge's 10 once, and the recharge's GiveSum of 2 yields two
            // 5-sheet coupons.
            Assert.Equal(10m, Convert.ToDecimal(Scalar("select Balance from web_user where Id = @p0", user)));
            Assert.Equal(2L, Number("select count(*) from web_usercoupon where UerId = @p0 and PrintSum = 5", user));
        }

        [Fact]
        public void ShopIsPaidFromThirtyFenAndOnlyItsOwnerSeesTheReceipt()
        {
            // A fresh openid per run, so counting its lines in the payout log sees only this run's
            // transfers.
            string keeperId = "o-keeper" + Guid.NewGuid().ToString("N").Substring(0, 8);   // the payout log outlives a run
            site.Sql("insert into x_printshop (Name, WxOpenid, Istip) values ('结算店', @p0, 1)", keeperId);
            int shop = (int)Number("select max(Id) from x_printshop");
            // Pmid 0 marks an order not yet paid out to the shop.
            string order = "insert into x_printorder (PrintShopId, FromId, Pages, TotalPrice, AddTime, OrderNo, Pmid) values (@p0, 3, 1, @p1, datetime('now','localtime'), @p2, 0)";
            site.Sql(order, shop, 0.2m, "S-1");
            string log = Path.Combine(SiteFixture.Root, "src", "App_Data", "WeixinStandIn.log");
            // Counts payout requests in the log that name the keeper's openid; no log file counts
            // as none.
            Func<int> transfers = () => File.Exists(log) ? File.ReadAllLines(log).Count(l => l.Contains("TenPayV3.Transfers") && l.Contains("\"openid\":\"" + keeperId + "\"")) : 0;
            using (var client = site.NewClient())
            {
                Assert.Equal("SUCCESS", Page(client, "/Pay/PrintShopSettlement"));
                // The shop's unsettled total is 0.20, below 0.30, so no payout is asked for.
                Assert.Equal(0, transfers());                 // 0.20 is under the 0.30 threshold
                site.Sql(order, shop, 0.15m, "S-2");
                Assert.Equal("SUCCESS", Page(client, "/Pay/PrintShopSettlement"));
                // 0.20 + 0.15 = 0.35 reaches 0.30, so one payout is asked for.
                Assert.Equal(1, transfers());                 // the payout is asked for; the stand-in refuses it
                // Both orders stay at Pmid 0 because the payout was not made.
                Assert.Equal(2L, Number("select count(*) from x_printorder where PrintShopId = @p0 and Pmid = 0", shop));
            }

            // A receipt record for the shop; the keeper's openid matches the shop's WxOpenid,
            // which is what lets them see it.
            site.Sql("insert into x_printmoney (PrintShopId, OrderNo, DoBalance, Introduce, Flag, AddTime) values (@p0, 'PM-RECEIPT', 0.35, '结算店收款', 1, datetime('now','localtime'))", shop);
            using (var keeper = site.SignInUser(keeperId))
            using (var stranger = site.SignInUser("o-stranger"))
            {
                Assert.Contains("结算店收款", Page(keeper, "/Pay/SettlementOrder/PM-RECEIPT"));
                // Any other signed-in user is redirected to a permission error instead of the
                // receipt.
                Assert.Equal("/Pay/Error/无权限查看收款订单详情", Page(stranger, "/Pay/SettlementOrder/PM-RECEIPT"));
            }
        }
    }
}
