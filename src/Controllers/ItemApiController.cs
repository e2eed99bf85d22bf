/*
 * Web API endpoint that imports one item master from a host system. It validates the request and
 * checks that every named location exists, then creates or updates the item matched by ItemNumber,
 * copying its fields, zones and dedicated locations. Aliases are attached only after the first
 * save, because their metadata rows need the item's database Id. Every outcome is an
 * ImportResponse: ErrorCode 0 means success and 1 means any refusal, with the reason in Message.
 * When a check before the first save fails, nothing is written.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web.Http;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ImportModels;

namespace TabletDirector.Controllers
{
    public class ItemApiController : ApiController
    {
        private ILoggerService Logger { get; set; }
        private IAllocationService AllocationService { get; set; }
        private DataContext db { get; set; }

        public ItemApiController(ILoggerService logService, IAllocationService allocationService, DataContext _db)
        {
            Logger = logService;
            AllocationService = allocationService;
            db = _db;
        }

        /// <summary>
        /// Adds the item, or updates the item with this number, with its zones, home and dedicated
        /// locations and aliases.
        /// </summary>
        [HttpPost]
        public ImportResponse AddOrUpdateItem(ImportItemMaster item)
        {
            if (item == null)
            {
                return new ImportResponse() { ErrorCode = 1, Message = "Passed null data" };
            }

            if (!this.ModelState.IsValid)
            {
                // Model-binding errors are joined into one message, each followed by two spaces.
                var sb = new StringBuilder();
                foreach (var e in this.ModelState.Values.SelectMany(e => e.Errors))
                {
                    sb.Append(e.ErrorMessage + "  ");
                }
                return new ImportResponse() { ErrorCode = 1, Message = sb.ToString() };
            }

            // bool.Parse throws when LogImportData is missing or is not true/false, so the setting
            // must be present.
            if (bool.Parse(ConfigurationManager.AppSettings["LogImportData"]))
            {
                Logger.Debug("AddOrUpdateItem called:\n{0}", JSONHelper.ToJSON(item));
            }

            if (String.IsNullOrWhiteSpace(item.ItemNumber))
            {
                return new ImportResponse() { ErrorCode = 1, Message = "Item number cannot be blank" };
            }

            Location homeLocation = null;
            // A blank HomeLocation leaves homeLocation null, which later clears any home location
            // the item already has.
            if (!string.IsNullOrWhiteSpace(item.HomeLocation))
            {
                homeLocation = db.Locations.FirstOrDefault(l => l.Name == item.HomeLocation);
                if (homeLocation == null)
                {
                    return new ImportResponse() { ErrorCode = 1, Message = "Location:" + item.HomeLocation + " does not exist" };
                }
            }

            // One query loads every named dedicated location, and the first name not found is
            // reported. For example, ["A1","ZZ"] with only A1 existing fails on ZZ.
            var dedicatedLocations = db.Locations.Where(l => item.DedicatedLocations.Contains(l.Name)).ToList();
            var missing = item.DedicatedLocations.FirstOrDefault(n => dedicatedLocations.All(l => l.Name != n));
            if (missing != null)
            {
                return new ImportResponse() { ErrorCode = 1, Message = "Location:" + missing + " does not exist" };
            }

            // Lookup is by exact ItemNumber. A new item gets creation and last-picked times of
            // now, while an existing item keeps its own.
            var itemMaster = db.ItemMasters.FirstOrDefault(i => i.ItemNumber == item.ItemNumber);
            if (itemMaster == null)
            {
                itemMaster = new ItemMaster() { ItemNumber = item.ItemNumber, CreateDateTime = DateTime.Now, LastPickedDateTime = DateTime.Now };
                db.ItemMasters.Add(itemMaster);
            }

            itemMaster.ItemDescription = item.ItemDescription;
            itemMaster.ItemWeight = (decimal)item.ItemWeight;
            itemMaster.ItemCube = (decimal)item.ItemCube;
            itemMaster.ImageUrl = item.ImageUrl;
            itemMaster.Department = item.Department;
            itemMaster.MinSlotQuantity = item.MinQuantity;
            itemMaster.RestockQuantity = item.ReplenishQuantity;
            itemMaster.MinSlotQuantityM = item.MinQuantity_M;
            itemMaster.RestockQuantityM = item.ReplenishQuantity_M;
            itemMaster.EnableRestock = item.EnableReplenish;
            itemMaster.RequireLotNumber = item.RequireLotNumber;
            itemMaster.RequireSerialNumber = item.RequireSerialNumber;
            itemMaster.RequireProductionDate = item.RequireProuctionDate;
            itemMaster.CustomField1 = item.CustomField1;
            itemMaster.CustomField2 = item.CustomField2;
            itemMaster.CustomField3 = item.CustomField3;
            itemMaster.CustomField4 = item.CustomField4;
            itemMaster.UnitCost = (decimal)item.ItemUnitCost;
            // A CaseQuantity of 0 or less is stored as null, meaning no case size; a value of 12
            // stays 12.
            itemMaster.CaseQuantity = item.CaseQuantity > 0 ? item.CaseQuantity : (int?)null;
            itemMaster.HomeLocation = homeLocation;
            itemMaster.UpdatedDateTime = DateTime.Now;

            // A blank zone name leaves the current putaway or replenishment zone unchanged, unlike
            // the home location, which is cleared.
            if (!string.IsNullOrWhiteSpace(item.PutawayZone))
            {
                itemMaster.PutawayZone = GetZone(item.PutawayZone, ZoneType.Putaway);
            }
            if (!string.IsNullOrWhiteSpace(item.ReplenishmentZone))
            {
                itemMaster.ReplenishmentZone = GetZone(item.ReplenishmentZone, ZoneType.Pick);
            }

            // Zones is null on a new item, so the list is created before it is cleared.
            if (itemMaster.Zones == null)
            {
                itemMaster.Zones = new System.Collections.Generic.List<Zone>();
            }
            // Restricted zones are replaced wholesale from the distinct non-blank names, so an
            // empty RestrictToZones removes all restrictions.
            itemMaster.Zones.Clear();
            foreach (var zoneName in item.RestrictToZones.Where(z => !string.IsNullOrWhiteSpace(z)).Distinct())
            {
                itemMaster.Zones.Add(GetZone(zoneName, ZoneType.Pick));
            }

            if (itemMaster.DedicatedLocations == null)
            {
                itemMaster.DedicatedLocations = new System.Collections.Generic.List<Location>();
            }
            // Dedicated locations only accumulate: locations already linked stay, new ones are
            // added, and none are removed.
            foreach (var location in dedicatedLocations.Where(l => !itemMaster.DedicatedLocations.Contains(l)))
            {
                itemMaster.DedicatedLocations.Add(location);
            }

            try
            {
                // Saved first so that a new item has its Id before the metadata rows refer to it.
                db.SaveChanges();

                foreach (var aliasImport in item.ItemAliasValues.Where(a => !string.IsNullOrWhiteSpace(a.Value)))
                {
                    // Aliases are matched by Value across all items, so one alias can belong to
                    // several items. A new alias is saved at once so its Id exists for the
                    // metadata row.
                    var itemAlias = db.ItemAliases.FirstOrDefault(a => a.Value == aliasImport.Value);
                    if (itemAlias == null)
                    {
                        itemAlias = new ItemAlias() { Value = aliasImport.Value };
                        db.ItemAliases.Add(itemAlias);
                        db.SaveChanges();
                    }
                    // The link and its ItemMetadata, carrying the import's Description, are added
                    // only the first time this alias meets this item, so a repeated import does
                    // not change the description.
                    if (!itemAlias.ItemMasters.Contains(itemMaster))
                    {
                        itemAlias.ItemMasters.Add(itemMaster);
                        db.ItemMetadata.Add(new ItemMetadata() { ItemMasterId = itemMaster.Id, ItemAliasId = itemAlias.Id, Description = aliasImport.Description });
                    }
                }
                db.SaveChanges();
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Entity validation failures are flattened into one "Property: X Error: Y" list,
                // logged and returned. Other exceptions propagate to the caller.
                var allMessages = string.Join(", ", ex.EntityValidationErrors.SelectMany(eve => eve.ValidationErrors)
                    .Select(ve => String.Format("Property: {0} Error: {1}", ve.PropertyName, ve.ErrorMessage)));
                Logger.Error(allMessages);
                return new ImportResponse() { ErrorCode = 1, Message = allMessages };
            }

            return new ImportResponse() { ErrorCode = 0, Message = "Success" };
        }

        private Zone GetZone(string name, ZoneType type)
        {
            // Zones already tracked by this context are searched first, so a zone added earlier in
            // the same import, such as one name appearing in two lists, is reused before it is
            // saved. The name filter runs in the database and the type match in memory. A zone
            // with the same name but a different type counts as missing, and a new one is made.
            var zone = db.Zones.Local.FirstOrDefault(z => z.Name == name && z.Type == type)
                       ?? db.Zones.Where(z => z.Name == name).ToList().FirstOrDefault(z => z.Type == type);
            if (zone == null)
            {
                zone = new Zone() { Name = name, Type = type };
                db.Zones.Add(zone);
            }
            return zone;
        }
    }
}
