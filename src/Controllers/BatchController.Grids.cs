/*
 * Serves the batch screens' grids and lookups. Each action opens its own Repository and reads
 * either batches or the conveyable orders of one batch. It projects them into display rows, sorts
 * them in memory and returns either a ten-row paged partial view or a JSON result. The four order
 * grids run the same query and projection and differ only in the partial view they render, so a
 * change to the row shape has to be copied to all four. Allocation, zone and item columns come
 * from helper methods of this controller, which receive the "Unknown" location fetched once per
 * request, and no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Helpers;
using TabletDirector.Models.DatabaseModels;
using MvcPaging;
using TabletDirector.Models;
using TabletDirector.Models.ViewModels;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {
        /// <summary>
        /// Lists batches for the batch grid. Filters are checked in a fixed order: with neither
        /// search nor active, every batch is shown; when active is given it wins and search is
        /// ignored; only otherwise is search applied. All four branches build the same BatchDisplay
        /// row, so a column change must be made in each of them.
        /// </summary>
        [Authorize(Roles = "Administrator,Supervisor")]
        public ActionResult Index(string search, bool? active, int? page)
        {
            var repo = new Repository();
            // The "Unknown" location is read once here and handed to GetAllocationStatus for every
            // batch, instead of being fetched again per row.
            var unknown = repo.GetLocation("Unknown");

            List<BatchDisplay> items;

            // A search of "" with active null also lands here, because IsNullOrEmpty treats the
            // empty string like null. In each row, CartType and PackOne come from the first order
            // header only. A batch with no headers gets "" for CartType, 0 for both counts and
            // false for PackOne and Active.
            if (string.IsNullOrEmpty(search) && active == null)
                items =
                    repo.FetchAll<Batch>()
                        .Select(
                            b =>
                                 new BatchDisplay
                                {
                                    Name = b.Name,
                                    CartType = b.OrderHeaders.Any() ? (b.OrderHeaders.First().CartType != null ? b.OrderHeaders.First().CartType.Name : "") : "",
                                    Device = GetDeviceForBatch(b),
                                    Sequence = b.Sequence,
                                    OrderCount = b.OrderHeaders.Any() ? b.OrderHeaders.Count : 0,
                                    LineCount = b.OrderHeaders.Any() ? b.OrderHeaders.SelectMany(oh => oh.OrderDetails).Count() : 0,
                                    Status = b.Status.ToString(),
                                    Notes = b.Notes,
                                    Zone = b.Zone != null ? b.Zone.Name : "",
                                    Cart = b.Cart != null ? b.Cart.Label : "",
                                    Value = b.Id,
                                    Active = b.OrderHeaders.Any() && b.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)),
                                    Allocation = GetAllocationStatus(b.OrderHeaders.SelectMany(oh => oh.OrderDetails).ToList(), unknown),
                                    CreateDateTime = b.CreateDateTime,
                                    Area = b.Area != null ? b.Area.Name : "",
                                    PackOne = b.OrderHeaders.Any() ? b.OrderHeaders.First().ChaosVerify : false
                                }).ToList();
            else if (active != null)
            {
                // With active true, the grid keeps batches having at least one order detail still
                // marked PickActive. With false it keeps the exact complement, so the two lists
                // together cover every batch, with none shown twice.
                if ((bool)active)
                {
                    items =
                        repo.FetchAll<Batch>().Where(b => b.OrderHeaders
                            .Any() && b.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))                                
                            .Select(
                                b =>
                                    new BatchDisplay
                                    {
                                        Name = b.Name,
                                        CartType = b.OrderHeaders.Any() ? (b.OrderHeaders.First().CartType != null ? b.OrderHeaders.First().CartType.Name : "") : "",
                                        Device = GetDeviceForBatch(b),
                                        Sequence = b.Sequence,
                                        OrderCount = b.OrderHeaders.Any() ? b.OrderHeaders.Count : 0,
                                        LineCount = b.OrderHeaders.Any() ? b.OrderHeaders.SelectMany(oh => oh.OrderDetails).Count() : 0,
                                        Status = b.Status.ToString(),
                                        Notes = b.Notes,
                                        Zone = b.Zone != null ? b.Zone.Name : "",
                                        Cart = b.Cart != null ? b.Cart.Label : "",
                                        Value = b.Id,
                                        Active = b.OrderHeaders.Any() && b.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)),
                                        Allocation = GetAllocationStatus(b.OrderHeaders.SelectMany(oh => oh.OrderDetails).ToList(), unknown),
                                        CreateDateTime = b.CreateDateTime,
                                        Area = b.Area != null ? b.Area.Name : "",
                                        PackOne = b.OrderHeaders.Any() ? b.OrderHeaders.First().ChaosVerify : false
                                    }).ToList();
                }
                else
                {
                    // The negated form of the active test: a batch with no orders qualifies. So
                    // does a batch whose orders have no lines, since All is true on an empty set.
                    items =
                        repo.FetchAll<Batch>().Where(b => !b.OrderHeaders
                            .Any() || b.OrderHeaders.All(o => o.OrderDetails.All(d => !d.PickActive)))
                            .Select(
                                b =>
                                    new BatchDisplay
                                    {
                                        Name = b.Name,
                                        CartType = b.OrderHeaders.Any() ? (b.OrderHeaders.First().CartType != null ? b.OrderHeaders.First().CartType.Name : "") : "",
                                        Device = GetDeviceForBatch(b),
                                        Sequence = b.Sequence,
                                        OrderCount = b.OrderHeaders.Any() ? b.OrderHeaders.Count : 0,
                                        LineCount = b.OrderHeaders.Any() ? b.OrderHeaders.SelectMany(oh => oh.OrderDetails).Count() : 0,
                                        Status = b.Status.ToString(),
                                        Notes = b.Notes,
                                        Zone = b.Zone != null ? b.Zone.Name : "",
                                        Cart = b.Cart != null ? b.Cart.Label : "",
                                        Value = b.Id,
                                        Active = b.OrderHeaders.Any() && b.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)),
                                        Allocation = GetAllocationStatus(b.OrderHeaders.SelectMany(oh => oh.OrderDetails).ToList(), unknown),
                                        CreateDateTime = b.CreateDateTime,
                                        Area = b.Area != null ? b.Area.Name : "",
                                        PackOne = b.OrderHeaders.Any() ? b.OrderHeaders.First().ChaosVerify : false
                                    }).ToList();
                }
            }
            else
            {
                // Matching is exact, not by substring. A batch is kept when its name, its cart
                // label, or the cart type name of any of its orders equals the term. The
                // CartTypeId test keeps orders without a cart type out of the name comparison.
                items =
                    repo.FetchAll<Batch>().Where(b => b.Name == search || (b.Cart != null && b.Cart.Label == search) || b.OrderHeaders.Any(oh => oh.CartTypeId.HasValue && oh.CartType.Name == search))
                        .Select(
                             b =>
                                 new BatchDisplay
                                 {
                                     Name = b.Name,
                                     CartType = b.OrderHeaders.Any() ? (b.OrderHeaders.First().CartType != null ? b.OrderHeaders.First().CartType.Name : "") : "",
                                     Device = GetDeviceForBatch(b),
                                     Sequence = b.Sequence,
                                     OrderCount = b.OrderHeaders.Any() ? b.OrderHeaders.Count : 0,
                                     LineCount = b.OrderHeaders.Any() ? b.OrderHeaders.SelectMany(oh => oh.OrderDetails).Count() : 0,
                                     Status = b.Status.ToString(),
                                     Notes = b.Notes,
                                     Zone = b.Zone != null ? b.Zone.Name : "",
                                     Cart = b.Cart != null ? b.Cart.Label : "",
                                     Value = b.Id,
                                     Active = b.OrderHeaders.Any() && b.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)),
                                     Allocation = GetAllocationStatus(b.OrderHeaders.SelectMany(oh => oh.OrderDetails).ToList(), unknown),
                                     CreateDateTime = b.CreateDateTime,
                                     Area = b.Area != null ? b.Area.Name : "",
                                     PackOne = b.OrderHeaders.Any() ? b.OrderHeaders.First().ChaosVerify : false
                                 }).ToList();
            }

            // Sorting by name and paging run in memory on the whole filtered list after ToList. A
            // missing page falls back to index 0, and each page holds ten rows.
            return PartialView("_Grid", items.OrderBy(b => b.Name).ToPagedList(page ?? 0, 10));
        }

        /// <summary>
        /// Shows the conveyable orders of one batch, one CartTypeGrid row per order header. The
        /// same batch string is used twice: as the key for the order query and as a cart label.
        /// That cart decides which rows are marked Selected.
        /// </summary>
        [Authorize(Roles = "Administrator,Supervisor")]
        public ActionResult CartTypeGrid(string batch, int? page)
        {
            // Only null is rejected; an empty string goes on to both lookups.
            if (batch == null)
                throw new ArgumentNullException("batch");

            var repo = new Repository();
            // Read once per request and passed to both GetAllocationZone and GetPutawayZone for
            // every row.
            var unknown = repo.GetLocation("Unknown");

            // Null when no cart carries this label; in that case no row is Selected.
            var cart = repo.GetCartByCartLabel(batch);

            // Orders are first put newest-first by CreateDateTime. The later OrderBy on Sequence
            // is stable, so orders sharing a Sequence keep this order. For example, two orders
            // both with Sequence 1 show the later-created one first.
            var allocatedOrders = repo.GetAllConveyableOrdersForBatch(batch).OrderByDescending(oh => oh.CreateDateTime).ToList();

            // TotalCube sums Quantity times ItemCube over the lines, so lines of 3 × 0.5 and 1 × 2
            // give 3.5. An order with no lines gets 0.1 rather than zero, while TotalQuantity
            // falls back to 0. Zone is guarded by ZoneId, but Area by the Area navigation itself.
            var items =
                allocatedOrders
                .Select(orderHeader => new CartTypeGrid
                {
                    CartTypeName = orderHeader.CartType != null ? orderHeader.CartType.Name : "",
                    OrderNumber = orderHeader.OrderNumber,
                    OrderStatus = orderHeader.OrderStatus.ToString(),
                    CreateDateTime = orderHeader.CreateDateTime,
                    Zone = orderHeader.ZoneId != null ? orderHeader.Zone.Name : "",
                    Area = orderHeader.Area != null ? orderHeader.Area.Name : "",
                    AllocatedZone = GetAllocationZone(orderHeader, unknown),
                    CustomerName = orderHeader.CustomerName,
                    CustomerCountry = orderHeader.CustomerCountry,
                    ShipMethod = orderHeader.ShipMethod,
                    VendorName = orderHeader.Vendor != null ? orderHeader.Vendor.VendorName : null,
                    StopNumber = orderHeader.StopNumber,
                    LineCount = orderHeader.OrderDetails.Count(),
                    TotalQuantity = orderHeader.OrderDetails.Any() ? orderHeader.OrderDetails.Sum(od => od.Quantity) : 0,
                    TotalCube = orderHeader.OrderDetails.Count > 0 ? orderHeader.OrderDetails.Sum(od => od.Quantity * od.ItemMaster.ItemCube) : (decimal).1,
                    Value = orderHeader.Id,
                    Sequence = orderHeader.Sequence,
                    Selected = cart != null && orderHeader.CartId == cart.Id,
                    OrderItem = GetItem(orderHeader),
                    OrderItemDescription = GetItemDescription(orderHeader),
                    ECommerceShop = orderHeader.ECommerceShop,
                    OrderHeaderNotes = orderHeader.Notes,
                    CustomField1 = orderHeader.CustomField1,
                    CustomField2 = orderHeader.CustomField2,
                    CustomField3 = orderHeader.CustomField3,
                    CustomField4 = orderHeader.CustomField4,
                    CustomField5 = orderHeader.CustomField5,
                    PutawayZone = GetPutawayZone(orderHeader, unknown)
                }).ToList();

            // The Sequence sort covers the full list in memory before the ten-row page is cut; a
            // null page means index 0.
            return PartialView("_CartTypeGrid", items.OrderBy(o => o.Sequence).ToPagedList(page ?? 0, 10));
        }

        /// <summary>
        /// Same query, row shape and ordering as CartTypeGrid; only the partial view differs.
        /// </summary>
        [Authorize(Roles = "Administrator,Supervisor")]
        public ActionResult PackOneCartTypeGrid(string batch, int? page)
        {
            if (batch == null)
                throw new ArgumentNullException("batch");

            var repo = new Repository();
            var unknown = repo.GetLocation("Unknown");

            // Null when no cart has this label, which leaves every row unselected.
            var cart = repo.GetCartByCartLabel(batch);

            // Newest-first here becomes the tie order within equal Sequence values after the final
            // sort.
            var allocatedOrders = repo.GetAllConveyableOrdersForBatch(batch).OrderByDescending(oh => oh.CreateDateTime).ToList();

            var items =
                allocatedOrders
                .Select(orderHeader => new CartTypeGrid
                {
                    CartTypeName = orderHeader.CartType != null ? orderHeader.CartType.Name : "",
                    OrderNumber = orderHeader.OrderNumber,
                    OrderStatus = orderHeader.OrderStatus.ToString(),
                    CreateDateTime = orderHeader.CreateDateTime,
                    Zone = orderHeader.ZoneId != null ? orderHeader.Zone.Name : "",
                    Area = orderHeader.Area != null ? orderHeader.Area.Name : "",
                    AllocatedZone = GetAllocationZone(orderHeader, unknown),
                    CustomerName = orderHeader.CustomerName,
                    CustomerCountry = orderHeader.CustomerCountry,
                    ShipMethod = orderHeader.ShipMethod,
                    VendorName = orderHeader.Vendor != null ? orderHeader.Vendor.VendorName : null,
                    StopNumber = orderHeader.StopNumber,
                    LineCount = orderHeader.OrderDetails.Count(),
                    TotalQuantity = orderHeader.OrderDetails.Any() ? orderHeader.OrderDetails.Sum(od => od.Quantity) : 0,
                    TotalCube = orderHeader.OrderDetails.Count > 0 ? orderHeader.OrderDetails.Sum(od => od.Quantity * od.ItemMaster.ItemCube) : (decimal).1,
                    Value = orderHeader.Id,
                    Sequence = orderHeader.Sequence,
                    Selected = cart != null && orderHeader.CartId == cart.Id,
                    OrderItem = GetItem(orderHeader),
                    OrderItemDescription = GetItemDescription(orderHeader),
                    ECommerceShop = orderHeader.ECommerceShop,
                    OrderHeaderNotes = orderHeader.Notes,
                    CustomField1 = orderHeader.CustomField1,
                    CustomField2 = orderHeader.CustomField2,
                    CustomField3 = orderHeader.CustomField3,
                    CustomField4 = orderHeader.CustomField4,
                    CustomField5 = orderHeader.CustomField5,
                    PutawayZone = GetPutawayZone(orderHeader, unknown)
                }).ToList();

            // Ten rows per page, sorted by Sequence in memory, as in the other order grids.
            return PartialView("_PackOneCartTypeGrid", items.OrderBy(o => o.Sequence).ToPagedList(page ?? 0, 10));
        }

        /// <summary>
        /// Same query, row shape and ordering as CartTypeGrid, rendered through the QA check view.
        /// </summary>
        [Authorize(Roles = "Administrator,Supervisor")]
        public ActionResult QACheckGrid(string batch, int? page)
        {
            if (batch == null)
                throw new ArgumentNullException("batch");

            var repo = new Repository();
            var unknown = repo.GetLocation("Unknown");

            var cart = repo.GetCartByCartLabel(batch);

            // Newest-first order survives only among orders with equal Sequence once the stable
            // sort below runs.
            var allocatedOrders = repo.GetAllConveyableOrdersForBatch(batch).OrderByDescending(oh => oh.CreateDateTime).ToList();

            var items =
                allocatedOrders
                .Select(orderHeader => new CartTypeGrid
                {
                    CartTypeName = orderHeader.CartType != null ? orderHeader.CartType.Name : "",
                    OrderNumber = orderHeader.OrderNumber,
                    OrderStatus = orderHeader.OrderStatus.ToString(),
                    CreateDateTime = orderHeader.CreateDateTime,
                    Zone = orderHeader.ZoneId != null ? orderHeader.Zone.Name : "",
                    Area = orderHeader.Area != null ? orderHeader.Area.Name : "",
                    AllocatedZone = GetAllocationZone(orderHeader, unknown),
                    CustomerName = orderHeader.CustomerName,
                    CustomerCountry = orderHeader.CustomerCountry,
                    ShipMethod = orderHeader.ShipMethod,
                    VendorName = orderHeader.Vendor != null ? orderHeader.Vendor.VendorName : null,
                    StopNumber = orderHeader.StopNumber,
                    LineCount = orderHeader.OrderDetails.Count(),
                    TotalQuantity = orderHeader.OrderDetails.Any() ? orderHeader.OrderDetails.Sum(od => od.Quantity) : 0,
                    TotalCube = orderHeader.OrderDetails.Count > 0 ? orderHeader.OrderDetails.Sum(od => od.Quantity * od.ItemMaster.ItemCube) : (decimal).1,
                    Value = orderHeader.Id,
                    Sequence = orderHeader.Sequence,
                    Selected = cart != null && orderHeader.CartId == cart.Id,
                    OrderItem = GetItem(orderHeader),
                    OrderItemDescription = GetItemDescription(orderHeader),
                    ECommerceShop = orderHeader.ECommerceShop,
                    OrderHeaderNotes = orderHeader.Notes,
                    CustomField1 = orderHeader.CustomField1,
                    CustomField2 = orderHeader.CustomField2,
                    CustomField3 = orderHeader.CustomField3,
                    CustomField4 = orderHeader.CustomField4,
                    CustomField5 = orderHeader.CustomField5,
                    PutawayZone = GetPutawayZone(orderHeader, unknown)
                }).ToList();

            // A null page starts at index 0; the whole list is sorted before paging.
            return PartialView("_QACheckCartTypeGrid", items.OrderBy(o => o.Sequence).ToPagedList(page ?? 0, 10));
        }

        /// <summary>
        /// Finds at most one batch for a cart-bound client. The term is tried by substring against
        /// batch names on the given cart, then against cart labels, zone names, location names and
        /// area names. The search stops at the first step that yields a batch, and the result goes
        /// back as JSON.
        /// </summary>
        [Authorize]
        public ActionResult Search(string term, int limit, int? cartId, bool? activeOnly = false)
        {
            // An explicit cartId wins; otherwise the signed-in user's cart is used. Without a
            // positive cart id the reply carries an empty rows list rather than null, which
            // differs from the no-match reply at the end.
            cartId = cartId ?? CurrentUser.CartId;
            if (cartId == null || cartId <= 0)
                return Json(new { rows = new List<object>() }, JsonRequestBehavior.AllowGet);

            var repo = new Repository();
            // A null term becomes "", and Contains("") matches every name. So an empty term
            // returns the batch on this cart with the lowest Sequence.
            if (term == null)
                term = "";

            // Each variable holds the first match of its step; after the cascade only batch is
            // read.
            Cart cart = null;
            Batch batch = null;
            Zone zone = null;
            Location location = null;
            Area area = null;

            // The loop body runs at most once. It takes the first element of the Sequence-ordered
            // list, which is the lowest-Sequence batch on this cart whose name contains the term.
            foreach (var batchObj in repo.FetchAll<Batch>().Where(b => b.Cart != null && b.Cart.Id == cartId && b.Name.Contains(term)).OrderBy(b => b.Sequence).ToList())
            {
                batch = batchObj;
                break;
            }

            if (batch == null)
            {
                // The first cart whose label contains the term is taken without any ordering, so
                // among several matches the choice follows the order the query returns. Its
                // batches are not limited to the cartId requested.
                foreach (var cartObj in repo.FetchAll<Cart>().Where(c => c.Label.Contains(term)).ToList())
                {
                    cart = cartObj;
                    foreach (var batchObj in repo.FetchAll<Batch>().Where(b => b.Cart != null && b.Cart.Id == cart.Id).OrderBy(b => b.Sequence).ToList())
                    {
                        batch = batchObj;
                        break;
                    }
                    // This break leaves after the first matching cart even when that cart has no
                    // batches. Other matching carts are never tried, and the search moves on to
                    // zones.
                    break;
                }
            }

            if (batch == null)
            {
                // Same pattern by zone name: the first matching zone, then its lowest-Sequence
                // batch; a zone without batches ends this step.
                foreach (var zoneObj in repo.FetchAll<Zone>().Where(z => z.Name.Contains(term)).ToList())
                {
                    zone = zoneObj;
                    foreach (var batchObj in repo.FetchAll<Batch>().Where(b => b.Zone != null && b.Zone.Id == zone.Id).OrderBy(b => b.Sequence).ToList())
                    {
                        batch = batchObj;
                        break;
                    }
                    break;
                }
            }

            if (batch == null)
            {
                foreach (var locationObj in repo.FetchAll<Location>().Where(l => l.Name.Contains(term)).ToList())
                {
                    location = locationObj;
                    // Locations are linked through LocationId rather than a navigation property,
                    // so batches with a null LocationId are excluded explicitly.
                    foreach (var batchObj in repo.FetchAll<Batch>().Where(b => b.LocationId != null && b.LocationId == location.Id).OrderBy(b => b.Sequence).ToList())
                    {
                        batch = batchObj;
                        break;
                    }
                    break;
                }
            }

            if (batch == null)
            {
                // Last step, by area name. If it also finds nothing, batch stays null and the
                // reply's rows is null.
                foreach (var areaObj in repo.FetchAll<Area>().Where(l => l.Name.Contains(term)).ToList())
                {
                    area = areaObj;
                    foreach (var batchObj in repo.FetchAll<Batch>().Where(b => b.Area != null && b.Area.Id == area.Id).OrderBy(b => b.Sequence).ToList())
                    {
                        batch = batchObj;
                        break;
                    }
                    break;
                }
            }

            if (batch != null)
            {
                // With activeOnly true, a found batch with no PickActive detail is dropped rather
                // than replaced by the next candidate. The reply then has no batch even if another
                // matching batch is active. A null activeOnly behaves like false.
                if (activeOnly == true && !batch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive))) batch = null;
            }

            // rows is null when nothing matched; otherwise it holds the one batch's fields passed
            // through Yield. Missing zone, area or location become "", and status is taken from
            // StatusTranslation, not Status.
            return Json(new
            {
                rows = (batch == null)
                    ? null
                    : (new
                    {
                        id = batch.Id,
                        name = batch.Name,
                        zone = batch.Zone == null ? "" : batch.Zone.Name,
                        area = batch.Area == null ? "" : batch.Area.Name,
                        location = batch.Location == null ? "" : batch.Location.Name,
                        status = batch.StatusTranslation
                    }).Yield()
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Lists every batch on the cart that has a location, ordered by Sequence. Batches assigned
        /// to the cart without a LocationId are left out, and an unmatched cartId yields an empty
        /// rows list.
        /// </summary>
        [Authorize]
        public ActionResult GetByCart(int cartId)
        {
            var repository = new Repository();

            // ToList runs the query before the anonymous projection, so the null checks for zone,
            // area and location are evaluated in memory on loaded batches.
            return Json(new
            {
                rows = repository.FetchAll<Batch>().Where(b => b.LocationId != null && b.CartId == cartId).OrderBy(b => b.Sequence).ToList().Select(batch => new
                {
                    id = batch.Id,
                    name = batch.Name,
                    zone = batch.Zone == null ? "" : batch.Zone.Name,
                    area = batch.Area == null ? "" : batch.Area.Name,
                    location = batch.Location == null ? "" : batch.Location.Name
                })
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same query, row shape and ordering as CartTypeGrid, rendered through the CSV view.
        /// </summary>
        public ActionResult CSVGrid(string batch, int? page)
        {
            if (batch == null)
                throw new ArgumentNullException("batch");

            var repo = new Repository();
            var unknown = repo.GetLocation("Unknown");

            // Null when no cart carries this label; Selected is then false for every row.
            var cart = repo.GetCartByCartLabel(batch);

            var allocatedOrders = repo.GetAllConveyableOrdersForBatch(batch).OrderByDescending(oh => oh.CreateDateTime).ToList();

            // Any change to the CartTypeGrid columns must be mirrored in the three other order
            // grids, whose projections are identical.
            var items =
                allocatedOrders
                .Select(orderHeader => new CartTypeGrid
                {
                    CartTypeName = orderHeader.CartType != null ? orderHeader.CartType.Name : "",
                    OrderNumber = orderHeader.OrderNumber,
                    OrderStatus = orderHeader.OrderStatus.ToString(),
                    CreateDateTime = orderHeader.CreateDateTime,
                    Zone = orderHeader.ZoneId != null ? orderHeader.Zone.Name : "",
                    Area = orderHeader.Area != null ? orderHeader.Area.Name : "",
                    AllocatedZone = GetAllocationZone(orderHeader, unknown),
                    CustomerName = orderHeader.CustomerName,
                    CustomerCountry = orderHeader.CustomerCountry,
                    ShipMethod = orderHeader.ShipMethod,
                    VendorName = orderHeader.Vendor != null ? orderHeader.Vendor.VendorName : null,
                    StopNumber = orderHeader.StopNumber,
                    LineCount = orderHeader.OrderDetails.Count(),
                    TotalQuantity = orderHeader.OrderDetails.Any() ? orderHeader.OrderDetails.Sum(od => od.Quantity) : 0,
                    TotalCube = orderHeader.OrderDetails.Count > 0 ? orderHeader.OrderDetails.Sum(od => od.Quantity * od.ItemMaster.ItemCube) : (decimal).1,
                    Value = orderHeader.Id,
                    Sequence = orderHeader.Sequence,
                    Selected = cart != null && orderHeader.CartId == cart.Id,
                    OrderItem = GetItem(orderHeader),
                    OrderItemDescription = GetItemDescription(orderHeader),
                    ECommerceShop = orderHeader.ECommerceShop,
                    OrderHeaderNotes = orderHeader.Notes,
                    CustomField1 = orderHeader.CustomField1,
                    CustomField2 = orderHeader.CustomField2,
                    CustomField3 = orderHeader.CustomField3,
                    CustomField4 = orderHeader.CustomField4,
                    CustomField5 = orderHeader.CustomField5,
                    PutawayZone = GetPutawayZone(orderHeader, unknown)
                }).ToList();

            // Sorted by Sequence over the full list, then cut into ten-row pages starting at index
            // 0 when page is null.
            return PartialView("_CSVGrid", items.OrderBy(o => o.Sequence).ToPagedList(page ?? 0, 10));
        }
    }
}
