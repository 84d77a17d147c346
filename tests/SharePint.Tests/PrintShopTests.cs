/*
 * Integration tests that drive the print-shop back office over HTTP through the shared site
 * fixture, using its static Get and Post helpers. Each test registers a new shop, which also signs
 * it in, and writes the orders, payouts and notices it needs straight into the database with raw
 * SQL. The tests then check response text, redirect targets, stored column values and exported
 * Excel sheets. Each browser keeps its cookie container in a dictionary so that Login can put a
 * fresh captcha cookie into it before every try. Random name suffixes keep tests from colliding in
 * the shared database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using SharePint.Code.PublicCommand;
using Xunit;
using static SharePint.Tests.SiteFixture;

namespace SharePint.Tests
{
    /// <summary>
    /// The print-shop back office (PrintShop area), jobs S1-S9, signed in as a shop that registered
    /// through its own page. Orders, payouts and notices come from the printing and payout side of
    /// the program (or the platform admin), so they are written straight into the database.
    /// </summary>
    [Collection("site")]
    public class PrintShopTests
    {
        /// <summary>
        /// The captcha answer every browser is preset with. Its DES-encrypted form goes into the
        /// yzmcode cookie, and the plain text is what the forms post; registration also accepts it
        /// lowercased.
        /// </summary>
        private const string Captcha = "K7Q2";
        private readonly SiteFixture site;

        public PrintShopTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, so "s1" becomes a 10-character name. This
        /// keeps accounts, MACs and order numbers distinct across tests and runs.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Returns the first column of the first row, or null when there is no row. Insert and
        /// update statements go through it too, with the result ignored; Convert.ToInt32 of that
        /// null gives 0.
        /// </summary>
        private object Value(string sql, params object[] values) => site.Sql(sql, values).Select(row => row[0]).FirstOrDefault();

        /// <summary>
        /// HttpClient does not expose its handler's cookies, so each browser's container is kept
        /// here for Login to reach later.
        /// </summary>
        private readonly Dictionary<HttpClient, CookieContainer> jars = new Dictionary<HttpClient, CookieContainer>();

        /// <summary>A browser holding the captcha cookie that /Manager/Admin/GetVerificationCode sets.</summary>
        private HttpClient Browser()
        {
            var cookies = new CookieContainer();
            // The server reads the expected answer from this cookie, so the test never has to
            // request a real captcha image.
            cookies.Add(new Uri(site.BaseUrl), new Cookie("yzmcode", Encrypt.CreateInstance().EncryptDES(Captcha)));
            // Redirects are not followed, so a 302 stays visible and Location can read its header.
            var handler = new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false, UseProxy = false };
            var browser = new HttpClient(handler) { BaseAddress = new Uri(site.BaseUrl) };
            jars[browser] = cookies;
            return browser;
        }

        /// <summary>A new shop account, signed in by its registration.</summary>
        private HttpClient Shop(string name)
        {
            var browser = Browser();
            // The success text is checked here, so every caller of Shop starts with a registered,
            // signed-in account.
            Assert.Contains("注册成功", Post(browser, "/PrintShop/Admin/RegisterAction", "loginnametxt", name, "loginpwdtxt", "pw", "logincodetxt", Captcha.ToLower()));
            return browser;
        }

        private int ShopId(string name) => Convert.ToInt32(Value("select Id from x_printshop where UserName=@p0", name));

        /// <summary>
        /// Returns the redirect target as a path. Absolute targets lose their host so that tests
        /// can compare them to a path. A response without a Location header throws a
        /// NullReferenceException, which fails the test.
        /// </summary>
        private static string Location(HttpClient c, string url)
        {
            var location = c.GetAsync(url).Result.Headers.Location;
            return location.IsAbsoluteUri ? location.AbsolutePath : location.OriginalString;
        }

        /// <summary>Signs in after a new captcha, as the sign-in page shows one for each try.</summary>
        private string Login(HttpClient c, string name, string pwd, string code = Captcha)
        {
            // A captcha is accepted for one try only, so the cookie is replaced before each
            // sign-in. A same-named cookie for the same site overwrites the old one.
            jars[c].Add(new Uri(site.BaseUrl), new Cookie("yzmcode", Encrypt.CreateInstance().EncryptDES(Captcha)));
            return Post(c, "/PrintShop/Admin/LoginAction", "loginnametxt", name, "loginpwdtxt", pwd, "logincodetxt", code);
        }

        /// <summary>
        /// Posts a complete printer form. The point is "longitude,latitude"; a value without a
        /// comma is how a test triggers the coordinate error.
        /// </summary>
        private static string AddPrinter(HttpClient c, string mac, string point = "116.3,39.9") =>
            Post(c, "/PrintShop/Device/SyveNiaPrintersAdd_Action", "mac", mac, "name", "P", "price", 10, "address", "A", "point", point, "tell", "1", "isused", 1, "isenabled", 1, "isblack", 0);

        private int PrinterId(string mac) => Convert.ToInt32(Value("select Id from x_syvenia_printers where Mac=@p0", mac));

        /// <summary>
        /// Builds the three volume tiers from the base price, e.g. 45 gives 40 from 10 pages, 35
        /// from 50 and 30 from 100. An id of 0 is used for adding; editing passes the row's id.
        /// </summary>
        private static string Price(HttpClient c, string action, int printer, string color, int price, int id = 0, string duplex = "单面") =>
            Post(c, "/PrintShop/Device/" + action, "id", id, "printid", printer, "pagesize", "A4", "printcolor", color, "duplex", duplex, "price", price, "flag", 1,
                "pagea", 10, "pricea", price - 5, "pageb", 50, "priceb", price - 10, "pagec", 100, "pricec", price - 15);

        /// <summary>
        /// Every seeded order has printer number AA-01 and unit price 0.25. FromId sets the order
        /// source (1 and 2 are counted separately), and pmid links the order to a payout row, with
        /// 0 meaning none.
        /// </summary>
        private void Order(int shop, int from, string no, int pages, decimal total, string time, int pmid = 0) =>
            Value("insert into x_printorder(PrintShopId,FromId,PrinterNo,PrinterName,Pages,UnitPrice,TotalPrice,AddTime,OrderNo,Pmid) values(@p0,@p1,'AA-01','P1',@p2,0.25,@p3,@p4,@p5,@p6)",
                shop, from, pages, total, time, no, pmid);

        /// <summary>
        /// Flag 1 is a completed payout and flag 2 a failed one. The row's Id is looked up by its
        /// unique order number so that orders can be linked to it through Pmid.
        /// </summary>
        private int Payout(int shop, string no, decimal money, int flag)
        {
            site.Sql("insert into x_printmoney(PrintShopId,OrderNo,DoBalance,Introduce,Flag,AddTime) values(@p0,@p1,@p2,'结算',@p3,'2026-03-02 10:00:00.000')", shop, no, money, flag);
            return Convert.ToInt32(Value("select Id from x_printmoney where OrderNo=@p0", no));
        }

        /// <summary>
        /// Reads the whole response as a binary .xls workbook; a response that is not one makes the
        /// constructor throw.
        /// </summary>
        private static HSSFWorkbook Excel(HttpClient c, string url) =>
            new HSSFWorkbook(new MemoryStream(c.GetAsync(url).Result.Content.ReadAsByteArrayAsync().Result));

        [Fact]
        public void ShopSignsUpSignsOutSignsInAndChangesItsPassword()
        {
            string name = Unique("s1");
            var c = Shop(name);
            Assert.Contains(name, Get(c, "/PrintShop/Admin/Index"));
            // Registering a name that already exists is refused even while that account is signed
            // in.
            Assert.Contains("该帐号已注册", Post(c, "/PrintShop/Admin/RegisterAction", "loginnametxt", name, "loginpwdtxt", "x", "logincodetxt", Captcha));

            Assert.Equal("/PrintShop/Admin/Login", Location(c, "/PrintShop/Admin/LogOut"));
            // After sign-out the index page redirects too, which shows the session was cleared.
            Assert.Equal("/PrintShop/Admin/Login", Location(c, "/PrintShop/Admin/Index"));
            Assert.Contains("验证码错误", Login(c, name, "pw", "AAAA"));
            Assert.Contains("账号/密码错误", Login(c, name, "bad"));
            // A captcha serves one try: the same answer sent again is refused.
            Assert.Contains("验证码错误", Post(c, "/PrintShop/Admin/LoginAction", "loginnametxt", name, "loginpwdtxt", "pw", "logincodetxt", Captcha));
            Assert.Contains("该账户未启用", Login(c, name, "pw"));

            // Each failure case returns its own message. Only the third call changes the password,
            // which the two sign-ins after it confirm.
            Assert.Contains("新密码与确认密码不一致", Post(c, "/PrintShop/Admin/printshop_updatepwd", "oldpwd", "pw", "newpwd", "n1", "confirmpwd", "n2"));
            Assert.Contains("旧密码错误", Post(c, "/PrintShop/Admin/printshop_updatepwd", "oldpwd", "no", "newpwd", "n1", "confirmpwd", "n1"));
            Assert.Contains("密码更新成功", Post(c, "/PrintShop/Admin/printshop_updatepwd", "oldpwd", "pw", "newpwd", "n1", "confirmpwd", "n1"));
            Assert.Contains("账号/密码错误", Login(c, name, "pw"));
            Assert.Contains("\"state\":true", Login(c, name, "n1"));
        }

        [Fact]
        public void EveryPageOpensForTheShopWithItsDashboardAndAStrangerIsSentToSignIn()
        {
            string name = Unique("s2"), mac = Unique("M");
            var c = Shop(name);
            int shop = ShopId(name);
            Assert.Contains("添加成功", AddPrinter(c, mac));
            int printer = PrinterId(mac);
            Assert.Contains("添加成功", Price(c, "PrintPriceAdd_Action", printer, "黑白", 50));
            Order(shop, 1, Unique("W"), 10, 2.5m, "2026-03-01 09:00:00.000");
            Order(shop, 2, Unique("K"), 4, 1m, "2026-03-01 10:00:00.000");
            string payout = Unique("PM");
            Payout(shop, payout, 3.5m, 1);
            Payout(shop, Unique("PM"), 9m, 2);

            // Counts cover one printer that is enabled and public, two orders split one per
            // source, and paid money of 3.5, which includes only the flag 1 payout and leaves out
            // the failed 9.
            string main = Get(c, "/PrintShop/Admin/Main");
            foreach (var count in new[] { "启用且公开的打印机</th><td>1", "未启用的打印机</th><td>0", "打印订单</th><td>2", "文印订单</th><td>1", "快印订单</th><td>1", "已打款(元)</th><td>3.5" })
                Assert.Contains(count, main);
            int price = Convert.ToInt32(Value("select Id from x_printprice where PrintId=@p0", printer));
            // Each page is requested as the signed-in shop, using the ids of the printer, price
            // and payout made above.
            foreach (var page in new[] { "Admin/Index", "Admin/BindingInfo", "Admin/TipList", "Admin/AdminPwdUpdate", "Admin/Login", "Admin/Register", "Admin/Error",
                "Device/PrinterList", "Device/SyveNiaPrintersAdd", "Device/SyveNiaPrintersEdit/" + printer, "Device/PrintPriceList", "Device/PrintPriceAdd",
                "Device/PrintPriceEdit/" + price, "Device/PrintPrice/" + printer, "Device/PrintQCord/" + mac,
                "Order/PrintOrderList", "Order/Reconciliation", "Order/PayLogList", "Order/SettlementInfo/" + payout })
                Get(c, "/PrintShop/" + page);

            // A client with no session is redirected to sign-in or gets an error message, and the
            // export returns its no-data text.
            var stranger = site.NewClient();
            Assert.Equal("/PrintShop/Admin/Login", Location(stranger, "/PrintShop/Admin/Main"));
            Assert.Equal("/PrintShop/Admin/Login", Location(stranger, "/PrintShop/Device/PrinterList"));
            Assert.Contains("登录信息错误", AddPrinter(stranger, Unique("M")));
            Assert.Contains("无数据导出", stranger.GetAsync("/PrintShop/Order/PrintOrderDataOutput").Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ProfileIsSavedUntilApprovedWithAUniqueNameAndThePayoutWeChatBindsAndUnbinds()
        {
            string a = Unique("s3"), shopName = Unique("店");
            var c = Shop(a);
            var other = Shop(Unique("s3"));
            // The same profile is posted with only the shop name changing, so a test can tell name
            // clashes apart from other checks.
            Func<HttpClient, string, string> profile = (client, n) => Post(client, "/PrintShop/Admin/BindingInfoAction", "xname", n, "xaddname", "简称", "xshopphone", "010",
                "xshopaddress", "路1号", "xshoppreson", "张", "xpersonphone", "138", "wxappname", "号", "wxappid", "wxshop", "wxappsecret", "s", "wxqrcode", "/q.png");
            Assert.Contains("账户信息绑定成功", profile(c, shopName));
            // A shop name already bound by one account is refused for any other account.
            Assert.Contains("打印店已被绑定", profile(other, shopName));
            Assert.Contains("value=\"wxshop\"", Get(c, "/PrintShop/Admin/BindingInfo"));

            // 10003 is the reply while the shop has no WeChat binding; it comes back again after
            // the unbind.
            Assert.Contains("10003", Post(c, "/PrintShop/Admin/IsBindWeiXinAction"));
            // What /Oauth/PrintShopBindWeiXin/{id} writes when the owner opens it in WeChat.
            Value("update x_printshop set WxName='老板', WxOpenid='o-owner' where UserName=@p0", a);
            Assert.Contains("微信绑定成功", Post(c, "/PrintShop/Admin/IsBindWeiXinAction"));
            Assert.Contains("解绑成功", Post(c, "/PrintShop/Admin/NoBindWeiXinAction"));
            Assert.Contains("10003", Post(c, "/PrintShop/Admin/IsBindWeiXinAction"));

            // Approved by the platform: the profile is locked.
            Value("update x_printshop set Flag=1 where UserName=@p0", a);
            // Once the Flag is 1, a profile post is refused and the stored name stays the same.
            Assert.Contains("登录信息错误", profile(c, Unique("店")));
            Assert.Equal(shopName, Value("select Name from x_printshop where UserName=@p0", a));
        }

        [Fact]
        public void PayoutNoticesAreListedAndTheirSwitchIsKept()
        {
            string name = Unique("s4"), tip = Unique("TIP");
            var c = Shop(name);
            // Written by /Pay/PrintShopSettlement when a payout is made.
            Value("insert into x_ordertip(PrintShopId,OrderNo,PrinterName,Pages,DoBalance,AddTime,Flag) values(@p0,@p1,'P1',3,1.5,'2026-03-01 10:00:00.000',1)", ShopId(name), tip);
            Assert.Contains("订单提醒功能开启成功", Post(c, "/PrintShop/Admin/SetTipFlag", "istip", "true"));
            string page = Get(c, "/PrintShop/Admin/TipList");
            Assert.Contains("已开启", page);
            Assert.Contains(tip, page);
            Assert.Contains("订单提醒功能已关闭", Post(c, "/PrintShop/Admin/SetTipFlag", "istip", "false"));
            // Switching notices off stores 0 in Istip.
            Assert.Equal(0, Convert.ToInt32(Value("select Istip from x_printshop where UserName=@p0", name)));
        }

        [Fact]
        public void PrintersAreAddedEditedSwitchedAndDeletedOnlyByTheirShop()
        {
            string mac = Unique("M");
            var c = Shop(Unique("s5"));
            var other = Shop(Unique("s5"));
            Assert.Contains("添加成功", AddPrinter(c, mac));
            // A MAC address must be unique across all shops, not just within one shop.
            Assert.Contains("打印机MAC名称已存在", AddPrinter(other, mac));
            Assert.Contains("经纬度坐标错误", AddPrinter(c, Unique("M"), "116.3"));
            int id = PrinterId(mac);

            // Another shop's edit page redirects to the error page, and its edit post finds no
            // record.
            Assert.Equal("/PrintShop/Admin/Error", Location(other, "/PrintShop/Device/SyveNiaPrintersEdit/" + id));
            Func<HttpClient, string, string> edit = (client, n) => Post(client, "/PrintShop/Device/SyveNiaPrintersEdit_Action", "id", id, "mac", mac, "name", n, "price", 12,
                "address", "B", "point", "1,2", "tell", "2", "isused", 1, "isenabled", 1, "isblack", 1);
            Assert.Contains("记录不存在", edit(other, "X"));
            Assert.Contains("修改成功", edit(c, "二楼"));
            Assert.Contains("二楼", Get(c, "/PrintShop/Device/PrinterList?keyword=" + mac));

            Assert.Contains("删除成功", Post(c, "/PrintShop/Device/SyveNiaPrintersSet", "ids", id, "state", 2)); // not public (the code reuses the delete message)
            Assert.Contains("删除成功", Post(c, "/PrintShop/Device/SyveNiaPrintersSet", "ids", id, "state", 5)); // enabled on choice
            Assert.Contains("删除失败", Post(other, "/PrintShop/Device/SyveNiaPrintersSet", "ids", id, "state", 1));
            // States 2 and 5 left PublicUse at 0 and Enabled at 2. The other shop's state 1 post
            // failed, so it did not change them.
            Assert.Equal("0,2", Value("select PublicUse||','||Enabled from x_syvenia_printers where Id=@p0", id));
            // This switch applies to all of the shop's printers. The shop that has no printers is
            // told to add one first.
            Assert.Contains("操作成功", Post(c, "/PrintShop/Device/SyveNiaPrintersOnBtnSet", "state", 0));
            Assert.Contains("操作失败", Post(c, "/PrintShop/Device/SyveNiaPrintersOnBtnSet", "state", 0));
            Assert.Contains("请先添加您的打印机", Post(other, "/PrintShop/Device/SyveNiaPrintersOnBtnSet", "state", 1));

            // An empty id list is refused before any delete is tried.
            Assert.Contains("编号错误", Post(c, "/PrintShop/Device/SyveNiaPrintersDel", "ids", ""));
            Assert.Contains("删除失败", Post(other, "/PrintShop/Device/SyveNiaPrintersDel", "ids", id));
            Assert.Contains("删除成功", Post(c, "/PrintShop/Device/SyveNiaPrintersDel", "ids", id));
            // count(*) comes back as a long, hence 0L.
            Assert.Equal(0L, Value("select count(*) from x_syvenia_printers where Id=@p0", id));
        }

        [Fact]
        public void PriceTableKeepsOneRowPerPrinterSizeColourAndSides()
        {
            string mac = Unique("M");
            var c = Shop(Unique("s6"));
            AddPrinter(c, mac);
            int printer = PrinterId(mac);
            // The form's first colour and sides, as a shop posts them, are the values a front order is priced by: 12 pages at 0.50.
            string form = Get(c, "/PrintShop/Device/PrintPriceAdd");
            // Takes the first option of the select with the given name. If that option has a value
            // attribute, its value is used; otherwise its text is. Skip(1) drops the whole match
            // so that only the first capture group that matched is returned.
            Func<string, string> first = name => Regex.Match(form, "name=\"" + name + "\"><option(?: value=\"([^\"]*)\")?[^>]*>([^<]*)<").Groups.Cast<Group>().Skip(1).First(g => g.Success).Value;
            Assert.Contains("添加成功", Price(c, "PrintPriceAdd_Action", printer, first("printcolor"), 50, duplex: first("duplex")));
            using (var user = site.SignInUser(Unique("o-s6")))
                Assert.Contains("\"unitprice\":0.5,\"printpages\":12", Post(user, "/KuaiYin/GetPrinterPrice", "pid", printer, "ps", 1, "pe", 12, "multi", 1, "copies", 1, "type", "A4", "color", "黑白", "duplex", "单面"));
            // A second row for the same printer, size, colour and sides is refused.
            Assert.Contains("当前打印机的打印价格已设置", Price(c, "PrintPriceAdd_Action", printer, "黑白", 60));
            Assert.Contains("添加成功", Price(c, "PrintPriceAdd_Action", printer, "彩色", 150));
            int black = Convert.ToInt32(Value("select Id from x_printprice where PrintId=@p0 and PrintColor='黑白'", printer));

            // Changing the black row to the colour that already has a row is refused like a
            // duplicate add. Posting the same values twice reports no change.
            Assert.Contains("当前打印机的打印价格已设置", Price(c, "PrintPriceEdit_Action", printer, "彩色", 70, black));
            Assert.Contains("修改成功", Price(c, "PrintPriceEdit_Action", printer, "黑白", 45, black));
            Assert.Contains("记录未变更", Price(c, "PrintPriceEdit_Action", printer, "黑白", 45, black));
            // The edit with 45 stored tiers of 40 and 35, which Price derives as 45 minus 5 and 45
            // minus 10.
            Assert.Equal("45,40,35", Value("select Price||','||PriceA||','||PriceB from x_printprice where Id=@p0", black));

            string filtered = Get(c, "/PrintShop/Device/PrintPriceList?printid=" + printer + "&pagesize=A4&printcolor=彩色&duplex=1000");
            // Splitting on the edit link and dropping the first piece leaves one piece per listed
            // row, so exactly one row matches the filter.
            Assert.Single(filtered.Split(new[] { "PrintPriceEdit/" }, StringSplitOptions.None).Skip(1));
            Assert.Equal(2, Get(c, "/PrintShop/Device/PrintPrice/" + printer).Split(new[] { "PrintPriceEdit/" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("删除成功", Post(c, "/PrintShop/Device/PrinterPriceDel", "ids", black));
        }

        [Fact]
        public void PrintOrdersAreFilteredAndExportedToExcel()
        {
            string name = Unique("s7"), w = Unique("W"), k = Unique("K");
            var c = Shop(name);
            int shop = ShopId(name);
            Order(shop, 1, w, 10, 2.5m, "2026-03-01 09:00:00.000");
            Order(shop, 2, k, 4, 1m, "2026-03-01 11:00:00.000");
            // This order belongs to another shop id and must not show in this shop's list or
            // export.
            Order(shop + 1000, 2, Unique("X"), 7, 7m, "2026-03-01 11:00:00.000");

            // The source, the keyword that matches AA-01 and the date range together leave only
            // the K order, and the list shows a count of (1).
            string page = Get(c, "/PrintShop/Order/PrintOrderList?fromid=2&keyword=AA&stime=2026-03-01&etime=2026-03-02");
            Assert.Contains(k, page);
            Assert.DoesNotContain(w, page);
            Assert.Contains("(1)", page);

            var sheet = Excel(c, "/PrintShop/Order/PrintOrderDataOutput?fromid=1000").GetSheetAt(0);
            // LastRowNum is zero-based, so 2 means a header and two orders: fromid=1000 does not
            // narrow the export to one source. The later K order comes first, with its order
            // number, source label and page count.
            Assert.Equal(2, sheet.LastRowNum);
            Assert.Equal(new[] { k, "快印平台", "4" }, new[] { 0, 1, 4 }.Select(i => sheet.GetRow(1).GetCell(i).ToString()));
            var none = c.GetAsync("/PrintShop/Order/PrintOrderDataOutput?stime=2030-01-01").Result;
            // When no order matches, a plain-text message comes back instead of a workbook.
            Assert.Equal("text/plain", none.Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public void ReconciliationTotalsMoneyAndPagesPerDayAndSource()
        {
            string name = Unique("s8");
            var c = Shop(name);
            int shop = ShopId(name);
            Order(shop, 1, Unique("W"), 10, 2.5m, "2026-03-01 09:00:00.000");
            Order(shop, 2, Unique("K"), 4, 1m, "2026-03-01 23:59:00.000");
            Order(shop, 1, Unique("W"), 2, 1m, "2026-03-03 00:00:00.000");

            string page = Get(c, "/PrintShop/Order/Reconciliation?stime=2026-03-01&etime=2026-03-03");
            // Each row lists the day, the total money and pages, then the money and pages for
            // source 1 and for source 2. For example, 2.5+1=3.5 and 10+4=14. The order at 23:59
            // stays on its own day.
            Assert.Contains("<tr><td>2026-03-01</td><td>3.5</td><td>14</td><td>2.5</td><td>10</td><td>1</td><td>4</td></tr>", page);
            // A day with no orders still gets a row of zeros. The end date is inclusive, so the
            // order at midnight on 03-03 is counted.
            Assert.Contains("<tr><td>2026-03-02</td><td>0</td><td>0</td><td>0</td><td>0</td><td>0</td><td>0</td></tr>", page);
            Assert.Contains("<tr><td>2026-03-03</td><td>1</td><td>2</td><td>1</td><td>2</td><td>0</td><td>0</td></tr>", page);
        }

        [Fact]
        public void PayoutLogFiltersByStateAndShowsEachSettlementsOrders()
        {
            string name = Unique("s9"), paid = Unique("PM"), failed = Unique("PM"), foreign = Unique("PM"), order = Unique("W");
            var c = Shop(name);
            int shop = ShopId(name);
            int paidId = Payout(shop, paid, 3.5m, 1);
            Payout(shop, failed, 1m, 2);
            Payout(shop + 1000, foreign, 9m, 1);
            Order(shop, 1, order, 10, 3.5m, "2026-03-01 09:00:00.000", paidId);

            // fromid=1 keeps only the completed payouts and hides the failed one.
            string log = Get(c, "/PrintShop/Order/PayLogList?fromid=1");
            Assert.Contains(paid, log);
            Assert.DoesNotContain(failed, log);
            // The settlement page lists the orders whose Pmid is this payout's Id. Another shop's
            // payout redirects to the error page.
            Assert.Contains(order, Get(c, "/PrintShop/Order/SettlementInfo/" + paid));
            Assert.Equal("/PrintShop/Admin/Error", Location(c, "/PrintShop/Order/SettlementInfo/" + foreign));

            var sheet = Excel(c, "/PrintShop/Order/PayLogDataOutput").GetSheetAt(0);
            // Only this shop's two payouts are exported, under a header row, and the failed one
            // shows with its state label in column 3.
            Assert.Equal(2, sheet.LastRowNum);
            Assert.Equal(new[] { failed, "打款失败" }, new[] { 0, 3 }.Select(i => sheet.GetRow(1).GetCell(i).ToString()));
        }
    }
}
