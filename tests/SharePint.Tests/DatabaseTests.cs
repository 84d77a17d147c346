/*
 * Runs SPContext queries and saves against a fresh SQLite database for each test instance. The
 * constructor creates a temporary directory, points DataDirectory at it and runs schema.sql there,
 * and Dispose deletes the directory, so every SPContext a test opens lands in the same empty
 * database. Users seeds web_user rows with values derived from their position, and Names runs a
 * query in its own context and returns the NickNames in the order the query yields them. Each fact
 * checks one family of LINQ translations (saving, concurrency, LIKE escaping, null comparison,
 * paging, IN, decimals and dates, grouping and joins) against exact expected rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using SharePint.Context;
using Xunit;

namespace SharePint.Tests
{
    /// <summary>
    /// SPContext over a fresh SQLite database made from src/App_Data/schema.sql, through the mapping
    /// and the provider in stubs/Lib/Sqlite. Values come from variables, as in the controllers, so
    /// they reach SQL as parameters. DataDirectory is set for the whole process, so tests that use
    /// SPContext in-process share the collection "database" and do not run side by side.
    /// </summary>
    [Collection("database")]
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// A Guid in "N" format (32 hex digits, no hyphens) makes the path unique. xUnit builds a
        /// new instance for each fact, so no test sees rows left by another.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "sharepint-db-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The fixed timestamp carries 456 milliseconds, so round-trip checks also cover sub-second
        /// precision. Users offsets AddTime from it by whole days.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 3, 1, 10, 20, 30, 456);

        public DatabaseTests()
        {
            Directory.CreateDirectory(dir);
            // This has to happen before the first SPContext below, so that the schema script and
            // every later context use the database in this directory.
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
            using (SPContext db = new SPContext())
                db.Database.ExecuteSqlCommand(File.ReadAllText(Path.Combine(SiteFixture.Root, "src", "App_Data", "schema.sql")));
        }

        public void Dispose()
        {
            // Recursive delete removes the database file too. Every context has been disposed by
            // its using block by this point.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Row i gets OpenId "o"+i, Balance 1.25*(i+1), PressId i%2 and AddTime Day plus i days.
        /// For example, Users("u0","u1","u2") gives balances 1.25, 2.50 and 3.75 and PressIds 0, 1
        /// and 0. Tests that compare Id or UserId with fixed numbers rely on the fresh table giving
        /// the first row Id 1.
        /// </summary>
        private static void Users(params string[] names)
        {
            using (SPContext db = new SPContext())
            {
                for (int i = 0; i < names.Length; i++)
                    db.web_user.Add(new web_user { OpenId = "o" + i, NickName = names[i], Balance = 1.25m * (i + 1), PressId = i % 2, AddTime = Day.AddDays(i) });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// ToList runs inside the using, so the rows are read before the context is disposed. When
        /// the query has no OrderBy, the result follows the database's return order, which the
        /// callers expect to be insertion order.
        /// </summary>
        private static List<string> Names(Func<SPContext, IQueryable<web_user>> query)
        {
            using (SPContext db = new SPContext())
                return query(db).Select(m => m.NickName).ToList();
        }

        [Fact]
        public void SavesReadsChangesAndDeletesAsTheControllersDo()
        {
            int id;
            using (SPContext db = new SPContext())
            {
                var user = new web_user { OpenId = "a", NickName = "A", Balance = 5m, AddTime = DateTime.Now };
                db.web_user.Add(user);
                db.web_user.Add(new web_user { OpenId = "b", NickName = "B", Balance = 7m, AddTime = DateTime.Now });
                db.SaveChanges();
                // B was added after A in the same save, and later steps rely on B's Id being id +
                // 1.
                id = user.Id;
                Assert.True(id > 0);
            }
            string openId = "a";
            // The value 99 matches no row, so Count gives 2 and Sum gives 5 + 7 = 12. Captured
            // variables like this list and openId reach SQL as parameters.
            var ids = new List<int> { id, id + 1, 99 };
            using (SPContext db = new SPContext())
            {
                Assert.Equal("A", db.web_user.Where(m => m.OpenId == openId).FirstOrDefault().NickName);
                Assert.Equal(2, db.web_user.Count(m => ids.Contains(m.Id)));
                Assert.Equal(12m, db.web_user.Where(m => ids.Contains(m.Id)).Sum(m => m.Balance));
                Assert.True(db.web_user.Any(m => m.Balance > 6m));
                // With rows ordered by Id, Skip(1) leaves only B. Take(5) asking for more rows
                // than remain returns just that one.
                Assert.Equal(new[] { "B" }, db.web_user.OrderBy(m => m.Id).Skip(1).Take(5).Select(m => m.NickName).ToArray());
                Assert.Null(db.web_user.FirstOrDefault(m => m.OpenId == "none"));
            }
            using (SPContext db = new SPContext())
            {
                // A detached instance marked Modified writes every column by key without loading
                // the row first. A becomes NickName A2, Balance 6 and AddTime Day.
                var user = new web_user { Id = id, OpenId = "a", NickName = "A2", Balance = 6m, AddTime = Day };
                db.Entry(user).State = EntityState.Modified;
                db.SaveChanges();
                // Find loads B into this context, and change tracking turns the edit into an
                // update from 7 to 5.
                var b = db.web_user.Find(id + 1);
                b.Balance -= 2m;
                db.SaveChanges();
            }
            // A save through another context while a query is still being read.
            using (SPContext db = new SPContext())
                foreach (var user in db.web_user.Where(m => m.Balance > 0))
                    using (SPContext other = new SPContext())
                    {
                        other.web_user.Find(user.Id).Remark = "seen";
                        other.SaveChanges();
                    }
            using (SPContext db = new SPContext())
            {
                Assert.Equal(2, db.web_user.Count(m => m.Remark == "seen"));
                Assert.Equal("A2", db.web_user.Find(id).NickName);
                Assert.Equal(5m, db.web_user.Find(id + 1).Balance);
                using (var tx = db.Database.BeginTransaction())
                {
                    db.web_user.Remove(db.web_user.Find(id));
                    db.SaveChanges();
                    // Rolling back undoes the delete that was already saved inside the
                    // transaction, so the next context still counts 2 rows.
                    tx.Rollback();
                }
            }
            using (SPContext db = new SPContext())
            {
                Assert.Equal(2, db.web_user.Count());
                db.web_user.Remove(db.web_user.Find(id));
                db.SaveChanges();
                // Find returns null because the row is gone from the database and the removed
                // entity is no longer tracked.
                Assert.Null(db.web_user.Find(id));
            }
            // A row changed by someone else meanwhile: the rows-affected check reports it.
            using (SPContext db = new SPContext())
            {
                // b is tracked with its values as loaded. The other context then deletes that row,
                // so the update to NickName matches zero rows and SaveChanges throws instead of
                // succeeding silently.
                var b = db.web_user.Find(id + 1);
                using (SPContext other = new SPContext())
                {
                    other.web_user.Remove(other.web_user.Find(id + 1));
                    other.SaveChanges();
                }
                b.NickName = "gone";
                Assert.Throws<System.Data.Entity.Infrastructure.DbUpdateConcurrencyException>(() => db.SaveChanges());
            }
        }

        [Fact]
        public void ContainsStartsWithAndEndsWithTakePercentAndUnderscoreLiterally()
        {
            // "AXB" differs from "axb" only in case, and the other names differ only in the middle
            // character, so each assertion below isolates one matching rule.
            Users("a%b", "a_b", "axb", "a~b", "AXB");
            string percent = "%", underscore = "_", tilde = "a~";
            // If % and _ in a value were treated as wildcards, these queries would match every
            // row. Only the literal character matches here.
            Assert.Equal(new[] { "a%b" }, Names(db => db.web_user.Where(m => m.NickName.Contains(percent))));
            Assert.Equal(new[] { "a_b" }, Names(db => db.web_user.Where(m => m.NickName.Contains(underscore))));
            // A tilde in a StartsWith value is also matched as itself, so only "a~b" is returned.
            Assert.Equal(new[] { "a~b" }, Names(db => db.web_user.Where(m => m.NickName.StartsWith(tilde))));
            Assert.Equal(new[] { "a_b" }, Names(db => db.web_user.Where(m => m.NickName.EndsWith("_b"))));
            // Both "axb" and "AXB" are returned, so Contains matches without regard to case, and
            // they come back in insertion order.
            Assert.Equal(new[] { "axb", "AXB" }, Names(db => db.web_user.Where(m => m.NickName.Contains("x"))));
            // The C# meaning must carry over: "axb".IndexOf("X") is -1 because IndexOf here is
            // case-sensitive, while "AXB" has X at index 1 and Substring(1, 2) equal to "XB". Only
            // AXB passes all three tests.
            Assert.Equal(new[] { "AXB" }, Names(db => db.web_user.Where(m => m.NickName.ToLower() == "axb" && m.NickName.IndexOf("X") == 1 && m.NickName.Substring(1, 2) == "XB")));
        }

        [Fact]
        public void NullsCompareAsInCSharp()
        {
            using (SPContext db = new SPContext())
            {
                db.web_word.Add(new web_word { Name = "owned", UserId = 1, AddTime = Day });
                db.web_word.Add(new web_word { Name = "orphan", UserId = null, AddTime = Day });
                db.SaveChanges();
                int? none = null, one = 1;
                // Comparing with a variable that holds null has to select the null row, as in C#.
                // A plain SQL "=" against NULL would select nothing.
                Assert.Equal(new[] { "orphan" }, db.web_word.Where(m => m.UserId == none).Select(m => m.Name).ToArray());
                // In C#, null != 1 is true, so the orphan row is returned.
                Assert.Equal(new[] { "orphan" }, db.web_word.Where(m => m.UserId != one).Select(m => m.Name).ToArray());
                Assert.Equal(new[] { "owned" }, db.web_word.Where(m => m.UserId == one && m.Remark == null).Select(m => m.Name).ToArray());
            }
        }

        [Fact]
        public void PagesInTheOrderAsked()
        {
            Users("u0", "u1", "u2", "u3", "u4", "u5");
            int page = 2, size = 2;
            // Balances rise with the index (1.25 for u0 up to 7.50 for u5), so descending order is
            // u5, u4, u3, u2 and so on. Page 2 of size 2 skips 2 rows and yields u3 and u2.
            Assert.Equal(new[] { "u3", "u2" }, Names(db => db.web_user.OrderByDescending(m => m.Balance).Skip((page - 1) * size).Take(size)));
            // The PressId 0 rows are u0, u2 and u4. With every key equal, the ThenByDescending on
            // Id decides the order: u4, u2, u0.
            Assert.Equal(new[] { "u4", "u2", "u0" }, Names(db => db.web_user.Where(m => m.PressId == 0).OrderBy(m => m.PressId).ThenByDescending(m => m.Id)));
            // Take before Skip must keep its order: the first three by Id are u0, u1 and u2, and
            // skipping one leaves u1 and u2. Skip then Take would give u1, u2 and u3.
            Assert.Equal(new[] { "u1", "u2" }, Names(db => db.web_user.OrderBy(m => m.Id).Take(3).Skip(1)));
        }

        [Fact]
        public void InWithAnEmptyListOrASubquery()
        {
            Users("u0", "u1", "u2");
            var empty = new List<int>();
            Assert.Empty(Names(db => db.web_user.Where(m => empty.Contains(m.Id))));
            Assert.Equal(3, Names(db => db.web_user.Where(m => !empty.Contains(m.Id))).Count);
            using (SPContext db = new SPContext())
            {
                db.web_word.Add(new web_word { Name = "w", UserId = 2, AddTime = Day });
                db.SaveChanges();
            }
            // The only word has UserId 2, which is u1's Id on the fresh table, so the subquery
            // form of Contains returns u1.
            Assert.Equal(new[] { "u1" }, Names(db => db.web_user.Where(m => db.web_word.Select(w => w.UserId).Contains(m.Id))));
        }

        [Fact]
        public void DecimalsAndDatesRoundTripAndCompare()
        {
            using (SPContext db = new SPContext())
            {
                // Row a has both AddTime and SharedTime set to Day. Row b's AddTime is Day plus 12
                // hours, and b sets no SharedTime.
                db.web_user.Add(new web_user { NickName = "a", Balance = 0.1m, Profit = 10m, AddTime = Day, SharedTime = Day });
                db.web_user.Add(new web_user { NickName = "b", Balance = 0.2m, Profit = 3m, AddTime = Day.AddDays(1).AddHours(-12) });
                db.web_word.Add(new web_word { Name = "w", Price = 10m, oldPrice = 4m, AddTime = Day });
                db.SaveChanges();
            }
            decimal limit = 0.15m;
            DateTime from = Day.AddHours(1);
            using (SPContext db = new SPContext())
            {
                var a = db.web_user.First(m => m.NickName == "a");
                // Equality with Day includes its 456 milliseconds.
                Assert.Equal(Day, a.AddTime);
                Assert.Equal(Day, a.SharedTime);
                // A decimal sum gives exactly 0.3. Binary floating point would not give exactly
                // 0.3 for 0.1 + 0.2.
                Assert.Equal(0.3m, db.web_user.Sum(m => m.Balance));
                Assert.Equal(0.2m, db.web_user.Max(m => m.Balance));
                // a fails both tests: its balance 0.1 is not above 0.15, and its AddTime Day is
                // before Day plus 1 hour. b passes with 0.2 and Day plus 12 hours, which is
                // earlier than now.
                Assert.Equal(new[] { "b" }, db.web_user.Where(m => m.Balance > limit && m.AddTime > from && m.AddTime < DateTime.Now).Select(m => m.NickName).ToArray());
                // The division runs on decimals, so 10 / 4 gives 2.5.
                Assert.Equal(2.5m, db.web_word.Select(m => m.Price / m.oldPrice).First());
                // Day is 10:20:30, and b's AddTime is 22:20:30 on the same date, so truncating
                // both to the date matches both rows.
                Assert.Equal(2, db.web_user.Count(m => DbFunctions.TruncateTime(m.AddTime) == Day.Date));
                // For a, Day plus 1 day is later than AddTime Day. b has no SharedTime set, so the
                // comparison doesn't hold for it.
                Assert.Equal(new[] { "a" }, db.web_user.Where(m => DbFunctions.AddDays(m.SharedTime, 1) > m.AddTime).Select(m => m.NickName).ToArray());
                Assert.Equal(Day.AddHours(12), db.web_user.Max(m => m.AddTime));
            }
        }

        [Fact]
        public void GroupsJoinsAndSubqueries()
        {
            Users("u0", "u1", "u2", "u3", "u4");
            using (SPContext db = new SPContext())
            {
                db.web_word.Add(new web_word { Name = "w1", UserId = 1, AddTime = Day });
                db.web_word.Add(new web_word { Name = "w2", UserId = null, AddTime = Day });
                db.SaveChanges();
                // The PressId 0 rows are u0, u2 and u4, giving 1.25 + 3.75 + 6.25 = 11.25. The
                // PressId 1 rows are u1 and u3, giving 2.50 + 5.00 = 7.50.
                var groups = db.web_user.GroupBy(m => m.PressId).Select(g => new { g.Key, n = g.Count(), sum = g.Sum(x => x.Balance) }).OrderBy(g => g.Key).ToList();
                Assert.Equal(new[] { "0:3:11.25", "1:2:7.50" }, groups.Select(g => g.Key + ":" + g.n + ":" + g.sum.ToString("0.00")).ToArray());
                // Only the PressId 1 group has fewer than 3 rows, so HAVING-style filtering keeps
                // key 1 alone.
                Assert.Equal(new[] { 1 }, db.web_user.GroupBy(m => m.PressId).Where(g => g.Count() < 3).Select(g => g.Key).ToArray());
                Assert.Equal(new[] { 0, 1 }, db.web_user.Select(m => m.PressId).Distinct().OrderBy(p => p).ToArray());
                // The inner join drops w2, whose UserId is null, and pairs w1 (UserId 1) with u0.
                Assert.Equal(new[] { "w1:u0" }, db.web_word.Join(db.web_user, w => w.UserId, u => u.Id, (w, u) => w.Name + ":" + u.NickName).ToArray());
                // The group join with DefaultIfEmpty keeps w2 with a null user. Ordering by Name
                // makes the result u0 followed by null.
                var left = (from w in db.web_word join u in db.web_user on w.UserId equals u.Id into us from u in us.DefaultIfEmpty() orderby w.Name select u.NickName).ToArray();
                Assert.Equal(new[] { "u0", null }, left);
                // The correlated subquery runs for each user: u0 owns w1, and u1 owns no word, so
                // FirstOrDefault gives null. Take(2) applies after the projection.
                var firstWord = db.web_user.OrderBy(u => u.Id).Select(u => db.web_word.Where(w => w.UserId == u.Id).Select(w => w.Name).FirstOrDefault()).Take(2).ToArray();
                Assert.Equal(new[] { "w1", null }, firstWord);
            }
        }
    }
}
