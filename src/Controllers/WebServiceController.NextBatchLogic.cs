/*
 * Picks the next batch for a verified device and user, allocates it, claims its open lines for
 * that device, and returns them grouped into pick lines as JSON. Candidate batch ids come either
 * from a search over open batches in the user's zones and area, or from the ids the caller passes,
 * with held batches released to available first. Candidates are allocated or reallocated in order,
 * and the first whose lines all have a pick location, at least one of them not the dummy location,
 * is taken; candidates rejected on the way are unallocated. Selection and allocation run inside a
 * lock keyed by the request host, so calls for the same host pass through that part one at a time.
 * Status, device and timestamp changes on the chosen batch are saved through Db at the end, just
 * before the response is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ServiceModels;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Net.Http;

using TabletDirector.Helpers;
using TabletDirector.Filters;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// When batchId is given, only those batches are considered; when reallocate is true,
        /// ReallocateBatch is used instead of AllocateBatch and closed batches in the given list
        /// are skipped.
        /// </summary>
        public ActionResult NextBatchLogic(string deviceKey, string macAddr, int userId, List<int> batchId = null, bool reallocate = false)
        {
            // If verification fails, the error message is returned at once and nothing else is
            // read or changed.
            var dev = VerifyDevice(deviceKey, macAddr);
            if (dev.HasError)
            {
                return Json(JsonResponse.Error(dev.ErrorMessage), JsonRequestBehavior.AllowGet);
            }
            // The device is loaded through Db, the same context that later assigns it to order
            // details and saves them.
            var device = Db.Devices.Find(dev.Data.Id);

            ResetActiveLines(device.DeviceKey, macAddr);

            // These zone ids filter both the batch search and the lines returned; a user with no
            // zone rows only sees batches and pick locations whose zone is null.
            var userZoneIds = Db.UserZones.Where(uz => uz.UserId == userId).Select(uz => uz.ZoneId).ToList();
            var user = Db.Users.Find(userId);

            // Read once and used in the loop below to reject batches whose lines were all
            // allocated to the dummy location.
            var dummyLocationId = AllocationService.GetDummyLocationId();

            // Everything from candidate selection to the final save happens under this per-host
            // lock.
            lock (LocksDictionary[Request.Url.Host])
            {
                // If this stays empty, the loop below finds nothing and the call ends with "No
                // Batch lines found".
                var idList = new List<int>();
                
                if (batchId == null)
                {
                    using (var dbx = new DataContext(site.ConnectionString))
                    {
                        // Processor checks in/gets batch
                        if (user.AreaId == null)
                        {
                            // Processor checks in/gets batch
                            try
                            {
                                // Open means not Closed or Hold, in a null zone or one of the
                                // user's zones, with no area, and with at least one detail that is
                                // neither Complete nor Packed and is unassigned or assigned to
                                // this device; the sort order is the order candidates are tried.
                                var batch =
                                    dbx.Batches.Include(b => b.OrderHeaders).Include("OrderHeaders.OrderDetails")
                                        .Where(
                                            b =>
                                                (b.Status != BatchStatus.Closed && b.Status != BatchStatus.Hold) &&
                                                (b.ZoneId == null || userZoneIds.Contains((int)(b.ZoneId)))
                                                && b.AreaId == null
                                                &&
                                                b.OrderHeaders.Any(
                                                    oh => oh.OrderDetails.Any(
                                                        od =>
                                                            od.Status != OrderDetailStatus.Complete
                                                            && od.Status != OrderDetailStatus.Packed &&
                                                            (od.DeviceId == device.Id || od.DeviceId == null)))
                                        )
                                        .OrderByDescending(b => b.Status)
                                        .ThenBy(b => b.Sequence)
                                        .ThenBy(b => b.CreateDateTime)
                                        .ToList();

                                if (batch.Any())
                                {
                                    var ids = batch.Select(b => b.Id);
                                    idList = ids.ToList();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed query is only written to the console, and the empty id
                                // list then leads to "No Batch lines found".
                                Console.WriteLine(ex);
                            }
                        }
                        else
                        {
                            // Same criteria as the search above, but limited to the user's area,
                            // and only the ids are read from the database.
                            idList =
                                dbx.Batches.Include(b => b.OrderHeaders).Include("OrderHeaders.OrderDetails")
                                    .Where(
                                        b =>
                                        (b.Status != BatchStatus.Closed && b.Status != BatchStatus.Hold) &&
                                            (b.ZoneId == null || userZoneIds.Contains((int) (b.ZoneId))) &&
                                            b.AreaId == user.AreaId &&
                                            b.OrderHeaders.Any(
                                                oh => oh.OrderDetails.Any(
                                                    od =>
                                                        od.Status != OrderDetailStatus.Complete
                                                        && od.Status != OrderDetailStatus.Packed &&
                                                        (od.DeviceId == device.Id || od.DeviceId == null)))
                                    )
                                    .OrderByDescending(b => b.Status)
                                    .ThenBy(b => b.Sequence)
                                    .ThenBy(b => b.CreateDateTime)
                                    .Select(b => b.Id)
                                    .ToList();
                        }


                    }
                }
                else
                {
                    using (var db = new DataContext(site.ConnectionString))
                    {
                        List<Batch> batches = null;
                        if (user.AreaId == null)
                        {
                            // Only the area filter applies to the given ids here; status, zone and
                            // line state are not checked, and users without an area get only
                            // batches without an area.
                            batches = db.Batches.Where(b => batchId.Contains(b.Id) && b.AreaId == null)
                                .OrderByDescending(b => b.Status)
                                .ThenBy(b => b.Sequence)
                                .ThenBy(b => b.CreateDateTime)
                                .ToList();
                        }
                        else
                        {
                            batches = db.Batches.Where(b => batchId.Contains(b.Id) && b.AreaId == user.AreaId)
                                .OrderByDescending(b => b.Status)
                                .ThenBy(b => b.Sequence)
                                .ThenBy(b => b.CreateDateTime).ToList();
                        }
                        foreach (var b in batches)
                        {
                            if(b == null)
                                continue;
                            // Closed batches are skipped only when reallocating; otherwise they
                            // stay candidates.
                            if(b.Status == BatchStatus.Closed && reallocate)
                                continue;
                            // A held batch is released to Available, and the SaveChanges below
                            // writes that through this local context.
                            if (b.Status == BatchStatus.Hold)
                                b.Status = BatchStatus.Available;
                            idList.Add(b.Id);
                            db.SaveChanges();
                        }

                        // Reached when none of the given ids matched the user's area or all were
                        // closed during reallocation.
                        if (idList.Count == 0)
                        {
                            if (batchId == null)
                                return Json(JsonResponse.Error("No batch found."), JsonRequestBehavior.AllowGet);
                            else
                            {
                                // Builds an error listing, per cart type, how many available
                                // batches contain an order of that type; for example, two
                                // available batches that each hold an order for cart type "A" give
                                // the line "A - 2".
                                var batchesToSearch =
                                    Db.Batches.Where(b => b.Status == BatchStatus.Available && !idList.Contains(b.Id))
                                        .ToList();
                                if (batchesToSearch.Count == 0) return Json(JsonResponse.Error("No batch found."), JsonRequestBehavior.AllowGet);
                                var orderHeaders = batchesToSearch.SelectMany(b => b.OrderHeaders).ToList();
                                var cartTypes =
                                    orderHeaders.Select(o => o.CartTypeId).Distinct().ToList();
                                var cartTypeInfo = Db.CartTypes.Where(c => cartTypes.Contains(c.Id)).ToList();
                                var cartTypeText = new StringBuilder();
                                foreach (var cartType in cartTypes)
                                {
                                    var orders = orderHeaders.Where(o => o.CartTypeId == cartType).Select(o => o.BatchId);
                                    var currCounter = batchesToSearch.Count(b => orders.Contains(b.Id));
                                    var currCart = cartTypeInfo.FirstOrDefault(c => c.Id == cartType);
                                    cartTypeText.AppendFormat("{0} - {1}{2}", currCart.Name, currCounter, Environment.NewLine);
                                }

                                return Json(
                                    JsonResponse.Error("No batch found for cart scanned." + Environment.NewLine +
                                                       "Available Batches to process: " + Environment.NewLine + cartTypeText),
                                    JsonRequestBehavior.AllowGet);
                            }
                        }
                    }

                }

                // Holds the last non-null result of AllocateBatch, which is what UnallocatePartial
                // receives when a batch lands only on the dummy location.
                var idsToRemove = new List<int>();
                Batch foundBatch = null;
                foreach (var bId in idList)
                {
                    if (reallocate)
                    {
                        AllocationService.ReallocateBatch(bId);
                    }
                    else
                    {
                        var idsRemove = AllocationService.AllocateBatch(bId);
                        if (idsRemove != null) idsToRemove = idsRemove.ToList();
                    }

                    // The batch is reloaded with headers and details after allocation, so the pick
                    // locations checked below are the ones just assigned.
                    var batch = Db.Batches.Include(b => b.OrderHeaders).Include("OrderHeaders.OrderDetails").FirstOrDefault(b => b.Id == bId);
                   // If any detail is still without a pick location, the whole batch is
                   // unallocated and the next candidate is tried.
                   if (batch.OrderHeaders.Any(oh => oh.OrderDetails.Any(od => od.PickLocationId == null)))
                    {
                        AllocationService.UnallocateBatch(bId);
                        continue;
                    }

                    // If every detail sits on the dummy location, only the ids returned by
                    // allocation are unallocated, and the next candidate is tried.
                    if (!batch.OrderHeaders.Any(oh => oh.OrderDetails.Any(od => od.PickLocation.Id != dummyLocationId)))
                    {
                        AllocationService.UnallocatePartial(idsToRemove);
                        continue;
                    }

                    foundBatch = batch;
                    break;
                }

                if (foundBatch == null)
                    return Json(JsonResponse.Error("No Batch lines found"), JsonRequestBehavior.AllowGet);


                IList<OrderDetail> lines = null;
                // AsQueryable here wraps details already loaded with the batch, so the filtering
                // and sorting below run in memory; lines are limited to open details that are
                // unassigned or on this device and whose location is in a null zone or one of the
                // user's zones.
                if (Settings.PickDisplayMethod == PickDisplayMethod.PrioritySequence)
                {
                    var orderDetails = foundBatch.OrderHeaders.SelectMany(oh => oh.OrderDetails).AsQueryable();
                    lines = orderDetails.Where(od => (od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed)
                                                     && (od.DeviceId == null || od.DeviceId == device.Id) && (od.PickLocation.ZoneId == null || userZoneIds.Contains((int)od.PickLocation.ZoneId)))
                        .OrderBy(d => d.PresentationPriority).ToList();
                }
                else
                {
                    var orderDetails = foundBatch.OrderHeaders.SelectMany(oh => oh.OrderDetails).AsQueryable();
                    // Without priority display, lines follow the walk order of locations:
                    // PickSequence, then the detail Sequence, then location name as the
                    // tie-breaker.
                    lines = orderDetails.Where(od => (od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed)
                                                     && (od.DeviceId == null || od.DeviceId == device.Id) && (od.PickLocation.ZoneId == null || userZoneIds.Contains((int)od.PickLocation.ZoneId)))
                        .OrderBy(d => d.PickLocation.PickSequence)
                        .ThenBy(d => d.Sequence)
                        .ThenBy(d => d.PickLocation.Name)
                        .ToList();
                }


                var ohIds = new HashSet<int>();
                var sm = new SmBatch { BatchId = foundBatch.Id, Name = foundBatch.Name };
                // Saved with the rest of the changes when Db.SaveChanges runs at the end.
                foundBatch.Status = BatchStatus.InProcess;




                // Each selected detail is claimed for this device and marked in process, and its
                // order header is stamped in process in the configured time zone.
                foreach (var od in lines)
                {
                    od.Device = device;
                    od.Status = OrderDetailStatus.InProcess;
                    od.PickActive = true;
                    ohIds.Add(od.OrderHeader.Id);
                    od.OrderHeader.OrderStatus = OrderStatus.InProcess;
                    od.OrderHeader.InProcessDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);
                    SmBatchLine sbl = null;
                    // A detail joins an existing pick line only if location name, item number and
                    // unit of measure match, its order has a compartment, and that line has no
                    // compartment at the same row and column yet; a second detail for an occupied
                    // compartment starts a new line.
                    foreach (var batLin in sm.BatchLines)
                    {
                        if (batLin.Location == od.PickLocation.Name && batLin.ItemNumber == od.ItemMaster.ItemNumber &&
                            batLin.UnitOfMeasure == od.UnitOfMeasure &&
                            od.OrderHeader.CartCompartment != null)
                        {
                            if (!batLin.Compartments.Exists(c => (c.Row == od.OrderHeader.CartCompartment.RowIdx) && (c.Column == od.OrderHeader.CartCompartment.ColIdx)))
                            {
                                sbl = batLin;
                                break;
                            }
                        }
                    }


                    // Details whose order has no compartment never match above, so each gets its
                    // own pick line.
                    if (sbl == null)
                    {
                        sbl = new SmBatchLine()
                        {
                            Location = od.PickLocation.Name,
                            LocationDisplay = od.PickLocation.DisplayName,
                            ItemNumber = od.ItemMaster.ItemNumber,
                            ItemDescription = od.ItemMaster.ItemDescription,
                            ItemImageUrl = od.ItemMaster.ImageUrl,
                            OrderDetailId = od.Id,
                            Zone = od.OrderHeader.Area != null ? od.OrderHeader.Area.Name : null,
                            ItemRequiresLot = od.ItemMaster.RequireLotNumber,
                            ItemRequiresSerial = od.ItemMaster.RequireSerialNumber,
                            PickLocationId = od.PickLocationId ?? 0,
                            ItemMasterId = od.ItemMasterId,
                            Notes = od.Notes,
                            LocationType = (int)od.PickLocation.LocType,
                            UnitOfMeasure = od.UnitOfMeasure
                        };
                        sm.BatchLines.Add(sbl);
                        foreach (var alias in od.ItemMaster.ItemAliases)
                        {
                            sbl.ItemAliases.Add(alias.Value);
                        }
                    }


                    // A compartment entry is built for every detail but only attached to the pick
                    // line when the order has a cart compartment.
                    var compartment = new SmBatchLineCompartment()
                    {
                        OrderDetailId = od.Id,
                        OrderNumber = od.OrderHeader.OrderNumber,
                        LineNumber = od.LineNumber,
                        Quantity = od.Quantity
                    };

                    if (od.OrderHeader.CartCompartment != null)
                    {
                        compartment.CompartmentName = od.OrderHeader.CartCompartment.CompartmentName;
                        compartment.Row = od.OrderHeader.CartCompartment.RowIdx;
                        compartment.Column = od.OrderHeader.CartCompartment.ColIdx;
                        sbl.Compartments.Add(compartment);

                        var cartType = od.OrderHeader.CartCompartment.CartType;
                        // Overwritten for each compartment line, so the name comes from the last
                        // one processed.
                        sm.CartTypeName = cartType.Name;

                        // For a dynamic cart, the grid size is taken from the compartments this
                        // batch uses; compartments at row 1, column 3 and row 2, column 1 give
                        // Rows 2 and Cols 3.
                        if (cartType.Name == "dynamic")
                        {
                            sbl.Rows =
                                foundBatch.OrderHeaders.Select(oh => oh.CartCompartment).Where(cc => cc != null)
                                    .Max(cc => cc.RowIdx);
                            sbl.Cols =
                                foundBatch.OrderHeaders.Select(oh => oh.CartCompartment).Where(cc => cc != null).Max(cc => cc.ColIdx);
                        }
                        else
                        {
                            // Fixed cart types report the full grid defined for the cart type,
                            // whether or not every compartment is used.
                            sbl.Rows = cartType.CartCompartments.Max(cc => cc.RowIdx);
                            sbl.Cols = cartType.CartCompartments.Max(cc => cc.ColIdx);
                        }

                    }

                    // Merged details add up; details of 3 and 5 on one pick line give a total of
                    // 8.
                    sbl.TotalQuantity += od.Quantity;
                    // Reassigned for each merged detail, so it reflects only the last detail added
                    // to the line.
                    sbl.IsPicked = od.OrderDetailPicks.Count > 0;

                }

                foreach (var bl in sm.BatchLines)
                {
                    bl.ReturnQuantity = 0;
                    // Stock on hand at the line's location for its item, used to work out the
                    // return quantity.
                    var invQty = InventoryService.GetInventoryQuantity(bl.PickLocationId, bl.ItemMasterId);
                    if (bl.UnitOfMeasure == UOM.Case)
                    {
                        // Uses the OrderDetailId of the detail that created the pick line; this
                        // lookup has to run before that id is cleared a few lines below.
                        var line =
                            lines.FirstOrDefault(d => d.Id == bl.OrderDetailId);
                        invQty = invQty / line.ItemMaster.CaseQuantity.Value;
                    }
                    // Only stock above what is being picked is returned; with 10 on hand and 4 to
                    // pick the return quantity is 6, and with 4 or fewer on hand it stays 0.
                    if (invQty > 0 && bl.TotalQuantity < invQty)
                    {
                        bl.ReturnQuantity = invQty - bl.TotalQuantity;
                    }
                    // Clear Scan field if line has compartments
                    if (bl.Compartments.Count > 0) { bl.OrderDetailId = 0; }
                }
                // Labels of carts currently attached to lines of other batches.
                sm.UnavailableCarts =
                    Db.OrderDetails.Where(od => od.OrderHeader.BatchId != foundBatch.Id && od.CurrentCart != null).Select(od => od.CurrentCart.Label).Distinct().ToList();

                // Persists the device assignments, line and order statuses, timestamps and the
                // batch's in-process status made through Db above.
                Db.SaveChanges();
                return Json(sm, JsonRequestBehavior.AllowGet);
            }
        }
    }
}
