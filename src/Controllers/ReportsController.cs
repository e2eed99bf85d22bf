/*
 * Serves the reports area: page actions return views, and data actions return JSON or CSV for
 * restock and replenishment, cycle counts, inventory totals and empty locations. The constructor
 * runs on every request and sets the shared state the actions use: it finds the Site for the
 * request host, opens Db on that site's connection string and loads Settings from its first
 * AppSettings row. Some data actions open their own short-lived DataContext on the same connection
 * string but still look rows up through Db. Page actions read page size and date range from
 * HttpContext.Items["settings"] rather than from Settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using CsvHelper;
using Newtonsoft.Json;
using System.Data.Entity;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ServiceModels;

using TabletDirector.Models.ModelAttributes;
using QueueOperation = TabletDirector.Models.DatabaseModels.QueueOperation;
using QueueRecordState = TabletDirector.Models.DatabaseModels.QueueRecordState;
using QueueStatus = TabletDirector.Models.DatabaseModels.QueueStatus;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
    public class ReportsController : Controller
    {
        private IInventoryService InventoryService { get; set; }
        public Site site { get; set; }
        public AppSettings Settings { get; set; }
        private DataContext Db { get; set; }
        /// <summary>
        /// Picks the site from the master database by request host, then builds the per-site
        /// context and settings that every action depends on.
        /// </summary>
        public ReportsController(IInventoryService service)
        {
            InventoryService = service;

            string hostName = System.Web.HttpContext.Current.Request.Url.Host;
            MasterDataContext mdc = new MasterDataContext();
            // With one site configured, the host is ignored and that site is used. Host matching
            // only happens when there are several.
            if (mdc.Sites.Count() > 1)
            {
                site = mdc.Sites.FirstOrDefault(s => s.HostName == hostName);

                if (site == null)
                {
                    // An unknown host ends the request here with status 500, the message in the
                    // status line and no body. The return leaves Db and Settings unassigned.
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
                site = mdc.Sites.FirstOrDefault();
            }

            if (site.IsStandalone)
            {
                // For a standalone site, the connection string comes from the config entry named
                // DataContext and replaces the value loaded from the master record, in memory
                // only.
                site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            Db = new DataContext(site.ConnectionString);

            // Throws if the site database has no AppSettings row, because First requires at least
            // one element.
            Settings = Db.AppSettings.First();
        }

        // GET: Reports
        public ActionResult Index()
        {
            return View();
        }

        [RolePermission]
        public ActionResult Replenishment()
        {
            // Two settings sources are mixed here: the date range and algorithm come from
            // Settings, while page size and the cases flag come from the request Items entry.
            var appSettings = HttpContext.Items["settings"] as AppSettings;

            ViewBag.DateRange = Settings.OrderManagementDateRange;
            ViewBag.ReplenishmentAlgorithm = Settings.ReplenishmentAlgorithm;
            ViewBag.PageSize = appSettings.ReportPageSize.ToString();
            ViewBag.CasesEnabled = appSettings.MultipleUOM;

            return View();
        }

        /// <summary>
        /// A RestockLocation plus display-only fields. The Grid quantities hold the same figures as
        /// the inherited ones, converted to the unit the caller asked for.
        /// </summary>
        public class RestockGrid: RestockLocation
        {
            public RestockGrid()
            {

            }
            /// <summary>
            /// Copies every runtime property of the given location onto this new object by
            /// reflection, so later fields added to RestockLocation are carried over without
            /// changes here.
            /// </summary>
            public RestockGrid(RestockLocation location)
            {
                IEnumerable<PropertyInfo> properties = location.GetType().GetRuntimeProperties();
                foreach (PropertyInfo info in properties)
                {
                    // Each value is read from the location and written back through the location
                    // type's PropertyInfo. This works on this object because RestockGrid derives
                    // from RestockLocation.
                    PropertyInfo prop = location.GetType().GetRuntimeProperty(info.Name);
                    prop.SetValue(this, info.GetValue(location,null) ,null);
                }

                // Both derived fields must be set after the copy loop, because they read values
                // the loop has just filled in.
                BarcodeField = location.ItemNumber;
                IsHomeLocationDisplay = IsHomeLocation.ToString();
              
            }
            public string IsHomeLocationDisplay { get; set; }
            public string BarcodeField { get; set; }

            /// <summary>
            /// Uom is set together with the inherited UOM to the same unit string, so the client
            /// can read either name.
            /// </summary>
            public String Uom { get; set; }

            public decimal GridQtyNotComplete { get; set; }
            public decimal GridAllocated { get; set; }
            public decimal GridNotAllocated { get; set; }
            public decimal GridUnknownAllocated { get; set; }
            public decimal GridQty { get; set; }
        }
        /// <summary>
        /// Builds the restock rows for the configured algorithm, adds a replenishment queue record
        /// for each row that has none yet, then returns the rows as JSON in eaches or cases.
        /// </summary>
        public ActionResult PopulateReplenishQueueItems(bool asEach = true, DateTime? start = null, DateTime? end = null)
        {
            List<RestockGrid> results = new List<RestockGrid>();
            if (Settings.ReplenishmentAlgorithm == ReplenishmentAlgorithm.Location)
            {
                results = InventoryService.GetRestockItems().Select(i => new RestockGrid(i)).ToList();
            }
            else if (Settings.ReplenishmentAlgorithm == ReplenishmentAlgorithm.Zone_OpenOrders)
            {
                // Zone_OpenOrders needs both start and end. A missing one makes .Value throw
                // InvalidOperationException.
                results = InventoryService.GetZoneReplenishmentWithSoftAllocation(start.Value, end.Value).Select(i => new RestockGrid(i)).ToList();
            }
            else
            {
                // Every algorithm other than Location and Zone_OpenOrders lands here, including
                // Zone.
                results = InventoryService.GetZoneReplenishment().Select(i => new RestockGrid(i)).ToList();
            }

            if (Settings.ReplenishmentAlgorithm == ReplenishmentAlgorithm.Location)
            {
                using (DataContext db = new DataContext(site.ConnectionString))
                {
                    foreach (RestockGrid restockGrid in results)
                    {
                        // The duplicate check is keyed on location plus item, ignoring Status and
                        // State. Any existing replenishment record for the pair, finished or not,
                        // blocks a new one. It queries the database only, so two rows with the
                        // same key in results both get added.
                        if (db.QueueRecords.FirstOrDefault(q => q.LocationId == restockGrid.LocationId
                                                                && q.ItemMasterId == restockGrid.ItemMasterId
                                                                && q.Operation == QueueOperation.Replenishment) == null)
                        {

                            Queue record = new Queue();
                            record.LocationId = restockGrid.LocationId;
                            record.ItemMasterId = restockGrid.ItemMasterId;
                            record.Operation = QueueOperation.Replenishment;
                            record.Status = QueueStatus.Available;
                            // The cast truncates toward zero, so a quantity of 7.9 becomes 7. The
                            // queue record is always stored in eaches, whatever asEach is.
                            record.Qty = (int)restockGrid.Quantity;
                            record.State = QueueRecordState.NotStarted;
                            record.RecordDateTime = System.DateTime.Now;
                            record.ModifiedDateTime = System.DateTime.Now;
                            record.UOM = UOM.Each;
                            db.QueueRecords.Add(record);
                        }
                    }

                    // One SaveChanges commits all new records together, after the loop.
                    db.SaveChanges();
                }
            }
            else
            {
                using (DataContext db = new DataContext(site.ConnectionString))
                {
                    foreach (RestockGrid restockGrid in results)
                    {
                        // Zone-based algorithms key the duplicate check on zone plus item instead
                        // of location plus item.
                        if (db.QueueRecords.FirstOrDefault(q => q.ZoneId == restockGrid.ZoneId
                                                                && q.ItemMasterId == restockGrid.ItemMasterId
                                                                && q.Operation == QueueOperation.Replenishment) == null)
                        {

                            Queue record = new Queue();
                            record.ZoneId = restockGrid.ZoneId;
                            record.ItemMasterId = restockGrid.ItemMasterId;
                            record.Operation = QueueOperation.Replenishment;
                            record.Status = QueueStatus.Available;
                            record.Qty = (int)restockGrid.Quantity;
                            record.State = QueueRecordState.NotStarted;
                            record.RecordDateTime = System.DateTime.Now;
                            record.ModifiedDateTime = System.DateTime.Now;
                            record.UOM = UOM.Each;
                            db.QueueRecords.Add(record);
                        }
                    }

                    db.SaveChanges();
                }
            }

            List<RestockGrid> data = new List<RestockGrid>();

            foreach (RestockGrid result in results)
            {
                // Each Grid value is either the raw each quantity or that quantity divided by the
                // case size. For example, Quantity 30 with CaseQuantity 12 gives 2.5 cases.
                result.GridQty = asEach ? result.Quantity : getCaseQty(result.CaseQuantity, result.Quantity);
                result.GridQtyNotComplete = asEach ? result.QtyNotComplete : getCaseQty(result.CaseQuantity, result.QtyNotComplete);
                result.GridAllocated = asEach ? result.Allocated : getCaseQty(result.CaseQuantity, result.Allocated);
                result.GridNotAllocated = asEach ? result.NotAllocated : getCaseQty(result.CaseQuantity, result.NotAllocated);
                result.GridUnknownAllocated = asEach ? result.UnknownAllocated : getCaseQty(result.CaseQuantity, result.UnknownAllocated);
                if (asEach)
                {
                    // Both unit properties get the same string, so the unit shown always matches
                    // the conversion chosen above.
                    result.Uom = UOM.Each.ToUOMString();
                    result.UOM = UOM.Each.ToUOMString();
                }
                else
                {
                    result.Uom = UOM.Case.ToUOMString();
                    result.UOM = UOM.Case.ToUOMString();
                }

                data.Add(result);
            }
            return Content(JsonConvert.SerializeObject(data), "application/json");
        }

        /// <summary>
        /// Returns the same converted rows as PopulateReplenishQueueItems but writes nothing to the
        /// queue. With no default case, an algorithm outside the three listed returns an empty JSON
        /// array.
        /// </summary>
        public ActionResult GetRestockData(bool asEach = true, DateTime? start = null, DateTime? end = null)
        {
            List<RestockGrid> results = new List<RestockGrid>();
            switch (Settings.ReplenishmentAlgorithm)
            {
                case ReplenishmentAlgorithm.Zone:
                    results = InventoryService.GetZoneReplenishment().Select(i => new RestockGrid(i)).ToList();
                    break;
                case ReplenishmentAlgorithm.Location:
                    results = InventoryService.GetRestockItems().Select(i => new RestockGrid(i)).ToList();
                    break;
                case ReplenishmentAlgorithm.Zone_OpenOrders:
                    results = InventoryService.GetZoneReplenishmentWithSoftAllocation(start.Value, end.Value).Select(i => new RestockGrid(i)).ToList();
                    break;
            }

            List<RestockGrid> data = new List<RestockGrid>();

            foreach (RestockGrid result in results)
            {
                result.GridQty = asEach ? result.Quantity : getCaseQty(result.CaseQuantity, result.Quantity);
                result.GridQtyNotComplete = asEach ? result.QtyNotComplete : getCaseQty(result.CaseQuantity, result.QtyNotComplete);
                result.GridAllocated = asEach ? result.Allocated : getCaseQty(result.CaseQuantity, result.Allocated);
                result.GridNotAllocated = asEach ? result.NotAllocated : getCaseQty(result.CaseQuantity, result.NotAllocated);
                result.GridUnknownAllocated = asEach ? result.UnknownAllocated : getCaseQty(result.CaseQuantity, result.UnknownAllocated);
                if (asEach)
                {
                    result.Uom = UOM.Each.ToUOMString();
                    result.UOM = UOM.Each.ToUOMString();
                }
                else
                {
                    result.Uom = UOM.Case.ToUOMString();
                    result.UOM = UOM.Case.ToUOMString();
                }

                data.Add(result);
            }
            return Content(JsonConvert.SerializeObject(data), "application/json");
        }

        /// <summary>
        /// Converts eaches to cases with plain decimal division and no rounding. For example, 30
        /// with a case size of 12 gives 2.5. A null, zero or negative case size gives 0 rather than
        /// the each quantity.
        /// </summary>
        private decimal getCaseQty(decimal? caseQuantity, decimal quantity)
        {
            decimal retVal = 0;
            if (caseQuantity != null && caseQuantity > 0)
                retVal = quantity / caseQuantity.Value;

            return retVal;
        }

        /// <summary>
        /// One row of the cycle count report. The same shape is serialized to JSON and written as
        /// CSV, where its public properties become the columns.
        /// </summary>
        public class CycleCountData
        {
            public string ItemNumber { get; set; }
            public int ItemId { get; set; }
            public string ItemDescription { get; set; }
            public DateTime? Date { get; set; }
            public int OldQty { get; set; }
            public int NewQty { get; set; }
            public string User { get; set; }
            public string Location { get; set; }

            public int LocationId { get; set; }
            public string LocationDisplay { get; set; }

            public int Delta { get; set; }
            public CycleCountData()
            {

            }

        }


        /// <summary>
        /// Returns completed cycle count history in a date window as JSON, optionally limited to
        /// changed counts and to substring matches on item, location and user, with item and
        /// location details added from Db.
        /// </summary>
        public ActionResult CycleCountReportData(DateTime startDate, DateTime? endDateTime = null, bool onlyDiscrepancies = true, string itemSearch = null, string locationSearch = null, string userSearch = null)
        {
            using (DataContext db = new DataContext(site.ConnectionString))
            {
                IQueryable<HistoryLog> q = db.HistoryLogs.AsQueryable();
                if (endDateTime == null)
                {
                    // A missing end defaults to the time of the call, so the window runs from
                    // startDate up to now.
                    endDateTime = DateTime.Now;
                }
                // Both ends of the window are inclusive.
                q = q.Where(h => h.Type == HistoryLogRecordType.CycleCountComplete && h.RecordDateTime >= startDate && h.RecordDateTime <= endDateTime.Value);
                if (onlyDiscrepancies)
                {
                    // Qty1 and Qty2 are compared as stored text here, while the loop below parses
                    // them as integers.
                    q = q.Where(h => h.Qty1 != h.Qty2);
                }
                if (!string.IsNullOrWhiteSpace(itemSearch))
                {
                    // Contains becomes a SQL LIKE match, so whether case matters depends on the
                    // database collation.
                    q = q.Where(h => h.ItemNumber.Contains(itemSearch));
                }

                if (!string.IsNullOrWhiteSpace(locationSearch))
                {
                    q = q.Where(h => h.Location1.Contains(locationSearch));
                }

                if (!string.IsNullOrWhiteSpace(userSearch))
                {
                    q = q.Where(h => h.User.Contains(userSearch));
                }

                List<CycleCountData> dataList = new List<CycleCountData>();
                // Enumerating q runs the query against db. The lookups inside the loop go through
                // the separate Db context, so each row costs up to two more queries.
                foreach (HistoryLog log in q)
                {
                    // int.Parse throws on a null or non-numeric Qty1 or Qty2, which fails the
                    // whole request. Delta is new minus old, so counting 7 where 10 was recorded
                    // gives -3.
                    CycleCountData cCount = new CycleCountData
                    {
                        ItemNumber = log.ItemNumber,
                        Date = log.RecordDateTime,
                        OldQty = int.Parse(log.Qty1),
                        NewQty = int.Parse(log.Qty2),
                        Delta = int.Parse(log.Qty2) - int.Parse(log.Qty1),
                        Location = log.Location1,
                        User = log.User
                    };

                    // Rows without an item number skip both lookups, including the location
                    // lookup. ItemId and LocationId then stay 0.
                    if (cCount.ItemNumber != null)
                    {
                        ItemMaster i = Db.ItemMasters.FirstOrDefault(o => o.ItemNumber == cCount.ItemNumber);
                        if (i != null)
                        {
                            cCount.ItemId = i.Id;
                            cCount.ItemDescription = i.ItemDescription;
                        }

                        // Location matches on Name. The report stores the name, and
                        // LocationDisplay supplies the friendlier DisplayName.
                        Location l = Db.Locations.FirstOrDefault(o => o.Name == cCount.Location);
                        if (l != null)
                        {
                            cCount.LocationId = l.Id;
                            cCount.LocationDisplay = l.DisplayName;
                        }
                    }

                    dataList.Add(cCount);
                }

                return Content(JsonConvert.SerializeObject(dataList), "application/json");
            }
        }

        /// <summary>
        /// Same filtering and row building as CycleCountReportData, returned as a downloadable CSV
        /// instead of JSON. Changes to one should be mirrored in the other.
        /// </summary>
        public ActionResult CycleCountReportDataCSV(DateTime startDate, DateTime? endDateTime = null, bool onlyDiscrepancies = true, string itemSearch = null, string locationSearch = null, string userSearch = null)
        {
            using (DataContext db = new DataContext(site.ConnectionString))
            {
                IQueryable<HistoryLog> q = db.HistoryLogs.AsQueryable();
                if (endDateTime == null)
                {
                    endDateTime = DateTime.Now;
                }
                q = q.Where(h => h.Type == HistoryLogRecordType.CycleCountComplete && h.RecordDateTime >= startDate && h.RecordDateTime <= endDateTime.Value);
                if (onlyDiscrepancies)
                {
                    q = q.Where(h => h.Qty1 != h.Qty2);
                }
                if (!string.IsNullOrWhiteSpace(itemSearch))
                {
                    q = q.Where(h => h.ItemNumber.Contains(itemSearch));
                }

                if (!string.IsNullOrWhiteSpace(locationSearch))
                {
                    q = q.Where(h => h.Location1.Contains(locationSearch));
                }

                if (!string.IsNullOrWhiteSpace(userSearch))
                {
                    q = q.Where(h => h.User.Contains(userSearch));
                }

                List<CycleCountData> dataList = new List<CycleCountData>();
                foreach (HistoryLog log in q)
                {
                    CycleCountData cCount = new CycleCountData
                    {
                        ItemNumber = log.ItemNumber,
                        Date = log.RecordDateTime,
                        OldQty = int.Parse(log.Qty1),
                        NewQty = int.Parse(log.Qty2),
                        Delta = int.Parse(log.Qty2) - int.Parse(log.Qty1),
                        Location = log.Location1,
                        User = log.User
                    };

                    if (cCount.ItemNumber != null)
                    {
                        ItemMaster i = Db.ItemMasters.FirstOrDefault(o => o.ItemNumber == cCount.ItemNumber);
                        if (i != null)
                        {
                            cCount.ItemId = i.Id;
                            cCount.ItemDescription = i.ItemDescription;
                        }

                        Location l = Db.Locations.FirstOrDefault(o => o.Name == cCount.Location);
                        if (l != null)
                        {
                            cCount.LocationId = l.Id;
                            cCount.LocationDisplay = l.DisplayName;
                        }
                    }

                    dataList.Add(cCount);
                }

                // CsvHelper writes a header row from the CycleCountData property names, then one
                // line per entry.
                StringWriter writer = new StringWriter();
                CsvWriter csv = new CsvWriter(writer);
                csv.WriteRecords(dataList);

                // GetBytes emits no byte order mark, so the file is plain UTF-8 text named
                // CycleCount.csv.
                return File(new System.Text.UTF8Encoding().GetBytes(writer.ToString()), "text/csv", "CycleCount.csv");
            }
        }

        [RolePermission]
        public ActionResult CycleCount()
        {
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();
            // The date range comes from the request Items settings here, whereas Replenishment
            // reads it from Settings.
            ViewBag.DateRange = ((AppSettings)HttpContext.Items["settings"])
                .OrderManagementDateRange;
            return View();
        }

        /// <summary>
        /// One row of the inventory summary. Each property except Group and LastPickedDateTime
        /// carries a SampleData attribute with a literal value.
        /// </summary>
        public class InventoryDisplay
        {
            [SampleData(100)]
            public int Quantity { get; set; }
            [SampleData(70)]
            public int CommittedQuantity { get; set; }
            [SampleData("Item1")]
            public string Item { get; set; }
            [SampleData(1)]
            public int ItemId { get; set; }
            [SampleData("ABC")]
            public string ItemDescription { get; set; }
            [SampleData(20)]
            public int HoldQuantity { get; set; }
            [SampleData(10)]
            public int AvailableQuantity { get; set; }
            [SampleData("Value1")]
            public string CustomField1 { get; set; }
            [SampleData("Value2")]
            public string CustomField2 { get; set; }
            [SampleData("Value3")]
            public string CustomField3 { get; set; }
            [SampleData("Value4")]
            public string CustomField4 { get; set; }
            [SampleData("Master Item")]
            public string MasterItem { get; set; }
            [SampleData("Inventory Cost")]
            public decimal InventoryCost { get; set; }
            public string Group { get; set; }
            public DateTime? LastPickedDateTime { get; set; }

        }

        /// <summary>
        /// Resolves display names for the four item custom fields. Where no label row exists for a
        /// field number, it falls back to "Custom Field N". If several rows share a number, the
        /// first one returned wins.
        /// </summary>
        [RolePermission]
        public ActionResult InventorySummary()
        {
       
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();

            List<CustomFieldLabel> fieldLabels = Db.CustomFieldLabels.Where(c => c.FieldType == CustomFieldType.ItemMaster).ToList();
            CustomFieldLabel cfl1 = fieldLabels.FirstOrDefault(c => c.Field == 1);
            if (cfl1 == null)
            {
                ViewBag.CustomFieldLabel1 = "Custom Field 1";
            }
            else
            {
                ViewBag.CustomFieldLabel1 = cfl1.DisplayName;
            }

            CustomFieldLabel cfl2 = fieldLabels.FirstOrDefault(c => c.Field == 2);
            if (cfl2 == null)
            {
                ViewBag.CustomFieldLabel2 = "Custom Field 2";
            }
            else
            {
                ViewBag.CustomFieldLabel2 = cfl2.DisplayName;
            }

            CustomFieldLabel cfl3 = fieldLabels.FirstOrDefault(c => c.Field == 3);
            if (cfl3 == null)
            {
                ViewBag.CustomFieldLabel3 = "Custom Field 3";
            }
            else
            {
                ViewBag.CustomFieldLabel3 = cfl3.DisplayName;
            }

            CustomFieldLabel cfl4 = fieldLabels.FirstOrDefault(c => c.Field == 4);
            if (cfl4 == null)
            {
                ViewBag.CustomFieldLabel4 = "Custom Field 4";
            }
            else
            {
                ViewBag.CustomFieldLabel4 = cfl4.DisplayName;
            }
            return View();
        }

        /// <summary>
        /// Returns one summary row per matching item with on-hand, hold, committed, available and
        /// cost figures. Items with no inventory rows appear only when includeZero is set.
        /// </summary>
        public ActionResult InventorySummaryList(string itemNumber = null, string itemDescription = null,
            bool includeZero = false)
        {
            IQueryable<ItemMaster> q = null;
            List<InventoryDisplay> results = new List<InventoryDisplay>();
            q = Db.ItemMasters;
            // Only null skips a filter. An empty string still adds a Contains condition, which
            // matches every item.
            if (itemNumber != null)
            {
                q = q.Where(i => i.ItemNumber.Contains(itemNumber));
            }

            if (itemDescription != null)
            {
                q = q.Where(i => i.ItemDescription.Contains(itemDescription));
            }

            // Sums each-unit quantities on order lines that are neither Complete nor Packed, per
            // item. This is the committed stock in eaches.
            var orderedEachesByItemId = Db.OrderDetails.Where(od=>od.Status!=OrderDetailStatus.Complete && od.Status!=OrderDetailStatus.Packed && od.UnitOfMeasure == UOM.Each )
                .GroupBy(od => new { od.ItemMasterId }).Select(g => new
                {
                    itemMasterId = g.Key.ItemMasterId,
                    allocated = g.Sum(od => od.Quantity)
                }).ToDictionary(x => new { x.itemMasterId }, x => x);

            // Case-unit open lines are summed the same way. Grouping also carries the ItemMaster
            // so its CaseQuantity can turn cases into eaches later.
            var orderedCasesByItemId = Db.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.UnitOfMeasure == UOM.Case)
                .GroupBy(od => new { od.ItemMasterId, od.ItemMaster }).Select(g => new {
                        itemMasterId = g.Key.ItemMasterId,
                        itemMaster = g.Key.ItemMaster,
                        allocated = g.Sum(od => od.Quantity)
                    }).ToDictionary(x => new { x.itemMasterId }, x => x);

            foreach (ItemMaster i in q.ToList())
            {
                int committedQuantity = 0;
                int totalInventory = 0;
                int holdQuantity = 0;

                // The dictionaries are keyed by anonymous objects, which compare by value. This
                // lookup key matches only while its property name, order and type agree with the
                // key built in the ToDictionary calls.
                var idComparable = new { itemMasterId = i.Id };
                
                if (orderedEachesByItemId.ContainsKey(idComparable))
                {
                    committedQuantity += orderedEachesByItemId[idComparable].allocated;
                }

                // Case orders count only when MultipleUOM is on and the item has a case size. For
                // example, 10 eaches plus 2 cases of 12 commit 34.
                if (Settings.MultipleUOM && orderedCasesByItemId.ContainsKey(idComparable))
                {
                    if (orderedCasesByItemId[idComparable].itemMaster.CaseQuantity != null)
                    {
                        committedQuantity += orderedCasesByItemId[idComparable].allocated *
                                             orderedCasesByItemId[idComparable].itemMaster.CaseQuantity.Value;
                    }
                }

                if (i.Inventories.Any())
                {
                    // On-hand quantity excludes Hold locations, and hold stock is reported
                    // separately. For example, 100 on hand with 70 committed gives 30 available.
                    // The 20 on hold is not subtracted, and available can go negative.
                    totalInventory = i.Inventories.Where(inv => inv.Location.LocType != LocationType.Hold)
                        .Sum(s => s.Quantity);
                    holdQuantity = i.Inventories.Where(inv => inv.Location.LocType == LocationType.Hold)
                        .Sum(s => s.Quantity);
                    // InventoryCost values only non-hold stock. LastPickedDateTime keeps the date
                    // and drops the time of day.
                    var a = new InventoryDisplay
                    {
                        Quantity = totalInventory,
                        CommittedQuantity = committedQuantity,
                        HoldQuantity = holdQuantity,
                        AvailableQuantity = totalInventory - committedQuantity,
                        Item = i.ItemNumber,
                        ItemId = i.Id,
                        ItemDescription = i.ItemDescription,
                        CustomField1 = i.CustomField1,
                        CustomField2 = i.CustomField2,
                        CustomField3 = i.CustomField3,
                        CustomField4 = i.CustomField4,
                        MasterItem = i.PalletUnitLabel,
                        InventoryCost = totalInventory * i.UnitCost,
                        LastPickedDateTime = i.LastPickedDateTime.Date
                    };

                    results.Add(a);
                }
                else if (includeZero)
                {
                    var a = new InventoryDisplay
                    {
                        Quantity = 0,
                        CommittedQuantity = committedQuantity,
                        HoldQuantity = 0,
                        AvailableQuantity = 0 - committedQuantity,
                        Item = i.ItemNumber,
                        ItemId = i.Id,
                        ItemDescription = i.ItemDescription,
                        CustomField1 = i.CustomField1,
                        CustomField2 = i.CustomField2,
                        CustomField3 = i.CustomField3,
                        CustomField4 = i.CustomField4,
                        InventoryCost = 0
                    };

                    results.Add(a);

                }
            }

            return Content(JsonConvert.SerializeObject(results), "application/json");
        }

        /// <summary>
        /// One row of the empty locations report. Zone, PutawayZone and Area hold names, with an
        /// empty string when the location has none.
        /// </summary>
        public class EmptyLocationDisplay
        {
            public string Location { get; set; }
            public string LocationDisplay { get; set; }
            public int LocationId { get; set; }
            public string LocationType { get; set; }
            public string LocationSize { get; set; }
            public string Zone { get; set; }
            public string PutawayZone { get; set; }
            public string Area { get; set; }
            public string Group { get; set; }
        }

        public ActionResult EmptyLocations()
        {
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();
            ViewBag.DateRange = ((AppSettings)HttpContext.Items["settings"]).OrderManagementDateRange;
            return View();
        }

        /// <summary>
        /// Lists pick and reserve locations with no inventory rows, in putaway order, excluding the
        /// location named UNKNOWN.
        /// </summary>
        public ActionResult GetEmptyLocations()
        {
            IQueryable<Location>
                q = Db.Locations.Include(l => l.Inventories).Include(l => l.Zone).Include(l => l.PutawayZone);

            // Empty means no inventory rows, so a location that still has a zero-quantity row is
            // not listed. Sorting runs in SQL. The projection runs in memory after ToList, so its
            // ToString calls and null checks execute as plain C#.
            List<EmptyLocationDisplay> data = q.Where(l => l.Inventories.Count == 0 && (l.LocType == LocationType.Pick || l.LocType == LocationType.Reserve) && l.Name != "UNKNOWN").OrderBy(l => l.PutawaySequence)
                .ToList().Select(l => new EmptyLocationDisplay()
                {
                    Location = l.Name,
                    LocationDisplay = l.DisplayName,
                    LocationId = l.Id,
                    LocationType = l.LocType.ToString(),
                    LocationSize = l.Size.ToString(),
                    Zone = (l.Zone != null) ? l.Zone.Name : "",
                    PutawayZone = (l.PutawayZone != null) ? l.PutawayZone.Name : "",
                    Area = (l.Area != null) ? l.Area.Name : "",
                    Group = l.Group
                }).ToList();
       
            return Content(JsonConvert.SerializeObject(data), "application/json");
        }
    }
}
