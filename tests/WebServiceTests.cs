/*
 * Drives the handheld web service end to end, one workflow per test. Each test seeds its own rows,
 * calls the service as device D1 through Get or Post, and checks the JSON reply and the resulting
 * database rows. Calls out to the host go to a HostListener, which is registered for each message
 * type with HostTests.Trigger. The test then reads the listener's requests in the order they were
 * sent. History rows are written off the request thread, so History polls for them. Shared state
 * is limited to the rows seeded once in Seed and the settings handle that Restore disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    /// <summary>The handheld device API (WebServiceController): each job through the calls a device makes.</summary>
    [TestFixture]
    public class WebServiceTests
    {
        /// <summary>
        /// Ids seeded once and shared by every test and helper; Loc puts each new location in this
        /// zone.
        /// </summary>
        static int zone, user, ship;
        /// <summary>
        /// The handle from Rows.Settings; disposing it in Restore undoes the settings applied in
        /// Seed.
        /// </summary>
        static IDisposable settings;

        [OneTimeSetUp]
        public void Seed()
        {
            Web.Send("GET", "/WebService/IsValidLocation?scan=-"); // the start creates the databases
            // Turns on inventory tracking and inventory records for all tests, so picks, pulls and
            // counts change inventories rows.
            settings = Rows.Settings(new { timezone = "UTC", trackinventory = true, storeinventoryrecords = true, allocationmethod = 2 });
            zone = Ins("zones", new { Name = "Z1" });
            // Passkey 1234 is what the Login tests send; the group is inserted inline only to
            // satisfy the user's GroupId.
            user = Ins("users", new { UserName = "U1", Passkey = "1234", GroupId = Ins("groups", new { Name = "G1" }) });
            Ins("userzones", new { UserId = user, ZoneId = zone });
            ship = Ins("locations", new { Name = "SHIP1", DisplayName = "SHIP1", LocType = 2 });
            // D1 with MAC M1 is the identity Get and Post send by default; version 3.3 lets the
            // login test see the minor version change.
            Ins("devices", new { Name = "D1", DeviceKey = "D1", MacAddress = "M1", AppVersionMajor = 3, AppVersionMinor = 3, LocationId = ship });
        }

        [OneTimeTearDown]
        public void Restore()
        {
            settings.Dispose();
        }

        [Test]
        public void LoginWithPasskeyAndDeviceKey()
        {
            // Version 3.4.1 must update the stored minor version from 3 to 4; the build number
            // does not appear in the asserts.
            var u = Get("Login", "passkey=1234&version=3.4.1&build=7");
            Assert.AreEqual("U1", (string)u["UserName"]);
            Assert.AreEqual(4, Int("SELECT appversionminor FROM devices WHERE devicekey = 'D1'"));
            Assert.AreEqual("U1", Sql("SELECT lastusername FROM devices WHERE devicekey = 'D1'"));
        }

        [Test]
        public void UnknownPasskeyPullsTheUserFromTheHost()
        {
            // The listener answers every request with this user JSON; the trigger routes the
            // lookup to it.
            using (var host = new HostTests.HostListener("{\"UserName\":\"HU1\",\"Passkey\":\"9876\"}"))
            using (HostTests.Trigger(100, 1, host.Url))
            {
                Assert.AreEqual("HU1", (string)Get("Login", "passkey=9876&version=3.4")["UserName"]);
                // The unknown passkey is forwarded to the host as the userId query value.
                StringAssert.Contains("?userId=9876", host.Next());
            }
            // Checked after the listener is disposed, so the host user must have been stored
            // locally, not just returned.
            Assert.AreEqual("9876", Sql("SELECT passkey FROM users WHERE username = 'HU1'"));
        }

        [Test]
        public void UnknownOrderScannedForABatchIsPulledFromTheHost()
        {
            // The item has to exist locally, because the host's order line names it only by item
            // number.
            Item("DLITEM");
            using (var host = new HostTests.HostListener("{\"OrderNumber\":\"DLO1\",\"OrderDetails\":[{\"LineNumber\":1,\"ItemNumber\":\"DLITEM\",\"Quantity\":4}]}"))
            using (HostTests.Trigger(102, 1, host.Url))
            {
                Assert.AreEqual(true, (bool)Get("ValidateBatchOrder", "orderNumber=DLO1")["IsValid"]);
                StringAssert.Contains("?orderNumber=DLO1", host.Next());
            }
            // The line quantity 4 comes from the host JSON, so this proves the pulled order was
            // saved with its details.
            Assert.AreEqual(4, Int("SELECT d.quantity FROM orderdetails d JOIN orderheaders h ON h.id = d.orderheaderid JOIN itemmasters i ON i.id = d.itemmasterid WHERE h.ordernumber = 'DLO1' AND i.itemnumber = 'DLITEM'"));
        }

        [Test]
        public void RefusesUnknownDeviceAndDeviceKeyOfAnotherDevice()
        {
            // An unknown key and MAC pair is refused with "Max devices", and D1 with a MAC other
            // than M1 is refused as a mismatch.
            StringAssert.Contains("Max devices", (string)Get("Login", "passkey=1234&version=3.3", "NEWKEY", "NEWMAC")["Message"]);
            StringAssert.Contains("doesn't match", (string)Get("Login", "passkey=1234&version=3.3", "D1", "OTHERMAC")["Message"]);
            // Neither refused login may leave a device row behind.
            Assert.AreEqual(0, Int("SELECT count(*) FROM devices WHERE devicekey = 'NEWKEY' OR macaddress = 'OTHERMAC'"));
        }

        [Test]
        public void RefusesBadApiKeyOnAHostedSite()
        {
            // Get sends no ApiKey header, so on a hosted site with key K the first call must be
            // refused and the hand-built call with K accepted.
            using (SiteRows.HostedSite("K"))
            {
                StringAssert.Contains("ApiKey was not given", (string)Get("IsValidLocation", "scan=SHIP1")["Message"]);
                var r = Web.Send("GET", "/WebService/IsValidLocation?deviceKey=D1&macAddr=M1&scan=SHIP1", null, new Dictionary<string, string> { { "ApiKey", "K" } }, true);
                Assert.AreEqual("Valid Location", (string)JToken.Parse(r.Body)["Message"]);
            }
        }

        [Test]
        public void SlotsForAScanThenPull()
        {
            int loc = Loc("SL1"), item = Item("SLITEM");
            Inv(loc, item, 50);
            // The same stock is found by scanning the location and by scanning the item.
            Assert.AreEqual(50, (int)Get("GetSlots", "scan=SL1&userId=" + user)["Slots"][0]["Quantity"]);
            Assert.AreEqual("SL1", (string)Get("GetSlots", "scan=SLITEM&userId=" + user)["Slots"][0]["Location"]);
            Assert.AreEqual("Valid Item", (string)Get("IsValidItem", "scan=SLITEM")["Message"]);
            Assert.AreEqual("Not a valid item", (string)Get("IsValidItem", "scan=ZZZ")["Message"]);
            using (var host = new HostTests.HostListener())
            using (HostTests.Trigger(4, 1, host.Url + "pull"))
            {
                // Pulls 20 of the 50 seeded, which leaves 30, and sends one message to the
                // /host/pull path of the listener.
                var r = Post("SlotPull", new { op = new { UserId = user, Item = "SLITEM", Location = "SL1", Quantity = 20 } });
                Assert.AreEqual(0, (int)r["ErrorCode"], r.ToString());
                StringAssert.IsMatch("^POST /host/pull .*\"ItemNumber\":\"SLITEM\".*\"Quantity\":20", host.Next());
            }
            Assert.AreEqual(30, Int("SELECT quantity FROM inventories WHERE locationid = @p0", loc));
            // Pulls write history on another thread, hence the polling helper.
            History(2, "SLITEM");

            // Same device key with MAC M2 instead of M1; the pull must fail with ErrorCode 1 and
            // leave the stock at 30.
            var other = JObject.FromObject(new { deviceKey = "D1", macAddr = "M2", op = new { UserId = user, Item = "SLITEM", Location = "SL1", Quantity = 20 } });
            var refused = Web.Send("POST", "/WebService/SlotPull", other.ToString(), new Dictionary<string, string> { { "Content-Type", "application/json" } }, true);
            Assert.AreEqual(1, (int)JToken.Parse(refused.Body)["ErrorCode"], refused.Body);
            Assert.AreEqual(30, Int("SELECT quantity FROM inventories WHERE locationid = @p0", loc));
        }

        [Test]
        public void RestockQueueItemsAndEmptyLocations()
        {
            int loc = Loc("RS1"), item = Item("RSITEM");
            var q = Ins("queues", new { Operation = 1, LocationId = loc, ItemMasterId = item, Qty = 10 });
            // The reply's d list can hold queue rows from other tests, so Single picks this test's
            // row by RecordId and fails if it is absent or duplicated.
            var d = Get("GetRestockItems", "")["d"].Single(x => (int)x["RecordId"] == q);
            Assert.AreEqual(10, (int)d["Quantity"]);
            // Fetching for restock flags the queue row as on the device.
            Assert.AreEqual(true, Sql("SELECT ondevice FROM queues WHERE id = @p0", q));
            Get("MarkQueueItemComplete", "id=" + q);
            Assert.AreEqual(0, Int("SELECT count(*) FROM queues WHERE id = @p0", q));
            // RS1 never gets inventory, so it must be listed among Z1's empty locations.
            Assert.IsTrue(Get("GetEmptyLocations", "zone=Z1")["Slots"].Any(s => (string)s["Location"] == "RS1"));
        }

        [Test]
        public void CycleCountMarkedCountedAndApplied()
        {
            int loc = Loc("CC1"), item = Item("CCITEM");
            Inv(loc, item, 5);
            Assert.AreEqual(0, (int)Post("SetCountForLocation", new { locationName = "CC1" })["ErrorCode"]);
            var c = Get("GetCycleCountLocations", "userId=" + user).Single(l => (string)l["LocationName"] == "CC1");
            Assert.AreEqual(5, (int)c["TotalQuantity"]);
            JToken r;
            // An empty URL means no listener; the message is later found in the hostmessages table
            // instead.
            using (HostTests.Trigger(8, 2, ""))
            using (Rows.Settings(new { autoapplycyclecounts = true }))
                r = Post("CompleteCount", new { complete = new { UserId = user, LocationId = loc, ByItem = true, Items = new[] { new { ItemMasterId = item, Quantity = 7, UOM = 0 } } } });
            Assert.AreEqual(0, (int)r["ErrorCode"], r.ToString());
            Assert.AreEqual(7, Int("SELECT quantity FROM inventories WHERE locationid = @p0", loc));
            StringAssert.Contains("\"NewQuantity\":7", (string)Sql("SELECT message FROM hostmessages WHERE messagetype = 8 AND ordernumber = 'CCITEM'"));

            // A full count of the location keeps the counted item's quantity and empties the item not counted.
            var other = Item("CCITEM2");
            Inv(loc, other, 3);
            using (HostTests.Trigger(8, 2, ""))
            using (Rows.Settings(new { autoapplycyclecounts = true }))
                r = Post("CompleteCount", new { complete = new { UserId = user, LocationId = loc, ByItem = false, Items = new[] { new { ItemMasterId = item, Quantity = 9, UOM = 0 } } } });
            Assert.AreEqual(0, (int)r["ErrorCode"], r.ToString());
            // Summing with coalesce gives 0 whether the uncounted item's row was zeroed or
            // deleted.
            Assert.AreEqual(9, Int("SELECT coalesce(sum(quantity), 0) FROM inventories WHERE locationid = @p0 AND itemmasterid = @p1", loc, item));
            Assert.AreEqual(0, Int("SELECT coalesce(sum(quantity), 0) FROM inventories WHERE locationid = @p0 AND itemmasterid = @p1", loc, other));
        }

        [Test]
        public void BatchBuiltPickedByCartAndCompleted()
        {
            // One cart type with a single compartment, A1; the cart is tied to it through a join
            // table that has no id, so raw SQL is used.
            int loc = Loc("BL1"), item = Item("BITEM"), type = Ins("carttypes", new { Name = "CT1", Description = "CT1" });
            Inv(loc, item, 10);
            var comp = Ins("cartcompartments", new { CartTypeId = type, CompartmentName = "A1", RowIdx = 1, ColIdx = 1 });
            Sql("INSERT INTO carttypecarts (carttype_id, cart_id) VALUES (@p0, @p1)", type, Ins("carts", new { Label = "CART1" }));
            // Order status 0 and a line of 3 with no cart, so the line has no pick row and no pick
            // location until the batch is picked.
            int order = Order("BO1", 0), line = Line(order, item, 3, null);

            Assert.AreEqual("A1", (string)Get("GetCartCompartments", "cartTypeName=CT1")["Compartments"][0]["CompartmentName"]);
            Assert.AreEqual(true, (bool)Get("ValidateBatchOrder", "orderNumber=BO1")["IsValid"]);
            // BuildBatch returns the new batch id as a string in Data.
            var batch = int.Parse((string)Post("BuildBatch", new { assignments = new[] { new { OrderHeaderId = order, CompartmentId = comp } } })["Data"]);
            var b = Get("NextBatch", "cart=CART1&userId=" + user);
            Assert.AreEqual(batch, (int)b["BatchId"], b.ToString());
            Assert.AreEqual("BL1", (string)b["BatchLines"][0]["Location"]);

            using (var host = new HostTests.HostListener())
            using (HostTests.Trigger(1, 1, host.Url))
            using (HostTests.Trigger(0, 1, host.Url + "order"))
            {
                var pick = new { pickHeader = new { Picks = new[] { new { OrderDetailId = line, UserId = user, Quantity = 3, CartLabel = "CART1" } } } };
                Assert.AreEqual(0, (int)Post("CompletePick", pick)["ErrorCode"]);
                StringAssert.Contains("BO1", host.Next());
                StringAssert.IsMatch("^POST /host/order .*\"OrderNumber\":\"BO1\"", host.Next());
                // Sending the same pick again is refused, so the pick row stays at 3 and stock
                // drops only once, from 10 to 7.
                StringAssert.Contains("already been picked", (string)Post("CompletePick", pick)["Message"]);
            }
            Assert.AreEqual(3, Int("SELECT quantity FROM orderdetailpicks WHERE orderdetailid = @p0", line));
            Assert.AreEqual(7, Int("SELECT quantity FROM inventories WHERE locationid = @p0", loc));
            Assert.AreEqual(2, Int("SELECT orderstatus FROM orderheaders WHERE id = @p0", order));
            Assert.AreEqual(2, Int("SELECT status FROM batches WHERE id = @p0", batch));
            History(1, "BITEM");
        }

        [Test]
        public void VerifyOrderOnCart()
        {
            // A line with a cart already has a pick row for its full quantity of 2, which is what
            // verification reads.
            int order = Order("VO1", 2), line = Line(order, Item("VITEM"), 2, Ins("carts", new { Label = "VCART" }));
            var o = Get("GetVerifyOrders", "scan=VCART")[0];
            Assert.AreEqual("VO1", (string)o["OrderNumber"]);
            Assert.AreEqual(2, (int)Get("GetVerifyLines", "orderHeaderId=" + order)[0]["PickQuantity"]);
            using (var host = new HostTests.HostListener())
            using (HostTests.Trigger(2, 1, host.Url + "verify"))
            {
                // Verifying the order's only line with status 2 completes the whole order.
                var r = Post("CompleteVerify", new { verifyCompleteList = new[] { new { OrderDetailId = line, UserId = user, Status = 2 } } });
                Assert.AreEqual("ORDER_COMPLETE", (string)r["Message"], r.ToString());
                StringAssert.IsMatch("^POST /host/verify .*\"OrderNumber\":\"VO1\"", host.Next());
            }
            Assert.AreEqual(2, Int("SELECT verifystatus FROM orderdetails WHERE id = @p0", line));
            Assert.AreEqual(true, Sql("SELECT isverified FROM orderheaders WHERE id = @p0", order));
            History(9, "VO1", "ordernumber");
        }

        [Test]
        public void PackOrderIntoABoxAndClose()
        {
            int order = Order("PKO1", 2), line = Line(order, Item("PKITEM"), 2, Ins("carts", new { Label = "PCART" }));
            // The order number is sent as cartScan and must resolve to the cart holding its line.
            Assert.AreEqual("PCART", (string)Get("GetPackOrders", "cartScan=PKO1")[0]["CartLabel"]);
            using (var host = new HostTests.HostListener())
            using (HostTests.Trigger(10, 1, host.Url + "added"))
            using (HostTests.Trigger(11, 1, host.Url + "box"))
            using (HostTests.Trigger(9, 1, host.Url + "packed"))
            {
                // Adding the box sends the /host/added message, which carries the box label.
                Assert.AreEqual(0, (int)Post("AddShippingBox", new { orderHeaderId = order, lpnString = "PKO1-BOX" })["ErrorCode"]);
                StringAssert.IsMatch("^POST /host/added .*PKO1-BOX", host.Next());
                var box = Get("GetShippingBoxes", "orderHeaderId=" + order)[0];
                Assert.AreEqual("PKO1-BOX", (string)box["Label"]);
                // Only 2 were picked, so packing 3 is refused; the next call packs the 2 that are
                // available.
                StringAssert.Contains("not available", (string)Post("PackOrderLine", new { orderDetailId = line, quantity = 3 })["Message"]);
                Post("PackOrderLine", new { orderDetailId = line, quantity = 2 });
                Assert.AreEqual(2, Int("SELECT quantity FROM shippingboxitems WHERE orderdetailid = @p0", line));
                // Closing the box sends two messages, box contents then order packed, in that
                // order.
                Assert.AreEqual(0, (int)Post("CloseShippingBox", new { shippingBoxId = (int)box["ShippingBoxId"] })["ErrorCode"]);
                StringAssert.IsMatch("^POST /host/box .*\"Quantity\":2", host.Next());
                StringAssert.IsMatch("^POST /host/packed .*\"OrderNumber\":\"PKO1\"", host.Next());
            }
            Assert.AreEqual(2, Int("SELECT status FROM shippingboxes WHERE orderheaderid = @p0", order));
            Assert.AreEqual(true, Sql("SELECT ispacked FROM orderheaders WHERE id = @p0", order));
        }

        [Test]
        public void PackOneOrderFromACart()
        {
            // Order status 2 in a batch with status 2; chaosverify is set by SQL because the Order
            // helper has no parameter for it.
            var order = Order("P1O", 2, Ins("batches", new { Name = "P1B", Status = 2 }));
            Sql("UPDATE orderheaders SET chaosverify = true WHERE id = @p0", order);
            Line(order, Item("P1ITEM"), 1, Ins("carts", new { Label = "P1CART" }));
            var c = Get("GetChaosOrdersByCart", "scan=P1CART")["Orders"][0];
            Assert.AreEqual("P1O", (string)c["OrderNumber"]);
            using (var host = new HostTests.HostListener())
            using (HostTests.Trigger(110, 1, host.Url))
            {
                // This call replies with ErrorCode 2, and the host message names the order.
                Assert.AreEqual(2, (int)Get("VerifyPackOneOrderComplete", "orderId=" + order + "&userId=" + user)["ErrorCode"]);
                StringAssert.Contains("\"OrderNumber\":\"P1O\"", host.Next());
            }
            Assert.AreEqual(true, Sql("SELECT isverified FROM orderheaders WHERE id = @p0", order));
            History(36, "P1O", "ordernumber");
        }

        [Test]
        public void CartDroppedAtAStagingLocation()
        {
            var order = Order("STO1", 2, Ins("batches", new { Name = "STB1", Status = 2 }));
            var cart = Ins("carts", new { Label = "STCART" });
            Line(order, Item("STITEM"), 1, cart);
            // Logging in records U1 as D1's last user, which the staged message must carry; tests
            // run in no fixed order, so this test does not rely on the login test.
            Get("Login", "passkey=1234&version=3.4");
            using (var host = new HostTests.HostListener())
            using (HostTests.Trigger(104, 1, host.Url + "staged"))
            {
                Assert.AreEqual(0, (int)Get("DropCart", "stageItemScan=STCART&scan=STAGE1")["ErrorCode"]);
                // The regex expects device, user, scan and cart in this order, and an OrderNumbers
                // array holding only STO1.
                StringAssert.IsMatch("^POST /host/staged .*\"Device\":\"D1\",\"User\":\"U1\",\"LocationScan\":\"STAGE1\",\"CartLabel\":\"STCART\",.*\"OrderNumbers\":\\[\"STO1\"\\]", host.Next());
            }
            // STAGE1 is only a scanned value and is never seeded as a location; it is stored on
            // the cart as given.
            Assert.AreEqual("STAGE1", Sql("SELECT staginglocation FROM carts WHERE id = @p0", cart));
            History(15, "STO1", "ordernumber");
        }

        [Test]
        public void OrderWeightOnACartSentToTheHost()
        {
            // 12 per case at weight 1.5 each, so the pick of 2 with UOM 1 weighs 2 × 12 × 1.5 =
            // 36.
            var item = Ins("itemmasters", new { ItemNumber = "WITEM", ItemDescription = "WITEM", CaseQuantity = 12, ItemWeight = 1.5m });
            var line = Line(Order("WO1", 1), item, 24, null);
            Ins("orderdetailpicks", new { OrderDetailId = line, Quantity = 2, UOM = 1, UserId = user, CartLabel = "WCART" });
            var w = Get("GetOrderWeight", "cart=WCART");
            Assert.AreEqual(36m, (decimal)w["Weight"], w.ToString());
            using (var host = new HostTests.HostListener())
            using (HostTests.Trigger(107, 1, host.Url + "weight"))
            {
                // The mismatched MAC is refused and sends nothing, so the first request the
                // listener returns is the valid one.
                StringAssert.Contains("doesn't match", (string)Post("SendOrderWeightTrigger", new { weight = w }, "OTHERMAC")["Message"]);
                Assert.AreEqual(0, (int)Post("SendOrderWeightTrigger", new { weight = w })["ErrorCode"]);
                // The weight may be serialised as 36 or 36.0.
                StringAssert.IsMatch("^POST /host/weight .*\"OrderNumber\":\"WO1\",\"Cart\":\"WCART\",\"Weight\":36(\\.0)?,.*\"Device\":\"D1\"", host.Next());
            }
            History(28, "WO1", "ordernumber");
        }

        [Test]
        public void CaseLineConvertedToEaches()
        {
            // Built by hand rather than with Line because the line needs UnitOfMeasure 1 and a
            // pick location without a cart.
            var line = Ins("orderdetails", new { OrderHeaderId = Order("CEO1", 0), ItemMasterId = Item("CEITEM"), Quantity = 2, LineNumber = 1, UnitOfMeasure = 1, PickLocationId = Loc("CEL1") });
            var picks = new { pickHeader = new { Picks = new[] { new { OrderDetailId = line } } } };
            // The refused call must leave the unit of measure unchanged.
            StringAssert.Contains("doesn't match", (string)Post("ConvertLineToEaches", picks, "OTHERMAC")["Message"]);
            Assert.AreEqual(1, Int("SELECT unitofmeasure FROM orderdetails WHERE id = @p0", line));
            // 2 cases of 12 become 24 eaches, and the unit of measure drops to 0.
            Assert.AreEqual(24, (int)Post("ConvertLineToEaches", picks)["data"][0]["RequestedQuantity"]);
            Assert.AreEqual(0, Int("SELECT unitofmeasure FROM orderdetails WHERE id = @p0 AND quantity = 24", line));
        }

        [Test]
        public void PurchaseOrderReceiptPutAway()
        {
            // The receiving location has its own LocType; PUT1 is made the item's home location on
            // the next line, so it is flagged as home.
            int recv = Ins("locations", new { Name = "RECV1", DisplayName = "RECV1", LocType = 3 }), put = Loc("PUT1"), item = Item("PWITEM");
            Sql("UPDATE itemmasters SET homelocationid = @p0 WHERE id = @p1", put, item);
            var po = Ins("poheaders", new { PoNumber = "PO1" });
            var detail = Ins("podetails", new { PoHeaderId = po, ItemMasterId = item, LineNumber = 1, ExpectedQuantity = 10 });
            // A receipt of 10 with status 1 at RECV1 is what GetPutaways lists; putting it away
            // moves it to status 2.
            var receipt = Ins("podetailreceipts", new { PoDetailId = detail, ReceivedQuantity = 10, Status = 1, ReceivedLocationId = recv });

            var h = Get("GetPoHeaders", "scan=PO1&userId=" + user)[0];
            Assert.AreEqual(10, (int)h["TotalExpectedQuantity"]);
            Assert.AreEqual(10, (int)h["TotalReceivedQuantity"]);
            Assert.AreEqual(receipt, (int)Get("GetPutaways", "fromLocationOrCart=RECV1&userId=" + user)[0]["PoDetailReceiptId"]);
            Assert.AreEqual(true, (bool)Get("GetPutawayLocations", "itemNumber=PWITEM&uom=EA")[0]["IsHomeLocation"]);
            JToken r;
            // With no URL, the putaway message is stored under the PO number in hostmessages.
            using (HostTests.Trigger(7, 2, ""))
                r = Post("CompletePutaway", new { putComplete = new { PoDetailReceiptId = receipt, UserId = user, ToLocationName = "PUT1", Quantity = 10 } });
            Assert.AreEqual(0, (int)r["ErrorCode"], r.ToString());
            Assert.AreEqual(10, Int("SELECT quantity FROM inventories WHERE locationid = @p0", put));
            Assert.AreEqual(2, Int("SELECT status FROM podetailreceipts WHERE id = @p0", receipt));
            History(12, "PWITEM");
            StringAssert.Contains("\"ItemNumber\":\"PWITEM\"", (string)Sql("SELECT message FROM hostmessages WHERE messagetype = 7 AND ordernumber = 'PO1'"));
        }

        [Test]
        public void PrePickStagedAndCompleted()
        {
            // PP1 sits in Z1, the seeded user's zone, with PPH as its home location; the order
            // line's home location is PPH as well.
            int home = Loc("PPH"), item = Item("PPITEM"), pre = Ins("locations", new { Name = "PP1", DisplayName = "PP1", LocType = 1, ZoneId = zone, HomeLocationId = home });
            Sql("UPDATE itemmasters SET homelocationid = @p0 WHERE id = @p1", home, item);
            var line = Line(Order("PPO", 0), item, 1, null);
            // Set by SQL because Line has no parameters for pre-pick status or home location.
            Sql("UPDATE orderdetails SET prepickstatus = 1, homelocationid = @p0 WHERE id = @p1", home, line);

            Assert.AreEqual("PPH", (string)Get("GetPrePicks", "userId=" + user)[0]["HomeLocation"]);
            // Fetching the pre-picks allocates PP1.
            Assert.AreEqual(true, Sql("SELECT prepickallocated FROM locations WHERE id = @p0", pre));
            Assert.AreEqual(0, (int)Post("CompletePrePick", new { complete = new { PrePickLocation = "PP1", OrderDetailId = line } })["ErrorCode"]);
            Assert.AreEqual(3, Int("SELECT prepickstatus FROM orderdetails WHERE id = @p0", line));
            // Completing the pre-pick moves the line's pick location to PP1 and sets its status to
            // 3.
            Assert.AreEqual(pre, Int("SELECT picklocationid FROM orderdetails WHERE id = @p0", line));
        }

        [Test]
        public void PrintsTheOrderBarcode()
        {
            Order("PRO1", 2);
            // The body is base64 text and decodes to an image.
            var png = Convert.FromBase64String(Web.Send("GET", "/WebService/GetBase64Image?deviceKey=D1&macAddr=M1&data=PRO1", withoutLicenseGate: true).Body);
            // The first four bytes of the PNG file signature.
            CollectionAssert.AreEqual(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        }

        // Seeding: a location in zone Z1, an item of 12 a case, stock, an order, a picked line on a cart.
        static int Loc(string name) { return Ins("locations", new { Name = name, DisplayName = name, ZoneId = zone, MultipleItems = true }); }
        /// <summary>
        /// 12 per case is what the weight and conversion tests compute with.
        /// </summary>
        static int Item(string number) { return Ins("itemmasters", new { ItemNumber = number, ItemDescription = number, CaseQuantity = 12 }); }
        static void Inv(int loc, int item, int qty) { Ins("inventories", new { LocationId = loc, ItemMasterId = item, Quantity = qty }); }
        /// <summary>
        /// Batch defaults to null, which leaves the order outside any batch.
        /// </summary>
        static int Order(string number, int status, int? batch = null) { return Ins("orderheaders", new { OrderNumber = number, OrderStatus = status, BatchId = batch }); }

        /// <summary>
        /// Inserts a line with LineNumber 1. With a cart, it also makes a location named LOC plus
        /// the cart id and a pick row for the full quantity by the seeded user, so the line counts
        /// as picked onto that cart. Without a cart it inserts neither.
        /// </summary>
        static int Line(int order, int item, int qty, int? cart)
        {
            var line = Ins("orderdetails", new { OrderHeaderId = order, ItemMasterId = item, Quantity = qty, LineNumber = 1, CurrentCartId = cart, PickLocationId = cart == null ? (int?)null : Loc("LOC" + cart) });
            if (cart != null) Ins("orderdetailpicks", new { OrderDetailId = line, Quantity = qty, UserId = user });
            return line;
        }

        /// <summary>
        /// Sends D1/M1 unless told otherwise and appends the query after them. Only the HTTP status
        /// is asserted; refusals arrive as 200 with a Message or ErrorCode, which the callers
        /// check.
        /// </summary>
        static JToken Get(string action, string query, string key = "D1", string mac = "M1")
        {
            var r = Web.Send("GET", "/WebService/" + action + "?deviceKey=" + key + "&macAddr=" + mac + "&" + query, withoutLicenseGate: true);
            Assert.AreEqual(200, r.Status, r.Body);
            return JToken.Parse(r.Body);
        }

        /// <summary>
        /// Adds deviceKey and macAddr at the top level of the JSON body, overwriting any the body
        /// already has. Only the MAC can be varied.
        /// </summary>
        static JToken Post(string action, object body, string mac = "M1")
        {
            var json = JObject.FromObject(body);
            json["deviceKey"] = "D1";
            json["macAddr"] = mac;
            var r = Web.Send("POST", "/WebService/" + action, json.ToString(), new Dictionary<string, string> { { "Content-Type", "application/json" } }, true);
            Assert.AreEqual(200, r.Status, r.Body);
            return JToken.Parse(r.Body);
        }

        /// <summary>Waits for the history row the action writes on its own thread.</summary>
        static void History(int type, string value, string column = "itemnumber")
        {
            // Polls up to 100 times at 100 ms, about ten seconds. The column name is joined into
            // the SQL text, while type and value are parameters.
            for (var i = 0; i < 100 && Int("SELECT count(*) FROM historylogs WHERE type = @p0 AND " + column + " = @p1", type, value) == 0; i++) Thread.Sleep(100);
            // Exactly one row must exist, so a second run of the action in the same test would
            // also fail.
            Assert.AreEqual(1, Int("SELECT count(*) FROM historylogs WHERE type = @p0 AND " + column + " = @p1", type, value));
        }

        static object Sql(string sql, params object[] args) { return Rows.Scalar(sql, args); }

        /// <summary>
        /// Uses Convert instead of a cast, so bigint results such as count(*) in PostgreSQL fit an
        /// int.
        /// </summary>
        static int Int(string sql, params object[] args) { return Convert.ToInt32(Sql(sql, args)); }

        /// <summary>
        /// Returns the new row's id, which the tests then use as a foreign key.
        /// </summary>
        static int Ins(string table, object row) { return Rows.Insert(table, row); }
    }
}
