/*
 * Builds chart series for the home dashboard: a stage breakdown (open, pick, pack, verify) and a
 * per-hour count of completed picks. Both methods set a one-day window that starts at
 * ConvertToTimeZone(DateTime.Now, true) and read history logs through Db without change tracking.
 * Counting happens in parallel, using thread-safe counters or a concurrent collection. Results are
 * returned as GraphData items, either as a fixed four-item list or sorted by hour.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using AutoMapper;
using MvcPaging;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using System.Web;
using BarCodeGenerator;

namespace TabletDirector.Controllers {
	public partial class HomeController : Controller {

		private IEnumerable<GraphData> OrderStatusBreakdown() {

			var startTime = ConvertToTimeZone(DateTime.Now, true).AddDays(0);
			var endTime = startTime.AddDays(1);

			var pickedCount = 0;
			var packCount = 0;
			var verifyCount = 0;

			var openCount = 0;

			var result = new List<GraphData>();

			using (var db = new DataContext(site.ConnectionString)) {
				// Open counts every order that is not Complete, whatever the day window. It uses
				// the locally created context, while the history queries go through Db.
				openCount = db.OrderHeaders.AsNoTracking().Count(o => o.OrderStatus != OrderStatus.Complete);
				var hls =
					Db.HistoryLogs.AsNoTracking().Where(
						hl => hl.RecordDateTime >= startTime && hl.RecordDateTime <= endTime
							  && (hl.Type == HistoryLogRecordType.PackingComplete ||
							      hl.Type == HistoryLogRecordType.VerifyComplete));
				var nonIncludedOrders = Db.HistoryLogs.AsNoTracking().Where(
					hl => hl.RecordDateTime >= startTime && hl.RecordDateTime <= endTime
						  && hl.Type == HistoryLogRecordType.OrderComplete);
				var ordernumbs = hls.Select(r => r.OrderNumber).ToList();
				// Pick counts OrderComplete logs in the window whose order number has no pack or
				// verify log in that window. For example, if orders 1, 2 and 3 are complete and
				// order 2 has a PackingComplete log, the count is 2.
				pickedCount = nonIncludedOrders.Where(hl => !ordernumbs.Contains(hl.OrderNumber)).Count();

				// Interlocked is needed because the loop bodies run concurrently and update shared
				// counters.
				Parallel.ForEach(hls.ToList(), hdr => {
					switch (hdr.Type) {
						case HistoryLogRecordType.PackingComplete:
							Interlocked.Increment(ref packCount); break;
						case HistoryLogRecordType.VerifyComplete:
							Interlocked.Increment(ref verifyCount); break;
					}
				});
			}

			// The order in which items are added sets the bar order: OPEN, PICK, PACK, VERIFY.
			var open = new GraphData {
				name = "OPEN",
				group = "OPEN",
				value = openCount
			};

			result.Add(open);

			var pick = new GraphData {
				name = "PICK",
				group = "PICK",
				value = pickedCount
			};

			result.Add(pick);

			var pack = new GraphData {
				name = "PACK",
				group = "PACK",
				value = packCount
			};

			result.Add(pack);

			var verify = new GraphData {
				name = "VERIFY",
				group = "VERIFY",
				value = verifyCount
			};

			result.Add(verify);

			return result;
		}

		private IEnumerable<GraphData> PicksPerHourBreakDown() {
			var startTime = ConvertToTimeZone(DateTime.Now, true);
			var endTime = startTime.AddDays(1);

			var currTime = ConvertToTimeZoneFromSettings(DateTime.Now, false);

			var currentHourOfDay = currTime.Hour;

			var graphData = new ConcurrentBag<GraphData>();

			// ok actually we need to know how many things picked per hour
			using (var db = new DataContext(site.ConnectionString)) {

				// Groups picks by calendar hour between startTime.Date and endTime.Date, with both
				// bounds exclusive, so a pick logged exactly at the starting midnight is left out.
				var result =
						Db.HistoryLogs.AsNoTracking().Where(hl => hl.Type == HistoryLogRecordType.PickComplete
							&& hl.RecordDateTime > startTime.Date && hl.RecordDateTime < endTime.Date)
						.Select(p => new { p, dt = p.RecordDateTime })
						.GroupBy(pd => new { y = pd.dt.Year, m = pd.dt.Month, d = pd.dt.Day, h = pd.dt.Hour }, pd => pd.p)
						.Select(dtd => new { year = dtd.Key.y, month = dtd.Key.m, day = dtd.Key.d, hour = dtd.Key.h, value = dtd.Count() })
						.ToList();

				// Hour slots run from 0 through the current hour inclusive, so 14:30 gives 15
				// slots, and an hour with no picks gets 0. The lookup matches on hour alone, which
				// works because the window covers a single calendar day.
				Parallel.For(0, currentHourOfDay + 1, i => {
					int hrVal = 0;
					if (result.Any(r => r.hour == i)) {
						hrVal = result.First(r => r.hour == i).value;
					}
					var graph = new GraphData {
						dateCoordinate = new DateTime(startTime.Year, startTime.Month, startTime.Day, i, 0, 0),
						value = hrVal
					};
					graphData.Add(graph);
				});
			}

			// ConcurrentBag keeps no order, so sorting by dateCoordinate puts the slots back in
			// hour order.
			return graphData.OrderBy(g => g.dateCoordinate);
		}


	}
}
