/*
 * Serves the pages and JSON endpoints for listing, searching, creating, editing and deleting
 * carts, and for linking cart types to carts. The constructor chooses the tenant database from the
 * master site list by the request's host name and opens a DataContext on it. Every action then
 * reads and writes through that context, and Dispose releases it. Actions that change data ask the
 * security service for the user's level on a "CART" action name and go ahead only when it equals
 * Edit. Views get that result through ViewBag.CanEdit.
 */
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using TabletDirector.Filters;
using TabletDirector.Models;
using TabletDirector.LocalServices;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;
using Newtonsoft.Json;
using Site = TabletDirector.Models.DatabaseModels.Site;

namespace TabletDirector.Controllers
{
    public class CartController : Controller
    {
        private ILoggerService Logger { get; set; }
        /// <summary>
        /// Tenant context opened by the constructor; it stays null when the constructor returns
        /// early for an unknown host.
        /// </summary>
        private DataContext Db { get; set; }
        private ISecurity SecurityService { get; set; }
        public CartController(ILoggerService logger, DataContext _Db, ISecurity security)
        {
            Logger = logger;

            //Determine host name requesting controller
            var hostName = System.Web.HttpContext.Current.Request.Url.Host;

            //Connect to appropriate site
            var md = new MasterDataContext();
            Site site;
            // More than one site row means a multi-tenant install, so the request host must equal
            // a site's HostName exactly; with a single row, that row is used whatever the host.
            if(md.Sites.Count() > 1)
            {
                //Multi-tenant client install
                site = md.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    // Ends the request with status 500 and a message naming the host, and
                    // CompleteRequest skips the rest of the pipeline; Db and SecurityService are
                    // left unset.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                //Demo, or standalone RDB or OnSite install
                site = md.Sites.FirstOrDefault();
            }
            //If standalone, automatically replace with local connection string
            if (site.IsStandalone) site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;

            // Uses either the site row's connection string or, for a standalone site, the local
            // "DataContext" entry from configuration.
            Db = new DataContext(site.ConnectionString);
            SecurityService = security;
        }

        //
        // GET: /Cart/
        [RolePermission]
        public ViewResult Index()
        {
            var CanEdit = false;

            string userId = User.Identity.GetUserId();

            // The level only sets the view flag here; the full list is returned either way.
            if (SecurityService.GetSecurityLevel(userId, "CART", "INDEX") == SecurityLevel.Edit)
                CanEdit = true;

            ViewBag.CanEdit = CanEdit;

            // Eager loading lets the view read each cart's current order details and receipts
            // without loading them cart by cart.
            var carts = Db.Carts.Include("CurrentCartOrderDetails").Include("PoDetailReceipts")
                          .OrderBy(c => c.Label).ToList();
            return View(carts);
        }

        public ActionResult Suggest(string term)
        {
            // Lowercasing both sides makes the match case-insensitive; for example, the term "ab"
            // matches the label "Cart AB1". The ten rows are taken first and then sorted by label.
            var cartlist = Db.Carts
                .Where(l => l.Label.ToLower().Contains(term.ToLower()))
                .Take(10).OrderBy(l => l.Label);

            // Projects each cart to a small object with label and id, which is the shape the JSON
            // response carries.
            var carts = from l in cartlist
                            select new
                            {
                                label = l.Label,
                                id = l.Id
                            };

            // AllowGet is required because a JsonResult refuses GET requests by default.
            return Json(carts, JsonRequestBehavior.AllowGet);
        }

        //
        // GET: /Cart/Create 
        [RolePermission]
        public ActionResult Create()
        {
            var CanEdit = false;

            string userId = User.Identity.GetUserId();

            if (SecurityService.GetSecurityLevel(userId, "CART", "CREATE") == SecurityLevel.Edit)
                CanEdit = true;

            ViewBag.CanEdit = CanEdit;

            //Redirect if cannot create
            if (!CanEdit)
                return Redirect("~/Home/Error" + "?alertError=" + "You do not have permission to create item");

            // Cart types for the form's dropdown, with none preselected.
            ViewBag.CartTypeId = new SelectList(Db.CartTypes, "Id", "Name", null);

            return View();
        } 

        //
        // POST: /Cart/Create
        [HttpPost]
        [RolePermission]
        public ActionResult Create(Cart cart)
        {
            var CanEdit = false;

            string userId = User.Identity.GetUserId();

            if (SecurityService.GetSecurityLevel(userId, "CART", "CREATE") == SecurityLevel.Edit)
                CanEdit = true;

            ViewBag.CanEdit = CanEdit;

            if (CanEdit)
            {
                ViewBag.CanEdit = CanEdit;
                // The dropdown is rebuilt before validation so that any redisplayed form still has
                // its options.
                ViewBag.CartTypeId = new SelectList(Db.CartTypes, "Id", "Name", null);

                //Validation
                if (ModelState.IsValid == false)
                {
                    return View(cart);
                }

                // Labels must be unique; the comparison is on the exact label value.
                if (Db.Carts.Any(c => c.Label == cart.Label))
                {
                    // Errors are stored under the "ErrorMessage" key so the view can show them
                    // next to the form.
                    ModelState.AddModelError("ErrorMessage", "A Cart with the same Label already exists");
                    return View(cart);
                }

                Db.Carts.Add(cart);
                Db.SaveChanges();

                return RedirectToAction("Index");

            }

            //Redirect if cannot edit
            return Redirect("~/Home/Error" + "?alertError=" + "You do not have permission to create item");

        }
        
