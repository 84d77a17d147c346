/*
 * Exercises the order, payout, printing and WeChat pages of the back office with an administrator
 * client that the constructor signs in. xUnit builds a new instance for each test, so every test
 * starts with a fresh session. Get and Post come from SiteFixture through the using static
 * directive. Insert, Value and Int write to and read from the shared database, and Insert returns
 * new row ids for the queries that follow. Rows carry Unique markers so that keyword searches and
 * Single lookups match only the rows a test made. Print actions are checked on two sides: the
 * database row the action updates and the job list that StandinJobs downloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using ICSharpCode.SharpZipLib.Zip;
using NPOI.HSSF.UserModel;
using SharePint.Code.PublicCommand;
using Xunit;
using static SharePint.Tests.SiteFixture;

namespace SharePint.Tests
{
    /// <summary>
    /// Manager back office: orders and payouts (Order), quick print (KuaiYin), study materials
    /// (Server), printers (SyveNiaPrinters) and the WeChat menu and replies (Wx), signed in as the
    /// seeded admin. Orders, users and feedback come from the
    /// front of the program, so tests write them straight into the database.
    /// </summary>
    [Collection("site")]
    public class ManagerOrderTests
    {
        private readonly SiteFixture site;
        private readonly HttpClient admin;

        public ManagerOrderTests(SiteFixture site)
        {
            this.site = site;
            admin = site.SignInAdmin();
        }

        /// <summary>
        /// Appends the first eight hex digits of a new GUID, so "n" becomes something like
        /// "n3f2a9c1b". This keeps names, order numbers and MACs distinct across tests and runs on
        /// the shared database.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Returns the first column of the first row, or null when the query returns no rows.
        /// </summary>
        private object Value(string sql, params object[] values) => site.Sql(sql, values).Select(row => row[0]).FirstOrDefault();

        /// <summary>
        /// Convert.ToInt32 turns a null from Value into 0, so a missing row reads as 0 instead of
        /// throwing.
        /// </summary>
        private int Int(string sql, params object[] values) => Convert.ToInt32(Value(sql, values));

        /// <summary>
        /// Runs the insert and SQLite's last_insert_rowid() as one batch, and returns the new row's
        /// id as the first value of the result.
        /// </summary>
        private int Insert(string sql, params object[] values) => Int(sql + "; select last_insert_rowid()", values);

        /// <summary>A one-page PDF under src/Upload (a file a user uploaded); answers its site path.</summary>
        private static string Pdf(string name)
        {
            // Creates the folder if needed and overwrites any file of the same name. Calling it
            // twice with one name, as the study-material test does, leaves a single file.
            Directory.CreateDirectory(Path.Combine(SiteFixture.Root, "src", "Upload", "test"));
            File.WriteAllText(Path.Combine(SiteFixture.Root, "src", "Upload", "test", name + ".pdf"),
                "%PDF-1.4\n1 0 obj<</Type /Catalog /Pages 2 0 R>>endobj\n2 0 obj<</Type /Pages /Kids [3 0 R] /Count 1>>endobj\n" +
                "3 0 obj<</Type /Page /Parent 2 0 R /MediaBox [0 0 595 842]>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
            return "/Upload/test/" + name + ".pdf";
        }

        /// <summary>
        /// The nickname also serves as the OpenId, so a keyword search on the Unique nick finds
        /// only this user.
        /// </summary>
        private int User(string nick) => Insert("insert into web_user(OpenId,NickName) values (@p0,@p0)", nick);

        /// <summary>
        /// Reads the job list as UTF-8 text so that Chinese option values in it, such as the colour
        /// checked by the express reprint test, compare correctly.
        /// </summary>
        private string StandinJobs() => new WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString(site.StandinUrl + "/_standin/state/jobs");

        [Fact]
        public void OrderLedgersListEachOrderTypeOfTheUserFound()
        {
            string nick = Unique("n");
            int user = User(nick);
            // The ledger pages are indexed by OrderType, from type 0 for WordList up to type 3 for
            // CourseList.
            var ledgers = new[] { "WordList", "UserRechargeList", "PrintList", "CourseList" };
            for (int type = 0; type < 4; type++)
                site.Sql("insert into web_userwxorder(OrderNo,UerId,OrderType,OrderFlag) values (@p0,@p1,@p2,1)", nick + "-" + type, user, type);
            for (int type = 0; type < 4; type++)
            {
                string page = Get(admin, "/Manager/Order/" + ledgers[type] + "?keyword=" + nick);
                Assert.Contains(nick + "-" + type, page);
                // Each ledger must show its own type and not the next one. (type + 1) % 4 wraps
                // type 3 round to nick-0.
                Assert.DoesNotContain(nick + "-" + (type + 1) % 4, page);
            }
            site.Sql("insert into web_user_buyvip(userId,payState,orderNo) values (@p0,1,@p1)", user, nick + "-vip");
            // The VIP list is opened without a keyword, so the new purchase must show up among all
            // the others.
            Assert.Contains(nick + "-vip", Get(admin, "/Manager/Order/UserVipList"));
            // A free print made today is listed when the end date is today, given without a time.
            site.Sql("insert into web_word_freeprint(UserId,PageType,PrintTime) values (@p0,@p1,@p2)", user, nick + "-free", DateTime.Today.AddHours(10).ToString("yyyy-MM-dd HH:mm:ss.fff"));
            string day = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.Contains(nick + "-free", Get(admin, "/Manager/Order/UserFreePrintList?stime=" + day + "&etime=" + day));
        }

        [Theory]
        [InlineData("/Manager/Order/PrintList")]
        [InlineData("/Manager/Order/PrintOrder")]
        [InlineData("/Manager/KuaiYin/MessageList")]
        [InlineData("/Manager/KuaiYin/OrderList1")]
        [InlineData("/Manager/Server/OrderList")]
        [InlineData("/Manager/Server/PrintOrderList")]
        public void AKeywordMatchingNoUserGivesAnEmptyList(string list)
        {
            // A Unique keyword matches no user, so each listed page must report a total of zero
            // records.
            Assert.Contains("共0条", Get(admin, list + "?keyword=" + Unique("nobody")));
        }

        [Fact]
        public void ReprintSendsTheFileToThePrinterCloudAndLogsTheJob()
        {
            string no = Unique("P");
            int order = Insert("insert into web_userprintorder(UerId,PrinterNo,OrderNo,PayFlag) values (1,@p0,@p0,1)", no);
            // The detail row points at its order and at a freshly written PDF that the reprint
            // will send.
            int detail = Insert("insert into web__userprintorderdetial(OrderId,FilesUrl,PrintPage,PrintSum) values (@p0,@p1,1,2)", order, Pdf(no));
            Assert.Contains(no, Get(admin, "/Manager/Order/PrintOrder"));
            Assert.Contains(no + ".pdf", Get(admin, "/Manager/Order/PrintOrderDetails?id=" + order));

            // The reprint is posted with the detail id, not the order id.
            Assert.Contains("重新打印指令提交成功", Post(admin, "/Manager/Order/OrderPrint_Action", "id", detail));
            // The action must set PrintState to 6 and store the print job number. Value returns
            // null if no row matches both conditions.
            string job = (string)Value("select PrinterOrderNo from web__userprintorderdetial where Id=@p0 and PrintState=6", detail);
            Assert.Contains(job, StandinJobs());
            // The print log records the job under the order number, with the detail row's id in
            // OrderId.
            Assert.Equal(job, Value("select JobId from web_printlog where OrderNo=@p0 and OrderId=@p1", no, detail));
        }

        [Fact]
        public void PayoutsToFranchiseesAreRefusedByTheBillingStandInAndStayUnpaid()
        {
            string openid = Unique("op");
            // The marker fills UserName, Name and PutOpenid, and the confirm page below must show
            // it.
            int press = Insert("insert into press_user(UserName,Name,PutOpenid) values (@p0,@p0,@p0)", openid);
            foreach (var kind in new[] { "PutWithdraw", "ShareWithdraw" })
            {
                // The two withdrawal kinds share one flow and differ only in their table:
                // PutWithdraw uses press_putmoney and ShareWithdraw uses press_shareputmoney.
                string table = kind == "PutWithdraw" ? "press_putmoney" : "press_shareputmoney";
                // The request starts with Flag 0. Its order number is the marker plus the kind, so
                // each row is found in its own list.
                int id = Insert("insert into " + table + "(PressId,DoBalance,ArrivalBalance,Flag,OrderNo) values (@p0,10,9.9,0,@p1)", press, openid + kind);
                Assert.Contains(openid + kind, Get(admin, "/Manager/Order/" + kind));
                Assert.Contains(openid, Get(admin, "/Manager/Order/" + kind + "ToMoney?id=" + id));
                // The payout action's reply carries the NO_AUTH code, and Flag must still be 0
                // afterwards, so a refused transfer leaves the request unpaid.
                Assert.Contains("NO_AUTH", Post(admin, "/Manager/Order/" + kind + "ToMoney_Action", "id", id));
                Assert.Equal(0, Int("select Flag from " + table + " where Id=@p0", id));
            }
        }

        [Fact]
        public void APayoutAlreadyMadeIsNotPaidTwice()
        {
            // Rows inserted with Flag 1 count as already paid. Each action refuses to pay them
            // again, with a different reply for each table.
            int id = Insert("insert into press_putmoney(PressId,Flag,OrderNo) values (1,1,@p0)", Unique("PM"));
            Assert.Contains("该打款记录已处理", Post(admin, "/Manager/Order/PutWithdrawToMoney_Action", "id", id));
            int share = Insert("insert into press_shareputmoney(PressId,Flag,OrderNo) values (1,1,@p0)", Unique("FF"));
            Assert.Contains("该记录已打款", Post(admin, "/Manager/Order/ShareWithdrawToMoney_Action", "id", share));
        }

        [Fact]
        public void PrintShopPayoutsListSettleAndExport()
        {
            string no = Unique("XM");
            // The marker names the shop and is also the payout's OrderNo; the print order is
            // linked to the payout through Pmid.
            int shop = Insert("insert into x_printshop(Name,Flag) values (@p0,1)", no);
            int pm = Insert("insert into x_printmoney(PrintShopId,OrderNo,DoBalance,Flag) values (@p0,@p1,20,1)", shop, no);
            site.Sql("insert into x_printorder(PrintShopId,OrderNo,Pages,Pmid) values (@p0,@p1,10,@p2)", shop, no + "-order", pm);
            Assert.Contains(no, Get(admin, "/Manager/Order/PrintShopRealTimeArrival?shopid=" + shop));
            // SettlementInfo takes the payout's OrderNo as its id, not a row id, and lists the
            // linked print order.
            Assert.Contains(no + "-order", Get(admin, "/Manager/Order/SettlementInfo?id=" + no));

            // The download is opened with NPOI as an .xls workbook. The payout sits in row 1,
            // after the header row, and cells 0 and 5 both hold the marker because the shop name
            // and the order number are equal.
            var xls = admin.GetAsync("/Manager/Order/DownPrintShopRealTimeArrival?shopid=" + shop).Result.Content.ReadAsStreamAsync().Result;
            var sheet = new HSSFWorkbook(xls).GetSheetAt(0);
            Assert.Equal(no, sheet.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal(no, sheet.GetRow(1).GetCell(5).StringCellValue);
            // An id 1000 above the new shop is expected to have no payouts, and the reply is then
            // text/plain instead of a workbook.
            var empty = admin.GetAsync("/Manager/Order/DownPrintShopRealTimeArrival?shopid=" + (shop + 1000)).Result;
            Assert.Equal("text/plain", empty.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public void QuickPrintHomeTilesAreAddedEditedAndDeleted()
        {
            string name = Unique("tile");
            // Each _Action form carries every field of the tile, with empty strings where no value
            // is needed. isad is 0 here and 1 after the edit.
            Assert.Contains("添加成功", Post(admin, "/Manager/KuaiYin/MenuAdd_Action", "fname", name, "fremark", "d", "pictures", "/p.png", "purl", "/KuaiYin", "colors", "red", "sort", 1, "colors1", "", "colors2", "", "zhiling", "", "isad", 0));
            int id = Int("select Id from wky_menu where Name=@p0", name);
            Assert.Contains(name, Get(admin, "/Manager/KuaiYin/MenuList"));
            Assert.Contains(name, Get(admin, "/Manager/KuaiYin/MenuEdit?id=" + id));
            Assert.Contains("修改成功", Post(admin, "/Manager/KuaiYin/MenuEdit_Action", "id", id, "fname", name, "fremark", "d", "pictures", "/p.png", "purl", "/KuaiYin", "colors", "blue", "sort", 2, "colors1", "", "colors2", "", "zhiling", "", "isad", 1));
            // The edit must persist IsAd, which is read back straight from wky_menu.
            Assert.Equal(1, Int("select IsAd from wky_menu where Id=@p0", id));
            Assert.Contains("删除成功", Post(admin, "/Manager/KuaiYin/MenuDel", "ids", id));
        }

        [Fact]
        public void ANotificationReachesTheChosenUsers()
        {
            string nick = Unique("n");
            int user = User(nick);
            // The add page lists the users to choose from, which must include the new one.
            Assert.Contains(nick, Get(admin, "/Manager/KuaiYin/MessageAdd"));
            // userids takes user ids, and a single id gives a reply of one notification sent.
            Assert.Contains("成功发送1条通知", Post(admin, "/Manager/KuaiYin/MessageAdd_Action", "fname", nick + "-title", "fremark", "内容", "userids", user));
            Assert.Contains(nick + "-title", Get(admin, "/Manager/KuaiYin/MessageList?userid=" + user));
            int id = Int("select Id from wky_message where UserId=@p0", user);
            Assert.Contains("内容", Get(admin, "/Manager/KuaiYin/MessageDetails?id=" + id));
            Assert.Contains("删除成功", Post(admin, "/Manager/KuaiYin/MessageDel", "ids", id));
        }

        [Fact]
        public void ANotificationWithoutUsersIsRefused()
        {
            // A userids value holding no number counts as no user chosen and is refused.
            Assert.Contains("请选择接收通知的用户", Post(admin, "/Manager/KuaiYin/MessageAdd_Action", "fname", "t", "fremark", "c", "userids", "x"));
        }

        [Fact]
        public void LegacyQuickPrintOrdersAndFilesAreListed()
        {
            string nick = Unique("n");
            int user = User(nick);
            // FileName and OrderNo both hold the marker, and PayState 1 puts the order in the
            // ispay=1 list for its user.
            int order = Insert("insert into wky_order(UserId,OrderNo,FileName,PayState) values (@p0,@p1,@p1,1)", user, nick + "-order");
            site.Sql("insert into wky_file(UserId,FileName,FileType) values (@p0,@p1,1)", user, nick + "-file");
            Assert.Contains(nick + "-order", Get(admin, "/Manager/KuaiYin/OrderList1?ispay=1&userid=" + user));
            Assert.Contains(nick + "-order", Get(admin, "/Manager/KuaiYin/OrderDetails?id=" + order));
            Assert.Contains(nick + "-file", Get(admin, "/Manager/KuaiYin/FileList?keyword=" + nick));
        }

        [Fact]
        public void ExpressPrintOrderIsReprintedWithItsOwnSettings()
        {
            string mac = Unique("MAC");
            // The printer's Mac is also the order's OrderNo and PrintNo. The order info asks for 3
            // copies on A3 paper, with the colour and duplex texts set.
            site.Sql("insert into x_syvenia_printers(Mac,Name,Point) values (@p0,@p0,'1,1')", mac);
            int order = Insert("insert into y_order(UserId,OrderNo,PrintNo,OrderFlag) values (1,@p0,@p0,1)", mac);
            int info = Insert("insert into y_orderinfo(OrderId,PdfFilePath,FileName,PrintStartPage,PrintEndPage,PrintCopies,PagerType,PagerColor,PagerDuplex) " +
                              "values (@p0,@p1,'a.pdf',1,1,3,'A3','彩色','双面')", order, Pdf(mac));
            Assert.Contains(mac, Get(admin, "/Manager/KuaiYin/OrderList"));
            Assert.Contains(mac, Get(admin, "/Manager/KuaiYin/DoOrderList?ispay=1"));
            Assert.Contains("a.pdf", Get(admin, "/Manager/KuaiYin/DoOrderDetails?id=" + order));

            Assert.Contains("重新打印指令提交成功", Post(admin, "/Manager/KuaiYin/OrderPrint_Action", "id", info));
            // The reprint must set JobFlag to 1 on the order info row.
            Assert.Equal(1, Int("select JobFlag from y_orderinfo where Id=@p0", info));
            // The job list is split at "}, {" into job entries, and Single fails unless exactly
            // one of them mentions this MAC.
            string job = StandinJobs().Split(new[] { "}, {" }, StringSplitOptions.None).Single(j => j.Contains(mac));
            Assert.Contains("彩色", job);
            // The job text holds its options with escaped quotes, so it is searched for
            // copies\":\"3. The 3 comes from PrintCopies, and the colour text comes from
            // PagerColor.
            Assert.Contains("copies\\\":\\\"3", job);
        }

        [Fact]
        public void HelpTextsAndServiceArticlesAreKept()
        {
            string text = Unique("help");
            // Each of the three help texts gets its own suffix, so finding text + "g" on the page
            // shows that guanyu was saved to its own field.
            Assert.Contains("设置成功", Post(admin, "/Manager/KuaiYin/HelperSet_Action", "bangzhu", text, "shengming", text + "s", "guanyu", text + "g"));
            Assert.Contains(text + "g", Get(admin, "/Manager/KuaiYin/HelperSet"));

            // atype changes from 1 to 2 on edit, and the article id is read back by its Unique
            // title.
            Assert.Contains("添加成功", Post(admin, "/Manager/KuaiYin/ServiceAdd_Action", "atype", 1, "title", text, "hcontent", "c", "sort", 1));
            int id = Int("select Id from wky_help where Title=@p0", text);
            Assert.Contains(text, Get(admin, "/Manager/KuaiYin/ServiceList"));
            Assert.Contains(text, Get(admin, "/Manager/KuaiYin/ServiceEdit?id=" + id));
            Assert.Contains("修改成功", Post(admin, "/Manager/KuaiYin/ServiceEdit_Action", "id", id, "atype", 2, "title", text, "hcontent", "c2", "sort", 1));
            Assert.Contains("删除成功", Post(admin, "/Manager/KuaiYin/ServiceDel", "ids", id));
        }

        [Fact]
        public void FeedbackIsHandledThenFinishedAndTheUserIsTold()
        {
            string nick = Unique("n");
            int user = User(nick);
            // The feedback starts with State 0, and the marker is stored as its Describe.
            int id = Insert("insert into wky_facebook(UserId,Describe,State) values (@p0,@p1,0)", user, nick);
            Assert.Contains(nick, Get(admin, "/Manager/KuaiYin/FaceDetails?id=" + id));
            Assert.Contains(nick, Get(admin, "/Manager/KuaiYin/FaceDo?id=" + id));
            // Handling posts a reply that is stored as a wky_message for the feedback's user, with
            // hcontent as MContent.
            Assert.Contains("处理中", Post(admin, "/Manager/KuaiYin/FaceDo_Action", "id", id, "title", "已收到", "hcontent", nick + "-reply"));
            Assert.Equal(nick + "-reply", Value("select MContent from wky_message where UserId=@p0", user));
            // The finish page must open before the finish action, and finishing accepts an empty
            // title and content.
            Get(admin, "/Manager/KuaiYin/FaceFinsh?id=" + id);
            Assert.Contains("处理完成", Post(admin, "/Manager/KuaiYin/FaceFinsh_Action", "id", id, "title", "", "hcontent", ""));
            // After finishing, the item is listed under isstate=2, and the page writes that filter
            // value back into its isstate field.
            string list = Get(admin, "/Manager/KuaiYin/FaceList?isstate=2&keyword=" + nick);
            Assert.Contains(nick, list);
            Assert.Contains("name=\"isstate\" value=\"2\"", list);
        }

        [Fact]
        public void StudyMaterialProjectsAreKeptAndPackedForDownload()
        {
            string name = Unique("proj");
            // type 0 files the project as public, and fileurl points at a written PDF so the
            // project can be packed.
            Assert.Contains("添加成功", Post(admin, "/Manager/Server/PublicProjectAdd_Action", "name", name, "banner", "", "oldprice", 10, "price", 8, "con", "c", "sort", 1, "fileurl", Pdf(name), "pages", 1, "word", ""));
            int id = Int("select id from s_project where name=@p0 and type=0", name);
            Assert.Contains(name, Get(admin, "/Manager/Server/PublicProject?keyword=" + name));
            // The QR page embeds the /Doc/Service path with the project id.
            Assert.Contains("/Doc/Service/" + id, Get(admin, "/Manager/Server/ServerQCord?id=" + id));
            Assert.Contains(name, Get(admin, "/Manager/Server/PublicProjectEdit?id=" + id));
            Assert.Contains("修改成功", Post(admin, "/Manager/Server/PublicProjectEdit_Action", "id", id, "name", name, "banner", "", "oldprice", 10, "price", 6, "con", "c", "sort", 1, "fileurl", Pdf(name), "pages", 1, "word", ""));

            // DownProject for type 0 answers with an escaped link to a zip. The link starts with a
            // slash, so it is joined to the src folder by plain concatenation, and the archive
            // must hold the PDF named after the project.
            string answer = Post(admin, "/Manager/Server/DownProject", "type", 0);
            string zip = answer.Split(new[] { "href=\\\"" }, StringSplitOptions.None)[1].Split('\\')[0];
            using (var file = new ZipFile(Path.Combine(SiteFixture.Root, "src") + zip))
                Assert.NotNull(file.GetEntry(name + ".pdf"));

            foreach (var kind in new[] { "ProfessionProject", "OneToOneProject" })
            {
                // sid, cid and pid of 7, 8 and 9 file the project under those values, and the list
                // filtered by the same three must show it.
                Assert.Contains("添加成功", Post(admin, "/Manager/Server/" + kind + "Add_Action", "sid", 7, "cid", 8, "pid", 9, "name", name + kind, "banner", "", "oldprice", 1, "price", 1, "con", "", "sort", 1, "fileurl", "", "pages", 0, "word", ""));
                Assert.Contains(name + kind, Get(admin, "/Manager/Server/" + kind + "?sid=7&cid=8&pid=9"));
            }
            Assert.Contains("删除成功", Post(admin, "/Manager/Server/PublicProjectDel", "ids", id));
        }

        [Fact]
        public void MaterialPurchaseOrdersShowTheirItems()
        {
            string nick = Unique("n");
            int user = User(nick);
            int order = Insert("insert into s_order(userId,orderNo,money,payState) values (@p0,@p1,9,1)", user, nick);
            // The order line stores projectId 4242, which the details page must show.
            site.Sql("insert into s_orderinfo(orderId,projectId,price,copies,money) values (@p0,4242,9,1,9)", order);
            Assert.Contains(nick, Get(admin, "/Manager/Server/OrderList?ispay=1&keyword=" + nick));
            Assert.Contains("4242", Get(admin, "/Manager/Server/OrderDetails?id=" + order));
        }

        [Fact]
        public void APaidMaterialPrintOrderIsPrintedAndCounted()
        {
            string mac = Unique("MAC");
            // type 1 with a filePath gives the material a file to print. The order asks for page 1
            // of 1, one copy, on the marker MAC, and is marked paid.
            int project = Insert("insert into s_project(name,type,filePath) values (@p0,1,@p1)", mac, Pdf(mac));
            int order = Insert("insert into s_printorder(userId,orderNo,mac,serverId,startPage,endPage,copies,allPages,payState) values (1,@p0,@p0,@p1,1,1,1,1,1)", mac, project);
            Assert.Contains(mac, Get(admin, "/Manager/Server/PrintOrderPayList"));
            Assert.Contains(mac, Get(admin, "/Manager/Server/PrintOrderDetails?id=" + order));
            // Printing stores printJobId, which must appear in the job list, and adds exactly one
            // statistics row of Type 2 for this order.
            Assert.Contains("任务提交成功", Post(admin, "/Manager/Server/OrderPrint_Action", "id", order));
            Assert.Contains((string)Value("select printJobId from s_printorder where id=@p0", order), StandinJobs());
            Assert.Equal(1, Int("select count(*) from z_printorderstatistics where Type=2 and OrderId=@p0", order));

            // An order with payState 0 is refused with the not-found-or-unpaid reply.
            int unpaid = Insert("insert into s_printorder(orderNo,mac,serverId,payState) values (@p0,@p0,@p1,0)", mac + "u", project);
            Assert.Contains("订单不存在或未支付", Post(admin, "/Manager/Server/OrderPrint_Action", "id", unpaid));
        }

        [Fact]
        public void PrintersAreAddedEditedImportedAndGetTheirQrCode()
        {
            string mac = Unique("MAC");
            // point carries two coordinates separated by a comma; the test below shows that a
            // single value is refused.
            Assert.Contains("添加成功", Post(admin, "/Manager/SyveNiaPrinters/SyveNiaPrintersAdd_Action", "ayid", 1, "mac", mac, "name", "P", "price", 20, "address", "A", "point", "116.3,39.9", "tell", "1", "isused", 1, "isenabled", 1, "isblack", 0));
            int id = Int("select Id from x_syvenia_printers where Mac=@p0", mac);
            Assert.Contains(mac, Get(admin, "/Manager/SyveNiaPrinters/PrinterList?keyword=" + mac));
            Assert.Contains(mac, Get(admin, "/Manager/SyveNiaPrinters/SyveNiaPrintersEdit?id=" + id));
            Assert.Contains("修改成功", Post(admin, "/Manager/SyveNiaPrinters/SyveNiaPrintersEdit_Action", "id", id, "ayid", 1, "mac", mac, "name", "P2", "price", 20, "address", "A", "point", "116.3,39.9", "tell", "1", "isused", 1, "isenabled", 0, "isblack", 1));
            // PrintQCord takes the MAC as its id, and its page links to /Do/Index with that MAC.
            Assert.Contains("/Do/Index/" + mac, Get(admin, "/Manager/SyveNiaPrinters/PrintQCord?id=" + mac));
            Assert.Contains("删除成功", Post(admin, "/Manager/SyveNiaPrinters/SyveNiaPrintersDel", "ids", id));

            // The import sheet leaves rows 0 and 1 empty and puts one printer in row 2, with every
            // cell written as text.
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet();
            sheet.CreateRow(0);
            sheet.CreateRow(1);
            // A random six-digit Ayid keeps the imported row apart from rows left by earlier runs
            // on the shared database.
            int ayid = new Random().Next(100000, 999999);
            var cells = new object[] { ayid, mac + "x", "", "imported", "2020-01-01", 20, "A", 1, "1,1", "1", 1, "", 1, "", 100, "", 5, "", 0, "", 0, 0 };
            var row = sheet.CreateRow(2);
            for (int i = 0; i < cells.Length; i++) row.CreateCell(i).SetCellValue(cells[i].ToString());
            var stream = new MemoryStream();
            book.Write(stream);
            // The same file is posted twice: the first import adds one printer, and the second
            // updates that printer instead of adding another.
            foreach (var expected in new[] { "成功导入打印机信息1条，更新0条", "成功导入打印机信息0条，更新1条" })
            {
                // stream.ToArray copies the written workbook, so each post gets its own byte
                // array.
                var form = new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "fileExcel", "printers.xls" } };
                Assert.Contains(expected, admin.PostAsync("/Manager/SyveNiaPrinters/PrinterImport_Action", form).Result.Content.ReadAsStringAsync().Result);
            }
            // The imported Name, held in the fourth cell, is read back by Ayid.
            Assert.Equal("imported", Value("select Name from x_syvenia_printers where Ayid=@p0", ayid));
        }

        [Fact]
        public void APrinterWithoutBothCoordinatesIsRefused()
        {
            Assert.Contains("经纬度坐标错误", Post(admin, "/Manager/SyveNiaPrinters/SyveNiaPrintersAdd_Action", "ayid", 1, "mac", Unique("MAC"), "name", "P", "price", 20, "address", "A", "point", "116.3", "tell", "1", "isused", 1, "isenabled", 1, "isblack", 0));
        }

        [Fact]
        public void APrinterHasOnePricePerPaperColourAndSide()
        {
            int printer = Insert("insert into x_syvenia_printers(Mac,Name,Point) values (@p0,@p0,'1,1')", Unique("MAC"));
            // Builds the price form for the new printer. pricea is price minus 2 in every call, so
            // it is 18 for a price of 20.
            object[] Price(int id, string duplex, int price) => new object[] { "id", id, "printid", printer, "pagesize", "A4", "printcolor", "黑白", "duplex", duplex, "price", price, "flag", 1, "pagea", 10, "pricea", price - 2, "pageb", 0, "priceb", 0, "pagec", 0, "pricec", 0 };
            Assert.Contains("添加成功", Post(admin, "/Manager/SyveNiaPrinters/PrintPriceAdd_Action", Price(0, "单面", 20)));
            // A second add for the same printer, size, colour and side is refused even with a
            // different price.
            Assert.Contains("当前打印机的打印价格已设置", Post(admin, "/Manager/SyveNiaPrinters/PrintPriceAdd_Action", Price(0, "单面", 30)));
            int id = Int("select Id from x_printprice where PrintId=@p0", printer);
            // Editing the row to double-sided at price 35 succeeds, and the price pages below must
            // show the change.
            Assert.Contains("修改成功", Post(admin, "/Manager/SyveNiaPrinters/PrintPriceEdit_Action", Price(id, "双面", 35)));
            Assert.Contains("双面", Get(admin, "/Manager/SyveNiaPrinters/PrintPrice?id=" + printer));
            Assert.Contains("双面", Get(admin, "/Manager/SyveNiaPrinters/PrintPriceList?printid=" + printer));
            Assert.Contains("35", Get(admin, "/Manager/SyveNiaPrinters/PrintPriceEdit?id=" + id));
            Assert.Contains("删除成功", Post(admin, "/Manager/SyveNiaPrinters/PrinterPriceDel", "ids", id));
        }

        [Fact]
        public void PrintJobLogIsSearchedByOrderNumber()
        {
            string no = Unique("L");
            site.Sql("insert into web_printlog(OrderNo,JobId,Pages) values (@p0,@p1,3)", no, no + "-job");
            // The log list is searched by the order number stored on the log row.
            Assert.Contains(no + "-job", Get(admin, "/Manager/SyveNiaPrinters/PrinterLogList?keyword=" + no));
        }

        [Fact]
        public void TheWeChatMenuIsEditedAndPublished()
        {
            string name = Unique("m");
            // mfid 0 adds the menu at the top, and its id then serves as mfid for a view child.
            Assert.Contains("添加成功", Post(admin, "/Manager/Wx/MenuAdd_Action", "mfid", 0, "mname", name, "mtype", "click", "mkeyurl", "k", "mmediaid", "", "mappid", "", "mpagepath", "", "msort", 1));
            int parent = Int("select Id from web_wxmenu where Name=@p0", name);
            Assert.Contains(name, Get(admin, "/Manager/Wx/MenuAdd"));
            Assert.Contains("添加成功", Post(admin, "/Manager/Wx/MenuAdd_Action", "mfid", parent, "mname", name + "c", "mtype", "view", "mkeyurl", "http://127.0.0.1/", "mmediaid", "", "mappid", "", "mpagepath", "", "msort", 1));
            int child = Int("select Id from web_wxmenu where Name=@p0", name + "c");
            // The edit renames the child with the suffix d and moves it to sort 2.
            Assert.Contains("修改成功", Post(admin, "/Manager/Wx/MenuEdit_Action", "id", child, "mfid", parent, "mname", name + "d", "mtype", "view", "mkeyurl", "http://127.0.0.1/", "mmediaid", "", "mappid", "", "mpagepath", "", "msort", 2));
            Assert.Contains(name + "d", Get(admin, "/Manager/Wx/MenuList"));
            Assert.Contains(name + "d", Get(admin, "/Manager/Wx/MenuEdit?id=" + child));

            Assert.Contains("微信菜单同步成功", Post(admin, "/Manager/Wx/MenuUpload"));
            // The last CreateMenu line of App_Data/WeixinStandIn.log holds the menu body that
            // publishing sent.
            string sent = File.ReadAllLines(Path.Combine(SiteFixture.Root, "src", "App_Data", "WeixinStandIn.log")).Last(l => l.Contains("CreateMenu"));
            // Removing the view type field first lets the check require only the renamed child's
            // name followed directly by its url.
            Assert.Contains("\"name\":\"" + name + "d\",\"url\":\"http://127.0.0.1/\"", sent.Replace("\"type\":\"view\",", ""));
            // Deleting a parent that still has a child is refused, while deleting the child and
            // the parent together is accepted.
            Assert.Contains("删除失败", Post(admin, "/Manager/Wx/MenuDel", "ids", parent));
            Assert.Contains("删除成功", Post(admin, "/Manager/Wx/MenuDel", "ids", child + "," + parent));
            Assert.Contains("删除成功", Post(admin, "/Manager/Wx/MenuDel", "ids", parent));
        }

        [Fact]
        public void KeywordRepliesAreUniqueByKeyword()
        {
            string key = Unique("k");
            // Reply form for keyword k with the text reply plus k; the add calls pass id 0.
            object[] Reply(int id, string k) => new object[] { "id", id, "keyword", k, "type", 0, "title", "", "context", "回复" + k, "imgurl", "", "linkurl", "", "isused", 1 };
            Assert.Contains("添加成功", Post(admin, "/Manager/Wx/ReplyAdd_Action", Reply(0, key)));
            // Adding the same keyword again is refused.
            Assert.Contains("该关键字已添加", Post(admin, "/Manager/Wx/ReplyAdd_Action", Reply(0, key)));
            int id = Int("select Id from web_wxreply where KeyWord=@p0", key);
            Assert.Contains("回复" + key, Get(admin, "/Manager/Wx/ReplyList?t=0&u=1&k=" + key));
            // The edit changes the keyword itself, and the edit page must then show the new one.
            Assert.Contains("修改成功", Post(admin, "/Manager/Wx/ReplyEdit_Action", Reply(id, key + "2")));
            Assert.Contains(key + "2", Get(admin, "/Manager/Wx/ReplyEdit?id=" + id));
            Assert.Contains("删除成功", Post(admin, "/Manager/Wx/ReplyDel", "ids", id));
        }

        [Fact]
        public void WithoutThePermissionPagesLeadToLoginAndActionsAreRefused()
        {
            string name = Unique("a");
            // The account is enabled through a_qiyong 1 but holds no entries because a_atid is
            // empty. Its password is stored as Encrypt's MD5 of pw, so SignInAdmin can sign in
            // with the plain pw.
            site.Sql("insert into admininfo(a_atid,a_loginname,a_password,a_name,a_qiyong) values ('',@p0,@p1,@p0,1)", name, Encrypt.CreateInstance().MD5("pw"));
            var other = site.SignInAdmin(name, "pw");
            // EndsWith accepts the Login path whether the Location header is absolute or relative.
            Assert.EndsWith("/Manager/Admin/Login", other.GetAsync("/Manager/Order/PutWithdraw").Result.Headers.Location.OriginalString);
            Assert.Contains("登录过期或没有该操作权限", Post(other, "/Manager/Order/PutWithdrawToMoney_Action", "id", 1));
            // A client that never signed in is refused the menu publish in the same way.
            Assert.Contains("登录过期或没有该操作权限", Post(site.NewClient(), "/Manager/Wx/MenuUpload"));
        }
    }
}
