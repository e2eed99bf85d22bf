/*
 * An MVC controller that lists, suggests, creates, edits and deletes user records. The constructor
 * uses the request host to pick a site from the master site table, then builds its own per-site
 * DataContext from that site's connection string. Every action runs against that context. Beyond
 * the RolePermission attribute, actions ask SecurityService for the caller's level on "USER" plus
 * an action key, and the POST actions go ahead only at Edit level. Create and Edit also keep
 * UserZone link rows in step with the zone ids posted from the form, and DeleteConfirmed clears
 * references to the user before removing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.Data.Entity;
using Microsoft.AspNet.Identity;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;
using Kendo.DynamicLinq;

namespace TabletDirector.Controllers
{
    public class UserController : Controller
    {


        private ILoggerService Logger { get; set; }
        /// <summary>
        /// Per-site context that all actions query. It is created in the constructor and released
        /// in Dispose.
        /// </summary>
        private DataContext Db { get; set; }
        private ISecurity SecurityService { get; set; }

        public UserController(ILoggerService logger, DataContext _Db, ISecurity security)
        {

            #region CheckDatabase
            {
                Logger = logger;

                // define database based on site
                string hostName = System.Web.HttpContext.Current.Request.Url.Host;
                // The master context only lists sites. The user data itself lives in the database
                // named by the chosen site's connection string.
                MasterDataContext context = new MasterDataContext();
                Site site;
                // The host name is matched only when more than one site exists. With a single
                // site, that site is used whatever host the request came in on.
                if (context.Sites.Count() > 1)
                {
                    site = context.Sites.FirstOrDefault(s => s.HostName == hostName);
                    if (site == null)
                    {
                        // An unknown host ends the request here with a 500 status and no body. The
                        // constructor then returns before Db and SecurityService are assigned.
                        System.Web.HttpContext.Current.Response.StatusCode = 500;
                        System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                        System.Web.HttpContext.Current.Response.SuppressContent = true;
                        System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                        return;
                    }
                }
                else
                {
                    site = context.Sites.FirstOrDefault();
                }

                // if it is a standalone site then use the default connection string
                if (site.IsStandalone)
                {
                    // Standalone sites take the "DataContext" entry from configuration. The master
                    // context is never saved here, so this overwrite only affects the connection
                    // built below.
                    site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
                }

                // Set the Database context
                Db = new DataContext(site.ConnectionString);
            }
            #endregion

            SecurityService = security;
        }

        [RolePermission]
        public ViewResult Index()
        {
            // Only the Edit level turns this flag on. The view reads it from ViewBag.CanEdit.
            bool CanEdit = false;
            string uID = this.HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(uID, "USER", "INDEX") == SecurityLevel.Edit)
            {
                CanEdit = true;
            }
            ViewBag.CanEdit = CanEdit;

            // Include("Group") loads each user's group in the same query, so the list view can
            // show it without further lookups.
            return View(Db.Users.Include("Group").OrderBy(u => u.UserName).ToList());
        }


        public ActionResult Suggest(string term)
        {
            // The match is a case-insensitive substring match. Take(10) runs before OrderBy, so
            // the ten matches returned are then sorted among themselves.
            var users = Db.Users.Where(u => u.UserName.ToLower().Contains(term.ToLower())).Take(10).OrderBy(l => l.UserName);
            var result = users.Select(l => new
            {
                label = l.UserName,
                id = l.Id
            });

            // AllowGet is required for MVC to return JSON to a GET request.
            return Json(result, JsonRequestBehavior.AllowGet);
        }




        [RolePermission(Permission = "CREATE")]
        public ActionResult Create()
        {
            bool CanEdit = false;
            string uID = this.HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(uID, "USER", "CREATE") == SecurityLevel.Edit)
            {
                CanEdit = true;
            }
            ViewBag.CanEdit = CanEdit;

            // Passing the attribute is not enough here. Without Edit level on "USER"/"CREATE", the
            // caller is sent to the error page.
            if (!CanEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }
            // Only Pick zones are offered for assignment on the create form.
            ViewBag.AllZones = Db.Zones.Where(z => z.Type == ZoneType.Pick).OrderBy(z => z.Name).ToList();
            ViewBag.GroupId = new SelectList(Db.Groups.OrderBy(g => g.Name), "Id", "Name");

            ViewBag.AreaId = new SelectList(Db.Areas.OrderBy(a => a.Name), "Id", "Name");

            return View();
        }

        [HttpPost]
        [RolePermission(Permission = "CREATE")]
        public ActionResult Create(User user, int[] selectedZoneIds)
        {
            string uID = this.HttpContext.User.Identity.GetUserId();
            // The POST repeats the level check, so a request posted directly is refused in the
            // same way as the form.
            if (SecurityService.GetSecurityLevel(uID, "USER", "CREATE") != SecurityLevel.Edit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }
            if (ModelState.IsValid)
            {
                // The passkey must be unique across all users and is checked before the user name.
                // The message reaches the Create page as an alertError query value.
                if (Db.Users.FirstOrDefault(u => u.Passkey == user.Passkey) != null)
                {
                    return RedirectToAction("Create", new { alertError = "Passkey is already in use" });
                }

                if (Db.Users.FirstOrDefault(u => u.UserName == user.UserName) != null)
                {
                    return RedirectToAction("Create", new { alertError = "User already exists" });
                }

                Db.Users.Add(user);

                // When no zone box is ticked, the array arrives as null. Each UserZone is linked
                // through its User navigation property, so it gets the new user's id when saved.
                if (selectedZoneIds != null)
                {
                    foreach (var zid in selectedZoneIds)
                    {
                        var uz = new UserZone { User = user, ZoneId = zid };
                        Db.UserZones.Add(uz);
                    }
                }

                // This one SaveChanges writes the user and all its zone links together.
                Db.SaveChanges();
                return RedirectToAction("Index");
            }

            var errors = ModelState.Values.SelectMany(v => v.Errors);
            ViewBag.AllZones = Db.Zones.OrderBy(z => z.Name).ToList();
            ViewBag.GroupId = new SelectList(Db.Groups.OrderBy(g => g.Name), "Id", "Name");
            return View(user);
        }

        [RolePermission(Permission = "EDIT")]
        public ActionResult Edit(int id)
        {
            User user = Db.Users.Find(id);
            ViewBag.AllZones = Db.Zones.Where(z => z.Type == ZoneType.Pick).OrderBy(z => z.Name).ToList();
            // These are the Pick zones already linked to this user, which the view shows as
            // selected.
            ViewBag.UserZones = Db.Zones.Where(z => z.Type == ZoneType.Pick && z.UserZones.Any(uz => uz.UserId == id)).ToList();
            ViewBag.GroupId = new SelectList(Db.Groups.OrderBy(g => g.Name), "Id", "Name", user.GroupId);

            ViewBag.AreaId = new SelectList(Db.Areas.OrderBy(a => a.Name), "Id", "Name", user.AreaId);


            bool CanEdit = false;
            string uID = this.HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(uID, "USER", "EDIT") == SecurityLevel.Edit)
            {
                CanEdit = true;
            }
            ViewBag.CanEdit = CanEdit;

            return View(user);
        }

        [HttpPost]
        [RolePermission(Permission = "EDIT")]
        public ActionResult Edit(User user, int[] selectedZoneIds, int[] selectedGroupIds)
        {
            string uID = this.HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(uID, "USER", "EDIT") != SecurityLevel.Edit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to edit item");
            }


            if (ModelState.IsValid)
            {
                // The passkey must be unique among other users. The user being edited may keep its
                // own passkey.
                if (Db.Users.FirstOrDefault(u => u.Passkey == user.Passkey && u.Id != user.Id) != null)
                {
                    return RedirectToAction("Edit", new { user.Id, alertError = "Passkey is already in use" });
                }

                // The tracked entity is loaded and its fields are copied from the posted user, so
                // only the listed properties change.
                var post = Db.Users.Find(user.Id);

                // The user name is checked for uniqueness only when it has changed.
                if (post.UserName != user.UserName)
                {
                    if (Db.Users.FirstOrDefault(u => u.UserName == user.UserName && u.Id != user.Id) != null)
                    {
                        return RedirectToAction("Edit", new { alertError = "User already exists" });
                    }
                }

                post.UserName = user.UserName;
                post.Passkey = user.Passkey;
                post.Group = user.Group;
                post.GroupId = user.GroupId;
                post.Area = user.Area;
                post.AreaId = user.AreaId;






                // This is a snapshot of the zone ids linked before the edit. Example: current
                // {1,2,3} and selected {2,4} removes links 1 and 3, adds 4, and leaves 2
                // untouched.
                var currZones = Db.UserZones.Where(uz => uz.UserId == user.Id).Select(uz => uz.ZoneId).ToList();

                // remove the user zones that are no longer selected
                foreach (var zid in currZones)
                {
                    // A null selection means every existing zone link is removed.
                    if (selectedZoneIds == null || !selectedZoneIds.Contains(zid))
                    {
                        // Single expects exactly one link row for this user and zone pair.
                        var uz = Db.UserZones.Single(z => z.UserId == user.Id && z.ZoneId == zid);
                        Db.UserZones.Remove(uz);
                    }
                }

                // add in the newly selected user zones
                if (selectedZoneIds != null)
                {
                    foreach (var zoneId in selectedZoneIds)
                    {
                        if (!currZones.Contains(zoneId))
                        {
                            var uz = new UserZone { UserId = user.Id, ZoneId = zoneId };
                            Db.UserZones.Add(uz);
                        }
                    }
                }

                Db.SaveChanges();
                // After saving, the user is sent back to the same Edit page.
                return RedirectToAction("Edit", new { user.Id });
            }

            ViewBag.GroupId = new SelectList(Db.Groups.OrderBy(g => g.Name), "Id", "Name", user.GroupId);


            return View(user);
        }

        [RolePermission(Permission = "DELETE")]
        public ActionResult Delete(int id)
        {
            // The GET only shows the confirmation view. Deletion happens in the POST action below.
            User user = Db.Users.Find(id);
            return View(user);
        }

        /// <summary>
        /// ActionName("Delete") lets this POST share the Delete URL while having a different C#
        /// signature from the GET.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [RolePermission(Permission = "DELETE")]
        public ActionResult DeleteConfirmed(int id)
        {
            User user = Db.Users.Find(id);

            // Foreign keys on verified order details, inventories and picks are set to null so
            // those rows remain after the user is removed. ToList copies each collection before it
            // is changed.
            user.VerifiedOrderDetails.ToList().ForEach(od => od.VerifiedUserId = null);
            user.Inventories.ToList().ForEach(inv => inv.UserId = null);
            user.OrderDetailPicks.ToList().ForEach(odp => odp.UserId = null);

            Db.Users.Remove(user);
            Db.SaveChanges();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// This releases the per-site context built in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Db.Dispose();
            base.Dispose(disposing);
        }
    }
}