        //
        // GET: /Cart/Edit/5
        [RolePermission]
        public ActionResult Edit(int id)
        {
            // Find returns null for an unknown id, and the view then receives a null model.
            Cart cart = Db.Carts.Find(id);
            
            var CanEdit = false;

            string userId = User.Identity.GetUserId();

            if (SecurityService.GetSecurityLevel(userId, "CART", "EDIT") == SecurityLevel.Edit)
                CanEdit = true;

            ViewBag.CanEdit = CanEdit;

            // All cart types go to the view, which can offer them for linking through the add and
            // remove endpoints below.
            ViewBag.CartTypes = Db.CartTypes.ToList();

            return View(cart);
        }
        
        //
        // POST: /Cart/Edit/5
        [HttpPost]
        public ActionResult Edit(Cart cart)
        {
            var CanEdit = false;

            string userId = User.Identity.GetUserId();

            if (SecurityService.GetSecurityLevel(userId, "CART", "EDIT") == SecurityLevel.Edit)
                CanEdit = true;

            ViewBag.CanEdit = CanEdit;

            if (CanEdit)
            {
                if (ModelState.IsValid)
                {
                    // Excludes the cart itself, so saving with an unchanged label does not count
                    // as a duplicate. A clash redirects to the GET Edit page with the message in
                    // the query string instead of redisplaying the posted form.
                    if (Db.Carts.Any(c => c.Label == cart.Label && c.Id != cart.Id))
                    {
                        return RedirectToAction("Edit", new { id = cart.Id, fail = "Cart with that name already exists." });
                    }

                    // Attaching the posted object as Modified makes SaveChanges update every
                    // mapped column from the posted values.
                    Db.Entry(cart).State = EntityState.Modified;
                    Db.SaveChanges();

                    return RedirectToAction("Edit", new { id = cart.Id });
                }
                return View(cart);
            }

            //Redirect if cannot edit
            return Redirect("~/Home/Error" + "?alertError=" + "You do not have permission to edit item");
        }

        [HttpPost]
        public ActionResult AddCartTypeToCart(int cart, int cartType)
        {
            // Callers get the same JSON error for a permission failure as for bad input, so the
            // two cannot be told apart.
            if (SecurityService.GetSecurityLevel(User.Identity.GetUserId(), "CART", "EDIT") != SecurityLevel.Edit)
                return Content(JsonConvert.SerializeObject(new { result = "Error" }), "application/json");

            var c = Db.Carts.Find(cart);
            var ct = Db.CartTypes.Find(cartType);

            // Links a type only when both ids exist and the link is not there yet; for example, if
            // cart 3 already has type 2, posting cart=3, cartType=2 returns Error.
            if(c != null && ct != null && !c.CartTypes.Contains(ct))
            {
                c.CartTypes.Add(ct);
                // Saving writes the new row in the many-to-many link between carts and cart types.
                Db.SaveChanges();
                return Content(JsonConvert.SerializeObject(new {result = "Success" }), "application/json");
            }

            return Content(JsonConvert.SerializeObject(new { result = "Error" }), "application/json");

        }

        [HttpPost]
        public ActionResult RemoveCartType(int cart, int cartType)
        {
            if (SecurityService.GetSecurityLevel(User.Identity.GetUserId(), "CART", "EDIT") != SecurityLevel.Edit)
                return Content(JsonConvert.SerializeObject(new { result = "Error" }), "application/json");

            var c = Db.Carts.Find(cart);
            var ct = Db.CartTypes.Find(cartType);

            // Mirrors the add endpoint: the pair is removed only if both ids exist and the link is
            // present; otherwise the reply is Error.
            if (c != null && ct != null && c.CartTypes.Contains(ct))
            {
                c.CartTypes.Remove(ct);
                Db.SaveChanges();
                return Content(JsonConvert.SerializeObject(new { result = "Success" }), "application/json");
            }

            return Content(JsonConvert.SerializeObject(new { result = "Error" }), "application/json");
        }

        //
        // GET: /Cart/Delete/5
        [RolePermission]
        public ActionResult Delete(int id)
        {
            // No permission check happens here; the POST action below checks permission before
            // anything is deleted.
            Cart cart = Db.Carts.Find(id);
            return View(cart);
        }

        //
        // POST: /Cart/Delete/5
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            if (SecurityService.GetSecurityLevel(User.Identity.GetUserId(), "CART", "DELETE") != SecurityLevel.Edit)
                return Redirect("~/Home/Error" + "?alertError=" + "You do not have permission to delete item");

            Cart cart = Db.Carts.Find(id);
            if(cart != null)
            {
                // A cart that still holds current order details or receipts is kept, and the user
                // is sent back to the Delete page with a message.
                if(cart.CurrentCartOrderDetails.Any() || cart.PoDetailReceipts.Any())
                {
                    return RedirectToAction("Delete", new { fail = "Cart contains items." });
                }
                
                // Clears PreviousCartId on order details that point at this cart, so none keep a
                // reference to it once it is deleted. These changes are saved by the same
                // SaveChanges as the removal.
                cart.PreviousCartOrderDetails.ToList().ForEach(od =>
                {
                    od.PreviousCartId = null;
                });
            }
            else
            {
                // An unknown id simply returns to the list.
                return RedirectToAction("Index");
            }
            
            Db.Carts.Remove(cart);
            Db.SaveChanges();
            return RedirectToAction("Index");
        }        
        
        protected override void Dispose(bool disposing)
        {
            // Db is null when the constructor ended the request early, so it is checked before
            // disposing.
            if (Db != null)
                Db.Dispose();
            base.Dispose(disposing);
        }
    }
}
