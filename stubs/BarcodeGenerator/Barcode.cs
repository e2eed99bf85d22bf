// Stand-in for the barcode generator library of namespace br.com.arcnet.barcodegenerator (not served here):
// the Code 128 image the device API sends as base64; ZXing.Net draws the bars.
using System.Drawing.Imaging;
using System.IO;
using ZXing;

namespace br.com.arcnet.barcodegenerator
{
    public enum TypeBarcode { Code128 }

    public enum SaveTypes { PNG }

    public class Barcode
    {
        private System.Drawing.Bitmap image;

        public Barcode(string data, TypeBarcode type)
        {
            Encode(type, data);
        }

        public void Encode(TypeBarcode type, string data)
        {
            var writer = new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = { Height = 80, Margin = 10 } };
            image = writer.Write(data);
        }

        public void SaveImage(Stream stream, SaveTypes type)
        {
            image.Save(stream, ImageFormat.Png);
        }
    }
}
