/*
 * Allocates pick locations to order lines when the site uses more than one unit of measure,
 * splitting lines across inventory rows and moving quantities between cases and eaches.
 * AllocateAllOrderLines loads the requested lines that have no location or sit on the dummy
 * location and groups them by item. It then allocates each group on a parallel worker with its own
 * DataContext, walking available inventory in allocation-sequence and creation-time order.
 * Remainder lines, and case lines converted to eaches, gather in a shared bag and are fed back
 * into the same method recursively. Lines left unplaced after the parallel pass are reshaped where
 * allowed and parked on the dummy location, and the loaded line ids are returned as the undo list.
 */
namespace TabletDirector.Services.AllocationServices
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Web;

    using TabletDirector.LocalServices;
    using TabletDirector.Models;
    using TabletDirector.Models.DatabaseModels;
    using TabletDirector.Models.Enums;
    using UOM = TabletDirector.Models.Enums.UOM;

    /// <summary>
    /// Allocation strategy that handles both Each and Case lines; the dummy location name and id,
    /// the inventory query, Site, Db, Logger and OrderService all come from AllocationServiceBase.
    /// </summary>
    public class AllocationServiceInventoryCases : AllocationServiceBase
    {
        /// <summary>
        /// Adds no state of its own; every dependency is handed straight to the base class.
        /// </summary>
        public AllocationServiceInventoryCases(ILoggerService logger, IPrePickService prePickService, DataContext db, IHttpContextWrapper requestContext, OrderService orderService)
            : base(logger, prePickService, db, requestContext, orderService)
        {
        }

        /// <summary>
        /// Returns the ids of the lines this call loaded, plus those returned by the recursive
        /// calls made for remainder lines. The caller can use them to undo the allocation. Ids that
        /// match no line, or whose line already has a real pick location, are neither allocated nor
        /// returned.
        /// </summary>
        public override IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds)
        {
            // First throws when there is no settings row, and this check sits outside the try
            // block, so that exception reaches the caller.
            if (!this.Db.AppSettings.First().MultipleUOM)
            {
                // With MultipleUOM off, nothing is touched and the undo list is empty.
                return new List<int>();
            }
            
            // The three bags are written from parallel workers, so they are concurrent collections
            // rather than plain lists.
            ConcurrentBag<int> undoItems = new ConcurrentBag<int>();
            // Lines created or converted during this pass; after the pass their ids are allocated
            // by a recursive call.
            var newLines = new ConcurrentBag<OrderDetail>();
            // Ids of Each lines that still have no real location after the parallel pass; they are
            // handled one at a time afterwards on the outer context.
            var unknowns = new ConcurrentBag<int>();
            // The outer context is used only before and after the parallel loop; each worker opens
            // its own context from the same connection string, so no context is shared between
            // threads.
            using (var dContext = new DataContext(this.Site.ConnectionString))
            {
                try
                {
                    this.Logger.Debug("AllocationAllOrderLines called for {0} ids", orderDetailIds.Count);
                    // Only unallocated lines qualify, meaning no pick location or the location
                    // whose DisplayName equals DummylocationName. This is what lets a recursive
                    // call pick up held and remainder lines again.
                    var lines = dContext.OrderDetails.Where(
                            od =>
                            orderDetailIds.Contains(od.Id)
                            && (od.PickLocationId == null || od.PickLocation.DisplayName == DummylocationName))
                        .ToList();

                    // Groups line ids by item. Lines for one item are then handled in order on one
                    // worker, while different items run concurrently.
                    var workingLines = new Dictionary<int, List<int>>();
                    foreach (var line in lines)
                    {
                        if (workingLines.ContainsKey(line.ItemMasterId))
                        {
                            workingLines[line.ItemMasterId].Add(line.Id);
                        }
                        else
                        {
                            workingLines.Add(line.ItemMasterId, new List<int> { line.Id });
                        }
                    }

                    // Every qualifying line is recorded for undo before any allocation, whether or
                    // not it ends up placed.
                    lines.Select(i => i.Id).ToList().ForEach(id => undoItems.Add(id));


                    // Read once and shared by all workers as a plain value, for lines put on hold.
                    var dummyLocid = this.GetDummyLocationId();

                    // Each worker takes one item's id list; the parallel call blocks until all
                    // groups finish.
                    Parallel.ForEach(workingLines.Values, idList =>
                        {
                            foreach (var id in idList)
                            {
                                try
                                {
                                    // A fresh context per line means each line's saves are
                                    // independent, and a failure on one line does not leave
                                    // pending changes for the next.
                                    using (var dContext2 = new DataContext(this.Site.ConnectionString))
                                    {
                                        // The line is reloaded in this worker's context so its
                                        // changes are tracked here rather than in the outer
                                        // context.
                                        var line = dContext2.OrderDetails.Find(id);
                                        // A line whose UnitOfMeasure is neither Each nor Case
                                        // matches neither branch and is left as loaded.
                                        if (line.UnitOfMeasure == UOM.Each)
                                        {
                                            var unitsToFulfill = line.Quantity;
                                            // Inventory is read fresh for each line; the
                                            // decrements made below change only this in-memory
                                            // list, not the rows the query reads from.
                                            var raw =
                                                this.GetAllAvailableInventories(new List<int> { line.ItemMasterId }, false)
                                                    .ToList();
                                            var rawList =
                                                raw.Where(i => i.ItemMasterId == line.ItemMasterId && i.Quantity > 0)
                                                    .ToList();
                                            List<AvailableInventory> firstPathAvailable = new List<AvailableInventory>();
                                            // Both orders sort by AllocationSequence first. Within
                                            // the same sequence, LIFO takes the newest
                                            // CreateDateTime first and the other path takes the
                                            // oldest, so rows created on day 1 and day 3 are used
                                            // day 3 first under LIFO.
                                            if (line.OrderHeader.UseLIFO)
                                            {
                                                firstPathAvailable = rawList.Where(
                                                        i => i.ItemMasterId == line.ItemMasterId && i.Quantity > 0)
                                                        .OrderBy(i => i.AllocationSequence)
                                                        .ThenByDescending(i => i.CreateDateTime)
                                                        .ToList();
                                            }
                                            else
                                            {
                                                firstPathAvailable = rawList.Where(
                                                        i => i.ItemMasterId == line.ItemMasterId && i.Quantity > 0)
                                                        .OrderBy(i => i.AllocationSequence)
                                                        .ThenBy(i => i.CreateDateTime)
                                                        .ToList();
                                            }

                                            // Walks rows in order but splits at most once: either
                                            // the first usable row covers the line, or the line is
                                            // cut to that row and a remainder line takes the rest.
                                            foreach (var i in firstPathAvailable)
                                            {
                                                // A failure on one inventory row is logged and the
                                                // loop moves on to the next row.
                                                try
                                                {
                                                    if (i.Quantity <= 0) continue;
                                                    if (unitsToFulfill <= 0) break;
                                                    // If the row covers the whole need, only the
                                                    // location is set. For example, needing 10 from a
                                                    // row of 15 assigns that row's location and leaves 5
                                                    // on the in-memory row.
                                                    if (unitsToFulfill <= i.Quantity)
                                                    {
                                                        // A location already set on the line is kept; only
                                                        // an empty or dummy location is replaced.
                                                        if (!line.PickLocationId.HasValue || line.PickLocation.DisplayName == DummylocationName)
                                                        {
                                                            line.PickLocationId = i.LocationId;
                                                        }

                                                        i.Quantity -= unitsToFulfill;
                                                        break;
                                                    }

                                                    // Partial cover, for example needing 10 from a row
                                                    // of 4: the line becomes 4 at that row's location,
                                                    // unitsToFulfill drops to 6, and a new line for 6 is
                                                    // created.
                                                    line.Quantity = i.Quantity;
                                                    line.PickLocationId = i.LocationId;
                                                    unitsToFulfill -= i.Quantity;
                                                    i.Quantity = 0;
                                                    // The remainder copies the order and item fields but
                                                    // has no pick location, so the recursive call's
                                                    // query picks it up for allocation.
                                                    var newLine = new OrderDetail
                                                    {
                                                        LineNumber = line.LineNumber,
                                                        Notes = line.Notes,
                                                        Quantity = unitsToFulfill,
                                                        Sequence = line.Sequence,
                                                        OrderHeaderId = line.OrderHeaderId,
                                                        ItemMasterId = line.ItemMasterId,
                                                        DeviceId = line.DeviceId,
                                                        OrderDetailPicks = new List<OrderDetailPick>(),
                                                        HostId = line.HostId,
                                                        PresentationPriority = line.PresentationPriority,
                                                        Color = line.Color
                                                    };
                                                    // The shortened original is marked modified so one
                                                    // save writes both the update and the new row.
                                                    dContext2.SetModified(line);
                                                    dContext2.OrderDetails.Add(newLine);
                                                    dContext2.SaveChanges();
                                                    // Queued for the recursive pass, which allocates the
                                                    // remainder against a fresh inventory read.
                                                    newLines.Add(newLine);
                                                    break;
                                                }
                                                catch (Exception ex)
                                                {
                                                    this.Logger.ErrorException("Allocation Error", ex);
                                                }
                                            }

                                            // Persists the location set on the full-cover path,
                                            // which does not save inside the loop.
                                            dContext2.SaveChanges();

                                            // With no stock at all, or no usable row, the line
                                            // stays unplaced and is reshaped after the parallel
                                            // pass.
                                            if (!line.PickLocationId.HasValue || line.PickLocation.DisplayName == DummylocationName)
                                            {
                                                unknowns.Add(line.Id);
                                            }
                                        }

                                        // Same row selection as the Each path, but the inventory
                                        // query is called with true. Remainders may move to eaches
                                        // or be held instead of being retried.
                                        if (line.UnitOfMeasure == UOM.Case)
                                        {
                                            var unitsToFulfill = line.Quantity;
                                            var raw =
                                                this.GetAllAvailableInventories(new List<int> { line.ItemMasterId }, true)
                                                    .ToList();
                                            var rawList =
                                                raw.Where(i => i.ItemMasterId == line.ItemMasterId && i.Quantity > 0)
                                                    .ToList();
                                            List<AvailableInventory> firstPathAvailable = new List<AvailableInventory>();
                                            if (line.OrderHeader.UseLIFO)
                                            {
                                                firstPathAvailable = rawList.Where(
                                                        i => i.ItemMasterId == line.ItemMasterId && i.Quantity > 0)
                                                        .OrderBy(i => i.AllocationSequence)
                                                        .ThenByDescending(i => i.CreateDateTime)
                                                        .ToList();
                                            }
                                            else
                                            {
                                                firstPathAvailable = rawList.Where(
                                                        i => i.ItemMasterId == line.ItemMasterId && i.Quantity > 0)
                                                        .OrderBy(i => i.AllocationSequence)
                                                        .ThenBy(i => i.CreateDateTime)
                                                        .ToList();
                                            }

                                            // The loop runs only when some row has stock and the
                                            // line needs a positive quantity; otherwise one of the
                                            // two fallbacks below applies.
                                            if (firstPathAvailable.Any(i => i.Quantity > 0) && unitsToFulfill > 0)
                                            {
                                                foreach (var i in firstPathAvailable)
                                                {
                                                    try
                                                    {
                                                        if (i.Quantity <= 0) continue;
                                                        if (unitsToFulfill <= 0) break;
                                                        // Full cover works as on the Each path: the location
                                                        // is set if empty or dummy, and the in-memory row is
                                                        // reduced.
                                                        if (unitsToFulfill <= i.Quantity)
                                                        {
                                                            if (!line.PickLocationId.HasValue || line.PickLocation.DisplayName == DummylocationName)
                                                            {
                                                                line.PickLocationId = i.LocationId;
                                                            }

                                                            i.Quantity -= unitsToFulfill;
                                                            break;
                                                        }

                                                        // Partial cover cuts the line to this row's quantity
                                                        // at its location and saves before deciding where
                                                        // the remaining cases go.
                                                        line.Quantity = i.Quantity;
                                                        line.PickLocationId = i.LocationId;
                                                        unitsToFulfill -= i.Quantity;
                                                        i.Quantity = 0;
                                                        dContext2.SaveChanges();
                                                        // The remainder stays in cases and is retried
                                                        // recursively only while another row in this list
                                                        // still shows stock.
                                                        if (firstPathAvailable.Any(avail => avail.Quantity > 0))
                                                        {
                                                            var newLine = new OrderDetail
                                                            {
                                                                LineNumber = line.LineNumber,
                                                                Notes = line.Notes,
                                                                Quantity = unitsToFulfill,
                                                                Sequence = line.Sequence,
                                                                OrderHeaderId = line.OrderHeaderId,
                                                                ItemMasterId = line.ItemMasterId,
                                                                DeviceId = line.DeviceId,
                                                                OrderDetailPicks = new List<OrderDetailPick>(),
                                                                HostId = line.HostId,
                                                                UnitOfMeasure = line.UnitOfMeasure,
                                                                PresentationPriority = line.PresentationPriority,
                                                                Color = line.Color
                                                            };
                                                            dContext2.SetModified(line);
                                                            dContext2.OrderDetails.Add(newLine);
                                                            dContext2.SaveChanges();
                                                            newLines.Add(newLine);
                                                        }
                                                        else if (unitsToFulfill > 0 && line.OrderHeader.CanConvertToEaches)
                                                        {
                                                            // convert and allocate remainder units.
                                                            var raw2 = this.GetAllAvailableInventories(
                                                                new List<int> { line.ItemMasterId },
                                                                false).ToList();
                                                            // The remainder moves to eaches only if each-level
                                                            // stock exists; otherwise it is held as cases.
                                                            if (raw2.Any(avail => avail.Quantity > 0))
                                                            {
                                                                var newLine = new OrderDetail
                                                                {
                                                                    LineNumber = line.LineNumber,
                                                                    Notes = line.Notes,
                                                                    Quantity = unitsToFulfill,
                                                                    Sequence = line.Sequence,
                                                                    OrderHeaderId = line.OrderHeaderId,
                                                                    ItemMasterId = line.ItemMasterId,
                                                                    DeviceId = line.DeviceId,
                                                                    OrderDetailPicks = new List<OrderDetailPick>(),
                                                                    HostId = line.HostId,
                                                                    UnitOfMeasure = line.UnitOfMeasure,
                                                                    PresentationPriority = line.PresentationPriority,
                                                                    Color = line.Color
                                                                };
                                                                // Converts remaining cases to eaches using the
                                                                // item's case quantity as an int, so 2 cases at 12
                                                                // per case become a line of 24 eaches.
                                                                newLine.Quantity = newLine.Quantity * (int)line.ItemMaster.CaseQuantity;
                                                                newLine.UnitOfMeasure = UOM.Each;
                                                                dContext2.SetModified(line);
                                                                dContext2.OrderDetails.Add(newLine);
                                                                dContext2.SaveChanges();
                                                                // The each line is queued so the recursive pass
                                                                // allocates it on the Each path.
                                                                newLines.Add(
                                                                    newLine);
                                                            }
                                                            else
                                                            {
                                                                // put remainder cases on hold
                                                                var newLine =
                                                                    new OrderDetail
                                                                        {
                                                                            LineNumber = line.LineNumber,
                                                                            Notes = line.Notes,
                                                                            Quantity = unitsToFulfill,
                                                                            Sequence = line.Sequence,
                                                                            OrderHeaderId = line.OrderHeaderId,
                                                                            ItemMasterId = line.ItemMasterId,
                                                                            DeviceId = line.DeviceId,
                                                                            OrderDetailPicks =
                                                                                new List<OrderDetailPick>(),
                                                                            HostId = line.HostId,
                                                                            UnitOfMeasure = line.UnitOfMeasure,
                                                                            PickLocationId = dummyLocid,
                                                                            PresentationPriority =
                                                                                line.PresentationPriority,
                                                                            Color = line.Color
                                                                        };
                                                                dContext2.SetModified(line);
                                                                dContext2.OrderDetails.Add(newLine);
                                                                dContext2.SaveChanges();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // put remainder cases on hold
                                                            var newLine = new OrderDetail
                                                                              {
                                                                                  LineNumber = line.LineNumber,
                                                                                  Notes = line.Notes,
                                                                                  Quantity = unitsToFulfill,
                                                                                  Sequence = line.Sequence,
                                                                                  OrderHeaderId = line.OrderHeaderId,
                                                                                  ItemMasterId = line.ItemMasterId,
                                                                                  DeviceId = line.DeviceId,
                                                                                  OrderDetailPicks =
                                                                                      new List<OrderDetailPick>(),
                                                                                  HostId = line.HostId,
                                                                                  UnitOfMeasure = line.UnitOfMeasure,
                                                                                  PickLocationId = dummyLocid,
                                                                                  PresentationPriority =
                                                                                      line.PresentationPriority,
                                                                                  Color = line.Color
                                                                              };
                                                            dContext2.SetModified(line);
                                                            dContext2.OrderDetails.Add(newLine);
                                                            dContext2.SaveChanges();
                                                        }

                                                        // Whatever branch ran, one split ends the walk over
                                                        // rows for this line.
                                                        break;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Logged, then the loop tries the next row, because
                                                        // the break above is skipped on failure.
                                                        this.Logger.ErrorException("Allocation Error", ex);
                                                    }
                                                }

                                                // Saves any change made on the full-cover path.
                                                dContext2.SaveChanges();
                                            }
                                            else if (line.OrderHeader.CanConvertToEaches)
                                            {
                                                // No case stock and conversion allowed: the whole
                                                // line becomes eaches, so 3 cases at 12 per case
                                                // become 36 eaches. It is queued to be allocated as
                                                // eaches in the recursive pass.
                                                line.UnitOfMeasure = UOM.Each;
                                                line.Quantity = line.Quantity * (int)line.ItemMaster.CaseQuantity;
                                                dContext2.SaveChanges();
                                                newLines.Add(line);
                                            }
                                            else
                                            {
                                                // No case stock and no conversion: the whole line is
                                                // held on the dummy location.
                                                line.PickLocationId = dummyLocid;
                                                dContext2.SaveChanges();
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure for one line is logged and the worker moves on to
                                    // the next id in its group.
                                    this.Logger.ErrorException("Allocation Error", ex);
                                }
                            }
                        });

                    // Runs only after every parallel worker has finished, using the outer context,
                    // so the unknowns bag is complete here.
                    foreach (var id in unknowns)
                    {
                        var line = dContext.OrderDetails.Find(id);
                        // Only Each lines whose header allows conversion are reshaped; all other
                        // unknowns go straight to the dummy location below.
                        if (line.OrderHeader.CanConvertToEaches && line.UnitOfMeasure == UOM.Each)
                        {
                            // Strictly greater, so a quantity equal to one case stays as eaches.
                            // For 25 eaches at 12 per case, the line becomes 2 cases and the
                            // remainder is 1.
                            if (line.Quantity > (int)line.ItemMaster.CaseQuantity)
                            {
                                var eachQty = line.Quantity;
                                line.Quantity = line.Quantity / (int)line.ItemMaster.CaseQuantity;
                                line.UnitOfMeasure = UOM.Case;
                                var remainder = eachQty % (int)line.ItemMaster.CaseQuantity;
                                if (remainder > 0)
                                {
                                    // The remainder row is created through OrderService from this
                                    // line's id. It is then loaded into the outer context so its
                                    // fields can be changed and saved here.
                                    var duplicate = this.OrderService.DuplicateOrderLine(line.Id);
                                    var remainderLine = dContext.OrderDetails.Find(duplicate.Id);
                                    remainderLine.UnitOfMeasure = UOM.Each;
                                    // For the 25-each example, the copy holds the single leftover
                                    // each on the dummy location.
                                    remainderLine.Quantity = remainder;
                                    remainderLine.PickLocationId = dummyLocid;
                                    dContext.SaveChanges();
                                }

                                dContext.SaveChanges();
                            }
                        }

                        // Every unknown, including a line just turned into cases, ends on the
                        // dummy location, so it is held rather than left without a location.
                        line.PickLocationId = dummyLocid;
                    }
                    
                    // One save writes all the dummy-location assignments made in the loop.
                    dContext.SaveChanges();
                }
                catch (Exception ex)
                {
                    // Any failure outside the per-line handlers is logged and the undo list
                    // gathered so far is returned.
                    this.Logger.ErrorException("Allocation Error", ex);
                    return undoItems;
                }
            }

            // Recursion continues while the pass produced new or converted lines. The ids returned
            // by each deeper call join this call's undo list.
            if (newLines.Any())
            {
                this.Logger.Debug("calling AllocationAllOrderLines recursively for {0} new ids", newLines.Count);
                // Reads the Id of each queued line after its save, including converted originals
                // that keep their own id.
                var newIds = newLines.Select(od => od.Id).ToList();
                this.AllocateAllOrderLines(newIds).ToList().ForEach(i => undoItems.Add(i));
            }

            // Holds the ids loaded at every level of recursion that completed without reaching the
            // outer catch.
            return undoItems;
        }

    }
}
