/*
 * Serves the zone pages and endpoints: listing, name autocomplete, create, edit and delete of
 * zones, all in the database of the site that matches the request host. The constructor picks that
 * site from the master database and opens a data context on its connection string. Every action
 * then uses that context, and Dispose releases it. Page actions pass through the RolePermission
 * filter, and each save also needs the user's security level for the ZONE area and action to be
 * exactly Edit. Deleting a zone first clears its references in locations, order headers and item
 * masters, then removes the zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using AutoMapper;
using TabletDirector.LocalServices;
using System.Data;
using TabletDirector.Filters;
using TabletDirector.Services;
using Microsoft.AspNet.Identity;
using EntityFramework.Extensions;

namespace TabletDirector.Controllers
{
    public class ZoneController : Controller
    {
        private TabletDirector.LocalServices.ILoggerService Logger { get; set; }
        private DataContext Db { get; set; }
        private ISecurity SecurityService { get; set; }

        public ZoneController(TabletDirector.LocalServices.ILoggerService logger, DataContext _Db, ISecurity security)
        {
            this.Logger = logger;
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;
            var context = new MasterDataContext();

            Site connectionSite;
            // The request host selects the site only when several sites exist; with one site, the
            // first site is used whatever the host.
            if (context.Sites.Count() > 1) //for testing, or multitable integrations
            {
                connectionSite = context.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (connectionSite == null)
                {

                    // An unknown host ends the request with status 500 and no body, and the
                    // constructor returns before Db is assigned.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();

                    return;
                }
            }
            else
            {
                connectionSite = context.Sites.FirstOrDefault();

            }

            // Standalone sites replace the stored connection string with the DataContext entry
            // from the application configuration.
            if (connectionSite.IsStandalone)
            {
                connectionSite.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            Db = new DataContext(connectionSite.ConnectionString);

            this.SecurityService = security;
        }

        [RolePermission]
        public ViewResult Index()
        {
            bool canEdit = false;
            string userId = HttpContext.User.Identity.GetUserId();
            // Only the exact Edit level enables editing; any other level leaves the list read-only
            // through ViewBag.CanEdit.
            if ((SecurityService.GetSecurityLevel(userId, "ZONE", "INDEX") == TabletDirector.Models.DatabaseModels.SecurityLevel.Edit))
            {
                canEdit = true;
            }

            ViewBag.CanEdit = (bool)canEdit;

            return View(Db.Zones.ToList());
        }

        public ActionResult Suggest(string term)
        {
            // Matches names that start with term, ignoring case, and takes up to ten of them. Only
            // then does it sort those by name, returning label/id pairs. GET is allowed so a
            // client can call it with a query string.
            var zones = Db.Zones.Where(l => l.Name.ToLower().StartsWith(term.ToLower())).Take(10).OrderBy(l => l.Name).Select(l => new { label = l.Name, id = l.Id });
            return Json(zones, JsonRequestBehavior.AllowGet);
        }

        public ActionResult SuggestPickZone(string term)
        {
            // Same as Suggest, but limited to zones of type Pick.
            var zones = Db.Zones.Where(l => l.Name.ToLower().StartsWith(term.ToLower()) && l.Type == ZoneType.Pick).Take(10).OrderBy(l => l.Name).Select(l => new { label = l.Name, id = l.Id });
            return Json(zones, JsonRequestBehavior.AllowGet);
        }

        public ActionResult SuggestPutawayZone(string term)
        {
            var zones = Db.Zones.Where(l => l.Name.ToLower().StartsWith(term.ToLower())).Take(10).OrderBy(l => l.Name).Select(l => new { label = l.Name, id = l.Id });
            return Json(zones, JsonRequestBehavior.AllowGet);
        }


        [RolePermission]
        public ActionResult Create()
        {
            bool canEdit = false;
            string userId = HttpContext.User.Identity.GetUserId();
            if ((SecurityService.GetSecurityLevel(userId, "ZONE", "CREATE") == TabletDirector.Models.DatabaseModels.SecurityLevel.Edit))
            {
                canEdit = true;
            }

            ViewBag.CanEdit = (bool)canEdit;
            if (!canEdit)
            {
                // Without Edit level, the user is sent to the shared error page with the message
                // in the query string.
                return (new RedirectResult("~/Home/Error?alertError=You do not have permission to create item"));
            }
            return View();
        }

        [HttpPost]
        [RolePermission]
        public ActionResult Create(Zone zone)
        {
            // The level is checked again on post, since the form can be submitted without going
            // through the GET action.
            if (SecurityService.GetSecurityLevel(HttpContext.User.Identity.GetUserId(), "ZONE", "CREATE") != TabletDirector.Models.DatabaseModels.SecurityLevel.Edit)
            {
                return (new RedirectResult("~/Home/Error?alertError=You do not have permission to create item"));
            }
            if (!ModelState.IsValid)
            {
                return View(zone);
            }

	        // Duplicates are judged by name and type together, so two zones of different types may
	        // share a name.
	        if (Db.Zones.Any(z => z.Name == zone.Name && z.Type == zone.Type))
	        {
		        ModelState.AddModelError("Error", "A zone with the same name already exists");
		        return View(zone);
	        }

            Db.Zones.Add(zone);
            Db.SaveChanges();
            return RedirectToAction("Index");
        }



        [RolePermission]
        public ActionResult Edit(int id)
        {
            Zone zone = Db.Zones.Find(id);

            bool canEdit = false;
            string userId = HttpContext.User.Identity.GetUserId();
            // Users below Edit level still get the zone view; CanEdit only tells the view which
            // level they have.
            if ((SecurityService.GetSecurityLevel(userId, "ZONE", "EDIT") == TabletDirector.Models.DatabaseModels.SecurityLevel.Edit))
            {
                canEdit = true;
            }

            ViewBag.CanEdit = (bool)canEdit;

            return View(zone);
        }

        [HttpPost]
        [RolePermission]
        public ActionResult Edit(Zone zone)
        {
            if (SecurityService.GetSecurityLevel(HttpContext.User.Identity.GetUserId(), "ZONE", "EDIT") != TabletDirector.Models.DatabaseModels.SecurityLevel.Edit)
            {
                return (new RedirectResult("~/Home/Error?alertError=You do not have permission to edit item"));
            }
            if (ModelState.IsValid)
            {
	            // Here the name must be unique across zones of every type, leaving out the zone
	            // being edited.
	            if (Db.Zones.Any(b => b.Name == zone.Name && b.Id != zone.Id))
	            {
		            ModelState.AddModelError("ErrorMessage", "An Zone with the same name already exists");
		            return View(zone);
	            }

                // Marking the entity Modified writes every mapped column from the posted values,
                // so fields not bound from the form are saved as their defaults.
                Db.Entry(zone).State = System.Data.Entity.EntityState.Modified;
                Db.SaveChanges();

                // After a save, the user returns to the edit page of the same zone rather than to
                // the list.
                return RedirectToAction("Edit", new {id = zone.Id});
            }

            return View(zone);
        }

        [RolePermission]
        public ActionResult Delete(int id)
        {
            Zone zone = Db.Zones.Find(id);
            return View(zone);
        }

        [HttpPost, ActionName("Delete")]
        [RolePermission]
        public ActionResult DeleteConfirmed(int id)
        {
            // The zone is loaded first so it is tracked for removal once the references are
            // cleared.
            Zone zone = Db.Zones.Find(id);

            // remove references in other tables
            Db.Locations.Where(loc => loc.ZoneId == id).Update(loc => new Location { ZoneId = null });
            // Each of these batch updates runs at once in the database, outside SaveChanges, and
            // sets its column to null. They must run before the removal so that no row still
            // points at the deleted zone.
            Db.Locations.Where(loc => loc.PutawayZoneId == id).Update(loc => new Location { PutawayZoneId = null });
            Db.OrderHeaders.Where(oh => oh.ZoneId == id).Update(oh => new OrderHeader { ZoneId = null });
            Db.ItemMasters.Where(im => im.PutawayZoneId == id).Update(im => new ItemMaster { PutawayZoneId = null});

            Db.Zones.Remove(zone);
            Db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // Db is created in the constructor and belongs to this controller, so it is disposed
            // together with it.
            Db.Dispose();
            base.Dispose(disposing);
        }
    }
}
