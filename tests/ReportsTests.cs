/*
 * Checks the report pages and their JSON and CSV data endpoints against rows seeded directly in
 * the database. Each test builds its own item and locations with unique names, calls one or two
 * endpoints, and asserts exact figures: hold and committed stock in the inventory summary,
 * filtering in the empty-locations list, the delta of cycle counts, and whether a restock call
 * only reports or also queues a replenishment task. Rows.Item returns a pair whose first value is
 * the item id and second the item number.
 */
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    [TestFixture]
    public class ReportsTests
    {
        [Test]
        public void ReportPagesRender()
        {
            foreach (var page in new[] { "Index", "Replenishment", "CycleCount", "InventorySummary", "EmptyLocations" })
            {
                // Each page must answer 200; the body goes into the failure message to show the
                // error.
                var r = Rows.Get("/Reports/" + page);
                Assert.AreEqual(200, r.Status, page + ": " + r.Body);
            }
        }

        [Test]
        public void InventorySummarySeparatesHoldAndCommittedStock()
        {
            var item = Rows.Item("SUM");
            // Ten units in an ordinary location count as stock on hand.
            Rows.Insert("inventories", new { itemmasterid = item.Item1, locationid = Rows.Location("SUML"), quantity = 10 });
            // A location of type 5 is treated as hold: its 4 units show only in HoldQuantity and
            // are not part of Quantity.
            Rows.Insert("inventories", new { itemmasterid = item.Item1, locationid = Rows.Location("SUMH", new { loctype = 5 }), quantity = 4 });
            var order = Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("ORD") });
            // An order line for 3 units makes that quantity committed against the item.
            Rows.Insert("orderdetails", new { orderheaderid = order, itemmasterid = item.Item1, quantity = 3 });
            var row = JArray.Parse(Web.Send("GET", "/Reports/InventorySummaryList?itemNumber=" + item.Item2, withoutLicenseGate: true).Body)[0];
            Assert.AreEqual(10, (int)row["Quantity"]);
            Assert.AreEqual(4, (int)row["HoldQuantity"]);
            Assert.AreEqual(3, (int)row["CommittedQuantity"]);
            // Available is on-hand minus committed: 10 - 3 = 7, with the 4 held units left out;
            // the inventory API report must give the same figure.
            Assert.AreEqual(7, (int)row["AvailableQuantity"]);
            Assert.AreEqual(7, (int)JArray.Parse(Web.Send("GET", "/api/InventoryApi/InventoryReport?item=" + item.Item2).Body)[0]["AvailableQuantity"]);
        }

        [Test]
        public void EmptyLocationsListsOnlyPickAndReserveLocationsWithoutStock()
        {
            var empty = Rows.Unique("EMP");
            Rows.Location(empty);
            var hold = Rows.Location("EMPH", new { loctype = 5 });
            var body = Web.Send("GET", "/Reports/GetEmptyLocations", withoutLicenseGate: true).Body;
            StringAssert.Contains(empty, body);
            // A hold location (type 5) must not be listed; the trailing comma stops a longer id
            // that starts with the same digits from matching.
            StringAssert.DoesNotContain("\"LocationId\":" + hold + ",", body);
        }

        [Test]
        public void CycleCountReportShowsTheDiscrepancies()
        {
            var item = Rows.Item("CCR");
            // Type 4 history rows are cycle counts; this one has qty1 5 and qty2 3, so it is a
            // discrepancy.
            Rows.Insert("historylogs", new { type = 4, itemnumber = item.Item2, qty1 = "5", qty2 = "3", location1 = "X", recorddatetime = System.DateTime.Now });
            // Equal quantities give a zero delta, so this row must be left out of the report.
            Rows.Insert("historylogs", new { type = 4, itemnumber = item.Item2, qty1 = "2", qty2 = "2", location1 = "X", recorddatetime = System.DateTime.Now });
            var query = "?startDate=" + System.DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + "&itemSearch=" + item.Item2;
            var rows = JArray.Parse(Web.Send("GET", "/Reports/CycleCountReportData" + query, withoutLicenseGate: true).Body);
            Assert.AreEqual(1, rows.Count);
            // Delta is qty2 minus qty1: 3 - 5 = -2.
            Assert.AreEqual(-2, (int)rows[0]["Delta"]);
            Assert.AreEqual(item.Item1, (int)rows[0]["ItemId"]);
            var csv = Web.Send("GET", "/Reports/CycleCountReportDataCSV" + query, withoutLicenseGate: true);
            StringAssert.Contains("CycleCount.csv", csv.Header("Content-Disposition"));
            // The CSV line for the item must start with its number, contain 5, 3 and location X,
            // and end with -2; the optional \r allows either line ending.
            StringAssert.IsMatch("(?m)^" + item.Item2 + ",.*,5,3,.*,X,.*,-2\r?$", csv.Body);
        }

        [Test]
        public void ReplenishmentByLocationCreatesATask()
        {
            var home = Rows.Location("RPH", new { enablerestock = true });
            var item = Rows.Item("RPL", new { enablerestock = true, homelocationid = home, minslotquantity = 5, restockquantity = 20 });
            // Two units at the home location are below the minimum of 5, while 50 units elsewhere
            // are available to restock from.
            Rows.Insert("inventories", new { itemmasterid = item.Item1, locationid = home, quantity = 2 });
            Rows.Insert("inventories", new { itemmasterid = item.Item1, locationid = Rows.Location("RPB"), quantity = 50 });
            // The setting is applied only for the body of the using block.
            using (Rows.Settings(new { replenishmentalgorithm = 1 }))
            {
                StringAssert.Contains(item.Item2, Web.Send("GET", "/Reports/GetRestockData", withoutLicenseGate: true).Body);
                // Reading the restock data lists the item but must not create any queue rows yet.
                Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM queues WHERE itemmasterid = @i", new { i = item.Item1 }));
                StringAssert.Contains(item.Item2, Web.Send("GET", "/Reports/PopulateReplenishQueueItems", withoutLicenseGate: true).Body);
                // Populating the replenish queue creates an operation 1 task at the home location
                // for the item's restock quantity of 20.
                Assert.AreEqual(20, Rows.Scalar("SELECT qty FROM queues WHERE itemmasterid = @i AND locationid = @l AND operation = 1", new { i = item.Item1, l = home }));
            }
        }
    }
}
