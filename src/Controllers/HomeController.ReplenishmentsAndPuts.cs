/*
 * Builds today's chart data from history log records: hourly counts of completed moves per user,
 * and total completed puts per user. Each method opens a DataContext with the site's connection
 * string, groups the records in the database, then builds GraphData items in parallel into a
 * ConcurrentBag. Because the bag has no order, each method sorts its result before returning it.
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
        /// Each user seen today gets one point for every hour from startHour to endHour inclusive,
        /// with zero where that user had no moves, so every series has a value at each hour.
        /// </summary>
        private IEnumerable<GraphData> ReplenishmentsUserHour()
        {
            DateTime startDate = ConvertToTimeZone(DateTime.Now, true);
            DateTime endDate = startDate.AddDays(1);

            ConcurrentBag<GraphData> graphData = new ConcurrentBag<GraphData>();
            List<string> userNames = new List<string>();

            // The range starts at hour 6 unless an earlier record moves it down; for example, a
            // move at hour 4 makes the range start at 4.
            int startHour = 6;
            // The current hour in the settings time zone ends the range, so groups from later
            // hours produce no points.
            int endHour = ConvertToTimeZoneFromSettings(DateTime.Now).Hour;

            using (new DataContext(site.ConnectionString))
            {
                var resultList = Db.HistoryLogs
                                    .AsNoTracking()
                                    .Where(h => (int)h.Type == (int)HistoryLogRecordType.MoveComplete && h.RecordDateTime > startDate && h.RecordDateTime < endDate)
                                    .Select(m => new { m, rd = m.RecordDateTime })
                                    .GroupBy(h => new { y = h.rd.Year, m = h.rd.Month, d = h.rd.Day, h = h.rd.Hour, user = h.m.User }, h => h.m)
                                    .Select(move => new { count = move.Count(), user = move.Key.user, year = move.Key.y, month = move.Key.m, day = move.Key.d, hour = move.Key.h })
                                    .ToList();

                foreach (var item in resultList)
                {
                    // A null user becomes a single space, so all such records form one group and
                    // match the same key used when filling zeros below.
                    var itemUser = item.user ?? " ";
                    if (!userNames.Contains(itemUser))
                    {
                        userNames.Add(itemUser);
                    }

                    if (item.hour < startHour)
                    {
                        startHour = item.hour;
                    }
                }

                // The upper bound of Parallel.For is exclusive, so endHour + 1 includes the
                // current hour. Inside the loop, resultList and userNames are only read, and all
                // writes go to the thread-safe bag.
                Parallel.For(startHour, endHour + 1, hr =>
                {
                    // This is the top of hour hr on startDate; for example, hr 14 is shown as
                    // 02:00 PM in the name.
                    var dtEnd = new DateTime(startDate.Year, startDate.Month, startDate.Day, hr, 0, 0);

                    foreach (var item in resultList.Where(h => h.hour == hr))
                    {
                        var itemUser = item.user ?? " ";

                        var gd = new GraphData();
                        gd.name = itemUser + " " + string.Format("{0:hh:mm tt}", dtEnd);
                        gd.value = item.count;
                        gd.dateCoordinate = dtEnd;
                        gd.group = itemUser;
                        graphData.Add(gd);
                    }

                    //fill in missing user starting blanks as 0 values
                    foreach (var itemUser in userNames.Where(un => !resultList.Any(h => h.hour == hr && (h.user ?? " ") == un)))
                    {
                        var gdz = new GraphData();
                        gdz.name = itemUser + " " + string.Format("{0:hh:mm tt}", dtEnd);
                        gdz.value = 0;
                        gdz.dateCoordinate = dtEnd;
                        gdz.group = itemUser;
                        graphData.Add(gdz);
                    }

                });
            }
            // Sorting by time, then by user, lines up each hour's points across series.
            return graphData.OrderBy(g => g.dateCoordinate).ThenBy(g => g.group);
        }

        private IEnumerable<GraphData> PutsToday()
        {
            DateTime today = ConvertToTimeZone(DateTime.Now, true);
            ConcurrentBag<GraphData> graphData = new ConcurrentBag<GraphData>();

            using (new DataContext(site.ConnectionString))
            {
                var resultList = Db.HistoryLogs
                                    .AsNoTracking()
                                    .Where(h => (int)h.Type == (int)HistoryLogRecordType.PutComplete && h.RecordDateTime > today)
                                    .Where(p => p.RecordDateTime != null)
                                    .GroupBy(g => g.User)
                                    .Select(g => new { name = g.Key, value = g.Count() })
                                    .ToList();

                Parallel.ForEach(resultList, g =>
                {
                    var gd = new GraphData();
                    // The label appends the count, so a user with 12 puts is labelled with their
                    // name followed by " 12".
                    gd.name = g.name + " " + g.value;
                    gd.value = g.value;
                    gd.group = g.name;
                    graphData.Add(gd);
                });
            }
            return graphData.OrderBy(g => g.group);
        }

    }
}
