/*
 * Builds chart data for a dashboard: one method counts purchase-order receive and put-away
 * completions per hour for today, and the other counts completed picks per day over a seven-day
 * window. Each method queries HistoryLogs through Db without change tracking and groups the rows
 * in the query. It brings the small grouped result into memory, then fills a ConcurrentBag from a
 * parallel loop with one entry per hour or day. Because parallel insertion order is arbitrary,
 * each method sorts the bag before returning it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using System.Net.Mail;
using System.Security.Cryptography;
using AutoMapper;

namespace TabletDirector.Controllers
{
    [HandleError]
    public partial class HomeController : Controller
    {

        private IEnumerable<GraphData> RecivingPutaways()
        {
            var today = ConvertToTimeZone(DateTime.Now, true);
            int currentHour = ConvertToTimeZoneFromSettings(DateTime.Now).Hour;
            
            // The chart starts at hour 6 by default. The loop below lowers this to the earliest
            // hour that has records, so records at hours 4 and 9 give a start of 4, while records
            // only at hour 8 leave it at 6.
            int lowestHour = 6;
            ConcurrentBag<GraphData> graphData = new ConcurrentBag<GraphData>();

            using (DataContext dataContext = new DataContext(site.ConnectionString))
            {
                // Counts are keyed by hour and record type, so one hour can produce up to two
                // rows: one for received and one for put away.
                var result = Db.HistoryLogs.AsNoTracking().Where(hl => (hl.Type == HistoryLogRecordType.PoPutawayComplete || hl.Type == HistoryLogRecordType.PoRecieveComplete) && hl.RecordDateTime > today)
                    .GroupBy(u => new { hour = u.RecordDateTime.Hour, type = u.Type })
                        .Select(g => new { hour = g.Key.hour, type = g.Key.type, value = g.Count() }).ToList();

                foreach (var item in result)
                {
                    if (item.hour < lowestHour)
                    {
                        lowestHour = item.hour;
                    }
                }

                // The upper bound of Parallel.For is exclusive, so adding 1 includes the current
                // hour. For example, lowestHour 6 and currentHour 14 give hours 6 through 14,
                // which is nine iterations and 18 entries. If currentHour is below lowestHour,
                // nothing runs.
                Parallel.For(lowestHour, (currentHour + 1), delegate (int i, ParallelLoopState state)
                {
                    DateTime currentDate = today.AddHours(i);
                    string legend = "Hour: " + currentDate.Hour.ToString();

                    var currentHourCounts = result.Where(j => j.hour == currentDate.Hour).ToList();

                    if (currentHourCounts != null)
                    {
                        // Summing over no matching rows gives 0, so an hour without records still
                        // gets a zero bar for each series.
                        var poRecived = new GraphData
                        {
                            numericValue = currentHourCounts.Where(w => w.type == HistoryLogRecordType.PoRecieveComplete).Sum(s => s.value),
                            group = "Received",
                            category = legend,
                            dateCoordinate = currentDate
                        }; graphData.Add(poRecived);

                        var poPutaway = new GraphData
                        {
                            numericValue = currentHourCounts.Where(w => w.type == HistoryLogRecordType.PoPutawayComplete).Sum(s => s.value),
                            group = "Stored",
                            category = legend,
                            dateCoordinate = currentDate
                        }; graphData.Add(poPutaway);
                    }
                    else
                    {
                        var poRecived = new GraphData
                        {
                            numericValue = 0,
                            group = "Received",
                            category = legend,
                            dateCoordinate = currentDate
                        }; graphData.Add(poRecived);

                        var poPutaway = new GraphData
                        {
                            numericValue = 0,
                            group = "Stored",
                            category = legend,
                            dateCoordinate = currentDate
                        }; graphData.Add(poPutaway);
                    }

                });
            }

            // Entries are sorted by time, then by group name, which puts "Received" before
            // "Stored" within each hour.
            return graphData.OrderBy(g => g.dateCoordinate).ThenBy(g => g.group);
        }

        private IEnumerable<GraphData> PicksPerDayBreakDown()
        {
            // The window runs from six days before now up to, but not including, one day after
            // now.
            var startDate = ConvertToTimeZone(DateTime.Now).AddDays(-6);
            var endDate = ConvertToTimeZone(DateTime.Now).AddDays(1);

            ConcurrentBag<GraphData> graphData = new ConcurrentBag<GraphData>();


            using (DataContext dataContext = new DataContext(site.ConnectionString))
            {
                // Picks are grouped by calendar year, month and day, and the in-memory match below
                // uses the same three parts.
                var picks = Db.HistoryLogs.AsNoTracking().Where(hl => (hl.Type == HistoryLogRecordType.PickComplete && hl.RecordDateTime >= startDate && hl.RecordDateTime < endDate))
                    .Select(t => new { t, dt = t.RecordDateTime })
                    .GroupBy(a => new { y = a.dt.Year, m = a.dt.Month, d = a.dt.Day }, a => a.t)
                    .Select(dtd => new { year = dtd.Key.y, month = dtd.Key.m, day = dtd.Key.d, value = dtd.Count() }).ToList();

                Parallel.ForEach(EachDay(startDate, endDate.AddDays(-1)), delegate (DateTime currentDate)
                {
                    var datePicks = picks.Where(p => p.year == currentDate.Year && p.month == currentDate.Month && p.day == currentDate.Day).ToList();

                    var pPerD = new GraphData
                    {
                        numericValue = datePicks.Sum(dp => dp.value),
                        group = "Picks",
                        category = currentDate.DayOfWeek.ToString().Substring(0, 3) + " (" + currentDate.Day + ")",
                        dateCoordinate = currentDate
                    };

                    graphData.Add(pPerD);
                });

            }

            return graphData.OrderBy(g => g.dateCoordinate);

        }
    }
}
