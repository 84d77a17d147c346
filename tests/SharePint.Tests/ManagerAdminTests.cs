/*
 * Drives the manager back office over HTTP with clients from the shared SiteFixture and checks the
 * reply text. Where a value cannot be seen on a page, it seeds or reads the database directly
 * through site.Sql. Small helpers wrap the blocking HttpClient calls and the single-value queries
 * that every test repeats. The fixture is shared by the whole site collection, so rows and
 * accounts a test creates stay for later tests. For that reason each test works with its own login
 * names, titles or folders. Tests that check permission gates first use the seeded administrator's
 * session to create the limited accounts they then sign in with.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using SharePint.Code.PublicCommand;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>Manager back office: sign-in, permission gates and platform set-up .</summary>
    [Collection("site")]
    public class ManagerAdminTests
    {
        /// <summary>
        /// Reply text the site gives when an action is refused for lack of a signed-in session or
        /// of the needed entry. Tests match it as a substring of the reply.
        /// </summary>
        private const string Refused = "登录过期或没有该操作权限";
        private readonly SiteFixture site;

        public ManagerAdminTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Pairs the arguments as name, value, name, value into a url-encoded form and returns the
        /// reply body whatever its status code, so refusals that come back as text can be asserted.
        /// For ("ids", "1", "x", "2") the form is ids=1&amp;x=2. The integer halving drops an odd
        /// trailing name, and a repeated name makes ToDictionary throw.
        /// </summary>
        private static string Post(HttpClient client, string url, params string[] pairs)
        {
            var form = new FormUrlEncodedContent(Enumerable.Range(0, pairs.Length / 2)
                .ToDictionary(i => pairs[2 * i], i => pairs[2 * i + 1]));
            return client.PostAsync(url, form).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Unlike Post, fails the test unless the page answers 200 before returning its body, so a
        /// call whose result is ignored still proves the page opens.
        /// </summary>
        private static string Get(HttpClient client, string url)
        {
            var response = client.GetAsync(url).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Returns the Location header of the reply, or null when there is none. The login-redirect
        /// asserts need a client that hands back the redirect itself rather than following it.
        /// </summary>
        private static string Redirect(HttpClient client, string url) => client.GetAsync(url).Result.Headers.Location?.OriginalString;

        /// <summary>
        /// Runs a query that must return exactly one row and returns its first column. Single
        /// throws on zero or several rows, which fails the test.
        /// </summary>
        private object Scalar(string sql, params object[] args) => site.Sql(sql, args).Single()[0];

        [Fact]
        public void SeededAdminSignsInSeesTheShellAndSignsOut()
        {
            var admin = site.SignInAdmin();

            string index = Get(admin, "/Manager/Admin/Index");
            Assert.Contains("系统管理", index);
            Assert.Contains("href=\"/Manager/Admin/PermissionTypeList\"", index);
            Assert.Contains("用户数", Get(admin, "/Manager/Admin/Main"));
            // After LogOut the same client no longer opens Index, which now redirects to Login
            // like an anonymous request.
            Assert.Equal("/Manager/Admin/Login", Redirect(admin, "/Manager/Admin/LogOut"));
            Assert.Equal("/Manager/Admin/Login", Redirect(admin, "/Manager/Admin/Index"));
        }

        [Fact]
        public void SignInRefusesAMissingCaptchaAndAWrongPassword()
        {
            // A made-up captcha on a fresh client is refused before the password is judged. A
            // wrong password makes SignInAdmin throw an InvalidOperationException whose message
            // carries the site's reply.
            Assert.Contains("验证码错误", Post(site.NewClient(), "/Manager/Admin/Validatalogin",
                "loginnametxt", "administrator", "loginpwdtxt", "admin123", "logincodetxt", "ABCD"));
            Assert.Contains("账号/密码错误", Assert.Throws<InvalidOperationException>(() => site.SignInAdmin("administrator", "wrong")).Message);
        }

        [Fact]
        public void PagesAndActionsRefuseWithoutSignInOrPermission()
        {
            var anonymous = site.NewClient();
            // Anonymous requests are turned away three ways: pages redirect to Login, form actions
            // answer with the refusal text, and the export answers 200 with a no-data message.
            Assert.Equal("/Manager/Admin/Login", Redirect(anonymous, "/Manager/Admin/Setting"));
            Assert.Contains(Refused, Post(anonymous, "/Manager/Admin/FlashDel", "ids", "1"));
            Assert.Contains("无数据导出", Get(anonymous, "/Manager/DateManager/WenYinDataOutput"));

            // An account holding only entry 1 (the permission-category list).
            var admin = site.SignInAdmin();
            // The rows field carries the granted permission entry ids as a comma-separated list,
            // as the later "13,127" account shows. The add must succeed before the new login can
            // sign in.
            Assert.Contains("添加成功", Post(admin, "/Manager/Admin/admin_info_add",
                "logintxt", "limited1", "passwordtxt", "secret1", "nametxt", "受限", "phonetxt", "1", "rows", "1"));
            var limited = site.SignInAdmin("limited1", "secret1");
            // Get asserts 200, so the one granted page must open while the ungranted list and
            // action below are refused.
            Get(limited, "/Manager/Admin/PermissionTypeList");
            Assert.Equal("/Manager/Admin/Login", Redirect(limited, "/Manager/Admin/AdminInfoList"));
            Assert.Contains(Refused, Post(limited, "/Manager/Admin/permission_type_add", "nametxt", "越权类型", "sort", "1"));

            // Entries are whole ids of the list: 13 (Main) and 127 grant neither 1, 3 nor 27 (admin_info_add).
            Post(admin, "/Manager/Admin/admin_info_add", "logintxt", "limited13", "passwordtxt", "secret13", "nametxt", "受限", "phonetxt", "1", "rows", "13,127");
            var main = site.SignInAdmin("limited13", "secret13");
            Get(main, "/Manager/Admin/Main");
            Assert.Equal("/Manager/Admin/Login", Redirect(main, "/Manager/Admin/PermissionTypeList"));
            Assert.Equal("/Manager/Admin/Login", Redirect(main, "/Manager/Admin/AdminInfoList"));
            Assert.Contains(Refused, Post(main, "/Manager/Admin/admin_info_add", "logintxt", "x13", "passwordtxt", "x", "nametxt", "越权", "phonetxt", "1", "rows", "1"));

            // The row id is read from the database because the add reply does not return it.
            // Posting admin_info_qiyong with rootid false then disables that account.
            string id = Scalar("select a_id from admininfo where a_loginname = 'limited1'").ToString();
            Assert.Contains("修改成功", Post(admin, "/Manager/Admin/admin_info_qiyong", "currentid", id, "rootid", "false"));
            // Once the account is disabled, SignInAdmin throws with the disabled-account message
            // even though the password is right.
            Assert.Contains("该账号已被禁用", Assert.Throws<InvalidOperationException>(() => site.SignInAdmin("limited1", "secret1")).Message);
            // Deleting id 10001 is refused with a reply that names it the super administrator, so
            // the seeded account is kept for the other tests in the collection.
            Assert.Contains("系统设定无法删除超级管理员", Post(admin, "/Manager/Admin/admin_info_del", "ids", "10001"));
        }

        [Fact]
        public void PermissionCategoriesAndEntriesAreAddedChangedAndDeleted()
        {
            var admin = site.SignInAdmin();
            // A one-character name is refused by the 2-to-20-character rule. The category that is
            // added next has its id read back by name, so the new entry can reference it.
            Assert.Contains("类型名称请输入2-20位字符", Post(admin, "/Manager/Admin/permission_type_add", "nametxt", "x", "sort", "1"));
            Assert.Contains("添加成功", Post(admin, "/Manager/Admin/permission_type_add", "nametxt", "测试类型", "sort", "1"));
            string type = Scalar("select pt_id from permissiontype where pt_name = '测试类型'").ToString();
            Assert.Contains("添加成功", Post(admin, "/Manager/Admin/permission_info_add", "nametxt", "测试入口",
                "urltxt", "/Manager/Admin/TestPage", "zhixingtxt", "", "ptidtxt", type, "pidtxt", "0"));
            string entry = Scalar("select p_id from permissioninfo where p_name = '测试入口'").ToString();
            Assert.Contains("修改成功", Post(admin, "/Manager/Admin/permission_info_update", "currentid", entry, "nametxt", "测试入口二",
                "urltxt", "/Manager/Admin/TestPage2", "zhixingtxt", "", "ptidtxt", type, "pidtxt", "0"));
            Assert.Contains("/Manager/Admin/TestPage2", Get(admin, "/Manager/Admin/PermissionInfoUpdate?id=" + entry));

            // The entry is deleted before its category, and afterwards the category list must no
            // longer show the name.
            Assert.Contains("删除成功", Post(admin, "/Manager/Admin/permission_info_del", "ids", entry));
            Assert.Contains("删除成功", Post(admin, "/Manager/Admin/permission_type_del", "ids", type));
            Assert.DoesNotContain("测试类型", Get(admin, "/Manager/Admin/PermissionTypeList"));
        }

        [Fact]
        public void AnAdminChangesOwnPassword()
        {
            var admin = site.SignInAdmin();
            // The entry is found by its p_zhixing action path rather than a fixed id, and it is
            // the only entry granted to the new account.
            string entry = Scalar("select p_id from permissioninfo where p_zhixing = '/Manager/Admin/admin_info_updateadminpwd'").ToString();
            Post(admin, "/Manager/Admin/admin_info_add", "logintxt", "changer1", "passwordtxt", "oldpass", "nametxt", "改密", "phonetxt", "2", "rows", entry);
            var changer = site.SignInAdmin("changer1", "oldpass");

            // A wrong old password and a mismatched confirmation are each refused. Only the third
            // post changes the password, and signing in with the new one must then succeed without
            // throwing.
            Assert.Contains("旧密码错误", Post(changer, "/Manager/Admin/admin_info_updateadminpwd", "oldpwd", "nope", "newpwd", "newpass", "confirmpwd", "newpass"));
            Assert.Contains("新密码与确认密码不一致", Post(changer, "/Manager/Admin/admin_info_updateadminpwd", "oldpwd", "oldpass", "newpwd", "newpass", "confirmpwd", "other"));
            Assert.Contains("密码更新成功", Post(changer, "/Manager/Admin/admin_info_updateadminpwd", "oldpwd", "oldpass", "newpwd", "newpass", "confirmpwd", "newpass"));
            site.SignInAdmin("changer1", "newpass");
        }

        [Fact]
        public void PlatformSettingsAndTextsAreSaved()
        {
            var admin = site.SignInAdmin();
            // Each integer setting is sent as 0, followed by the three text fields. The array
            // holds 26 strings, which is 13 name-value pairs for Post to split into the form.
            string[] ints = { "juli", "sid", "cid", "pid", "suid", "sucid", "share001", "share002", "share003", "share004" };
            var form = ints.SelectMany(k => new[] { k, "0" }).Concat(new[] { "w400", "400-100-2000", "wname", "印享", "zuozhe", "150" }).ToArray();
            Assert.Contains("设置成功", Post(admin, "/Manager/Admin/Setting_Action", form));
            string page = Get(admin, "/Manager/Admin/Setting");
            Assert.Contains("name=\"w400\" value=\"400-100-2000\"", page);
            // The page is expected to show zuozhe as 100 although 150 was posted, so the saved
            // value differs from the one sent.
            Assert.Contains("name=\"zuozhe\" value=\"100\"", page);

            Assert.Contains("设置成功", Post(admin, "/Manager/Admin/DetialsSetting_Action", "chongzhixieyi", "<p>充值即同意</p>",
                "changjianwenti", "问", "xuebabangzhu", "帮", "pingtaifenchengxieyi", "分"));
            // The agreement text is read back raw, markup included, from the c_ht column of
            // configuration row 10001.
            Assert.Equal("<p>充值即同意</p>", Scalar("select c_ht from cpconfiginfo where c_id = 10001"));
        }

        [Fact]
        public void FranchiseeAndPrintShopAccountsAreManaged()
        {
            // Both accounts are inserted directly with Flag 1 and a fixed UserPwd that the resets
            // below replace.
            site.Sql("insert into press_user (UserName, UserPwd, Flag, Name, CreatTime) values ('press-t', 'x', 1, '加盟测试', '2026-01-01 10:00:00.000')");
            site.Sql("insert into x_printshop (UserName, UserPwd, Flag, Name, CreatTime) values ('shop-t', 'x', 1, '打印店测试', '2026-01-01 10:00:00.000')");
            string press = Scalar("select Id from press_user where UserName = 'press-t'").ToString();
            string shop = Scalar("select Id from x_printshop where UserName = 'shop-t'").ToString();
            var admin = site.SignInAdmin();

            Assert.Contains("press-t", Get(admin, "/Manager/Admin/PressList?keyword=" + Uri.EscapeDataString("加盟测试")));
            // The reset reply gives the new password after a full-width colon. The ten characters
            // that follow it are taken as that password.
            string pressReset = Post(admin, "/Manager/Admin/Press_repwd", "currentid", press);
            Assert.Contains("密码已重置为：", pressReset);
            Assert.Contains("信息保存成功", Post(admin, "/Manager/Admin/PressInfoSet", "id", press, "x1", "11", "x2", "22", "x3", "33"));
            Assert.Contains("name=\"x3\" value=\"33\"", Get(admin, "/Manager/Admin/PressInfo?id=" + press));
            // The stored UserPwd must equal Encrypt's MD5 of those ten characters, so the column
            // holds the hash rather than the plain password.
            Assert.Equal(Encrypt.CreateInstance().MD5(pressReset.Split('：')[1].Substring(0, 10)), Scalar("select UserPwd from press_user where Id = @p0", press));

            // rootid 0 disables the shop, which then appears in the list filtered by userflag=0.
            Assert.Contains("修改成功", Post(admin, "/Manager/Admin/PrintShop_qiyong", "currentid", shop, "rootid", "0"));
            Assert.Contains("shop-t", Get(admin, "/Manager/Admin/PrintShopList?userflag=0"));
            string reset = Post(admin, "/Manager/Admin/PrintShop_repwd", "currentid", shop);
            string newPassword = reset.Split('：')[1].Substring(0, 10);
            Assert.Equal(Encrypt.CreateInstance().MD5(newPassword), Scalar("select UserPwd from x_printshop where Id = @p0", shop));
        }

        [Fact]
        public void BannersAndMenuIconsAreApprovedOrRejected()
        {
            var admin = site.SignInAdmin();
            // An empty fname is refused with the illegal-parameter reply. The second post adds the
            // banner, whose id is then read back by name.
            Assert.Contains("参数违法", Post(admin, "/Manager/Admin/FlashAdd_Action", "fname", "", "purl", "/a.png", "furl", "/", "sort", "1", "ftype", "0"));
            Post(admin, "/Manager/Admin/FlashAdd_Action", "fname", "横幅测试", "purl", "/a.png", "furl", "/", "sort", "1", "ftype", "0");
            string flash = Scalar("select Id from web_flash where Name = '横幅测试'").ToString();
            // A rejection with a reason moves the banner into the flag=2 list. Approving it
            // afterwards must leave Flag at 1 and clear Bohui.
            Assert.Contains("已驳回", Post(admin, "/Manager/Admin/FlashBh", "id", flash, "text", "图片不清晰"));
            Assert.Contains("横幅测试", Get(admin, "/Manager/Admin/FlashList?flag=2"));
            Assert.Contains("审核已通过", Post(admin, "/Manager/Admin/FlashTg", "ids", flash));
            // string.Join writes a null column as empty, so "1|" means Flag is 1 and Bohui is
            // empty or null.
            Assert.Equal("1|", string.Join("|", site.Sql("select Flag, Bohui from web_flash where Id = @p0", flash).Single()));

            Post(admin, "/Manager/Admin/MenuAdd_Action", "fname", "菜单测试", "purl", "/p", "fpic", "/i.png", "sort", "1");
            string menu = Scalar("select Id from press_menu where Name = '菜单测试'").ToString();
            Assert.Contains("已驳回", Post(admin, "/Manager/Admin/MenuBh", "id", menu, "text", "不合适"));
            Assert.Contains("菜单测试", Get(admin, "/Manager/Admin/MenuList?flag=2"));
            Assert.Contains("删除成功", Post(admin, "/Manager/Admin/MenuDel", "ids", menu));
        }

        [Fact]
        public void SchoolAreasAreKeptUnique()
        {
            var admin = site.SignInAdmin();
            Assert.Contains("添加成功", Post(admin, "/Manager/Admin/SchoolAreaAdd_Action", "name", "测试东区", "logo", "", "image", "", "sort", "1"));
            // A second add with the same name is refused even with a different sort value.
            Assert.Contains("该记录已存在", Post(admin, "/Manager/Admin/SchoolAreaAdd_Action", "name", "测试东区", "logo", "", "image", "", "sort", "2"));
            string area = Scalar("select Id from stu_schoolarea where Name = '测试东区'").ToString();
            Assert.Contains("记录修改成功", Post(admin, "/Manager/Admin/SchoolAreaEdit_Action", "id", area, "name", "测试西区", "logo", "", "image", "", "sort", "1"));
            Assert.Contains("测试西区", Get(admin, "/Manager/Admin/SchoolArea"));
            Assert.Contains("删除成功", Post(admin, "/Manager/Admin/SchoolAreaDel", "ids", area));
        }

        [Fact]
        public void OldUnclassifiedDocumentsAreBackedUpAndPurged()
        {
            // Each document's file is named old.txt but lives in its own folder. Its web_word row
            // points at that file and has feat_a and feat_b both set to 0.
            foreach (string name in new[] { "old-test", "old-test2" })
            {
                string folder = Path.Combine(SiteFixture.Root, "src", "Upload", "words", name);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "old.txt"), name);
                site.Sql("insert into web_word (Name, FileUrl, feat_a, feat_b) values ('旧印文', @p0, 0, 0)", "/Upload/words/" + name + "/old.txt");
            }
            // Ordering by Id makes id the older row and last the newer one.
            var ids = site.Sql("select Id from web_word where Name = '旧印文' order by Id").Select(r => r[0].ToString()).ToList();
            string id = ids[0], last = ids[1];
            var admin = site.SignInAdmin();

            // Two documents whose files share a name in different folders each keep their backup.
            Assert.Contains("备份成功", Post(admin, "/Manager/Admin/OldWord_Action", "s", last, "e", last));
            string answer = Post(admin, "/Manager/Admin/OldWord_Action", "s", id, "e", id);
            Assert.Contains("备份成功", answer);
            // After both backups, neither row is left in web_word.
            Assert.Empty(site.Sql("select Id from web_word where Id in (@p0, @p1)", id, last));
            // Backups go to Upload/Back/Words under the row id plus the file name. For example, id
            // 41 gives 41_old.txt, so the two old.txt files do not overwrite each other.
            Assert.Equal("old-test", File.ReadAllText(Path.Combine(SiteFixture.Root, "src", "Upload", "Back", "Words", id + "_old.txt")));
            Assert.Equal("old-test2", File.ReadAllText(Path.Combine(SiteFixture.Root, "src", "Upload", "Back", "Words", last + "_old.txt")));
            // The reply escapes the quotes of its markup, so the link is cut out between href=\"
            // and the next backslash.
            string list = answer.Split(new[] { "href=\\\"" }, StringSplitOptions.None)[1].Split('\\')[0];
            // Square brackets in the link are percent-encoded before the request is sent, and the
            // linked list page must answer 200.
            Assert.Equal(HttpStatusCode.OK, admin.GetAsync(list.Replace("[", "%5B").Replace("]", "%5D")).Result.StatusCode);
            // Running the same range again finds nothing to process, because its row is already
            // deleted.
            Assert.Contains("暂无数据处理", Post(admin, "/Manager/Admin/OldWord_Action", "s", id, "e", id));
        }

        [Fact]
        public void UploadsKeepAllowedFilesAndJoinChunks()
        {
            // The client has not signed in, so the uploads are expected to be accepted without a
            // session.
            var client = site.NewClient();
            // Builds a multipart body from the extra name-value fields as text parts plus the file
            // body under the given field and file name. It posts the body to a /Manager/Base
            // action and returns the reply.
            string Upload(string action, string field, string name, string body, params string[] fields)
            {
                var content = new MultipartFormDataContent();
                for (int i = 0; i < fields.Length; i += 2) content.Add(new StringContent(fields[i + 1]), fields[i]);
                content.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(body)), field, name);
                return client.PostAsync("/Manager/Base/" + action, content).Result.Content.ReadAsStringAsync().Result;
            }

            // A picture of real size (100 KB: over nginx's memory buffer, so its body goes through nginx's temp folder).
            string picture = string.Concat(Enumerable.Range(0, 20000).Select(i => i.ToString("D5")));
            string image = Upload("ImgUpload", "Img_btn", "a.png", picture);
            // The reply's msg is the saved path: an eight-digit folder under /Upload/image holding
            // a .png file. Fetching that path must return the same text.
            Assert.Matches("\"msg\":\"/Upload/image/\\d{8}/[^\"]+\\.png\"", image);
            Assert.Equal(picture, client.GetStringAsync(image.Split(new[] { "\"msg\":\"" }, StringSplitOptions.None)[1].Split('"')[0]).Result);
            // An .exe name is refused by the picture format check, while FileUpload accepts a
            // .pdf.
            Assert.Contains("上传图片格式只能为", Upload("ImgUpload", "Img_btn", "a.exe", "exe"));
            Assert.Contains("\"state\":true", Upload("FileUpload", "Img_btn2", "a.pdf", "pdf"));

            // The id WU_T ties the chunks together. The first of the two chunks answers msg 0, and
            // the last answers the URL of the joined file, whose 6 + 5 characters match size 11.
            Assert.Contains("\"msg\":\"0\"", Upload("WebUpLoadd", "file", "t.txt", "hello ", "id", "WU_T", "name", "t.txt", "size", "11", "chunk", "0", "chunks", "2"));
            string joined = Upload("WebUpLoadd", "file", "t.txt", "world", "id", "WU_T", "name", "t.txt", "size", "11", "chunk", "1", "chunks", "2");
            string url = joined.Split(new[] { "\"msg\":\"" }, StringSplitOptions.None)[1].Split('"')[0];
            Assert.Equal("hello world", client.GetStringAsync(url).Result);
        }

        [Fact]
        public void PrintRevenueIsListedAndExported()
        {
            site.Sql("insert into x_syvenia_printers (Name, Mac, Price, CreatTime) values ('报表机', 'MAC-R', 50, '2026-01-01 10:00:00.000')");
            site.Sql("insert into web_userprintorder (UerId, PrinterNo, PrinterName, PrintPrice, AddTime, OrderNo, PayFlag) values (1, 'MAC-R', '报表机', 1.5, '2026-05-01 10:00:00.000', 'R001', 1)");
            string order = Scalar("select Id from web_userprintorder where OrderNo = 'R001'").ToString();
            site.Sql("insert into web__userprintorderdetial (OrderId, FilesUrl, PrintPage, PrintSum, PrintPrice, WordId) values (@p0, '/Upload/f/report.pdf', 3, 2, 1.5, 0)", order);
            var admin = site.SignInAdmin();

            // The order's time lies inside the stime to etime range, so the list must show its
            // number.
            Assert.Contains("R001", Get(admin, "/Manager/DateManager/WenYinData?stime=2026-04-01&etime=2026-06-01"));
            Assert.Contains("report.pdf", Get(admin, "/Manager/DateManager/WenYinOrderDetails?id=" + order));
            // The export is filtered by printer name and must come back with the Excel media type.
            var export = admin.GetAsync("/Manager/DateManager/WenYinDataOutput?keyword=" + Uri.EscapeDataString("报表机")).Result;
            Assert.Equal("application/vnd.ms-excel", export.Content.Headers.ContentType.MediaType);
            // Decoding as ASCII turns every non-ASCII byte into a question mark, so only ASCII
            // values such as the MAC and the file name can be found this way.
            string cells = System.Text.Encoding.ASCII.GetString(export.Content.ReadAsByteArrayAsync().Result);
            Assert.Contains("MAC-R", cells);
            Assert.Contains("report.pdf", cells);
        }

        [Fact]
        public void EntranceCodesCountTheirRevenue()
        {
            var admin = site.SignInAdmin();
            // An empty entrance name is refused, and the entrance that is added gets a
            // six-character Code.
            Assert.Contains("入口名称不能为空", Post(admin, "/Manager/Entrance/EntranceAppAdd_Action", "nametxt", ""));
            Assert.Contains("添加成功", Post(admin, "/Manager/Entrance/EntranceAppAdd_Action", "nametxt", "海报入口"));
            var row = site.Sql("select Id, Code from z_appentrance where Name = '海报入口'").Single();
            Assert.Equal(6, row[1].ToString().Length);
            // Both orders are stamped a minute before now in the text timestamp format the rows
            // use, and they are tied to the new entrance by Entranceid.
            string now = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss.fff");
            site.Sql("insert into y_order (OrderNo, Money, CreatTime, OrderFlag, UpdateTime, Entranceid) values ('E001', 250, @p0, 1, @p0, @p1)", now, row[0]);
            site.Sql("insert into web_userwxorder (Entranceid, OrderFlag, OrderType, Balance, AddTime) values (@p0, 1, 4, 3.5, @p1)", row[0], now);

            string counts = Post(admin, "/Manager/Entrance/EntranceAppCount_Action", "id", row[0].ToString());
            // dayopayorders shows the y_order Money of 250 as 2.50. yearordercount is 6.00, which
            // is that 2.50 plus the 3.5 Balance of the web_userwxorder row, so both tables feed
            // the yearly figure.
            Assert.Contains("\"dayopayorders\":\"2.50\"", counts);
            Assert.Contains("\"yearordercount\":\"6.00\"", counts);
            // A start time of "x" is refused with the time-error reply.
            Assert.Contains("时间错误", Post(admin, "/Manager/Entrance/EntranceAppTimeCount_Action", "id", row[0].ToString(), "s", "x", "e", "2030-01-01"));
        }

        [Fact]
        public void PaperDocumentUserDataIsSearched()
        {
            site.Sql("insert into z_data_paperword (Name, Phone, ZhuanYe, NianJi, XueXiao, Time, OpenId) values ('李四', '13900000000', '测绘工程', '大三', '某大学', '2026-05-01 10:00:00.000', 'o-paper')");
            var admin = site.SignInAdmin();
            // The keyword is only part of the ZhuanYe value, so matching works by substring. A
            // keyword that matches nothing must keep the row's OpenId off the page.
            string page = Get(admin, "/Manager/DataDo/UserInfo_PaperWord_List?keyword=" + Uri.EscapeDataString("测绘"));
            Assert.Contains("o-paper", page);
            Assert.DoesNotContain("o-paper", Get(admin, "/Manager/DataDo/UserInfo_PaperWord_List?keyword=nomatch"));
        }
    }
}
