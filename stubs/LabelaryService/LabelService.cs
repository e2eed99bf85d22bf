// Stands in for the label-rendering web service PrinterController.ShowPdf posts ZPL to: it does not render
// labels, it answers each POST with a PDF (made with PdfPig) that lists the posted label text line by line.
// Run: mono LabelaryService.exe http://127.0.0.1:PORT/
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace LabelaryService
{
    public static class LabelService
    {
        public static void Main(string[] args)
        {
            Start(args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    string label;
                    using (var reader = new StreamReader(context.Request.InputStream)) label = reader.ReadToEnd();
                    // Every request is answered alike whatever its path, method or Accept header,
                    // while Labelary's API reads print density, label size and index from the URL
                    // path and the output format from the Accept header.
                    var pdf = Pdf(label);
                    context.Response.ContentType = "application/pdf";
                    context.Response.ContentLength64 = pdf.Length;
                    context.Response.OutputStream.Write(pdf, 0, pdf.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static byte[] Pdf(string label)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Courier);
            var page = builder.AddPage(PageSize.Letter);
            double y = 750;
            foreach (var line in label.Split('\n').Select(l => l.TrimEnd('\r')).Take(50))
            {
                page.AddText(new string(line.Select(c => c < ' ' || c > '~' ? '?' : c).ToArray()), 10, new PdfPoint(30, y), font);
                y -= 14;
            }
            return builder.Build();
        }
    }
}
