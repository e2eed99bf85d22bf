/*
 * Decodes base64 content from the request and returns it as a download with the given content type
 * and file name.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace TabletDirector.Controllers
{
  public class ExportController : Controller
  {
    // GET: Export Media
    public ActionResult Index(String contentType, String base64, string fileName)
    {
      byte[] mediaFile = Convert.FromBase64String(base64);
      // Blocks MIME sniffing and sandboxes the response if it is rendered.
      Response.AddHeader("X-Content-Type-Options", "nosniff");
      Response.AddHeader("Content-Security-Policy", "sandbox");
      return File(mediaFile, contentType, fileName);
    }
  }
}
