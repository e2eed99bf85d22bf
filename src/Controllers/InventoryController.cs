/*
 * Serves the inventory screens and the cycle-count confirmation workflow as MVC actions that
 * return views, JSON, CSV files or plain status strings. The constructor picks the site for the
 * request's host name, opens a DataContext on that site's connection string and loads the first
 * AppSettings row. Every action reads and writes through that one Db. Inventory listings compute
 * an allocated quantity per item and location by summing open order detail quantities in memory
 * and matching them to rows through an anonymous-type key. Cycle counts are grouped by location,
 * user and ByItem for display, and CycleCountAction applies, cancels or re-queues them using
 * InventoryService, HostService and a WorkQueueController that all work on the same Db.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Web.Mvc;
using TabletDirector.Models.DatabaseModels;
using MvcPaging;
using TabletDirector.Models;
using System.Data.Entity;
using TabletDirector.Models.ViewModels;
using System.Text;
using Microsoft.AspNet.Identity;
using TabletDirector.LocalServices;
using TabletDirector.Models.Enums;
using System.Configuration;
using Newtonsoft.Json;
using TabletDirector.Filters;
using TabletDirector.Helpers;
using TabletDirector.Services;
using TabletDirector.Models.ImportModels;
using EntityFramework.Extensions;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
    /// <summary>
    /// Builds its own DataContext per request from the site chosen by host name, so every query
    /// below targets that site's database.
    /// </summary>
    public class InventoryController : Controller
    {
        /// <summary>
        /// Kept only so the recount branch of CycleCountAction can pass it to the
        /// WorkQueueController it creates.
        /// </summary>
        private LocalServices.ILoggerService _logger;
        /// <summary>
        /// Runs before any action. If the site cannot be resolved, it writes a 500 response and
        /// returns early, so Db, Settings and SecurityService stay unset for that request.
        /// </summary>
        public InventoryController(LocalServices.IInventoryService invService,LocalServices.HostService hostService, DataContext db, ISecurity security, LocalServices.ILoggerService loggerService)
        {
            _logger = loggerService;
            InventoryService = invService;
            HostService = hostService;

            // The request's host name is the key used to find the matching Sites row when more
            // than one site exists.
            var hostName = System.Web.HttpContext.Current.Request.Url.Host;
            var masterDb = new MasterDataContext();
            // With several sites configured, the host name must match a site's HostName exactly.
            // With one site or none, the first row is taken whatever the host.
            if (masterDb.Sites.Count() > 1)
                {
                    Site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);
                    if (Site == null)
                    {
                        // The response gets a 500 status and a description naming the host, with
                        // its body suppressed. CompleteRequest then ends the pipeline, so no
                        // action runs.
                        System.Web.HttpContext.Current.Response.StatusCode = 500;
                        System.Web.HttpContext.Current.Response.StatusDescription = "This site [" + hostName + "] is not yet setup.  Contact your support administrator.";
                        System.Web.HttpContext.Current.Response.SuppressContent = true;
                        System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                        return;
                    }
                }
                else
                {
                    // FirstOrDefault gives null when the Sites table is empty, and the next line
                    // dereferences Site.
                    Site = masterDb.Sites.FirstOrDefault();
                }

                // If this is the standalone site then set the connection string to the local web.config
                if (Site.IsStandalone)
                {
                    // The connection string is changed only on the loaded Site object. masterDb is
                    // never saved here, so the master database keeps its stored value.
                    Site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
                }
            // All later reads and writes in this controller go through this context. Dispose
            // releases it.
            Db = new DataContext(Site.ConnectionString);
            // First throws when the AppSettings table is empty. Settings is read later by
            // InventoryList (MultipleUOM) and by the cycle-count history log time conversion.
            Settings = Db.AppSettings.First();
            SecurityService = security;
        }

        /// <summary>
        /// Set once in the constructor. InventoryService.Db is reassigned to this controller's Db
        /// before cycle-count adjustments.
        /// </summary>
        private LocalServices.IInventoryService InventoryService { get; set; }
        private LocalServices.HostService HostService { get; set; }
        private DataContext Db { get; set; }
        private Services.ISecurity SecurityService { get; set; }

        private TabletDirector.Models.DatabaseModels.Site Site { get; set; }
        private TabletDirector.Models.DatabaseModels.AppSettings Settings { get; set; }

        #region Web Views
        //
        // GET: /Inventory/
        [RolePermission]
        public ViewResult Index()
        {
            // Reads the page size from the AppSettings object stored in HttpContext.Items under
            // "settings", not from the Settings property loaded in the constructor.
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();

            // Loads every ItemMaster custom field label in one query, then picks the labels for
            // fields 1 to 4 in memory.
            var customFieldLabels = Db.CustomFieldLabels.Where(c => c.FieldType == CustomFieldType.ItemMaster).ToList();

            // Each of the four slots uses the configured DisplayName when a label row exists for
            // that field number. Otherwise it falls back to "Custom Field N".
            var customField1 = customFieldLabels.FirstOrDefault(c => c.Field == 1);
            if (customField1 != null)
                ViewBag.CustomFieldLabel1 = customField1.DisplayName;
            else
                ViewBag.CustomFieldLabel1 = "Custom Field 1";

            var customField2 = customFieldLabels.FirstOrDefault(c => c.Field == 2);
            if (customField2 != null)
                ViewBag.CustomFieldLabel2 = customField2.DisplayName;
            else
                ViewBag.CustomFieldLabel2 = "Custom Field 2";

            var customField3 = customFieldLabels.FirstOrDefault(c => c.Field == 3);
            if (customField3 != null)
                ViewBag.CustomFieldLabel3 = customField3.DisplayName;
            else
                ViewBag.CustomFieldLabel3 = "Custom Field 3";

            var customField4 = customFieldLabels.FirstOrDefault(c => c.Field == 4);
            if (customField4 != null)
                ViewBag.CustomFieldLabel4 = customField4.DisplayName;
            else
                ViewBag.CustomFieldLabel4 = "Custom Field 4";
            return View();
        }

        #endregion

        #region Web Methods
        //GET: Getting inventory by filters
        public ActionResult InventoryListByFilter(int page = 1, string sidx = "ItemMaster.ItemNumber", string sord = "ASC", string location = null,
            string item = null, string itemDescription = null)
        {
            // Page size comes from the per-request settings item, as in Index.
            var pageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize;
            // Dynamic LINQ sort expression such as "ItemMaster.ItemNumber ASC". sidx must name a
            // property path on Inventory and sord must be ASC or DESC for OrderBy to parse it.
            var sortField = sidx + " " + sord;

            // Each filter is applied only when its argument is non-null, and all filters use
            // Contains for substring matching. Filters combine with AND.
            var inv = Db.Inventories.Include(i => i.ItemMaster).Include(i => i.Location).AsQueryable();
            if (location != null)
                inv = inv.Where(i => i.Location.Name.Contains(location));
            if (item != null)
                inv = inv.Where(i => i.ItemMaster.ItemNumber.Contains(item));
            if (itemDescription != null)
                inv = inv.Where(i => i.ItemMaster.ItemDescription.Contains(itemDescription));
            // The ordering is applied before paging so pages are stable across requests.
            inv = inv.OrderBy(sortField);

            // The page parameter is 1-based while ToPagedList takes a 0-based index, so page 1
            // becomes index 0.
            var inventoryItems = inv.ToPagedList(page - 1, pageSize);

            // Get the allocated amount for each inventory item
            var allocation = Db.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.PickLocationId != null)
                .GroupBy(od => new { od.ItemMasterId, PickLocationId = (int)od.PickLocationId })
                .Select(g => new { itemMasterId = g.Key.ItemMasterId, locationId = g.Key.PickLocationId, allocated = g.Sum(od => od.Quantity) })
                .ToDictionary(x => new { itemMasterId = x.itemMasterId, locationId = x.locationId });

            // Allocated quantity is filled in only for rows on the current page. The key must have
            // the same property names, order and types as the dictionary key built above for the
            // lookup to match. Rows with no open order details keep their existing
            // AllocatedQuantity.
            foreach (var item2 in inventoryItems)
            {
                var key = new { itemMasterId = item2.ItemMasterId, locationId = item2.LocationId };
                if (allocation.ContainsKey(key))
                    item2.AllocatedQuantity = allocation[key].allocated;
            }

            // Renders the partial list view with the paged, allocation-filled inventory.
            return PartialView("_InventoryList", inventoryItems);
        }

        //GET: Get all inventory
        public ActionResult InventoryList(string itemNumber = null, string itemDescription = null, string location = null,
            bool top100 = true)
        {
            // Builds a filtered query and returns JSON rather than a view. Empty and null filter
            // values are both ignored here.
            IQueryable<Inventory> query = null;
            query = Db.Inventories.Include(i => i.ItemMaster);
            if (!string.IsNullOrEmpty(itemNumber))
                query = query.Where(i => i.ItemMaster.ItemNumber.ToUpper().Contains(itemNumber.ToUpper()));
            if (!string.IsNullOrEmpty(itemDescription))
                query = query.Where(i => i.ItemMaster.ItemDescription.ToUpper().Contains(itemDescription.ToUpper()));
            if (!string.IsNullOrEmpty(location))
            {
                // Location text is matched case-insensitively against Name or DisplayName. The
                // matching ids are loaded first, and the list is then used as an IN filter on the
                // inventory query.
                var locs = Db.Locations.Where(l => l.Name.ToUpper().Contains(location.ToUpper()) || l.DisplayName.ToUpper().Contains(location.ToUpper())).Select(l => l.Id).ToList();
                query = query.Where(i => locs.Contains(i.LocationId));
            }
            // When top100 is true (the default), at most 100 rows are returned. No ordering is
            // applied first, so which 100 rows come back is up to the database.
            if(top100)
                query = query.Take(100);

            // The query runs here. Allocation lookups and the display projection below work on
            // these in-memory rows.
            var inventoryItems = query.ToList();

            // Get the allocated amount for each inventory item in UOM.EACH
            var allocation = Db.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.PickLocationId != null
                && od.UnitOfMeasure == UOM.Each)
                .GroupBy(od => new { od.ItemMasterId, PickLocationId = (int)od.PickLocationId })
                .Select(g => new { itemMasterId = g.Key.ItemMasterId, locationId = g.Key.PickLocationId, allocated = g.Sum(od => od.Quantity) })
                .ToDictionary(x => new { itemMasterId = x.itemMasterId, locationId = x.locationId });

            // If multiple UOM is enabled, get the allocated for UOM.CASE
            var caseAllocation = Db.OrderDetails.Include(od => od.ItemMaster).Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.PickLocationId != null
                && od.UnitOfMeasure == UOM.Case)
                .GroupBy(od => new { od.ItemMasterId, PickLocationId = (int)od.PickLocationId, od.ItemMaster })
                .Select(g => new { itemMasterId = g.Key.ItemMasterId, itemMaster = g.Key.ItemMaster, locationId = g.Key.PickLocationId, allocated = g.Sum(od => od.Quantity) })
                .ToDictionary(x => new { itemMasterId = x.itemMasterId, locationId = x.locationId });

            // Each-unit allocation is added first, then case allocation converted to eaches, so
            // AllocatedQuantity ends up as the total in eaches.
            foreach (var item in inventoryItems)
            {
                var key = new { itemMasterId = item.ItemMasterId, locationId = item.LocationId };

                // Adds the open Each-unit order quantity for this item and location to whatever
                // AllocatedQuantity the row already holds.
                if (allocation.ContainsKey(key))
                    item.AllocatedQuantity += allocation[key].allocated;

                // If Multiple UOM is Enabled, convert allocation
                if (Settings.MultipleUOM && caseAllocation.ContainsKey(key))
                {
                    // Case orders are counted only when MultipleUOM is on and the item has a
                    // CaseQuantity. For example, 3 cases open with CaseQuantity 12 add 36 eaches.
                    if (caseAllocation[key].itemMaster.CaseQuantity != null)
                        item.AllocatedQuantity = item.AllocatedQuantity + caseAllocation[key].allocated * (int)caseAllocation[key].itemMaster.CaseQuantity;
                }
            }

            // Flattens each row into InventoryDisplay. Case figures divide eaches by CaseQuantity
            // rounded to 2 places, for example 30 eaches at 12 per case gives 2.50. A null or
            // non-positive CaseQuantity yields 0. Missing related names become empty strings.
            var nonPageResult = inventoryItems.Select(i => new InventoryDisplay
            {
                Id = i.Id,
                Quantity = i.Quantity,
                CaseQuantity = i.ItemMaster.CaseQuantity == null ? 0 : i.ItemMaster.CaseQuantity <= 0 ? 0 : Math.Round((decimal)i.Quantity / (decimal)(int)i.ItemMaster.CaseQuantity, 2),
                AllocatedQuantity = i.AllocatedQuantity,
                AllocatedCaseQuantity = i.ItemMaster.CaseQuantity == null ? 0 : i.ItemMaster.CaseQuantity <= 0 ? 0 : Math.Round((decimal)i.AllocatedQuantity / (decimal)(int)i.ItemMaster.CaseQuantity, 2),
                CreateDateTime = i.CreateDateTime.Date,
                Item = i.ItemMaster.ItemNumber,
                ItemId = i.ItemMaster.Id,
                ItemDescription = i.ItemMaster.ItemDescription,
                Location = i.Location.Name,
                LocationId = i.LocationId,
                LocType = i.Location.LocType.ToString(),
                LocZone = i.Location.Zone != null ? i.Location.Zone.Name : "",
                LocArea = i.Location.Area != null ? i.Location.Area.Name : "",
                LocPutawayZone = i.Location.PutawayZone != null ? i.Location.PutawayZone.Name : "",
                CycleCount = i.Location.CycleCountStatus.ToString(),
                CycleCountUser = i.Location.LastCycleCountUser != null ? i.Location.LastCycleCountUser.UserName : "",
                LastCycleCountDate = i.Location.LastCycleCountDateTime == null ? (DateTime?)null : ((DateTime)i.Location.LastCycleCountDateTime).Date,
                PickSeq = i.Location.PickSequence,
                AllocSeq = i.Location.AllocationSequence,
                PutawaySeq = i.Location.PutawaySequence,
                PickLast = i.Location.PickLast,
                LocEnableReplenish = i.Location.EnableRestock,
                ReqLot = i.ItemMaster.RequireLotNumber,
                ReqSerial = i.ItemMaster.RequireSerialNumber,
                ReqProdDate = i.ItemMaster.RequireProductionDate,
                HomeLoc = i.ItemMaster.HomeLocation != null ? i.ItemMaster.HomeLocation.Name : "",
                ZoneRestrictions = GetZoneRestrictions(i),
                ItemPutawayZone = i.ItemMaster.PutawayZone != null ? i.ItemMaster.PutawayZone.Name : "",
                ItemEnableReplenish = i.ItemMaster.EnableRestock,
                ReplenishQty = i.ItemMaster.RestockQuantity,
                MinQty = i.ItemMaster.MinSlotQuantity,
                ReplenishQtyM = i.ItemMaster.RestockQuantityM,
                MinQtyM = i.ItemMaster.MinSlotQuantityM,
                Weight = i.ItemMaster.ItemWeight,
                Cube = i.ItemMaster.ItemCube,
                CaseQty = i.ItemMaster.CaseQuantity == null ? 0 : (int)i.ItemMaster.CaseQuantity,
                MasterItem = i.ItemMaster.PalletUnitLabel,
                User = i.User != null ? i.User.UserName : "",
                CustomField1 = i.ItemMaster.CustomField1,
                CustomField2 = i.ItemMaster.CustomField2,
                CustomField3 = i.ItemMaster.CustomField3,
                CustomField4 = i.ItemMaster.CustomField4,
                UpdatedDateTime = i.UpdatedDateTime.Date,
                LocGroup = i.Location.Group
            }).ToList();

            // total is the count of returned rows, so with top100 it never exceeds 100 even when
            // more inventory matches.
            var result = new
            {
                records = nonPageResult,
                total = nonPageResult.Count
            };
            return Content(JsonConvert.SerializeObject(result), "application/json");
        }

        // Get the zone restrictions
        private string GetZoneRestrictions(Inventory i)
        {
            return "";
        }

        /// <summary>
        /// Flat row sent as JSON by InventoryList. Quantities in eaches are ints, while case
        /// equivalents are decimals rounded to 2 places.
        /// </summary>
        public class InventoryDisplay
        {
            public int Id { get; set; }
            public int Quantity { get; set; }
            /// <summary>
            /// Quantity divided by the item's CaseQuantity, or 0 when CaseQuantity is null or not
            /// positive.
            /// </summary>
            public decimal CaseQuantity { get; set; }
            public int OldQuantity { get; set; }
            public decimal OldCaseQuantity { get; set; }
            /// <summary>
            /// Open Each orders plus open Case orders converted to eaches, the latter only when
            /// MultipleUOM is enabled.
            /// </summary>
            public int AllocatedQuantity { get; set; }
            public decimal AllocatedCaseQuantity { get; set; }
            public DateTime CreateDateTime { get; set; }
            public DateTime UpdatedDateTime { get; set; }
            public string User { get; set; }
            public string Item { get; set; }
            public int ItemId { get; set; }
            public string ItemDescription { get; set; }
            public string Location { get; set; }
            public int LocationId { get; set; }
            public string LocType { get; set; }
            public string LocZone { get; set; }
            public string LocArea { get; set; }
            public string LocGroup { get; set; }
            public string LocPutawayZone { get; set; }
            public string CycleCount { get; set; }
            public string CycleCountUser { get; set; }
            public DateTime? LastCycleCountDate { get; set; }
            public int PickSeq { get; set; }
            public int AllocSeq { get; set; }
            public int PutawaySeq { get; set; }
            public bool PickLast { get; set; }
            public bool LocEnableReplenish { get; set; }
            public bool ReqLot { get; set; }
            public bool ReqSerial { get; set; }
            public bool ReqProdDate { get; set; }
            public string HomeLoc { get; set; }
            public string ZoneRestrictions { get; set; }
            public string ItemPutawayZone { get; set; }
            public string MasterItem { get; set; }
            public bool ItemEnableReplenish { get; set; }
            public int ReplenishQty { get; set; }
            public int MinQty { get; set; }
            public int ReplenishQtyM { get; set; }
            public int MinQtyM { get; set; }
            public decimal Weight { get; set; }
            public decimal Cube { get; set; }
            /// <summary>
            /// The item's units per case, or 0 when unset.
            /// </summary>
            public int CaseQty { get; set; }
            public string CustomField1 { get; set; }
            public string CustomField2 { get; set; }
            public string CustomField3 { get; set; }
            public string CustomField4 { get; set; }
        }

        //
        // GET: /Inventory/Export
        public ActionResult ExportToCsv(string sidx = "ItemMaster.ItemNumber", string sord = "ASC", string location = null,
            string item = null, string itemDescription = null)
        {
            // Uses the same filters and sort as InventoryListByFilter but without paging, so every
            // matching row is written.
            var sortField = sidx + " " + sord;

            var inv = Db.Inventories.Include(i => i.ItemMaster).Include(i => i.Location).AsQueryable();
            if (location != null)
                inv = inv.Where(i => i.Location.Name.Contains(location));
            if (item != null)
                inv = inv.Where(i => i.ItemMaster.ItemNumber.Contains(item));
            if (itemDescription != null)
                inv = inv.Where(i => i.ItemMaster.ItemDescription.Contains(itemDescription));
            inv = inv.OrderBy(sortField);

            // Get the allocated amount for each inventory item
            var allocation = Db.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.PickLocationId != null)
                .GroupBy(od => new { od.ItemMasterId, PickLocationId = (int)od.PickLocationId })
                .Select(g => new { itemMasterId = g.Key.ItemMasterId, locationId = g.Key.PickLocationId, allocated = g.Sum(od => od.Quantity) })
                .ToDictionary(x => new { itemMasterId = x.itemMasterId, locationId = x.locationId });

            // All matching rows are loaded at once before the CSV is built.
            var inventoryItemList = inv.ToList();

            var csv = new StringBuilder();
            // The header and the row format below must keep the same eight columns in the same
            // order.
            var line = string.Format("Id,Item,Description,Location,Quantity,Allocated,Created,CreatedBy");
            csv.AppendLine(line);

            foreach (var item2 in inventoryItemList)
            {
                var key = new { itemMasterId = item2.ItemMasterId, locationId = item2.LocationId };
                if (allocation.ContainsKey(key))
                    item2.AllocatedQuantity = allocation[key].allocated;

                // Text columns and the creation time are wrapped in double quotes, while numeric
                // columns are written bare. The creation time uses the server culture's default
                // DateTime format.
                line = string.Format("{0},\"{1}\",\"{2}\",\"{3}\",{4},{5},\"{6}\",\"{7}\"",
                    item2.Id, item2.ItemMaster.ItemNumber, item2.ItemMaster.ItemDescription, item2.Location.Name, item2.Quantity, item2.AllocatedQuantity, item2.CreateDateTime,
                    item2.User != null ? item2.User.UserName : "");
                csv.AppendLine(line);
            }

            // Encodes the CSV as UTF-8 without a byte-order mark and sends it as a download named
            // InventoryFiltered.csv.
            return File(new UTF8Encoding().GetBytes(csv.ToString()), "text/csv", "InventoryFiltered.csv");
        }

        //
        // GET: /Inventory/Create
        [RolePermission]
        public ActionResult Create()
        {
            return View();
        }

        //
        // POST: /Inventory/Create
        [HttpPost]
        [RolePermission]
        public ActionResult Create(Inventory inventory)
        {
            if (ModelState.IsValid)
            {
                // The creation time is the server's local time converted to the time zone id
                // stored in AppSettings. FindSystemTimeZoneById throws if that id is unknown on
                // the server.
                inventory.CreateDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(Db.AppSettings.First().TimeZone));
                Db.Inventories.Add(inventory);
                Db.SaveChanges();
                return RedirectToAction("Index");
            }

            return View(inventory);
        }

        //
        // GET: /Inventory/Edit/5
        [RolePermission]
        public ActionResult Edit(int id)
        {
            // ViewBag.CanEdit is true only when the user's INVENTORY/EDIT level is exactly Edit.
            // Any other level shows the record read-only.
            Inventory inventory = Db.Inventories.Find(id);
            bool canEdit = false;
            string id2 = User.Identity.GetUserId();
            // The level is looked up per user id for the INVENTORY area and EDIT function.
            var level = SecurityService.GetSecurityLevel(id2, "INVENTORY", "EDIT");
            if (level == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            return View(inventory);
        }

        //
        // POST: /Inventory/Edit/5
        [HttpPost]
        [RolePermission]
        public ActionResult Edit(Inventory inventory)
        {
            if (ModelState.IsValid)
            {
                // The posted entity is not saved directly. Only its location, item and quantity go
                // to AdjustInventory, with null for the user and the last argument.
                InventoryService.AdjustInventory(inventory.LocationId, inventory.ItemMasterId, inventory.Quantity, null, null);
                // Redirects back to the GET Edit page for the same record, so a browser refresh
                // does not repost the change.
                return RedirectToAction("Edit", new { id = inventory.Id });
            }

            return View(inventory);
        }

        //
        // GET: /Inventory/Delete/5
        [RolePermission]
        public ActionResult Delete(int id)
        {
            // Shows the confirmation view for the record.
            Inventory inventory = Db.Inventories.Find(id);
            return View(inventory);
        }

        //
        // POST: /Inventory/Delete/5
        [HttpPost, ActionName("Delete")]
        [RolePermission]
        public ActionResult DeleteConfirmed(int id)
        {
            // The record is removed and saved immediately after the POST confirmation.
            Inventory inventory = Db.Inventories.Find(id);
            Db.Inventories.Remove(inventory);
            Db.SaveChanges();
            return RedirectToAction("Index");
        }

        #endregion


        [RolePermission]
        public ActionResult CycleCountConfirm()
        {
            // Same pattern as Edit: ViewBag.CanEdit reflects whether the user's
            // INVENTORY/CYCLECOUNTCONFIRM level is Edit, and the view gets the report page size.
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();
            bool canEdit = false;
            string id2 = User.Identity.GetUserId();
            var level = SecurityService.GetSecurityLevel(id2, "INVENTORY", "CYCLECOUNTCONFIRM");
            if (level == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;
            return View();
        }

        /// <summary>
        /// Returns every pending cycle count as JSON grid rows for the confirmation screen. There
        /// is one row per location, user and ByItem combination, each with its counted items
        /// nested.
        /// </summary>
        public ActionResult CycleCountContent()
        {
            var model = new List<CycleCountGrid>();

            // Grouping by Location, User and ByItem means a location counted by two users, or
            // counted both location-wide and by item, produces separate groups. CountedDateTime is
            // the earliest count in the group.
            var cycleCounts = Db.CycleCounts.Include(cycleCount => cycleCount.Location).Include(cycleCount => cycleCount.ItemMaster)
                .GroupBy(cycleCount => new { cycleCount.Location, cycleCount.User, cycleCount.ByItem })
                .Select(gr => new ViewCycleCountConfirm
                {
                    Location = gr.Key.Location,
                    User = gr.Key.User,
                    ByItem = gr.Key.ByItem,
                    CountedDateTime = gr.Min(cycleCount => cycleCount.CountedDateTime),
                    Items = gr.Select(cycleCount =>
                        new ViewCycleCountConfirmItem
                        {
                            CycleCountId = cycleCount.Id,
                            Item = cycleCount.ItemMaster,
                            NewQuantity = cycleCount.Quantity,
                            OldQuantity = cycleCount.OldQuantity
                        })
                }).ToList();

            foreach (var group in cycleCounts)
            {
                // The string "true" means every item in the group counted the same as its old
                // quantity. Any single difference flips it to "false".
                var delta = "true";
                // AttributesDelta is sent as true for every item.
                const bool attributesDelta = true;
                var items = new List<CycleCountItemGrid>();
                foreach (var item in group.Items)
                {
                    if (item.NewQuantity - item.OldQuantity != 0)
                        delta = "false";
                    // Case columns convert eaches with CaseQtyConvert and round to 2 places, for
                    // example 25 eaches at 12 per case gives 2.08. Delta is new minus old, so 8
                    // counted against 10 gives -2.
                    items.Add(new CycleCountItemGrid
                    {
                        Location = group.Location.DisplayName,
                        Item = item.Item.ItemNumber,
                        ItemDescription = item.Item.ItemDescription,
                        AttributesDelta = attributesDelta,
                        LinkItem = "../ItemMaster/Edit/" + item.Item.Id,
                        OldQuantity = item.OldQuantity,
                        OldQuantityCase = Math.Round(CaseQtyConvert(item.OldQuantity, item.Item.CaseQuantity), 2),
                        NewQuantity = item.NewQuantity,
                        NewQuantityCase = Math.Round(CaseQtyConvert(item.NewQuantity, item.Item.CaseQuantity), 2),
                        UOM = TabletDirector.Models.Enums.UOM.Each.ToUOMString(),
                        Delta = item.NewQuantity - item.OldQuantity
                    });
                }

                // Value is the first 5 hex characters of a new Guid, so it differs on every call.
                // CycleCountId is the first item's record id, which the apply action uses for
                // by-item groups.
                model.Add(new CycleCountGrid
                {
                    Location = group.Location.DisplayName,
                    LinkLocation = "../Location/Edit/" + group.Location.Id,
                    User = group.User.UserName,
                    ByItem = group.ByItem,
                    LinkUser = "../User/Edit/" + group.User.Id,
                    CountedDateTime = group.CountedDateTime,
                    Delta = delta,
                    Item = items,
                    LocationId = group.Location.Id,
                    Value = Guid.NewGuid().ToString("N").Substring(0, 5),
                    Selected = false,
                    CycleCountId = group.Items.First().CycleCountId
                });
            }

            // Serialized with Json.NET and returned as raw JSON content.
            return Content(JsonConvert.SerializeObject(model), "application/json");
        }

        /// <summary>
        /// Converts an each quantity to cases. It returns 0 when caseqty is null or 0, and
        /// otherwise qty divided by caseqty without rounding, for example 30 and 12 give 2.5.
        /// </summary>
        private decimal CaseQtyConvert(int qty, int? caseqty)
        {
            var result = 0;
            return (caseqty == null || caseqty == 0) ? result : (decimal)qty / (decimal)caseqty;
        }

        /// <summary>
        /// Handles the confirm screen's actions and returns a status string rather than an
        /// ActionResult. A message other than "Success" means the action stopped. Work already
        /// saved before that point stays saved.
        /// </summary>
        public string CycleCountAction(CycleCountActionData data)
        {
            // Only users whose INVENTORY/CYCLECOUNTCONFIRM level is exactly Edit may act. Others
            // get a message and nothing changes.
            var level = SecurityService.GetSecurityLevel(User.Identity.GetUserId(), "INVENTORY", "CYCLECOUNTCONFIRM");
            if (level != SecurityLevel.Edit)
                return "Insufficient permission.";

            // The action string must be exactly "apply", "cancel" or "recount", in lower case.
            var result = data.Action;

            switch (result)
            {
                // Apply turns each selected count into an inventory adjustment, a history entry
                // and a host notification, and then deletes the count record.
                case "apply":
                    foreach (var item in data.Items)
                    {
                        // Retrieve the applicable Cycle Count records
                        List<CycleCount> qCounts;
                        // A location-wide entry takes every non-ByItem count at its location,
                        // while a by-item entry takes only the single record named by
                        // CycleCountId. Both are ordered by counted quantity, lowest first.
                        if (!item.ByItem)
                        {
                            // Brand new location
                            qCounts = Db.CycleCounts.Include("ItemMaster")
                                .Include("Location")
                                .Include("User")
                                .Where(cc => cc.LocationId == item.LocationId && !cc.ByItem)
                                .OrderBy(c => c.Quantity)
                                .ToList();
                        }
                        else
                        {
                            // CycleCountId comes from the grid row, which is the first item of
                            // that group.
                            qCounts = Db.CycleCounts.Include("ItemMaster")
                                .Include("Location")
                                .Include("User")
                                .Where(cc => cc.Id == item.CycleCountId)
                                .OrderBy(c => c.Quantity)
                                .ToList();
                        }

                        // Check for multiple items
                        var locationInDb = Db.Locations.Find(item.LocationId);
                        // When the location does not allow multiple items, more than one count is
                        // accepted only if at least one of them is zero or less. Otherwise the
                        // method returns, but entries from earlier loop iterations have already
                        // been saved.
                        if (!locationInDb.MultipleItems)
                        {
                            if (qCounts.Count > 1)
                            {
                                // there are multiple item Ids for this location id
                                // Check for any deletes, if any items are deleted, then multiple items
                                // are allowed,
                                var hasDeletes = qCounts.Exists(c => c.Quantity <= 0);
                                if (!hasDeletes)
                                    return "Location cannot contain multiple items.";
                            }
                        }

                        // InventoryService is pointed at this controller's context, so its reads
                        // and writes share the same change tracking and SaveChanges.
                        InventoryService.Db = Db;
                        foreach (var cc in qCounts)
                        {
                            // Applies the counted difference to the current stock rather than
                            // overwriting it. For example, with OldQuantity 10, a count of 8 and
                            // current stock now 12, the new quantity is 12 + (8 - 10) = 10.
                            var newQuantity = InventoryService.GetInventoryQuantity(cc.LocationId, cc.ItemMasterId) + (cc.Quantity - cc.OldQuantity);

                            InventoryService.Db = Db;
                            // The inventory looked up here, if any, is passed to Db.SetDetached
                            // before AdjustInventory runs on the same context.
                            Inventory inventory = InventoryService.GetInventory(cc.Id, cc.ItemMasterId).FirstOrDefault();
                            if (inventory != null)
                            {
                                Db.SetDetached(inventory);
                            }

                            // Writes the adjusted quantity, recording the user who made the count.
                            InventoryService.AdjustInventory(cc.LocationId, cc.ItemMasterId, newQuantity, cc.User.Id, null);

                            // Payload for the host, which is also reused to fill the history log.
                            // Quantities are in eaches.
                            var cycleCountComplete = new TabletDirector.Models.PushApiModels.CycleCountComplete
                            {
                                ItemNumber = cc.ItemMaster.ItemNumber,
                                ItemDescription = cc.ItemMaster.ItemDescription,
                                Location = cc.Location.Name,
                                User = cc.User.UserName,
                                OldQuantity = cc.OldQuantity,
                                NewQuantity = cc.Quantity,
                                UOM = UOM.Each
                            };

                            // The history record time is the current UTC time converted with the
                            // site Settings.
                            var log2 = new HistoryLog
                            {
                                ItemNumber = cycleCountComplete.ItemNumber,
                                ItemDescription = cycleCountComplete.ItemDescription,
                                Type = HistoryLogRecordType.CycleCountComplete,
                                RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                Location1 = cycleCountComplete.Location,
                                Qty1 = cycleCountComplete.OldQuantity.ToString(),
                                Qty2 = cycleCountComplete.NewQuantity.ToString(),
                                UOM = cycleCountComplete.UOM.ToUOMString(),
                                User = cycleCountComplete.User
                            };
                            Db.HistoryLogs.Add(log2);
                            // Remove the counted cycle count count record
                            Db.CycleCounts.Remove(cc);
                            // The history entry and the removal of the count record are saved
                            // before the host is called. If the host send fails, that adjustment
                            // is already committed.
                            Db.SaveChanges();

                            // On a failed host send the method returns at once, and any remaining
                            // counts in this and later entries are left pending.
                            if (!HostService.SendCycleCountComplete(cycleCountComplete).Successful)
                                return "Could not send count complete to host";
                        }

                        // Saves anything still tracked for this entry before moving to the next
                        // one.
                        Db.SaveChanges();
                    }
                    break;
                // Cancel discards pending counts without touching inventory.
                case "cancel":
                    foreach (var item in data.Items)
                    {
                        // Delete all of the cycle count records for this location
                        if (!item.ByItem) // applies to one location
                        {
                            // This is a batch delete from EntityFramework.Extensions that runs
                            // directly as SQL, separate from the SaveChanges below.
                            Db.CycleCounts.Where(cc => cc.LocationId == item.LocationId && !cc.ByItem).Delete();

                            // While we are at it, unset the cyclecountstatus
                            var l = Db.Locations.Find(item.LocationId);
                            // Only a location-wide cancel resets the location's cycle-count
                            // status. The change is saved by the SaveChanges after the loop.
                            l.CycleCountStatus = CycleCountStatus.None;
                        }
                        else // applies to one item at a location
                        {
                            // A by-item cancel removes every by-item count at the location, not
                            // only the one named by CycleCountId.
                            Db.CycleCounts.Where(cc => cc.LocationId == item.LocationId && cc.ByItem).Delete();
                        }
                    }
                    // Persists the location status changes made in the loop.
                    Db.SaveChanges();
                    break;
                // Recount deletes the pending counts and queues new cycle-count work, one
                // work-queue record per location or per item.
                case "recount":
                    // The work-queue helper is built on this controller's Db, so records it adds
                    // share this context.
                    var helper = new API.WorkQueueController(_logger, Db);
                    foreach (var item in data.Items)
                    {
                        // Copied to a local so the query lambda below captures a plain int.
                        var id = item.LocationId;
                        var model = new List<CycleCountGrid>();
                        // Rebuilds the same grouped grid as CycleCountContent, limited to this
                        // location.
                        var cycleCounts = Db.CycleCounts.Include(cycleCount => cycleCount.Location)
                            .Include(cycleCount => cycleCount.ItemMaster)
                            .Where(c => c.LocationId == id)
                            .GroupBy(cycleCount => new { cycleCount.Location, cycleCount.User, cycleCount.ByItem })
                            .Select(gr => new ViewCycleCountConfirm
                            {
                                Location = gr.Key.Location,
                                User = gr.Key.User,
                                ByItem = gr.Key.ByItem,
                                CountedDateTime = gr.Min(cycleCount => cycleCount.CountedDateTime),
                                Items = gr.Select(cycleCount =>
                                    new ViewCycleCountConfirmItem
                                    {
                                        CycleCountId = cycleCount.Id,
                                        Item = cycleCount.ItemMaster,
                                        NewQuantity = cycleCount.Quantity,
                                        OldQuantity = cycleCount.OldQuantity
                                    })
                            }).ToList();

                        foreach (var group in cycleCounts)
                        {
                            var delta = "true";
                            const bool attributesDelta = true;
                            var items = new List<CycleCountItemGrid>();
                            foreach (var cycleCountItem in group.Items)
                            {
                                if (cycleCountItem.NewQuantity - cycleCountItem.OldQuantity != 0)
                                    delta = "false";
                                items.Add(new CycleCountItemGrid
                                {
                                    Location = group.Location.DisplayName,
                                    Item = cycleCountItem.Item.ItemNumber,
                                    ItemDescription = cycleCountItem.Item.ItemDescription,
                                    AttributesDelta = attributesDelta,
                                    LinkItem = "../ItemMaster/Edit/" + cycleCountItem.Item.Id,
                                    OldQuantity = cycleCountItem.OldQuantity,
                                    OldQuantityCase = CaseQtyConvert(cycleCountItem.OldQuantity, cycleCountItem.Item.CaseQuantity),
                                    NewQuantity = cycleCountItem.NewQuantity,
                                    NewQuantityCase = CaseQtyConvert(cycleCountItem.NewQuantity, cycleCountItem.Item.CaseQuantity),
                                    UOM = UOM.Each.ToUOMString(),
                                    Delta = cycleCountItem.NewQuantity - cycleCountItem.OldQuantity
                                });
                            }

                            // ByItem comes from the request entry, not from the group, so every
                            // group found at the location is re-queued in the mode the caller
                            // chose.
                            model.Add(new CycleCountGrid
                            {
                                Location = group.Location.DisplayName,
                                LinkLocation = "../Location/Edit/" + group.Location.Id,
                                User = group.User.UserName,
                                ByItem = item.ByItem,
                                LinkUser = "../User/Edit/" + group.User.Id,
                                CountedDateTime = group.CountedDateTime,
                                Delta = delta,
                                Item = items,
                                LocationId = group.Location.Id,
                                Value = "",
                                Selected = false
                            });
                        }

                        // Create new Workqueue record per Cycle Count Item
                        foreach (var itemCount in model)
                        {
                            // In location-wide mode, a single work-queue record carrying only the
                            // location's display name is added. Then all location-wide counts
                            // there are deleted.
                            if (!itemCount.ByItem)
                            {
                              
                                // Location is filled from the grid row, which holds the location's
                                // DisplayName.
                                ImportWorkQueueRecord rec = new ImportWorkQueueRecord
                                {
                                    Location = itemCount.Location
                                };
                                // Create new Workqueue record per Cycle Count Item
                                helper.AddCycleCount(rec);
                                // Remove counted CycleCount item
                                Db.CycleCounts.Where(c => !c.ByItem && c.LocationId == item.LocationId).Delete();
                                // Saves what the helper added for this group. The batch delete
                                // above has already run.
                                Db.SaveChanges();
                            }
                            else if (itemCount.ByItem)
                            {
                                // In by-item mode, one work-queue record is added per counted
                                // item, identified by location display name and item number.
                                foreach (var recItem in itemCount.Item)
                                {
                                    ImportWorkQueueRecord rec = new ImportWorkQueueRecord
                                    {
                                        Location = itemCount.Location,
                                        ItemNumber = recItem.Item
                                    };
                                    // Create new Workqueue record per Cycle Count Item
                                    helper.AddCycleCount(rec);
                                }
                                
                                foreach (var gridItem in itemCount.Item)
                                {
                                    // The item is found again by its ItemNumber so its by-item
                                    // counts at this location can be deleted one item at a time.
                                    var i = Db.ItemMasters.FirstOrDefault(x => x.ItemNumber == gridItem.Item);
                                    Db.CycleCounts.Where(c => c.ByItem && c.LocationId == item.LocationId && c.ItemMasterId == i.Id).Delete();
                                    Db.SaveChanges();
                                }
                                
                            }
                        }
                    }
                    // Saves anything still pending after all recount entries are processed.
                    Db.SaveChanges();
                    break;

                // Any other action is rejected before the shared SaveChanges below.
                default:
                    return "Invalid action: " + data.Action;
            }
            // A final save for any tracked changes, after which the caller receives "Success".
            Db.SaveChanges();
            return "Success";
        }

        /// <summary>
        /// Disposes the per-request DataContext created in the constructor along with the
        /// controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Db.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// One row of the cycle-count confirmation grid, serialized to JSON by CycleCountContent
        /// and rebuilt in memory by the recount action.
        /// </summary>
        public class CycleCountGrid
        {
            public string Location { get; set; }
            public string LinkLocation { get; set; }
            /// <summary>
            /// Holds "true" or "false" as a string: "true" means no item in the group changed
            /// quantity.
            /// </summary>
            public string Delta { get; set; }
            public string User { get; set; }
            public string LinkUser { get; set; }
            public bool ByItem { get; set; }
            public DateTime? CountedDateTime { get; set; }
            public List<CycleCountItemGrid> Item { get; set; }
            public int LocationId { get; set; }
            /// <summary>
            /// A 5-character random token set by CycleCountContent. Recount sets it to an empty
            /// string.
            /// </summary>
            public string Value { get; set; }
            /// <summary>
            /// Id of the group's first count record. CycleCountAction reads it back through
            /// CycleCountActionDataItem for by-item apply.
            /// </summary>
            public int CycleCountId { get; set; }
            public bool Selected { get; set; }
        }

        /// <summary>
        /// One counted item within a grid row. Quantities are in eaches, with case equivalents
        /// alongside.
        /// </summary>
        public class CycleCountItemGrid
        {
            public string Location { get; set; }
            public string Item { get; set; }
            public string ItemDescription { get; set; }
            public string LinkItem { get; set; }
            public string OldAttributes { get; set; }
            public string NewAttributes { get; set; }
            public bool AttributesDelta { get; set; }
            public decimal OldQuantity { get; set; }
            public decimal OldQuantityCase { get; set; }
            public string UOM { get; set; }
            public decimal NewQuantity { get; set; }
            public decimal NewQuantityCase { get; set; }
            /// <summary>
            /// New minus old quantity in eaches.
            /// </summary>
            public int Delta { get; set; }
        }

        /// <summary>
        /// Request body for CycleCountAction: the action name and the grid rows it applies to.
        /// </summary>
        public class CycleCountActionData
        {
            public string Action { get; set; }
            public List<CycleCountActionDataItem> Items { get; set; }
        }

        /// <summary>
        /// Identifies one selected grid row: its location, whether it is a by-item count, and the
        /// record id used by by-item apply.
        /// </summary>
        public class CycleCountActionDataItem
        {
            public int LocationId { get; set; }
            public bool ByItem { get; set; }
            public int CycleCountId { get; set; }
        }

        /// <summary>
        /// Writes pending cycle counts as CSV, one line per counted item, with the location's
        /// all-match flag repeated on each line.
        /// </summary>
        public ActionResult CycleCountExport()
        {
            // Load all cycle count records
            var q = Db.CycleCounts.Include(cycleCount => cycleCount.Location)
                .Include(cycleCount => cycleCount.ItemMaster);

            // Group into lists by location
            var locationsIds = q.GroupBy(cycleCount => new { cycleCount.Location, cycleCount.User, cycleCount.ByItem })
                .Select(gr => gr.Key.Location.Id).ToList();

            // The header has two Delta columns. The first is the group's "true"/"false" no-change
            // flag and the last is the item's new minus old quantity.
            var polResult = "Location,Delta,User,Counted Date Time,Item,Description,Old Quantity,New Quantity,Delta\n";

            // loop for each location
            if (locationsIds != null)
            {
                // locationsIds holds one entry per location, user and ByItem group, so a location
                // with several such groups appears more than once.
                foreach (var locId in locationsIds)
                {
                    // Groups by location and user only, and [0] takes just the first group found
                    // for this location.
                    var cycleCounts = Db.CycleCounts.Include(cycleCount => cycleCount.Location)
                        .Include(cycleCount => cycleCount.ItemMaster).Where(cycleCount => cycleCount.LocationId == locId)
                        .GroupBy(cycleCount => new { cycleCount.Location, cycleCount.User })
                        .Select(group => new ViewCycleCountConfirm
                        {
                            Location = group.Key.Location,
                            User = group.Key.User,
                            CountedDateTime = group.Min(cycleCount => cycleCount.CountedDateTime),
                            Items = group.Select(cycleCount =>
                                new ViewCycleCountConfirmItem
                                {
                                    CycleCountId = cycleCount.Id,
                                    Item = cycleCount.ItemMaster,
                                    NewQuantity = cycleCount.Quantity,
                                    OldQuantity = cycleCount.OldQuantity
                                })
                        }).ToList()[0];

                    // Becomes "false" as soon as any item's count differs from its old quantity,
                    // as on the confirmation grid.
                    var delta = "true";
                    var polItems = new List<string>();
                    foreach (var item in cycleCounts.Items)
                    {
                        if (item.NewQuantity - item.OldQuantity != 0)
                            delta = "false";
                        // Builds the part of each line after location and flag: user, earliest
                        // counted time, item, description, old and new quantity, and the
                        // difference. For example, old 10 and new 8 end with -2.
                        polItems.Add(cycleCounts.User.UserName + "," + cycleCounts.CountedDateTime + "," +
                            item.Item.ItemNumber + "," + item.Item.ItemDescription + "," +
                            item.OldQuantity + "," + item.NewQuantity + "," +
                            (item.NewQuantity - item.OldQuantity));
                    }
                    foreach (var politem in polItems)
                    {
                        // Fields are joined with bare commas and no quoting, so the location name
                        // leads each line followed by the group flag.
                        polResult += cycleCounts.Location.DisplayName + "," + delta + "," + politem + "\n";
                    }
                }
            }

            // The text is encoded as UTF-8 and sent as a download named CycleCountConfirm.csv with
            // a text/plain content type.
            Encoding enc = Encoding.UTF8;
            return File(enc.GetBytes(polResult), "text/plain", "CycleCountConfirm.csv");
        }
    }

            
}
