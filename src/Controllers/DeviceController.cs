/*
 * Manages device records through MVC actions for listing, search suggestions, create, edit, delete
 * and clearing stored MAC addresses. The constructor chooses a per-site database by matching the
 * request host name against the master site list, and every action then reads and writes through
 * that context. Changes require the Edit level from SecurityService for the "DEVICE" area and an
 * action key. Creation is capped by the license's user count when the license sets one.
 */
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web;
using TabletDirector.LocalServices;
using Microsoft.AspNet.Identity;
using LogicNP.CryptoLicensing;
using TabletDirector.Filters;
using TabletDirector.Services;

namespace TabletDirector.Controllers
{
    public class DeviceController : Controller
    {
        private DataContext Db { get; set; }
        private ILoggerService Logger { get; set; }
        private LicenseService LicenseService { get; set; }
        private ISecurity SecurityService { get; set; }

        /// <summary>
        /// The injected _Db is not assigned; Db is built from the chosen site's connection string
        /// instead. If the host has no matching site, the response is ended with status 500 and the
        /// constructor returns before Db, LicenseService and SecurityService are set.
        /// </summary>
        public DeviceController(ILoggerService logger, DataContext _Db, LicenseService licenseService, ISecurity security)
        {
            {
                Logger = logger;
                var hostName = System.Web.HttpContext.Current.Request.Url.Host;
                var masterDb = new MasterDataContext();
                Models.DatabaseModels.Site site;
                // With two sites registered, a request whose host matches neither gets the 500
                // response below.
                if (masterDb.Sites.Count() > 1)
                {
                    site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);
                    if (site == null)
                    {
                        System.Web.HttpContext.Current.Response.StatusCode = 500;
                        System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                        System.Web.HttpContext.Current.Response.SuppressContent = true;
                        System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                        return;
                    }
                }
                else
                {
                    // With a single site registered, the host name is not compared at all.
                    site = masterDb.Sites.FirstOrDefault();
                }
                // Standalone sites use this application's own "DataContext" connection string
                // rather than the stored one; only the loaded entity is changed, nothing is saved
                // to the master database.
                if (site.IsStandalone)
                {
                    site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
                }
                Db = new DataContext(site.ConnectionString);
            }

            LicenseService = licenseService;
            SecurityService = security;
        }

        [RolePermission]
        public ViewResult Index()
        {
            CryptoLicense cryptoLicense = LicenseService.License;
            // MaxDevices is set only when the license limits users, so the view must handle it
            // being absent.
            if(cryptoLicense.HasNumberOfUsers)
                ViewBag.MaxDevices = cryptoLicense.NumberOfUsers;
            bool CanEdit = false;
            var userId = HttpContext.User.Identity.GetUserId();
            // Edit rights for the list come from the "INDEX" key, not "EDIT".
            if (SecurityService.GetSecurityLevel(userId, "DEVICE", "INDEX") == SecurityLevel.Edit)
            {
                CanEdit = true;
            }
            ViewBag.CanEdit = CanEdit;
            return View(Db.Devices.ToList());
        }

        public ActionResult ClearKeys()
        {
            var userId = HttpContext.User.Identity.GetUserId();
            // Uses the same "INDEX" key as the list page's CanEdit flag.
            if (SecurityService.GetSecurityLevel(userId, "DEVICE", "INDEX") != SecurityLevel.Edit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to edit item");
            }
            // Every device is loaded and its MacAddress cleared, including any developer device,
            // and one SaveChanges commits them all.
            foreach (var device in Db.Devices.ToList())
            {
                device.MacAddress = null;
            }
            Db.SaveChanges();

            return RedirectToAction("Index");
        }

