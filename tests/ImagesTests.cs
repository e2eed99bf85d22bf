/*
 * Posts a hand-built multipart upload and checks that the program redirects to the images page,
 * writes the file's bytes under the ItemImages folder of the web root, and lists the file name on
 * the images index.
 */
using System.Collections.Generic;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    [TestFixture]
    public class ImagesTests
    {
        [Test]
        public void AnUploadedImageIsListed()
        {
            var name = Rows.Unique("pic") + ".png";
            // The body holds one form-data part named files, delimited by the boundary XyZ that
            // the Content-Type header below declares.
            var body = "--XyZ\r\nContent-Disposition: form-data; name=\"files\"; filename=\"" + name + "\"\r\nContent-Type: image/png\r\n\r\nPNGDATA\r\n--XyZ--\r\n";
            var r = Web.Send("POST", "/Upload/Upload", body, new Dictionary<string, string> { { "Content-Type", "multipart/form-data; boundary=XyZ" } }, true);
            StringAssert.EndsWith("/Images", Rows.Redirect(r));
            Assert.AreEqual("PNGDATA", System.IO.File.ReadAllText(System.IO.Path.Combine(Web.Root, "ItemImages", "localhost", name)));
            StringAssert.Contains(name, Web.Send("GET", "/Images/Index", withoutLicenseGate: true).Body);
        }
    }
}
