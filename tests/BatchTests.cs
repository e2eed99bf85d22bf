/*
 * Drives the batch pages over HTTP and checks the rows they leave in the database. Each test
 * inserts its own cart type, item, locations and orders through the helpers below. Most tests then
 * build a batch by posting order ids to BatchBuildSelected and read the new batch id back from
 * orderheaders, and the later steps (allocate, reset, hold, release, complete) act on that batch.
 * Allocation runs with trigger 103 and the settings changed only inside using blocks that are
 * disposed right after the request. HostTests reuses CartType, Item and Order to build its
 * batches.
 */
using System;
using System.Linq;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    /// <summary>Batch building, cart types, allocation and batch actions behind the licence gate.</summary>
    [TestFixture]
    public class BatchTests
    {
        /// <summary>
        /// Inserts a cart type with one compartment per count, named A1, A2 and so on, all in row 1
        /// with sequence and column equal to the number; CartType(2) gives A1 at column 1 and A2 at
        /// column 2. Returns the cart type id, which Order takes.
        /// </summary>
        internal static int CartType(int compartments)
        {
            var id = Rows.Insert("carttypes", new { name = Rows.Unique("CT") });
            for (var i = 1; i <= compartments; i++)
                Rows.Insert("cartcompartments", new { carttypeid = id, compartmentname = "A" + i, sequence = i, rowidx = 1, colidx = i });
            return id;
        }

        /// <summary>
        /// Inserts a location whose display name equals its generated name; a null zoneId leaves it
        /// outside any zone.
        /// </summary>
        internal static int Location(int? zoneId = null)
        {
            var name = Rows.Unique("LOC");
            return Rows.Insert("locations", new { name, displayname = name, zoneid = zoneId });
        }

        /// <summary>
        /// Inserts an item with cube 2 and case quantity 1, described as its number plus " desc";
        /// the home location is optional, and the allocation test sets it.
        /// </summary>
        internal static int Item(int? homeLocationId = null)
        {
            var number = Rows.Unique("ITEM");
            return Rows.Insert("itemmasters", new { itemnumber = number, itemdescription = number + " desc", itemcube = 2m, homelocationid = homeLocationId, casequantity = 1 });
        }

        internal static int Order(int? cartTypeId, string customer, params int[] items)
        {
            var id = Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("ORD"), carttypeid = cartTypeId, customername = customer, createdatetime = DateTime.Now });
            for (var i = 0; i < items.Length; i++)
                Rows.Insert("orderdetails", new { orderheaderid = id, itemmasterid = items[i], quantity = 3, qtyordered = 3, linenumber = i + 1 });
            return id;
        }

        [Test]
        public void BatchBuildSelectedPutsTheOrdersInOneBatchWithCompartments()
        {
            var type = CartType(2);
            var item = Item();
            var a = Order(type, "C1", item);
            var b = Order(type, "C1", item);

            // Repeating orderHeaderIds sends both ids as one list.
            var r = Web.Send("POST", "/Batch/BatchBuildSelected", "orderHeaderIds=" + a + "&orderHeaderIds=" + b, SiteRows.Form, true);

            StringAssert.Contains("1 Batches created", r.Body);
            var rows = SiteRows.Rows("SELECT batchid, cartcompartmentid FROM orderheaders WHERE id IN (@p0, @p1)", a, b);
            // Both orders must share one non-null batch, and their two distinct compartments show
            // that each got its own of the two the cart type has.
            Assert.That(rows.Select(x => x[0]).Distinct().Single(), Is.Not.Null);
            Assert.That(rows.Select(x => x[1]).Where(c => c != null).Distinct().Count(), Is.EqualTo(2));
        }

        [Test]
        public void BatchBuildFilteredBatchesOnlyTheOrdersMatchingTheFilter()
        {
            var type = CartType(4);
            var item = Item();
            var match = Order(type, "FILTERED", item);
            var other = Order(type, "OTHER", item);

            // The filter travels in the query string with an empty body, and only the FILTERED
            // order may receive a batch.
            var r = Web.Send("POST", "/Batch/BatchBuildFiltered?cartType=" + type + "&customer=FILTERED", "", SiteRows.Form, true);

            StringAssert.Contains("1 Batches created", r.Body);
            Assert.That(Rows.Scalar("SELECT batchid FROM orderheaders WHERE id = @p0", new { p0 = match }), Is.Not.Null);
            Assert.That(Rows.Scalar("SELECT batchid FROM orderheaders WHERE id = @p0", new { p0 = other }), Is.Null);
        }

        [Test]
        public void CartTypesAreAssignedToSelectedAndToFilteredOrders()
        {
            var type = CartType(1);
            var item = Item();
            // Both orders start without a cart type; the filtered one's customer is read back from
            // its row so the filter uses the stored value.
            var selected = Order(null, "SEL", item);
            var filtered = Order(null, Rows.Unique("FILT"), item);
            var customer = (string)Rows.Scalar("SELECT customername FROM orderheaders WHERE id = @p0", new { p0 = filtered });

            // The selectable list shows the order id as a form value.
            var list = Web.Send("GET", "/Batch/CartTypeAssignListByFilter?customer=SEL", null, null, true);
            StringAssert.Contains("value=\"" + selected + "\"", list.Body);

            Web.Send("POST", "/Batch/AssignCartTypeSelected", "orderHeaderIds=" + selected + "&cartTypeId=" + type, SiteRows.Form, true);
            var r = Web.Send("POST", "/Batch/AssignCartTypeFiltered", "cartTypeId=" + type + "&customer=" + customer, SiteRows.Form, true);

            // The filtered assignment answers with a redirect.
            Assert.That(r.Status, Is.EqualTo(302));
            Assert.That(Rows.Scalar("SELECT carttypeid FROM orderheaders WHERE id = @p0", new { p0 = selected }), Is.EqualTo(type));
            Assert.That(Rows.Scalar("SELECT carttypeid FROM orderheaders WHERE id = @p0", new { p0 = filtered }), Is.EqualTo(type));
        }

        [Test]
        public void BatchListsRenderTheirRows()
        {
            var type = CartType(2);
            var order = Order(type, "LISTED", Item());
            var number = (string)Rows.Scalar("SELECT ordernumber FROM orderheaders WHERE id = @p0", new { p0 = order });

            // The same order is found by cart type id in one list and by cart type name in the
            // cart content.
            StringAssert.Contains(number, Web.Send("GET", "/Batch/BatchBuildListByFilter?cartType=" + type, null, null, true).Body);
            var cart = (string)Rows.Scalar("SELECT name FROM carttypes WHERE id = @p0", new { p0 = type });
            StringAssert.Contains(number, Web.Send("GET", "/Batch/CartTypeContent?cart=" + cart, null, null, true).Body);

            Web.Send("POST", "/Batch/BatchBuildSelected", "orderHeaderIds=" + order, SiteRows.Form, true);
            var batch = (string)Rows.Scalar("SELECT b.name FROM batches b JOIN orderheaders o ON o.batchid = b.id WHERE o.id = @p0", new { p0 = order });
            // After the build the batch name must show in the batch list sorted by id descending
            // and among open batches.
            StringAssert.Contains(batch, Web.Send("GET", "/Batch/BatchListByFilter?sidx=Id&sord=DESC", null, null, true).Body);
            StringAssert.Contains(batch, Web.Send("GET", "/Batch/GetBatches?status=Open", null, null, true).Body);
        }

        [TestCase(1, false)] // HomeLocation
        [TestCase(2, false)] // Inventory
        [TestCase(3, false)] // MinimumGrabs
        [TestCase(4, false)] // Area
        [TestCase(5, true)] // Inventory_Cases: allocates only with multiple units of measure on
        [TestCase(6, true)] // Area_Cases: likewise
        [TestCase(8, false)] // InventoryPickSequence
        [TestCase(9, false)] // AreaPickSequence
        [TestCase(10, true)] // AreaFullPalletHomeLocation: likewise
        public void AllocateBatchAssignsPickLocationsByTheSettingsMethod(int method, bool multipleUom)
        {
            // One location in a zone and an area is both the item's home and its only stock, 100
            // units against 3 ordered, and the order sits in the same area, so every method in the
            // cases can only pick from it.
            var zone = Rows.Insert("zones", new { name = Rows.Unique("Z"), type = 0 });
            var area = Rows.Insert("areas", new { name = Rows.Unique("AREA") });
            var location = Location(zone);
            var item = Item(location);
            Rows.Exec("UPDATE locations SET areaid = @p0 WHERE id = @p1", new { p0 = area, p1 = location });
            Rows.Insert("inventories", new { itemmasterid = item, locationid = location, quantity = 100, createdatetime = DateTime.Now });
            var order = Order(CartType(1), "ALLOC", item);
            Rows.Exec("UPDATE orderheaders SET areaid = @p0 WHERE id = @p1", new { p0 = area, p1 = order });
            Web.Send("POST", "/Batch/BatchBuildSelected", "orderHeaderIds=" + order, SiteRows.Form, true);
            var batch = (int)Rows.Scalar("SELECT batchid FROM orderheaders WHERE id = @p0", new { p0 = order });
            WebResponse r;
            // Trigger 103 goes to the queue (status 2), so allocation's message lands in
            // hostmessages, where the last assertion finds its Allocated status.
            using (HostTests.Trigger(103, 2, ""))
            using (Rows.Settings(new { allocationmethod = method, multipleuom = multipleUom, ecommerce = true }))
                r = Web.Send("GET", "/Batch/AllocateBatch/" + batch, null, null, true);

            // Success is a redirect to the batch's edit page with no errorMessage in it.
            Assert.That(r.Header("Location"), Does.Contain("/Batch/Edit/" + batch).And.Not.Contain("errorMessage"));
            Assert.That(Rows.Scalar("SELECT picklocationid FROM orderdetails WHERE orderheaderid = @p0", new { p0 = order }), Is.EqualTo(location));
            Assert.That(Rows.Scalar("SELECT m.message FROM hostmessages m JOIN orderheaders h ON h.ordernumber = m.ordernumber WHERE m.messagetype = 103 AND h.id = @p0", new { p0 = order }), Does.Contain("\"Status\":\"Allocated\""));
        }

        [Test]
        public void ResetPicksPutsTheBatchBackToAvailable()
        {
            var order = Order(CartType(1), "RESET", Item());
            Web.Send("POST", "/Batch/BatchBuildSelected", "orderHeaderIds=" + order, SiteRows.Form, true);
            var batch = (int)Rows.Scalar("SELECT batchid FROM orderheaders WHERE id = @p0", new { p0 = order });
            var detail = (int)Rows.Scalar("SELECT id FROM orderdetails WHERE orderheaderid = @p0", new { p0 = order });
            // Gives the order, its line and the batch non-zero statuses and adds a pick of 3, so
            // the reset has state to undo; afterwards all three must be 0 and the pick gone.
            Rows.Exec("UPDATE orderheaders SET orderstatus = 1 WHERE id = @p0", new { p0 = order });
            Rows.Exec("UPDATE orderdetails SET status = 2 WHERE id = @p0", new { p0 = detail });
            Rows.Exec("UPDATE batches SET status = 1 WHERE id = @p0", new { p0 = batch });
            Rows.Insert("orderdetailpicks", new { orderdetailid = detail, quantity = 3 });

            var r = Web.Send("GET", "/Batch/ResetPicks/" + batch, null, null, true);

            Assert.That(r.Header("Location"), Does.Not.Contain("errorMessage"));
            Assert.That(Rows.Scalar("SELECT status FROM batches WHERE id = @p0", new { p0 = batch }), Is.EqualTo(0));
            Assert.That(Rows.Scalar("SELECT orderstatus FROM orderheaders WHERE id = @p0", new { p0 = order }), Is.EqualTo(0));
            Assert.That(Rows.Scalar("SELECT status FROM orderdetails WHERE id = @p0", new { p0 = detail }), Is.EqualTo(0));
            // count(*) comes back as a long, hence 0L.
            Assert.That(Rows.Scalar("SELECT count(*) FROM orderdetailpicks WHERE orderdetailid = @p0", new { p0 = detail }), Is.EqualTo(0L));
        }

        [Test]
        public void BatchManagerActionsHoldReleaseAndSequenceTheSelectedBatches()
        {
            var order = Order(CartType(1), "MANAGE", Item());
            Web.Send("POST", "/Batch/BatchBuildSelected", "orderHeaderIds=" + order, SiteRows.Form, true);
            var batch = (int)Rows.Scalar("SELECT batchid FROM orderheaders WHERE id = @p0", new { p0 = order });

            // Hold sets status 3 on both the batch and its order.
            Web.Send("POST", "/Batch/SaveSelected", "batchId=" + batch + "&actionMethod=hold", SiteRows.Form, true);
            Assert.That(Rows.Scalar("SELECT status FROM batches WHERE id = @p0", new { p0 = batch }), Is.EqualTo(3));
            Assert.That(Rows.Scalar("SELECT orderstatus FROM orderheaders WHERE id = @p0", new { p0 = order }), Is.EqualTo(3));

            // Release and a sequence change follow; the batch must end at status 0 with sequence
            // 7, and the last reply must redirect to BatchManager.
            Web.Send("POST", "/Batch/SaveSelected", "batchId=" + batch + "&actionMethod=release", SiteRows.Form, true);
            var r = Web.Send("POST", "/Batch/SaveSelected", "batchId=" + batch + "&actionMethod=changesequence&sequence=7", SiteRows.Form, true);

            Assert.That(r.Header("Location"), Does.EndWith("/Batch/BatchManager"));
            Assert.That(Rows.Scalar("SELECT status FROM batches WHERE id = @p0", new { p0 = batch }), Is.EqualTo(0));
            Assert.That(Rows.Scalar("SELECT sequence FROM batches WHERE id = @p0", new { p0 = batch }), Is.EqualTo(7));
        }

        [Test]
        public void SaveSelectedWithoutBatchesAnswersAnError()
        {
            // No batchId field is posted, so there is no batch to act on.
            var r = Web.Send("POST", "/Batch/SaveSelected", "actionMethod=hold", SiteRows.Form, true);

            StringAssert.Contains("No batches selected", r.Body);
        }
    }
}
