/*
 * Serves the JSON endpoints of a WeChat mini program: login and registration, phone-number
 * decryption, the user's profile and school, college and profession choice, the lookup lists for
 * that choice, banners, a four-level category tree, and paged word lists ranked by views. Login
 * exchanges the client's code through Senparc's SnsApi, stores the returned keys in a
 * SessionContainer bag and hands back the bag's key as sessionId. The other user endpoints take
 * that sessionId back, load the bag and find the web_user row by the bag's UnionId. Actions that
 * touch the database open their own SPContext in a using block, every reply is wrapped by
 * ResponseHelper, and the session-based endpoints answer NoLogin when the session, or the user row
 * where one is looked up, is missing.
 */
using Senparc.Weixin.WxOpen.AdvancedAPIs.Sns;
using Senparc.Weixin.WxOpen.Containers;
using Senparc.Weixin.WxOpen.Helpers;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Areas.App.Controllers {
    public class ApiController : Controller {
        public readonly string Domain = "https://www.printshop.example";
        /// <summary>
        /// OpenAppId and OpenAppSecret are sent with the login code to SnsApi.JsCode2Json in Login.
        /// </summary>
        public readonly string OpenAppId = "YOUR_WXOPEN_APP_ID";
        public readonly string OpenAppSecret = "YOUR_WXOPEN_APP_SECRET";
        public readonly string MchId = "YOUR_MCH_ID";
        public readonly string PayKey = "YOUR_PAY_KEY";
        public readonly string PrintAppId = "YOUR_PRINT_APP_ID";

        /// <summary>
        /// Registers or updates the user behind a mini program login and returns the new session
        /// key, which later calls pass back as sessionId. The code is exchanged for openid,
        /// session_key and unionid, the encrypted profile is decoded with that session key, the
        /// profile is pushed to the user centre, and then a web_user row is inserted or updated by
        /// unionId.
        /// </summary>
        [HttpPost]
        public ActionResult Login(string code, string nickName, int gender, string city, string province, string country, string avatarUrl, string encryptedData, string iv) {
            try {
                // All three of code, encryptedData and iv are needed, because decoding uses the
                // session key from the exchange and both encrypted inputs; if any is empty the
                // reply is the empty-parameter failure.
                if(!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(encryptedData) && !string.IsNullOrEmpty(iv)) {
                    var jsonResult = SnsApi.JsCode2Json(OpenAppId, OpenAppSecret, code);

                    if(jsonResult.errcode == Senparc.Weixin.ReturnCode.请求成功) {
                        // A null key asks the container for a new bag, so each successful login
                        // yields a fresh sessionId holding this openid and session_key.
                        SessionBag sessionBag = SessionContainer.UpdateSession(null, jsonResult.openid, jsonResult.session_key, jsonResult.unionid);

                        using(var context = new SPContext()) {
                            // This must come after UpdateSession, because decoding finds the
                            // session key through sessionBag.Key.
                            sessionBag.DecodedUserInfo = EncryptHelper.DecodeUserInfoBySessionId(sessionBag.Key, encryptedData, iv);
                            // The unionId decoded from encryptedData replaces the one from the
                            // code exchange, and every later lookup by this session uses it.
                            sessionBag.UnionId = sessionBag.DecodedUserInfo.unionId;

                            UserCenterHelper.SyncUserInfo(sessionBag.OpenId, sessionBag.UnionId, avatarUrl, nickName, gender, country, province, city);

                            // A count of zero means first login; any other count takes the update
                            // branch, which edits only the first matching row.
                            int usersum = context.web_user.Count(m => m.unionId == sessionBag.UnionId);

                            if(usersum == 0) {
                                // A new user starts with an empty phone, zero Balance, Profit and
                                // PressId, and the nickname copied into Remark.
                                context.web_user.Add(new web_user {
                                    unionId = sessionBag.UnionId,
                                    NickName = nickName,
                                    Remark = nickName,
                                    HeadImgUrl = avatarUrl,
                                    Sex = gender,
                                    Country = country,
                                    Province = province,
                                    City = city,
                                    Phone = "",
                                    AddTime = DateTime.Now,
                                    Balance = 0,
                                    Profit = 0,
                                    PressId = 0
                                });
                                context.SaveChanges();
                                return Json(ResponseHelper.Success("注册成功", new { sessionId = sessionBag.Key }));
                            } else {
                                // Only profile fields from the client are overwritten; Phone,
                                // AddTime, Balance and the school ids keep their stored values.
                                web_user user = context.web_user.FirstOrDefault(m => m.unionId == sessionBag.UnionId);

                                if(user != null) {
                                    user.NickName = nickName;
                                    user.HeadImgUrl = avatarUrl;
                                    user.Sex = gender;
                                    user.Country = country;
                                    user.Province = province;
                                    user.City = city;
                                    context.SaveChanges();

                                    return Json(ResponseHelper.Success("登录成功", new { sessionId = sessionBag.Key }));
                                } else {
                                    // Reached only if no row matches here even though the count
                                    // above was non-zero.
                                    return Json(ResponseHelper.Fail("未授权登录"));
                                }
                            }
                        }
                    }

                    // A failed code exchange passes the WeChat error message straight to the
                    // client.
                    return Json(ResponseHelper.Fail(jsonResult.errmsg));
                }

                return Json(ResponseHelper.Fail("参数不能为空"));
            } catch(Exception ex) {
                // Any exception in the exchange, decoding, sync or save is logged in full, and the
                // client gets only the generic ApiError reply.
                FileCommand.CreateInstance().WriteLog(ErrorType.其他, $"【登录接口错误】{ex}");
                return Json(ResponseHelper.ApiError());
            }
        }

        /// <summary>
        /// Decrypts the phone number the client got from WeChat and stores it on the user row.
        /// </summary>
        [HttpPost]
        public ActionResult DecryptPhoneNumber(string sessionId, string encryptedData, string iv) {
            var session = SessionContainer.GetSession(sessionId);
            if(session != null) {
                try {
                    using(var context = new SPContext()) {
                        web_user user = context.web_user.FirstOrDefault(m => m.unionId == session.UnionId);
                        if(user != null) {
                            // Decryption takes the sessionId rather than the bag, so it resolves
                            // the session key on its own; it runs only after the user row is
                            // found, so nothing is decrypted for a session without a user.
                            var phoneObj = EncryptHelper.DecryptPhoneNumber(sessionId, encryptedData, iv);
                            user.Phone = phoneObj.phoneNumber;
                            context.SaveChanges();

                            return Json(ResponseHelper.Success("手机号解密成功", phoneObj));
                        } else {
                            return Json(ResponseHelper.NoLogin());
                        }
                    }
                } catch(Exception ex) {
                    // Failures in the lookup, decryption or save are logged and answered with
                    // ApiError, while a missing session skips the try block and answers NoLogin.
                    FileCommand.CreateInstance().WriteLog(ErrorType.其他, $"【手机号码解密错误】{ex}");
                    return Json(ResponseHelper.ApiError());
                }
            }

            return Json(ResponseHelper.NoLogin());
        }

        /// <summary>
        /// Returns the stored profile in the field names the client sent at login; language is
        /// always zh_CN and is not read from the row.
        /// </summary>
        [HttpPost]
        public ActionResult GetUserInfo(string sessionId) {
            var session = SessionContainer.GetSession(sessionId);
            if(session != null) {
                using(var context = new SPContext()) {
                    web_user user = context.web_user.FirstOrDefault(m => m.unionId == session.UnionId);
                    if(user != null) {
                        var userInfo = new {
                            nickName = user.NickName,
                            gender = user.Sex,
                            city = user.City,
                            province = user.Province,
                            country = user.Country,
                            avatarUrl = user.HeadImgUrl,
                            language = "zh_CN"
                        };

                        return Json(ResponseHelper.Success("用户信息获取成功", userInfo));
                    }
                    return Json(ResponseHelper.NoLogin());
                }
            } else {
                return Json(ResponseHelper.NoLogin());
            }
        }

        public ActionResult GetUserIsSetSchoolInfo(string sessionId) {
            var session = SessionContainer.GetSession(sessionId);
            if(session != null) {
                using(var context = new SPContext()) {
                    web_user user = context.web_user.FirstOrDefault(m => m.unionId == session.UnionId);
                    if(user != null) {
                        // The flag is true only when all three ids are zero; for example school 3
                        // with college and profession 0 gives false.
                        bool isSet = user.stu_schoolid == 0 && user.stu_collegeid == 0 && user.stu_profession == 0;

                        return Json(ResponseHelper.Success("SUCCESS", isSet));
                    } else {
                        return Json(ResponseHelper.NoLogin());
                    }
                }
            } else {
                return Json(ResponseHelper.NoLogin());
            }
        }

        /// <summary>
        /// Returns the user's profession as id and name, choosing the source in three steps: the
        /// user's own profession when all three school ids are positive, otherwise a default read
        /// from the settings, otherwise id 0 with an empty name.
        /// </summary>
        public ActionResult GetUserProfessionInfo(string sessionId) {
            var session = SessionContainer.GetSession(sessionId);
            if(session != null) {
                using(var context = new SPContext()) {
                    web_user user = context.web_user.FirstOrDefault(m => m.unionId == session.UnionId);
                    if(user != null) {
                        // A partly set choice, such as school 5, college 0, profession 7, fails
                        // this test and takes the default branch; a positive id with no matching
                        // profession row drops to the final reply rather than trying the default.
                        if(user.stu_schoolid > 0 && user.stu_collegeid > 0 && user.stu_profession > 0) {
                            var profession = context.stu_profession.FirstOrDefault(m => m.Id == user.stu_profession);
                            if(profession != null) {
                                return Json(ResponseHelper.Success("SUCCESS", new { id = profession.Id, name = profession.Name }));
                            }
                        } else {
                            string defaultProfessionId = PubVar.GetSettingByNo(13);
                            // The setting must be non-empty and parse as an integer; any other
                            // value falls through to the id 0 reply.
                            if(!string.IsNullOrEmpty(defaultProfessionId) && defaultProfessionId.IsInt()) {
                                int id = int.Parse(defaultProfessionId);
                                var profession = context.stu_profession.FirstOrDefault(m => m.Id == id);
                                if(profession != null) {
                                    return Json(ResponseHelper.Success("SUCCESS", new { id = profession.Id, name = profession.Name }));
                                }
                            }
                        }

                        return Json(ResponseHelper.Success("SUCCESS", new { id = 0, name = "" }));
                    } else {
                        return Json(ResponseHelper.NoLogin());
                    }
                }
            } else {
                return Json(ResponseHelper.NoLogin());
            }
        }

        /// <summary>
        /// Sorting by Sort and then by Id keeps the order stable when Sort values repeat.
        /// </summary>
        public ActionResult GetAreas() {
            using(var context = new SPContext()) {
                var models = context.stu_schoolarea.OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new {
                    id = m.Id,
                    name = m.Name
                }).ToList();

                return Json(ResponseHelper.Success("SUCCESS", models));
            }
        }

        public ActionResult GetSchools(int areaId = 0) {
            using(var context = new SPContext()) {
                // A positive areaId limits schools to that area; zero or a negative value returns
                // every school with a positive Id.
                if(areaId > 0) {
                    var models = context.stu_school.Where(m => m.areaId == areaId).OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new {
                        id = m.Id,
                        name = m.Name
                    }).ToList();

                    return Json(ResponseHelper.Success("SUCCESS", models));
                } else {
                    var models = context.stu_school.Where(m => m.Id > 0).OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new {
                        id = m.Id,
                        name = m.Name
                    }).ToList();

                    return Json(ResponseHelper.Success("SUCCESS", models));
                }
            }
        }

        /// <summary>
        /// An unknown or zero schoolId simply yields an empty list, and GetProfessions does the
        /// same for collegeId.
        /// </summary>
        public ActionResult GetColleges(int schoolId) {
            using(var context = new SPContext()) {
                var models = context.stu_college.Where(m => m.SchoolId == schoolId).OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new {
                    id = m.Id,
                    name = m.Name
                }).ToList();

                return Json(ResponseHelper.Success("SUCCESS", models));
            }
        }

        public ActionResult GetProfessions(int collegeId) {
            using(var context = new SPContext()) {
                var models = context.stu_profession.Where(m => m.CollegeId == collegeId).OrderBy(m => m.Sort).ThenBy(m => m.Id).Select(m => new {
                    id = m.Id,
                    name = m.Name
                }).ToList();

                return Json(ResponseHelper.Success("SUCCESS", models));
            }
        }

        /// <summary>
        /// Stores the user's school, college and profession ids as given and then sends their
        /// names, with the unionId, to the user centre.
        /// </summary>
        public ActionResult SetUserSchoolInfo(string sessionId, int schoolId, int collegeId, int professionId) {
            var session = SessionContainer.GetSession(sessionId);
            if(session != null) {
                using(var context = new SPContext()) {
                    web_user user = context.web_user.FirstOrDefault(m => m.unionId == session.UnionId);
                    if(user != null) {
                        user.stu_schoolid = schoolId;
                        user.stu_collegeid = collegeId;
                        user.stu_profession = professionId;

                        // SaveChanges returns the number of rows written; zero, for example when
                        // the same ids are saved again, still counts as success and the names are
                        // synced.
                        context.SaveChanges();
                        // The names are resolved after the save by id through PubVar, so the
                        // user-centre sync sees the ids just written.
                        string schoolName = PubVar.GetSchoolName(schoolId);
                        string collegeName = PubVar.GetCollegeName(collegeId);
                        string pName = PubVar.GetProfessionName(professionId);

                        UserCenterHelper.SyncUserInfo(user.unionId, schoolName, collegeName, pName);

                        return Json(ResponseHelper.Success("专业设置成功"));
                    } else {
                        return Json(ResponseHelper.NoLogin());
                    }
                }
            } else {
                return Json(ResponseHelper.NoLogin());
            }
        }

        /// <summary>
        /// Returns banners of the given type, 1 by default, ordered by Sort, and only rows whose
        /// PressId is 0.
        /// </summary>
        [HttpPost]
        public ActionResult GetBanners(int type = 1) {
            using(var context = new SPContext()) {
                var models = context.web_flash.Where(m => m.Type == type && m.PressId == 0).OrderBy(m => m.Sort).Select(m => new {
                    title = m.Name, image = m.Image, url = m.Url
                }).ToList();

                return Json(ResponseHelper.Success("Banner获取成功", models));
            }
        }

        /// <summary>
        /// Returns the first level of the category tree; isHaveSchool equal to 1 becomes
        /// needSetShoolInfo true and any other value false.
        /// </summary>
        [HttpPost]
        public ActionResult GetGroups() {
            using(var context = new SPContext()) {
                var models = context.web_feat_a.OrderBy(m => m.sort).ThenBy(m => m.id).Select(m => new {
                    id = m.id, name = m.name, icon = m.logo, needSetShoolInfo = (m.isHaveSchool == 1 ? true : false), code = m.code
                }).ToList();

                return Json(ResponseHelper.Success("印文一级分类获取成功", models));
            }
        }

        /// <summary>
        /// Each deeper level is read by fatherId from the next table: Get2Groups from web_feat_b,
        /// Get3Groups from web_feat_c and Get4Groups from web_feat_d, the last without icon or
        /// template; an unknown id gives an empty list.
        /// </summary>
        [HttpPost]
        public ActionResult Get2Groups(int id) {
            using(var context = new SPContext()) {
                var models = context.web_feat_b.Where(m => m.fatherId == id).OrderBy(m => m.sort).ThenBy(m => m.id).Select(m => new {
                    id = m.id, name = m.name, icon = m.logo, template = m.template
                }).ToList();

                return Json(ResponseHelper.Success("印文二级分类获取成功", models));
            }
        }

        [HttpPost]
        public ActionResult Get3Groups(int id) {
            using(var context = new SPContext()) {
                var models = context.web_feat_c.Where(m => m.fatherId == id).OrderBy(m => m.sort).ThenBy(m => m.id).Select(m => new {
                    id = m.id, name = m.name, icon = m.logo, template = m.template
                }).ToList();

                return Json(ResponseHelper.Success("印文二级分类获取成功", models));
            }
        }

        [HttpPost]
        public ActionResult Get4Groups(int id) {
            using(var context = new SPContext()) {
                var models = context.web_feat_d.Where(m => m.fatherId == id).OrderBy(m => m.sort).ThenBy(m => m.id).Select(m => new {
                    id = m.id, name = m.name
                }).ToList();

                return Json(ResponseHelper.Success("印文二级分类获取成功", models));
            }
        }

        /// <summary>
        /// Pages through words with Flag 1, most viewed first, and returns the page together with
        /// the total count.
        /// </summary>
        [HttpPost]
        public ActionResult GetTopWord(int page = 1, int size = 10) {
            using(var context = new SPContext()) {
                var query = context.web_word.Where(m => m.Flag == 1);

                // Skip and Take run in the database, for example page 3 with size 10 skips 20 rows
                // and takes rows 21 to 30; AsEnumerable moves the date formatting into memory,
                // because a formatted ToString cannot be turned into SQL by LINQ to Entities.
                var models = query.OrderByDescending(m => m.LookSum).Skip((page - 1) * size).Take(size).AsEnumerable().Select(m => new {
                    id = m.Id,
                    name = m.Name,
                    image = m.Image,
                    lookSum = m.LookSum,
                    add_time = m.AddTime.ToString("yyyy-MM-dd")
                }).ToList();

                // sum is a separate count over every row with Flag 1, not just the returned page,
                // so the client can work out the number of pages.
                return Json(ResponseHelper.Success("推荐课程获取成功", new { sum = query.Count(), list = models }));
            }
        }

        /// <summary>
        /// Same paging and ordering as GetTopWord, limited to words whose Name contains key, and
        /// only for a live session; the user row is not looked up.
        /// </summary>
        [HttpPost]
        public ActionResult SearchWord(string sessionId, string key = null, int page = 1, int size = 10) {
            var sessionBag = SessionContainer.GetSession(sessionId);
            if(sessionBag != null) {
                using(var context = new SPContext()) {
                    var query = context.web_word.Where(m => m.Flag == 1 && m.Name.Contains(key));

                    var models = query.OrderByDescending(m => m.LookSum).Skip((page - 1) * size).Take(size).AsEnumerable().Select(m => new {
                        id = m.Id,
                        name = m.Name,
                        image = m.Image,
                        lookSum = m.LookSum,
                        add_time = m.AddTime.ToString("yyyy-MM-dd")
                    }).ToList();

                    // sum counts every match for key across all pages, so for a key with 23
                    // matches and size 10 the client sees sum 23 and can expect three pages.
                    return Json(ResponseHelper.Success("课程搜索成功", new { sum = query.Count(), list = models }));
                }
            } else {
                return Json(ResponseHelper.NoLogin());
            }
        }
    }
}
