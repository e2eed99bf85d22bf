/*
 * Test data helpers that read and write the site database directly with Npgsql and send the form
 * posts that need an anti-forgery token. Parameters come as an anonymous object, a Dictionary or
 * an object[]. Props turns the first and last into name to value pairs, and Command binds them,
 * sending null as DBNull. Insert fills the NOT NULL columns a test leaves out, and Settings and
 * Trigger change shared configuration rows and return a SiteRows.Restore built to write the old
 * values back. Each database call opens a new connection through Open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    /// <summary>Rows seeded into and read from the test's site database, with parameterized SQL.</summary>
    public static class Rows
    {
        /// <summary>
        /// Shared by every caller and raised only through Interlocked, so each Unique call gets its
        /// own number.
        /// </summary>
        static int counter;
        /// <summary>
        /// Turns true once Open's GET of /License returns non-null.
        /// </summary>
        static bool started;

        public static string Cs { get { return Web.Server + "Database=tabletdirector" + Web.Suffix; } }

        public static string Unique(string prefix)
        {
            // Joins the prefix, the next counter value and four upper-case hex characters of a new
            // GUID, so CH with counter 7 and A1B2 gives CH7A1B2. The counter keeps names distinct
            // within a run, and the GUID part makes clashes with rows from earlier runs unlikely.
            return prefix + Interlocked.Increment(ref counter) + Guid.NewGuid().ToString("N").Substring(0, 4).ToUpper();
        }

        /// <summary>The Location a redirect answer points to (fails with the answer's body when it is no redirect).</summary>
        public static string Redirect(WebResponse r)
        {
            Assert.AreEqual(302, r.Status, r.Body);
            return r.Header("Location");
        }

        public static WebResponse Post(string url, string form, string user = null)
        {
            // Sends the form text exactly as given, with no token or cookie, and passes user on
            // unchanged, null included.
            return Web.Send("POST", url, form, new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }, true, user);
        }

        /// <summary>Posts the form of a page with its anti-forgery token and cookie, signed in as user (else the Admin user).</summary>
        public static WebResponse PostForm(string page, string url, string form, string user = null)
        {
            var r = Web.Send("GET", page, withoutLicenseGate: true, user: user ?? Web.Admin);
            Assert.AreEqual(200, r.Status, r.Body);
            // Reads the value of the page's hidden __RequestVerificationToken input. The pattern
            // expects name, type and value in that order.
            var token = Regex.Match(r.Body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            // Keeps only the name=value part of the matching Set-Cookie header. First throws if
            // the page set no such cookie.
            var cookie = r.Headers.Where(h => h.Key == "Set-Cookie").Select(h => h.Value.Split(';')[0]).First(c => c.StartsWith("__RequestVerificationToken"));
            // The token is URL-escaped before being appended, and the cookie goes back in the
            // Cookie header.
            return Web.Send("POST", url, form + "&__RequestVerificationToken=" + Uri.EscapeDataString(token),
                new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" }, { "Cookie", cookie } }, true, user ?? Web.Admin);
        }

        /// <summary>A GET signed in as the Admin user.</summary>
        public static WebResponse Get(string url)
        {
            return Web.Send("GET", url, withoutLicenseGate: true, user: Web.Admin);
        }

        public static Tuple<int, string> Item(string prefix, object values = null)
        {
            var number = Unique(prefix);
            var row = new Dictionary<string, object> { { "itemnumber", number }, { "itemdescription", number + " description" } };
            // Caller values are laid over the defaults by key, and Insert later lower-cases the
            // keys.
            foreach (var p in Props(values)) row[p.Key] = p.Value;
            // Returns the new row id together with the generated item number.
            return Tuple.Create(Insert("itemmasters", row), number);
        }

        public static int Location(string prefix, object values = null)
        {
            var name = Unique(prefix);
            // multipleitems is true unless values overrides it.
            var row = new Dictionary<string, object> { { "name", name }, { "displayname", name }, { "multipleitems", true } };
            foreach (var p in Props(values)) row[p.Key] = p.Value;
            return Insert("locations", row);
        }

        public static int Alias(string value, params int[] itemIds)
        {
            // Creates one alias row, then one UPC metadata row and one join row for each item id.
            // With no item ids, the alias is left unlinked.
            var alias = Insert("itemalias", new { value = value });
            foreach (var item in itemIds)
            {
                Insert("itemmetadatas", new { itemmasterid = item, itemaliasid = alias, description = "UPC" });
                Exec("INSERT INTO itemaliasitemmasters (itemalias_id, itemmaster_id) VALUES (@a, @i)", new { a = alias, i = item });
            }
            return alias;
        }

        /// <summary>Sets AppSettings columns (e.g. new { trackinventory = true }) until the result is disposed.</summary>
        public static IDisposable Settings(object values)
        {
            var set = Props(values);
            // Reads every named column before changing it. The keys are placed straight into the
            // SQL, so they must be appsettings column names.
            var old = set.Keys.ToDictionary(k => k, k => Scalar("SELECT " + k + " FROM appsettings"));
            var update = "UPDATE appsettings SET " + string.Join(", ", set.Keys.Select(k => k + " = @" + k));
            Exec(update, set);
            // The restore reuses the same UPDATE text with the saved values, so each column gets
            // back what it held before.
            return new SiteRows.Restore(() => Exec(update, old));
        }

        /// <summary>Sets the host trigger of a type (status 1 sends to its URL, 2 queues) until the result is disposed.</summary>
        public static IDisposable Trigger(int type, int status, string url = null)
        {
            var t = new { t = type };
            // Saves the type's current status and url under the same parameter names the UPDATE
            // uses.
            var old = new Dictionary<string, object> { { "t", type }, { "s", Scalar("SELECT triggerstatus FROM hosttriggers WHERE triggertype = @t", t) }, { "u", Scalar("SELECT url FROM hosttriggers WHERE triggertype = @t", t) } };
            const string update = "UPDATE hosttriggers SET triggerstatus = @s, url = @u WHERE triggertype = @t";
            Exec(update, new { t = type, s = status, u = url });
            return new SiteRows.Restore(() => Exec(update, old));
        }

        /// <summary>Inserts a row (property names are lower-cased to columns), filling the NOT NULL columns it leaves out with their type's zero value.</summary>
        public static int Insert(string table, object values)
        {
            // A Dictionary is used directly and anything else goes through Props. Keys are then
            // lower-cased to match the columns, so ItemNumber becomes itemnumber.
            var row = (values as Dictionary<string, object> ?? Props(values)).ToDictionary(p => p.Key.ToLower(), p => p.Value);
            using (var conn = Open())
            {
                var missing = new List<string[]>();
                // Finds the columns whose absence would make the INSERT fail: NOT NULL, with no
                // default, and not an identity column.
                using (var cmd = new NpgsqlCommand("SELECT column_name, data_type FROM information_schema.columns WHERE table_name = @t AND is_nullable = 'NO' AND column_default IS NULL AND is_identity = 'NO'", conn))
                {
                    cmd.Parameters.AddWithValue("t", table);
                    using (var r = cmd.ExecuteReader())
                        while (r.Read()) missing.Add(new[] { r.GetString(0), r.GetString(1) });
                }
                // Only columns the caller did not give are filled, so explicit values win.
                foreach (var c in missing.Where(c => !row.ContainsKey(c[0])))
                    row[c[0]] = Zero(c[1]);
                // RETURNING id requires the table to have an id column, and its value is returned
                // as an int.
                var sql = "INSERT INTO " + table + " (" + string.Join(", ", row.Keys) + ") VALUES (" + string.Join(", ", row.Keys.Select(k => "@" + k)) + ") RETURNING id";
                using (var cmd = Command(conn, sql, row))
                    return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        static object Zero(string type)
        {
            // Maps information_schema data_type names to a value of the matching .NET type.
            // Timestamps get the current time instead of a zero value, and any type not listed
            // here, integer among them, gets int 0.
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

        /// <summary>The first value of a query (null for SQL NULL); args: an object whose properties name the @parameters, or an object[] for @p0, @p1 ….</summary>
        public static object Scalar(string sql, object args = null)
        {
            using (var conn = Open())
            using (var cmd = Command(conn, sql, args as Dictionary<string, object> ?? Props(args)))
            {
                // ExecuteScalar yields DBNull for a NULL first column and null when no row comes
                // back, so both reach the caller as null.
                var value = cmd.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        public static int Exec(string sql, object args = null)
        {
            using (var conn = Open())
            using (var cmd = Command(conn, sql, args as Dictionary<string, object> ?? Props(args)))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>Waits up to 5 s for a count query to find a row (history logs are written by background threads).</summary>
        public static bool Eventually(string countSql, object args = null)
        {
            // Makes 50 attempts 100 ms apart, so it gives up with false after about 5 s plus query
            // time.
            for (var i = 0; i < 50; i++)
            {
                if (Convert.ToInt64(Scalar(countSql, args)) > 0) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        internal static NpgsqlConnection Open()
        {
            // Before a connection is opened, a GET of /License is sent while started is false. It
            // is sent again on each later Open until it returns non-null.
            if (!started) started = Web.Send("GET", "/License") != null;
            var conn = new NpgsqlConnection(Cs);
            conn.Open();
            return conn;
        }

        internal static NpgsqlCommand Command(NpgsqlConnection conn, string sql, Dictionary<string, object> args)
        {
            var cmd = new NpgsqlCommand(sql, conn);
            // A null value is bound as DBNull.Value, and AddWithValue infers the database type
            // from the .NET value.
            foreach (var a in args) cmd.Parameters.AddWithValue(a.Key, a.Value ?? DBNull.Value);
            return cmd;
        }

        internal static Dictionary<string, object> Props(object values)
        {
            var d = new Dictionary<string, object>();
            // An object[] is bound by position as p0, p1 and so on. Any other object has each
            // public property read under its own name, and null gives an empty dictionary.
            var list = values as object[];
            if (list != null)
                for (var i = 0; i < list.Length; i++) d["p" + i] = list[i];
            else if (values != null)
                foreach (var p in values.GetType().GetProperties()) d[p.Name] = p.GetValue(values, null);
            return d;
        }
    }
}
