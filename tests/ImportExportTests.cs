/*
 * Exercises CSV import, export and blank template downloads over HTTP, then checks the database
 * rows or the CSV text they produce. Upload builds a multipart/form-data body by hand so each test
 * can choose the data type, file name and CSV content, and it posts as Admin unless another user
 * is given. The round-trip test chains item, location and inventory imports, because the inventory
 * row names the item and location imported just before it, then reads all three back through
 * Download.
 */
using System.Collections.Generic;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    [TestFixture]
    public class ImportExportTests
    {
        static WebResponse Upload(string dataType, string fileName, string csv, string user = null)
        {
            // The body has three parts separated by the boundary XyZ, which the Content-Type
            // header repeats: dataType, a fixed connId of c1, and the file with its name and
            // text/csv type. Lines end in CRLF, and the last boundary carries the closing --.
            var body = "--XyZ\r\nContent-Disposition: form-data; name=\"dataType\"\r\n\r\n" + dataType + "\r\n"
                + "--XyZ\r\nContent-Disposition: form-data; name=\"connId\"\r\n\r\nc1\r\n"
                + "--XyZ\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: text/csv\r\n\r\n" + csv + "\r\n--XyZ--\r\n";
            return Web.Send("POST", "/ImportExport/Upload", body, new Dictionary<string, string> { { "Content-Type", "multipart/form-data; boundary=XyZ" } }, true, user ?? Web.Admin);
        }

        [Test]
        public void ItemsLocationsAndInventoryMakeTheCsvRoundTrip()
        {
            var item = Rows.Unique("CSVI");
            var alias = Rows.Unique("CSVA");
            var loc = Rows.Unique("CSVL");
            // The description is sent with spaces around it and should be read back trimmed. The
            // alias, given with an empty description, is expected to get a UPC metadata row.
            var r = Upload("ImportItemMaster", "items.csv", "ItemNumber,ItemDescription,ItemAlias,ItemAliasDescription,CaseQuantity\n" + item + ", Round trip ," + alias + ",,6\n");
            StringAssert.Contains("\"isError\":false", r.Body);
            Assert.AreEqual("Round trip", Rows.Scalar("SELECT itemdescription FROM itemmasters WHERE itemnumber = @i", new { i = item }));
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM itemalias a JOIN itemmetadatas m ON m.itemaliasid = a.id WHERE a.value = @a AND m.description = 'UPC'", new { a = alias }));

            r = Upload("ImportLocation", "locations.csv", "Name,DisplayName,Zone,PickSequence\n" + loc + "," + loc + "-D,CSVZONE,3\n");
            StringAssert.Contains("\"isError\":false", r.Body);
            // Both settings are on only for the inventory import and revert when the using ends,
            // before the assertions below.
            using (Rows.Settings(new { storeinventoryrecords = true, trackinventory = true }))
                r = Upload("ImportInventory", "inventory.csv", "ItemNumber,Location,Quantity,Notes\n" + item + "," + loc + ",11,csv\n");
            StringAssert.Contains("\"isError\":false", r.Body);
            Assert.AreEqual(11, Rows.Scalar("SELECT quantity FROM inventories v JOIN itemmasters i ON i.id = v.itemmasterid WHERE i.itemnumber = @i", new { i = item }));

            // The double quote in this description checks CSV escaping: fields are expected
            // quoted, with the inner quote doubled.
            var quoted = Rows.Item("CSVQ", new { itemdescription = "12\" bolt" });
            var items = Web.Send("GET", "/ImportExport/Download?dataType=Item", withoutLicenseGate: true);
            StringAssert.Contains("text/csv", items.Header("Content-Type"));
            StringAssert.StartsWith("ItemNumber,ItemDescription,", items.Body);
            StringAssert.Contains("\"" + item + "\",\"Round trip\"", items.Body);
            StringAssert.Contains("\"" + quoted.Item2 + "\",\"12\"\" bolt\"", items.Body);
            StringAssert.Contains("\"" + loc + "\",\"" + loc + "-D\"", Web.Send("GET", "/ImportExport/Download?dataType=Location", withoutLicenseGate: true).Body);
            StringAssert.Contains("\"" + item + "\",\"" + loc + "\",11", Web.Send("GET", "/ImportExport/Download?dataType=Inventory", withoutLicenseGate: true).Body);
        }

        [Test]
        public void IndexOffersDownloadAndUpload()
        {
            var r = Rows.Get("/ImportExport/Index");
            Assert.AreEqual(200, r.Status, r.Body);
            StringAssert.Contains("multipart/form-data", r.Body);
        }

        [Test]
        public void BlankTemplatesHoldOnlyTheHeader()
        {
            var r = Web.Send("GET", "/ImportExport/Download?dataType=Order&withData=false", withoutLicenseGate: true);
            Assert.AreEqual(200, r.Status, r.Body);
            StringAssert.Contains("BlankOrders.csv", r.Header("Content-Disposition"), r.Status + r.Body);
            StringAssert.StartsWith("OrderNumber,Sequence,", r.Body);
            // Trim drops the trailing newline, so a file holding only the header splits into
            // exactly one line.
            Assert.AreEqual(1, r.Body.Trim().Split('\n').Length);
        }

        [Test]
        public void UploadRefusesOtherFilesAndTypes()
        {
            // Both a .txt file name and an unknown dataType are expected to be answered with a
            // message in the response body.
            StringAssert.Contains("is not a valid extenstion", Upload("ImportItemMaster", "items.txt", "x").Body);
            StringAssert.Contains("is not a valid message type", Upload("Nothing", "items.csv", "x").Body);
            var item = Rows.Unique("CSVR");
            // The Viewer user is expected to be redirected to the error page, and the next line
            // confirms no item row was written.
            StringAssert.StartsWith("/Home/Error", Upload("ImportItemMaster", "items.csv", "ItemNumber,ItemDescription\n" + item + ",x\n", SignIn.User("Viewer")).Header("Location"));
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM itemmasters WHERE itemnumber = @i", new { i = item }));
        }

        [Test]
        public void ExportHandsBackTheGivenFile()
        {
            // The content goes into the query string as Base64 and is expected back decoded as the
            // body, with the file name in Content-Disposition.
            var r = Web.Send("GET", "/Export/Index?contentType=text/plain&fileName=a.txt&base64=" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("hello")), withoutLicenseGate: true);
            Assert.AreEqual("hello", r.Body);
            StringAssert.Contains("a.txt", r.Header("Content-Disposition"));
        }
    }
}
