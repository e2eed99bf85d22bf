/*
 * Assigns pick locations to order lines that have none or sit on the dummy location, using stock
 * in the order's area, taken in allocation-sequence order and then by creation time (FIFO, or LIFO
 * when the order asks for it). Lines are grouped by item, and each group runs in a parallel worker
 * with its own DataContext, so the lines of one item are handled one after another. Zone lines and
 * all other lines take separate branches. A line that one location cannot cover is cut down to
 * that location's quantity, and the rest becomes a new line; case lines may instead be converted
 * to eaches. New or converted line ids are fed back into the same method recursively, and every id
 * selected along the way is returned to the caller.
 */
using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using UOM = TabletDirector.Models.Enums.UOM;

/// <summary>
/// Allocation Service which uses Zone and Case UOM only
/// </summary>
namespace TabletDirector.Services.AllocationServices
{
    /// <summary>
    /// Overrides one method only; the constructor adds no state and passes every dependency to
    /// AllocationServiceBase.
    /// </summary>
    public class AllocationServiceZoneCases : AllocationServiceBase
    {
        /// <summary>
        /// Db, Logger, Site, DummylocationName, GetDummyLocationId and GetAllAvailableInventories
        /// are used below but not declared in this class, so they are reached through the base.
        /// </summary>
        public AllocationServiceZoneCases(ILoggerService logger, IPrePickService prePickService,
            DataContext db, IHttpContextWrapper requestContext, OrderService orderService) : base(logger, prePickService, db, requestContext, orderService)
        {
        }

