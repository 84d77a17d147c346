/*
 * Drives the running site over HTTP through the shared SiteFixture as signed-in front users,
 * checking JSON answers, page text and redirect targets. Rows an admin would enter, and checks on
 * what the site stored, go straight to its database through site.Sql. Payments are completed by
 * posting signed WeChat Pay-style XML notices to the site's notify paths, after which the tests
 * confirm the paid order unlocked pages, balances or memberships. Every test uses its own OpenIds
 * and names ending in J-tags, so rows from other tests in the same database don't disturb the
 * assertions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>
    /// Doc portal, exam prep, courses, VIP, wallet and earnings (DocController, CourseController),
    /// used through the running program as a signed-in front user. Rows an admin enters (documents,
    /// exam-prep projects, courses, codes, settings) are written with SQL.
    /// </summary>
    [Collection("site")]
    public class DocCourseTests
    {
        private readonly SiteFixture site;

        public DocCourseTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// last_insert_rowid() is sent in the same call as the insert, so it returns the id of that
        /// insert. The cast to long works because SQLite returns its integers as 64-bit values.
        /// </summary>
        private long Insert(string sql, params object[] args) => (long)site.Sql(sql + "; SELECT last_insert_rowid()", args)[0][0];

        /// <summary>
        /// Indexing row 0 assumes the user already exists, which is true once SignInUser or the
        /// login callback has run for that OpenId.
        /// </summary>
        private long UserId(string openId) => (long)site.Sql("SELECT Id FROM web_user WHERE OpenId = @p0", openId)[0][0];

        /// <summary>An admin setting (cpconfiginfo, by its no), written whether or not the row exists.</summary>
        private void Setting(int no, string value)
        {
            // The blank row is created only when no row has this no, and the update that follows
            // then applies in both cases.
            if (!site.Sql("SELECT 1 FROM cpconfiginfo WHERE no = @p0", no).Any())
                site.Sql("INSERT INTO cpconfiginfo (c_title, no) VALUES ('', @p0)", no);
            site.Sql("UPDATE cpconfiginfo SET c_ht = @p1 WHERE no = @p0", no, value);
        }

        private static JObject Post(HttpClient client, string path, params string[] fields)
        {
            // Each field splits at its first '=' only, so a value may itself contain '='.
            // FormUrlEncodedContent URL-encodes the Chinese values.
            var form = new FormUrlEncodedContent(fields.Select(f => f.Split(new[] { '=' }, 2)).Select(f => new KeyValuePair<string, string>(f[0], f[1])));
            // The call blocks on .Result and parses the body as JSON, so a non-JSON answer fails
            // the test at the parse.
            return JObject.Parse(client.PostAsync(path, form).Result.Content.ReadAsStringAsync().Result);
        }

        private static string Get(HttpClient client, string path)
        {
            var answer = client.GetAsync(path).Result;
            // A 302 is returned as "-> " plus its Location, which lets tests assert redirect
            // targets. This only works with clients that do not follow redirects themselves.
            return answer.StatusCode == HttpStatusCode.Found ? "-> " + answer.Headers.Location : answer.Content.ReadAsStringAsync().Result;
        }

        /// <summary>WeChat Pay's notice of a paid order, signed with wxPay_Key (key = null: a wrong key).</summary>
        private string Notify(string path, string orderNo, int fee, string key = "localtestpaykey0123456789abcdef0")
        {
            // The WeChat Pay signature sorts parameter names in ordinal (ASCII) order and joins
            // them as key=value pairs with &. The SortedDictionary gives that order without an
            // explicit sort.
            var p = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["appid"] = "wxlocaltestappid", ["nonce_str"] = "n1", ["out_trade_no"] = orderNo,
                ["result_code"] = "SUCCESS", ["return_code"] = "SUCCESS", ["total_fee"] = fee.ToString(),
            };
            string plain = string.Join("&", p.Select(kv => kv.Key + "=" + kv.Value)) + "&key=" + (key ?? "wrong");
            using (var md5 = MD5.Create())
                p["sign"] = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(plain)).Select(b => b.ToString("X2")));
            string xml = "<xml>" + string.Concat(p.Select(kv => "<" + kv.Key + "><![CDATA[" + kv.Value + "]]></" + kv.Key + ">")) + "</xml>";
            // A fresh client with no sign-in sends the notice, as the payment service would.
            using (var client = site.NewClient())
                return client.PostAsync(path, new StringContent(xml, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void DocPortalListsSearchesCollectsAndRecordsAShareClaim()
        {
            Setting(21, "1");
            Setting(24, "7");
            long word = Insert("INSERT INTO web_word (Flag, Name, Price, LookSum, Pages) VALUES (1, '线代真题J22', 3, 100000, 4)");
            var alice = site.SignInUser("o-j22a", "Alice");
            var bob = site.SignInUser("o-j22b", "Bob");

            Assert.Contains(Post(alice, "/Doc/GetHotDoc", "page=1")["obj"]["notes"], n => (string)n["word"] == "线代真题J22");
            // The search key is a prefix of the name, and the inserted document must be the first
            // hit.
            Assert.Equal(word, (long)Post(alice, "/Doc/GetSearchWord", "page=1", "key=线代真题J")["obj"]["notes"][0]["id"]);
            Assert.Equal("已收藏", (string)Post(alice, "/Doc/UserWordCollect", "wordid=" + word, "classid=0")["msg"]);
            Assert.Equal("已收藏", (string)Post(alice, "/Doc/UserWordIsCollect", "wordid=" + word, "classid=0")["msg"]);
            // UserWordCollect toggles: the first call collects, UserWordIsCollect confirms it, and
            // this second call removes the collection.
            Assert.Equal("已取消收藏", (string)Post(alice, "/Doc/UserWordCollect", "wordid=" + word, "classid=0")["msg"]);

            // Bob opens Alice's share link on his phone: a free-print claim for 7 days.
            bob.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (iPhone; Mobile)");
            // f carries the sharer's user id. Opening the page from a mobile user agent makes the
            // site record Bob's claim against Alice, which is read back below.
            Assert.Contains("线代真题J22", Get(bob, "/Doc/Word/" + word + "?f=" + UserId("o-j22a")));
            var claim = site.Sql("SELECT FromUserId, ExpireTime FROM web_usershareword WHERE UserId = @p0 AND WordId = @p1", UserId("o-j22b"), word).Single();
            Assert.Equal(UserId("o-j22a"), Convert.ToInt64(claim[0]));
            // The claim expiry is accepted within about 0.1 day either side of now plus 7 days.
            Assert.InRange(Convert.ToDateTime(claim[1]), DateTime.Now.AddDays(6.9), DateTime.Now.AddDays(7.1));
            // On a PC the page sends the reader to the phone page.
            alice.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux x86_64)");
            Assert.Equal("-> /Doc/PhoneWord/" + word, Get(alice, "/Doc/Word/" + word));
        }

        [Fact]
        public void SchoolBindingSetsTheMajorAndTellsTheUserCentre()
        {
            long school = Insert("INSERT INTO stu_school (Name, areaId) VALUES ('J6大学', 0)");
            long college = Insert("INSERT INTO stu_college (SchoolId, Name) VALUES (@p0, 'J6学院')", school);
            long profession = Insert("INSERT INTO stu_profession (SchoolId, CollegeId, Name) VALUES (@p0, @p1, 'J6专业')", school, college);
            var client = site.SignInUser("o-j6");
            // Before any binding, the site reports that no major is set.
            Assert.Equal(false, (bool)Post(client, "/Doc/GetUserIsSettingMajor")["state"]);
            Assert.Equal("J6学院", (string)Post(client, "/Doc/GetCollege", "schoolid=" + school)["list"][0]["text"]);

            Assert.Equal(true, (bool)Post(client, "/Doc/SetUserMajor", "areaid=0", "schoolid=" + school, "collegeid=" + college, "professionid=" + profession)["state"]);
            Assert.Equal("J6专业", (string)Post(client, "/Doc/GetUserMajorInfo")["obj"]["info"]);
            using (var http = new HttpClient())
                Assert.Contains("\"profession\": \"J6专业\"", http.GetStringAsync(site.StandinUrl + "/_standin/state").Result);
        }

        [Fact]
        public void ExamPrepMaterialIsBoughtPaidByNoticeAndPrintedAtAPrinter()
        {
            long project = Insert("INSERT INTO s_project (name, price, type, pages, filePath) VALUES ('复试资料J23', 12.5, 1, 6, '/Upload/j23.pdf')");
            var client = site.SignInUser("o-j23");
            // info is "projectId|quantity,". Buying 2 at 12.5 gives the 25 checked below, and 2500
            // is that sum in fen as total_fee.
            var buy = Post(client, "/Doc/BuyService", "info=" + project + "|2,");
            string orderNo = (string)buy["obj"]["orderno"];
            var order = site.Sql("SELECT id, money, payState FROM s_order WHERE orderNo = @p0", orderNo).Single();
            Assert.Equal(25m, Convert.ToDecimal(order[1]));
            string printPage = "/Doc/PrintServer/" + project + "?oid=" + order[0];
            // The print page is closed until the order is paid and redirects to an error page.
            Assert.StartsWith("-> /Error/Index/", Get(client, printPage));

            // A notice signed with the wrong key is refused and leaves the order unpaid. Only the
            // correctly signed one sets payState to 1.
            Assert.Contains("FAIL", Notify("/Doc/ServerBuy", orderNo, 2500, key: null));
            Assert.Contains("SUCCESS", Notify("/Doc/ServerBuy", orderNo, 2500));
            Assert.Equal(1, site.Sql("SELECT payState FROM s_order WHERE orderNo = @p0", orderNo).Single()[0]);
            Assert.Contains("复试资料J23", Get(client, printPage));
            Assert.Contains(orderNo, Get(client, "/Doc/MyOrder"));
            // A paid order cannot be cancelled.
            Assert.Equal(false, (bool)Post(client, "/Doc/MyOrderCancel", "id=" + order[0])["state"]);

            // Printing at the stand-in's printer 1001: 6 pages double-sided = 3 sheets at 0.40.
            Get(client, "/Doc/ServerSelectPrinter?id=" + project);
            // The select-printer page is opened first. Setting printer 1001 then shows that the
            // material counts as bought.
            Assert.Contains("资料已购买", Get(client, "/Doc/ServerSetPrinter/1001?td=1"));
            string[] setting = { "td=1", "mac=1001", "copies=1", "type=A4", "color=黑白", "duplex=双面", "direction=左", "multi=1", "pay=0" };
            Assert.Equal("￥1.20", (string)Post(client, "/Doc/GetServerPrintMoney", setting)["obj"]["m3"]);
            string printNo = (string)Post(client, "/Doc/PayServerPrint", setting)["obj"]["orderNo"];
            // AddJob refuses the print order before its notice arrives and submits it afterwards.
            Assert.StartsWith("-> /Error/Print/", Get(client, "/Doc/AddJob/" + printNo));
            Notify("/Doc/ServerPrintBuy", printNo, 120);
            Assert.Contains("打印任务已提交", Get(client, "/Doc/AddJob/" + printNo));
            using (var http = new HttpClient())
                Assert.Contains(printNo, http.GetStringAsync(site.StandinUrl + "/_standin/state").Result);
        }

        [Fact]
        public void CoursesAreSubscribedFreeOrByCodeAndReviewedOncePerHalfHour()
        {
            long free = Insert("INSERT INTO web_course (CourseName, Price, Flag) VALUES ('免费课J25', 0, 1)");
            long paid = Insert("INSERT INTO web_course (CourseName, Price, Flag) VALUES ('付费课J26', 9.9, 1)");
            long chapter = Insert("INSERT INTO web_chapter (CourseId, Name, Price, Flag) VALUES (@p0, '第一章J26', 1.5, 1)", paid);
            // Code J26-C has ChapterId 0 and is used for the whole course. J26-K is tied to the
            // chapter.
            site.Sql("INSERT INTO web_coursecode (CourseId, Code, ChapterId) VALUES (@p0, 'J26-C', 0), (@p0, 'J26-K', @p1)", paid, chapter);
            var client = site.SignInUser("o-j26");

            Assert.Contains("免费课J25", Get(client, "/Course/Index"));
            Assert.Contains("第一章J26", (string)Post(client, "/Course/GetChapterList", "cid=" + paid, "page=1", "uid=0")["msg"]);
            // The free course subscribes once, and the second call reports it already subscribed.
            // ZorePriceBook refuses the paid course.
            Assert.Equal(true, (bool)Post(client, "/Course/ZorePriceBook", "id=" + free)["state"]);
            Assert.Equal("该课程已订阅！", (string)Post(client, "/Course/ZorePriceBook", "id=" + free)["msg"]);
            Assert.Equal(false, (bool)Post(client, "/Course/ZorePriceBook", "id=" + paid)["state"]);

            // An unbooked chapter shows a payment page, and after the chapter code the same path
            // redirects to the chapter.
            Assert.Contains("paySign", Get(client, "/Course/BookChapter/" + chapter));
            Assert.Equal("章节订阅成功", (string)Post(client, "/Course/CodeBookChapter", "id=" + chapter, "code=J26-K")["msg"]);
            Assert.Equal("-> /Course/Chapter/" + chapter, Get(client, "/Course/BookChapter/" + chapter));
            Assert.Equal("激活码不存在或已被使用！", (string)Post(client, "/Course/CodeBook", "id=" + paid, "code=wrong")["msg"]);
            Assert.Equal("课程订阅成功", (string)Post(client, "/Course/CodeBook", "id=" + paid, "code=J26-C")["msg"]);
            // A code already used gets the same answer as one that doesn't exist.
            Assert.Equal("激活码不存在或已被使用！", (string)Post(client, "/Course/CodeBook", "id=" + paid, "code=J26-C")["msg"]);
            Assert.Equal("-> /Doc/CourseInfo/" + paid, Get(client, "/Course/BookCourse/" + paid));
            string mine = Get(client, "/Doc/MyLectures");
            Assert.Contains("免费课J25", mine);
            Assert.Contains("付费课J26", mine);

            Assert.Equal(true, (bool)Post(client, "/Doc/SetPingJia", "cid=" + paid, "dafen=5", "pjcon=好")["state"]);
            // Only the first review is accepted; the second, in the same half hour, is refused.
            Assert.Equal(false, (bool)Post(client, "/Doc/SetPingJia", "cid=" + paid, "dafen=1", "pjcon=再评")["state"]);
        }

        [Fact]
        public void PaidCourseIsBookedOnceThePaymentNoticeArrives()
        {
            long course = Insert("INSERT INTO web_course (CourseName, Price, Flag) VALUES ('付费课J26b', 4.5, 1)");
            var client = site.SignInUser("o-j26b");
            // Opening the booking page creates an unpaid order of type 3 for the course price,
            // read back below. The column name UerId is the schema's own.
            Assert.Contains("paySign", Get(client, "/Course/BookCourse/" + course));
            var order = site.Sql("SELECT OrderNo, Balance FROM web_userwxorder WHERE UerId = @p0 AND OrderType = 3", UserId("o-j26b")).Single();
            Assert.Equal(4.5m, Convert.ToDecimal(order[1]));
            Assert.DoesNotContain("付费课J26b", Get(client, "/Doc/MyLectures"));
            // 450 fen matches the 4.5 price. The course counts as booked only after this notice,
            // so BookCourse now redirects to the course info.
            Notify("/Pay/NotifyUrl", (string)order[0], 450);
            Assert.Equal("-> /Doc/CourseInfo/" + course, Get(client, "/Course/BookCourse/" + course));
            Assert.Contains("付费课J26b", Get(client, "/Doc/MyLectures"));
        }

        [Fact]
        public void PaidVipLastsThreeMonthsAndFreeVipOneYear()
        {
            var client = site.SignInUser("o-j27");
            // Without VIP, VipInfo redirects to the buy page.
            Assert.Equal("-> /Doc/BuyVip/", Get(client, "/Doc/VipInfo"));
            Assert.Equal(true, (bool)Post(client, "/Doc/PayVip", "school=0", "college=0", "profession=0")["state"]);
            var vip = site.Sql("SELECT orderNo, money FROM web_user_buyvip WHERE userId = @p0", UserId("o-j27")).Single();
            // money is stored as the integer 490, the same number sent as total_fee.
            Assert.Equal(490, vip[1]);
            Notify("/Doc/VipBuy", (string)vip[0], 490);
            Assert.Contains((string)vip[0], Get(client, "/Doc/VipInfo"));
            var end = Convert.ToDateTime(site.Sql("SELECT endTime FROM web_user_buyvip WHERE orderNo = @p0", vip[0]).Single()[0]);
            // The end time has to fall within the five minutes before now plus three months.
            Assert.InRange(end, DateTime.Now.AddMonths(3).AddMinutes(-5), DateTime.Now.AddMonths(3));
            // A second PayVip after activation only reports that the account is already a VIP.
            Assert.Equal("您的VIP会员账户已开通！", (string)Post(client, "/Doc/PayVip", "school=0", "college=0", "profession=0")["msg"]);

            var other = site.SignInUser("o-j27b");
            Assert.Equal("会员开通成功", (string)Post(other, "/Doc/FreeVip_Action", "school=0", "college=0", "profession=0")["msg"]);
            Assert.Equal("-> /Doc/FreeVipSuccess", Get(other, "/Doc/FreeVip"));
            end = Convert.ToDateTime(site.Sql("SELECT endTime FROM web_user_buyvip WHERE userId = @p0", UserId("o-j27b")).Single()[0]);
            // Free VIP runs one year, with the same five-minute window.
            Assert.InRange(end, DateTime.Now.AddYears(1).AddMinutes(-5), DateTime.Now.AddYears(1));
        }

        [Fact]
        public void TopUpCreditsTheBalanceOnlyForTheOrderedAmountAndOnce()
        {
            var client = site.NewClient();
            // Without a sign-in, MyBalance redirects to login.
            Assert.Equal("-> /User/Login", Get(client, "/Doc/MyBalance"));
            // The callback signs this client in and sends it to MyBalance, the page it was refused
            // before.
            Assert.Equal("-> /Doc/MyBalance", Get(client, "/User/BaseCallback?code=o-j28%7Cj28%7C1&state=Torrevan"));

            // An amount with three decimals is rejected, and no order is created for it.
            Assert.Equal("充值金额错误！", (string)Post(client, "/Doc/PayMyBalance", "money=1.234")["msg"]);
            Assert.Equal(true, (bool)Post(client, "/Doc/PayMyBalance", "money=10.5")["state"]);
            string orderNo = (string)site.Sql("SELECT OrderNo FROM web_userwxorder WHERE UerId = @p0 AND OrderType = 1", UserId("o-j28")).Single()[0];
            // A notice whose fee (1 fen) doesn't match the 10.50 order is refused, and the balance
            // stays 0.00.
            Assert.Contains("订单不存在", Notify("/Doc/MyBalanceBuy", orderNo, 1));
            Assert.Equal("0.00", (string)Post(client, "/Doc/GetMyBalance")["msg"]);
            Notify("/Doc/MyBalanceBuy", orderNo, 1050);
            // The same matching notice is sent twice, but the balance rises only once, to 10.50.
            Notify("/Doc/MyBalanceBuy", orderNo, 1050);
            Assert.Equal("10.50", (string)Post(client, "/Doc/GetMyBalance")["msg"]);
        }

        [Fact]
        public void WithdrawalNeedsTwoYuanAndEarningsAndTakesTheFee()
        {
            var client = site.SignInUser("o-j29");
            site.Sql("UPDATE web_user SET Profit = 20 WHERE OpenId = 'o-j29'");
            // INSERT OR IGNORE keeps an existing row, and the update that follows sets the fee
            // rate either way.
            site.Sql("INSERT OR IGNORE INTO cpconfiginfo (c_id, c_title) VALUES (10012, '提现手续费')");
            site.Sql("UPDATE cpconfiginfo SET c_ht = '6' WHERE c_id = 10012");
            Assert.Equal("提现金额不小于2元！", (string)Post(client, "/Doc/MyProfitWithDraw", "xmoney=1")["msg"]);
            // 30 exceeds the 20 in earnings, so it is refused.
            Assert.Equal(false, (bool)Post(client, "/Doc/MyProfitWithDraw", "xmoney=30")["state"]);
            // The WeChat transfer stand-in pays nothing out: the request waits for review.
            Assert.Equal("提交成功，请等待工作人员审核打款", (string)Post(client, "/Doc/MyProfitWithDraw", "xmoney=10")["msg"]);
            var row = site.Sql("SELECT Poundage, ArrivalBalance, Flag FROM web_userwithdraw WHERE UerId = @p0", UserId("o-j29")).Single();
            // With rate 6, withdrawing 10 gives a fee of 10 * 6 / 100 = 0.6 and 9.4 arriving. Flag
            // 0 means the request is pending review.
            Assert.Equal(new object[] { 0.6m, 9.4m, 0 }, new[] { Convert.ToDecimal(row[0]), Convert.ToDecimal(row[1]), row[2] });
            // The 10 is taken from the 20 in earnings right away, before any review.
            Assert.Equal("10.00", (string)Post(client, "/Doc/GetMyProfitInfo")["obj"]["profit"]);
        }

        [Fact]
        public void UploadedDocumentAwaitsReviewAndVouchersBuyDocuments()
        {
            var client = site.SignInUser("o-j30");
            // The minimal PDF has a Pages node with Count 2 and two page objects, so the upload
            // reports 2 pages.
            string pdf = "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R 4 0 R]/Count 2>>endobj\n"
                + "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]>>endobj\n4 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]>>endobj\n"
                + "trailer<</Root 1 0 R>>\n%%EOF\n";
            // The file goes in the form field Img_btn1, and the answer's furl and solid are passed
            // back to UserSendWord.
            var form = new MultipartFormDataContent { { new ByteArrayContent(Encoding.ASCII.GetBytes(pdf)), "Img_btn1", "notes.pdf" } };
            var upload = JObject.Parse(client.PostAsync("/Doc/UploadUserFile", form).Result.Content.ReadAsStringAsync().Result);
            Assert.True((bool)upload["state"], upload.ToString());
            Assert.Equal(2, (int)upload["obj"]["pages"]);
            string[] word = { "name=讲义J30", "shuxing=0", "leixing=2", "money=0", "integral=3", "schoolid=0", "collegeid=0", "professionid=0",
                "fileurl=" + upload["obj"]["furl"], "filesid=" + upload["obj"]["solid"], "pages=2" };
            Assert.Equal(true, (bool)Post(client, "/Doc/UserSendWord", word)["state"]);
            var row = site.Sql("SELECT Id, Flag, payType, downVoucher FROM web_word WHERE Name = '讲义J30'").Single();
            // Skip(1) drops the Id. The new document has Flag 0, awaiting review, payType 1 and
            // downVoucher 3, the integral that was sent.
            Assert.Equal(new object[] { 0, 1, 3 }, row.Skip(1).ToArray());
            // The same form with an empty name is rejected.
            Assert.Equal("参数错误！", (string)Post(client, "/Doc/UserSendWord", word.Select(f => f.StartsWith("name=") ? "name=" : f).ToArray())["msg"]);

            // Once passed, another user buys it with download vouchers; the author gets them.
            site.Sql("UPDATE web_word SET Flag = 1 WHERE Id = @p0", row[0]);
            var buyer = site.SignInUser("o-j30b");
            // With no vouchers the buyer is refused. Given 5, the buyer pays 3.
            Assert.Equal(false, (bool)Post(buyer, "/Doc/BuyWordByVoucher", "id=" + row[0])["state"]);
            site.Sql("UPDATE web_user SET downVouher = 5 WHERE OpenId = 'o-j30b'");
            Assert.Equal("文档支付成功", (string)Post(buyer, "/Doc/BuyWordByVoucher", "id=" + row[0])["msg"]);
            Assert.Equal("文档已购买", (string)Post(buyer, "/Doc/WordIsCopy", "id=" + row[0])["msg"]);
            // The buyer keeps 5 - 3 = 2, and the author ends with the 3 vouchers paid.
            Assert.Equal(new object[] { 2, 3 }, new[] { "o-j30b", "o-j30" }.Select(o => site.Sql("SELECT downVouher FROM web_user WHERE OpenId = @p0", o).Single()[0]).ToArray());
        }

        [Fact]
        public void EveryOtherPageOfThePortalOpens()
        {
            long feat = Insert("INSERT INTO web_feat_a (name, isHaveSchool) VALUES ('栏目J', 1)");
            long word = Insert("INSERT INTO web_word (Flag, Name) VALUES (1, '文档J')");
            long school = Insert("INSERT INTO stu_school (Name) VALUES ('学校J')");
            long profession = Insert("INSERT INTO stu_profession (SchoolId, Name) VALUES (@p0, '专业J')", school);
            long project = Insert("INSERT INTO s_project (name, price, type, professionId) VALUES ('资料J', 5, 1, @p0)", profession);
            long course = Insert("INSERT INTO web_course (CourseName, Price, Flag, GroupId) VALUES ('课程J', 2, 1, 1)");
            long chapter = Insert("INSERT INTO web_chapter (CourseId, Name, Flag) VALUES (@p0, '章节J', 1)", course);
            var client = site.SignInUser("o-pages");
            // Each path maps to text its answer must contain. For redirects this is the "->
            // target" form that Get returns.
            var pages = new Dictionary<string, string>
            {
                ["/Doc/Index"] = "栏目J", ["/Doc/SearchWord/J"] = "GetSearchWord", ["/Doc/Project/" + feat] = "栏目J", ["/Doc/Project5/" + feat] = "GetProjectWordList",
                ["/Doc/PhoneWord/" + word] = "/Doc/Word/" + word, ["/Doc/WordView/" + word] = "文档J", ["/Doc/Cart"] = "/Cart/Index", ["/Doc/PublicClass"] = "资料专区",
                ["/Doc/School/" + school] = "学校J", ["/Doc/Servers/" + profession] = "资料J", ["/Doc/Service/" + project] = "资料J", ["/Doc/ServerView/" + project] = "资料J",
                ["/Doc/Lectures"] = "/Doc/CourseArea/1", ["/Doc/SearchLectures/J"] = "GetSearchLectures", ["/Doc/CourseArea/1"] = "GetCourses", ["/Doc/CourseGroup"] = "微课分类",
                ["/Doc/KaoYanOneForOne"] = "考研一对一", ["/Doc/CourseInfo/" + course] = "课程J", ["/Doc/ChapterInfo/" + chapter] = "章节J", ["/Doc/MyIndex"] = "余额",
                ["/Doc/ProfessionApprove"] = "SetUserMajor", ["/Doc/WordOrder"] = "GetAllWordOrder", ["/Doc/MyWordCollection"] = "文档收藏", ["/Doc/MyDown"] = "GetMyDownData",
                ["/Doc/MyIncome"] = "GetMyIncomeData", ["/Doc/MyProfit"] = "MyProfitWithDraw", ["/Doc/MyHelperInfo"] = "小助手", ["/Doc/BuyVip"] = "PayVip",
                ["/Doc/FreeVip"] = "FreeVip_Action", ["/Doc/MyUploadFile"] = "UploadUserFile", ["/Doc/MyCoupon"] = "已过期", ["/Doc/ServerSelectPrinter?id=" + project] = "ServerSetPrinter",
                ["/Course/Press/1"] = "/Course/Press/1", ["/Course/UseCode/" + course] = "CodeBook", ["/Course/UseCodeChapter/" + chapter] = "CodeBookChapter",
                ["/Course/BookCourse/" + course] = "paySign", ["/Course/Details/" + course] = "-> /Doc/CourseInfo/" + course,
            };
            // The path is the assertion message, so a failure names the page that did not open.
            foreach (var page in pages)
                Assert.True(Get(client, page.Key).Contains(page.Value), page.Key);
        }
    }
}
