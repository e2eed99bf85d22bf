/*
 * MVC page that shows one purchase order for editing, open only to logged-in users and guarded by
 * RolePermission on Edit. Its database context comes from the container and is disposed along with
 * the controller.
 */
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using TabletDirector.Filters;
using TabletDirector.Models;

namespace TabletDirector.Controllers
{
    /// <summary>
    /// The purchase order page that the PO line actions return to: the PO and its lines.
    /// </summary>
    [Authorize]
    public class PoHeaderController : Controller
    {
        private DataContext Db { get; set; }

        public PoHeaderController(DataContext _Db)
        {
            Db = _Db;
        }

        [RolePermission]
        public ActionResult Edit(int id = 0)
        {
            // The vendor, each line's item and each line's receipts are loaded eagerly with the
            // header. An unknown id, or the default of 0, gives a 404.
            var poHeader = Db.PoHeaders.Include(po => po.Vendor)
                .Include(po => po.PoDetails.Select(pod => pod.ItemMaster))
                .Include(po => po.PoDetails.Select(pod => pod.PoDetailReceipts))
                .FirstOrDefault(po => po.Id == id);
            if (poHeader == null)
            {
                return HttpNotFound();
            }
            return View(poHeader);
        }

        protected override void Dispose(bool disposing)
        {
            Db.Dispose();
            base.Dispose(disposing);
        }
    }
}