        /// <summary>
        /// Loops through the given order lines and allocates them using FIFO or LIFO
        /// </summary>
        /// <param name="orderDetailIds"></param>
        /// <returns></returns>
        public override IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds)
        {
            // With the MultipleUOM setting off, nothing is read or changed and an empty list is
            // returned. The check sits outside the try, so First() throwing on an empty settings
            // table reaches the caller rather than being logged.
            if (!Db.AppSettings.First().MultipleUOM)
            {
                return new List<int>();
            }

            // Ids are added when lines are selected and again from the recursive call. This bag is
            // also what the catch path returns, so a failure still reports the lines already
            // selected. A ConcurrentBag keeps no order, so callers should not rely on one.
            var undoItems = new ConcurrentBag<int>();
            try
            {
                // This outer context is used only to select the lines; each worker below opens its
                // own, so no context is touched by two threads.
                using (var db = new DataContext(Site.ConnectionString))
                {
                    Logger.Debug("AllocationAllOrderLines called for {0} ids", orderDetailIds.Count);
                    // Only lines from the given ids that have no pick location, or whose location
                    // is named DummylocationName, are selected. Lines already on a real location
                    // are left alone and are not in the result, and ids that match no row are
                    // ignored.
                    var entities =
                        db.OrderDetails.Where(
                            od => orderDetailIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocation.DisplayName == DummylocationName))
                            .ToList();

                    if (entities.Any())
                    {
                        // Ids are recorded before any change, so the result lists every selected
                        // line even if a worker later skips it or fails.
                        entities.Select(i => i.Id).ToList().ForEach(id => undoItems.Add(id));

                        var newLines = new ConcurrentBag<int>();
                        // The dummy location id is read once here and shared by all workers for
                        // the fallback assignment.
                        var dummyLocid = GetDummyLocationId();

                        //split up the entities by itemid so threads don't run into each other
                        var itemids = new Dictionary<int, List<int>>();
                        foreach (var entity in entities)
                        {
                            if (itemids.ContainsKey(entity.ItemMasterId))
                            {
                                itemids[entity.ItemMasterId].Add(entity.Id);
                            }
                            else
                            {
                                itemids.Add(entity.ItemMasterId, new List<int> { entity.Id });
                            }
                        }

                        // One worker per item group: lines of different items run at the same
                        // time, while within this call the stock of one item is only worked on by
                        // one worker. An exception in any worker comes out after the loop as an
                        // AggregateException and lands in the catch below.
                        Parallel.ForEach(itemids.Values.ToList(), id =>
                        {
                            using (var datab = new DataContext(Site.ConnectionString))
                            {
                                foreach (var detailId in id)
                                {
                                    // The line is reloaded in this worker's context so that the
                                    // changes below are tracked and saved by it.
                                    var detail = datab.OrderDetails.Find(detailId);

                                    // Zone lines take the first branch. Every other unit of
                                    // measure, including Case and lines already converted to Each,
                                    // takes the else branch.
                                    if(detail.UnitOfMeasure == UOM.Zone)
                                    { 

                                        // The second argument is false here; the else branch
                                        // passes true and only uses false when converting to
                                        // eaches.
                                        var availableQuantities = GetAllAvailableInventories(
                                            new List<int> { detail.ItemMasterId }, false);
                                        var orderedAva = new List<AvailableInventory>();
                                        // Keeps only stock in the order header's area, for this
                                        // item, with a quantity above zero, sorted by
                                        // AllocationSequence first. UseLIFO sorts equal sequences
                                        // newest CreateDateTime first, otherwise oldest first.
                                        // Example: rows A (seq 1, created t1), B (seq 1, t2) and C
                                        // (seq 0, t3), with t1 before t2, come out as C, A, B for
                                        // FIFO and C, B, A for LIFO.
                                        if (detail.OrderHeader.Area != null)
                                        {
                                            if (detail.OrderHeader.UseLIFO)
                                            {
                                                orderedAva = availableQuantities.Where(i => i.LocationArea != null)
                                                    .Where(i => i.LocationArea.Id == detail.OrderHeader.Area.Id && i.ItemMasterId == detail.ItemMasterId && i.Quantity > 0)
                                                    .OrderBy(i => i.AllocationSequence)
                                                    .ThenByDescending(i => i.CreateDateTime)
                                                    .ToList();
                                            }
                                            else
                                            {
                                                orderedAva = availableQuantities.Where(i => i.LocationArea != null)
                                                    .Where(i => i.LocationArea.Id == detail.OrderHeader.Area.Id && i.ItemMasterId == detail.ItemMasterId && i.Quantity > 0)
                                                    .OrderBy(i => i.AllocationSequence)
                                                    .ThenBy(i => i.CreateDateTime)
                                                    .ToList();
                                            }
                                        }
                                        else
                                        {
                                            // This skips only the current line. The remaining lines
                                            // of this item group and other item groups keep running.
                                            continue;
                                        }
                                        // set remainingQuantity equal to how much is in this pick line
                                        var remainingQuantity = detail.Quantity;
                                        // Every path through the body ends in break, and
                                        // orderedAva only holds quantities above zero, so only its
                                        // first entry is ever used in one pass. Further locations
                                        // are reached through the remainder line and the recursive
                                        // call.
                                        foreach (var ai in orderedAva)
                                        {
                                            // no need to do anything if we don't have anything available
                                            if (ai.Quantity > 0)
                                            {
                                                // clear what locations allocations in order of the sequence and date available
                                                if (remainingQuantity <= 0) // when we are out of remaining amounts
                                                {
                                                    // A line quantity of zero or less takes no location
                                                    // here and falls to the dummy assignment after the
                                                    // loop.
                                                    break;
                                                }
                                                // Example: 4 needed and 6 at the first location puts
                                                // the whole line there.
                                                if (remainingQuantity <= ai.Quantity) // when we can update this pick and subtract everything
                                                {
                                                    // Holds on the first match, because selected lines
                                                    // start with no location or the dummy one.
                                                    if (!detail.PickLocationId.HasValue || detail.PickLocation.DisplayName == DummylocationName)
                                                    {
                                                        detail.PickLocationId = ai.LocationId;
                                                    }

                                                    ai.Quantity -= remainingQuantity;
                                                    break;
                                                }
                                                // when we need to split up a pick between multiple locations
                                                // let the first location and quantity be the first one we found
                                                detail.Quantity = ai.Quantity;
                                                // Example: 10 needed and 6 at the first location
                                                // leaves this line at 6 on that location, and the
                                                // code below makes a new line for the other 4.
                                                detail.PickLocationId = ai.LocationId;

                                                remainingQuantity -= ai.Quantity;
                                                // make this location quantity 0
                                                ai.Quantity = 0;

                                                // create the new order detail that will be linked to this same item but needs additional quantities since it is missing some at the above location
                                                var newDetail = new OrderDetail
                                                {
                                                    LineNumber = detail.LineNumber,
                                                    Notes = detail.Notes,
                                                    Quantity = remainingQuantity,
                                                    Sequence = detail.Sequence,
                                                    OrderHeaderId = detail.OrderHeaderId,
                                                    ItemMasterId = detail.ItemMasterId,
                                                    DeviceId = detail.DeviceId,
                                                    OrderDetailPicks = new List<OrderDetailPick>(),
                                                    HostId = detail.HostId,
                                                    UnitOfMeasure = detail.UnitOfMeasure,
                                                    PresentationPriority = detail.PresentationPriority,
                                                    Color = detail.Color
                                                };
                                                // The new line has no pick location, so the
                                                // recursive call selects it. SaveChanges runs here
                                                // so that newDetail.Id holds the saved row's key
                                                // before it goes into newLines.
                                                datab.OrderDetails.Add(newDetail);
                                                datab.SaveChanges();
                                                newLines.Add(newDetail.Id);
                                                break;
                                            }
                                        }
                                        // Saves the quantity and location set on detail in this
                                        // pass.
                                        datab.SaveChanges();
                                        // if we still don't have a location, just set it to the dummy location
                                        if (!detail.PickLocationId.HasValue || detail.PickLocation.DisplayName == DummylocationName)
                                        {
                                            // Catches a line that got no location above, for
                                            // example when the area had no stock of this item or
                                            // the quantity was zero or less; it is parked on the
                                            // dummy location rather than left without one.
                                            detail.PickLocationId = dummyLocid;
                                            datab.SaveChanges();
                                        }
                                    }
                                    else
                                    {
                                        // set remainingQuantity equal to how much is in this pick line
                                        var remainingQuantity = detail.Quantity;

                                        // Same area filter and FIFO/LIFO ordering as the Zone
                                        // branch, but the inventory call passes true.
                                        var availableQuantities = GetAllAvailableInventories(
                                            new List<int> { detail.ItemMasterId }, true);
                                        var orderedAva = new List<AvailableInventory>();
                                        if (detail.OrderHeader.Area != null)
                                        {
                                            if (detail.OrderHeader.UseLIFO)
                                            {
                                                orderedAva = availableQuantities.Where(i => i.LocationArea != null)
                                                    .Where(i => i.LocationArea.Id == detail.OrderHeader.Area.Id && i.ItemMasterId == detail.ItemMasterId && i.Quantity > 0)
                                                    .OrderBy(i => i.AllocationSequence)
                                                    .ThenByDescending(i => i.CreateDateTime)
                                                    .ToList();
                                            }
                                            else
                                            {
                                                orderedAva = availableQuantities.Where(i => i.LocationArea != null)
                                                    .Where(i => i.LocationArea.Id == detail.OrderHeader.Area.Id && i.ItemMasterId == detail.ItemMasterId && i.Quantity > 0)
                                                    .OrderBy(i => i.AllocationSequence)
                                                    .ThenBy(i => i.CreateDateTime)
                                                    .ToList();
                                            }
                                        }
                                        else
                                        {
                                            // Without an order area no stock can match. The line
                                            // keeps its current location state and, unlike the
                                            // empty-stock case below, is neither converted nor
                                            // moved to the dummy location.
                                            continue;
                                        }
                                        // True whenever orderedAva has any entry, since the filter
                                        // already dropped zero quantities; an empty list goes to
                                        // the conversion branch at the end.
                                        if (orderedAva.Any(i => i.Quantity > 0))
                                        {
                                            // As in the Zone branch, each path breaks, so only the
                                            // first location is used per pass. What happens to the
                                            // remainder depends on whether other stock, or eaches,
                                            // are left.
                                            foreach (var ai in orderedAva)
                                            {
                                                // no need to do anything if we don't have anything available
                                                if (ai.Quantity > 0)
                                                {
                                                    // clear what locations allocations in order of the sequence and date available
                                                    if (remainingQuantity <= 0) // when we are out of remaining amounts
                                                    {
                                                        break;
                                                    }
                                                    if (remainingQuantity <= ai.Quantity) // when we can update this pick and subtract everything
                                                    {
                                                        if (!detail.PickLocationId.HasValue || detail.PickLocation.DisplayName == DummylocationName)
                                                        {
                                                            detail.PickLocationId = ai.LocationId;
                                                        }

                                                        ai.Quantity -= remainingQuantity;
                                                        break;
                                                    }
                                                    // when we need to split up a pick between multiple locations
                                                    // let the first location and quantity be the first one we found
                                                    detail.Quantity = ai.Quantity;
                                                    // Example: 10 cases needed and 6 at the first
                                                    // location: this line becomes 6 there, and 4 remain
                                                    // for one of the three branches below.
                                                    detail.PickLocationId = ai.LocationId;

                                                    remainingQuantity -= ai.Quantity;
                                                    // make this location quantity 0
                                                    ai.Quantity = 0;

                                                    // create the new order detail that will be linked to this same item but needs additional quantities since it is missing some at the above location
                                                    if (orderedAva.Any(i => i.Quantity > 0))
                                                    {
                                                        // Other locations in the area still hold stock, so
                                                        // the remainder stays in the same unit and is queued
                                                        // for the recursive call to place.
                                                        var newDetail = new OrderDetail
                                                        {
                                                            LineNumber = detail.LineNumber,
                                                            Notes = detail.Notes,
                                                            Quantity = remainingQuantity,
                                                            Sequence = detail.Sequence,
                                                            OrderHeaderId = detail.OrderHeaderId,
                                                            ItemMasterId = detail.ItemMasterId,
                                                            DeviceId = detail.DeviceId,
                                                            OrderDetailPicks = new List<OrderDetailPick>(),
                                                            HostId = detail.HostId,
                                                            UnitOfMeasure = detail.UnitOfMeasure,
                                                            PresentationPriority = detail.PresentationPriority,
                                                            Color = detail.Color
                                                        };
                                                        datab.SetModified(detail);
                                                        datab.OrderDetails.Add(newDetail);
                                                        // One save writes the changed detail and the new
                                                        // line, and gives the new line the Id added to
                                                        // newLines.
                                                        datab.SaveChanges();
                                                        newLines.Add(newDetail.Id);
                                                        break;
                                                    }
                                                    else if (remainingQuantity > 0 && detail.OrderHeader.CanConvertToEaches)
                                                    {
                                                        // No other location in the area has stock. With
                                                        // case-to-each conversion allowed, stock is queried
                                                        // again with false, and this list is not narrowed to
                                                        // the order area.
                                                        var availableQuantities2 =
                                                            GetAllAvailableInventories(
                                                                new List<int> { detail.ItemMasterId },
                                                                false);

                                                        // Any quantity above zero in that list is enough;
                                                        // its size is not compared with the remainder.
                                                        if (availableQuantities2.Any(i => i.Quantity > 0))
                                                        {
                                                            var newDetail2 = new OrderDetail
                                                            {
                                                                LineNumber = detail.LineNumber,
                                                                Notes = detail.Notes,
                                                                Quantity = remainingQuantity,
                                                                Sequence = detail.Sequence,
                                                                OrderHeaderId = detail.OrderHeaderId,
                                                                ItemMasterId = detail.ItemMasterId,
                                                                DeviceId = detail.DeviceId,
                                                                OrderDetailPicks = new List<OrderDetailPick>(),
                                                                HostId = detail.HostId,
                                                                UnitOfMeasure = detail.UnitOfMeasure,
                                                                PresentationPriority = detail.PresentationPriority,
                                                                Color = detail.Color
                                                            };
                                                            // Example: 4 cases left with a CaseQuantity of 12
                                                            // give a new Each line of 48, which the recursive
                                                            // call sends to the non-Zone branch.
                                                            // CaseQuantity.Value throws if the item has no case
                                                            // quantity.
                                                            newDetail2.Quantity *= detail.ItemMaster.CaseQuantity.Value;
                                                            newDetail2.UnitOfMeasure = UOM.Each;
                                                            datab.SetModified(detail);
                                                            datab.OrderDetails.Add(newDetail2);
                                                            datab.SaveChanges();
                                                            newLines.Add(newDetail2.Id);
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            // No stock even as eaches: the remainder is saved in
                                                            // its original unit with no pick location. It is not
                                                            // added to newLines, so this call neither places it
                                                            // nor returns its id.
                                                            var newDetail2 = new OrderDetail
                                                            {
                                                                LineNumber = detail.LineNumber,
                                                                Notes = detail.Notes,
                                                                Quantity = remainingQuantity,
                                                                Sequence = detail.Sequence,
                                                                OrderHeaderId = detail.OrderHeaderId,
                                                                ItemMasterId = detail.ItemMasterId,
                                                                DeviceId = detail.DeviceId,
                                                                OrderDetailPicks = new List<OrderDetailPick>(),
                                                                HostId = detail.HostId,
                                                                UnitOfMeasure = detail.UnitOfMeasure,
                                                                PresentationPriority = detail.PresentationPriority,
                                                                Color = detail.Color
                                                            };
                                                            datab.SetModified(detail);
                                                            datab.OrderDetails.Add(newDetail2);
                                                            datab.SaveChanges();
                                                            break;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Conversion is not allowed here. The remainder is
                                                        // always above zero at this point, because a split
                                                        // only happens when the need exceeds the location's
                                                        // quantity. Example: 10 needed and 6 available leave
                                                        // 4. The remainder line is saved without a location
                                                        // and, as in the branch above, is not passed to the
                                                        // recursive call.
                                                        var newDetail = new OrderDetail
                                                        {
                                                            LineNumber = detail.LineNumber,
                                                            Notes = detail.Notes,
                                                            Quantity = remainingQuantity,
                                                            Sequence = detail.Sequence,
                                                            OrderHeaderId = detail.OrderHeaderId,
                                                            ItemMasterId = detail.ItemMasterId,
                                                            DeviceId = detail.DeviceId,
                                                            OrderDetailPicks = new List<OrderDetailPick>(),
                                                            HostId = detail.HostId,
                                                            UnitOfMeasure = detail.UnitOfMeasure,
                                                            PresentationPriority = detail.PresentationPriority,
                                                            Color = detail.Color
                                                        };
                                                        datab.SetModified(detail);
                                                        datab.OrderDetails.Add(newDetail);
                                                        datab.SaveChanges();
                                                        break;
                                                    }
                                                }
                                            }
                                            // Saves whatever the loop set on detail, whether it
                                            // was fully covered or split.
                                            datab.SaveChanges();
                                            // if we still don't have a location, just set it to the dummy location
                                            if (!detail.PickLocationId.HasValue || detail.PickLocation.DisplayName == DummylocationName)
                                            {
                                                // Catches a line the loop gave no location, such as
                                                // one with a quantity of zero or less.
                                                detail.PickLocationId = dummyLocid;
                                                datab.SaveChanges();
                                            }
                                        }
                                        else
                                        {
                                            // no remaining inventory in zones to pick from so this will be picked in its current order unit of measure, if we can update it to be eaches, that will allow us to get the full quantity
                                            if (detail.OrderHeader.CanConvertToEaches)
                                            {
                                                // Converts the whole line in place. Example: 5 cases
                                                // with a CaseQuantity of 24 become 120 eaches. Its
                                                // location is unchanged, so the recursive call
                                                // selects it again and sends it to the non-Zone
                                                // branch as an Each line.
                                                detail.UnitOfMeasure = UOM.Each;
                                                detail.Quantity = detail.Quantity * detail.ItemMaster.CaseQuantity.Value;
                                                datab.SaveChanges();
                                                // This id is already in undoItems from selection, so
                                                // the recursive result can add it a second time.
                                                newLines.Add(detail.Id);
                                            }
                                            else // cannot convert to eaches and there is not remaining in zone to pick using zones so set it to dummy and be done
                                            {
                                                // There is no stock in the area and conversion is
                                                // not allowed, so the whole line is parked on the
                                                // dummy location in its original unit.
                                                detail.PickLocationId = dummyLocid;
                                                datab.SaveChanges();
                                            }
                                        }
                                    }
                                }
                            }
                        });

                        // we might need to call this function again on the newly added lines since they might have been spread out over multiple locations
                        // should be extremely rare but just to make sure, we're going to check
                        if (newLines.Any())
                        {
                            // Each pass splits a line at most once, so a line spread over several
                            // locations needs one recursion level per extra location. The
                            // recursive call re-checks MultipleUOM and opens fresh contexts.
                            Logger.Debug("calling AllocationAllOrderLines recursively for {0} new ids", newLines.Count);
                            // Takes a snapshot of the bag as a plain list for the recursive call.
                            var ids = newLines.ToArray().ToList();
                            // Ids returned by the recursion, including the new lines it selected,
                            // join this call's result.
                            AllocateAllOrderLines(ids).ToList().ForEach(i => undoItems.Add(i));
                        }

                        // The bag itself is returned as the sequence of ids.
                        return undoItems;
                    }

                    // No line qualified, so nothing was changed.
                    return new List<int>();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the lines gathered so far are returned, so changes already
                // saved by finished workers are reported to the caller.
                Logger.ErrorException("Error Allocating", ex);
            }

            // Reached only through the catch. Saves already made are not rolled back, because each
            // SaveChanges call above ran on its own and no transaction in this method spans them.
            return undoItems;
        }
    }
}
