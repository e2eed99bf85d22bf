/*
 * Serves MVC pages for managing cart types and the grid of compartments inside each one. Data
 * comes from a per-site Entity Framework context chosen from the request host. The constructor
 * finds the site through a master data context and opens that site's database. Most actions then
 * ask the injected security service for the user's level on "CARTCOMPARTMENT" in an
 * action-specific mode, and expose the result as ViewBag.CanEdit. Compartment actions return to
 * TypeEdit for the owning cart type, while cart type actions return to Index. Both delete paths
 * detach linked order headers before removing the entity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;
using System.Configuration;
using Microsoft.AspNet.Identity;

namespace TabletDirector.Controllers
{
    public class CartCompartmentController : Controller
    {
        private ILoggerService Logger { get; set; }
        /// <summary>
        /// Per-site context built in the constructor from the resolved site's connection string;
        /// every action reads and writes through it, and Dispose releases it.
        /// </summary>
        private DataContext Db { get; set; }
        private ISecurity SecurityService { get; set; }
        public CartCompartmentController(ILoggerService logger, DataContext _db, ISecurity security)
        {
            Logger = logger;
            // The master context holds the list of sites, and the request host is what selects one
            // of them.
            MasterDataContext mdc = new MasterDataContext();
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;
            Site site;
            // With more than one site, the request host must equal a site's HostName; with exactly
            // one site, that site is used whatever the host is.
            if (mdc.Sites.Count() > 1)
            {
                site = mdc.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    // An unmatched host ends the request with status 500 and a description naming
                    // the host, and the constructor returns early, so Db and SecurityService stay
                    // unset.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;  // If you want to prevent any existing content from being sent to the client 
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();  // This is crucial - tell the Response to end without executing the rest of the pipeline 
                    return;
                }
            }
            else
            {
                site = mdc.Sites.FirstOrDefault();
            }

            //local hosting so use web.config for database connection
            if (site.IsStandalone)
            {
                // A standalone site swaps its stored connection string for the "DataContext" entry
                // in web.config. Only the in-memory Site object changes, since the master context
                // is never saved.
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            Db = new DataContext(site.ConnectionString);
            SecurityService = security;
        }


        //
        // GET: /CartCompartment/Create

        [RolePermission(null)]
        public ActionResult Create(int id)
        {
            // Only SecurityLevel.Edit grants access here; any other level returned by the security
            // service sends the user to the error page.
            bool canEdit = false;
            const string PERM = "CARTCOMPARTMENT";
            const string MODE = "CREATE";
            string userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, PERM, MODE) == SecurityLevel.Edit)
            {
                canEdit = true;
            }


            ViewBag.CanEdit = canEdit;
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            // The route id is handed to the view as the cart type the new compartment will belong
            // to.
            ViewBag.CartTypeId = id;
            return View();
        }



        //
        // POST: /CartCompartment/Create

        [HttpPost]
        [RolePermission(null)]
        public ActionResult Create(CartCompartment cartcompartment)
        {
            bool canEdit = false;
            const string PERM = "CARTCOMPARTMENT";
            const string MODE = "CREATE";
            string userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, PERM, MODE) == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            // A valid compartment is saved and the user returns to its cart type's TypeEdit page.
            // An invalid one is redisplayed, with CartTypeId put back in ViewBag so the form keeps
            // the owning type.
            if (ModelState.IsValid)
            {
                Db.CartCompartments.Add(cartcompartment);
                Db.SaveChanges();
                return RedirectToAction("TypeEdit", new { id = cartcompartment.CartTypeId });
            }
            ViewBag.CartTypeId = cartcompartment.CartTypeId;
            return View(cartcompartment);
        }

        //
        // GET: /CartCompartment/Edit/5

        [RolePermission(null)]
        public ActionResult Edit(int id)
        {

            // Find returns null when no row has this id, and the view then receives a null model.
            // The form is shown whatever the user's level; CanEdit lets the view decide what to
            // enable.
            CartCompartment cartcompartment = Db.CartCompartments.Find(id);
            bool canEdit = false;
            const string PERM = "CARTCOMPARTMENT";
            const string MODE = "EDIT";
            string userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, PERM, MODE) == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            return View(cartcompartment);
        }

        //
        // POST: /CartCompartment/Edit/5

        [HttpPost]
        public ActionResult Edit(CartCompartment cartcompartment)
        {
            bool canEdit = false;
            const string PERM = "CARTCOMPARTMENT";
            const string MODE = "EDIT";
            string userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, PERM, MODE) == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to edit item");
            }

            if (ModelState.IsValid)
            {
                // Names only need to be unique within one cart type, and the Id clause excludes
                // the record itself. For example, compartment 7 named "A1" in type 3 may keep
                // "A1", but renaming compartment 8 of type 3 to "A1" fails.
                if (Db.CartCompartments.Any(b => b.CompartmentName == cartcompartment.CompartmentName && b.CartTypeId == cartcompartment.CartTypeId && b.Id != cartcompartment.Id))
                {
                    ModelState.AddModelError("ErrorMessage", "An Compartment with the same name already exists");
                    return View(cartcompartment);
                }
                // Marking the posted object Modified makes SaveChanges update every mapped column
                // from the posted values, not just the ones the user changed.
                Db.Entry(cartcompartment).State = System.Data.Entity.EntityState.Modified;
                Db.SaveChanges();
                return RedirectToAction("TypeEdit", new { id = cartcompartment.CartTypeId });

            }
            return View(cartcompartment);
        }

        //
        // GET: /CartCompartment/Delete/5

        [RolePermission(null)]
        public ActionResult Delete(int id)
        {
            CartCompartment cartcompartment = Db.CartCompartments.Find(id);

            return View(cartcompartment);
        }

        //
        // POST: /CartCompartment/Delete/5

        [HttpPost, ActionName("Delete")]
        [RolePermission(null)]
        public ActionResult DeleteConfirmed(int id)
        {
            CartCompartment cartcompartment = Db.CartCompartments.Find(id);
            if (cartcompartment != null)
            {
                // Deletion is refused while any order that is not Complete still points at this
                // compartment; the message travels to the Delete page in the query string.
                if (Db.OrderHeaders.Any(oh => oh.CartCompartmentId == id && oh.OrderStatus != OrderStatus.Complete))
                {
                    return RedirectToAction("Delete", new { message = "Compartment assigned to order." });
                }
            }
            // Orders still linked have their compartment and batch cleared, so removing the
            // compartment leaves none of them pointing at it. Iterating a ToList copy keeps the
            // loop valid if the navigation collection changes as keys are cleared.
            cartcompartment.OrderHeaders.ToList().ForEach(oh =>
            {
                oh.CartCompartmentId = null;
                oh.BatchId = null;
                // Orders on Hold or Complete keep their status; any other status is reset to
                // Available.
                if (oh.OrderStatus != OrderStatus.Hold && oh.OrderStatus != OrderStatus.Complete)
                {
                    oh.OrderStatus = OrderStatus.Available;
                }
            });
            Db.CartCompartments.Remove(cartcompartment);

            // One SaveChanges writes the order updates and the compartment delete together.
            Db.SaveChanges();
            return RedirectToAction("TypeEdit", new { id = cartcompartment.CartTypeId });


        }

        protected override void Dispose(bool disposing)
        {
            // Releases the per-site context created in the constructor before the base controller
            // disposes.
            Db.Dispose();
            base.Dispose(disposing);
        }

        [RolePermission(null)]
        public ViewResult Index()
        {
            bool canEdit = false;
            const string PERM = "CARTCOMPARTMENT";
            const string MODE = "INDEX";
            string userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, PERM, MODE) == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;

            // The index lists cart types, not compartments, sorted by name; each type's
            // compartments are reached through TypeEdit.
            return View(Db.CartTypes.OrderBy(a => a.Name).ToList());
        }

        [RolePermission(null)]
        public ActionResult TypeEdit(int id)
        {
            CartType cartType = Db.CartTypes.Find(id);
            // Replaces the compartment collection with a list sorted by Sequence, so the view
            // shows generated grids in row-major order (A1, A2, …, B1, …).
            cartType.CartCompartments = cartType.CartCompartments.OrderBy(c => c.Sequence).ToList();
            bool canEdit = false;
            const string PERM = "CARTCOMPARTMENT";
            const string MODE = "TYPEEDIT";
            string userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, PERM, MODE) == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            return View(cartType);

        }

        [HttpPost]
        [RolePermission(null)]
        public ActionResult TypeEdit(CartType carttype)
        {
            bool canEdit = false;
            const string PERM = "CARTCOMPARTMENT";
            const string MODE = "TYPEEDIT";
            string userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, PERM, MODE) == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to edit item");
            }

            if (ModelState.IsValid)
            {
                // Cart type names must be unique across all types, excluding the type being
                // edited. A clash redirects to Index with a message rather than redisplaying the
                // form.
                if (Db.CartTypes.Any(b => b.Name == carttype.Name && b.Id != carttype.Id))
                {
                    return RedirectToAction("Index", new { id = carttype.Id, message = "A Cart Type with the same name already exsists" });
                }
                Db.Entry(carttype).State = System.Data.Entity.EntityState.Modified;
                Db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(carttype);
        }

        //
        // GET: /CartCompartment/TypeCreate

        [RolePermission(null)]
        public ActionResult TypeCreate()
        {
            bool canEdit = false;
            const string PERM = "CARTCOMPARTMENT";
            const string MODE = "TYPECREATE";
            string userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, PERM, MODE) == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            // Unlike the other actions, CanEdit is only stored after the permission check passes,
            // so a rendered view always sees true.
            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            ViewBag.CanEdit = canEdit;
            return View();
        }

        //
        // POST: /CartCompartment/TypeCreate

        [HttpPost]
        [RolePermission(null)]
        public ActionResult TypeCreate(CartType cartType)
        {
            bool canEdit = false;
            const string PERM = "CARTCOMPARTMENT";
            const string MODE = "TYPECREATE";
            string userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, PERM, MODE) == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            if (!canEdit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            ViewBag.CanEdit = canEdit;
            if (ModelState.IsValid)
            {
                // For a new type whose Id is 0, the Id clause excludes nothing, so any existing
                // type with the same name blocks the create.
                if (Db.CartTypes.Any(b => b.Name == cartType.Name && b.Id != cartType.Id))
                {
                    return RedirectToAction("Index", new { message = "A Cart Type with the same name already exsists" });
                }
                // The type is added first. Each generated compartment refers to it through the
                // CartType navigation property, so the single SaveChanges inserts the type and
                // fills in the compartments' CartTypeId.
                Db.CartTypes.Add(cartType);
                // Rows and Cols are nullable; a compartment grid is generated only when both are
                // supplied, otherwise the type is saved with no compartments.
                if (cartType.Rows != null && cartType.Cols != null)
                {
                    char letter = 'A';
                    int sequence = 1;
                    // Each row gets a letter starting at 'A', and each column gets a number
                    // starting at 1. Sequence counts across the whole grid in row-major order.
                    // With Rows 2 and Cols 3 this yields A1, A2, A3, B1, B2, B3, with Sequence
                    // 1–6, RowIdx 1–2 and ColIdx 1–3.
                    for (int row = 1; row < cartType.Rows + 1; row++, letter++)
                    {
                        for (int number = 1; number < cartType.Cols + 1; number++)
                        {
                            // The empty string forces string concatenation; char plus int alone
                            // would produce a number rather than a name like "B2".
                            string name = letter + "" + number;
                            CartCompartment cartCompartment = new CartCompartment
                            {
                                CartType = cartType,
                                CompartmentName = name,
                                RowIdx = row,
                                ColIdx = number,
                                Sequence = sequence,
                            };
                            Db.CartCompartments.Add(cartCompartment);
                            sequence++;
                        }
                    }
                }
                Db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(cartType);
        }

        //
        // GET: /CartCompartment/TypeDelete/5

        [RolePermission(null)]
        public ActionResult TypeDelete(int id)
        {
            // Shows the confirmation page; Find yields a null model when the id matches no type.
            CartType cartType = Db.CartTypes.Find(id);
            return View(cartType);
        }

        //
        // POST: /CartCompartment/TypeDelete/5

        [HttpPost, ActionName("TypeDelete")]
        [RolePermission(null)]
        public ActionResult TypeDeleteConfirmed(int id)
        {
            CartType cartType = Db.CartTypes.Find(id);
            if (cartType != null)
            {
                // A type cannot be deleted while any of its orders is not Complete; the message is
                // passed to TypeDelete in the query string.
                if (cartType.OrderHeaders.Any(oh => oh.OrderStatus != OrderStatus.Complete))
                {
                    return RedirectToAction("TypeDelete", new { message = "CartType assigned to order." });
                }
            }
            // The remaining orders are unlinked in two steps. First the cart type is cleared on
            // the type's own orders. Then the compartment and batch are cleared on the orders of
            // each compartment. This way the removal leaves no order referencing the type or any
            // of its compartments.
            cartType.OrderHeaders.ToList().ForEach(oh =>
            {
                oh.CartTypeId = null;
            });
            cartType.CartCompartments.ToList().ForEach(cc =>
            {
                cc.OrderHeaders.ToList().ForEach(oh =>
                {
                    oh.CartCompartmentId = null;
                    oh.BatchId = null;
                });
            });

            Db.CartTypes.Remove(cartType);

            // A single SaveChanges applies all the cleared order keys and the cart type removal
            // together.
            Db.SaveChanges();
            return RedirectToAction("Index");


        }
    }
}
