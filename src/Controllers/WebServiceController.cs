/*
 * Answers tablet requests about inventory slots: GetSlots turns a scanned barcode into the list of
 * places an item sits (or the items a place holds), and SlotPull records a pick of stock from a
 * location. Both read the scan regexes from the user's vendor and resolve the scan through
 * GetLocationByScan or GetItemByScan, then work against the controller's shared Db context,
 * Settings and InventoryService. GetSlots builds slots from inventory rows. It adds zero-quantity
 * slots for home and dedicated locations that hold no stock, then sorts and serializes a header.
 * SlotPull checks the device, user, item, location and quantity in that order and removes the
 * stock. It then writes a history entry on a separate thread and notifies the host service before
 * saving the request's changes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using TabletDirector.Filters;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ServiceModels;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
    [NoCache]
    [AllowAnonymous]
    [ApiKeyMvcCheckFilter]
    public partial class WebServiceController : Controller
    {
        #region  HTTP GET Functions

        /// <summary>
        /// Builds the slot view for one scan; deviceKey and macAddr are accepted but not read here.
        /// The scan is tried as a location first and only then as an item, so a code matching both
        /// is treated as a location.
        /// </summary>
        public ActionResult GetSlots(string deviceKey, string macAddr, string scan, int? userId)
        {
            // An empty scan yields a null result, which MVC sends back as an empty response rather
            // than a JSON error.
            if(string.IsNullOrEmpty(scan))
                return null;

            string itemRegex = null, locationRegex = null;
            User user = null;

            // With a user, the regexes come from that user's group vendor and an unknown id is
            // rejected. Without one, the first vendor row in the table supplies them, if any
            // exists.
            if (userId.HasValue)
            {
                user = Db.Users.Find(userId);
                if (user == null)
                    return Json(JsonResponse.Error("Invalid User"), JsonRequestBehavior.AllowGet);

                if (user.Group.Vendor != null)
                {
                    itemRegex = user.Group.Vendor.ItemRegex;
                    locationRegex = user.Group.Vendor.LocationRegex;
                }
            }
            else
            {
                Vendor vendor = Db.Vendors.FirstOrDefault();
                if(vendor != null)
                {
                    itemRegex = vendor.ItemRegex;
                    locationRegex = vendor.LocationRegex;
                }
            }

            // Either regex left empty by the vendor falls back to the site-wide Settings value
            // independently, so a vendor may override just one of the two.
            if (string.IsNullOrEmpty(itemRegex))
                itemRegex = Settings.ItemRegex;

            if (string.IsNullOrEmpty(locationRegex))
                locationRegex = Settings.LocationRegex;

            SmSlotHeader header = new SmSlotHeader();
            Location HomeLocation = null;
            var slots = new List<SmSlot>();
            List<Location> dedicatedLocations = null;

            ItemMaster item = null;
            // Inventory below is assigned on every path that reaches the slot building. The
            // location path loads it, and the item path either loads it or has already returned.
            Location loc = GetLocationByScan(scan, locationRegex);

            List<Inventory> Inventory;

            if(loc != null)
            {
                header.Location = loc.DisplayName;

                Inventory = InventoryService.GetInventory(loc.Id, null);

                // The scanned location counts as a home location only when at least one item names
                // it as home; this drives the placeholder slots added further down.
                if (loc.HomeForItems.Count > 0)
                    HomeLocation = loc;
            }
            else
            {
                List<ItemDetails> itemMaster = GetItemByScan(scan, itemRegex);

                // If no item matches, item stays null and the response is "Invalid Scan".
                if (itemMaster.Any())
                {
                    // Several matching items are returned as the raw ItemDetails list instead of a
                    // slot header, so the client gets a different JSON shape and must choose one
                    // item.
                    if (itemMaster.Count() == 1)
                    {
                        int i = itemMaster.FirstOrDefault().ItemId;
                        item = Db.ItemMasters.Find(i);
                    }  
                    else
                        return Json(itemMaster, JsonRequestBehavior.AllowGet);

                } 

                if (item != null)
                {
                    header.Item = item.ItemNumber;
                    // The first alias, if any, is reported as the UPC; an item without aliases
                    // gets null.
                    header.ItemUPC = item.ItemAliases.Count > 0 ? item.ItemAliases.First().Value : null;
                    header.ImageUrl = item.ImageUrl;
                    header.ZoneRestrictions = item.Zones.OrderBy(z => z.Sequence).Select(z => z.Name).ToList();
                    header.ItemRequiresProductionDate = item.RequireProductionDate;
                    // Reports true whenever a lot number is required, and otherwise falls back to
                    // whether the item has attributes.
                    header.ItemRequiresAttributes = item.RequireLotNumber ? item.RequireLotNumber : item.HasAttributes;

                    // On the item path, inventory is fetched across all locations for the item,
                    // while the location path above fetches all items at one location.
                    Inventory = InventoryService.GetInventory(null, item.Id);

                    if (item.HomeLocation != null)
                        HomeLocation = item.HomeLocation;

                    // Dedicated locations are only collected on the item path, which is why the
                    // dedicated block below can use item without a null check.
                    if (item.DedicatedLocations != null && item.DedicatedLocations.Count > 0)
                        dedicatedLocations = item.DedicatedLocations.ToList();
                }
                else
                    return Json(JsonResponse.Error("Invalid Scan"), JsonRequestBehavior.AllowGet);
            }
            List<SmSlot> displaySlots = null;
            // Users whose group manages display cases see quantities converted by GetCaseQty and
            // labelled as cases. Everyone else, including calls with no userId, sees raw each
            // quantities.
            if(user != null && user.Group.ManageInventoryDisplayCase)
            {
                displaySlots = Inventory.Select(inv => new SmSlot
                {
                    LocationId = inv.LocationId,
                    Location = inv.Location.Name,
                    LocationDisplay = inv.Location.DisplayName,

                    ItemMasterId = inv.ItemMasterId,
                    Item = inv.ItemMaster.ItemNumber,
                    ItemDescription = inv.ItemMaster.ItemDescription,
                    ImageUrl = inv.ItemMaster.ImageUrl,

                    IsHomeLocation = inv.ItemMaster.HomeLocation != null && inv.ItemMaster.HomeLocationId == inv.LocationId,
                    DateCreated = inv.CreateDateTime,
                    IsDedicated = inv.ItemMaster.DedicatedLocations != null && inv.ItemMaster.DedicatedLocations.Any(l => l.Id == inv.LocationId),
                    Quantity = GetCaseQty(inv.ItemMaster, inv.Quantity),
                    LocationType = (int)inv.Location.LocType,
                    PutawaySequence = inv.Location.PutawaySequence,
                    UOM = UOM.Case.ToUOMString(),
                    Zone = inv.Location.Zone != null? inv.Location.Zone.Name : "",
                    PutawayZone = inv.Location.PutawayZone != null? inv.Location.PutawayZone.Name : ""
                }).ToList();
            } else
            {
                displaySlots = Inventory.Select(inv => new SmSlot
                {
                    LocationId = inv.LocationId,
                    Location = inv.Location.Name,
                    LocationDisplay = inv.Location.DisplayName,

                    ItemMasterId = inv.ItemMasterId,
                    Item = inv.ItemMaster.ItemNumber,
                    ItemDescription = inv.ItemMaster.ItemDescription,
                    ImageUrl = inv.ItemMaster.ImageUrl,

                    IsHomeLocation = inv.ItemMaster.HomeLocation != null && inv.ItemMaster.HomeLocationId == inv.LocationId,
                    DateCreated = inv.CreateDateTime,
                    IsDedicated = inv.ItemMaster.DedicatedLocations != null && inv.ItemMaster.DedicatedLocations.Any(l => l.Id == inv.LocationId),
                    Quantity = inv.Quantity,
                    LocationType = (int)inv.Location.LocType,
                    PutawaySequence = inv.Location.PutawaySequence,
                    UOM = UOM.Each.ToUOMString(),
                    Zone = inv.Location.Zone != null ? inv.Location.Zone.Name : "",
                    PutawayZone = inv.Location.PutawayZone != null ? inv.Location.PutawayZone.Name : ""
                }).ToList();
            }
            
            // Stocked slots go in first so the placeholder checks below can see which location and
            // item pairs already exist.
            slots.AddRange(displaySlots);

            if (HomeLocation != null)
            {
                // On the location path HomeLocation is the scanned location itself. Each item
                // homed there that has no stocked slot at it gets an empty slot with quantity 0
                // and no creation date.
                if(loc != null)
                {
                    foreach(ItemMaster itm in HomeLocation.HomeForItems)
                    {
                        if (!slots.Exists(s => s.LocationId == loc.Id && s.ItemMasterId == itm.Id))
                        {
                            // The placeholder UOM follows the same display case rule as the
                            // stocked slots, though its quantity is always 0.
                            if (user != null && user.Group.ManageInventoryDisplayCase)
                            {
                                SmSlot slot = new SmSlot {
                                    Location = HomeLocation.Name,
                                    LocationId = HomeLocation.Id,
                                    LocationDisplay = HomeLocation.DisplayName,
                                    Item = itm.ItemNumber,
                                    ItemMasterId = itm.Id,
                                    ItemDescription = itm.ItemDescription,
                                    ImageUrl = itm.ImageUrl,
                                    DateCreated = null,
                                    Quantity = 0,
                                    IsHomeLocation = true,
                                    PutawaySequence = HomeLocation.PutawaySequence,
                                    UOM = UOM.Case.ToUOMString(),
                                    Zone = HomeLocation.ZoneId.HasValue ? HomeLocation.Zone.Name : ""
                                };
                                slots.Add(slot);
                            }
                            else
                            {
                                SmSlot slot = new SmSlot
                                {
                                    Location = HomeLocation.Name,
                                    LocationId = HomeLocation.Id,
                                    LocationDisplay = HomeLocation.DisplayName,
                                    Item = itm.ItemNumber,
                                    ItemMasterId = itm.Id,
                                    ItemDescription = itm.ItemDescription,
                                    ImageUrl = itm.ImageUrl,
                                    DateCreated = null,
                                    Quantity = 0,
                                    IsHomeLocation = true,
                                    PutawaySequence = HomeLocation.PutawaySequence,
                                    UOM = UOM.Each.ToUOMString(),
                                    Zone = HomeLocation.ZoneId.HasValue ? HomeLocation.Zone.Name : ""
                                };
                                slots.Add(slot);
                            }  
                        }
                    }
                }
                else if (item != null && HomeLocation.Inventories.Where(inv => inv.ItemMasterId == item.Id).Count() == 0)
                {
                    if (user != null && user.Group.ManageInventoryDisplayCase)
                    {
                        SmSlot slot = new SmSlot
                        {
                            Location = HomeLocation.Name,
                            LocationId = HomeLocation.Id,
                            LocationDisplay = HomeLocation.DisplayName,
                            Item = item.ItemNumber,
                            ItemMasterId = item.Id,
                            ItemDescription = item.ItemDescription,
                            ImageUrl = item.ImageUrl,
                            DateCreated = null,
                            Quantity = 0,
                            IsHomeLocation = true,
                            PutawaySequence = HomeLocation.PutawaySequence,
                            UOM = UOM.Case.ToUOMString(),
                            Zone = HomeLocation.ZoneId.HasValue ? HomeLocation.Zone.Name : ""
                        };
                        slots.Add(slot);
                    }
                    else
                    {
                        SmSlot slot = new SmSlot
                        {
                            Location = HomeLocation.Name,
                            LocationId = HomeLocation.Id,
                            LocationDisplay = HomeLocation.DisplayName,
                            Item = item.ItemNumber,
                            ItemMasterId = item.Id,
                            ItemDescription = item.ItemDescription,
                            ImageUrl = item.ImageUrl,
                            DateCreated = null,
                            Quantity = 0,
                            IsHomeLocation = true,
                            PutawaySequence = HomeLocation.PutawaySequence,
                            UOM = UOM.Each.ToUOMString(),
                            Zone = HomeLocation.ZoneId.HasValue ? HomeLocation.Zone.Name : ""
                        };
                        slots.Add(slot);
                    }
                }
            }

            // Adds an empty slot for each dedicated location that lacks one for this item. The
            // check also sees the home placeholder added above, so a location that is both home
            // and dedicated appears once. These slots always use each UOM.
            if(dedicatedLocations != null)
            {
                foreach(Location location in dedicatedLocations)
                {
                    if(!slots.Any(s => s.LocationId == location.Id && s.ItemMasterId == item.Id))
                    {
                        SmSlot slot = new SmSlot
                        {
                            Location = location.Name,
                            LocationId = location.Id,
                            LocationDisplay = location.DisplayName,
                            Item = item.ItemNumber,
                            ItemMasterId = item.Id,
                            ItemDescription = item.ItemDescription,
                            ImageUrl = item.ImageUrl,
                            DateCreated = null,
                            Quantity = 0,
                            IsHomeLocation = false,
                            IsDedicated = true,
                            PutawaySequence = location.PutawaySequence,
                            UOM = UOM.Each.ToUOMString(),
                            Zone = location.ZoneId.HasValue ? location.Zone.Name : ""
                        };
                        slots.Add(slot);
                    }
                }
            }
           
            // Home slots come first because true sorts after false in descending order. Within
            // each group, LINQ orders a null DateCreated before any date. For example, a dedicated
            // placeholder (null) lists ahead of a stocked slot created on any date.
            header.Slots = slots
                .OrderByDescending(i => i.IsHomeLocation)
                .ThenBy(i => i.DateCreated)
                .ToList();

            // The header is serialized with Json.NET and returned as raw content, while the error
            // paths above use MVC's Json helper.
            return Content(JsonConvert.SerializeObject(header), "application/json");
        }

        #endregion

        #region  HTTP POST Functions
        /// <summary>
        /// Records a pull of op.Quantity of op.Item from op.Location by op.UserId. Each check
        /// returns a JSON error and stops before any stock is changed.
        /// </summary>
        [HttpPost]
        public ActionResult SlotPull(string deviceKey, string macAddr, SmOperation op)
        {

            // A missing check result and one carrying no device are both treated as an invalid
            // device.
            ErrorCheck<Device> dev = VerifyDevice(deviceKey, macAddr);
            if (dev == null || dev.Data == null)
                return Json(JsonResponse.Error("Invalid Device"), JsonRequestBehavior.AllowGet);

            User user = Db.Users.Find(op.UserId);
            if (user == null)
                return Json(JsonResponse.Error("Invalid User"), JsonRequestBehavior.AllowGet);

            // Only the group vendor supplies regexes here, with no Settings fallback as in
            // GetSlots. When the group has no vendor, null is passed to both scan lookups.
            string itemRegex = null, locationRegex = null;
            if (user.Group.Vendor != null)
            {
                itemRegex = user.Group.Vendor.ItemRegex;
                locationRegex = user.Group.Vendor.LocationRegex;
            }

            ItemMaster item = null;

            List<ItemDetails> itemMaster = GetItemByScan(op.Item, itemRegex);
            if (itemMaster.Any())
            {
                // One match loads the item. Several matches return the candidate list for the
                // client to disambiguate, as in GetSlots.
                if (itemMaster.Count() == 1)
                {
                    int i = itemMaster.FirstOrDefault().ItemId;
                    item = Db.ItemMasters.Find(i);
                }  
                else if(itemMaster.Count() > 0)
                    return Json(itemMaster, JsonRequestBehavior.AllowGet);
                else
                    return Json(JsonResponse.Error("Invalid Item"), JsonRequestBehavior.AllowGet);

            } else
                return Json(JsonResponse.Error("Invalid Item"), JsonRequestBehavior.AllowGet);

            Location location = GetLocationByScan(op.Location, locationRegex);
            if (location == null)
                return Json(JsonResponse.Error("Invalid Location"), JsonRequestBehavior.AllowGet);

            // A zero quantity is rejected only when the site tracks or reports inventory
            // quantities; otherwise a zero pull goes through to DeleteInventory.
            if (op.Quantity == 0 && (Settings.TrackInventory || Settings.ReportInventoryQuantities))
                return Json(JsonResponse.Error("Invalid Quantity"), JsonRequestBehavior.AllowGet);

            Inventory invIn = InventoryService.GetInventory(location.Id, item.Id).FirstOrDefault();

            int quantity = op.Quantity;
            // Case pulls are converted to eaches before removal, so 3 cases of an item with
            // CaseQuantity 12 remove 36 units; the int cast drops any fractional part of the
            // product.
            if (op.UOM == UOM.Case)
                quantity =  (int)(op.Quantity * item.CaseQuantity);

            // op.LocationEmpty is passed through so the service can treat the location as emptied;
            // a false result ends the request before any history or host message is produced.
            if (!InventoryService.DeleteInventory(location.Id, item.Id, quantity, op.LocationEmpty))
                return Json(JsonResponse.Error("Could Not Delete Inventory"), JsonRequestBehavior.AllowGet);

            // A pull is logged and sent to the host when it moved stock or when the site keeps
            // inventory records. pc.Quantity stays in the operator's UOM, for example 3 cases, not
            // the converted 36 units.
            if (op.Quantity > 0 || Settings.StoreInventoryRecords)
            {

                PullComplete pc = new PullComplete
                {
                    ItemNumber = item.ItemNumber,
                    ItemDescription = item.ItemDescription,
                    Quantity = op.Quantity,
                    UOM = op.UOM,
                    Location = location.Name,
                    DisplayLocation = location.DisplayName,
                    User = user.UserName,
                    Device = dev.Data.Name,
                    ItemCustomField1 = item.CustomField1,
                    ItemCustomField2 = item.CustomField2,
                    ItemCustomField3 = item.CustomField3,
                    ItemCustomField4 = item.CustomField4
                };

                // The history entry is written on its own thread with a separate DataContext, so
                // the request's Db is not used from two threads. The response does not wait for
                // this write.
                System.Threading.Thread thr = new System.Threading.Thread(() =>
                {
                    try
                    {
                        using (DataContext db2 = new DataContext(site.ConnectionString))
                        {
                            // The record time is the current UTC time converted to the site's time
                            // zone through Settings.
                            HistoryLog hl = new HistoryLog
                            {
                                Type = HistoryLogRecordType.PullComplete,
                                User = user.UserName,
                                Device = dev.Data.Name,
                                Qty1 = pc.Quantity.ToString(),
                                UOM = pc.UOM.ToUOMString(),
                                Location1 = pc.Location,
                                ItemNumber = pc.ItemNumber,
                                ItemDescription =  pc.ItemDescription,
                                RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                Attributes = pc.Attributes
                            };
                            db2.HistoryLogs.Add(hl);
                            db2.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                    }
                });
                thr.Start();


                // The host call is synchronous. On failure the error is returned before
                // Db.SaveChanges below, while the history thread has already started and logs the
                // pull regardless.
                HostServiceResponse hostService = HostService.SendPullComplete(pc);
                if (!hostService.Successful)
                    return Json(JsonResponse.Error(hostService.ErrorMessage));
            }

            // Persists whatever changes are pending on the request context before reporting
            // success.
            Db.SaveChanges();
            return Json(JsonResponse.Success(), JsonRequestBehavior.AllowGet);
        }

        #endregion

    }
}
