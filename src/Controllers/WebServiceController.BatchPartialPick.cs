/*
 * Completes a list of picks sent by a registered device and returns any lines still to be picked
 * as a new batch. Each pick is checked against the user's group, the batch cart and the line
 * status. It then completes the whole line, or splits the line through OrderService into a picked
 * part and a remaining part. The picked part is reported through HostService, logged on a
 * background thread, recorded as an OrderDetailPick and deducted through InventoryService, whose
 * Db is pointed at the request's context first. Remaining lines and zero-quantity lines are
 * collected and then rebuilt in a second context as an SmBatch, grouped by location, item and unit
 * of measure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Web.Mvc;
using AutoMapper;
using TabletDirector.Filters;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ServiceModels;
using TabletDirector.Models.ViewModels;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// Returns one of three results: a JsonResponse error, a success JsonResponse, or an
        /// SmBatch of leftover lines when any pick fell short. Picks are handled in list order and
        /// each one is saved before the next, so an error returned part-way leaves the earlier
        /// picks of the same request already completed.
        /// </summary>
        [HttpPost]
        public ActionResult CompleteBatchPartialPick(string deviceKey, string macAddr, SmPickHeader pickHeader)
        {
            // One context covers the whole request, and each pick's changes are saved through it
            // in turn.
            using (var siteDb = new DataContext(site.ConnectionString))
            {

                // VerifyDevice is called only when both the key and the MAC address are present.
                // If either is missing, valid stays null and the request is rejected as
                // unregistered.
                ErrorCheck<Device> valid = null;
                if (!string.IsNullOrEmpty(deviceKey) && !string.IsNullOrEmpty(macAddr))
                {
                    valid = VerifyDevice(deviceKey, macAddr);
                }
                Device deviceFromKey;
                if (valid == null || valid.HasError)
                {
                    return Json(JsonResponse.Error("Device not registered"));
                }

                // The device is read again through siteDb. Its Id and Name are used later for the
                // history record, the completion check and the leftover batch.
                deviceFromKey = siteDb.Devices.Find(valid.Data.Id);

                // Collects the lines still to be picked: the remainder created by a partial split,
                // or the untouched line when zero was picked.
                var picklist = new List<SmOrderLine>();
                // Maps a submitted pick onto a pick record, taking the record's Id from the pick's
                // OrderDetailId.
                var mapper = new MapperConfiguration(cfg => cfg.CreateMap<SmPick, OrderDetailPick>().ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.OrderDetailId))).CreateMapper();

                foreach (var pick in pickHeader.Picks)
                {
                    Logger.Debug("Complete Pick called for orderDetailId {0}", pick.OrderDetailId);
                    // A negative quantity stops the whole request, although picks earlier in the
                    // list have already been saved.
                    if (pick.Quantity < 0)
                    {
                        return Json(JsonResponse.Error("Pick quantity cannot be negative."));
                    }

                    var user = siteDb.Users.Find(pick.UserId);
                    // A user without a group is refused before the cart rules are checked.
                    if (user.Group == null)
                    {
                        return Json(new JsonResponse() { ErrorCode = 1, Message = "User does not have a group" });
                    }

                    // Groups that pick to carts need a cart label on every pick.
                    if (user.Group.DoCartPicking && pick.CartLabel == null)
                    {
                        return Json(new JsonResponse() { ErrorCode = 1, Message = "A cart is needed to pick, try refreshing and scan a new cart." });
                    }

                    //Check if batch has a cart
                    var odv = siteDb.OrderDetails.Find(pick.OrderDetailId);
                    // A batched order is bound to one cart. The first pick that reaches a cartless
                    // batch assigns the scanned cart, creating it by label if none exists. Every
                    // later pick for that batch must carry the same label.
                    if (odv.OrderHeader.BatchId != null)
                    {
                        if (odv.OrderHeader.Batch.CartId != null)
                        {
                            if (odv.OrderHeader.Batch.Cart.Label != pick.CartLabel)
                            {
                                return Json(new JsonResponse() { ErrorCode = 1, Message = "A batch cannot be picked to more than one cart." });
                            }
                        }
                        else
                        {
                            var cart = siteDb.Carts.FirstOrDefault(c => c.Label == pick.CartLabel);
                            if (cart == null)
                            {
                                cart = new Cart() { Label = pick.CartLabel };
                                siteDb.Carts.Add(cart);
                            }
                            odv.OrderHeader.Batch.Cart = cart;
                        }
                    }

                    //Duplicate check
                    if (odv.Status == OrderDetailStatus.Complete || odv.Status == OrderDetailStatus.Packed)
                    {
                        // Complete and packed lines are refused, so a resubmitted pick is not
                        // reported or deducted twice.
                        Logger.Debug("OrderDetailId {0} already complete", pick.OrderDetailId);
                        return Json(new JsonResponse() { ErrorCode = 1, Message = "The line has already been picked. Check order with supervisor." });
                    }

                    var devName = "";
                    if (deviceFromKey != null)
                    {
                        devName = deviceFromKey.Name;
                    }

                    // A pick counts as partial when it is below the ordered quantity, for example
                    // 4 picked of 10 ordered. The flag is kept because the split below rewrites
                    // odv.Quantity to the picked amount, after which the comparison no longer
                    // holds.
                    var isPartialPick = pick.Quantity < odv.Quantity;
                    PickComplete pickComplete = null;

                    if (pick.Quantity < odv.Quantity)
                    {
                        // A zero pick leaves the line as it is. Nothing is reported, recorded or
                        // deducted, and the line is queued to be reissued in the leftover batch.
                        if (pick.Quantity == 0)
                        {
                            picklist.Add(new SmOrderLine() { OrderDetailId = pick.OrderDetailId });
                            continue;
                        }

                        // partial pick - duplicate the line 
                        var newOd = OrderService.DuplicateOrderLine(pick.OrderDetailId);
                        // OrderService returns the duplicate line, which is then read through
                        // siteDb so this context saves both halves. With 10 ordered and 4 picked,
                        // the original line becomes 4 and the duplicate 6. The duplicate's unit of
                        // measure is copied onto the tracked copy.
                        var od = siteDb.OrderDetails.Find(newOd.Id);
                        odv.Quantity = pick.Quantity;
                        newOd.Quantity = newOd.Quantity - pick.Quantity;
                        od.Quantity = newOd.Quantity;
                        od.UnitOfMeasure = newOd.UnitOfMeasure;
                        // Saving here commits the split before the stock and host checks. Both
                        // failure paths below undo it by adding the remainder back onto the
                        // original line and removing the duplicate, so 4 + 6 restores 10.
                        siteDb.SaveChanges();

                        // Describes the remainder line so it can be reissued in the leftover
                        // batch.
                        var line = new SmOrderLine()
                        {
                            OrderDetailId = newOd.Id,
                            ItemNumber = newOd.ItemMaster.ItemNumber,
                            ItemDescription = newOd.ItemMaster.ItemDescription,
                            ItemImageUrl =
                                newOd.ItemMaster.ImageUrl,
                            ItemUnitOfMeasure = newOd.ItemMaster.UnitOfMeasure,
                            Location = newOd.PickLocation.Name,
                            LocationDisplay =
                                newOd.PickLocation.DisplayName,
                            Zone = newOd.OrderHeader.Zone != null ? newOd.OrderHeader.Zone.Name : null,
                            RequestedQuantity = newOd.Quantity,
                            IsPicked = newOd.OrderDetailPicks.Count > 0,
                            ItemRequiresLot = newOd.ItemMaster.RequireLotNumber,
                            ItemRequiresSerial = newOd.ItemMaster.RequireSerialNumber,
                            UOM = newOd.UnitOfMeasure.ToUOMString(),
                            ItemAliases = newOd.ItemMaster.ItemAliases.Select(a => a.Value),
                            IsPrePick = newOd.PickLocation.LocType == LocationType.PrePick,
                            Notes = newOd.Notes
                        };
                        picklist.Add(line);

                        // An override moves the picked line to the location the picker used, so
                        // the stock check, host message and deduction below all use that location.
                        if (pick.OverrideLocationId != null)
                        {
                            var location = siteDb.Locations.Find(pick.OverrideLocationId);
                            Logger.Debug("Location was overriden to [{0}]", location.Name);
                            odv.PickLocation = location;
                            odv.PickLocationId = location.Id;
                        }

                        // InventoryService works against whatever context was last assigned to Db,
                        // so it is pointed at siteDb before the stock check.
                        InventoryService.Db = siteDb;
                        if (InventoryService.IsQuantityTracked())
                        {
                            // Locations named UNKNOWN skip the stock check. Anywhere else, the
                            // pick is refused when the location holds less than the picked
                            // quantity.
                            if (odv.PickLocation.Name != "UNKNOWN")
                            {
                                if (InventoryService.GetInventoryQuantity(odv.PickLocationId.Value, odv.ItemMasterId) < pick.Quantity)
                                {
                                    odv.Quantity = odv.Quantity + newOd.Quantity;
                                    siteDb.OrderDetails.Remove(od);
                                    siteDb.SaveChanges();
                                    return Json(JsonResponse.Error("Not enough inventory.  Try reallocating"));
                                }
                            }
                        }

                        // The message sent to the host covers only the picked part. It carries the
                        // order, location, cart, batch, compartment and any lot or serial details.
                        pickComplete = new PickComplete()
                        {
                            LineNumber = odv.LineNumber,
                            OrderNumber = odv.OrderHeader.OrderNumber,
                            PickLocation = odv.PickLocation.Name,
                            Quantity = pick.Quantity,
                            UOM = odv.UnitOfMeasure,
                            CartLabel = pick.CartLabel,
                            HasOverflow = pick.HasOverflow,
                            ItemNumber = odv.ItemMaster.ItemNumber,
                            LineNote = odv.Notes,
                            HostId = odv.HostId,
                            UserId = user != null ? user.UserName : null,
                            Device = devName,
                            PickedDateTime = DateTime.Now,
                            BatchName = odv.OrderHeader.Batch != null ? odv.OrderHeader.Batch.Name : null,
                            CartCompartment = odv.OrderHeader.CartCompartment != null ? odv.OrderHeader.CartCompartment.CompartmentName : null,
                            CartType = odv.OrderHeader.CartType != null ? odv.OrderHeader.CartType.Name : null,
                            Details = pick.LotSerials == null ? null : pick.LotSerials.Select(ls => new PickCompleteDetail()
                            {
                                LotNumber = ls.LotNumber,
                                DetailQuantity = ls.Quantity,
                                SerialNumber = ls.SerialNumber
                            }).ToList()
                        };

                        // If the host rejects the message, the split is undone and the host's
                        // error is returned to the device.
                        var resp = HostService.SendPickComplete(pickComplete, odv.Id);
                        if (!resp.Successful)
                        {
                            odv.Quantity = odv.Quantity + newOd.Quantity;
                            siteDb.OrderDetails.Remove(od);
                            siteDb.SaveChanges();

                            return Json(JsonResponse.Error(resp.ErrorMessage));
                        }
                    }
                    else
                    {
                        // A full pick gets the same override, stock check and host report as a
                        // partial one, but there is no split to undo on failure.
                        if (pick.OverrideLocationId != null)
                        {
                            var location = siteDb.Locations.Find(pick.OverrideLocationId);
                            Logger.Debug("Location was overriden to [{0}]", location.Name);
                            odv.PickLocation = location;
                            odv.PickLocationId = location.Id;
                        }

                        InventoryService.Db = siteDb;
                        if (InventoryService.IsQuantityTracked())
                        {
                            if (odv.PickLocation.Name != "UNKNOWN")
                            {
                                if (InventoryService.GetInventoryQuantity(odv.PickLocationId.Value, odv.ItemMasterId) < pick.Quantity)
                                {
                                    return Json(JsonResponse.Error("Not enough inventory.  Try reallocating"));
                                }
                            }
                        }

                        pickComplete = new PickComplete()
                        {
                            LineNumber = odv.LineNumber,
                            OrderNumber = odv.OrderHeader.OrderNumber,
                            PickLocation = odv.PickLocation.Name,
                            Quantity = pick.Quantity,
                            UOM = odv.UnitOfMeasure,
                            CartLabel = pick.CartLabel,
                            HasOverflow = pick.HasOverflow,
                            ItemNumber = odv.ItemMaster.ItemNumber,
                            LineNote = odv.Notes,
                            HostId = odv.HostId,
                            UserId = user != null ? user.UserName : null,
                            Device = devName,
                            PickedDateTime = DateTime.Now,
                            BatchName = odv.OrderHeader.Batch != null ? odv.OrderHeader.Batch.Name : null,
                            CartCompartment = odv.OrderHeader.CartCompartment != null ? odv.OrderHeader.CartCompartment.CompartmentName : null,
                            CartType = odv.OrderHeader.CartType != null ? odv.OrderHeader.CartType.Name : null,
                            Details = pick.LotSerials == null ? null : pick.LotSerials.Select(ls => new PickCompleteDetail()
                            {
                                LotNumber = ls.LotNumber,
                                DetailQuantity = ls.Quantity,
                                SerialNumber = ls.SerialNumber
                            }).ToList()
                        };

                        var resp = HostService.SendPickComplete(pickComplete, odv.Id);
                        if (!resp.Successful)
                        {
                            return Json(JsonResponse.Error(resp.ErrorMessage));
                        }
                    }

                    // The history record is written on a separate thread with its own context, so
                    // the response does not wait for it, and any exception there is only traced.
                    // The thread reads the pickComplete message and, through odv, the order
                    // header's custom fields.
                    new Thread(() =>
                    {
                        try
                        {
                            using (var td = new DataContext(site.ConnectionString))
                            {

                                // The lot and serial columns join the detail values with commas,
                                // so two serials become one comma-separated string. CustomField5
                                // is a date converted to the site time zone and stored as text, or
                                // empty when absent.
                                var log = new HistoryLog()
                                {
                                    OrderNumber = pickComplete.OrderNumber,
                                    Location1 = pickComplete.PickLocation,
                                    Qty1 = pickComplete.Quantity.ToString(),
                                    UOM = pickComplete.UOM.ToUOMString(),
                                    CartLabel = pickComplete.CartLabel,
                                    ItemNumber = pickComplete.ItemNumber,
                                    User = pickComplete.UserId,
                                    Device = devName,
                                    Batch = pickComplete.BatchName,
                                    Serial = pickComplete.Details != null
                                        ? string.Join(", ", pickComplete.Details.Select(d => d.SerialNumber))
                                        : "",
                                    Lot = pickComplete.Details != null
                                        ? string.Join(", ", pickComplete.Details.Select(d => d.LotNumber))
                                        : "",
                                    DateTime1 = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                    RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                    Type = HistoryLogRecordType.PickComplete,
                                    Attributes = pickComplete.HostId,
                                    CustomField1 = odv.OrderHeader.CustomField1,
                                    CustomField2 = odv.OrderHeader.CustomField2,
                                    CustomField3 = odv.OrderHeader.CustomField3,
                                    CustomField4 = odv.OrderHeader.CustomField4,
                                    CustomField5 = odv.OrderHeader.CustomField5 == null
                                        ? ""
                                        : DateTimeHelper.ConvertToTimeZone(odv.OrderHeader.CustomField5.Value, Settings)
                                            .ToString()
                                };
                                td.HistoryLogs.Add(log);
                                td.SaveChanges();
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceError(ex.ToString());
                        }
                    }).Start();

                    // The pick record's time is the server's local time converted into the site's
                    // configured time zone.
                    var odPick = mapper.Map<SmPick, OrderDetailPick>(pick);
                    odPick.PickedDateTime = TimeZoneInfo.ConvertTime(DateTime.Now,
                            TimeZoneInfo.FindSystemTimeZoneById(Settings.TimeZone));
                    odPick.UOM = odv.UnitOfMeasure;
                    siteDb.OrderDetailPicks.Add(odPick);

                    // Marking the line complete is what the duplicate check above tests on later
                    // submissions.
                    odv.Status = OrderDetailStatus.Complete;
                    odv.HasOverflow = pick.HasOverflow;
                    odv.PickActive = false;

                    // One lot/serial row is stored for each submitted entry and linked to the
                    // completed line.
                    if (pick.LotSerials != null)
                    {
                        foreach (SmPickLotSerial ls in pick.LotSerials)
                        {
                            var detailserial = new OrderDetailLotSerial()
                            {
                                OrderDetail = odv,
                                LotNumber = ls.LotNumber,
                                SerialNumber = ls.SerialNumber,
                                Quantity = ls.Quantity
                            };
                            siteDb.OrderDetailLotSerials.Add(detailserial);
                        }
                    }

                    // For a pre-pick location, ClearInventory is called for this item as soon as
                    // the pick is recorded.
                    if (odv.PickLocation.LocType == LocationType.PrePick)
                    {
                        InventoryService.ClearInventory(odv.PickLocationId.Value, odv.ItemMasterId);
                    }

                    // The cart is looked up again by label, or created, and becomes the line's
                    // current cart. The label on the pick record is taken from that cart.
                    if (pick.CartLabel != null)
                    {
                        var cart = siteDb.Carts.FirstOrDefault(c => c.Label == pick.CartLabel);
                        if (cart == null)
                        {
                            cart = new Cart() { Label = pick.CartLabel };
                            siteDb.Carts.Add(cart);
                        }
                        odPick.OrderDetail.CurrentCart = cart;
                        odPick.CartLabel = cart.Label;
                    }

                    // The batch name and cart type name are copied onto the pick record as text.
                    if (odv.OrderHeader.Batch != null)
                    {
                        odPick.BatchName = odv.OrderHeader.Batch.Name;
                    }

                    if (odv.OrderHeader.CartType != null)
                    {
                        odPick.CartTypeName = odv.OrderHeader.CartType.Name;
                    }

                    // After a pre-pick is used, PrePickService rebuilds available pre-picks for
                    // this item and for the location's zone, if it has one.
                    if (odv.PickLocation.LocType == LocationType.PrePick)
                    {
                        var zones = new List<int>();
                        if (odv.PickLocation.ZoneId != null)
                        {
                            zones.Add(odv.PickLocation.ZoneId.Value);
                        }

                        var itemMasterIds = new List<int> { odv.ItemMasterId };
                        PrePickService.BuildAvailablePrePicks(zones, itemMasterIds);
                    }

                    // Everything for this pick is saved before CheckOrderAndBatchComplete runs, so
                    // that check sees this line as complete.
                    siteDb.SaveChanges();

                    // The check receives the picked line together with the device's last user name
                    // and device name.
                    CheckOrderAndBatchComplete(pick.OrderDetailId, deviceFromKey.LastUserName, deviceFromKey.Name);

                    InventoryService.Db = siteDb;

                    // Stock is deducted after the save. For a case line the amount is converted to
                    // units, so 4 cases with a case quantity of 12 remove 48. Other units remove
                    // the picked quantity as is. The case branch reads odv.Quantity, which after a
                    // split equals the picked quantity.
                    if (InventoryService.IsQuantityTracked())
                    {
                        var qty = 0;
                        if (odv.UnitOfMeasure == UOM.Case)
                        {
                            qty = odv.Quantity * odv.ItemMaster.CaseQuantity.Value;
                        }
                        else
                        {
                            qty = pick.Quantity;
                        }

                        if (isPartialPick)
                        {
                            // On a partial pick the picker can ask for ClearInventory to be called
                            // instead of subtracting qty.
                            if (pick.ClearLocation)
                            {
                                InventoryService.ClearInventory(odv.PickLocationId.Value, odv.ItemMasterId);
                            }
                            else //default mode we will subtract picklocid and itemmaster.
                            {
                                InventoryService.DeleteInventory(odv.PickLocationId.Value, odv.ItemMasterId, qty);
                            }
                        }
                        else //Standard Logic for removing inventory.
                        {
                            InventoryService.DeleteInventory(odv.PickLocationId.Value, odv.ItemMasterId, qty);
                        }
                    }

                }

                // if there are picks left over, create new batches to pick those
                if (picklist.Any())
                {
                    // The leftover lines are rebuilt in a second context, with item and alias data
                    // loaded eagerly. They are grouped into a new SmBatch, which is returned to
                    // the device in place of the success message.
                    var newBatch = new SmBatch();
                    using (var td = new DataContext(site.ConnectionString))
                    {
                        var detailIds = picklist.Select(l => l.OrderDetailId).ToList();
                        var odvs = td.OrderDetails.Include(d => d.ItemMaster)
                            .Include(d => d.ItemMaster.ItemAliases)
                            .Where(od => detailIds.Contains(od.Id)).ToList();
                        // Taken from the first leftover line's order and used only to size dynamic
                        // carts below.
                        var batch = odvs.First().OrderHeader.Batch;

                        foreach (var od in odvs)
                        {
                            // The device is fetched through td so it belongs to the same context
                            // as the line it is assigned to. Each leftover line and its order are
                            // set back to in process, and the line is marked active.
                            od.Device = td.Devices.Find(deviceFromKey.Id);
                            od.Status = OrderDetailStatus.InProcess;
                            od.PickActive = true;
                            od.OrderHeader.OrderStatus = OrderStatus.InProcess;

                            // A line joins an existing batch line only when four things hold:
                            // location, item number and unit of measure match, its order has a
                            // compartment, and that compartment name is not already on the line.
                            // For example, two orders in different compartments picking one item
                            // from one location share a line. A line whose order has no
                            // compartment always gets its own.
                            SmBatchLine line = null;
                            foreach (var bl in newBatch.BatchLines)
                            {
                                if (bl.Location == od.PickLocation.Name && bl.ItemNumber == od.ItemMaster.ItemNumber
                                    && bl.UnitOfMeasure == od.UnitOfMeasure && od.OrderHeader.CartCompartment != null)
                                {
                                    // make sure there are no compartments by this name - dont want duplicates in a batchline
                                    if (bl.Compartments.Exists(c => c.CompartmentName == od.OrderHeader.CartCompartment.CompartmentName))
                                    {
                                        continue;
                                    }
                                    line = bl;
                                    break;
                                }
                            }

                            // When no batch line matched, a new one is started from this order
                            // line and its item aliases are copied.
                            if (line == null)
                            {
                                line = new SmBatchLine
                                {
                                    Location = od.PickLocation.Name,
                                    LocationDisplay = od.PickLocation.DisplayName,
                                    ItemNumber = od.ItemMaster.ItemNumber,
                                    ItemDescription = od.ItemMaster.ItemDescription,
                                    ItemImageUrl = od.ItemMaster.ImageUrl,
                                    OrderDetailId = od.Id,
                                    Zone = od.OrderHeader.Zone != null ? od.OrderHeader.Zone.Name : null,
                                    ItemRequiresLot = od.ItemMaster.RequireLotNumber,
                                    ItemRequiresSerial = od.ItemMaster.RequireSerialNumber,
                                    PickLocationId = od.PickLocationId ?? 0,
                                    ItemMasterId = od.ItemMasterId,
                                    Notes = od.Notes,
                                    UnitOfMeasure = od.UnitOfMeasure
                                };
                                newBatch.BatchLines.Add(line);

                                foreach (var a in od.ItemMaster.ItemAliases)
                                {
                                    line.ItemAliases.Add(a.Value);
                                }
                            }

                            // Each order line becomes one compartment entry, which is added to the
                            // batch line only when the order has a compartment.
                            var bc = new SmBatchLineCompartment
                            {
                                OrderDetailId = od.Id,
                                OrderNumber = od.OrderHeader.OrderNumber,
                                LineNumber = od.LineNumber,
                                Quantity = od.Quantity
                            };

                            if (od.OrderHeader.CartCompartment != null)
                            {
                                bc.CompartmentName = od.OrderHeader.CartCompartment.CompartmentName;
                                bc.Row = od.OrderHeader.CartCompartment.RowIdx;
                                bc.Column = od.OrderHeader.CartCompartment.ColIdx;

                                line.Compartments.Add(bc);
                                var ct = od.OrderHeader.CartCompartment.CartType;
                                // The batch's cart type name comes from the last line processed
                                // that has a compartment.
                                newBatch.CartTypeName = ct.Name;
                                // A dynamic cart is sized from the largest row and column indexes
                                // used by the orders in the batch. Other cart types use the
                                // largest indexes defined on the cart type itself.
                                if (ct.Name == "dynamic")
                                {
                                    line.Rows = batch.OrderHeaders.Select(oh => oh.CartCompartment).Where(cc => cc != null).Max(cc => cc.RowIdx);
                                    line.Cols = batch.OrderHeaders.Select(oh => oh.CartCompartment).Where(cc => cc != null).Max(cc => cc.ColIdx);
                                }
                                else
                                {
                                    line.Rows = ct.CartCompartments.Max(cc => cc.RowIdx);
                                    line.Cols = ct.CartCompartments.Max(cc => cc.ColIdx);
                                }
                            }


                            // The quantities of all order lines merged into a batch line are
                            // summed, so 3 and 5 give 8.
                            line.TotalQuantity += od.Quantity;
                            line.IsPicked = od.OrderDetailPicks.Count > 0;
                        }
                        // Status changes are saved before return quantities are worked out.
                        td.SaveChanges();

                        foreach (var bl in newBatch.BatchLines)
                        {
                            bl.ReturnQuantity = 0;

                            // Stock is read through InventoryService, still on siteDb. For case
                            // lines it is divided by the item's case quantity so it can be
                            // compared with the line's total in cases.
                            var loc = InventoryService.GetInventoryQuantity(bl.PickLocationId, bl.ItemMasterId);
                            if (bl.UnitOfMeasure == UOM.Case)
                            {
                                var im = odvs.FirstOrDefault(d => d.Id == bl.OrderDetailId).ItemMaster;
                                loc = loc / im.CaseQuantity.Value;
                            }

                            // ReturnQuantity is the stock left over after this batch line: with 10
                            // on hand and 6 to pick it is 4. It stays 0 when stock is empty or not
                            // above the line total.
                            if (loc > 0 && bl.TotalQuantity < loc)
                            {
                                bl.ReturnQuantity = loc - bl.TotalQuantity;
                            }

                            // A batch line with compartments can cover several order lines, so its
                            // single OrderDetailId is cleared and the compartments carry the ids.
                            if (bl.Compartments.Count > 0)
                            {
                                bl.OrderDetailId = 0;
                            }
                        }
                    }
                    return Json(newBatch, JsonRequestBehavior.AllowGet);
                }

                // Reached only when no pick was partial or zero, so nothing is left to reissue.
                return Json(new JsonResponse() { ErrorCode = 0, Message = "Success" });
            }
        }
    }
}
