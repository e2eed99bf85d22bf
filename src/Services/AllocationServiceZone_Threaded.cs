/*
 * Assigns pick locations to order lines whose location is unset or the dummy location, taking
 * stock only from the order's area in allocation-sequence order. Lines are grouped by item, and
 * each group runs on its own thread with its own DataContext. When one inventory record cannot
 * cover a line, the line is cut to that record's quantity and a new line holds the rest. The new
 * line ids are fed back into the same method recursively until a pass produces no split. The ids
 * of every line handled, including those from recursive calls, are returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using LogicNP.CryptoLicensing;
using NLog;
using NLog.Filters;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using Site = TabletDirector.Models.DatabaseModels.Site;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Services
{
    /// <summary>
    /// Zone-based allocator: a line is allocated only when its order header names an area, and
    /// stock is taken only from that area.
    /// </summary>
    public class AllocationServiceZone_Threaded : AllocationServiceBase
    {
        public AllocationServiceZone_Threaded(ILoggerService logger, IPrePickService prePickService, DataContext db,
            IHttpContextWrapper requestContext, OrderService orderService) : base(logger, prePickService, db, requestContext, orderService)
        {
        }

        /// <summary>
        /// Returns the qualifying ids plus the ids returned by recursive calls on split-off lines.
        /// Returns an empty list when multiple UOM is enabled, when nothing qualifies, or when an
        /// exception is caught.
        /// </summary>
        public override IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds)
        {
            if (Db.AppSettings.First().MultipleUOM)
                return new List<int>();
            try
            {
                using (var parallelDataContext = new DataContext(Site.ConnectionString))
                {
                    Logger.Debug("AllocationAllOrderLines called for {0} ids", orderDetailIds.Count);
                    // Only lines with no pick location or on the dummy location qualify, so lines
                    // that already have a real location are left alone.
                    var lines = parallelDataContext.OrderDetails
                                                    .Where(od => orderDetailIds.Contains(od.Id)
                                                                && (od.PickLocationId == null 
                                                                    || od.PickLocation.DisplayName == DummylocationName)).ToList();
                    if (lines.Any())
                    {
                        // undoItems starts with every qualifying id, whether or not a location is
                        // later found for it. Concurrent bags are used because the parallel loop
                        // adds to newLines from several threads.
                        var undoItems = new ConcurrentBag<int>();
                        lines.Select(i => i.Id).ToList().ForEach(id => undoItems.Add(id));
                        var newLines = new ConcurrentBag<int>();
                        var dummyLocid = GetDummyLocationId();
                        // Grouping by ItemMasterId keeps all lines for one item on a single
                        // thread, processed in list order, while different items run in parallel.
                        var itemLines = new Dictionary<int, List<int>>();
                        foreach (var line in lines)
                        {
                            if (itemLines.ContainsKey(line.ItemMasterId))
                            {
                                itemLines[line.ItemMasterId].Add(line.Id);
                            }
                            else
                            {
                                itemLines.Add(line.ItemMasterId, new List<int> {line.Id});
                            }
                        }

                        Parallel.ForEach(itemLines.Values.ToList(), id =>
                        {
                            // Each thread opens its own DataContext, so no context is shared
                            // across threads. All saves inside the loop go through this context,
                            // not the outer one.
                            using (var threadContext = new DataContext(Site.ConnectionString))
                            {
                                foreach (var linenum in id)
                                {
                                    OrderDetail li = threadContext.OrderDetails.Find(linenum);

                                    // Lines in any other unit of measure are skipped and keep
                                    // their current location, including the dummy location.
                                    if (li.UnitOfMeasure == UOM.Each)
                                    {
                                        var inventories = GetAllAvailableInventories(new List<int>() { li.ItemMasterId }, false);
                                        List<AvailableInventory> inventoriesToPickFrom = new List<AvailableInventory>();

                                        // Without an area, the line is skipped entirely and is not
                                        // moved to the dummy location.
                                        if (li.OrderHeader.Area != null)
                                        {
                                            // LIFO and FIFO differ only in the tie-break. Both
                                            // sort by AllocationSequence first, then by
                                            // CreateDateTime newest-first for LIFO or oldest-first
                                            // for FIFO.
                                            if (li.OrderHeader.UseLIFO)
                                            {
                                                inventoriesToPickFrom = inventories.Where(i => i.LocationArea != null)
                                                    .Where(i => i.LocationArea.Id == li.OrderHeader.Area.Id && i.ItemMasterId == li.ItemMasterId
                                                                && i.Quantity > 0).OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.CreateDateTime).ToList();
                                            }
                                            else
                                            {
                                                inventoriesToPickFrom = inventories.Where(i => i.LocationArea != null)
                                                    .Where(i => i.LocationArea.Id == li.OrderHeader.Area.Id && i.ItemMasterId == li.ItemMasterId
                                                                && i.Quantity > 0).OrderBy(i => i.AllocationSequence).ThenBy(i => i.CreateDateTime).ToList();
                                            }
                                        }
                                        else
                                        {
                                            //im not going to bother doing allocation here as they didnt enter a zone
                                            continue;
                                        }

                                        var qtyNeeded = li.Quantity;
                                        // Only the first record with positive quantity is used,
                                        // because each branch below ends with break.
                                        foreach (var invent in inventoriesToPickFrom)
                                        {
                                            if (invent.Quantity > 0)
                                            {
                                                if (qtyNeeded <= 0)
                                                //item is 0 or neg, so it was killed previously
                                                {
                                                    break;
                                                }

                                                // When the whole quantity fits, e.g. need 6 and the
                                                // record holds 10, the line takes this location and
                                                // the in-memory record drops to 4.
                                                if (qtyNeeded <= invent.Quantity)
                                                {
                                                    if ((!li.PickLocationId.HasValue) ||
                                                        (li.PickLocation.DisplayName == DummylocationName))
                                                        li.PickLocationId = invent.LocationId;

                                                    invent.Quantity -= qtyNeeded;
                                                    break; //item is done
                                                }
                                                else
                                                {
                                                    // Split case, e.g. need 10 and the record holds 4:
                                                    // the line is cut to 4 at this location and
                                                    // qtyNeeded becomes 6. A new line for 6 copies the
                                                    // line's other fields but has no pick location.
                                                    li.Quantity = invent.Quantity; //update this to be smaller
                                                    li.PickLocationId = invent.LocationId;
                                                    qtyNeeded -= invent.Quantity;
                                                    invent.Quantity = 0;
                                                    var newLine = new OrderDetail()
                                                    {
                                                        LineNumber = li.LineNumber,
                                                        Notes = li.Notes, 
                                                        Quantity = qtyNeeded, Sequence = li.Sequence, 
                                                        OrderHeaderId = li.OrderHeaderId, ItemMasterId = li.ItemMasterId, 
                                                        DeviceId = li.DeviceId, OrderDetailPicks = new List<OrderDetailPick>(), 
                                                        HostId = li.HostId, PresentationPriority = li.PresentationPriority, 
                                                        Color = li.Color,
                                                    };
                                                    threadContext.OrderDetails.Add(newLine);
                                                    // Saving here assigns the new line's Id before that
                                                    // Id is added to newLines.
                                                    threadContext.SaveChanges();
                                                    newLines.Add(newLine.Id);
                                                    break;
                                                }
                                            }
                                        }
                                        threadContext.SaveChanges();
                                        // A line that still has no real location after the loop,
                                        // e.g. because no stock was found in the area, is placed
                                        // on the dummy location.
                                        if (!li.PickLocationId.HasValue ||
                                            (li.PickLocation.DisplayName == DummylocationName))
                                        {
                                            li.PickLocationId = dummyLocid;
                                            threadContext.SaveChanges();
                                        }
                                    }
                                }
                            }
                        });
                        //go again to recurse for the split items
                        if (newLines.Any())
                        {
                            // New lines have no pick location, so the recursive query selects
                            // them. Recursion ends when a pass produces no split, and the ids it
                            // returns are added to undoItems.
                            Logger.Debug("calling AllocationAllOrderLines recursively for {0} new ids", newLines.Count);
                            List<int> newLineArray = newLines.ToArray().ToList();
                            AllocateAllOrderLines(newLineArray).ToList().ForEach(i => undoItems.Add(i));
                        }
                        return undoItems;
                    }
                    return new List<int>();
                }
            }
            catch (Exception e)
            {
                // Any exception is logged here, including the AggregateException raised by the
                // parallel loop, and an empty list is returned. Changes already saved through
                // thread contexts stay saved.
                Logger.ErrorException("Error Allocating", e);
            }
            return new List<int>();
        }
    }
}
