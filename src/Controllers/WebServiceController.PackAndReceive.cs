/*
 * Serves the device-facing POST actions for order verification, purchase-order receiving,
 * put-away, packing, cycle counts and the Chaos order list. Most actions start with
 * DeviceHelper.ErrorCheckDevice and return its wrapper as an error when the wrapper's Id is 0.
 * They then load and check entities through the shared dbContext and answer through CustomJson
 * with an OK or error result type. Writes that change quantities or statuses use raw SQL UPDATEs
 * whose WHERE clause repeats the value read earlier, so zero affected rows means another device
 * changed the row first. Many history-log writes run on background tasks that open their own
 * DataContext from site.ConnectionString, and queue messages are posted through a separate
 * short-lived context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Caching;
using TabletDirector.Filters;
using TabletDirector.Models.ControllerModels.DataInterface;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ServiceModels;
using TabletDirector.Services;
using TabletDirector.Resources;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels.Models;
using TabletDirector.Helpers;


namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        #region Chaos Services

        /// <summary>
        /// Returns every order header in RequireAudit or Shorted status, one per order number, with
        /// pick and request totals, custom fields and their labels, barcode, notes and details of
        /// the order's first item.
        /// </summary>
        [HttpPost]
        public ActionResult GetChaosOrders(ChaosPostAuthentication data)
        {
            // One BarcodeService instance is reused for every order built below, for the barcode,
            // item aliases and order notes.
            var barcodeService = new BarcodeService();

            // Grouping on OrderNumber and taking FirstOrDefault keeps a single header when several
            // rows share an order number, e.g. two headers numbered A100 give one entry; which row
            // is kept is not ordered. ToList runs the query now, so the projection below works on
            // loaded headers.
            var orders = dbContext.OrderHeaders.Where(o => o.Status == OrderStatus.RequireAudit || o.Status == OrderStatus.Shorted)
                .GroupBy(o => o.OrderNumber)
                .Select(x => x.FirstOrDefault()).ToList();

            // All custom field labels are read once into memory so the five label lookups per
            // order below do not query the database again.
            var fields = dbContext.CustomFieldLabels.ToList();

            // Qty sums each detail's distinct pick quantities while RequestedQty sums ordered
            // quantities; e.g. details ordered 4 and 6 with picks 4 and 3 give Qty 7 and
            // RequestedQty 10. A label with no row for its field number falls back to "Custom
            // Field N". Item number, description, aliases and image all come from the first
            // detail, so a header with no details makes First() throw during the ToList below.
            var ret = orders.Select(o => new ChaosOrder
            {
                OrderId = o.Id,
                OrderNumber = o.OrderNumber,
                Qty = o.OrderDetails.Sum(d => d.OrderDetailPicks.Distinct().Sum(p => p.Quantity)),
                RequestedQty = o.OrderDetails.Sum(d => d.Quantity),
                BolNumber = o.BOLNumber,
                CustomerName = o.CustomerName,
                CustomField1 = o.CustomField1,
                CustomField2 = o.CustomField2,
                CustomField3 = o.CustomField3,
                CustomField4 = o.CustomField4,
                CustomField5 = o.CustomField5,
                CustomFieldLabel1 = (fields.FirstOrDefault(f => f.Field == 1) == null ? "Custom Field 1" : fields.FirstOrDefault(f => f.Field == 1).DisplayName),
                CustomFieldLabel2 = (fields.FirstOrDefault(f => f.Field == 2) == null ? "Custom Field 2" : fields.FirstOrDefault(f => f.Field == 2).DisplayName),
                CustomFieldLabel3 = (fields.FirstOrDefault(f => f.Field == 3) == null ? "Custom Field 3" : fields.FirstOrDefault(f => f.Field == 3).DisplayName),
                CustomFieldLabel4 = (fields.FirstOrDefault(f => f.Field == 4) == null ? "Custom Field 4" : fields.FirstOrDefault(f => f.Field == 4).DisplayName),
                CustomFieldLabel5 = (fields.FirstOrDefault(f => f.Field == 5) == null ? "Custom Field 5" : fields.FirstOrDefault(f => f.Field == 5).DisplayName),
                ProNumber = o.ProNumber,
                ShipMethod = o.ShipMethod,
                OrderNumberBarcode = barcodeService.GetBarcode(o),
                StopNumber = o.StopNumber,
                Sequence = o.Sequence,
                UOM = UOM.Each.ToUOMString(),
                ItemNumber = o.OrderDetails.First().ItemMaster.ItemNumber,
                ItemDescription = o.OrderDetails.First().ItemMaster.ItemDescription,
                ItemAliases = barcodeService.GetChaosItemAliases(o.OrderDetails.First().ItemMaster),
                ItemImageUrl = o.OrderDetails.First().ItemMaster.ImageUrl,
                OrderNotes = barcodeService.GetChaosOrderNotes(o)
            });

            // The wrapper always carries resultCode 2000 and "Successful."; an empty order list is
            // returned with the same code.
            var result = new
            {
                resultCode = 2000,
                resultDescription = "Successful.",
                orders = ret.ToList()
            };

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        #endregion

        /// <summary>
        /// Writes a PackOne history entry with status "REMOVED FROM BATCH" on a background task, so
        /// the calling action does not wait for the insert.
        /// </summary>
        private void AddHistoryPackOneRecord(int id, OrderHeader order, string device, string user)
        {
            // The batch name is read before the task starts because PackOneOrder sets order.Batch
            // to null straight after calling this method; reading it inside the task could see
            // null instead.
            var batchName = order.Batch?.Name;
            Task.Factory.StartNew(() =>
            {
                // The task uses its own DataContext rather than the request's dbContext, since an
                // EF context is not safe to share across threads and may be disposed when the
                // request ends.
                using (var context = new DataContext(site.ConnectionString))
                {
                    // Both time stamps are UtcNow converted with the site settings; CustomField5
                    // is a nullable date converted the same way and stored as text, or an empty
                    // string when null.
                    var record = new HistoryLog
                    {
                        OrderNumber = order.OrderNumber,
                        Batch = batchName,
                        Type = HistoryLogRecordType.PackOne,
                        Device = device,
                        User = user,
                        Status = "REMOVED FROM BATCH",
                        RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                        DateTime1 = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                        CustomField1 = order.CustomField1,
                        CustomField2 = order.CustomField2,
                        CustomField3 = order.CustomField3,
                        CustomField4 = order.CustomField4,
                        CustomField5 = order.CustomField5 == null ? "" : DateTimeHelper.ConvertToTimeZone((DateTime)order.CustomField5, Settings).ToString(),
                    };
                    context.HistoryLogs.Add(record);
                    context.SaveChanges();
                }
            });
        }

        #region StockPoints Services

        /// <summary>
        /// Marks a device's verify task complete and records the verified quantity. It checks
        /// device, order detail and header, picks the matching active task, applies the quantity
        /// with a conditional SQL update, saves, then starts pack saving, optional auto-pack and a
        /// VerifyComplete history entry; the reply carries the detail's last location, the order's
        /// detail ids and whether all picks match.
        /// </summary>
        [HttpPost]
        public ActionResult VerifyComplete(SmVerifyComplete verifyComplete)
        {
            // The wrapper comes back with Id 0 when the device fails its checks; its result fields
            // are then returned unchanged as the error body.
            var dev = DeviceHelper.ErrorCheckDevice(verifyComplete.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            var odId = 0;

            //Verify the order detail exists.
            var ord = dbContext.OrderDetails.FirstOrDefault(od => od.Id == verifyComplete.OrderDetailId);

            // A posted OrderDetailId that does not exist ends the request before any state is
            // changed.
            if (ord == null)
            {
                dev.ResultCode = VerificationCode.ErrorInvalidOrderDetail;
                dev.ResultDescription = "Invalid Order Detail. The system could not locate the verify task.";

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            //Verify the order header exists.
            var order = dbContext.OrderHeaders.FirstOrDefault(o => o.Id == ord.OrderHeaderId);

            if (order == null)
            {
                dev.ResultCode = VerificationCode.ErrorOrderNotFound;
                dev.ResultDescription = "Order not found.";

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // Only a non-null DeviceVersion marks the device row modified; the change is written
            // by the SaveChanges further down together with the task and order.
            if (verifyComplete.DeviceVersion != null)
            {
                dev.Data.DeviceVersion = verifyComplete.DeviceVersion;
                dbContext.Devices.Attach(dev.Data);
                dbContext.Entry(dev.Data).State = EntityState.Modified;
            }

            // The search covers only this device's own active tasks, matched on the posted
            // detail's id.
            var active = dev.Data.ActiveTasks.FirstOrDefault(at => at.OrderDetailId == ord.Id);

            // Even a task found in this device's list is rejected when its Device field, compared
            // as text with the wrapper's Id, names another device; a task already marked complete
            // is rejected so the same verify cannot be applied twice.
            if (active != null)
            {
                //If the Verify Task is already assigned to a different device, give an error.
                if (active.Device != dev.Id.ToString())
                {
                    dev.ResultCode = VerificationCode.ErrorOrderAssignedToDevice;
                    dev.ResultDescription = "This verify task has been assigned to another device.";

                    return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
                }

                //If the Verify Task is already complete, give an error.
                if (active.Status == TabletDirector.Models.ControllerModels.WebConst.STATUS_COMPLETE)
                {
                    dev.ResultCode = VerificationCode.ErrorTaskAlreadyComplete;
                    dev.ResultDescription = "This verify task has been marked as complete.";

                    return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
                }

                // The completed status is set in memory only; it reaches the database with
                // SaveChanges after the quantity update succeeds, so an "altered by another
                // device" error leaves the task open.
                active.Status = TabletDirector.Models.ControllerModels.WebConst.STATUS_COMPLETE;
                odId = active.Id;
            }
            else if (dev.Data.ActiveTasks.Any(at => at.OrderDetailId == -1))
            {
                // When no task matches the detail, a task whose OrderDetailId is -1 is completed
                // in its place and becomes the task saved below.
                var task = dev.Data.ActiveTasks.FirstOrDefault(at => at.OrderDetailId == -1);

                if (task != null)
                {
                    task.Status = TabletDirector.Models.ControllerModels.WebConst.STATUS_COMPLETE;
                    odId = task.Id;
                    active = task;
                }
            }
            else
            {
                //If the device doesn't have an active task, it doesn't have permission to mark it complete.
                dev.ResultCode = VerificationCode.ErrorNoAssignedTask;
                // A device with neither a matching task nor a -1 task may not complete the verify.
                dev.ResultDescription = "No active verify task found for this device.";

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // Keeps only posted picks whose detail id and pick id pair exists in the database. The
            // filter is deferred, so one Any query runs per posted pick when the lot-control Count
            // below enumerates it.
            var odpicks = verifyComplete.OrderDetailPicks.Where(odp => dbContext.OrderDetailPicks.Any(odpick => odpick.OrderDetailId == odp.OrderDetailId &&
                                                                                                                 odpick.Id == odp.OrderDetailPickId));

            // ScanType is set on the tracked header and saved with the other order fields.
            order.ScanType = verifyComplete.ScanType;

            int updated;

            // Lot-controlled details update each pick row's QTY; other details update the detail's
            // QTY_VERIFIED once.
            if (ord.LotControl)
            {
                // A pick counts as updated when it is quantity-only, which skips its SQL through
                // the short-circuit, or when its UPDATE found QTY still equal to OldQuantity. E.g.
                // three picks, one quantity-only, one unchanged and one changed elsewhere, give
                // updated = 2, so the request continues.
                updated = odpicks.Select(pick =>
                    pick.IsQtyOnly || dbContext.Database.ExecuteSqlCommand(@"
                        UPDATE TD_ORDER_PICK
                        SET QTY = {0} 
                        WHERE QTY = {1} AND ORDER_DETAIL_ID = {2} AND ID = {3};",
                        pick.Quantity, pick.OldQuantity, pick.OrderDetailId, pick.OrderDetailPickId) > 0).Count(isUpdated => isUpdated);
            }
            else
            {
                // The posted quantity must not exceed the ordered or the available quantity, or
                // updated is 0 and the generic altered-by-another-device error follows; e.g.
                // Quantity 10, QuantityAvailable 8 and a posted 9 give 0. The UPDATE applies only
                // while QTY_VERIFIED still equals the value loaded into ord, so a concurrent
                // change makes it touch no rows.
                updated = verifyComplete.Quantity <= ord.Quantity && verifyComplete.Quantity <= ord.QuantityAvailable
                    ? dbContext.Database.ExecuteSqlCommand("UPDATE [TD_ORDER_DETAIL] SET QTY_VERIFIED = {0} WHERE QTY_VERIFIED = {1} AND ID = {2};",
                        verifyComplete.Quantity, ord.QuantityVerified, ord.Id)
                    : 0;
            }

            // Only a count of zero fails; in the lot path a partial count such as 2 of 3 still
            // proceeds to save.
            if (updated == 0)
            {
                dev.ResultCode = VerificationCode.ErrorQuantityWasAlteredByAnotherDevice;
                dev.ResultDescription = $"Quantity for this order was altered by another device.";

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // Attaching the task and marking it modified makes the completed status part of the
            // single save below.
            dbContext.ActiveTasks.Attach(active);
            dbContext.Entry(active).State = EntityState.Modified;

            // The header is stamped with the posted lot, the device's last user, the current
            // site-local time and the device name before saving.
            order.LastLot = verifyComplete.OrderLot;
            order.PackUser = dev.Data.LastUserName;
            order.PackDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);
            order.VerifyDevice = dev.Data.Name;

            dbContext.OrderHeaders.Attach(order);
            dbContext.Entry(order).State = EntityState.Modified;

            // This save writes the task, header and optional device version together; the raw
            // UPDATEs above were sent as separate commands before it.
            dbContext.SaveChanges();

            // The completion message is built on the request thread from the detail and request,
            // and only this object is handed to the background pack task.
            var orderCompleteMsg = OrderHelper.OrderToOrderComplete(ord, verifyComplete);

            //Add packings to the Order Detail Picks.
            Task.Factory.StartNew(() =>
            {
                // The pack task opens its own DataContext for the same thread-safety reason as the
                // other background writes.
                using (var packContext = new DataContext(site.ConnectionString))
                {
                    // SaveUserPack gets the hub and the site's ISO offset and IANA zone name along
                    // with the completion message.
                    PackHelper.SaveUserPack(_hub, packContext, orderCompleteMsg, site.LocalISOOffset, site.LocalIANATimeZoneName);
                }
            });

            //If Advance Packing is true and is a Dynamic Order, Auto-Pack any Static Items to the last pick location.
            if (dev.Data.AdvancePacking && order.TripNumber == 0)
            {
                // A detail with no item master gives id 0, which skips the tote search and keeps
                // the default location.
                var siId = ord.ItemMaster == null ? 0 : ord.ItemMaster.Id;
                // The auto-pack location is the device's default location, or else the location
                // named RECEIVING.
                var defLoc = dev.Data.DefaultLocation ?? dbContext.Locations.FirstOrDefault(l => l.Name == "RECEIVING");
                var locId = defLoc.Id;
                var locName = defLoc.Name;
                // Only a real item id triggers a search for an existing pick of the same item.
                if (siId > 0)
                {
                    // Candidate picks are loaded untracked for the same item on Loaded orders with
                    // positive quantity, in staging locations or normal locations whose order type
                    // is not Dynamic. They are sorted descending on a text key made of the year
                    // and day-of-year names of CreateDateTime, so picks created on the same day
                    // share a key.
                    var picks = dbContext.OrderDetailPicks.AsNoTracking()
                        .Include(o => o.Location)
                        .Where(odp => odp.OrderDetail.ItemMasterId == siId &&
                                      odp.OrderDetail.OrderHeader.Status == OrderStatus.Loaded &&
                                      odp.Quantity > 0 &&
                                      (odp.Location.LocType == LocationType.Staging ||
                                       odp.Location.LocType == LocationType.Normal &&
                                       odp.Location.OrderType != OrderType.Dynamic))
                        .OrderByDescending(odp => SqlFunctions.DateName("year", odp.CreateDateTime) + "-" +
                                                  SqlFunctions.DateName("dayofyear", odp.CreateDateTime))
                        .ToList();

                    // When any candidate exists, the first one after the sort supplies both the
                    // location id and name, replacing the default.
                    if (picks.Any())
                    {
                        //Item is on a tote.
                        locId = picks.FirstOrDefault().LocationId;
                        locName = picks.FirstOrDefault().Location.Name;
                    }
                }

                // The auto-pack message combines the order and item with the posted lot, serial
                // number and quantity, the chosen location name and the device's name, warehouse
                // and last user.
                var autoPackComplete = new AutoPackComplete
                {
                    OrderNumber = order.OrderNumber,
                    ItemNumber = ord.ItemMaster.ItemNumber,
                    HostId = order.ExternalId,
                    WarehouseName = dev.Data.Warehouse.Name,
                    LotNumber = verifyComplete.OrderLot,
                    SerialNumber = verifyComplete.AutoPackSerialNumber,
                    Quantity = verifyComplete.Quantity,
                    UOM = ord.ItemMaster.UOM.ToUOMString(),
                    Location = locName,
                    Device = dev.Data.Name,
                    User = dev.Data.LastUserName,
                };

                //Add packings to the Order Detail Picks.
                Task.Factory.StartNew(() => PackHelper.SaveAutoPack(_hub, dbContext, autoPackComplete, site.LocalISOOffset, site.LocalIANATimeZoneName, id));
            }

            // Checks the order's details in memory: when no detail's ordered quantity exceeds the
            // sum of its pick quantities, a VerifyComplete entry is logged. E.g. details 5
            // ordered/5 picked and 3 ordered/2 picked log nothing, because 3 > 2.
            if (!order.OrderDetails.Any(odetail => odetail.Quantity > odetail.OrderDetailPicks.Sum(detailPick => detailPick.Quantity)))
            {
                // All orderdetails in the order have completed verifying. Log the Order as Verified.
                Task.Factory.StartNew(() =>
                {
                    // The history task again uses its own context and reads only captured values
                    // from the device, order and message.
                    using (var context = new DataContext(site.ConnectionString))
                    {
                        // CustomField5 is written here with ToString() directly, without the
                        // time-zone conversion used in the pack-one and packing-box entries.
                        var record = new HistoryLog
                        {
                            Type = HistoryLogRecordType.VerifyComplete,
                            Device = dev.Data.Name,
                            User = dev.Data.LastUserName,
                            OrderNumber = orderCompleteMsg.OrderNumber,
                            Batch = orderCompleteMsg.BatchName,
                            RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            CustomField1 = order.CustomField1,
                            CustomField2 = order.CustomField2,
                            CustomField3 = order.CustomField3,
                            CustomField4 = order.CustomField4,
                            CustomField5 = order.CustomField5.ToString(),
                            Attributes = order.ExternalId,
                        };
                        context.HistoryLogs.Add(record);
                        context.SaveChanges();
                    }
                });
            }

            //Check if all order detail picks are matched.
            var allmatched = dbContext.OrderHeaders.AsNoTracking()
                .FirstOrDefault(o => o.Id == order.Id && o.OrderDetails.Any(od => od.OrderDetailPicks.Sum(odp => odp.Quantity) != od.Quantity)) == null;
            // AllMatched comes from a fresh untracked query and is true only when no detail has a
            // pick total different from its ordered quantity. This is stricter than the
            // completeness test above, which only looks for totals below the ordered quantity.
            return this.CustomJson(new
            {
                LocationId = ord.LastLocationId,
                OrderDetailIds = order.OrderDetails.Select(od => od.Id).ToArray(),
                AllMatched = allmatched
            }, WebConst.RESULT_TYPE_OK);
        }

        #endregion

        #region Receiving

        /// <summary>
        /// Validates each posted receiving line and suggests quantities, overage allowance,
        /// location and cart for it. The PO is matched on PoNumber and on its vendor's name
        /// compared with the line's Item field, both case-insensitive. Any failing line returns an
        /// empty error at once, discarding results built for earlier lines.
        /// </summary>
        [HttpPost]
        public ActionResult CheckPurchaseOrders(SmCheckPO[] poCheck)
        {

            List<SmCheckPOResult> poCheckResults = new List<SmCheckPOResult>();

            // A null body throws instead of returning a JSON error.
            if (poCheck == null)
            {
                throw new Exception("Incorrect data format.");
            }

            // Every line is checked on its own; the device and PO are looked up again for each
            // line.
            foreach (SmCheckPO item in poCheck)
            {
                //Find the device.
                var dev =
                    dbContext.Devices.FirstOrDefault(
                        d => string.Equals(d.DeviceKey, item.DeviceId));

                // An unknown device key fails the whole request with an empty SerializableError.
                if (dev == null)
                {
                    return this.CustomJson(new SerializableError(), WebConst.RESULT_TYPE_ERROR);
                }

                //Find the purchase order.
                var po =
                    dbContext.PoHeaders.Include(p => p.PoDetails.Select(pod => pod.PoDetailReceipts
                        .Select(podr => podr.Location.DefaultReceivingCart)))
                        .Include(p => p.PoDetails.Select(pod => pod.ItemMaster.DefaultReceivingLocation))
                        .Include(p => p.Vendor.DefaultReceivingLocation)
                        .Include(p => p.Warehouse.DefaultReceivingLocation)
                        .FirstOrDefault(d => string.Equals(d.PoNumber, item.PONumber, StringComparison.CurrentCultureIgnoreCase)
                                    && string.Equals(d.Vendor.Name, item.Item, StringComparison.CurrentCultureIgnoreCase));

                if (po == null)
                {
                    return this.CustomJson(new SerializableError(), WebConst.RESULT_TYPE_ERROR);
                }

                // The device must belong to the same warehouse as the PO.
                if (dev.WarehouseId != po.WarehouseId)
                {
                    return this.CustomJson(new SerializableError(), WebConst.RESULT_TYPE_ERROR);
                }

                //find out if we are over receiving. If so, prevent this from going through until we solve this.
                //This will only be for devices with the setting RestrictToPOQty
                if (dev.RestrictToPOQty)
                {
                    // With RestrictToPOQty set, the line is over when its quantity plus everything
                    // already received for the item exceeds the expected quantity on any PO with
                    // this number. E.g. expected 100, received 90 and a posted 15 give 105 > 100,
                    // so the request is rejected.
                    var over = dbContext.PoHeaders.Any(poh => poh.PoNumber == item.PONumber
                                                        && poh.PoDetails.Any(pod => pod.ItemMaster.ItemNumber == item.Item && item.Quantity + pod.PoDetailReceipts.Sum(podr => podr.ReceivedQuantity) > pod.ExpectedQuantity));

                    if (over)
                    {
                        return this.CustomJson(new SerializableError(), WebConst.RESULT_TYPE_ERROR);
                    }
                }

                // received is 1 once receipts for the item reach the expected quantity, with
                // missing receipts counting as 0. The two scrip flags are true only for
                // MaxOverageQuantity above 0 or below -1, so 0 and -1 count as no allowance.
                SmCheckPOResult poCheckResult = new SmCheckPOResult
                {
                    PONumber = item.PONumber,
                    Item = item.Item,
                    Location_Name = item.Location_Name,
                    Reference = item.Reference,
                    ExpectedQty = item.Quantity,
                    ReceivedQty = 0,
                    OpenQty = 0,
                    ReceivingLocation = item.Location_Name,
                    ReceivingCart = item.Cart_Label,
                    ReferenceRequired = 0,
                    received = po.PoDetails.Any(pod => pod.ItemMaster.ItemNumber == item.Item && (pod.PoDetailReceipts != null ? pod.PoDetailReceipts.Sum(podr => podr.ReceivedQuantity) : 0) >= pod.ExpectedQuantity) ? 1 : 0,
                    vendorHasReceivingScrip = po.Vendor.MaxOverageQuantity > 0 || po.Vendor.MaxOverageQuantity < -1,
                    warehouseHasReceivingScrip = po.Warehouse.MaxOverageQuantity > 0 || po.Warehouse.MaxOverageQuantity < -1,
                    receivingScrip = 0
                };

                //Get PODETAIL using PONumber and Item from PO Headers table. 
                var podetail = dbContext.PoDetails.Where(d => string.Equals(d.PoHeaderId.ToString(), po.Id.ToString()) && string.Equals(d.ItemMaster.ItemNumber, item.Item, StringComparison.CurrentCultureIgnoreCase)).ToList();

                var podetailreceivings = podetail.Select(dt => dt.PoDetailReceipts).SelectMany(s => s.Where(dr => string.Equals(dr.Reference, item.Reference, StringComparison.CurrentCultureIgnoreCase)).Select(s1 => s1.ReceivedQuantity)).ToList();

                // ReceivedQty is the quantity of the first receipt whose Reference matches the
                // posted one, not a total of all receipts. OpenQty is the posted quantity minus
                // it, e.g. 50 posted and a first matching receipt of 20 give 30.
                poCheckResult.ReceivedQty = podetailreceivings.Any() ? podetailreceivings.First() : 0;
                poCheckResult.OpenQty = poCheckResult.ExpectedQty - poCheckResult.ReceivedQty;
                // ReferenceRequired mirrors the RequireReference setting as 1 or 0.
                poCheckResult.ReferenceRequired = papp.SettingBool(POSettings.RequireReference) ? 1 : 0;

                //Get valid receiving location by checking if the location from the incomning message exist in the database. Return the location if found.
                var loc = dbContext.Locations.FirstOrDefault(l => string.Equals(l.Name, item.Location_Name, StringComparison.CurrentCultureIgnoreCase));

                // The cart is looked up by label, case-insensitively, with its active task loaded
                // for the in-use checks below.
                var cart = dbContext.Carts.Include(c => c.ActiveTask).FirstOrDefault(c => string.Equals(c.Label, item.Cart_Label, StringComparison.CurrentCultureIgnoreCase));

                // An unknown cart clears the suggested cart here; the fallback branch below also
                // resets the location.
                if (cart == null)
                {
                    poCheckResult.ReceivingCart = "";
                }

                //Get all devices except the incoming device. 
                var otherdevices = dbContext.Devices.Where(d => !string.Equals(d.DeviceKey, item.DeviceId));

                // Get active task of each device and with item number.
                var atItem = dbContext.ActiveTasks.Where(at => string.Equals(at.OrderNumber, item.Item, StringComparison.CurrentCultureIgnoreCase));

                //If cart is active, get the task's key. 
                var cartat = cart?.ActiveTask?.DeviceKey;
                // The cart counts as in use when an active task whose OrderNumber equals the
                // posted item has a DeviceKey equal to this device's key, the cart task's key or
                // the cart label. It is also in use when any other device holds a task keyed by
                // the cart label or the cart task's key.
                var cartLabel = cart?.Label;

                //In the active tasks with assigned item number (atItem), check if there is one with same device key, or same cart.ActiveTask Key, or same cart Label. If this returns true, cart is being used.
                var iscartinuse = atItem.Any(ai => ai.DeviceKey == dev.DeviceKey || ai.DeviceKey == cartat || ai.DeviceKey == cartLabel);

                //Get all active tasks with the outgoing device keys.
                var atOtherDevices = otherdevices.Select(d => d.ActiveTasks).ToList();

                //From the active tasks with devices other than the incoming device, check if the receiving cart's label or cart.ActiveTask key is assigned to any of them. If this returns true, cart is being used.
                var iscartinuse1 = atOtherDevices.Any(ao => ao.Any(a => a.DeviceKey == cart?.Label || a.DeviceKey == cartat));

                // A missing location, a missing cart or a cart in use sends the line to the
                // device's own location with no cart.
                if (loc == null || cart == null || iscartinuse1 || iscartinuse)
                {
                    poCheckResult.ReceivingLocation = dev.Location.Name;
                    poCheckResult.ReceivingCart = "";
                }
                else
                {
                    // When the PO has a detail for the item, compared case-sensitively here, the
                    // location is replaced by the first default receiving location found on the
                    // item, the vendor, the warehouse or the device's warehouse receiving cart, in
                    // that order.
                    var pod = po.PoDetails.Where(positem => String.Equals(positem.ItemMaster.ItemNumber, item.Item));
                    if (pod.Any())
                    {
                        loc = pod.First().ItemMaster.DefaultReceivingLocation ?? po.Vendor?.DefaultReceivingLocation ?? po.Warehouse?.DefaultReceivingLocation ?? dev.WarehouseReceivingCart?.DefaultReceivingLocation;

                    }
                    // With no location found the device's location name is used, and the cart is
                    // left null whenever the suggested location equals the device's location;
                    // otherwise the posted cart's label is returned.
                    poCheckResult.ReceivingLocation = loc?.Name ?? dev.Location.Name;
                    poCheckResult.ReceivingCart = poCheckResult.ReceivingLocation == dev.Location.Name ? null : cart.Label;
                }
                // The allowance is taken from the PO's warehouse and vendor overage settings.
                poCheckResult.receivingScrip = calculateReceivingScrip(item.Quantity, po.Warehouse.MaxOverageQuantity, po.Vendor.MaxOverageQuantity);
                poCheckResults.Add(poCheckResult);
            }
            return this.CustomJson(poCheckResults, WebConst.RESULT_TYPE_OK);

        }

        //return the calculated overage quantity that the the check PO is allowed to go over.
        private int calculateReceivingScrip(int quantity, int warehouseScrip, int vendorScrip)
        {
            //scrip is -1 if False 

            if (warehouseScrip == -1)
            {
                // A warehouse value of -1 returns 0 without looking at the vendor value.
                return 0;
            }
            else if (warehouseScrip >= 0)
            {
                // Any warehouse value of 0 or more wins, including 0, so the vendor value is used
                // only when the warehouse value is below -1. E.g. warehouse 3 and vendor 7 give 3;
                // warehouse -5 and vendor 7 give 7.
                return warehouseScrip;
            }
            else if (vendorScrip == -1)
            {
                return 0;
            }
            else if (vendorScrip >= 0)
            {
                return vendorScrip;
            }
            // Both values below -1 give 0.
            return 0;

        }

        /// <summary>
        /// Records one received line against a PO. It checks device, PO by number only, receiving
        /// location and the item on the PO, builds a receipt, then posts a location message and a
        /// stock message, each with a history record, through a separate context. The receipt
        /// object itself is not added to dbContext here.
        /// </summary>
        [HttpPost]
        public ActionResult ReceiveCompletePo(SmReceiveCompletePo receiveComplete)
        {
            // A null body throws rather than returning a JSON error.
            if (receiveComplete == null)
            {
                throw new Exception("Incorrect data format.");
            }

            var dev = DeviceHelper.ErrorCheckDevice(receiveComplete.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            //find the purchase order
            var po =
                dbContext.PoHeaders.Include(p => p.PoDetails.Select(pd => pd.PoDetailReceipts
                    .Select(receipt => receipt.Location.DefaultReceivingCart)))
                    .Include(p => p.PoDetails.Select(pd => pd.ItemMaster.DefaultReceivingLocation))
                    .Include(p => p.Vendor.DefaultReceivingLocation)
                    .Include(p => p.Warehouse.DefaultReceivingLocation)
                    .FirstOrDefault(d => string.Equals(d.PoNumber, receiveComplete.PONumber, StringComparison.CurrentCultureIgnoreCase));

            // Unlike CheckPurchaseOrders, an unknown PO, location or item throws an exception
            // instead of returning an error result.
            if (po == null)
            {
                throw new Exception("PO not found.");
            }

            // The receiving location is matched by name without regard to case.
            var loc = dbContext.Locations.FirstOrDefault(l => string.Equals(l.Name, receiveComplete.ReceivingLocation, StringComparison.CurrentCultureIgnoreCase));
            if (loc == null)
            {
                throw new Exception("Location not found.");
            }

            //find the pod
            var pod = po.PoDetails.Where(positem => String.Equals(positem.ItemMaster?.ItemNumber, receiveComplete.Item)).FirstOrDefault();
            // The detail match compares item numbers case-sensitively and tolerates a detail
            // without an item master through the null-conditional.
            if (pod == null)
            {
                throw new Exception("Item not found.");
            }

            //Find the item
            var itemMaster = pod.ItemMaster;
            // This test is reached only when the posted Item is null and a detail without an item
            // master matched it through the null-tolerant comparison above.
            if (itemMaster == null)
            {
                throw new Exception("Item not found.");
            }

            // The receipt takes the detail's unit of measure, the posted quantity and reference,
            // the item scan as ScanCode, the PO's ExternalId as HostId and a site-local timestamp.
            var podr = new PoDetailReceipt
            {
                PoDetailId = pod.Id,
                DeviceKey = receiveComplete.DeviceId,
                User = dev.Data.LastUserName,
                LocationId = loc.Id,
                Location = loc,
                CreateDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                ReceivedQuantity = receiveComplete.Quantity,
                UoM = pod.UoM,
                Reference = receiveComplete.Reference,
                ScanCode = receiveComplete.Item,
                HostId = po.ExternalId
            };

            using (var context = new DataContext(site.ConnectionString))
            {
                CommonHelper.ResetDbIds(podr);

                // The receipt becomes an Add location message of the POReceipt type; it is posted
                // to the queue before its history record is written.
                var lm = podr.ToLocationMessage(LocationAction.Add, Location.LocTypeCode.POReceipt);

                lm.PostToQueue(context, site.ParticipantName);

                lm.CreateHistoryLogRecord(context);

                // The stock message adds the received quantity of the item at the receiving
                // location, attributed to the device's last user.
                var sm = new StockMessage
                {
                    Action = StockAction.Add,
                    Quantity = podr.ReceivedQuantity,
                    ItemMaster = itemMaster,
                    Location = loc,
                    User = dev.Data.LastUserName,
                    ForeignId = po.ExternalId.GetHashCode()
                };

                sm.PostToQueue(context, site.ParticipantName);

                sm.CreateHistoryLogRecord(context);
            }

            // Success always returns the same fixed payload.
            return this.CustomJson(new {i = 1}, WebConst.RESULT_TYPE_OK);
        }

        #endregion

        #region PutAway

        /// <summary>
        /// Builds put-away suggestions for inventory waiting to move. It groups pending records by
        /// item, lot and attributes, then by container and location, and tries to send each
        /// subgroup in one put to the home location, dedicated cart, dedicated location or
        /// dedicated list. When none of these takes the whole subgroup, quantities are split by
        /// level and the remainder goes to a general location.
        /// </summary>
        [HttpPost]
        public ActionResult GetPutawayTasks(SmInventory data)
        {
            SmPutawayResponse[] ret;

            var dev = DeviceHelper.ErrorCheckDevice(data.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            //Get the PTW Inventory waiting to be moved
            var locations = dbContext.Locations.Where(l => l.LocType == Location.LocTypeCode.Normal || l.LocType == Location.LocTypeCode.Staging).Select(l => l.Id).ToList();
            // Free carts are those with CartUsage 0 whose active task key has no characters; only
            // their location ids are kept.
            var cartLocations = dbContext.Carts.Include(c => c.Location).Where(l => l.CartUsage == 0 && !l.ActiveTask.DeviceKey.Any()).Select(l => l.LocationId).ToList();

            // AND binds tighter than OR here: a record qualifies when it is PendingMove in a
            // normal or staging location, or when it sits on a free cart's location and the device
            // has PutAwayCarts, whatever its status. E.g. an Available record on a free cart is
            // included when PutAwayCarts is true.
            var pendingPutAways = dbContext.Inventories
                .Include(i => i.Location)
                .Include(i => i.ItemMaster.DefaultReceivingLocation)
                .Include(i => i.ItemMaster.ItemUoms)
                .Where(i => i.Status == Inventory.StatusCode.PendingMove && locations.Contains(i.LocationId) || (cartLocations.Contains(i.LocationId) && dev.Data.PutAwayCarts)).AsNoTracking().ToList();

            //Organize by item and container
            //The Order is the order of the magnitude : receiving cart, dedicated location, home location, normal locations
            //Dedicated location = default receiving location
            //Home location = full cases can be put away in same inv record
            var items = pendingPutAways.OrderByDescending(i => i.Location.LocType)
                .ThenByDescending(i => i.ItemMaster.CaseQuantity == i.Quantity)
                .ThenByDescending(i => i.ItemMaster.HomeLocationId == i.LocationId)
                .ThenByDescending(i => i.ItemMaster.DefaultReceivingLocationId == i.LocationId)
                .GroupBy(i => new { i.ItemMasterId, i.LotNumber, i.Attributes }).ToList();

            //Now do the organizing by container
            //With each itemmaster / attribute combo, loop through the different containers in the pick record, count the quantity per container
            //If records are Going to more than 1 location, multiple Mobile Send Putaways will need to be created
            var pallets = new List<SmPutawayResponse>();

            // Groups appear in the order of their first record after the sort, and each group
            // keeps that order, so First() below is the highest-ranked record of the group.
            foreach (var item in items)
            {
                var it = item.Key.ItemMasterId;
                // The item description comes from the first record's item master, reduced to its
                // first SmInventory item.
                var sm = new SmPutawayResponse
                {
                    Item = item.First().ItemMaster.ToSmInventory().Items[0],
                    SmPuts = new List<SmPut>()
                };

                var first = item.FirstOrDefault();

                //Default putaway locations
                var dedicatedLoc = item.First().ItemMaster.DefaultReceivingLocation;
                // The dedicated cart is the default receiving cart of the item's default receiving
                // location, or null when either is missing.
                var dedicatedCart = first.ItemMaster.DefaultReceivingLocation?.DefaultReceivingCart;

                // The home location is null when the item has no home location id.
                var homeLoc = dbContext.Locations.SingleOrDefault(l => l.Id == first.ItemMaster.HomeLocationId);
                // padding is the case-size step used below to round quantities to whole cases.
                var padding = ItemDataHelper.DefaultCaseTypeUOMPadding(first.ItemMaster);

                // Ids of the item's dedicated locations, or null when the item row is not found.
                var dedicatedLocs = dbContext.ItemMasters.Include(i => i.DedicatedLocations).SingleOrDefault(i => i.Id == it)?.DedicatedLocations.Select(l => l.Id);

                var epoch = TimeHelper.CreateDateTimeFromUnixMilliseconds(0);
                var createDateTime = item.Select(i => i.CreateDateTime.ToDateTimeTz(Settings)).Max();

                // The reply's CreateDateTime is the newest record's site-local create time in
                // milliseconds since the Unix epoch; e.g. 1.5 seconds after the epoch gives 1500.
                sm.CreateDateTime = (long)createDateTime.Subtract(epoch).TotalMilliseconds;

                // Each subgroup shares one container, location and stage time, and gets its own
                // puts.
                foreach (var i in item.GroupBy(i => new { ContainerName = i.Container, LocationId = i.Location.Id, StageDateTime = i.Location.StageDateTime }))//Organized by containers
                {
                    //Skip the location if there is a stage date time and the filter is such
                    if (i.Key.StageDateTime != null && !dev.Data.StagingPutAways)
                    {
                        // Staged locations are skipped unless the device allows staging put-aways.
                        continue;
                    }

                    // The cart is found by matching its Name to the container name.
                    var cart = dbContext.Carts.Include(c => c.Location).FirstOrDefault(c => c.Name == i.Key.ContainerName);

                    //Check for Headend Containers, skip locations not on the Cart
                    if (!dev.Data.PutAwayCarts && cart != null)
                    {
                        // Containers that are carts are skipped when the device does not put away
                        // carts.
                        continue;
                    }

                    //Find the count of cases or item quantity per putaway level
                    //Dedicated location = default warehouse receiving cart = Next priority
                    var qtyHomeLoc = homeLoc != null ? i.Where(c => c.LocationId == homeLoc.Id) : null;
                    // The dedicated location is ignored when it is the same as the home location,
                    // so those records are counted once, as home.
                    var qtyDedicatedLoc = dedicatedLoc != null && dedicatedLoc.Id != homeLoc?.Id ? i.Where(inv => inv.LocationId == dedicatedLoc.Id) : null;
                    // Records in this subgroup whose container is the dedicated cart.
                    var qtyDedicatedCart = dedicatedCart != null ? i.Where(c => c.Container == dedicatedCart.Name) : null;
                    // The whole subgroup counts for the dedicated list only when the list excludes
                    // the default receiving and home locations and holds the last record's
                    // location; a null location id is replaced with -99 for these Contains tests.
                    var qtyDedicatedLocs = dedicatedLocs != null && !dedicatedLocs.Contains(dedicatedLoc?.Id ?? -99) && !dedicatedLocs.Contains(homeLoc?.Id ?? -99) && dedicatedLocs.Contains(i.Last().LocationId) ? i : null;
                    // rest holds records outside the home, default receiving and dedicated-list
                    // locations.
                    var rest = i.Where(c => c.LocationId != homeLoc?.Id && c.LocationId != dedicatedLoc?.Id && !dedicatedLocs.Contains(c.LocationId));

                    // bulkmod is the item id modulo padding; e.g. id 14 and padding 6 give 2.
                    var bulkmod = item.Key.ItemMasterId%padding;
                    // Home quantity is rounded to whole cases around bulkmod and only when there
                    // is more than one home record; a null or single-record set gives 0. E.g.
                    // padding 6, bulkmod 2 and records 14 and 8 give (12/6 + 6/6) × 6 + 2 = 20,
                    // short of the subgroup total 22.
                    var fullQtyHomeLoc = qtyHomeLoc?.Count() > 1 ? (Math.Floor(qtyHomeLoc.Sum(h => (h.Quantity - bulkmod) / padding)) * padding) + bulkmod : 0;
                    // The dedicated-location and rest totals start at 0 and are filled only by the
                    // loop below.
                    var fullQtyDedicatedLoc = 0;
                    // The dedicated cart quantity is rounded the same way, and only when the
                    // device puts away carts.
                    var fullQtyDedicatedCart = qtyDedicatedCart != null && dev.Data.PutAwayCarts ? (Math.Floor(qtyDedicatedCart.Sum(h => (h.Quantity - bulkmod) / padding)) * padding) + bulkmod : 0;
                    var fullQtyDedicatedLocs = qtyDedicatedLocs?.Count() > 1 ? (Math.Floor(qtyDedicatedLocs.Sum(h => (h.Quantity - bulkmod) / padding)) * padding) + bulkmod : 0;
                    var fullQtyRest = 0;


                    //The quantities were successfully all going to the same location:
                    if (Math.Ceiling((double)fullQtyHomeLoc / padding) <= 255 && fullQtyHomeLoc == i.Sum(c => c.Quantity))
                    {
                        // One home put covers the subgroup when its rounded home quantity equals
                        // the subgroup total and needs at most 255 cases; e.g. padding 6 and 1500
                        // units need 250 cases, which qualifies. continue skips all splitting for
                        // this subgroup.
                        var put = CreateSmPut(item.Key.ItemMasterId, i.Key.ContainerName, i.Key.LocationId, (int)fullQtyHomeLoc, item.Key.LotNumber, item.Key.Attributes, cart, first.ItemMaster, 0);
                        sm.SmPuts.Add(put);
                        fullQtyHomeLoc = 0;
                        continue;
                    }
                    if (Math.Ceiling((double)fullQtyDedicatedCart / padding) <= 255 && fullQtyDedicatedCart == i.Sum(c => c.Quantity))
                    {
                        // The dedicated cart gets the whole subgroup under the same test, as a
                        // special-1 put.
                        var putCart = CreateSmPut(item.Key.ItemMasterId, i.Key.ContainerName, i.Key.LocationId, (int)fullQtyDedicatedCart, item.Key.LotNumber, item.Key.Attributes, cart, first.ItemMaster, 1);
                        sm.SmPuts.Add(putCart);
                        fullQtyDedicatedCart = 0;
                        continue;
                    }
                    if (Math.Ceiling((double)fullQtyDedicatedLoc / padding) <= 255 && fullQtyDedicatedLoc == i.Sum(c => c.Quantity))
                    {
                        var put = CreateSmPut(item.Key.ItemMasterId, i.Key.ContainerName, i.Key.LocationId, (int)fullQtyDedicatedLoc, item.Key.LotNumber, item.Key.Attributes, cart, first.ItemMaster, 2);
                        sm.SmPuts.Add(put);
                        fullQtyDedicatedLoc = 0;
                        continue;
                    }
                    if (Math.Ceiling((double)fullQtyDedicatedLocs / padding) <= 255 && fullQtyDedicatedLocs == i.Sum(c => c.Quantity))
                    {
                        // The dedicated list gets the whole subgroup under the same test, as a
                        // special-3 put, which CreateSmPut always sends in eaches.
                        var put = CreateSmPut(item.Key.ItemMasterId, i.Key.ContainerName, i.Key.LocationId, (int)fullQtyDedicatedLocs, item.Key.LotNumber, item.Key.Attributes, cart, first.ItemMaster, 3);
                        sm.SmPuts.Add(put);
                        fullQtyDedicatedLocs = 0;
                        continue;
                    }

                    // The split path is allowed only when the rest totals at most 255 cases' worth
                    // of units; e.g. with padding 6 the limit is 1530.
                    var restLessThan255 = rest.Sum(r => r.Quantity) <= 255 * padding;

                    // units starts at the first rest record's quantity, or 0 when the rest is
                    // empty or over the limit.
                    var units = restLessThan255 ? rest.FirstOrDefault()?.Quantity ?? 0 : 0;

                    //The quantities are being fragmented
                    foreach (var r in rest)
                    {
                        // When the rest is over the limit every record contributes 0 units, so
                        // nothing accumulates and no split puts follow for it.
                        units = restLessThan255 ? r.Quantity : 0;

                        //Programming guard against multiple locations with same Id
                        if (r.Quantity == fullQtyHomeLoc)
                        {
                            // The comparison is on quantity, not location id, so any rest record
                            // whose quantity equals the current home total is skipped.
                            continue;
                        }

                        //Dedicated location = home location, add these quantities to home loc or home case quantities
                        //Home Loc First
                        if (r.LocationId == homeLoc?.Id)
                        {
                            fullQtyHomeLoc += units;
                            continue;
                        }

                        //default warehouse receiving loc
                        if (r.LocationId == dedicatedLoc?.Id)
                        {
                            fullQtyDedicatedLoc += units;
                            continue;
                        }

                        if (r.Container == dedicatedCart?.Name)
                        {
                            // Records in the dedicated cart container add to the cart total.
                            fullQtyDedicatedCart += units;
                            continue;
                        }

                        if (dedicatedLocs.Contains(r.LocationId))
                        {
                            // Records in a dedicated-list location add to the dedicated-list
                            // total.
                            fullQtyDedicatedLocs += units;
                            continue;
                        }

                        // Anything left is collected into the rest total.
                        fullQtyRest += units;

                        continue;
                    }

                    //Create putaway records for cart or remaining containers
                    //Normal putaways don't need unique keys like cart putaways, Container + LocationId params do not matter, just INVID
                    //Special putaways need to be per container and location
                    //Dedicated Cart
                    if (fullQtyDedicatedCart > 0 && dev.Data.PutAwayCarts)
                    {
                        // The cart put uses the dedicated cart's name and the location of the
                        // first record in the whole item group that sits at the cart's location.
                        var put = CreateSmPut(item.Key.ItemMasterId, dedicatedCart.Name, item.FirstOrDefault(inv => inv.Location.Id == dedicatedCart.LocationId).LocationId, (int)fullQtyDedicatedCart, item.Key.LotNumber, item.Key.Attributes, cart, first.ItemMaster, 1);
                        sm.SmPuts.Add(put);
                    }

                    if (fullQtyHomeLoc > 0)
                    {
                        // Leftover home quantity is put at this subgroup's first record location
                        // as a special-0 put.
                        var put = CreateSmPut(item.Key.ItemMasterId, i.Key.ContainerName, i.First().LocationId, (int)fullQtyHomeLoc, item.Key.LotNumber, item.Key.Attributes, cart, first.ItemMaster, 0);
                        sm.SmPuts.Add(put);
                    }

                    //Dedicated Loc
                    if (fullQtyDedicatedLoc > 0)
                    {
                        // Leftover dedicated-location quantity goes to the subgroup's first record
                        // location as a special-1 put.
                        var put1 = CreateSmPut(item.Key.ItemMasterId, i.Key.ContainerName, i.First().LocationId, (int)fullQtyDedicatedLoc, item.Key.LotNumber, item.Key.Attributes, cart, first.ItemMaster, 1);
                        sm.SmPuts.Add(put1);
                    }

                    //Dedicated Locs
                    if (fullQtyDedicatedLocs > 0)
                    {
                        // Leftover dedicated-list quantity also goes out as a special-1 put at the
                        // subgroup's first record location.
                        var put = CreateSmPut(item.Key.ItemMasterId, i.Key.ContainerName, i.First().LocationId, (int)fullQtyDedicatedLocs, item.Key.LotNumber, item.Key.Attributes, cart, first.ItemMaster, 1);
                        sm.SmPuts.Add(put);
                    }

                    // fullQtyRest can be positive only when restLessThan255 is true, so the break
                    // makes this add at most one put, at the first normal or staging location id,
                    // and only when the rest reaches at least one padding. E.g. padding 6 and a
                    // rest of 4 add no put.
                    foreach (var loc in locations)
                    {
                        if (fullQtyRest > 0 && fullQtyRest / padding >= 1)
                        {
                            var put = CreateSmPut(item.Key.ItemMasterId, i.Key.ContainerName, loc, (int)fullQtyRest, item.Key.LotNumber, item.Key.Attributes, cart, first.ItemMaster, 3);
                            sm.SmPuts.Add(put);
                            if (restLessThan255) { break; }
                        }
                    }
                }
                // Each item group is added even when all its subgroups were skipped and it has no
                // puts.
                pallets.Add(sm);
            }

            ret = pallets.ToArray();

            return this.CustomJson(ret, WebConst.RESULT_TYPE_OK);
        }

        private SmPut CreateSmPut(int itemId, string containerName, int locationId, int quantity, string lotNumber, string attributes, Cart cart, ItemMaster item, int special)
        {
            // Builds one put line; the cart is reduced to its label and location id, or null.
            var smp = new SmPut();
            smp.Quantity = quantity;
            smp.Cart = cart == null ? null : new SmCart { Label = cart.Label, LocationId = cart.LocationId };
            smp.Container = containerName;
            smp.Attributes = attributes;
            smp.LotNumber = lotNumber;
            smp.Location = locationId;
            // Case is chosen when the quantity is a whole multiple of CaseQuantity and special is
            // 0 or 1. E.g. CaseQuantity 12: 36 with special 0 is Case, 36 with special 3 is Each,
            // 30 with special 0 is Each.
            smp.UOM = quantity % item.CaseQuantity == 0 && special <= 1 ? UOM.Case : UOM.Each;
            smp.ItemMasterId = itemId;
            return smp;
        }


        /// <summary>
        /// Completes a put-away: the listed inventory rows are switched to Available inside a
        /// transaction, with each update conditional on the status read just before. On success it
        /// posts a location and a stock message per row and clears the item's receiving location
        /// when no pending normal-location inventory remains.
        /// </summary>
        [HttpPost]
        public ActionResult PutawayComplete(SmPutawayComplete data)
        {
            var dev = DeviceHelper.ErrorCheckDevice(data.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // The item is looked up by id; SingleOrDefault throws if more than one row matches.
            var item = dbContext.ItemMasters.SingleOrDefault(i => i.Id == data.ItemMasterId);

            if (item == null)
            {
                dev.ResultCode = WebConst.ERROR_INVALID_ITEM;
                dev.ResultDescription = WebConst.ERROR_ERROR_INVALID_ITEM_TEXT;

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // The target location is looked up by id the same way.
            var loc = dbContext.Locations.SingleOrDefault(l => l.Id == data.LocationId);

            if (loc == null)
            {
                dev.ResultCode = ErrorCode.InvalidLocation;
                dev.ResultDescription = $"{data.LocationId} is an invalid location in this warehouse";

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            var updatedInvCount = 0;
            // Only ids that exist are loaded; ids not found are left out of both the updates and
            // the count compared below.
            var inventory = dbContext.Inventories.Where(i => data.InvIds.Contains(i.Id)).ToList();
            // The transaction makes all row updates succeed or fail together.
            var invTransaction = dbContext.Database.BeginTransaction();

            foreach (var i in inventory)
            {
                // The old status is kept before the in-memory entity is changed, so the UPDATE can
                // require the row still to hold it.
                var status = i.Status;

                i.Status = Inventory.StatusCode.Available;
                i.Device = dev.Data.DeviceKey;

                // Each UPDATE changes the row only while its STATUS still equals the status just
                // read, and adds 1 per row it changed.
                updatedInvCount += dbContext.Database.ExecuteSqlCommand(@"UPDATE [dbo].[TD_INVENTORY] 
                                                                           SET	[STATUS]			= {1}, 
		                                                                        [DEVICE]		    = {2}
                                                                           WHERE [ID]			    = {0}	
                                                                           AND   [STATUS]		    = {3};",
                    i.Id, i.Status, i.Device, status);
            }

            // Any row that was not updated rolls back all rows; e.g. 3 rows loaded and 2 updated
            // gives an error.
            if (updatedInvCount != inventory.Count)
            {
                dev.ResultCode = VerificationCode.ErrorQuantityWasAlteredByAnotherDevice;
                dev.ResultDescription = "Inventory for this item was altered by another device.";

                invTransaction.Rollback();
                invTransaction.Dispose();
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // The status changes are committed before any messages are posted.
            invTransaction.Commit();
            invTransaction.Dispose();

            // Messages are written through a separate context, not through dbContext.
            using (var context = new DataContext(site.ConnectionString))
            {
                // The posted UOM chooses which of the item's weight pack specs is passed to
                // ResetDbId: case, pallet, or the item spec for any other value.
                switch (data.UOM)
                {
                    case UOM.Case: CommonHelper.ResetDbId(item.WeightCasePackSpec);
                        break;
                    case UOM.Pallet: CommonHelper.ResetDbId(item.WeightPalletPackSpec);
                        break;
                    default: CommonHelper.ResetDbId(item.WeightItemPackSpec);
                        break;
                }

                foreach (var i in inventory)
                {
                    // Each row becomes a Put location message of the CycleCount type, carrying the
                    // posted device id.
                    var lm = i.ToLocationMessage(LocationAction.Put, Location.LocTypeCode.CycleCount);
                    lm.Device = data.DeviceId;
                    lm.PostToQueue(context, site.ParticipantName);
                    lm.CreateHistoryLogRecord(context);

                    // The stock message moves the row's quantity and lot to the target location.
                    var sm = new StockMessage
                    {
                        Action = StockAction.Move,
                        Quantity = i.Quantity,
                        ItemMaster = item,
                        Location = loc,
                        LotNumber = i.LotNumber,
                        User = dev.Data.LastUserName,
                    };
                    sm.PostToQueue(context, site.ParticipantName);
                    sm.CreateHistoryLogRecord(context);
                }
            }

            //If there are no more putaway records for this item, wipe the itemmaster receivingloc
            var invsLeft = dbContext.Inventories.Include(i => i.Location).Any(i => i.ItemMasterId == data.ItemMasterId && i.Status == Inventory.StatusCode.PendingMove && i.Location.LocType == Location.LocTypeCode.Normal);

            // The receiving location is cleared only when no PendingMove inventory for the item
            // remains in a Normal location.
            if (!invsLeft)
            {
                item.ReceivingLocationId = null;
            }

            dbContext.Locations.Attach(loc);
            dbContext.Entry(loc).State = EntityState.Modified;

            item.IsLotCode = Convert.ToBoolean(item.IsLotCode);
            item.IsSerialControl = Convert.ToBoolean(item.IsSerialControl);

            dbContext.ItemMasters.Attach(item);
            dbContext.Entry(item).State = EntityState.Modified;

            // One save writes the item and location, together with the status and device already
            // set on the tracked inventory rows.
            dbContext.SaveChanges();

            return this.CustomJson(new {i = 1}, WebConst.RESULT_TYPE_OK);
        }

        #endregion

        #region Packing

        /// <summary>
        /// Works out which order a device packs from a scanned label, which may be a cart label or
        /// the device's own name or key, and returns the device wrapper with its pack list.
        /// </summary>
        [HttpPost]
        public ActionResult GetPackingOrder(SmCart cart)
        {
            var dev = DeviceHelper.ErrorCheckDevice(cart.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            var cartScan = cart.Label;
            //find if the cart is in the system
            var dbCart = dbContext.Carts.FirstOrDefault(c => c.Label == cartScan);
            //find the order assigned to the cart
            var assOrder = dbContext.ActiveTasks.FirstOrDefault(ot => ot.DeviceKey == cartScan);

            //If the cart is empty or not found, retrieve the next assigned order to the device
            if (dbCart == null || assOrder == null)
            {
                // With an unknown cart or no task keyed by the label, the next order is requested
                // and written into dev through the ref argument. Codes 1 and 2 get their own
                // messages; any other non-zero code returns an error without changing the result
                // fields here.
                var result = PackHelper.PopulateNextPackOrder(ref dev, dbContext);
                if (result != WebConst.NO_ERROR_RESULT_CODE)
                {
                    if (result == 1)
                    {
                        dev.ResultCode = WebConst.ERROR_DEV_HAS_NO_ASSIGNED_ORDER;
                        dev.ResultDescription = WebConst.ERROR_DEV_HAS_NO_ASSIGNED_ORDER_TEXT;
                    }
                    else if (result == 2)
                    {
                        dev.ResultCode = ErrorCode.OrderHasNoInventory;
                        dev.ResultDescription = "There is an order, however it has no inventory";
                    }
                    return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
                }

                // Scanning the device's own name or key clears the device's assigned cart.
                if (cartScan == dev.Data.Name || cartScan == dev.Data.DeviceKey)
                {
                    dev.Data.AssignedCart = null;
                    dev.Data.AssignedCartId = null;
                    dbContext.SaveChanges();
                }
                else if (dbCart == null)
                {
                    // An unknown label that is not the device's name or key fails, after the next
                    // order has already been requested.
                    dev.ResultCode = WebConst.ERROR_NO_ASSIGNED_PACK_CART;
                    dev.ResultDescription = "This device has no assigned cart.";
                    return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
                }
                else
                {
                    // A known cart with no task is assigned to the device.
                    dev.Data.AssignedCart = cartScan;
                    dev.Data.AssignedCartId = dbCart.Id;
                    dbContext.SaveChanges();
                }

                // The scanned label is copied onto the pack list whatever branch above was taken.
                dev.PackList.CartLabel = cartScan;
            }
            else
            {
                //if the order associated with the cart is assigned to the device, or the cartScan is the device name or device id, return it.
                if (cartScan != dev.Data.Name && cartScan != dev.Data.DeviceKey && assOrder.DeviceKey != dev.Data.DeviceKey)
                {
                    // A cart whose task belongs to another device is rejected unless the label is
                    // this device's own name or key.
                    dev.ResultCode = WebConst.ERROR_CART_ASSIGNED_TO_OTHER_DEVICE;
                    dev.ResultDescription = WebConst.ERROR_CART_ASSIGNED_TO_OTHER_DEVICE_TEXT;
                    return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
                }

                // The pack list is built from the order of the cart's task.
                dev.PackList = PackHelper.PopulatePackOrder(assOrder.OrderHeader, dev.Data, Settings);
            }

            if (dev.PackList.Count > 0)
            {
                // A non-empty pack list returns with its progress, read for the header of the
                // cart's task.
                dev.PackList.Progress = PackHelper.GetPackProgress(dbContext, assOrder.OrderHeader.Id);

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_OK);
            }

            //If the order is empty, remove it from device.
            assOrder.DeviceKey = cartScan;
            // An empty pack list moves on: the task's DeviceKey is set to the label in memory and
            // the next order is requested, with the same code handling as above.
            var resp = PackHelper.PopulateNextPackOrder(ref dev, dbContext);
            if (resp != WebConst.NO_ERROR_RESULT_CODE)
            {
                if (resp == 1)
                {
                    dev.ResultCode = WebConst.ERROR_DEV_HAS_NO_ASSIGNED_ORDER;
                    dev.ResultDescription = WebConst.ERROR_DEV_HAS_NO_ASSIGNED_ORDER_TEXT;
                }
                if (resp == 2)
                {
                    dev.ResultCode = ErrorCode.OrderHasNoInventory;
                    dev.ResultDescription = "There is an order, however it has no inventory";
                }
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_OK);
        }

        /// <summary>
        /// Takes one order out of its batch and assigns it to a token cart by label. It logs the
        /// change, saves order, cart and a new active task, then cancels and deletes the order's
        /// pick lists and marks it in progress. Errors here are wrapped as { d = ... }.
        /// </summary>
        [HttpPost]
        public ActionResult PackOneOrder(SmPackOne packOne)
        {
            var dev = DeviceHelper.ErrorCheckDevice(packOne.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // The order is found by matching BarCode to the posted OrderNumber.
            var order = dbContext.OrderHeaders.FirstOrDefault(o => o.BarCode == packOne.OrderNumber);

            if (order == null)
            {
                var err = new SmPackCart
                {
                    ResultCode = WebConst.ERROR_ORDER_NOT_FOUND,
                    ResultDescription = WebConst.ERROR_ERROR_ORDER_NOT_FOUND_TEXT
                };

                return this.CustomJson(new { d = err }, WebConst.RESULT_TYPE_ERROR);
            }

            //Don't do status checks if it's an admin.
            if (!dev.Data.IsAdmin)
            {
                // A non-admin device must have no assigned cart and no active tasks. The order
                // must be in an allowed status, not already being packed, and have a detail with
                // non-zero quantity. Admin devices skip every one of these checks.
                if (dev.Data.AssignedCart != null)
                {
                    var err = new SmPackCart
                    {
                        ResultCode = WebConst.ERROR_CART_NOT_COMPLETE,
                        ResultDescription = WebConst.ERROR_CART_NOT_COMPLETE_TEXT
                    };
                    return this.CustomJson(new { d = err }, WebConst.RESULT_TYPE_ERROR);
                }
                if (dev.Data.ActiveTasks.Any())
                {
                    var err = new SmPackCart
                    {
                        ResultCode = WebConst.ERROR_DEV_HAS_ASSIGNED_ORDER,
                        ResultDescription = WebConst.ERROR_DEV_HAS_ASSIGNED_ORDER_TEXT
                    };
                    return this.CustomJson(new { d = err }, WebConst.RESULT_TYPE_ERROR);
                }

                var allowedStatus = new[]
                {
                    OrderStatus.Batched,
                    OrderStatus.Dispatched,
                    OrderStatus.New,
                    OrderStatus.InProgress,
                    OrderStatus.Shorted
                };

                if (!allowedStatus.Contains(order.Status))
                {
                    var err = new SmPackCart
                    {
                        ResultCode = WebConst.ERROR_ORDER_STATUS_NOT_ALLOWED,
                        ResultDescription = WebConst.ERROR_ORDER_STATUS_NOT_ALLOWED_TEXT
                    };
                    return this.CustomJson(new { d = err }, WebConst.RESULT_TYPE_ERROR);
                }

                if (order.PackInProgress)
                {
                    var err = new SmPackCart
                    {
                        ResultCode = WebConst.ERROR_ORDER_IN_PROGRESS,
                        ResultDescription = WebConst.ERROR_ORDER_IN_PROGRESS_TEXT
                    };

                    return this.CustomJson(new { d = err }, WebConst.RESULT_TYPE_ERROR);
                }

                // All() is true for an order with no details, so such an order is rejected as
                // having no quantity.
                if (order.OrderDetails.All(od => od.Quantity == 0))
                {
                    var err = new SmPackCart
                    {
                        ResultCode = WebConst.ERROR_ORDER_NO_QTY_AVAILABLE,
                        ResultDescription = WebConst.ERROR_ORDER_NO_QTY_AVAILABLE_TEXT
                    };
                    return this.CustomJson(new { d = err }, WebConst.RESULT_TYPE_ERROR);
                }
            }

            // The history entry is started before the batch is cleared, so it records the old
            // batch name; it is written even if the cart check below fails.
            AddHistoryPackOneRecord(id, order, dev.Data.Name, dev.Data.LastUserName);

            // These changes are in memory only and are saved in the try block once the cart is
            // found.
            order.Batch = null;
            order.Status = OrderStatus.SetAside;

            var tokenCart = dbContext.Carts.Include(c => c.Warehouse).FirstOrDefault(c => c.Label == packOne.CartLabel);

            if (tokenCart == null)
            {
                var error = new SmPackCart
                {
                    ResultCode = WebConst.ERROR_CART_NOT_FOUND,
                    ResultDescription = WebConst.ERROR_CART_NOT_FOUND_TEXT
                };
                return this.CustomJson(new { d = error }, WebConst.RESULT_TYPE_ERROR);
            }

            // The cart is reset and then linked to the order before being saved.
            tokenCart.ResetForUse();
            tokenCart.OrderId = order.Id;

            // The new task is keyed by the cart label; the user id is an empty string when the
            // device's last user name has no account.
            var user = dbContext.Users.FirstOrDefault(u => u.UserName == dev.Data.LastUserName);
            var at = new ActiveTask
            {
                OrderNumber = order.OrderNumber,
                DeviceKey = packOne.CartLabel,
                UserId = user == null ? string.Empty : user.Id
            };

            // Order, cart and the new task are saved in one SaveChanges; any exception returns the
            // generic unknown error.
            try
            {
                dbContext.Orders.Attach(order);
                dbContext.Entry(order).State = EntityState.Modified;
                dbContext.Carts.Attach(tokenCart);
                dbContext.Entry(tokenCart).State = EntityState.Modified;
                dbContext.ActiveTasks.Add(at);
                dbContext.SaveChanges();
            }
            catch (Exception)
            {
                var error = new SmPackCart
                {
                    ResultCode = WebConst.ERROR_UNKNOWN,
                    ResultDescription = WebConst.ERROR_ERROR_UNKNOWN_TEXT
                };
                return this.CustomJson(new { d = error }, WebConst.RESULT_TYPE_ERROR);
            }

            // Cancelling pick lists and marking the order in progress run on two started tasks
            // while the pick lists for this order id are deleted on the request thread.
            var task = new Task(() => OrderHelper.CancelPickLists(order.OrderNumber, site));
            var task2 = new Task(() => OrderHelper.MarkOrderInProgress(order.OrderNumber, site));

            task.Start();
            task2.Start();

            var l = new List<int>();
            l.Add(order.Id);
            OrderHelper.DeletePickLists(site, l);

            // Success returns ResultCode 0 wrapped as { d = ... }.
            var result = new SmPackCart
            {
                ResultCode = 0,
                ResultDescription = WebConst.ERROR_NONE_TEXT
            };

            return this.CustomJson(new {d = result}, WebConst.RESULT_TYPE_OK);
        }

        //Restart for device
        [HttpPost]
        public ActionResult PackRestart(SmCart cart)
        {
            // Resets a device's packing state from a scanned label. A matching task re-retrieves
            // its order. Otherwise pack records are deleted, and the device is either
            // auto-assigned a cart, cleared, moved to a known cart, or refused.
            var dev = DeviceHelper.ErrorCheckDevice(cart.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            var cScan = cart.Label;

            //Check if device is packing an order
            //Check if the order's device has been cleared out already.
            var od =
                dbContext.ActiveTasks.FirstOrDefault(
                    o => (o.DeviceKey == cScan ||
                          (!dev.Data.PickCartWarn && o.DeviceKey == dev.Data.Name ||
                           o.DeviceKey == dev.Data.DeviceKey)) && o.UserId == dev.Data.LastUserId);

            // A task matches when its UserId is the device's last user and its DeviceKey is the
            // scanned label, the device key, or, only when PickCartWarn is off, the device name. A
            // match re-retrieves that order and returns without touching carts.
            if (od != null)
            {
                OrderHelper.QuickRetrieveOrder(site, od.OrderNumber);

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_OK);
            }

            //find if the cart is in the system
            var dbCart = dbContext.Carts.FirstOrDefault(c => c.Label == cScan);

            //If there is no other user, delete the packing details.
            PackHelper.DeletePackbackAndPackbackDetailRecords(dev.Data.LastUserId, site.Id);

            //Auto-Assign pack cart to device if cart is found, and the device has the AutoAssignPackCart setting.
            AutoAssignCartResult res = null;

            // Auto-assignment is tried only for devices with AutoAssignPackCart, by last user name
            // and warehouse.
            if (dev.Data.AutoAssignPackCart)
            {
                res = OrderHelper.AutoAssignPackCart(dev.Data.LastUserName, dev.Data.WarehouseId);
            }

            // After auto-assignment all of the device's tasks are cleared, and the assigned cart
            // becomes the result; LastContainer changes only when the scanned label is a known
            // cart.
            if (res != null)
            {
                //Auto-assigned to the cart. clear all tasks of current device.

                var tasks = dev.Data.ActiveTasks.Select(at => at.Id).ToArray();
                OrderHelper.ClearSpecificActiveTasks(dev.Data, tasks);

                dev.Data.AssignedCart = res.Label;
                dev.Data.AssignedCartId = res.Id;
                dev.Data.LastContainer = dbCart?.Label ?? dev.Data.LastContainer;

                dbContext.Devices.Attach(dev.Data);
                dbContext.Entry(dev.Data).State = EntityState.Modified;

                dbContext.SaveChanges();
            }
            else if (cScan == dev.Data.Name || cScan == dev.Data.DeviceKey)
            {
                // For a scan of the device's own name or key, the oldest active task decides
                // between a clear device and one with tasks but no cart scanned.
                var activeTask = dev.Data.ActiveTasks.OrderBy(at => at.CreateDateTime).FirstOrDefault();

                //This is Single-Order Cart-Pack Device.
                if (activeTask == null) //Device is clear.
                {
                    // A device with no tasks just drops its assigned cart.
                    dev.Data.AssignedCart = null;
                    dev.Data.AssignedCartId = null;
                }
                else //Task are created but cart isn't scanned in yet.
                {
                    //Find the first order to be cancelled. Others will be cancelled by first order.
                    var order = dbContext.ActiveTasks.OrderBy(at => at.CreateDateTime).FirstOrDefault(at => at.UserId == activeTask.UserId);

                    if (order == null) //This shouldn't happen.
                    {
                        dev.ResultCode = WebConst.ERROR_UNKNOWN;
                        dev.ResultDescription = WebConst.ERROR_ERROR_UNKNOWN_TEXT;

                        return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
                    }

                    // The oldest task for that user supplies the cart label. AssignedCart is
                    // cleared and ClearforSingleOrderPack receives only that task and its cart,
                    // which is null when no cart has that label.
                    var orderCart = dbContext.Carts.FirstOrDefault(c => c.Label == order.DeviceKey);
                    dev.Data.AssignedCart = null;
                    dev.Data.AssignedCartId = null;

                    dev.PackList.CartLabel = order.DeviceKey;
                    OrderHelper.ClearforSingleOrderPack(dev.Data, new List<ActiveTask> { order }, orderCart);
                }
            }
            else if (dbCart != null)
            {
                // A known cart label becomes the device's assigned cart and last container, and is
                // saved.
                dev.Data.AssignedCart = cart.Label;
                dev.Data.AssignedCartId = dbCart.Id;

                dev.PackList.CartLabel = cart.Label;

                dev.Data.LastContainer = dbCart.Label;
                dbContext.SaveChanges();
            }
            else
            {
                // A label that is neither a known cart nor the device's own name or key is
                // refused.
                dev.ResultCode = WebConst.ERROR_CART_NOT_FOUND;
                dev.ResultDescription =
                    $"This Pack Cart {cart.Label} is not been setup in the database. Please create cart and then perform a Pack Restart.";

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_OK);
        }

        /// <summary>
        /// Records pick quantities posted for one order detail and marks the detail in progress.
        /// Picks with id -1 are always created, while other picks are changed only for orders with
        /// a non-zero trip number.
        /// </summary>
        [HttpPost]
        public ActionResult PackUpdate(SmPackOrderDetail packOd)
        {
            var dev = DeviceHelper.ErrorCheckDevice(packOd.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            var odId = packOd.OrderDetailId;

            var orderDetail = dbContext.OrderDetails.FirstOrDefault(od => od.Id == odId);

            if (orderDetail == null)
            {
                dev.ResultCode = WebConst.ERROR_ORDER_NOT_FOUND;
                dev.ResultDescription = WebConst.ERROR_ERROR_ORDER_NOT_FOUND_TEXT;

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            //If the order has Lot Control, Require lot numbers to match
            if (orderDetail.LotControl &&
                packOd.OrderLot != orderDetail.LotNumber &&
                packOd.OrderDetailPick.Single().OrderLot != orderDetail.LotNumber)
            {
                // The lot check fails only when both the posted lot and the single pick's lot
                // differ from the detail's lot; e.g. detail L1, request L2 and pick L1 pass.
                // Single() throws unless exactly one pick was posted.
                var err = new SmPackOrderDetail
                {
                    ResultCode = WebConst.ERROR_DATA_MATCHING_ERROR,
                    ResultDescription = WebConst.ERROR_DATA_MATCHING_ERROR_TEXT
                };
                return this.CustomJson(new { d = err }, WebConst.RESULT_TYPE_ERROR);
            }


            // Each posted pick is handled against its own order detail, looked up again by id.
            foreach (var pick in packOd.OrderDetailPick)
            {
                // When an ItemUom row has ItemMasterId equal to the warehouse's ScanUOM, the
                // warehouse UOM text is set from it; this runs once per pick with the same result.
                var itemUom = dbContext.ItemUom.FirstOrDefault(u => u.ItemMasterId == dev.Data.Warehouse.ScanUOM);
                if (itemUom != null)
                    dev.Data.Warehouse.UOM = itemUom.UOM.ToString();

                //Create new OrderDetailPicks
                var ord = dbContext.OrderDetails.FirstOrDefault(d => d.Id == pick.OrderDetailId);

                //Create only -1 items
                if (pick.OrderDetailPickId == -1)
                {
                    // A new pick falls back to the detail's lot when none is posted and records
                    // the device, user and warehouse.
                    var odpick = new OrderDetailPick
                    {
                        OrderLot = pick.OrderLot ?? ord.LotNumber,
                        OrderDetailId = pick.OrderDetailId,
                        Quantity = pick.Quantity,
                        UoM = pick.UoM,
                        Location = pick.Location,
                        SerialNumber = pick.SerialNumber,
                        User = dev.Data.LastUserName,
                        Device = dev.Data.Name,
                        DeviceKey = dev.Data.DeviceKey,
                        Warehouse = dev.Data.Warehouse,
                        WarehouseId = dev.Data.WarehouseId
                    };

                    dbContext.OrderDetailPicks.Add(odpick);
                }
                else //Update existing OrderDetailPicks
                {
                    // Existing pick ids are acted on only for orders with a non-zero trip number:
                    // an unknown id adds a new pick flagged Override, and a known id takes the
                    // posted quantity.
                    var ods = dbContext.OrderDetailPicks.FirstOrDefault(p => p.Id == pick.OrderDetailPickId);

                    if (ord.OrderHeader.TripNumber != 0)
                    {
                        if (ods == null)
                        {
                            var odpick = new OrderDetailPick
                            {
                                OrderLot = pick.OrderLot ?? ord.LotNumber,
                                OrderDetailId = pick.OrderDetailId,
                                Quantity = pick.Quantity,
                                UoM = pick.UoM,
                                Location = pick.Location,
                                SerialNumber = pick.SerialNumber,
                                User = dev.Data.LastUserName,
                                Device = dev.Data.Name,
                                DeviceKey = dev.Data.DeviceKey,
                                Warehouse = dev.Data.Warehouse,
                                Override = true
                        };

                            dbContext.OrderDetailPicks.Add(odpick);
                        }
                        else
                        {
                            ods.Quantity = pick.Quantity;
                        }
                    }
                }
            }

            // The detail is marked in progress and saved with all new and changed picks in one
            // SaveChanges.
            orderDetail.Status = OrderStatus.InProgress;

            dbContext.OrderDetails.Attach(orderDetail);
            dbContext.Entry(orderDetail).State = EntityState.Modified;

            dbContext.SaveChanges();
            return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_OK);
        }

        /// <summary>
        /// Marks a shipping box complete, then logs one history entry per box item on a background
        /// task and flags welding boxes of the same order and box number as complete.
        /// </summary>
        [HttpPost]
        public ActionResult ClosePackedCase(SmClosePackedCase data)
        {
            var dev = DeviceHelper.ErrorCheckDevice(data.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            var sb = dbContext.ShippingBoxes.SingleOrDefault(s => s.Id == data.ShippingBoxId);

            // An unknown box id returns a ServiceFault body rather than the device wrapper.
            if (sb == null)
            {
                var sf = new ServiceFault
                {
                    ErrorCode = ErrorCode.UnableToClosePackedCase,
                    ErrorDescription = "Error occured while attemping to marked packed case as complete"
                };

                return this.CustomJson(sf, WebConst.RESULT_TYPE_ERROR);
            }

            // The status is saved before the message is built, so the box is complete even if a
            // later step fails.
            sb.Status = ShippingBoxStatus.Complete;

            dbContext.ShippingBoxes.Attach(sb);
            dbContext.Entry(sb).State = EntityState.Modified;
            dbContext.SaveChanges();

            // Weight and cube are sums of each item's unit value times its quantity; e.g. 3 units
            // of 2.5 and 1 unit of 4 give 11.5.
            var boxComplete = new PackingBoxComplete
            {
                OrderNumber = sb.OrderHeader.OrderNumber,
                BoxNumber = sb.BoxNumber,
                Label = sb.Label,
                ShippingLocation = dev.Data.Location?.Name,
                User = sb.User,
                Device = sb.Device,
                HostId = sb.OrderHeader.ExternalId,
                Weight = sb.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemWeight * sbi.Quantity),
                Cube = sb.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemCube * sbi.Quantity),
                Items = sb.ShippingBoxItems.Select(sbi => new PackingBoxItem
                {
                    HostId = sbi.OrderDetail.HostId,
                    LineNumber = sbi.OrderDetail.LineNumber,
                    ItemNumber = sbi.OrderDetail.ItemMaster.ItemNumber,
                    LotNumber = sbi.LotNumber,
                    SerialNumber = sbi.SerialNumber,
                    Quantity = sbi.Quantity,
                    UOM = sbi.UOM,
                }).ToList()
            };

            // All item entries are added and then saved in one SaveChanges; the batch name is
            // empty when the order or its batch is missing.
            Task.Factory.StartNew(() =>
            {
                using (var context = new DataContext(site.ConnectionString))
                {
                    var order = context.OrderHeaders.FirstOrDefault(o => o.OrderNumber == boxComplete.OrderNumber);

                    foreach (var boxItem in boxComplete.Items)
                    {
                        var record = new HistoryLog
                        {
                            OrderNumber = boxComplete.OrderNumber,
                            BoxLabel = boxComplete.Label,
                            Location1 = boxComplete.ShippingLocation,
                            Device = boxComplete.Device,
                            Batch = order != null && order.Batch != null ? order.Batch.Name : "",
                            User = boxComplete.User,
                            Type = HistoryLogRecordType.PackingBoxComplete,
                            ItemNumber = boxItem.ItemNumber,
                            Lot = boxItem.LotNumber,
                            Serial = boxItem.SerialNumber,
                            Qty1 = boxItem.Quantity.ToString(),
                            UOM = boxItem.UOM.ToUOMString(),
                            RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            Attributes = order.ExternalId,
                            CustomField1 = sb.OrderHeader.CustomField1,
                            CustomField2 = sb.OrderHeader.CustomField2,
                            CustomField3 = sb.OrderHeader.CustomField3,
                            CustomField4 = sb.OrderHeader.CustomField4,
                            CustomField5 = sb.OrderHeader.CustomField5 == null ? "" : DateTimeHelper.ConvertToTimeZone((DateTime)sb.OrderHeader.CustomField5, Settings).ToString(),
                        };
                        context.HistoryLogs.Add(record);
                    }
                    context.SaveChanges();
                }
            });

            //Check WeldingBox for the same box. Update if exists
            var weldingCheck = dbContext.WeldingBoxes.Where(w => w.OrderNumber == sb.OrderHeader.OrderNumber).ToList();

            // Welding boxes for the same order number are matched by box number, and each match is
            // saved as it is updated.
            foreach (var item in weldingCheck)
            {
                var shippingbox = dbContext.ShippingBoxes.FirstOrDefault(s => s.Id == item.ShippingBoxId);
                if (shippingbox.BoxNumber == sb.BoxNumber)
                {
                    item.IsComplete = true;

                    dbContext.WeldingBoxes.Attach(item);
                    dbContext.Entry(item).State = EntityState.Modified;

                    dbContext.SaveChanges();
                }
            }

            return this.CustomJson(new { id = 1 }, WebConst.RESULT_TYPE_OK);
        }

        /// <summary>
        /// Finishes packing for a known cart label: every active task of the device is marked
        /// packed and the device's assigned cart is cleared. The posted label only has to exist as
        /// a cart; it is not compared with the device's assigned cart.
        /// </summary>
        [HttpPost]
        public ActionResult PackComplete(SmCart cart)
        {
            var dev = DeviceHelper.ErrorCheckDevice(cart.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            //find if the cart is in the system
            var dbCart = dbContext.Carts.FirstOrDefault(c => c.Label == cart.Label);

            //find the orders assigned to the device
            var asOrder = dev.Data.ActiveTasks.ToList();

            // Each task gets Sequence 0, the device key in Device and "packed" as DeviceKey; the
            // device is saved even when it had no tasks, and an error is returned afterwards in
            // that case.
            if (dbCart != null)
            {
                foreach (var od in asOrder)
                {
                    od.Sequence = 0;
                    od.Device = dev.Data.DeviceKey;
                    od.DeviceKey = "packed";

                    dbContext.ActiveTasks.Attach(od);
                    dbContext.Entry(od).State = EntityState.Modified;
                }

                dev.Data.AssignedCart = null;
                dev.Data.AssignedCartId = null;

                dbContext.Devices.Attach(dev.Data);
                dbContext.Entry(dev.Data).State = EntityState.Modified;
                dbContext.SaveChanges();

                if (asOrder.Any())
                {
                    return this.CustomJson(new { id = 1 }, WebConst.RESULT_TYPE_OK);
                }

                dev.ResultCode = WebConst.ERROR_DEV_HAS_NO_ASSIGNED_ORDER;
                dev.ResultDescription =
                    $"{dev.Data.Name} has no assigned order for cart {cart.Label}. Unable to process Pack Complete command.";

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // An unknown cart label changes nothing.
            dev.ResultCode = WebConst.ERROR_NO_ASSIGNED_PACK_CART;
            dev.ResultDescription =
                $"{cart.Label} is not been setup in the database for device {dev.Data.Name}. Please create cart {cart.Label} for device {dev.Data.Name} then perform a Pack Complete.";

            return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
        }

        [HttpPost]
        public ActionResult AddPackingBox(SmPackingBox data)
        {
            var dev = DeviceHelper.ErrorCheckDevice(data.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // The new box number is one more than the highest existing number for the order, or 1
            // for the first box; e.g. boxes 1, 2 and 4 give 5.
            var lastBoxNumber = 1;

            var lastBox = dbContext.ShippingBoxes.Where(box => box.OrderHeaderId == data.OrderHeaderId).OrderByDescending(box => box.BoxNumber);
            if (lastBox.Any())
            {
                lastBoxNumber = lastBox.FirstOrDefault().BoxNumber + 1;
            }

            // The label is the posted order number, a dash and the box number; Device holds the
            // device key.
            var sb = new ShippingBox
            {
                OrderHeaderId = data.OrderHeaderId,
                Label = $"{data.OrderNumber}-{lastBoxNumber}",
                BoxNumber = lastBoxNumber,
                Device = dev.Data.DeviceKey,
                DateTime1 = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                WarehouseId = dev.Data.WarehouseId,
            };

            // Saving first gives the box its Id, which the message and the reply carry.
            dbContext.ShippingBoxes.Add(sb);
            dbContext.SaveChanges();

            var boxAdded = new PackingBoxAdded
            {
                ShippingBoxId = sb.Id,
                OrderNumber = data.OrderNumber,
                BoxNumber = lastBoxNumber,
                Label = sb.Label,
                ShippingLocation = dev.Data.Location?.Name,
                Device = sb.Device,
                User = sb.User,
            };
            // The header is loaded on the request thread so the history task can copy its custom
            // fields.
            var oh = dbContext.OrderHeaders.FirstOrDefault(o => o.Id == data.OrderHeaderId);

            Task.Factory.StartNew(() =>
            {
                using (var context = new DataContext(site.ConnectionString))
                {
                    var record = new HistoryLog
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
                        CustomField5 = oh.CustomField5 == null ? "" : DateTimeHelper.ConvertToTimeZone((DateTime)oh.CustomField5, Settings).ToString(),
                    };
                    context.HistoryLogs.Add(record);
                    context.SaveChanges();
                }
            });

            // The reply carries the new box's id.
            return this.CustomJson(new { d = sb.Id }, WebConst.RESULT_TYPE_OK);
        }

        [HttpPost]
        public ActionResult RemovePackboxAndItems(SmPackingBoxRemove data)
        {
            var dev = DeviceHelper.ErrorCheckDevice(data.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // The box is found by posted id, or else any open box whose Device equals the posted
            // device id; when neither exists nothing is removed and OK is still returned.
            var sb = dbContext.ShippingBoxes.FirstOrDefault(sb2 => sb2.Id == data.ShippingBoxId) ?? dbContext.ShippingBoxes.FirstOrDefault(sb2 => sb2.Status == ShippingBoxStatus.Open && sb2.Device == data.DeviceId);

            // A failed delete is reported as the pack-box remove error instead of throwing.
            try
            {
                if (sb != null)
                {
                    dbContext.ShippingBoxes.Remove(sb);
                    dbContext.SaveChanges();
                }
            }
            catch (Exception)
            {
                dev.ResultCode = WebConst.ERROR_PACK_BOX_REMOVE;
                dev.ResultDescription = WebConst.ERROR_PACK_BOX_REMOVE_TEXT;

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_OK);
        }

        #endregion

        #region Cycle Count

        /// <summary>
        /// Applies a counted quantity for an item at a location. A differing or missing record is
        /// either added as a new inventory record or, when one exists, corrected through location
        /// and stock messages. The reply carries the number of rows saved.
        /// </summary>
        [HttpPost]
        public ActionResult CountUpdate(SmCountUpdate data)
        {
            //Find the device
            var dev = DeviceHelper.ErrorCheckDevice(data.DeviceId, dbContext, site.Id);

            if (dev.Id == 0)
            {
                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // The location is matched by exact name, and the item through an alias value.
            var location = dbContext.Locations.FirstOrDefault(l => l.Name == data.Location);

            if (location == null)
            {
                dev.ResultCode = WebConst.ERROR_COUNT_UPDATE_PROCESSING;
                dev.ResultDescription = WebConst.ERROR_SCAN_VALIDATION_ERROR_TEXT;

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            var item = dbContext.ItemAliases.FirstOrDefault(i => i.Value == data.Item)?.ItemMaster;

            if (item == null)
            {
                dev.ResultCode = WebConst.ERROR_COUNT_UPDATE_PROCESSING;
                dev.ResultDescription = WebConst.ERROR_SCAN_VALIDATION_ERROR_TEXT;

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // Disabled products are refused before any inventory is read.
            if (productDisabledCheck(item))
            {
                dev.ResultCode = ErrorCode.ProductDisabled;
                dev.ResultDescription = "Product is disabled";

                return this.CustomJson(dev.ToStockPointsGaHd(), WebConst.RESULT_TYPE_ERROR);
            }

            // Case items are converted to units; e.g. 3 cases of 12 become 36.
            var quan = item.UOM == UOM.Case ? data.Quantity * item.CaseQuantity : data.Quantity;
            var inv = Core.GetInventory(item.Id, location.Id);

            int recCount = 0;

            // A record already holding the counted quantity needs no change, and recCount stays 0.
            if (inv == null || quan != inv.Quantity)
            {
                // With CreateInventoryRecordOnCount a new Available record is added with the
                // counted quantity, even when a differing record already exists.
                if (dev.Data.CreateInventoryRecordOnCount)
                {
                    var newinv = new Inventory
                    {
                        Quantity = quan,
                        Attributes = data.Attributes,
                        Status = Inventory.StatusCode.Available,
                        LocationId = location.Id,
                        LotNumber = data.LotNumber,
                        Device = dev.Data.DeviceKey,
                        ItemMasterId = item.Id,
                        CreatedByUser = dev.Data.LastUserName,
                        VerifiedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                    };

                    dbContext.Inventories.Add(newinv);

                    inv = newinv;

                    // recCount is the number of rows that save wrote, and the history entry uses
                    // the new record's id.
                    recCount = dbContext.SaveChanges();

                    AddHistoryCycleCountAddRecord(quan, dev.Data.LastUserName, dev.Data.Name, data.Location, item.ItemNumber, inv.Id);
                }
                else if (inv != null)
                {
                    // Without creation, only an existing record is corrected; with no record and
                    // no creation nothing is written.
                    using (var context = new DataContext(site.ConnectionString))
                    {
                        CommonHelper.ResetDbId(inv);

                        // The Change message carries the old quantity and the counted one;
                        // OrderHeaderId is set from the record's location id.
                        var lm = new LocationMessage
                        {
                            Id = inv.Id,
                            Action = LocationAction.Change,
                            Quantity = inv.Quantity,
                            QuantityAfter = quan,
                            User = dev.Data.LastUserName,
                            Device = dev.Data.Name,
                            ItemMaster = item,
                            Item = item.ItemNumber,
                            Location = location,
                            LocationType = Location.LocTypeCode.CycleCount,
                            OrderHeaderId = inv.LocationId,
                            LotNumber = data.LotNumber,
                            InventoryStatusCode = inv.Status
                        };
                        lm.PostToQueue(context, site.ParticipantName);

                        // The stock message gets the direction and size of the difference; e.g. a
                        // record of 40 counted as 36 gives Subtract 4. Equal values cannot reach
                        // here.
                        var action = inv.Quantity > quan
                            ? StockAction.Subtract
                            : StockAction.Add;
                        var qty = inv.Quantity > quan
                            ? inv.Quantity - quan
                            : quan - inv.Quantity;

                        var sm = new StockMessage
                        {
                            Action = action,
                            ItemMaster = item,
                            Quantity = qty,
                            Location = location,
                            User = dev.Data.LastUserName,
                        };
                        sm.PostToQueue(context, site.ParticipantName);
                        sm.CreateHistoryLogRecord(context);

                        // The record takes the counted quantity, device, verified date and user,
                        // and is saved through the second context, whose row count is added to
                        // recCount.
                        inv.Quantity = quan;
                        inv.Device = dev.Data.DeviceKey;
                        inv.VerifiedDate = DateTimeHelper.ConvertToTimeZone(site, DateTime.UtcNow);
                        inv.VerifiedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);
                        inv.VerifiedUser = dev.Data.LastUserName;

                        CommonHelper.ResetDbId(lm);
                        CommonHelper.ResetDbId(sm);
                        CommonHelper.ResetDbId(inv);

                        recCount += context.SaveChanges();
                    }
                }
            }

            //Can't do async, need to return record data
            CommonHelper.PostToLf1Service(dev.Data.Name, WebConst.HUB_CYCLE_COUNT_PROCESSING, site.ShortName);


            // The reply is the row count; 0 means nothing was written.
            return this.CustomJson(new { d = recCount }, WebConst.RESULT_TYPE_OK);
        }

        private void AddHistoryCycleCountAddRecord(int quan, string currentUser, string device, string cartLocName, string itemNumber, int invId)
        {
            // Runs synchronously, unlike the other history writes here, and stores the inventory
            // id as text in Attributes.
            using (var context = new DataContext(site.ConnectionString))
            {
                var record = new HistoryLog
                {
                    Qty1 = quan.ToString(),
                    User = currentUser,
                    Device = device,
                    RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                    Type = HistoryLogRecordType.CycleCountAdd,
                    Location1 = cartLocName,
                    ItemNumber = itemNumber,
                    Attributes = invId.ToString(),
                };
                context.HistoryLogs.Add(record);
                context.SaveChanges();
            }
        }

        #endregion

        #region Tokens

        private bool IsTokenCartInUse(string cartLabel)
        {
            // Counts orders whose TrackingNumber equals the cart label and whose status is not
            // Loaded; any such order makes the cart count as in use.
            var count = dbContext.Orders
                .Count(o => o.TrackingNumber == cartLabel && o.Status != OrderStatus.Loaded);

            return count > 0;
        }

        #endregion
    }
}
