/*
 * NUnit test checking that QRCodeBuilder turns one fixed text into an exact expected string; its
 * setup and teardown hooks do nothing.
 */
using BarCodeGenerator;
using NSubstitute;
using NUnit.Framework;

namespace TabletDirector.UnitTests
{
    [TestFixture]
    public class QRCodeTests
    {
        [SetUp]
        public void MyTestInitialize()
        {
        }
        [TearDown]
        public void MyTestCleanup()
        {
        }
        [Test]
        public void QRCode_Generation()
        {
            var qrcode = new QRCodeBuilder();
            string expected = "Ny4wMy4xMy41MyAxNS4wNi4xNS4xNzhOWTAwMC5FMDMwMS41MzEwMjQ=";
            string expected2 = "Ny4wMy4xMy41MyAxNS4wNi4xNS4xNzhOWTAwMC5FMDMwMS41MzEwMjQ=";
            // Both assertions compare against the same literal, so the output must match it
            // character for character.
            var actual = qrcode.GenerateQRCodeFromText("7.03.13.53 15.06.15.178NY000.E0301.531024");
            Assert.AreEqual(expected, actual,"invalid againsts current code");
            Assert.AreEqual(expected2, actual, "invalid");
        }
    }
}
