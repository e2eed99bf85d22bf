/*
 * Handles device requests that pick only part of an order line and that convert case lines to
 * eaches. CompletePartialPick splits each picked line: the original order detail keeps the picked
 * quantity and is completed, while a duplicate line made through OrderService carries the rest and
 * is sent back to the device as further work. Inventory is checked before the host is told and
 * reduced after the pick is saved. A failed inventory check or host call merges the duplicate back
 * into the original line. ConvertLineToEaches rewrites case lines as each lines using the item's
 * case quantity and returns the rewritten lines.
 */
using TabletDirector.Filters;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ServiceModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Drawing.Imaging;
using System.Linq;
using System.Web;
using System.Web.Compilation;
using System.Web.Mvc;
using System.Threading;
using AutoMapper;
using DataAnnotationsExtensions;
using Mail = System.Net.Mail;
using System.Security.Cryptography;
using System.Dynamic;
using AutoMapper.QueryableExtensions;
using MvcPaging;
using Newtonsoft.Json;
using UOM = TabletDirector.Models.Enums.UOM;


namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// Completes each pick in the header as a partial pick and answers either with the
        /// remaining duplicate lines, each with a suggested ReturnQuantity, or with an error.
        /// </summary>
        [HttpPost]
        public ActionResult CompletePartialPick(string deviceKey, string macAddr, SmPickHeader pickHeader)
        {
            // Stays null when deviceKey or macAddr is missing, so the device check is optional;
            // later code then uses an empty device name and passes null user and device names on.
            ErrorCheck<Device> deviceCheck = null;
            // Works on its own DataContext opened on the site connection rather than the
            // controller's Db. Picks are handled one at a time, so an error return part way
            // through leaves the picks finished in earlier passes saved.
            using (var db = new DataContext(site.ConnectionString))
            {
                if (!string.IsNullOrEmpty(deviceKey) && !string.IsNullOrEmpty(macAddr))
                {
                    deviceCheck = VerifyDevice(deviceKey, macAddr);
                    if (deviceCheck.HasError)
                        return Json(JsonResponse.Error(deviceCheck.ErrorMessage), JsonRequestBehavior.AllowGet);
                }

                // Maps the device pick to a stored OrderDetailPick, taking its Id from
                // OrderDetailId.
                var mapper = new MapperConfiguration(cfg => cfg.CreateMap<SmPick, OrderDetailPick>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.OrderDetailId))).CreateMapper();

                var orderLines = new List<SmOrderLine>();

                foreach (var pick in pickHeader.Picks)
                {
                    Logger.Debug("Complete Pick called for orderDetailId {0}", pick.OrderDetailId);
                    var user = db.Users.Find(pick.UserId);

                    // A user with no group is refused because the group's DoCartPicking flag
                    // decides whether a cart label is required.
                    if (user.Group == null)
                        return Json(new JsonResponse { ErrorCode = 1, Message = "User does not have a group" });

                    if (user.Group.DoCartPicking && pick.CartLabel == null)
                        return Json(new JsonResponse { ErrorCode = 1, Message = "A cart is needed to pick, try refreshing and scan a new cart." });
                    
                    var od = db.OrderDetails.Find(pick.OrderDetailId);
                    // Complete or Packed lines are refused before any split is made, so a finished
                    // line cannot be picked again.
                    if (od.Status == OrderDetailStatus.Complete || od.Status == OrderDetailStatus.Packed)
                    {
                        Logger.Debug("OrderDetailId {0} already complete", pick.OrderDetailId);
                        return Json(new JsonResponse { ErrorCode = 1, Message = "The line has already been picked. Check order with supervisor." });
                    }

                    if (pick.Quantity == 0)
                    {
                        return Json(new JsonResponse
                        {
                            ErrorCode = 1,
                            Message = "Cannot partial pick a 0."
                        });
                    }

                    // The duplicate comes back from OrderService, and the same row is found again
                    // through db so the quantity change below is tracked by this context and saved
                    // with it.
                    var duplicateOd = OrderService.DuplicateOrderLine(pick.OrderDetailId);
                    var modifiedDuplateOd = db.OrderDetails.Find(duplicateOd.Id);

                    // Taken before od.Quantity is overwritten, since afterwards the two always
                    // match; it later decides whether ClearLocation may clear the whole location.
                    var isPartialPick = pick.Quantity < od.Quantity;
                    od.Quantity = pick.Quantity;

                    // The duplicate keeps its own quantity less the amount picked; for example a
                    // duplicate holding 10 with a pick of 4 is left with 6, while the original
                    // line becomes 4.
                    duplicateOd.Quantity -= pick.Quantity;
                    modifiedDuplateOd.Quantity = duplicateOd.Quantity;

                    // Saves the split right away, so the failure paths below must undo it
                    // explicitly.
                    db.SaveChanges();

                    // Describes the duplicate line, the unpicked remainder, for the device's next
                    // round of picking; ReturnQuantity is filled in after the loop.
                    var line = new SmOrderLine
                    {
                        OrderDetailId = duplicateOd.Id,
                        ItemNumber = duplicateOd.ItemMaster.ItemNumber,
                        ItemDescription = duplicateOd.ItemMaster.ItemDescription,
                        ItemImageUrl = duplicateOd.ItemMaster.ImageUrl,
                        ItemUnitOfMeasure = duplicateOd.UnitOfMeasure.ToUOMString(),
                        Location = duplicateOd.PickLocation.Name,
                        LocationDisplay = duplicateOd.PickLocation.DisplayName,
                        Zone = duplicateOd.OrderHeader.Zone != null ? duplicateOd.OrderHeader.Zone.Name : null,
                        RequestedQuantity = duplicateOd.Quantity,
                        IsPicked = duplicateOd.OrderDetailPicks.Count > 0,
                        ItemRequiresLot = duplicateOd.ItemMaster.RequireLotNumber,
                        ItemRequiresSerial = duplicateOd.ItemMaster.RequireSerialNumber,
                        ItemAliases = duplicateOd.ItemMaster.ItemAliases.Select(a => a.Value),
                        IsPrePick = duplicateOd.PickLocation.LocType == LocationType.PrePick,
                        Notes = duplicateOd.Notes
                    };

                    orderLines.Add(line);


                    // An override moves the original line to the location actually picked from, so
                    // the inventory check, the host message and the stock reduction all use it.
                    if (pick.OverrideLocationId != null)
                    {
                        var overrideLocation = db.Locations.Find(pick.OverrideLocationId);
                        Logger.Debug("Location was overriden to [{0}]", overrideLocation.Name);
                        od.PickLocation = overrideLocation;
                        od.PickLocationId = overrideLocation.Id;
                    }

                    // Stays 0 when quantity is not tracked or the location is named UNKNOWN, and
                    // that value is what DeleteInventory receives later.
                    int calculatedQuantity = 0;

                    // Points the inventory service at this method's context so its reads and
                    // writes go through the same context as the split.
                    InventoryService.Db = db;
                    if (InventoryService.IsQuantityTracked() && od.PickLocation.Name != "UNKNOWN")
                    {
                        if (od.UnitOfMeasure == UOM.Case)
                        {
                            if (od.ItemMaster.CaseQuantity == null)
                                return Json(JsonResponse.Error("Item Master Case Qty not set"));

                            // Case lines are counted in eaches: 3 cases of an item with
                            // CaseQuantity 12 need 36 on hand.
                            calculatedQuantity = (int)od.ItemMaster.CaseQuantity * pick.Quantity;
                        }
                        else
                        {
                            calculatedQuantity = pick.Quantity;
                        }

                        // When stock is short the split is undone: the duplicate's quantity is
                        // added back to the original line and the duplicate row is deleted, so 4 +
                        // 6 restores 10.
                        if (InventoryService.GetInventoryQuantity((int)od.PickLocationId, od.ItemMasterId) < calculatedQuantity)
                        {
                            od.Quantity += duplicateOd.Quantity;
                            db.OrderDetails.Remove(modifiedDuplateOd);
                            db.SaveChanges();

                            return Json(JsonResponse.Error("Not enough inventory.  Try reallocating"));
                        }
                    }

                    string devName = "";
                    if (deviceCheck != null)
                        devName = deviceCheck.Data.Name;

                    var pickComplete = new PickComplete
                    {
                        LineNumber = od.LineNumber,
                        OrderNumber = od.OrderHeader.OrderNumber,
                        OrderExternalId = od.OrderHeader.ExternalId,
                        PickLocation = od.PickLocation.Name,
                        Quantity = pick.Quantity,
                        UOM = od.UnitOfMeasure,

                        CartLabel = pick.CartLabel,
                        HasOverflow = pick.HasOverflow,

                        ItemNumber = od.ItemMaster.ItemNumber,

                        LineNote = od.Notes,
                        HostId = od.HostId,
                        UserId = user != null ? user.UserName : null,
                        Device = devName,
                        PickedDateTime = DateTime.Now,
                        BatchName = od.OrderHeader.Batch != null ? od.OrderHeader.Batch.Name : null,
                        CartCompartment = od.OrderHeader.CartCompartment != null ? od.OrderHeader.CartCompartment.CompartmentName : null,
                        CartType = od.OrderHeader.CartType != null ? od.OrderHeader.CartType.Name : null,
                        
                        Details = pick.LotSerials == null ? null : pick.LotSerials
                                                                    .Select(ls => new PickCompleteDetail
                                                                    {
                                                                        LotNumber = ls.LotNumber,
                                                                        DetailQuantity = ls.Quantity,
                                                                        SerialNumber = ls.SerialNumber,
                                                                    }).ToList()
                    };

                    // The host is told before the pick is recorded locally; a failure undoes the
                    // split the same way as a stock shortage and returns the host's message.
                    var hostResult = HostService.SendPickComplete(pickComplete, od.Id);
                    if (!hostResult.Successful)
                    {
                        od.Quantity += duplicateOd.Quantity;
                        db.OrderDetails.Remove(modifiedDuplateOd);
                        db.SaveChanges();
                        return Json(JsonResponse.Error(hostResult.ErrorMessage));
                    }
                    


                    // The history log is written on a separate thread with its own context, so the
                    // response does not wait for it; any exception there is only logged at debug
                    // level and never reaches the device.
                    new Thread(() =>
                    {
                        try
                        {
                        //if host doesn't return an error, record to history log
                        using (var db2 = new DataContext(site.ConnectionString))
                        {
                            var log = new HistoryLog
                            {
                                OrderNumber = pickComplete.OrderNumber,
                                Location1 = pickComplete.PickLocation,
                                Qty1 = pickComplete.Quantity.ToString(),
                                UOM = pickComplete.UOM.ToUOMString(),
                                CartLabel = pickComplete.CartLabel,
                                ItemNumber = pickComplete.ItemNumber,
                                ItemDescription = od.ItemMaster.ItemDescription,
                                User = pickComplete.UserId,
                                Device = devName,
                                Serial = pickComplete.Details != null ? string.Join(", ", pickComplete.Details.Select(d => d.SerialNumber)) : "",
                                Lot = pickComplete.Details != null ? string.Join(", ", pickComplete.Details.Select(d => d.LotNumber)) : "",
                                Batch = pickComplete.BatchName,
                                DateTime1 = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                Type = HistoryLogRecordType.PickComplete,
                                Attributes = pickComplete.HostId,
                                CustomField1 = od.OrderHeader.CustomField1, CustomField2 = od.OrderHeader.CustomField2,
                                CustomField3 = od.OrderHeader.CustomField3, CustomField4 = od.OrderHeader.CustomField4,
                                CustomField5 = od.OrderHeader.CustomField5 == null ? "" : DateTimeHelper.ConvertToTimeZone(od.OrderHeader.CustomField5.Value, Settings).ToString()
                        };

                            db2.HistoryLogs.Add(log);
                            db2.SaveChanges();
                        }
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug("History log write error: {0}", ex.Message);
                        }

                    }).Start();


                    // PickedDateTime is expressed in the site time zone looked up by the id in
                    // Settings.TimeZone.
                    var p = mapper.Map<SmPick, OrderDetailPick>(pick);
                    p.PickedDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(Settings.TimeZone));
                    p.UOM = od.UnitOfMeasure;
                    db.OrderDetailPicks.Add(p);
                    od.ItemMaster.LastPickedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);
                    // Marks the original line done and no longer active; the duplicate stays open
                    // for the rest of the quantity.
                    od.Status = OrderDetailStatus.Complete;
                    od.HasOverflow = pick.HasOverflow;
                    od.PickActive = false;


                    // One lot/serial row is stored for each detail sent with the pick.
                    if (pick.LotSerials != null)
                    {
                        foreach (var ls in pick.LotSerials)
                        {
                            var serial = new OrderDetailLotSerial
                            {
                                OrderDetail = od,
                                LotNumber = ls.LotNumber,
                                SerialNumber = ls.SerialNumber,
                                Quantity = ls.Quantity
                            };
                            db.OrderDetailLotSerials.Add(serial);
                        }
                    }

                    //if the pick location is a prepick location, clear the inventory
                    if (od.PickLocation.LocType == LocationType.PrePick)
                    {
                        InventoryService.ClearInventory((int) od.PickLocationId, od.ItemMasterId);
                    }

                    // A cart label that matches no existing cart creates a new Cart, which is
                    // saved by the SaveChanges below.
                    if (pick.CartLabel != null)
                    {
                        var cart = db.Carts.FirstOrDefault(c => c.Label == pick.CartLabel);
                        if (cart == null)
                        {
                            cart = new Cart {Label = pick.CartLabel};
                            db.Carts.Add(cart);
                        }

                        p.OrderDetail.CurrentCart = cart;
                        p.CartLabel = cart.Label;
                    }

                    if (od.OrderHeader.Batch != null)
                    {
                        p.BatchName = od.OrderHeader.Batch.Name;
                    }

                    if (od.OrderHeader.CartType != null)
                    {
                        p.CartTypeName = od.OrderHeader.CartType.Name;
                    }

                    // For a pre-pick location, available pre-picks are rebuilt for that location's
                    // zone, when it has one, and for this item.
                    if (od.PickLocation.LocType == LocationType.PrePick)
                    {
                        var zones = new List<int>();
                        if (od.PickLocation.ZoneId != null)
                            zones.Add((int) od.PickLocation.ZoneId);

                        var items = new List<int> {od.ItemMasterId};

                        PrePickService.BuildAvailablePrePicks(zones, items);

                    }
                    // Commits the pick record, status change, lot/serials and cart before the
                    // order and batch completion check runs.
                    db.SaveChanges();

                    // Passes the device's last user and name when the device was verified,
                    // otherwise nulls.
                    CheckOrderAndBatchComplete(pick.OrderDetailId, deviceCheck != null ? deviceCheck.Data.LastUserName : null, deviceCheck != null ? deviceCheck.Data.Name : null);

                    InventoryService.Db = db;
                    //reduce the inventory by the qty
                    if (InventoryService.IsQuantityTracked())
                    {
                        int calcedQty = 0;
                        if (od.UnitOfMeasure == UOM.Case)
                        {
                            var realQty = od.Quantity;
                            calcedQty = realQty*(int) od.ItemMaster.CaseQuantity;
                        }
                        else
                        {
                            calcedQty = od.Quantity;
                        }

                        // Stock is reduced by calculatedQuantity from the earlier check. Only a
                        // partial pick, one smaller than the line's original quantity, may clear
                        // the whole location instead when the device sets ClearLocation.
                        if (isPartialPick)
                        {
                            if (pick.ClearLocation)
                            {
                                InventoryService.ClearInventory((int)od.PickLocationId, od.ItemMasterId);
                            }
                            else
                            {
                                InventoryService.DeleteInventory((int)od.PickLocationId, od.ItemMasterId,
                               calculatedQuantity, false);
                            }
                        }
                        else
                        {
                            InventoryService.DeleteInventory((int)od.PickLocationId, od.ItemMasterId, calculatedQuantity,
                            false);
                        }
                        
                    }
                }
                // Every pick that gets past the split adds one line, so this branch answers
                // whenever at least one pick was completed, and the plain Success below is reached
                // only for an empty Picks list.
                if (orderLines.Any())
                {
                    foreach(var ol in orderLines)
                    { 
                        var dupOd = db.OrderDetails.Find(ol.OrderDetailId);
                        ol.ReturnQuantity = 0;
                        // Stock at the duplicate's location is compared with what the duplicate
                        // still needs.
                        var qty = InventoryService.GetInventoryQuantity((int) dupOd.PickLocationId, dupOd.ItemMasterId);
                        decimal calculatedQty = 0;

                        // On-hand eaches are turned into cases for case lines; with no or zero
                        // CaseQuantity the value stays 0 and no return is suggested.
                        if (dupOd.UnitOfMeasure == UOM.Case)
                        {
                            if (dupOd.ItemMaster.CaseQuantity != null && dupOd.ItemMaster.CaseQuantity > 0)
                                calculatedQty = (decimal)qty / (decimal)dupOd.ItemMaster.CaseQuantity;
                        }
                        else
                        {
                            calculatedQty = qty;
                        }
                        // ReturnQuantity is the surplus over the remaining need: 50 eaches with
                        // CaseQuantity 12 give about 4.17 cases, and a duplicate needing 3 cases
                        // gets about 1.17.
                        if (calculatedQty > 0 && dupOd.Quantity < calculatedQty)
                        {
                            ol.ReturnQuantity = calculatedQty - dupOd.Quantity;
                        }
                    }
                    return Json(new { data = orderLines }, JsonRequestBehavior.AllowGet);
                }
            }

            return Json(new JsonResponse { ErrorCode = 0, Message = "Success" });
        }


        /// <summary>
        /// Rewrites each case line in the header as an each line and returns the rewritten lines;
        /// lines in any other unit are left alone and not returned.
        /// </summary>
        [HttpPost]
        public ActionResult ConvertLineToEaches(string deviceKey, string macAddr, SmPickHeader pickHeader)
        {
            // The device check runs only when both deviceKey and macAddr are given.
            if (!string.IsNullOrEmpty(deviceKey) && !string.IsNullOrEmpty(macAddr))
            {
                var deviceCheck = VerifyDevice(deviceKey, macAddr);
                if (deviceCheck.HasError)
                    return Json(JsonResponse.Error(deviceCheck.ErrorMessage), JsonRequestBehavior.AllowGet);
            }

            var orderLines = new List<SmOrderLine>();

            foreach (var pick in pickHeader.Picks)
            {

                // Uses the controller's shared Db, unlike CompletePartialPick, which opens its own
                // context.
                var od = Db.OrderDetails.Find(pick.OrderDetailId);
                if (od.UnitOfMeasure == UOM.Case)
                {
                    // A missing or zero case quantity cannot be converted, so an error is
                    // returned; lines converted earlier in the loop are already saved.
                    if (od.ItemMaster.CaseQuantity == null || od.ItemMaster.CaseQuantity == 0)
                    {
                        return Json(JsonResponse.Error("Item missing Case Qty."));
                    }
                    
                    od.UnitOfMeasure = UOM.Each;
                    // Quantity is scaled by the case size, so 2 cases with CaseQuantity 12 become
                    // 24 eaches.
                    od.Quantity = od.Quantity * (int)od.ItemMaster.CaseQuantity;

                    // Saved per line, so each conversion stands even if a later line fails.
                    Db.SaveChanges();

                    // Unlike the lines built in CompletePartialPick, this one also fills UOM.
                    var line = new SmOrderLine
                    {
                        OrderDetailId = od.Id,
                        ItemNumber = od.ItemMaster.ItemNumber,
                        ItemDescription = od.ItemMaster.ItemDescription,
                        ItemImageUrl = od.ItemMaster.ImageUrl,
                        ItemUnitOfMeasure = od.UnitOfMeasure.ToUOMString(),
                        Location = od.PickLocation.Name,
                        LocationDisplay = od.PickLocation.DisplayName,
                        Zone = od.OrderHeader.Zone != null ? od.OrderHeader.Zone.Name : null,
                        RequestedQuantity = od.Quantity,
                        IsPicked = od.OrderDetailPicks.Count > 0,
                        ItemRequiresLot = od.ItemMaster.RequireLotNumber,
                        ItemRequiresSerial = od.ItemMaster.RequireSerialNumber,
                        ItemAliases = od.ItemMaster.ItemAliases.Select(a => a.Value),
                        IsPrePick = od.PickLocation.LocType == LocationType.PrePick,
                        Notes = od.Notes,
                        UOM = od.UnitOfMeasure.ToUOMString()

                    };

                    orderLines.Add(line);
                }
            }

            // The Success message is returned only when no case line was found among the picks.
            if (orderLines.Any())
            {
                return Json(new { data = orderLines }, JsonRequestBehavior.AllowGet);
            }

            return Json(new JsonResponse { ErrorCode = 0, Message = "Success" });
        }

        
    }
}
