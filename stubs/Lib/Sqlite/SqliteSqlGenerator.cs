// Part of the EF6 store provider over Mono.Data.Sqlite that stands in for System.Data.SQLite.EF6
// (whose native SQLite.Interop has no Arm build; this machine is aarch64). See SqliteProviderServices.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Text;

namespace SharePint.Stubs.Sqlite
{
    /// <summary>
    /// Writes SQLite SQL for EF6 command trees. Each relational node becomes a SELECT; a node is
    /// merged into the SELECT below it where SQL allows (filter, project, sort, skip, limit, group
    /// over a plain select) and otherwise reads it as a sub-select. A row is a tree of named members
    /// whose leaves are SQL expressions; flattened, its leaves are the columns "a.b.c".
    /// </summary>
    internal sealed class SqliteSqlGenerator
    {
        /// <summary>
        /// Walks an EF6 command tree once and writes one SQLite statement into the given command.
        /// Query trees go through Rel and Render. Modification trees become INSERT, UPDATE or
        /// DELETE, followed by a SELECT for returned values. Rel builds a Select whose clauses stay
        /// open for merging until DISTINCT, an aggregate, LIMIT or OFFSET closes it; after that,
        /// Wrap nests it as a sub-select. Value turns scalar nodes into Row trees of SQL text,
        /// resolving tree variables through vars, which Bind sets only while one body runs. Each
        /// constant is added to the command as a numbered parameter.
        /// </summary>
        private readonly DbCommand command;
        private readonly Dictionary<string, Row> vars = new Dictionary<string, Row>();
        private int aliases;

        public SqliteSqlGenerator(DbCommand command)
        {
            this.command = command;
        }

        private sealed class Row
        {
            public readonly string Sql;
            public readonly List<KeyValuePair<string, Row>> Members;
            public Row(string sql) { Sql = sql; }
            public Row(List<KeyValuePair<string, Row>> members) { Members = members; }

            public Row this[string name]
            {
                get { return Members.First(m => m.Key == name).Value; }
            }

            public IEnumerable<KeyValuePair<string, string>> Columns(string prefix = null)
            {
                if (Members == null)
                    return new[] { new KeyValuePair<string, string>(prefix ?? "v", Sql) };
                return Members.SelectMany(m => m.Value.Columns(prefix == null ? m.Key : prefix + "." + m.Key));
            }

            /// <summary>The same row, each column read through the given column name.</summary>
            public Row Over(Func<string, string> column, string prefix = null)
            {
                if (Members == null) return new Row(column(prefix ?? "v"));
                return new Row(Members.Select(m => Pair(m.Key, m.Value.Over(column, prefix == null ? m.Key : prefix + "." + m.Key))).ToList());
            }
        }

        private sealed class Select
        {
            public string From, Where, GroupBy, OrderBy, Limit, Offset;
            public bool Distinct, Aggregate, Projected, Join;
            public Row Row;
            public bool Closed { get { return Distinct || Aggregate || Limit != null || Offset != null; } }
        }

