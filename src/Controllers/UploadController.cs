/*
 * Saves posted files into a subfolder of ItemImages named after the request's host, then redirects
 * to the Images index on every path. IsInFolder checks that the host folder sits directly inside
 * ItemImages and that each file sits directly inside the host folder. A failed host check stops
 * the whole upload, and a failed file check skips only that file. When a name clashes, five
 * characters of a new GUID are added before the extension.
 */
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace TabletDirector.Controllers
{
    public class UploadController : Controller
    {
        public ActionResult Upload(IEnumerable<HttpPostedFileBase> files)
        {
            if (files == null)
                return RedirectToAction("Index", "Images");

            var hostString = HttpContext.Request.Url.Host;
            var uploadFolder =  Server.MapPath("~/ItemImages");
            var savePath = uploadFolder + Path.DirectorySeparatorChar + hostString;

            // A host that resolves outside ItemImages, such as one containing a separator, ends
            // the request before anything is created.
            if (!IsInFolder(savePath, uploadFolder))
                return RedirectToAction("Index", "Images");

            if (!Directory.Exists(savePath))
                Directory.CreateDirectory(savePath);

            foreach (var upload in files)
            {
                if (upload == null)
                    continue;
                var name = Path.GetFileName(upload.FileName);
                var filePath = savePath + Path.DirectorySeparatorChar + name;
                // Path.GetFileName drops client directory parts, but a name like ".." still
                // resolves outside savePath and is skipped.
                if (!IsInFolder(filePath, savePath))
                    continue;
                if (System.IO.File.Exists(filePath))
                {
                    string fileName = System.IO.Path.GetFileNameWithoutExtension(name);
                    // For example, "photo.jpg" becomes "photo" plus the first five GUID characters
                    // plus ".jpg", and this new path is not checked for existence.
                    fileName += System.Guid.NewGuid().ToString().Substring(0, 5);                    
                    filePath = uploadFolder + Path.DirectorySeparatorChar + hostString + Path.DirectorySeparatorChar + fileName + System.IO.Path.GetExtension(name);
                    upload.SaveAs(filePath);
                }
                else
                {
                    upload.SaveAs(filePath);
                }
            }

            return RedirectToAction("Index", "Images");
        }

        /// <summary>
        /// Returns true only when the normalized parent directory of path equals folder, ignoring
        /// case and trailing separators, so files in deeper subfolders fail too.
        /// </summary>
        private static bool IsInFolder(string path, string folder)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            var baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
            return string.Equals(dir, baseDir, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
