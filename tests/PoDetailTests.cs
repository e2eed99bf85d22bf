using NUnit.Framework;

namespace TabletDirector.Tests
{
    [TestFixture]
    public class PoDetailTests
    {
        static int Po(out int detail, out System.Tuple<int, string> item)
        {
            item = Rows.Item("POD");
            var po = Rows.Insert("poheaders", new { ponumber = Rows.Unique("PO") });
            detail = Rows.Insert("podetails", new { poheaderid = po, itemmasterid = item.Item1, linenumber = 1, expectedquantity = 3 });
            return po;
        }

        [Test]
        public void PagesShowTheLineAndItsReceipts()
        {
            int detail; System.Tuple<int, string> item;
            var po = Po(out detail, out item);
            var receipt = Rows.Insert("podetailreceipts", new { podetailid = detail, receivedquantity = 2, lotnumber = "LOT77" });
            foreach (var page in new[] { "Create/" + po, "Edit/" + detail, "Delete/" + detail, "DeleteReciept/" + receipt })
            {
                var r = Rows.Get("/PoDetail/" + page);
                Assert.AreEqual(200, r.Status, page + ": " + r.Body);
                StringAssert.Contains(page.StartsWith("Delete/") ? item.Item2 : page.StartsWith("Create") ? "value=\"2\"" : "LOT77", r.Body);
            }
            // Sent without a user, the edit page answers 401.
            Assert.AreEqual(401, Web.Send("GET", "/PoDetail/Edit/" + detail, withoutLicenseGate: true).Status);
        }

        [Test]
        public void LinesAreAddedEditedAndDeleted()
        {
            int detail; System.Tuple<int, string> item;
            var po = Po(out detail, out item);
            var r = Rows.Post("/PoDetail/Create/" + po, "PoHeaderId=" + po + "&LineNumber=2&ItemMasterId=" + item.Item1 + "&ExpectedQuantity=9&UOM=Each", Web.Admin);
            StringAssert.EndsWith("/PoHeader/Edit/" + po, Rows.Redirect(r));
            var line = Rows.Scalar("SELECT id FROM podetails WHERE poheaderid = @p AND linenumber = 2 AND expectedquantity = 9", new { p = po });
            var page = Rows.Get("/PoHeader/Edit/" + po).Body;
            StringAssert.Contains("<td>2</td><td>" + item.Item2 + "</td><td>9 Each</td><td>0</td>", page);
            StringAssert.Contains("/PoDetail/Edit/" + line, page);
            // Header id 0 matches no header and gives 404; a line posted with item id 0 is refused
            // with Not a valid item.
            Assert.AreEqual(404, Rows.Get("/PoHeader/Edit/0").Status);
            StringAssert.Contains("errorMessage=Not%20a%20valid%20item", Rows.Redirect(Rows.Post("/PoDetail/Create/" + po, "PoHeaderId=" + po + "&LineNumber=3&ItemMasterId=0", Web.Admin)));

            r = Rows.Post("/PoDetail/Edit/" + line, "Id=" + line + "&PoHeaderId=" + po + "&LineNumber=2&ItemMasterId=" + item.Item1 + "&ExpectedQuantity=4&UOM=Case", Web.Admin);
            StringAssert.EndsWith("/PoHeader/Edit/" + po, Rows.Redirect(r));
            Assert.AreEqual(4, Rows.Scalar("SELECT expectedquantity FROM podetails WHERE id = @l", new { l = line }));

            StringAssert.EndsWith("/PoHeader/Edit/" + po, Rows.Redirect(Rows.Post("/PoDetail/Delete/" + line, "id=" + line, Web.Admin)));
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM podetails WHERE id = @l", new { l = line }));
        }

        [Test]
        public void ADeletedReceiptIsReversedToTheHostButNotOncePutAway()
        {
            int detail; System.Tuple<int, string> item;
            Po(out detail, out item);
            var receipt = Rows.Insert("podetailreceipts", new { podetailid = detail, receivedquantity = 2 });
            // Deleting the 2-unit receipt while Rows.Trigger(6, 2) is in force must send one host
            // message of type 6 naming the item and, in time, a history entry with quantity -2.
            using (Rows.Trigger(6, 2))
                StringAssert.EndsWith("/PoDetail/Edit/" + detail, Rows.Redirect(Rows.Post("/PoDetail/DeleteReciept/" + receipt, "id=" + receipt, Web.Admin)));
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM podetailreceipts WHERE id = @r", new { r = receipt }));
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM hostmessages WHERE messagetype = 6 AND message LIKE '%' || @i || '%'", new { i = item.Item2 }));
            Assert.IsTrue(Rows.Eventually("SELECT count(*) FROM historylogs WHERE type = 10 AND itemnumber = @i AND qty1 = '-2'", new { i = item.Item2 }));

            // A second receipt with status 2 must be refused, and its row kept.
            var putAway = Rows.Insert("podetailreceipts", new { podetailid = detail, receivedquantity = 2, status = 2 });
            StringAssert.Contains("errorMessage=Cannot%20delete%20reciept", Rows.Redirect(Rows.Post("/PoDetail/DeleteReciept/" + putAway, "id=" + putAway, Web.Admin)));
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM podetailreceipts WHERE id = @r", new { r = putAway }));
        }
    }
}
