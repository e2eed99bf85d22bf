/*
 * Counts history log records per calendar day and stage over the last week and turns the counts
 * into chart points. One lazy database query selects the window. Two groupings count each stage
 * per day, and their rows are merged into one list. A parallel loop then turns each day's rows
 * into points, and the points are sorted at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Controllers
{
	public partial class HomeController : Controller
	{
	    private IEnumerable<GraphData> PickedPackedVerifiedLast7Days()
	    {
	      // Window example: if the converted time is 10:00 on the 10th, the start is the 4th at
	      // 10:00 and the end is the 11th at 10:00, with both bounds excluded.
	      var startDate = ConvertToTimeZone(DateTime.Now , true).AddDays(-6);
	        var endDate = ConvertToTimeZone(DateTime.Now, true).AddDays(1);

            // A concurrent bag is needed because the parallel loop below adds to it from several
            // threads.
            var graphData = new ConcurrentBag<GraphData>();

            // Both lookups cover every type the query admits, so the indexing below cannot miss a
            // key.
            var translation = new Dictionary<HistoryLogRecordType, string>();
            translation.Add(HistoryLogRecordType.OrderCreated, "CREATED");
            translation.Add(HistoryLogRecordType.OrderComplete, "PICK");
            translation.Add(HistoryLogRecordType.PackingComplete, "PACK");
            translation.Add(HistoryLogRecordType.VerifyComplete, "VERIFY");

            // These letters give the chart a fixed stage order of created, pick, pack and verify.
            var displayOrder = new Dictionary<HistoryLogRecordType, string>();
            displayOrder.Add(HistoryLogRecordType.OrderCreated, "A");
            displayOrder.Add(HistoryLogRecordType.OrderComplete, "B");
            displayOrder.Add(HistoryLogRecordType.PackingComplete, "C");
            displayOrder.Add(HistoryLogRecordType.VerifyComplete, "D");

	        using (var context = new DataContext(site.ConnectionString)) 
            { 
	            // The query is lazy, so each ToList below sends its own filtered query to the
	            // database.
	            var logs = Db
	                .HistoryLogs
                    .AsNoTracking()
	                .Where(hl => (hl.RecordDateTime > startDate && hl.RecordDateTime < endDate) &&
	                             (hl.Type == HistoryLogRecordType.OrderCreated ||
	                              hl.Type == HistoryLogRecordType.OrderComplete ||
	                              hl.Type == HistoryLogRecordType.PackingComplete ||
                                  hl.Type == HistoryLogRecordType.VerifyComplete
                                    ));


	            // Pick, pack and verify counts are bucketed by the record's own date.
	            var results = logs
	                .Where(log => log.Type != HistoryLogRecordType.OrderCreated)
	                .GroupBy(log => new
	                {
	                    Day = log.RecordDateTime.Day,
	                    Month = log.RecordDateTime.Month,
	                    Year = log.RecordDateTime.Year,
	                    Type = log.Type
	                })
	                .Select(g => new
	                {
	                    type = g.Key.Type,
	                    day = g.Key.Day,
	                    month = g.Key.Month,
	                    year = g.Key.Year,
	                    count = g.Count()
	                })
	                .ToList();


	            // Created orders are bucketed by DateTime1 rather than the record date, but they
	            // must still have a record date inside the window.
	            var sinceOrdered = logs
	                .Where(log => log.Type == HistoryLogRecordType.OrderCreated && log.DateTime1 != null)
	                .GroupBy(log => new
	                {
	                    Day = log.DateTime1.Value.Day,
	                     Month = log.DateTime1.Value.Month,
	                    Year = log.DateTime1.Value.Year,
	                    Type = log.Type
	                })
	                .Select(g => new
	                {
	                    type = g.Key.Type,
	                    day = g.Key.Day,
	                    month = g.Key.Month,
	                    year = g.Key.Year,
	                    count = g.Count()
	                })
	                .ToList();

	            foreach (var r in sinceOrdered)
	            {
	                // Both projections have the same property names and types, so they share one
	                // anonymous type and can go in one list.
	                results.Add(r);
	            }


	            // A day with no matching rows yields no points, and the chart gets no zero entry
	            // for it.
	            Parallel.ForEach(EachDay(startDate, endDate.AddDays(-1)), date => 
                    {
	                    var graphDataEntries = results
	                        .Where(l => l.day == date.Day && l.month == date.Month && l.year == date.Year)
	                        .Select(
	                            l => new GraphData()
	                            {
	                                dateCoordinate = ConvertToTimeZone(date, false),
	                                numericCoordinate = l.count,
	                                name = translation[l.type].ToUpper(),
	                                displayOrder = displayOrder[l.type]
	                            }
	                        );


	                    foreach (var d in graphDataEntries)
	                      graphData.Add(d);

	                    
	                }
	            );
	        }


            // The bag's order depends on thread timing, so sorting by date and then name gives a
            // stable output.
            return graphData.OrderBy(g=>g.dateCoordinate).ThenBy(g=>g.name);
	    }
    }
}
