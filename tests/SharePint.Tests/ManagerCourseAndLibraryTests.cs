/*
 * Drives the manager back office over HTTP with the seeded admin: course groups, courses, chapters
 * and activation codes; course packages, modules and talks; the document library; and the school
 * and feature trees. xUnit builds a new instance for each test, so every test signs in its own
 * admin client. Names get a random suffix from Unique so that rows found by name are single in the
 * database shared by the "site" collection. Shares from the Press tenant are inserted with
 * site.Sql and then accepted through the actions; the tests check the copies that result. Int,
 * Text and Insert read the first column of a single-row result and throw when there is not exactly
 * one row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using NPOI.HSSF.UserModel;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>
    /// Manager back office: courses (Course), the document library (Word) and the school and
    /// feature trees (WordGrade), signed in as the seeded admin. Reviews, user
    /// uploads and what other tenants share come from other parts of the program, so tests write
    /// them straight into the database.
    /// </summary>
    [Collection("site")]
    public class ManagerCourseAndLibraryTests
    {
        /// <summary>
        /// The text every manager action returns for a client with no admin sign-in; the last test
        /// checks it.
        /// </summary>
        private const string Refused = "登录过期或没有该操作权限";
        /// <summary>The publisher (press) whose shares the tests write: an id no signed-up press reaches.</summary>
        private const int Press = 990015;
        private readonly SiteFixture site;
        /// <summary>
        /// The client the constructor signs in as admin; every helper below posts and gets through
        /// it.
        /// </summary>
        private readonly HttpClient admin;

        public ManagerCourseAndLibraryTests(SiteFixture site)
        {
            this.site = site;
            admin = site.SignInAdmin();
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so Unique("组") yields "组" followed
        /// by 8 of them, for example "组3f2a9c01".
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Convert.ToInt32 accepts the long values that count(*) and id columns come back as.
        /// </summary>
        private int Int(string sql, params object[] args) => Convert.ToInt32(site.Sql(sql, args).Single()[0]);

        private string Text(string sql, params object[] args) => Convert.ToString(site.Sql(sql, args).Single()[0]);

        /// <summary>
        /// Appends last_insert_rowid(), so the same call returns the id SQLite gave the row just
        /// inserted.
        /// </summary>
        private int Insert(string sql, params object[] args) => Int(sql + "; select last_insert_rowid()", args);

        /// <summary>The last page (10 a page) of the shares not yet accepted from a table, where the newest is.</summary>
        private int LastPage(string table) => Math.Max(1, (Int("select count(*) from " + table + " where IsShare = 1 and CreatId != 0 and Id not in " +
            "(select FromId from " + table + " where BelongId = 0 and CreatId != 0 and FromId != 0)") + 9) / 10);

        /// <summary>
        /// Pairs are passed as objects so ids and prices can be given as numbers.
        /// </summary>
        private string Post(string url, params object[] kv) => SiteFixture.Post(admin, url, kv);

        private string Get(string url) => SiteFixture.Get(admin, url);

        /// <summary>Posts a form the action answers with a redirect; answers where it leads.</summary>
        private string PostRedirect(string url, params object[] kv)
        {
            // Keys are cast to string and values go through ToString. For example, 9.9 posts as
            // "9.9" under a culture whose decimal separator is a point.
            var response = admin.PostAsync(url, new FormUrlEncodedContent(Enumerable.Range(0, kv.Length / 2)
                .Select(i => new KeyValuePair<string, string>((string)kv[2 * i], kv[2 * i + 1].ToString())))).Result;
            // Checking for Found (302) shows the action redirected rather than rendering a page
            // with errors, and that the admin client does not follow redirects.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            return response.Headers.Location.OriginalString;
        }

        /// <summary>
        /// A complete course form. Only name, group and price vary: price 0 gives PayWay 0 and 9.9
        /// gives PayWay 1 in the first test.
        /// </summary>
        private static object[] CourseForm(string name, int group, decimal price) => new object[]
        {
            "fname", name, "typeid", 1, "groupid", group, "fhour", 12, "pimg", "/c.png", "fprice", price, "oldprice", 99,
            "ftroduce", "课程介绍", "endid", 0, "tname", "张老师", "timg", "/t.png", "tintroduce", "讲师介绍", "sort", 1, "pmp4", "/v.mp4"
        };

        private static object[] WordForm(string name, string images) => new object[]
        {
            "sid", 0, "cid", 0, "pid", 0, "suid", 0, "sucid", 0, "fname", name, "fremark", "", "pimg", "/w.png", "pmp3", "",
            "price", 2, "diff", "1", "rarity", "1", "ftag", "", "ftroduce", "介绍", "filename", "a.pdf", "fileurl", "/Upload/a.pdf",
            "fpages", 3, "images", images, "image1", "", "image2", "", "id_a", 0, "id_b", 0, "id_c", 0, "id_d", 0,
            "oldprice", "", "filesize", "1KB", "downtype", 0, "downvoucher", 0, "isfreeprint", 0
        };

        /// <summary>
        /// A group and a course go through add, edit, share and delete; editing the price switches
        /// the course between free and paid.
        /// </summary>
        [Fact]
        public void GroupsAndCoursesAreAddedEditedSharedAndDeleted()
        {
            string group = Unique("组"), course = Unique("课");
            Assert.Contains("添加成功", Post("/Manager/Course/GroupAdd_Action", "name", group, "allname", group, "logo", "/l.png", "image", "/i.png", "sort", 1));
            // A second group with the same name is refused.
            Assert.Contains("该记录已存在", Post("/Manager/Course/GroupAdd_Action", "name", group, "allname", "", "logo", "", "image", "", "sort", 1));
            int groupId = Int("select Id from web_coursegroup where Name = @p0", group);
            Assert.Contains("记录修改成功", Post("/Manager/Course/GroupEdit_Action", "id", groupId, "name", group, "allname", "全称", "logo", "", "image", "", "sort", 2));
            // The new group shows in the course form's group choices.
            Assert.Contains(group, Get("/Manager/Course/CourseAdd"));

            Assert.Contains("添加成功", Post("/Manager/Course/CourseAdd_Action", CourseForm(course, groupId, 0)));
            int id = Int("select Id from web_course where CourseName = @p0", course);
            Assert.Equal(0, Int("select PayWay from web_course where Id = @p0", id));
            Assert.Contains(course, Get("/Manager/Course/CourseList?keyword=" + course));
            // The QR code page holds the course's public link.
            Assert.Contains("/Doc/CourseInfo/" + id, Get("/Manager/Course/CourseQCord/" + id));

            // The edit form is the add form plus the course id and flag, appended at the end of
            // the pairs.
            Assert.Contains("修改成功", Post("/Manager/Course/CourseEdit_Action", CourseForm(course, groupId, 9.9m).Concat(new object[] { "id", id, "flag", 1 }).ToArray()));
            Assert.Equal(1, Int("select PayWay from web_course where Id = @p0", id));
            Assert.Contains("设置成功", Post("/Manager/Course/CourseShare", "id", id, "flag", 1));
            Assert.Contains(course, Get("/Manager/Course/CourseList?isshare=1&keyword=" + course));

            Assert.Contains("删除成功", Post("/Manager/Course/CourseDel", "ids", id));
            Assert.Contains("删除成功", Post("/Manager/Course/GroupDel", "ids", groupId));
            Assert.Equal(0, Int("select count(*) from web_course where Id = @p0", id));
        }

        /// <summary>
        /// Course and chapter activation codes are generated, listed as unused and used, and
        /// exported; a non-numeric count is refused.
        /// </summary>
        [Fact]
        public void ChaptersGetActivationCodesThatAreListedAndExported()
        {
            string course = Unique("付费课"), chapter = Unique("章");
            Post("/Manager/Course/CourseAdd_Action", CourseForm(course, 0, 5));
            int cid = Int("select Id from web_course where CourseName = @p0", course);
            Assert.Contains(course, Get("/Manager/Course/ChapterAdd"));
            Assert.Contains("添加成功", Post("/Manager/Course/ChapterAdd_Action", "fname", chapter, "courseid", cid, "typeid", 1, "fprice", 1.5,
                "pmp4", "/a.mp4", "pmp3", "", "ftroduce", "图文", "fileurl", "", "skimg", "", "sktime", 30, "skmp4", "", "coursetime", "10:00"));
            int chid = Int("select Id from web_chapter where Name = @p0", chapter);
            Assert.Contains(chapter, Get("/Manager/Course/ChapterEdit/" + chid));
            Assert.Contains(chapter, Get("/Manager/Course/ChapterList?keyword=" + chapter));

            Assert.Contains(course, Get("/Manager/Course/CodeCreatList?keyword=" + course));
            // Three course-wide codes are made, and the check below finds them stored with
            // ChapterId 0.
            Assert.Contains("激活码生成成功", Post("/Manager/Course/CodeAdd_Action", "ids", cid, "sum", 3));
            Assert.Contains("激活码生成成功", Post("/Manager/Course/ChapterCodeAdd_Action", "cid", cid, "ids", chid, "sum", 2));
            // count(distinct Code) equal to 3 shows the three codes are distinct as well as
            // unused.
            Assert.Equal(3, Int("select count(distinct Code) from web_coursecode where CourseId = @p0 and ChapterId = 0 and IsUsed = 0", cid));
            string code = Text("select Code from web_coursecode where CourseId = @p0 and ChapterId = 0 limit 1", cid);
            Assert.Contains(code, Get("/Manager/Course/CodeNoUsed/" + cid));
            Assert.Contains(code, Get("/Manager/Course/CodeDown/" + cid));
            string chapterCode = Text("select Code from web_coursecode where ChapterId = @p0 limit 1", chid);
            Assert.Contains(chapterCode, Get("/Manager/Course/ChapterCodeNoUsed/" + chid));
            Assert.Contains(chapterCode, Get("/Manager/Course/ChapterCodeDown/" + chid));
            // Each export answers a client with no session with a redirect, not the file.
            using (var stranger = site.NewClient())   // the exports need the admin's sign-in
                foreach (var url in new[] { "/Manager/Course/CodeDown/" + cid, "/Manager/Course/ChapterCodeDown/" + chid })
                    Assert.Equal(HttpStatusCode.Redirect, stranger.GetAsync(url).Result.StatusCode);

            // Marking the code used in the database moves it from the unused list to the used
            // list.
            site.Sql("update web_coursecode set IsUsed = 1, UseTime = '2026-01-02 10:00:00.000', UserId = 7 where Code = @p0", code);
            Assert.Contains(code, Get("/Manager/Course/CodeUsed/" + cid));
            Assert.DoesNotContain(code, Get("/Manager/Course/CodeNoUsed/" + cid));
            // The count "三" is not a number, so generation is refused.
            Assert.Contains("请输入正确的课程激活码生成数量", Post("/Manager/Course/CodeAdd_Action", "ids", cid, "sum", "三"));
        }

        /// <summary>
        /// Shares from the Press tenant are accepted as local copies and the shares are cancelled,
        /// for a course and for a chapter.
        /// </summary>
        [Fact]
        public void SharedCoursesAndChaptersAreAcceptedOnceAndCancelled()
        {
            string course = Unique("出版社课"), chapter = Unique("出版社章");
            // IsShare 1 with CreatId Press puts the row among the shares not yet accepted.
            // LastPage counts exactly such rows.
            int shared = Insert("insert into web_course(CourseName,BelongId,IsShare,CreatId,Flag) values (@p0,@p1,1,@p1,1)", course, Press);
            int sharedChapter = Insert("insert into web_chapter(CourseId,Name,BelongId,IsShare,CreatId,Flag) values (@p0,@p1,@p2,1,@p2,1)", shared, chapter, Press);
            // A local course (BelongId 0) that receives the accepted chapter.
            int mine = Insert("insert into web_course(CourseName,BelongId,Flag) values (@p0,0,1)", Unique("本站课"));

            // The newest share is on the last page of 10, so LastPage computes that page from the
            // count of pending shares. 0 pending still gives page 1.
            Assert.Contains(course, Get("/Manager/Course/CourseSharedNo?page=" + LastPage("web_course")));
            Assert.Contains("接受共享成功", Post("/Manager/Course/CourseSharedNo_Shared", "id", shared));
            // Accepting creates a copy whose FromId points to the share; Int fails if there is not
            // exactly one copy.
            int copy = Int("select Id from web_course where FromId = @p0", shared);
            Assert.Equal(Press, Int("select CreatId from web_course where Id = @p0", copy));
            Assert.Equal(course, Text("select CourseName from web_course where Id = @p0", copy));
            // The share is no longer pending because its id is now the FromId of a local copy, so
            // the same page no longer lists it.
            Assert.DoesNotContain(course, Get("/Manager/Course/CourseSharedNo?page=" + LastPage("web_course")));
            // The accepted list shows the original id and its creator. Its last page is (count +
            // 9) / 10; for example, 11 accepted copies give 20 / 10 = page 2.
            Assert.Contains("<td>" + shared + "</td><td>" + Press + "</td>", Get("/Manager/Course/CourseShared?page=" + (Int("select count(*) from web_course where BelongId = 0 and CreatId != 0 and FromId != 0") + 9) / 10));
            // Cancelling takes the copy's id, not the share's.
            Assert.Contains("取消共享成功", Post("/Manager/Course/CourseShared_Shared", "id", copy));

            Assert.Contains(chapter, Get("/Manager/Course/ChapterSharedNo?page=" + LastPage("web_chapter")));
            // A chapter is accepted into a local course given by cid; the copy's CourseId becomes
            // that course.
            Assert.Contains("接受共享成功", Post("/Manager/Course/ChapterSharedNo_Shared", "id", sharedChapter, "cid", mine));
            Assert.Equal(mine, Int("select CourseId from web_chapter where FromId = @p0 and BelongId = 0", sharedChapter));
            // The shared chapter itself keeps the Press tenant as owner; only the copy belongs
            // locally.
            Assert.Equal(Press, Int("select BelongId from web_chapter where Id = @p0", sharedChapter));
            int chapterCopy = Int("select Id from web_chapter where FromId = @p0", sharedChapter);
            Assert.Contains("取消共享成功", Post("/Manager/Course/ChapterShared_Shared", "id", chapterCopy));
        }

        /// <summary>
        /// A pending review is listed by state, approved with edited text, and an unknown id is
        /// refused.
        /// </summary>
        [Fact]
        public void ReviewsAreListedByStateAndApproved()
        {
            string text = Unique("评价");
            // ispass 0 puts the review in the list filtered with isflag=0.
            int id = Insert("insert into web_course_talk(courseId,userId,score,appraisal,ispass,time) values (1,3,5,@p0,0,'2026-01-01 10:00:00.000')", text);
            Assert.Contains(text, Get("/Manager/Course/PingjiaList?isflag=0"));
            Assert.Contains(text, Get("/Manager/Course/PingjiaCheck/" + id));
            Assert.Contains("审核成功", Post("/Manager/Course/PingjiaCheck_Action", "id", id, "ispass", 1, "con", text + "!"));
            Assert.Equal(1, Int("select ispass from web_course_talk where id = @p0", id));
            // After approval (ispass 1) the review leaves the pending list.
            Assert.DoesNotContain(text, Get("/Manager/Course/PingjiaList?isflag=0"));
            // Id 0 matches no review, so the "record does not exist" text comes back.
            Assert.Contains("记录不存在", Post("/Manager/Course/PingjiaCheck_Action", "id", 0, "ispass", 1, "con", ""));
        }

        /// <summary>
        /// A course package, its module and a talk are created and edited, file lists are kept in
        /// step between module and forced talk, and then the package is deleted.
        /// </summary>
        [Fact]
        public void PackagesModulesTalksAndFilesAreKeptInStep()
        {
            string name = Unique("课程包");
            // Adding a package redirects to its edit page, which carries the new group id.
            string edit = PostRedirect("/Manager/Course/Add", "GroupName", name, "Summary", "简介", "FengMian", "/f.png", "Price", 30);
            int group = Int("select Id from web_coursegroup where GroupName = @p0", name);
            Assert.Equal("/Manager/Course/Edit?id=" + group, edit);
            Assert.Contains(name, Get(edit));
            // Saving the edit form redirects back to the same edit page, and the price becomes 35.
            Assert.Equal(edit, PostRedirect(edit, "GroupName", name, "Summary", "简介2", "FengMian", "/f.png", "Price", 35));
            Assert.Equal(35, Int("select Price from web_coursegroup where Id = @p0", group));

            // Adding a module redirects to that module's file list.
            string files = PostRedirect("/Manager/Course/AddModule?id=" + group, "NumId", 1, "ModuleName", name + "模块", "FengMian", "", "Summary", "");
            int module = Int("select Id from web_chapter where GroupId = @p0", group);
            Assert.Equal("/Manager/Course/ModuleSourceFileList?id=" + module, files);
            Assert.Contains(name + "模块", Get("/Manager/Course/ModuleList?id=" + group));
            Assert.Equal("/Manager/Course/EditModule?id=" + module,
                PostRedirect("/Manager/Course/EditModule", "Id", module, "NumId", 2, "ModuleName", name + "模块2", "FengMian", "", "Summary", "s"));

            // SourceFile is empty while SourceFile_All lists one file worth 1 point. IsForce 1
            // makes the talk follow the module, which the next steps check.
            string talkPage = PostRedirect("/Manager/Course/AddTalk?id=" + module, "Title", name + "讲", "FengMian", "", "Summary", "", "ShowPrice", 9.9,
                "IsForce", 1, "SourceFile", "[]", "SourceFile_All", "[{\"file\":\"/up/a.pdf\",\"name\":\"讲义\",\"jifen\":1}]");
            // The talk row is found by its ChapterId, which is the module's id.
            int talk = Int("select id from web_course_talk where ChapterId = @p0", module);
            Assert.Equal("/Manager/Course/EditTalk?id=" + talk, talkPage);
            Assert.Contains(name + "讲", Get(talkPage));
            Assert.Contains(name + "讲", Get("/Manager/Course/TalkList?id=" + module));

            // The module takes its files from the talk's full list; a forced talk follows the module.
            Assert.Contains("/up/a.pdf", Get("/Manager/Course/ModuleSourceFileADD?id=" + module));
            // Renaming the module's file to 讲义2 with 3 points redirects to the module's source
            // list and is saved in the module's SourceFile.
            Assert.Equal("/Manager/Course/SourceList?id=" + module,
                PostRedirect("/Manager/Course/ModuleSourceFileUpdate", "id", module, "file", "/up/a.pdf", "name", "讲义2", "jifen", 3));
            Assert.Contains("讲义2", Text("select SourceFile from web_chapter where Id = @p0", module));
            Assert.Contains("讲义2", Get("/Manager/Course/SourceList?id=" + module));
            // A file of the module alone is renamed in the forced talk too; a file deleted from the module leaves the talk.
            Get("/Manager/Course/ModuleSourceFileADD?id=" + module + "&resource=" + Uri.EscapeDataString("[{\"file\":\"/up/b.pdf\",\"name\":\"补充\",\"jifen\":0}]"));
            // b.pdf reached the module alone through the resource parameter; renaming it also
            // updates the forced talk's list.
            PostRedirect("/Manager/Course/ModuleSourceFileUpdate", "id", module, "file", "/up/b.pdf", "name", "补充2", "jifen", 1);
            Assert.Contains("补充2", Text("select SourceFile from web_course_talk where id = @p0", talk));
            // Deletes the entry at index 0, a.pdf, from the module; the forced talk loses it as
            // well.
            Get("/Manager/Course/UpdateChapter?type=DELETE&index=0&resource=%5B%5D&id=" + module);
            Assert.DoesNotContain("/up/a.pdf", Text("select SourceFile from web_course_talk where id = @p0", talk));

            // Both deletions are GET requests that redirect: the talk to its module's talk list,
            // and the package to the course index.
            Assert.Equal("/Manager/Course/TalkList?id=" + module, admin.GetAsync("/Manager/Course/DelTalk?id=" + talk).Result.Headers.Location.OriginalString);
            Assert.Equal("/Manager/Course/Index", admin.GetAsync("/Manager/Course/Del?id=" + group).Result.Headers.Location.OriginalString);
            // The rows remain with State 0. Int would throw if either row had been removed, so the
            // sum of 0 shows a soft delete of both.
            Assert.Equal(0, Int("select State from web_coursegroup where Id = @p0", group) + Int("select State from web_course_talk where id = @p0", talk));
        }

        /// <summary>
        /// A category, style type, album and document are built, shared and deleted; a cover image
        /// is generated and file sizes are read.
        /// </summary>
        [Fact]
        public void CategoriesAlbumsAndDocumentsAreKeptAndShared()
        {
            string cls = Unique("分类"), album = Unique("专辑"), word = Unique("文档");
            Assert.Contains("添加成功", Post("/Manager/Word/ClassTypeAdd_Action", "fname", cls, "purl", "/c.png", "fremark", "", "sort", 1));
            int classId = Int("select Id from web_classtype where Name = @p0", cls);
            Assert.Contains("添加成功", Post("/Manager/Word/StyleTypeAdd_Action", "fname", cls + "装", "purl", "", "fremark", "", "sort", 1));
            Assert.Contains(cls + "装", Get("/Manager/Word/StyleTypeEdit/" + Int("select Id from web_styletype where Name = @p0", cls + "装")));
            Assert.Contains(cls, Get("/Manager/Word/AlbumAdd"));
            // The album belongs to the category; GetXl below lists the albums of a category.
            Assert.Contains("添加成功", Post("/Manager/Word/AlbumAdd_Action", "fname", album, "fremark", "", "pimg", "", "classid", classId,
                "personname", "王", "userid", "", "ftroduce", "介绍", "sort", 1, "imga", ""));
            int albumId = Int("select Id from web_album where Name = @p0", album);
            Assert.Contains(album, Post("/Manager/Word/GetXl/" + classId));

            Assert.Contains("内容添加成功", Post("/Manager/Word/WordAdd_Action", WordForm(word, "/x1.png,/x2.png")));
            int wordId = Int("select Id from web_word where Name = @p0", word);
            Assert.Equal(2, Int("select count(*) from web_file where WordId = @p0", wordId));
            // The word form has no category or album fields, so the test links the document with
            // SQL before listing it.
            site.Sql("update web_word set ClassId = @p0, AlbumId = @p1 where Id = @p2", classId, albumId, wordId);
            Assert.Contains(word, Get("/Manager/Word/WordList?keyword=" + word));
            Assert.Contains("/Doc/Word/" + wordId, Get("/Manager/Word/WordQCord/" + wordId));
            // WordLook shows one img per comma-separated url in u.
            Assert.Contains("<img src=\"/x1.png\"", Get("/Manager/Word/WordLook?u=/x1.png,/x2.png"));

            // Sharing a category shares its albums and documents.
            Assert.Contains("设置成功", Post("/Manager/Word/ClassTypeShare", "id", classId, "flag", 1));
            // Each IsShare is 0 or 1, so a sum of 2 shows both the album and the document became
            // shared with their category.
            Assert.Equal(2, Int("select (select IsShare from web_album where Id = @p0) + (select IsShare from web_word where Id = @p1)", albumId, wordId));

            string cover = Post("/Manager/Word/GenerateWordImage", "txt", word);
            // Takes the text between "msg":" and the next quote, which is the generated image's
            // path.
            string path = cover.Split(new[] { "\"msg\":\"" }, StringSplitOptions.None)[1].Split('"')[0];
            Assert.StartsWith("/Upload/Bt/", path);
            // The size is given in KB with two decimals, for example 12.00KB.
            Assert.Matches("\"msg\":\"\\d+\\.00KB\"", Post("/Manager/Word/GetFileSize", "url", path));
            Assert.Contains("文件不存在", Post("/Manager/Word/GetFileSize", "url", "/Upload/none.pdf"));

            // Deletes the lowest-id page image of the document.
            Assert.Contains("删除成功", Post("/Manager/Word/WordFileDel", "id", Int("select min(Id) from web_file where WordId = @p0", wordId)));
            Assert.Contains("删除成功", Post("/Manager/Word/WordDel", "ids", wordId));
            Assert.Contains("删除成功", Post("/Manager/Word/AlbumDel", "ids", albumId));
            Assert.Contains("删除成功", Post("/Manager/Word/ClassTypeDel", "ids", classId));
        }

        /// <summary>
        /// A user's upload waits for review, is rejected with a reason, and stays with its
        /// uploader.
        /// </summary>
        [Fact]
        public void UserUploadsAreReviewedAndRejectedWithAReason()
        {
            string word = Unique("上传");
            // Flag 0 is the waiting state, and UserId 9 is the uploader the last assert checks.
            int id = Insert("insert into web_word(UserId,Flag,Name,FileUrl,AddTime) values (9,0,@p0,'/Upload/u.pdf','2026-01-01 10:00:00.000')", word);
            Assert.Contains(word, Get("/Manager/Word/WaitWordList?keyword=" + word));
            Assert.Contains("/Manager/Word/WordLook?u=", Get("/Manager/Word/WordEdit/" + id));
            // flag 2 with a reject reason moves the upload to the rejected list, where the reason
            // is shown.
            Assert.Contains("修改成功", Post("/Manager/Word/WordEdit_Action", WordForm(word, "").Concat(new object[] { "id", id, "flag", 2, "reject", "文件模糊" }).ToArray()));
            Assert.Contains("文件模糊", Get("/Manager/Word/BackWordList?keyword=" + word));
            // Only the name inside its own table cell counts; the keyword echoed in the search box
            // does not.
            Assert.DoesNotContain("<td>" + word + "</td>", Get("/Manager/Word/WaitWordList?keyword=" + word));
            Assert.Equal(9, Int("select UserId from web_word where Id = @p0", id));
        }

        /// <summary>
        /// An .xls with one good data row and one bad one imports the good row; a file named .xlsx
        /// is refused.
        /// </summary>
        [Fact]
        public void ExcelImportKeepsGoodRowsAndMarksBadOnes()
        {
            string name = Unique("导入");
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("s");
            // Row 0 is a header; data starts at row 1.
            sheet.CreateRow(0).CreateCell(0).SetCellValue("学校");
            var good = "0,0,0,0,0,0,0,0,0,N,/i.png,0,2.5,3,0,1,1,介绍,a.pdf,/Upload/a.pdf,4,1KB".Replace("N", name).Split(',');
            var row = sheet.CreateRow(1);
            for (int i = 0; i < good.Length; i++) row.CreateCell(i).SetCellValue(good[i]);
            // The second data row has only a non-numeric first cell, so it is not imported.
            sheet.CreateRow(2).CreateCell(0).SetCellValue("第二行不是数字");
            // The workbook is written once; each upload sends stream.ToArray(), so both file names
            // carry the same bytes.
            var stream = new MemoryStream();
            book.Write(stream);

            string Upload(string file)
            {
                var form = new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "fileExcel", file } };
                return admin.PostAsync("/Manager/Word/WordImport_Action", form).Result.Content.ReadAsStringAsync().Result;
            }

            // The import page is opened before the first upload.
            Get("/Manager/Word/WordImport");
            string answer = Upload("docs.xls");
            Assert.Contains("成功导入信息\\u003cb class=\\\"c-red\\\"\\u003e1\\u003c/b\\u003e条", answer);
            Assert.Equal(1, Int("select count(*) from web_word where Name = @p0 and Flag = 1 and Pages = 4", name));
            // The href to the result page is cut from the escaped JSON: after href=\" and up to
            // the next backslash.
            string result = answer.Split(new[] { "href=\\\"" }, StringSplitOptions.None)[1].Split('\\')[0];
            Assert.Equal(HttpStatusCode.OK, admin.GetAsync(result).Result.StatusCode);
            // The same bytes named .xlsx are refused by extension alone.
            Assert.Contains("上传格式只能为：xls", Upload("docs.xlsx"));
        }

        /// <summary>
        /// A shared document is accepted as a copy in a local category, and cancelling deletes the
        /// copy.
        /// </summary>
        [Fact]
        public void SharedDocumentsAreAcceptedAsCopiesAndCancelled()
        {
            string word = Unique("共享文档");
            // The shared document has IsShare 1 and both CreatId and BelongId set to Press, so
            // LastPage counts it as pending.
            int shared = Insert("insert into web_word(UserId,Flag,Name,IsShare,CreatId,BelongId) values (0,1,@p0,1,@p1,@p1)", word, Press);
            int cls = Insert("insert into web_classtype(Name,BelongId) values (@p0,0)", Unique("类"));
            Assert.Contains(word, Get("/Manager/Word/WordSharedNo?page=" + LastPage("web_word")));
            // cid chooses the local category for the copy; aid and fid are 0.
            Assert.Contains("接受共享成功", Post("/Manager/Word/WordSharedNo_Shared", "id", shared, "cid", cls, "aid", 0, "fid", 0));
            var copy = site.Sql("select Id, CreatOption, Images, ClassId from web_word where FromId = @p0", shared).Single();
            Assert.Equal("接受共享", copy[1]);
            // The copy's Images field starts as the JSON text {} and is not taken from the share.
            Assert.Equal("{}", copy[2]);
            Assert.Equal(cls, Convert.ToInt32(copy[3]));
            Assert.Contains("接受共享", Get("/Manager/Word/WordShared"));
            Assert.Contains("取消共享成功", Post("/Manager/Word/WordShared_Shared", "id", copy[0]));
            // Cancelling removes the copy, so no row points back to the share.
            Assert.Equal(0, Int("select count(*) from web_word where FromId = @p0", shared));
        }

        /// <summary>
        /// A school tree is built down to subject classes and published, then deleted together with
        /// a document.
        /// </summary>
        [Fact]
        public void SchoolTreeIsBuiltPublishedAndDeletedDownToDocuments()
        {
            string school = Unique("大学");
            Assert.Contains("添加成功", Post("/Manager/WordGrade/AddSchoolAction", "areaid", 0, "name", school, "allname", school, "logo", "", "image", "", "sort", 1, "ishow", 1));
            int sid = Int("select Id from stu_school where Name = @p0", school);
            Assert.Contains(school, Get("/Manager/WordGrade/WordClass"));
            Assert.Contains(school, Get("/Manager/WordGrade/AddCollege/" + sid));
            // The plain name "学院" is refused with the illegal-parameter text, while the
            // school-prefixed name below is accepted.
            Assert.Contains("参数违法", Post("/Manager/WordGrade/AddCollegeAction", "sid", sid, "name", "学院", "allname", "", "logo", "", "image", "", "sort", 1));
            Assert.Contains("添加成功", Post("/Manager/WordGrade/AddCollegeAction", "sid", sid, "name", school + "学院", "allname", "学院", "logo", "", "image", "", "sort", 1));
            int cid = Int("select Id from stu_college where SchoolId = @p0", sid);
            Assert.Contains("添加成功", Post("/Manager/WordGrade/AddProfessionAction", "cid", cid, "name", school + "专业", "allname", "专业", "logo", "", "image", "", "sort", 1));
            int pid = Int("select Id from stu_profession where CollegeId = @p0", cid);
            Assert.Contains(school + "专业", Post("/Manager/WordGrade/UpdateProfessions/" + cid));
            Assert.Contains("添加成功", Post("/Manager/WordGrade/AddSubjectAction", "pid", pid, "name", "数学", "allname", "数学", "logo", "", "image", "", "sort", 1));
            int suid = Int("select Id from stu_subject where ProfessionId = @p0", pid);
            Assert.Contains(school + "专业", Get("/Manager/WordGrade/AddSubjectClass/" + suid));
            // Creating subject classes gives this subject 4 classes.
            Assert.Contains("成功创建", Post("/Manager/WordGrade/CreateSubjectClass"));
            Assert.Equal(4, Int("select count(*) from stu_subject_class where SubjectId = @p0", suid));

            // Generating the data file makes the new profession appear in the school list API; the
            // fixture's notice log also records a notice for it.
            Assert.Contains("数据文件生成成功", Post("/Manager/WordGrade/CreateJson"));
            Assert.Contains(school + "专业", Get("/Api/GetSchoolList"));
            Assert.Contains("wechatprint.api.example", new WebClient().DownloadString(site.StandinUrl + "/_standin/state/notices"));

            int sucid = Int("select min(Id) from stu_subject_class where SubjectId = @p0", suid);
            // The document is tied to every level of the tree: school, college, profession,
            // subject and subject class.
            int word = Insert("insert into web_word(Name,SchoolId,CollegeId,ProfessionId,SubjectId,SubjectClassId,Flag) values ('w',@p0,@p1,@p2,@p3,@p4,1)", sid, cid, pid, suid, sucid);
            Assert.Contains("删除成功", Post("/Manager/WordGrade/DelSchool", "id", sid));
            // Deleting the school removes the subject and the document, so the sum of both counts
            // is 0.
            Assert.Equal(0, Int("select (select count(*) from stu_subject where Id = @p0) + (select count(*) from web_word where Id = @p1)", suid, word));
        }

        /// <summary>
        /// Document counts per school are shown by flag and exported as an .xls.
        /// </summary>
        [Fact]
        public void DocumentCountsPerSchoolAreShownAndExported()
        {
            string school = Unique("统计大学");
            int sid = Insert("insert into stu_school(Name,AllName,Sort,IsShow) values (@p0,@p0,0,1)", school);
            // Flags 0, 2 and 2 give the row 1, 0, 2: one document with flag 0, none with flag 1,
            // two with flag 2.
            site.Sql("insert into web_word(Name,SchoolId,Flag) values ('a',@p0,0),('b',@p0,2),('c',@p0,2)", sid);
            Assert.Contains("<td>" + school + "</td><td>1</td><td>0</td><td>2</td>", Get("/Manager/WordGrade/WordData"));

            var response = admin.GetAsync("/Manager/WordGrade/DataOutput").Result;
            var sheet = new HSSFWorkbook(response.Content.ReadAsStreamAsync().Result).GetSheetAt(0);
            // LastRowNum is zero-based, hence the + 1; empty rows come back null and are skipped.
            Assert.Contains(Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow).Where(r => r != null),
                r => r.Cells.Any(c => c.ToString() == school));
        }

        /// <summary>
        /// A feature chain A→B→C→D→E is built, each level linked by fatherId, and deleting C
        /// removes D and its children.
        /// </summary>
        [Fact]
        public void FeatureTreeIsBuiltAndDeletingCTakesDAndE()
        {
            string a = Unique("A");
            Assert.Contains("添加成功", Post("/Manager/WordGrade/AddFeatA_Action", "name", a, "logo", "", "image", "", "sort", 1, "have", 1, "menu", 1, "profession", 0, "code", "ky", "vip", 0));
            int ia = Int("select id from web_feat_a where name = @p0", a);
            Assert.Contains(a, Get("/Manager/WordGrade/WordFeat"));
            Assert.Contains(a, Get("/Manager/WordGrade/AddFeatB/" + ia));
            Assert.Contains("添加成功", Post("/Manager/WordGrade/AddFeatB_Action", "sid", ia, "name", a + "B", "logo", "", "image", "", "template", 1, "have", 1, "sort", 1, "type", 1));
            int ib = Int("select id from web_feat_b where fatherId = @p0", ia);
            Assert.Contains("添加成功", Post("/Manager/WordGrade/AddFeatC_Action", "sid", ib, "name", a + "C", "logo", "", "image", "", "sort", 1, "template", 1));
            int ic = Int("select id from web_feat_c where fatherId = @p0", ib);
            Assert.Contains("添加成功", Post("/Manager/WordGrade/AddFeatD_Action", "sid", ic, "name", a + "D", "logo", "", "image", "", "sort", 1));
            int id = Int("select id from web_feat_d where fatherId = @p0", ic);
            Assert.Contains("添加成功", Post("/Manager/WordGrade/AddFeatE_Action", "sid", id, "name", a + "E", "logo", "", "image", "", "sort", 1));
            // UpdateFeat_Es lists the E entries under the given D.
            Assert.Contains(a + "E", Post("/Manager/WordGrade/UpdateFeat_Es/" + id));
            Assert.Contains(a + "D", Get("/Manager/WordGrade/EditFeatE/" + Int("select id from web_feat_e where fatherId = @p0", id)));

            Assert.Contains("删除成功", Post("/Manager/WordGrade/DelFeatC", "id", ic));
            // The D row and the E rows under it are both gone after C is deleted.
            Assert.Equal(0, Int("select (select count(*) from web_feat_d where id = @p0) + (select count(*) from web_feat_e where fatherId = @p0)", id));
        }

        /// <summary>
        /// Course and library pages and actions refuse a client with no admin sign-in.
        /// </summary>
        [Fact]
        public void CoursePagesAndActionsRefuseWithoutSignIn()
        {
            var anonymous = site.NewClient();
            // Pages redirect to the admin login, while actions answer with the Refused text.
            Assert.Equal("/Manager/Admin/Login", anonymous.GetAsync("/Manager/Course/Index").Result.Headers.Location.OriginalString);
            Assert.Contains(Refused, SiteFixture.Post(anonymous, "/Manager/Course/CodeAdd_Action", "ids", 1, "sum", 1));
            Assert.Contains(Refused, SiteFixture.Post(anonymous, "/Manager/Word/WordImport_Action"));

            // The module file upload and the talks' file-list rewrite are for signed-in admins only.
            Assert.Contains(Refused, SiteFixture.Get(anonymous, "/Manager/Course/ChangeScore"));
            // Posts a one-byte file in the Filedata field. The same call refuses the anonymous
            // client and succeeds for the admin.
            Func<HttpClient, string> upload = c => c.PostAsync("/Manager/Course/MulitUpload?action=upload",
                new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 1 }), "Filedata", "a.txt" } }).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains(Refused, upload(anonymous));
            Assert.Contains("\"state\":\"SUCCESS\"", upload(admin));
        }
    }
}
