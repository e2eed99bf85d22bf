/*
 * Covers work queue entries: creation through the Web API, then assignment, flag clearing and
 * deletion on the queue page, plus the order archive list and its CSV export. API calls carry
 * headers from SiteRows.ApiKey. A queue page action is posted once without a token and is expected
 * to change nothing, then once through Rows.PostForm to take effect, and each step is confirmed by
 * reading the queues table. Name turns fixture ids from BatchTests into the names the API takes.
 */
using System;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    /// <summary>Work queue items (Web API and queue page) and the order archive.</summary>
    [TestFixture]
    public class QueueTests
    {
        static string Name(string table, int id)
        {
            // Reads name for locations and itemnumber for any other table. The table name is
            // placed into the SQL text, while the id is bound as @p0.
            return (string)Rows.Scalar("SELECT " + (table == "locations" ? "name" : "itemnumber") + " FROM " + table + " WHERE id = @p0", new { p0 = id });
        }

        [Test]
        public void QueueItemsAreCreatedActedOnAndCleared()
        {
            var location = BatchTests.Location();
            var device = Rows.Insert("devices", new { name = "DEV-Q" });

            // The location is sent by name, and the cycle count is expected as a queue row with
            // operation 0.
            var added = Web.Send("POST", "/api/WorkQueue/AddCycleCount", "{\"Location\":\"" + Name("locations", location) + "\",\"Priority\":2}", SiteRows.ApiKey("application/json"));

            StringAssert.Contains("Success", added.Body);
            var id = (int)Rows.Scalar("SELECT id FROM queues WHERE locationid = @p0 AND operation = 0", new { p0 = location });
            StringAssert.Contains("\"Id\":" + id + ",", Web.Send("GET", "/Queue/QueueItems?type=0", null, null, true).Body);

            // Posted without an anti-forgery token, so deviceid and status are expected to stay
            // null and 0.
            Web.Send("POST", "/Queue/SaveAction", "queueId=" + id + "&actionMethod=assign&device=" + device, SiteRows.Form, true, Web.Admin);
            Assert.That(SiteRows.Rows("SELECT deviceid, status FROM queues WHERE id = @p0", id)[0], Is.EqualTo(new object[] { null, 0 }));
            // The same assignment through PostForm is expected to set the device and move status
            // to 1.
            Rows.PostForm("/Queue/Index", "/Queue/SaveAction", "queueId=" + id + "&actionMethod=assign&device=" + device);
            Assert.That(SiteRows.Rows("SELECT deviceid, status FROM queues WHERE id = @p0", id)[0], Is.EqualTo(new object[] { device, 1 }));

            // ondevice is set directly so ClearActiveFlag has something to clear.
            Rows.Exec("UPDATE queues SET ondevice = true WHERE id = @p0", new { p0 = id });
            Web.Send("GET", "/Queue/ClearActiveFlag/" + id, null, null, true);
            Assert.That(Rows.Scalar("SELECT ondevice FROM queues WHERE id = @p0", new { p0 = id }), Is.EqualTo(false));

            // A delete with no queueId is expected to still answer 200.
            Assert.AreEqual(200, Rows.PostForm("/Queue/Index", "/Queue/SaveAction", "actionMethod=delete").Status);
            Rows.PostForm("/Queue/Index", "/Queue/SaveAction", "queueId=" + id + "&actionMethod=delete");
            Assert.That(Rows.Scalar("SELECT count(*) FROM queues WHERE id = @p0", new { p0 = id }), Is.EqualTo(0L));
        }

        [Test]
        public void ReplenishmentIsQueuedAndASecondCycleCountIsRefused()
        {
            var location = Name("locations", BatchTests.Location());
            var item = Name("itemmasters", BatchTests.Item());

            // The replenishment is expected as an operation 1 row, with Qty 4 stored in qty.
            StringAssert.Contains("Success", Web.Send("POST", "/api/WorkQueue/AddRepelenishment", "{\"Location\":\"" + location + "\",\"ItemNumber\":\"" + item + "\",\"Qty\":4}", SiteRows.ApiKey("application/json")).Body);
            Web.Send("POST", "/api/WorkQueue/AddCycleCount", "{\"Location\":\"" + location + "\"}", SiteRows.ApiKey("application/json"));
            // A second cycle count for the same location is expected to be refused as a duplicate.
            var again = Web.Send("POST", "/api/WorkQueue/AddCycleCount", "{\"Location\":\"" + location + "\"}", SiteRows.ApiKey("application/json"));

            StringAssert.Contains("Duplicate Record", again.Body);
            Assert.That(Rows.Scalar("SELECT qty FROM queues q JOIN locations l ON l.id = q.locationid WHERE l.name = @p0 AND q.operation = 1", new { p0 = location }), Is.EqualTo(4));
        }

        [Test]
        public void ArchivedOrdersAreListedAndExported()
        {
            // Two archive rows, only one matching the ARCH filter, so the list can also be checked
            // for what it leaves out.
            Rows.Insert("orderarchives", new { ordernumber = "ARCH-1", linenumber = 1, itemnumber = "ARCH-ITEM", quantitypicked = 5, createdatetime = DateTime.Now });
            Rows.Insert("orderarchives", new { ordernumber = "OTHER-1", linenumber = 1, itemnumber = "X", quantitypicked = 1, createdatetime = DateTime.Now });

            var list = Web.Send("GET", "/OrderArchive/ArchiveListByFilter?Order=ARCH", null, null, true).Body;
            var csv = Web.Send("GET", "/OrderArchive/ArchiveListByFilter?Order=ARCH&doExport=true", null, null, true);

            StringAssert.Contains("ARCH-ITEM", list);
            StringAssert.DoesNotContain("OTHER-1", list);
            StringAssert.Contains("text/csv", csv.Header("Content-Type"));
            // The export is expected to quote text fields and write numbers bare, here 1 and 5.
            StringAssert.Contains("\"ARCH-1\",1,\"ARCH-ITEM\",5", csv.Body);
        }
    }
}
