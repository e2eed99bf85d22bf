/*
 * Completes one or more tablet picks: for each pick in the header it validates the user, cart,
 * order line and stock, reports the pick to the host, then records it locally and adjusts
 * inventory. One request-scoped DataContext is shared with InventoryService, so both write through
 * the same context. Each pick is saved with its own SaveChanges, so picks handled before a failing
 * one stay committed. The first failure ends the whole request with a JSON error, and success is
 * returned only after every pick finishes. History logging runs on a separate thread with its own
 * context.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using TabletDirector.Models.ServiceModels;
using TabletDirector.LocalServices;
using TabletDirector.Models.DatabaseModels;
using System.Threading;
using System.Linq;
using AutoMapper;
using TabletDirector.Models.Enums;
using TabletDirector.Models;
using Action = System.Action;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Helpers;
using System.Data;
using System.Net.Http;
using System.Text.RegularExpressions;
using TabletDirector.Filters;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// Returns JSON with ErrorCode 0 and "Success" when all picks complete. Otherwise it
        /// returns the error for the first pick that fails, either as ErrorCode 1 or through
        /// JsonResponse.Error.
        /// </summary>
        [HttpPost]
        public ActionResult CompletePick(string deviceKey, string macAddr, SmPickHeader pickHeader)
        {
            // This context is disposed when the request ends. Everything added to it for a pick is
            // persisted only at the SaveChanges further down.
            using (var SiteDb = new DataContext(site.ConnectionString))
            {
                // The device stays null unless both deviceKey and macAddr are given. In that case
                // verification is skipped, the device name sent to the host and history is empty,
                // and no last user name is passed on.
                ErrorCheck<Device> device = null;
                if (!string.IsNullOrEmpty(deviceKey) && !string.IsNullOrEmpty(macAddr))
                {
                    device = VerifyDevice(deviceKey, macAddr);
                    if (device.HasError)
                        return Json(JsonResponse.Error(device.ErrorMessage), JsonRequestBehavior.AllowGet);
                }

                // The mapper is built on every call. It copies SmPick members onto OrderDetailPick
                // and sets the new pick's Id from OrderDetailId.
                var mapper = new MapperConfiguration(cfg => cfg.CreateMap<SmPick, OrderDetailPick>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.OrderDetailId))).CreateMapper();

                var service = this.InventoryService;
                // Pointing the service at SiteDb makes its inventory reads and changes use the
                // same context as the rest of this action.
                service.Db = SiteDb;

                // Picks are processed in the order sent. Any return inside the loop ends
                // processing for all remaining picks.
                foreach (var pick in pickHeader.Picks)
                {
                    try
                    {
                        Logger.Debug("Complete Pick called for orderDetailId {0}", pick.OrderDetailId);
                        // If no user matches, the Group access below throws. The catch block then
                        // reports that as "Error completing pick".
                        var user = SiteDb.Users.Find(pick.UserId);

                        if (user.Group == null)
                        {
                            return Json(new JsonResponse { ErrorCode = 1, Message = "User does not have a group" });
                        }
                        // Users whose group does cart picking must supply a cart label.
                        if (user.Group.DoCartPicking && pick.CartLabel == null)
                        {
                            return Json(new JsonResponse { ErrorCode = 1, Message = "A cart is needed to pick, try refreshing and scan a new cart." });
                        }
                        var orderDetail = SiteDb.OrderDetails.Find(pick.OrderDetailId);

                        // A line already Complete or Packed is rejected, so the same line cannot
                        // be picked twice.
                        if (orderDetail.Status == OrderDetailStatus.Complete || orderDetail.Status == OrderDetailStatus.Packed)
                        {
                            Logger.Debug("OrderDetailId {0} already complete", pick.OrderDetailId);
                            return Json(new JsonResponse { ErrorCode = 1, Message = "The line has already been picked. Check order with supervisor." });
                        }

                        // Every order in a batch must go to one cart. The first pick of a batch
                        // with no cart assigns it, and later picks must match that cart's label,
                        // ignoring case.
                        if (orderDetail.OrderHeader.BatchId != null)
                        {
                            if (orderDetail.OrderHeader.Batch.CartId != null)
                            {
                                if (orderDetail.OrderHeader.Batch.Cart.Label.ToUpper() != pick.CartLabel.ToUpper())
                                {
                                    return Json(new JsonResponse { ErrorCode = 1, Message = "A batch cannot be picked to more than one cart." });
                                }
                            }
                            else
                            {
                                // The lookup matches the label exactly. An unknown label creates a
                                // new cart, which is saved with the rest of the pick.
                                var cart = SiteDb.Carts.Where(c => c.Label == pick.CartLabel).FirstOrDefault();

                                if (cart == null)
                                {
                                    cart = new Cart
                                    {
                                        Label = pick.CartLabel
                                    };
                                    SiteDb.Carts.Add(cart);
                                }
                                orderDetail.OrderHeader.Batch.Cart = cart;
                            }
                        }
                        // An override replaces the line's pick location. The new location is used
                        // for the stock check, the host message, inventory changes and saving.
                        if (pick.OverrideLocationId != null)
                        {
                            var overrideLocation = SiteDb.Locations.Find(pick.OverrideLocationId);
                            Logger.Debug("Location was overriden to [{0}]", overrideLocation.Name);
                            orderDetail.PickLocation = overrideLocation;
                            orderDetail.PickLocationId = overrideLocation.Id;
                        }

                        //Translate measurements to each and decrement the inventory.
                        var eachQty = 0;
                        // Stock is checked only when quantities are tracked and the location is
                        // not named "UNKNOWN". Otherwise eachQty stays 0, and that 0 is what gets
                        // deducted later.
                        if (service.IsQuantityTracked() && (orderDetail.PickLocation.Name != "UNKNOWN"))
                        {
                            if (orderDetail.UnitOfMeasure == UOM.Case)
                            {
                                if (!orderDetail.ItemMaster.CaseQuantity.HasValue)
                                {
                                    return Json(JsonResponse.Error("Item Master Case Qty not set"));
                                }

                                // Case picks are converted to eaches. For example, a CaseQuantity
                                // of 12 and 3 cases picked gives 36 eaches.
                                eachQty = orderDetail.ItemMaster.CaseQuantity.Value * pick.Quantity;
                            }
                            else
                            {
                                eachQty = pick.Quantity;
                            }

                            // The pick is refused if the location holds fewer eaches than are
                            // being taken.
                            if (service.GetInventoryQuantity(orderDetail.PickLocationId.Value, orderDetail.ItemMasterId) < eachQty)
                            {
                                return Json(JsonResponse.Error("Not enough inventory.  Try reallocating"));
                            }
                        }

                        //Map the local pick to a push API pick.
                        var devName = "";
                        if(device != null)
                        {
                            devName = device.Data.Name;
                        }
                        // The host payload carries the quantity in the line's own unit of measure,
                        // not in eaches. Details is null when the pick has no lot/serial entries.
                        var newOrder = new TabletDirector.Models.PushApiModels.PickComplete
                        {
                            LineNumber = orderDetail.LineNumber,
                            OrderNumber = orderDetail.OrderHeader.OrderNumber,
                            OrderExternalId = orderDetail.OrderHeader.ExternalId,
                            PickLocation = orderDetail.PickLocation.Name,
                            Quantity = pick.Quantity,
                            UOM = orderDetail.UnitOfMeasure,
                            CartLabel = pick.CartLabel,
                            HasOverflow = pick.HasOverflow,
                            ItemNumber = orderDetail.ItemMaster.ItemNumber,
                            LineNote = orderDetail.Notes,
                            HostId = orderDetail.HostId,
                            UserId = user != null ? user.UserName : null,
                            Device = devName,
                            PickedDateTime = DateTime.Now,
                            BatchName = orderDetail.OrderHeader.Batch != null ? orderDetail.OrderHeader.Batch.Name : null,
                            CartCompartment = orderDetail.OrderHeader.CartCompartment != null ? orderDetail.OrderHeader.CartCompartment.CompartmentName : null,
                            CartType = orderDetail.OrderHeader.CartType != null ? orderDetail.OrderHeader.CartType.Name : null,
                            Details = pick.LotSerials == null ? null : pick.LotSerials.Select(ls => new TabletDirector.Models.PushApiModels.PickCompleteDetail
                            {
                                LotNumber = ls.LotNumber,
                                DetailQuantity = ls.Quantity,
                                SerialNumber = ls.SerialNumber
                            }).ToList()
                        };

                        // The host is told about the pick before anything for this pick is saved
                        // locally. If the host reports a failure, this pick's pending changes are
                        // dropped when the context is disposed.
                        var response = HostService.SendPickComplete(newOrder, orderDetail.Id);

                        if (!response.Successful)
                        {
                            return Json(JsonResponse.Error(response.ErrorMessage));
                        }

                        // The thread is created here but started only after the pick is saved. It
                        // opens its own DataContext because SiteDb belongs to this request and is
                        // disposed when the request ends.
                        var trd = new Thread(() =>
                        {
                            try
                            {
                                using (var historyDb = new DataContext(site.ConnectionString))
                                {
                                    var log = new HistoryLog
                                    {
                                        OrderNumber = newOrder.OrderNumber,
                                        Location1 = newOrder.PickLocation,
                                        Qty1 = newOrder.Quantity.ToString()
                                    };
                                    // A UOM with value 0 is logged as "EA", and any other value as
                                    // "CS".
                                    log.UOM = ((int)newOrder.UOM) == 0 ? "EA" : "CS";
                                    log.CartLabel = newOrder.CartLabel;
                                    log.ItemNumber = newOrder.ItemNumber;
                                    log.ItemDescription = orderDetail.ItemMaster.ItemDescription;
                                    log.User = newOrder.UserId;
                                    log.Device = devName;
                                    log.Batch = newOrder.BatchName;
                                    // Serial and lot numbers are joined with ", ", so "A" and "B"
                                    // become "A, B". Aggregate throws on an empty list; the catch
                                    // below then traces the error and no history row is written.
                                    log.Serial = newOrder.Details != null ? newOrder.Details.Select(d => d.SerialNumber).Aggregate((c, n) => c + ", " + n) : "";
                                    log.Lot = newOrder.Details != null ? newOrder.Details.Select(d => d.LotNumber).Aggregate((c, n) => c + ", " + n) : "";
                                    // History times are converted from UTC into the time zone
                                    // taken from Settings.
                                    log.DateTime1 = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, this.Settings);
                                    log.RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, this.Settings);
                                    log.Type = HistoryLogRecordType.PickComplete;
                                    log.Attributes = newOrder.HostId;
                                    log.CustomField1 = orderDetail.OrderHeader.CustomField1;
                                    log.CustomField2 = orderDetail.OrderHeader.CustomField2;
                                    log.CustomField3 = orderDetail.OrderHeader.CustomField3;
                                    log.CustomField4 = orderDetail.OrderHeader.CustomField4;
                                    // CustomField5 is a nullable date. It is converted to the
                                    // settings time zone and stored as text, or stored as an empty
                                    // string when absent.
                                    log.CustomField5 = orderDetail.OrderHeader.CustomField5 == null ? "" : DateTimeHelper.ConvertToTimeZone(orderDetail.OrderHeader.CustomField5.Value, this.Settings).ToString();

                                    historyDb.HistoryLogs.Add(log);
                                    historyDb.SaveChanges();
                                }

                            }
                            catch (Exception ex)
                            {
                                // Errors on this thread are only traced. The JSON response has
                                // already been decided by then.
                                System.Diagnostics.Trace.TraceError(ex.ToString());
                            }
                        });
                        //Create OrderDetailPick
                        var odPick = mapper.Map<SmPick, OrderDetailPick>(pick);

                        // The pick time uses the TimeZone id from Settings. FindSystemTimeZoneById
                        // throws for an unknown id, which sends the request to the catch block
                        // before anything is saved.
                        var localPickTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(this.Settings.TimeZone));
                        odPick.PickedDateTime = localPickTime;
                        odPick.UOM = orderDetail.UnitOfMeasure;
                        SiteDb.OrderDetailPicks.Add(odPick);



                        //Update item last picked date
                        orderDetail.ItemMaster.LastPickedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);


                        //Update order detail
                        orderDetail.Status = OrderDetailStatus.Complete;
                        // Setting the status to Complete is what makes the Complete/Packed check
                        // above reject any repeat pick of this line.
                        orderDetail.HasOverflow = pick.HasOverflow;
                        orderDetail.PickActive = false;

                        // Each lot/serial entry becomes its own OrderDetailLotSerial row linked to
                        // the line.
                        if (pick.LotSerials != null)
                        {
                            foreach (var ls in pick.LotSerials)
                            {
                                var orderDetailLotSerial = new OrderDetailLotSerial
                                    {
                                        OrderDetail = orderDetail,
                                        LotNumber = ls.LotNumber,
                                        SerialNumber = ls.SerialNumber,
                                        Quantity = ls.Quantity
                                    };
                                SiteDb.OrderDetailLotSerials.Add(orderDetailLotSerial);
                            }

                        }

                        // For pre-pick locations, all inventory for the item at the location is
                        // cleared, whatever the quantity picked.
                        if (orderDetail.PickLocation.LocType == LocationType.PrePick)
                        {
                            service.ClearInventory(orderDetail.PickLocationId.Value, orderDetail.ItemMasterId);
                        }

                        // The cart is looked up again here, independent of the batch branch above,
                        // so the pick and the line record the cart whenever a label is sent.
                        if (pick.CartLabel != null)
                        {
                            var cart = SiteDb.Carts.FirstOrDefault(c => c.Label == pick.CartLabel);
                            if (cart == null)
                            {
                                cart = new Cart
                                {
                                    Label = pick.CartLabel
                                };
                                SiteDb.Carts.Add(cart);
                            }
                            // This makes the cart the line's current cart and copies the cart's
                            // label onto the pick record.
                            odPick.OrderDetail.CurrentCart = cart;
                            odPick.CartLabel = cart.Label;
                        }
                        if (orderDetail.OrderHeader.Batch != null)
                        {
                            odPick.BatchName = orderDetail.OrderHeader.Batch.Name;
                        }
                        if (orderDetail.OrderHeader.CartType != null)
                        {
                            odPick.CartTypeName = orderDetail.OrderHeader.CartType.Name;
                        }
                        // One save commits the pick record, the line status, the lot/serials, any
                        // new carts, the batch cart and the item's last-picked time for this pick.
                        SiteDb.SaveChanges();

                        // Once the save is done, available pre-picks are rebuilt for just this
                        // item. The zone list is empty if the location has no zone.
                        if (orderDetail.PickLocation.LocType == LocationType.PrePick)
                        {
                            var zones = new List<int>();
                            if (orderDetail.PickLocation.ZoneId.HasValue)
                            {
                                zones.Add(orderDetail.PickLocation.ZoneId.Value);
                            }
                            var items = new List<int> { orderDetail.ItemMasterId };
                            PrePickService.BuildAvailablePrePicks(zones, items);
                        }

                        //Save and update history
                        trd.Start();

                        // Inventory is deducted after saving, through the same service. eachQty is
                        // the amount computed during the stock check.
                        if (service.IsQuantityTracked())
                        {
                            //If it is not the whole quantity then just decrement inventory.
                            var eachQty2 = 0;
                            if (orderDetail.UnitOfMeasure == UOM.Case)
                            {
                                // The full line quantity is converted to eaches. For example, 5
                                // cases of 12 gives 60.
                                eachQty2 = orderDetail.Quantity * orderDetail.ItemMaster.CaseQuantity.Value;
                            }
                            else
                            {
                                eachQty2 = orderDetail.Quantity;
                            }

                            // A pick smaller than the line counts as short. With 60 ordered and 36
                            // picked, ClearLocation empties the location; otherwise only 36 eaches
                            // are removed. A full pick always removes exactly eachQty.
                            if (eachQty < eachQty2)
                            {
                                if (pick.ClearLocation)
                                {
                                    service.ClearInventory(orderDetail.PickLocationId.Value, orderDetail.ItemMasterId);
                                }
                                else
                                {
                                    service.DeleteInventory(orderDetail.PickLocationId.Value, orderDetail.ItemMasterId, eachQty, false);
                                }
                            }
                            else
                            {
                                service.DeleteInventory(orderDetail.PickLocationId.Value, orderDetail.ItemMasterId, eachQty, false);
                            }

                        }

                        // After each pick, the order and batch are checked for completion, passing
                        // the device's last user name and the device name when a device was
                        // verified.
                        CheckOrderAndBatchComplete(pick.OrderDetailId, device != null ? device.Data.LastUserName : null, devName);
                    }
                    catch (Exception e)
                    {
                        // The exception text is returned in Data alongside a generic message.
                        // Picks saved before this one are not undone.
                        Logger.ErrorException("Error completing pick", e);
                        return Json(new JsonResponse { ErrorCode = 1, Data = e.Message, Message = "Error completing pick" });
                    }
                    
                }
                // This is reached only when every pick completed without an early return.
                return Json(new JsonResponse { ErrorCode = 0, Message = "Success" });
            }

        }
    }
}
