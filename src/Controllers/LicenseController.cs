/*
 * Lets anonymous callers view, set and clear the application license. The constructor finds the
 * site record for the request's host in the master database and opens a DataContext on that site's
 * connection. Index decides whether the edit form is offered. Edit validates and saves a license
 * code, then matches the AppSettings feature flags to the licensed features. ClearLicense removes
 * a license only while it is valid. Every action ends by redirecting to Index with a message or
 * error route value.
 */
namespace TabletDirector.Controllers
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using Filters;
    using LocalServices;
    using Microsoft.AspNet.Identity;
    using Microsoft.AspNet.Identity.EntityFramework;
    using Models;
    using Models.DatabaseModels;
    using Services;

    [AllowAnonymous]
    public class LicenseController : Controller
    {
        private ILoggerService Logger { get; set; }
        private LicenseService LicenseService { get; set; }
        private DataContext Db { get; set; }
        private ISecurity SecurityService { get; set; }

        public LicenseController(ILoggerService logger, DataContext _Db, LicenseService licenseService, ISecurity security)
        {
            {
                Logger = logger;
                var hostName = System.Web.HttpContext.Current.Request.Url.Host;
                var ctx = new MasterDataContext();

                Site sDetails;
                // With several sites, the host must match a site record; otherwise the request
                // ends with a 500 and the constructor returns before any of the remaining
                // properties are assigned.
                if (ctx.Sites.Count() > 1)
                {
                    sDetails = ctx.Sites.FirstOrDefault(s => s.HostName == hostName);
                    if (sDetails == null)
                    {
                        System.Web.HttpContext.Current.Response.StatusCode = 500;
                        System.Web.HttpContext.Current.Response.StatusDescription =
                            $"This site [{hostName}] is not yet setup.  Contact your support administrator.";
                        System.Web.HttpContext.Current.Response.SuppressContent = true;
                        System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                        return;
                    }
                }
                else
                {
                    // With a single site, it is used whatever the host name is.
                    sDetails = ctx.Sites.FirstOrDefault();
                }

                // Standalone sites ignore their stored connection string and use the web.config
                // "DataContext" entry; the change is only made on the in-memory Site object.
                if (sDetails.IsStandalone)
                {
                    sDetails.ConnectionString =
                        System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"]
                            .ConnectionString;
                }

                Db = new DataContext(sDetails.ConnectionString);
            }

            LicenseService = licenseService;
            SecurityService = security;
        }

        [RolePermission]
        public ActionResult Index()
        {
            ViewBag.EnabledFeatures = LicenseService.GetEnabledFeatures();
            Logger.Debug("Showing License/Index");

            var userStore = new UserStore<ApplicationUser>(new ApplicationDbContext());
            var freshGreenfield = false;

            // CanEdit is true in three cases: no one is signed in and no users exist yet, the user
            // has Edit on LICENSE/INDEX, or the level is None and the license in
            // HttpContext.Items["license"] is not OK. For example, an anonymous visitor on a site
            // with users and an expired license gets None, and because the status is not OK,
            // editing is allowed.
            var userId = HttpContext.User.Identity.GetUserId();
            var level = SecurityLevel.None;
            if (!string.IsNullOrEmpty(userId))
            {
                level = SecurityService.GetSecurityLevel(userId, "LICENSE", "INDEX");
            }
            else if (string.IsNullOrEmpty(userId) && !userStore.Users.Any())
            {
                freshGreenfield = true;
            }


            if (level == SecurityLevel.Edit)
            {
                freshGreenfield = true;
            }
            else if (level == SecurityLevel.None && ((LogicNP.CryptoLicensing.CryptoLicense)HttpContext.Items["license"]).Status != LogicNP.CryptoLicensing.LicenseStatus.OK)
            {
                freshGreenfield = true;
            }
            
            ViewBag.CanEdit = freshGreenfield;

            return View(LicenseService.License);
        }

        public ActionResult Edit(string licenseCode)
        {
            // Validation runs before saving, so an invalid code never reaches the database.
            if (!LicenseService.IsLicenseCodeValid(licenseCode))
            {
                return RedirectToAction("Index", new { error = "License code not valid"});
            }

            if (!LicenseService.SaveLicense(licenseCode))
            {
                return RedirectToAction("Index", new {error = "License code is valid, but could not save to database"});
            }
            // First() throws if the AppSettings table is empty, so one settings row is required.
            var appsettings = Db.AppSettings.First();
            appsettings.MultipleUOM = false; //Always start fresh.
            // The inventory flags are only turned on here and are never turned off when the module
            // is missing, while MultipleUOM always follows the Cases feature.
            if (LicenseService.IsFeatureEnabled(LicenseFeature.ModuleInventory))
            {
                // enable inventory
                appsettings.TrackInventory = true;
                appsettings.ReportInventoryQuantities = true;
                appsettings.StoreInventoryRecords = true;
            }
            if(LicenseService.IsFeatureEnabled(LicenseFeature.Cases))
            {
                // enable multiple uom's
                appsettings.MultipleUOM = true;
            }
            else
            {
                // turn off uom's
                appsettings.MultipleUOM = false;
            }
            Db.SaveChanges();
            // The info bar is cleared so the next page shows it fresh rather than a stale license
            // notice.
            TempData["LicenseInfo"] = null; //Clear the infobar

            return RedirectToAction("Index", new {message = "License updated"});
        }

        public ActionResult ClearLicense()
        {
            // Only a license whose status is OK is cleared, using the AppSettings stored in
            // HttpContext.Items["settings"].
            if (LicenseService.License.Status == LogicNP.CryptoLicensing.LicenseStatus.OK)
            {
                var settings = (AppSettings)HttpContext.Items["settings"];

                LicenseService.ClearLicense(settings);

                return RedirectToAction("Index", new { message = "License removed" });
            }
            else
            {
                return RedirectToAction("Index", new { error = "License is not valid" });
            }
        }
    }
}
