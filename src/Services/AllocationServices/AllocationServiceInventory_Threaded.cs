/*
 * Assigns pick locations to order lines in eaches from available stock, one parallel task per
 * item. Candidate lines are grouped by item, each group runs in its own task and DataContext, and
 * each line takes the first stock entry of OrderToPick: if that entry covers the line, the line is
 * placed there; otherwise the line is cut to the entry's quantity and a new line for the remainder
 * is saved. New lines go through the same method again by recursion, and a line that found no
 * stock is parked on the dummy location. Subclasses change only the stock order, by overriding
 * OrderToPick.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Services.AllocationServices
{
    /// <summary>
    /// Allocates each lines against all stock (every location but Hold), lowest allocation
    /// sequence first, then oldest stock (newest with LIFO); one parallel task per item, splitting
    /// lines that one location cannot fill.
    /// </summary>
    public class AllocationServiceInventory_Threaded : AllocationServiceBase
    {
        public AllocationServiceInventory_Threaded(ILoggerService logger, IPrePickService prePickService, DataContext db,
            IHttpContextWrapper requestContext, OrderService orderService) : base(logger, prePickService, db, requestContext, orderService)
        {
        }

        /// <summary>
        /// Lowest allocation sequence first, then oldest stock (newest with LIFO).
        /// </summary>
        protected virtual List<AvailableInventory> OrderToPick(IEnumerable<AvailableInventory> inventories, bool lifo)
        {
            // For two stocks with the same allocation sequence, the older one comes first, or the
            // newer one with lifo; a stock with a lower allocation sequence comes before both,
            // whatever its age.
            return lifo
                ? inventories.OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.CreateDateTime).ToList()
                : inventories.OrderBy(i => i.AllocationSequence).ThenBy(i => i.CreateDateTime).ToList();
        }

        public override IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds)
        {
            // With the MultipleUOM setting on, nothing is allocated and an empty list returns;
            // First throws if there is no settings row, and since this sits outside the try, that
            // exception reaches the caller.
            if (Db.AppSettings.First().MultipleUOM)
                return new List<int>();
            try
            {
                using (var parallelDataContext = new DataContext(Site.ConnectionString))
                {
                    Logger.Debug("AllocationAllOrderLines called for {0} ids", orderDetailIds.Count);
                    // Only lines with no pick location or one parked on the dummy location are
                    // candidates, so calling again with the same ids retries parked lines and
                    // leaves lines that already have a real location alone.
                    var lines = parallelDataContext.OrderDetails
                                                    .Where(od => orderDetailIds.Contains(od.Id)
                                                                && (od.PickLocationId == null
                                                                    || od.PickLocation.DisplayName == DummylocationName)).ToList();
                    if (lines.Any())
                    {
                        // The result starts as every candidate id and later gains the ids created
                        // by splitting at any depth; newLines must be a ConcurrentBag because the
                        // parallel tasks add to it.
                        var undoItems = new ConcurrentBag<int>();
                        lines.Select(i => i.Id).ToList().ForEach(id => undoItems.Add(id));
                        var newLines = new ConcurrentBag<int>();
                        var dummyLocid = GetDummyLocationId();
                        var itemLines = new Dictionary<int, List<int>>();
                        foreach (var line in lines)
                        {
                            if (itemLines.ContainsKey(line.ItemMasterId))
                            {
                                itemLines[line.ItemMasterId].Add(line.Id);
                            }
                            else
                            {
                                itemLines.Add(line.ItemMasterId, new List<int> { line.Id });
                            }
                        }

                        Parallel.ForEach(itemLines.Values.ToList(), id =>
                        {
                            // Each task opens its own DataContext because a context is not
                            // thread-safe, and it reloads its lines by id rather than using the
                            // entities loaded above.
                            using (var threadContext = new DataContext(Site.ConnectionString))
                            {
                                foreach (var linenum in id)
                                {
                                    OrderDetail li = threadContext.OrderDetails.Find(linenum);

                                    // Only lines in eaches are allocated; a line in any other unit
                                    // keeps its null or dummy location and does not reach the
                                    // dummy fallback below.
                                    if (li.UnitOfMeasure == UOM.Each)
                                    {
                                        // Stock is fetched again for each line, and the decrements
                                        // below change only the objects in this call's result.
                                        var inventories = GetAllAvailableInventories(new List<int>() { li.ItemMasterId }, false)
                                            .Where(i => i.ItemMasterId == li.ItemMasterId && i.Quantity > 0);
                                        var inventoriesToPickFrom = OrderToPick(inventories, li.OrderHeader.UseLIFO);

                                        // Example: quantity 10 against a first stock of 4 does not
                                        // fit, so the line is cut to 4 at that location and a new
                                        // line of 6 is saved; the recursive pass then allocates
                                        // the 6 against freshly fetched stock.
                                        var qtyNeeded = li.Quantity;
                                        foreach (var invent in inventoriesToPickFrom)
                                        {
                                            // Both branches below leave the loop, so each pass
                                            // examines only the first stock entry; this check then
                                            // stops at once when the line quantity is zero or
                                            // negative.
                                            if (qtyNeeded <= 0)
                                            {
                                                break;
                                            }

                                            // The first entry covers the whole line: the location
                                            // is taken only while the line still has no location
                                            // or the dummy one.
                                            if (qtyNeeded <= invent.Quantity)
                                            {
                                                if ((!li.PickLocationId.HasValue) ||
                                                    (li.PickLocation.DisplayName == DummylocationName))
                                                    li.PickLocationId = invent.LocationId;

                                                invent.Quantity -= qtyNeeded;
                                                break;
                                            }

                                            // This line takes what the location holds; a new line
                                            // carries the rest to the next pass.
                                            li.Quantity = invent.Quantity;
                                            li.PickLocationId = invent.LocationId;
                                            qtyNeeded -= invent.Quantity;
                                            invent.Quantity = 0;
                                            // The remainder line copies only the fields listed;
                                            // any field not set here, unit of measure and pick
                                            // location among them, keeps its default, so the
                                            // recursive pass selects it again as unallocated.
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
                                            // Saved at once so the database assigns newLine.Id
                                            // before it is recorded; the same save writes the
                                            // reduced quantity and new location of the original
                                            // line.
                                            threadContext.SaveChanges();
                                            newLines.Add(newLine.Id);
                                            break;
                                        }
                                        threadContext.SaveChanges();
                                        // Reached with no location when no stock entry was found,
                                        // in which case the line is parked on the dummy location
                                        // so it is selected again on a later call.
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
                        // Lines created by splitting are allocated by a recursive call that
                        // repeats the whole process and may split them again; recursion ends on a
                        // pass that creates no new lines.
                        if (newLines.Any())
                        {
                            Logger.Debug("calling AllocationAllOrderLines recursively for {0} new ids", newLines.Count);
                            AllocateAllOrderLines(newLines.ToList()).ToList().ForEach(i => undoItems.Add(i));
                        }
                        return undoItems;
                    }
                    // No candidate lines gives an empty result.
                    return new List<int>();
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from a parallel task wrapped in an
                // AggregateException, is logged and gives an empty list, even though lines saved
                // before the failure keep their changes.
                Logger.ErrorException("Error Allocating", e);
            }
            return new List<int>();
        }
    }
}
