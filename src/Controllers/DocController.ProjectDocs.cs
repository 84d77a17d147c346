/*
 * Returns one page of words for the web_feat_a record chosen by pid as JSON, ten per page, highest
 * LookSum first, optionally narrowed to names containing keyword. When that record has
 * isHaveSchool equal to 1, the session user has positive school, college and profession ids, and
 * that profession has at least one stu_subject row, only words of the user's profession are
 * returned; otherwise only pid and keyword filter. A non-empty page returns state true with id,
 * name and image; an empty page or unknown pid returns state false.
 */
using App.Utils;
using System;
using System.Linq;
using System.Transactions;
using System.Web.Mvc;
using SharePint.Code;
using SharePint.Context;

namespace SharePint.Controllers
{
    /// <summary>
    /// 添加添加修改删除文档信息
    /// </summary>
    public partial class DocController : Controller
    {
        #region=================前台shou周数据===============

        /// <summary>
        /// 前台获取专业下单词数据
        /// </summary>
        /// <param name="page">页数</param>
        /// <param name="pid">专业Id</param>
        /// <param name="keyword">关键字</param>
        /// <returns>返回本专业下单词数据</returns>
        public JsonResult GetProjectWordList(int page, int pid, string keyword)
        {
            #region==========后台代码（未做权限）===========
            //初始每页条数
            const int limit = 10;
            // The caller's page starts at 1, and converting it to zero-based makes Skip(limit *
            // page) land on the right slice. For example, page 3 becomes 2, skips 20 rows and
            // returns rows 21–30.
            page = page - 1;
            // The login user is resolved from the open id kept in session before the context
            // opens, so every branch below can test it.
            var obj = SessionHelper.GetSession(PubVar.SessionOpenId);
            var user = PubVar.GetLoginUser(obj.ToString());
            using (SPContext m = new SPContext())
            {
                // pid must match a web_feat_a id. If none matches, no word query runs and control
                // falls through to the "no data" reply at the end.
                var moder = m.web_feat_a.FirstOrDefault(n => n.id == pid);
                if (moder != null)
                {
                    // Only records whose isHaveSchool is exactly 1 can limit words by the user's
                    // profession. Any other value goes to the else branch, which never looks at
                    // the user.
                    if (moder.isHaveSchool == 1)
                    {
                        // A null user skips this whole block and is served by the unrestricted
                        // queries placed after the if/else.
                        if (user != null)
                        {
                            //当是登录状态时【登录情况下的数据】
                            if (user.stu_schoolid > 0 && user.stu_collegeid > 0 && user.stu_profession > 0)
                            {
                                //判断是否开启查询用户的专业下的课程
                                if (m.stu_subject.Count(n => n.ProfessionId == user.stu_profession) > 0)
                                {
                                    // Reached only when the user's school, college and profession
                                    // ids are all positive and the profession has at least one
                                    // stu_subject row. Otherwise control drops to the unrestricted
                                    // queries below.
                                    if (!string.IsNullOrEmpty(keyword))
                                    {
                                        // Adds the user's profession to the pid and substring-name
                                        // filter. Ordering by LookSum comes before Skip/Take, so
                                        // pages follow the view-count ranking.
                                        var word = m.web_word.Where(n => n.feat_a == pid && n.ProfessionId == user.stu_profession && n.Name.Contains(keyword)).OrderByDescending(n => n.LookSum).Skip(limit * page).Take(limit);
                                        var list = word.Select(x => new
                                        {
                                            id = x.Id,
                                            name = x.Name,
                                            image = x.Image,
                                        }).ToList();
                                        // An empty list is reported as state false rather than an
                                        // empty success, which tells the client it has paged past
                                        // the last word. On a non-empty page, obj carries the
                                        // id/name/image objects.
                                        var js = !list.Any() ? new JsonMsg { state = false, msg = "我也是有底线的！" } : new JsonMsg { state = true, msg = "获取成功！", obj = list };
                                        // Json is called without JsonRequestBehavior.AllowGet, so
                                        // ASP.NET MVC refuses to return this result for a GET
                                        // request. Callers must use another verb such as POST.
                                        return Json(js);
                                    }
                                    else
                                    {
                                        // The same profession-restricted page without the name
                                        // filter, used when keyword is null or empty.
                                        var word = m.web_word.Where(n => n.feat_a == pid && n.ProfessionId == user.stu_profession).OrderByDescending(n => n.LookSum).Skip(limit * page).Take(limit);
                                        var list = word.Select(x => new
                                        {
                                            id = x.Id,
                                            name = x.Name,
                                            image = x.Image,
                                        }).ToList();
                                        var js = !list.Any() ? new JsonMsg { state = false, msg = "我也是有底线的！" } : new JsonMsg { state = true, msg = "获取成功！", obj = list };
                                        return Json(js);
                                    }
                                }
                            }
                            //个人中心首次进来时请求此，未登录时会请求，未输入搜索关键字时会请求
                            if (!string.IsNullOrEmpty(keyword))
                            {
                                // A logged-in user without a complete school/college/profession
                                // record, or whose profession has no stu_subject rows, gets words
                                // filtered by pid and keyword only.
                                var word = m.web_word.Where(n => n.feat_a == pid && n.Name.Contains(keyword)).OrderByDescending(n => n.LookSum).Skip(limit * page).Take(limit);
                                var list = word.Select(x => new
                                {
                                    id = x.Id,
                                    name = x.Name,
                                    image = x.Image,
                                }).ToList();
                                var js = !list.Any() ? new JsonMsg { state = false, msg = "我也是有底线的！" } : new JsonMsg { state = true, msg = "获取成功！", obj = list };
                                return Json(js);
                            }
                            else
                            {
                                var word = m.web_word.Where(n => n.feat_a == pid).OrderByDescending(n => n.LookSum).Skip(limit * page).Take(limit);
                                var list = word.Select(x => new
                                {
                                    id = x.Id,
                                    name = x.Name,
                                    image = x.Image,
                                }).ToList();
                                var js = !list.Any() ? new JsonMsg { state = false, msg = "我也是有底线的！" } : new JsonMsg { state = true, msg = "获取成功！", obj = list };
                                return Json(js);
                            }
                        }
                    }
                    else
                    {
                        //判断是否搜索
                        if (!string.IsNullOrEmpty(keyword))
                        {
                            // isHaveSchool is not 1, so the user is never consulted and only pid
                            // and keyword filter the words.
                            var news = m.web_word.Where(n => n.feat_a == pid && n.Name.Contains(keyword)).OrderByDescending(n => n.LookSum).Skip(limit * page).Take(limit);
                            var list = news.Select(x => new
                            {
                                id = x.Id,
                                name = x.Name,
                                image = x.Image,
                            }).ToList();
                            var js = !list.Any() ? new JsonMsg { state = false, msg = "我也是有底线的！" } : new JsonMsg { state = true, msg = "获取成功！", obj = list };
                            return Json(js);
                        }
                        else
                        {
                            var news = m.web_word.Where(n => n.feat_a == pid).OrderByDescending(n => n.LookSum).Skip(limit * page).Take(limit);
                            var list = news.Select(x => new
                            {
                                id = x.Id,
                                name = x.Name,
                                image = x.Image,
                            }).ToList();
                            var js = !list.Any() ? new JsonMsg { state = false, msg = "我也是有底线的！" } : new JsonMsg { state = true, msg = "获取成功！", obj = list };
                            return Json(js);
                        }
                    }
                    // Reached only when isHaveSchool is 1 and the user is null, because the else
                    // branch above returns on every path. The visitor gets the same unrestricted
                    // queries as a logged-in user without profession data.
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        var word = m.web_word.Where(n => n.feat_a == pid && n.Name.Contains(keyword)).OrderByDescending(n => n.LookSum).Skip(limit * page).Take(limit);
                        var list = word.Select(x => new
                        {
                            id = x.Id,
                            name = x.Name,
                            image = x.Image,
                        }).ToList();
                        var js = !list.Any() ? new JsonMsg { state = false, msg = "我也是有底线的！" } : new JsonMsg { state = true, msg = "获取成功！", obj = list };
                        return Json(js);
                    }
                    else
                    {
                        var word = m.web_word.Where(n => n.feat_a == pid).OrderByDescending(n => n.LookSum).Skip(limit * page).Take(limit);
                        var list = word.Select(x => new
                        {
                            id = x.Id,
                            name = x.Name,
                            image = x.Image,
                        }).ToList();
                        var js = !list.Any() ? new JsonMsg { state = false, msg = "我也是有底线的！" } : new JsonMsg { state = true, msg = "获取成功！", obj = list };
                        return Json(js);
                    }
                }
            }

            // Reached only when no web_feat_a row has the given pid.
            return Json(new JsonMsg { state = false, msg = "暂无数据！" });
            #endregion
        }
        #endregion
    }
}
