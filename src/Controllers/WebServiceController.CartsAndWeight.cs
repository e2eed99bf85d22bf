/*
 * Serves handheld devices: clearing a device's active pick lines, recording a cart or shipping box
 * at a staging location, totalling the weight of a cart's open picks, and forwarding a weight to
 * the host. The constructor first picks the Site from the request host name, opens the
 * controller's DataContext on that site's connection string, loads the first AppSettings row and
 * makes sure per-host lock objects exist. DropCart and SendOrderWeightTrigger check the device
 * through VerifyDevice, GetOrderWeight only when both key and address are given, and
 * ResetActiveLines by key alone. History logs are written on new threads with their own
 * DataContext, so the response does not wait for them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Web.Mvc;
using EntityFramework.Extensions;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ServiceModels;
using TabletDirector.Services;
using ItemMaster = TabletDirector.Models.DatabaseModels.ItemMaster;
using OrderDetail = TabletDirector.Models.DatabaseModels.OrderDetail;
using ShippingBox = TabletDirector.Models.DatabaseModels.ShippingBox;
using OrderDetailPick = TabletDirector.Models.DatabaseModels.OrderDetailPick;
using OrderHeader = TabletDirector.Models.DatabaseModels.OrderHeader;
using HistoryLog = TabletDirector.Models.DatabaseModels.HistoryLog;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        [HttpPost]
        public ActionResult ResetActiveLines(string deviceKey, string macAddr)
        {
            // The device is found by its key alone; an unknown key returns error code 1 and
            // changes nothing.
            var dev = Db.Devices.FirstOrDefault(d => d.DeviceKey == deviceKey);
            if (dev == null) return Json(new JsonResponse { ErrorCode = 1, Message = "Invalid device" });
            // A set-based update through EntityFramework.Extensions that clears PickActive on
            // every active line assigned to this device, in one statement.
            Db.OrderDetails.Where(od => od.DeviceId == dev.Id && od.PickActive).Update(od => new OrderDetail() { PickActive = false });
            Db.SaveChanges();

            return Json(new JsonResponse { ErrorCode = 0, Message = "Success" });
        }

        /// <summary>
        /// isPacking chooses what the scanned label is: false matches carts, true matches shipping
        /// boxes.
        /// </summary>
        public ActionResult DropCart(string stageItemScan, string scan, string deviceKey, string macAddr, bool isPacking = false)
        {
            var errorCheck = VerifyDevice(deviceKey, macAddr);
            if (errorCheck.HasError)
            {
                return Json(JsonResponse.Error(errorCheck.ErrorMessage), JsonRequestBehavior.AllowGet);
            }

            var stageItem = new StageItem();
            var dev = errorCheck.Data;
            stageItem.Device = dev.Name;
            stageItem.User = dev.LastUserName;
            stageItem.LocationScan = scan;
            List<string> cc = new List<string>();
            List<string> batches = new List<string>();
            if (!isPacking)
            {
                // Both sides are upper-cased so the label match ignores case; every cart with that
                // label is moved, not just one.
                var carts = Db.Carts.Where(c => c.Label.ToUpper() == stageItemScan.ToUpper()).ToList();
                if (carts.Any())
                {
                    List<OrderDetail> odList = new List<OrderDetail>();
                    foreach (var cart in carts)
                    {
                        odList.AddRange(cart.CurrentCartOrderDetails);
                        // The new location is set on tracked carts and stored by the SaveChanges
                        // below, before the host is told.
                        cart.StagingLocation = scan;
                    }
                    Db.SaveChanges();

                    // Order numbers are made distinct across the lines of all matched carts, so
                    // two lines of one order give one number.
                    cc.AddRange(odList.Select(orderDetail => orderDetail.OrderHeader.OrderNumber).Distinct());
                    stageItem.OrderNumbers = cc;
                    stageItem.CartLabel = stageItemScan;
                    // Only orders that have a batch add a name; the names go into the history
                    // log's Batch field.
                    var var = odList.Select(d => d.OrderHeader).Where(b => b.Batch != null).Select(b => b.Batch.Name).Distinct();
                    batches.AddRange(var.ToList());
                }
                else
                {
                    return Json(new JsonResponse { ErrorCode = 1, Message = "Item not found" }, JsonRequestBehavior.AllowGet);
                }
            }
            else
            {
                var box = Db.ShippingBoxes.Where(b => b.Label.ToUpper() == stageItemScan.ToUpper()).ToList();
                if (box.Any())
                {

                    // In the box path each matched box adds its order number without Distinct,
                    // batches stays empty and CartLabel stays null.
                    cc = box.Select(b => b.OrderHeader.OrderNumber).ToList();
                    stageItem.OrderNumbers = cc;

                    stageItem.BoxLPN = stageItemScan;

                }
                else
                {
                    return Json(new JsonResponse { ErrorCode = 1, Message = "Item not found" }, JsonRequestBehavior.AllowGet);
                }
            }

            // The host is called on the request thread; only after it returns is the log thread
            // started.
            HostService.SendStagedItem(stageItem);

            // The log uses its own DataContext because the controller's Db is disposed with the
            // controller; a failure is only traced, so the caller still gets Success.
            new Thread((() =>
                   {
                       try
                       {
                           using (var db = new DataContext(site.ConnectionString))
                           {
                               var log = new HistoryLog
                               {
                                   Device = dev.Name,
                                   User = dev.LastUserName,
                                   Location1 = stageItem.LocationScan,
                                   CartLabel = stageItem.CartLabel,
                                   BoxLabel = stageItem.BoxLPN,
                                   RecordDateTime =
                                       DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                   OrderNumber = string.Join(", ", stageItem.OrderNumbers),
                                   Batch = string.Join(", ", batches),
                                   Type = HistoryLogRecordType.StageItem
                               };
                               db.HistoryLogs.Add(log);
                               db.SaveChanges();
                           }
                       }
                       catch (Exception ex)
                       {
                           System.Diagnostics.Trace.TraceError(ex.ToString());
                       }
                   })).Start();
            return Json(new JsonResponse { ErrorCode = 0, Message = "Success" }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetOrderWeight(string deviceKey, string macAddr, string cart)
        {
            var c = cart;
            ErrorCheck<Device> errorCheck = null;
            // When the key or the MAC address is empty no check is made and errorCheck stays null,
            // so User and Device in the result come back null through the ?. operator.
            if (!string.IsNullOrEmpty(deviceKey) && !string.IsNullOrEmpty(macAddr))
            {
                errorCheck = VerifyDevice(deviceKey, macAddr);
                if (errorCheck.HasError)
                {
                    return Json(JsonResponse.Error(errorCheck.ErrorMessage), JsonRequestBehavior.AllowGet);
                }
            }

            var deviceName = errorCheck?.Data.Name;
            using (var demoDb = new DataContext(site.ConnectionString))
            {
                // Picks on this cart whose order is neither packed nor verified and whose line is
                // neither verified nor packed; the two Includes load the line and its header with
                // each pick.
                var pickDetails = demoDb.OrderDetailPicks
                    .Include(d => d.OrderDetail)
                    .Include(d => d.OrderDetail.OrderHeader)
                    .AsNoTracking()
                    .Where(d => d.CartLabel == c &&
                          d.OrderDetail.OrderHeader.IsPacked == false &&
                          d.OrderDetail.OrderHeader.IsVerified != true &&
                          (int)d.OrderDetail.VerifyStatus != (int)OrderDetailVerifyStatus.Verified &&
                          (int)d.OrderDetail.Status != (int)OrderDetailStatus.Packed)
                    .ToList();


            // No matching picks means the cart is unknown or already packed or verified.
            if (!pickDetails.Any())
            {
                return Json(JsonResponse.Error("Cart is not valid"), JsonRequestBehavior.AllowGet);
            };

            decimal weight = default(decimal);
            var orderNumber = String.Empty;
            foreach (var item in pickDetails)
            {
                ItemMaster pi = item.OrderDetail.ItemMaster;
                decimal pieceWeight = pi.ItemWeight;
                var quantity = item.Quantity;
                // Case picks are turned into eaches before weighing. For example 2 cases with
                // CaseQuantity 12 and ItemWeight 0.5 give 24 eaches and add 12 to the weight; a
                // missing CaseQuantity counts as 1.
                if (item.UOM == UOM.Case)
                {
                    var itemQty = pi.CaseQuantity.HasValue ? pi.CaseQuantity.GetValueOrDefault() : 1;
                    quantity = quantity * (itemQty);
                }

                weight += (pieceWeight * quantity);
                // The weight sums every pick on the cart, but the order number is taken from the
                // first pick only.
                if (orderNumber == string.Empty)
                {
                    orderNumber = item.OrderDetail.OrderHeader.OrderNumber;
                }


            }
            var wc = new WeightCalculated();
            wc.OrderNumber = orderNumber;
            // This is server-local time without conversion; SendOrderWeightTrigger converts it
            // when it logs the weight.
            wc.TimeCalculated = DateTime.Now;
            wc.Weight = weight;
            wc.Cart = c;
            wc.User = errorCheck?.Data.LastUserName;
            wc.Device = errorCheck?.Data.Name;

            return Json(wc, JsonRequestBehavior.AllowGet);
            }
        }
        /// <summary>
        /// The posted WeightCalculated is sent to the host as given; a history log is written only
        /// if the host reports success.
        /// </summary>
        public ActionResult SendOrderWeightTrigger(string deviceKey, string macAddr, WeightCalculated weight)
        {
            var errorCheck = VerifyDevice(deviceKey, macAddr);
            if (errorCheck.HasError)
            {
                return Json(JsonResponse.Error(errorCheck.ErrorMessage), JsonRequestBehavior.AllowGet);
            }
            var wc = weight;
            var calculateWeightResult = HostService.SendWeightCalculated(wc);
            if (!calculateWeightResult.Successful)
            {
                return Json(JsonResponse.Error(calculateWeightResult.ErrorMessage));
            }

            // Same background pattern as DropCart: a separate context, errors traced and not
            // returned. The weight is logged as a string in CustomField1.
            var th = new Thread(() =>
            {
                try
                {
                    using (var db = new DataContext(site.ConnectionString))
                    {
                        var log = new HistoryLog
                        {
                            OrderNumber = wc.OrderNumber,
                            Device = wc.Device,
                            User = wc.User,
                            CustomField1 = wc.Weight.ToString(),
                            DateTime1 = DateTimeHelper.ConvertToTimeZone(wc.TimeCalculated, Settings),
                            RecordDateTime = DateTimeHelper.ConvertToTimeZone(wc.TimeCalculated, Settings),
                            Type = HistoryLogRecordType.CalculatedWeight,
                            CartLabel = wc.Cart
                        };

                        db.HistoryLogs.Add(log);
                        db.SaveChanges();
                    }


                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
            th.Start();

            return Json(JsonResponse.Success(), JsonRequestBehavior.AllowGet);
        }
        private IPrePickService PrePickService { get; set; }
        private ILoggerService Logger { get; set; }
        private IInventoryService InventoryService { get; set; }
        private HostService HostService { get; set; }
        private IBatchService BatchService { get; set; }
        private IAllocationService AllocationService { get; set; }
        private DataContext Db { get; set; }
        private LicenseService LicenseService { get; set; }
        public AppSettings Settings { get; set; }
        private OrderService OrderService { get; set; }
        private IHttpContextWrapper RequestContext { get; set; }
        public Site site { get; set; }
        public WebServiceController(IPrePickService prePickService, ILoggerService logger, IInventoryService invService, HostService hostService, IBatchService batchService, IAllocationService allocationService, DataContext _db, LicenseService licenseService, IHttpContextWrapper requestContext, OrderService orderService)
        {
            PrePickService = prePickService;
            Logger = logger;
            InventoryService = invService;
            HostService = hostService;
            BatchService = batchService;
            AllocationService = allocationService;
            OrderService = orderService;
            // The host name read here picks the site; the lock dictionaries below are keyed by the
            // host from RequestContext.
            var hostName = System.Web.HttpContext.Current.Request.Url.Host;

            var masterDb = new MasterDataContext();
            // With more than one site the host name must match a site; with one site it is used
            // whatever the host.
            if (masterDb.Sites.Count() > 1)
            {
                site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);

                if (site == null)
                {
                    // An unknown host ends the request with status 500 and no body, and the
                    // constructor returns before Db or Settings are set.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = $"This site [{hostName}] is not yet setup.  Contact your support administrator.";
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = masterDb.Sites.FirstOrDefault();
            }

            // A standalone site takes the application's own "DataContext" connection string
            // instead of the one stored for the site.
            if (site.IsStandalone)
            {

                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            Db = new DataContext(site.ConnectionString);

            LicenseService = licenseService;
            // First throws if the AppSettings table has no rows, so every site database needs one.
            Settings = Db.AppSettings.First();
            RequestContext = requestContext;

            // The dictionaries are shared, so adding is done under this lock; each dictionary is
            // checked on its own, so a host missing from only one of them is added there.
            lock (LocksDictionary)
            {
                if (!LocksDictionary.ContainsKey(RequestContext.Request.Url.Host))
                {
                    LocksDictionary.Add(RequestContext.Request.Url.Host, new object());
                }
                if (!QueLockDictionary.ContainsKey(RequestContext.Request.Url.Host))
                {
                    QueLockDictionary.Add(RequestContext.Request.Url.Host, new object());

                }
            }


        }

        /// <summary>
        /// Only the controller's Db is disposed here; the logging threads dispose their own
        /// contexts.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Db.Dispose();
            base.Dispose(disposing);
        }
    }
}
