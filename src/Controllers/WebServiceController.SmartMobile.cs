/*
 * Serves JSON endpoints that let a verified device list, add and delete the shipping boxes it
 * packs for an order. Each action first checks the device key and MAC address through VerifyDevice
 * and returns error JSON if that fails. A box belongs to a device when its Device string matches
 * the device key, ignoring case. The three actions pass the InProcess status between a device's
 * boxes: listing promotes an Available box when none is in process, adding demotes the current box
 * before creating a new one, and deleting promotes another box when the deleted one was in
 * process.
 */
using System;
using System.Linq;
using System.Threading;
using System.Data.Entity;
using System.Web.Mvc;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ServiceModels;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController
    {
        #region Shipping Boxes
        /// <summary>
        /// Returns this device's boxes on the order, with their items, sorted by status and then
        /// box number, and may first make one Available box the device's InProcess box.
        /// </summary>
        public ActionResult GetShippingBoxes(string deviceKey, string macAddr, int orderHeaderId)
        {
            using (var db = new DataContext(site.ConnectionString))
            {
                var response = VerifyDevice(deviceKey, macAddr); if (response.HasError) return Json(JsonResponse.Error(response.ErrorMessage), JsonRequestBehavior.AllowGet);
                var oh = db.OrderHeaders
                    .Include("ShippingBoxes")
                    .Include("ShippingBoxes.ShippingBoxItems")
                    .FirstOrDefault(h => h.Id == orderHeaderId);
                if (oh == null) return Json(JsonResponse.Error("Order is not valid"), JsonRequestBehavior.AllowGet);

                // Get my box
                var shippingBoxes = oh.ShippingBoxes.Where(sb => sb.Device.ToUpper() == deviceKey.ToUpper()).ToList();

                // Promotion happens only when none of the device's boxes is InProcess and at least
                // one is not Complete. With boxes [Available, Complete], the first Available box
                // becomes InProcess. An empty list passes the first All but fails the second,
                // because All is true on an empty sequence, so nothing changes.
                if (shippingBoxes.All(sb => sb.Status != ShippingBoxStatus.InProcess))
                {
                    if (!shippingBoxes.All(sb => sb.Status == ShippingBoxStatus.Complete))
                    {
                        //final check...
                        if (oh.ShippingBoxes.Any(sb => sb.Status == ShippingBoxStatus.Available && sb.Device.ToUpper() == deviceKey.ToUpper()) &&
                            oh.ShippingBoxes.FirstOrDefault(sb => sb.Status != ShippingBoxStatus.Complete && sb.Device.ToUpper() == deviceKey.ToUpper()) != null)
                        {
                            // First takes the first matching box in collection order, not the
                            // lowest box number.
                            var nextBox = oh.ShippingBoxes.First(b => b.Status == ShippingBoxStatus.Available && b.Device.ToUpper() == deviceKey.ToUpper());
                            nextBox.Status = ShippingBoxStatus.InProcess;
                            db.SaveChanges();
                        }
                    }
                }
                db.SaveChanges();

                // shippingBoxes holds the same tracked entities changed above, so a box promoted
                // at 43 is listed as InProcess. IsShort is true when the summed pick quantities
                // for the item's order detail are below the ordered quantity; for example, picks
                // of 2 and 3 against 6 ordered give true.
                var sbs = shippingBoxes
                    .Select(sb => new SmShippingBox
                    {
                        BoxNumber = sb.BoxNumber,
                        Label = sb.Label,
                        ShippingBoxId = sb.Id,
                        Status = (int)sb.Status,
                        TotalWeight = TotalPackedWeight(sb),
                        TotalCube = TotalPackedCube(sb),
                        ShippingBoxItems = sb.ShippingBoxItems.Select(sbi => new SmShippingBoxItem
                        {
                            ShippingBoxItemId = sbi.Id,
                            ItemNumber = sbi.OrderDetail.ItemMaster.ItemNumber,
                            DetailNote = sbi.OrderDetail.Notes,
                            ItemDescription = sbi.OrderDetail.ItemMaster.ItemDescription,
                            Quantity = sbi.Quantity,
                            UOM = sbi.UOM,
                            TotalCube = TotalPackedCube(sbi),
                            TotalWeight = TotalPackedWeight(sbi),
                            LotNumber = sbi.LotNumber,
                            SerialNumber = sbi.SerialNumber,
                            IsShort = sbi.OrderDetail.OrderDetailPicks.Sum(odp => odp.Quantity) < sbi.OrderDetail.Quantity
                        }).ToList()
                    })
                    .OrderBy(x => x.Status)
                    .ThenBy(x => x.BoxNumber)
                    .ToList();

                // A box with no items gets one placeholder item with id 0 and the item number
                // "(empty)". The items are copied into a new list, the placeholder is appended,
                // and the list is assigned back.
                foreach (var sb in sbs)
                {
                    //add one entry to show '(empty)'
                    if (!sb.ShippingBoxItems.Any())
                    {
                        SmShippingBoxItem bsi = new SmShippingBoxItem { ShippingBoxItemId = 0, ItemNumber = "(empty)" };
                        var list = sb.ShippingBoxItems.ToList();
                        list.Add(bsi);
                        sb.ShippingBoxItems = list;
                    }
                }

                return Json(sbs, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Adds a box to the order for this device. The host is notified first, and the box is
        /// saved only if that call succeeds.
        /// </summary>
        [HttpPost]
        public ActionResult AddShippingBox(string deviceKey, string macAddr, int orderHeaderId, string lpnString)
        {
            using (var db = new DataContext(site.ConnectionString))
            {
                var response = VerifyDevice(deviceKey, macAddr);
                if (response.HasError)
                {
                    return Json(JsonResponse.Error(response.ErrorMessage), JsonRequestBehavior.AllowGet);
                }
                // The verified device is loaded again from this context so that its Name, Location
                // and LastUserName can be read below.
                var device = db.Devices.Find(response.Data.Id); //this is the device that added the shipping box

                var oh = db.OrderHeaders.FirstOrDefault(h => h.Id == orderHeaderId);
                if (oh == null) return Json(JsonResponse.Error("Order is not valid"), JsonRequestBehavior.AllowGet);

                //mark others as available - do this no matter the order.
                var shippingBoxInEdit = oh.ShippingBoxes.FirstOrDefault(sb2 => sb2.Status == ShippingBoxStatus.InProcess && sb2.Device.ToUpper() == device.DeviceKey.ToUpper());
                // The device's current InProcess box on this order goes back to Available, and
                // this is saved before the host call. If the host call then fails, the box stays
                // Available.
                if (shippingBoxInEdit != null)
                {
                    shippingBoxInEdit.Status = ShippingBoxStatus.Available;
                }
                db.SaveChanges();

                // The new number is one more than the highest box number on the order, counting
                // every device's boxes. Boxes 1, 2 and 5 give 6, and an order with no boxes gives
                // 1.
                var lastShippingBox = oh.ShippingBoxes.OrderByDescending(b => b.BoxNumber).FirstOrDefault();
                int newBoxNumber = 1;
                if (lastShippingBox != null) newBoxNumber = lastShippingBox.BoxNumber + 1;

                if (string.IsNullOrEmpty(lpnString))
                {
                    // For order "A100" and box 7 the label is "A100-007". Box numbers above 999
                    // print all their digits.
                    lpnString = string.Format("{0}-{1:000}", oh.OrderNumber, newBoxNumber); //if command did not supply label string, we use order number - new box number
                }

                //compose a message and send it so that local app and DC can be updated immediately
                var boxAdded = new PackingBoxAdded
                {
                    OrderNumber = oh.OrderNumber,
                    BoxNumber = newBoxNumber,
                    Label = lpnString,
                    ShippingLocation = device.Location != null ? device.Location.Name : null,
                    Device = device.Name,
                    User = device.LastUserName
                };

                //create history log
                var th = new Thread(() =>
                {
                    // The history log is written on its own thread with its own DataContext, so
                    // the outer db is not used from another thread. Exceptions are traced inside
                    // the thread instead of escaping it. It also reads the custom fields from oh,
                    // which was loaded by the request's context. CustomField5, a nullable date, is
                    // converted to the configured time zone, or written as "" when null.
                    try
                    {
                        using (var contextThread = new DataContext(site.ConnectionString))
                        {
                            var historyLog = new HistoryLog
                            {
                                OrderNumber = boxAdded.OrderNumber,
                                BoxLabel = boxAdded.Label,
                                Location1 = boxAdded.ShippingLocation,
                                Device = boxAdded.Device,
                                User = boxAdded.User,
                                Type = HistoryLogRecordType.PackingBoxAdded,
                                RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                CustomField1 = oh.CustomField1,
                                CustomField2 = oh.CustomField2,
                                CustomField3 = oh.CustomField3,
                                CustomField4 = oh.CustomField4,
                                CustomField5 = oh.CustomField5 == null ? "" : DateTimeHelper.ConvertToTimeZone((DateTime)oh.CustomField5, Settings).ToString()
                            };
                            contextThread.HistoryLogs.Add(historyLog);
                            contextThread.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                    }
                });
                // The thread starts before the host call, so the log entry is written even when
                // the host rejects the box and no ShippingBox row is created.
                th.Start();
                var response2 = HostService.SendPackingBoxAdded(boxAdded);
                if (!response2.Successful)
                {
                    return Json(JsonResponse.Error(response2.ErrorMessage));
                }

                // Status is not set here, so the new box starts with whatever ShippingBox gives it
                // by default. Device stores the key exactly as the caller sent it.
                var sb = new ShippingBox
                {
                    BoxNumber = newBoxNumber,
                    Label = lpnString,
                    OrderHeaderId = oh.Id,
                    Device = deviceKey,
                    User = device.LastUserName
                };
                db.ShippingBoxes.Add(sb);
                db.SaveChanges();
            }
            return Json(new JsonResponse { ErrorCode = 0, Message = "Success" }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes a box, marks its items' order details Complete, and may hand InProcess to
        /// another box of this device. It uses the shared Db context rather than a local one.
        /// </summary>
        [HttpPost]
        public ActionResult DeleteShippingBox(string deviceKey, string macAddr, int shippingBoxId)
        {
            var response = VerifyDevice(deviceKey, macAddr); if (response.HasError) return Json(JsonResponse.Error(response.ErrorMessage), JsonRequestBehavior.AllowGet);
            var sb = Db.ShippingBoxes.Include(b => b.OrderHeader).Include(b => b.OrderHeader.ShippingBoxes).FirstOrDefault(b => b.Id == shippingBoxId);
            if (sb == null) return Json(JsonResponse.Error("Shipping box not valid"), JsonRequestBehavior.AllowGet);

            bool boxInEdit = sb.Status == ShippingBoxStatus.InProcess;
            foreach (var sbi in sb.ShippingBoxItems)
            {
                // Order details reached through the box's items are changed before the box is
                // removed, and they are committed in the same SaveChanges.
                sbi.OrderDetail.Status = OrderDetailStatus.Complete;
            }
            var orderHeader = sb.OrderHeader;
            Db.ShippingBoxes.Remove(sb);

            if (boxInEdit)
            {
                // This query searches the whole ShippingBoxes set for an Available box of this
                // device, not only the boxes on this order.
                var nextBox = Db.ShippingBoxes.FirstOrDefault(sb1 => sb1.Status == ShippingBoxStatus.Available && sb1.Device.ToUpper() == deviceKey.ToUpper());
                if (nextBox != null) nextBox.Status = ShippingBoxStatus.InProcess;
            }
            // The order is flagged packed when every box in its ShippingBoxes collection is
            // Complete. All also returns true for an empty collection.
            if (orderHeader.ShippingBoxes.All(b => b.Status == ShippingBoxStatus.Complete))
            {
                orderHeader.IsPacked = true;
            }
            // One SaveChanges commits the removal, the detail and box status changes, and IsPacked
            // together.
            Db.SaveChanges();
            return Json(new JsonResponse { ErrorCode = 0, Message = "Success" }, JsonRequestBehavior.AllowGet);
        }
        #endregion

    }
}
