/*
 * Serves the list, create, edit and delete pages for Area records, plus a JSON name lookup. Each
 * GET page asks the security service for the user's level on "AREA" with the matching action name.
 * Each POST checks that level again before it touches the database. The constructor resolves the
 * current site from the master database by request host. It ends the request early when several
 * sites exist and none matches the host. Create and Edit reject a name that matches another area
 * without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;

namespace TabletDirector.Controllers
{
  public class AreaController : Controller
  {
    #region Properties
    private ILoggerService Logger { get; set; }
    private DataContext Db { get; set; }

    private ISecurity SecurityService { get; set; }
    #endregion Properties

    #region Controller 

    public AreaController(ILoggerService logger, DataContext db, ISecurity security)
    {
      Logger = logger;

      var hostName = System.Web.HttpContext.Current.Request.Url.Host;
      var masterDb = new MasterDataContext();

      Site site;
      // With more than one site configured, the request host must equal a site's HostName. With
      // exactly one site, that site is used whatever the host.
      if (masterDb.Sites.Count() > 1)
      {
        site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);
        if (site == null)
        {
          // Sends a bare 500 with the host in the status text, suppresses the body and completes
          // the request. It then returns before Db and SecurityService are assigned.
          System.Web.HttpContext.Current.Response.StatusCode = 500;
          System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
          System.Web.HttpContext.Current.Response.SuppressContent = true;
          System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
          return;
        }
      }
      else
      {
        site = masterDb.Sites.FirstOrDefault();
      }


      // A standalone site takes its connection string from the "DataContext" configuration entry
      // instead of its stored value. This is set on the in-memory site object.
      if (site.IsStandalone)
      {
        site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
      }
            
      this.Db = db;
      this.SecurityService = security;
    }

    #endregion Controller

    #region Actions 
    [TabletDirector.Filters.RolePermission]
    public ActionResult Index()
    {
      bool canEdit = false;
      String userID = User.Identity.GetUserId();
      // Only the Edit level turns on editing. Any other level leaves CanEdit false, and the list
      // is still shown.
      if (SecurityService.GetSecurityLevel(userID, "AREA", "INDEX") == SecurityLevel.Edit)
      {
        canEdit = true;
      }

      ViewBag.CanEdit = canEdit;

      var areas = Db.Areas.ToList();
      return View(areas);
    }

    /// <summary>
    /// Matches names by prefix without regard to case, so "no" matches "North" and "nord". At most
    /// ten matches are taken and then sorted by name. They are returned as label/id pairs and may
    /// be fetched with GET.
    /// </summary>
    public ActionResult Suggest(string term)
    {
      var results = Db.Areas
        .Where(a => a.Name.ToLower().StartsWith(term.ToLower())).Take(10)
        .OrderBy(l => l.Name)
        .Select(l => new {
          label = l.Name,
          id = l.Id
        }
        );
      return Json(results, JsonRequestBehavior.AllowGet);
    }

    [TabletDirector.Filters.RolePermission]
    public ActionResult Create()
    {
      bool canEdit = false;
      String userID = User.Identity.GetUserId();
      if (SecurityService.GetSecurityLevel(userID, "AREA", "CREATE") == SecurityLevel.Edit)
      {
        canEdit = true;
      }

      ViewBag.CanEdit = canEdit;

      // Unlike Index and Edit, this page redirects to the error page when the level is below Edit.
      if (!canEdit)
      {
        return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
      }

      return View();
    }

    [HttpPost]
    public ActionResult Create(Area area)
    {
      // The POST repeats the permission check because it can be reached without loading the GET
      // form.
      if (SecurityService.GetSecurityLevel(User.Identity.GetUserId(), "AREA", "CREATE") != SecurityLevel.Edit)
      {
        return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
      }
      if (ModelState.IsValid)
      {
        // Names are compared upper-cased, so "north" collides with a stored "North". A collision
        // adds an error on Name and shows the form again with the posted values.
        if (!Db.Areas.Any(a => a.Name.ToUpper() == area.Name.ToUpper()))
        {
          Db.Areas.Add(area);
          Db.SaveChanges();
          return RedirectToAction("Index");
        }
        else
        {
          ModelState.AddModelError("Name", "An Area with the same name already exists");
        }
      }

      return View(area);
    }

    [TabletDirector.Filters.RolePermission]
    public ActionResult Edit(int id)
    {
      bool canEdit = false;
      String userID = User.Identity.GetUserId();
      if (SecurityService.GetSecurityLevel(userID, "AREA", "EDIT") == SecurityLevel.Edit)
      {
        canEdit = true;
      }

      ViewBag.CanEdit = canEdit;

      // The form is returned at any level. The level reaches the view only through CanEdit, and
      // the POST enforces it.
      var area = Db.Areas.Find(id);
      return View(area);
    }

    [HttpPost]
    public ActionResult Edit(Area area)
    {
      if (SecurityService.GetSecurityLevel(User.Identity.GetUserId(), "AREA", "EDIT") != SecurityLevel.Edit)
      {
        return new RedirectResult("~/Home/Error?alertError=You do not have permission to edit item");
      }
      if (ModelState.IsValid)
      {
        // Excludes the area's own Id, so saving an area under its unchanged name is not treated as
        // a duplicate.
        if (Db.Areas.Any(a => a.Name.ToUpper() == area.Name.ToUpper() && a.Id != area.Id))
        {
          ModelState.AddModelError("Name", "An Area with the same name already exists");
          return View(area);
        }

        // Attaches the posted area and marks it modified, so all of its fields are written without
        // loading the stored row first.
        Db.Entry(area).State = EntityState.Modified;
        Db.SaveChanges();
        // A successful save returns to the same edit page, not to the list.
        return RedirectToAction("Edit", new { id = area.Id });
      }
      return View(area);
    }

    [TabletDirector.Filters.RolePermission]
    public ActionResult Delete(int id)
    {
      bool canEdit = false;
      String userID = User.Identity.GetUserId();
      if (SecurityService.GetSecurityLevel(userID, "AREA", "DELETE") == SecurityLevel.Edit)
      {
        canEdit = true;
      }

      ViewBag.CanEdit = canEdit;

      var area = Db.Areas.Find(id);
      if (!canEdit)
      {
        return new RedirectResult("~/Home/Error?alertError=You do not have permission to delete item");
      }

      return View(area);
    }

    [HttpPost, ActionName("Delete")]
    public ActionResult DeleteConfirmed(int id)
    {
      if (SecurityService.GetSecurityLevel(User.Identity.GetUserId(), "AREA", "DELETE") != SecurityLevel.Edit)
      {
        return new RedirectResult("~/Home/Error?alertError=You do not have permission to delete item");
      }
      var area = Db.Areas.Find(id);
      // Clears the area's Locations before removal, so those links are dropped in the same
      // SaveChanges as the delete.
      area.Locations.Clear();
      Db.Areas.Remove(area);
      Db.SaveChanges();
      return RedirectToAction("Index");
    }
    #endregion Actions
  }
}
