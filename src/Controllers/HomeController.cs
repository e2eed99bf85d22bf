/*
 * Serves the home page, the dashboard pages, chart data and chart-settings saves for whichever
 * site the request's host name selects. The constructor looks up the site in the master database,
 * opens a DataContext on that site's connection string and loads its first AppSettings row; every
 * action then reads or writes through that context. Dashboard and Dashboard2 pad the stored chart
 * settings to six slots and fill ViewBag for the same view. Chart maps a chart name to a data
 * method and returns the result as JSON, and SaveChartSettings updates or inserts settings matched
 * by sequence number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models;
using TabletDirector.LocalServices;
using TabletDirector.Services;
using TabletDirector.Filters;
using Microsoft.AspNet.Identity;

namespace TabletDirector.Controllers
{
    [HandleError]
    public partial class HomeController : Controller
    {
        /// <summary>
        /// Built by the constructor from the selected site's connection string and released in
        /// Dispose.
        /// </summary>
        DataContext Db { get; set; }
        ILoggerService Logger { get; set; }
        HostService HostService { get; set; }
        IAllocationService AllocationService { get; set; }
        ISecurity SecurityService { get; set; }
        IInventoryService InventoryService { get; set; }
        LicenseService LicenseService { get; set; }
        /// <summary>
        /// First AppSettings row of the site database; the dashboard actions read settings from
        /// HttpContext.Items instead.
        /// </summary>
        public AppSettings Settings { get; set; }
        private Site site { get; set; }

        public HomeController(DataContext db, ILoggerService logger, HostService hostService, IAllocationService allocationService, ISecurity security, IInventoryService invService, LicenseService licenseService)
        {
            LicenseService = licenseService;
            // Host part of the request URL, compared with Site.HostName when more than one site
            // exists.
            var hostName = System.Web.HttpContext.Current.Request.Url.Host;

            using (var mcontext = new MasterDataContext())
            {
                //Check if multiple sites to see which on to load. If only one continue
                if (mcontext.Sites.Count() > 1)
                {
                    //Get the first site that matches the hostname.
                    site = mcontext.Sites.FirstOrDefault(s => s.HostName == hostName);
                    // With several sites and no host match, the request is ended with a 500 status
                    // and no body, and the constructor returns early, so Db, Logger, Settings and
                    // the other services stay null.
                    if (site == null)
                    {
                        //if site is null return that the site is not setup
                        System.Web.HttpContext.Current.Response.StatusCode = 500;
                        System.Web.HttpContext.Current.Response.StatusDescription = $"This site [{hostName}] is not yet setup.  Contact your support administrator.";
                        System.Web.HttpContext.Current.Response.SuppressContent = true;
                        System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                        return;
                    }
                }
                else
                {
                    site = mcontext.Sites.FirstOrDefault();
                }
            }

            // Standalone sites take the "DataContext" connection string from configuration; only
            // the in-memory Site object changes, since the master context is already disposed.
            if (site.IsStandalone)
            {
                //If it's standalone we need to change the connection string 
                site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            // The injected db argument is not stored; Db always comes from the site's own
            // connection string.
            Db = new DataContext(site.ConnectionString);
            Logger = logger;
            HostService = hostService;
            AllocationService = allocationService;
            SecurityService = security;
            InventoryService = invService;
            // First throws if the site database has no AppSettings row.
            Settings = Db.AppSettings.First();
        }

        protected override void Dispose(bool disposing)
        {
            // Null-conditional because Db is never set when the constructor ended the request
            // early.
            Db?.Dispose();
            base.Dispose(disposing);
        }

        // GET: Home
        public ActionResult Index()
        {
            // The view receives the list of features the license enables.
            ViewBag.EnabledFeatures = LicenseService.GetEnabledFeatures();
            return View();
        }

        /// <summary>
        /// Access is gated on the Dashboard license feature.
        /// </summary>
        [LicenseItemCheck(LicenseFeature.Dashboard)]
        public ActionResult Dashboard()
        {
            // Reads sequences below 7 without change tracking, then pads with placeholders
            // numbered from the current count. For example, 4 rows loaded adds placeholders with
            // ChartSequence 4 and 5, giving six; 6 or 7 rows loaded adds none.
            List<ChartSettings> charts = Db.ChartSettings.AsNoTracking().Where(cs => cs.ChartSequence < 7).ToList();
            if(charts.Count < 6)
            {
                for(int i = charts.Count; i < 6; i++)
                {
                    charts.Add(new ChartSettings {
                        Title = "New Chart",
                        Source = Source.Visualizationdata,
                        ChartSequence = i
                    });
                }
            }
            ViewBag.ChartSettings = charts;
            // Settings come from the request's "settings" item; the cast throws if that item is
            // missing.
            int amountShown = ((AppSettings)HttpContext.Items["settings"]).AmountOfDashboardPannels;

            // Only 2 to 5 panels are accepted as configured; 1, 0, negatives and 6 or more all
            // become 6. For example, 3 stays 3 and 1 becomes 6.
            ViewBag.AmountToShow = (amountShown > 1 && amountShown < 6) ? amountShown : 6;

            

            bool editAble = false;
            var userID = HttpContext.User.Identity.GetUserId();
            // Editing is enabled only when the HOME/DASHBOARD level is exactly Edit.
            if (SecurityService.GetSecurityLevel(userID, "HOME", "DASHBOARD") == SecurityLevel.Edit)
            {
                editAble = true;
            }

            ViewBag.CanEdit = editAble;

            // Fixed grid bounds handed to the view.
            ViewBag.LastRow = 100;
            ViewBag.LastColumn = "Z";

            // Get history record types
            ViewBag.HistTypes = ((HistoryLogRecordType[])Enum.GetValues(typeof(HistoryLogRecordType))).OrderBy(x => x.ToString()).ToList();

            return View();
        }

        public ActionResult Dashboard2()
        {
            // Only the account whose upper-cased user name is DASHBOARDADMIN gets in; anyone else
            // is redirected to the error page with the message in the query string. No license
            // check applies here.
            if (((ApplicationUser)SecurityService.GetApplicationUser(HttpContext.User.Identity.GetUserId())).UserName.ToUpper() != "DASHBOARDADMIN")
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to this page");
            }
            List<ChartSettings> charts = Db.ChartSettings.AsNoTracking().Where(cs => cs.ChartSequence < 7).ToList();
            if (charts.Count < 6)
            {
                for (int i = charts.Count; i < 6; i++)
                {
                    charts.Add(new ChartSettings
                    {
                        Title = "New Chart",
                        Source = Source.Visualizationdata,
                        ChartSequence = i
                    });
                }
            }
            ViewBag.ChartSettings = charts;
            int amountShown = ((AppSettings)HttpContext.Items["settings"]).AmountOfDashboardPannels;

            ViewBag.AmountToShow = (amountShown > 1 && amountShown < 6) ? amountShown : 6;



            bool editAble = false;
            var userID = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userID, "HOME", "DASHBOARD") == SecurityLevel.Edit)
            {
                editAble = true;
            }

            ViewBag.CanEdit = editAble;

            ViewBag.LastRow = 100;
            ViewBag.LastColumn = "Z";

            // Get history record types
            ViewBag.HistTypes = ((HistoryLogRecordType[])Enum.GetValues(typeof(HistoryLogRecordType))).OrderBy(x => x.ToString()).ToList();

            // Renders the Dashboard view with the same ViewBag contents that Dashboard sets.
            return View("Dashboard");
        }

        /// <summary>
        /// With no arguments, this returns Visualizationdata. A name that matches no case leaves
        /// foo null, so the response is JSON null.
        /// </summary>
        public ActionResult Chart(string name = "Visualizationdata", string chartType = null, int rows = 5, int columns = 5, string custom1 = null, string custom2 = null, string custom3 = null, string custom4 = null)
        {
            IEnumerable<GraphData> foo = null;
            switch (name)
            {
                case "AvailableOrders":
                    foo = AvailableOrders();
                    break;
                case "AvailableOrdersBreakDown":
                    foo = AvailableOrdersBreakDown();
                    break;
                case "PicksPerHourBreakDown":
                    foo = PicksPerHourBreakDown();
                    break;
                case "AvailableOrdersByPickZone":
                    foo = AvailableOrdersByPickZone();
                    break;
                case "OrderStatusBreakdown":
                    foo = OrderStatusBreakdown();
                    break;
                case "PicksTodayUser":
                    foo = PicksTodayUser();
                    break;
                case "PutawaysTodayUser":
                    foo = PutawaysTodayUser();
                    break;
                case "PutsToday":
                    foo = PutsToday();
                    break;
                case "InventoryManagmentByHour":
                    foo = InventoryManagmentByHour();
                    break;
                case "OutstandingReplenisments":
                    foo = OutstandingReplenisments();
                    break;
                case "OutstandingCycleCounts":
                    foo = OutstandingCycleCounts();
                    break;
                case "RecivingPutaways":
                    foo = RecivingPutaways();
                    break;
                case "PicksPerDayBreakDown":
                    foo = PicksPerDayBreakDown();
                    break;
                case "PickedPackedVerifiedLast7Days":
                    foo = PickedPackedVerifiedLast7Days();
                    break;
                case "OrdersCreatedCompletedByMonth":
                    foo = OrdersCreatedCompletedByMonth();
                    break;
                case "PicksTodayUserByHour":
                    foo = PicksTodayUserByHour();
                    break;
                case "ReplenishmentsUserHour":
                    foo = ReplenishmentsUserHour();
                    break;
                case "StagingByOrder":
                    // The two staging-by-order charts share one method, and the flag picks which
                    // one is built: true for staging, false for en route.
                    foo = StagingByOrder(true, rows, columns);
                    break;
                case "EnRouteByOrder":
                    foo = StagingByOrder(false, rows, columns);
                    break;
                case "StagingByLocation":
                    foo = StagingByLocation(true, rows, columns, custom1, custom2, custom3, custom4);
                    break;
                case "Visualizationdata":
                    // Only the exact string "block" chooses the block variant; any other
                    // chartType, including null, gets the default data.
                    if (chartType == "block")
                        foo = VisualizationdataBlockChart();
                    else
                        foo = Visualizationdata();
                    break;
                case "VisualizationdataLineChart":
                    foo = VisualizationdataLineChart();
                    break;
                case "PoPutawayDetails":
                    foo = PoPutawayDetails();
                    break;
                case "CustomChart":
                    // Custom charts get the chart type and all four custom values.
                    foo = CustomChart(chartType, custom1, custom2, custom3, custom4);
                    break;
                default:
                    break;
            }

            // AllowGet is required because MVC refuses JSON results for GET requests by default.
            return Json(foo, JsonRequestBehavior.AllowGet);
        }
        
        /// <summary>
        /// Needs a POST with an anti-forgery token and Edit permission on HOME/DASHBOARD.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RolePermission("HOME", "DASHBOARD", SecurityLevel.Edit)]
        public ActionResult SaveChartSettings(List<ChartSettings> data)
        {
            // With an invalid model nothing is saved, but the response is the same empty result.
            if (ModelState.IsValid)
            {
                
                
                if (data != null)
                {
                    foreach (var cs in data)
                    {
                        // Matches an existing row by ChartSequence; if several match, only the
                        // first is updated.
                        var chartSettings = from c in Db.ChartSettings
                                            where c.ChartSequence == cs.ChartSequence
                                            select c;
                        if(chartSettings.Any())
                        {
                            ChartSettings tmp = chartSettings.First();
                            // Only these seven fields are copied onto the stored row; its other
                            // columns keep their stored values.
                            tmp.ChartType = cs.ChartType;
                            tmp.Source = cs.Source;
                            tmp.Title = cs.Title;
                            tmp.BlockColumns = cs.BlockColumns;
                            tmp.BlockRows = cs.BlockRows;
                            tmp.RefreshTime = cs.RefreshTime;
                            tmp.PageTime = cs.PageTime;
                            // Marking the entity Modified makes the update write every column of
                            // the row.
                            Db.Entry(tmp).State = System.Data.Entity.EntityState.Modified;
                        }
                        else
                        {
                            // No row exists for this sequence, so the posted object itself is
                            // inserted.
                            Db.Entry(cs).State = System.Data.Entity.EntityState.Added;
                        }
                    }
                    
                

                }
                // A single SaveChanges commits every update and insert together; with null data it
                // has nothing to write.
                Db.SaveChanges();
            }
            // A null result makes MVC send an empty response.
            return null;
        }
    }
}
