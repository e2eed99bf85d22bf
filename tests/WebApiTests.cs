/*
 * Drives the inventory, location and purchase-order API endpoints over HTTP with JSON bodies and
 * an ApiKey header. It checks each outcome both in the JSON reply and directly in the site
 * database through the Rows helpers. The fixture switches the master's site row to a hosted site
 * keyed with Key before any test and disposes the returned handle afterwards. Every reply must be
 * HTTP 200; success or refusal is read from the body's ErrorCode, which is 0 on success and 1 or 2
 * on the refusals these tests provoke.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    /// <summary>
    /// The Web API jobs over HTTP. For the fixture the master's site is a hosted one with an API key (a standalone
    /// site takes any key), pointing at the same site database; the site row is restored afterwards.
    /// </summary>
    [TestFixture]
    public class WebApiTests
    {
        const string Key = "test-api-key";
        /// <summary>
        /// The handle returned by SiteRows.HostedSite; disposing it in the teardown puts the site
        /// row back.
        /// </summary>
        System.IDisposable hosted;

        [OneTimeSetUp]
        public void HostedSite()
        {
            hosted = SiteRows.HostedSite(Key);
        }

        [OneTimeTearDown]
        public void StandaloneSite()
        {
            hosted.Dispose();
        }

        /// <summary>
        /// Every call sends a JSON Content-Type and an ApiKey, with the key defaulting to the
        /// fixture's Key. A status other than 200 fails the test with the reply body as the
        /// message, so API-level refusals are expected only in the body's ErrorCode.
        /// </summary>
        static JToken Api(string method, string url, object body = null, string key = Key)
        {
            var r = Web.Send(method, url, body == null ? null : JToken.FromObject(body).ToString(),
                new Dictionary<string, string> { { "Content-Type", "application/json" }, { "ApiKey", key } });
            Assert.AreEqual(200, r.Status, r.Body);
            return JToken.Parse(r.Body);
        }

        [Test]
        public void AWrongKeyIsRefused()
        {
            // Rows.Item returns a pair: Item1 is the row id used in SQL checks and Item2 is the
            // item number sent to the API.
            var item = Rows.Item("KEY");
            var loc = Rows.Location("KEYL");
            var name = (string)Rows.Scalar("SELECT name FROM locations WHERE id = @l", new { l = loc });
            // The API is addressed by location name rather than id, hence the lookup above. With
            // the key "wrong", the reply must be ErrorCode 1 and no inventory row may appear for
            // the item.
            var r = Api("POST", "/api/InventoryApi/AddInventory", new { ItemNumber = item.Item2, Location = name, Quantity = 3, Notes = "n" }, "wrong");
            Assert.AreEqual(1, (int)r["ErrorCode"]);
            StringAssert.Contains("ApiKey was not given or does not match", (string)r["Message"]);
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM inventories WHERE itemmasterid = @i", new { i = item.Item1 }));
        }

        [Test]
        public void InventoryIsAddedReportedAndRemoved()
        {
            var item = Rows.Item("API");
            var loc = Rows.Location("APIL");
            var name = (string)Rows.Scalar("SELECT name FROM locations WHERE id = @l", new { l = loc });
            var add = new { ItemNumber = item.Item2, Location = name, Quantity = 5, Notes = "n" };
            // Both settings are switched on only around the add, through the disposable that
            // Rows.Settings returns.
            using (Rows.Settings(new { storeinventoryrecords = true, trackinventory = true }))
                Assert.AreEqual(0, (int)Api("POST", "/api/InventoryApi/AddInventory", add)["ErrorCode"]);
            Assert.AreEqual(5, Rows.Scalar("SELECT quantity FROM inventories WHERE itemmasterid = @i", new { i = item.Item1 }));
            // Rows.Eventually is used instead of a single read for the history row of type 34
            // recorded for this item number.
            Assert.IsTrue(Rows.Eventually("SELECT count(*) FROM historylogs WHERE type = 34 AND itemnumber = @n", new { n = item.Item2 }));

            // Three separate read endpoints must all report the same quantity of 5 that was just
            // added.
            var all = Api("GET", "/api/InventoryApi/GetAllInventory")["Inventories"];
            Assert.AreEqual(5, (int)all.Single(i => (string)i["ItemNumber"] == item.Item2)["Quantity"]);
            var qty = Api("POST", "/api/InventoryApi/GetInventoryQuantity", new { ItemNumber = item.Item2, Location = name });
            Assert.AreEqual(5, (int)qty["ResultQuantity"]);
            var report = Api("GET", "/api/InventoryApi/InventoryReport?item=" + item.Item2);
            Assert.AreEqual(5, (int)report[0]["AvailableQuantity"]);

            // The delete runs under the same settings. Removing 2 of the 5 must leave 3, and the
            // message is shown if ErrorCode is not 0.
            using (Rows.Settings(new { storeinventoryrecords = true, trackinventory = true }))
            {
                var del = Api("POST", "/api/InventoryApi/DeleteInventory", new { ItemNumber = item.Item2, Location = name, Quantity = 2, Notes = "n" });
                Assert.AreEqual(0, (int)del["ErrorCode"], (string)del["Message"]);
            }
            Assert.AreEqual(3, Rows.Scalar("SELECT quantity FROM inventories WHERE itemmasterid = @i", new { i = item.Item1 }));
            // A quantity of 0 is refused with ErrorCode 1.
            Assert.AreEqual(1, (int)Api("POST", "/api/InventoryApi/AddInventory", new { ItemNumber = item.Item2, Location = name, Quantity = 0, Notes = "n" })["ErrorCode"]);
        }

        [Test]
        public void LocationsAreAddedUpdatedFlaggedAndDeleted()
        {
            var name = Rows.Unique("APILOC");
            var zone = Rows.Unique("APIZ");
            // Names from Rows.Unique keep repeated runs from colliding. The zone is given by name,
            // and the join below checks that the new location is linked to a zone row of that
            // name.
            var r = Api("POST", "/api/LocationApi/AddLocation", new { Name = name, DisplayName = name + "-D", LocationType = 4, Zone = zone, PickSequence = 7 });
            Assert.AreEqual(0, (int)r["ErrorCode"], (string)r["Message"]);
            Assert.AreEqual(4, Rows.Scalar("SELECT loctype FROM locations WHERE name = @n", new { n = name }));
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM locations l JOIN zones z ON z.id = l.zoneid WHERE l.name = @n AND z.name = @z", new { n = name, z = zone }));
            // Adding the same name again is refused with ErrorCode 2.
            Assert.AreEqual(2, (int)Api("POST", "/api/LocationApi/AddLocation", new { Name = name, DisplayName = name + "-D" })["ErrorCode"]);
            CollectionAssert.Contains(Api("GET", "/api/LocationApi/GetLocationNames").Select(x => (string)x), name);

            // AddOrUpdateLocation on an existing name updates it in place, so the pick sequence
            // goes from 7 to 9.
            Api("POST", "/api/LocationApi/AddOrUpdateLocation", new { Name = name, DisplayName = name + "-E", PickSequence = 9 });
            Assert.AreEqual(9, Rows.Scalar("SELECT picksequence FROM locations WHERE name = @n", new { n = name }));

            // The cycle-count endpoints take a JSON array of names; setting gives status 1 and
            // clearing returns it to 0.
            Api("POST", "/api/LocationApi/SetCycleCountLocations", new[] { name });
            Assert.AreEqual(1, Rows.Scalar("SELECT cyclecountstatus FROM locations WHERE name = @n", new { n = name }));
            Api("POST", "/api/LocationApi/ClearCycleCountLocation", new[] { name });
            Assert.AreEqual(0, Rows.Scalar("SELECT cyclecountstatus FROM locations WHERE name = @n", new { n = name }));

            // DeleteLocation takes the name from the URL path rather than from the body.
            Assert.AreEqual(0, (int)Api("POST", "/api/LocationApi/DeleteLocation/" + name)["ErrorCode"]);
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM locations WHERE name = @n", new { n = name }));
        }

        [Test]
        public void PurchaseOrdersAreAddedCompletedAndDeleted()
        {
            var po = Rows.Unique("PO");
            var item = Rows.Unique("POITEM");
            var vendor = Rows.Unique("VEND");
            var r = Api("POST", "/api/PoApi/AddPo", new { PoNumber = po, VendorName = vendor, PoDetails = new[] { new { LineNumber = 1, ItemNumber = item, ExpectedQuantity = 5 } } });
            Assert.AreEqual(0, (int)r["ErrorCode"], (string)r["Message"]);
            Assert.AreEqual(5, Rows.Scalar("SELECT d.expectedquantity FROM podetails d JOIN poheaders h ON h.id = d.poheaderid JOIN itemmasters i ON i.id = d.itemmasterid WHERE h.ponumber = @p AND i.itemnumber = @i", new { p = po, i = item }));
            // A second AddPo with the same PO number is refused with ErrorCode 2.
            Assert.AreEqual(2, (int)Api("POST", "/api/PoApi/AddPo", new { PoNumber = po, PoDetails = new[] { new { LineNumber = 1, ItemNumber = item } } })["ErrorCode"]);
            CollectionAssert.Contains(Api("GET", "/api/PoApi/GetPoNumbers").Select(x => (string)x), po);

            // The number is sent in lower case, so status 3 afterwards shows the lookup matched
            // the stored upper-case number.
            Api("POST", "/api/PoApi/CompletePo/" + po.ToLower());
            Assert.AreEqual(3, Rows.Scalar("SELECT status FROM poheaders WHERE ponumber = @p", new { p = po }));
            // Deletion by vendor name removes the PO just completed.
            Api("POST", "/api/PoApi/DeleteCompletedVendorPos/" + vendor);
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM poheaders WHERE ponumber = @p", new { p = po }));

            // A second PO without a vendor is removed by number instead.
            var other = Rows.Unique("PO");
            Api("POST", "/api/PoApi/AddPo", new { PoNumber = other, PoDetails = new[] { new { LineNumber = 1, ItemNumber = item, ExpectedQuantity = 1 } } });
            Api("POST", "/api/PoApi/DeletePo/" + other);
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM poheaders WHERE ponumber = @p", new { p = other }));
            // A vendor with no POs gives ErrorCode 1.
            Assert.AreEqual(1, (int)Api("POST", "/api/PoApi/DeleteVendorPos/NOSUCHVENDOR")["ErrorCode"]);

            Api("POST", "/api/PoApi/AddPo", new { PoNumber = Rows.Unique("PO"), PoDetails = new[] { new { LineNumber = 1, ItemNumber = item, ExpectedQuantity = 1 } } });
            // DeleteAllPos empties poheaders for the whole site database, including rows other
            // tests created, as the final count of 0 checks.
            Assert.AreEqual(0, (int)Api("POST", "/api/PoApi/DeleteAllPos")["ErrorCode"]);
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM poheaders"));
        }
    }
}
