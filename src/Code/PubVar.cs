/*
 * Shared static helpers behind the controllers: session and cookie key names, login checks for
 * admin, press, print-shop and WeChat users, lookups of settings and names, and the bookkeeping
 * that follows a paid or printed order. Each database helper opens its own SPContext and disposes
 * it before returning, so returned entities are detached and lookups inside loops cost one query
 * each. The statistics writers and PrintShopInput skip work when a matching row exists, so repeat
 * calls add nothing. Settling a shop needs AddPrintShopMoney first, for the Id, then
 * SetPrintShopMoney.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Web;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Code
{
    /// <summary>
    /// 公共变量与公共方法：会话/Cookie 键名、登录校验、配置读取、名称查询、订单记账
    /// </summary>
    public static partial class PubVar
    {
        #region 会话与Cookie键名

        /// <summary>
        /// All session keys share the SharePint. prefix; changing one value leaves anything already
        /// stored under the old key unread.
        /// </summary>
        public const string SessionOpenId = "SharePint.OpenId";
        public const string SessionSendCode = "SharePint.SendCode";
        public const string SessionSendCodeTime = "SharePint.SendCodeTime";
        public const string SessionPhone = "SharePint.Phone";
        public const string SessionPhoneCode = "SharePint.PhoneCode";
        public const string SessionUserPhone = "SharePint.UserPhone";
        public const string SessionUserCode = "SharePint.UserCode";
        public const string SessionIsSendCode = "SharePint.IsSendCode";
        public const string SessionServerId = "SharePint.ServerId";
        public const string SessionEntranceApp = "SharePint.EntranceApp";
        /// <summary>
        /// Private because, in the code shown, only UserLoginState writes this key and only
        /// GetFromUrl reads it.
        /// </summary>
        private const string SessionFromUrl = "SharePint.FromUrl";

        /// <summary>
        /// These are plain cookie names, unlike the login cookies read by ReadLoginCookies, whose
        /// names are hashed.
        /// </summary>
        public const string CookiePressId = "SharePintPressId";
        public const string CookieUserSacn = "SharePintUserScan";
        public const string CookieEntranceNum = "SharePintEntranceNum";
        public const string CookiePrintMac = "SharePintPrintMac";

        #endregion

        #region 登录

        /// <summary>
        /// 后台页面登录与页面权限校验；未通过时转到登录页并结束响应。返回登录名。
        /// </summary>
        public static string AdminViewLogin(HttpRequestBase request)
        {
            // A null from either ValidataAdmin or ValidataRoot counts as a failed check.
            admininfo admin = ToolCommand.CreateInstance().ValidataAdmin(request);
            if (admin == null || ToolCommand.CreateInstance().ValidataRoot(request, admin) == null)
            {
                // Passing true ends the response, so on this path the calling action does not go
                // on to render.
                HttpContext.Current.Response.Redirect("/Manager/Admin/Login", true);
                return "";
            }
            return admin.a_loginname;
        }

        /// <summary>
        /// 后台操作登录与执行权限校验
        /// </summary>
        public static bool AdminActionLogin(HttpRequestBase request)
        {
            admininfo admin = ToolCommand.CreateInstance().ValidataAdmin(request);
            // Unlike AdminViewLogin, this only reports the result and checks the action permission
            // with ValidataRootCommand, so the caller decides how to answer a failure.
            return admin != null && ToolCommand.CreateInstance().ValidataRootCommand(request, admin) != null;
        }

        /// <summary>
        /// 出版社登录用户（Cookie PressId/PressUserName），未登录为 null
        /// </summary>
        public static press_user GetLoginPress(HttpRequestBase request)
        {
            int id;
            string name;
            // Both cookies must be present, non-empty and yield an integer id before the database
            // is queried.
            if (!ReadLoginCookies(request, "PressId", "PressUserName", out id, out name)) return null;
            using (var db = new SPContext())
            {
                // The id and the user name must both match, so a valid id paired with another
                // account's name is rejected.
                return db.press_user.FirstOrDefault(m => m.Id == id && m.UserName == name);
            }
        }

        public static void PressViewLogin(HttpRequestBase request)
        {
            // Redirects and ends the response only when no press user matches; otherwise the
            // method returns and the page goes on.
            if (GetLoginPress(request) == null)
            {
                HttpContext.Current.Response.Redirect("/Press/Admin/Login", true);
            }
        }

        public static bool PressActionLogin(HttpRequestBase request)
        {
            return GetLoginPress(request) != null;
        }

        /// <summary>
        /// 打印店登录用户（Cookie PrintShopId/PrintShopUserName），未登录为 null
        /// </summary>
        public static x_printshop GetLoginPrintShop(HttpRequestBase request)
        {
            int id;
            string name;
            // Uses the same cookie scheme as GetLoginPress, under the print-shop key names.
            if (!ReadLoginCookies(request, "PrintShopId", "PrintShopUserName", out id, out name)) return null;
            using (var db = new SPContext())
            {
                return db.x_printshop.FirstOrDefault(m => m.Id == id && m.UserName == name);
            }
        }

        public static void PrintShopViewLogin(HttpRequestBase request)
        {
            if (GetLoginPrintShop(request) == null)
            {
                HttpContext.Current.Response.Redirect("/PrintShop/Admin/Login", true);
            }
        }

        public static bool PrintShopActionLogin(HttpRequestBase request)
        {
            return GetLoginPrintShop(request) != null;
        }

        /// <summary>
        /// 读取登录 Cookie：名称为 MD5(键)，值为 DES 加密
        /// </summary>
        private static bool ReadLoginCookies(HttpRequestBase request, string idKey, string nameKey, out int id, out string name)
        {
            id = 0;
            name = null;
            // Cookie names are the MD5 of the plain key, so the lookup uses the hash of "PressId"
            // rather than "PressId" itself.
            var idCookie = request.Cookies[Encrypt.CreateInstance().MD5(idKey)];
            var nameCookie = request.Cookies[Encrypt.CreateInstance().MD5(nameKey)];
            // A missing or empty cookie returns false, with id left at 0 and name at null.
            if (idCookie == null || nameCookie == null || idCookie.Value == "" || nameCookie.Value == "") return false;
            name = Encrypt.CreateInstance().DecryptDES(nameCookie.Value);
            // name is already set when the id fails to parse, but the false result tells callers
            // to ignore it.
            return int.TryParse(Encrypt.CreateInstance().DecryptDES(idCookie.Value), out id);
        }

        /// <summary>
        /// 微信用户已登录（会话中有 OpenId 且用户存在）
        /// </summary>
        public static bool UserIsLogin()
        {
            // Both checks are needed: an OpenId left in the session for a user row that no longer
            // exists counts as not logged in.
            var openId = SessionHelper.GetSession(SessionOpenId);
            return openId != null && GetLoginUser(openId.ToString()) != null;
        }

        /// <summary>
        /// 未登录时记下回跳地址，转到微信授权并结束响应
        /// </summary>
        public static void UserLoginState(string returnUrl)
        {
            if (!UserIsLogin())
            {
                // The return URL is stored before the redirect so that GetFromUrl can send the
                // user back after the login flow.
                SessionHelper.SetSession(SessionFromUrl, returnUrl);
                HttpContext.Current.Response.Redirect("/User/Login", true);
            }
        }

        /// <summary>
        /// 授权后回跳地址
        /// </summary>
        public static string GetFromUrl()
        {
            string url = SessionHelper.Get(SessionFromUrl);
            // A null or empty value falls back to the site root "/".
            return string.IsNullOrEmpty(url) ? "/" : url;
        }

        /// <summary>
        /// 按 OpenId 取用户（不被调用方的上下文跟踪）
        /// </summary>
        public static web_user GetLoginUser(this string openId)
        {
            using (var db = new SPContext())
            {
                // FirstOrDefault gives null for an unknown openId, which UserIsLogin treats as not
                // logged in.
                return db.web_user.FirstOrDefault(m => m.OpenId == openId);
            }
        }

        #endregion

        #region 配置

        /// <summary>
        /// cpconfiginfo.no 对应的值，不存在为 null
        /// </summary>
        public static string GetSettingByNo(int no)
        {
            using (var db = new SPContext())
            {
                // The null-conditional turns a missing row into null instead of throwing.
                return db.cpconfiginfoes.FirstOrDefault(m => m.no == no)?.c_ht;
            }
        }

        /// <summary>
        /// cpconfiginfo.c_id 对应的值，不存在为 null
        /// </summary>
        public static string GetSetting(int cId)
        {
            using (var db = new SPContext())
            {
                // Works like GetSettingByNo but is keyed by c_id; SendWordMail reads its mail
                // settings through this method.
                return db.cpconfiginfoes.FirstOrDefault(m => m.c_id == cId)?.c_ht;
            }
        }

        /// <summary>
        /// 出版社提现用的支付设置（appSettings，缺少时为空串）
        /// </summary>
        public static string GetPressSettingValueByKey(string key)
        {
            // Compare ConfigHelper.GetConfigString, which returns null for the same missing key.
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        #endregion

        #region 查询

        public static web_user GetUser(int userId)
        {
            using (var db = new SPContext())
            {
                return db.web_user.FirstOrDefault(m => m.Id == userId);
            }
        }

        public static press_user GetPressUser(int pressId)
        {
            using (var db = new SPContext())
            {
                return db.press_user.FirstOrDefault(m => m.Id == pressId);
            }
        }

        public static web_word GetWord(int wordId)
        {
            using (var db = new SPContext())
            {
                return db.web_word.FirstOrDefault(m => m.Id == wordId);
            }
        }

        public static string GetWordName(int wordId)
        {
            return GetWord(wordId)?.Name ?? "";
        }

        /// <summary>
        /// 昵称含关键字，或手机号、OpenId 等于关键字的用户
        /// </summary>
        public static List<int> GetUserIds(string keyword)
        {
            using (var db = new SPContext())
            {
                // NickName matches by substring, while Phone, Userdianhua and OpenId must equal
                // the keyword exactly; the result may hold several ids or none.
                return db.web_user.Where(m => m.NickName.Contains(keyword) || m.Phone == keyword || m.Userdianhua == keyword || m.OpenId == keyword)
                    .Select(m => m.Id).ToList();
            }
        }

        public static List<int> GetUserIdsByOpenId(string openId)
        {
            using (var db = new SPContext())
            {
                return db.web_user.Where(m => m.OpenId == openId).Select(m => m.Id).ToList();
            }
        }

        public static string GetSchoolName(int id)
        {
            using (var db = new SPContext())
            {
                // A missing row gives "" rather than null, as in the other name lookups here, so
                // views can print the result directly.
                return db.stu_school.FirstOrDefault(m => m.Id == id)?.Name ?? "";
            }
        }

        public static string GetCollegeName(int id)
        {
            using (var db = new SPContext())
            {
                return db.stu_college.FirstOrDefault(m => m.Id == id)?.Name ?? "";
            }
        }

        public static string GetProfessionName(int id)
        {
            using (var db = new SPContext())
            {
                return db.stu_profession.FirstOrDefault(m => m.Id == id)?.Name ?? "";
            }
        }

        public static List<stu_college> GetSchoolColleges(int schoolId)
        {
            using (var db = new SPContext())
            {
                // Lists are sorted by Sort ascending, and an unknown parent id gives an empty
                // list.
                return db.stu_college.Where(m => m.SchoolId == schoolId).OrderBy(m => m.Sort).ToList();
            }
        }

        public static List<stu_profession> GetSchoolCollegeProfessions(int collegeId)
        {
            using (var db = new SPContext())
            {
                return db.stu_profession.Where(m => m.CollegeId == collegeId).OrderBy(m => m.Sort).ToList();
            }
        }

        public static List<stu_subject> GetSchoolCollegeProfessionSubjects(int professionId)
        {
            using (var db = new SPContext())
            {
                return db.stu_subject.Where(m => m.ProfessionId == professionId).OrderBy(m => m.Sort).ToList();
            }
        }

        public static string GetClasstypeName(int? classId)
        {
            using (var db = new SPContext())
            {
                return db.web_classtype.FirstOrDefault(m => m.Id == classId)?.Name ?? "";
            }
        }

        public static string GetCouponTypeName(int gid)
        {
            using (var db = new SPContext())
            {
                return db.web_coupontype.FirstOrDefault(m => m.Id == gid)?.name ?? "";
            }
        }

        public static string GetPrintShopName(int printShopId)
        {
            using (var db = new SPContext())
            {
                return db.x_printshop.FirstOrDefault(m => m.Id == printShopId)?.Name ?? "";
            }
        }

        public static string GetServerInfoName(int serverId)
        {
            using (var db = new SPContext())
            {
                return db.s_project.FirstOrDefault(m => m.id == serverId)?.name ?? "";
            }
        }

        public static x_syvenia_printers GetOyePrinterInfo(string mac)
        {
            using (var db = new SPContext())
            {
                return db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
            }
        }

        /// <summary>
        /// 打印机单张收费（元）
        /// </summary>
        public static decimal GetOyePrinterPrice(string mac)
        {
            var printer = GetOyePrinterInfo(mac);
            // Price is divided by 100 to get yuan, so 150 becomes 1.50; an unknown mac gives 0.
            return printer == null ? 0 : printer.Price / 100m;
        }

        /// <summary>
        /// 极速打印订单（y_order.PrintNo）所在的打印机
        /// </summary>
        public static x_syvenia_printers GetSyveniaPrintersByJsOrder(int yOrderId)
        {
            using (var db = new SPContext())
            {
                var order = db.y_order.FirstOrDefault(m => m.Id == yOrderId);
                // Both lookups share one context; a missing order, or a PrintNo that matches no
                // printer, returns null.
                return order == null ? null : db.x_syvenia_printers.FirstOrDefault(m => m.Mac == order.PrintNo);
            }
        }

        public static List<web__userprintorderdetial> GetPrintOrderDetial(int printOrderId)
        {
            using (var db = new SPContext())
            {
                return db.web__userprintorderdetial.Where(m => m.OrderId == printOrderId).ToList();
            }
        }

        /// <summary>
        /// 打印订单的文件名与页数
        /// </summary>
        public class PrintInfo
        {
            public string Name { get; set; }
            public int Pages { get; set; }
        }

        public static PrintInfo PrintOrderPrintInfo(int printOrderId)
        {
            var details = GetPrintOrderDetial(printOrderId);
            // Rows tied to a document show its name and other rows the file name from FilesUrl,
            // joined with 、. Pages are pages times copies, summed, with a null PrintPage counting
            // 0: 10×2 plus 3×1 gives 23.
            return new PrintInfo
            {
                Name = string.Join("、", details.Select(d => d.WordId > 0 ? GetWordName(d.WordId) : Path.GetFileName(d.FilesUrl))),
                Pages = details.Sum(d => (d.PrintPage ?? 0) * d.PrintSum)
            };
        }

        #endregion

        #region 名称与格式

        public static string GetPrintSettingName(int printSetting)
        {
            // Only 1 has a label; any other value shows as empty.
            return printSetting == (int)PrintSetting.打印自己定义 ? "打印" : "";
        }

        public static string GetPrintToName(int porP)
        {
            // Only 1 means platform documents; 0 and every other value read as the user's own
            // file.
            return porP == (int)PorP.打印 ? "平台" : "自己";
        }

        public static string GeOrderPayState(int payState)
        {
            // Any value other than 1 reads as unpaid.
            return payState == 1 ? "已支付" : "未支付";
        }

        /// <summary>
        /// wky_order.PrintState：0 未打印，1/2/3/5 打印中，6 成功，7-9 中断，10 补纸后重打
        /// </summary>
        public static string GetPrintOrderState(int printState)
        {
            switch (printState)
            {
                case 0: return "未打印";
                case 6: return "打印成功";
                case 7:
                case 8:
                case 9: return "打印中断";
                case 10: return "已补纸，重新打印";
                // Every value not listed above shows as printing in progress, including 1, 2, 3
                // and 5 but also any unexpected code.
                default: return "打印中";
            }
        }

        public static string WithdrawType(int flag)
        {
            // 0 is under review, 1 succeeded, and every other value is reported as a failure.
            return flag == 0 ? "提现审核中" : flag == 1 ? "提现成功" : "提现失败";
        }

        public static string GetAllTag(string tags)
        {
            if (string.IsNullOrEmpty(tags)) return "";
            // Splits on ASCII comma, full-width comma and space, drops empty pieces and
            // HTML-encodes each tag into its own label, so "a，b  c" gives three labels.
            return string.Concat(tags.Split(new[] { ',', '，', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => string.Format("<label class=\"ui-label-s\">{0}</label>", HttpUtility.HtmlEncode(t))));
        }

        /// <summary>
        /// 分享图剩余有效天数（SharedTime 为到期时间）
        /// </summary>
        public static int GetSharedImageVailTime(DateTime? sharedTime)
        {
            // Partial days round up and the result never drops below 0: 1.2 days left gives 2, and
            // an expired or missing time gives 0.
            return sharedTime.HasValue ? Math.Max(0, (int)Math.Ceiling((sharedTime.Value - DateTime.Now).TotalDays)) : 0;
        }

        #endregion

        #region 文档与课程

        /// <summary>
        /// 用户已购买该文档
        /// </summary>
        public static bool GetWordUserBuyState(int userId, int wordId)
        {
            using (var db = new SPContext())
            {
                // Only purchase rows with Flag 1 count as bought.
                return db.web_userwordbuy.Any(m => m.UerId == userId && m.WordId == wordId && m.Flag == 1);
            }
        }

        /// <summary>
        /// 文档开启首份免费打印，且该用户还没有免费打印过
        /// </summary>
        public static bool IsFreePrint(int isFreePrint, int wordId, int userId)
        {
            // Returns early, without a query, when the document does not offer free printing.
            if (isFreePrint != 1) return false;
            using (var db = new SPContext())
            {
                // Any existing free-print row for this user and document, whatever its Num, means
                // the free copy has been used.
                return !db.web_word_freeprint.Any(m => m.WordId == wordId && m.UserId == userId);
            }
        }

        /// <summary>
        /// 订单完成后记下每个免费文档的首份免费打印
        /// </summary>
        public static void DealFirstWordFreePrint(web_userwxorder order)
        {
            using (var db = new SPContext())
            {
                // The print order is found through order.PrintOrderId; when there is none, nothing
                // is recorded.
                var printOrder = db.web_userprintorder.FirstOrDefault(m => m.Id == order.PrintOrderId);
                if (printOrder == null) return;
                foreach (var detail in db.web__userprintorderdetial.Where(m => m.OrderId == printOrder.Id && m.WordId > 0).ToList())
                {
                    var word = db.web_word.FirstOrDefault(m => m.Id == detail.WordId);
                    // Skips documents that are gone, documents not marked free, and documents that
                    // already have a free-print row for this user in the database.
                    if (word == null || word.isFreePrint != 1 || db.web_word_freeprint.Any(m => m.WordId == word.Id && m.UserId == order.UerId)) continue;
                    int printId, printingId;
                    // A PrinterNo or PrintPlaceId that is not numeric leaves the id at 0 instead
                    // of failing.
                    int.TryParse(printOrder.PrinterNo, out printId);
                    int.TryParse(printOrder.PrintPlaceId, out printingId);
                    db.web_word_freeprint.Add(new web_word_freeprint
                    {
                        UserId = order.UerId,
                        WordId = word.Id,
                        PrintingId = printingId,
                        PrintId = printId,
                        Num = 1,
                        PageType = printOrder.pageType,
                        PrintColor = printOrder.colour,
                        Duplex = printOrder.duplex,
                        Direction = printOrder.direction,
                        Multi = printOrder.multi,
                        PrintTime = DateTime.Now
                    });
                }
                // All new rows are saved with one SaveChanges; when nothing qualified, nothing is
                // written.
                db.SaveChanges();
            }
        }

        public static int GetWordAlbumSum(int albumId)
        {
            using (var db = new SPContext())
            {
                return db.web_word.Count(m => m.AlbumId == albumId);
            }
        }

        public static int GetWordCollectSum(int wordId)
        {
            using (var db = new SPContext())
            {
                return db.web_usercollection.Count(m => m.WordId == wordId);
            }
        }

        /// <summary>
        /// 以邮件附件发送文档（SMTP 设置：cpconfiginfo c_id 10006-10011）。发送失败只记日志，不影响调用方。
        /// </summary>
        public static void SendWordMail(string to, string wordName, string filePath)
        {
            try
            {
                // Each setting is read on its own, through its own context, and a missing value
                // comes back null.
                string server = GetSetting(10006), port = GetSetting(10007), account = GetSetting(10008),
                    pwd = GetSetting(10009), sender = GetSetting(10010), body = GetSetting(10011);
                // A null sender name falls back to the account as display name, an unparsable port
                // falls back to 25, and the send times out after 20 seconds.
                using (var mail = new MailMessage(new MailAddress(account, sender ?? account), new MailAddress(to)))
                using (var client = new SmtpClient(server, int.TryParse(port, out int p) ? p : 25) { Timeout = 20000 })
                {
                    mail.Subject = wordName;
                    mail.Body = body ?? "";
                    mail.SubjectEncoding = mail.BodyEncoding = Encoding.UTF8;
                    // The attachment takes the document name plus the stored file's extension, so
                    // the name "Notes" with the file a1.pdf becomes Notes.pdf.
                    mail.Attachments.Add(new Attachment(filePath) { Name = wordName + Path.GetExtension(filePath) });
                    client.Credentials = new NetworkCredential(account, pwd);
                    client.Send(mail);
                }
            }
            catch (Exception ex)
            {
                // The log line carries the recipient and the full exception text, and the method
                // then returns normally.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("【文档邮件】{0}：{1}", to, ex));
            }
        }

        /// <summary>
        /// 用户拥有整门课程（购买或激活码）
        /// </summary>
        public static bool GetCourseIsBook(int? courseId, int userId)
        {
            using (var db = new SPContext())
            {
                // Counts order types 3 and 5 with OrderFlag 1. A null or 0 ChapterId marks an
                // order for the whole course, so orders for a single chapter do not grant the
                // course.
                return db.web_userwxorder.Any(m => m.UerId == userId && (m.OrderType == 3 || m.OrderType == 5) && m.OrderFlag == 1 && m.CourseId == courseId && (m.ChapterId == null || m.ChapterId == 0));
            }
        }

        /// <summary>
        /// 用户拥有该章节或其课程
        /// </summary>
        public static bool GetCourseChapterIsBook(int userId, int courseId, int chapterId)
        {
            if (GetCourseIsBook(courseId, userId)) return true;
            using (var db = new SPContext())
            {
                // A chapter order is matched on chapterId alone; courseId is used only for the
                // whole-course check above.
                return db.web_userwxorder.Any(m => m.UerId == userId && (m.OrderType == 3 || m.OrderType == 5) && m.OrderFlag == 1 && m.ChapterId == chapterId);
            }
        }

        /// <summary>
        /// 章节标记：免费 / 已购买 / 价格
        /// </summary>
        public static string GetCourseChapterHtml(int userId, int courseId, int chapterId, int isFree, decimal price)
        {
            // Free comes first: isFree 1, or a price of 0 or less, shows 免费 without any purchase
            // lookup.
            if (isFree == 1 || price <= 0) return "<span class=\"free\">免费</span>";
            // A userId of 0 or below, such as a visitor's, skips the database and sees the price.
            if (userId > 0 && GetCourseChapterIsBook(userId, courseId, chapterId)) return "<span class=\"book\">已购买</span>";
            // The price is shown with two decimals, so 9.9 becomes ￥9.90.
            return string.Format("<span class=\"price\">￥{0:0.00}</span>", price);
        }

        public static int GetCourseCharterNumCn(int courseId)
        {
            using (var db = new SPContext())
            {
                return db.web_chapter.Count(m => m.CourseId == courseId);
            }
        }

        public static string GetCourseTeacherName(int courseId)
        {
            using (var db = new SPContext())
            {
                return db.web_course.FirstOrDefault(m => m.Id == courseId)?.TeacherName ?? "";
            }
        }

        #endregion

        #region 打印与订单

        /// <summary>
        /// multipart/form-data POST，返回响应内容
        /// </summary>
        public static string PostForm(string url, List<FormItemModel> formItems, CookieContainer cookieContainer = null, string refererUrl = null, Encoding encoding = null, int timeout = 20000)
        {
            encoding = encoding ?? Encoding.UTF8;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = timeout;
            request.KeepAlive = true;
            // A fresh container is used when none is passed, so cookies set by the response do not
            // reach the caller.
            request.CookieContainer = cookieContainer ?? new CookieContainer();
            if (!string.IsNullOrEmpty(refererUrl)) request.Referer = refererUrl;
            // The boundary is the current tick count in hex, so it changes from call to call.
            string boundary = "----" + DateTime.Now.Ticks.ToString("x");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            // The whole body is built in memory first so that ContentLength can be set before the
            // request stream opens.
            using (var body = new MemoryStream())
            {
                foreach (var item in formItems)
                {
                    // A file part gets a filename and the octet-stream type, and its bytes follow
                    // the blank line; a plain field puts Value right after the blank line.
                    string head = item.IsFile
                        ? string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, item.Key, item.FileName)
                        : string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}", boundary, item.Key, item.Value);
                    var bytes = encoding.GetBytes(head);
                    body.Write(bytes, 0, bytes.Length);
                    // Copies from the stream's current position; the stream is not closed here, so
                    // the caller keeps ownership of it.
                    if (item.IsFile) item.FileContent.CopyTo(body);
                    // Every part ends with CRLF before the next boundary line.
                    body.Write(encoding.GetBytes("\r\n"), 0, 2);
                }
                // The closing boundary carries a trailing -- and marks the end of the body.
                var end = encoding.GetBytes("--" + boundary + "--\r\n");
                body.Write(end, 0, end.Length);
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream()) body.WriteTo(stream);
            }
            // The response is decoded with the same encoding used for the body; GetResponse throws
            // WebException for error statuses, and nothing here catches it.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 打印订单的所有文件都已提交打印（PrintState 6）
        /// </summary>
        public static bool PrintOrderState(int printOrderId)
        {
            using (var db = new SPContext())
            {
                var details = db.web__userprintorderdetial.Where(m => m.OrderId == printOrderId);
                // An order with no detail rows reports false; otherwise every detail must be at
                // state 6.
                return details.Any() && details.All(m => m.PrintState == 6);
            }
        }

        /// <summary>
        /// 用户券可在该打印店使用：券组或该券限定了店铺时须包含此店
        /// </summary>
        public static bool IsUseUserCoupon(web_usercoupon coupon, int printShopId)
        {
            using (var db = new SPContext())
            {
                var groupShops = db.web_coupongroupshop.Where(m => m.GroupId == coupon.GroupId).Select(m => m.ShopId).ToList();
                var couponShops = db.web_usercouponshop.Where(m => m.UserCouponId == coupon.Id).Select(m => m.ShopId).ToList();
                // An empty shop list means no limit at that level, and both levels must admit the
                // shop. A group limited to shops 3 and 5, with no list on the coupon, admits shop
                // 5 but not shop 4.
                return (groupShops.Count == 0 || groupShops.Contains(printShopId)) && (couponShops.Count == 0 || couponShops.Contains(printShopId));
            }
        }

        /// <summary>
        /// 印文打印订单写入打印统计（类型 1，每个文件一条）
        /// </summary>
        public static void WenYinPrintOrderAdd(web_userprintorder order)
        {
            using (var db = new SPContext())
            {
                // Statistics for an order are written once; a second call finds the existing Type
                // 1 rows for the order id and returns.
                if (db.z_printorderstatistics.Any(m => m.Type == 1 && m.OrderId == order.Id)) return;
                var user = db.web_user.FirstOrDefault(m => m.Id == order.UerId);
                var printer = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == order.PrinterNo);
                foreach (var d in db.web__userprintorderdetial.Where(m => m.OrderId == order.Id).ToList())
                {
                    // Price and Money both take the detail's PrintPrice; pages are PrintPage times
                    // PrintSum, with a null PrintPage counting 0.
                    db.z_printorderstatistics.Add(Statistics(db, 1, order.Id, user, printer, order.PrinterNo, order.PrinterName,
                        d.WordId > 0 ? GetWordName(d.WordId) : Path.GetFileName(d.FilesUrl), (d.PrintPage ?? 0) * d.PrintSum, d.PrintPrice, d.PrintPrice));
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// 考研资料打印订单写入打印统计（类型 2）
        /// </summary>
        public static void ServerPrintOrderAdd(s_printorder order)
        {
            using (var db = new SPContext())
            {
                // Type 2 rows are keyed by the s_printorder id, so they do not collide with type 1
                // or type 3 rows that have equal ids.
                if (db.z_printorderstatistics.Any(m => m.Type == 2 && m.OrderId == order.id)) return;
                var user = db.web_user.FirstOrDefault(m => m.Id == order.userId);
                var printer = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == order.mac);
                var project = db.s_project.FirstOrDefault(m => m.id == order.serverId);
                // Pages are allPages times copies, and price and money are divided by 100, so
                // money 250 records 2.50; a missing project leaves the file name empty.
                db.z_printorderstatistics.Add(Statistics(db, 2, order.id, user, printer, order.mac, printer?.Name, project?.name,
                    order.allPages * order.copies, order.price / 100m, order.money / 100m));
                db.SaveChanges();
            }
        }

        /// <summary>
        /// 极速打印订单写入打印统计（类型 3）；重复调用不重复记录
        /// </summary>
        public static void KuaiYinPrintOrderAdd(this y_order order)
        {
            using (var db = new SPContext())
            {
                if (db.z_printorderstatistics.Any(m => m.Type == 3 && m.OrderId == order.Id)) return;
                var user = db.web_user.FirstOrDefault(m => m.Id == order.UserId);
                var printer = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == order.PrintNo);
                var files = db.y_orderinfo.Where(m => m.OrderId == order.Id).Select(m => m.FileName).ToList();
                int pages = order.BlackPrintPages + order.ColorPrintPages;
                // Unit price is total money over pages: Money 300 with 4 black and 2 color pages
                // records 3.00 and 0.50 per page, and 0 pages gives unit price 0 instead of
                // dividing by zero.
                db.z_printorderstatistics.Add(Statistics(db, 3, order.Id, user, printer, order.PrintNo, printer?.Name, string.Join("、", files),
                    pages, pages > 0 ? order.Money / 100m / pages : 0, order.Money / 100m));
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Builds the row without saving it; the caller adds it to its own context and saves. A
        /// missing user or printer value becomes 0 or "", and TrueMoney starts equal to Money.
        /// </summary>
        private static z_printorderstatistics Statistics(SPContext db, int type, int orderId, web_user user, x_syvenia_printers printer,
            string mac, string printerName, string fileName, int pages, decimal price, decimal money)
        {
            // The shop comes from the printer's PrintShopId, so an unknown printer records shop 0
            // with an empty name.
            var shop = printer == null ? null : db.x_printshop.FirstOrDefault(m => m.Id == printer.PrintShopId);
            return new z_printorderstatistics
            {
                Type = type,
                AddTime = DateTime.Now,
                ShopId = shop?.Id ?? 0,
                ShopName = shop?.Name ?? "",
                PrinterId = printer?.Id ?? 0,
                PrinterName = printerName ?? "",
                PrinterMac = mac ?? "",
                FileName = fileName ?? "",
                FilePages = pages,
                Price = price,
                Money = money,
                TrueMoney = money,
                UserId = user?.Id ?? 0,
                UserName = user?.NickName ?? "",
                OpenId = user?.OpenId ?? "",
                OrderId = orderId
            };
        }

        /// <summary>
        /// 打印店入账（x_printorder，Pmid 0 待结算）。FromId：1 印文，2 快印，3 其他（极速、考研资料）
        /// </summary>
        private static void PrintShopInput(int fromId, string mac, string orderNo, int pages, decimal totalPrice)
        {
            using (var db = new SPContext())
            {
                var printer = db.x_syvenia_printers.FirstOrDefault(m => m.Mac == mac);
                // Skips an unknown printer, a printer with no shop, and an order number already
                // entered for the same source, so repeat calls add nothing.
                if (printer == null || printer.PrintShopId <= 0 || db.x_printorder.Any(m => m.OrderNo == orderNo && m.FromId == fromId)) return;
                // UnitPrice rounds to two places with the default banker's rounding: 1.00 over 3
                // pages gives 0.33, and 1.00 over 8 pages, 0.125, gives 0.12.
                db.x_printorder.Add(new x_printorder
                {
                    PrintShopId = printer.PrintShopId,
                    FromId = fromId,
                    PrinterId = printer.Id,
                    PrinterNo = printer.Mac,
                    PrinterName = printer.Name,
                    Pages = pages,
                    UnitPrice = pages > 0 ? Math.Round(totalPrice / pages, 2) : 0,
                    TotalPrice = totalPrice,
                    AddTime = DateTime.Now,
                    OrderNo = orderNo,
                    Pmid = 0
                });
                db.SaveChanges();
            }
        }

        public static void PrintShopInputByDoPrint(y_order order)
        {
            // Pages are black plus color, and Money is divided by 100. FromId 3 is also used by
            // PrintShopInputByServerPrint, so the duplicate check between these two sources rests
            // on the order number alone.
            PrintShopInput(3, order.PrintNo, order.OrderNo, order.BlackPrintPages + order.ColorPrintPages, order.Money / 100m);
        }

        public static void PrintShopInputByServerPrint(s_printorder order)
        {
            PrintShopInput(3, order.mac, order.orderNo, order.allPages * order.copies, order.money / 100m);
        }

        public static void PrintShopInputByWenYin(web_userprintorder order, string orderNo)
        {
            // The order number comes from the caller, not from the print order. Pages are summed
            // over the details as in PrintOrderPrintInfo, and PrintPrice is used as the total
            // without division.
            int pages = GetPrintOrderDetial(order.Id).Sum(d => (d.PrintPage ?? 0) * d.PrintSum);
            PrintShopInput(1, order.PrinterNo, orderNo, pages, order.PrintPrice);
        }

        public static void PrintShopInputByKuaiYin(wky_order order)
        {
            // PrinterPapers and PrintMoney are passed on as they are, with no division by 100.
            PrintShopInput(2, order.PrinterNo, order.OrderNo, order.PrinterPapers, order.PrintMoney);
        }

        /// <summary>
        /// 一通道（打印平台）考研资料打印的店铺收入：记入订单日志
        /// </summary>
        public static void PrintShopGetMoney(string orderNo, int printerId, int printingId, string printerName, string openId, string nickName,
            string phone, string itemName, int count, string payTime, string printTime, int totalFen)
        {
            // Nothing is written to the database; the income appears only in the order log, with
            // the amount kept in fen as passed.
            FileCommand.CreateInstance().WriteLog(ErrorType.订单, string.Format("【店铺收入】订单号：{0}，打印机：{1}（{2}，店铺{3}），用户：{4} {5} {6}，项目：{7}×{8}，支付：{9}，打印：{10}，金额（分）：{11}",
                orderNo, printerId, printerName, printingId, openId, nickName, phone, itemName, count, payTime, printTime, totalFen));
        }

        /// <summary>
        /// 新增打印店结算记录，返回其Id
        /// </summary>
        public static int AddPrintShopMoney(x_printmoney pm)
        {
            using (var db = new SPContext())
            {
                db.x_printmoney.Add(pm);
                db.SaveChanges();
                // The Id is read after SaveChanges, once Entity Framework has filled in the
                // store-generated key.
                return pm.Id;
            }
        }

        /// <summary>
        /// 把入账记录归入结算记录
        /// </summary>
        public static void SetPrintShopMoney(List<int> printOrderIds, int moneyId)
        {
            using (var db = new SPContext())
            {
                // Ids that match no row are ignored, and an empty list changes nothing.
                foreach (var order in db.x_printorder.Where(m => printOrderIds.Contains(m.Id)).ToList())
                {
                    order.Pmid = moneyId;
                }
                db.SaveChanges();
            }
        }

        #endregion
    }
}
