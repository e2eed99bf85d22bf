/*
 * Sends requests without the licence-gate bypass the other fixtures use, so the program runs as it
 * does with no valid licence stored. Location asserts a 302 and returns the decoded Location
 * header, so expectations can be written with plain spaces.
 */
using System;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    /// <summary>The licence gate and the licence page, through the program with the gate in force.</summary>
    [TestFixture]
    public class LicenseTests
    {
        static string Location(WebResponse r)
        {
            Assert.AreEqual(302, r.Status, r.Body);
            return Uri.UnescapeDataString(r.Header("Location"));
        }

        [Test]
        public void GatedPagesRedirectToTheLicensePage()
        {
            Assert.AreEqual("/License", Location(Web.Send("GET", "/")));
            Assert.AreEqual("/License", Location(Web.Send("GET", "/Area/Index")));
        }

        [Test]
        public void LicensePageSaysNoValidLicenseIsFound()
        {
            var r = Web.Send("GET", "/License");
            Assert.AreEqual(200, r.Status, r.Body);
            StringAssert.Contains("No valid license found", r.Body);
            StringAssert.Contains("name=\"licenseCode\"", r.Body);
        }

        [Test]
        public void AnEnteredCodeIsRefusedAndNotSaved()
        {
            // A made-up code is refused: the error travels in the redirect query, is shown on the
            // page it leads to, and no appsettings row holds the code.
            var to = Location(Web.Send("GET", "/License/Edit?licenseCode=AAAA-BBBB-CCCC"));
            StringAssert.Contains("error=License code not valid", to);
            StringAssert.Contains("License code not valid", Web.Send("GET", to).Body);
            Assert.AreEqual(0L, Rows.Scalar("SELECT count(*) FROM appsettings WHERE licensecode = 'AAAA-BBBB-CCCC'"));
        }

        [Test]
        public void ClearingIsRefusedWithoutAValidLicense()
        {
            StringAssert.Contains("error=License is not valid", Location(Web.Send("GET", "/License/ClearLicense")));
        }

        [Test]
        public void DatabaseMaintenanceIsOutsideTheGate()
        {
            var r = Web.Send("GET", "/DatabaseMaintenance");
            Assert.AreEqual(200, r.Status, r.Body);
            StringAssert.Contains("Upgrade database", r.Body);
            // The maintenance page answers 200 without a licence, and its downgrade action
            // redirects to the site root.
            Assert.AreEqual("/", Location(Web.Send("GET", "/DatabaseMaintenance/DowngradeDatabase")));
        }

        [Test]
        public void UpgradeDatabaseRunsTheSeedAgain()
        {
            // Emptying colorconfigs shows that upgrading re-seeds it: 10 rows must be back
            // afterwards.
            Rows.Exec("DELETE FROM colorconfigs");
            Assert.AreEqual("/", Location(Web.Send("GET", "/DatabaseMaintenance/UpgradeDatabase")));
            Assert.AreEqual(10L, Rows.Scalar("SELECT count(*) FROM colorconfigs"));
        }
    }
}
