/*
 * Serves lookup data for school, college and profession pickers, plus two admin statistics pages
 * built as HTML fragments. GetSchoolList returns a JSON file from disk. The other lookups query
 * the database through their own SPContext, opened in a using block, so no database state is
 * shared between actions. List lookups sort by Sort, then Id, and append a "其他" entry with id 0;
 * single-item lookups return id and name or a state false message. The statistics actions collect
 * counts and money sums from user, order and content tables, deduplicate paying users in memory,
 * and join the figures into paragraph markup; GetSystemInfoEndTime repeats them for records before
 * the day after a given date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using SharePint.Context;
using SharePint.Code;
using Senparc.CO2NET.Extensions;

namespace SharePint.Controllers
{
    /// <summary>
    /// 基础请求
    /// </summary>
    public class ApiController : Controller
    {
        /// <summary>
        /// 获取学校列表
        /// </summary>
        /// <returns></returns>
        public string GetSchoolList()
        {
            // Server.MapPath turns the app-relative path into a physical path, and the file text
            // is returned unchanged as the response body, so the JSON shape is whatever the file
            // holds.
            var schooljson = FilesHelper.Read(Server.MapPath("~/Json/school.json"), null);
            // IsNullOrEmpty is the CO2NET string extension; a null or empty read falls back to a
            // hand-written JSON string with the same state and msg keys the JsonResult actions
            // use.
            if (schooljson.IsNullOrEmpty())
            {
                return "{\"state\":false,\"msg\":\"暂无学校信息\"}";
            }
            return schooljson;
        }

        /// <summary>
        /// 1、获取学校
        /// </summary>
        /// <returns></returns>
        public JsonResult GetSchools()
        {
            using (SPContext dc = new SPContext())
            {
                // Only rows with IsShow == 1 are listed. Ordering by Sort, then Id, keeps the
                // order stable when several schools share a Sort value, and the projection to id
                // and name runs in the database before ToList.
                var list = dc.stu_school.Where(m => m.IsShow == 1).OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new { id = m.Id, name = m.Name }).ToList();
                // The appended entry must match the projection's property names, order and types,
                // so C# treats it as the same anonymous type and lets it join the list; it always
                // lands last, after the sorted rows.
                list.Add(new { id = 0, name = "其他" });
                if (list.Any())
                {
                    // AllowGet is needed because MVC's Json refuses to answer GET requests by
                    // default.
                    return Json(new { state = true, msg = "SUCCESS", data = list }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { state = false, msg = "暂无学校信息" }, JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// 1.1、获取学校
        /// </summary>
        /// <returns></returns>
        public JsonResult GetSchool(int id)
        {
            using (SPContext dc = new SPContext())
            {
                // FirstOrDefault yields null when no school has this id, which selects the state
                // false branch; IsShow is not checked here, so a hidden school can still be looked
                // up by id.
                var model = dc.stu_school.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    var info = new { id = model.Id, name = model.Name };
                    // Without JsonRequestBehavior.AllowGet, MVC rejects this result on a GET
                    // request, so the action only answers other verbs such as POST; GetCollege and
                    // GetProfession behave the same way.
                    return Json(new { state = true, msg = "SUCCESS", data = info });
                }
                else
                {
                    return Json(new { state = false, msg = "暂无学校信息" });
                }
            }
        }

        /// <summary>
        /// 2、获取学院
        /// </summary>
        /// <returns></returns>
        public JsonResult GetColleges(int id)
        {
            using (SPContext dc = new SPContext())
            {
                // The schoolId in each item echoes the id argument rather than a column; an id
                // with no colleges yields only the appended entry.
                var list = dc.stu_college.Where(m => m.SchoolId == id).OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new { id = m.Id, schoolId = id, name = m.Name }).ToList();
                // The fallback entry carries schoolId 0 rather than the requested id, and its
                // three properties mirror the projection above so both share one anonymous type.
                list.Add(new { id = 0, schoolId = 0, name = "其他" });
                if (list.Any())
                {
                    return Json(new { state = true, msg = "SUCCESS", data = list }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { state = false, msg = "暂无学院信息" }, JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// 2.1、获取学院
        /// </summary>
        /// <returns></returns>
        public JsonResult GetCollege(int id)
        {
            using (SPContext dc = new SPContext())
            {
                // Looks up by college id alone, with no check against a school.
                var model = dc.stu_college.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    var info = new { id = model.Id, name = model.Name };
                    return Json(new { state = true, msg = "SUCCESS", data = info });
                }
                else
                {
                    return Json(new { state = false, msg = "暂无学院信息" });
                }
            }
        }

        /// <summary>
        /// 3、获取专业
        /// </summary>
        /// <returns></returns>
        public JsonResult GetProfessions(int id)
        {
            using (SPContext dc = new SPContext())
            {
                // Here schoolId comes from each profession row, while collegeId echoes the
                // argument, so the two are filled from different sources.
                var list = dc.stu_profession.Where(m => m.CollegeId == id).OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new { id = m.Id, schoolId = m.SchoolId, collegeId = id, name = m.Name }).ToList();
                // Four properties in the same order and types as the projection; adding or
                // renaming a field in one place without the other breaks compilation.
                list.Add(new { id = 0, schoolId = 0, collegeId = 0, name = "其他" });
                if (list.Any())
                {
                    return Json(new { state = true, msg = "SUCCESS", data = list }, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    return Json(new { state = false, msg = "暂无专业信息" }, JsonRequestBehavior.AllowGet);
                }
            }
        }

        /// <summary>
        /// 3、获取专业
        /// </summary>
        /// <returns></returns>
        public JsonResult GetProfession(int id)
        {
            using (SPContext dc = new SPContext())
            {
                // Returns only id and name; the school and college ids stored on the profession
                // are not included.
                var model = dc.stu_profession.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    var info = new { id = model.Id, name = model.Name };
                    return Json(new { state = true, msg = "SUCCESS", data = info });
                }
                else
                {
                    return Json(new { state = false, msg = "暂无专业信息" });
                }
            }
        }

        #region 数据统计

        /// <summary>
        /// 数据统计
        /// </summary>
        /// <returns></returns>
        public string GetSystemInfo()
        {
            // Called with the current Request before any context is opened, so whatever it does
            // happens ahead of every statistics query.
            PubVar.AdminViewLogin(Request);
            using (SPContext dc = new SPContext())
            {
                //平台注册用户数据总数
                var usercount = dc.web_user.Count();
                //平台活跃用户总数
                //20200929修改统计方式，手机号不为空，或者学校有值
                var usercount1 = dc.web_user.Where(m => (!string.IsNullOrEmpty(m.Userdianhua) || m.stu_schoolid > 0)).Count();

                // Collects user ids from eight paid sources, keeping duplicates, so a user who
                // paid in several ways appears several times until Distinct below.
                List<int> userids = new List<int>();
                // OrderType 1 with OrderFlag 1 is the subset the trailing comment calls recharge;
                // types 3 and 5, and types 2 and 4, of the same table feed user3 and user6.
                var user1 = dc.web_userwxorder.Where(m => m.OrderType == 1 && m.OrderFlag == 1).Select(m => m.UerId).ToList();//平台充值用户数
                var user2 = dc.web_user_buyvip.Where(m => m.payState == 1).Select(m => m.userId).ToList();//平台付费会员数
                var user3 = dc.web_userwxorder.Where(m => (m.OrderType == 3 || m.OrderType == 5) && m.OrderFlag == 1).Select(m => m.UerId).ToList();//平台购买微课数
                var user4 = dc.web_userwordbuy.Where(m => m.Flag == 1).Select(m => m.UerId).ToList();//平台文印资料购买数
                var user5 = dc.s_order.Where(m => m.payState == 1).Select(m => m.userId).ToList();//平台考研资料购买数
                var user6 = dc.web_userwxorder.Where(m => (m.OrderType == 2 || m.OrderType == 4) && m.OrderFlag == 1).Select(m => m.UerId).ToList();//平台购卷数
                var user7 = dc.y_order.Where(m => m.OrderFlag == 1).Select(m => m.UserId).ToList();//平台自助机印文打印数
                var user8 = dc.s_printorder.Where(m => m.payState == 1).Select(m => m.userId).ToList();//平台自助机考研打印数
                // Each ToList above has already run its query, so these merges happen in memory.
                // For example, user 7 with two recharges and one VIP purchase contributes three
                // entries, and Distinct later counts that user once.
                userids.AddRange(user1);
                userids.AddRange(user2);
                userids.AddRange(user3);
                userids.AddRange(user4);
                userids.AddRange(user5);
                userids.AddRange(user6);
                userids.AddRange(user7);
                userids.AddRange(user8);
                //平台付费用户数
                var usercount2 = userids.Distinct().Count();

                //平台会员费用户数
                var ss = dc.web_user_buyvip.Where(m => m.endTime >= DateTime.Now).Select(t => t.userId).Distinct();//用户不过期
                // ss stays a database query while ss1 is an in-memory sequence; when both appear
                // in Contains below, Entity Framework folds ss into the SQL and sends the ss1 ids
                // as constants.
                var ss1 = userids.Distinct();//付费用户数
                // A user counts only if they hold an unexpired VIP record, are among the paying
                // ids, and have at least one web_userwxorder row of any type or flag; Distinct on
                // UerId counts each such user once.
                var usercount3 = dc.web_userwxorder.Where(m => ss.Contains(m.UerId) && ss1.Contains(m.UerId)).Select(t => t.UerId).Distinct().Count();

                //平台上传UGC内容份数
                var ugc = dc.web_file.Where(m => m.UerId > 0).Count();
                //平台上传PGC内容份数
                var pgc = dc.web_word.Where(m => m.CreatId > 0).Count();
                //平台打印订单总数
                var orderprint = dc.web_userprintorder.Where(m => m.PayFlag == 1).Count();//文印
                // Quick print, exam print and free print are counted from separate tables; the
                // free count takes every row with no payment filter.
                var orderprint1 = dc.y_order.Where(m => m.OrderFlag == 1).Count();//快印
                var orderprint2 = dc.s_printorder.Where(m => m.payState == 1).Count();//考研
                var orderprint3 = dc.web_word_freeprint.Count();//免费
                //平台UGC内容打印总数
                var ugcp = dc.web_userprintorder.Where(m => m.PayFlag == 1 && m.PorP == 0).Count();
                //平台PGC内容打印总数
                var ss2 = dc.web_userprintorder.Where(m => m.PayFlag == 1 && m.PorP == 1).Select(m => m.Id).Distinct();
                // ss2 and ss3 remain queries, so the next line composes them into one database
                // query.
                var ss3 = dc.web_word.Where(m => m.CreatId > 0).Select(m => m.Id).Distinct();
                // Counts distinct paid orders with PorP == 1 that have at least one detail row
                // pointing at a web_word with CreatId > 0; an order with three such detail rows
                // counts once.
                var pgcp = dc.web__userprintorderdetial.Where(m => ss2.Contains(m.OrderId) && ss3.Contains(m.WordId)).Select(m => m.OrderId).Distinct().Count();
                //平台总流水=平台充值金额+用户购买VIP金额+购买微课金额+购买文印资料金额+购买考研资料+文印打印收入总额+快印打印收入总额+考研打印收入总额
                var money1 = dc.web_userwxorder.Where(m => m.OrderType == 1 && m.OrderFlag == 1).Sum(m => (decimal?)m.Balance) ?? 0;//平台充值金额
                // The int VIP money sum is formatted with two decimals, parsed back and divided by
                // 100: a sum of 12345 becomes "12345.00", then 12345.00, then 123.45. The (int?)
                // cast makes an empty set sum to null, which ?? turns into 0.
                var money2 = decimal.Parse((dc.web_user_buyvip.Where(m => m.payState == 1).Sum(m => (int?)m.money) ?? 0).ToString("F2")) / 100;//用户购买VIP金额
                // The (decimal?) cast lets Sum return null on no rows instead of throwing, and ??
                // 0 supplies zero; every money line uses the same guard.
                var money3 = dc.web_userwxorder.Where(m => (m.OrderType == 3 || m.OrderType == 5) && m.OrderFlag == 1).Sum(m => (decimal?)m.Balance) ?? 0;//购买微课金额
                var money4 = dc.web_userwordbuy.Where(m => m.Flag == 1).Sum(m => (decimal?)m.Price) ?? 0;//购买文印资料
                var money5 = dc.s_order.Where(m => m.payState == 1).Sum(m => (decimal?)m.money) ?? 0;//购买考研资料
                var money6 = dc.web_userwxorder.Where(m => (m.OrderType == 2 || m.OrderType == 4) && m.OrderFlag == 1).Sum(m => (decimal?)m.Balance) ?? 0;//文印打印收入总额
                // Same int-to-hundredths conversion as money2, applied to the quick-print Money
                // column and, on the next line, to the exam-print money column.
                var money7 = decimal.Parse((dc.y_order.Where(m => m.OrderFlag == 1).Sum(m => (int?)m.Money) ?? 0).ToString("F2")) / 100;//快印打印收入总额
                var money8 = decimal.Parse((dc.s_printorder.Where(m => m.payState == 1).Sum(m => (int?)m.money) ?? 0).ToString("F2")) / 100;//考研打印收入总额


                //04、平台注册用户数据总数：
                string str = string.Format("<p>04、平台注册用户数据总数：{0}</p>", usercount);

                //05、平台活跃用户总数：
                str += string.Format("<p>05、平台活跃用户总数：{0}<p/>", usercount1);

                //06、平台付费用户总数：
                str += string.Format("<p>06、平台付费用户总数：{0}<p/>", usercount2);

                //07、平台付费会员总数：
                str += string.Format("<p>07、平台付费会员总数：{0}<p/>", usercount3);

                //08、平台上传UGC内容份数：
                str += string.Format("<p>08、平台上传UGC内容份数：{0}<p/>", ugc);

                //09、平台上传PGC内容份数：
                str += string.Format("<p>09、平台上传PGC内容份数：{0}<p/>", pgc);

                //10、平台打印订单总数：
                str += string.Format("<p>10、平台打印订单总数：{0}（印文：{1}，快印：{2}，考研：{3}，免费：{4}）<p/>", orderprint + orderprint1 + orderprint2 + orderprint3, orderprint, orderprint1, orderprint2, orderprint3);

                //13、平台UGC内容打印总数：
                str += string.Format("<p>13、平台UGC内容打印总数：{0}<p/>", ugcp);


                //14、平台PGC内容打印总数：
                str += string.Format("<p>14、平台PGC内容打印总数：{0}<p/>", pgcp);

                //22、打印平台总流水：
                str += string.Format("<p>22、打印平台总流水：{0}元（用户充值：{1}元，VIP购买：{2}元，微课订阅：{3}元，文印资料购买：{4}元，考研资料购买：{5}元，文印打印：{6}元，快印打印：{7}元，考研打印：{8}元）</p>", money1 + money2 + money3 + money4 + money5 + money6 + money7 + money8, money1, money2, money3, money4, money5, money6, money7, money8);

                // MVC wraps a string return in a content result, so the paragraph markup is sent
                // as-is rather than as JSON.
                return str;
            }
        }

        /// <summary>
        /// 数据统计
        /// </summary>
        /// <returns></returns>
        public string GetSystemInfoEndTime(string id)
        {
            // Same call as in GetSystemInfo, made before the date is even checked.
            PubVar.AdminViewLogin(Request);
            // id carries the cutoff date text; an empty value returns a usage hint instead of
            // statistics.
            if (id.IsNullOrEmpty())
            {
                return "请在路径后面增加统计截止日期，例如：https://www.printshop.example/Api/GetSystemInfoEndTime/2020-09-30";
            }
            // This initial value never reaches a query: the try block either overwrites it or the
            // method returns.
            DateTime time = DateTime.Now;
            try
            {
                // DateTime.Parse follows the server's current culture. One day is then added and
                // every filter uses "< time", so the whole named day counts: "2020-09-30" gives
                // 2020-10-01 00:00, and a record at 2020-09-30 23:59 is included.
                time = DateTime.Parse(id);
                ///统计截至日期，这个日期不在统计范围内
                time = time.AddDays(1);
            }
            catch
            {
                // The bare catch covers both parse failures and an AddDays overflow; "9999-12-31"
                // parses, but adding a day throws, and both cases return this message.
                return "时间格式错误";
            }
            // Each query below mirrors its GetSystemInfo counterpart, with an added bound on that
            // table's own time column (AddTime, payTime, BugTime, CreatTime or PrintTime) strictly
            // before time.
            using (SPContext dc = new SPContext())
            {
                //平台注册用户数据总数
                var usercount = dc.web_user.Where(m => m.AddTime < time).Count();
                //平台活跃用户总数
                //20200929修改统计方式，手机号不为空，或者学校有值
                var usercount1 = dc.web_user.Where(m => m.AddTime < time).Where(m => (!string.IsNullOrEmpty(m.Userdianhua) || m.stu_schoolid > 0)).Count();

                // Same in-memory merge as GetSystemInfo, but each source is limited by its date
                // column, so a user whose only payment falls after the cutoff is left out.
                List<int> userids = new List<int>();
                var user1 = dc.web_userwxorder.Where(m => m.OrderType == 1 && m.OrderFlag == 1 && m.AddTime < time).Select(m => m.UerId).ToList();//平台充值用户数
                var user2 = dc.web_user_buyvip.Where(m => m.payState == 1 && m.payTime < time).Select(m => m.userId).ToList();//平台付费会员数
                var user3 = dc.web_userwxorder.Where(m => (m.OrderType == 3 || m.OrderType == 5) && m.OrderFlag == 1 && m.AddTime < time).Select(m => m.UerId).ToList();//平台购买微课数
                var user4 = dc.web_userwordbuy.Where(m => m.Flag == 1 && m.BugTime < time).Select(m => m.UerId).ToList();//平台文印资料购买数
                var user5 = dc.s_order.Where(m => m.payState == 1 && m.payTime < time).Select(m => m.userId).ToList();//平台考研资料购买数
                var user6 = dc.web_userwxorder.Where(m => (m.OrderType == 2 || m.OrderType == 4) && m.OrderFlag == 1 && m.AddTime < time).Select(m => m.UerId).ToList();//平台购卷数  
                var user7 = dc.y_order.Where(m => m.OrderFlag == 1 && m.CreatTime < time).Select(m => m.UserId).ToList();//平台自助机印文打印数
                var user8 = dc.s_printorder.Where(m => m.payState == 1 && m.payTime < time).Select(m => m.userId).ToList();//平台自助机考研打印数
                userids.AddRange(user1);
                userids.AddRange(user2);
                userids.AddRange(user3);
                userids.AddRange(user4);
                userids.AddRange(user5);
                userids.AddRange(user6);
                userids.AddRange(user7);
                userids.AddRange(user8);
                //平台付费用户数
                var usercount2 = userids.Distinct().Count();

                //平台会员费用户数
                var ss = dc.web_user_buyvip.Where(m => m.endTime >= DateTime.Now && m.payTime < time).Select(t => t.userId).Distinct();//用户不过期
                // ss keeps endTime >= DateTime.Now, so VIP expiry is judged by the current clock
                // while payTime is bounded by the cutoff; a membership bought before the cutoff
                // that has since expired is not counted.
                var ss1 = userids.Distinct();//付费用户数
                // Besides the two id sets, the user's matching web_userwxorder row must also be
                // dated before the cutoff.
                var usercount3 = dc.web_userwxorder.Where(m => ss.Contains(m.UerId) && ss1.Contains(m.UerId) && m.AddTime < time).Select(t => t.UerId).Distinct().Count();

                //平台上传UGC内容份数
                var ugc = dc.web_file.Where(m => m.AddTime < time).Count();
                //平台上传PGC内容份数
                var pgc = dc.web_word.Where(m => m.AddTime < time).Count();

                //平台打印订单总数
                var orderprint = dc.web_userprintorder.Where(m => m.PayFlag == 1 && m.AddTime < time).Count();//文印
                // The four print sources each use their own time column; the free print count is
                // bounded by PrintTime.
                var orderprint1 = dc.y_order.Where(m => m.OrderFlag == 1 && m.CreatTime < time).Count();//快印
                var orderprint2 = dc.s_printorder.Where(m => m.payState == 1 && m.payTime < time).Count();//考研
                var orderprint3 = dc.web_word_freeprint.Where(m => m.PrintTime < time).Count();//免费

                //平台UGC内容打印总数
                var ugcp = dc.web_userprintorder.Where(m => m.PayFlag == 1 && m.PorP == 0 && m.AddTime < time).Count();
                //平台PGC内容打印总数
                var ss2 = dc.web_userprintorder.Where(m => m.PayFlag == 1 && m.PorP == 1 && m.AddTime < time).Select(m => m.Id).Distinct();
                // ss3 takes every web_word added before the cutoff with no CreatId filter, as the
                // ugc and pgc counts above also carry no uploader or creator filter in this
                // method.
                var ss3 = dc.web_word.Where(m => m.AddTime < time).Select(m => m.Id).Distinct();
                var pgcp = dc.web__userprintorderdetial.Where(m => ss2.Contains(m.OrderId) && ss3.Contains(m.WordId)).Select(m => m.OrderId).Distinct().Count();
                //平台总流水=平台充值金额+用户购买VIP金额+购买微课金额+购买文印资料金额+购买考研资料+文印打印收入总额+快印打印收入总额+考研打印收入总额
                var money1 = dc.web_userwxorder.Where(m => m.OrderType == 1 && m.OrderFlag == 1 && m.AddTime < time).Sum(m => (decimal?)m.Balance) ?? 0;//平台充值金额
                // As in GetSystemInfo, int columns go through the two-decimal round trip and
                // division by 100, while decimal columns are summed directly; every sum is limited
                // to rows before the cutoff.
                var money2 = decimal.Parse((dc.web_user_buyvip.Where(m => m.payState == 1 && m.payTime < time).Sum(m => (int?)m.money) ?? 0).ToString("F2")) / 100;//用户购买VIP金额
                var money3 = dc.web_userwxorder.Where(m => (m.OrderType == 3 || m.OrderType == 5) && m.OrderFlag == 1 && m.AddTime < time).Sum(m => (decimal?)m.Balance) ?? 0;//购买微课金额
                var money4 = dc.web_userwordbuy.Where(m => m.Flag == 1 && m.BugTime < time).Sum(m => (decimal?)m.Price) ?? 0;//购买文印资料
                var money5 = dc.s_order.Where(m => m.payState == 1 && m.payTime < time).Sum(m => (decimal?)m.money) ?? 0;//购买考研资料
                var money6 = dc.web_userwxorder.Where(m => (m.OrderType == 2 || m.OrderType == 4) && m.OrderFlag == 1 && m.AddTime < time).Sum(m => (decimal?)m.Balance) ?? 0;//文印打印收入总额
                var money7 = decimal.Parse((dc.y_order.Where(m => m.OrderFlag == 1 && m.CreatTime < time).Sum(m => (int?)m.Money) ?? 0).ToString("F2")) / 100;//快印打印收入总额
                var money8 = decimal.Parse((dc.s_printorder.Where(m => m.payState == 1 && m.payTime < time).Sum(m => (int?)m.money) ?? 0).ToString("F2")) / 100;//考研打印收入总额



                //统计截至时间：2020-09-30
                string str = string.Format("<p>统计截止时间：{0}</p>", id);
                //04、平台注册用户数据总数：
                str += string.Format("<p>04、平台注册用户数据总数：{0}</p>", usercount);

                //05、平台活跃用户总数：
                str += string.Format("<p>05、平台活跃用户总数：{0}<p/>", usercount1);

                //06、平台付费用户总数：
                str += string.Format("<p>06、平台付费用户总数：{0}<p/>", usercount2);

                //07、平台付费会员总数：
                str += string.Format("<p>07、平台付费会员总数：{0}<p/>", usercount3);

                //08、平台上传UGC内容份数：
                str += string.Format("<p>08、平台上传UGC内容份数：{0}<p/>", ugc);

                //09、平台上传PGC内容份数：
                str += string.Format("<p>09、平台上传PGC内容份数：{0}<p/>", pgc);

                //10、平台打印订单总数：
                str += string.Format("<p>10、平台打印订单总数：{0}<p/>", orderprint + orderprint1 + orderprint2 + orderprint3);
                // The breakdown goes into separate indented paragraphs instead of the single
                // parenthesised line GetSystemInfo writes; the total above is the sum of these
                // four counts.
                str += string.Format("<p style=\"padding-left:30px;\">印文：{0}<p/>", orderprint);
                str += string.Format("<p style=\"padding-left:30px;\">快印：{0}<p/>", orderprint1);
                str += string.Format("<p style=\"padding-left:30px;\">考研：{0}<p/>", orderprint2);
                str += string.Format("<p style=\"padding-left:30px;\">免费：{0}<p/>", orderprint3);

                //13、平台UGC内容打印总数：
                str += string.Format("<p>13、平台UGC内容打印总数：{0}<p/>", ugcp);


                //14、平台PGC内容打印总数：
                str += string.Format("<p>14、平台PGC内容打印总数：{0}<p/>", pgcp);

                //22、打印平台总流水：
                //平台总流水=平台充值金额+用户购买VIP金额+购买微课金额+购买文印资料金额+购买考研资料+文印打印收入总额+快印打印收入总额+考研打印收入总额
                str += string.Format("<p>22、打印平台总流水：{0}元</p>", money1 + money2 + money3 + money4 + money5 + money6 + money7 + money8);
                // The money breakdown uses the same indented layout, and the eight amounts add up
                // to the total in the paragraph before.
                str += string.Format("<p style=\"padding-left:30px;\">用户充值：{0}元</p>", money1);
                str += string.Format("<p style=\"padding-left:30px;\">VIP购买：{0}元</p>", money2);
                str += string.Format("<p style=\"padding-left:30px;\">微课订阅：{0}元</p>", money3);
                str += string.Format("<p style=\"padding-left:30px;\">文印资料购买：{0}元</p>", money4);
                str += string.Format("<p style=\"padding-left:30px;\">考研资料购买：{0}元</p>", money5);
                str += string.Format("<p style=\"padding-left:30px;\">文印打印：{0}元</p>", money6);
                str += string.Format("<p style=\"padding-left:30px;\">快印打印：{0}元</p>", money7);
                str += string.Format("<p style=\"padding-left:30px;\">考研打印：{0}元</p>", money8);
                // The page opens with the raw id text rather than the parsed date, so it echoes
                // whatever date form the request used.
                return str;
            }
        }
        #endregion
    }
}
