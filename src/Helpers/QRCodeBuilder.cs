using System;
using System.Text;

namespace BarCodeGenerator
{
    /// <summary>
    /// Builds the payload of a QR code: the text as UTF-8, Base64 encoded.
    /// </summary>
    public class QRCodeBuilder
    {
        public string GenerateQRCodeFromText(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
