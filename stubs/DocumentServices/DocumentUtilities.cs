// Stands in for DocumentServices' DocumentUtilities: Word (.docx) and HTML documents turned into PDF,
// the text read with DocumentFormat.OpenXml and the pages written with PdfPig.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace DocumentServices
{
    public class DocumentUtilities
    {
        public byte[] ConvertWordDocumentToPdf(byte[] document)
        {
            using (var stream = new MemoryStream(document))
            using (var word = WordprocessingDocument.Open(stream, false))
                return TextToPdf(word.MainDocumentPart.Document.Body.Descendants<Paragraph>().Select(p => p.InnerText));
        }

        public byte[] ConvertHtmlToPdfByteArray(string html)
        {
            var text = Regex.Replace(html, @"<(br|/p|/div|/tr|/li|/h\d)[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return TextToPdf(text.Split('\n').Select(l => l.Trim()));
        }

        /// <summary>
        /// This stub keeps only plain text: one 11-point Helvetica line per paragraph or HTML line,
        /// with no wrapping, formatting or images, and any character outside printable ASCII
        /// printed as '?'.
        /// </summary>
        public static byte[] TextToPdf(IEnumerable<string> lines)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder page = null;
            double y = 0;
            foreach (var line in lines)
            {
                if (page == null || y < 40)
                {
                    page = builder.AddPage(PageSize.Letter);
                    y = 750;
                }
                page.AddText(new string(line.Select(c => c < ' ' || c > '~' ? '?' : c).ToArray()), 11, new PdfPoint(40, y), font);
                y -= 14;
            }
            if (page == null) builder.AddPage(PageSize.Letter);
            return builder.Build();
        }
    }
}
