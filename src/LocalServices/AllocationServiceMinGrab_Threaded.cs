/*
 * Assigns pick locations from available inventory to order lines that have no location or sit at
 * the dummy location. Lines are grouped by item master and handled one at a time, each in its own
 * data context. A line is either placed at one location whose stock covers it, or split: it keeps
 * what the chosen location holds and a new line carries the rest. Locations flagged PickLast are
 * tried only when no other location shows stock. Lines left with no location and no stock go to
 * the dummy location, and split-off lines are fed back through the same method recursively.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;
using TabletDirector.Models.Enums;
using System.Data.SqlClient;
using UOM = TabletDirector.Models.Enums.UOM;


namespace TabletDirector.LocalServices
{
    public class AllocationServiceMinGrab_Threaded : AllocationServiceBase
    {
        public AllocationServiceMinGrab_Threaded(ILoggerService logger, IPrePickService prePickService, DataContext db, IHttpContextWrapper requestContext, OrderService orderService)
            : base(logger, prePickService, db, requestContext, orderService)
        {
        }

        /// <summary>
        /// The result collects every id loaded here plus the ids returned by recursive calls on
        /// split-off lines.
        /// </summary>
        public override IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds)
        {
            // This check sits outside the try, so an exception from it, such as First on an empty
            // AppSettings table, reaches the caller instead of the empty-list fallback.
            if (Db.AppSettings.First().MultipleUOM) { return new List<int>(); }
            using (var doubleContext = new DataContext(Site.ConnectionString))
            {
                try
                {
                    Logger.Debug("AllocationAllOrderLines called for {0} ids", orderDetailIds.Count);
                    // Only lines with no pick location, or whose location has the dummy display
                    // name, are loaded; requested ids that are already placed elsewhere, or that
                    // do not exist, drop out without notice.
                    var details = doubleContext.OrderDetails.Where(od => orderDetailIds.Contains(od.Id)
                    && (od.PickLocationId == null || od.PickLocation.DisplayName == DummylocationName)).ToList();
                    // Every loaded id goes into the result, whether or not a location is found for
                    // it later.
                    ConcurrentBag<int> undoItems = new ConcurrentBag<int>();
                    details.Select(i => i.Id).ToList().ForEach(id => undoItems.Add(id));

                    // cache inventories
                    List<int> itemMasters = details.Select(i => i.ItemMasterId).Distinct().ToList();
                    GetAllAvailableInventories(itemMasters, false);

                    ConcurrentBag<OrderDetail> newLines = new ConcurrentBag<OrderDetail>();
                    var dummyLocationId = GetDummyLocationId();

                    ConcurrentDictionary<int, int> dict = new ConcurrentDictionary<int, int>();
                    var itemLines = new ConcurrentDictionary<int, List<int>>();

                    ConcurrentBag<int> unknowns = new ConcurrentBag<int>();

                    foreach (OrderDetail item in details)
                    {
                        // This loop runs on one thread, so the check-then-add on the concurrent
                        // dictionaries cannot race.
                        if (dict.ContainsKey(item.ItemMasterId))
                        {
                            dict[item.ItemMasterId] += item.Quantity;
                            itemLines[item.ItemMasterId].Add(item.Id);
                        }
                        else
                        {
                            dict.TryAdd(item.ItemMasterId, item.Quantity);
                            itemLines.TryAdd(item.ItemMasterId, new List<int> { item.Id });
                        }
                    }

                    // Items are handled one after another, and the lines of a single item run one
                    // at a time against the same stock.
                    foreach (var ids in itemLines.Values)
                    {
                        Parallel.ForEach(ids, new ParallelOptions { MaxDegreeOfParallelism = 1 }, id =>
                        {
                            try
                            {
                                // A fresh context per line means each SaveChanges writes only that
                                // line's changes and any new line split from it.
                                using (var pdt = new DataContext(Site.ConnectionString))
                                {


                                    var orderdetail = pdt.OrderDetails.Find(id);
                                    // Only Each lines are allocated; lines in other units keep
                                    // their state but stay in the result.
                                    if (orderdetail.UnitOfMeasure == UOM.Each)
                                    {
                                        int Qty = orderdetail.Quantity;
                                        var allInv = GetAllAvailableInventories(new List<int> { orderdetail.ItemMasterId }, false);
                                        var inv = allInv.Where(i => i.Quantity > 0).ToList();
                                        // Taking the example above, with dict at 7 and
                                        // non-PickLast locations holding 5 and 8, the 8 is chosen;
                                        // with only the 5, no single location fits and the code
                                        // falls through. Ties go to the lower AllocationSequence,
                                        // then the older CreateDateTime.
                                        var fullSingleLine1 = inv.Where(i => !i.PickLast && i.Quantity >= dict[i.ItemMasterId]).OrderBy(i => i.AllocationSequence).ThenBy(i => i.CreateDateTime).FirstOrDefault();
                                        if (fullSingleLine1 != null)
                                        {
                                            // The location is written only when unset or named
                                            // "UNKNOWN"; a line already placed elsewhere is saved
                                            // unchanged and the method returns.
                                            if (orderdetail.PickLocationId == null || orderdetail.PickLocation.DisplayName == "UNKNOWN")
                                            {
                                                orderdetail.PickLocationId = fullSingleLine1.LocationId;
                                            }
                                            pdt.SaveChanges();
                                            return;
                                        }

                                        bool placed = false;
                                        // Stock is walked by AllocationSequence, largest quantity
                                        // first within a sequence, and the loop breaks at the
                                        // first location with stock, so at most one location is
                                        // assigned per pass.
                                        foreach (var ok in inv.Where(i => !i.PickLast).OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.Quantity).ToList())
                                        {
                                            try
                                            {
                                                if (ok.Quantity > 0)
                                                {

                                                    // When the line fits, it is placed whole. For
                                                    // example, Qty 4 against a location holding 6 places
                                                    // the line at that location with its quantity
                                                    // unchanged.
                                                    if (Qty <= ok.Quantity)
                                                    {
                                                        if (orderdetail.PickLocationId == null || orderdetail.PickLocation.DisplayName == "UNKNOWN")
                                                        {
                                                            orderdetail.PickLocationId = ok.LocationId;
                                                        }
                                                        pdt.SaveChanges();
                                                        placed = true;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        // Split example: Qty 10 against a location holding 6
                                                        // leaves this line at 6 on that location, and the
                                                        // new line below carries the remaining 4.
                                                        orderdetail.Quantity = ok.Quantity;
                                                        if (orderdetail.PickLocationId == null || orderdetail.PickLocation.DisplayName == "UNKNOWN")
                                                        {
                                                            orderdetail.PickLocationId = ok.LocationId;
                                                        }
                                                        Qty = Qty - ok.Quantity;
                                                        ok.Quantity = 0;


                                                        OrderDetail newOrderDetail = new OrderDetail
                                                        {
                                                            LineNumber = orderdetail.LineNumber,
                                                            Quantity = Qty,
                                                            Sequence = orderdetail.Sequence,
                                                            OrderHeaderId = orderdetail.OrderHeaderId,
                                                            ItemMasterId = orderdetail.ItemMasterId,
                                                            DeviceId = orderdetail.DeviceId,
                                                            Notes = orderdetail.Notes,
                                                            OrderDetailPicks = new List<OrderDetailPick>(),
                                                            HostId = orderdetail.HostId,
                                                            PresentationPriority = orderdetail.PresentationPriority,
                                                            Color = orderdetail.Color,
                                                        };


                                                        pdt.OrderDetails.Add(newOrderDetail);
                                                        pdt.SaveChanges();
                                                        // newLines drives the recursive pass after all items
                                                        // are done.
                                                        newLines.Add(newOrderDetail);
                                                        placed = true;
                                                        break;

                                                    }
                                                }


                                            }
                                            catch (Exception)
                                            {
                                                throw;
                                            }
                                        }

                                        // Inventory is read again; when the line was placed, or
                                        // any non-PickLast location still shows stock, the line is
                                        // finished, so the PickLast fallback below runs only when
                                        // no other location has stock.
                                        allInv = GetAllAvailableInventories(new List<int> { orderdetail.ItemMasterId }, false);
                                        inv = allInv.Where(i => i.Quantity > 0).ToList();
                                        if (placed || inv.Where(i => !i.PickLast).OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.Quantity).ToList().Count > 0)
                                        {
                                            return;
                                        }

                                        // The fallback repeats the same walk over all positive
                                        // stock, PickLast locations included; unlike the first
                                        // walk, a full fit also lowers that location's quantity by
                                        // Qty.
                                        foreach (var ok in inv.OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.Quantity).ToList())
                                        {
                                            try
                                            {
                                                if (ok.Quantity > 0)
                                                {
                                                    if (Qty <= ok.Quantity)
                                                    {
                                                        if (orderdetail.PickLocationId == null || orderdetail.PickLocation.DisplayName == "UNKNOWN")
                                                        {
                                                            orderdetail.PickLocationId = ok.LocationId;
                                                        }
                                                        ok.Quantity = ok.Quantity - Qty;
                                                        pdt.SaveChanges();
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        orderdetail.Quantity = ok.Quantity;
                                                        if (orderdetail.PickLocationId == null || orderdetail.PickLocation.DisplayName == "UNKNOWN")
                                                        {
                                                            orderdetail.PickLocationId = ok.LocationId;
                                                        }
                                                        Qty = Qty - ok.Quantity;
                                                        ok.Quantity = 0;
                                                        OrderDetail newOrderDetail = new OrderDetail
                                                        {
                                                            LineNumber = orderdetail.LineNumber,
                                                            Quantity = Qty,
                                                            Sequence = orderdetail.Sequence,
                                                            OrderHeaderId = orderdetail.OrderHeaderId,
                                                            ItemMasterId = orderdetail.ItemMasterId,
                                                            DeviceId = orderdetail.DeviceId,
                                                            Notes = orderdetail.Notes,
                                                            OrderDetailPicks = new List<OrderDetailPick>(),
                                                            HostId = orderdetail.HostId,
                                                            PresentationPriority = orderdetail.PresentationPriority,
                                                            Color = orderdetail.Color,
                                                        };
                                                        pdt.OrderDetails.Add(newOrderDetail);
                                                        pdt.SaveChanges();
                                                        newLines.Add(newOrderDetail);
                                                        break;

                                                    }
                                                }


                                            }
                                            catch (Exception)
                                            {
                                                throw;
                                            }
                                        }

                                        // After the fallback, the line is finished whenever any
                                        // stock remains; only when no positive inventory is left
                                        // for the item does it reach the unknowns check.
                                        allInv = GetAllAvailableInventories(new List<int> { orderdetail.ItemMasterId }, false);
                                        inv = allInv.Where(i => i.Quantity > 0).ToList();
                                        if (inv.OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.Quantity).ToList().Count > 0)
                                        {
                                            return;
                                        }
                                        // Only lines still without any location are queued; a line
                                        // already at the dummy location keeps it.
                                        if (orderdetail.PickLocationId == null)
                                        {
                                            unknowns.Add(orderdetail.Id);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure on one line is logged and that line is skipped; the
                                // other lines and items still run.
                                Logger.ErrorException("grumble....", e);
                            }
                        });
                    }

                    // Find returns the line already tracked by doubleContext from the initial
                    // query, so all queued lines get the dummy location in the single SaveChanges
                    // that follows.
                    foreach (var i in unknowns) { doubleContext.OrderDetails.Find(i).PickLocationId = dummyLocationId; }
                    doubleContext.SaveChanges();
                    // When this pass split any line, the new lines run through the whole method
                    // again; that call opens its own context and rebuilds dict from just those
                    // lines, and recursion stops when a pass produces no splits.
                    if (newLines.Any())
                    {
                        Logger.Debug("calling AllocationAllOrderLines recursively for {0} new ids", newLines.Count);
                        var newIds = newLines.Select(od => od.Id).ToList();
                        // Ids from the recursive call join the result; when that call fails
                        // internally it returns an empty list and contributes nothing.
                        AllocateAllOrderLines(newIds).ToList().ForEach(i => undoItems.Add(i));
                    }
                    // The ConcurrentBag gives no order, so callers cannot rely on the sequence of
                    // ids.
                    return undoItems;
                }
                catch (Exception e)
                {
                    // Any failure in the outer flow returns an empty list, so a recursive caller
                    // goes on with the ids it has.
                    Logger.ErrorException("grumble", e);
                    return new List<int>();
                }
            }
        }
    }
}
