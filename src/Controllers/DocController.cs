/*
 * Serves the document pages and the AJAX data behind them. Page actions pass their own URL to
 * PubVar.UserLoginState, load rows through a short-lived SPContext and fill ViewBag. JSON actions
 * return a JsonMsg whose state tells the caller whether obj holds data. Several actions read the
 * logged-in user from the session open id and treat the student profile as set only when the
 * school, college and profession ids are all positive; when it is not set, the school and
 * profession lists fall back to ids read from settings 11 and 13. Document lists are ordered by
 * LookSum, highest first, and paged with Skip/Take.
 */
using PagedList;
using SharePint.Code;
using SharePint.Context;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace SharePint.Controllers
{
    public partial class DocController : Controller
    {
        public ActionResult Index()
        {
            // The path passed here is this action's own URL, so it must be kept in step if the
            // route changes.
            PubVar.UserLoginState("/Doc/Index");
            using (SPContext spContext = new SPContext())
            {
                // ToList runs the query while the context is still open; a deferred query left in
                // ViewBag would fail once the using block has disposed the context before the view
                // renders.
                ViewBag.flash = spContext.web_flash.Where(m => m.Type == 1 && m.PressId == 0).OrderBy(m => m.Sort).ToList();
                // ThenBy on id gives tabs with an equal sort value a fixed order.
                ViewBag.Tabs = spContext.web_feat_a.OrderBy(m => m.sort).ThenBy(m=>m.id).ToList();
                return View();
            }
        }
        /// <summary>
        /// 获取学生的专业
        /// </summary>
        /// <returns></returns>
        public JsonResult GetUserMajorInfo()
        {
            using (SPContext spContext = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // A profile counts as set only when the school, college and profession ids are all
                // above zero; the same test recurs in the actions below.
                if (user != null && user.stu_schoolid > 0 && user.stu_collegeid > 0 && user.stu_profession > 0)
                {
                    // If no stu_profession row matches, professionModel is null and the reply
                    // still has state true, with info null.
                    var professionModel = spContext.stu_profession.FirstOrDefault(m => m.Id == user.stu_profession);
                    // Json is called without JsonRequestBehavior.AllowGet, so MVC returns this
                    // result only for POST requests.
                    return Json(new JsonMsg
                    {
                        state = true,
                        msg = "",
                        obj = new { info = professionModel?.Name}
                    });
                }
                else
                {
                    // Fallback for users without a full profile: setting 13 is read as text and
                    // used as a profession id.
                    string profession =PubVar.GetSettingByNo(13);
                    // IsInt guards the int.Parse below, so a blank or non-numeric setting yields
                    // the no-data reply instead of an exception.
                    if(!string.IsNullOrEmpty(profession)&& profession.IsInt())
                    {
                        int professionId = int.Parse(profession);
                        var professionModel = spContext.stu_profession.FirstOrDefault(m => m.Id == professionId);
                        return Json(new JsonMsg
                        {
                            state = true,
                            msg = "",
                            obj = new { info = professionModel?.Name }
                        });
                    }
                    else
                    {
                        return Json(new JsonMsg
                        {
                            state = false,
                            msg = "暂无数据"
                        });
                    }
                }
            }
        }
        /// <summary>
        /// 获取学生是否设置专业
        /// </summary>
        /// <returns></returns>
        public JsonResult GetUserIsSettingMajor()
        {
            using (SPContext spContext = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                // The test is the same as in GetUserMajorInfo, so the two actions agree on whether
                // the user's own profession is used.
                if (user != null && user.stu_schoolid > 0 && user.stu_collegeid > 0 && user.stu_profession > 0)
                {
                    return Json(new JsonMsg
                    {
                        state = true,
                        msg = "已设置专业"
                    });
                }
                else
                {
                    return Json(new JsonMsg
                    {
                        state = false,
                        msg = "未设置专业"
                    });
                }
            }
        }
        /// <summary>
        /// 获取热点文档
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult GetHotDoc(int page)
        {
            using (SPContext spContext = new SPContext())
            {
                // Pages hold 10 rows; page 3 skips 20 and takes rows 21 to 30 by LookSum.
                // AsEnumerable moves the projection into memory after the SQL query, because LINQ
                // to Entities cannot translate DateTime.ToString with a format, so only the
                // fetched rows are formatted.
                var p = spContext.web_word.Where(m => m.Flag == 1).OrderByDescending(m => m.LookSum).Skip((page - 1) * 10).Take(10).AsEnumerable().Select(m => new { id = m.Id, word = m.Name, img = m.Image, num = m.LookSum,time=m.AddTime.ToString("yyyy-MM-dd") }).ToList();
                // An empty page, including one past the last, gives state false, so running off
                // the end is reported as no data.
                if (p.Count > 0)
                {
                    return Json(new JsonMsg
                    {
                        state = true,
                        msg = "",
                        obj = new
                        {
                            notes = p
                        }
                    });
                }
                else
                {
                    return Json(new JsonMsg
                    {
                        state = false,
                        msg = "暂无数据"
                    });
                }
            }
        }
        /// <summary>
        /// 获取院系热点文档
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult GetSchoolHotDoc(int page)
        {
            using (SPContext spContext = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (user != null && user.stu_schoolid > 0 && user.stu_collegeid > 0 && user.stu_profession > 0)
                {
                    // This counts only the subjects of the user's profession. If there are none,
                    // control falls through to the settings fallback below instead of using the
                    // user's school.
                    var questionBank = spContext.stu_subject.Where(m => m.ProfessionId == user.stu_profession).Count();//判断属于哪个专业
                    if (questionBank > 0)
                    {
                        // The page size is 5 here; page 2 skips 5 and takes the next 5. The filter
                        // is the user's school, not the profession.
                        var p = spContext.web_word.Where(m => m.SchoolId == user.stu_schoolid && m.Flag == 1).OrderByDescending(m => m.LookSum).Skip((page - 1) * 5).Take(5).AsEnumerable().Select(m => new { id = m.Id, word = m.Name, img = m.Image, num=m.LookSum, time = m.AddTime.ToString("yyyy-MM-dd") }).ToList();
                        // An empty page on this path returns no data directly and does not try the
                        // settings fallback.
                        if (p.Count > 0)
                        {
                            return Json(new JsonMsg
                            {
                                state = true,
                                msg = "",
                                obj = new
                                {
                                    notes = p
                                }
                            });
                        }
                        else
                        {
                            return Json(new JsonMsg
                            {
                                state = false,
                                msg = "暂无数据"
                            });
                        }
                    }
                }
                // Reached when the profile is incomplete or the profession has no subjects;
                // setting 11 is read as a school id.
                string schoolId = PubVar.GetSettingByNo(11);
                // A blank or non-numeric setting ends in the no-data reply.
                if(!string.IsNullOrEmpty(schoolId)&& schoolId.IsInt())
                {
                    int _schoolId = int.Parse(schoolId);
                    var p = spContext.web_word.Where(m => m.SchoolId == _schoolId && m.Flag == 1).OrderByDescending(m => m.LookSum).Skip((page - 1) * 5).Take(5).AsEnumerable().Select(m => new { id = m.Id, word = m.Name, img = m.Image, num = m.LookSum, time = m.AddTime.ToString("yyyy-MM-dd") }).ToList();
                    if (p.Count > 0)
                    {
                        return Json(new JsonMsg
                        {
                            state = true,
                            msg = "",
                            obj = new
                            {
                                notes = p
                            }
                        });
                    }
                    else
                    {
                        return Json(new JsonMsg
                        {
                            state = false,
                            msg = "暂无数据"
                        });
                    }
                }
                else
                {
                    return Json(new JsonMsg
                    {
                        state = false,
                        msg = "暂无数据"
                    });
                }
            }
        }
        /// <summary>
        /// 获取专业热点文档
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult GetProfessionHotDoc(int page)
        {
            using (SPContext spContext = new SPContext())
            {
                web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
                if (user != null && user.stu_schoolid > 0 && user.stu_collegeid > 0 && user.stu_profession > 0)
                {
                    // As in GetSchoolHotDoc, a profession with no subjects falls through to the
                    // settings fallback.
                    var questionBank = spContext.stu_subject.Where(m => m.ProfessionId == user.stu_profession).Count();//判断属于哪个专业
                    if (questionBank > 0)
                    {
                        // Same 5-row paging, filtered by the user's profession id.
                        var p = spContext.web_word.Where(m => m.ProfessionId == user.stu_profession && m.Flag == 1).OrderByDescending(m => m.LookSum).Skip((page - 1) * 5).Take(5).AsEnumerable().Select(m => new { id = m.Id, word = m.Name, img = m.Image, num = m.LookSum, time = m.AddTime.ToString("yyyy-MM-dd") }).ToList();
                        if (p.Count > 0)
                        {
                            return Json(new JsonMsg
                            {
                                state = true,
                                msg = "",
                                obj = new
                                {
                                    notes = p
                                }
                            });
                        }
                        else
                        {
                            return Json(new JsonMsg
                            {
                                state = false,
                                msg = "暂无数据"
                            });
                        }
                    }
                }
                // The fallback reads its profession id from setting 13, the same setting
                // GetUserMajorInfo uses for the major name.
                string professionId = PubVar.GetSettingByNo(13);
                if(!string.IsNullOrEmpty(professionId)&& professionId.IsInt())
                {
                    int _professionId = int.Parse(professionId);
                    var p = spContext.web_word.Where(m => m.ProfessionId == _professionId && m.Flag == 1).OrderByDescending(m => m.LookSum).Skip((page - 1) * 5).Take(5).AsEnumerable().Select(m => new { id = m.Id, word = m.Name, img = m.Image, num = m.LookSum, time = m.AddTime.ToString("yyyy-MM-dd") }).ToList();
                    if (p.Count > 0)
                    {
                        return Json(new JsonMsg
                        {
                            state = true,
                            msg = "",
                            obj = new
                            {
                                notes = p
                            }
                        });
                    }
                    else
                    {
                        return Json(new JsonMsg
                        {
                            state = false,
                            msg = "暂无数据"
                        });
                    }
                }
                else
                {
                    return Json(new JsonMsg
                    {
                        state = false,
                        msg = "暂无数据"
                    });
                }
            }
        }

        public ActionResult SearchWord(string id)
        {
            // id carries the search key; it goes into the return path, and ViewBag.key hands it to
            // the view.
            PubVar.UserLoginState(string.Format("/Doc/SearchWord/{0}",id));
            ViewBag.key = id;
            return View();
        }

        public JsonResult GetSearchWord(int page,string key)
        {
            // A null or empty key returns no data without opening a context; Contains with an
            // empty string would match every name.
            if (!string.IsNullOrEmpty(key))
            {
                using (SPContext spContext = new SPContext())
                {
                    // Name.Contains(key) becomes a SQL LIKE match; rows are paged 10 at a time, as
                    // in GetHotDoc.
                    var p = spContext.web_word.Where(m => m.Flag == 1 && m.Name.Contains(key)).OrderByDescending(m => m.LookSum).Skip((page - 1) * 10).Take(10).AsEnumerable().Select(m => new { id = m.Id, word = m.Name, img = m.Image, num = m.LookSum, time = m.AddTime.ToString("yyyy-MM-dd") }).ToList();
                    if (p.Count > 0)
                    {
                        // all is the number of rows on this page, at most 10, not the count of
                        // every match.
                        return Json(new JsonMsg
                        {
                            state = true,
                            msg = "",
                            obj = new
                            {
                                notes = p,
                                all=p.Count
                            }
                        });
                    }
                    else
                    {
                        return Json(new JsonMsg
                        {
                            state = false,
                            msg = "暂无数据"
                        });
                    } 
                }
            }
            else
            {
                return Json(new JsonMsg
                {
                    state = false,
                    msg = "暂无数据"
                });
            }
        }

        public ActionResult Project(int id)
        {
            PubVar.UserLoginState(string.Format("/Doc/Project/{0}",id));
            // The user is read before the context opens and may be null, which the profession
            // branch below tests for.
            web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (SPContext spContext = new SPContext())
            {
                var bank = spContext.web_feat_a.FirstOrDefault(m => m.id == id);
                if (bank != null)
                {
                    // Tabs are the web_feat_b rows whose fatherId equals this section id.
                    ViewBag.tabs = spContext.web_feat_b.Where(m => m.fatherId == id).ToList();
                    // When isHaveSchool is 1, a user with a full profile sees only documents of
                    // their own profession; anyone else sees every document in the section.
                    if(bank.isHaveSchool==1)//是否有专业
                    {
                        if (user != null && user.stu_schoolid > 0 && user.stu_collegeid > 0 && user.stu_profession > 0)
                        {
                            ViewBag.list = spContext.web_word.Where(m => m.feat_a == id && m.ProfessionId == user.stu_profession).OrderByDescending(m => m.LookSum).ToList();//有专业,有学校，链接
                        }
                        else
                        {
                            ViewBag.list = spContext.web_word.Where(m => m.feat_a == id).OrderByDescending(m => m.LookSum).ToList();//有专业，没学校，链接 跳 绑定学校
                        }
                    }
                    else//没专业
                    {
                        ViewBag.list = spContext.web_word.Where(m => m.feat_a == id).OrderByDescending(m => m.LookSum).ToList();//没专业，直接链接
                    }
                    // bank is the view's model; the list and the tabs travel in ViewBag.
                    return View(bank);
                }
                else
                {
                    // An unknown section id redirects to the error page, with the message as the
                    // last path segment.
                    return Redirect("/Error/Index/栏目无法访问");
                }
            }
        }

        /// <summary>
        /// Shows a section by id as Project does, but loads no document lists; the view gets only
        /// the section and the keyword.
        /// </summary>
        public ActionResult Project5(int id)
        {
            PubVar.UserLoginState(string.Format("/Doc/Project5/{0}", id));
            web_user user = PubVar.GetLoginUser(SessionHelper.GetSession(PubVar.SessionOpenId).ToString());
            using (SPContext spContext = new SPContext())
            {
                var bank = spContext.web_feat_a.FirstOrDefault(m => m.id == id);
                if (bank != null)
                {
                    // Request.Params merges the query string, form, cookies and server variables,
                    // so keyword may come from any of them; it is null when absent and passed on
                    // as is.
                    ViewBag.keyword = Request.Params["keyword"];
                    return View(bank);
                }
                else
                {
                    return Redirect("/Error/Index/栏目无法访问");
                }
            }
        }

    }
}
