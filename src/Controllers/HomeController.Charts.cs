/*
 * Builds the chart data that the home controller's charts use, plus some date, time-zone and page
 * helpers. PoPutawayDetails reads open purchase orders and emits three bars per order for
 * expected, received and put-away quantities. CustomChart turns up to three "Type^Label" options
 * and a time-window keyword into one count per history-log type; ChoiceToDictionary and
 * AddHistoryType build the label map and the type list it relies on. The Visualizationdata methods
 * make random sample series. Every chart method returns GraphData rows, with DateInfo breaking a
 * timestamp into separate numeric parts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web.Mvc;
using AutoMapper;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ServiceModels;

namespace TabletDirector.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>
        /// One chart point. The methods here fill name, group, value, coordinate and the date
        /// fields, plus extraData1 in PoPutawayDetails; points that share a group form one series.
        /// </summary>
        private class GraphData
        {
            public string name { get; set; }
            public string group { get; set; }
            public int value { get; set; }
            public string coordinate { get; set; }
            public DateTime dateCoordinate { get; set; }
            public DateInfo dateTimeInfo { get; set; }
            public bool accent { get; set; }
            public bool accent_alt { get; set; }
            public string extraData1 { get; set; }
            public string color { get; set; }
            public string stackName { get; set; }
            public int numericValue { get; set; }
            public string category { get; set; }
            public int numericCoordinate { get; set; }
            public string displayOrder { get; set; }
            public string formattedDate { get; set; }
        }

        /// <summary>
        /// Sums each open order's expected, received and put-away quantities in parallel, then
        /// sorts the results. Example: one detail expects 10, one receipt is Putaway with no
        /// Putaway rows and ReceivedQuantity 4, and one receipt is Received with 3. That gives
        /// total 10, putaway 4 and received 3. Receipts in any other status add nothing.
        /// </summary>
        private IEnumerable<GraphData> PoPutawayDetails()
        {
            // ConcurrentBag is used because the Parallel.ForEach body adds points from several
            // threads at once.
            var graphData = new ConcurrentBag<GraphData>();
            using (var context = new DataContext(site.ConnectionString))
            {
                // Only orders that are not complete are loaded. Details, their receipts and
                // putaways are loaded eagerly, so the parallel loop below does not query per order.
                var poHeaders = Db.PoHeaders.Include(i => i.PoDetails).Include("PoDetails.PoDetailReceipts.Putaways").Where(p => p.Status != PoHeaderStatus.Complete).ToList();
                // The totals are locals inside the lambda, so each order's counts stay separate
                // across threads.
                Parallel.ForEach(poHeaders, ph =>
                {
                    var total = 0;
                    var received = 0;
                    var putaway = 0;

                    foreach (var pod in ph.PoDetails)
                    {
                        total = total + pod.ExpectedQuantity;


                        foreach (var podr in pod.PoDetailReceipts)
                        {
                            if (podr.Status == PoDetailReceiptStatus.Putaway)
                            {
                                // some imports into the tables are missing Putaway table records, just use
                                //  the PoDetailReceipt.ReceivedQuantity as the putawayQty
                                var putawayQty = podr.Putaways.Sum(p => p.Quantity);
                                // A put-away sum of 0 falls back to the received quantity, so a
                                // receipt whose Putaway rows sum to zero also counts its full
                                // received amount.
                                putaway = putaway + (putawayQty != 0 ? putawayQty : podr.ReceivedQuantity);
                            }
                            else if (podr.Status == PoDetailReceiptStatus.Received)
                            {
                                received = received + podr.ReceivedQuantity;
                            }
                        }
                    }

                    // A null CreateDateTime falls back to the current time. All three points for
                    // an order use the same date and PO number, so the final sort keeps them
                    // together. The three series get fixed, distinct values in extraData1.
                    var totalG = new GraphData
                    {
                        accent = false,
                        coordinate = ph.PoNumber,
                        group = "total",
                        name = ph.PoNumber + "total",
                        value = total,
                        dateCoordinate = ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now),
                        dateTimeInfo = new DateInfo(ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now)),
                        extraData1 = "#3366cc"
                    };
                    var receivedG = new GraphData
                    {
                        accent = false,
                        coordinate = ph.PoNumber,
                        group = "received",
                        name = ph.PoNumber + "recived",
                        value = received,
                        dateCoordinate = ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now),
                        dateTimeInfo = new DateInfo(ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now)),
                        extraData1 = "#ff9900"
                    };
                    var putawayG = new GraphData
                    {
                        accent = false,
                        coordinate = ph.PoNumber,
                        group = "putaway",
                        name = ph.PoNumber + "putaway",
                        value = putaway,
                        dateCoordinate = ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now),
                        dateTimeInfo = new DateInfo(ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now)),
                        extraData1 = "#109618"
                    };
                    // An order with nothing received or put away adds no points, even if it
                    // expects a quantity.
                    if (putawayG.value > 0 || receivedG.value > 0)
                    {
                        graphData.Add(putawayG);
                        graphData.Add(receivedG);
                        graphData.Add(totalG);
                    }

                });
            }
            // The bag's order is arbitrary, so the result is sorted by date, then PO number, then
            // group in descending order. For each order this gives total, received, putaway.
            return graphData.OrderBy(g => g.dateCoordinate).ThenBy(g => g.coordinate).ThenByDescending(g => g.group);
        }

        /// <summary>
        /// Counts history-log records per chosen type within a window that ends at the start of
        /// tomorrow. custom1 to custom3 pick types and labels, and custom4 picks the window start.
        /// </summary>
        private IEnumerable<GraphData> CustomChart(string chartType, string custom1, string custom2, string custom3, string custom4)
        {
            var graphData = new List<GraphData>();
            // Any custom4 value not matched below leaves the start at midnight today, the same as
            // "Today".
            var startTime = ConvertToTimeZone(DateTime.Now, true);
            var endTime = ConvertToTimeZone(DateTime.Now, true).AddDays(1);

            if (custom4 == "Today")
            {
                startTime = ConvertToTimeZone(DateTime.Now, true);
            }
            else if (custom4 == "2Days")
            {
                startTime = ConvertToTimeZone(DateTime.Now, true).AddDays(-1);
            }
            else if (custom4 == "3Days")
            {
                startTime = ConvertToTimeZone(DateTime.Now, true).AddDays(-2);
            }
            else if (custom4 == "Week")
            {
                startTime = ConvertToTimeZone(DateTime.Now, true).AddDays(-7);
            }
            else if (custom4 == "Month")
            {
                startTime = ConvertToTimeZone(DateTime.Now, true).AddMonths(-1);
            }
            else if (custom4 == "Hour")
            {
                // The hour-based windows pass no date flag, so they keep the time of day instead
                // of starting at midnight.
                startTime = ConvertToTimeZone(DateTime.Now).AddHours(-1);
            }
            else if (custom4 == "3Hours")
            {
                startTime = ConvertToTimeZone(DateTime.Now).AddHours(-3);
            }
            
            var hlrts = new List<HistoryLogRecordType>();


            var typeTranslation = new Dictionary<string, string>();
            // Each option is added in turn. The same type named twice makes Dictionary.Add throw
            // an ArgumentException.
            typeTranslation = ChoiceToDictionary(typeTranslation, custom1);
            typeTranslation = ChoiceToDictionary(typeTranslation, custom2);
            typeTranslation = ChoiceToDictionary(typeTranslation, custom3);

            foreach (var dictItem in typeTranslation)
            {
                AddHistoryType(hlrts, dictItem.Key);
            }

            using (var context = new DataContext(site.ConnectionString))
            {
                // The filter uses <= endTime, so a record stamped exactly at midnight tomorrow is
                // still counted.
                var records = Db.HistoryLogs.AsNoTracking().Where(hl => hl.RecordDateTime >= startTime && hl.RecordDateTime <= endTime && hlrts.Contains(hl.Type)).ToList();

                // Every parsed type gets a point, including types with zero matching records.
                foreach (var t in hlrts)
                {
                    var value = records.Where(c => c.Type == t).Count();
                    var name = typeTranslation[t.ToString()];
                    // Labels longer than 9 characters are cut to 8 plus "...". A 10-character
                    // label becomes 8 characters and "...", while a 9-character label stays as it
                    // is.
                    if (name.Length > 9)
                    {
                        name = name.Substring(0, 8) + "...";
                    }

                    var graph = new GraphData { name = name, group = t.ToString(), value = value };
                    graphData.Add(graph);
                }
            }


            return graphData;
        }

        /// <summary>
        /// Adds the parsed enum value only once. Blank strings are skipped. Enum.Parse here is
        /// case-sensitive, and a name it can't parse is dropped silently by the empty catch.
        /// </summary>
        private List<HistoryLogRecordType> AddHistoryType(List<HistoryLogRecordType> hlrts, string typeString)
        {
            if (!string.IsNullOrWhiteSpace(typeString))
            {
                try
                {
                    var type = (HistoryLogRecordType)Enum.Parse(typeof(HistoryLogRecordType), typeString);
                    if (!hlrts.Contains(type))
                    {
                        hlrts.Add(type);
                    }
                }
                catch { }
            }

            return hlrts;
        }

        /// <summary>
        /// Reads an option of the form "Type^Label" into the map. "Type" or "Type^" maps the type
        /// to itself. A first part equal to "null" in any letter case adds nothing, and a blank
        /// option adds nothing.
        /// </summary>
        private Dictionary<string, string> ChoiceToDictionary(Dictionary<string, string> typeTranslation, string customOption)
        {
            if (!string.IsNullOrWhiteSpace(customOption))
            {
                var choice = customOption.Split('^');

                if (choice[0].ToUpper() == "NULL")
                {
                    return typeTranslation;
                }
                else if (choice.Length == 1 || string.IsNullOrWhiteSpace(choice[1]))
                {
                    typeTranslation.Add(choice[0], choice[0]);
                }
                else
                {
                    typeTranslation.Add(choice[0], choice[1]);
                }
            }
            return typeTranslation;
        }



        /// <summary>
        /// Random bar data with 6 to 9 bars, because the upper bound of Random.Next is exclusive,
        /// and values from 2 to 99.
        /// </summary>
        private List<GraphData> Visualizationdata()
        {
            var r = new Random();
            var numberOfGraphs = r.Next(6, 10);
            var graphData = new List<GraphData>();
            for (int x = 0; x < numberOfGraphs; x++)
            {
                int randomNumber = r.Next(2, 100);
                var temp = new GraphData { name = "RND" + x.ToString(), group = "RND" + x.ToString(), value = randomNumber };
                graphData.Add(temp);
            }
            return graphData;
        }



        /// <summary>
        /// Random line data with 2 to 4 lines of 3 to 6 points each. Point y in every line uses the
        /// same fixed date with day y+1, so the lines share x positions.
        /// </summary>
        private List<GraphData> VisualizationdataLineChart()
        {
            Random r = new Random();
            var lineCount = r.Next(2, 5);
            var datePointCount = r.Next(3, 7);
            var graphData = new List<GraphData>();
            for (int x = 0; x < lineCount; x++)
            {
                var purchaceDate = ConvertToTimeZone(DateTime.Now, true).AddDays(-lineCount);

                for (int y = 0; y < datePointCount; y++)
                {
                    int randomNumber = r.Next(2, 100);
                    var temp = new GraphData
                    {
                        name = "RND" + x.ToString(),
                        group = "RND" + x.ToString(),
                        value = randomNumber,
                        coordinate = y.ToString(),
                        dateCoordinate = new DateTime(2017, 3, (y + 1)),
                        dateTimeInfo = new DateInfo(new DateTime(2017, 3, (y + 1)))
                    };
                    graphData.Add(temp);
                }
            }
            return graphData;
        }

        /// <summary>
        /// Random block data for 7 columns "O0" to "O6", each with 0 to 5 nodes. A node's value is
        /// its index in the column, and its name and group are random tags.
        /// </summary>
        private List<GraphData> VisualizationdataBlockChart()
        {
            const int blockCount = 7;
            Random r = new Random();
            var graphData = new List<GraphData>();
            for (int x = 0; x < blockCount; x++)
            {
                var nodeCount = r.Next(0, 6);
                var shaitCount = r.Next(2, 10);

                for (int y = 0; y < nodeCount; y++)
                {
                    var graph = new GraphData { name = "L" + r.Next(2, 10), group = "C" + r.Next(10000, 999999), value = y, coordinate = "O" + x };
                    graphData.Add(graph);
                    shaitCount++;
                }
            }
            return graphData;
        }

        /// <summary>
        /// Turns a 24-hour number into a 12-hour label. For example, 0 gives "12:00 AM", 9 gives
        /// "9:00 AM", 12 gives "12:00 PM" and 15 gives "3:00 PM".
        /// </summary>
        private string formatHour(int hour)
        {
            switch (hour)
            {
                case 0:
                    return "12:00 AM";
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                    return hour + ":00 AM";
                case 12:
                    return "12:00 PM";
                default:
                    return (hour - 12) + ":00 PM";
            }
        }

        /// <summary>
        /// Yields each calendar day from `from` to `thru` inclusive, at midnight. It yields nothing
        /// when `from` is after `thru`.
        /// </summary>
        private IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }

        /// <summary>
        /// Steps one month at a time from from.Date. The month check adds the step that lands in
        /// thru's month even when that day is past thru. Example: from the 15th through the 10th
        /// two months later yields three dates, the last one the 15th of thru's month.
        /// </summary>
        public static IEnumerable<DateTime> EachMonth(DateTime from, DateTime thru)
        {
            for (var month = from.Date; month.Date <= thru.Date || month.Month == thru.Month; month = month.AddMonths(1))
                yield return month;
        }


        /// <summary>
        /// Splits a DateTime into separate integer parts for chart points.
        /// </summary>
        private class DateInfo
        {
            public int Year { get; set; }
            public int Month { get; set; }
            public int Date { get; set; }
            public int Hour { get; set; }
            public int Minute { get; set; }
            public int Second { get; set; }

            public DateInfo(DateTime dt)
            {
                this.Year = dt.Year;
                // Month is stored zero-based, so March becomes 2. Every other part keeps its
                // normal value.
                this.Month = dt.Month - 1;
                this.Date = dt.Day;
                this.Hour = dt.Hour;
                this.Minute = dt.Minute;
                this.Second = dt.Second;
            }
        }

        /// <summary>
        /// Returns the value unchanged, or cut to midnight when isdate is true. No time-zone shift
        /// is applied.
        /// </summary>
        private DateTime ConvertToTimeZone(DateTime dateTime, bool isdate = false)
        {
            var converted = dateTime;

            if (isdate)
            {
                var time = new TimeSpan(0, 0, 0);
                converted = converted.Date + time;
            }

            return converted;
        }

        /// <summary>
        /// Converts from the value's own kind into the zone named by Settings.TimeZone. An unknown
        /// id makes FindSystemTimeZoneById throw.
        /// </summary>
        private DateTime ConvertToTimeZoneFromSettings(DateTime dateTime, bool isdate = false)
        {
            var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(Settings.TimeZone);
            DateTime converted = TimeZoneInfo.ConvertTime(dateTime, timeZoneInfo);

            if (isdate) {
                var time = new TimeSpan(0, 0, 0);
                converted = converted.Date + time;
            }

            return converted;
        }

        /// <summary>
        /// Same conversion as above, but the zone id is passed in and the time of day is kept.
        /// </summary>
        public static DateTime ConvertToTimeZone(DateTime dateTime, string timeZoneId)
        {
            return TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById(timeZoneId));
        }

        public ActionResult Support()
        {
            return View();
        }

        public ActionResult Error()
        {
            return View();
        }



        /// <summary>
        /// Runs MigrateContext on the connection string of each site in the master database,
        /// logging each site first. An exception from any site ends the loop before the redirect.
        /// </summary>
        public ActionResult Migrate()
        {
            var context = new MasterDataContext();
            var sites = context.Sites.ToList();
            foreach (var item in sites)
            {
                Logger.Debug("Running migration for site: {0}", item.SiteName);
                DataContext.MigrateContext(item.ConnectionString);
            }

            return RedirectToAction("Index", new { Message = "Migration run for all sites" });
        }
    }
}
