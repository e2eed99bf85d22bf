/*
 * Builds the chart data for three dashboard graphs, each returned as a sorted sequence of
 * GraphData entries. The hourly inventory graph counts today's completed put, pull and move
 * history records per hour and emits four stacked entries for each hour. The replenishment graph
 * counts restock items per item number. The cycle-count graph counts queued cycle-count
 * location/item groups per item description. Each method fills a ConcurrentBag from a parallel
 * loop, so entries arrive in no fixed order and are sorted before being returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Linq.Expressions;
using AutoMapper;
using AutoMapper.Configuration;
using LogicNP.CryptoLicensing;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TabletDirector.Models;
using TabletDirector.Models.ViewModels;
using TabletDirector.Models.ServiceModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.LocalServices;

namespace TabletDirector.Controllers
{
    public partial class HomeController : Controller
    {
        IEnumerable<GraphData> InventoryManagmentByHour() {
            var graphData = new ConcurrentBag<GraphData>();
            var today = ConvertToTimeZone(DateTime.Now, true);
            // The upper bound is exclusive in Parallel.For, so adding one includes the current
            // hour; at 14:20 this gives 15 and the loop covers hours up to 14.
            int dateCoordinate = ConvertToTimeZoneFromSettings(DateTime.Now, false).Hour + 1;
            int startingHour = 6;
            using(DataContext db = new DataContext(site.ConnectionString)) {
                // Only records after the converted 'today' value are counted, and only the three
                // completion types that feed the stacks below.
                var data = from hl in Db.HistoryLogs.AsNoTracking()
                      where hl.RecordDateTime > today
                      where (hl.Type == HistoryLogRecordType.PutComplete) || (hl.Type == HistoryLogRecordType.PullComplete) || (hl.Type == HistoryLogRecordType.MoveComplete)
                      select new {log = hl, dt = hl.RecordDateTime};


                // The grouping yields one count per hour and record type, and the four values
                // below are summed from it.
                var result = data.GroupBy(g => new { g.log.RecordDateTime.Hour, g.log.Type }, g => g.log)
                .Select(g => new { h = g.Key.Hour, t = g.Key.Type, value = g.Count() })
                .ToList();
                // The chart starts at 06:00 unless some record falls in an earlier hour, in which
                // case it starts at that hour.
                foreach(var i in result) {
                    if(i.h < startingHour) {
                        startingHour = i.h;
                    }
                }
                Parallel.For(startingHour, dateCoordinate, h => {
                    string inbound = "Total";
                    // Because h never reaches dateCoordinate, only the last hour in the loop lands
                    // in "Current"; with dateCoordinate 15, hour 14 is "Current" and hours 6 to 13
                    // are "Total".
                    if((h >= dateCoordinate - 1) && (h <= dateCoordinate + 1)) {
                        inbound = "Current";
                    }
                    // The "Total" stack sums every type counted in that hour, so it equals Single
                    // plus Batch plus Bulk.
                    var gd = new GraphData() {
                        name = $"{h.ToString("00")}:00",
                        group = inbound,
                        color = "light-blue",
                        stackName = "Total",
                        value = result.Where(i => i.h == h).Aggregate(0, (ac, m) => ac + m.value )
                    };
                    graphData.Add(gd);
                    // "Single" counts only PullComplete records.
                    gd = new GraphData() {
                        name = $"{h.ToString("00")}:00",
                        group = inbound,
                        color = "yellow",
                        stackName = "Single",
                        value = result.Where(i => i.h == h && i.t == HistoryLogRecordType.PullComplete).Aggregate(0, (ac,m) => ac + m.value)
                    };
                    graphData.Add(gd);
                    // "Batch" counts only PutComplete records.
                    gd = new GraphData() {
                        name = $"{h.ToString("00")}:00",
                        group = inbound,
                        color = "red",
                        stackName = "Batch",
                        value = result.Where(i => i.h == h && i.t == HistoryLogRecordType.PutComplete).Aggregate(0, (ac, m) => ac + m.value)
                    };
                    graphData.Add(gd);
                    // "Bulk" counts only MoveComplete records.
                    gd = new GraphData() {
                        name = $"{h.ToString("00")}:00",
                        group = inbound,
                        color = "green",
                        stackName = "Bulk",
                        value = result.Where(i => i.h == h && i.t == HistoryLogRecordType.MoveComplete).Aggregate(0, (ac, m) => ac + m.value)
                    };
                    graphData.Add(gd);
                });
            }
            return graphData
                .OrderBy(g => g.dateCoordinate)
                .ThenBy(g => g.name);
        }
        IEnumerable<GraphData> OutstandingReplenisments() {
            var graphData = new ConcurrentBag<GraphData>();
            // Each distinct item number becomes one bar whose value is how many restock items
            // share that number.
            Parallel.ForEach(InventoryService.GetRestockItems()
                .GroupBy(i => i.ItemNumber)
                .Select(g => new { name = g.Key, value = g.Count() })
                .ToList(), (i) => {
                    GraphData gd = new GraphData() {
                        name = i.name,
                        group = i.name,
                        value = i.value
                    };
                    graphData.Add(gd);
                }
            );
            return graphData
            .OrderBy(g => g.name);
        }
        IEnumerable<GraphData> OutstandingCycleCounts() {
            var graphData = new ConcurrentBag<GraphData>();
            using(DataContext db = new DataContext(site.ConnectionString)) {
                var cycleCountRecords = from q in Db.QueueRecords.AsNoTracking() where q.Operation == QueueOperation.CycleCount select q;
                // Records are grouped by location name and item master. The summed Qty is not used
                // later; only the number of groups matters below.
                var intermediate = from c in cycleCountRecords group c by new { c.Location.Name, c.ItemMaster } into g select new { loc = g.Key.Name, itm = g.Key.ItemMaster.ItemDescription, count = g.Sum(v => v.Qty) };
                var list = intermediate.ToList();

                Dictionary<string, int> dic = new Dictionary<string, int>();
                // The dictionary counts location/item groups per item description. A group with a
                // blank or whitespace description is counted under "Locations".
                foreach(var rec in list) {
                    string key = "Locations";
                    if(!String.IsNullOrWhiteSpace(rec.itm)) {
                        key = rec.itm;
                    }
                    if(dic.ContainsKey(key)) {
                        var previousValue = dic[key];
                        dic[key] = previousValue + 1;
                    } else {
                        dic.Add(key, 1);
                    }
                }

                Parallel.ForEach(dic.Keys, (r) => {
                    string name = r;
                    bool isAccentAlt = false;
                    // Keys longer than nine characters are shortened to eight characters plus
                    // "...". For example, "Widget-Blue" becomes "Widget-B...". "Locations" has
                    // exactly nine characters, so it is never shortened.
                    if(r.Length > 9) {
                        name = name.Substring(0,8) + "...";
                    }
                    // The "Locations" bar is flagged with accent_alt, so it can be drawn
                    // differently from the item bars.
                    if(name == "Locations") {
                        isAccentAlt = true;
                    }
                    GraphData gd = new GraphData() {
                        name = name,
                        group = name,
                        value = dic[r],
                        accent_alt = isAccentAlt
                    };
                    graphData.Add(gd);
                });
            }
            return graphData
            .OrderBy(g => g.group);
        }

    }
}
