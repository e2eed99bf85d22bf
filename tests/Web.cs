/*
 * Sets up, once for the whole run, a temporary copy of the built web root whose Web.config names
 * per-process databases and a per-process port, hosts it in a separate ASP.NET AppDomain, and
 * sends one request so the program creates its databases. Tests then read the databases through
 * Scalar and MasterScalar and drive the site through Send, which hands a WebRequest to the Host
 * proxy. Stop drops both databases and deletes the copied root. Admin inserts its user row on
 * first use and caches the id for the rest of the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Hosting;
using Npgsql;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    /// <summary>
    /// Hosts a copy of the built web root in-process, with its databases renamed to fresh ones for this run;
    /// the program's own start creates them.
    /// </summary>
    [SetUpFixture]
    public class Web
    {
        public static Host Host;
        public static string Root;
        /// <summary>
        /// The process id keeps two test processes on one machine apart; process 4321 gives
        /// "_test_4321", so its databases are tabletdirector_test_4321 and
        /// tabletdirector_test_4321_master.
        /// </summary>
        public static readonly string Suffix = "_test_" + System.Diagnostics.Process.GetCurrentProcess().Id;
        public const string Server = "Host=127.0.0.1;Port=5432;Username=td;Password=td;";

        [OneTimeSetUp]
        public void Start()
        {
            var bin = TestContext.CurrentContext.TestDirectory;
            // TD_SRC overrides where the program's build is found; without it the path is the
            // "src" folder two levels above the test output directory.
            var src = Environment.GetEnvironmentVariable("TD_SRC") ?? Path.GetFullPath(Path.Combine(bin, "..", "..", "src"));
            Root = Path.Combine(Path.GetTempPath(), "td" + Suffix);
            // A root left by an earlier process that had the same id is removed first, so no stale
            // files are mixed into the copy.
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            Copy(Path.Combine(src, "bin"), Path.Combine(Root, "bin"));
            // The test output is copied over the program's bin with overwrite, so the test
            // assembly, which holds Host and TestUserModule, can be loaded from the hosted root,
            // and any same-named file takes the test build's copy.
            Copy(bin, Path.Combine(Root, "bin"));
            Copy(Path.Combine(src, "Views"), Path.Combine(Root, "Views"));
            File.Copy(Path.Combine(src, "Global.asax"), Path.Combine(Root, "Global.asax"));
            // Each Replace only matches its exact text, so a Web.config written differently keeps
            // its original value. The port is 20000 plus the process id modulo 10000, so process
            // 4321 gives 24321 and every run lands in 20000–29999. The module registration lets
            // requests choose their user through X-Test-User.
            File.WriteAllText(Path.Combine(Root, "Web.config"),
                File.ReadAllText(Path.Combine(src, "Web.config")).Replace("Database=tabletdirector;", "Database=tabletdirector" + Suffix + ";").Replace("Database=tabletdirector_master;", "Database=tabletdirector" + Suffix + "_master;")
                    .Replace("127.0.0.1:8095", "127.0.0.1:" + (20000 + System.Diagnostics.Process.GetCurrentProcess().Id % 10000))
                    .Replace("<system.web>", "<system.web><httpModules><add name=\"TestUser\" type=\"TabletDirector.Tests.TestUserModule, tests\" /></httpModules>"));
            // A new AppDomain is created with the copied root as its application path, and the
            // returned object is a proxy to a Host living there.
            Host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", Root);
            // The response is ignored; the request only has to start the application so that its
            // start code creates and seeds the databases before any test runs.
            Send("GET", "/DatabaseMaintenance");
        }

        [OneTimeTearDown]
        public void Stop()
        {
            // Dropping happens from the postgres maintenance database because a database cannot be
            // dropped over a connection to itself, and FORCE ends any connections the hosted
            // application still holds.
            using (var conn = new NpgsqlConnection(Server + "Database=postgres"))
            {
                conn.Open();
                foreach (var db in new[] { "tabletdirector" + Suffix, "tabletdirector" + Suffix + "_master" })
                    using (var cmd = new NpgsqlCommand("DROP DATABASE IF EXISTS \"" + db + "\" WITH (FORCE)", conn))
                        cmd.ExecuteNonQuery();
            }
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Copies recursively and overwrites files that already exist, which is what lets the
        /// second copy into bin replace same-named files.
        /// </summary>
        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
            foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        /// <summary>Runs SQL with @p0, @p1 … on the site database (or the master one) and returns the first value.</summary>
        public static object Scalar(string sql, params object[] values)
        {
            return Run(false, sql, values);
        }

        public static object MasterScalar(string sql, params object[] values)
        {
            return Run(true, sql, values);
        }

        static object Run(bool master, string sql, object[] values)
        {
            using (var conn = new NpgsqlConnection(Server + "Database=tabletdirector" + Suffix + (master ? "_master" : "")))
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                conn.Open();
                for (var i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                return cmd.ExecuteScalar();
            }
        }

        static string admin;

        /// <summary>The id of a signed-in user (an AspNetUsers row) whose role is the seeded Admin role.</summary>
        public static string Admin
        {
            get
            {
                // The insert runs at most once per process. The role id comes from the seeded
                // Admin role, so if that role were missing no row would be inserted, yet "admin"
                // would still be cached.
                if (admin == null)
                {
                    Scalar("INSERT INTO aspnetusers (id, username, roleid) SELECT 'admin', 'admin', id FROM roles WHERE name = 'Admin'");
                    admin = "admin";
                }
                return admin;
            }
        }

        /// <summary>Runs one request; user: the signed-in user's id (an AspNetUsers row).</summary>
        public static WebResponse Send(string method, string url, string body = null, Dictionary<string, string> headers = null, bool withoutLicenseGate = false, string user = null)
        {
            var request = new WebRequest { Method = method, Url = url, WithoutLicenseGate = withoutLicenseGate };
            // Copying into a new dictionary keeps the caller's dictionary from receiving the
            // X-Test-User entry added next.
            if (headers != null) request.Headers = new Dictionary<string, string>(headers);
            // Set after the copy, so it overrides any X-Test-User the caller passed in headers.
            if (user != null) request.Headers["X-Test-User"] = user;
            if (body != null) request.Body = Encoding.UTF8.GetBytes(body);
            return Host.Process(request);
        }
    }
}
