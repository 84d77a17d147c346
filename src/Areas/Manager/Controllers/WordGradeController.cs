/*
 * Runs the admin back office for two record trees: a school, college, profession, subject and
 * subject-class hierarchy with web_word records under the subject classes, and a five-level
 * web_feat_a to web_feat_e tree linked by fatherId. Page actions build ViewBag data or a model.
 * Add, edit and delete actions check PubVar.AdminActionLogin, validate names, reject sibling
 * duplicates and return a jsonback. A delete stages the removal of every descendant on one
 * SPContext and commits them with a single SaveChanges. CreateJson publishes the visible school
 * tree to a JSON file, CreateSubjectClass seeds four default classes per subject, and DataOutput
 * streams an Excel tally of word records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Aspose.Cells;
using Senparc.CO2NET.Extensions;
using SharePint.Code;
using SharePint.Code.PublicCommand;
using SharePint.Context;

namespace SharePint.Areas.Manager.Controllers
{   
    /// <summary>
    /// Each action that queries SPContext creates its own context in a using block. Because of
    /// that, no tracked entity lives past one request, and every write path commits inside that
    /// block with one SaveChanges call.
    /// </summary>
    public class WordGradeController : Controller
    {
        /// <summary>
        /// Builds the school-tree management page. The login check runs first. ToolCommand then
        /// resolves the admin and that admin's permission from the same Request, and both go to the
        /// view with the matching cached permission type and the school list.
        /// </summary>
        public ActionResult WordClass()
        {
            using (SPContext db=new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                // FirstOrDefault leaves permissiontypemodel null when no cached permission type
                // has this p_ptid, so the view has to cope with a null value.
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                // The list is ordered by Sort, with ties broken by Id. ToList runs the query now,
                // while the context is open; a deferred query would be enumerated by the view
                // after the using block had disposed the context.
                ViewBag.schools = (from m in db.stu_school orderby m.Sort, m.Id select m).ToList();

                return View();   
            }
            
        }
        //读取学校列表
        public JsonResult UpdateSchools()
        {
            // Returns every school as JSON in Sort-then-Id order for the client to rebuild its
            // list. Because MVC's Json is called without JsonRequestBehavior.AllowGet, a GET
            // request to this action is refused and callers have to POST.
            using (SPContext db = new SPContext())
            {
                IOrderedQueryable<stu_school> schools = from m in db.stu_school orderby m.Sort, m.Id select m;
                // Any and ToList run as two separate queries on the same ordered source. An empty
                // table still produces a jsonback whose data is an empty list, with the flag false
                // and a no-records message, so the client always receives an array.
                return Json(schools.Any() ?
                    new jsonback(true, "ok", schools.ToList()) : new jsonback(false, "暂无记录", schools.ToList()));
            }
        }

        //新增学校界面
        public ActionResult AddSchool()
        {
            // Renders the add-school form. The form needs the list of school areas so the admin
            // can choose the areaId the new school belongs to.
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                // Areas are ordered by Sort and then Id, and are materialised before the context
                // closes so the view can bind its area picker after disposal.
                ViewBag.schoolarea = (from m in db.stu_schoolarea select m).OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList(); ;
                return View();   
            }
            
        }

        //新增学校执行
        public JsonResult AddSchoolAction(int areaid, string name, string allname, string logo, string image, int sort, int ishow)
        {
            // The whole action is gated on AdminActionLogin. When it returns false, nothing is
            // read or written and the client gets the expired-login or no-permission message.
            if (PubVar.AdminActionLogin(Request))
            {
                    // Only name and allname go through the isString check. Logo, image and the
                    // integer fields are stored as posted.
                    if (!ValidataCommand.CreateInstance().isString(name, allname))
                    {
                        return Json(new jsonback(false, "参数违法", null));
                    }
                    using (SPContext db = new SPContext())
                    {

                        // Uniqueness is global across all schools and keyed on AllName alone. Two
                        // schools may share a short Name, but a second school with an existing
                        // AllName is refused with the already-exists message.
                        if (db.stu_school.Count(m => m.AllName == allname) == 0)
                        {
                            // Fields map straight from the parameters: areaid becomes areaId and
                            // ishow becomes IsShow. CreateJson later publishes only the schools
                            // whose IsShow equals 1.
                            db.stu_school.Add(new stu_school()
                            {
                                Name = name,
                                AllName = allname,
                                Logo = logo,
                                Image = image,
                                Sort = sort,
                                areaId=areaid,
                                IsShow=ishow
                            });

                            // SaveChanges returns the number of rows written, which is 1 for a
                            // successful insert. A result of zero or less is reported as a failed
                            // add instead of throwing.
                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "添加失败", null)
                                : new jsonback(true, "添加成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已存在", null));
                        }
                    }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
            
        }

        //编辑学校界面
        public ActionResult EditSchool(int id)
        {
            // Shows the edit form for one school. A missing id redirects to the admin error page
            // instead of rendering an empty form.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                stu_school model = db.stu_school.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    // The area list is loaded only when the school exists, so the error redirect
                    // does no extra query.
                    ViewBag.schoolarea= (from m in db.stu_schoolarea select m).OrderBy(m => m.Sort).ThenBy(m => m.Id).ToList();
                    return View(model);
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //编辑学校执行
        public JsonResult EditSchoolAction(int id, int areaid, string name, string allname, string logo, string image, int sort, int ishow)
        {
            // Updates a school. The order of checks is login, then name validation, then the
            // AllName clash check, and only then whether the record exists. A missing id whose
            // allname matches another school therefore reports the duplicate message, not the
            // not-found one.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name, allname))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    // The m.Id != id term keeps the school from clashing with itself. Saving a
                    // school with its own current AllName passes, while taking the AllName of
                    // school 7 while editing school 3 is refused.
                    if (db.stu_school.Count(m => m.AllName == allname && m.Id != id) == 0)
                    {
                        stu_school model = db.stu_school.FirstOrDefault(m => m.Id == id);
                        if (model != null)
                        {
                            model.Name = name;
                            model.AllName = allname;
                            model.Logo = logo;
                            model.Image = image;
                            model.Sort = sort;
                            model.areaId = areaid;
                            model.IsShow = ishow;

                            // Entity Framework writes only properties whose values changed. If the
                            // admin resubmits identical values, SaveChanges returns 0 and the
                            // client is told the record was not modified, even though nothing went
                            // wrong.
                            return Json(db.SaveChanges()<=0
                                ? new jsonback(false, "记录未修改", null)
                                : new jsonback(true, "记录修改成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录不存在", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录已存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }

          
        }

        //删除学校
        public JsonResult DelSchool(int id)
        {
            // Deletes a school and everything beneath it: colleges, professions, subjects, subject
            // classes and the web_word records under each class. Every removal is only staged
            // until the single SaveChanges at the end.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db=new SPContext())
                {
                    stu_school model = db.stu_school.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {

                        #region 删除学院
                        // Each foreach over an IQueryable runs its own database query. Any()
                        // before the loop is a further query and only skips an empty loop.
                        IQueryable<stu_college> colleges = db.stu_college.Where(m => m.SchoolId == id);
                        if (colleges.Any())
                        {
                            foreach (var college in colleges)
                            {
                                #region 删除专业
                                // Child queries at every level filter on the whole chain of parent
                                // ids seen so far. A profession is matched only when both its
                                // CollegeId and its SchoolId point to this branch.
                                IQueryable<stu_profession> professions = db.stu_profession.Where(m => m.CollegeId == college.Id && m.SchoolId == id);
                                if (professions.Any())
                                {
                                    foreach (var profession in professions)
                                    {
                                        #region 删除科目
                                        IQueryable<stu_subject> subjects = db.stu_subject.Where(m => m.ProfessionId == profession.Id && m.CollegeId == college.Id && m.SchoolId == id);
                                        if (subjects.Any())
                                        {
                                            foreach (var subject in subjects)
                                            {
                                                #region 删除科目小类
                                                // Subject classes must match all four ancestor ids:
                                                // subject, profession, college and school.
                                                IQueryable<stu_subject_class> classes = db.stu_subject_class.Where(m => m.SubjectId == subject.Id && m.ProfessionId == profession.Id && m.CollegeId == college.Id && m.SchoolId == id);
                                                if (classes.Any())
                                                {
                                                    foreach (var subjectClass in classes)
                                                    {
                                                        #region 删除印文
                                                        // Word records are matched on all five ids. A
                                                        // web_word whose ancestor ids do not match the chain
                                                        // being walked is not removed.
                                                        IQueryable<web_word> words = db.web_word.Where(m => m.SubjectClassId == subjectClass.Id && m.SubjectId == subject.Id && m.ProfessionId == profession.Id && m.CollegeId == college.Id && m.SchoolId == id);
                                                        if (words.Any())
                                                        {
                                                            foreach (var dt in words)
                                                            {
                                                                db.web_word.Remove(dt);
                                                            }
                                                        }
                                                        #endregion

                                                        // The class is staged for removal after its word
                                                        // records, so the words go out in the same batch as
                                                        // their parent.
                                                        db.stu_subject_class.Remove(subjectClass);
                                                    }
                                                    
                                                }
                                                #endregion

                                                db.stu_subject.Remove(subject);
                                            }
                                            
                                        }
                                        #endregion

                                        db.stu_profession.Remove(profession);
                                    }
                                }
                                #endregion

                                db.stu_college.Remove(college);
                            }
                        }
                        #endregion

                        // Staging the school itself last completes the set, and SaveChanges
                        // commits all removals together. Suppose the school has 1 college, 2
                        // professions, 2 subjects, 4 classes and 12 words: 22 entities are
                        // deleted, and the call returns 22.
                        db.stu_school.Remove(model);
                        // Any positive count counts as success, so the message says the record and
                        // all related records were deleted. That message comes from the count
                        // being above zero, not from a check of each level.
                        return Json(db.SaveChanges() <= 0
                            ? new jsonback(false, "记录删除失败", null)
                            : new jsonback(true, "该记录及相关全部记录删除成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录不存在", null));
                    }
                }


            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }


        //读取学院列表
        public JsonResult UpdateColleges(int id)
        {
            // Returns the colleges of school id, ordered by Sort and then Id. The success flag is
            // false when the school has none, and the data is then an empty list.
            using (SPContext db = new SPContext())
            {
                IOrderedQueryable<stu_college> colleges =
                    from m in db.stu_college where m.SchoolId == id orderby m.Sort, m.Id select m;
                return Json(colleges.Any() ?
                    new jsonback(true, "ok", colleges.ToList()) : new jsonback(false, "暂无记录", colleges.ToList()));
            }
        }

        //新增学院界面
        public ActionResult AddCollege(int id)
        {
            // Builds the add-college form. sid carries the parent school id into the form, which
            // posts it back to AddCollegeAction. The school name is looked up through PubVar for
            // display only.
            PubVar.AdminViewLogin(Request);
            ViewBag.sid = id;
            ViewBag.SchoolName = PubVar.GetSchoolName(id);
            return View();
        }

        //新增学院执行
        public JsonResult AddCollegeAction(int sid, string name, string allname, string logo, string image, int sort)
        {
            // Creates a college under school sid after the same login and name checks used for
            // schools.
            if (PubVar.AdminActionLogin(Request))
            {
                
                    if (!ValidataCommand.CreateInstance().isString(name, allname))
                    {
                        return Json(new jsonback(false, "参数违法", null));
                    }
                    using (SPContext db = new SPContext())
                    {

                        // AllName uniqueness is scoped to one school. Two schools may each have a
                        // college with the same AllName, but one school cannot have it twice.
                        if (db.stu_college.Count(m => m.AllName == allname && m.SchoolId==sid) == 0)
                        {
                            // SchoolId is copied from the posted sid. The college is linked to
                            // whatever school id the form sends.
                            db.stu_college.Add(new stu_college()
                            {
                                SchoolId=sid,
                                Name = name,
                                AllName = allname,
                                Logo = logo,
                                Image = image,
                                Sort = sort
                            });

                            // An insert writes one row, so a count of zero or less is reported as
                            // a failed add.
                            return Json(db.SaveChanges()<=0
                                ? new jsonback(false, "添加失败", null)
                                : new jsonback(true, "添加成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已添加", null));
                        }
                    }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //编辑学院界面
        public ActionResult EditCollege(int id)
        {
            // Shows the edit form for one college, or redirects to the admin error page when the
            // id is unknown.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                stu_college model = db.stu_college.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    return View(model);
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //编辑学院执行
        public JsonResult EditCollegeAction(int id, string name, string allname, string logo, string image, int sort)
        {
            // Updates a college. This method loads the record before the clash check, because the
            // scope of the check needs the college's own SchoolId.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name, allname))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    stu_college model = db.stu_college.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        // The clash check looks for another college in the same school with the
                        // requested AllName. Excluding the college's own id lets an unchanged
                        // AllName pass.
                        if (db.stu_college.Count(m => m.AllName == allname && m.SchoolId == model.SchoolId && m.Id != id) == 0)
                        {
                            // SchoolId is not among the assigned fields, so an edit cannot move a
                            // college to another school.
                            model.Name = name;
                            model.AllName = allname;
                            model.Logo = logo;
                            model.Image = image;
                            model.Sort = sort;

                            // Resubmitting identical values makes SaveChanges return 0, which is
                            // reported as not modified.
                            return Json(db.SaveChanges()<=0
                                ? new jsonback(false, "记录未修改", null)
                                : new jsonback(true, "记录修改成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已存在", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }

        }

        //删除学院
        public JsonResult DelCollege(int id)
        {
            // Deletes a college with its professions, subjects, subject classes and web_word
            // records. Every removal is staged and then committed in one SaveChanges.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db = new SPContext())
                {
                    stu_college model = db.stu_college.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {

                        #region 删除专业
                        // The professions are selected by CollegeId alone. The subject, class and
                        // word queries below add the ancestor ids collected as the loops go
                        // deeper.
                        IQueryable<stu_profession> professions = db.stu_profession.Where(m => m.CollegeId == id);
                        if (professions.Any())
                        {
                            foreach (var profession in professions)
                            {
                                #region 删除科目
                                IQueryable<stu_subject> subjects = db.stu_subject.Where(m => m.ProfessionId == profession.Id && m.CollegeId==id);
                                if (subjects.Any())
                                {
                                    foreach (var subject in subjects)
                                    {
                                        #region 删除科目小类
                                        IQueryable<stu_subject_class> classes = db.stu_subject_class.Where(m => m.SubjectId == subject.Id && m.ProfessionId == profession.Id && m.CollegeId == id);
                                        if (classes.Any())
                                        {
                                            foreach (var subjectClass in classes)
                                            {
                                                #region 删除印文
                                                // Word records must match the class, the subject,
                                                // the profession and this college. The school id is
                                                // not part of the filter at this depth.
                                                IQueryable<web_word> words = db.web_word.Where(m => m.SubjectClassId == subjectClass.Id && m.SubjectId == subject.Id && m.ProfessionId == profession.Id && m.CollegeId == id);
                                                if (words.Any())
                                                {
                                                    foreach (var dt in words)
                                                    {
                                                        db.web_word.Remove(dt);
                                                    }
                                                }
                                                #endregion

                                                db.stu_subject_class.Remove(subjectClass);
                                            }
                                            
                                        }
                                        #endregion

                                        db.stu_subject.Remove(subject);
                                    }
                                    
                                }
                                #endregion

                                db.stu_profession.Remove(profession);
                            }
                            
                        }
                        #endregion

                        // The college itself is staged last, and the returned count includes every
                        // descendant removed in the same save.
                        db.stu_college.Remove(model);
                        return Json(db.SaveChanges() <= 0
                            ? new jsonback(false, "记录删除失败", null)
                            : new jsonback(true, "该记录及相关全部记录删除成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录不存在", null));
                    }
                }


            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }


        //读取专业列表
        public JsonResult UpdateProfessions(int id)
        {
            // Returns the professions of college id, ordered by Sort and then Id. An empty result
            // comes back with the flag false and an empty list.
            using (SPContext db = new SPContext())
            {
                IOrderedQueryable<stu_profession> professions =
                    from m in db.stu_profession where m.CollegeId == id orderby m.Sort, m.Id select m;
                return Json(professions.Any() ?
                    new jsonback(true, "ok", professions.ToList()) : new jsonback(false, "暂无记录", professions.ToList()));
            }
        }

        //新增专业界面
        public ActionResult AddProfession(int id)
        {
            // Builds the add-profession form. The form cannot be shown without a real parent
            // college, because the college supplies the school name and its own AllName for the
            // breadcrumb values in ViewBag.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                stu_college model = db.stu_college.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    // cid is the parent college id. The form posts it back as
                    // AddProfessionAction's cid.
                    ViewBag.cid = id;
                    ViewBag.SchoolName = PubVar.GetSchoolName(model.SchoolId);
                    ViewBag.CollegeName = model.AllName;
                    return View();
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //新增专业执行
        public JsonResult AddProfessionAction(int cid, string name, string allname, string logo, string image, int sort)
        {
            // Creates a profession under college cid. SchoolId is copied from the parent college,
            // so the new row's ancestor ids always match an existing college.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name, allname))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    // A missing parent college ends the request with the parent-not-found message
                    // before any duplicate check runs.
                    stu_college model = db.stu_college.FirstOrDefault(m => m.Id == cid);
                    if (model != null)
                    {
                        // AllName must be unique among the professions of this one college.
                        if (db.stu_profession.Count(m => m.AllName == allname && m.CollegeId == cid) == 0)
                        {
                            db.stu_profession.Add(new stu_profession()
                            {
                                SchoolId = model.SchoolId,
                                CollegeId = cid,
                                Name = name,
                                AllName = allname,
                                Logo = logo,
                                Image = image,
                                Sort = sort
                            });

                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "添加失败", null)
                                : new jsonback(true, "添加成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已添加", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "上级记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //编辑专业界面
        public ActionResult EditProfession(int id)
        {
            // Shows the edit form for one profession, or redirects to the error page when the id
            // is unknown.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                stu_profession model = db.stu_profession.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    return View(model);
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //编辑专业执行
        public JsonResult EditProfessionAction(int id, string name, string allname, string logo, string image, int sort)
        {
            // Updates a profession after the login and name checks. The record is loaded first
            // because its SchoolId and CollegeId scope the clash check.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name, allname))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    stu_profession model = db.stu_profession.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        // A clash means another profession under the same school and college with
                        // this AllName. Excluding the profession's own id lets its current name
                        // pass.
                        if (db.stu_profession.Count(m => m.AllName == allname && m.SchoolId == model.SchoolId && m.CollegeId == model.CollegeId && m.Id != id) == 0)
                        {
                            // Only the display fields change here. SchoolId and CollegeId stay
                            // fixed, so the ancestor ids held by this profession's subjects and
                            // classes still match after the edit.
                            model.Name = name;
                            model.AllName = allname;
                            model.Logo = logo;
                            model.Image = image;
                            model.Sort = sort;

                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "记录未修改", null)
                                : new jsonback(true, "记录修改成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已存在", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }

        }

        //删除专业
        public JsonResult DelProfession(int id)
        {
            // Deletes a profession with its subjects, their classes and the web_word records under
            // those classes. Every removal is committed in one SaveChanges.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db = new SPContext())
                {
                    stu_profession model = db.stu_profession.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {

                        #region 删除科目
                        IQueryable<stu_subject> subjects = db.stu_subject.Where(m => m.ProfessionId == id);
                        if (subjects.Any())
                        {
                            foreach (var subject in subjects)
                            {
                                #region 删除科目小类
                                // Subject classes are matched on the subject and on this
                                // profession id. The college and school ids are not part of the
                                // filter at this depth.
                                IQueryable<stu_subject_class> classes = db.stu_subject_class.Where(m => m.SubjectId == subject.Id && m.ProfessionId == id);
                                if (classes.Any())
                                {
                                    foreach (var subjectClass in classes)
                                    {
                                        #region 删除印文
                                        // Word records must match the class, the subject and this
                                        // profession.
                                        IQueryable<web_word> words = db.web_word.Where(m => m.SubjectClassId == subjectClass.Id && m.SubjectId == subject.Id && m.ProfessionId == id);
                                        if (words.Any())
                                        {
                                            foreach (var dt in words)
                                            {
                                                db.web_word.Remove(dt);
                                            }
                                        }
                                        #endregion

                                        db.stu_subject_class.Remove(subjectClass);
                                    }
                                    
                                }
                                #endregion

                                db.stu_subject.Remove(subject);
                            }
                            
                        }
                        #endregion

                        // The profession is staged last, and the success message depends only on
                        // SaveChanges writing at least one row.
                        db.stu_profession.Remove(model);
                        return Json(db.SaveChanges() <= 0
                            ? new jsonback(false, "记录删除失败", null)
                            : new jsonback(true, "该记录及相关全部记录删除成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录不存在", null));
                    }
                }


            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //读取科目列表
        public JsonResult UpdateSubjects(int id)
        {
            // Returns the subjects of profession id, ordered by Sort and then Id. The flag is
            // false and the data an empty list when there are none.
            using (SPContext db = new SPContext())
            {
                IOrderedQueryable<stu_subject> subjects =
                    from m in db.stu_subject where m.ProfessionId == id orderby m.Sort, m.Id select m;
                return Json(subjects.Any() ?
                    new jsonback(true, "ok", subjects.ToList()) : new jsonback(false, "暂无记录", subjects.ToList()));
            }
        }

        //新增科目界面
        public ActionResult AddSubject(int id)
        {
            // Builds the add-subject form. It needs an existing profession, whose SchoolId and
            // CollegeId are resolved to names through PubVar for display.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                stu_profession model = db.stu_profession.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    // pid carries the parent profession id into the form for AddSubjectAction.
                    ViewBag.pid = id;
                    ViewBag.SchoolName = PubVar.GetSchoolName(model.SchoolId);
                    ViewBag.CollegeName = PubVar.GetCollegeName(model.CollegeId);
                    ViewBag.ProfessionName = model.AllName;
                    return View();
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //新增科目执行
        public JsonResult AddSubjectAction(int pid, string name, string allname, string logo, string image, int sort)
        {
            // Creates a subject under profession pid. SchoolId and CollegeId are inherited from
            // that profession rather than posted by the form.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name, allname))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    stu_profession model = db.stu_profession.FirstOrDefault(m => m.Id == pid);
                    if (model != null)
                    {
                        // AllName uniqueness is checked within the parent's profession, college
                        // and school together, which are the ids the new row will carry.
                        if (db.stu_subject.Count(m => m.AllName == allname && m.ProfessionId == pid && m.CollegeId == model.CollegeId && m.SchoolId==model.SchoolId) == 0)
                        {
                            db.stu_subject.Add(new stu_subject()
                            {
                                SchoolId = model.SchoolId,
                                CollegeId = model.CollegeId,
                                ProfessionId = pid,
                                Name = name,
                                AllName = allname,
                                Logo = logo,
                                Image = image,
                                Sort = sort
                            });

                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "添加失败", null)
                                : new jsonback(true, "添加成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已添加", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "上级记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //编辑科目界面
        public ActionResult EditSubject(int id)
        {
            // Shows the edit form for one subject, or redirects to the error page when the id is
            // unknown.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                stu_subject model = db.stu_subject.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    return View(model);
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //编辑科目执行
        public JsonResult EditSubjectAction(int id, string name, string allname, string logo, string image, int sort)
        {
            // Updates a subject's display fields. Its four ancestor ids scope the clash check and
            // are left unchanged.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name, allname))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    stu_subject model = db.stu_subject.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        // A clash means another subject under the same profession, school and
                        // college with this AllName. The subject's own id is excluded from the
                        // count.
                        if (db.stu_subject.Count(m => m.AllName == allname && m.ProfessionId == model.ProfessionId && m.SchoolId == model.SchoolId && m.CollegeId == model.CollegeId && m.Id != id) == 0)
                        {
                            model.Name = name;
                            model.AllName = allname;
                            model.Logo = logo;
                            model.Image = image;
                            model.Sort = sort;

                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "记录未修改", null)
                                : new jsonback(true, "记录修改成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已存在", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }

        }

        //删除科目
        public JsonResult DelSubject(int id)
        {
            // Deletes a subject, its subject classes and the web_word records under those classes
            // in one SaveChanges.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db = new SPContext())
                {
                    stu_subject model = db.stu_subject.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {

                        #region 删除科目小类
                        // The classes are selected by SubjectId alone. The word query below also
                        // requires this subject id.
                        IQueryable<stu_subject_class> classes = db.stu_subject_class.Where(m => m.SubjectId == id);
                        if (classes.Any())
                        {
                            foreach (var subjectClass in classes)
                            {
                                #region 删除印文
                                IQueryable<web_word> words = db.web_word.Where(m => m.SubjectClassId == subjectClass.Id && m.SubjectId == id);
                                if (words.Any())
                                {
                                    foreach (var dt in words)
                                    {
                                        db.web_word.Remove(dt);
                                    }
                                }
                                #endregion

                                db.stu_subject_class.Remove(subjectClass);
                            }
                            
                        }
                        #endregion


                        // The subject is staged last, and the delete count covers the subject, its
                        // classes and their words.
                        db.stu_subject.Remove(model);
                        return Json(db.SaveChanges() <= 0
                            ? new jsonback(false, "记录删除失败", null)
                            : new jsonback(true, "该记录及相关全部记录删除成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录不存在", null));
                    }
                }


            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //读取科目小类小列表
        public JsonResult UpdateSubjectClasses(int id)
        {
            // Returns the classes of subject id, ordered by Sort and then Id. The flag is false
            // and the data an empty list when the subject has none.
            using (SPContext db = new SPContext())
            {
                IOrderedQueryable<stu_subject_class> classes =
                    from m in db.stu_subject_class where m.SubjectId == id orderby m.Sort, m.Id select m;
                return Json(classes.Any() ?
                    new jsonback(true, "ok", classes.ToList()) : new jsonback(false, "暂无记录", classes.ToList()));
            }
        }

        //新增科目小类界面
        public ActionResult AddSubjectClass(int id)
        {
            // Builds the add-subject-class form. The parent subject supplies all three ancestor
            // names, looked up through PubVar, plus its own AllName.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                stu_subject model =
                    db.stu_subject.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    // Here sid is the parent subject id, not a school id. AddSubjectClassAction
                    // reads it back under the same name.
                    ViewBag.sid = id;
                    ViewBag.SchoolName = PubVar.GetSchoolName(model.SchoolId);
                    ViewBag.CollegeName = PubVar.GetCollegeName(model.CollegeId);
                    ViewBag.ProfessionName = PubVar.GetProfessionName(model.ProfessionId);
                    ViewBag.SubjectName = model.AllName;
                    return View();
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //新增科目小类执行
        public JsonResult AddSubjectClassAction(int sid, string name, string allname, string logo, string image, int sort)
        {
            // Creates a subject class under subject sid. All four ancestor ids are copied from the
            // subject record.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name, allname))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    stu_subject subject = db.stu_subject.FirstOrDefault(m => m.Id == sid);
                    if (subject != null)
                    {
                        // Duplicates are checked by AllName within the full ancestor chain of the
                        // parent subject.
                        if (db.stu_subject_class.Count(m => m.AllName == allname && m.SubjectId == sid && m.ProfessionId == subject.ProfessionId && m.CollegeId == subject.CollegeId && m.SchoolId == subject.SchoolId) == 0)
                        {
                            db.stu_subject_class.Add(new stu_subject_class()
                            {
                                SchoolId = subject.SchoolId,
                                CollegeId = subject.CollegeId,
                                ProfessionId = subject.ProfessionId,
                                SubjectId = sid,
                                Name = name,
                                AllName = allname,
                                Logo = logo,
                                Image = image,
                                Sort = sort
                            });

                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "添加失败", null)
                                : new jsonback(true, "添加成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已添加", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "上级记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //编辑科目小类界面
        public ActionResult EditSubjectClass(int id)
        {
            // Shows the edit form for one subject class, or redirects to the error page when the
            // id is unknown.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                stu_subject_class model = db.stu_subject_class.FirstOrDefault(m => m.Id == id);
                if (model != null)
                {
                    return View(model);
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //编辑科目小类执行
        public JsonResult EditSubjectClassAction(int id, string name, string allname, string logo, string image, int sort)
        {
            // Updates a subject class's display fields. The ancestor ids stay fixed and scope the
            // clash check.
            if (PubVar.AdminActionLogin(Request))
            {

                if (!ValidataCommand.CreateInstance().isString(name, allname))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    stu_subject_class model = db.stu_subject_class.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        // A clash means another class with this AllName under the same subject,
                        // profession, school and college. The class's own id is excluded from the
                        // count.
                        if (db.stu_subject_class.Count(m => m.AllName == allname && m.SubjectId == model.SubjectId && m.ProfessionId == model.ProfessionId && m.SchoolId == model.SchoolId && m.CollegeId == model.CollegeId && m.Id != id) == 0)
                        {
                            model.Name = name;
                            model.AllName = allname;
                            model.Logo = logo;
                            model.Image = image;
                            model.Sort = sort;

                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "记录未修改", null)
                                : new jsonback(true, "记录修改成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已存在", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }

        }

        //删除科目小类
        public JsonResult DelSubjectClass(int id)
        {
            // Deletes one subject class and its web_word records in a single SaveChanges.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db = new SPContext())
                {
                    stu_subject_class model = db.stu_subject_class.FirstOrDefault(m => m.Id == id);
                    if (model != null)
                    {
                        #region 删除印文
                        // Here the word records are matched on SubjectClassId alone, without the
                        // ancestor ids used by the deeper cascades.
                        IQueryable<web_word> words = db.web_word.Where(m => m.SubjectClassId == id);
                        if (words.Any())
                        {
                            foreach (var dt in words)
                            {
                                db.web_word.Remove(dt);
                            }
                        }
                        #endregion

                        db.stu_subject_class.Remove(model);
                        return Json(db.SaveChanges() <= 0
                            ? new jsonback(false, "记录删除失败", null)
                            : new jsonback(true, "该记录及相关全部记录删除成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //生成默认的科目小类
        public JsonResult CreateSubjectClass()
        {
            // Gives every subject the four default subject classes and skips any default that
            // already exists. Running it a second time adds nothing and counts every default as
            // already existing.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db = new SPContext())
                {
                    // All subjects are visited in ascending Id order, with no filter on school or
                    // visibility.
                    IOrderedQueryable<stu_subject> subjects = from m in db.stu_subject orderby m.Id ascending select m;
                    if (subjects.Any())
                    {
                        // success counts the classes staged for insert, and error counts the
                        // defaults found already present. Each subject adds exactly four to their
                        // total.
                        int success = 0;
                        int error = 0;

                        foreach (var subject in subjects)
                        {
                            // Existence is tested by Name together with all four ancestor ids,
                            // against rows already saved in the database. Rows staged in this loop
                            // are not yet visible to Count, but each subject asks for four
                            // different names, so nothing is queued twice.
                            if (db.stu_subject_class.Count(m => m.Name=="经典考卷" && m.SchoolId==subject.SchoolId && m.CollegeId==subject.CollegeId && m.ProfessionId==subject.ProfessionId && m.SubjectId==subject.Id)==0)
                            {
                                // The first default has Sort 1 and the p1 logo. The others follow
                                // as Sort 2, 3 and 4 with the matching p2 to p4 logos, which sets
                                // their order in the Sort-then-Id listings.
                                db.stu_subject_class.Add(new stu_subject_class()
                                {
                                    SchoolId = subject.SchoolId,
                                    CollegeId = subject.CollegeId,
                                    ProfessionId = subject.ProfessionId,
                                    SubjectId=subject.Id,
                                    Name = "经典考卷",
                                    AllName = "经典考卷",
                                    Logo = "/Assets/web/img/default/p1.png",
                                    Image = "",
                                    Sort = 1,
                                });
                                success++;
                            }else{error++;}

                            // The second default is checked and queued in the same way as the
                            // first.
                            if (db.stu_subject_class.Count(m => m.Name=="精品课件" && m.SchoolId==subject.SchoolId && m.CollegeId==subject.CollegeId && m.ProfessionId==subject.ProfessionId && m.SubjectId==subject.Id)==0)
                            {
                                db.stu_subject_class.Add(new stu_subject_class()
                                {
                                    SchoolId = subject.SchoolId,
                                    CollegeId = subject.CollegeId,
                                    ProfessionId = subject.ProfessionId,
                                    SubjectId=subject.Id,
                                    Name = "精品课件",
                                    AllName = "精品课件",
                                    Logo = "/Assets/web/img/default/p2.png",
                                    Image = "",
                                    Sort = 2,
                                });
                                success++;
                            }else{error++;}

                            // The third default is checked and queued in the same way.
                            if (db.stu_subject_class.Count(m => m.Name=="学霸笔记" && m.SchoolId==subject.SchoolId && m.CollegeId==subject.CollegeId && m.ProfessionId==subject.ProfessionId && m.SubjectId==subject.Id)==0)
                            {
                                db.stu_subject_class.Add(new stu_subject_class()
                                {
                                    SchoolId = subject.SchoolId,
                                    CollegeId = subject.CollegeId,
                                    ProfessionId = subject.ProfessionId,
                                    SubjectId=subject.Id,
                                    Name = "学霸笔记",
                                    AllName = "学霸笔记",
                                    Logo = "/Assets/web/img/default/p3.png",
                                    Image = "",
                                    Sort = 3,
                                });
                                success++;
                            }else{error++;}

                            // The fourth default is checked and queued in the same way.
                            if (db.stu_subject_class.Count(m => m.Name=="其他内容" && m.SchoolId==subject.SchoolId && m.CollegeId==subject.CollegeId && m.ProfessionId==subject.ProfessionId && m.SubjectId==subject.Id)==0)
                            {
                                db.stu_subject_class.Add(new stu_subject_class()
                                {
                                    SchoolId = subject.SchoolId,
                                    CollegeId = subject.CollegeId,
                                    ProfessionId = subject.ProfessionId,
                                    SubjectId=subject.Id,
                                    Name = "其他内容",
                                    AllName = "其他内容",
                                    Logo = "/Assets/web/img/default/p4.png",
                                    Image = "",
                                    Sort = 4,
                                });
                                success++;
                            }else{error++;}
                        }

                        // All queued classes are inserted by this one call. Its return value is
                        // not read, so the message below reports the queued counts, not the number
                        // of rows written.
                        db.SaveChanges();
                        // With 3 subjects where one already has the first default, 11 classes are
                        // queued and 1 is counted as existing. The message then reports 11 created
                        // and 1 already present.
                        return Json(new jsonback(true,
                            string.Format("成功创建{0}条记录，已存在{1}条记录。", success, error), null));


                    }
                    else
                    {
                        // An empty subject table ends the request with the flag false and no
                        // writes.
                        return Json(new jsonback(false, "科目不存在，无法批量生成科目小类", null));
                    }
                }

            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //生成json模型
        public JsonResult CreateJson()
        {
            // Rebuilds the public school JSON file from the database and then notifies two remote
            // endpoints. The admin gets success only when the file write succeeds.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db = new SPContext())
                {
                    // pdefault is the catch-all profession, id 0 with the name 其他. The same object
                    // instance is appended to every college's profession list below.
                    var pdefault = new ProfessionInfo()
                    {
                        id = 0,
                        name = "其他"
                    };
                    List<ProfessionInfo> pcs = new List<ProfessionInfo>(){
                        pdefault
                    };
                    // cdefault is the catch-all college, id 0. Its profession list holds only
                    // pdefault, and it is appended to every school.
                    var cdefault = new CollegeInfo()
                    {
                        id = 0,
                        name = "其他",
                        professions = pcs
                    };
                    List<CollegeInfo> ccs = new List<CollegeInfo>() {
                        cdefault
                    };




                    // Only schools whose IsShow equals 1 are published. They are ordered by Sort
                    // alone, so ties keep whatever order the database returns.
                    IOrderedQueryable<stu_school> schools = from m in db.stu_school where m.IsShow==1 orderby m.Sort ascending select m;
                    List<SchoolInfo> sc = new List<SchoolInfo>();
                    if (schools.Any())
                    {
                        foreach (var school in schools)
                        {
                            // Colleges and professions are ordered by Sort alone, without the Id
                            // tiebreak used by the list endpoints.
                            IOrderedQueryable<stu_college> colleges = from m in db.stu_college where m.SchoolId == school.Id orderby m.Sort ascending select m;
                            List<CollegeInfo> cc = new List<CollegeInfo>();
                            if (colleges.Any())
                            {
                                foreach (var college in colleges)
                                {
                                    IOrderedQueryable<stu_profession> professions = from m in db.stu_profession where m.CollegeId == college.Id orderby m.Sort ascending select m;
                                    List<ProfessionInfo> pc = new List<ProfessionInfo>();
                                    if (professions.Any())
                                    {
                                        foreach (var profession in professions)
                                        {
                                            // The published name is the short Name, not AllName.
                                            pc.Add(new ProfessionInfo() { id = profession.Id, name = profession.Name });
                                        }
                                    }

                                    // Each college's list ends with the catch-all profession. A
                                    // college with professions P1 and P2 is published as P1, P2
                                    // and then 其他 with id 0.
                                    pc.Add(pdefault);
                                    cc.Add(new CollegeInfo() { id = college.Id, name = college.Name, professions = pc });
                                }

                            }
                            // Each school's list ends with the catch-all college, even when the
                            // school has no colleges, so every school offers at least one choice.
                            cc.Add(cdefault);
                            sc.Add(new SchoolInfo() { id = school.Id, name = school.Name, colleges = cc });
                        }
                    }
                    // A catch-all school with id 0 always closes the list. An empty or fully
                    // hidden school table therefore still produces one school entry.
                    sc.Add(new SchoolInfo() { id = 0, name = "其他", colleges = ccs });
                    aa<bool, string, List<SchoolInfo>> sobj = new aa<bool, string, List<SchoolInfo>>(true, "SUCCESS", sc);

                    // The wrapper is serialized with the ToJson extension method, and the result
                    // is written to the file below.
                    string JsonStr = sobj.ToJson();


                    // FilesHelper.Write reports the result of writing the file under ~/Json. On
                    // false the method skips the notifications and answers with the file-in-use
                    // message.
                    if (FilesHelper.Write(Server.MapPath("~/Json/school.json"), JsonStr, null))
                    {
                        #region 推送微信小程序更新
                        CsharpHttpHelper.HttpHelper httpmanager=new CsharpHttpHelper.HttpHelper();
                        CsharpHttpHelper.HttpItem itemWX=new CsharpHttpHelper.HttpItem()
                        {
                            URL = "https://wechatprint.api.example/Notify/GetSchoolJson",
                            Method = "GET"
                        };
                        // A plain GET without a body asks the first endpoint to fetch the new
                        // data. The response body is logged only when the status is 200 OK.
                        CsharpHttpHelper.HttpResult wxResult = httpmanager.GetHtml(itemWX);
                        if (wxResult.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("微信小程序学校信息同步{0}", wxResult.Html));
                        }


                        // The second endpoint is notified with a separate HttpHelper and the same
                        // GET pattern, after the first call returns.
                        CsharpHttpHelper.HttpHelper httpmanager2 = new CsharpHttpHelper.HttpHelper();
                        CsharpHttpHelper.HttpItem itemQQ = new CsharpHttpHelper.HttpItem()
                        {
                            URL = "https://qqprint.api.example/Notify/GetSchoolJson",
                            Method = "GET"
                        };
                        CsharpHttpHelper.HttpResult qqResult = httpmanager2.GetHtml(itemQQ);
                        if (qqResult.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            FileCommand.CreateInstance().WriteLog(ErrorType.其他, string.Format("QQ小程序学校信息同步{0}", qqResult.Html));
                        }
                        #endregion

                        // Success is returned once the file is written, whatever the status codes
                        // of the two notifications were.
                        return Json(new jsonback(true, "数据文件生成成功", null));
                    }
                    return Json(new jsonback(false, "文件正在使用中，请稍后再试！", null));

                }

            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }
        //印文数据列表
        public ActionResult WordData()
        {
            // Builds the word statistics page. It carries the same admin and permission data as
            // WordClass plus every school and every web_word record.
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                ViewBag.schools = (from m in db.stu_school orderby m.Sort, m.Id select m).ToList();

                // The whole web_word table is loaded into memory for the view to tally, with no
                // filter or paging.
                ViewBag.words = (from m in db.web_word select m).ToList();
                return View();
            }
        }
        //数据表操作导出操作
        public void DataOutput()
        {
            // Writes directly to the HTTP response instead of returning an ActionResult. The
            // output is either an .xls download or a plain-text file, and the plain-text file is
            // also what an unauthorised caller receives.
            using (SPContext db=new SPContext())
            {
                #region 操作判断
                if (PubVar.AdminActionLogin(Request))
                {
                    #endregion

                    #region 提取所有需要的数据
                    // Every web_word is loaded once, and every count below runs as LINQ to Objects
                    // over this list, so the tallies make no further database queries.
                    List<web_word> words = (from m in db.web_word select m).ToList();
                    List<stu_school> schools = (from m in db.stu_school orderby m.Sort, m.Id select m).ToList();
                    #endregion

                    #region 生成excel表格
                    // With no schools the Excel branch is skipped and the plain-text notice is
                    // sent instead.
                    if (schools.Any())
                    {
                        // The Aspose Cells license is applied before the Workbook is created.
                        AsposeLicenseHelper.SetCellsLicense();

                        // A new Workbook starts with one worksheet, which holds the whole report.
                        Workbook workbook = new Workbook();

                        #region 样式设定
                        //创建一个基本工作表
                        Worksheet sheet = workbook.Worksheets[0];
                        Cells cells = sheet.Cells;
                        //红色数据样式
                        Style RedStyle = workbook.Styles[workbook.Styles.Add()];
                        //水平对齐方式
                        RedStyle.HorizontalAlignment = TextAlignmentType.Center;
                        // RedStyle is used for the per-school summary rows: centred red text in
                        // 10-point type with thin borders, so school totals stand out from the
                        // rows beneath them.
                        RedStyle.Font.Name = "宋体";
                        RedStyle.Font.Size = 10;
                        RedStyle.Font.Color = System.Drawing.Color.Red;
                        RedStyle.IsTextWrapped = true;
                        RedStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                        RedStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                        RedStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                        RedStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

                        //标题样式
                        Style TitleStyle = workbook.Styles[workbook.Styles.Add()];
                        //水平对齐方式
                        TitleStyle.HorizontalAlignment = TextAlignmentType.Center;
                        // TitleStyle is bold 11-point text with wrapping and thin borders, applied
                        // only to header row 0.
                        TitleStyle.Font.Name = "宋体";
                        TitleStyle.Font.Size = 11;
                        TitleStyle.Font.IsBold = true;
                        TitleStyle.IsTextWrapped = true;
                        TitleStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                        TitleStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                        TitleStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                        TitleStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

                        //普通内容样式
                        Style DataStyle = workbook.Styles[workbook.Styles.Add()];
                        //水平对齐方式
                        DataStyle.HorizontalAlignment = TextAlignmentType.Center;
                        // DataStyle is plain 10-point centred text with thin borders, used for the
                        // college, profession and subject rows.
                        DataStyle.Font.Name = "宋体";
                        DataStyle.Font.Size = 10;
                        DataStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                        DataStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                        DataStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                        DataStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                        #endregion

                        #region 填充标题+设置列友善显示宽度
                        //填充标题
                        //设置列友善显示宽度
                        string[] titles = "学校,学院,专业,科目,印文总数量,审核通过数量,待审数量,审核驳回数量,已下架数量".Split(',');
                        // The loop bound of 9 matches the nine comma-separated titles, one per
                        // column from 0 to 8. Adding a title means raising this bound and filling
                        // the new column in every row block below.
                        for (int i = 0; i < 9; i++)
                        {
                            cells[0, i].PutValue(titles[i]);
                            cells[0, i].SetStyle(TitleStyle);
                            // The four name columns, 0 to 3, get width 30.
                            if (i==0 || i==1 || i ==2 || i ==3)
                            {
                                cells.SetColumnWidth(i, 30);
                            }
                            // The five count columns, 4 to 8, get width 15.
                            if (i==4 || i==5 || i ==6 || i ==7 || i ==8)
                            {
                                cells.SetColumnWidth(i, 15);
                            }
                        }
                        #endregion


                        #region 填充数据
                        // l counts the data rows written so far. Row 1 + l is the next free row,
                        // because header row 0 is taken. After a school with 2 colleges, each
                        // holding 1 profession with 1 subject, l has moved from 0 to 7, covering
                        // rows 1 to 7.
                        int l = 0;
                        foreach (var school in schools)
                        {
                            // A school summary row fills only the school column. The college,
                            // profession and subject columns are left as empty strings.
                            cells[1 + l, 0].PutValue(school.AllName);
                            cells[1 + l, 0].SetStyle(RedStyle);
                            cells[1 + l, 1].PutValue("");
                            cells[1 + l, 1].SetStyle(RedStyle);
                            cells[1 + l, 2].PutValue("");
                            cells[1 + l, 2].SetStyle(RedStyle);
                            cells[1 + l, 3].PutValue("");
                            cells[1 + l, 3].SetStyle(RedStyle);
                            // Column 4 counts all words of the school. Columns 5, 6 and 7 count
                            // Flag 1, 0 and 2, matching the approved, pending and rejected
                            // headers, and column 8 counts every Flag of 3 or more.
                            cells[1 + l, 4].PutValue(words.Count(m => m.SchoolId == school.Id));
                            cells[1 + l, 4].SetStyle(RedStyle);
                            cells[1 + l, 5].PutValue(words.Count(m => (m.SchoolId == school.Id && m.Flag==1)));
                            cells[1 + l, 5].SetStyle(RedStyle);
                            cells[1 + l, 6].PutValue(words.Count(m => (m.SchoolId == school.Id && m.Flag==0)));
                            cells[1 + l, 6].SetStyle(RedStyle);
                            cells[1 + l, 7].PutValue(words.Count(m => (m.SchoolId == school.Id && m.Flag==2)));
                            cells[1 + l, 7].SetStyle(RedStyle);
                            cells[1 + l, 8].PutValue(words.Count(m => (m.SchoolId == school.Id &&  m.Flag >= 3)));
                            cells[1 + l, 8].SetStyle(RedStyle);
                            // Each data row is set to height 24.
                            cells.SetRowHeight(1 + l, 24);

                            // l is incremented right after the school row, so the school's
                            // colleges start on the next row.
                            l++;
                            
                            // A null or empty college list from PubVar leaves only the school's
                            // summary row.
                            var colleges = PubVar.GetSchoolColleges(school.Id);
                            if (colleges!=null && colleges.Count>0)
                            {
                                foreach (var college in colleges)
                                {
                                    // Each child row repeats the full ancestor names so the sheet
                                    // can be sorted or filtered without losing context.
                                    cells[1 + l, 0].PutValue(school.AllName);
                                    cells[1 + l, 0].SetStyle(DataStyle);
                                    cells[1 + l, 1].PutValue(college.AllName);
                                    cells[1 + l, 1].SetStyle(DataStyle);
                                    cells[1 + l, 2].PutValue("");
                                    cells[1 + l, 2].SetStyle(DataStyle);
                                    cells[1 + l, 3].PutValue("");
                                    cells[1 + l, 3].SetStyle(DataStyle);
                                    // College tallies match words by CollegeId alone. The school
                                    // id is not part of the filter.
                                    cells[1 + l, 4].PutValue(words.Count(m => m.CollegeId == college.Id));
                                    cells[1 + l, 4].SetStyle(DataStyle);
                                    cells[1 + l, 5].PutValue(words.Count(m => (m.CollegeId == college.Id && m.Flag == 1)));
                                    cells[1 + l, 5].SetStyle(DataStyle);
                                    cells[1 + l, 6].PutValue(words.Count(m => (m.CollegeId == college.Id && m.Flag == 0)));
                                    cells[1 + l, 6].SetStyle(DataStyle);
                                    cells[1 + l, 7].PutValue(words.Count(m => (m.CollegeId == college.Id && m.Flag == 2)));
                                    cells[1 + l, 7].SetStyle(DataStyle);
                                    cells[1 + l, 8].PutValue(words.Count(m => (m.CollegeId == college.Id && m.Flag >= 3)));
                                    cells[1 + l, 8].SetStyle(DataStyle);
                                    cells.SetRowHeight(1 + l, 24);

                                    l++;

                                    // The professions come from PubVar by college id. A null or
                                    // empty result skips straight to the next college.
                                    var professions = PubVar.GetSchoolCollegeProfessions(college.Id);
                                    if (professions!=null && professions.Count>0)
                                    {
                                        foreach (var profession in professions)
                                        {
                                            cells[1 + l, 0].PutValue(school.AllName);
                                            cells[1 + l, 0].SetStyle(DataStyle);
                                            cells[1 + l, 1].PutValue(college.AllName);
                                            cells[1 + l, 1].SetStyle(DataStyle);
                                            cells[1 + l, 2].PutValue(profession.AllName);
                                            cells[1 + l, 2].SetStyle(DataStyle);
                                            cells[1 + l, 3].PutValue("");
                                            cells[1 + l, 3].SetStyle(DataStyle);
                                            // Profession tallies match words by ProfessionId
                                            // alone, with the same flag split into columns 5 to 8.
                                            cells[1 + l, 4].PutValue(words.Count(m => m.ProfessionId == profession.Id));
                                            cells[1 + l, 4].SetStyle(DataStyle);
                                            cells[1 + l, 5].PutValue(words.Count(m => (m.ProfessionId == profession.Id && m.Flag == 1)));
                                            cells[1 + l, 5].SetStyle(DataStyle);
                                            cells[1 + l, 6].PutValue(words.Count(m => (m.ProfessionId == profession.Id && m.Flag == 0)));
                                            cells[1 + l, 6].SetStyle(DataStyle);
                                            cells[1 + l, 7].PutValue(words.Count(m => (m.ProfessionId == profession.Id && m.Flag == 2)));
                                            cells[1 + l, 7].SetStyle(DataStyle);
                                            cells[1 + l, 8].PutValue(words.Count(m => (m.ProfessionId == profession.Id && m.Flag >= 3)));
                                            cells[1 + l, 8].SetStyle(DataStyle);
                                            cells.SetRowHeight(1 + l, 24);

                                            l++;

                                            // A profession's subjects are written right after the
                                            // profession row, which makes each block hierarchical:
                                            // school, then college, then profession, then its
                                            // subjects.
                                            var subjects = PubVar.GetSchoolCollegeProfessionSubjects(profession.Id);
                                            if (subjects!=null && subjects.Count>0)
                                            {
                                                foreach (var subject in subjects)
                                                {
                                                    cells[1 + l, 0].PutValue(school.AllName);
                                                    cells[1 + l, 0].SetStyle(DataStyle);
                                                    cells[1 + l, 1].PutValue(college.AllName);
                                                    cells[1 + l, 1].SetStyle(DataStyle);
                                                    cells[1 + l, 2].PutValue(profession.AllName);
                                                    cells[1 + l, 2].SetStyle(DataStyle);
                                                    cells[1 + l, 3].PutValue(subject.AllName);
                                                    cells[1 + l, 3].SetStyle(DataStyle);
                                                    // Subject tallies match words by SubjectId alone.
                                                    // There is no row level for subject classes.
                                                    cells[1 + l, 4].PutValue(words.Count(m => m.SubjectId == subject.Id));
                                                    cells[1 + l, 4].SetStyle(DataStyle);
                                                    cells[1 + l, 5].PutValue(words.Count(m => (m.SubjectId == subject.Id && m.Flag == 1)));
                                                    cells[1 + l, 5].SetStyle(DataStyle);
                                                    cells[1 + l, 6].PutValue(words.Count(m => (m.SubjectId == subject.Id && m.Flag == 0)));
                                                    cells[1 + l, 6].SetStyle(DataStyle);
                                                    cells[1 + l, 7].PutValue(words.Count(m => (m.SubjectId == subject.Id && m.Flag == 2)));
                                                    cells[1 + l, 7].SetStyle(DataStyle);
                                                    cells[1 + l, 8].PutValue(words.Count(m => (m.SubjectId == subject.Id && m.Flag >= 3)));
                                                    cells[1 + l, 8].SetStyle(DataStyle);
                                                    cells.SetRowHeight(1 + l, 24);

                                                    // The last increment in the nest. The next college
                                                    // or school continues from here.
                                                    l++;

                                                }
                                            }

                                        }
                                    }

                                }
                            }
                            
                        }
                        
                        #endregion

                        // The Aspose Save overload writes the file into the current HttpResponse.
                        System.Web.HttpResponse response = System.Web.HttpContext.Current.Response;
                        // The file name is today's date in yyyy-MM-dd format followed by a fixed
                        // title, URL-encoded as UTF-8 so the non-ASCII part survives the header.
                        // The .xls extension matches the Excel97To2003 save format.
                        workbook.Save(response, HttpUtility.UrlEncode(string.Format("{0:yyyy-MM-dd}学校印文统计详情", DateTime.Now), System.Text.Encoding.UTF8) + ".xls",
                            ContentDisposition.Attachment, new Aspose.Cells.XlsSaveOptions(SaveFormat.Excel97To2003));


                        return;
                    }
                    else
                    {
                        // The notice file is built by hand: the buffer is cleared, GB2312 is set
                        // for both Charset and ContentEncoding so the Chinese text and file name
                        // decode, and the content is sent as a text/plain attachment.
                        Response.Clear();
                        Response.Buffer = true;
                        Response.Charset = "GB2312";
                        Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");
                        Response.ContentEncoding = System.Text.Encoding.GetEncoding("GB2312");
                        Response.ContentType = "text/plain";
                        Response.Write("无数据导出");
                        // Response.End stops the request once the notice has been sent.
                        Response.End();
                        return;
                    }


                    #endregion



                    #region 问题排错
                }
                else
                {
                    // An unauthorised caller gets the same no-data text file as an empty school
                    // table, not a login error.
                    Response.Clear();
                    Response.Buffer = true;
                    Response.Charset = "GB2312";
                    Response.AppendHeader("Content-Disposition", "attachment;filename=无数据导出.txt");
                    Response.ContentEncoding = System.Text.Encoding.GetEncoding("GB2312");
                    Response.ContentType = "text/plain";
                    Response.Write("无数据导出");
                    Response.End();
                }

                #endregion
            }

            
        }

        //素材管理列表界面
        public ActionResult WordFeat()
        {
            // Builds the page for the web_feat tree's root level. It carries the same admin and
            // permission data as WordClass and all web_feat_a rows ordered by sort and then id.
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                admininfo adminmodel = ToolCommand.CreateInstance().ValidataAdmin(Request);
                permissioninfo permissionmodel = ToolCommand.CreateInstance().ValidataRoot(Request, adminmodel);

                ViewBag.adminmodel = adminmodel;
                ViewBag.permissionmodel = permissionmodel;
                ViewBag.permissiontypemodel =
                    WebCache.CreateInstance().Getpermissiontype().FirstOrDefault(c => c.pt_id == permissionmodel.p_ptid);

                ViewBag.fa = (from m in db.web_feat_a orderby m.sort ascending, m.id ascending select m).ToList();
                return View();
            }
        }

        //读取报考列表
        public JsonResult UpdateFeat_As()
        {
            // Returns every web_feat_a row, ordered by sort and then id. The flag is false and the
            // data an empty list when the table is empty.
            using (SPContext db = new SPContext())
            {
                IOrderedQueryable<web_feat_a> fas =
                    from m in db.web_feat_a orderby m.sort ascending, m.id ascending select m;
                return Json(fas.Any() ?
                    new jsonback(true, "ok", fas.ToList()) : new jsonback(false, "暂无记录", fas.ToList()));
            }
        }

        //新增报考界面
        public ActionResult AddFeatA()
        {
            using (new SPContext())
            {
                // The add form needs no lookup data, only the view login check.
                PubVar.AdminViewLogin(Request);

                return View();
            }
        }

        //新增报考执行
        public JsonResult AddFeatA_Action(string name, string logo, string image, int sort, int have, int menu,
            int profession, string code, int vip)
        {
            // Creates a web_feat_a root row. Only name goes through isString; code and the other
            // fields are stored as posted.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    // Root names are unique across the whole web_feat_a table.
                    if (db.web_feat_a.Count(m => m.name == name) == 0)
                    {
                        // The parameters map under different names: image to banner, have to
                        // isHaveSchool, menu to isShowMenu, profession to isShowProfession and vip
                        // to isFreeDown.
                        db.web_feat_a.Add(new web_feat_a()
                        {
                            name = name,
                            logo = logo,
                            banner = image,
                            sort = sort,
                            isHaveSchool = have,
                            isShowMenu = menu,
                            isShowProfession = profession,
                            code = code,
                            isFreeDown = vip
                        });

                        return Json(db.SaveChanges() <= 0
                            ? new jsonback(false, "添加失败", null)
                            : new jsonback(true, "添加成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录已存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //编辑报考界面
        public ActionResult EditFeatA(int id)
        {
            // Shows the edit form for one web_feat_a row, or redirects to the error page when the
            // id is unknown.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                web_feat_a model = db.web_feat_a.FirstOrDefault(m => m.id == id);
                if (model != null)
                {
                    return View(model);
                }
                else 
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //编辑报考执行
        public JsonResult EditFeatA_Action(int id, string name, string logo, string image, int sort, int have, int menu,
            int profession, string code, int vip)
        {
            // Updates a web_feat_a row. As in EditSchoolAction, the name clash check runs before
            // the existence check.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    // The row's own id is excluded, so keeping the current name passes, while
                    // taking another root's name is refused.
                    if (db.web_feat_a.Count(m => m.name == name && m.id != id) == 0)
                    {
                        var model = db.web_feat_a.FirstOrDefault(m => m.id == id);
                        if (model!=null)
                        {
                            model.name = name;
                            model.logo = logo;
                            model.banner = image;
                            model.sort = sort;
                            model.isHaveSchool = have;
                            model.isShowMenu = menu;
                            model.isShowProfession = profession;
                            model.code = code;
                            model.isFreeDown = vip;

                            // Unchanged values make SaveChanges return 0, which is reported as not
                            // modified.
                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "记录未修改", null)
                                : new jsonback(true, "记录修改成功", null));
                        }else{
                            return Json(new jsonback(false, "该记录不存在", null));
                        }
                        
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录已存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //删除报考
        public JsonResult DelFeatA(int id)
        {
            // Deletes a web_feat_a row with its web_feat_b children and their web_feat_c children
            // in one SaveChanges. The cascade here reaches those two levels.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db = new SPContext())
                {
                    web_feat_a model = db.web_feat_a.FirstOrDefault(m => m.id == id);
                    if (model != null)
                    {
                        #region 删除报考B
                        // The children are found through fatherId, which at every level of this
                        // tree holds the parent row's id.
                        IQueryable<web_feat_b> bs = db.web_feat_b.Where(m => m.fatherId == id);
                        if (bs.Any())
                        {
                            foreach (var b in bs)
                            {
                                #region 删除报考C
                                IQueryable<web_feat_c> cs = db.web_feat_c.Where(m => m.fatherId == b.id);
                                if (cs.Any())
                                {
                                    foreach (var c in cs)
                                    {
                                        db.web_feat_c.Remove(c);
                                    }
                                }
                                #endregion
                                db.web_feat_b.Remove(b);
                            }

                        }
                        #endregion
                        // The root is staged after its descendants, and all of them are committed
                        // together.
                        db.web_feat_a.Remove(model);

                        return Json(db.SaveChanges() <= 0
                            ? new jsonback(false, "记录删除失败", null)
                            : new jsonback(true, "该记录及相关全部记录删除成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        #region 报考B
        //读取报考列表
        public JsonResult UpdateFeat_Bs(int id)
        {
            // Returns the web_feat_b children of root id, ordered by sort and then id.
            using (SPContext db = new SPContext())
            {
                IOrderedQueryable<web_feat_b> fbs =
                    from m in db.web_feat_b where m.fatherId == id orderby m.sort, m.id select m;
                return Json(fbs.Any() ? new jsonback(true, "ok", fbs.ToList()) : new jsonback(false, "暂无记录", fbs.ToList()));
            }
        }

        //新增报考B界面
        public ActionResult AddFeatB(int id)
        {
            // Builds the add form for a web_feat_b row under parent id. sid carries that id back
            // to AddFeatB_Action.
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                ViewBag.sid = id;
                web_feat_a model = db.web_feat_a.FirstOrDefault(m => m.id == id);
                // An unknown parent id still renders the form. The parent name then shows as the
                // bracketed error placeholder.
                ViewBag.Name = model?.name ?? "【-- 错误 --】";
                return View();
            }
        }

        //新增报考B执行
        public JsonResult AddFeatB_Action(int sid, string name, string logo, string image, int template, int have,
            int sort, int type)
        {
            // Creates a web_feat_b row under parent sid. The parent id is stored as posted.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    // Names are unique only among the children of the same fatherId.
                    if (db.web_feat_b.Count(m => m.name == name && m.fatherId == sid) == 0)
                    {
                        // image maps to banner, have to isHave and type to lookType. template is
                        // stored as given.
                        db.web_feat_b.Add(new web_feat_b()
                        {
                            fatherId = sid,
                            name = name,
                            logo = logo,
                            banner = image,
                            sort = sort,
                            template = template,
                            isHave = have,
                            lookType = type
                        });

                        return
                            Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "添加失败", null)
                                : new jsonback(true, "添加成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录已添加", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //编辑报考B界面
        public ActionResult EditFeatB(int id)
        {
            // Shows the edit form for one web_feat_b row, with its parent's name or the
            // placeholder in ViewBag.Name.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                web_feat_b model = db.web_feat_b.FirstOrDefault(m => m.id == id);
                if (model != null)
                {
                    web_feat_a ca = db.web_feat_a.FirstOrDefault(m => m.id == model.fatherId);
                    ViewBag.Name = ca?.name ?? "【-- 错误 --】";
                    return View(model);
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //编辑报考B执行
        public JsonResult EditFeatB_Action(int id, string name, string logo, string image, int template, int have,
            int sort, int type)
        {
            // Updates a web_feat_b row. The record is loaded first because its fatherId scopes the
            // clash check.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    web_feat_b model = db.web_feat_b.FirstOrDefault(m => m.id == id);
                    if (model != null)
                    {
                        // A clash means a sibling under the same fatherId with this name,
                        // excluding the row itself. fatherId is never reassigned, so a row cannot
                        // change parents here.
                        if (db.web_feat_b.Count(m => m.name == name && m.fatherId == model.fatherId && m.id != id) == 0)
                        {
                            model.name = name;
                            model.logo = logo;
                            model.banner = image;
                            model.template = template;
                            model.isHave = have;
                            model.sort = sort;
                            model.lookType = type;

                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "记录未修改", null)
                                : new jsonback(true, "记录修改成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已存在", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }

        }

        //删除报考B
        public JsonResult DelFeatB(int id)
        {
            // Deletes a web_feat_b row and its web_feat_c children in one SaveChanges.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db = new SPContext())
                {
                    web_feat_b model = db.web_feat_b.FirstOrDefault(m => m.id == id);
                    if (model != null)
                    {
                        #region 删除报考C
                        IQueryable<web_feat_c> cs = db.web_feat_c.Where(m => m.fatherId == id);
                        if (cs.Any())
                        {
                            foreach (var c in cs)
                            {
                                db.web_feat_c.Remove(c);
                            }
                        }
                        #endregion
                        db.web_feat_b.Remove(model);
                        return Json(db.SaveChanges() <= 0
                            ? new jsonback(false, "记录删除失败", null)
                            : new jsonback(true, "该记录及相关全部记录删除成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        #endregion


        #region 报考C

        //读取报考列表
        public JsonResult UpdateFeat_Cs(int id)
        {
            // Returns the web_feat_c children of parent id, ordered by sort and then id.
            using (SPContext db = new SPContext())
            {
                IOrderedQueryable<web_feat_c> fcs =
                    from m in db.web_feat_c where m.fatherId == id orderby m.sort, m.id select m;
                return Json(fcs.Any()
                    ? new jsonback(true, "ok", fcs.ToList())
                    : new jsonback(false, "暂无记录", fcs.ToList()));
            }
        }

        //新增报考C界面
        public ActionResult AddFeatC(int id)
        {
            // Builds the add form for a web_feat_c row under parent id, falling back to the
            // placeholder name when that parent is missing.
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                ViewBag.sid = id;
                web_feat_b model = db.web_feat_b.FirstOrDefault(m => m.id == id);
                ViewBag.Name = model?.name ?? "【-- 错误 --】";
                return View();
            }
        }

        //新增报考C执行
        public JsonResult AddFeatC_Action(int sid, string name, string logo, string image, int sort, int template)
        {
            // Creates a web_feat_c row under parent sid, with name unique among that parent's
            // children. image is stored as banner.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    if (db.web_feat_c.Count(m => m.name == name && m.fatherId == sid) == 0)
                    {
                        db.web_feat_c.Add(new web_feat_c()
                        {
                            fatherId = sid,
                            name = name,
                            logo = logo,
                            banner = image,
                            sort = sort,
                            template = template
                        });

                        return
                            Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "添加失败", null)
                                : new jsonback(true, "添加成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录已添加", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //编辑报考C界面
        public ActionResult EditFeatC(int id)
        {
            // Shows the edit form for one web_feat_c row, with its web_feat_b parent's name or the
            // placeholder.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                web_feat_c model = db.web_feat_c.FirstOrDefault(m => m.id == id);
                if (model != null)
                {
                    web_feat_b ca = db.web_feat_b.FirstOrDefault(m => m.id == model.fatherId);
                    ViewBag.Name = ca?.name ?? "【-- 错误 --】";
                    return View(model);
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //编辑报考C执行
        public JsonResult EditFeatC_Action(int id, string name, string logo, string image, int sort, int template)
        {
            // Updates a web_feat_c row's name, logo, banner, sort and template after the clash
            // check among its siblings.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    web_feat_c model = db.web_feat_c.FirstOrDefault(m => m.id == id);
                    if (model != null)
                    {
                        if (db.web_feat_c.Count(m => m.name == name && m.fatherId == model.fatherId && m.id != id) == 0)
                        {
                            model.name = name;
                            model.logo = logo;
                            model.banner = image;
                            model.sort = sort;
                            model.template = template;

                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "记录未修改", null)
                                : new jsonback(true, "记录修改成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已存在", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }

        }

        //删除报考C
        public JsonResult DelFeatC(int id)
        {
            // Deletes a web_feat_c row with its web_feat_d children and their web_feat_e children.
            // All removals are staged before one SaveChanges.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db = new SPContext())
                {
                    web_feat_c model = db.web_feat_c.FirstOrDefault(m => m.id == id);
                    if (model != null)
                    {
                        // The parent is staged before its children. Nothing is written until
                        // SaveChanges, so the staging order has no effect on what is committed
                        // together.
                        db.web_feat_c.Remove(model);
                        #region 删除报考D
                        IQueryable<web_feat_d> ds = db.web_feat_d.Where(m => m.fatherId == id);
                        if (ds.Any())
                        {
                            foreach (var d in ds)
                            {
                                db.web_feat_d.Remove(d);
                                #region 删除报考E
                                // Each d's web_feat_e children are found by that d's id while the
                                // outer loop is still enumerating.
                                IQueryable<web_feat_e> es = db.web_feat_e.Where(m => m.fatherId == d.id);
                                if (es.Any())
                                {
                                    foreach (var e in es)
                                    {
                                        db.web_feat_e.Remove(e);
                                    }
                                }
                                #endregion
                            }

                        }
                        #endregion

                        // The count covers the c row plus every d and e row removed with it.
                        return Json(db.SaveChanges() <= 0
                            ? new jsonback(false, "记录删除失败", null)
                            : new jsonback(true, "该记录及相关全部记录删除成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        #endregion

        #region 报考D

        //读取报考列表
        public JsonResult UpdateFeat_Ds(int id)
        {
            // Returns the web_feat_d children of parent id, ordered by sort and then id.
            using (SPContext db = new SPContext())
            {
                IOrderedQueryable<web_feat_d> fds =
                    from m in db.web_feat_d where m.fatherId == id orderby m.sort, m.id select m;
                return Json(fds.Any()
                    ? new jsonback(true, "ok", fds.ToList())
                    : new jsonback(false, "暂无记录", fds.ToList()));
            }
        }

        //新增报考D界面
        public ActionResult AddFeatD(int id)
        {
            // Builds the add form for a web_feat_d row under parent id, showing the parent's name
            // or the placeholder.
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                ViewBag.sid = id;
                web_feat_c model = db.web_feat_c.FirstOrDefault(m => m.id == id);
                ViewBag.Name = model?.name ?? "【-- 错误 --】";
                return View();
            }
        }

        //新增报考D执行
        public JsonResult AddFeatD_Action(int sid, string name, string logo, string image, int sort)
        {
            // Creates a web_feat_d row under parent sid. The name is unique among that parent's
            // children, and image is stored as banner.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    if (db.web_feat_d.Count(m => m.name == name && m.fatherId == sid) == 0)
                    {
                        db.web_feat_d.Add(new web_feat_d()
                        {
                            fatherId = sid,
                            name = name,
                            logo = logo,
                            banner = image,
                            sort = sort
                        });

                        return
                            Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "添加失败", null)
                                : new jsonback(true, "添加成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录已添加", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //编辑报考D界面
        public ActionResult EditFeatD(int id)
        {
            // Shows the edit form for one web_feat_d row, with its web_feat_c parent's name or the
            // placeholder.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                web_feat_d model = db.web_feat_d.FirstOrDefault(m => m.id == id);
                if (model != null)
                {
                    web_feat_c ca = db.web_feat_c.FirstOrDefault(m => m.id == model.fatherId);
                    ViewBag.Name = ca?.name ?? "【-- 错误 --】";
                    return View(model);
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //编辑报考D执行
        public JsonResult EditFeatD_Action(int id, string name, string logo, string image, int sort)
        {
            // Updates a web_feat_d row's name, logo, banner and sort after a clash check among
            // siblings that share its fatherId.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    web_feat_d model = db.web_feat_d.FirstOrDefault(m => m.id == id);
                    if (model != null)
                    {
                        if (db.web_feat_d.Count(m => m.name == name && m.fatherId == model.fatherId && m.id != id) == 0)
                        {
                            model.name = name;
                            model.logo = logo;
                            model.banner = image;
                            model.sort = sort;

                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "记录未修改", null)
                                : new jsonback(true, "记录修改成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已存在", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }

        }

        //删除报考D
        public JsonResult DelFeatD(int id)
        {
            // Deletes a web_feat_d row and its web_feat_e children in one SaveChanges.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db = new SPContext())
                {
                    web_feat_d model = db.web_feat_d.FirstOrDefault(m => m.id == id);
                    if (model != null)
                    {
                        db.web_feat_d.Remove(model);
                        #region 删除报考E
                        IQueryable<web_feat_e> es = db.web_feat_e.Where(m => m.fatherId == id);
                        if (es.Any())
                        {
                            foreach (var e in es)
                            {
                                db.web_feat_e.Remove(e);
                            }
                        }
                        #endregion

                        return Json(db.SaveChanges() <= 0
                            ? new jsonback(false, "记录删除失败", null)
                            : new jsonback(true, "该记录及相关全部记录删除成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        #endregion

        #region 报考E

        //读取报考列表
        public JsonResult UpdateFeat_Es(int id)
        {
            // Returns the web_feat_e children of parent id, ordered by sort and then id. This is
            // the deepest level, and it has no children of its own.
            using (SPContext db = new SPContext())
            {
                IOrderedQueryable<web_feat_e> fes =
                    from m in db.web_feat_e where m.fatherId == id orderby m.sort, m.id select m;
                return Json(fes.Any()
                    ? new jsonback(true, "ok", fes.ToList())
                    : new jsonback(false, "暂无记录", fes.ToList()));
            }
        }

        //新增报考E界面
        public ActionResult AddFeatE(int id)
        {
            // Builds the add form for a web_feat_e row under parent id, showing the parent's name
            // or the placeholder.
            using (SPContext db = new SPContext())
            {
                PubVar.AdminViewLogin(Request);
                ViewBag.sid = id;
                web_feat_d model = db.web_feat_d.FirstOrDefault(m => m.id == id);
                ViewBag.Name = model?.name ?? "【-- 错误 --】";
                return View();
            }
        }

        //新增报考E执行
        public JsonResult AddFeatE_Action(int sid, string name, string logo, string image, int sort)
        {
            // Creates a web_feat_e row under parent sid. The name is unique among that parent's
            // children, and image is stored as banner.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext())
                {
                    if (db.web_feat_e.Count(m => m.name == name && m.fatherId == sid) == 0)
                    {
                        db.web_feat_e.Add(new web_feat_e()
                        {
                            fatherId = sid,
                            name = name,
                            logo = logo,
                            banner = image,
                            sort = sort
                        });
                        return
                            Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "添加失败", null)
                                : new jsonback(true, "添加成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录已添加", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        //编辑报考E界面
        public ActionResult EditFeatE(int id)
        {
            // Shows the edit form for one web_feat_e row, with its web_feat_d parent's name or the
            // placeholder.
            PubVar.AdminViewLogin(Request);
            using (SPContext db = new SPContext())
            {
                web_feat_e model = db.web_feat_e.FirstOrDefault(m => m.id == id);
                if (model != null)
                {
                    web_feat_d ca = db.web_feat_d.FirstOrDefault(m => m.id == model.fatherId);
                    ViewBag.Name = ca?.name ?? "【-- 错误 --】";
                    return View(model);
                }
                else
                {
                    return Redirect("/Manager/Admin/Error");
                }
            }
        }

        //编辑报考E执行
        public JsonResult EditFeatE_Action(int id, string name, string logo, string image, int sort)
        {
            // Updates a web_feat_e row's name, logo, banner and sort after a clash check among
            // siblings that share its fatherId.
            if (PubVar.AdminActionLogin(Request))
            {
                if (!ValidataCommand.CreateInstance().isString(name))
                {
                    return Json(new jsonback(false, "参数违法", null));
                }
                using (SPContext db = new SPContext()) { 
                    web_feat_e model = db.web_feat_e.FirstOrDefault(m => m.id == id);
                    if (model != null)
                    {
                        if (db.web_feat_e.Count(m => m.name == name && m.fatherId == model.fatherId && m.id != id) == 0)
                        {
                            model.name = name;
                            model.logo = logo;
                            model.banner = image;
                            model.sort = sort;

                            return Json(db.SaveChanges() <= 0
                                ? new jsonback(false, "记录未修改", null)
                                : new jsonback(true, "记录修改成功", null));
                        }
                        else
                        {
                            return Json(new jsonback(false, "该记录已存在", null));
                        }
                    }
                    else
                    {
                        return Json(new jsonback(false, "记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }

        }

        //删除报考E
        public JsonResult DelFeatE(int id)
        {
            // Deletes a single web_feat_e row. As the leaf level it has no children to cascade, so
            // SaveChanges returns 1 on success.
            if (PubVar.AdminActionLogin(Request))
            {
                using (SPContext db = new SPContext())
                {
                    web_feat_e model = db.web_feat_e.FirstOrDefault(m => m.id == id);
                    if (model != null)
                    {
                        db.web_feat_e.Remove(model);

                        return Json(db.SaveChanges() <= 0
                            ? new jsonback(false, "记录删除失败", null)
                            : new jsonback(true, "该记录及相关全部记录删除成功", null));
                    }
                    else
                    {
                        return Json(new jsonback(false, "该记录不存在", null));
                    }
                }
            }
            else
            {
                return Json(new jsonback(false, "登录过期或没有该操作权限", null));
            }
        }

        #endregion


    }
}
