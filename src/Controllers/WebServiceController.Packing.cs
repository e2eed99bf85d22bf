/*
 * Handles the packing step reported by tablet devices: a device activates a shipping box, packs
 * picked quantities of order lines into it, can take packed items back out, and closes the box.
 * Each action first verifies the device, then loads and changes box, order line and pick records
 * through a data context, saving as it goes. Closing a box reports it to the host service, and
 * once the whole order is packed it flags the order as packed and sends an order-level packing
 * message. After an order is flagged packed, activate, pack and remove requests against it are
 * rejected.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Dynamic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using AutoMapper;
using NLog;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ServiceModels;
using WebGrease.Css.Extensions;
using MvcPaging;
using TabletDirector.Filters;
using TabletDirector.Models.PushApiModels;
using System.Data.SqlClient;
using System.Data;
using Quartz;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        private static readonly Dictionary<string, object> LocksDictionary = new Dictionary<string, object>();
        private static readonly Dictionary<string, object> QueLockDictionary = new Dictionary<string, object>();

        /// <summary>
        /// Closes a box, hands the device on to its next available box, and reports the box to the
        /// host. If the order is then fully packed, it also reports the order as packed.
        /// </summary>
        [HttpPost]
        public ActionResult CloseShippingBox(string deviceKey, string macAddr, int shippingBoxId)
        {
            using (DataContext db = new DataContext(site.ConnectionString))
            {
                ErrorCheck<Device> error = VerifyDevice(deviceKey, macAddr);
                if (error.HasError)
                {
                    return Json(JsonResponse.Error(error.ErrorMessage), JsonRequestBehavior.AllowGet);
                }
                // The device is reloaded through this context so that its LastUserName and
                // Location can be read and stamped onto the box.
                Device dev = db.Devices.Find(error.Data.Id);
                ShippingBox sb = db.ShippingBoxes.Include("OrderHeader").Include("ShippingBoxItems").FirstOrDefault(x => x.Id == shippingBoxId);
                if (sb == null)
                {
                    return Json(JsonResponse.Error("Shipping Box not valid"), JsonRequestBehavior.AllowGet);
                }
                // Captured before the status is overwritten, so only a box that was actually in
                // process passes the device on to another box. Closing an already complete box
                // still resends it to the host.
                bool inprogress = (sb.Status == ShippingBoxStatus.InProcess);
                sb.Status = ShippingBoxStatus.Complete;
                sb.User = dev.LastUserName;
                db.SaveChanges();

                if (inprogress)
                {
                    // Picks any available box assigned to the same device, comparing keys
                    // case-insensitively. No ordering is applied, so which box becomes in process
                    // is not defined when several are available.
                    ShippingBox nxt = db.ShippingBoxes.Where(b => b.Status != ShippingBoxStatus.Complete).FirstOrDefault(b => b.Status == ShippingBoxStatus.Available && b.Device.ToUpper() == dev.DeviceKey.ToUpper());
                    if (nxt != null)
                    {
                        nxt.Status = ShippingBoxStatus.InProcess;
                    }
                }
                db.SaveChanges();

                PackingBoxComplete boxComplete = new PackingBoxComplete()
                {
                    OrderNumber = sb.OrderHeader.OrderNumber,
                    HostId = sb.OrderHeader.ExternalId,
                    BoxNumber = sb.BoxNumber,
                    Label = sb.Label,
                    ShippingLocation = dev.Location != null ? dev.Location.Name : null,
                    Device = dev.Name,
                    User = sb.User,
                    Weight = sb.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemWeight * sbi.Quantity),
                    Cube = sb.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemCube * sbi.Quantity),
                    Items = sb.ShippingBoxItems.Select(sbi => new PackingBoxItem()
                    {
                        HostId = sbi.OrderDetail.HostId,
                        LineNumber = sbi.OrderDetail.LineNumber,
                        ItemNumber = sbi.OrderDetail.ItemMaster.ItemNumber,
                        LotNumber = sbi.LotNumber,
                        SerialNumber = sbi.SerialNumber,
                        Quantity = sbi.Quantity,
                        UOM = sbi.UOM
                    }).ToList()
                };

                // The box is already saved as complete at this point. If the host call fails, the
                // box stays complete, the error is returned, and the order-level check below is
                // skipped.
                HostServiceResponse res = HostService.SendPackingBoxComplete(boxComplete);
                if (!res.Successful)
                {
                    return Json(JsonResponse.Error(res.ErrorMessage));
                }
                db.SaveChanges();

                var orderHeader = sb.OrderHeader;
                // The order is reported only when three things hold: the order status is Complete,
                // the total packed quantity is at least the total picked quantity, and every box
                // on the order is complete. Example: 10 picked and 10 packed across two boxes, one
                // still in process, sends nothing yet.
                if (orderHeader.OrderStatus == OrderStatus.Complete)
                {
                    if (orderHeader.OrderDetails.Sum(od => od.ShippingBoxItems.Sum(odp => odp.Quantity)) >= orderHeader.OrderDetails.Sum(od => od.OrderDetailPicks.Sum(odp => odp.Quantity)))
                    {
                        if (orderHeader.ShippingBoxes.All(s => s.Status == ShippingBoxStatus.Complete))
                        {
                            // PackedShort is true when any line was ordered in a larger quantity
                            // than was picked. For example, 5 ordered and 3 picked gives true.
                            // Each box reports the location of the device that last updated it,
                            // not the closing device.
                            PackingComplete orderComplete = new PackingComplete()
                            {
                                OrderNumber = orderHeader.OrderNumber,
                                HostId = orderHeader.ExternalId,
                                SystemDefinedField = orderHeader.SystemDefinedField,
                                PackedShort = orderHeader.OrderDetails.Any(odetail => odetail.Quantity > odetail.OrderDetailPicks.Sum(odp => odp.Quantity)),
                                Host = orderHeader.ECommerceShop,
                                CustomField1 = orderHeader.CustomField1,
                                CustomField2 = orderHeader.CustomField2,
                                CustomField3 = orderHeader.CustomField3,
                                CustomField4 = orderHeader.CustomField4,
                                CustomField5 = orderHeader.CustomField5,
                                Boxes = orderHeader.ShippingBoxes.Select((s) => new PackingBoxComplete()
                                {
                                    OrderNumber = s.OrderHeader.OrderNumber,
                                    HostId = s.OrderHeader.ExternalId,
                                    BoxNumber = s.BoxNumber,
                                    Label = s.Label,
                                    ShippingLocation = s.UpdatedByDevice != null && s.UpdatedByDevice.Location != null ? s.UpdatedByDevice.Location.Name : null,
                                    Device = s.Device,
                                    User = s.User,
                                    Weight = s.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemWeight * sbi.Quantity),
                                    Cube = s.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemCube * sbi.Quantity),
                                    Items = s.ShippingBoxItems.Select(sbi => new PackingBoxItem()
                                    {
                                        HostId = sbi.OrderDetail.HostId,
                                        LineNumber = sbi.OrderDetail.LineNumber,
                                        ItemNumber = sbi.OrderDetail.ItemMaster.ItemNumber,
                                        LotNumber = sbi.LotNumber,
                                        SerialNumber = sbi.SerialNumber,
                                        Quantity = sbi.Quantity,
                                        UOM = sbi.UOM
                                    }).ToList()
                                }).ToList()
                            };
                            // IsPacked is saved before the host call. Even if that call fails,
                            // later activate, pack and remove requests for the order are refused.
                            orderHeader.IsPacked = true;
                            db.SaveChanges();

                            HostServiceResponse res2 = HostService.SendPackingComplete(orderComplete);
                            if (!res2.Successful)
                            {
                                return Json(JsonResponse.Error(res2.ErrorMessage));
                            }
                        }

                    }
                }

                return Json(new JsonResponse { ErrorCode = 0, Message = "Success" });
            }
        }

        /// <summary>
        /// Makes a box the device's in-process box and records the device and user on it. It
        /// refuses if the order is already packed.
        /// </summary>
        [HttpPost]
        public ActionResult ActivateShippingBox(string deviceKey, string macAddr, int shippingBoxId)
        {
            using (DataContext db = new DataContext(site.ConnectionString))
            {
                ErrorCheck<Device> error = VerifyDevice(deviceKey, macAddr);
                if (error.HasError)
                {
                    return Json(JsonResponse.Error(error.ErrorMessage), JsonRequestBehavior.AllowGet);
                }
                // Looked up by exact key in this context to get the Id stored in
                // UpdatedByDeviceId.
                var dev = db.Devices.FirstOrDefault(d => d.DeviceKey == deviceKey);

                ShippingBox sb = db.ShippingBoxes.Find(shippingBoxId);
                if (sb == null)
                {
                    return Json(JsonResponse.Error("Shipping Box not valid"), JsonRequestBehavior.AllowGet);
                }
                if (sb.OrderHeader.IsPacked == true)
                {
                    return Json(JsonResponse.Error("Order for the shipping box has already been closed. No additional boxes can be opened."), JsonRequestBehavior.AllowGet);
                }

                // Any other box on the same order that is in process on this device is set back to
                // Available, so the device keeps at most one in-process box per order.
                ShippingBox other = sb.OrderHeader.ShippingBoxes.FirstOrDefault(sb2 => sb2.Status == ShippingBoxStatus.InProcess && sb2.Device.ToUpper() == deviceKey.ToUpper());
                if (other != null)
                {
                    other.Status = ShippingBoxStatus.Available;
                }

                sb.Status = ShippingBoxStatus.InProcess;
                // The key is stored exactly as sent. PackOrderLine later matches it with an
                // ordinary case-sensitive string comparison, so the device must send the same
                // casing.
                sb.Device = deviceKey;
                sb.User = error.Data.LastUserName;
                sb.UpdatedByDeviceId = dev.Id;
                db.SaveChanges();
            }
            return Json(new JsonResponse { ErrorCode = 0, Message = "Success" });
        }

        /// <summary>
        /// Adds a quantity of one order line to the device's in-process box for that order. It
        /// returns the new or updated box item id, and releases the line's cart once the line is
        /// fully packed.
        /// </summary>
        [HttpPost]
        public ActionResult PackOrderLine(string deviceKey, string macAddr, int orderDetailId, int quantity, string lotNumber, string serialNumber)
        {
            using (DataContext db = new DataContext(site.ConnectionString))
            {
                // Allows 60 seconds per database command on this context.
                db.Database.CommandTimeout = 60;

                ErrorCheck<Device> error = VerifyDevice(deviceKey, macAddr);
                if (error.HasError)
                {
                    return Json(JsonResponse.Error(error.ErrorMessage), JsonRequestBehavior.AllowGet);
                }
                var dev = db.Devices.FirstOrDefault(d => d.DeviceKey == deviceKey);

                OrderDetail od = db.OrderDetails.Include("OrderHeader").Include("OrderHeader.ShippingBoxes").Include("OrderHeader.ShippingBoxes.ShippingBoxItems").FirstOrDefault(x => x.Id == orderDetailId);
                if (od == null)
                {
                    return Json(JsonResponse.Error("Order Detail not valid"), JsonRequestBehavior.AllowGet);
                }

                if (od.OrderHeader.IsPacked == true)
                {
                    return Json(JsonResponse.Error("Order for the packed item has already been closed. No additional packed items can be accepted."), JsonRequestBehavior.AllowGet);
                }

                // The target box must be in process and assigned to exactly this device key on the
                // line's own order. Otherwise the request fails.
                ShippingBox sb = od.OrderHeader.ShippingBoxes.FirstOrDefault(b => b.Status == ShippingBoxStatus.InProcess && b.Device == deviceKey);
                if (sb == null)
                {
                    return Json(JsonResponse.Error("Shipping Box not valid"), JsonRequestBehavior.AllowGet);
                }
                // Available quantity is the picked quantity minus what is already in boxes.
                // Example: 8 picked and 5 packed allows up to 3, so a request for 4 is refused.
                if (quantity > od.OrderDetailPicks.Sum(odp => odp.Quantity) - od.ShippingBoxItems.Sum(sbi => sbi.Quantity))
                {
                    return Json(JsonResponse.Error("Quantity not available to pack"), JsonRequestBehavior.AllowGet);
                }
                // Items are merged by order line, lot and serial number. Repeating the same
                // combination in this box adds to the existing row instead of creating a second
                // one.
                ShippingBoxItem item = sb.ShippingBoxItems.FirstOrDefault(sbi => sbi.OrderDetailId == od.Id && sbi.LotNumber == lotNumber && sbi.SerialNumber == serialNumber);
                if (item != null)
                {
                    item.Quantity += quantity;
                }
                else
                {
                    item = new ShippingBoxItem()
                    {
                        OrderDetailId = od.Id,
                        ShippingBoxId = sb.Id,
                        Quantity = quantity,
                        UOM = od.UnitOfMeasure,
                        LotNumber = lotNumber,
                        SerialNumber = serialNumber,
                        DeviceId = dev.Id
                    };
                    db.ShippingBoxItems.Add(item);
                }

                //Sync the order line
                od = db.OrderDetails.Find(orderDetailId);
                // Zero means there is no cart to check after saving.
                int? returnToCartId = 0;
                // When packed equals picked, the line is done: its cart is moved to PreviousCartId
                // and cleared, every pick is marked pack-complete, and the status becomes Packed.
                // Otherwise every pick is marked not complete.
                if (od.ShippingBoxItems.Sum(odp => odp.Quantity) == od.OrderDetailPicks.Sum(odp => odp.Quantity))
                {
                    if (od.CurrentCartId != null)
                    {
                        od.PreviousCartId = od.CurrentCartId;
                        returnToCartId = od.CurrentCartId;
                    }
                    od.CurrentCartId = null;

                    foreach (OrderDetailPick odp in od.OrderDetailPicks)
                    {
                        odp.PackComplete = true;
                    }

                    od.Status = OrderDetailStatus.Packed;
                }
                else
                {
                    foreach (OrderDetailPick odp in od.OrderDetailPicks)
                    {
                        odp.PackComplete = false;
                    }
                }

                db.SaveChanges();

                // If the released cart no longer holds any current order lines, its staging
                // location is cleared.
                if (returnToCartId != null && returnToCartId > 0)
                {
                    var cart = db.Carts.Find(returnToCartId);
                    if (!cart.CurrentCartOrderDetails.Any())
                    {
                        cart.StagingLocation = "";
                    }
                }

                db.SaveChanges();

                // Returns the box item id, which for a newly added item is filled in by the
                // earlier SaveChanges.
                return Json(new JsonResponse { ErrorCode = 0, Message = item.Id.ToString() });
            }
        }

        /// <summary>
        /// Takes a packed item back out of its box and reverts the order line to unpacked if it had
        /// been fully packed. This uses the controller's shared Db context instead of a per-request
        /// one.
        /// </summary>
        [HttpPost]
        public ActionResult RemoveItemFromShippingBox(string deviceKey, string macAddr, int shippingBoxItemId)
        {
            ErrorCheck<Device> error = VerifyDevice(deviceKey, macAddr);
            if (error.HasError)
            {
                return Json(JsonResponse.Error(error.ErrorMessage), JsonRequestBehavior.AllowGet);
            }

            // Finds orders where this device has box number 1 in process.
            var inProcessOrder = from d in Db.Devices
                          join so in Db.ShippingBoxes on d.DeviceKey equals so.Device
                          where so.BoxNumber == 1
                          && so.Status == ShippingBoxStatus.InProcess
                          && d.DeviceKey == deviceKey
                          select so.OrderHeader;

            // While such an order exists, the removal is refused. The message names the id of the
            // last box item on that order's first line.
            if(inProcessOrder.Count() > 0)
                return Json(JsonResponse.Error("IMPORTANT!!! Remove items from package "+ inProcessOrder.FirstOrDefault().OrderDetails.FirstOrDefault().ShippingBoxItems.LastOrDefault().Id + "."), JsonRequestBehavior.AllowGet);


            ShippingBoxItem sbitem = Db.ShippingBoxItems.Find(shippingBoxItemId);
            if (sbitem == null)
            {
                return Json(JsonResponse.Error("Shipping Box Item not valid"), JsonRequestBehavior.AllowGet);
            }
            // An item with no recorded device is stamped with the requesting device before
            // anything else is checked.
            if (sbitem.DeviceId == null)
            {
                var dev = Db.Devices.FirstOrDefault(d => d.DeviceKey == deviceKey);
                sbitem.DeviceId = dev.Id;
                Db.SaveChanges();
            }
            OrderDetail od = Db.OrderDetails.Find(sbitem.OrderDetailId);
            if (od == null)
            {
                return Json(JsonResponse.Error("Order Detail not valid"), JsonRequestBehavior.AllowGet);
            }
            if (od.OrderHeader.IsPacked == true)
            {
                return Json(JsonResponse.Error("Order for the packed item has already been closed. This packed item cannot be removed."), JsonRequestBehavior.AllowGet);
            }
            // A null current cart means PackOrderLine had released the line. The previous cart is
            // restored, the picks are marked not complete, and the status goes back to Complete.
            if (od.CurrentCartId == null)
            {
                od.CurrentCartId = od.PreviousCartId;
                od.PreviousCartId = null;
                foreach (OrderDetailPick odp in od.OrderDetailPicks)
                {
                    odp.PackComplete = false;
                }
                od.Status = OrderDetailStatus.Complete;
            }

            Db.SaveChanges();

            // The item is deleted only after the line has been reverted and saved.
            Db.ShippingBoxItems.Remove(sbitem);
            Db.SaveChanges();

            return Json(new JsonResponse { ErrorCode = 0, Message = "Success" });
        }

        /// <summary>
        /// Only marks the cycle count for deletion on the shared Db context. Nothing is saved until
        /// the caller calls SaveChanges.
        /// </summary>
        private void RemoveCycleCount(CycleCount c)
        {
            Db.CycleCounts.Remove(c);
        }

        /// <summary>
        /// Does the same as RemoveCycleCount: it marks the record for deletion and does not save.
        /// </summary>
        private void DeleteCycleCount(CycleCount c)
        {
            Db.CycleCounts.Remove(c);
        }

        /// <summary>
        /// Builds the verify summary for an order. CompartmentSequence is 0 and CompartmentName is
        /// null when no compartment is set. TotalQuantity is the sum of picked quantities over all
        /// lines, not ordered quantities.
        /// </summary>
        private SmVerifyOrder CreateVerifyOrder(OrderHeader oh)
        {
            return new SmVerifyOrder()
            {
                OrderHeaderId = oh.Id,
                OrderNumber = oh.OrderNumber,
                CartLabel = JoinCarts(oh),
                CompartmentSequence = oh.CartCompartment != null ? oh.CartCompartment.Sequence : 0,
                CompartmentName = oh.CartCompartmentId.HasValue ? oh.CartCompartment.CompartmentName : null,
                TotalLines = oh.OrderDetails.Count(),
                TotalQuantity = oh.OrderDetails.Sum(od => od.OrderDetailPicks.Sum(odp => odp.Quantity)),
                ShipMethod = oh.ShipMethod,
                Country = oh.CustomerCountry
            };
        }

        /// <summary>
        /// Plain data holder for an item's number, description, URL and alias value and
        /// description.
        /// </summary>
        public class ItemDetails
        {
            public int ItemId { get; set; }
            public string ItemNumber { get; set; }
            public string ItemDescription { get; set; }
            public string ItemUrl { get; set; }
            public string AliasValue { get; set; }
            public string AliasDescription { get; set; }
        }
    }
}
