/*
 * Provides the shared allocation workflow for a tenant site: it resolves the site from the request
 * host, opens that site's database, and wraps the subclass's AllocateAllOrderLines with line
 * ordering, per-host locking, e-commerce status reporting, and unallocation. Unallocation clears
 * PickLocationId on open lines and then calls CombineLines, which merges rows that share order,
 * line number, item and unit of measure back into one row. GetAllAvailableInventories works out
 * per-location stock not yet committed to open lines. GetDummyLocationId supplies the placeholder
 * location whose presence on a line marks an order as only partly allocated.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Web;
using EntityFramework.Extensions;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Services;
using System.Data.Entity;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.LocalServices
{
    /// <summary>
    /// Subclasses supply the actual placement in AllocateAllOrderLines; everything else here reads
    /// and writes through Site.ConnectionString, which the constructor must have set.
    /// </summary>
    public abstract class AllocationServiceBase : IAllocationService
    {
        /// <summary>
        /// Holds the first AppSettings row of the site database, read once in the constructor; its
        /// Ecommerce and UseLocationTypeForAllocation flags steer the methods below.
        /// </summary>
        internal AppSettings _settings;
        /// <summary>
        /// Name used to find or create the placeholder location in GetDummyLocationId.
        /// </summary>
        internal const string DummylocationName = "UNKNOWN";

        /// <summary>
        /// Maps each request host to its own lock object, so allocations for one host run one at a
        /// time within this process while different hosts do not block each other.
        /// </summary>
        internal static readonly Dictionary<string, object> LocksDictionary = new Dictionary<string, object>();

        internal ILoggerService Logger { get; set; }
        internal IPrePickService PrePickService { get; set; }
        /// <summary>
        /// Long-lived site context created in the constructor; several methods instead open
        /// short-lived contexts on the same connection string.
        /// </summary>
        internal DataContext Db{ get; set; }
        internal IHttpContextWrapper RequestContext { get; set; }
        internal HostService HostService { get; set; }
        /// <summary>
        /// The master-data record for the current site, supplying the connection string and the
        /// standalone flag.
        /// </summary>
        internal Site Site { get; set; }
        internal OrderService OrderService { get; set; }

        protected AllocationServiceBase(ILoggerService logger, IPrePickService prePickService, DataContext db, IHttpContextWrapper requestContext,
            OrderService orderService)
        {
            Logger = logger;
            PrePickService = prePickService;
            RequestContext = requestContext;
            OrderService = orderService;

            // The host name is the key both for choosing the site and for the entry in
            // LocksDictionary.
            var hostName = RequestContext.Request.Url.Host;
            var mdc = new MasterDataContext();
            // With several sites the host must match a site's HostName; with one or none, the
            // first site is taken regardless of host.
            if (mdc.Sites.Count() > 1)
            {
                Site = mdc.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (Site == null)
                {
                    // An unknown host ends the request with a 500 status and no body, and the
                    // constructor returns before Db, _settings or the lock entry are set.
                    HttpContext.Current.Response.StatusCode = 500;
                    HttpContext.Current.Response.StatusDescription =
                        $"This site [{hostName}] is not yet setup.  Contact your support administrator.";
                    HttpContext.Current.Response.SuppressContent = true;
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                Site = mdc.Sites.FirstOrDefault();
            }

            // Standalone sites ignore the stored connection string and use the application's own
            // "DataContext" connection string instead.
            if (Site.IsStandalone)
                Site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;

            Db = new DataContext(Site.ConnectionString);
            _settings = Db.AppSettings.FirstOrDefault();

            // Adding to this static dictionary is locked, so only one request adds a new host.
            lock (LocksDictionary)
            {
                if (!LocksDictionary.ContainsKey(RequestContext.Request.Url.Host))
                    LocksDictionary.Add(RequestContext.Request.Url.Host, new object());
            }
        }

        /// <summary>
        /// Receives open line ids already sorted by order sequence, order creation time, line
        /// sequence and id, and returns an id list that the public allocate methods pass back
        /// unchanged.
        /// </summary>
        public abstract IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds);

        /// <summary>
        /// Clears pick locations on a batch's open lines, then merges any duplicate rows that
        /// leaves behind.
        /// </summary>
        public virtual void UnallocateBatch(int batchId)
        {
            using (var data = new DataContext(Site.ConnectionString))
            {
                Logger.Debug("Unallocating Batch Id: {0}", batchId);
                // Only lines that are not Complete or Packed, have no recorded picks and currently
                // hold a pick location are cleared; the bulk Update returns the number of rows it
                // changed, which is logged.
                var cnt = data.OrderDetails
                    .Where(od => od.OrderHeader.BatchId == batchId &&
                                 (int) od.Status != (int) OrderDetailStatus.Complete &&
                                 (int) od.Status != (int) OrderDetailStatus.Packed &&
                                 od.OrderDetailPicks.Any() == false &&
                                 od.PickLocation != null)
                    .Update(od => new OrderDetail { PickLocationId = null });
                data.SaveChanges();
                // CombineLines gets every line id in the batch; it applies its own filter for
                // unallocated open lines.
                var ids = data.OrderDetails.Where(od => od.OrderHeader.BatchId == batchId).Select(od => od.Id).ToList();
                CombineLines(ids);
                Logger.Debug("DONE Unallocating Batch Id: {0}, {1} lines cleared", batchId, cnt);
            }
        }

        /// <summary>
        /// Same as UnallocateBatch for one order, except that it skips lines flagged PickActive
        /// rather than lines that already have picks.
        /// </summary>
        public virtual void UnallocateOrder(int orderHeaderId)
        {
            using (var data = new DataContext(Site.ConnectionString))
            {
                Logger.Debug("Unallocating Order Id: {0}", orderHeaderId);
                var cnt = data.OrderDetails
                    .Where(od => od.OrderHeaderId == orderHeaderId &&
                                 (int) od.Status != (int) OrderDetailStatus.Complete &&
                                 (int) od.Status != (int) OrderDetailStatus.Packed &&
                                 od.PickLocation != null &&
                                 od.PickActive == false)
                    .Update(od => new OrderDetail { PickLocationId = null });
                data.SaveChanges();
                // The ids are read through the long-lived Db context, while the clearing above
                // went through the local one.
                var ids = Db.OrderDetails.Where(od => od.OrderHeaderId == orderHeaderId).Select(od => od.Id).ToList();
                CombineLines(ids);
                Logger.Debug("DONE Unallocating Order Id: {0}, {1} lines cleared", orderHeaderId, cnt);
            }
        }

        /// <summary>
        /// Clears pick locations on the given lines only when the order of the first id is not
        /// InProcess; the other ids are not checked against their own orders.
        /// </summary>
        public virtual void UnallocatePartial(IEnumerable<int> ids)
        {
            if (ids.Any() && Db.OrderDetails.Find(ids.FirstOrDefault()).OrderHeader.OrderStatus != OrderStatus.InProcess)
            {
                // Same conditions as UnallocateOrder: open, holding a location, and not
                // PickActive.
                Db.OrderDetails.Where(od => ids.Contains(od.Id) &&
                                            (int) od.Status != (int) OrderDetailStatus.Complete &&
                                            (int) od.Status != (int) OrderDetailStatus.Packed &&
                                            od.PickLocation != null &&
                                            od.PickActive == false)
                    .Update(od => new OrderDetail { PickLocationId = null });
                Db.SaveChanges();
                CombineLines(ids.ToList());
            }
        }

        /// <summary>
        /// Runs the subclass allocation over a batch while holding the host's lock, then, for
        /// e-commerce sites, reports each order's result to the host system.
        /// </summary>
        public virtual IEnumerable<int> AllocateBatch(int batchId)
        {
            lock (LocksDictionary[RequestContext.Request.Url.Host])
            {
                try
                {
                    Logger.Debug("Allocating Batch Id: {0} ", batchId);
                    // The ordering decides the sequence in which lines reach
                    // AllocateAllOrderLines: order Sequence first, then order creation time, then
                    // line Sequence, with Id breaking ties.
                    var ids = Db.OrderDetails
                        .Where(od => od.OrderHeader.BatchId == batchId &&
                                     (int) od.Status != (int) OrderDetailStatus.Complete &&
                                     (int) od.Status != (int) OrderDetailStatus.Packed)
                        .OrderBy(od => od.OrderHeader.Sequence)
                        .ThenBy(od => od.OrderHeader.CreateDateTime)
                        .ThenBy(od => od.Sequence)
                        .ThenBy(od => od.Id)
                        .Select(od => od.Id)
                        .ToList();
                    var results = AllocateAllOrderLines(ids);
                    // Pauses two seconds after allocation and before the order headers are read
                    // back.
                    Thread.Sleep(new TimeSpan(0, 0, 0, 2));
                    if (_settings.Ecommerce)
                    {
                        // HostService is created lazily and kept on the instance for later calls.
                        if (HostService == null)
                            HostService = new HostService(Logger, Db, PrePickService, RequestContext);
                        var orderHeaders = Db.OrderHeaders.Where(o => o.BatchId == batchId).Select(o => o).ToList();
                        foreach (var orderHeader in orderHeaders)
                        {
                            // Looked up once per order; if the placeholder location does not exist
                            // yet, the first call creates it.
                            var dummyLoc = GetDummyLocationId();
                            var lines = orderHeader.OrderDetails.Where(d =>
                                d.Status != OrderDetailStatus.Complete && d.Status != OrderDetailStatus.Packed);
                            // An order whose open lines include one placed at the placeholder
                            // location is set to Hold and reported as "Partial Allocation"; every
                            // other order, including one with no open lines, is reported as
                            // "Allocated" and its status is left alone.
                            if (lines.Any() && lines.Any(l => l.PickLocationId == dummyLoc))
                            {
                                orderHeader.OrderStatus = OrderStatus.Hold;
                                HostService.SendAllocationStatus(new AllocationStatus
                                {
                                    Status = "Partial Allocation",
                                    OrderNumber = orderHeader.OrderNumber,
                                    ExternalId = orderHeader.ExternalId,
                                    SystemDefinedField = orderHeader.SystemDefinedField,
                                    ExternalSystem = orderHeader.ECommerceShop
                                });
                                // Persists the Hold status; the "Allocated" branch changes
                                // nothing, so it does not save.
                                Db.SaveChanges();
                            }
                            else
                            {
                                HostService.SendAllocationStatus(new AllocationStatus
                                {
                                    Status = "Allocated",
                                    OrderNumber = orderHeader.OrderNumber,
                                    ExternalId = orderHeader.ExternalId,
                                    SystemDefinedField = orderHeader.SystemDefinedField,
                                    ExternalSystem = orderHeader.ECommerceShop
                                });
                            }
                        }
                    }

                    Logger.Debug("DONE Allocating Batch Id: {0} ", batchId);
                    return results;
                }
                catch (Exception e)
                {
                    Logger.ErrorException("Allocation Error", e);
                }
            }

            return null;
        }

        /// <summary>
        /// Single-order counterpart of AllocateBatch, with the same lock, line ordering, status
        /// reporting and null result on error, but without the two-second pause.
        /// </summary>
        public IEnumerable<int> AllocateOrder(int orderHeaderId)
        {
            lock (LocksDictionary[RequestContext.Request.Url.Host])
            {
                try
                {
                    Logger.Debug("Allocating Order Id: {0} ", orderHeaderId);
                    var ids = Db.OrderDetails
                        .Where(od => od.OrderHeaderId == orderHeaderId &&
                                     (int) od.Status != (int) OrderDetailStatus.Complete &&
                                     (int) od.Status != (int) OrderDetailStatus.Packed)
                        .OrderBy(od => od.OrderHeader.Sequence)
                        .ThenBy(od => od.OrderHeader.CreateDateTime)
                        .ThenBy(od => od.Sequence)
                        .ThenBy(od => od.Id)
                        .Select(od => od.Id)
                        .ToList();

                    var results = AllocateAllOrderLines(ids);
                    if (_settings.Ecommerce)
                    {
                        if (HostService == null)
                            HostService = new HostService(Logger, Db, PrePickService, RequestContext);
                        var dummyLoc = GetDummyLocationId();
                        // FirstOrDefault is dereferenced directly, so an id with no matching order
                        // throws and ends in the catch below.
                        var oh = Db.OrderHeaders.FirstOrDefault(o => o.Id == orderHeaderId);
                        var lines = oh.OrderDetails.Where(d =>
                            d.Status != OrderDetailStatus.Complete && d.Status != OrderDetailStatus.Packed);
                        if (lines.Any() && lines.Any(l => l.PickLocationId == dummyLoc))
                        {
                            oh.OrderStatus = OrderStatus.Hold;
                            HostService.SendAllocationStatus(new AllocationStatus
                            {
                                Status = "Partial Allocation",
                                OrderNumber = oh.OrderNumber,
                                ExternalId = oh.ExternalId,
                                SystemDefinedField = oh.SystemDefinedField,
                                ExternalSystem = oh.ECommerceShop
                            });
                            Db.SaveChanges();
                        }
                        else
                        {
                            HostService.SendAllocationStatus(new AllocationStatus
                            {
                                Status = "Allocated",
                                OrderNumber = oh.OrderNumber,
                                ExternalId = oh.ExternalId,
                                SystemDefinedField = oh.SystemDefinedField,
                                ExternalSystem = oh.ECommerceShop
                            });
                        }
                    }

                    Logger.Debug("DONE Allocating Order Id: {0} ", orderHeaderId);
                    return results;
                }
                catch (Exception e)
                {
                    Logger.ErrorException("Allocation Error", e);
                }
            }

            return null;
        }

        /// <summary>
        /// Unallocation clears pick locations and merges split lines before the allocation pass
        /// re-reads the batch's open lines; only the allocation step takes the host lock.
        /// </summary>
        public IEnumerable<int> ReallocateBatch(int batchId)
        {
            Logger.Debug("Re-Allocating Batch Id: {0} ", batchId);
            UnallocateBatch(batchId);
            return AllocateBatch(batchId);
        }

        /// <summary>
        /// Same two steps for one order: UnallocateOrder, then AllocateOrder.
        /// </summary>
        public IEnumerable<int> ReallocateOrder(int orderHeaderId)
        {
            Logger.Debug("Re-Allocating Order Id: {0} ", orderHeaderId);
            UnallocateOrder(orderHeaderId);
            return AllocateOrder(orderHeaderId);
        }

        /// <summary>
        /// Merges open, unallocated lines of the given ids that share order, line number, item and
        /// unit of measure into one row. Example: three such rows with quantities 2, 3 and 5 become
        /// one row of 10, and the other two rows are deleted.
        /// </summary>
        private void CombineLines(List<int> lineIds)
        {
            using (var db = new DataContext(Site.ConnectionString))
            {
                Logger.Debug("CALLED: CombineLines");

                // The grouping is materialised with ToList, and only groups with more than one row
                // are kept, so single lines are never touched.
                var linesToClear = db.OrderDetails.Include(d => d.ItemMaster).Where(od =>
                        lineIds.Contains(od.Id) && od.PickLocationId == null &&
                        (int) od.Status != (int) OrderDetailStatus.Complete &&
                        (int) od.Status != (int) OrderDetailStatus.Packed)
                    .GroupBy(od =>
                        new
                        {
                            OrderHeaderId = od.OrderHeaderId,
                            LineNumber = od.LineNumber,
                            ItemMasterId = od.ItemMasterId,
                            UnitOfMeasure = od.UnitOfMeasure
                        })
                    .Where(grp => grp.Count() > 1).ToList();

                var orderIds = linesToClear.Select(g => g.Key.OrderHeaderId).ToList();
                // Loads the affected orders with their lines into the same context, so the
                // entities compared below are the tracked instances that can be edited and
                // removed.
                var orderHeaders = db.OrderHeaders.Include(oh => oh.OrderDetails)
                    .Where(oh => orderIds.Contains(oh.Id)).ToList();

                foreach (var group in linesToClear)
                {
                    // The first row in each group keeps the summed quantity; which row comes first
                    // follows the order the query returns them in.
                    var firstLine = group.First();
                    // Rows are matched against the order's loaded lines, limited to the members
                    // of the group, so only unallocated open lines are folded in.
                    var secondLines =
                        orderHeaders.First(oh => oh.Id == firstLine.OrderHeaderId).OrderDetails.Where(od =>
                            od.Id != firstLine.Id &&
                            group.Any(g => g.Id == od.Id) &&
                            od.OrderHeaderId == group.Key.OrderHeaderId &&
                            od.LineNumber == group.Key.LineNumber &&
                            od.ItemMasterId == group.Key.ItemMasterId &&
                            od.UnitOfMeasure == group.Key.UnitOfMeasure &&
                            (int) od.Status != (int) OrderDetailStatus.Complete &&
                            (int) od.Status != (int) OrderDetailStatus.Packed).ToList();
                    var sumQty = secondLines.Sum(od => od.Quantity);
                    firstLine.Quantity += sumQty;
                    // Rows are deleted only after their quantities have been added to the
                    // surviving row, and nothing is written until the SaveChanges after the loop.
                    secondLines.ForEach(od => db.OrderDetails.Remove(od));
                }

                db.SaveChanges();

                // Orders flagged CanConvertToEaches go through OrderService.ConvertEachesToCases,
                // and the same merge is then repeated on the order as freshly read in a new
                // context.
                foreach (var oh in orderHeaders)
                {
                    if (oh.CanConvertToEaches)
                    {
                        OrderService.ConvertEachesToCases(oh.Id);
                        using (var data = new DataContext(Site.ConnectionString))
                        {
                            var orderHeader = data.OrderHeaders.Find(oh.Id);
                            // Here every open, unallocated line of the order is considered, not
                            // only the ids passed in.
                            var toClear = orderHeader.OrderDetails
                                .Where(od => od.PickLocationId == null &&
                                             (int) od.Status != (int) OrderDetailStatus.Complete &&
                                             (int) od.Status != (int) OrderDetailStatus.Packed)
                                .GroupBy(od =>
                                    new
                                    {
                                        OrderHeaderId = od.OrderHeaderId,
                                        LineNumber = od.LineNumber,
                                        ItemMasterId = od.ItemMasterId,
                                        UnitOfMeasure = od.UnitOfMeasure
                                    })
                                .Where(grp => grp.Count() > 1).ToList();
                            foreach (var groupedLine in toClear)
                            {
                                var first = groupedLine.First();
                                var secondLines =
                                    orderHeader.OrderDetails.Where(od => od.Id != first.Id &&
                                                                         groupedLine.Any(g => g.Id == od.Id) &&
                                                                         od.OrderHeaderId ==
                                                                         groupedLine.Key.OrderHeaderId &&
                                                                         od.LineNumber ==
                                                                         groupedLine.Key.LineNumber &&
                                                                         od.ItemMasterId ==
                                                                         groupedLine.Key.ItemMasterId &&
                                                                         od.UnitOfMeasure ==
                                                                         groupedLine.Key.UnitOfMeasure &&
                                                                         (int) od.Status !=
                                                                         (int) OrderDetailStatus.Complete &&
                                                                         (int) od.Status !=
                                                                         (int) OrderDetailStatus.Packed).ToList();

                                var sumQty = secondLines.Sum(od => od.Quantity);
                                first.Quantity += sumQty;
                                secondLines.ForEach(d => data.OrderDetails.Remove(d));
                            }

                            data.SaveChanges();
                        }
                    }
                }

                Logger.Debug("DONE: CombineLines");
            }
        }

        /// <summary>
        /// Returns the id of the location named UNKNOWN, creating and saving it on first use; its
        /// PickSequence of int.MaxValue sorts it after every real location.
        /// </summary>
        public int GetDummyLocationId()
        {
            var loc = Db.Locations.FirstOrDefault(l => l.Name == DummylocationName);
            if (loc == null)
            {
                loc = new Location
                    { Name = DummylocationName, DisplayName = DummylocationName, PickSequence = int.MaxValue };
                Db.Locations.Add(loc);
                Db.SaveChanges();
            }

            return loc.Id;
        }

        /// <summary>
        /// Sets each batch order's ZoneId to the one zone shared by all of its lines' pick
        /// locations, otherwise to null. An order with no lines also gets null, because All is true
        /// on an empty set but the distinct zone count is 0, not 1.
        /// </summary>
        private void CheckForSingleZoneForBatch(int batchId)
        {
            var orderHeaders = Db.OrderHeaders.Include(oh => oh.OrderDetails)
                .Include(oh => oh.OrderDetails.Select(od => od.PickLocation))
                .Where(oh => oh.BatchId == batchId).ToList();

            foreach (var orderHeader in orderHeaders)
            {
                // Any line without a pick location or without a zone on it makes the order mixed,
                // so ZoneId becomes null.
                if (orderHeader.OrderDetails.All(od => od.PickLocation != null && od.PickLocation.ZoneId.HasValue))
                {
                    if (orderHeader.OrderDetails.Select(od => od.PickLocation.ZoneId).Distinct().Count() == 1)
                    {
                        orderHeader.ZoneId = orderHeader.OrderDetails.First().PickLocation.ZoneId;
                        continue;
                    }
                }

                orderHeader.ZoneId = null;
            }

            Db.SaveChanges();
        }

        /// <summary>
        /// Single-order version of CheckForSingleZoneForBatch with the same rules; Single throws if
        /// the id matches no order.
        /// </summary>
        private void CheckForSingleZoneForOrder(int orderHeaderId)
        {
            var orderHeader = Db.OrderHeaders.Include(oh => oh.OrderDetails)
                .Include(oh => oh.OrderDetails.Select(od => od.PickLocation))
                .Single(oh => oh.Id == orderHeaderId);

            if (orderHeader.OrderDetails.All(od => od.PickLocation != null && od.PickLocation.ZoneId.HasValue))
            {
                if (orderHeader.OrderDetails.Select(od => od.PickLocation.ZoneId).Distinct().Count() == 1)
                {
                    orderHeader.ZoneId = orderHeader.OrderDetails.First().PickLocation.ZoneId;
                    Db.SaveChanges();
                    return;
                }
            }

            orderHeader.ZoneId = null;
            Db.SaveChanges();
        }

        /// <summary>
        /// Returns, per inventory row, the quantity still free after subtracting what open lines at
        /// that location already claim for the same item, in stock order of AllocationSequence then
        /// CreateDateTime.
        /// </summary>
        public List<AvailableInventory> GetAllAvailableInventories(List<int> itemIds, bool convertToCase = false)
        {
            using (var data = new DataContext(Site.ConnectionString))
            {
                var returnValue = new List<AvailableInventory>();
                List<Inventory> inventory = null;
                // With UseLocationTypeForAllocation set, only locations of the configured type are
                // considered; otherwise every location except Hold locations is.
                if (_settings.UseLocationTypeForAllocation)
                {
                    inventory = data.Inventories
                        .Include(i => i.ItemMaster)
                        .Include(i => i.Location)
                        .Include(i => i.Location.PickOrderDetails)
                        .Include(i => i.Location.PickOrderDetails.Select(pod => pod.OrderDetailPicks))
                        .Where(i => itemIds.Contains(i.ItemMasterId) && i.Location.LocType == _settings.AllocationLocationType)
                        .OrderBy(i => i.Location.AllocationSequence)
                        .ThenBy(i => i.CreateDateTime).ToList();
                }
                else
                {
                    inventory = data.Inventories
                        .Include(i => i.ItemMaster)
                        .Include(i => i.Location)
                        .Include(i => i.Location.PickOrderDetails)
                        .Include(i => i.Location.PickOrderDetails.Select(pod => pod.OrderDetailPicks))
                        .Where(i => itemIds.Contains(i.ItemMasterId) &&
                                    i.Location.LocType != LocationType.Hold)
                        .OrderBy(i => i.Location.AllocationSequence)
                        .ThenBy(i => i.CreateDateTime).ToList();
                }

                foreach (var inv in inventory)
                {
                    // Picked here means committed but not yet picked, counted in eaches.
                    var picked = 0;
                    var details = inv.Location.PickOrderDetails
                        .Where(od => (int)od.Status != (int)OrderDetailStatus.Complete &&
                                     (int)od.Status != (int)OrderDetailStatus.Packed &&
                                     od.ItemMasterId == inv.ItemMasterId).ToList();
                    if (details.Any())
                    {
                        // Each-unit lines contribute their ordered quantity minus the quantities
                        // already picked on them.
                        picked = details.Where(d => d.UnitOfMeasure == UOM.Each).Sum(od => od.Quantity - (od.OrderDetailPicks.Any() ? od.OrderDetailPicks.Sum(odp => odp.Quantity) : 0));
                        var cases = details.Where(d => d.UnitOfMeasure == UOM.Case).ToList();
                        if (cases != null)
                        {
                            // Case lines are converted to eaches through the item's CaseQuantity,
                            // and picks on a case line are counted as cases too. Example: a 2-case
                            // line with CaseQuantity 12 and one pick of 1 contributes 24 − 12 = 12
                            // eaches.
                            foreach (var c in cases)
                            {
                                if (!c.OrderDetailPicks.Any())
                                    picked += c.Quantity * c.ItemMaster.CaseQuantity.Value;
                                else
                                {
                                    var pickedQty = 0;
                                    foreach (var odp in c.OrderDetailPicks)
                                        pickedQty += odp.Quantity * c.ItemMaster.CaseQuantity.Value;

                                    picked += c.Quantity * c.ItemMaster.CaseQuantity.Value - pickedQty;
                                }
                            }
                        }
                    }
                    // Rows whose commitments meet or exceed the stored quantity are left out in
                    // both branches. Example: 100 on hand, an each line of 10 with 4 picked (6)
                    // plus the case line above (12) gives 18 committed, so 82 is free, or 82 / 12
                    // = 6 whole cases with convertToCase.
                    if (convertToCase)
                    {
                        if (picked < inv.Quantity)
                        {
                            var avInv = new AvailableInventory
                            {
                                ItemMasterId = inv.ItemMasterId,
                                LocationId = inv.LocationId,
                                Location = inv.Location,
                                AllocationSequence = inv.Location.AllocationSequence,
                                CreateDateTime = inv.CreateDateTime,
                                PickLast = inv.Location.PickLast,
                                Quantity = (inv.Quantity - picked) / inv.ItemMaster.CaseQuantity.Value,
                                LocationArea = inv.Location.Area
                            };
                            returnValue.Add(avInv);
                        }
                    }
                    else
                    {
                        if (picked < inv.Quantity)
                        {
                            var avInv = new AvailableInventory
                            {
                                ItemMasterId = inv.ItemMasterId,
                                LocationId = inv.LocationId,
                                Location = inv.Location,
                                AllocationSequence = inv.Location.AllocationSequence,
                                CreateDateTime = inv.CreateDateTime,
                                PickLast = inv.Location.PickLast,
                                Quantity = inv.Quantity - picked,
                                LocationArea = inv.Location.Area
                            };
                            returnValue.Add(avInv);
                        }
                    }
                }

                return returnValue;
            }
        }

        /// <summary>
        /// One free-stock entry returned by GetAllAvailableInventories; Quantity is in eaches or
        /// whole cases depending on the convertToCase argument, and AllocationSequence, PickLast
        /// and LocationArea are copied from the location.
        /// </summary>
        public class AvailableInventory
        {
            public int ItemMasterId { get; set; }
            public int LocationId { get; set; }
            public Location Location { get; set; }
            public int Quantity { get; set; }
            public int AllocationSequence { get; set; }
            public DateTime CreateDateTime { get; set; }
            public bool PickLast { get; set; }
            public Area LocationArea { get; set; }
        }
    }
}
