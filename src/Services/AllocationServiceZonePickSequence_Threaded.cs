/*
 * Gives a pick location to order lines that have none or sit at the dummy location. It walks the
 * available inventory in the header area, ordered by allocation sequence and then pick sequence. A
 * line is split when one inventory row cannot cover it. Lines are grouped by item master, and the
 * groups run in parallel, each with its own DataContext. Split-off remainders are gathered in a
 * concurrent bag and passed back through a recursive call. The method returns the ids of the
 * original qualifying lines plus whatever the recursion returns, or an empty list when MultipleUOM
 * is on, nothing qualifies, or an exception is caught.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TabletDirector.Models.Enums;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using System.Diagnostics;
using TabletDirector.Hubs;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Services
{
    public class AllocationServiceZonePickSequence_Threaded : AllocationServiceBase
    {
        public AllocationServiceZonePickSequence_Threaded(ILoggerService logger, IPrePickService prePickService,
            TabletDirector.Models.DataContext db, IHttpContextWrapper requestContext, OrderService orderService)
            : base(logger, prePickService, db, requestContext, orderService)
        {
        }

        public override IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds)
        {
            // Reads the flag from the first AppSettings row of the injected context. First throws
            // on an empty table, and this happens before the try, so that exception reaches the
            // caller rather than being logged.
            if (Db.AppSettings.First().MultipleUOM)
            {
                return new List<int>();
            }
            try
            {
                // This context is built from Site.ConnectionString rather than using the injected
                // Db, and it serves only the initial query. Each worker opens its own context
                // later.
                using (var db = new TabletDirector.Models.DataContext(Site.ConnectionString))
                {
                    Logger.Debug("AllocationAllOrderLines called for {0} ids", orderDetailIds.Count);
                    // Only requested ids with no pick location, or with a location whose
                    // DisplayName equals DummylocationName, qualify. Ids that are already
                    // allocated elsewhere are dropped without notice and never appear in the
                    // result.
                    var orderLines = db.OrderDetails.Where(od => orderDetailIds.Contains(od.Id) && (od.PickLocationId == null || od.PickLocation.DisplayName == DummylocationName)).ToList();
                    if (orderLines.Any())
                    {
                        ConcurrentBag<int> undoItems = new ConcurrentBag<int>();
                        // store undo items
                        orderLines.Select(i => i.Id).ToList().ForEach(id => undoItems.Add(id));
                        // Holds the ids of remainder lines created inside the parallel body, which
                        // can add to it from several threads at once. That is why it is a
                        // ConcurrentBag.
                        var newLines = new ConcurrentBag<int>();
                        // Looked up once before the parallel loop, so every task resets unplaced
                        // lines to the same location id.
                        var dummyLocid = GetDummyLocationId();
                        // build the dict where key is the itemmasterid, and value is the orderDetailId passed in or recursed in
                        Dictionary<int, List<int>> itemmasterIdDict = new Dictionary<int, List<int>>();
                        foreach (var number in orderLines)
                        {
                            if (itemmasterIdDict.ContainsKey(number.ItemMasterId))
                            {
                                itemmasterIdDict[number.ItemMasterId].Add(number.Id);
                            }
                            else
                            {
                                itemmasterIdDict.Add(number.ItemMasterId, new List<int>() { number.Id });
                            }
                        }
                        Parallel.ForEach(itemmasterIdDict.Values.ToList(), id =>
                        {
                            // A DbContext is not thread-safe, so each task opens its own. The
                            // detail is found through thdb, so later SaveChanges calls on thdb
                            // persist its quantity and location changes.
                            using (var thdb = new TabletDirector.Models.DataContext(Site.ConnectionString))
                            {
                                foreach (var oID in id)
                                {
                                    var detail = thdb.OrderDetails.Find(oID);
                                    // Only each lines are allocated here (the service does nothing
                                    // with MultipleUOM on); other units of measure keep their location.
                                    if (detail.UnitOfMeasure == UOM.Each)
                                    {
                                        // Inventory is fetched again for every line. As a result,
                                        // in-memory quantity decrements from an earlier line are
                                        // not what the next line sees.
                                        var available = GetAllAvailableInventories(new List<int> { detail.ItemMasterId }); 
                                        List<AvailableInventory> sortedAvailableInventories = new System.Collections.Generic.List<AvailableInventory>();
                                        if (detail.OrderHeader.Area != null)
                                        {
                                            // Both branches sort by AllocationSequence first; LIFO
                                            // only reverses the pick-sequence tie-break. With two
                                            // rows at AllocationSequence 1 and pick sequences 3
                                            // and 8, LIFO tries 8 first, otherwise 3.
                                            if (detail.OrderHeader.UseLIFO)
                                            {
                                                sortedAvailableInventories = available.Where(i => i.LocationArea != null && i.LocationArea.Id == detail.OrderHeader.Area.Id && i.ItemMasterId == detail.ItemMasterId && i.Quantity > 0)
                                                  .OrderBy(i => i.AllocationSequence)
                                                  .ThenByDescending(i => i.Location.PickSequence).ToList();
                                            }
                                            else
                                            {
                                                sortedAvailableInventories = available.Where(i => i.LocationArea != null && i.LocationArea.Id == detail.OrderHeader.Area.Id && i.ItemMasterId == detail.ItemMasterId && i.Quantity > 0)
                                                  .OrderBy(i => i.AllocationSequence)
                                                  .ThenBy(i => i.Location.PickSequence).ToList();
                                            }
                                        }
                                        else
                                        {
                                            // A line whose header has no area is left unallocated,
                                            // and the remaining lines in this item's group carry on.
                                            continue;
                                        }
                                        // detailQuantity is the running remainder still to place,
                                        // because detail.Quantity itself is overwritten when the
                                        // line is split.
                                        var detailQuantity = detail.Quantity; // store total quantity from order

                                        foreach (var inv in sortedAvailableInventories)
                                        {
                                            if (inv.Quantity > 0)
                                            {
                                                if (detailQuantity <= 0)
                                                {
                                                    break;
                                                }
                                                // Example: 10 ordered and the row holds 12. The line
                                                // keeps 10, takes this location, and the row drops
                                                // to 2 in memory. If the row held 4 instead, the
                                                // else branch cuts the line to 4 here and creates a
                                                // new line for the other 6.
                                                if (detailQuantity <= inv.Quantity) // need less than or exactly this available amoung, so use it all 
                                                {
                                                    // An existing real pick location is kept. Only an
                                                    // empty or dummy location is replaced by this row's
                                                    // location.
                                                    if (detail.PickLocationId.HasValue == false || detail.PickLocation.DisplayName == DummylocationName)
                                                    {
                                                        detail.PickLocationId = inv.LocationId;
                                                    }
                                                    inv.Quantity -= detailQuantity;
                                                    break;
                                                }
                                                else
                                                {
                                                    //quantity available is < ordered quantity, create a new detail
                                                    detail.Quantity = inv.Quantity; // set this detail to only use available quantity
                                                    // Any pick location, real or dummy, is overwritten
                                                    // here, because the shortened line is now tied to
                                                    // this inventory row.
                                                    detail.PickLocationId = inv.LocationId; // add pick location to this item for later processing
                                                    detailQuantity -= inv.Quantity; // decrement the remaining total for next order detail item

                                                    inv.Quantity = 0; // decrement this order inventory's count to 0 for later passthroughs

                                                    // we need to add a new OrderDetail to handle all this
                                                    OrderDetail newDetail = new OrderDetail
                                                    {
                                                        LineNumber = detail.LineNumber,
                                                        Notes = detail.Notes,
                                                        Quantity = detailQuantity,
                                                        Sequence = detail.Sequence,
                                                        OrderHeaderId = detail.OrderHeaderId,
                                                        ItemMasterId = detail.ItemMasterId,
                                                        DeviceId = detail.DeviceId,
                                                        OrderDetailPicks = new List<OrderDetailPick>(),
                                                        HostId = detail.HostId,
                                                        PresentationPriority = detail.PresentationPriority,
                                                        Color = detail.Color
                                                    };
                                                    // The new line copies the header, item and
                                                    // presentation fields but gets no pick location. The
                                                    // recursive pass allocates it.
                                                    thdb.OrderDetails.Add(newDetail);
                                                    // Saving here makes the database assign the new
                                                    // line's identity Id before it is added to newLines.
                                                    thdb.SaveChanges();
                                                    newLines.Add(newDetail.Id);

                                                    break;
                                                }
                                            }
                                        }
                                        // Commits the quantity and location set on this line
                                        // during the inventory walk.
                                        thdb.SaveChanges();
                                        // set the dummy location back if needed.
                                        if (detail.PickLocationId.HasValue == false || detail.PickLocation.DisplayName == DummylocationName)
                                        {
                                            // Reached when no inventory row covered the line, for
                                            // example when the sorted list is empty. The line is
                                            // then parked at the shared dummy location so it still
                                            // qualifies on a later call. The null check above
                                            // short-circuits before PickLocation is touched.
                                            detail.PickLocationId = dummyLocid;
                                            thdb.SaveChanges();
                                        }
                                    }
                                }
                            }
                        }
                        );

                        // Each pass's remainders become the next pass's input. Recursion stops
                        // once a pass creates no new lines, and each recursive result is merged
                        // into undoItems.
                        if (newLines.Any())
                        {
                            Logger.Debug("calling AllocationAllOrderLines recursively for {0} new ids", newLines.Count);
                            var linesToRecurse = newLines.ToArray().ToList();
                            AllocateAllOrderLines(linesToRecurse).ToList().ForEach(i => undoItems.Add(i));
                        }
                        return undoItems;
                    }
                    else
                    {
                        return new List<int>();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors, including the AggregateException that Parallel.ForEach raises for task
                // failures, are logged and swallowed. The caller gets an empty list, so it cannot
                // tell failure from nothing to do. Changes the tasks already saved stay committed.
                Logger.ErrorException("Error Allocating", e);
            }
            return new List<int>();
        }
    }
}
