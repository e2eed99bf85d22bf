/*
 * Builds chart data for today's activity from the history log: pick counts per user, pick counts
 * per user per hour, and putaway counts per user. Each method filters HistoryLogs through Db by
 * record type and a start time from ConvertToTimeZone, then groups by user. Grouping and counting
 * run in the query, and the results are materialized before Parallel loops add GraphData points to
 * a ConcurrentBag. Each method returns the bag through a sort, because the bag's order is not
 * meaningful.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>
        /// The points are per user rather than per time, so dateCoordinate is left at its default
        /// value.
        /// </summary>
        private IEnumerable<GraphData> PicksTodayUser()
        {
            System.DateTime startDate = ConvertToTimeZone(System.DateTime.Now, true);
            // Both bounds are exclusive below, so a record stamped exactly at startDate falls
            // outside the window.
            System.DateTime endDate = startDate.AddDays(1);

            // ConcurrentBag is used because the parallel loop adds from several threads at once.
            var gd = new ConcurrentBag<GraphData>();
            using (var db = new DataContext(site.ConnectionString))
            {
                var groupData = Db.HistoryLogs.AsNoTracking()
                    .Where(h => 
                        h.Type == HistoryLogRecordType.PickComplete
                        && h.RecordDateTime > startDate
                        && h.RecordDateTime < endDate)
                    .GroupBy(p => p.User);

                // ToList runs the grouped count once, so the parallel body only builds objects and
                // never touches the query.
                Parallel.ForEach(groupData.Select(g => new{name = g.Key, value = g.Count()}).ToList(), (g) =>
                {
                    gd.Add(new GraphData{dateCoordinate = default(System.DateTime), name = g.name, value = g.value});
                });
            }

            // OrderBy is deferred, so the bag is sorted only when the caller enumerates the
            // result.
            return gd.OrderBy(g => g.name);
        }

        /// <summary>
        /// Fills gaps with zero-value points, so every user found today has one point for each hour
        /// from minHour through the current hour.
        /// </summary>
        private IEnumerable<GraphData> PicksTodayUserByHour()
        {
            DateTime startDate = ConvertToTimeZone(System.DateTime.Now, true);
            DateTime endDate = startDate.AddDays(1);

            var gd = new ConcurrentBag<GraphData>();

            // This hour is the last one plotted, and it is taken from the settings-based
            // conversion with the false flag.
            int hour = ConvertToTimeZoneFromSettings(System.DateTime.Now, false).Hour;
            var users = new List<string>();
            // minHour only moves down. For example, picks at hour 4 start the series at 4, but
            // when the earliest pick is at 9 the series still starts at 6.
            var minHour = 6;
            using (var db = new DataContext(site.ConnectionString))
            {
                var query = Db.HistoryLogs.AsNoTracking()
                    .Where(h =>
                        h.Type == HistoryLogRecordType.PickComplete &&
                        h.RecordDateTime > startDate && h.RecordDateTime < endDate)
                    .Select(p => new {p, rd = p.RecordDateTime})
                    .GroupBy(g => new
                        {y = g.rd.Year, m = g.rd.Month, d = g.rd.Day, h = g.rd.Hour, user = g.p.User}, g => g.p)
                    .Select(pick => new
                    {
                        count = pick.Count(),
                        pick.Key.user,
                        month = pick.Key.m,
                        day = pick.Key.d,
                        year = pick.Key.y,
                        hour = pick.Key.h
                    });

                // This first pass runs the query and collects distinct users, with a null user
                // recorded under the string "null". The ToList call below runs the query a second
                // time.
                foreach (var t in query)
                {
                    if (t.user != null && !users.Contains(t.user))
                    {
                        users.Add(t.user);
                    }

                    if (t.user == null && !users.Contains("null"))
                    {
                        users.Add("null");
                    }

                    if (t.hour < minHour)
                    {
                        minHour = t.hour;
                    }
                }

                var resultList = query.ToList();

                // The upper bound of Parallel.For is exclusive, so hour + 1 includes the current
                // hour. If hour is below minHour, no points are produced.
                Parallel.For(minHour, hour + 1, t =>
                {
                    var xList = resultList.Where(x => x.hour == t);
                    foreach (var u in users)
                    {
                        // The null-user point for this hour is added below when it has picks.
                        if (u == "null" && xList.Any(x => x.user == null))
                        {
                            continue;
                        }

                        // When u is "null" and this hour has no null-user picks, this string
                        // comparison finds no rows, so a zero point is added for that hour.
                        var res = xList.Where(x => x.user == u);
                        if (res.Count() == 0)
                        {
                            gd.Add(new GraphData
                            {
                                group = u,
                                name = t + "",
                                dateCoordinate =
                                    new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, t, 0, 0),
                                value = 0
                            });
                        }
                        else
                        {
                            gd.Add(new GraphData
                            {
                                group = u,
                                name = t + "",
                                dateCoordinate =
                                    new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, t, 0, 0),
                                value = res.Sum(o => o.count)
                            });
                        }
                    }

                    // This branch adds the null-user total for the hour under the group "null".
                    if (resultList.Where(x => x.hour == t && x.user == null).Count() != 0)
                    {
                        gd.Add(new GraphData
                        {
                            group = "null",
                            name = t + "",
                            dateCoordinate =
                                new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, t, 0, 0),
                            value = resultList.Where(x => x.hour == t && x.user == null).Sum(o => o.count)
                        });
                    }
                });
            }

            // Sorting by group and then by time keeps each user's series together and in hour
            // order.
            return gd.OrderBy(g => g.group).ThenBy(g => g.dateCoordinate);
        }

        /// <summary>
        /// Counts putaways from today's start with no upper bound, so later records are included
        /// too.
        /// </summary>
        private IEnumerable<GraphData> PutawaysTodayUser()
        {
            var today = ConvertToTimeZone(System.DateTime.Now, true);

            var gd = new ConcurrentBag<GraphData>();
            using (var db = new DataContext(site.ConnectionString))
            {
                var groupData = Db.HistoryLogs.AsNoTracking()
                    .Where(h => h.Type == HistoryLogRecordType.PoPutawayComplete
                                && (h.RecordDateTime > today)).Where(p => (DateTime?)p.RecordDateTime != null)
                    .GroupBy(p => p.User);

                Parallel.ForEach(groupData.Select(g => new { name = g.Key, value = g.Count() }).ToList(), (g) =>
                {
                    gd.Add(new GraphData { dateCoordinate = default(System.DateTime), name = g.name, value = g.value });
                });
            }

            return gd.OrderBy(g => g.group);
        }
    }
}
