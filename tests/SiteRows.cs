/*
 * Reads test-database rows as object arrays, builds the API key header from the master database's
 * site row, and temporarily turns that site into a hosted one. HostedSite saves the site row as
 * JSON before it rewrites four columns, and the Restore it returns writes those columns back on
 * Dispose. It is meant for a using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TabletDirector.Tests
{
    /// <summary>Reads rows of the test site database (seeding and single values: Rows), the site's API key and hosting.</summary>
    public static class SiteRows
    {
        /// <summary>
        /// Copies each record into an array sized to its field count and turns DBNull into null, so
        /// callers can compare with null. A query with no rows gives an empty list.
        /// </summary>
        public static List<object[]> Rows(string sql, params object[] args)
        {
            var rows = new List<object[]>();
            // Inside this class the simple name Rows means the Rows method, so the helper class
            // needs the global:: path.
            using (var conn = global::TabletDirector.Tests.Rows.Open())
            using (var cmd = global::TabletDirector.Tests.Rows.Command(conn, sql, global::TabletDirector.Tests.Rows.Props(args)))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    r.GetValues(row);
                    rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                }
            return rows;
        }

        /// <summary>The site's API key header, read from the master database.</summary>
        public static Dictionary<string, string> ApiKey(string contentType = null)
        {
            // A missing site row or a NULL apikey gives an empty header value instead of null.
            var headers = new Dictionary<string, string> { { "ApiKey", Web.MasterScalar("SELECT apikey FROM sites LIMIT 1") as string ?? "" } };
            if (contentType != null) headers["Content-Type"] = contentType;
            return headers;
        }

        /// <summary>Makes the master's site a hosted one with the given API key on the test database until disposed.</summary>
        public static IDisposable HostedSite(string apiKey)
        {
            // Snapshot of the whole site row, taken before the update below changes it.
            var old = Web.MasterScalar("SELECT row_to_json(s)::text FROM sites s");
            // Points the site at localhost and at the test database's connection string, with the
            // caller's key.
            Web.MasterScalar("UPDATE sites SET isstandalone = false, hostname = 'localhost', apikey = @p0, connectionstring = @p1", apiKey, global::TabletDirector.Tests.Rows.Cs);
            // Only the four changed columns are read back from the snapshot through
            // json_populate_record.
            return new Restore(() => Web.MasterScalar("UPDATE sites SET isstandalone = o.isstandalone, hostname = o.hostname, apikey = o.apikey, connectionstring = o.connectionstring FROM json_populate_record(NULL::sites, @p0::json) o", old));
        }

        /// <summary>
        /// Runs its action on every Dispose call, so disposing twice restores twice.
        /// </summary>
        public class Restore : IDisposable
        {
            readonly Action action;
            public Restore(Action action) { this.action = action; }
            public void Dispose() { action(); }
        }

        /// <summary>
        /// Both header sets are single shared instances.
        /// </summary>
        public static Dictionary<string, string> Form = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
        public static Dictionary<string, string> Json = new Dictionary<string, string> { { "Content-Type", "application/json" } };
    }
}
