using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;

namespace TabletDirector.Tests
{
    /// <summary>
    /// Seeds and reads the test site database with parameterized SQL; Insert fills the NOT NULL columns a test
    /// leaves out with their type's zero value.
    /// </summary>
    public static class SiteRows
    {
        static bool started;

        public static string Connection
        {
            get
            {
                if (!started) Web.Send("GET", "/License");
                started = true;
                return Web.Server + "Database=tabletdirector" + Web.Suffix;
            }
        }

        public static int Insert(string table, object values)
        {
            var given = values.GetType().GetProperties().ToDictionary(p => p.Name.ToLower(), p => p.GetValue(values));
            using (var conn = new NpgsqlConnection(Connection))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand("SELECT column_name, data_type FROM information_schema.columns WHERE table_name = @t AND is_nullable = 'NO' AND column_default IS NULL AND is_identity = 'NO'", conn))
                {
                    cmd.Parameters.AddWithValue("t", table);
                    using (var r = cmd.ExecuteReader())
                        while (r.Read())
                            if (!given.ContainsKey(r.GetString(0))) given[r.GetString(0)] = Zero(r.GetString(1));
                }
                var names = given.Keys.ToList();
                using (var cmd = new NpgsqlCommand(string.Format("INSERT INTO {0} ({1}) VALUES ({2}) RETURNING id", table,
                    string.Join(", ", names), string.Join(", ", names.Select(n => "@" + n))), conn))
                {
                    foreach (var n in names) cmd.Parameters.AddWithValue(n, given[n] ?? DBNull.Value);
                    return (int)cmd.ExecuteScalar();
                }
            }
        }

        static object Zero(string type)
        {
            if (type == "boolean") return false;
            if (type.StartsWith("timestamp")) return DateTime.Now;
            if (type == "text" || type.StartsWith("character")) return "";
            if (type == "bytea") return new byte[0];
            if (type == "numeric") return 0m;
            if (type == "bigint") return 0L;
            if (type == "double precision") return 0d;
            if (type == "real") return 0f;
            if (type == "smallint") return (short)0;
            return 0;
        }

        public static object Scalar(string sql, params object[] args)
        {
            using (var conn = new NpgsqlConnection(Connection))
            using (var cmd = Command(conn, sql, args))
            {
                var value = cmd.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        public static int Exec(string sql, params object[] args)
        {
            using (var conn = new NpgsqlConnection(Connection))
            using (var cmd = Command(conn, sql, args))
                return cmd.ExecuteNonQuery();
        }

        public static List<object[]> Rows(string sql, params object[] args)
        {
            var rows = new List<object[]>();
            using (var conn = new NpgsqlConnection(Connection))
            using (var cmd = Command(conn, sql, args))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    r.GetValues(row);
                    rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                }
            return rows;
        }

        static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] args)
        {
            conn.Open();
            var cmd = new NpgsqlCommand(sql, conn);
            for (var i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>The site's API key header, read from the master database.</summary>
        public static Dictionary<string, string> ApiKey(string contentType = null)
        {
            using (var conn = new NpgsqlConnection(Connection.Replace(Web.Suffix, Web.Suffix + "_master")))
            using (var cmd = Command(conn, "SELECT apikey FROM sites LIMIT 1", new object[0]))
            {
                var headers = new Dictionary<string, string> { { "ApiKey", cmd.ExecuteScalar() as string ?? "" } };
                if (contentType != null) headers["Content-Type"] = contentType;
                return headers;
            }
        }

        /// <summary>Makes the master's site a hosted one with the given API key on the test database until disposed.</summary>
        public static IDisposable HostedSite(string apiKey)
        {
            var old = Web.MasterScalar("SELECT row_to_json(s)::text FROM sites s");
            Web.MasterScalar("UPDATE sites SET isstandalone = false, hostname = 'localhost', apikey = @p0, connectionstring = @p1", apiKey, Connection);
            return new Restore(() => Web.MasterScalar("UPDATE sites SET isstandalone = o.isstandalone, hostname = o.hostname, apikey = o.apikey, connectionstring = o.connectionstring FROM json_populate_record(NULL::sites, @p0::json) o", old));
        }

        public class Restore : IDisposable
        {
            readonly Action action;
            public Restore(Action action) { this.action = action; }
            public void Dispose() { action(); }
        }

        public static Dictionary<string, string> Form = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
        public static Dictionary<string, string> Json = new Dictionary<string, string> { { "Content-Type", "application/json" } };
    }
}
