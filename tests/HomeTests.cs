/*
 * Drives the Home and AppSettings pages over HTTP and checks both the answers and the rows they
 * leave in the site database. Most requests go through Get, while saves use Rows.Post or
 * Rows.PostForm with a signed-in user, and redirect answers are read through Location. Settings
 * edits read the live appsettings row with Row, change a few columns and post it back through
 * Form, so every other setting is echoed back unchanged. Counting tests read a chart value, insert
 * rows, then read it again and compare the difference, so rows already in the database do not
 * affect the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Npgsql;
using NUnit.Framework;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Tests
{
    /// <summary>Home (dashboard, charts) and AppSettings pages behind the licence gate.</summary>
    [TestFixture]
    public class HomeTests
    {
        /// <summary>
        /// Sends a GET with no user and with withoutLicenseGate set; every Home test that is not
        /// about sign-in goes through here.
        /// </summary>
        static WebResponse Get(string url)
        {
            return Web.Send("GET", url, withoutLicenseGate: true);
        }

        /// <summary>
        /// Asserts a 302, failing with the body so the server's answer is visible, and returns the
        /// Location header URL-decoded. Expectations can therefore be written with plain spaces,
        /// e.g. Feature Not Licensed rather than Feature%20Not%20Licensed.
        /// </summary>
        static string Location(WebResponse r)
        {
            Assert.AreEqual(302, r.Status, r.Body);
            return Uri.UnescapeDataString(r.Header("Location"));
        }

        /// <summary>
        /// Opens its own connection and returns the first row of the query as a column name to
        /// value dictionary. The result of Read is not checked, so the query must yield a row.
        /// DBNull values are kept so that Form can drop them.
        /// </summary>
        static Dictionary<string, object> Row(string sql)
        {
            using (var conn = new NpgsqlConnection(Rows.Cs))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sql, conn))
                using (var r = cmd.ExecuteReader())
                {
                    r.Read();
                    return Enumerable.Range(0, r.FieldCount).ToDictionary(r.GetName, r.GetValue);
                }
            }
        }

        /// <summary>
        /// Turns a row into an urlencoded form body and leaves out DBNull columns so they are not
        /// sent as empty text. Values go through Convert.ToString, so booleans are posted as True
        /// or False and numbers in the current culture's format.
        /// </summary>
        static string Form(Dictionary<string, object> row)
        {
            return string.Join("&", row.Where(c => !(c.Value is DBNull)).Select(c => c.Key + "=" + Uri.EscapeDataString(Convert.ToString(c.Value))));
        }

        [Test]
        public void PagesRender()
        {
            StringAssert.Contains("Enabled features", Get("/Home/Index").Body);
            StringAssert.Contains("Support", Get("/Home/Support").Body);
            // The alertError text from the query string is expected back in the page.
            StringAssert.Contains("Not yours", Get("/Home/Error?alertError=Not%20yours").Body);
        }

        [Test]
        public void DashboardNeedsItsLicensedFeature()
        {
            // The decoded Location is compared whole, including the alert text.
            Assert.AreEqual("/Home/Index?alertError=Feature Not Licensed", Location(Get("/Home/Dashboard")));
        }

        [Test]
        public void SignedInPagesRender()
        {
            StringAssert.Contains("ReportPageSize", SignIn.As(SignIn.Admin, "GET", "/AppSettings/Edit").Body);
            StringAssert.Contains("Clear license", SignIn.As(SignIn.Admin, "GET", "/License").Body);
            // SignIn.Admin is expected to be refused Dashboard2, and only the start of the
            // permission message is checked.
            StringAssert.StartsWith("/Home/Error?alertError=You do not have permission", Location(SignIn.As(SignIn.Admin, "GET", "/Home/Dashboard2")));
            var dashboard = SignIn.User("Admin");
            // A fresh Admin user renamed to DashboardAdmin is expected to get Dashboard2 rendered
            // with six panels.
            Rows.Exec("UPDATE aspnetusers SET username = 'DashboardAdmin' WHERE id = @dashboard", new { dashboard });
            StringAssert.Contains("Panels shown: 6", SignIn.As(dashboard, "GET", "/Home/Dashboard2").Body);
        }

        [Test]
        public void AvailableOrdersChartCountsOpenOrdersAndBacklog()
        {
            // Reads the AvailableOrders chart as a JSON array of name/value entries and returns
            // the value for one name. First throws if that name is missing.
            Func<string, int> value = n => (int)JArray.Parse(Get("/Home/Chart?name=AvailableOrders").Body).First(g => (string)g["name"] == n)["value"];
            int total = value("Total"), backlog = value("Backlog");
            // Of the three orders, the two with orderstatus 0 should add to Total, and only the
            // one whose ship date is two days past should add to Backlog. The status 2 order adds
            // to neither, so a Total of 10 and a Backlog of 4 should become 12 and 5.
            Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("CH"), shipdatetime = DateTime.Now.AddDays(-2), orderstatus = 0 });
            Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("CH"), shipdatetime = DateTime.Now.AddDays(2), orderstatus = 0 });
            Rows.Insert("orderheaders", new { ordernumber = Rows.Unique("CH"), shipdatetime = DateTime.Now.AddDays(-2), orderstatus = 2 });
            Assert.AreEqual(total + 2, value("Total"));
            Assert.AreEqual(backlog + 1, value("Backlog"));
        }

        [Test]
        public void ReceivingChartCountsTodaysReceiptsAndPutAwaysInTheirHour()
        {
            // Timezone is UTC only inside the block; disposing the result writes the old value
            // back.
            using (Rows.Settings(new { timezone = "UTC" }))
            {
                // The category label uses the test process's current hour, e.g. Hour: 14.
                var hour = "Hour: " + DateTime.Now.Hour;
                // Sums numericValue over every point of the given group in that hour's category,
                // so several points for the same hour are added together.
                Func<string, int> value = g => JArray.Parse(Get("/Home/Chart?name=RecivingPutaways").Body).Where(p => (string)p["group"] == g && (string)p["category"] == hour).Sum(p => (int)p["numericValue"]);
                int received = value("Received"), stored = value("Stored");
                // Two receive completions and one put-away completion, all stamped now, should
                // raise Received by 2 and Stored by 1.
                foreach (var type in new[] { HistoryLogRecordType.PoRecieveComplete, HistoryLogRecordType.PoRecieveComplete, HistoryLogRecordType.PoPutawayComplete })
                    Rows.Insert("historylogs", new { type = (int)type, recorddatetime = DateTime.Now, datetime1 = DateTime.Now });
                Assert.AreEqual(received + 2, value("Received"));
                Assert.AreEqual(stored + 1, value("Stored"));
            }
        }

        [Test]
        public void EveryChartSourceAnswersJson()
        {
            // Seeds one history log of each listed type so the sources that read these types have
            // a row from today.
            foreach (var type in new[] { HistoryLogRecordType.PickComplete, HistoryLogRecordType.MoveComplete, HistoryLogRecordType.PutComplete, HistoryLogRecordType.OrderCreated, HistoryLogRecordType.OrderComplete })
                Rows.Insert("historylogs", new { type = (int)type, recorddatetime = DateTime.Now, datetime1 = DateTime.Now, ordernumber = Rows.Unique("HL") });
            // Every name of the Source enum is requested, with custom1 set to PickComplete^Picks
            // (%5E is ^) and custom4 set to Week. Only status 200 and a body opening with [ are
            // checked, not the values.
            foreach (var name in Enum.GetNames(typeof(Source)))
            {
                var r = Get("/Home/Chart?name=" + name + "&custom1=PickComplete%5EPicks&custom4=Week");
                Assert.AreEqual(200, r.Status, name + r.Body);
                StringAssert.StartsWith("[", r.Body, name);
            }
        }

        [Test]
        public void ChartSettingsAreAddedThenUpdatedBySequence()
        {
            var dashboard = SignIn.User("Admin");
            Rows.Exec("UPDATE aspnetusers SET username = 'DashboardAdmin' WHERE id = @dashboard", new { dashboard });
            // Both saves use ChartSequence 5, so the second save is expected to update the first
            // row instead of adding one.
            Func<string, string> form = title => "data[0].ChartSequence=5&data[0].Title=" + title + "&data[0].Source=PicksTodayUser&data[0].ChartType=pieChart&data[0].RefreshTime=30";
            Rows.PostForm("/Home/Dashboard2", "/Home/SaveChartSettings", form("Picks"), dashboard);
            Rows.PostForm("/Home/Dashboard2", "/Home/SaveChartSettings", form("Picks2"), dashboard);
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM chartsettings WHERE chartsequence = 5"));
            // pieChart is expected to be stored as charttype 3.
            Assert.AreEqual("Picks2", Rows.Scalar("SELECT title FROM chartsettings WHERE chartsequence = 5 AND refreshtime = 30 AND charttype = 3"));
            // Rows.Post sends no anti-forgery token or cookie, so this save is expected to change
            // nothing.
            Rows.Post("/Home/SaveChartSettings", form("Forged"), dashboard);
            Assert.AreEqual("Picks2", Rows.Scalar("SELECT title FROM chartsettings WHERE chartsequence = 5"));
        }

        [Test]
        public void MigrateRunsForEverySite()
        {
            Assert.AreEqual("/?Message=Migration run for all sites", Location(Get("/Home/Migrate")));
        }

        [Test]
        public void SettingsRefuseInventoryAllocationWithoutTrackedInventory()
        {
            // Starts from the live settings row so that only the two columns set below differ from
            // what is stored.
            var row = Row("SELECT * FROM appsettings");
            row["trackinventory"] = false;
            row["allocationmethod"] = 3;
            // Allocation method 3 with tracking off is expected to redirect with an error and
            // leave the stored method unchanged.
            StringAssert.Contains("error=Cannot use inventory-based allocation", Location(Rows.Post("/AppSettings/Edit", Form(row), Web.Admin)));
            Assert.AreNotEqual(3, Rows.Scalar("SELECT allocationmethod FROM appsettings"));
        }

        [Test]
        public void SettingsAreSavedWithTheirRules()
        {
            var row = Row("SELECT * FROM appsettings");
            // Keeps the four columns this test changes so that finally can write them back even
            // when an assertion fails.
            var saved = new { t = row["trackinventory"], r = row["reportinventoryquantities"], s = row["storeinventoryrecords"], p = row["reportpagesize"] };
            try
            {
                // Set on every group so the save can be seen clearing it.
                Rows.Exec("UPDATE groups SET cyclecountdisplaycase = true");
                row["trackinventory"] = true;
                row["reportinventoryquantities"] = false;
                row["storeinventoryrecords"] = false;
                row["multipleuom"] = false;
                row["reportpagesize"] = 23;
                Assert.AreEqual("/AppSettings/Edit?success=Settings Saved", Location(Rows.Post("/AppSettings/Edit", Form(row), Web.Admin)));
                // Both inventory flags were posted false, but with trackinventory true they are
                // expected to be stored true, and cyclecountdisplaycase is expected to be cleared
                // on every group.
                Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM appsettings WHERE reportpagesize = 23 AND reportinventoryquantities AND storeinventoryrecords"));
                Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM groups WHERE cyclecountdisplaycase"));
            }
            finally
            {
                // Runs on success and failure alike, using the values captured before the try.
                Rows.Exec("UPDATE appsettings SET trackinventory = @t, reportinventoryquantities = @r, storeinventoryrecords = @s, reportpagesize = @p", saved);
            }
        }

        [Test]
        public void CustomLabelsAreCreatedListedEditedAndDeleted()
        {
            // The create pages are expected to name their inputs as the field type plus a slot
            // number, e.g. OrderHeader+5 and ItemMaster+4.
            StringAssert.Contains("name=\"OrderHeader+5\"", Get("/AppSettings/CreateOrderLabel").Body);
            StringAssert.Contains("name=\"ItemMaster+4\"", Get("/AppSettings/CreateItemLabel").Body);
            StringAssert.Contains("Custom Labels", Get("/AppSettings/CustomLabels").Body);
            // %2B keeps the plus sign literal in the field name. An OrderHeader label is expected
            // as fieldtype 0 and an ItemMaster label as fieldtype 2, with the slot number stored
            // in field.
            Assert.AreEqual("/AppSettings/CustomLabels", Location(Rows.Post("/AppSettings/CreateOrderLabel", "OrderHeader%2B3=Ship%20note")));
            Rows.Post("/AppSettings/CreateItemLabel", "ItemMaster%2B2=Bin");
            var id = Convert.ToInt32(Rows.Scalar("SELECT id FROM customfieldlabels WHERE fieldtype = 0 AND field = 3 AND displayname = 'Ship note'"));
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM customfieldlabels WHERE fieldtype = 2 AND field = 2 AND displayname = 'Bin'"));

            var labels = JArray.Parse(Get("/AppSettings/GetCustomLabels").Body);
            // Slot 3 is expected to be listed as CustomField3.
            Assert.AreEqual("CustomField3", (string)labels.First(l => (int)l["Id"] == id)["Field"]);

            // The edit redirects to a page that should show the new display name, and the test
            // follows that Location with a GET.
            var to = Location(Rows.Post("/AppSettings/EditLabel/" + id, "Id=" + id + "&FieldType=OrderHeader&Field=3&DisplayName=Route"));
            StringAssert.Contains("value=\"Route\"", Get(to).Body);
            // A plain GET of DeleteLabel must not delete anything. The count stays 1 until the
            // POST with a token below.
            Get("/AppSettings/DeleteLabel/" + id);
            Assert.AreEqual(1L, Rows.Scalar("SELECT count(*) FROM customfieldlabels WHERE id = @id", new { id }));
            Assert.AreEqual("/AppSettings/CustomLabels", Location(Rows.PostForm("/AppSettings/EditLabel/" + id, "/AppSettings/DeleteLabel/" + id, "id=" + id)));
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM customfieldlabels WHERE id = @id", new { id }));
        }

        [Test]
        public void ColorsAreShownAndSaved()
        {
            StringAssert.Contains("name=\"C10-txt\"", Get("/AppSettings/ColorConfiguration").Body);
            // Builds pairs C1 to C10. Each background is # plus i padded to six digits, so C7 gets
            // #000007, and every text color is #ffffff.
            var form = string.Join("&", Enumerable.Range(1, 10).Select(i => "C" + i + "-bgcolor=%23" + i.ToString("000000") + "&C" + i + "-txt=%23ffffff"));
            Assert.AreEqual("/AppSettings/ColorConfiguration", Location(Rows.Post("/AppSettings/SaveColorConfiguration", form)));
            // Only C7 carries #000007, so C7 is expected to be stored as color 6.
            Assert.AreEqual("#000007", Rows.Scalar("SELECT colorcode FROM colorconfigs WHERE color = 6 AND textcolorcode = '#ffffff'"));
        }
    }
}
