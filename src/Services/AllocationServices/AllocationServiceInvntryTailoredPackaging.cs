/*
 * Assigns pick locations to order lines that have none or sit at the dummy location, but only when
 * the MultipleUOM setting is on. Eligible lines are loaded once and grouped by item master. Each
 * line is then reloaded in its own context, matched against available inventory in its order's
 * area, and saved separately. A line gets an inventory location whose quantity equals the line
 * quantity exactly; failing that, the item's home location, a dedicated location in the area, or
 * the dummy location. The ids of all eligible lines are returned, including lines left unchanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Linq;
using Unity;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Services.AllocationServices
{
    public class AllocationServiceInvntryTailoredPackaging : AllocationServiceBase
    {
        public AllocationServiceInvntryTailoredPackaging(ILoggerService logger,
            IPrePickService prePickService,
            DataContext db,
            IHttpContextWrapper requestContext,
            OrderService orderService)
            : base(logger, prePickService, db, requestContext, orderService)
        {
            
        }

        /// <summary>
        /// Returns an empty list when MultipleUOM is off, null when the outer block throws, and
        /// otherwise the ids of every line that passed the filter. An error on a single line is
        /// logged and does not stop the remaining lines.
        /// </summary>
        public override IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds)
        {

            var appSettings = Db.AppSettings.First();
            if (!appSettings.MultipleUOM)
            {
                return new List<int>();
            }
            var undoItems = new ConcurrentBag<int>();
            using (var dbContext = new DataContext(Site.ConnectionString))
            {
                try
                {
                    var allocationSequence = dbContext.AppSettings.First();
                    Logger.Debug("AllocationAllOrderLines called for {0} ids", orderDetailIds.Count);

                    // Only lines with no pick location, or whose pick location's display name
                    // equals DummylocationName, are considered; lines already at another location
                    // are excluded from allocation and from the returned ids.
                    var lines = dbContext.OrderDetails.Where(od => orderDetailIds.Contains(od.Id) &&
                        (od.PickLocationId == null || od.PickLocation.DisplayName == DummylocationName)).ToList();

                    // Ids are bucketed by item master, so ids 7 and 9 for item 3 become {3: [7,
                    // 9]} and are handled one after the other.
                    var groupedOrderLinesByItemMaster = new Dictionary<int, List<int>>();

                    foreach (var line in lines)
                    {
                        if (groupedOrderLinesByItemMaster.ContainsKey(line.ItemMasterId))
                        {
                            groupedOrderLinesByItemMaster[line.ItemMasterId].Add(line.Id);
                        }
                        else
                        {
                            groupedOrderLinesByItemMaster.Add(line.ItemMasterId, new List<int> { line.Id });
                        }
                    }

                    // Every eligible id is recorded before any allocation runs, so lines that
                    // later fail or are skipped still appear in the result.
                    lines.Select(i => i.Id).ToList().ForEach(id => undoItems.Add(id));

                    foreach (var orderItems in groupedOrderLinesByItemMaster.Values)
                    {
                        foreach (var orderDetailId in orderItems)
                        {
                            try
                            {
                                // A fresh context per line lets each line's SaveChanges commit on
                                // its own, so an exception on one line leaves earlier saved lines
                                // intact.
                                using (var subDataContext = new DataContext(Site.ConnectionString))
                                {
                                    var line = subDataContext.OrderDetails.Find(orderDetailId);

                                    var homelocations = line.ItemMaster.DedicatedLocations;


                                    var availableInventories = new List<AvailableInventory>();



                                    // Lines in Each units query inventory with the flag false; any
                                    // other unit of measure uses true.
                                    if (line.UnitOfMeasure == UOM.Each)
                                    {
                                        availableInventories = GetAllAvailableInventories(new List<int> { line.ItemMasterId }, false);
                                    }
                                    else
                                    {
                                        availableInventories = GetAllAvailableInventories(new List<int> { line.ItemMasterId }, true);
                                    }


                                    if (line.OrderHeader.Area != null)
                                    {
                                        // Stock is limited to the order's area, this item and
                                        // positive quantity, then sorted by AllocationSequence;
                                        // within one sequence, UseLIFO puts the newest
                                        // CreateDateTime first, otherwise the oldest comes first.
                                        if (line.OrderHeader.UseLIFO)
                                        {
                                            availableInventories = availableInventories
                                            .Where(i => i.LocationArea != null)
                                            .Where(i => i.LocationArea.Id == line.OrderHeader.Area.Id && i.ItemMasterId == line.ItemMasterId && i.Quantity > 0 )
                                            .OrderBy(i => i.AllocationSequence)
                                            .ThenByDescending(i => i.CreateDateTime)
                                            .ToList();
                                        }
                                        else
                                        {
                                            availableInventories = availableInventories
                                            .Where(i => i.LocationArea != null)
                                            .Where(i => i.LocationArea.Id == line.OrderHeader.Area.Id && i.ItemMasterId == line.ItemMasterId && i.Quantity > 0 )
                                            .OrderBy(i => i.AllocationSequence)
                                            .ThenBy(i => i.CreateDateTime)
                                            .ToList();
                                        }
                                        // This dummy assignment can still be replaced by the home
                                        // or dedicated location fallbacks below before the line is
                                        // saved.
                                        if (availableInventories.Count == 0)
                                        {
                                            line.PickLocationId = GetDummyLocationId();
                                        }
                                    }
                                    else
                                    {
                                        // Lines whose order has no area are skipped without saving
                                        // anything.
                                        continue;
                                    }

                                    var location = homelocations.FirstOrDefault(l => l.AreaId == line.OrderHeader.AreaId);

                                    // Only an exact quantity match counts. For a line of 12 with
                                    // sorted stock of 5, 12, 12, the first 12 in sort order is
                                    // chosen; a single stock of 20 would not match.
                                    if (availableInventories.Any(i => i.Quantity == line.Quantity && i.Location.AreaId == line.OrderHeader.AreaId))
                                    {
                                        var item = availableInventories.First(i => i.Quantity == line.Quantity && i.Location.AreaId == line.OrderHeader.AreaId);
                                        line.PickLocationId = item.LocationId;
                                    }
                                    else
                                    {
                                        // The fallbacks run in order: the home location if it lies
                                        // in the order's area, then a dedicated location in that
                                        // area, then the dummy location. Each branch saves before
                                        // moving to the next line.
                                        if (line.ItemMaster.HomeLocation != null && line.ItemMaster.HomeLocation.AreaId == line.OrderHeader.AreaId)
                                        {
                                            line.PickLocationId = line.ItemMaster.HomeLocationId;
                                            subDataContext.SaveChanges();
                                            continue;
                                        }


                                        if (location != null)
                                        {
                                            line.PickLocationId = location.Id;
                                            subDataContext.SaveChanges();
                                            continue;
                                        }


                                        line.PickLocationId = GetDummyLocationId();
                                        subDataContext.SaveChanges();
                                    }


                                    subDataContext.SaveChanges();

                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorException("Allocation Error", ex);
                            }
                        }
                    }

                    dbContext.SaveChanges();
                }
                catch (Exception)
                {
                    // A failure outside the per-line handler, such as while loading the lines,
                    // returns null instead of the id list.
                    return null;
                }
            }

            return undoItems;
        }

    }
}
