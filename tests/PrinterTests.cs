/*
 * Exercises the printer set-up pages, the upload and print-queue pages and the print-message Web
 * API over HTTP, then checks the outcome both in the responses and directly in the printers,
 * printstations and printmessages tables. PrintMessage seeds a queued document straight into the
 * database, so the display and reprint paths can run without an upload. Across these tests a
 * message's printstatus goes to 1 when its queue is fetched through the API, to 2 when it is
 * marked printed, and back to 0 on a reprint. The label test starts a local renderer at the
 * address the site is configured with and shuts it down afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    /// <summary>Printers, print stations, the print queue and the print-message Web API.</summary>
    [TestFixture]
    public class PrinterTests
    {
        /// <summary>
        /// Inserts a print message directly and returns its id; the text is stored as Base64 of its
        /// UTF-8 bytes, and the reference also derives the other columns, e.g. "REF-ZPL" gives
        /// document name "REF-ZPL.doc" and queue "Q-REF-ZPL".
        /// </summary>
        static int PrintMessage(int type, string text, string reference)
        {
            return Rows.Insert("printmessages", new { documenttype = type, documentname = reference + ".doc", documentdata = Convert.ToBase64String(Encoding.UTF8.GetBytes(text)), referencenumber = reference, queue = "Q-" + reference, createdatetime = DateTime.Now });
        }

        [Test]
        public void PrintersAndStationsAreCreatedEditedAndListed()
        {
            Web.Send("POST", "/Printer/Create", "Name=PRN-1&HostName=host-1&PrinterType=ZPL", SiteRows.Form, true, Web.Admin);
            var printer = (int)Rows.Scalar("SELECT id FROM printers WHERE name = 'PRN-1'");
            // The edit switches the type to General, which the assertion below expects to be
            // stored as 0.
            Web.Send("POST", "/Printer/Edit", "Id=" + printer + "&Name=PRN-1&HostName=host-2&PrinterType=General", SiteRows.Form, true, Web.Admin);
            // Both printer slots of the station point at the same printer, so only one printer row
            // is needed.
            var created = Web.Send("POST", "/Printer/CreatePrintStation", "Name=ST-1&PrintQueue=PQ&Printer1Id=" + printer + "&Printer2Id=" + printer, SiteRows.Form, true);

            Assert.That(SiteRows.Rows("SELECT hostname, printertype FROM printers WHERE id = @p0", printer)[0], Is.EqualTo(new object[] { "host-2", 0 }));
            var station = (int)Rows.Scalar("SELECT id FROM printstations WHERE name = 'ST-1'");
            // The create action redirects to the new station's edit page, so the Location header
            // must end with the id just looked up by name.
            Assert.That(created.Header("Location"), Does.EndWith("/Printer/EditPrintStation/" + station));
            StringAssert.Contains("ST-1", Web.Send("GET", "/Printer/PrintStations", null, null, true).Body);
            StringAssert.Contains("value=\"PQ\"", Web.Send("GET", "/Printer/EditPrintStation/" + station, null, null, true).Body);
            StringAssert.Contains("PRN-1", Web.Send("GET", "/Printer/CreatePrintQueueJob", null, null, true).Body);
        }

        [Test]
        public void UploadedDocumentIsQueuedListedAndShown()
        {
            // Hand-built multipart body with boundary "B": one file part carrying the document
            // text and one plain field carrying the reference number used to find the row
            // afterwards.
            var body = "--B\r\nContent-Disposition: form-data; name=\"file\"; filename=\"note.txt\"\r\nContent-Type: text/plain\r\n\r\nhello printer\r\n" +
                       "--B\r\nContent-Disposition: form-data; name=\"refNumber\"\r\n\r\nREF-UP\r\n--B--\r\n";

            var r = Web.Send("POST", "/Printer/Upload", body, new Dictionary<string, string> { { "Content-Type", "multipart/form-data; boundary=B" } }, true);

            StringAssert.Contains("\"HasError\":false", r.Body);
            var id = (int)Rows.Scalar("SELECT id FROM printmessages WHERE referencenumber = 'REF-UP'");
            StringAssert.Contains("\"ReferenceNumber\":\"REF-UP\"", Web.Send("GET", "/Printer/PrinterQueueData", null, null, true).Body);
            // For a plain-text upload, ShowPdf returns the stored bytes unchanged rather than a
            // PDF.
            Assert.That(Web.Send("GET", "/Printer/ShowPdf/" + id, null, null, true).Body, Is.EqualTo("hello printer"));
        }

        [Test]
        public void ZplLabelIsShownAsPdfFromTheLabelRenderer()
        {
            // The renderer URL is taken from the site's Web.config, so the listener below binds
            // exactly where the site will call it; it must be a loopback HTTP address.
            var url = Regex.Match(File.ReadAllText(Path.Combine(Web.Root, "Web.config")), "key=\"LabelRenderingUrl\" value=\"([^\"]+)\"").Groups[1].Value;
            Assert.That(url, Does.StartWith("http://127.0.0.1:"));
            var uri = new Uri(url);
            // Loaded by reflection with throwOnError set, so a missing assembly fails the test at
            // once instead of returning null.
            var service = Type.GetType("LabelaryService.LabelService, LabelaryService", true);
            var renderer = (System.Net.HttpListener)service.GetMethod("Start").Invoke(null, new object[] { uri.Scheme + "://" + uri.Authority + "/" });
            try
            {
                // Document type 0 holds raw ZPL text, which ShowPdf sends to the label renderer
                // and returns as a PDF.
                var id = PrintMessage(0, "^XA^FO50,50^FDSHIP TO^FS^XZ", "REF-ZPL");

                var r = Web.Send("GET", "/Printer/ShowPdf/" + id, null, null, true);

                Assert.That(r.Header("Content-Type"), Does.StartWith("application/pdf"));
                StringAssert.StartsWith("%PDF", r.Body);
            }
            finally
            {
                // Closing the listener in finally frees the port even when an assertion fails, so
                // later tests can bind it again.
                renderer.Close();
            }
        }

        [Test]
        public void ReprintSendsTheReprintMessageToTheHost()
        {
            using (var host = new HostTests.HostListener())
            using (HostTests.Trigger(108, 1, host.Url + "reprint"))
            {
                var id = PrintMessage(2, "%PDF-1.4", "REF-RE");
                // The message is marked as printed first, so the reset to 0 after the reprint
                // shows that the reprint action really ran.
                Rows.Exec("UPDATE printmessages SET printstatus = 2 WHERE id = @p0", new { p0 = id });

                var r = Web.Send("POST", "/Printer/SaveSelected", "itemIds=" + id + "&actionMethod=reprint", SiteRows.Form, true);

                StringAssert.Contains("\"HasError\":false", r.Body);
                Assert.That(Rows.Scalar("SELECT printstatus FROM printmessages WHERE id = @p0", new { p0 = id }), Is.EqualTo(0));
                // The host listener must receive the reprinted message, identified by its
                // reference number.
                StringAssert.Contains("\"ReferenceNumber\":\"REF-RE\"", host.Next());
            }
        }

        [Test]
        public void PrintJobsAreInsertedTakenAndMarkedThroughTheWebApi()
        {
            var job = "{\"DocumentName\":\"api.txt\",\"DocumentData\":\"aGk=\",\"DocumentType\":3,\"ReferenceNumber\":\"REF-API\",\"PrintQueue\":\"QAPI\"}";

            StringAssert.Contains("Success", Web.Send("POST", "/api/PrintMessages/InsertPrintJob", job, SiteRows.ApiKey("application/json")).Body);
            // Fetching a queue's messages also marks them as taken, which the status 1 check below
            // depends on.
            var taken = Web.Send("GET", "/api/PrintMessages/GetPrintMessagesByPrintQueue?queue=QAPI", null, SiteRows.ApiKey());
            var id = (int)Rows.Scalar("SELECT id FROM printmessages WHERE referencenumber = 'REF-API'");
            Assert.That(Rows.Scalar("SELECT printstatus FROM printmessages WHERE id = @p0", new { p0 = id }), Is.EqualTo(1));
            Web.Send("POST", "/api/PrintMessages/MarkPrintJobPrinted/" + id, "", SiteRows.ApiKey("application/json"));

            // The queue response was captured before the job was marked printed, so it still lists
            // the job.
            StringAssert.Contains("\"ReferenceNumber\":\"REF-API\"", taken.Body);
            Assert.That(Rows.Scalar("SELECT printstatus FROM printmessages WHERE id = @p0", new { p0 = id }), Is.EqualTo(2));
        }
    }
}
