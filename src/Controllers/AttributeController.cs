/*
 * MVC controller for attribute and attribute-category pages. Most actions ask ISecurity for the
 * user's level on table "ATTRIBUTE" under their own action key, and only SecurityLevel.Edit counts
 * as editing rights. GET actions pass that flag to the view as ViewBag.CanEdit, while the Create
 * and CreateCategory POSTs refuse with a redirect to the error page. Create POST is the one path
 * into other records: from the form's ObjId and Value it picks an order, item master or cart by
 * category type, saves the shared DataContext and redirects to that record's editor. For carts it
 * also pushes a staged-item message to HostService. CategoryList and Attributes return JSON text.
 */
using Microsoft.AspNet.Identity;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Services;
using Attribute = TabletDirector.Models.DatabaseModels.Attribute;

namespace TabletDirector.Controllers
{
    /// <summary>
    /// There is no parameterless constructor, so MVC can only create this controller through a
    /// dependency resolver that can supply all four services.
    /// </summary>
    public class AttributeController : Controller
    {
        private ILoggerService Logger { get; set; }
        private DataContext Db { get; set; }
        private ISecurity SecurityService { get; set; }
        private HostService HostService { get; set; }

        public AttributeController(ILoggerService logger, DataContext _Db, ISecurity security, HostService hostService)
        {
            Logger = logger;
            Db = _Db;
            SecurityService = security;
            HostService = hostService;
        }

        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.INDEX)]
        public ActionResult Index()
        {
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            // The check is exact equality with SecurityLevel.Edit, so every other level leaves
            // canEdit false; the page still renders, and only the flag changes.
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "INDEX") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            // This expects an AppSettings object to be stored in HttpContext.Items under
            // "settings" earlier in the request. If it is absent, the cast yields null and reading
            // ReportPageSize throws NullReferenceException.
            ViewBag.PageSize = ( (AppSettings) HttpContext.Items["settings"] ).ReportPageSize.ToString();
            return View();
        }

        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.CREATE)]
        public ActionResult Create(int objId, CategoryType categoryType)
        {
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "CREATE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            Attribute model = new Attribute();
            return View(model);
        }

        // 
        // POST: /Attribute/Create

        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.CREATE)]
        [HttpPost]
        public ActionResult Create(FormCollection collection)
        {
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            // The POST repeats the permission lookup itself and does nothing to the database
            // unless the level is exactly Edit.
            var o = SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "CREATE");
            RedirectToRouteResult redirectTo = null;
            if (o == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            if (canEdit)
            {
                //create a new attribute from the form collection
                var attribute = new Attribute();
                // int.Parse throws if the ObjId field is missing or not an integer, before any
                // lookup or save.
                attribute.ObjId = int.Parse(collection["ObjId"]);
                attribute.Value = collection["Value"];

                // An empty or missing Value skips every lookup and falls through to the Index
                // redirect.
                if (!string.IsNullOrEmpty(attribute.Value))
                {
                    //once the attribute was created with the value in it,
                    //now we map it to the proper object in the system and push to it
                    //based on the kind of acion it is
                    var cType = attribute.Category.CategoryType;
                    // Each branch finds the owning record by ObjId, calls SaveChanges on the
                    // shared context and sets redirectTo to that record's Edit page; e.g. Cart
                    // with ObjId 7 loads cart 7 and redirects to Cart/Edit/7. Unmatched types
                    // leave redirectTo null.
                    switch (cType)
                    {
                        case CategoryType.Order:
                            var order = Db.OrderHeaders.Find(attribute.ObjId);
                            Db.SaveChanges();
                            // The anonymous object's property is named Id, so it becomes the "id"
                            // route value.
                            redirectTo = RedirectToAction("Edit", "Order", new { order.Id});
                            break;
                        case CategoryType.ItemMaster:
                            var itemMaster = Db.ItemMasters.Find(attribute.ObjId);
                            Db.SaveChanges();
                            redirectTo = RedirectToAction("Edit", "ItemMaster", new { itemMaster.Id });
                            break;
                        case CategoryType.Inventory:
                            var inventory = Db.ItemMasters.Find(attribute.ObjId);
                            Db.SaveChanges();
                            redirectTo = RedirectToAction("Edit", "Inventory", new { inventory.Id });
                            break;
                        case CategoryType.Cart:
                            var cart = Db.Carts.Find(attribute.ObjId);
                            Db.SaveChanges();

                            // The staged-item message names the device "TabletDirector",
                            // identifies the cart by its label and uses the attribute's Value as
                            // the location scan.
                            var result = new StageItem();
                            result.Device = "TabletDirector";
                            result.CartLabel = cart.Label;
                            result.LocationScan = attribute.Value;
                            // Each CurrentCartOrderDetails row contributes one entry with no
                            // de-duplication, so an order with three lines on the cart appears
                            // three times.
                            result.OrderNumbers = cart.CurrentCartOrderDetails.Select(od => od.OrderHeader.OrderNumber).ToList();
                            // This runs only after SaveChanges has returned without throwing, so a
                            // failed save means no message is sent.
                            HostService.SendStagedItem(result);

                            redirectTo = RedirectToAction("Edit", "Cart", new { cart.Id });
                            break;
                        default:
                            //do nothing
                            break;
                    }
                }

                // redirectTo is still null when Value was empty or no case matched; both outcomes
                // return to Index.
                if(redirectTo != null)
                {
                    return redirectTo;
                }
                return RedirectToAction("Index");
            }
            else
            {
                // Denied users get a redirect to the shared error page with the message in the
                // alertError query string, not an HTTP error status.
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }
        }

        // 
        // GET: /Attribute/Delete/5

        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.DELETE)]
        public ActionResult Delete(int id)
        {
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "DELETE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            Attribute model = new Attribute();
            return View(model);
        }

        // 
        // POST: /Attribute/Delete/5

		[RolePermission( TableNames.ATTRIBUTE, PermissionNames.DELETE )]
		[HttpPost, ActionName( "Delete" )]
		public ActionResult DeleteConfirm( int id )
		{
            // ActionName("Delete") routes POST /Attribute/Delete/{id} here; a distinct C# name is
            // needed because the GET Delete already takes the same single int parameter.
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "DELETE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            // The redirect happens whatever the permission result, and ViewBag values set before a
            // redirect do not carry into the next request.
            return RedirectToAction( "Index" );
		}
        //
        // GET: /Attribute/Edit/5
        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.EDIT)]
        public ActionResult Edit(int id)
        {
            // Unlike the other GET actions, this one looks up no permission level, so
            // ViewBag.CanEdit is not set for this view.
            Attribute model = new Attribute();
            return View(model);
        }

        // 
        // POST: /Attribute/Edit/5
        
        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.EDIT)]
        [HttpPost]
        public ActionResult Edit(Attribute attribute)
        {
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "EDIT") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            // The posted attribute is model-bound but the view receives a new empty Attribute, so
            // the form does not show the submitted values.
            ViewBag.CanEdit = canEdit;
            Attribute model = new Attribute();
            return View(model);
        }

        #region AttributeCategory
        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.CATEGORIES)]
        public ActionResult Categories()
        {
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "CATEGORIES") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            // This has the same requirement as Index: an AppSettings object must already be in
            // HttpContext.Items["settings"].
            ViewBag.PageSize = ( (AppSettings) HttpContext.Items["settings"] ).ReportPageSize.ToString();
            return View();
        }

        /// <summary>
        /// This action carries no RolePermission attribute and does no level check. Json.NET
        /// serializes the list, which gives "[]" when empty, and the result is returned with
        /// content type "json/application".
        /// </summary>
        public ActionResult CategoryList()
        {
            var categories = new List<AttributeCategory>();

            return Content(Newtonsoft.Json.JsonConvert.SerializeObject(categories), "json/application");
        }

        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.CREATECATEGORY)]
        public ActionResult CreateCategory()
        {
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "CREATECATEGORY") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            AttributeCategory model = new AttributeCategory();
            return View(model);
        }

        // 
        // POST: /Attribute/CreateCategory

        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.CREATECATEGORY)]
        [HttpPost]
        public ActionResult CreateCategory(AttributeCategory attributeCategory)
        {
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "CREATECATEGORY") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            if (canEdit)
            {

                // Invalid model state redisplays the form with the posted category so the entered
                // values and validation messages stay; valid input goes back to the Categories
                // list.
                if (!ModelState.IsValid)
                {
                    return View(attributeCategory);
                }
                return RedirectToAction("Categories");
            }
            else
            {
                // This uses the same error redirect and message as the attribute Create POST.
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }
        }

        // 
        // GET: /Attribute/EditCategory/5
		[RolePermission( TableNames.ATTRIBUTE, PermissionNames.EDITCATEGORY )]
		public ActionResult EditCategory( int id )
		{
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "EDITCATEGORY") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            AttributeCategory model = new AttributeCategory();
            return View(model);
		}

        // 
        // POST: /Attribute/EditCategory/5

		[RolePermission( TableNames.ATTRIBUTE, PermissionNames.EDITCATEGORY )]
		[HttpPost]
        public ActionResult EditCategory(FormCollection collection)
        {
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "EDITCATEGORY") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            // The permission result only sets ViewBag.CanEdit; parsing, saving and the redirect
            // run regardless.
            ViewBag.CanEdit = canEdit;

            var name = collection["Category"];
            // Enum.Parse is case-sensitive and accepts a member name or a numeric string. A
            // missing field throws ArgumentNullException, and an unknown name throws
            // ArgumentException.
            var type = (CategoryType)Enum.Parse(typeof(CategoryType), collection["CategoryType"]);

            // SaveChanges commits whatever the shared DataContext is currently tracking for this
            // request.
            Db.SaveChanges();
            return RedirectToAction("Categories");
        }

        // 
        // GET: /Attribute/DeleteCategory/5
        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.DELETECATEGORY)]
        public ActionResult DeleteCategory(int id)
        {
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "DELETECATEGORY") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            AttributeCategory model = new AttributeCategory();
            return View(model);

        }

        // 
        // POST: /Attribute/DeleteCategory/5
        
        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.DELETECATEGORY)]
        [HttpPost, ActionName("DeleteCategory")]
        public ActionResult DeleteCategoryConfirmed(int id)
        {
            var canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "ATTRIBUTE", "DELETECATEGORY") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;

            // The redirect to Categories happens whatever the permission level was.
            return RedirectToAction("Categories");
        }
        #endregion

        #region Attribute
        /// <summary>
        /// This is guarded by the same INDEX permission as the Index page but does no ISecurity
        /// lookup of its own. Like CategoryList, it returns Json.NET output as "json/application"
        /// text.
        /// </summary>
        [RolePermission(TableNames.ATTRIBUTE, PermissionNames.INDEX)]
        public ActionResult Attributes()
        {
            List<Attribute> attributes = new List<Attribute>();

            return Content(Newtonsoft.Json.JsonConvert.SerializeObject(attributes), "json/application");
        }
        #endregion
    }
}
