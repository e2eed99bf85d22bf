/*
 * Drives the item master pages and actions over HTTP and checks their effects in the database:
 * listing, filtering, sorting and CSV export, suggestions, create and edit with zones, duplicate
 * checks, deletion rules, pulling an item from a host system, dedicated locations and bulk changes
 * to selected items. Items are seeded through Rows with unique numbers, so a page shared with
 * other data can be searched for one item's number. FakeHost stands in for the host system: it
 * serves one fixed JSON answer on a local port and records the last query and body it received, so
 * a test can check what the program sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    [TestFixture]
    public class ItemMasterTests
    {
        [Test]
        public void PagesListAndShowTheItem()
        {
            var item = Rows.Item("IMGR");
            var alias = Rows.Unique("IMGA");
            // Linking an alias lets the edit page be checked for it as well as for the item
            // number.
            Rows.Alias(alias, item.Item1);
            foreach (var page in new[] { "/ItemMaster/ItemManager", "/ItemMaster/Index", "/ItemMaster/Edit/" + item.Item1, "/ItemMaster/Delete/" + item.Item1 })
            {
                var r = Rows.Get(page);
                Assert.AreEqual(200, r.Status, page + ": " + r.Body);
                StringAssert.Contains(item.Item2, r.Body);
            }
            StringAssert.Contains(alias, Rows.Get("/ItemMaster/Edit/" + item.Item1).Body);
            // The create page offers zone checkboxes named selectedZoneIds, the field the create
            // and edit posts below send.
            StringAssert.Contains("name=\"selectedZoneIds\"", Rows.Get("/ItemMaster/Create").Body);
            // Each index row carries a checkbox tied to the saveSelected form, which is what
            // SaveSelected later receives as itemIds.
            StringAssert.Contains("name=\"itemIds\" value=\"" + item.Item1 + "\" form=\"saveSelected\"", Rows.Get("/ItemMaster/Index").Body);
            // Sent through Web.Send with no user, the item manager redirects to the error page
            // with a permission message.
            StringAssert.Contains("/Home/Error?alertError=You do not have permission", Rows.Redirect(Web.Send("GET", "/ItemMaster/ItemManager", withoutLicenseGate: true)));
        }

        [Test]
        public void ItemListByFilterFiltersSortsAndExports()
        {
            var tag = Rows.Unique("FLT");
            // Both items share the tag, so filtering by it yields just these two; only the first
            // requires a lot number.
            var lot = Rows.Item(tag + "A", new { requirelotnumber = true });
            var plain = Rows.Item(tag + "B");
            var r = Web.Send("GET", "/ItemMaster/ItemListByFilter?item=" + tag + "&sidx=ItemNumber&sord=DESC", withoutLicenseGate: true);
            Assert.AreEqual(200, r.Status, r.Body);
            // Sorting ItemNumber descending puts the B item before the A item, so its number must
            // appear earlier in the body.
            Assert.Less(r.Body.IndexOf(plain.Item2), r.Body.IndexOf(lot.Item2));
            // As these checks show, RequiresLot=0 keeps the item that requires a lot and
            // RequiresLot=1 keeps the one that does not; doExport turns the same query into a CSV
            // response with quoted fields.
            r = Web.Send("GET", "/ItemMaster/ItemListByFilter?item=" + tag + "&RequiresLot=0", withoutLicenseGate: true);
            StringAssert.Contains(lot.Item2, r.Body);
            StringAssert.DoesNotContain(plain.Item2, r.Body);
            r = Web.Send("GET", "/ItemMaster/ItemListByFilter?item=" + tag + "&RequiresLot=1&doExport=true", withoutLicenseGate: true);
            StringAssert.Contains("text/csv", r.Header("Content-Type"));
            StringAssert.Contains("\"" + plain.Item2 + "\"", r.Body);
            StringAssert.DoesNotContain(lot.Item2, r.Body);
        }

        [Test]
        public void SuggestionsMatchNumberAndDescription()
        {
            var item = Rows.Item("SUG", new { itemdescription = "Blue Widget" });
            // Suggest matches a lower-case term and returns number, hyphen and description;
            // SuggestDescription matches the description in lower case.
            StringAssert.Contains(item.Item2 + "-Blue Widget", Web.Send("GET", "/ItemMaster/Suggest?term=" + item.Item2.ToLower(), withoutLicenseGate: true).Body);
            StringAssert.Contains(item.Item2, Web.Send("GET", "/ItemMaster/SuggestFilter?term=" + item.Item2, withoutLicenseGate: true).Body);
            StringAssert.Contains("Blue Widget", Web.Send("GET", "/ItemMaster/SuggestDescription?term=blue widget", withoutLicenseGate: true).Body);
        }

        [Test]
        public void CreateAddsTheItemWithZonesThatOtherItemsShareAndLogsIt()
        {
            var number = Rows.Unique("NEW");
            var zone = Rows.Insert("zones", new { name = Rows.Unique("Z") });
            // One zone id is posted; on success the redirect goes to the new item's edit page,
            // whose id is looked up by number.
            var r = Rows.Post("/ItemMaster/Create", "ItemNumber=" + number + "&ItemDescription=New+item&selectedZoneIds=" + zone, Web.Admin);
            Assert.AreEqual(302, r.Status, r.Body);
            var id = Rows.Scalar("SELECT id FROM itemmasters WHERE itemnumber = @n", new { n = number });
            StringAssert.EndsWith("/ItemMaster/Edit/" + id, Rows.Redirect(r));
            Assert.AreEqual(id, Rows.Scalar("SELECT itemmaster_id FROM itemmasterzones WHERE zone_id = @z", new { z = zone }));
            // The history row is awaited with Rows.Eventually rather than read once with
            // Rows.Scalar.
            Assert.IsTrue(Rows.Eventually("SELECT count(*) FROM historylogs WHERE itemnumber = @n AND type = 19", new { n = number }));

            var other = Rows.Item("NEWB");
            // A second item is saved with the same zone, so the zone links two items and stays
            // checked on the first item's edit page.
            Assert.AreEqual(302, Rows.Post("/ItemMaster/Edit/" + other.Item1, "Id=" + other.Item1 + "&ItemNumber=" + other.Item2 + "&ItemDescription=B&selectedZoneIds=" + zone, Web.Admin).Status);
            Assert.AreEqual(2L, Rows.Scalar("SELECT count(*) FROM itemmasterzones WHERE zone_id = @z", new { z = zone }));
            StringAssert.Contains("value=\"" + zone + "\" checked", Rows.Get("/ItemMaster/Edit/" + id).Body);

            // Deleting the first item through SaveSelected must leave the other item's link to the
            // shared zone in place.
            StringAssert.Contains("Success", Rows.Post("/ItemMaster/SaveSelected", "itemIds=" + id + "&actionMethod=deleteItems", Web.Admin).Body);
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM itemmasters WHERE id = @i", new { i = id }));
            Assert.AreEqual(other.Item1, Rows.Scalar("SELECT itemmaster_id FROM itemmasterzones WHERE zone_id = @z", new { z = zone }));
        }

        [Test]
        public void CreateRefusesANumberTakenByAnItemOrAlias()
        {
            var item = Rows.Item("DUP");
            var alias = Rows.Unique("ALIAS");
            // The alias row holds only a value and is tied to no item, so the second create is
            // refused on the alias check alone.
            Rows.Insert("itemalias", new { value = alias });
            StringAssert.Contains("same Item Number already exists", Rows.Post("/ItemMaster/Create", "ItemNumber=" + item.Item2, Web.Admin).Body);
            StringAssert.Contains("An Alias with this Item Number exists", Rows.Post("/ItemMaster/Create", "ItemNumber=" + alias, Web.Admin).Body);
        }

        [Test]
        public void EditSavesTheItem()
        {
            var item = Rows.Item("EDT");
            var r = Rows.Post("/ItemMaster/Edit/" + item.Item1, "Id=" + item.Item1 + "&ItemNumber=" + item.Item2 + "&ItemDescription=Changed&MasterQuantity=3", Web.Admin);
            Assert.AreEqual(302, r.Status, r.Body);
            Assert.AreEqual("Changed", Rows.Scalar("SELECT itemdescription FROM itemmasters WHERE id = @i", new { i = item.Item1 }));
        }

        [Test]
        public void DeleteRemovesTheItemAndItsOnlyAliasButNotAnItemWithInventory()
        {
            var item = Rows.Item("DEL");
            // This alias is the item's only one, and deleting the item must remove it too.
            var alias = Rows.Alias(Rows.Unique("DELA"), item.Item1);
            var r = Rows.Post("/ItemMaster/Delete/" + item.Item1, "id=" + item.Item1, Web.Admin);
            StringAssert.EndsWith("/ItemMaster/ItemManager", Rows.Redirect(r));
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM itemmasters WHERE id = @i", new { i = item.Item1 }));
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM itemalias WHERE id = @i", new { i = alias }));

            var stocked = Rows.Item("DELI");
            // One unit of stock is enough for delete to be refused: the redirect carries the
            // URL-encoded error and the item row remains.
            Rows.Insert("inventories", new { itemmasterid = stocked.Item1, locationid = Rows.Location("DELL"), quantity = 1 });
            r = Rows.Post("/ItemMaster/Delete/" + stocked.Item1, "id=" + stocked.Item1, Web.Admin);
            StringAssert.Contains("alertError=This%20Item%20still%20has%20Inventory", Rows.Redirect(r));
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM itemmasters WHERE id = @i", new { i = stocked.Item1 }));
        }

        [Test]
        public void ExportAllWritesEveryItemAsCsv()
        {
            // A description with embedded quotes checks CSV escaping: Say "hi" must appear as "Say
            // ""hi""" after the quoted item number.
            var item = Rows.Item("EXP", new { itemdescription = "Say \"hi\"" });
            var r = Web.Send("GET", "/ItemMaster/ExportAll", withoutLicenseGate: true);
            StringAssert.Contains("ItemMaster.csv", r.Header("Content-Disposition"));
            StringAssert.Contains("\"" + item.Item2 + "\",\"Say \"\"hi\"\"\"", r.Body);
        }

        [Test]
        public void DownloadItemPullsTheItemFromTheHost()
        {
            var number = Rows.Unique("PULL");
            // The host answers every request with this JSON, and the trigger built with the host's
            // URL is in force only inside these using blocks.
            using (var host = new FakeHost("{\"ItemNumber\":\"" + number + "\",\"ItemDescription\":\"From host\"}"))
            using (Rows.Trigger(101, 1, host.Url))
            {
                // Requested in lower case, the item is still reported under its number as created,
                // and that number reaches the host in the itemNumber query parameter.
                var r = Web.Send("GET", "/ItemMaster/DownloadItem/" + number.ToLower(), withoutLicenseGate: true);
                StringAssert.Contains("alertSuccess=Item%20" + number + "%20downloaded", Rows.Redirect(r));
                StringAssert.Contains("itemNumber=" + number, host.LastQuery);
            }
            Assert.AreEqual("From host", Rows.Scalar("SELECT itemdescription FROM itemmasters WHERE itemnumber = @n", new { n = number }));
            // NOSUCH is requested after the host is closed and must redirect with Item not found.
            StringAssert.Contains("alertError=Item%20not%20found", Rows.Redirect(Web.Send("GET", "/ItemMaster/DownloadItem/NOSUCH", withoutLicenseGate: true)));
        }

        [Test]
        public void DedicatedLocationsAreAddedAndRemoved()
        {
            var item = Rows.Item("DED");
            var loc = Rows.Location("DLOC");
            var name = (string)Rows.Scalar("SELECT name FROM locations WHERE id = @l", new { l = loc });
            StringAssert.Contains(name, Web.Send("GET", "/ItemMaster/Locations", withoutLicenseGate: true).Body);
            // The location is posted by name, not id, through the two-argument Rows.Post.
            var r = Rows.Post("/ItemMaster/AddDedicatedLocation", "location=" + name + "&itemId=" + item.Item1);
            StringAssert.Contains("Success", r.Body, r.Body);
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM itemmasterlocations WHERE itemmaster_id = @i AND location_id = @l", new { i = item.Item1, l = loc }));
            // Removal takes the location id instead, and afterwards the item has no dedicated
            // locations at all.
            Rows.Post("/ItemMaster/RemoveDedicatedLocation", "locId=" + loc + "&itemId=" + item.Item1);
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM itemmasterlocations WHERE itemmaster_id = @i", new { i = item.Item1 }));
        }

        [Test]
        public void SaveSelectedChangesTheSelectedItems()
        {
            var a = Rows.Item("SELA");
            var b = Rows.Item("SELB");
            var other = Rows.Item("SELC");
            // itemIds is repeated once per selected item; the third item is left out, so its case
            // quantity must stay null.
            Rows.Post("/ItemMaster/SaveSelected", "itemIds=" + a.Item1 + "&itemIds=" + b.Item1 + "&actionMethod=setCaseQty&qty=12", Web.Admin);
            Assert.AreEqual(2L, Rows.Scalar("SELECT count(*) FROM itemmasters WHERE casequantity = 12 AND id IN (@a, @b)", new { a = a.Item1, b = b.Item1 }));
            Assert.IsNull(Rows.Scalar("SELECT casequantity FROM itemmasters WHERE id = @i", new { i = other.Item1 }));

            Rows.Insert("inventories", new { itemmasterid = a.Item1, locationid = Rows.Location("SELL"), quantity = 4 });
            // setCycleCount on an item with stock must add exactly one queue row with operation 0
            // for it.
            Rows.Post("/ItemMaster/SaveSelected", "itemIds=" + a.Item1 + "&actionMethod=setCycleCount", Web.Admin);
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM queues WHERE itemmasterid = @i AND operation = 0", new { i = a.Item1 }));
        }
    }

    /// <summary>A listener on 127.0.0.1 that answers every request with one JSON body (a host system).</summary>
    public class FakeHost : IDisposable
    {
        /// <summary>
        /// Listens on Url from the constructor until Dispose closes it.
        /// </summary>
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        /// <summary>
        /// LastQuery and LastBody are written on the listener thread for each request and read by
        /// the test after its call returns; LastQuery keeps the leading question mark that
        /// Uri.Query gives.
        /// </summary>
        public string LastQuery = "";
        public string LastBody = "";

        public FakeHost(string answer)
        {
            // Next(20000) returns 0 to 19999, so the port falls between 20000 and 39999.
            var port = 20000 + new Random().Next(20000);
            Url = "http://127.0.0.1:" + port + "/host/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // The background thread serves one request at a time, each with the same JSON answer,
            // and stops when GetContext throws once the listener is closed; that exception is
            // swallowed.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = listener.GetContext();
                        LastQuery = c.Request.Url.Query;
                        LastBody = new System.IO.StreamReader(c.Request.InputStream).ReadToEnd();
                        var bytes = Encoding.UTF8.GetBytes(answer);
                        c.Response.ContentType = "application/json";
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
