/*
 * Handles batch screens and the closing of batches for the site picked from the request's host
 * name. The constructor finds that site in the master database, opens the site's own data context
 * and loads its app settings; every action then reads and writes through that context.
 * BatchListByFilter merges batches that match a status filter or a device filter into one sorted,
 * paged list. CompleteBatch refuses to close a batch that still has active picks, force-completes
 * its open orders, then builds a completion message for the host service and writes a history log
 * entry on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using MvcPaging;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Services;
using DateTimeHelper = TabletDirector.Helpers.DateTimeHelper;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {
        #region  "Properties"

        #region "Private"

        private ILoggerService Logger { get; set; }
        private IBatchService BatchService { get; set; }
        private IAllocationService AllocationService { get; set; }
        /// <summary>
        /// Context for the resolved site's database, built in the constructor from the site's
        /// connection string.
        /// </summary>
        private DataContext Db { get; set; }
        private OrderController OrderController { get; set; }
        private ISecurity SecurityService { get; set; }
        private OrderService OrderService { get; set; }
        /// <summary>
        /// Site resolved for this request; CompleteBatch opens its short-lived contexts with this
        /// site's connection string.
        /// </summary>
        private Site Site { get; set; }
        private HostService HostService { get; set; }

        #endregion

        #region "Public"

        /// <summary>
        /// First AppSettings row of the site database; CompleteBatch uses it to convert UTC times
        /// into the configured time zone.
        /// </summary>
        public AppSettings Settings { get; set; }

        #endregion

        #endregion

        #region "Constructor"

        public BatchController(ILoggerService logger, IBatchService batchService, IAllocationService allocService, DataContext db, OrderController orderController, ISecurity security, OrderService orderService, HostService hostService)
        {
            Logger = logger;
            BatchService = batchService;
            HostService = hostService;
            AllocationService = allocService;
            OrderService = orderService;
            // The request's host name selects the site, so one deployment can serve several site
            // databases.
            string str = System.Web.HttpContext.Current.Request.Url.Host;
            MasterDataContext masterDataContext = new MasterDataContext();
            // With more than one site the host name must match a site's HostName exactly; with one
            // site that site is used whatever the host, and with none the result is null.
            Site site = ((masterDataContext.Sites.Count() > 1) ? masterDataContext.Sites.FirstOrDefault((Site s) => s.HostName == str) : masterDataContext.Sites.FirstOrDefault());
            // When no site is found, the response is ended with a 500 status and the constructor
            // returns before Db, Site and Settings are set.
            if (site == null)
            {
                System.Web.HttpContext.Current.Response.StatusCode = 500;
                System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", str);
                System.Web.HttpContext.Current.Response.SuppressContent = true;
                System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                return;
            }
            // A standalone site takes its connection string from the "DataContext" entry in the
            // application config instead of its master record.
            if (site.IsStandalone)
            {
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            Site = site;
            Db = new DataContext(site.ConnectionString);
            OrderController = orderController;
            SecurityService = security;
            // First() throws if the site database has no AppSettings row.
            Settings = Db.AppSettings.First();
        }

        #endregion

        #region "Methods"

        #region "Actions"

        [RolePermission(null)]
        public ViewResult Index()
        {
            List<Device> list = Db.Devices.OrderBy((Device d) => d.Name).ToList();
            ViewBag.Devices = list;
            // Edit rights are granted only when the BATCH/INDEX security level is exactly Edit;
            // any other level leaves the view read-only.
            bool canEdit = false;
            string userId = base.HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "BATCH", "INDEX") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            return View();
        }

        public ActionResult BatchListByFilter(int page = 1, string sidx = "Name", string sord = "ASC", List<string> status = null, List<string> device = null)
        {
            // Page size comes from the settings object stored in HttpContext.Items, not from the
            // Settings property.
            int pageSize = ((AppSettings)base.HttpContext.Items["settings"]).ReportPageSize;
            // Sort column and direction are joined into a System.Linq.Dynamic ordering string, for
            // example "Name ASC".
            string ordering = sidx + " " + sord;
            List<Batch> list = new List<Batch>();
            IQueryable<Batch> source = Db.Batches.Include("OrderHeaders").Include("OrderHeaders.OrderDetails").Include("OrderHeaders.OrderDetails.Device")
                .AsQueryable();
            // Status values arrive as strings of the enum's integer value, so a batch whose status
            // is 2 matches the entry "2".
            if (status != null)
            {
                List<Batch> collection = source.Where((Batch b) => status.Contains(((int)b.Status).ToString())).ToList();
                list.AddRange(collection);
            }
            // The device filter adds to the status matches instead of narrowing them: status ["1"]
            // with device ["3"] returns batches with status 1 plus batches having any detail on
            // device 3.
            if (device != null)
            {
                foreach (Batch item in from b in source
                                       where b.OrderHeaders.Any((OrderHeader oh) => oh.OrderDetails.Any((OrderDetail od) => device.Contains(od.DeviceId.ToString())))
                                       select b)
                {
                    // Skips batches already added by the status filter or an earlier device match,
                    // so each batch appears once.
                    if (!list.Contains(item))
                    {
                        list.Add(item);
                    }
                }
                // The entry "0" also takes in batches that have a detail with no device assigned.
                if (device.Contains("0"))
                {
                    foreach (Batch item2 in from b in source
                                            where b.OrderHeaders.Any((OrderHeader oh) => oh.OrderDetails.Any((OrderDetail od) => od.DeviceId == null))
                                            select b)
                    {
                        if (!list.Contains(item2))
                        {
                            list.Add(item2);
                        }
                    }
                }
            }
            // With any filter set, sorting and paging run in memory over the merged list; with
            // none, they run as part of the database query.
            source = ((device != null || status != null) ? list.AsQueryable().OrderBy(ordering) : source.OrderBy(ordering));
            // The action's page number starts at 1 and is reduced by one before being passed to
            // ToPagedList.
            IPagedList<Batch> viewModel = source.ToPagedList(page - 1, pageSize);
            return PartialView("_BatchList", viewModel);
        }

        [RolePermission(null)]
        public ActionResult Create()
        {
            ViewBag.DeviceId = new SelectList(Db.Devices, "Id", "Name");
            ViewBag.AreaId = new SelectList(Db.Areas.OrderBy((Area a) => a.Name), "Id", "Name", null);
            return View();
        }

        [HttpPost]
        [RolePermission(null)]
        public ActionResult Create(Batch batch)
        {
            if (ModelState.IsValid)
            {
                // Every new batch starts as Available, and its creation time is taken from the
                // server clock converted into the time zone id held in app settings.
                batch.Status = BatchStatus.Available;
                batch.CreateDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(Db.AppSettings.First().TimeZone));
                Db.Batches.Add(batch);
                Db.SaveChanges();
                return RedirectToAction("BatchManager");
            }
            // When validation fails, the select lists are rebuilt, with the posted AreaId selected
            // again.
            ViewBag.DeviceId = new SelectList(Db.Devices, "Id", "Name");
            ViewBag.AreaId = new SelectList(Db.Areas.OrderBy((Area a) => a.Name), "Id", "Name", batch.AreaId);
            return View(batch);
        }

        public ActionResult CompleteBatch(int id)
        {
            using (DataContext db = new DataContext(Site.ConnectionString))
            {
                Batch b = db.Batches.Include("OrderHeaders").Include("OrderHeaders.OrderDetails").Include("OrderHeaders.OrderDetails.OrderDetailLotSerials")
                    .Include("OrderHeaders.OrderDetails.OrderDetailPicks")
                    .Include("OrderHeaders.OrderDetails.ItemMaster")
                    .Include("OrderHeaders.OrderDetails.PickLocation")
                    .First((Batch batch) => batch.Id == id);
                // If any detail in the batch is still being picked, the action stops before any
                // order is changed and returns to Edit with a message.
                if (b.OrderHeaders.Any((OrderHeader h) => h.OrderDetails.Any((OrderDetail d) => d.PickActive)))
                {
                    return RedirectToAction("Edit", new
                    {
                        id,
                        errorMessage = $"An Order in Batch# {b.Name} is active on a device"
                    });
                }
                // Orders that are not Complete are copied into a list first, then completed one by
                // one through OrderService.
                foreach (OrderHeader item in b.OrderHeaders.Where((OrderHeader o) => o.OrderStatus != OrderStatus.Complete).ToList())
                {
                    OrderService.CompleteOrder(item.Id);
                }
            }
            // A second, fresh context reloads the batch after the completion calls, so the check
            // below sees the saved order states and not the entities loaded earlier.
            using (DataContext dataContext = new DataContext(Site.ConnectionString))
            {
                Batch batch = dataContext.Batches.Include("OrderHeaders").Include("OrderHeaders.OrderDetails").Include("OrderHeaders.OrderDetails.OrderDetailLotSerials")
                    .Include("OrderHeaders.OrderDetails.OrderDetailPicks")
                    .Include("OrderHeaders.OrderDetails.ItemMaster")
                    .Include("OrderHeaders.OrderDetails.PickLocation")
                    .First((Batch b) => b.Id == id);
                // Any order still not Complete ends the action before the batch is closed or the
                // host is notified.
                if (batch.OrderHeaders.Any((OrderHeader o) => o.OrderStatus != OrderStatus.Complete))
                {
                    return RedirectToAction("Edit", new
                    {
                        id,
                        errorMessage = $"Error force completing orders on batch {batch.Name}."
                    });
                }
                batch.Status = BatchStatus.Closed;
                // One OrderComplete message is built per order in the batch, whatever its status
                // was before this action.
                List<OrderComplete> list = batch.OrderHeaders.Select((OrderHeader o) => new OrderComplete
                {
                    OrderNumber = o.OrderNumber,
                    Cart = (((from odetail in o.OrderDetails
                                        select odetail.CurrentCart).FirstOrDefault() != null) ? ((from odetail in o.OrderDetails
                                                                                                  select odetail.CurrentCart).FirstOrDefault().Label) : null),
                    BatchName = batch.Name,
                    CartCompartment = ((o.CartCompartment != null) ? o.CartCompartment.CompartmentName : null),
                    CartType = ((o.CartType != null) ? o.CartType.Name : null),
                    HostId = o.ExternalId,
                    SystemDefinedField = o.SystemDefinedField,
                    CompletedShort = o.OrderDetails.Any((OrderDetail odetail) => odetail.Quantity > odetail.OrderDetailPicks.Sum((OrderDetailPick odp) => odp.Quantity)),
                    Host = o.ECommerceShop,
                    CustomField1 = o.CustomField1,
                    CustomField2 = o.CustomField2,
                    CustomField3 = o.CustomField3,
                    CustomField4 = o.CustomField4,
                    CustomField5 = o.CustomField5,
                    PickCompletes = ((o.OrderDetails != null) ? (from d in o.OrderDetails
                                                                 select new PickComplete
                                                                 {
                                                                     // Each line reports the total picked quantity, its
                                                                     // lot and serial detail rows, and the user name from
                                                                     // its first pick record when one exists.
                                                                     LineNumber = d.LineNumber,
                                                                     ItemNumber = ((d.ItemMaster != null) ? d.ItemMaster.ItemNumber : null),
                                                                     LineNote = d.Notes,
                                                                     HostId = d.HostId,
                                                                     OrderNumber = d.OrderHeader.OrderNumber,
                                                                     PickLocation = ((d.PickLocation != null) ? d.PickLocation.Name : null),
                                                                     PickedDateTime = DateTime.Now,
                                                                     Quantity = d.OrderDetailPicks.Sum((OrderDetailPick odp) => odp.Quantity),
                                                                     CartLabel = ((!d.CurrentCartId.HasValue) ? null : d.CurrentCart.Label),
                                                                     HasOverflow = d.HasOverflow,
                                                                     UserId = ((d.OrderDetailPicks.Count > 0 && d.OrderDetailPicks.First().User != null) ? d.OrderDetailPicks.First().User.UserName : null),
                                                                     BatchName = batch.Name,
                                                                     CartCompartment = ((o.CartCompartment != null) ? o.CartCompartment.CompartmentName : null),
                                                                     CartType = ((o.CartType != null) ? o.CartType.Name : null),
                                                                     Details = d.OrderDetailLotSerials.Select((OrderDetailLotSerial odl) => new PickCompleteDetail
                                                                     {
                                                                         LotNumber = odl.LotNumber,
                                                                         DetailQuantity = odl.Quantity,
                                                                         SerialNumber = odl.SerialNumber
                                                                     }).ToList(),
                                                                     Device = ""
                                                                 }).ToList() : null)
                }).ToList();
                // CompletedDateTime is the current UTC time converted with the site settings; the
                // zone name falls back to an empty string when the batch has no zone.
                BatchComplete batchComplete = new BatchComplete
                {
                    BatchNumber = batch.Name,
                    CreateDateTime = batch.CreateDateTime,
                    CompletedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                    Notes = batch.Notes,
                    Zone = ((batch.Zone != null) ? batch.Zone.Name : ""),
                    Orders = list
                };
                // The history log entry is written on a separate thread with its own context, so
                // the redirect does not wait for that save.
                System.Threading.Thread thread = new System.Threading.Thread(delegate ()
                {
                    try
                    {
                        using (DataContext db = new DataContext(Site.ConnectionString))
                        {
                            Cart cart = null;
                            // The cart label for the log comes from the first order's first
                            // detail, and is an empty string when there is none.
                            if (batch.OrderHeaders.Any() && batch.OrderHeaders.First().OrderDetails.Any())
                            {
                                cart = batch.OrderHeaders.First().OrderDetails.First().CurrentCart;
                            }
                            HistoryLog item = new HistoryLog
                            {
                                Batch = batchComplete.BatchNumber ?? null,
                                DateTime1 = batchComplete.CompletedDateTime,
                                RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                Type = HistoryLogRecordType.BatchComplete,
                                Device = "",
                                User = "",
                                CartLabel = ((cart != null) ? cart.Label : "")
                            };
                            db.HistoryLogs.Add(item);
                            db.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from the log write are only traced; they do not reach the
                        // request.
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                    }
                });
                thread.Start();
                // The completion message goes to the host service before the Closed status set
                // above is saved.
                HostService.SendBatchComplete(batchComplete);
                // This save persists the Closed status on the reloaded batch.
                dataContext.SaveChanges();
            }
            // On success the user returns to the batch's Edit page with no error message.
            return RedirectToAction("Edit", new { id });
        }

        #endregion

        #endregion
    }
}
