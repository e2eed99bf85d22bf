/*
 * Handles three tablet web-service requests: user login, cart initialization, and checking an
 * order before it joins a batch. Login and ValidateBatchOrder verify the calling device first,
 * while GetCartCompartments queries compartments before its device check. Login finds the user by
 * passkey (falling back to HostService), records the user and app version on the device, then
 * builds an SmUser from the user's group, request-scoped AppSettings, controller Settings and
 * license checks. GetCartCompartments returns a cart type's compartments plus an open batch the
 * device can resume, and ValidateBatchOrder runs ordered rejection checks on an order number.
 * Every response is JSON sent with AllowGet.
 */
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ServiceModels;
using TabletDirector.Services;
using System.Data.SqlClient;
using System;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        // *************************************************************************
        // / Login
        // *************************************************************************
        public ActionResult Login(string passkey, string deviceKey, string macAddr, string version, string build)
        {
            // Check device Status and if it is new check for licenses
            ErrorCheck<Device> devStatus = VerifyDevice(deviceKey, macAddr);
            // A failed device check ends login before any user lookup or device change.
            if (devStatus.HasError)
            {
                return Json(JsonResponse.Error(devStatus.ErrorMessage), JsonRequestBehavior.AllowGet);
            }

            // Loads the device by id from Db, so the field changes below are written by this
            // context's Db.SaveChanges.
            Device dev = Db.Devices.Find(devStatus.Data.Id);

            // Lookup User by passkey
            User user = Db.Users.Where(u => u.Passkey.ToLower() == passkey.ToLower()).Take(1).FirstOrDefault();

            // The passkey lookup lowercases both sides, so "AB12" matches "ab12"; with no local
            // match the host is asked, and a null from it ends login with "Invalid Passkey".
            if (user == null)
            {
                user = HostService.DownloadUser(passkey);
                if (user == null)
                    return Json(JsonResponse.Error("Invalid Passkey"), JsonRequestBehavior.AllowGet);
            }
            

            // Build response
            var smUser = new SmUser
            {
                UserId = user.Id,
                UserName = user.UserName,
            };
            // A user without a group is rejected here, before the device is modified, so nothing
            // is saved for that attempt.
            Group userGroup = user.Group;
            if (userGroup == null)
                return Json(JsonResponse.Error("User not assigned to a group"), JsonRequestBehavior.AllowGet);

            // The device is saved before the settings below are read, so the new last user name
            // and version stay recorded even if building the response fails later.
            dev.LastUserName = user.UserName;
            string[] vparts = version.Split('.');
            dev.AppVersionMajor = Int32.Parse(vparts[0]);
            dev.AppVersionMinor = Int32.Parse(vparts[1]);
            if (vparts.Length == 3)
            {
                dev.AppVersionBuild = Int32.Parse(vparts[2]);
            }

            Db.SaveChanges();

            // AppSettings comes from the request's Items dictionary, and its regex and lot/serial
            // values are read unguarded below.
            AppSettings appSettings = (AppSettings)HttpContext.Items["settings"];

            smUser.VendorId = userGroup.VendorId;
            // IsStandAlone is set only when a Site is stored in the request items; otherwise it
            // keeps SmUser's default.
            if (Request.RequestContext.HttpContext.Items["site"] != null)
                smUser.IsStandAlone = ((Site)Request.RequestContext.HttpContext.Items["site"]).IsStandalone;
            smUser.VerifyLocation = userGroup.VerifyLocation;
            smUser.VerifyItem = userGroup.VerifyItem;
            smUser.VerifyQuantity = userGroup.VerifyQuantity;
            smUser.VerifyCartCompartment = userGroup.VerifyCartCompartment;
            smUser.AutoNextPick = userGroup.AutoNextPick;
            smUser.AutoNextRestock = userGroup.AutoNextReplenishment;
            smUser.AllowOverPick = userGroup.AllowOverPick;
            smUser.DoCartPicking = userGroup.DoCartPicking;
            smUser.AllowVerifyAll = userGroup.AllowVerifyAll;
            smUser.AutoCompleteOnVerify = userGroup.AutoCompleteOnVerify;
            smUser.EnterPickOrder = userGroup.EnterPickOrder;
            smUser.BatchPicksBeforePuts = userGroup.BatchPicksBeforePuts;
            smUser.ForceVerifyItemScan = userGroup.ForceVerifyItemScan;
            smUser.ForceVerifyLotScan = userGroup.ForceVerifyLotScan;
            smUser.HideExpectedReceiveQuantity = userGroup.HideExpectedReceiveQuantity;
            smUser.SlottingDefaultQuantity = userGroup.SlottingDefaultQuantity;
            smUser.ForceReceiveItemScan = userGroup.ForceReceiveItemScan;
            smUser.ReceiveToStorage = userGroup.ReceiveToStorage;
            smUser.VerifyPutawayItem = userGroup.VerifyPutawayItem;
            smUser.AllowSlottingPut = userGroup.AllowSlottingPut;
            smUser.AllowSlottingPull = userGroup.AllowSlottingPull;
            smUser.AllowSlottingMove = userGroup.AllowSlottingMove;
            smUser.HideCycleCountQuantity = userGroup.HideCycleCountQuantity;
            smUser.CompleteOnPackAll = userGroup.CompleteOnPackAll;
            smUser.PackingCloseAll = userGroup.PackingCloseAll;
            // Inventory quantity tracking and reporting come from InventoryService, not from the
            // group.
            smUser.TrackInventoryQuantity = InventoryService.IsQuantityTracked();
            smUser.ReportInventoryQuantity = InventoryService.IsQuantityReported();
            smUser.AllowPickLocationOverride = userGroup.AllowPickLocationOverride;
            smUser.AllowBatchPickSkip = userGroup.AllowBatchPickSkip;
            smUser.PickShowInventoryReturn = userGroup.PickShowInventoryReturn;
            smUser.RequirePoNumber = userGroup.RequirePONumber;
            smUser.ScanCycleCount = userGroup.ScanCycleCount;
            smUser.ShowNotes = userGroup.ShowNotes;
            smUser.ForceShowNotes = userGroup.ForceShowNotes;
            smUser.SwapDescriptionNotes = userGroup.SwapDescriptionNotes;
            smUser.SwipeVsScan = userGroup.SwipeVsScan;
            // Lot/serial recording requirements are application-wide settings shared by every
            // group.
            smUser.RequireLotSerialPick = appSettings.RecordLotSerialAtPick;
            smUser.RequireLotSerialPack = appSettings.RecordLotSerialAtPack;
            smUser.RequireLotSerialReceive = appSettings.RecordLotSerialAtReceive;
            smUser.ScanItemForPacking = userGroup.ScanItemPacking;
            smUser.AllowStagingSinglePick = userGroup.AllowStageSinglePick;
            smUser.AllowStagingBatchPick = userGroup.AllowStageBatchPick;
            smUser.AllowStagingPacking = userGroup.AllowStagePacking;
            smUser.RecordLPN = userGroup.RecordLPNOnVerify;
            smUser.ConvertToEaches = userGroup.AllowConvertToEaches;
            smUser.EnableItemRegex = appSettings.EnableItemRegex;
            smUser.AllowStagingPrePacking = userGroup.AllowStagePrePacking;
            // The full ColorConfigs table is loaded and sent with each login.
            smUser.Colors = Db.ColorConfigs.ToList();
            smUser.ShowWeightCalcButton = userGroup.ShowWeightCalcButton;
            smUser.CartTypeSelection = userGroup.CartTypeSelection;
            smUser.SingleQtyPut = userGroup.SingleQtyPut;

            // Process Activated Features
            smUser.EnableSinglePick = userGroup.EnableSinglePick && LicenseService.IsFeatureEnabled(LicenseFeature.AppSinglePick);
            // A feature is on only when the group enables it and the license has the matching
            // feature; e.g. a group with EnableBatchPick true but AppBatchPick unlicensed gets
            // false.
            smUser.EnableBatchPick = userGroup.EnableBatchPick && LicenseService.IsFeatureEnabled(LicenseFeature.AppBatchPick);
            smUser.EnableBatchBuild = userGroup.EnableBatchBuild && LicenseService.IsFeatureEnabled(LicenseFeature.AppBatchBuild);
            smUser.EnableCycleCount = userGroup.EnableCycleCount && LicenseService.IsFeatureEnabled(LicenseFeature.AppCycleCount);
            smUser.EnablePacking = userGroup.EnablePacking && LicenseService.IsFeatureEnabled(LicenseFeature.AppPacking);
            smUser.EnableReceiving = userGroup.EnableReceiving && LicenseService.IsFeatureEnabled(LicenseFeature.AppReceiving);
            smUser.EnablePrePick = userGroup.EnablePrePick && LicenseService.IsFeatureEnabled(LicenseFeature.AppPrePick);
            smUser.EnableVerify = userGroup.EnableVerify && LicenseService.IsFeatureEnabled(LicenseFeature.AppVerify);
            // Slotting is gated by the AppManageInventory license feature.
            smUser.EnableSlotting = userGroup.EnableSlotting && LicenseService.IsFeatureEnabled(LicenseFeature.AppManageInventory);
            smUser.EnablePutaway = userGroup.EnablePutaway && LicenseService.IsFeatureEnabled(LicenseFeature.AppPutaway);
            // Restock depends only on the group's EnableReplenishment; no license check applies.
            smUser.EnableRestock = userGroup.EnableReplenishment;
            // Chaos verify is gated by the PackOne license feature.
            smUser.EnableChaos = userGroup.EnableChaosVerify && LicenseService.IsFeatureEnabled(LicenseFeature.PackOne);
            // AllowCases comes from the controller's Settings, not from appSettings or the group.
            smUser.AllowCases = this.Settings.MultipleUOM;

            // Barcode Regex Settings
            // The Vendor takes priority, if exists for the group
            if (userGroup.Vendor != null)
            {
                // All five patterns come from the vendor together, with no per-field fallback to
                // appSettings.
                smUser.CartRegex = userGroup.Vendor.CartRegex;
                smUser.LotRegex = userGroup.Vendor.LotRegex;
                smUser.ItemRegex = userGroup.Vendor.ItemRegex;
                smUser.LocationRegex = userGroup.Vendor.LocationRegex;
                smUser.DateRegex = userGroup.Vendor.DateRegex;
            }
            else
            {
                // Groups without a vendor use the application-wide patterns.
                smUser.CartRegex = appSettings.CartRegex;
                smUser.LotRegex = appSettings.LotRegex;
                smUser.ItemRegex = appSettings.ItemRegex;
                smUser.LocationRegex = appSettings.LocationRegex;
                smUser.DateRegex = appSettings.DateRegex;
            }

            // Tablet Director Tablet App Version
            var currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Packs the server version into one integer: 2.5.3 gives 2,000,000 + 50,000 + 300 =
            // 2,050,300; the revision part is not included.
            smUser.TabletDirectorVersion = currentVersion.Major * 1000000 + currentVersion.Minor * 10000 + currentVersion.Build * 100;
            return Json(smUser, JsonRequestBehavior.AllowGet);
        }



        // *************************************************************************
        // / TabletApp Init service
        // *************************************************************************
        public ActionResult GetCartCompartments(String deviceKey, String macAddr, String cartTypeName)
        {
            // The compartment query runs before the device check and matches the cart type by
            // name; the projection to SmCartCompartment happens inside the query.
            var craftCompartmentList = Db.CartCompartments
                .Where(cc => cc.CartType.Name == cartTypeName)
                .Select(cc => new SmCartCompartment
                {
                    CompartmentId = cc.Id,
                    CompartmentName = cc.CompartmentName,
                    Row = cc.RowIdx,
                    Column = cc.ColIdx
                })
                .ToList();

            // On a failed device check the already loaded compartment list is discarded and only
            // the error is returned.
            ErrorCheck<Device> devStatus = VerifyDevice(deviceKey, macAddr);
            if (devStatus.HasError)
            {
                return Json(JsonResponse.Error(devStatus.ErrorMessage), JsonRequestBehavior.AllowGet);
            }
            // The device is used as returned by VerifyDevice, since only its Id is read here.
            Device dev = devStatus.Data;

            // Does the device have an open batch to be resumed; first by
            // sequence if more than one.
            Expression<Func<OrderDetail, bool>> orderDetailFilter =
                od => OrderDetailStatus.Complete != od.Status &&
                OrderDetailStatus.Packed != od.Status &&
                dev.Id == od.Device.Id;

            // Picks the first batch by Sequence, then Name, that is not Closed, whose every order
            // detail has a PickLocation, and that has at least one detail for this device that is
            // neither Complete nor Packed. orderDetailFilter is an expression, applied through
            // AsQueryable, so Entity Framework can translate it inside the nested query. A batch
            // with no order headers fails the Any test and is never chosen.
            Batch OpenBatch = Db.Batches
                .Include(b => b.OrderHeaders)
                .Include(b => b.OrderHeaders.Select(oh => oh.OrderDetails))
                .OrderBy(b => b.Sequence)
                .ThenBy(b => b.Name)
                .Where(b => BatchStatus.Closed !=  b.Status &&
                       b.OrderHeaders.All(oh => oh.OrderDetails.All(od => od.PickLocation != null)) &&
                      b.OrderHeaders.Any(oh => oh.OrderDetails.AsQueryable().Any(orderDetailFilter)))
                .FirstOrDefault();

            // Without an open batch, BatchId keeps SmBatchInit's default.
            var smBatchInit = new SmBatchInit();
            if (OpenBatch != null)
            {
                smBatchInit.BatchId = OpenBatch.Id;
            }

            smBatchInit.Compartments = craftCompartmentList;

            // An empty compartment list is an error even when an open batch was found.
            if (smBatchInit.Compartments.Count == 0)
            {
                return Json(JsonResponse.Error("No Compartments found for type: " + cartTypeName), JsonRequestBehavior.AllowGet);
            }

            return Json(smBatchInit, JsonRequestBehavior.AllowGet);
        }


        // *************************************************************************
        // / Validation
        // *************************************************************************
        public ActionResult ValidateBatchOrder(string deviceKey, string macAddr, string orderNumber, string currentPickZone)
        {
            ErrorCheck<Device> devStatus = VerifyDevice(deviceKey, macAddr);
            if (devStatus.HasError)
            {
                return Json(JsonResponse.Error(devStatus.ErrorMessage), JsonRequestBehavior.AllowGet);
            }

            // In ShipStation mode the scanned number is converted first; the lookup and all
            // messages below use the converted number.
            if (this.Settings.IsShipStation)
            {
                orderNumber = ShipStationConvert(orderNumber);
            }

            // Looks up the order by exact OrderNumber.
            OrderHeader order = Db.OrderHeaders.FirstOrDefault(o => o.OrderNumber == orderNumber);

            // Fill pick zone name from the order's area if not set
            if (order != null && String.IsNullOrEmpty(order.PickZoneName))
            {
                // Only an order found locally gets its empty pick zone filled, from its Area name
                // or "". Downloaded orders skip this step, and this method does not call
                // SaveChanges.
                order.PickZoneName = (order.Area != null) ? order.Area.Name : "";
            }

            // The result starts invalid; each failed check below returns it with only
            // StatusMessage set.
            var result = new SmBatchOrderValidation
            {
                OrderHeaderId = null,
                PickZone = null,
                IsValid = false,
                StatusMessage = ""
            };

            if (order == null)
            {
                // An order missing locally is fetched from the host; a null from it is reported as
                // not valid.
                order = HostService.DownloadOrder(orderNumber);
                if (order == null)
                {
                    result.StatusMessage = "[" + orderNumber + "] is not a valid order";
                    return Json(result, JsonRequestBehavior.AllowGet);
                }
            }
            // The checks run in a fixed order, so an order that is both complete and batched
            // reports only "already complete".
            if (order.OrderStatus == OrderStatus.Complete)
            {
                result.StatusMessage = "[" + orderNumber + "] is already complete";
                return Json(result, JsonRequestBehavior.AllowGet);
            }

            // Any order already assigned to a batch is rejected, with that batch's name in the
            // message.
            if(order.BatchId != null)
            {
                result.StatusMessage = string.Format("[{0}] already belongs to batch [{1}]", orderNumber, order.Batch.Name);
                return Json(result, JsonRequestBehavior.AllowGet);
            }

            // The zone check applies only when the tablet passes a zone, and compares exactly;
            // e.g. currentPickZone "A" rejects an order whose zone is "a" or "".
            if (!string.IsNullOrWhiteSpace(currentPickZone) && currentPickZone != order.PickZoneName)
            {
                result.StatusMessage = "Can only choose orders with Pick Zone: " + currentPickZone;
                return Json(result, JsonRequestBehavior.AllowGet);
            }

            // Orders flagged SinglePickOnly are never accepted into a batch.
            if (order.OrderPickMethod == OrderPickMethod.SinglePickOnly)
            {
                result.StatusMessage = "This order is marked for Single Pick only.  Cannot add to batch.";
                return Json(result, JsonRequestBehavior.AllowGet);
            }

            // On success the tablet receives the order's id and pick zone, the zone it uses for
            // currentPickZone on later scans.
            result.OrderHeaderId = order.Id;
            result.PickZone = order.PickZoneName;
            result.IsValid = true;
            result.StatusMessage = "Order is Valid";
            return Json(result, JsonRequestBehavior.AllowGet);
        }

    }
}
