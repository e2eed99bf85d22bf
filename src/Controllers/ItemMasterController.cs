/*
 * Serves the item master screens of a warehouse web app: listing, filtering, exporting, creating,
 * editing and deleting items, plus bulk edits over selected items. The constructor chooses the
 * site database for the request's host name and opens a per-request DataContext, which every
 * action then reads and writes through Db. Grid endpoints load items and flatten each one into an
 * ItemMasterDisplay row, using GetAliases, GetZones and GetDedicatedLocations to join related
 * names into comma strings. Create, Edit and delete actions each write a history log from a
 * separate thread with its own context. SaveSelected applies one named bulk action to a set of
 * item ids.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Web;
using System.Text;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Helpers;
using TabletDirector.Services;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using Kendo.DynamicLinq;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Threading;
using Microsoft.AspNet.Identity;
using MvcPaging;
using System.Linq.Dynamic.Core;
using System.Data.Entity.Infrastructure;
using TabletDirector.Models.Enums;
using TabletDirector.Models.DatabaseModels;
using QueueOperation = TabletDirector.Models.DatabaseModels.QueueOperation;
using QueueRecordState = TabletDirector.Models.DatabaseModels.QueueRecordState;
using QueueStatus = TabletDirector.Models.DatabaseModels.QueueStatus;

namespace TabletDirector.Controllers
{
    /// <summary>
    /// MVC controller for item master data; every action runs against the site database chosen in
    /// the constructor, and Dispose releases that context at the end of the request.
    /// </summary>
    public class ItemMasterController : Controller
    {
        /// <summary>
        /// Logger used only by SaveSelected for debug output about bulk actions and failed deletes.
        /// </summary>
        private ILoggerService Logger { get; set; }
        /// <summary>
        /// Host integration service; DownloadItem asks it to fetch one item by number.
        /// </summary>
        private HostService HostService { get; set; }
        /// <summary>
        /// Per-request context for the selected site, built in the constructor; SaveSelected can
        /// replace it after a failed delete.
        /// </summary>
        private DataContext Db { get; set; }
        /// <summary>
        /// Security service checked per action with a module and page pair, such as ITEMMASTER and
        /// EDIT.
        /// </summary>
        private ISecurity SecurityService { get; set; }
        /// <summary>
        /// Site record from the master database; its connection string is reused by the history-log
        /// threads to open their own contexts.
        /// </summary>
        private Site site { get; set; }
        /// <summary>
        /// First AppSettings row of the site database; its time zone data feeds DateTimeHelper when
        /// stamping create and update times.
        /// </summary>
        private AppSettings Settings { get; set; }


        /// <summary>
        /// Resolves the site from the request host and opens its database. The injected DataContext
        /// argument is not assigned; Db is built from the site's connection string instead.
        /// </summary>
        public ItemMasterController(ILoggerService logger, HostService hostService, DataContext _Db, ISecurity security)
        {
            this.Logger = logger;
            this.HostService = hostService;

            // Host name of the current request, such as "wh1.example.org", used to match a Sites
            // row by HostName.
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;
            MasterDataContext masterDb = new MasterDataContext();

            // With more than one site the host must match a row exactly; with zero or one site the
            // first row, if any, is used without checking the host.
            if (masterDb.Sites.Count() > 1)
            {
                this.site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);
                // An unknown host ends the request with status 500 and no body, and the
                // constructor returns before Db, Settings and SecurityService are set.
                if (this.site == null)
                {
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = String.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                this.site = masterDb.Sites.FirstOrDefault();
            }

            // A standalone site ignores its stored connection string and uses the web.config entry
            // named "DataContext".
            if (this.site.IsStandalone)
            {
                this.site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            this.Db = new DataContext(this.site.ConnectionString);
            // First throws if the site database has no AppSettings row, so a site must have one
            // before any action of this controller can run.
            this.Settings = this.Db.AppSettings.First();
            this.SecurityService = security;
        }

        /// <summary>
        /// Grid page for items; fills ViewBag with pick locations and putaway zones for the
        /// bulk-edit pickers and decides whether edit controls are shown.
        /// </summary>
        [RolePermission]
        public ViewResult ItemManager()
        {
            ViewBag.Locations = Db.Locations.Where(l => l.LocType == LocationType.Pick).OrderBy(l => l.Name).ToList();
            ViewBag.Zones = Db.Zones.Where(z => z.Type == ZoneType.Putaway).OrderBy(z => z.Name).ToList();
            // Page size comes from the AppSettings object stored in HttpContext.Items under
            // "settings", not from this controller's Settings field.
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();
            // True when at least one PullItem host trigger exists whose status is anything other
            // than Disabled.
            ViewBag.IsPullItemTriggerEnabled = Db.HostTriggers.FirstOrDefault(ht => ht.TriggerType == HostTriggerType.PullItem && ht.TriggerStatus != HostTriggerStatus.Disabled) != null;
            bool can_edit = false;
            string userName = HttpContext.User.Identity.GetUserId();
            // Edit rights here use the INDEX page of ITEMMASTER; any level other than Edit leaves
            // CanEdit false and the grid read-only.
            SecurityLevel level = SecurityService.GetSecurityLevel(userName, "ITEMMASTER", "INDEX");
            if (level == SecurityLevel.Edit)
            {
                can_edit = true;
            }
            ViewBag.CanEdit = can_edit;

            // Loads all item-master custom field labels once, then picks the label for fields 1 to
            // 4; a missing label falls back to "Custom Field N", so field 3 without a row shows
            // "Custom Field 3".
            var cflabels = Db.CustomFieldLabels.Where(c => c.FieldType == CustomFieldType.ItemMaster).ToList();
            CustomFieldLabel cfl = cflabels.FirstOrDefault(c => c.Field == 1);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel1 = "Custom Field 1";
            }
            else
            {
                ViewBag.CustomFieldLabel1 = cfl.DisplayName;
            }
            cfl = cflabels.FirstOrDefault(c => c.Field == 2);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel2 = "Custom Field 2";
            }
            else
            {
                ViewBag.CustomFieldLabel2 = cfl.DisplayName;
            }
            cfl = cflabels.FirstOrDefault(c => c.Field == 3);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel3 = "Custom Field 3";
            }
            else
            {
                ViewBag.CustomFieldLabel3 = cfl.DisplayName;
            }
            cfl = cflabels.FirstOrDefault(c => c.Field == 4);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel4 = "Custom Field 4";
            }
            else
            {
                ViewBag.CustomFieldLabel4 = cfl.DisplayName;
            }

            return View();
        }

        /// <summary>
        /// Returns every item as JSON with recordsTotal; ToList runs the query with HomeLocation,
        /// metadata and zones included, and the projection then runs in memory.
        /// </summary>
        public ActionResult ItemList_Old()
        {
            var list = Db.ItemMasters
                .OrderBy(i => i.ItemNumber)
                .Include(i => i.HomeLocation)
                .Include(i => i.ItemMetadataList)
                .Include(i => i.Zones)
                .ToList()
                .Select(i => new ItemMasterDisplay
                {
                    Id = i.Id,
                    ItemNumber = i.ItemNumber,
                    ItemDescription = i.ItemDescription != null ? i.ItemDescription : "",
                    ItemWeight = i.ItemWeight,
                    ItemCube = i.ItemCube,
                    ItemUrl = i.ImageUrl,
                    MasterQty = i.MasterQuantity,
                    Department = i.Department,
                    UOM = i.UnitOfMeasure,
                    BackOrderedQty = i.BackOrderedQuantity != null ? i.BackOrderedQuantity.Value : 0,
                    RequireLot = i.RequireLotNumber.ToString(),
                    RequireSerial = i.RequireSerialNumber.ToString(),
                    RequireProdDate = i.RequireProductionDate.ToString(),
                    HasAttributes = i.HasAttributes.ToString(),
                    MaxQtyToSlot = i.MaxQuantityToSlot,
                    MinQty = i.MinSlotQuantity,
                    RestockQty = i.RestockQuantity,
                    MinQtyM = i.MinSlotQuantityM,
                    RestockQtyM = i.RestockQuantityM,
                    Restock = i.EnableRestock.ToString(),
                    HomeLocation = i.HomeLocation != null ? i.HomeLocation.Name : "",
                    PutAwayZone = i.PutawayZone != null ? i.PutawayZone.Name : "",
                    Aliases = GetAliases(i),
                    Zones = GetZones(i),
                    Locations = GetDedicatedLocations(i),
                    MasterItem = i.PalletUnitLabel,
                    Value = i.Id,
                    CustomField1 = i.CustomField1,
                    CustomField2 = i.CustomField2,
                    CustomField3 = i.CustomField3,
                    CustomField4 = i.CustomField4
                }).AsParallel();

            // recordsTotal is a separate count over the whole table, so it equals the number of
            // rows in data.
            var length = Db.ItemMasters.Count();
            var json = new
            {
                recordsTotal = length,
                data = list
            };
            return Content(JsonConvert.SerializeObject(json), "application/json");
        }


        /// <summary>
        /// Grid data with optional substring filters on item number, description, master item label
        /// and the four custom fields; each non-empty argument adds one more Where, so all given
        /// filters must match together.
        /// </summary>
        public ActionResult ItemListTest(string itemNumber = null, string itemDescription = null, string itemMaster = null, string cf1 = null, string cf2 = null, string cf3 = null, string cf4 = null, bool top100 = true)
        {
            IQueryable<ItemMaster> itemQuery = null;

                itemQuery = Db.ItemMasters;
            

            if (!String.IsNullOrEmpty(itemNumber))
            {
                // Entity Framework turns Contains into a SQL LIKE with wildcards on both sides, so
                // "12" matches "A120" and "X12".
                itemQuery = itemQuery.Where(i => i.ItemNumber.Contains(itemNumber));
            }

            if (!String.IsNullOrEmpty(itemDescription))
            {
                itemQuery = itemQuery.Where(i => i.ItemDescription.Contains(itemDescription));
            }

            if (!String.IsNullOrEmpty(itemMaster))
            {
                itemQuery = itemQuery.Where(i => i.PalletUnitLabel.Contains(itemMaster));
            }

            if (!String.IsNullOrEmpty(cf1))
            {
                itemQuery = itemQuery.Where(i => i.CustomField1.Contains(cf1));
            }

            if (!String.IsNullOrEmpty(cf2))
            {
                itemQuery = itemQuery.Where(i => i.CustomField2.Contains(cf2));
            }

            if (!String.IsNullOrEmpty(cf3))
            {
                itemQuery = itemQuery.Where(i => i.CustomField3.Contains(cf3));
            }

            if (!String.IsNullOrEmpty(cf4))
            {
                itemQuery = itemQuery.Where(i => i.CustomField4.Contains(cf4));
            }

            // With top100 on, only the 100 most recently updated matches are kept; the following
            // OrderBy then sorts those 100 by item number.
            if (top100)
            {
                itemQuery = itemQuery.OrderByDescending(i => i.UpdatedDateTime).Take(100);
            }


            // ToList runs the filtered query; the projection afterwards runs in memory and fills
            // empty strings or zero where description, image URL, back-ordered or case quantity,
            // or a related zone or location are missing.
            var list = itemQuery
                .OrderBy(i => i.ItemNumber)
                .ToList()
                .Select(i => new ItemMasterDisplay
                {
                    Id = i.Id,
                    ItemNumber = i.ItemNumber,
                    ItemDescription = i.ItemDescription != null ? i.ItemDescription : "",
                    ItemWeight = i.ItemWeight,
                    ItemCube = i.ItemCube,
                    ItemUrl = i.ImageUrl != null ? i.ImageUrl : "",
                    MasterQty = i.MasterQuantity,
                    Department = i.Department,
                    UOM = i.UnitOfMeasure,
                    BackOrderedQty = i.BackOrderedQuantity != null ? i.BackOrderedQuantity.Value : 0,
                    RequireLot = i.RequireLotNumber.ToString(),
                    RequireSerial = i.RequireSerialNumber.ToString(),
                    RequireProdDate = i.RequireProductionDate.ToString(),
                    HasAttributes = i.HasAttributes.ToString(),
                    MaxQtyToSlot = i.MaxQuantityToSlot,
                    MinQty = i.MinSlotQuantity,
                    RestockQty = i.RestockQuantity,
                    Restock = i.EnableRestock.ToString(),
                    HomeLocation = i.HomeLocation != null ? i.HomeLocation.Name : "",
                    PutAwayZone = i.PutawayZone != null ? i.PutawayZone.Name : "",
                    Aliases = GetAliases(i),
                    Zones = GetZones(i),
                    Value = i.Id,
                    CaseQty = i.CaseQuantity != null ? i.CaseQuantity.Value : 0,
                    MinQtyM = i.MinSlotQuantityM,
                    RestockQtyM = i.RestockQuantityM,
                    Locations = GetDedicatedLocations(i),
                    ReplenishZone = i.ReplenishmentZone != null ? i.ReplenishmentZone.Name : "",
                    MasterItem = i.PalletUnitLabel,
                    CustomField1 = i.CustomField1,
                    CustomField2 = i.CustomField2,
                    CustomField3 = i.CustomField3,
                    CustomField4 = i.CustomField4
                }).AsParallel();

            // Counts the same query, including the Take(100) when top100 is on, so recordsTotal
            // never exceeds 100 in that mode.
            var length = itemQuery.Count();
            var json = new
            {
                recordsTotal = length,
                data = list
            };
            return Content(JsonConvert.SerializeObject(json), "application/json");
        }

        /// <summary>
        /// Kendo grid endpoint: paging, sorting and filtering are applied by ToDataSourceResult
        /// using the take, skip, sort and filter the grid sends.
        /// </summary>
        public ActionResult ItemListTestKendo(int take, int skip, IEnumerable<Sort> sort, Kendo.DynamicLinq.Filter filter)
        {
            // AsEnumerable loads every item from the database and projects it in memory;
            // AsQueryable only wraps that list, so the Kendo paging and filters run over all rows
            // in memory rather than in SQL.
            IQueryable<ItemMasterDisplay> list = Db.ItemMasters
                .OrderBy(i => i.ItemNumber)
                .AsEnumerable<ItemMaster>()
                .Select(i => new ItemMasterDisplay
                {
                    Id = i.Id,
                    ItemNumber = i.ItemNumber,
                    ItemDescription = i.ItemDescription != null ? i.ItemDescription : "",
                    ItemWeight = i.ItemWeight,
                    ItemCube = i.ItemCube,
                    ItemUrl = i.ImageUrl != null ? i.ImageUrl : "",
                    MasterQty = i.MasterQuantity,
                    Department = i.Department,
                    UOM = i.UnitOfMeasure,
                    BackOrderedQty = i.BackOrderedQuantity != null ? i.BackOrderedQuantity.Value : 0,
                    RequireLot = i.RequireLotNumber.ToString(),
                    RequireSerial = i.RequireSerialNumber.ToString(),
                    RequireProdDate = i.RequireProductionDate.ToString(),
                    HasAttributes = i.HasAttributes.ToString(),
                    MaxQtyToSlot = i.MaxQuantityToSlot,
                    MinQty = i.MinSlotQuantity,
                    RestockQty = i.RestockQuantity,
                    Restock = i.EnableRestock.ToString(),
                    HomeLocation = i.HomeLocation != null ? i.HomeLocation.Name : "",
                    PutAwayZone = i.PutawayZone != null ? i.PutawayZone.Name : "",
                    Aliases = GetAliases(i),
                    Zones = GetZones(i),
                    Value = i.Id,
                    CaseQty = i.CaseQuantity != null ? i.CaseQuantity.Value : 0,
                    MinQtyM = i.MinSlotQuantityM,
                    RestockQtyM = i.RestockQuantityM,
                    Locations = GetDedicatedLocations(i),
                    ReplenishZone = i.ReplenishmentZone != null ? i.ReplenishmentZone.Name : "",
                    MasterItem = i.PalletUnitLabel,

                    CustomField1 = i.CustomField1,
                    CustomField2 = i.CustomField2,
                    CustomField3 = i.CustomField3,
                    CustomField4 = i.CustomField4
                }).AsQueryable();

            // Json is called without JsonRequestBehavior.AllowGet, so MVC refuses to return this
            // result to a GET request.
            return Json(list.ToDataSourceResult(take, skip, sort, filter));
        }

        /// <summary>
        /// Builds a comma-separated list of alias values for one item by looking up the alias ids
        /// held on its metadata rows; any exception yields an empty string.
        /// </summary>
        private string GetAliases(ItemMaster itm)
        {
            try
            {
                string aliases = "";
                if (itm.ItemMetadataList != null && itm.ItemMetadataList.Any())
                {
                    // Metadata rows without an alias contribute null ids, which match no
                    // ItemAliases row.
                    List<int?> aliasIds = itm.ItemMetadataList.Select(m => m.ItemAliasId).ToList();
                    foreach (var alias in Db.ItemAliases.Where(a => aliasIds.Contains(a.Id)).ToList())
                    {
                        // Each value is prefixed with a comma and the leading one is trimmed after
                        // the loop: aliases "A1" and "B2" give ",A1,B2" and then "A1,B2".
                        aliases += "," + alias.Value;
                    }
                }
                aliases = aliases.TrimStart(new char[] { ',' });
                return aliases;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Joins the display names of the item's dedicated locations with commas in the same way as
        /// GetAliases; it has no exception guard, so a failure here propagates to the caller.
        /// </summary>
        private string GetDedicatedLocations(ItemMaster itm)
        {
            string locs = "";
            if (itm.DedicatedLocations != null && itm.DedicatedLocations.Any())
            {
                foreach (var loc in itm.DedicatedLocations)
                {
                    locs += "," + loc.DisplayName;
                }
            }
            locs = locs.TrimStart(new char[] { ',' });
            return locs;
        }

        /// <summary>
        /// Joins the names of the item's zones with commas; an empty or null collection gives "",
        /// and any exception also gives "".
        /// </summary>
        private string GetZones(ItemMaster itm)
        {
            try
            {
                string zones = "";
                if (itm.Zones != null && itm.Zones.Any())
                {
                    foreach (var zone in itm.Zones)
                    {
                        zones += "," + zone.Name;
                    }
                }
                zones = zones.TrimStart(new char[] { ',' });
                return zones;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Older item page; sets the same location, zone, page size, trigger and edit-right ViewBag
        /// values as ItemManager but no custom field labels.
        /// </summary>
        [RolePermission]
        public ViewResult Index()
        {
            ViewBag.Locations = Db.Locations.Where(l => l.LocType == LocationType.Pick).OrderBy(l => l.Name).ToList();
            ViewBag.Zones = Db.Zones.Where(z => z.Type == ZoneType.Putaway).OrderBy(z => z.Name).ToList();
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();

            ViewBag.IsPullItemTriggerEnabled = Db.HostTriggers.FirstOrDefault(ht => ht.TriggerType == HostTriggerType.PullItem && ht.TriggerStatus != HostTriggerStatus.Disabled) != null;
            bool can_edit = false;
            string userName = HttpContext.User.Identity.GetUserId();
            SecurityLevel level = SecurityService.GetSecurityLevel(userName, "ITEMMASTER", "INDEX");
            if (level == SecurityLevel.Edit)
            {
                can_edit = true;
            }
            ViewBag.CanEdit = can_edit;

            return View();
        }

        /// <summary>
        /// Filters items for the paged list partial or, with doExport, returns the filtered rows as
        /// a CSV download.
        /// </summary>
        public ActionResult ItemListByFilter(int page = 1, string sidx = "ItemNumber", string sord = "ASC", string item = null, List<int> RequiresLot = null, List<int> RequiresSerial = null, List<int> RequireProductionDate = null, bool doExport = false, string ItemDescription = null)
        {
            int pageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize;
            // Builds a dynamic sort string for System.Linq.Dynamic.Core, so the defaults give
            // "ItemNumber ASC"; sidx must name an ItemMaster property or the OrderBy call throws.
            string sort = sidx + " " + sord;

            IQueryable<ItemMaster> list = Db.ItemMasters.Include(im => im.ItemMetadataList).Include(im => im.HomeLocation).AsQueryable();
            if (item != null)
            {
                // The item argument matches either the item number or a non-null description.
                list = list.Where(i => i.ItemNumber.Contains(item) || (i.ItemDescription != null && i.ItemDescription.Contains(item)));
            }
            if (ItemDescription != null)
            {
                list = list.Where(i => i.ItemDescription.Contains(ItemDescription));
            }
            // Each flag list is read as a checkbox pair: only 0 keeps items where the flag is
            // true, only 1 keeps items where it is false, and both, neither or null apply no
            // filter.
            if (RequiresLot != null)
            {
                if (RequiresLot.Contains(0) && !(RequiresLot.Contains(1)))
                {
                    list = list.Where(i => i.RequireLotNumber == true);
                }
                else if (RequiresLot.Contains(1) && !(RequiresLot.Contains(0)))
                {
                    list = list.Where(i => i.RequireLotNumber == false);
                }
            }
            if (RequiresSerial != null)
            {
                if (RequiresSerial.Contains(0) && !(RequiresSerial.Contains(1)))
                {
                    list = list.Where(i => i.RequireSerialNumber == true);
                }
                else if (RequiresSerial.Contains(1) && !(RequiresSerial.Contains(0)))
                {
                    list = list.Where(i => i.RequireSerialNumber == false);
                }
            }
            if (RequireProductionDate != null)
            {
                if (RequireProductionDate.Contains(0) && !(RequireProductionDate.Contains(1)))
                {
                    list = list.Where(i => i.RequireProductionDate == true);
                }
                else if (RequireProductionDate.Contains(1) && !(RequireProductionDate.Contains(0)))
                {
                    list = list.Where(i => i.RequireProductionDate == false);
                }
            }

            list = list.OrderBy(sort);

            if (doExport)
            {
                StringBuilder sb = new StringBuilder();
                // Export header has fifteen columns, and each row below writes fifteen quoted
                // values in the same order.
                sb.AppendLine("ItemNumber,ItemDescription,ItemWeight,ItemCube,ImageUrl,MasterQuantity,Department,UnitOfMeasure,HomeLocation,Zone,ItemAlias,RestrictZone,RequireLotNumber,RequireSerialNumber,RequireProductionDate");
                foreach (var itemMaster in list.ToList())
                {
                    string item_alias = "";
                    if (itemMaster.ItemMetadataList != null && itemMaster.ItemMetadataList.Any())
                    {
                        // Only the first metadata row that carries an alias id is exported, so an
                        // item with several aliases shows just one.
                        var metadata = itemMaster.ItemMetadataList.FirstOrDefault(m => m.ItemAliasId != null);
                        if (metadata != null)
                        {
                            item_alias = Db.ItemAliases.FirstOrDefault(a => a.Id == metadata.ItemAliasId).Value;
                        }
                    }
                    // HomeLocation and its Zone fall back to empty strings, and RestrictZone shows
                    // only the name of the first zone linked to the item.
                    string line = String.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\",\"{10}\",\"{11}\",\"{12}\",\"{13}\",\"{14}\"",
                        itemMaster.ItemNumber, itemMaster.ItemDescription, itemMaster.ItemWeight, itemMaster.ItemCube, itemMaster.ImageUrl, itemMaster.MasterQuantity, itemMaster.Department, itemMaster.UnitOfMeasure, itemMaster.HomeLocation != null ? itemMaster.HomeLocation.Name : "", itemMaster.HomeLocation != null && itemMaster.HomeLocation.Zone != null ? itemMaster.HomeLocation.Zone.Name : "", item_alias, itemMaster.Zones != null && itemMaster.Zones.Count > 0 ? itemMaster.Zones.First().Name : "", itemMaster.RequireLotNumber, itemMaster.RequireSerialNumber, itemMaster.RequireProductionDate
                        );
                    sb.AppendLine(line);
                }

                // The CSV text is encoded as UTF-8 and sent as Items.csv.
                byte[] data = new UTF8Encoding().GetBytes(sb.ToString());
                return File(data, "text/csv", "Items.csv");
            }

            // MvcPaging takes a zero-based page index, so the one-based page argument is reduced
            // by one: page 1 asks for index 0.
            var pagedList = list.ToPagedList(page - 1, pageSize);
            return PartialView("_ItemList", pagedList);
        }

        /// <summary>
        /// Autocomplete source returning up to ten matches as label and id, where label is the item
        /// number plus "-" and the description when one exists, such as "A100-Bolt".
        /// </summary>
        public ActionResult Suggest(string term)
        {
            var list = (
                from l in Db.ItemMasters
                where l.ItemNumber.ToLower().Contains(term.ToLower())
                || l.ItemDescription.Contains(term)
                select l
                ).Take(10).OrderBy(l => l.ItemNumber).Select(l => new { label = l.ItemNumber + (l.ItemDescription != null ? "-" + l.ItemDescription : ""), id = l.Id });

            // AllowGet lets the autocomplete widget fetch this JSON with a plain GET request.
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Autocomplete for the filter box: matches on item number only and returns labels without
        /// ids.
        /// </summary>
        public ActionResult SuggestFilter(string term)
        {
            var list = (
                from l in Db.ItemMasters
                where l.ItemNumber.ToLower().Contains(term.ToLower())
                select l
                ).Take(10).OrderBy(l => l.ItemNumber).Select(l => new { label = l.ItemNumber });

            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Autocomplete on descriptions, lower-casing both sides; returns the description text as
        /// the label.
        /// </summary>
        public ActionResult SuggestDescription(string term)
        {
            var list = (
                from l in Db.ItemMasters
                where l.ItemDescription.ToLower().Contains(term.ToLower())
                select l
                ).Take(10).OrderBy(l => l.ItemDescription).Select(l => new { label = l.ItemDescription });

            return Json(list, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Shows an empty item form; users without Edit level on ITEMMASTER CREATE are redirected
        /// to the error page instead.
        /// </summary>
        [RolePermission]
        public ActionResult Create()
        {
            bool can_edit = false;
            string userName = HttpContext.User.Identity.GetUserId();
            var level = this.SecurityService.GetSecurityLevel(userName, "ITEMMASTER", "CREATE");
            if (level == SecurityLevel.Edit)
            {
                can_edit = true;
            }
            ViewBag.CanEdit = can_edit;
            if (!can_edit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            ItemMaster itm = new ItemMaster();

            var cflabels = Db.CustomFieldLabels.Where(c => c.FieldType == CustomFieldType.ItemMaster).ToList();
            CustomFieldLabel cfl = cflabels.FirstOrDefault(c => c.Field == 1);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel1 = "Custom Field 1";
            }
            else
            {
                ViewBag.CustomFieldLabel1 = cfl.DisplayName;
            }
            cfl = cflabels.FirstOrDefault(c => c.Field == 2);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel2 = "Custom Field 2";
            }
            else
            {
                ViewBag.CustomFieldLabel2 = cfl.DisplayName;
            }
            cfl = cflabels.FirstOrDefault(c => c.Field == 3);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel3 = "Custom Field 3";
            }
            else
            {
                ViewBag.CustomFieldLabel3 = cfl.DisplayName;
            }
            cfl = cflabels.FirstOrDefault(c => c.Field == 4);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel4 = "Custom Field 4";
            }
            else
            {
                ViewBag.CustomFieldLabel4 = cfl.DisplayName;
            }

            // All zones, ordered by name, feed the zone checkboxes on the form.
            ViewBag.AllZones = Db.Zones.OrderBy(z => z.Name).ToList();

            return View(itm);
        }

        /// <summary>
        /// Saves a new item after permission, model, duplicate-number and alias-clash checks, then
        /// links the selected zones and redirects to Edit for the new id.
        /// </summary>
        [HttpPost]
        public ActionResult Create(ItemMaster itemmaster, int[] selectedZoneIds)
        {
            bool can_edit = false;
            string userName = HttpContext.User.Identity.GetUserId();
            var level = this.SecurityService.GetSecurityLevel(userName, "ITEMMASTER", "CREATE");
            if (level == SecurityLevel.Edit)
            {
                can_edit = true;
            }
            ViewBag.CanEdit = can_edit;
            if (!can_edit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }

            // An empty description defaults to the item number before validation, so a form
            // without a description can still pass.
            if (String.IsNullOrEmpty(itemmaster.ItemDescription))
            {
                itemmaster.ItemDescription = itemmaster.ItemNumber;
            }

            if (!ModelState.IsValid)
            {
                ViewBag.AllZones = Db.Zones.OrderBy(z => z.Name).ToList();

                return View(itemmaster);
            }
            // Item numbers must be unique among items; the form is shown again with the zone list
            // reloaded and an error under ErrorMessage.
            if (Db.ItemMasters.Any(im => im.ItemNumber == itemmaster.ItemNumber))
            {
                ViewBag.AllZones = Db.Zones.OrderBy(z => z.Name).ToList();
                ModelState.AddModelError("ErrorMessage", "An Item with the same Item Number already exists");
                return View(itemmaster);
            }
            // An item number may not equal any existing alias value either, so scanning a code
            // always resolves to one item.
            if (Db.ItemAliases.Any(ia => ia.Value == itemmaster.ItemNumber))
            {
                ViewBag.AllZones = Db.Zones.OrderBy(z => z.Name).ToList();
                ModelState.AddModelError("ErrorMessage", "An Alias with this Item Number exists");
                return View(itemmaster);
            }

            // Creation time is stored in the site's time zone from AppSettings, converted from the
            // current UTC time.
            itemmaster.CreateDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);
            Db.ItemMasters.Add(itemmaster);


            // The history entry is written on its own thread with a new DataContext opened from
            // the site connection string, so it never touches the request's context; any failure
            // is only traced.
            Thread t = new Thread(() =>
            {
                try
                {
                    using (DataContext Db = new DataContext(this.site.ConnectionString))
                    {
                        Db.HistoryLogs.Add(new HistoryLog()
                        {
                            ItemNumber = itemmaster.ItemNumber,
                            Type = HistoryLogRecordType.ItemCreated,
                            ItemDescription = itemmaster.ItemDescription,
                            RecordDateTime = DateTime.Now
                        });
                        Db.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
            t.Start();

            // Zones are loaded from the request's context so they can be attached to the new item;
            // with no selection the item gets an empty zone list.
            List<Zone> lstZones = new List<Zone>();
            if (selectedZoneIds != null && selectedZoneIds.Length > 0)
            {
                lstZones = Db.Zones.Where(z => selectedZoneIds.Contains(z.Id)).ToList();
            }
            itemmaster.Zones = lstZones;

            // One SaveChanges inserts the item and its zone links; after it the generated Id is
            // available for the redirect.
            Db.SaveChanges();
            return RedirectToAction("Edit", new { id = itemmaster.Id });
        }

        /// <summary>
        /// Loads one item with order details, inventories and metadata for the edit page; an
        /// unknown id returns 404.
        /// </summary>
        [RolePermission]
        public ActionResult Edit(int id)
        {
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();
            ItemMaster itemmaster = Db.ItemMasters
                .Include("OrderDetails")
                .Include("Inventories")
                .Include(i => i.ItemMetadataList)
                .FirstOrDefault(im => im.Id == id);

            if (itemmaster == null)
            {
                return HttpNotFound();
            }

            ViewBag.AllZones = Db.Zones.OrderBy(z => z.Name).ToList();
            // Zones are not in the Include list; reading them here relies on the context loading
            // the navigation property on access.
            ViewBag.ItemZones = itemmaster.Zones.ToList();

            bool can_edit = false;
            string userName = HttpContext.User.Identity.GetUserId();
            SecurityLevel level = SecurityService.GetSecurityLevel(userName, "ITEMMASTER", "EDIT");
            if (level == SecurityLevel.Edit)
            {
                can_edit = true;
            }
            ViewBag.CanEdit = can_edit;

            // Maps each alias id on the item's metadata to its value for the view; ids come from a
            // single query, so each key is added once.
            var aliasIds = itemmaster.ItemMetadataList.Select(m => m.ItemAliasId);
            var aliases = Db.ItemAliases.Where(a => aliasIds.Contains(a.Id));
            Dictionary<int, string> aliasMap = new Dictionary<int, string>();
            foreach (ItemAlias a in aliases)
            {
                int key = a.Id;
                string value = a.Value;
                aliasMap.Add(key, value);
            }
            ViewBag.AliasMap = aliasMap;

            var cflabels = Db.CustomFieldLabels.Where(c => c.FieldType == CustomFieldType.ItemMaster).ToList();
            CustomFieldLabel cfl = cflabels.FirstOrDefault(c => c.Field == 1);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel1 = "Custom Field 1";
            }
            else
            {
                ViewBag.CustomFieldLabel1 = cfl.DisplayName;
            }
            cfl = cflabels.FirstOrDefault(c => c.Field == 2);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel2 = "Custom Field 2";
            }
            else
            {
                ViewBag.CustomFieldLabel2 = cfl.DisplayName;
            }
            cfl = cflabels.FirstOrDefault(c => c.Field == 3);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel3 = "Custom Field 3";
            }
            else
            {
                ViewBag.CustomFieldLabel3 = cfl.DisplayName;
            }
            cfl = cflabels.FirstOrDefault(c => c.Field == 4);
            if (cfl == null)
            {
                ViewBag.CustomFieldLabel4 = "Custom Field 4";
            }
            else
            {
                ViewBag.CustomFieldLabel4 = cfl.DisplayName;
            }

            return View(itemmaster);
        }

        /// <summary>
        /// Saves posted item fields, keeps the stored creation time, then syncs the zone links with
        /// the checked zone ids.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(ItemMaster itemmaster, int[] selectedZoneIds)
        {
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();

            bool can_edit = false;
            string userName = HttpContext.User.Identity.GetUserId();
            var level = this.SecurityService.GetSecurityLevel(userName, "ITEMMASTER", "EDIT");
            // The stored copy is read with AsNoTracking so the context holds no tracked entity
            // with this key when the posted object is attached as Modified below; a tracked copy
            // would make that attach throw.
            var existingItemMaster = Db.ItemMasters.AsNoTracking().FirstOrDefault(i => i.Id == itemmaster.Id);
            if (level == SecurityLevel.Edit)
            {
                can_edit = true;
            }
            ViewBag.CanEdit = can_edit;
            if (!can_edit)
            {
                return RedirectToAction("Edit", new { id = itemmaster.Id, alertError = "You do not have permission to edit item" });
            }

            if (String.IsNullOrEmpty(itemmaster.ItemDescription))
            {
                itemmaster.ItemDescription = itemmaster.ItemNumber;
            }
            if (ModelState.IsValid)
            {
                // Same-number check excludes the item itself, so saving without changing the
                // number passes.
                if (Db.ItemMasters.Any(im => im.ItemNumber == itemmaster.ItemNumber && im.Id != itemmaster.Id))
                {
                    ViewBag.AllZones = Db.Zones.OrderBy(z => z.Name).ToList();
                    ViewBag.ItemZones = itemmaster.Zones.ToList();
                    ModelState.AddModelError("ErrorMessage", "An Item with the same Item Number already exists");
                    return View(itemmaster);
                }
                // The form does not decide creation time: the stored value is copied over whatever
                // was posted.
                itemmaster.CreateDateTime = existingItemMaster.CreateDateTime;
                itemmaster.UpdatedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);
                // Marking the whole entry Modified writes every scalar property from the posted
                // object, so fields missing from the form are saved as their posted defaults.
                Db.Entry(itemmaster).State = EntityState.Modified;
                Db.SaveChanges();
                // Reloads the item with its zones after the scalar save, because the posted object
                // carries no reliable zone collection.
                itemmaster = Db.ItemMasters.Where(im => im.Id == itemmaster.Id).Include("Zones").FirstOrDefault();
                var currentZones = itemmaster.Zones.ToList();
                List<Zone> selectedZones = new List<Zone>();
                if (selectedZoneIds != null && selectedZoneIds.Length > 0)
                {
                    selectedZones = Db.Zones.Where(z => selectedZoneIds.Contains(z.Id)).ToList();
                }

                // Zone sync by entity identity within this context: current {A,B} and selected
                // {B,C} removes A, then adds C, leaving {B,C}.
                currentZones.Except(selectedZones).ToList().ForEach(d => { currentZones.Remove(d); });
                selectedZones.Except(currentZones).ToList().ForEach(currentZones.Add);
                itemmaster.Zones = currentZones;
                Db.SaveChanges();

                // History entry for the update, including the four custom field values, written on
                // a separate thread with its own context.
                Thread t = new Thread(() =>
                {
                    try
                    {
                        using (DataContext Db = new DataContext(this.site.ConnectionString))
                        {
                            Db.HistoryLogs.Add(new HistoryLog()
                            {
                                ItemNumber = itemmaster.ItemNumber,
                                Type = HistoryLogRecordType.ItemUpdated,
                                ItemDescription = itemmaster.ItemDescription,
                                RecordDateTime = DateTime.Now,
                                CustomField1 = itemmaster.CustomField1,
                                CustomField2 = itemmaster.CustomField2,
                                CustomField3 = itemmaster.CustomField3,
                                CustomField4 = itemmaster.CustomField4
                            });
                            Db.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                    }
                });
                t.Start();

                return RedirectToAction("Edit", new { id = itemmaster.Id });
            }
            // An invalid model does not show the form again; it redirects to Edit with an alert
            // and the posted changes are lost.
            return RedirectToAction("Edit", new { id = itemmaster.Id, alertError = "Error Saving Item, please review changes." });

        }

        /// <summary>
        /// Confirmation page for deleting one item; Find returns null for an unknown id and the
        /// view receives null.
        /// </summary>
        [RolePermission]
        public ActionResult Delete(int id)
        {
            ItemMaster itemmaster = Db.ItemMasters.Find(id);
            return View(itemmaster);
        }

        /// <summary>
        /// Deletes an item and its dependent rows, refusing when inventory remains.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [RolePermission]
        public ActionResult DeleteConfirmed(int id)
        {
            ItemMaster itemmaster = Db.ItemMasters.Find(id);
            if (itemmaster.Inventories != null && itemmaster.Inventories.Count > 0)
            {
                return RedirectToAction("Delete", new { id = itemmaster.Id, alertError = "This Item still has Inventory, Cannot delete." });
            }

            // Each order line for the item is removed together with its shipping box rows; ToList
            // copies the collection first because removing entries changes it during the loop.
            foreach (OrderDetail od in itemmaster.OrderDetails.ToList())
            {
                Db.ShippingBoxItems.RemoveRange(od.ShippingBoxItems);
                Db.OrderDetails.Remove(od);
            }

            var orphanItemAliases = new List<ItemAlias>();
            // An alias is only deleted when no other item uses it; aliases shared with other items
            // are just unlinked below.
            foreach (ItemAlias itemAlias in itemmaster.ItemAliases)
            {
                if (itemAlias.ItemMasters.Where(i => i.Id != itemmaster.Id).Count() == 0)
                {
                    orphanItemAliases.Add(itemAlias);
                }
            }
            // Both putaway and replenishment zone references are cleared, object and id, before
            // the item row is removed.
            itemmaster.PutawayZone = null;
            itemmaster.PutawayZoneId = null;
            itemmaster.ReplenishmentZone = null;
            itemmaster.ReplenishmentZoneId = null;
            itemmaster.Zones.Clear();
            itemmaster.ItemAliases.Clear();
            Db.ItemMetadata.RemoveRange(itemmaster.ItemMetadataList);
            Db.ItemAliases.RemoveRange(orphanItemAliases);
            itemmaster.DedicatedLocations.Clear();
            Db.ItemMasters.Remove(itemmaster);
            Thread t = new Thread(() =>
            {
                try
                {
                    using (DataContext Db = new DataContext(this.site.ConnectionString))
                    {
                        Db.HistoryLogs.Add(new HistoryLog()
                        {
                            ItemNumber = itemmaster.ItemNumber,
                            ItemDescription = itemmaster.ItemDescription,
                            Type = HistoryLogRecordType.ItemDeleted,
                            RecordDateTime = DateTime.Now
                        });
                        Db.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
            t.Start();

            // One SaveChanges commits all removals together, so a failure leaves the item and its
            // links in place.
            Db.SaveChanges();
            return RedirectToAction("ItemManager");


        }

        /// <summary>
        /// Delete used by the bulk action; returns false when inventory remains. Unlike
        /// DeleteConfirmed it leaves all aliases in place, including ones used only by this item.
        /// </summary>
        private bool DeleteItem(int id)
        {

            // An unknown id makes Find return null and the next line throws; SaveSelected catches
            // that and counts it as a failed delete.
            ItemMaster itemmaster = Db.ItemMasters.Find(id);
            if (itemmaster.Inventories != null && itemmaster.Inventories.Count > 0)
            {
                return false;
            }

            foreach (OrderDetail od in itemmaster.OrderDetails.ToList())
            {
                Db.ShippingBoxItems.RemoveRange(od.ShippingBoxItems);
                Db.OrderDetails.Remove(od);
            }
            ICollection<ItemMetadata> itemMetadata = itemmaster.ItemMetadataList;
            Db.ItemMetadata.RemoveRange(itemMetadata);
            itemmaster.ItemAliases.Clear();
            itemmaster.DedicatedLocations.Clear();
            Db.ItemMasters.Remove(itemmaster);
            

            Thread t = new Thread(() =>
            {
                try
                {
                    using (DataContext Db = new DataContext(this.site.ConnectionString))
                    {
                        Db.HistoryLogs.Add(new HistoryLog()
                        {
                            ItemNumber = itemmaster.ItemNumber,
                            Type = HistoryLogRecordType.ItemDeleted,
                            ItemDescription = itemmaster.ItemDescription,
                            RecordDateTime = DateTime.Now
                        });
                        Db.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
            t.Start();

            // Commits this item's removals right away, so each item in a bulk delete is saved on
            // its own.
            Db.SaveChanges();
            return true;
        }

        /// <summary>
        /// Streams every item, ordered by number, as ItemMaster.csv with one alias per item in the
        /// UPC column.
        /// </summary>
        public ActionResult ExportAll()
        {
            // The writer is left open because disposing it would close the MemoryStream that the
            // FileStreamResult reads after this method returns.
            StreamWriter csvData = new StreamWriter(new MemoryStream());
            csvData.WriteLine("ItemNumber,ItemDescription,ItemWeight,ItemCube,ImageUrl,MasterQuantity,Department,Location,Zone,UPC");
            foreach (ItemMaster item in Db.ItemMasters.OrderBy(i => i.ItemNumber).ToList())
            {
                string HomeLocation = item.HomeLocation != null ? item.HomeLocation.Name : null;
                string Zone = (item.HomeLocation != null && item.HomeLocation.Zone != null) ? item.HomeLocation.Zone.Name : null;
                string item_alias = null;
                if (item.ItemMetadataList != null && item.ItemMetadataList.Any())
                {
                    var metadata = item.ItemMetadataList.FirstOrDefault(m => m.ItemAliasId != null);
                    if (metadata != null)
                    {
                        item_alias = Db.ItemAliases.FirstOrDefault(a => a.Id == metadata.ItemAliasId).Value;
                    }
                }

                var csvRow = String.Format
                ("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\"",
                item.ItemNumber, (item.ItemDescription ?? "").Replace("\"", "\"\""), item.ItemWeight, item.ItemCube, item.ImageUrl, item.MasterQuantity, item.Department,
                HomeLocation, Zone, item_alias);

                csvData.WriteLine(csvRow);
            }

            // Flush pushes buffered text into the stream and Seek rewinds it, so the download
            // starts at the header line instead of the end.
            csvData.Flush();
            csvData.BaseStream.Seek(0, SeekOrigin.Begin);

            return new FileStreamResult(csvData.BaseStream, "text/csv") { FileDownloadName = "ItemMaster.csv" };
        }

        /// <summary>
        /// Asks the host service to pull one item by number and redirects to Index with a success
        /// or error alert; it is marked AllowAnonymous and NoCache.
        /// </summary>
        [NoCache]
        [AllowAnonymous]
        public ActionResult DownloadItem(string id)
        {
            // The requested id is upper-cased before the call, so "a100" is requested and reported
            // as "A100".
            string upperId = id.ToUpper();
            var item = HostService.DownloadItem(upperId);
            if (item == null)
            {
                return RedirectToAction("Index", new { alertError = "Item not found" });
            }
            return RedirectToAction("Index", new { alertSuccess = "Item " + upperId + " downloaded" });
        }

        /// <summary>
        /// Returns every location as JSON with only Id, Name and DisplayName, used by the
        /// dedicated-location picker.
        /// </summary>
        public ActionResult Locations()
        {
            var locations = Db.Locations.ToList().Select(l => new { Id = l.Id, Name = l.Name, DisplayName = l.DisplayName });
            return Content(JsonConvert.SerializeObject(locations), "application/json");
        }

        /// <summary>
        /// Links a location, found by exact name, to an item as a dedicated location and stamps the
        /// item's update time.
        /// </summary>
        [HttpPost]
        public ActionResult AddDedicatedLocation(string location, int itemId)
        {
            var loc = Db.Locations.FirstOrDefault(l => l.Name == location);
            var item = Db.ItemMasters.Find(itemId);
            if (loc != null && item != null)
            {
                item.DedicatedLocations.Add(loc);
                item.UpdatedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);
            }
            // SaveChanges runs and "Success" is returned even when the location or item was not
            // found and nothing changed.
            Db.SaveChanges();
            return Content(JsonConvert.SerializeObject(new { data = "Success" }), "application/json");
        }

        /// <summary>
        /// Unlinks a dedicated location by id from the item's own list; an id not linked to the
        /// item changes nothing but still reports "Success".
        /// </summary>
        [HttpPost]
        public ActionResult RemoveDedicatedLocation(int locId, int itemId)
        {
            var item = Db.ItemMasters.Find(itemId);
            var loc = item.DedicatedLocations.FirstOrDefault(l => l.Id == locId);
            if (loc != null)
            {
                item.DedicatedLocations.Remove(loc);
                item.UpdatedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);
            }
            Db.SaveChanges();
            return Content(JsonConvert.SerializeObject(new { data = "Success" }), "application/json");
        }

        /// <summary>
        /// Releases the per-request context, including one replaced during a bulk delete.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Db.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies one bulk action, named by actionMethod, to all items in itemIds; zone, qty and
        /// loc carry the new value for actions that need one, and the result is JSON with a data
        /// message.
        /// </summary>
        public ActionResult SaveSelected(int[] itemIds, string actionMethod, int? zone, int? qty, int? loc)
        {
            this.Logger.Debug("Saving {0} Locations with action: {1}", new object[]
            {
                itemIds.Count(),
                actionMethod
            });

            string userName = HttpContext.User.Identity.GetUserId();
            // Bulk edits require Edit level on ITEMMASTER INDEX; otherwise a JSON message is
            // returned and nothing changes.
            if (SecurityService.GetSecurityLevel(userName, "ITEMMASTER", "INDEX") != SecurityLevel.Edit)
            {
                return Content(JsonConvert.SerializeObject(new
                {
                    uploader = "",
                    data = "You do not have permission to edit items"
                }), "application/json");
            }

            // An actionMethod that matches no case changes nothing and still returns "Success".
            switch (actionMethod)
            {
                case "setReplenishmentZone":
                    // Zone-setting actions do nothing when no zone is sent, rather than clearing
                    // the zone.
                    if (!zone.HasValue)
                    {
                        break;
                    }
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(i => itemIds.Contains(i.Id)).ToList())
                    {
                        itemMaster.ReplenishmentZoneId = zone;
                    }
                    Db.SaveChanges();
                    break;
                case "clearReplenishmentZone":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(i => itemIds.Contains(i.Id)).ToList())
                    {
                        itemMaster.ReplenishmentZone = null;
                        itemMaster.ReplenishmentZoneId = null;
                    }
                    Db.SaveChanges();
                    break;
                // CaseQuantity takes the nullable qty as it is, so sending no qty clears the case
                // quantity for the selected items.
                case "setCaseQty":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(i => itemIds.Contains(i.Id)).ToList())
                    {
                        itemMaster.CaseQuantity = qty;
                    }
                    Db.SaveChanges();
                    break;
                case "enableRestock":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.EnableRestock = true;
                    }
                    Db.SaveChanges();
                    break;
                case "disableRestock":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.EnableRestock = false;
                    }
                    Db.SaveChanges();
                    break;
                case "enableRequireLot":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.RequireLotNumber = true;
                    }
                    Db.SaveChanges();
                    break;
                case "disableRequireLot":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.RequireLotNumber = false;
                    }
                    Db.SaveChanges();
                    break;
                case "enableRequireSerial":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.RequireSerialNumber = true;
                    }
                    Db.SaveChanges();
                    break;
                case "disableRequireSerial":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.RequireSerialNumber = false;
                    }
                    Db.SaveChanges();
                    break;
                case "enableRequireProductionDate":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.RequireProductionDate = true;
                    }
                    Db.SaveChanges();
                    break;
                case "disableRequireProductionDate":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.RequireProductionDate = false;
                    }
                    Db.SaveChanges();
                    break;
                case "enableAttributes":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.HasAttributes = true;
                    }
                    Db.SaveChanges();
                    break;
                case "disableAttributes":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.HasAttributes = false;
                    }
                    Db.SaveChanges();
                    break;
                case "pickPutawayZone":
                    if (!zone.HasValue)
                    {
                        break;
                    }
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.PutawayZoneId = zone;
                    }
                    Db.SaveChanges();
                    break;
                case "pickHomeLocation":
                    if (!loc.HasValue)
                    {
                        break;
                    }
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.HomeLocationId = loc;
                    }
                    Db.SaveChanges();
                    break;
                case "minSlotQty":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        // The slot quantity actions read qty.Value, which throws
                        // InvalidOperationException when qty is missing, before any item is saved.
                        itemMaster.MinSlotQuantity = qty.Value;
                    }
                    Db.SaveChanges();
                    break;
                case "maxSlotQty":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        // maxSlotQty writes RestockQuantity, and maxSlotQtyM below writes
                        // RestockQuantityM; they do not write MaxQuantityToSlot.
                        itemMaster.RestockQuantity = qty.Value;
                    }
                    Db.SaveChanges();
                    break;
                case "minSlotQtyM":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.MinSlotQuantityM = qty.Value;
                    }
                    Db.SaveChanges();
                    break;
                case "maxSlotQtyM":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.RestockQuantityM = qty.Value;
                    }
                    Db.SaveChanges();
                    break;
                case "maxQtyToSlot":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.MaxQuantityToSlot = qty.Value;
                    }
                    Db.SaveChanges();
                    break;
                case "clearPutawayZone":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.PutawayZone = null;
                        itemMaster.PutawayZoneId = null;
                    }
                    Db.SaveChanges();
                    break;
                case "deleteItems":
                    int failedCount = 0;
                    // Deletes items one at a time and counts refusals and exceptions together, so
                    // 5 ids with 1 holding inventory and 1 unknown report "2 item(s) could not be
                    // deleted".
                    foreach (int id in itemIds)
                    {
                        try
                        {
                            if (!DeleteItem(id))
                            {
                                failedCount++;
                            }
                        }
                        catch (Exception ex)
                        {
                            failedCount++;
                            this.Logger.Debug("Failed to delete item {0}: {1}", new object[] { id, ex.Message });
                            // After an exception the context may hold half-applied removals, so it
                            // is discarded and a fresh one opened before the next id is tried.
                            Db.Dispose();
                            Db = new DataContext(this.site.ConnectionString);
                        }
                    }
                    if (failedCount > 0)
                    {
                        return Content(JsonConvert.SerializeObject(new
                        {
                            uploader = "",
                            data = String.Format("{0} item(s) could not be deleted", failedCount)
                        }), "application/json");
                    }
                    break;
                case "clearHomeLocation":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        itemMaster.HomeLocationId = null;
                        itemMaster.HomeLocation = null;
                    }
                    Db.SaveChanges();
                    break;
                // Queues a CycleCount task for each inventory row of each selected item, unless a
                // CycleCount queue record for that item and location already exists in the
                // database.
                case "setCycleCount":
                    foreach (ItemMaster itemMaster in Db.ItemMasters.Include(i => i.Inventories).Where(l => itemIds.Contains(l.Id)).ToList())
                    {
                        foreach (Inventory inv in itemMaster.Inventories)
                        {
                            if (!Db.QueueRecords.Any(q => q.Operation == QueueOperation.CycleCount && q.LocationId == inv.LocationId && q.ItemMasterId == itemMaster.Id))
                            {
                                Queue queue = new Queue();
                                queue.Location = inv.Location;
                                queue.ItemMaster = itemMaster;
                                queue.ItemMasterId = itemMaster.Id;
                                queue.LocationId = inv.LocationId;
                                queue.Operation = QueueOperation.CycleCount;
                                queue.RecordDateTime = DateTime.Now;
                                queue.ModifiedDateTime = DateTime.Now;
                                // New cycle count tasks start Available and NotStarted, with both
                                // record and modified times set to the server's local time.
                                queue.Status = QueueStatus.Available;
                                queue.State = QueueRecordState.NotStarted;
                                Db.QueueRecords.Add(queue);
                            }
                        }
                    }
                    // All queued tasks for this request are inserted by one SaveChanges after the
                    // loops.
                    Db.SaveChanges();
                    break;
            }

            return Content(JsonConvert.SerializeObject(new
            {
                uploader = "",
                data = "Success"
            }), "application/json");
        }
    }
}
