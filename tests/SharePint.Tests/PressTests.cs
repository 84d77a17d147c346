/*
 * Drives the press back office end to end over HTTP against the running site supplied by
 * SiteFixture. Each test signs up fresh press accounts through the captcha-guarded register form,
 * then posts forms and checks the returned HTML for messages, links and counts. The static helpers
 * build form posts from alternating name/value arguments and pull ids out of pages with regular
 * expressions. They build on one another: AddWord expects AddTaxonomy to have left a class, style
 * and album whose edit links come first in their lists. Some tests write rows straight into the
 * database through site.Sql to create front-site users, favourites and purchases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using SharePint.Code.PublicCommand;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>
    /// The Press (franchisee) back office, driven through the running program by press accounts
    /// made through the area's own sign-up.
    /// </summary>
    [Collection("site")]
    public class PressTests
    {
        /// <summary>
        /// Shared fixture of the "site" collection that provides BaseUrl, SignInUser, SignInAdmin
        /// and Sql; xUnit hands the same instance to every test class in that collection.
        /// </summary>
        private readonly SiteFixture site;

        public PressTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Blocks on the asynchronous read with .Result, which makes every helper synchronous; a
        /// failed task surfaces as an AggregateException instead of the inner exception.
        /// </summary>
        private static string Body(HttpResponseMessage r) => r.Content.ReadAsStringAsync().Result;

        private static string Get(HttpClient c, string path) => Body(c.GetAsync(path).Result);

        private static string Post(HttpClient c, string path, params string[] kv)
        {
            // Arguments come as name, value, name, value. With no arguments the form is empty,
            // which suits the parameterless posts such as IsBindWeiXinAction.
            var form = new List<KeyValuePair<string, string>>();
            // The loop steps by two. With an odd count the last name has no partner, and kv[i + 1]
            // throws IndexOutOfRangeException.
            for (int i = 0; i < kv.Length; i += 2) form.Add(new KeyValuePair<string, string>(kv[i], kv[i + 1]));
            return Body(c.PostAsync(path, new FormUrlEncodedContent(form)).Result);
        }

        /// <summary>A client keeping its cookies where the test can read them.</summary>
        private class Browser : HttpClient
        {
            /// <summary>
            /// This is the handler's own container, so cookies set by responses (the session and
            /// the captcha cookie) can be read back here.
            /// </summary>
            public readonly CookieContainer Jar;

            /// <summary>
            /// The constructor is private, so Open is the only way to build a Browser, and every
            /// Browser gets a fresh cookie jar.
            /// </summary>
            private Browser(HttpClientHandler h, string baseUrl) : base(h)
            {
                Jar = h.CookieContainer;
                BaseAddress = new Uri(baseUrl);
            }

            /// <summary>
            /// Turning off automatic redirects lets tests see the 302 status and its Location
            /// header, as P1, P2 and P5 assert. UseProxy is off so requests go straight to the
            /// site.
            /// </summary>
            public static Browser Open(string baseUrl) =>
                new Browser(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false, UseProxy = false }, baseUrl);
        }

        /// <summary>Reads the captcha the Manager image sets in its cookie, as a tester reads the picture.</summary>
        private static string Captcha(Browser c)
        {
            // Only the cookie this request sets matters, so the response is disposed at once. The
            // request has to come before the cookie is read, and the Press forms accept the answer
            // taken from the Manager image route.
            c.GetAsync("/Manager/Admin/GetVerificationCode").Result.Dispose();
            // Decrypts the yzmcode cookie with the program's own Encrypt class. If the cookie is
            // absent, the CookieCollection indexer returns null and .Value throws
            // NullReferenceException.
            return Encrypt.CreateInstance().DecryptDES(c.Jar.GetCookies(c.BaseAddress)["yzmcode"].Value);
        }

        /// <summary>
        /// Uses one client for the captcha and the registration, so both share a cookie jar. The
        /// returned client is already signed in: P1 opens Index right after sign-up. The default
        /// password "pw-1" is what P1 changes later.
        /// </summary>
        private Browser SignUp(string name, string pwd = "pw-1")
        {
            var c = Browser.Open(site.BaseUrl);
            // The success text must appear in the response, or the test fails here before any
            // back-office step runs.
            Assert.Contains("注册成功", Post(c, "/Press/Admin/RegisterAction", "loginnametxt", name, "loginpwdtxt", pwd, "logincodetxt", Captcha(c)));
            return c;
        }

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, for example "p1-" becomes "p1-3f2a9c1b".
        /// Names and app ids then stay distinct across tests and runs that share one database.
        /// </summary>
        private static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>The id in the first link "prefix{id}" of a page.</summary>
        /// <summary>The form token a back-end page puts in its delete and share forms.</summary>
        private static string Token(string page) => Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

        /// <summary>
        /// Fetches the page and returns the digits right after the first occurrence of the prefix.
        /// For "/Press/Word/ClassTypeEdit/" on a page containing "/Press/Word/ClassTypeEdit/12", it
        /// gives "12". The prefix is escaped because it may hold "?", "." or quotes. With no match,
        /// Groups[1].Value is an empty string, which P9 checks against.
        /// </summary>
        private static string FirstId(HttpClient c, string page, string prefix) =>
            Regex.Match(Get(c, page), Regex.Escape(prefix) + @"(\d+)").Groups[1].Value;

        /// <summary>
        /// The order matters: the album form needs a classid, so the class type is added first and
        /// its id is then read back from its list.
        /// </summary>
        private static void AddTaxonomy(HttpClient c)
        {
            Assert.Contains("添加成功", Post(c, "/Press/Word/StyleTypeAdd_Action", "fname", "试卷", "purl", "/s.png", "fremark", "", "sort", "1"));
            Assert.Contains("添加成功", Post(c, "/Press/Word/ClassTypeAdd_Action", "fname", "数学", "purl", "/c.png", "fremark", "", "sort", "1"));
            // The first edit link is the class just added, because each account is new and has
            // only this one class.
            string cls = FirstId(c, "/Press/Word/ClassTypeList", "/Press/Word/ClassTypeEdit/");
            Assert.Contains("添加成功", Post(c, "/Press/Word/AlbumAdd_Action", "fname", "高一", "fremark", "", "pimg", "/a.png", "classid", cls, "ftroduce", "高一数学", "sort", "1", "imga", ""));
        }

        /// <summary>
        /// Reads the first class, style and album ids, so AddTaxonomy must run first on the same
        /// account. images is a comma-separated list of paths, and P7 shows each path becomes one
        /// attached picture. The id returned is the first WordEdit link, which is the new document
        /// while the account has just one.
        /// </summary>
        private static string AddWord(HttpClient c, string images = "")
        {
            string cls = FirstId(c, "/Press/Word/ClassTypeList", "/Press/Word/ClassTypeEdit/");
            string style = FirstId(c, "/Press/Word/StyleTypeList", "/Press/Word/StyleTypeEdit/");
            string album = FirstId(c, "/Press/Word/AlbumList", "/Press/Word/AlbumEdit/");
            Assert.Contains("印文发布成功", Post(c, "/Press/Word/WordAdd_Action", "classid", cls, "styleid", style, "fname", "期中卷", "fremark", "", "pimg", "/w.png",
                "pmp3", "", "price", "2", "diff", "1", "rarity", "1", "ftag", "", "ftroduce", "期中考试", "filename", "期中卷.pdf", "fileurl", "/Upload/files/q.pdf",
                "fpages", "4", "images", images, "albumid", album, "image1", "", "image2", ""));
            return FirstId(c, "/Press/Word/WordList", "/Press/Word/WordEdit/");
        }

        /// <summary>
        /// Filters the course list by the course name, so the right id is found even when the
        /// account has two courses (P9 adds a free and a paid one). EscapeDataString encodes the
        /// Chinese name for the query string.
        /// </summary>
        private static string AddCourse(HttpClient c, string name, string price)
        {
            Assert.Contains("微课发布成功", Post(c, "/Press/Course/CourseAdd_Action", "fname", name, "typeid", "1", "fhour", "3", "pimg", "/c.png", "fprice", price,
                "ftroduce", "介绍", "endid", "0", "tname", "王老师", "timg", "/t.png", "tintroduce", "讲师", "pmp4", "/v.mp4"));
            return FirstId(c, "/Press/Course/CourseList?keyword=" + Uri.EscapeDataString(name), "/Press/Course/CourseEdit/");
        }

        /// <summary>
        /// Returns the raw response so callers can assert on it. It uses typeid "3" with every
        /// media field empty; P9 shows that typeid "1" with an empty pmp4 is refused instead.
        /// </summary>
        private static string AddChapter(HttpClient c, string course, string price) =>
            Post(c, "/Press/Course/ChapterAdd_Action", "fname", "第一章", "courseid", course, "typeid", "3", "fprice", price, "pmp4", "", "pmp3", "",
                "ftroduce", "正文", "fileurl", "", "skimg", "", "sktime", "0", "skmp4", "");

        [Fact]
        public void P1_SignUpSignOutSignInAndChangePassword()
        {
            string name = NewName("p1-");
            using (var c = SignUp(name))
            {
                Assert.Contains(name, Get(c, "/Press/Admin/Index"));
                // A name that is already taken is refused at registration even from a signed-in
                // client.
                Assert.Contains("该帐号已注册", Post(c, "/Press/Admin/RegisterAction", "loginnametxt", name, "loginpwdtxt", "x", "logincodetxt", Captcha(c)));
                // The mismatch between the new password and its confirmation is reported even
                // though the old password is correct.
                Assert.Contains("新密码与确认密码不一致", Post(c, "/Press/Admin/press_updatepwd", "oldpwd", "pw-1", "newpwd", "pw-2", "confirmpwd", "pw-3"));
                Assert.Contains("旧密码错误", Post(c, "/Press/Admin/press_updatepwd", "oldpwd", "pw-9", "newpwd", "pw-2", "confirmpwd", "pw-2"));
                // From here on the account's password is "pw-2"; the later sign-ins depend on
                // this.
                Assert.Contains("密码更新成功", Post(c, "/Press/Admin/press_updatepwd", "oldpwd", "pw-1", "newpwd", "pw-2", "confirmpwd", "pw-2"));

                // LogOut answers with a redirect straight to the login page.
                Assert.Equal("/Press/Admin/Login", c.GetAsync("/Press/Admin/LogOut").Result.Headers.Location.OriginalString);
                // Once signed out, the back-office index redirects instead of rendering.
                Assert.Equal(HttpStatusCode.Redirect, c.GetAsync("/Press/Admin/Index").Result.StatusCode);
                // Posting a form without a session reports an expired login rather than a password
                // error.
                Assert.Contains("登录过期", Post(c, "/Press/Admin/press_updatepwd", "oldpwd", "pw-2", "newpwd", "pw-3", "confirmpwd", "pw-3"));

                // "zzzz" is a made-up answer, so the captcha check fails before the password is
                // looked at.
                Assert.Contains("验证码错误", Post(c, "/Press/Admin/LoginAction", "loginnametxt", name, "loginpwdtxt", "pw-2", "logincodetxt", "zzzz"));
                string code = Captcha(c);
                // The captcha is right but "pw-1" is the old password, so only the credentials are
                // refused.
                Assert.Contains("账号/密码错误", Post(c, "/Press/Admin/LoginAction", "loginnametxt", name, "loginpwdtxt", "pw-1", "logincodetxt", code));
                // A captcha serves one try: the same answer sent again is refused.
                Assert.Contains("验证码错误", Post(c, "/Press/Admin/LoginAction", "loginnametxt", name, "loginpwdtxt", "pw-2", "logincodetxt", code));
                // Signed in, though the account waits to be enabled.
                Assert.Contains("该账户未启用", Post(c, "/Press/Admin/LoginAction", "loginnametxt", name, "loginpwdtxt", "pw-2", "logincodetxt", Captcha(c)));
                // The index opens with the account's name, which confirms the session was set
                // despite the "not enabled" message.
                Assert.Contains(name, Get(c, "/Press/Admin/Index"));
            }
        }

        [Fact]
        public void P2_EveryPageOpensAndTheDashboardCounts()
        {
            // An anonymous client can reach the login and register pages, but a protected page
            // redirects to the login page.
            using (var anon = Browser.Open(site.BaseUrl))
            {
                Assert.Equal(HttpStatusCode.OK, anon.GetAsync("/Press/Admin/Login").Result.StatusCode);
                Assert.Equal(HttpStatusCode.OK, anon.GetAsync("/Press/Admin/Register").Result.StatusCode);
                Assert.Equal("/Press/Admin/Login", anon.GetAsync("/Press/Word/WordList").Result.Headers.Location.OriginalString);
            }
            using (var c = SignUp(NewName("p2-")))
            {
                // Creates one of every kind of record so each edit, QR code and code-list page
                // below has a real id to open.
                AddTaxonomy(c);
                string word = AddWord(c, "/Upload/1.png");
                string course = AddCourse(c, "代数", "9.9");
                Assert.Contains("添加成功", AddChapter(c, course, "1"));
                string chapter = FirstId(c, "/Press/Course/ChapterList", "/Press/Course/ChapterEdit/");
                Assert.Contains("添加成功", Post(c, "/Press/Admin/MenuAdd_Action", "fname", "首页", "purl", "/", "fpic", "/m.png", "sort", "1"));
                Assert.Contains("添加成功", Post(c, "/Press/Admin/FlashAdd_Action", "fname", "横幅", "purl", "/f.png", "furl", "/", "sort", "1", "ftype", "1"));
                string menu = FirstId(c, "/Press/Admin/MenuList", "/Press/Admin/MenuEdit/");
                string flash = FirstId(c, "/Press/Admin/FlashList", "/Press/Admin/FlashEdit/");
                string style = FirstId(c, "/Press/Word/StyleTypeList", "/Press/Word/StyleTypeEdit/");
                string cls = FirstId(c, "/Press/Word/ClassTypeList", "/Press/Word/ClassTypeEdit/");
                string album = FirstId(c, "/Press/Word/AlbumList", "/Press/Word/AlbumEdit/");

                // Every id appended below comes from the records just created; an empty id would
                // point a route at nothing.
                var pages = new[]
                {
                    "Admin/Index", "Admin/Main", "Admin/AdminPwdUpdate", "Admin/BindingInfo", "Admin/CompanyAccount", "Admin/ShowQrcode",
                    "Admin/MenuList", "Admin/MenuAdd", "Admin/MenuEdit/" + menu, "Admin/FlashList", "Admin/FlashAdd", "Admin/FlashEdit/" + flash,
                    "User/UserList", "User/UserCollectList", "User/UserWordBuyList",
                    "Order/WordList", "Order/CourseList", "Order/ShareWithdraw", "Order/PutWithdraw",
                    "Share/ClassTypeShareNo", "Share/ClassTypeShare", "Share/AlbumShareNo", "Share/AlbumShare", "Share/WordSharedNo",
                    "Share/WordShared", "Share/CourseSharedNo", "Share/CourseShared", "Share/ChapterSharedNo", "Share/ChapterShared",
                    "Course/CourseList", "Course/CourseAdd", "Course/CourseEdit/" + course, "Course/CourseQCord/" + course,
                    "Course/ChapterList", "Course/ChapterAdd", "Course/ChapterEdit/" + chapter, "Course/ChapterQCord/" + chapter,
                    "Course/CodeCreatList", "Course/ChapterCodeCreatList/" + course, "Course/CodeNoUsed/" + course, "Course/CodeUsed/" + course,
                    "Course/ChapterCodeNoUsed/" + chapter, "Course/ChapterUsed/" + chapter,
                    "Word/StyleTypeList", "Word/StyleTypeAdd", "Word/StyleTypeEdit/" + style, "Word/ClassTypeList", "Word/ClassTypeAdd",
                    "Word/ClassTypeEdit/" + cls, "Word/AlbumList", "Word/AlbumAdd", "Word/AlbumEdit/" + album, "Word/WordList", "Word/WordAdd",
                    "Word/WordEdit/" + word, "Word/WordLook?u=/Upload/files/q.pdf", "Word/TypeList", "Word/ProfitList",
                };
                // Each page must answer 200 and render up to its closing html tag. The assert
                // message carries the page path and status so a failure names the page.
                foreach (var page in pages)
                {
                    var r = c.GetAsync("/Press/" + page).Result;
                    Assert.True(r.StatusCode == HttpStatusCode.OK, page + ": " + r.StatusCode);
                    Assert.Contains("</html>", Body(r));
                }
                string main = Get(c, "/Press/Admin/Main");
                // A fresh account that added one class, album, style, word and course shows a
                // count of 1 in each row. With no sales, the distribution balance is 0.
                foreach (var row in new[] { "专辑大类</td><td>1", "专辑</td><td>1", "印文大类</td><td>1", "印文</td><td>1", "课程</td><td>1", "分发可提现</td><td>0" })
                    Assert.Contains(row, main);
            }
        }

        [Fact]
        public void P3_P4_AccountSettingsAppIdOnceAndPromotionCode()
        {
            // A unique app id keeps this test from colliding with app ids bound in earlier runs.
            string appid = NewName("wx");
            using (var a = SignUp(NewName("p3a-")))
            using (var b = SignUp(NewName("p3b-")))
            {
                Assert.Contains("账户信息绑定成功", Post(a, "/Press/Admin/BindingInfoAction", "xname", "甲机构", "xaddname", "甲", "xappid", appid,
                    "xappsercet", "s", "xapptoken", "t", "xappaeskey", "k", "xpayid", "p", "xpaykey", "pk"));
                Assert.Contains(appid, Get(a, "/Press/Admin/BindingInfo"));
                // The second press offers the same app id and is refused, so an app id can belong
                // to only one press.
                Assert.Contains("已被绑定", Post(b, "/Press/Admin/BindingInfoAction", "xname", "乙", "xaddname", "乙", "xappid", appid,
                    "xappsercet", "", "xapptoken", "", "xappaeskey", "", "xpayid", "", "xpaykey", ""));

                // The payout WeChat is bound on the phone, at the address the page shows.
                string page = Get(a, "/Press/Admin/CompanyAccount");
                Assert.Contains("未绑定", page);
                Assert.Contains("\"state\":false", Post(a, "/Press/Admin/IsBindWeiXinAction"));
                // The press id used for phone binding is read from the link the CompanyAccount
                // page shows.
                string id = Regex.Match(page, @"/Oauth/PressBindWeiXin/(\d+)").Groups[1].Value;
                // A front-site user signed in with nickname "收款人" confirms the binding; that
                // nickname then appears as the current binding.
                using (var phone = site.SignInUser(NewName("o-p3-"), "收款人"))
                    Assert.Contains("绑定成功", Post(phone, "/Oauth/PressBindWeiXin_Action", "id", id));
                // The binding made on the phone is seen by the press session, and unbinding turns
                // the state back to false.
                Assert.Contains("\"state\":true", Post(a, "/Press/Admin/IsBindWeiXinAction"));
                Assert.Contains("当前绑定：收款人", Get(a, "/Press/Admin/CompanyAccount"));
                Assert.Contains("解绑成功", Post(a, "/Press/Admin/NoBindWeiXinAction"));
                Assert.Contains("\"state\":false", Post(a, "/Press/Admin/IsBindWeiXinAction"));

                // The promotion code saved here must appear on the ShowQrcode page.
                Assert.Contains("设置成功", Post(a, "/Press/Admin/ShowQrcodeAction", "xqrcode", "/Upload/qr.png", "xcode", "TG-A1"));
                Assert.Contains("TG-A1", Get(a, "/Press/Admin/ShowQrcode"));
            }
        }

        [Fact]
        public void P5_P6_MenuAndBannersAreThePressOwn()
        {
            using (var a = SignUp(NewName("p5a-")))
            using (var b = SignUp(NewName("p5b-")))
            {
                // Turns the navigation menu on; the list page then reports it as enabled.
                Assert.Contains("开启成功", Post(a, "/Press/Admin/SetShowNav", "istip", "true"));
                Assert.Contains("已开启", Get(a, "/Press/Admin/MenuList"));
                // An empty menu name is refused as an illegal parameter.
                Assert.Contains("参数违法", Post(a, "/Press/Admin/MenuAdd_Action", "fname", "", "purl", "/", "fpic", "/m.png", "sort", "1"));
                Assert.Contains("添加成功", Post(a, "/Press/Admin/MenuAdd_Action", "fname", "课程", "purl", "/Course", "fpic", "/m.png", "sort", "1"));
                string menu = FirstId(a, "/Press/Admin/MenuList", "/Press/Admin/MenuEdit/");
                // A new menu item starts out waiting for review.
                Assert.Contains("待审核", Get(a, "/Press/Admin/MenuList"));
                // Editing succeeds, but the response says the change shows only after review.
                Assert.Contains("审核之后显示", Post(a, "/Press/Admin/MenuEdit_Action", "id", menu, "fname", "微课", "purl", "/Course", "fpic", "/m.png", "sort", "2"));
                // Press b posts a's menu id and is told the record does not exist, so edits are
                // scoped to the owning press.
                Assert.Contains("记录不存在", Post(b, "/Press/Admin/MenuEdit_Action", "id", menu, "fname", "x", "purl", "/", "fpic", "/", "sort", "1"));
                Assert.Contains("删除成功", Post(a, "/Press/Admin/MenuDel", "ids", menu));

                Assert.Contains("添加成功", Post(a, "/Press/Admin/FlashAdd_Action", "fname", "横幅", "purl", "/f.png", "furl", "/", "sort", "1", "ftype", "1"));
                string flash = FirstId(a, "/Press/Admin/FlashList", "/Press/Admin/FlashEdit/");
                // Opening another press's banner redirects to the Manager error page, and deleting
                // it fails.
                Assert.Equal("/Manager/Admin/Error", b.GetAsync("/Press/Admin/FlashEdit/" + flash).Result.Headers.Location.OriginalString);
                Assert.Contains("删除失败", Post(b, "/Press/Admin/FlashDel", "ids", flash));
                Assert.Contains("修改成功", Post(a, "/Press/Admin/FlashEdit_Action", "id", flash, "fname", "新横幅", "purl", "/f2.png", "furl", "/", "sort", "1", "ftype", "1"));
                Assert.Contains("新横幅", Get(a, "/Press/Admin/FlashList"));
            }
        }

        [Fact]
        public void P7_P8_ClassShareCascadesToAlbumsAndDocuments()
        {
            // An anonymous form post gets the expired-login message rather than a redirect.
            using (var anon = Browser.Open(site.BaseUrl))
                Assert.Contains("登录过期", Post(anon, "/Press/Word/StyleTypeAdd_Action", "fname", "x", "purl", "", "fremark", "", "sort", "1"));
            using (var c = SignUp(NewName("p7-")))
            {
                AddTaxonomy(c);
                // Zero ids together with an empty file name and url are refused.
                Assert.Contains("参数违法", Post(c, "/Press/Word/WordAdd_Action", "classid", "0", "styleid", "0", "fname", "无文件", "fremark", "", "pimg", "",
                    "pmp3", "", "price", "0", "diff", "", "rarity", "", "ftag", "", "ftroduce", "x", "filename", "", "fileurl", "", "fpages", "1",
                    "images", "", "albumid", "0", "image1", "", "image2", ""));
                string word = AddWord(c, "/Upload/1.png,/Upload/2.png");
                string cls = FirstId(c, "/Press/Word/ClassTypeList", "/Press/Word/ClassTypeEdit/");
                string album = FirstId(c, "/Press/Word/AlbumList", "/Press/Word/AlbumEdit/");
                // GetXl returns the class's albums as option values, and the album just made is
                // among them.
                Assert.Contains("value=\"" + album + "\"", Get(c, "/Press/Word/GetXl/" + cls));

                // A post from another site's page carries no form token and changes nothing.
                Assert.DoesNotContain("设置成功", Post(c, "/Press/Word/ClassTypeShare", "id", cls, "flag", "1"));
                // Before sharing, the document is missing from the shared-documents list.
                Assert.DoesNotContain("/Press/Word/WordEdit/" + word, Get(c, "/Press/Word/WordList?isshare=1"));
                // The form token is taken from the class list page, the same page a real share
                // button sits on.
                Assert.Contains("设置成功", Post(c, "/Press/Word/ClassTypeShare", "__RequestVerificationToken", Token(Get(c, "/Press/Word/ClassTypeList")), "id", cls, "flag", "1"));
                // Sharing the class shares its albums and documents too, so the document now
                // appears under isshare=1.
                Assert.Contains("/Press/Word/WordEdit/" + word, Get(c, "/Press/Word/WordList?isshare=1"));
                // Setting the album's flag to 0 removes the document from the shared list again.
                Assert.Contains("设置成功", Post(c, "/Press/Word/AlbumShare", "__RequestVerificationToken", Token(Get(c, "/Press/Word/AlbumList")), "id", album, "flag", "0"));
                Assert.DoesNotContain("/Press/Word/WordEdit/" + word, Get(c, "/Press/Word/WordList?isshare=1"));

                // Attached pictures: two came with the document; one is removed.
                string edit = Get(c, "/Press/Word/WordEdit/" + word);
                // Captures the hidden id beside each "删除附图" button; the two paths given to AddWord
                // yield two attached pictures.
                var files = Regex.Matches(edit, "name=\"id\" value=\"(\\d+)\" /><button type=\"submit\">删除附图").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                Assert.Equal(2, files.Count);
                Assert.Contains("删除成功", Post(c, "/Press/Word/WordFileDel", "__RequestVerificationToken", Token(edit), "id", files[0]));
                // After one delete, exactly one delete button is left.
                Assert.Single(Regex.Matches(Get(c, "/Press/Word/WordEdit/" + word), "删除附图").Cast<Match>());

                // A comma-separated list of images opens the multi-image viewer, while a .docx
                // path gets an online-viewer link.
                Assert.Contains("多图查看", Get(c, "/Press/Word/WordLook?u=/Upload/1.png,/Upload/2.png"));
                Assert.Contains("view.aspx?src=", Get(c, "/Press/Word/WordLook?u=/Upload/files/a.docx"));
            }
        }

        [Fact]
        public void P9_P10_PaidCoursesGetActivationCodes()
        {
            using (var a = SignUp(NewName("p9a-")))
            using (var b = SignUp(NewName("p9b-")))
            {
                string free = AddCourse(a, "免费课", "0");
                string paid = AddCourse(a, "付费课", "9.9");
                // Only courses with a price above zero are listed for activation codes.
                string codes = Get(a, "/Press/Course/CodeCreatList");
                Assert.Contains("/Press/Course/CodeNoUsed/" + paid, codes);
                Assert.DoesNotContain("/Press/Course/CodeNoUsed/" + free, codes);

                // A chapter with typeid "1" and no pmp4 is refused with a request to upload a
                // video.
                Assert.Contains("请上传视频文件", Post(a, "/Press/Course/ChapterAdd_Action", "fname", "视频章", "courseid", paid, "typeid", "1", "fprice", "0",
                    "pmp4", "", "pmp3", "", "ftroduce", "", "fileurl", "", "skimg", "", "sktime", "0", "skmp4", ""));
                Assert.Contains("添加成功", AddChapter(a, paid, "0"));
                // isfree=1 lists the chapter priced at "0". FirstId returns an empty string when
                // nothing matches, which the next assert rules out.
                string chapter = FirstId(a, "/Press/Course/ChapterList?isfree=1", "/Press/Course/ChapterEdit/");
                Assert.NotEqual("", chapter);

                // A non-numeric sum is refused with a request for a correct number.
                Assert.Contains("请输入正确", Get(a, "/Press/Course/CodeAdd_Action?ids=" + paid + "&sum=x"));
                Assert.Contains("激活码生成成功", Get(a, "/Press/Course/CodeAdd_Action?ids=" + paid + "&sum=3"));
                // Codes are read as 10-character letter-or-digit table cells; three distinct
                // values show that the three codes differ from one another.
                var made = Regex.Matches(Get(a, "/Press/Course/CodeNoUsed/" + paid), @"<td>([0-9A-Za-z]{10})</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                Assert.Equal(3, made.Distinct().Count());
                // The download must contain every code listed on the unused page.
                string xls = Get(a, "/Press/Course/CodeDown/" + paid);
                Assert.All(made, code => Assert.Contains(code, xls));
                // Chapter codes need both the course id (cid) and the chapter id; the count of
                // "未使用" cells gives the 2 created.
                Assert.Contains("激活码生成成功", Get(a, "/Press/Course/ChapterCodeAdd_Action?cid=" + paid + "&ids=" + chapter + "&sum=2"));
                Assert.Equal(2, Regex.Matches(Get(a, "/Press/Course/ChapterCodeNoUsed/" + chapter), "未使用</td>").Count);

                // Another press sees none of them.
                Assert.Equal("", Get(b, "/Press/Course/CodeNoUsed/" + paid));
                // Press b's download of a's course carries none of a's codes, and generating codes
                // for it fails.
                Assert.DoesNotContain(made[0], Get(b, "/Press/Course/CodeDown/" + paid));
                Assert.Contains("激活码生成失败", Get(b, "/Press/Course/CodeAdd_Action?ids=" + paid + "&sum=1"));
            }
        }

        [Fact]
        public void P11_SharedClassIsTakenInAndDropped()
        {
            using (var a = SignUp(NewName("p11a-")))
            using (var b = SignUp(NewName("p11b-")))
            {
                AddTaxonomy(a);
                string cls = FirstId(a, "/Press/Word/ClassTypeList", "/Press/Word/ClassTypeEdit/");
                // Before a shares it, the class is not offered to b.
                Assert.DoesNotContain("value=\"" + cls + "\"", Get(b, "/Press/Share/ClassTypeShareNo"));
                Assert.Contains("设置成功", Post(a, "/Press/Word/ClassTypeShare", "__RequestVerificationToken", Token(Get(a, "/Press/Word/ClassTypeList")), "id", cls, "flag", "1"));
                Assert.Contains("value=\"" + cls + "\"", Get(b, "/Press/Share/ClassTypeShareNo"));
                // A press is never offered its own shared class.
                Assert.DoesNotContain("value=\"" + cls + "\"", Get(a, "/Press/Share/ClassTypeShareNo"));

                // Once accepted, the class drops out of b's offers.
                Assert.Contains("接受共享成功", Post(b, "/Press/Share/ClassTypeShareNo_Shared", "id", cls));
                Assert.DoesNotContain("value=\"" + cls + "\"", Get(b, "/Press/Share/ClassTypeShareNo"));
                // The id comes from the hidden id field on b's list of accepted classes. Because
                // it differs from cls, accepting made a new row instead of moving a's class.
                string copy = FirstId(b, "/Press/Share/ClassTypeShare", "name=\"id\" value=\"");
                Assert.NotEqual(cls, copy);
                // a's own class is still in a's list after b accepts it.
                Assert.Contains("/Press/Word/ClassTypeEdit/" + cls, Get(a, "/Press/Word/ClassTypeList"));

                // Dropping the copy puts the class back among b's offers and leaves a's class in
                // place.
                Assert.Contains("取消共享成功", Post(b, "/Press/Share/ClassTypeShare_Shared", "id", copy));
                Assert.Contains("value=\"" + cls + "\"", Get(b, "/Press/Share/ClassTypeShareNo"));
                Assert.Contains("/Press/Word/ClassTypeEdit/" + cls, Get(a, "/Press/Word/ClassTypeList"));
            }
        }

        /// <summary>
        /// Takes the first column of the first row for the given UserName and casts it to long.
        /// </summary>
        private long PressId(string name) => (long)site.Sql("SELECT Id FROM press_user WHERE UserName = @p0", name)[0][0];

        [Fact]
        public void P12_UsersFavouritesAndPurchasesOfThePress()
        {
            string name = NewName("p12-");
            using (var c = SignUp(name))
            {
                // Users come to a press through its WeChat account, and buy on the front site.
                long press = PressId(name);
                // The user's OpenId is set to the press name, so the next query finds this exact
                // row.
                site.Sql("INSERT INTO web_user (OpenId, NickName, Sex, PressId) VALUES (@p0, '小明', 1, @p1)", name, press);
                long user = (long)site.Sql("SELECT Id FROM web_user WHERE OpenId = @p0", name)[0][0];
                // The front stores a document favourite as CollectionType 1 (Home/UserWordCollect).
                site.Sql("INSERT INTO web_usercollection (UerId, CollectionType, WordId, PressId) VALUES (@p0, 1, 0, @p1)", user, press);
                // The PayTime of 2024-05-01 10:00 falls inside the stime/etime range used below
                // and before the stime of 2024-05-02.
                site.Sql("INSERT INTO web_userwordbuy (UerId, WordId, Flag, PayTime, Price, PressId) VALUES (@p0, 0, 1, '2024-05-01 10:00:00', 5, @p1)", user, press);

                Assert.Contains("共 1 条", Get(c, "/Press/User/UserList?sex=1&keyword=小明"));
                // The only user has Sex 1, so filtering on sex=2 gives none.
                Assert.Contains("共 0 条", Get(c, "/Press/User/UserList?sex=2"));
                Assert.Contains("共 1 条", Get(c, "/Press/User/UserCollectList?keyword=" + name));
                // The value of the "印文" type option is read from the page rather than assumed to
                // be 1.
                string documents = Regex.Match(Get(c, "/Press/User/UserCollectList"), "<option value=\"(\\d+)\"[^>]*>印文</option>").Groups[1].Value;
                Assert.Contains("共 1 条", Get(c, "/Press/User/UserCollectList?keyword=" + name + "&type=" + documents));
                Assert.Contains("共 1 条", Get(c, "/Press/User/UserWordBuyList?userid=" + user + "&flag=1&stime=2024-05-01&etime=2024-05-02"));
                // A start date after the purchase excludes it.
                Assert.Contains("共 0 条", Get(c, "/Press/User/UserWordBuyList?stime=2024-05-02"));
                // A keyword matching nobody gives an empty list.
                Assert.Contains("共 0 条", Get(c, "/Press/User/UserCollectList?keyword=nobody-" + name));
                Assert.Contains("共 0 条", Get(c, "/Press/User/UserWordBuyList?keyword=nobody-" + name));
            }
            // A different press sees no users, so the user list is scoped to its own press.
            using (var other = SignUp(NewName("p12b-")))
                Assert.Contains("共 0 条", Get(other, "/Press/User/UserList"));
        }

        [Fact]
        public void P13_WithdrawalsStayWithinTheBalance()
        {
            string name = NewName("p13-");
            using (var c = SignUp(name))
            {
                // Withdrawals are refused until a payout WeChat account is bound.
                Assert.Contains("请先绑定提现的微信账户", Post(c, "/Press/Order/PutWithdraw_Action", "yuan", "1"));
                long press = PressId(name);
                // Bound on the phone (P3); share rate 20% and its fee 10% set by the platform.
                using (var phone = site.SignInUser(NewName("o-p13-")))
                    Assert.Contains("绑定成功", Post(phone, "/Oauth/PressBindWeiXin_Action", "id", press.ToString()));
                using (var admin = site.SignInAdmin())
                    Assert.Contains("信息保存成功", Post(admin, "/Manager/Admin/PressInfoSet", "id", press.ToString(), "x1", "20", "x2", "10", "x3", "0"));
                // Bought on the front site: 100 yuan of documents of the press, 100 yuan it distributed, 70 unpaid.
                site.Sql("INSERT INTO web_userwordbuy (UerId, WordId, Flag, Price, PressId) VALUES (1, 1, 1, 100, @p0)", press);
                site.Sql("INSERT INTO web_userwordbuy (UerId, WordId, Flag, Price, FenxiaoId) VALUES (1, 1, 1, 100, @p0)", press);
                site.Sql("INSERT INTO web_userwordbuy (UerId, WordId, Flag, Price, PressId) VALUES (1, 1, 0, 70, @p0)", press);

                Assert.Contains("金额错误", Post(c, "/Press/Order/PutWithdraw_Action", "yuan", "0"));
                // 100.5 is over the income balance of 100, so the refusal names 100.
                Assert.Contains("最多可提现 100", Post(c, "/Press/Order/PutWithdraw_Action", "yuan", "100.5"));
                Assert.Contains("提现申请提交成功", Post(c, "/Press/Order/PutWithdraw_Action", "yuan", "30"));
                // After withdrawing 30, the limit becomes 100 − 30 = 70. The pattern accepts 70,
                // 70.0, 70.00 and so on.
                Assert.Contains("最多可提现 70", Post(c, "/Press/Order/PutWithdraw_Action", "yuan", "71"));
                Assert.Matches("可提现 70(\\.0+)? 元", Get(c, "/Press/Order/PutWithdraw"));

                // The share limit is 20 (20% of 100); withdrawing 10 leaves 10.
                Assert.Contains("最多可提现 20", Post(c, "/Press/Order/ShareWithdraw_Action", "yuan", "21"));
                Assert.Contains("提现申请提交成功", Post(c, "/Press/Order/ShareWithdraw_Action", "yuan", "10"));
                string share = Get(c, "/Press/Order/ShareWithdraw");
                Assert.Matches("可提现 10(\\.0+)? 元", share);
                // The fee of 1 is 10% of the 10 withdrawn, leaving 9 to pay out, and the request
                // waits to be handled.
                Assert.Matches("<td>10(\\.0+)?</td><td>10</td><td>1(\\.0+)?</td><td>9(\\.0+)?</td><td>待处理", share);

                // The dashboard shows the same balances.
                string main = Get(c, "/Press/Admin/Main");
                // The dashboard uses the same figures: 20 − 10 = 10 for distribution and 100 − 30
                // = 70 for income.
                Assert.Matches("分发可提现</td><td>10(\\.0+)?<", main);
                Assert.Matches("收入可提现</td><td>70(\\.0+)?<", main);
            }
        }
    }
}
