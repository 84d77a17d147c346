/*
 * Exercises the mini-program API over HTTP against the shared site fixture. Each test seeds
 * back-office rows with site.Sql, posts form-encoded actions through Call and checks the JSON
 * reply's code, msg and data fields. Logins send user data encrypted under a key derived from the
 * code, so each sign-in also exercises the server's decryption. Names carry a random tag so rows
 * from different tests and runs don't collide in the shared database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>
    /// The mini-program API (App/Api), jobs A1-A5, called as the mini program calls it. Sign-in goes
    /// through the WeChat stand-in: the code is the openid and the session key Base64(MD5(code)).
    /// School lists, banners, categories and words are kept in the platform's back office, so they
    /// are written straight into the database.
    /// </summary>
    [Collection("site")]
    public class AppApiTests
    {
        private readonly SiteFixture site;

        public AppApiTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Keeps the first 8 hex digits of a hyphen-free GUID, so Unique("mp") gives something like
        /// "mp3f2a9c1b"; Unique("") yields just the 8-character tag.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Returns the first column of the first row, or null when there is none; inserts also go
        /// through it and their result is ignored.
        /// </summary>
        private object Value(string sql, params object[] values) => site.Sql(sql, values).Select(row => row[0]).FirstOrDefault();

        /// <summary>
        /// kv alternates keys and values, so kv.Length / 2 pairs are sent and a trailing odd
        /// element is dropped; values go through ToString, so 1 is posted as "1".
        /// </summary>
        private JObject Call(string action, params object[] kv)
        {
            // Blocks on .Result and parses the body as a JSON object whatever the HTTP status,
            // since the API reports failures in its code field.
            using (var client = site.NewClient())
                return JObject.Parse(client.PostAsync("/App/Api/" + action, new FormUrlEncodedContent(Enumerable.Range(0, kv.Length / 2)
                    .Select(i => new KeyValuePair<string, string>((string)kv[2 * i], kv[2 * i + 1].ToString())))).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>User data as WeChat hands it to the mini program: AES-128-CBC under the session key.</summary>
        private static object[] Encrypted(string code, object data)
        {
            // Aes.Create defaults to CBC mode with PKCS7 padding and a fresh random IV, which is
            // why the IV is returned alongside the ciphertext.
            using (var aes = Aes.Create())
            using (var md5 = MD5.Create())
            {
                aes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(code));
                byte[] plain = Encoding.UTF8.GetBytes(JObject.FromObject(data).ToString());
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // Returned as key/value pairs ready to be concatenated into Call's arguments.
                return new object[] { "encryptedData", Convert.ToBase64String(cipher), "iv", Convert.ToBase64String(aes.IV) };
            }
        }

        /// <summary>
        /// The code is the openId itself. Without an explicit payload, the unionId "un-" + openId
        /// is encrypted under the matching key, which is the unionId the tests later look up in
        /// web_user.
        /// </summary>
        private JObject Login(string openId, string nickName, string city, object[] encrypted = null) =>
            Call("Login", new object[] { "code", openId, "nickName", nickName, "gender", 1, "city", city, "province", "P", "country", "CN", "avatarUrl", "/a.png" }
                .Concat(encrypted ?? Encrypted(openId, new { openId, unionId = "un-" + openId })).ToArray());

        /// <summary>
        /// A default login, keeping only data.sessionId for the calls that need a session.
        /// </summary>
        private string SignIn(string openId) => (string)Login(openId, "N", "C")["data"]["sessionId"];

        private string Standin(string table)
        {
            using (var client = new HttpClient())
                return client.GetStringAsync(site.StandinUrl + "/_standin/state/" + table).Result;
        }

        [Fact]
        public void SignInRegistersThenUpdatesTheUserAndSyncsTheUserCentre()
        {
            string openId = Unique("mp");
            // The same openId logs in twice: the first call registers and the second updates.
            Assert.Equal("注册成功", (string)Login(openId, "Xiao", "BJ")["msg"]);
            Assert.Equal("登录成功", (string)Login(openId, "Xiao2", "SH")["msg"]);
            // A count of one proves the second login did not insert a duplicate row, and the next
            // line shows it overwrote nickname and city.
            Assert.Equal(1L, Value("select count(*) from web_user where unionId=@p0", "un-" + openId));
            Assert.Equal("Xiao2/SH", Value("select NickName||'/'||City from web_user where unionId=@p0", "un-" + openId));
            Assert.Contains("un-" + openId, Standin("users"));

            // Empty code, data and IV are rejected before any decryption is attempted.
            Assert.Equal("参数不能为空", (string)Call("Login", "code", "", "gender", 1, "encryptedData", "", "iv", "")["msg"]);
            // Data encrypted under a different code's key cannot be read with this login's session
            // key, giving code 3.
            Assert.Equal(3, (int)Login(Unique("mp"), "X", "C", Encrypted("another code", new { unionId = "u" }))["code"]);
        }

        [Fact]
        public void PhoneNumberIsDecryptedWithTheSessionKeyAndStored()
        {
            string openId = Unique("mp");
            string session = SignIn(openId);
            // The phone payload is encrypted under the same openId-derived key the session holds.
            var phone = Call("DecryptPhoneNumber", new object[] { "sessionId", session }.Concat(Encrypted(openId, new { phoneNumber = "13900001111", purePhoneNumber = "13900001111", countryCode = "86" })).ToArray());
            Assert.Equal("13900001111", (string)phone["data"]["phoneNumber"]);
            Assert.Equal("13900001111", Value("select Phone from web_user where unionId=@p0", "un-" + openId));
            // An unknown sessionId gives code 2 before anything is decrypted.
            Assert.Equal(2, (int)Call("DecryptPhoneNumber", new object[] { "sessionId", "nobody" }.Concat(Encrypted(openId, new { phoneNumber = "1" })).ToArray())["code"]);
        }

        [Fact]
        public void ProfileIsReadBackOnlyWithALiveSession()
        {
            var info = Call("GetUserInfo", "sessionId", SignIn(Unique("mp")))["data"];
            // "N" + "/" + "C" + "/" + "/a.png" gives "N/C//a.png"; the double slash comes from the
            // avatar path.
            Assert.Equal("N/C//a.png", info["nickName"] + "/" + info["city"] + "/" + info["avatarUrl"]);
            Assert.Equal(2, (int)Call("GetUserInfo", "sessionId", "expired")["code"]);
        }

        [Fact]
        public void SchoolCollegeAndProfessionAreChosenFromTheListsAndSentToTheUserCentre()
        {
            string tag = Unique("");
            Value("insert into stu_schoolarea(Name,Sort) values(@p0,1)", "区" + tag);
            int area = Convert.ToInt32(Value("select Id from stu_schoolarea where Name=@p0", "区" + tag));
            Value("insert into stu_school(Name,Sort,areaId) values(@p0,1,@p1)", "校" + tag, area);
            int school = Convert.ToInt32(Value("select Id from stu_school where Name=@p0", "校" + tag));
            Value("insert into stu_college(SchoolId,Name,Sort) values(@p0,@p1,1)", school, "院" + tag);
            int college = Convert.ToInt32(Value("select Id from stu_college where Name=@p0", "院" + tag));
            // Two professions under one college with Sort 2 and 1, so the next checks show that
            // lists come back in ascending Sort order.
            Value("insert into stu_profession(SchoolId,CollegeId,Name,Sort) values(@p0,@p1,@p2,2),(@p0,@p1,@p3,1)", school, college, "专A" + tag, "专B" + tag);
            int profession = Convert.ToInt32(Value("select Id from stu_profession where Name=@p0", "专A" + tag));

            Assert.Contains("区" + tag, Call("GetAreas").ToString());
            Assert.Equal("校" + tag, (string)Call("GetSchools", "areaId", area)["data"][0]["name"]);
            Assert.Equal("院" + tag, (string)Call("GetColleges", "schoolId", school)["data"][0]["name"]);
            // 专B has Sort 1 and so comes before 专A, which has Sort 2.
            Assert.Equal(new[] { "专B" + tag, "专A" + tag }, Call("GetProfessions", "collegeId", college)["data"].Select(m => (string)m["name"]));

            string openId = Unique("mp");
            string session = SignIn(openId);
            // data is true while school info is still unset and false once it has been stored.
            Assert.True((bool)Call("GetUserIsSetSchoolInfo", "sessionId", session)["data"]);
            Assert.Equal(0, (int)Call("SetUserSchoolInfo", "sessionId", session, "schoolId", school, "collegeId", college, "professionId", profession)["code"]);
            // Setting the same school info a second time still succeeds with code 0.
            Assert.Equal(0, (int)Call("SetUserSchoolInfo", "sessionId", session, "schoolId", school, "collegeId", college, "professionId", profession)["code"]);
            Assert.False((bool)Call("GetUserIsSetSchoolInfo", "sessionId", session)["data"]);
            Assert.Equal("专A" + tag, (string)Call("GetUserProfessionInfo", "sessionId", session)["data"]["name"]);
            Assert.Contains("专A" + tag, Standin("users"));
            Assert.Equal(2, (int)Call("SetUserSchoolInfo", "sessionId", "nobody", "schoolId", 1, "collegeId", 1, "professionId", 1)["code"]);
        }

        [Fact]
        public void HomeListsBannersCategoriesAndTopWordsAndSearchNeedsASession()
        {
            string tag = Unique("");
            // A random banner type from 1000 to 99999 keeps these banners apart from rows of other
            // runs.
            int type = new Random().Next(1000, 100000);
            // The third row has PressId 5 and Sort 0; it is missing from the reply, so it is
            // filtered out even though it would sort first.
            Value("insert into web_flash(Name,Image,Url,Sort,Type,PressId,Flag) values(@p0,'/b.png','/u',2,@p2,0,1),(@p1,'/a.png','/u',1,@p2,0,1),('press','/p.png','/u',0,@p2,5,1)", "B" + tag, "A" + tag, type);
            Assert.Equal(new[] { "A" + tag, "B" + tag }, Call("GetBanners", "type", type)["data"].Select(m => (string)m["title"]));

            // Builds a four-level category chain, each row's fatherId pointing at the id read back
            // for its parent.
            Value("insert into web_feat_a(name,sort,isHaveSchool,code) values(@p0,1,1,'c')", "一" + tag);
            int a = Convert.ToInt32(Value("select id from web_feat_a where name=@p0", "一" + tag));
            Value("insert into web_feat_b(fatherId,name,sort,template) values(@p0,@p1,1,2)", a, "二" + tag);
            int b = Convert.ToInt32(Value("select id from web_feat_b where name=@p0", "二" + tag));
            Value("insert into web_feat_c(fatherId,name,sort,template) values(@p0,@p1,1,3)", b, "三" + tag);
            int c = Convert.ToInt32(Value("select id from web_feat_c where name=@p0", "三" + tag));
            Value("insert into web_feat_d(fatherId,name,sort) values(@p0,@p1,1)", c, "四" + tag);
            Assert.Contains("一" + tag, Call("GetGroups").ToString());
            Assert.Equal("二" + tag, (string)Call("Get2Groups", "id", a)["data"][0]["name"]);
            Assert.Equal("三" + tag, (string)Call("Get3Groups", "id", b)["data"][0]["name"]);
            Assert.Equal("四" + tag, (string)Call("Get4Groups", "id", c)["data"][0]["name"]);

            // 词C has the highest LookSum but Flag 0, so it is excluded from both the top list and
            // the search.
            Value("insert into web_word(Name,Flag,LookSum,AddTime) values(@p0,1,900000,'2026-03-01 10:00:00.000'),(@p1,1,800000,'2026-03-02 10:00:00.000'),(@p2,0,990000,'2026-03-02 10:00:00.000')",
                "词A" + tag, "词B" + tag, "词C" + tag);
            // With 词C excluded, 词A's LookSum of 900000 puts it first.
            Assert.Equal("词A" + tag, (string)Call("GetTopWord", "page", 1, "size", 1)["data"]["list"][0]["name"]);
            var found = Call("SearchWord", "sessionId", SignIn(Unique("mp")), "key", tag, "page", 2, "size", 1)["data"];
            // sum counts every match (词A and 词B), not just the single row on this page.
            Assert.Equal(2, (int)found["sum"]);
            Assert.Equal("词B" + tag, (string)found["list"][0]["name"]);
            // add_time is returned as a date only, without the time part.
            Assert.Equal("2026-03-02", (string)found["list"][0]["add_time"]);
            // Search without a live session fails with code 2.
            Assert.Equal(2, (int)Call("SearchWord", "sessionId", "nobody", "key", tag)["code"]);
        }
    }
}
