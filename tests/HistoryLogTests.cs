/*
 * Checks that the history log page lists the record types and that GetHistory's JSON rows can be
 * narrowed by item number and by record type name.
 */
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    [TestFixture]
    public class HistoryLogTests
    {
        [Test]
        public void IndexOffersTheRecordTypes()
        {
            var r = Web.Send("GET", "/HistoryLog/Index", withoutLicenseGate: true);
            Assert.AreEqual(200, r.Status, r.Body);
            StringAssert.Contains("CycleCountComplete", r.Body);
        }

        [Test]
        public void GetHistoryFiltersByItemAndType()
        {
            var item = Rows.Unique("HIST");
            Rows.Insert("historylogs", new { type = 4, itemnumber = item, qty1 = "1", qty2 = "2", recorddatetime = System.DateTime.Now });
            Rows.Insert("historylogs", new { type = 19, itemnumber = item, recorddatetime = System.DateTime.Now });
            // Of the two rows for this item only one matches the upper-case type name, and it
            // comes back under its mixed-case name in Type1.
            var rows = JObject.Parse(Web.Send("GET", "/HistoryLog/GetHistory?item=" + item + "&type=CYCLECOUNTCOMPLETE", withoutLicenseGate: true).Body)["rows"];
            Assert.AreEqual(1, ((JArray)rows).Count);
            Assert.AreEqual("CycleCountComplete", (string)rows[0]["Type1"]);
        }
    }
}
