// Stands in for an Entity Framework 6 provider for PostgreSQL (no such provider is served here): SQL text from EF6 command trees.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace EntityFramework6.PostgreSql
{
    /// <summary>
    /// Turns Entity Framework 6 command trees into PostgreSQL SQL text. Query trees go through Rel
    /// recursively and become nested SELECTs with generated aliases t1, t2 and so on. Each result
    /// carries a Shape that maps the members of its element type to output columns named c1, c2 and
    /// so on. X renders scalar expressions, resolving variable references through the vars map that
    /// Bind and Target fill. Insert, update and delete trees set dml, so constants become numbered
    /// Npgsql parameters when a parameter collection was given; otherwise constants are written
    /// inline by Lit. The alias counter, the variable bindings and the dml flag persist across
    /// calls on one instance. Any node kind not handled throws NotSupportedException.
    /// </summary>
    class Shape : List<KeyValuePair<string, object>>
    {
        public object Get(string name) => this.First(p => p.Key == name).Value;
    }

    // A relational input: a table or a SELECT, and where each member of its element type lies among its columns.
    class Rel
    {
        public string Sql, Table;
        public object Shape;
        public string From => Table ?? "(" + Sql + ")";
        public string Sub => "(" + (Sql ?? "SELECT * FROM " + Table) + ")";
    }

    class PgSqlGenerator
    {
        static readonly Dictionary<DbExpressionKind, string> Ops = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, " = " }, { DbExpressionKind.NotEquals, " <> " }, { DbExpressionKind.LessThan, " < " },
            { DbExpressionKind.GreaterThan, " > " }, { DbExpressionKind.LessThanOrEquals, " <= " }, { DbExpressionKind.GreaterThanOrEquals, " >= " },
            { DbExpressionKind.Plus, " + " }, { DbExpressionKind.Minus, " - " }, { DbExpressionKind.Multiply, " * " },
            { DbExpressionKind.Divide, " / " }, { DbExpressionKind.Modulo, " % " },
        };

        static readonly Dictionary<string, NpgsqlDbType> DbTypes = new Dictionary<string, NpgsqlDbType>
        {
            { "bool", NpgsqlDbType.Boolean }, { "int2", NpgsqlDbType.Smallint }, { "int4", NpgsqlDbType.Integer }, { "int8", NpgsqlDbType.Bigint },
            { "float4", NpgsqlDbType.Real }, { "float8", NpgsqlDbType.Double }, { "numeric", NpgsqlDbType.Numeric }, { "text", NpgsqlDbType.Text },
            { "timestamp", NpgsqlDbType.Timestamp }, { "timestamptz", NpgsqlDbType.TimestampTz }, { "interval", NpgsqlDbType.Interval },
            { "uuid", NpgsqlDbType.Uuid }, { "bytea", NpgsqlDbType.Bytea },
        };

        readonly NpgsqlParameterCollection pars; // null: constants are written as literals (migrations)
        readonly Dictionary<string, KeyValuePair<string, object>> vars = new Dictionary<string, KeyValuePair<string, object>>();
        bool dml;
        int aliases;

        public PgSqlGenerator(NpgsqlParameterCollection pars) { this.pars = pars; }

        public string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree q:
                    var r = Rel(q.Query);
                    if (q.Query is DbProjectExpression) return r.Sql;
                    var a = Alias();
                    var cols = new List<string>();
                    Copy(a, r.Shape, cols);
                    return "SELECT " + string.Join(", ", cols) + " FROM " + r.From + " AS " + a;
                case DbInsertCommandTree i:
                    return "INSERT INTO " + Target(i.Target) + (i.SetClauses.Count == 0 ? " DEFAULT VALUES" : " (" + Join(i.SetClauses, s => X(((DbSetClause)s).Property))
                        + ") VALUES (" + Join(i.SetClauses, s => X(((DbSetClause)s).Value)) + ")") + Returning(i.Returning);
                case DbUpdateCommandTree u:
                    var table = Target(u.Target);
                    var key = Q(((DbScanExpression)u.Target.Expression).Target.ElementType.KeyMembers[0].Name);
                    return "UPDATE " + table + " SET " + (u.SetClauses.Count == 0 ? key + " = " + key
                        : Join(u.SetClauses, s => X(((DbSetClause)s).Property) + " = " + X(((DbSetClause)s).Value))) + " WHERE " + X(u.Predicate) + Returning(u.Returning);
                case DbDeleteCommandTree d:
                    return "DELETE FROM " + Target(d.Target) + " WHERE " + X(d.Predicate);
                case DbFunctionCommandTree f:
                    return "SELECT * FROM " + Q(f.EdmFunction.StoreFunctionNameAttribute ?? f.EdmFunction.Name) + "(" + Join(f.Parameters, p => "@" + p.Key) + ")";
            }
            throw new NotSupportedException(tree.GetType().Name);
        }

        string Target(DbExpressionBinding b)
        {
            dml = true;
            var set = ((DbScanExpression)b.Expression).Target;
            vars[b.VariableName] = KV(null, ScanShape(set));
            return Q(set.Table ?? set.Name);
        }

        // EF reads the returned columns by their property names.
        string Returning(DbExpression r) => r == null ? "" : " RETURNING " + Join(((DbNewInstanceExpression)r).Arguments, a => X(a) + " AS \"" + ((DbPropertyExpression)a).Property.Name + "\"");

        static Shape ScanShape(EntitySetBase set)
        {
            var sh = new Shape();
            foreach (var p in set.ElementType.Members.OfType<EdmProperty>()) sh.Add(KV(p.Name, p.Name));
            return sh;
        }

        Rel Rel(DbExpression e)
        {
            string a, tail;
            Rel r, r2;
            var cols = new List<string>();
            switch (e)
            {
                case DbScanExpression s:
                    return new Rel { Table = Q(s.Target.Table ?? s.Target.Name), Shape = ScanShape(s.Target) };
                case DbFilterExpression f:
                    a = Bind(f.Input, out r);
                    return Sel(r.Shape, "SELECT * FROM " + r.From + " AS " + a + " WHERE " + X(f.Predicate));
                case DbProjectExpression p:
                    a = Chain(p.Input.Expression, out r, out tail);
                    vars[p.Input.VariableName] = KV(a, r.Shape);
                    var sh = Flatten(p.Projection, cols);
                    return Sel(sh, "SELECT " + string.Join(", ", cols) + " FROM " + r.From + " AS " + a + tail);
                case DbSortExpression _:
                case DbSkipExpression _:
                case DbLimitExpression _:
                    a = Chain(e, out r, out tail);
                    return Sel(r.Shape, "SELECT * FROM " + r.From + " AS " + a + tail);
                case DbDistinctExpression d:
                    r = Rel(d.Argument);
                    return Sel(r.Shape, "SELECT DISTINCT * FROM " + r.From + " AS " + Alias());
                case DbJoinExpression j:
                    a = Bind(j.Left, out r);
                    var ra = Bind(j.Right, out r2);
                    return Combine(new[] { j.Left, j.Right }, r.From + " AS " + a + (j.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN "
                        : j.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT JOIN " : " FULL JOIN ") + r2.From + " AS " + ra + " ON " + X(j.JoinCondition));
                case DbCrossJoinExpression cj:
                    return Combine(cj.Inputs, string.Join(" CROSS JOIN ", cj.Inputs.Select(b => { var x = Bind(b, out var rb); return rb.From + " AS " + x; }).ToList()));
                case DbApplyExpression ap:
                    a = Bind(ap.Input, out r);
                    var aa = Bind(ap.Apply, out r2);
                    var cross = ap.ExpressionKind == DbExpressionKind.CrossApply;
                    return Combine(new[] { ap.Input, ap.Apply }, r.From + " AS " + a + (cross ? " CROSS JOIN LATERAL " : " LEFT JOIN LATERAL ") + r2.Sub + " AS " + aa + (cross ? "" : " ON TRUE"));
                case DbGroupByExpression g:
                    r = Rel(g.Input.Expression);
                    a = Alias();
                    vars[g.Input.VariableName] = vars[g.Input.GroupVariableName] = KV(a, r.Shape);
                    var props = Props(((CollectionType)g.ResultType.EdmType).TypeUsage.EdmType).ToList();
                    var gs = new Shape();
                    var keys = new List<string>();
                    foreach (var k in g.Keys)
                    {
                        var x = X(k);
                        keys.Add(k is DbConstantExpression ? "CAST(" + x + " AS " + TypeName(k.ResultType) + ")" : x);
                        gs.Add(KV(props[gs.Count].Name, Column(cols, x)));
                    }
                    foreach (DbFunctionAggregate ag in g.Aggregates) gs.Add(KV(props[gs.Count].Name, Column(cols, Aggregate(ag))));
                    return Sel(gs, "SELECT " + string.Join(", ", cols) + " FROM " + r.From + " AS " + a + (keys.Count > 0 ? " GROUP BY " + string.Join(", ", keys) : ""));
                case DbUnionAllExpression _:
                case DbIntersectExpression _:
                case DbExceptExpression _:
                    var be = (DbBinaryExpression)e;
                    r = Rel(be.Left);
                    r2 = Rel(be.Right);
                    a = Alias();
                    var a2 = Alias();
                    var cols2 = new List<string>();
                    var us = Copy(a, r.Shape, cols);
                    Copy(a2, r2.Shape, cols2);
                    return Sel(us, "SELECT " + string.Join(", ", cols) + " FROM " + r.From + " AS " + a + (e is DbUnionAllExpression ? " UNION ALL " : e is DbIntersectExpression ? " INTERSECT " : " EXCEPT ")
                        + "SELECT " + string.Join(", ", cols2) + " FROM " + r2.From + " AS " + a2);
                case DbNewInstanceExpression n:
                    object ns = null;
                    var rows = (n.Arguments.Count == 0 ? new[] { ((CollectionType)n.ResultType.EdmType).TypeUsage.Null() } : n.Arguments.ToArray())
                        .Select(x => { var c = new List<string>(); ns = Flatten(x, c); return "SELECT " + string.Join(", ", c); }).ToList();
                    return Sel(ns, string.Join(" UNION ALL ", rows) + (n.Arguments.Count == 0 ? " WHERE FALSE" : ""));
            }
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        // Sort, Skip and Limit over one input become the ORDER BY / OFFSET / LIMIT tail of the SELECT that reads it.
        string Chain(DbExpression e, out Rel r, out string tail)
        {
            string a;
            switch (e)
            {
                case DbSortExpression s:
                    a = Bind(s.Input, out r);
                    tail = OrderBy(s.SortOrder);
                    return a;
                case DbSkipExpression k:
                    a = Bind(k.Input, out r);
                    tail = OrderBy(k.SortOrder) + " OFFSET " + X(k.Count);
                    return a;
                case DbLimitExpression l:
                    if (l.Argument is DbSortExpression || l.Argument is DbSkipExpression) a = Chain(l.Argument, out r, out tail);
                    else
                    {
                        r = Rel(l.Argument);
                        a = Alias();
                        tail = "";
                    }
                    tail += " LIMIT " + X(l.Limit);
                    return a;
            }
            r = Rel(e);
            tail = "";
            return Alias();
        }

        string OrderBy(IList<DbSortClause> order) => " ORDER BY " + Join(order, c => X(c.Expression) + (c.Ascending ? " NULLS FIRST" : " DESC NULLS LAST"));

        string Bind(DbExpressionBinding b, out Rel r)
        {
            r = Rel(b.Expression);
            var a = Alias();
            vars[b.VariableName] = KV(a, r.Shape);
            return a;
        }

        Rel Combine(IEnumerable<DbExpressionBinding> inputs, string from)
        {
            var cols = new List<string>();
            var sh = new Shape();
            foreach (var b in inputs)
            {
                var v = vars[b.VariableName];
                sh.Add(KV(b.VariableName, Copy(v.Key, v.Value, cols)));
            }
            return Sel(sh, "SELECT " + string.Join(", ", cols) + " FROM " + from);
        }

        static object Copy(string alias, object shape, List<string> cols)
        {
            var sh = shape as Shape;
            if (sh == null) return Column(cols, Col(alias, (string)shape));
            var n = new Shape();
            foreach (var p in sh) n.Add(KV(p.Key, Copy(alias, p.Value, cols)));
            return n;
        }

        object Flatten(DbExpression e, List<string> cols)
        {
            if (!(e.ResultType.EdmType is StructuralType)) return Column(cols, X(e));
            var sh = new Shape();
            var props = Props(e.ResultType.EdmType).ToList();
            if (e is DbNewInstanceExpression n)
                for (var i = 0; i < props.Count; i++) sh.Add(KV(props[i].Name, Flatten(n.Arguments[i], cols)));
            else if (e is DbNullExpression)
                foreach (var p in props) sh.Add(KV(p.Name, Flatten(p.TypeUsage.Null(), cols)));
            else
            {
                var v = Member(e);
                return Copy(v.Key, v.Value, cols);
            }
            return sh;
        }

        KeyValuePair<string, object> Member(DbExpression e)
        {
            switch (e)
            {
                case DbVariableReferenceExpression v: return vars[v.VariableName];
                case DbPropertyExpression p:
                    var s = Member(p.Instance);
                    return KV(s.Key, ((Shape)s.Value).Get(p.Property.Name));
            }
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        string X(DbExpression e)
        {
            Rel r;
            string a;
            switch (e)
            {
                case DbConstantExpression c:
                    if (!dml || pars == null) return Lit(c.Value);
                    var p = new NpgsqlParameter("p" + pars.Count, DbType(c.ResultType)) { Value = c.Value };
                    pars.Add(p);
                    return "@" + p.ParameterName;
                case DbNullExpression _: return "CAST(NULL AS " + TypeName(e.ResultType) + ")";
                case DbParameterReferenceExpression pr: return "@" + pr.ParameterName;
                case DbVariableReferenceExpression _:
                case DbPropertyExpression _:
                    var m = Member(e);
                    return m.Value is Shape ? Col(m.Key, Leaves(m.Value).First()) : Col(m.Key, (string)m.Value);
                case DbComparisonExpression c: return "(" + X(c.Left) + Ops[c.ExpressionKind] + X(c.Right) + ")";
                case DbAndExpression and: return "(" + X(and.Left) + " AND " + X(and.Right) + ")";
                case DbOrExpression or: return "(" + X(or.Left) + " OR " + X(or.Right) + ")";
                case DbNotExpression not: return "(NOT " + X(not.Argument) + ")";
                case DbIsNullExpression n: return "(" + X(n.Argument) + " IS NULL)";
                case DbArithmeticExpression ar:
                    return ar.ExpressionKind == DbExpressionKind.UnaryMinus ? "(- " + X(ar.Arguments[0]) + ")" : "(" + X(ar.Arguments[0]) + Ops[ar.ExpressionKind] + X(ar.Arguments[1]) + ")";
                case DbLikeExpression l: return "(" + X(l.Argument) + " LIKE " + X(l.Pattern) + (l.Escape is DbNullExpression ? "" : " ESCAPE " + X(l.Escape)) + ")";
                case DbCaseExpression c: return "CASE" + string.Concat(c.When.Select((w, i) => " WHEN " + X(w) + " THEN " + X(c.Then[i]))) + " ELSE " + X(c.Else) + " END";
                case DbCastExpression c: return "CAST(" + X(c.Argument) + " AS " + TypeName(c.ResultType) + ")";
                case DbInExpression i: return "(" + X(i.Item) + " IN (" + Join(i.List, X) + "))";
                case DbFunctionExpression f: return Function(f);
                case DbIsEmptyExpression ie:
                    r = Rel(ie.Argument);
                    return "(NOT EXISTS (SELECT 1 FROM " + r.From + " AS " + Alias() + "))";
                case DbElementExpression el:
                    r = Rel(el.Argument);
                    a = Alias();
                    return "(SELECT " + Col(a, Leaves(r.Shape).First()) + " FROM " + r.From + " AS " + a + " LIMIT 1)";
                case DbQuantifierExpression q:
                    a = Bind(q.Input, out r);
                    var any = q.ExpressionKind == DbExpressionKind.Any;
                    return "(" + (any ? "" : "NOT ") + "EXISTS (SELECT 1 FROM " + r.From + " AS " + a + " WHERE " + (any ? "" : "NOT ") + X(q.Predicate) + "))";
            }
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        string Function(DbFunctionExpression f)
        {
            var a = f.Arguments.Select(X).ToList();
            var all = string.Join(", ", a);
            var n = f.Function.Name;
            if (f.Function.NamespaceName != "Edm") return (f.Function.StoreFunctionNameAttribute ?? n) + "(" + all + ")";
            switch (n)
            {
                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                case "Contains": return "(strpos(" + a[0] + ", " + a[1] + ") > 0)";
                case "StartsWith": return "(strpos(" + a[0] + ", " + a[1] + ") = 1)";
                case "EndsWith": return "(right(" + a[0] + ", length(" + a[1] + ")) = " + a[1] + ")";
                case "IndexOf": return "strpos(" + a[1] + ", " + a[0] + ")";
                case "Length": return "char_length(" + a[0] + ")";
                case "Trim": return "btrim(" + a[0] + ")";
                case "Substring": return "substr(" + all + ")";
                case "ToLower": return "lower(" + a[0] + ")";
                case "ToUpper": return "upper(" + a[0] + ")";
                case "Left": case "Right": case "LTrim": case "RTrim": case "Replace": case "Reverse": case "Abs": case "Floor": case "Ceiling": case "Power":
                    return n.ToLowerInvariant() + "(" + all + ")";
                case "Round": case "Truncate":
                    return "CAST(" + (n == "Round" ? "round" : "trunc") + "(CAST(" + a[0] + " AS numeric)" + (a.Count > 1 ? ", " + a[1] : "") + ") AS " + TypeName(f.ResultType) + ")";
                case "Year": case "Month": case "Day": case "Hour": case "Minute": case "DayOfYear":
                    return "CAST(EXTRACT(" + (n == "DayOfYear" ? "DOY" : n.ToUpperInvariant()) + " FROM " + a[0] + ") AS int4)";
                case "Second": return "CAST(floor(EXTRACT(SECOND FROM " + a[0] + ")) AS int4)";
                case "Millisecond": return "(CAST(floor(EXTRACT(MILLISECONDS FROM " + a[0] + ")) AS int4) % 1000)";
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "CurrentUtcDateTime": return "(now() AT TIME ZONE 'UTC')";
                case "CurrentDateTimeOffset": return "now()";
                case "TruncateTime": return "date_trunc('day', " + a[0] + ")";
                case "CreateDateTime": return "make_timestamp(" + all + ")";
                case "NewGuid": return "gen_random_uuid()";
                case "BitwiseAnd": return "(" + a[0] + " & " + a[1] + ")";
                case "BitwiseOr": return "(" + a[0] + " | " + a[1] + ")";
                case "BitwiseXor": return "(" + a[0] + " # " + a[1] + ")";
                case "BitwiseNot": return "(~ " + a[0] + ")";
                case "DiffYears": return "CAST(EXTRACT(YEAR FROM " + a[1] + ") - EXTRACT(YEAR FROM " + a[0] + ") AS int4)";
                case "DiffMonths":
                    return "CAST((EXTRACT(YEAR FROM " + a[1] + ") - EXTRACT(YEAR FROM " + a[0] + ")) * 12 + EXTRACT(MONTH FROM " + a[1] + ") - EXTRACT(MONTH FROM " + a[0] + ") AS int4)";
            }
            if (n.StartsWith("Add")) return "(" + a[0] + " + " + a[1] + " * INTERVAL '1 " + n.Substring(3, n.Length - 4) + "')";
            if (n.StartsWith("Diff"))
            {
                var unit = n.Substring(4, n.Length - 5).ToLowerInvariant();
                var secs = unit == "day" ? "86400" : unit == "hour" ? "3600" : unit == "minute" ? "60" : unit == "second" ? "1" : unit == "millisecond" ? "0.001" : "0.000001";
                return "CAST(EXTRACT(EPOCH FROM date_trunc('" + unit + "', " + a[1] + ") - date_trunc('" + unit + "', " + a[0] + ")) / " + secs + " AS int4)";
            }
            throw new NotSupportedException(n);
        }

        string Aggregate(DbFunctionAggregate ag)
        {
            var n = ag.Function.Name.ToLowerInvariant();
            n = n == "bigcount" ? "count" : n == "stdev" ? "stddev_samp" : n == "stdevp" ? "stddev_pop" : n == "var" ? "var_samp" : n == "varp" ? "var_pop" : n;
            return "CAST(" + n + "(" + (ag.Distinct ? "DISTINCT " : "") + Join(ag.Arguments, X) + ") AS " + TypeName(ag.ResultType) + ")";
        }

        internal static string Lit(object v)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (v)
            {
                case null: case DBNull _: return "NULL";
                case bool b: return b ? "TRUE" : "FALSE";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case DateTime d: return "TIMESTAMP '" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", inv) + "'";
                case DateTimeOffset o: return "TIMESTAMPTZ '" + o.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", inv) + "'";
                case TimeSpan t: return "INTERVAL '" + t.Ticks / 10 + " microseconds'";
                case Guid g: return "'" + g + "'::uuid";
                case byte[] bs: return "'\\x" + BitConverter.ToString(bs).Replace("-", "") + "'::bytea";
                case Enum _: return Convert.ToInt64(v).ToString(inv);
                case int i: return i.ToString(inv);
                case long l: return l.ToString(inv) + "::int8";
                case short _: case byte _: case sbyte _: return Convert.ToString(v, inv) + "::int2";
                case decimal m: return m.ToString(inv) + "::numeric";
                case double d: return "'" + d.ToString("R", inv) + "'::float8";
                case float f: return "'" + f.ToString("R", inv) + "'::float4";
            }
            return "'" + Convert.ToString(v, inv).Replace("'", "''") + "'";
        }

        internal static string TypeName(TypeUsage t) => TypeName(t.EdmType is EnumType en ? en.UnderlyingType.PrimitiveTypeKind : ((PrimitiveType)t.EdmType).PrimitiveTypeKind);

        internal static string TypeName(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Byte: case PrimitiveTypeKind.SByte: case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.String: return "text";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                case PrimitiveTypeKind.Time: return "interval";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.Binary: return "bytea";
            }
            throw new NotSupportedException(kind.ToString());
        }

        internal static NpgsqlDbType DbType(TypeUsage t) => DbTypes[TypeName(t)];

        internal static string Q(string name) => PgProviderServices.Q(name);

        static string Col(string alias, string column) => (alias == null ? "" : alias + ".") + Q(column);

        static string Column(List<string> cols, string sql)
        {
            var name = "c" + (cols.Count + 1);
            cols.Add(sql + " AS " + name);
            return name;
        }

        static IEnumerable<string> Leaves(object shape) => shape is Shape sh ? sh.SelectMany(p => Leaves(p.Value)) : new[] { (string)shape };

        static IEnumerable<EdmProperty> Props(EdmType t) => ((StructuralType)t).Members.OfType<EdmProperty>();

        static KeyValuePair<string, object> KV(string k, object v) => new KeyValuePair<string, object>(k, v);

        static Rel Sel(object shape, string sql) => new Rel { Shape = shape, Sql = sql };

        string Alias() => "t" + ++aliases;

        static string Join<T>(IEnumerable<T> items, Func<T, string> f) => string.Join(", ", items.Select(f));
    }
}
