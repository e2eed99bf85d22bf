/*
 * Lists the names of image files under ~/ItemImages in a subfolder named after the request host,
 * so each host sees only its own folder.
 */
using Microsoft.AspNet.Identity;
using System.IO;
using System.Web.Mvc;

namespace TabletDirector.Controllers
{
    public class ImagesController : Controller
    {
        public ActionResult Index()
        {
            var SubFolder = HttpContext.Request.Url.Host;

            string ImagePath = Server.MapPath("~/ItemImages") + Path.DirectorySeparatorChar + SubFolder;

            ViewBag.Host = SubFolder;

            // When the folder is missing, ViewBag.files is never set, so the view gets null and
            // not an empty list.
            if (Directory.Exists(ImagePath))
            {
                string[] fileEntries = Directory.GetFiles(ImagePath);
                var files = new System.Collections.Generic.List<string>();

                foreach (string fileName in fileEntries)
                {
                    files.Add(Path.GetFileName(fileName));
                }
                ViewBag.files = files;
            }

            return View();
        }
    }
}
