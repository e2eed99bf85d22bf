/*
 * Serves the vendor list, create, edit and delete pages against a per-site database chosen from
 * the request's host name. The constructor finds the site record in the master database and opens
 * Db on that site's connection string. Each action asks the security service for the current
 * user's level on the "VENDOR" area and the action's name. The create and edit posts write only
 * when that level is Edit. Db lives as long as the controller and is disposed with it.
 */
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using TabletDirector.Filters;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;
using System.Configuration;

namespace TabletDirector.Controllers
{
    public class VendorController : Controller
    {
        private DataContext Db { get; set; }
        private ISecurity SecurityService { get; set; }

        public VendorController(DataContext _Db, ISecurity security)
        {
            var host = System.Web.HttpContext.Current.Request.Url.Host;
            var masterDb = new MasterDataContext();
            Site site;
            // With more than one site registered, the host must equal a stored HostName exactly.
            // With a single site, any host maps to it.
            if (masterDb.Sites.Count() > 1)
            {
                site = masterDb.Sites.FirstOrDefault(s => s.HostName == host);
                if (site == null) // the master records aren't populated for this site
                {
                    // Ends the request with a 500 status and no body. CompleteRequest skips the
                    // rest of the pipeline.
                    System.Web.HttpContext.Current.Response.StatusCode = (int)System.Net.HttpStatusCode.InternalServerError;
                    System.Web.HttpContext.Current.Response.StatusDescription = $"This site [{host}] is not yet setup.  Contact your support administrator.";
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = masterDb.Sites.FirstOrDefault();
            }

            if (site.IsStandalone)
            {
                // For a standalone site, the "DataContext" entry from the config file replaces the
                // stored connection string. The change is made in memory only, since masterDb is
                // never saved here.
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            Db = new DataContext(site.ConnectionString);
            SecurityService = security;
        }

        [RolePermission]
        public ViewResult Index()
        {
            // CanEdit only tells the view whether to offer editing. The vendor list is loaded
            // whatever level is found.
            var canEdit = false;

            var user = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(user, "VENDOR", "INDEX") == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            var vendors = Db.Vendors.ToList();
            return View(vendors);
        }

        //
        // GET: /Vendor/Create

        [RolePermission]
        public ActionResult Create()
        {
            var canEdit = false;
            var user = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(user, "VENDOR", "CREATE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            // Users below Edit level are sent to the error page before an empty Vendor form is
            // built.
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            var vendor = new Vendor();
            return View(vendor);
        }

        //
        // POST: /Vendor/Create

        [HttpPost]
        [RolePermission]
        public ActionResult Create(Vendor vendor)
        {
            // The check is repeated on post, so sending the form without first opening the GET
            // page still needs Edit level.
            if (SecurityService.GetSecurityLevel(User.Identity.GetUserId(), "VENDOR", "CREATE") != SecurityLevel.Edit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            // When validation fails, the same form is shown again with the posted values and model
            // errors.
            if (ModelState.IsValid)
            {
                Db.Vendors.Add(vendor);
                Db.SaveChanges();
                return RedirectToAction("Index");
            }

            return View(vendor);
        }

        //
        // GET: /Vendor/Edit/5

        [RolePermission]
        public ActionResult Edit(int id)
        {
            var vendor = Db.Vendors.Find(id);

            var canEdit = false;
            var user = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(user, "VENDOR", "EDIT") == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            return View(vendor);
        }

        //
        // POST: /Vendor/Edit/5

        [HttpPost]
        [RolePermission]
        public ActionResult Edit(Vendor vendor)
        {
            if (SecurityService.GetSecurityLevel(User.Identity.GetUserId(), "VENDOR", "EDIT") != SecurityLevel.Edit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to edit item");
            }

            if (ModelState.IsValid)
            {
                // A name counts as a duplicate only on another vendor's row. Excluding the
                // vendor's own Id lets an unchanged name save.
                if (Db.Vendors.Any(b => b.VendorName == vendor.VendorName && b.Id != vendor.Id))
                {
                    ModelState.AddModelError("ErrorMessage", "An Vendor with the same name already exists");
                    return View(vendor);
                }

                // Marking the detached posted vendor as Modified makes SaveChanges update its row
                // from the posted values without loading it first.
                Db.Entry(vendor).State = EntityState.Modified;
                Db.SaveChanges();
                // After saving, the user returns to the same vendor's edit page rather than the
                // list.
                return RedirectToAction("Edit", new { vendor.Id });
            }

            return View(vendor);
        }

        //
        // GET: /Vendor/Delete/5

        [RolePermission]
        public ActionResult Delete(int id)
        {
            var vendor = Db.Vendors.Find(id);
            return View(vendor);
        }

        //
        // POST: /Vendor/Delete/5

        [HttpPost, ActionName("Delete")]
        [RolePermission]
        public ActionResult DeleteConfirmed(int id)
        {
            var vendor = Db.Vendors.Find(id);

            // Order headers, PO headers and groups have their vendor reference cleared before
            // removal, so those rows survive without a vendor. Each collection is copied with
            // ToList first because clearing a reference can change the collection being looped
            // over.
            vendor.OrderHeaders.ToList().ForEach(oh => oh.Vendor = null);
            vendor.PoHeaders.ToList().ForEach(po => po.Vendor = null);
            vendor.Groups.ToList().ForEach(grp => grp.Vendor = null);

            Db.Vendors.Remove(vendor);
            Db.SaveChanges();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Disposing the controller also disposes the per-site DataContext created in the
        /// constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Db.Dispose();
            base.Dispose(disposing);
        }
    }
}
