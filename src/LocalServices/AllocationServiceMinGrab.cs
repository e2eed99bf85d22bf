/*
 * Assigns pick locations to unallocated order lines from available inventory, splitting a line
 * when no single inventory can cover it. Lines are loaded, per-item totals are summed, and each
 * non-case line tries, in order, a location that holds the whole item total, then the first
 * non-pick-last inventory, then pick-last inventory, and finally the shortage dummy location. Each
 * split adds a new OrderDetail for the remainder and allocates it through a recursive call. The
 * returned ids cover the loaded lines plus every id the recursive calls return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Services;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.LocalServices
{
    /// <summary>
    /// Greedy allocation strategy built on AllocationServiceBase, which supplies Db, Logger, the
    /// dummy location name and the inventory lookups used below.
    /// </summary>
    public class AllocationServiceMinGrab : AllocationServiceBase
    {
        public AllocationServiceMinGrab(ILoggerService logger, IPrePickService prePickService, DataContext db,
            IHttpContextWrapper requestContext, OrderService orderService) : base(logger, prePickService, db,
            requestContext, orderService)
        {
        }

        /// <summary>
        /// Takes order detail ids and returns the ids of the lines it loaded, including case lines
        /// it skips, plus those from recursive split allocations.
        /// </summary>
        public override IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds)
        {
            // When the first settings row enables MultipleUOM, nothing is allocated and an empty
            // list comes back.
            if (Db.AppSettings.First().MultipleUOM)
            {
                return new List<int>();
            }

            Logger.Debug($"AllocationAllOrderLines called for {orderDetailIds.Count} ids");
            // Only lines with no pick location, or with the dummy shortage location, are reloaded,
            // so lines that are already allocated are left alone.
            var lines = Db.OrderDetails.Where(od => orderDetailIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocation.DisplayName == DummylocationName))
                .ToList();
            var orderedItemIds = lines.Select(l => l.Id).ToList();

            var itemMasterIds = lines.Select(od => od.ItemMasterId).Distinct().ToList();
            // Inventory is fetched once for every item in the batch, then narrowed per line.
            var invs = GetAllAvailableInventories(itemMasterIds, false);
            var newDetails = new List<OrderDetail>();
            var dummyLocationId = GetDummyLocationId();

            // Maps each item master id to the summed quantity of all loaded lines, e.g. two lines
            // of 4 and 6 for one item give 10.
            var dict = new Dictionary<int, int>();

            foreach (var line in lines)
            {
                if (dict.ContainsKey(line.ItemMasterId))
                {
                    dict[line.ItemMasterId] += line.Quantity;
                }
                else
                {
                    dict.Add(line.ItemMasterId, line.Quantity);
                }
            }

            foreach (var line in lines)
            {
                // Lines ordered in cases are never allocated here.
                if (line.UnitOfMeasure != UOM.Case)
                {
                    // qty tracks how much of this line is still unallocated while the line is
                    // split.
                    var qty = line.Quantity;
                    var filterInvs = invs.Where(i => i.ItemMasterId == line.ItemMasterId && i.Quantity > 0).ToList();

                    //check for single fit
                    var loc = filterInvs.Where(i => i.ItemMasterId == line.ItemMasterId && !i.PickLast && i.Quantity >= dict[i.ItemMasterId] && i.Quantity > 0)
                        .OrderBy(i => i.AllocationSequence).ThenBy(i => i.CreateDateTime).FirstOrDefault();

                    // loc is a non-pick-last inventory holding at least the item's batch total
                    // from dict, not just this line's quantity, preferring the lowest
                    // AllocationSequence, then the earliest CreateDateTime; its quantity is not
                    // reduced here.
                    if (loc != null)
                    {
                        if (line.PickLocationId == null || line.PickLocation.DisplayName == DummylocationName) line.PickLocationId = loc.LocationId;

                        Db.SaveChanges();
                    }
                    else
                    {
                        // Larger inventories come first within a sequence, and every path breaks,
                        // so only the first inventory with stock is used in this pass.
                        foreach (var inv1 in filterInvs.Where(i => !i.PickLast).OrderBy(i => i.AllocationSequence)
                            .ThenByDescending(i => i.Quantity).ToList())
                        {
                            if (inv1.Quantity > 0)
                            {
                                // If this inventory covers what remains, the whole line is placed
                                // here.
                                if (qty <= inv1.Quantity)
                                {
                                    //we can allocate all from this one inventory
                                    if (line.PickLocationId == null || line.PickLocation.DisplayName == DummylocationName) line.PickLocationId = inv1.LocationId;

                                    Db.SaveChanges();
                                    break;
                                }
                                //we need some from more than one inventory - split this line
                                line.Quantity = inv1.Quantity;
                                if (line.PickLocationId == null || line.PickLocation.DisplayName == DummylocationName) line.PickLocationId = inv1.LocationId;

                                // Example: a line of 10 against an inventory of 6 keeps 6 at that
                                // location, and qty becomes 4 for the new line.
                                qty -= inv1.Quantity;
                                inv1.Quantity = 0;

                                // The remainder line copies the identifying fields but has no
                                // PickLocationId, so the recursive call below picks it up for
                                // allocation.
                                var newOrderDetail = new OrderDetail
                                {
                                    LineNumber = line.LineNumber,
                                    Quantity = qty,
                                    Sequence = line.Sequence,
                                    OrderHeaderId = line.OrderHeaderId,
                                    ItemMasterId = line.ItemMasterId,
                                    DeviceId = line.DeviceId,
                                    Notes = line.Notes,
                                    OrderDetailPicks = new List<OrderDetailPick>(),
                                    HostId = line.HostId
                                };
                                Db.OrderDetails.Add(newOrderDetail);
                                Db.SaveChanges();

                                // The new line must be saved first so it has an Id for the
                                // recursive call, whose ids are merged into the result.
                                orderedItemIds.AddRange(AllocateAllOrderLines(new List<int> { newOrderDetail.Id }));
                                break;
                            }
                        }

                        // Inventory is reloaded so the checks below see availability after this
                        // line's allocation and any recursive allocation.
                        invs = GetAllAvailableInventories(itemMasterIds, false);
                        filterInvs = invs.Where(i => i.ItemMasterId == line.ItemMasterId && i.Quantity > 0).ToList();

                        // Pick-last inventory is used only when the line is still unallocated or
                        // on the dummy location and no non-pick-last stock remains for the item.
                        if ((line.PickLocationId == null || line.PickLocationId == dummyLocationId) && filterInvs.Where(i => !i.PickLast).OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.Quantity).ToList().Count <= 0)
                        {
                            //only pick-last inventory is left, allocate from it
                            foreach (var pickLastInv in filterInvs.OrderBy(i => i.AllocationSequence)
                                .ThenByDescending(i => i.Quantity).ToList())
                            {
                                if (pickLastInv.Quantity > 0)
                                {
                                    if (qty <= pickLastInv.Quantity)
                                    {
                                        //we can allocate all from this one inventory
                                        if (line.PickLocationId == null || line.PickLocation.DisplayName == DummylocationName) line.PickLocationId = pickLastInv.LocationId;

                                        // Unlike the non-pick-last pass, a full fit here also
                                        // lowers the inventory quantity by the allocated amount.
                                        pickLastInv.Quantity -= qty;
                                        Db.SaveChanges();
                                        break;
                                    }
                                    //we need some from more than one inventory - split this line
                                    line.Quantity = pickLastInv.Quantity;
                                    if (line.PickLocationId == null || line.PickLocation.DisplayName == DummylocationName) line.PickLocationId = pickLastInv.LocationId;

                                    qty -= pickLastInv.Quantity;
                                    pickLastInv.Quantity = 0;

                                    // As in the non-pick-last pass, the remainder becomes its own
                                    // line and is allocated recursively.
                                    var newOrderDetail = new OrderDetail
                                    {
                                        LineNumber = line.LineNumber,
                                        Quantity = qty,
                                        Sequence = line.Sequence,
                                        OrderHeaderId = line.OrderHeaderId,
                                        ItemMasterId = line.ItemMasterId,
                                        DeviceId = line.DeviceId,
                                        Notes = line.Notes,
                                        OrderDetailPicks = new List<OrderDetailPick>(),
                                        HostId = line.HostId
                                    };
                                    Db.OrderDetails.Add(newOrderDetail);
                                    Db.SaveChanges();

                                    orderedItemIds.AddRange(AllocateAllOrderLines(new List<int> { newOrderDetail.Id }));
                                    break;
                                }
                            }

                            // A second reload checks whether any stock at all is left for this
                            // item.
                            invs = GetAllAvailableInventories(itemMasterIds, false);
                            filterInvs = invs.Where(i => i.ItemMasterId == line.ItemMasterId && i.Quantity > 0).ToList();

                            // With no stock left, a line that still has no location is sent to the
                            // dummy location to record a shortage; a line already on the dummy
                            // location keeps it.
                            if (filterInvs.OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.Quantity).ToList().Count <= 0)
                            {
                                //no inventory found, mark pickLocation as the dummy location (Shortage)
                                if (line.PickLocationId == null) line.PickLocationId = dummyLocationId;
                            }
                        }
                    }
                }
            }

            // Persists changes not yet saved inside the loop, such as the shortage assignment
            // above.
            Db.SaveChanges();
            if (newDetails.Any())
            {
                Logger.Debug($"calling AllocationAllOrderLines recursively for {newDetails.Count} new ids");
                var orderIds = newDetails.Select(od => od.Id).ToList();
                orderedItemIds.AddRange(AllocateAllOrderLines(orderIds));
            }

            // Ids can appear more than once when recursive calls return lines that are already in
            // the list.
            return orderedItemIds;
        }
    }
}
