/*
 * Drives the front site end to end over HTTP through the shared SiteFixture. Each test signs in
 * one or more fresh users and writes the back-office rows it needs with raw SQL. It then calls
 * controller actions through Get, Post or Location and checks either the answer text or the rows
 * the site wrote. Unique suffixes on open ids, names and codes keep tests apart while they share
 * one site and one database, and only the poster test puts its settings rows back afterwards. The
 * helpers below read a scalar or an int id from a query, read a redirect target, pull the msg
 * field out of a JSON answer and enter a published document together with its file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static SharePint.Tests.SiteFixture;

namespace SharePint.Tests
{
    /// <summary>
    /// The front site's accounts and word library (User, Oauth, Home, Cart, Coupon, Api, Web and
    /// Reservation controllers), signed in through the WeChat sign-in stand-in. Rows an admin enters
    /// in the back office (documents, schools, partners, coupon activities, settings) are written
    /// straight into the database.
    /// </summary>
    [Collection("site")]
    public class AccountsAndLibraryTests
    {
        /// <summary>
        /// Handed in by xUnit from the "site" collection fixture, so every test class in that
        /// collection works against the same instance.
        /// </summary>
        private readonly SiteFixture site;

        public AccountsAndLibraryTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Adds the first 8 hex digits of a new GUID. For example, Unique("o-new") gives "o-new"
        /// plus 8 hex characters, which keeps rows from different tests and runs apart.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Returns the first column of the first row, or null when the query returns no rows.
        /// </summary>
        private object Value(string sql, params object[] args) => site.Sql(sql, args).Select(row => row[0]).FirstOrDefault();

        /// <summary>
        /// Convert.ToInt32 accepts whatever boxed numeric type the query returns and turns a null
        /// (no row) into 0 instead of throwing.
        /// </summary>
        private int Id(string sql, params object[] args) => Convert.ToInt32(Value(sql, args));

        /// <summary>Where the answer redirects to (the site sends some of its Chinese redirect paths as raw UTF-8).</summary>
        private static string Location(HttpClient c, string url) =>
            Uri.UnescapeDataString(Encoding.UTF8.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(c.GetAsync(url).Result.Headers.Location.OriginalString)));

        /// <summary>
        /// Takes the text between the quotes of the first "msg" field. It gives the empty string
        /// when the answer has no such field, because a failed Match leaves its group value empty.
        /// </summary>
        private static string Msg(string json) => Regex.Match(json, "\"msg\":\"([^\"]*)\"").Groups[1].Value;

        /// <summary>A published document with its file, as the back office enters it; answers its id.</summary>
        private int Word(string name, string price, int authorId = 0, int albumId = 0, int classId = 0)
        {
            // The site reads the document's file from src/Upload, so each entered document gets a
            // small file named after it. The preview test later reads this exact content back.
            File.WriteAllText(Path.Combine(SiteFixture.Root, "src", "Upload", name + ".pdf"), "%PDF-1.4");
            // Price is spliced into the SQL text rather than bound, so callers pass a literal such
            // as "2.5". Name and FileName both bind @p0, and Flag 1 is the published state that
            // the library test contrasts with a Flag 0 row.
            site.Sql("insert into web_word (Name, Remark, Flag, Price, UserId, FileName, FileUrl, Pages, ClassId, AlbumId, Tag) values (@p0, 'r', 1, " + price +
                ", @p1, @p0, @p2, 2, @p3, @p4, '')", name, authorId, "/Upload/" + name + ".pdf", classId, albumId);
            // Finding the row by name works because every caller passes a Unique name.
            return Id("select Id from web_word where Name = @p0", name);
        }

        /// <summary>
        /// A web_user row exists only after a sign-in, so an open id that never signed in yields 0
        /// through Id.
        /// </summary>
        private int UserId(string openId) => Id("select Id from web_user where OpenId = @p0", openId);

        [Fact]
        public void SignInComesBackToThePageFirstAskedForAndChecksTheState()
        {
            string openId = Unique("o-new");
            using (var c = site.NewClient())
            {
                // Without a sign-in, a protected page redirects to the login action, and login in
                // turn redirects to the sign-in page with a query string.
                Assert.Equal("/User/Login", Location(c, "/User/MyWallet"));
                Assert.Contains("/wx-signin.html?", Location(c, "/User/Login"));
                // A callback whose state does not match is sent to the error page.
                Assert.Equal("/Error/Index", Location(c, "/User/BaseCallback?code=" + openId + "&state=other"));
                // The code joins the open id, a name and a third field with %7C, an encoded '|'.
                // With the right state, the callback returns to MyWallet, the page first asked
                // for, and the new user starts with a balance of 0.
                Assert.Equal("/User/MyWallet", Location(c, "/User/BaseCallback?code=" + openId + "%7CAnn%7C1&state=Torrevan"));
                Assert.Contains("余额 0 元", Get(c, "/User/MyWallet"));
            }
            // The stored union id is the open id with a "union_" prefix.
            Assert.Equal("union_" + openId, Value("select unionId from web_user where OpenId = @p0", openId));
        }

        [Fact]
        public void PartnerEntryIsCreditedOnABalancePurchaseThatPaysTheAuthor()
        {
            string appId = Unique("app"), buyer = Unique("o-buyer"), author = Unique("o-author");
            // The partner's Appid is the unique name itself, and Oauth/Index is later called with
            // that same value.
            site.Sql("insert into press_user (UserName, Name, Flag, Appid) values (@p0, @p0, 1, @p0)", appId);
            int pressId = Id("select Id from press_user where Appid = @p0", appId);
            // Signing the author in and dropping the client at once only creates the author's user
            // row, so Word can record its id as the document's UserId.
            site.SignInUser(author).Dispose();
            int word = Word(Unique("w"), "2.5", UserId(author));
            using (var c = site.SignInUser(buyer))
            {
                // Entering through the partner's Oauth link lands on the document index and ties
                // this buyer's later purchase to the partner.
                Assert.Equal("/Doc/Index", Location(c, "/Oauth/Index/" + appId));
                Assert.Contains("<h1>" + appId + "</h1>", Get(c, "/Home/Press/" + pressId));
                // A new user's balance is 0, so the first purchase is refused. With a balance of
                // 10 it succeeds, and a repeat is refused as already bought.
                Assert.Contains("您的余额不足", Post(c, "/Home/BuyWordByBalance", "id", word));
                site.Sql("update web_user set Balance = 10 where OpenId = @p0", buyer);
                Assert.Contains("余额购买成功", Post(c, "/Home/BuyWordByBalance", "id", word));
                Assert.Contains("文档已购买", Post(c, "/Home/BuyWordByBalance", "id", word));
                // Once the document is bought, its payment page redirects straight to the
                // document.
                Assert.Equal("/Home/Word/" + word, Location(c, "/Home/WordBuy/" + word));
            }
            // The buyer keeps 10 − 2.5 = 7.5, and the author's Profit receives the whole 2.5
            // price.
            Assert.Equal(7.5m, Convert.ToDecimal(Value("select Balance from web_user where OpenId = @p0", buyer)));
            Assert.Equal(2.5m, Convert.ToDecimal(Value("select Profit from web_user where OpenId = @p0", author)));
            // FenxiaoId on the purchase row holds the partner id from the earlier Oauth visit.
            Assert.Equal(pressId, Id("select FenxiaoId from web_userwordbuy where WordId = @p0", word));
        }

        [Fact]
        public void WeChatPayPagesOpenUnpaidOrders()
        {
            string openId = Unique("o-payer");
            int word = Word(Unique("w"), "3");
            // A recharge option worth 20 that gives 2 print coupons, which the Recharge page
            // shows.
            site.Sql("insert into web_userrecharge (Rechargebalance, GiveSum, Sort) values (20, 2, 1)");
            int recharge = Id("select max(Id) from web_userrecharge");
            using (var c = site.SignInUser(openId))
            {
                // Opening a payment page creates an unpaid WeChat order. The "paySign " text shows
                // that the pay parameters were rendered into the page.
                Assert.Contains("paySign ", Get(c, "/Home/WordBuy/" + word));
                Assert.Contains("赠送 2 张打印券", Get(c, "/User/Recharge/" + recharge));
                // A non-numeric id is redirected to an error path carrying the message, which
                // Location decodes back to Chinese.
                Assert.Equal("/Error/Index/参数类型错误", Location(c, "/User/Recharge?v=abc"));
            }
            // Ordering by Id puts the orders in the order the pages were opened: the document
            // payment first, then the recharge.
            var orders = site.Sql("select OrderType, OrderFlag, WordId, IsCoupon from web_userwxorder where UerId = @p0 order by Id", UserId(openId));
            // The document page's order has OrderType 0 and carries the word id. The recharge
            // page's order has OrderType 1, no word, and the recharge option id in IsCoupon. Both
            // have OrderFlag 0.
            Assert.Equal(new[] { 0, 0, word, 0 }, orders[0].Select(Convert.ToInt32));
            Assert.Equal(new[] { 1, 0, 0, recharge }, orders[1].Select(Convert.ToInt32));
        }

        [Fact]
        public void ProfileSettingsAreSavedAndABadMailIsRefused()
        {
            string openId = Unique("o-profile");
            using (var c = site.SignInUser(openId))
            {
                // The mail format is checked on submit. Only the accepted address is what the
                // database check at the end expects.
                Assert.Contains("请输入正确的邮箱", Post(c, "/User/SetUserMail", "mail", "not-a-mail"));
                Assert.Contains("邮箱信息提交成功", Post(c, "/User/SetUserMail", "mail", "ann@example.com"));
                // An empty value is refused. Each field then has its own {Field}settingAction
                // endpoint taking txt, and each value includes the open id so it can be recognised
                // on the profile page.
                Assert.Contains("参数错误", Post(c, "/User/NicknamesettingAction", "txt", ""));
                foreach (var s in new[] { "Nickname", "Birth", "Phone", "Area", "School", "Major" })
                    Assert.Contains("信息设置成功", Post(c, "/User/" + s + "settingAction", "txt", s + openId));
                // The upload takes a data URL and answers the saved image's path in msg. That path
                // is then fetched to prove the image is served.
                string head = Msg(Post(c, "/User/UserHeadImgUpload", "base64", "data:image/png;base64," + Pixel));
                Assert.Equal(HttpStatusCode.OK, c.GetAsync(head).Result.StatusCode);
                // The profile page shows the major as "专业 " followed by the saved text.
                Assert.Contains("专业 Major" + openId, Get(c, "/User/Index"));
            }
            Assert.Equal("ann@example.com", Value("select Mail from web_user where OpenId = @p0", openId));
        }

        /// <summary>A 1x1 PNG.</summary>
        private const string Pixel = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

        [Fact]
        public void AddressesKeepOneDefault()
        {
            using (var c = site.SignInUser(Unique("o-address")))
            {
                // Without the phone, area and street fields, adding an address is refused.
                Assert.Contains("参数错误", Post(c, "/User/AddUserAddressAction", "txtname", "A"));
                foreach (var name in new[] { "A", "B" })
                    Assert.Contains("收货信息添加成功", Post(c, "/User/AddUserAddressAction", "txtname", name, "txtphone", "1", "area1", "s", "area2", "c", "area3", "x", "txtaddress", "r"));
                // The address ids are read from the edit links on the settings page, in page
                // order.
                var ids = Regex.Matches(Get(c, "/User/Addresssetting"), "/User/EditUserAddress/(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                // The second address is made the default, the first is edited to C, and then the
                // default one is deleted.
                Assert.Contains("默认设置成功", Post(c, "/User/OneUserAddressAction", "id", ids[1]));
                Assert.Contains("收货信息修改成功", Post(c, "/User/EditUserAddressAction", "id", ids[0], "txtname", "C", "txtphone", "2", "area1", "s", "area2", "c", "area3", "x", "txtaddress", "r"));
                Assert.Contains("收货信息删除成功", Post(c, "/User/DelUserAddressAction", "id", ids[1]));
                // After the default address is deleted, the one remaining address, C, is marked as
                // the default, so the user is not left without one.
                Assert.Contains("C 2 s c x r （默认）", Get(c, "/User/Addresssetting"));
            }
        }

        [Fact]
        public void PhoneBindingNeedsTheCaptchaAndTheSmsCode()
        {
            using (var c = site.SignInUser(Unique("o-phone")))
            {
                // A fresh user has no phone bound yet.
                Assert.Contains("需完善手机号", Post(c, "/User/IsAddPhone"));
                // Before any captcha image has been fetched, a wrong code gets the error ending in
                // 001. Once an image has been fetched, a wrong code gets the plain message.
                Assert.Contains("图片验证码错误001", Post(c, "/User/SendSms", "phone", "13900000001", "code", "x"));
                // The captcha is served with the media type "image/Gif", in exactly that casing.
                Assert.Equal("image/Gif", c.GetAsync("/User/GetVerificationCode").Result.Content.Headers.ContentType.MediaType);
                Assert.Contains("\"图片验证码错误\"", Post(c, "/User/SendSms", "phone", "13900000001", "code", "!!!!"));
                // No SMS code was sent, so binding the phone is refused with the phone-number
                // error.
                Assert.Contains("手机号码错误", Post(c, "/User/AddPhone", "phone", "13900000001", "code", "123456"));
                // The paper form checks the name before the phone. "1" is then refused as a phone
                // number.
                Assert.Contains("姓名不能为空", Post(c, "/Web/PaperWordDo", "name", "", "school", "s", "major", "m", "year", "2020", "phone", "1", "code", "1"));
                Assert.Contains("手机号码错误", Post(c, "/Web/PaperWordDo", "name", "n", "school", "s", "major", "m", "year", "2020", "phone", "1", "code", "1"));
            }
        }

        [Fact]
        public void SchoolDirectoryListsShownSchoolsAndTheUserBindsOne()
        {
            string school = Unique("校");
            // One shown and one hidden school. Only the IsShow 1 school may appear in GetSchools.
            site.Sql("insert into stu_school (Name, IsShow) values (@p0, 1), (@p1, 0)", school, school + "隐");
            int sid = Id("select Id from stu_school where Name = @p0", school);
            site.Sql("insert into stu_college (SchoolId, Name) values (@p0, '学院')", sid);
            int cid = Id("select Id from stu_college where SchoolId = @p0", sid);
            site.Sql("insert into stu_profession (SchoolId, CollegeId, Name) values (@p0, @p1, '专业')", sid, cid);
            string openId = Unique("o-school");
            using (var c = site.SignInUser(openId))
            {
                string schools = Get(c, "/Api/GetSchools");
                Assert.Contains(school, schools);
                Assert.DoesNotContain(school + "隐", schools);
                // After the real schools, the list ends with an extra entry with id 0 and the name
                // "其他".
                Assert.EndsWith("{\"id\":0,\"name\":\"其他\"}]}", schools);
                Assert.Contains("\"schoolId\":" + sid + ",\"name\":\"学院\"", Get(c, "/Api/GetColleges/" + sid));
                Assert.Contains("\"collegeId\":" + cid + ",\"name\":\"专业\"", Get(c, "/Api/GetProfessions/" + cid));
                Assert.Contains(school, Post(c, "/Api/GetSchool/" + sid));
                // Binding school, college and profession (pid 0 here) succeeds, yet the combined
                // check still reports the missing phone.
                Assert.Contains("学院信息设置成功", Post(c, "/User/AddSchoolInfo", "sid", sid, "cid", cid, "pid", 0));
                Assert.Contains("需完善手机号", Post(c, "/User/IsAddPhoneAndSchoolInfo"));
            }
            // The bound college id is stored on the user in stu_collegeid.
            Assert.Equal(cid, Id("select stu_collegeid from web_user where OpenId = @p0", openId));
            // The state endpoint under StandinUrl then lists the bound school and college by name.
            using (var stand = new HttpClient())
                Assert.Contains("\"school\": \"" + school + "\", \"college\": \"学院\"", stand.GetStringAsync(site.StandinUrl + "/_standin/state").Result);
        }

        [Fact]
        public void LibraryBrowsingCountsViewsAndCollectsOnce()
        {
            string name = Unique("类");
            site.Sql("insert into web_classtype (Name, Sort) values (@p0, 1)", name);
            int classId = Id("select Id from web_classtype where Name = @p0", name);
            // A channel in the new class, so the class's album page and the album's document list
            // have something to show.
            site.Sql("insert into web_album (Name, ClassId, Sort, ImageA) values (@p0, @p1, 1, '')", name + "频道", classId);
            int album = Id("select Id from web_album where ClassId = @p0", classId);
            int word = Word(Unique("w"), "1", 0, album, classId);
            // An unpublished (Flag 0) document in the same class and channel, entered without Word
            // and so without a file. It must stay out of lists, and opening it must lead to an
            // error.
            site.Sql("insert into web_word (Name, Flag, ClassId, AlbumId) values (@p0, 0, @p1, @p2)", name + "待审", classId, album);
            string openId = Unique("o-reader");
            using (var c = site.SignInUser(openId))
            {
                Assert.Contains("/Home/Album/" + album, Post(c, "/Home/GetAllWord"));
                Assert.Contains(name + "频道", Get(c, "/Home/Albums/" + classId));
                Assert.Contains("/Home/Word/" + word, Get(c, "/Home/Album/" + album));
                // With sid 0 and an empty keyword, only the class id narrows the list.
                Assert.Contains("/Home/Word/" + word, Post(c, "/Home/GetWordList", "page", 1, "cid", classId, "sid", 0, "mysort", 2, "keyword", ""));
                Assert.DoesNotContain(name + "待审", Post(c, "/Home/GetWordList", "page", 1, "cid", classId, "sid", 0, "mysort", 2, "keyword", ""));
                // Two views here give the LookSum of 2 checked at the end. The refused view of the
                // unpublished document does not count on this row.
                Get(c, "/Home/Word/" + word);
                Get(c, "/Home/Word/" + word);
                Assert.StartsWith("/Error/Index/", Location(c, "/Home/Word/" + Id("select Id from web_word where Name = @p0", name + "待审")));
                int me = UserId(openId);
                // The first collect succeeds. The same document collected again is refused with
                // the already-collected message, and it appears once in MyCollect.
                Assert.Contains("内容收藏成功", Post(c, "/Home/UserWordCollect", "wordid", word, "userid", me, "flag", 1));
                Assert.Contains("该内容已收藏", Post(c, "/Home/UserWordCollect", "wordid", word, "userid", me, "flag", 1));
                Assert.Contains("/Home/Word/" + word, Get(c, "/User/MyCollect"));
            }
            Assert.Equal(2, Id("select LookSum from web_word where Id = @p0", word));
        }

        [Fact]
        public void CartCountsCopiesAndChargesOnlyWordsNotYetBought()
        {
            string openId = Unique("o-cart");
            int bought = Word(Unique("w"), "5"), other = Word(Unique("w"), "2");
            using (var c = site.SignInUser(openId))
            {
                // The first document is recorded as already bought before it goes into the cart.
                site.Sql("insert into web_userwordbuy (UerId, WordId, BuyType, Flag, Price) values (@p0, @p1, 1, 1, 5)", UserId(openId), bought);
                // The second document is added twice. It stays one cart line with two copies,
                // which is why lowering its count below works once.
                foreach (var w in new[] { bought, other, other })
                    Assert.Contains("成功加入待印", Post(c, "/Home/AddWordToCart", "id", w));
                // Each cart line renders a hidden id followed by a hidden flag input with value 0.
                // The regex collects those ids in page order.
                var carts = Regex.Matches(Get(c, "/Cart/Index"), "name=\"id\" value=\"(\\d+)\" /><input type=\"hidden\" name=\"flag\" value=\"0\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                // flag 0 lowers the count of the second line from 2 copies to 1. A second lowering
                // is refused at the minimum of 1.
                Assert.Contains("资料数量修改成功", Post(c, "/Cart/CartSumChange", "id", carts[1], "flag", 0));
                Assert.Contains("资料最小数量为1份", Post(c, "/Cart/CartSumChange", "id", carts[1], "flag", 0));
                // Only the unbought document is charged: price 2 × 1 copy = 2, while the
                // already-bought one adds nothing. An empty selection is refused.
                Assert.Contains("\"msg\":\"2\",\"obj\":2", Post(c, "/Cart/GetCartMoney", "carts", string.Join(",", carts)));
                Assert.Contains("您未选择任何资料", Post(c, "/Cart/GetCartMoney", "carts", ""));
                Assert.Contains("资料已移除", Post(c, "/Cart/CartDel", "id", carts[0]));
            }
        }

        [Fact]
        public void CartCheckoutIsPaidThenPrintedAndFollowsThePrinter()
        {
            string openId = Unique("o-checkout");
            int word = Word(Unique("w"), "2"), other = Word(Unique("w"), "1");
            using (var c = site.SignInUser(openId))
            {
                Post(c, "/Home/AddWordToCart", "id", word);
                Post(c, "/Home/AddWordToCart", "id", other);
                // The cart ids are read from the database. Both documents are unique to this test,
                // so these are exactly its two lines.
                string cart = string.Join(",", site.Sql("select Id from web_cart where WordId in (@p0, @p1)", word, other).Select(r => r[0]));
                // CreatOrder answers the new print order id in obj and removes the ordered lines
                // from the cart.
                string order = Regex.Match(Post(c, "/Cart/CreatOrder", "carts", cart), "\"obj\":(\\d+)").Groups[1].Value;
                Assert.Empty(site.Sql("select Id from web_cart where WordId = @p0", word));
                Get(c, "/Cart/SelectPrinter/" + order);
                // An empty printer number is answered as offline. With 1001 the choice is saved,
                // and the order page shows shop, printer, address and a document fee of 2 + 1 = 3.
                Assert.Contains("打印机已离线", Post(c, "/Cart/RightPrinter", "id", order, "pno", "", "pname", "P", "lng", "1", "lat", "1", "sid", "1", "sname", "S"));
                Assert.Contains("打印机选择成功", Post(c, "/Cart/RightPrinter", "id", order, "pno", "1001", "pname", "P", "lng", "1", "lat", "1", "sid", "1", "sname", "S", "saddress", "A"));
                Assert.Contains("S P（A），资料费 3 元", Get(c, "/Cart/PrintOrder/" + order));
                Assert.Contains("paySign ", Get(c, "/Cart/PrintOrderPay/" + order));
                // While the order is unpaid, every result page redirects back to the pay page.
                foreach (var page in new[] { "PayResult", "PrintResultSuccess", "PrintResultError" })
                    Assert.Equal("/Cart/PrintOrderPay/" + order, Location(c, "/Cart/" + page + "/" + order));
                // AoPrinter's PrintPay likewise redirects to its own pay page while the order is
                // unpaid.
                Assert.Equal("/AoPrinter/PrintOrderPay/" + order, Location(c, "/AoPrinter/PrintPay/" + order));
                Assert.Contains("打印中", Post(c, "/Cart/GetOrderPrintState", "id", order));

                // The WeChat order behind the print order has OrderType 2. Its OrderNo is what the
                // payment notice must carry.
                string orderNo = Value("select OrderNo from web_userwxorder where PrintOrderId = @p0 and OrderType = 2", order).ToString();
                // After the notice, the print order is marked paid, and there is one purchase row
                // for each of the two documents.
                Assert.Contains("交易成功", site.PayNotice("/Pay/NotifyUrl", orderNo));
                Assert.Equal(1, Id("select PayFlag from web_userprintorder where Id = @p0", order));
                Assert.Equal(2, Id("select count(*) from web_userwordbuy where UerId = @p0 and WordId in (@p1, @p2)", UserId(openId), word, other));
                // The paid result page links to AoPrinter/PrintPay, and opening that link sends
                // the files to the printer.
                string print = Regex.Match(Get(c, "/Cart/PayResult/" + order), "href=\"(/AoPrinter/PrintPay/\\d+)\"").Groups[1].Value;
                Assert.Contains("文件已发送到打印机", Get(c, print));
                // Each detail row gets a printer-platform job number. The jobs recorded under
                // StandinUrl for this order must carry exactly those two numbers, compared after
                // sorting.
                var numbers = site.Sql("select PrinterOrderNo from web__userprintorderdetial where OrderId = @p0", order).Select(r => (string)r[0]).ToList();
                var jobs = Newtonsoft.Json.Linq.JArray.Parse(new HttpClient().GetStringAsync(site.StandinUrl + "/_standin/state/jobs").Result);
                Assert.Equal(2, numbers.Count(n => n != ""));
                Assert.Equal(numbers.OrderBy(n => n), jobs.Where(j => (string)j["orderNo"] == orderNo).Select(j => (string)j["platformNo"]).OrderBy(n => n));

                // The printer platform reports each job's state; the order follows it.
                Post(c, "/Cart/PrintTaskNotifyUrl", "orderNo", numbers[0], "orderStatus", 7);
                // Status 7 on one job makes the polled state point at the error page. Status 6 on
                // the same job then switches it to the success page.
                Assert.Contains("/Cart/PrintResultError/" + order, Post(c, "/Cart/GetOrderPrintState", "id", order));
                Post(c, "/Cart/PrintTaskNotifyUrl", "orderNo", numbers[0], "orderStatus", 6);
                Assert.Contains("/Cart/PrintResultSuccess/" + order, Post(c, "/Cart/GetOrderPrintState", "id", order));
                Get(c, "/Cart/PrintResultSuccess/" + order);
            }
            // A different user opening this print order is redirected to an error page.
            using (var stranger = site.SignInUser(Unique("o-stranger")))
                Assert.StartsWith("/Error/Index/", Location(stranger, "/Cart/PrintOrder/" + Value("select PrintOrderId from web_userwxorder where UerId = @p0", UserId(openId))));
        }

        [Fact]
        public void MyFilesGoToTheCloudDriveOnceAndStayPrivate()
        {
            int word = Word(Unique("w"), "0");
            int file;
            using (var c = site.SignInUser(Unique("o-files")))
            {
                // The file field must be named Img_btn. The upload then appears in MyFile under
                // its file name.
                var upload = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 37, 80, 68, 70 }), "Img_btn", "mine.pdf" } };
                Assert.Contains("上传成功", c.PostAsync("/User/UserUploadImage", upload).Result.Content.ReadAsStringAsync().Result);
                Assert.Contains("mine.pdf", Get(c, "/User/MyFile"));
                // A library document is saved to the drive once, and a second save is refused. The
                // web_file row records the document in DownId.
                Assert.Contains("印文下载成功", Post(c, "/User/DownloadFileAction", "id", word));
                Assert.Contains("印文已存在云盘", Post(c, "/User/DownloadFileAction", "id", word));
                file = Id("select Id from web_file where DownId = @p0", word);
                Assert.Contains("/User/MyPanLook/" + file, Get(c, "/User/MyPan"));
                // The preview link: the viewer page, with the document's address after '#', relative to the page.
                var look = Regex.Match(Get(c, "/User/MyPanLook/" + file), "href=\"(/Assets/plugins/viewerjs/)#([^\"]+)\"").Groups;
                // The viewer page must open. The part after '#' is then resolved against the
                // viewer path, as a browser would resolve it.
                Get(c, look[1].Value);
                // AbsolutePath drops the host so Get can use the path. The body must equal the
                // text Word wrote.
                Assert.Equal("%PDF-1.4", Get(c, new Uri(new Uri(site.BaseUrl + look[1].Value), look[2].Value).AbsolutePath));
            }
            using (var stranger = site.SignInUser(Unique("o-peeker")))
            {
                // Another user cannot preview the file, and a delete request from them is answered
                // as if the file were lost.
                Assert.StartsWith("/Error/Index/", Location(stranger, "/User/MyPanLook/" + file));
                Assert.Contains("您的资料已丢失", Post(stranger, "/User/DelMyFile", "id", file));
            }
        }

        [Fact]
        public void CouponsAreClaimedOncePerActivityAndOnlyByFollowers()
        {
            // The activity code is unique, and the group id is random, so the two scan coupons
            // form their own group.
            string code = Unique("KX"), group = new Random().Next(100000, 999999).ToString();
            // An activity coupon type with 7 valid days and pagers 5; MyCoupon later shows it as
            // 5.
            site.Sql("insert into web_coupontype (type, name, code, validday, pagers) values (1, '开学季', @p0, 7, 5)", code);
            // Two unclaimed (UerId 0) scan coupons in one group, numbered with the code plus "a"
            // and plus "b".
            site.Sql("insert into web_usercoupon (UerId, PrintSum, Instroduce, GroupId, CouponNo, ValidDay) values (0, 3, '扫码券', @p0, @p1, 10), (0, 3, '扫码券', @p0, @p2, 10)", group, code + "a", code + "b");
            using (var fan = site.SignInUser(Unique("o-fan")))
            using (var other = site.SignInUser(Unique("o-other")))
            using (var passer = site.SignInUser(Unique("o-passer"), follows: false))
            {
                // A follower's first claim of the activity succeeds, and a second claim is
                // refused.
                Assert.Equal("/Coupon/ActivityCouponSuccess/" + code, Location(fan, "/Coupon/ActivityCoupon/" + code));
                Assert.Equal("/Error/ActivityCoupon/本次活动您已参加并领取了打印券", Location(fan, "/Coupon/ActivityCoupon/" + code));
                // This user signed in as not following, so the activity page asks them to follow
                // first.
                Assert.Contains("请先关注公众号", Get(passer, "/Coupon/ActivityCoupon/" + code));
                Assert.Contains("扫码券 3 张", Get(fan, "/User/ScanGetCoupon/" + code + "a"));
                // A user who claimed "a" cannot also take "b" from the same group. A second user
                // cannot take "a" once it is claimed. A non-follower is redirected to the
                // subscribe page for "b".
                Assert.Equal("/Error/ScanGetCoupon/本次活动您已参加并领取了打印券", Location(fan, "/User/ScanGetCoupon/" + code + "b"));
                Assert.Equal("/Error/ScanGetCoupon/打印券已被领取", Location(other, "/User/ScanGetCoupon/" + code + "a"));
                Assert.Equal("/User/ScanSubscribe/" + code + "b", Location(passer, "/User/ScanGetCoupon/" + code + "b"));
                Assert.Contains("开学季 5 张", Get(fan, "/User/MyCoupon"));
            }
        }

        [Fact]
        public void ReferralPosterFollowsItsSwitch()
        {
            string openId = Unique("o-sharer");
            using (var c = site.SignInUser(openId))
            {
                // The switch is the seeded settings row no 10001 that Manager's SetUserShared sets.
                site.Sql("update cpconfiginfo set c_ht = '0' where no = 10001");
                // With the switch at '0', MySharedCode redirects to a result page. With '1', the
                // poster call reports a 30-day expiry and sets SharedTime on the user.
                Assert.Equal("/User/MySharedCodeResult", Location(c, "/User/MySharedCode"));
                site.Sql("update cpconfiginfo set c_ht = '1' where no = 10001");
                Get(c, "/User/MySharedCode");
                Assert.Contains("您的专属分享码还有30天到期", Post(c, "/User/GetMySharedImage"));
            }
            Assert.NotNull(Value("select SharedTime from web_user where OpenId = @p0", openId));
        }

        [Fact]
        public void SharePosterIsDrawnWithTheWeChatAvatar()
        {
            // A blank 600x800 PNG written under src at the path the settings row will name as the
            // background.
            string bg = "/Upload/images/poster-bg.png";
            using (var image = new System.Drawing.Bitmap(600, 800))
                image.Save(Path.Combine(SiteFixture.Root, "src") + bg, System.Drawing.Imaging.ImageFormat.Png);
            string openId = Unique("o-poster");
            using (var c = site.SignInUser(openId))
            {
                // Rows 10001 (sharing on), 10010 (the background) and 10015 (draw the avatar) as the Manager sets them.
                site.Sql("update cpconfiginfo set c_ht = '1' where no in (10001, 10015)");
                site.Sql("update cpconfiginfo set c_ht = @p0 where no = 10010", bg);
                // The finally sets the three settings rows back to null, so later tests find them
                // unset even if the page fails.
                try
                {
                    Get(c, "/Do/ShareCoupon");
                }
                finally
                {
                    site.Sql("update cpconfiginfo set c_ht = null where no in (10001, 10010, 10015)");
                }
            }
            int id = UserId(openId);
            // Drawing the avatar saves it as {id}_head.png under Upload/down/qrcode and points
            // HeadImgUrl at it. The poster itself is written to Upload/images as {id}.png.
            Assert.Equal($"/Upload/down/qrcode/{id}_head.png", Value("select HeadImgUrl from web_user where Id = @p0", id));
            Assert.True(File.Exists(Path.Combine(SiteFixture.Root, "src", "Upload", "images", id + ".png")));
        }

        [Fact]
        public void ASentDocumentPointsAtItsNewAuthorType()
        {
            string author = Unique("作者");
            using (var c = site.SignInUser(Unique("o-sender")))
                Assert.Contains("印文发布成功", Post(c, "/User/UserSendWord", "cname", "投稿", "cauthor", author, "price", 0, "cclassid", 1, "cstyleid", 1,
                    "cimg", "", "wfile", "/Upload/sent.pdf", "ccon", "简介", "cimg1", "", "cimg2", "", "xpage", 1));
            // The author is sent as a name. The saved document keeps that name in Remark, and its
            // StyleId is the id of the web_styletype row with the same name.
            Assert.Equal(Id("select Id from web_styletype where Name = @p0", author), Id("select StyleId from web_word where Remark = @p0", author));
        }

        [Fact]
        public void PayoutWeChatAccountsAreBoundOnce()
        {
            string name = Unique("p");
            site.Sql("insert into press_user (UserName, Name, Flag) values (@p0, @p0, 1)", name);
            site.Sql("insert into x_printshop (UserName, Name, Flag) values (@p0, @p0, 1)", name);
            // The partner and the print shop share one unique name, so each id is found by
            // UserName.
            int press = Id("select Id from press_user where UserName = @p0", name), shop = Id("select Id from x_printshop where UserName = @p0", name);
            string openId = Unique("o-owner");
            // The second argument is the WeChat name shown on the partner's bind page.
            using (var c = site.SignInUser(openId, "Owner"))
            {
                Assert.Contains("Owner", Get(c, "/Oauth/PressBindWeiXin/" + press));
                Assert.Contains("绑定成功", Post(c, "/Oauth/PressBindWeiXin_Action", "id", press));
                // A partner whose payout account is already bound refuses a second binding.
                Assert.Contains("分号提现微信账户已绑定", Post(c, "/Oauth/PressBindWeiXin_Action", "id", press));
                Get(c, "/Oauth/PrintShopBindWeiXin/" + shop);
                Assert.Contains("绑定成功", Post(c, "/Oauth/PrintShopBindWeiXin_Action", "id", shop));
                // Print shop 1 on the PC bind page is shown as the site's own shop, "本机打印店".
                Assert.Contains("本机打印店", Get(c, "/Oauth/PcPrintShopBindWeiXin/1"));
                Assert.Contains("绑定成功", Post(c, "/Oauth/PcPrintShopBindWeiXin_Action", "id", 1));
            }
            // Both bindings store the signed-in user's open id: PutOpenid for the partner and
            // WxOpenid for the print shop.
            Assert.Equal(openId, Value("select PutOpenid from press_user where Id = @p0", press));
            Assert.Equal(openId, Value("select WxOpenid from x_printshop where Id = @p0", shop));
        }

        [Fact]
        public void StatisticsReportCountsEvenBeforeAnySale()
        {
            using (var c = site.SignInAdmin())
            {
                // A client without an admin sign-in is redirected to the back-office login.
                Assert.Equal("/Manager/Admin/Login", site.NewClient().GetAsync("/Api/GetSystemInfo").Result.Headers.Location.OriginalString);
                Assert.Contains("04、平台注册用户数据总数：", Get(c, "/Api/GetSystemInfo"));
                // With an end date of 2000-01-01 the registered-user count is 0, and the report
                // still renders. A value that is not a date is refused.
                Assert.Contains("04、平台注册用户数据总数：0</p>", Get(c, "/Api/GetSystemInfoEndTime/2000-01-01"));
                Assert.Contains("时间格式错误", Get(c, "/Api/GetSystemInfoEndTime/yesterday"));
            }
        }

        [Fact]
        public void ReservationPagesOpenAfterSignIn()
        {
            // Without a sign-in, the reservation page redirects to the user login.
            using (var anonymous = site.NewClient())
                Assert.Equal("/User/Login", Location(anonymous, "/Reservation/Index"));
            using (var c = site.SignInUser(Unique("o-booker")))
            {
                Assert.Contains("/Reservation/SelectPrintShop", Get(c, "/Reservation/Index"));
                Get(c, "/Reservation/SelectPrintShop");
            }
        }
    }
}