        public ActionResult Suggest(string term)
        {
            // Matches name or key case-insensitively; Take(10) runs before OrderBy, so ten matches
            // are picked first and only those ten are sorted by name.
            var locations = (from l in Db.Devices
                             where l.Name.ToLower().Contains(term.ToLower())
                                || l.DeviceKey.ToLower().Contains(term.ToLower())
                             select l).Take(10).OrderBy(l => l.Name);
            // Shaped as id/label pairs for an autocomplete widget; GET is allowed for the JSON
            // result.
            var model = from l in locations
                        select new
                        {
                            id = l.Id,
                            label = l.Name
                        };
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        //
        // GET: /Device/Create
        [RolePermission]
        public ActionResult Create()
        {
            bool CanEdit = false;
            var userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "DEVICE", "CREATE") == SecurityLevel.Edit)
            {
                CanEdit = true;
            }
            ViewBag.CanEdit = CanEdit;
            // Without Edit rights the form is never shown.
            if (!CanEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }
            return View();
        }

        // POST: /Device/Create
        [HttpPost]
        public ActionResult Create(Device device)
        {
            var userId = HttpContext.User.Identity.GetUserId();
            // The permission is checked again on post.
            if (SecurityService.GetSecurityLevel(userId, "DEVICE", "CREATE") != SecurityLevel.Edit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }
            // For example, a license for 5 users with 5 devices already stored sends the user back
            // to Index with an alert, and nothing is added.
            if (LicenseService.License.HasNumberOfUsers && Db.Devices.Count() >= LicenseService.License.NumberOfUsers)
            {
                return RedirectToAction("Index", new { alertError = "Max # of devices reached for current license" });
            }
            // Invalid input redisplays the form with its errors.
            if (ModelState.IsValid)
            {
                Db.Devices.Add(device);
                Db.SaveChanges();

                return RedirectToAction("Index");
            }

            return View(device);
        }

        //
        // GET: /Device/Edit/5
        [RolePermission]
        public ActionResult Edit(int id)
        {
            // Find returns null for an unknown id, and the view then receives null.
            var device = Db.Devices.Find(id);
            bool CanEdit = false;
            var userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "DEVICE", "EDIT") == SecurityLevel.Edit)
            {
                CanEdit = true;
            }
            ViewBag.CanEdit = CanEdit;
            return View(device);
        }

        //
        // POST: /Device/Edit/5
        [HttpPost]
        public ActionResult Edit(Device device)
        {
            bool CanEdit = false;
            var userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "DEVICE", "EDIT") == SecurityLevel.Edit)
            {
                CanEdit = true;
            }
            ViewBag.CanEdit = CanEdit;
            if (!CanEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to edit item");
            }
            if (ModelState.IsValid)
            {
                //ensure Device Name is unique
                if (Db.Devices.Any(b => b.Name == device.Name && b.Id != device.Id))
                {
                    ModelState.AddModelError("ErrorMessage", "An Device with the same name already exists");
                    return View(device);
                }
                // The check is against the posted MacAddress value, so a developer device is
                // refused only if the form sends that marker back.
                if (device.MacAddress == "DEVELOPER_DEVICE")
                {
                    ModelState.AddModelError("ErrorMessage", "Cannot edit Developer Device");
                    return View(device);
                }

                // Attaching the posted object as Modified overwrites all mapped columns with the
                // posted values, including any the form left empty.
                Db.Entry(device).State = System.Data.Entity.EntityState.Modified;
                Db.SaveChanges();
                // Redirects back to the edit page so the saved values are reloaded.
                return RedirectToAction("Edit", new { id = device.Id });
            }
            return View(device);
        }

        //
        // GET: /Device/Delete/5
        [RolePermission]
        public ActionResult Delete(int id)
        {
            // Shows the confirmation page; the record is removed only by the POST action.
            var device = Db.Devices.Find(id);
            return View(device);
        }

        //
        // POST: /Device/Delete/5

        [RolePermission]
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            // Order details pointing at this device have their DeviceId set to null before
            // removal, so they stay but lose the link; both changes go out in the single
            // SaveChanges.
            var device = Db.Devices.Find(id);

            //remove device from order details
            Db.OrderDetails.Where(od => od.DeviceId == id).ToList().ForEach(od => od.DeviceId = null);
            Db.Devices.Remove(device);
            Db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the per-site context that the constructor created.
            Db.Dispose();
            base.Dispose(disposing);
        }
    }
}