        public string Generate(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
                return query.Query.ResultType.EdmType is CollectionType ? Render(Rel(query.Query)) : "SELECT " + Columns(Value(query.Query));
            var modification = (DbModificationCommandTree)tree;
            var target = ((DbScanExpression)modification.Target.Expression).Target;
            string table = Quote(target.Table ?? target.Name);
            return Bind(modification.Target.VariableName, Typed(target.ElementType, c => table + "." + Quote(c)), () =>
            {
                var insert = tree as DbInsertCommandTree;
                if (insert != null)
                {
                    var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    string sql = "INSERT INTO " + table + (clauses.Count == 0 ? " DEFAULT VALUES" :
                        " (" + string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name))) +
                        ") VALUES (" + string.Join(", ", clauses.Select(c => Sql(c.Value))) + ")");
                    return sql + Returning(insert.Returning, table, "rowid = last_insert_rowid()");
                }
                var update = tree as DbUpdateCommandTree;
                if (update != null)
                {
                    var sets = update.SetClauses.Cast<DbSetClause>().Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name) + " = " + Sql(c.Value)).ToList();
                    if (sets.Count == 0)
                    {
                        string first = Quote(target.ElementType.KeyMembers[0].Name);
                        sets.Add(first + " = " + first);
                    }
                    string where = Sql(update.Predicate);
                    return "UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE " + where +
                        Returning(update.Returning, table, "changes() > 0 AND " + where);
                }
                return "DELETE FROM " + table + " WHERE " + Sql(((DbDeleteCommandTree)tree).Predicate);
            });
        }

        private string Returning(DbExpression returning, string table, string where)
        {
            return returning == null ? "" : "; SELECT " + Columns(Value(returning)) + " FROM " + table + " WHERE " + where;
        }

        // ---- relational nodes

        private Select Rel(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                {
                    var set = ((DbScanExpression)e).Target;
                    string a = Alias();
                    return new Select { From = Quote(set.Table ?? set.Name) + " AS " + a, Row = Typed(set.ElementType, c => a + "." + Quote(c)) };
                }
                case DbExpressionKind.Filter:
                {
                    var f = (DbFilterExpression)e;
                    var s = Open(Rel(f.Input.Expression));
                    string where = Bind(f.Input.VariableName, s.Row, () => Sql(f.Predicate));
                    s.Where = s.Where == null ? where : "(" + s.Where + " AND " + where + ")";
                    return s;
                }
                case DbExpressionKind.Project:
                {
                    var p = (DbProjectExpression)e;
                    var s = Rel(p.Input.Expression);
                    if (s.Distinct || s.Aggregate) s = Wrap(s);
                    s.Row = Bind(p.Input.VariableName, s.Row, () => Value(p.Projection));
                    s.Projected = true;
                    return s;
                }
                case DbExpressionKind.Sort:
                {
                    var o = (DbSortExpression)e;
                    var s = Open(Rel(o.Input.Expression));
                    s.OrderBy = Bind(o.Input.VariableName, s.Row, () => OrderBy(o.SortOrder));
                    return s;
                }
                case DbExpressionKind.Skip:
                {
                    var k = (DbSkipExpression)e;
                    var s = Open(Rel(k.Input.Expression));
                    s.OrderBy = Bind(k.Input.VariableName, s.Row, () => OrderBy(k.SortOrder));
                    s.Offset = Sql(k.Count);
                    return s;
                }
                case DbExpressionKind.Limit:
                {
                    var l = (DbLimitExpression)e;
                    if (l.WithTies) throw new NotSupportedException("SQLite provider: LIMIT WITH TIES");
                    var s = Rel(l.Argument);
                    if (s.Limit != null) s = Wrap(s);
                    s.Limit = Sql(l.Limit);
                    return s;
                }
                case DbExpressionKind.Distinct:
                {
                    var s = Rel(((DbDistinctExpression)e).Argument);
                    if (s.Distinct || s.Limit != null || s.Offset != null || s.OrderBy != null) s = Wrap(s);
                    s.Distinct = s.Projected = true;
                    return s;
                }
                case DbExpressionKind.GroupBy:
                    return GroupBy((DbGroupByExpression)e);
                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                case DbExpressionKind.FullOuterJoin:
                {
                    var j = (DbJoinExpression)e;
                    Select l = JoinInput(j.Left.Expression, true), r = JoinInput(j.Right.Expression, false);
                    string on = Bind(j.Left.VariableName, l.Row, () => Bind(j.Right.VariableName, r.Row, () => Sql(j.JoinCondition)));
                    string kind = e.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN " :
                        e.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN " : " FULL OUTER JOIN ";
                    return new Select
                    {
                        From = l.From + kind + r.From + " ON " + on, Join = true,
                        Row = new Row(new List<KeyValuePair<string, Row>> { Pair(j.Left.VariableName, l.Row), Pair(j.Right.VariableName, r.Row) }),
                    };
                }
                case DbExpressionKind.CrossJoin:
                {
                    var inputs = ((DbCrossJoinExpression)e).Inputs;
                    var selects = inputs.Select((b, i) => JoinInput(b.Expression, i == 0)).ToList();
                    return new Select
                    {
                        From = string.Join(" CROSS JOIN ", selects.Select(s => s.From)), Join = true,
                        Row = new Row(inputs.Select((b, i) => Pair(b.VariableName, selects[i].Row)).ToList()),
                    };
                }
                case DbExpressionKind.CrossApply:
                case DbExpressionKind.OuterApply:
                    return Apply((DbApplyExpression)e);
                case DbExpressionKind.UnionAll:
                case DbExpressionKind.Intersect:
                case DbExpressionKind.Except:
                {
                    var b = (DbBinaryExpression)e;
                    string op = e.ExpressionKind == DbExpressionKind.UnionAll ? " UNION ALL " : e.ExpressionKind == DbExpressionKind.Intersect ? " INTERSECT " : " EXCEPT ";
                    Select l = Rel(b.Left), r = Rel(b.Right);
                    string a = Alias();
                    return new Select
                    {
                        From = "(SELECT * FROM (" + Render(l) + ")" + op + "SELECT * FROM (" + Render(r) + ")) AS " + a,
                        Row = l.Row.Over(c => a + "." + Quote(c)),
                    };
                }
                case DbExpressionKind.NewInstance:
                {
                    // A collection of constants, such as the single row EF selects Any() and Count() from.
                    var items = ((DbNewInstanceExpression)e).Arguments.Select(Value).ToList();
                    var empty = Typed(((CollectionType)e.ResultType.EdmType).TypeUsage.EdmType, c => "NULL");
                    string a = Alias();
                    string body = items.Count == 0 ? "SELECT " + Columns(empty) + " WHERE 0" : string.Join(" UNION ALL ", items.Select(i => "SELECT " + Columns(i)));
                    return new Select { From = "(" + body + ") AS " + a, Row = (items.Count == 0 ? empty : items[0]).Over(c => a + "." + Quote(c)) };
                }
            }
            throw new NotSupportedException("SQLite provider: " + e.ExpressionKind + " as a table");
        }

        private Select GroupBy(DbGroupByExpression g)
        {
            var s = Open(Rel(g.Input.Expression));
            s.OrderBy = null;
            var names = ((RowType)((CollectionType)g.ResultType.EdmType).TypeUsage.EdmType).Properties;
            var members = new List<KeyValuePair<string, Row>>();
            var keys = new List<string>();
            Bind(g.Input.VariableName, s.Row, () => Bind(g.Input.GroupVariableName, s.Row, () =>
            {
                foreach (var key in g.Keys)
                {
                    keys.Add(Sql(key));
                    members.Add(Pair(names[members.Count].Name, new Row(keys[keys.Count - 1])));
                }
                foreach (var aggregate in g.Aggregates)
                    members.Add(Pair(names[members.Count].Name, new Row(Aggregate(aggregate))));
                return "";
            }));
            s.Row = new Row(members);
            s.GroupBy = keys.Count > 0 ? string.Join(", ", keys) : null;
            s.Aggregate = s.Projected = true;
            return s;
        }

        private string Aggregate(DbAggregate aggregate)
        {
            var f = aggregate as DbFunctionAggregate;
            if (f == null) throw new NotSupportedException("SQLite provider: group aggregate");
            string name = f.Function.Name;
            name = name == "Count" || name == "BigCount" ? "COUNT" : name == "Avg" ? "AVG" : name.ToUpperInvariant();
            if (name != "COUNT" && name != "AVG" && name != "SUM" && name != "MAX" && name != "MIN")
                throw new NotSupportedException("SQLite provider: aggregate " + f.Function.Name);
            return name + "(" + (f.Distinct ? "DISTINCT " : "") + Sql(f.Arguments[0]) + ")";
        }

        /// <summary>
        /// APPLY of a sub-select that gives at most one row (FirstOrDefault, an aggregate): each of
        /// its columns becomes a correlated scalar sub-select. SQLite has no LATERAL join.
        /// </summary>
        private Select Apply(DbApplyExpression e)
        {
            // System.Data.SQLite.EF6 refuses every APPLY join. This generator refuses only those
            // whose right side SingleRow cannot prove to give at most one row. For example, a
            // LIMIT whose count is a constant 1 passes, while a LIMIT 2 or a LIMIT given as a
            // parameter reference throws.
            if (!SingleRow(e.Apply.Expression)) throw new NotSupportedException("SQLite provider: APPLY of a sub-select with many rows");
            var l = JoinInput(e.Input.Expression, true);
            var s = new Select { From = l.From, Join = l.Join };
            var right = Bind(e.Input.VariableName, l.Row, () =>
            {
                var r = Rel(e.Apply.Expression);
                string sql = Render(r), a = Alias();
                if (e.ExpressionKind == DbExpressionKind.CrossApply) s.Where = "EXISTS (" + sql + ")";
                return r.Row.Over(c => "(SELECT " + a + "." + Quote(c) + " FROM (" + sql + ") AS " + a + ")");
            });
            s.Row = new Row(new List<KeyValuePair<string, Row>> { Pair(e.Input.VariableName, l.Row), Pair(e.Apply.VariableName, right) });
            return s;
        }

        private static bool SingleRow(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Limit:
                    var limit = ((DbLimitExpression)e).Limit as DbConstantExpression;
                    return limit != null && Convert.ToInt64(limit.Value) <= 1;
                case DbExpressionKind.GroupBy: return ((DbGroupByExpression)e).Keys.Count == 0;
                case DbExpressionKind.Project: return SingleRow(((DbProjectExpression)e).Input.Expression);
                case DbExpressionKind.Filter: return SingleRow(((DbFilterExpression)e).Input.Expression);
                case DbExpressionKind.Sort: return SingleRow(((DbSortExpression)e).Input.Expression);
                case DbExpressionKind.Skip: return SingleRow(((DbSkipExpression)e).Input.Expression);
                case DbExpressionKind.Distinct: return SingleRow(((DbDistinctExpression)e).Argument);
                case DbExpressionKind.NewInstance: return ((DbNewInstanceExpression)e).Arguments.Count <= 1;
            }
            return false;
        }

        /// <summary>A plain table or join is joined as it is; anything else as a sub-select.</summary>
        private Select JoinInput(DbExpression e, bool left)
        {
            var s = Rel(e);
            bool plain = s.Where == null && s.OrderBy == null && s.GroupBy == null && !s.Closed && !s.Projected && (left || !s.Join);
            return plain ? s : Wrap(s);
        }

        private Select Open(Select s)
        {
            return s.Closed ? Wrap(s) : s;
        }

        private Select Wrap(Select s)
        {
            string a = Alias();
            return new Select { From = "(" + Render(s) + ") AS " + a, Row = s.Row.Over(c => a + "." + Quote(c)) };
        }

        private string Render(Select s)
        {
            var sql = new StringBuilder("SELECT ");
            if (s.Distinct) sql.Append("DISTINCT ");
            sql.Append(Columns(s.Row)).Append(" FROM ").Append(s.From);
            if (s.Where != null) sql.Append(" WHERE ").Append(s.Where);
            if (s.GroupBy != null) sql.Append(" GROUP BY ").Append(s.GroupBy);
            if (s.OrderBy != null) sql.Append(" ORDER BY ").Append(s.OrderBy);
            if (s.Limit != null || s.Offset != null) sql.Append(" LIMIT ").Append(s.Limit ?? "-1");
            if (s.Offset != null) sql.Append(" OFFSET ").Append(s.Offset);
            return sql.ToString();
        }

        private static string Columns(Row row)
        {
            return string.Join(", ", row.Columns().Select(c => c.Value + " AS " + Quote(c.Key)));
        }

        private string OrderBy(IEnumerable<DbSortClause> keys)
        {
            return string.Join(", ", keys.Select(k => Sql(k.Expression) + (k.Ascending ? " ASC" : " DESC")));
        }

        // ---- values

        private string Sql(DbExpression e)
        {
            var row = Value(e);
            if (row.Sql == null) throw new NotSupportedException("SQLite provider: a row where a value is expected");
            return row.Sql;
        }

        private Row Value(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant: return new Row(Parameter(((DbConstantExpression)e).Value));
                case DbExpressionKind.Null: return new Row("NULL");
                case DbExpressionKind.ParameterReference: return new Row("@" + ((DbParameterReferenceExpression)e).ParameterName);
                case DbExpressionKind.VariableReference: return vars[((DbVariableReferenceExpression)e).VariableName];
                case DbExpressionKind.Property:
                {
                    var p = (DbPropertyExpression)e;
                    return Value(p.Instance)[p.Property.Name];
                }
                case DbExpressionKind.NewInstance:
                {
                    if (e.ResultType.EdmType is CollectionType) break;
                    var n = (DbNewInstanceExpression)e;
                    var members = ((StructuralType)e.ResultType.EdmType).Members;
                    return new Row(n.Arguments.Select((a, i) => Pair(members[i].Name, Value(a))).ToList());
                }
                case DbExpressionKind.Element:
                {
                    var s = Rel(((DbElementExpression)e).Argument);
                    string sql = Render(s), a = Alias();
                    return s.Row.Sql != null ? new Row("(" + sql + ")") : s.Row.Over(c => "(SELECT " + a + "." + Quote(c) + " FROM (" + sql + ") AS " + a + ")");
                }
                case DbExpressionKind.IsEmpty:
                    return new Row("(NOT EXISTS (" + Render(Rel(((DbIsEmptyExpression)e).Argument)) + "))");
                case DbExpressionKind.Any:
                case DbExpressionKind.All:
                {
                    var q = (DbQuantifierExpression)e;
                    var s = Open(Rel(q.Input.Expression));
                    string predicate = Bind(q.Input.VariableName, s.Row, () => Sql(q.Predicate));
                    bool any = e.ExpressionKind == DbExpressionKind.Any;
                    s.Where = (s.Where == null ? "" : s.Where + " AND ") + (any ? predicate : "(" + predicate + ") IS NOT 1");
                    return new Row("(" + (any ? "" : "NOT ") + "EXISTS (" + Render(s) + "))");
                }
                case DbExpressionKind.Equals: return Binary(e, " = ");
                case DbExpressionKind.NotEquals: return Binary(e, " <> ");
                case DbExpressionKind.LessThan: return Binary(e, " < ");
                case DbExpressionKind.LessThanOrEquals: return Binary(e, " <= ");
                case DbExpressionKind.GreaterThan: return Binary(e, " > ");
                case DbExpressionKind.GreaterThanOrEquals: return Binary(e, " >= ");
                case DbExpressionKind.And: return Binary(e, " AND ");
                case DbExpressionKind.Or: return Binary(e, " OR ");
                case DbExpressionKind.Not: return new Row("(NOT " + Sql(((DbNotExpression)e).Argument) + ")");
                case DbExpressionKind.IsNull: return new Row("(" + Sql(((DbIsNullExpression)e).Argument) + " IS NULL)");
                case DbExpressionKind.Like:
                {
                    var l = (DbLikeExpression)e;
                    return new Row("(" + Sql(l.Argument) + " LIKE " + Sql(l.Pattern) + (l.Escape.ExpressionKind == DbExpressionKind.Null ? "" : " ESCAPE " + Sql(l.Escape)) + ")");
                }
                case DbExpressionKind.Plus:
                case DbExpressionKind.Minus:
                case DbExpressionKind.Multiply:
                case DbExpressionKind.Modulo:
                case DbExpressionKind.Divide:
                case DbExpressionKind.UnaryMinus:
                {
                    var args = ((DbArithmeticExpression)e).Arguments.Select(Sql).ToList();
                    if (e.ExpressionKind == DbExpressionKind.UnaryMinus) return new Row("(-" + args[0] + ")");
                    // A decimal column holds whole numbers as integers; divide them as reals.
                    if (e.ExpressionKind == DbExpressionKind.Divide && !IsInteger(e.ResultType)) args[0] = "1.0 * " + args[0];
                    string op = e.ExpressionKind == DbExpressionKind.Plus ? " + " : e.ExpressionKind == DbExpressionKind.Minus ? " - " :
                        e.ExpressionKind == DbExpressionKind.Multiply ? " * " : e.ExpressionKind == DbExpressionKind.Modulo ? " % " : " / ";
                    return new Row("(" + args[0] + op + args[1] + ")");
                }
                case DbExpressionKind.Case:
                {
                    var c = (DbCaseExpression)e;
                    var sql = new StringBuilder("CASE");
                    for (int i = 0; i < c.When.Count; i++) sql.Append(" WHEN ").Append(Sql(c.When[i])).Append(" THEN ").Append(Sql(c.Then[i]));
                    return new Row(sql.Append(" ELSE ").Append(Sql(c.Else)).Append(" END").ToString());
                }
                case DbExpressionKind.Cast:
                {
                    string arg = Sql(((DbCastExpression)e).Argument);
                    var type = e.ResultType.EdmType as PrimitiveType;
                    if (type == null) return new Row(arg);
                    if (IsInteger(e.ResultType) || type.PrimitiveTypeKind == PrimitiveTypeKind.Boolean) return new Row("CAST(" + arg + " AS INTEGER)");
                    switch (type.PrimitiveTypeKind)
                    {
                        case PrimitiveTypeKind.Decimal:
                        case PrimitiveTypeKind.Double:
                        case PrimitiveTypeKind.Single: return new Row("CAST(" + arg + " AS REAL)");
                        case PrimitiveTypeKind.String: return new Row("CAST(" + arg + " AS TEXT)");
                    }
                    return new Row(arg);
                }
                case DbExpressionKind.In:
                {
                    var i = (DbInExpression)e;
                    return new Row("(" + Sql(i.Item) + " IN (" + string.Join(", ", i.List.Select(Sql)) + "))");
                }
                case DbExpressionKind.Function:
                    return new Row(Function((DbFunctionExpression)e));
            }
            throw new NotSupportedException("SQLite provider: " + e.ExpressionKind + " as a value");
        }

        private Row Binary(DbExpression e, string op)
        {
            var b = (DbBinaryExpression)e;
            return new Row("(" + Sql(b.Left) + op + Sql(b.Right) + ")");
        }

        private static bool IsInteger(TypeUsage type)
        {
            var p = type.EdmType as PrimitiveType;
            return p != null && (p.PrimitiveTypeKind == PrimitiveTypeKind.Int32 || p.PrimitiveTypeKind == PrimitiveTypeKind.Int64 ||
                p.PrimitiveTypeKind == PrimitiveTypeKind.Int16 || p.PrimitiveTypeKind == PrimitiveTypeKind.Byte || p.PrimitiveTypeKind == PrimitiveTypeKind.SByte);
        }

        private const string Stamp = "'%Y-%m-%d %H:%M:%f'";

        private static string Part(string format, string arg)
        {
            return "CAST(strftime('" + format + "', " + arg + ") AS INTEGER)";
        }

        private static string Diff(string format, int perDay, string a, string b)
        {
            return "CAST(round((julianday(strftime('" + format + "', " + b + ")) - julianday(strftime('" + format + "', " + a + "))) * " + perDay + ") AS INTEGER)";
        }

        /// <summary>The canonical functions (DbFunctions, string, Math and DateTime members in LINQ).</summary>
        private string Function(DbFunctionExpression e)
        {
            var a = e.Arguments.Select(Sql).ToList();
            if (e.Function.NamespaceName == "Edm")
            {
                switch (e.Function.Name)
                {
                    case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                    case "Contains": return "(instr(" + a[0] + ", " + a[1] + ") > 0)";
                    case "StartsWith": return "(substr(" + a[0] + ", 1, length(" + a[1] + ")) = " + a[1] + ")";
                    case "EndsWith": return "(length(" + a[1] + ") = 0 OR substr(" + a[0] + ", -length(" + a[1] + ")) = " + a[1] + ")";
                    case "IndexOf": return "instr(" + a[1] + ", " + a[0] + ")";
                    case "Length": return "length(" + a[0] + ")";
                    case "Substring": return "substr(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                    case "Left": return "substr(" + a[0] + ", 1, " + a[1] + ")";
                    case "Right": return "substr(" + a[0] + ", max(length(" + a[0] + ") - (" + a[1] + ") + 1, 1))";
                    case "ToUpper": return "upper(" + a[0] + ")";
                    case "ToLower": return "lower(" + a[0] + ")";
                    case "Trim": return "trim(" + a[0] + ")";
                    case "LTrim": return "ltrim(" + a[0] + ")";
                    case "RTrim": return "rtrim(" + a[0] + ")";
                    case "Replace": return "replace(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                    case "Abs": return "abs(" + a[0] + ")";
                    case "Ceiling": return "ceil(" + a[0] + ")";
                    case "Floor": return "floor(" + a[0] + ")";
                    case "Power": return "power(" + a[0] + ", " + a[1] + ")";
                    case "Round": return "round(" + a[0] + (a.Count > 1 ? ", " + a[1] : "") + ")";
                    case "Truncate": return "(trunc(" + a[0] + " * power(10, " + a[1] + ")) / power(10, " + a[1] + "))";
                    case "BitwiseAnd": return "(" + a[0] + " & " + a[1] + ")";
                    case "BitwiseOr": return "(" + a[0] + " | " + a[1] + ")";
                    case "BitwiseXor": return "((" + a[0] + " | " + a[1] + ") - (" + a[0] + " & " + a[1] + "))";
                    case "BitwiseNot": return "(~" + a[0] + ")";
                    case "CurrentDateTime": return "strftime(" + Stamp + ", 'now', 'localtime')";
                    case "CurrentUtcDateTime": return "strftime(" + Stamp + ", 'now')";
                    case "Year": return Part("%Y", a[0]);
                    case "Month": return Part("%m", a[0]);
                    case "Day": return Part("%d", a[0]);
                    case "Hour": return Part("%H", a[0]);
                    case "Minute": return Part("%M", a[0]);
                    case "Second": return Part("%S", a[0]);
                    case "DayOfYear": return Part("%j", a[0]);
                    case "Millisecond": return "CAST(substr(strftime('%f', " + a[0] + "), 4) AS INTEGER)";
                    case "TruncateTime": return "strftime('%Y-%m-%d 00:00:00.000', " + a[0] + ")";
                    case "CreateDateTime": return "printf('%04d-%02d-%02d %02d:%02d:%06.3f', " + string.Join(", ", a) + ")";
                    case "AddYears": return "strftime(" + Stamp + ", " + a[0] + ", (" + a[1] + ") || ' years')";
                    case "AddMonths": return "strftime(" + Stamp + ", " + a[0] + ", (" + a[1] + ") || ' months')";
                    case "AddDays": return "strftime(" + Stamp + ", " + a[0] + ", (" + a[1] + ") || ' days')";
                    case "AddHours": return "strftime(" + Stamp + ", " + a[0] + ", (" + a[1] + ") || ' hours')";
                    case "AddMinutes": return "strftime(" + Stamp + ", " + a[0] + ", (" + a[1] + ") || ' minutes')";
                    case "AddSeconds": return "strftime(" + Stamp + ", " + a[0] + ", (" + a[1] + ") || ' seconds')";
                    case "AddMilliseconds": return "strftime(" + Stamp + ", " + a[0] + ", ((" + a[1] + ") / 1000.0) || ' seconds')";
                    case "DiffYears": return "(" + Part("%Y", a[1]) + " - " + Part("%Y", a[0]) + ")";
                    case "DiffMonths": return "((" + Part("%Y", a[1]) + " - " + Part("%Y", a[0]) + ") * 12 + " + Part("%m", a[1]) + " - " + Part("%m", a[0]) + ")";
                    case "DiffDays": return Diff("%Y-%m-%d", 1, a[0], a[1]);
                    case "DiffHours": return Diff("%Y-%m-%d %H:00:00", 24, a[0], a[1]);
                    case "DiffMinutes": return Diff("%Y-%m-%d %H:%M:00", 1440, a[0], a[1]);
                    case "DiffSeconds": return Diff("%Y-%m-%d %H:%M:%S", 86400, a[0], a[1]);
                }
            }
            throw new NotSupportedException("SQLite provider: function " + e.Function.FullName);
        }

        // ---- helpers

        private string Parameter(object value)
        {
            var p = command.CreateParameter();
            p.ParameterName = "@c" + command.Parameters.Count;
            p.Value = SqliteProviderServices.ToStore(value);
            command.Parameters.Add(p);
            return p.ParameterName;
        }

        private T Bind<T>(string name, Row row, Func<T> body)
        {
            Row outer;
            vars.TryGetValue(name, out outer);
            vars[name] = row;
            try { return body(); }
            finally { if (outer != null) vars[name] = outer; else vars.Remove(name); }
        }

        private string Alias()
        {
            return "t" + aliases++;
        }

        private static Row Typed(EdmType type, Func<string, string> column, string prefix = null)
        {
            var structural = type as StructuralType;
            if (structural == null) return new Row(column(prefix ?? "v"));
            return new Row(structural.Members.OfType<EdmProperty>()
                .Select(p => Pair(p.Name, Typed(p.TypeUsage.EdmType, column, prefix == null ? p.Name : prefix + "." + p.Name))).ToList());
        }

        private static KeyValuePair<string, Row> Pair(string name, Row row)
        {
            return new KeyValuePair<string, Row>(name, row);
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
