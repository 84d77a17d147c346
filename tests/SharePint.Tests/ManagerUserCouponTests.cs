/*
 * Drives the Manager back office over HTTP as a signed-in admin and checks each action's reply and
 * the rows it leaves in the shared database. The small helpers seed users and print shops with raw
 * SQL, read single values back, and wrap the admin client's form posts and page gets. Most tests
 * add a record through an action, find it again by a unique name, edit or delete it, and then
 * check the list or edit page. Names get a random suffix so that tests sharing one database cannot
 * find each other's rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;
using static SharePint.Tests.SiteFixture;

namespace SharePint.Tests
{
    /// <summary>
    /// The Manager back office's users, coupons and sharing (User, Coupon and Share controllers),
    /// signed in as the seeded admin. Users, print shops, ledgers and shared
    /// content come from other parts of the program, so they are written straight into the database.
    /// </summary>
    [Collection("site")]
    public class ManagerUserCouponTests
    {
        private readonly SiteFixture site;
        private readonly HttpClient admin;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test signs in again and gets its own
        /// admin client.
        /// </summary>
        public ManagerUserCouponTests(SiteFixture site)
        {
            this.site = site;
            admin = site.SignInAdmin();
        }

        /// <summary>
        /// Appends the first 8 of the GUID's 32 hex digits, so "shopA" gives a 13-character name
        /// that is unlikely to clash with earlier runs.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Returns the first column of the first row, or null when the query finds no rows.
        /// </summary>
        private object Value(string sql, params object[] values) => site.Sql(sql, values).Select(row => row[0]).FirstOrDefault();

        /// <summary>
        /// Convert.ToInt32 turns null into 0, so a lookup that finds nothing yields 0 rather than
        /// throwing. It also parses the string that group_concat returns.
        /// </summary>
        private int Int(string sql, params object[] values) => Convert.ToInt32(Value(sql, values));

        /// <summary>
        /// The arguments alternate between field name and value, and the reply body is returned as
        /// text.
        /// </summary>
        private string Post(string url, params object[] kv) => SiteFixture.Post(admin, url, kv);

        private string Get(string url)
        {
            var response = admin.GetAsync(url).Result;
            // A status other than 200 fails the test here, before any check on the page text.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The fragment that action replies carry on success, matched as a substring of the body.
        /// </summary>
        private const string Ok = "\"state\":true";

        /// <summary>A WeChat user, as signing in on the front end makes one.</summary>
        private int User(string openid, string nick)
        {
            // OpenId is the lookup key on the next line, so callers pass a unique one.
            site.Sql("insert into web_user(OpenId,NickName,Sex,AddTime) values (@p0,@p1,1,'2024-01-01 00:00:00.000')", openid, nick);
            return Int("select Id from web_user where OpenId=@p0", openid);
        }

        private int Shop(string name)
        {
            // The name fills both UserName and Name, and UserName is then used to find the row's
            // Id.
            site.Sql("insert into x_printshop(UserName,Name,Flag) values (@p0,@p0,1)", name);
            return Int("select Id from x_printshop where UserName=@p0", name);
        }

        [Fact]
        public void RechargePackagesAndTheirGiftCoupons()
        {
            // A random six-digit sort value is the only handle used to find the new package again,
            // because the add reply is not parsed for an Id.
            int sort = new Random().Next(100000, 999999);
            Assert.Contains(Ok, Post("/Manager/Coupon/RechargeAdd_Action", "pice", 50, "num", 5, "sort", sort));
            int id = Int("select Id from web_userrecharge where Sort=@p0", sort);
            Assert.Contains(Ok, Post("/Manager/Coupon/RechargeEdit_Action", "id", id, "pice", 60, "num", 8, "sort", sort));
            // The edit form must show the stored count, 8, which proves that the edit was saved.
            Assert.Contains("name=\"num\" value=\"8\"", Get("/Manager/Coupon/RechargeEdit/" + id));

            // A gift rule needs its remark; an empty one is refused and nothing is written.
            string remark = Unique("gift");
            Assert.Contains("参数违法", Post("/Manager/Coupon/CouponAdd_Action", "type", 1, "reid", id, "num", 10, "day", 30, "givenum", 2, "fremark", ""));
            Assert.Contains(Ok, Post("/Manager/Coupon/CouponAdd_Action", "type", 1, "reid", id, "num", 10, "day", 30, "givenum", 2, "fremark", remark));
            // The coupon add page offers each recharge package as an option, keyed by its Id.
            Assert.Contains("<option value=\"" + id + "\"", Get("/Manager/Coupon/CouponAdd"));
            // The gift rule's remark is stored in the Instroduce column.
            int rule = Int("select Id from web_givecoupon where Instroduce=@p0 and RechargeId=@p1", remark, id);
            // The rule goes first, then its package. Afterwards the list no longer links to the
            // package's edit page.
            Assert.Contains(Ok, Post("/Manager/Coupon/CouponDel", "ids", rule));
            Assert.Contains(Ok, Post("/Manager/Coupon/RechargeDel", "ids", id));
            Assert.DoesNotContain("/Manager/Coupon/RechargeEdit/" + id + "\"", Get("/Manager/Coupon/RechargeList"));
        }

        [Fact]
        public void CouponGroupsKeepTheirShops()
        {
            int a = Shop(Unique("shopA")), b = Shop(Unique("shopB"));
            string name = Unique("group");
            Assert.Contains(Ok, Post("/Manager/Coupon/CouponTypeAdd_Action", "type", 1, "name", name, "rows", a + "," + b));
            // A second group with the same name is refused, even with different shops.
            Assert.Contains("该记录已存在", Post("/Manager/Coupon/CouponTypeAdd_Action", "type", 1, "name", name, "rows", a));
            int id = Int("select Id from web_coupontype where name=@p0", name);
            // One link row is written for each shop id in the comma-separated rows field.
            Assert.Equal(2, Int("select count(*) from web_coupongroupshop where GroupId=@p0", id));
            // Editing replaces the link set: after posting only b, b is the single remaining row.
            Assert.Contains(Ok, Post("/Manager/Coupon/CouponTypeEdit_Action", "id", id, "name", name, "rows", b));
            // With one row, group_concat gives a single id that parses as an int. Two rows would
            // give "a,b".
            Assert.Equal(b, Int("select group_concat(ShopId) from web_coupongroupshop where GroupId=@p0", id));
            Assert.Contains(name, Get("/Manager/Coupon/CouponTypeList"));
        }

        [Fact]
        public void ScanToClaimCouponsAreMadeInABatchWithTheirQrAddress()
        {
            string name = Unique("scan");
            // An empty rows field makes a group that has no shops.
            Post("/Manager/Coupon/CouponTypeAdd_Action", "type", 1, "name", name, "rows", "");
            int gid = Int("select Id from web_coupontype where name=@p0", name);
            // num 3 asks for three coupons, and pages and day set their page count and valid days.
            Assert.Contains(Ok, Post("/Manager/Coupon/GroupCouponAdd_Action", "gid", gid, "num", 3, "pages", 5, "day", 10, "fremark", ""));
            var codes = site.Sql("select CouponNo, Instroduce, UerId from web_usercoupon where GroupId=@p0", gid);
            Assert.Equal(3, codes.Count);
            // Each code is 10 characters long, its text is the group name plus a fixed suffix, and
            // its user id is 0 because no one has claimed it yet.
            Assert.All(codes, c => { Assert.Equal(10, ((string)c[0]).Length); Assert.Equal(name + "扫码赠送打印券", c[1]); Assert.Equal(0, Convert.ToInt32(c[2])); });
            // isrelation=0 lists the three codes not yet tied to a user, while isrelation=1 lists
            // none of them.
            Assert.Contains("扫码领取打印券 (3)", Get("/Manager/Coupon/GroupCouponList?isrelation=0&groupid=" + gid));
            Assert.Contains("扫码领取打印券 (0)", Get("/Manager/Coupon/GroupCouponList?isrelation=1&groupid=" + gid));
            // The QR page embeds the front-end claim address for that coupon number.
            Assert.Contains("/User/ScanGetCoupon/" + codes[0][0], Get("/Manager/Coupon/PrintCouponQCord/" + codes[0][0]));
        }

        [Fact]
        public void SpecialCouponsAreGivenByOpenIdAndListedByTheirGroup()
        {
            string openid = Unique("o");
            int user = User(openid, "Alice");
            string name = Unique("vip");
            Post("/Manager/Coupon/CouponTypeAdd_Action", "type", 2, "name", name, "rows", "");
            int gid = Int("select Id from web_coupontype where name=@p0", name);
            // The lookup echoes the matched user as "[ID:n] nick".
            Assert.Contains("[ID:" + user + "] Alice", Post("/Manager/Coupon/SpecialCouponQueryUser", "openid", openid));
            // An unknown openid is refused, and no coupon is written.
            Assert.Contains("会员信息不存在", Post("/Manager/Coupon/SpecialCouponAdd_Action", "openid", Unique("none"), "gid", gid, "num", 2, "pages", 3, "day", 7, "fremark", ""));
            Assert.Contains(Ok, Post("/Manager/Coupon/SpecialCouponAdd_Action", "openid", openid, "gid", gid, "num", 2, "pages", 3, "day", 7, "fremark", ""));
            // Both coupons go to the user, carry the group in PrivilegeId and take their ValidDay
            // from day.
            Assert.Equal(2, Int("select count(*) from web_usercoupon where UerId=@p0 and PrivilegeId=@p1 and ValidDay=7", user, gid));
            // The add keeps the group in PrivilegeId; the list's group filter finds the coupons there.
            Assert.Contains("特殊发放打印券 (2)", Get("/Manager/Coupon/SpecialCouponList?groupid=" + gid));
            // The keyword filter also matches by openid.
            Assert.Contains("特殊发放打印券 (2)", Get("/Manager/Coupon/SpecialCouponList?keyword=" + openid));
        }

        [Fact]
        public void ActivityCouponsHaveACodeShopsAndQrAddress()
        {
            int a = Shop(Unique("shopA")), b = Shop(Unique("shopB"));
            string name = Unique("act");
            Assert.Contains(Ok, Post("/Manager/Coupon/ActivityCouponAdd_Action", "name", name, "rows", a + "," + b, "validday", 15, "pagers", 4));
            // Activity coupons are coupon types with type 3.
            int id = Int("select Id from web_coupontype where name=@p0 and type=3", name);
            string code = (string)Value("select code from web_coupontype where Id=@p0", id);
            // The add action generates a 16-character code for the activity.
            Assert.Equal(16, code.Length);
            Assert.Contains(Ok, Post("/Manager/Coupon/ActivityCouponEdit_Action", "id", id, "name", name, "rows", a, "validday", 20, "pagers", 6));
            // As with groups, the edit replaces the shop links, leaving only a.
            Assert.Equal(a, Int("select group_concat(ShopId) from web_coupongroupshop where GroupId=@p0", id));
            Assert.Contains("name=\"validday\" value=\"20\"", Get("/Manager/Coupon/ActivityCouponEdit/" + id));
            // The QR page carries the front-end activity address built from the code.
            Assert.Contains("/Coupon/ActivityCoupon/" + code, Get("/Manager/Coupon/ActivityCouponQCord/" + code));
        }

        [Fact]
        public void SharingSettingsShopsAndPosterReset()
        {
            int shop = Shop(Unique("shop"));
            string[] keys = { "openclose", "shareisget", "sharenum", "sharepage", "shareday", "scanisget", "scannum", "scanpage", "scanday", "imgbottom", "qrcodewidth",
                "qrcodex", "qrcodey", "description", "showhead", "headwidth", "headx", "heady", "showname", "namesize", "namex", "namey" };
            // The keys are paired in order with "1" to "22", so openclose gets "1", scanday (the
            // 9th key) gets "9" and namey gets "22". The shop list is added as rows.
            var form = keys.SelectMany((k, i) => new object[] { k, (i + 1).ToString() }).Concat(new object[] { "rows", shop }).ToArray();
            Assert.Contains(Ok, Post("/Manager/Coupon/SetUserShared_Action", form));
            // "22" is the value posted for the last key, namey.
            Assert.Equal("22", Value("select c_ht from cpconfiginfo where no=10022"));
            // group_concat runs over the whole table, so this proves that saving replaced every
            // earlier shop with this one.
            Assert.Equal(shop, Int("select group_concat(ShopId) from web_usersharedshop"));
            Assert.Contains("name=\"scanday\" value=\"9\"", Get("/Manager/Coupon/SetUserShared"));

            // The user is inserted without a SharedTime value.
            int user = User(Unique("o"), "Poster");
            Assert.Contains(Ok, Post("/Manager/Coupon/ReCreatQrCode"));
            // A SharedTime value now present was written by the poster reset.
            Assert.NotNull(Value("select SharedTime from web_user where Id=@p0", user));
        }

        [Fact]
        public void UsersAreFoundAndMadeManagingUsers()
        {
            string nick = Unique("nick");
            int user = User(Unique("o"), nick);
            // The nickname is unique, so exactly one user matches.
            Assert.Contains("用户管理 (1)", Get("/Manager/User/UserList?keyword=" + nick));
            Assert.Contains("管理用户", Post("/Manager/User/UserSetVip", "id", user, "flag", 1));
            // Setting the same flag again is refused.
            Assert.Contains("设置失败", Post("/Manager/User/UserSetVip", "id", user, "flag", 1));
            Assert.Contains("用户管理 (1)", Get("/Manager/User/UserList?isvip=1&keyword=" + nick));
            // An Id with no user behind it gets its own refusal.
            Assert.Contains("记录不存在", Post("/Manager/User/UserSetVip", "id", 999999, "flag", 1));
        }

        [Fact]
        public void LedgersFilterByUser()
        {
            string nick = Unique("ledger");
            int user = User(Unique("o"), nick);
            // Two ledger rows are seeded: type 1 in March and type 2 in April.
            site.Sql("insert into web__userbalance(UerId,DoBalance,BalanceType,Introduce,AddTime) values (@p0,10,1,'充值','2024-03-01 10:00:00.000'),(@p0,5,2,'返利','2024-04-01 10:00:00.000')", user);
            Assert.Contains("用户余额流水 (2)", Get("/Manager/User/UserBalanceList?keyword=" + nick));
            // type=2 keeps only the April row.
            Assert.Contains("用户余额流水 (1)", Get("/Manager/User/UserBalanceList?type=2&keyword=" + nick));
            // A start date of 2024-03-15 drops the March row, and here the filter uses the user id
            // instead of the keyword.
            Assert.Contains("用户余额流水 (1)", Get("/Manager/User/UserBalanceList?stime=2024-03-15&userid=" + user));
        }

        /// <summary>A keyword that matches no user leaves an empty list (with the date filters after it).</summary>
        [Theory]
        [InlineData("/Manager/User/UserCollectList", "用户收藏 (0)")]
        [InlineData("/Manager/User/UserBalanceList", "用户余额流水 (0)")]
        [InlineData("/Manager/User/UserProfitList", "用户收益记录 (0)")]
        [InlineData("/Manager/User/UserWithdrawList", "用户提现记录 (0)")]
        [InlineData("/Manager/User/UserIntegral", "用户积分明细 (0)")]
        [InlineData("/Manager/User/UserDownVouchers", "用户金币明细 (0)")]
        [InlineData("/Manager/Coupon/UserCouponList", "用户打印券 (0)")]
        [InlineData("/Manager/Coupon/SpecialCouponList", "特殊发放打印券 (0)")]
        public void AKeywordMatchingNoUserGivesAnEmptyList(string list, string heading)
        {
            // The date range is wide, so only the unmatched keyword can empty each list.
            Assert.Contains(heading, Get(list + "?keyword=" + Unique("nobody") + "&stime=2020-01-01&etime=2030-01-01"));
        }

        [Fact]
        public void AWithdrawalPayoutIsRefusedByWeChatPayAndStaysOpen()
        {
            int user = User(Unique("o"), "Payee");
            string order = Unique("W");
            // Flag 0 marks the withdrawal as open, and the amount paid out is 10 minus the 0.5
            // fee, which is 9.5.
            site.Sql("insert into web_userwithdraw(UerId,DoBalance,Poundage,ArrivalBalance,Flag,Introduce,AddTime,OrderNo) values (@p0,10,0.5,9.5,0,'提现','2024-05-01 10:00:00.000',@p1)", user, order);
            int id = Int("select Id from web_userwithdraw where OrderNo=@p0", order);
            Assert.Contains("/Manager/User/ToUserMoney/" + id, Get("/Manager/User/WithdrawDoList"));
            Assert.Contains("9.5", Get("/Manager/User/ToUserMoney/" + id));
            // The reply carries WeChat Pay's NO_AUTH refusal text.
            Assert.Contains("NO_AUTH", Post("/Manager/User/ToUserMoney_Action", "id", id));
            // The failed payout leaves the withdrawal open, with Flag still 0.
            Assert.Equal(0, Int("select Flag from web_userwithdraw where Id=@p0", id));
        }

        [Fact]
        public void SharedCategoriesAndAlbumsAreAcceptedAndCancelled()
        {
            string cname = Unique("cat"), aname = Unique("album");
            // BelongId 5 with IsShare 1 makes this a category that another owner has offered for
            // sharing.
            site.Sql("insert into web_classtype(Name,BelongId,IsShare,CreatId) values (@p0,5,1,5)", cname);
            int source = Int("select Id from web_classtype where Name=@p0", cname);
            Assert.Contains(cname, Get("/Manager/Share/ClassTypeShareNo"));
            // Accepting makes a copy with FromId set to the source and BelongId 0, and the source
            // then leaves the pending list.
            Assert.Contains(Ok, Post("/Manager/Share/ClassTypeShareNo_Shared", "id", source));
            int copy = Int("select Id from web_classtype where FromId=@p0 and BelongId=0", source);
            Assert.DoesNotContain(cname, Get("/Manager/Share/ClassTypeShareNo"));
            Assert.Contains(cname, Get("/Manager/Share/ClassTypeShare"));

            site.Sql("insert into web_album(Name,ClassId,AddTime,BelongId,IsShare,CreatId) values (@p0,@p1,'2024-01-01 00:00:00.000',5,1,5)", aname, source);
            int album = Int("select Id from web_album where Name=@p0", aname);
            // The pending album page offers accepted categories as targets, the new copy among
            // them.
            Assert.Contains("<option value=\"" + copy + "\">", Get("/Manager/Share/AlbumShareNo"));
            Assert.Contains(Ok, Post("/Manager/Share/AlbumShareNo_Shared", "id", album, "cid", copy));
            // The album copy records its source in FromId and sits in the chosen category.
            int acopy = Int("select Id from web_album where FromId=@p0 and ClassId=@p1", album, copy);
            Assert.Contains(aname, Get("/Manager/Share/AlbumShare"));
            // Cancelling takes the copy's Id; the source album's Id is refused as a wrong number.
            Assert.Contains("编号错误", Post("/Manager/Share/AlbumShare_Shared", "id", album));
            Assert.Contains(Ok, Post("/Manager/Share/AlbumShare_Shared", "id", acopy));
            Assert.Contains(Ok, Post("/Manager/Share/ClassTypeShare_Shared", "id", copy));
            // Cancelling the category copy puts the source back in the pending list.
            Assert.Contains(cname, Get("/Manager/Share/ClassTypeShareNo"));
        }

        [Fact]
        public void WithoutSignInPagesGoToLoginAndActionsAreRefused()
        {
            // A fresh client has no sign-in cookie.
            var stranger = site.NewClient();
            var login = stranger.GetAsync("/Manager/User/UserList").Result.Headers.Location;
            // The Location header may be absolute or relative, so both forms are reduced to the
            // path.
            Assert.Equal("/Manager/Admin/Login", login.IsAbsoluteUri ? login.AbsolutePath : login.OriginalString);
            // Actions answer with an error message instead of redirecting to the login page.
            Assert.Contains("登录过期或没有该操作权限", SiteFixture.Post(stranger, "/Manager/Coupon/GroupCouponAdd_Action", "gid", 1, "num", 1, "pages", 1, "day", 1, "fremark", ""));
        }
    }
}
