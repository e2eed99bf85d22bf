/*
 * Checks label printing: pre-pick labels for a home location, non-pre-pick labels for an order and
 * zone, and reprints. PrePick seeds an item, a home location, a printer and an order line of 2
 * units marked for pre-pick. Each print is checked by its redirect message, the printed flag on
 * the order line and the host messages of type 12 that mention the item.
 */
using NUnit.Framework;

namespace TabletDirector.Tests
{
    [TestFixture]
    public class LabelTests
    {
        /// <summary>
        /// Returns the item and hands back the location, printer and order line ids for the test to
        /// send and query with.
        /// </summary>
        static System.Tuple<int, string> PrePick(out int home, out int printer, out int detail)
        {
            var item = Rows.Item("LBL");
            home = Rows.Location("LBLH");
            printer = Rows.Insert("printers", new { name = Rows.Unique("PRN"), hostname = "printer1" });
            var order = Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("ORD") });
            detail = Rows.Insert("orderdetails", new { orderheaderid = order, itemmasterid = item.Item1, homelocationid = home, prepickstatus = 1, quantity = 2 });
            return item;
        }

        [Test]
        public void IndexOffersThePrePickLocations()
        {
            int home, printer, detail;
            PrePick(out home, out printer, out detail);
            var page = Rows.Get("/Label/Index");
            Assert.AreEqual(200, page.Status, page.Body);
            StringAssert.Contains("value=\"" + home + "\"", page.Body);
        }

        [Test]
        public void PrePickLabelsAreQueuedForTheHostAndMarkedPrinted()
        {
            int home, printer, detail;
            var item = PrePick(out home, out printer, out detail);
            // Two labels are reported because the seeded line has quantity 2, yet only one host
            // message results from the print.
            using (Rows.Trigger(12, 2))
                StringAssert.Contains("alertMsg=Printed%202%20Pre-Pick%20Labels", Rows.Redirect(Web.Send("GET", "/Label/PrintPrePicks?locationId=" + home + "&printerId=" + printer, withoutLicenseGate: true, user: Web.Admin)));
            Assert.AreEqual(true, Rows.Scalar("SELECT printed FROM orderdetails WHERE id = @d", new { d = detail }));
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM hostmessages WHERE messagetype = 12 AND message LIKE '%' || @i || '%'", new { i = item.Item2 }));

            // Printer id 0 matches no printer, so the redirect reports No printer found.
            StringAssert.Contains("alertMsg=No%20printer%20found", Rows.Redirect(Web.Send("GET", "/Label/PrintPrePicks?locationId=" + home + "&printerId=0", withoutLicenseGate: true, user: Web.Admin)));
        }

        [Test]
        public void OrderLabelsArePrintedByZoneAndReprinted()
        {
            var item = Rows.Item("LBN");
            var zone = Rows.Insert("zones", new { name = Rows.Unique("LBZ") });
            var home = Rows.Location("LBNH", new { zoneid = zone });
            var printer = Rows.Insert("printers", new { name = Rows.Unique("PRN"), hostname = "printer2" });
            var order = Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("ORD") });
            var detail = Rows.Insert("orderdetails", new { orderheaderid = order, itemmasterid = item.Item1, homelocationid = home, quantity = 3 });
            using (Rows.Trigger(12, 2))
            {
                // orderHeaderIds joins the order id and zone id with a colon; the line's home
                // location is in that zone, so its 3 units print as 3 labels.
                var r = Rows.Post("/Label/PrintNonPrePicks", "orderHeaderIds=" + order + ":" + zone + "&printerId=" + printer, Web.Admin);
                StringAssert.Contains("alertMsg=Printed%203%20Non-Pre-Pick%20Labels", Rows.Redirect(r));
                Assert.AreEqual(true, Rows.Scalar("SELECT printed FROM orderdetails WHERE id = @d", new { d = detail }));

                r = Web.Send("GET", "/Label/Reprint?printerId=" + printer + "&orderDetailId=" + detail + "&quantity=2", withoutLicenseGate: true, user: Web.Admin);
                StringAssert.Contains("/Order/EditDetail/" + detail + "?alertMsg=Reprinted%202%20Test%20Label", Rows.Redirect(r));
            }
            // Two host messages are counted, one from the print and one from the reprint, both
            // made while the trigger was in force.
            Assert.AreEqual(2L, Rows.Scalar("SELECT count(*) FROM hostmessages WHERE messagetype = 12 AND message LIKE '%' || @i || '%'", new { i = item.Item2 }));
        }
    }
}
