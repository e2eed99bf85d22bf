/*
 * Exercises the inventory pages and endpoints against rows seeded straight into the database
 * through Rows, then checks the outcome in the HTTP response and by querying tables afterwards.
 * Most tests start from Stock, which creates a fresh item and location and one inventory row
 * joining them, so each test works on its own uniquely named data. Covered are listing and
 * filtering, the allocated quantity drawn from order lines, the create, edit and delete forms, and
 * applying or cancelling a cycle count.
 */
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    [TestFixture]
    public class InventoryTests
    {
        /// <summary>
        /// Seeds qty units for a new item at a new location, hands both back through the out
        /// parameters and returns the new inventory id for pages that take it in the URL.
        /// </summary>
        static int Stock(out System.Tuple<int, string> item, out int loc, int qty)
        {
            item = Rows.Item("INV");
            loc = Rows.Location("INVL");
            return Rows.Insert("inventories", new { itemmasterid = item.Item1, locationid = loc, quantity = qty });
        }

        [Test]
        public void PagesListAndShowTheInventory()
        {
            System.Tuple<int, string> item; int loc;
            var id = Stock(out item, out loc, 7);
            // Each of these pages gets the inventory id and must answer 200 and show the item
            // number; the failure message names the page and includes the body.
            foreach (var page in new[] { "Index", "Edit/" + id, "Delete/" + id })
            {
                var r = Rows.Get("/Inventory/" + page);
                Assert.AreEqual(200, r.Status, page + ": " + r.Body);
                StringAssert.Contains(item.Item2, r.Body);
            }
            Assert.AreEqual(200, Rows.Get("/Inventory/Create").Status);
            Assert.AreEqual(200, Rows.Get("/Inventory/CycleCountConfirm").Status);
        }

        [Test]
        public void InventoryListByFilterFiltersAndPages()
        {
            System.Tuple<int, string> item; int loc;
            Stock(out item, out loc, 7);
            var other = Rows.Item("INVO");
            // The filter uses the first item's number, so the second item, seeded with another
            // prefix, must be absent and the row count text must read one row.
            var r = Web.Send("GET", "/Inventory/InventoryListByFilter?item=" + item.Item2, withoutLicenseGate: true);
            StringAssert.Contains(item.Item2, r.Body);
            StringAssert.Contains("(1 rows)", r.Body);
            StringAssert.DoesNotContain(other.Item2, r.Body);
        }

        [Test]
        public void InventoryListAndExportCountTheAllocatedQuantity()
        {
            System.Tuple<int, string> item; int loc;
            Stock(out item, out loc, 9);
            // An order line for 4 units picked from the same location as the 9 in stock gives the
            // expected figures Quantity 9 and AllocatedQuantity 4.
            var order = Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("ORD") });
            Rows.Insert("orderdetails", new { orderheaderid = order, itemmasterid = item.Item1, picklocationid = loc, quantity = 4 });
            // The item number is sent in lower case, so the list must match it without regard to
            // case.
            var list = JObject.Parse(Web.Send("GET", "/Inventory/InventoryList?itemNumber=" + item.Item2.ToLower(), withoutLicenseGate: true).Body);
            Assert.AreEqual(1, (int)list["total"]);
            Assert.AreEqual(9, (int)list["records"][0]["Quantity"]);
            Assert.AreEqual(4, (int)list["records"][0]["AllocatedQuantity"]);
            var csv = Web.Send("GET", "/Inventory/ExportToCsv?item=" + item.Item2, withoutLicenseGate: true);
            StringAssert.Contains("InventoryFiltered.csv", csv.Header("Content-Disposition"));
            StringAssert.Contains(",9,4,", csv.Body);
        }

        [Test]
        public void CreateEditAndDeleteInventory()
        {
            var item = Rows.Item("INC");
            var loc = Rows.Location("INCL");
            var r = Rows.Post("/Inventory/Create", "LocationId=" + loc + "&ItemMasterId=" + item.Item1 + "&Quantity=5", Web.Admin);
            StringAssert.EndsWith("/Inventory", Rows.Redirect(r));
            // The create post returns no id, so the new row is found by its item, which only this
            // test uses.
            var id = Rows.Scalar("SELECT id FROM inventories WHERE itemmasterid = @i", new { i = item.Item1 });

            // The two settings are held in a using block that encloses only this edit post.
            using (Rows.Settings(new { storeinventoryrecords = true, trackinventory = true }))
                r = Rows.Post("/Inventory/Edit/" + id, "Id=" + id + "&LocationId=" + loc + "&ItemMasterId=" + item.Item1 + "&Quantity=8", Web.Admin);
            StringAssert.EndsWith("/Inventory/Edit/" + id, Rows.Redirect(r));
            Assert.AreEqual(8, Rows.Scalar("SELECT quantity FROM inventories WHERE id = @i", new { i = id }));

            // A second row for the same location and item, with 5 units, is added before editing
            // the first to 20; the sum over both rows must then be 20, not 25.
            Rows.Insert("inventories", new { locationid = loc, itemmasterid = item.Item1, quantity = 5 });
            using (Rows.Settings(new { storeinventoryrecords = true, trackinventory = true }))
                Rows.Post("/Inventory/Edit/" + id, "Id=" + id + "&LocationId=" + loc + "&ItemMasterId=" + item.Item1 + "&Quantity=20", Web.Admin);
            Assert.AreEqual(20L, Rows.Scalar("SELECT sum(quantity) FROM inventories WHERE locationid = @l AND itemmasterid = @i", new { l = loc, i = item.Item1 }));

            Rows.Post("/Inventory/Delete/" + id, "id=" + id, Web.Admin);
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM inventories WHERE id = @i", new { i = id }));
        }

        [Test]
        public void AnAppliedCycleCountChangesInventoryAndIsLogged()
        {
            System.Tuple<int, string> item; int loc;
            var inv = Stock(out item, out loc, 10);
            var user = Rows.Insert("users", new { username = Rows.Unique("counter"), passkey = Rows.Unique("") });
            // The count records 6 against an old quantity of 10, matching the 10 units Stock
            // seeded.
            var count = Rows.Insert("cyclecounts", new { locationid = loc, itemmasterid = item.Item1, userid = user, quantity = 6, oldquantity = 10, counteddatetime = System.DateTime.Now });

            StringAssert.Contains(item.Item2, Web.Send("GET", "/Inventory/CycleCountContent", withoutLicenseGate: true).Body);
            StringAssert.Contains(item.Item2, Web.Send("GET", "/Inventory/CycleCountExport", withoutLicenseGate: true).Body);

            // Rows.Trigger(8, 2) and the settings are in force only while the apply action is
            // posted, which must answer with the bare text Success.
            using (Rows.Trigger(8, 2))
            using (Rows.Settings(new { storeinventoryrecords = true, trackinventory = true }))
                Assert.AreEqual("Success", Rows.Post("/Inventory/CycleCountAction", "Action=apply&Items[0].LocationId=" + loc + "&Items[0].ByItem=false&Items[0].CycleCountId=" + count, Web.Admin).Body);
            // Applying sets the stock to the counted 6, removes the cycle count row and writes one
            // history entry holding the old and new quantities as text, 10 and 6.
            Assert.AreEqual(6, Rows.Scalar("SELECT quantity FROM inventories WHERE id = @i", new { i = inv }));
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM cyclecounts WHERE id = @c", new { c = count }));
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM historylogs WHERE type = 4 AND itemnumber = @n AND qty1 = '10' AND qty2 = '6'", new { n = item.Item2 }));
        }

        [Test]
        public void ACancelledCycleCountIsDropped()
        {
            System.Tuple<int, string> item; int loc;
            Stock(out item, out loc, 3);
            var user = Rows.Insert("users", new { username = Rows.Unique("counter"), passkey = Rows.Unique("") });
            Rows.Insert("cyclecounts", new { locationid = loc, itemmasterid = item.Item1, userid = user, quantity = 1, oldquantity = 3, counteddatetime = System.DateTime.Now });
            // The location is marked with status 1 first so the test can see cancelling reset it
            // to 0.
            Rows.Exec("UPDATE locations SET cyclecountstatus = 1 WHERE id = @l", new { l = loc });
            // Cancel names only the location, with no CycleCountId, and must delete every count
            // there while the 3 units in stock stay unchanged.
            Assert.AreEqual("Success", Rows.Post("/Inventory/CycleCountAction", "Action=cancel&Items[0].LocationId=" + loc + "&Items[0].ByItem=false", Web.Admin).Body);
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM cyclecounts WHERE locationid = @l", new { l = loc }));
            Assert.AreEqual(0, Rows.Scalar("SELECT cyclecountstatus FROM locations WHERE id = @l", new { l = loc }));
            Assert.AreEqual(3, Rows.Scalar("SELECT quantity FROM inventories WHERE locationid = @l", new { l = loc }));
        }
    }
}
