/*
 * Builds a year of monthly chart points that pair orders created with orders completed, taken from
 * history log records. Two grouped queries count each kind by year and month. Each month from the
 * start date then adds a created point at the month's date and, when that month had created
 * orders, a completed point one day later. Points gather in a concurrent bag and come back sorted
 * by date coordinate.
 */
#region USING_DIRECTIVES

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Web.Mvc;
using System.Threading.Tasks;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;

#endregion

namespace TabletDirector.Controllers
{
    public partial class HomeController : Controller
    {
        #region Stocked Items

        private IEnumerable<GraphData> OrdersCreatedCompletedByMonth()
        {
            // Adding a day keeps all of today's records inside the upper bound, which is
            // exclusive.
            var endDate = ConvertToTimeZone(DateTime.Now, true).AddDays(1);
            // The window opens on the first of the same month a year earlier. The filter below
            // uses a strict greater-than, so records at exactly that midnight are left out.
            var startDate = new DateTime(endDate.Year - 1, endDate.Month, 1);


            var graphData = new ConcurrentBag<GraphData>();

            using (var db = new DataContext(this.site.ConnectionString))
            {
                // This stays a query. It runs when counted below and runs again for each month
                // inside the loop.
                var logs = Db.HistoryLogs.AsNoTracking()
                    .Where(hl =>
                        (hl.Type == HistoryLogRecordType.OrderComplete || hl.Type == HistoryLogRecordType.OrderCreated) &&
                        hl.RecordDateTime < endDate &&
                        hl.RecordDateTime > startDate);

                var completeOrders = logs.Where(co => co.Type == HistoryLogRecordType.OrderComplete)
                .GroupBy(co => new { month = co.RecordDateTime.Month, year = co.RecordDateTime.Year })
                .Select(o => new { o.Key.month, o.Key.year, count = o.Count() })
                .ToList();

                var createdOrders = logs.Where(co => co.Type == HistoryLogRecordType.OrderCreated)
                .GroupBy(co => new { month = co.RecordDateTime.Month, year = co.RecordDateTime.Year })
                .Select(o => new { o.Key.month, o.Key.year, count = o.Count() })
                .ToList();


                // The months run one at a time: each queries the same context, which takes one
                // command at a time. The sort below restores date order.
                Parallel.ForEach(EachMonth(startDate, endDate), new ParallelOptions { MaxDegreeOfParallelism = 1 }, (date) =>
                {

                    // A month with no created records still gets a point, with value zero.
                    var c = createdOrders.FirstOrDefault(or => or.year == date.Date.Year && or.month == date.Date.Month);
                    graphData.Add(new GraphData { formattedDate = date.Date.ToString("MMM").ToUpper() + System.Environment.NewLine + date.Date.ToString("yyyy"), dateCoordinate = date.Date, value = (c != null ? c.count : 0) });
                    // If the month's date falls on the end date's day, no completed point follows.
                    if (date.Date == endDate.Date) { return; }
                    


                    var currentOrders = logs.Where(hl =>
                        hl.Type == HistoryLogRecordType.OrderCreated &&
                        hl.RecordDateTime.Year == date.Year &&
                        date.Month == hl.RecordDateTime.Month)
                        .Select(hl => hl.OrderNumber).ToArray();

                    // The order numbers only test whether the month had any created orders.
                    // Without them the completed point is skipped, even if completions were
                    // logged.
                    if (currentOrders.Length <= 0)
                    {
                        return;
                    }
                    

                    var c1 = completeOrders.FirstOrDefault(or => or.year == date.Date.Year && or.month == date.Date.Month);

                    // The one-day offset places the completed point just after that month's
                    // created point once sorted.
                    graphData.Add(new GraphData { formattedDate = date.Date.ToString("MMM").ToUpper() + System.Environment.NewLine + date.Date.ToString("yyyy"), dateCoordinate = date.Date.AddDays(1), value = (c1 != null ? c1.count : 0) });
                });
                
            }

            // Bag order follows insertion, so sorting puts each month's created point before its
            // completed one.
            return graphData.OrderBy(g => g.dateCoordinate);
        }

        #endregion
    }
}
