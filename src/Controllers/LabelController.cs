/*
 * Serves the label-printing screens. The constructor finds the site for the request's host name
 * and opens a per-site DataContext, and every action queries through it. Index lists pick
 * locations that still need pre-pick labels, orders with non-pre-pick details, and the printers.
 * The print actions turn the chosen order details into one PrintOrder and send it through
 * HostService. They then redirect with a message, and the two bulk actions mark the details as
 * Printed only when the send succeeds.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ViewModels;


namespace TabletDirector.Controllers
{
    public class LabelController : Controller
    {
        private ILoggerService Logger { get; set; }
        private DataContext db { get; set; }
        private HostService HostService { get; set; }

        public LabelController(ILoggerService logger, DataContext _db, HostService hostService)
        {
            Logger = logger;
            // With more than one site row, the site must match the request host; with one row,
            // that row is used whatever the host.
            var hostName = System.Web.HttpContext.Current.Request.Url.Host;
            var masterDb = new MasterDataContext();
            Site site;
            if (masterDb.Sites.Count() > 1)
            {
                site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);


                // No site matches the host, so the response is ended with a 500 and no body. The
                // constructor then returns before db and HostService are assigned.
                if (site == null)
                {
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription =
                        $"This site [{hostName}] is not yet setup.  Contact your support administrator.";
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = masterDb.Sites.FirstOrDefault();
            }

            // For standalone sites, the application's own "DataContext" connection string replaces
            // the stored one on the loaded Site object; masterDb is never saved.
            if (site.IsStandalone)
            {
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            db = new DataContext(site.ConnectionString);


            HostService = hostService;
        }

        /// <summary>
        /// Disposes the base controller first, then the per-site context built in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            db.Dispose();
        }

        [RolePermission(SystemRoles.Store.LabelPrint)]
        public ActionResult Index()
        {
            // Pre-pick locations are pick-type locations with at least one home detail in Required
            // or InProcess status. The first ToList runs the query, so the sort by PickSequence
            // happens in memory. Orders qualify when any detail is NotNeeded. The printer list
            // uses Id as value and Name as text.
            var vm = new ViewLabelPrints
            {
                PrePickLocations = db.Locations.Include(l => l.HomeOrderDetails)
                    .Where(l => (int)l.LocType == (int)LocationType.Pick &&
                                l.HomeOrderDetails.Any(od => (int)od.PrePickStatus == (int)OrderDetailPrePickStatus.Required
                                    || (int)od.PrePickStatus == (int)OrderDetailPrePickStatus.InProcess)).ToList().OrderBy(l => l.PickSequence).ToList(),
                NonPrePickOrders = db.OrderHeaders.Where(oh => oh.OrderDetails.Any(od =>
                (int)od.PrePickStatus == (int)OrderDetailPrePickStatus.NotNeeded)).ToList(),

                PrinterSelectList = new SelectList(db.Printers.OrderBy(p => p.Name).ToList(), "Id", "Name")
            };

            return View(vm);
        }

        [RolePermission(SystemRoles.Store.LabelPrint, "INDEX")]
        public ActionResult PrintPrePicks(int[] locationId, int printerId)
        {
            // Takes details in Required or InProcess status whose home location is among the
            // posted ids. The sort order is pick sequence, then item number, then order sequence
            // descending, and it fixes the order in which labels reach the printer.
            var odDetails = db.OrderDetails
                .Where(od => ((int)od.PrePickStatus == (int)OrderDetailPrePickStatus.Required
                || (int)od.PrePickStatus == (int)OrderDetailPrePickStatus.InProcess)
                && od.HomeLocationId != null
                && locationId.Contains(od.HomeLocationId.Value))
                .OrderBy(od => od.HomeLocation.PickSequence).ThenBy(od => od.ItemMaster.ItemNumber).ThenByDescending(od => od.OrderHeader.Sequence)
                .ToList();

            // This check runs after the details are loaded. A missing printer redirects with a
            // message, and nothing is sent or marked.
            var printer = db.Printers.Find(printerId);
            if (printer == null)
            {
                return RedirectToAction("Index", new InfoMessage("No printer found"));
            }

            // The printer's HostName addresses the print job; its Name appears only in the result
            // message.
            var printOrder = new PrintOrder
            {
                IsPrePick = true,
                PrinterName = printer.HostName,
                OrderDetailLabels =
                    odDetails.Select(od => new PrintOrderDetail
                    {
                        OrderNumber = od.OrderHeader.OrderNumber,
                        ItemNumber = od.ItemMaster.ItemNumber,
                        ItemDepartment = od.ItemMaster.Department,
                        Location = od.HomeLocation?.DisplayName,
                        Zone = od.HomeLocation?.Zone?.Name,
                        ProNumber = od.OrderHeader.ProNumber,
                        BOLNumber = od.OrderHeader.BOLNumber,
                        CustomerAddress = od.OrderHeader.CustomerAddress,
                        CustomerCity = od.OrderHeader.CustomerCity,
                        CustomerName = od.OrderHeader.CustomerName,
                        CustomerNumber = od.OrderHeader.CustomerNumber,
                        CustomerState = od.OrderHeader.CustomerState,
                        CustomerZip = od.OrderHeader.CustomerZip,
                        Quantity = od.Quantity
                    }).ToList()
            };

            // All labels for the selection go out in a single request to the host service.
            var printResponse = HostService.SendOrderDetailPrint(printOrder);


            InfoMessage result;
            // Only a successful send sets Printed on each detail, saved in one SaveChanges. The
            // count shown is the sum of quantities: details with quantities 3 and 4 report
            // "Printed 7 Pre-Pick Labels". On failure nothing is marked and the host's error
            // message is shown.
            if (printResponse.Successful)
            {
                result =
                    new InfoMessage($"Printed {odDetails.Sum(od => od.Quantity)} Pre-Pick Labels to {printer.Name}");
                odDetails.ForEach(od => od.Printed = true);
                db.SaveChanges();
            }
            else
            {
                result = new InfoMessage(printResponse.ErrorMessage);
            }

            return RedirectToAction("Index", result);
        }


        [HttpPost]
        [RolePermission(SystemRoles.Store.LabelPrint, "INDEX")]
        public ActionResult PrintNonPrePicks(string[] orderHeaderIds, int printerId)
        {

            // Each posted value has the form "orderHeaderId:zoneId", and the two lists stay
            // aligned by index. For example, "12:3" adds 12 to orhIds and 3 to zonIds. A value
            // with no colon or a non-numeric part throws from the index or from int.Parse.
            var orhIds = new List<int>();
            var zonIds = new List<int>();
            //switch selected id, zone list into local lists
            foreach (var combinedId in orderHeaderIds)
            {
                orhIds.Add(int.Parse(combinedId.Split(':')[0]));
                zonIds.Add(int.Parse(combinedId.Split(':')[1]));
            }
            // The database filter checks header and zone against the lists separately, so posting
            // 12:3 and 15:4 also returns header 12 in zone 4. The in-memory Where after ToList
            // keeps only details whose header and zone match the same index. The ordering is by
            // order sequence, then pick sequence.
            var odDetails = db.OrderDetails.Where(od => (int)od.PrePickStatus == (int)OrderDetailPrePickStatus.NotNeeded
                                    && orhIds.Contains(od.OrderHeaderId)
                                    && zonIds.Contains((int)od.HomeLocation.ZoneId))
                                    .OrderBy(od => od.OrderHeader.Sequence).ThenBy(od => od.HomeLocation.PickSequence)
                                    .ToList()
                                    .Where(od => Enumerable.Range(0, orhIds.Count).Any(i => orhIds[i] == od.OrderHeaderId && zonIds[i] == od.HomeLocation?.ZoneId))
                                    .ToList();

            var printer = db.Printers.Find(printerId);
            if (printer == null)
            {
                return RedirectToAction("Index", new InfoMessage("No printer found"));
            }

            // Same label mapping as PrintPrePicks, but flagged as non-pre-pick.
            var printOrder = new PrintOrder
            {
                IsPrePick = false,
                PrinterName = printer.HostName,
                OrderDetailLabels =
                    odDetails.Select(od => new PrintOrderDetail
                    {
                        OrderNumber = od.OrderHeader.OrderNumber,
                        ItemNumber = od.ItemMaster.ItemNumber,
                        ItemDepartment = od.ItemMaster.Department,
                        Location = od.HomeLocation?.DisplayName,
                        Zone = od.HomeLocation?.Zone?.Name,
                        ProNumber = od.OrderHeader.ProNumber,
                        BOLNumber = od.OrderHeader.BOLNumber,
                        CustomerAddress = od.OrderHeader.CustomerAddress,
                        CustomerCity = od.OrderHeader.CustomerCity,
                        CustomerName = od.OrderHeader.CustomerName,
                        CustomerNumber = od.OrderHeader.CustomerNumber,
                        CustomerState = od.OrderHeader.CustomerState,
                        CustomerZip = od.OrderHeader.CustomerZip,
                        Quantity = od.Quantity
                    }).ToList()
            };

            var printResponse = HostService.SendOrderDetailPrint(printOrder);


            InfoMessage result;
            // As with pre-picks, Printed is set and saved only when the host reports success.
            if (printResponse.Successful)
            {
                result =
                    new InfoMessage(
                        $"Printed {odDetails.Sum(od => od.Quantity)} Non-Pre-Pick Labels to {printer.Name}");
                odDetails.ForEach(od => od.Printed = true);
                db.SaveChanges();
            }
            else
            {
                result = new InfoMessage(printResponse.ErrorMessage);
            }

            return RedirectToAction("Index", result);
        }

        /// <summary>
        /// Sends labels for one order detail at a caller-chosen quantity. It neither sets Printed
        /// nor saves, and every outcome redirects to the Order controller's EditDetail with the
        /// detail id.
        /// </summary>
        [RolePermission(SystemRoles.Store.LabelPrint, "INDEX")]
        public ActionResult Reprint(int printerId, int orderDetailId, int quantity)
        {

            var printer = db.Printers.Find(printerId);
            if (printer == null)
            {
                return RedirectToAction("EditDetail", "Order", new MessageWithDetailId("No printer found", orderDetailId));
            }
            var orderDetail = db.OrderDetails.Find(orderDetailId);
            if (orderDetail == null)
            {
                return RedirectToAction("EditDetail", "Order", new MessageWithDetailId("Invalid OrderDetailId", orderDetailId));
            }
            // Only zero is rejected here; any other value is passed to the label as given.
            if (quantity == 0)
                return RedirectToAction("EditDetail", "Order", new MessageWithDetailId("Invalid Quantity", orderDetailId));

            // IsPrePick is false whatever the detail's pre-pick status.
            var printOrder = new PrintOrder
            {
                IsPrePick = false,
                PrinterName = printer.HostName,
                OrderDetailLabels = new List<PrintOrderDetail>()
            };
            printOrder.OrderDetailLabels.Add(new PrintOrderDetail
            {
                OrderNumber = orderDetail.OrderHeader.OrderNumber,
                ItemNumber = orderDetail.ItemMaster.ItemNumber,
                ItemDepartment = orderDetail.ItemMaster.Department,
                Location = orderDetail.HomeLocation?.DisplayName,
                Zone = orderDetail.HomeLocation?.Zone?.Name,
                ProNumber = orderDetail.OrderHeader.ProNumber,
                BOLNumber = orderDetail.OrderHeader.BOLNumber,
                CustomerAddress = orderDetail.OrderHeader.CustomerAddress,
                CustomerCity = orderDetail.OrderHeader.CustomerCity,
                CustomerName = orderDetail.OrderHeader.CustomerName,
                CustomerNumber = orderDetail.OrderHeader.CustomerNumber,
                CustomerState = orderDetail.OrderHeader.CustomerState,
                CustomerZip = orderDetail.OrderHeader.CustomerZip,
                Quantity = quantity
            });

            var printResponse = HostService.SendOrderDetailPrint(printOrder);


            MessageWithDetailId result;
            if (printResponse.Successful)
            {
                // The message reports the requested quantity, not anything returned by the host.
                result = new MessageWithDetailId($"Reprinted {quantity} Test Label(s)", orderDetailId);
            }
            else
            {
                result = new MessageWithDetailId(printResponse.ErrorMessage, orderDetailId);
            }

            return RedirectToAction("EditDetail", "Order", result);
        }

    }

}
