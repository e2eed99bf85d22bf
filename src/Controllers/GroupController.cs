/*
 * Serves the pages for listing, creating, editing and deleting groups, each backed by a per-site
 * database. The constructor picks the site from the request host name in a master database and
 * opens the data context for it. Every action then reads and writes through that context, which is
 * disposed with the controller. GET actions ask the security service for the user's level on the
 * matching GROUP action and tell the view whether it is Edit. POST actions reset the display-case
 * flags according to the MultipleUOM setting before validating and saving.
 */
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models;
using System.Linq;
using EntityFramework.Extensions;
using TabletDirector.LocalServices;
using TabletDirector.Filters;
using System;
using System.Web;
using Microsoft.AspNet.Identity;
using TabletDirector.Services;
using System.Collections.Generic;

namespace TabletDirector.Controllers
{

    public class GroupController : System.Web.Mvc.Controller
    {

        ILoggerService Logger { get; set; }
        DataContext Db { get; set; }
        LicenseService LicenseService { get; set; }
        ISecurity SecurityService { get; set; }

        /// <summary>
        /// Db is built from the connection string of the site resolved here, so which database a
        /// request uses depends only on the site lookup below.
        /// </summary>
        public GroupController(ILoggerService logger, DataContext _db, LicenseService licService, ISecurity security)
        {
            Logger = logger;

            string hostName = System.Web.HttpContext.Current.Request.Url.Host;
            MasterDataContext mdb = new MasterDataContext();
            Site site;
            // With several sites the host name must match one exactly. With a single site that
            // site is used whatever the host, e.g. a request to localhost still resolves to it.
            if (mdb.Sites.Count() > 1)
            {
                site = mdb.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {

                    // An unknown host ends the request with a 500 and the host name in the status
                    // text. The constructor returns before Db, LicenseService and SecurityService
                    // are set.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = String.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;  // Gets rid of IIS friendly error message.
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();

                    return;
                }
            }
            else
            {
                site = mdb.Sites.FirstOrDefault();
            }
            // Standalone sites use the DataContext entry from the application config instead of
            // their stored connection string. The change is only made to the in-memory site
            // object, since mdb is never saved.
            if (site.IsStandalone)
            {
                site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            Db = new DataContext(site.ConnectionString);

            LicenseService = licService;
            SecurityService = security;
        }
        

		[RolePermission]

        public System.Web.Mvc.ViewResult Index()
        {
            bool canEdit = false;
            string userId = User.Identity.GetUserId();
            // Only the Edit level counts; any lower level makes the list read-only in the view.
            if (SecurityService.GetSecurityLevel(userId, "GROUP", "INDEX") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;

            ViewBag.Settings = Db.AppSettings.First();

            return View(Db.Groups.Include("Users").ToList());
        }


		[RolePermission]

        public System.Web.Mvc.ActionResult Create()
        {
            bool canEdit = false;
            string userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "GROUP", "CREATE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            ViewBag.Settings = Db.AppSettings.First();
            // Unlike Index, Create refuses outright without Edit rights and passes the message to
            // the error page in the query string.
            if (!canEdit)
            {
                return new System.Web.Mvc.RedirectResult("~/Home/Error?alertError=" + "You do not have permission to create item");
            }

            ViewBag.VendorId = new System.Web.Mvc.SelectList(Db.Vendors.OrderBy(v => v.VendorName), "Id", "VendorName");
            ViewBag.EnabledFeatures = LicenseService.GetEnabledFeatures();
            return View();
        }


		[RolePermission]
		[System.Web.Mvc.HttpPost]
        public System.Web.Mvc.ActionResult Create(Group group)
        {
            // Settings are read from the request items rather than from Db, so whatever stores
            // them there must run before this action.
            var settings = (AppSettings)HttpContext.Items["settings"];
            // When multiple units of measure are off, the three display-case flags are forced to
            // false whatever the form posted.
            if (!settings.MultipleUOM)
            {
                group.CycleCountDisplayCase = false;
                group.ManageInventoryDisplayCase = false;
                group.ReplenishmentDisplayCase = false;
            }

            if (ModelState.IsValid)
            {
                Db.Groups.Add(group);
                Db.SaveChanges();
                return RedirectToAction("Index");
            }
            else
            {
                // When validation fails, the replenishment flag is set to follow the inventory
                // flag before the form is shown again. For example, inventory true and
                // replenishment false comes back as both true.
                group.ReplenishmentDisplayCase = group.ManageInventoryDisplayCase;
            }

            ViewBag.VendorId = new System.Web.Mvc.SelectList(Db.Vendors.OrderBy(v => v.VendorName), "Id", "VendorName");
            ViewBag.EnabledFeatures = LicenseService.GetEnabledFeatures();
            ViewBag.Settings = Db.AppSettings.First();
            return View(group);
        }


		[RolePermission]

        public System.Web.Mvc.ActionResult Edit(int id)
        {
            Group group = Db.Groups.Find(id);
            ViewBag.VendorId = new System.Web.Mvc.SelectList(Db.Vendors.OrderBy(v => v.VendorName), "Id", "VendorName", group.VendorId);
            ViewBag.EnabledFeatures = LicenseService.GetEnabledFeatures();
            ViewBag.Settings = Db.AppSettings.First();
            bool canEdit = false;
            string userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "GROUP", "EDIT") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            return View(group);
        }

		[RolePermission]
		[System.Web.Mvc.HttpPost]

        public System.Web.Mvc.ActionResult Edit(Group group)
        {
            ViewBag.Settings = Db.AppSettings.First();

            var settings = (AppSettings)HttpContext.Items["settings"];
            if (!settings.MultipleUOM)
            {
                group.CycleCountDisplayCase = false;
                group.ManageInventoryDisplayCase = false;
                group.ReplenishmentDisplayCase = false;
            }
            if (ModelState.IsValid)
            {
                // Names must be unique among the other groups. The group's own Id is excluded, so
                // saving without renaming passes this check.
                if (Db.Groups.Any(b => b.Name == group.Name && b.Id != group.Id))
                {
                    ModelState.AddModelError("ErrorMessage", "An Group with the same name already exists");

                    return View(group);
                }

                // Marking the posted object Modified writes every mapped column from the bound
                // values, so a field the form did not post is saved with whatever default the
                // binder left.
                Db.Entry(group).State = System.Data.Entity.EntityState.Modified;
                Db.SaveChanges();
                return RedirectToAction("Edit", new { id = group.Id });
            }
            else
            {
                group.ReplenishmentDisplayCase = group.ManageInventoryDisplayCase;
            }
            ViewBag.VendorId = new System.Web.Mvc.SelectList(Db.Vendors.OrderBy(v => v.VendorName), "Id", "VendorName", group.VendorId);
            ViewBag.EnabledFeatures = LicenseService.GetEnabledFeatures();
            return View(group);
        }


		[RolePermission]

        public System.Web.Mvc.ActionResult Delete(int id)
        {
            Group group = Db.Groups.Find(id);


            bool canEdit = false;
            string userId = User.Identity.GetUserId();
            // The delete page itself is always shown; only the CanEdit flag reflects the user's
            // rights.
            if (SecurityService.GetSecurityLevel(userId, "GROUP", "DELETE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            return View(group);
        }

        [RolePermission]
        [System.Web.Mvc.HttpPost, System.Web.Mvc.ActionName("Delete")]
        public System.Web.Mvc.ActionResult DeleteConfirmed(int id)
        {
            var group = Db.Groups.Find(id);

            // Users in the group are moved to no group by a bulk update that runs on its own,
            // before SaveChanges. This way no user still refers to the group row when it is
            // removed.
            Db.Users.Where(u => u.GroupId == id).Update(u => new User { GroupId = null });
            Db.Groups.Remove(group);
            Db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // Db is the context this controller created, so it is disposed together with the
            // controller.
            Db.Dispose();
            base.Dispose(disposing);
        }

    }
}
