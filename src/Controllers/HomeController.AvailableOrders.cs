/*
 * Builds chart data about open orders, meaning those whose status is not Complete. It produces
 * three views: an overall total with a backlog count, a count per ship date, and a count per pick
 * area. Each method opens its own DataContext, reads without change tracking, and counts or groups
 * in the query itself. The breakdowns fill a ConcurrentBag in parallel, so they are sorted before
 * being returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using TabletDirector.Membership;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;

namespace TabletDirector.Controllers {
    public partial class HomeController : Controller {
        private List<GraphData> AvailableOrders() {
            // The current time in the user's time zone, including the time of day, is the cutoff
            // for overdue orders.
            var today = HomeController.ConvertToTimeZone(DateTime.Now, TabletDirectorContext._.UserTimeZone.Id);
            var graphdata = new List<GraphData>();
            var total = 0;
            var backlog = 0;
            using (var Db = new DataContext(site.ConnectionString)) {
                var query = Db.OrderHeaders.AsNoTracking().Where(o => o.OrderStatus != OrderStatus.Complete && o.ShipDateTime != null);
                total = query.Count();
                // Reuses the filtered query, so backlog is always a subset of total, but runs as a
                // second database count.
                backlog = query.Where(o => o.ShipDateTime.Value < today).Count();
            }
            graphdata.Add(new GraphData { name = "Total", group = "Total", value = total });
            graphdata.Add(new GraphData { name = "Backlog", group = "Backlog", value = backlog, accent = true });
            return graphdata;
        }

        private IEnumerable<GraphData> AvailableOrdersBreakDown() {
            var today = HomeController.ConvertToTimeZone(DateTime.Now, TabletDirectorContext._.UserTimeZone.Id);
            var graphdata = new ConcurrentBag<GraphData>();
            using (var Db = new DataContext(site.ConnectionString)) {
                var query = Db.OrderHeaders.AsNoTracking().Where(o => o.OrderStatus != OrderStatus.Complete && o.ShipDateTime != null);
                // Groups by calendar day of ship time; for example, orders shipping on 3/5 at
                // 09:00 and 15:00 become one entry with value 2.
                var output = query.Select(o => new { t = o, dt = o.ShipDateTime.Value }).GroupBy(t => new { t.dt.Year, t.dt.Month, t.dt.Day }, h => h.t, (dtd, cd) => new { year = dtd.Year, month = dtd.Month, day = dtd.Day, value = cd.Count() }).ToList();
                Parallel.ForEach(output, (o) => {
                    var isBehind = false;
                    // Compares with the day's midnight, so an order due today is flagged whenever
                    // the current time is past 00:00.
                    if (today > new DateTime(o.year, o.month, o.day)) isBehind = true;
                    var currentData = new GraphData { name = o.month + "/" + o.day, group = o.month + "/" + o.day, value = o.value, accent = isBehind, dateCoordinate = new DateTime(o.year, o.month, o.day), dateTimeInfo = new DateInfo(new DateTime(o.year, o.month, o.day)) };
                    graphdata.Add(currentData);
                });
            }

            // Bag order is arbitrary, so sorting restores date order.
            return graphdata.OrderBy(g => g.dateCoordinate);

        }

        private IEnumerable<GraphData> AvailableOrdersByPickZone() {
            var graphdata = new ConcurrentBag<GraphData>();
            using (var Db = new DataContext(site.ConnectionString)) {
                // Unlike the other two queries, this one also counts orders with no ship date.
                var query = Db.OrderHeaders.AsNoTracking().Where(o => o.OrderStatus != OrderStatus.Complete);
                var output = query.Select(t => new { t, pz = t.Area.Name }).GroupBy(h => h.pz, h => h.t, (orderPickAreaName, order) => new { name = orderPickAreaName, value = order.Count() }).ToList();
                Parallel.ForEach(output, (order) => {
                    var currentData = new GraphData { name = order.name, group = order.name, value = order.value };
                    graphdata.Add(currentData);
                });
            }
            return graphdata.OrderBy(g => g.name);
        }
    }
}
