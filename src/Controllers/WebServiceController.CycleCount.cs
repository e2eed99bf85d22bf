/*
 * Serves handheld-device requests for cycle counting: looking up a location or an item by id or
 * scan, submitting a finished count for one location, and flagging a location to be counted.
 * CompleteCount picks one of two paths from the AutoApplyCycleCounts setting. One path changes
 * inventory at once through InventoryService and reports each change through HostService. The
 * other stores CycleCount rows that carry both the counted and the old quantity. Both paths first
 * merge repeated item lines into one quantity per item in eaches, then act on items that sat in
 * the location but were not counted. Every method works through the controller's shared Db
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.API;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ImportModels;
using TabletDirector.Models.ServiceModels;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {       
        /// <summary>
        /// An id, when given, takes priority over the scan; the scan and regex are used only when
        /// locationId is null.
        /// </summary>
        public ActionResult GetLocation(int? locationId, string scan, string regex)
        {
            Location loc;
            if (locationId != null)
            {
                loc = Db.Locations.Find(locationId);
            }
            else
            {
                loc = GetLocationByScan(scan, regex);
            }

            // When no location is found, a scan that equals a zone name (ignoring case) still
            // returns plain success with no location data; anything else is reported as an invalid
            // location.
            if (loc == null)
            {
                if (Db.Zones.Where(z => z.Name.ToUpper() == scan.ToUpper()).Count() > 0)
                {
                    return Json(JsonResponse.Success(), JsonRequestBehavior.AllowGet);
                }

                return Json(JsonResponse.Error("Invalid Location"), JsonRequestBehavior.AllowGet);
            }

            // The location type enum is sent as its integer value.
            var smloc = new SmLocation
            {
                LocationId = loc.Id,
                LocationName = loc.Name,
                LocationType = (int)loc.LocType,
                LocationDisplay = loc.DisplayName,                
            };

            return Json(smloc, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns a single SmItem with its aliases and stock per location, or, when a scan matches
        /// several batch detail rows, the raw list of those rows so the device can choose.
        /// </summary>
        public ActionResult GetItem(int? itemMasterId, string itemScan, string regex)
        {
            ItemMaster item = null;
            if (itemMasterId != null)
            {
                item = Db.ItemMasters.Find(itemMasterId);
            }
            else
            { 
                var batchDetailList = GetItemByScan(itemScan, regex);
                // No match leaves item null and ends in the "No Item Found" error below; exactly
                // one match loads its ItemMaster; two or more return the list as is.
                if (batchDetailList.Any())
                {
                    if (batchDetailList.Count() == 1)
                    {
                        var id = batchDetailList.FirstOrDefault().ItemId;
                        item = Db.ItemMasters.Find(id);
                    }
                    else
                    {
                        return Json(batchDetailList, JsonRequestBehavior.AllowGet);
                    }
                }
            }

            if (item == null)
            {
                return Json(JsonResponse.Error("No Item Found"), JsonRequestBehavior.AllowGet);
            }

            // The alias and inventory projections are not materialized here and are enumerated
            // when the JSON result is serialized.
            var smItem = new SmItem
            {
                ItemMasterId = item.Id,
                ItemNumber = item.ItemNumber,
                ItemDescription = item.ItemDescription,
                ImageUrl = item.ImageUrl,
                ItemAliases = item.ItemAliases.Select(ia => ia.Value),
                Inventories = item.Inventories.Select(inv => new SmInventory { 
                    Quantity = inv.Quantity, 
                    Location = new SmLocation { 
                        LocationId = inv.Location.Id,
                        LocationName = inv.Location.Name,
                        LocationType = (int)inv.Location.LocType,
                        LocationDisplay = inv.Location.DisplayName,
                    }
                }),
            };

            return Json(smItem, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Records one device's count for one location. The device is verified first, then case
        /// quantities when multiple units of measure are on. Counted lines are then applied or
        /// stored, and items left uncounted are handled. Finally the location's last count date,
        /// user and status are set and saved.
        /// </summary>
        [HttpPost]
        public ActionResult CompleteCount(string deviceKey, string macAddr, SmCycleCountComplete complete)
        {
            // Settings come from the request's Items under the key "settings", so some earlier
            // stage of the request must have put them there.
            var settings = (AppSettings)HttpContext.Items["settings"];

            var dev = VerifyDevice(deviceKey, macAddr);
            if (dev.HasError)
                return Json(JsonResponse.Error(dev.ErrorMessage), JsonRequestBehavior.AllowGet);

            bool autoApply = settings.AutoApplyCycleCounts;

            var user = Db.Users.Find(complete.UserId);

            var loc = Db.Locations.Find(complete.LocationId);
            
            InventoryService.Db = Db;
            // A snapshot of the location's stock taken before any change; later steps use it to
            // detach tracked rows and to find items that were not counted.
            var locInvs = InventoryService.GetInventory(loc.Id, null);

            List<ItemMaster> caseItemMasterList;
            // With multiple units of measure, every line counted in cases must have a positive
            // CaseQuantity, or the whole count is rejected before anything changes.
            if (Settings.MultipleUOM)
            {
                caseItemMasterList = new List<ItemMaster>();
                var caseCount = complete.Items.Where(c => c.UOM == Models.Enums.UOM.Case).ToList();
                foreach (var item in caseCount)
                {
                    var itemMaster = Db.ItemMasters.Find(item.ItemMasterId);
                    caseItemMasterList.Add(itemMaster);
                }

                if (caseItemMasterList.Any(i => i.CaseQuantity == null || i.CaseQuantity <= 0))
                {
                    return Json(JsonResponse.Error("Cannot count Location, Item case quantities invalid"));
                }
            }

            if (autoApply)
            {
                // This checks raw lines, before duplicates merge, so two lines for the same item
                // are also refused at a single-item location.
                if (!loc.MultipleItems && complete.Items.Count > 1)
                {
                    return Json(JsonResponse.Error("Location cannot contain multiple items"), JsonRequestBehavior.AllowGet);
                }

                // Removing any duplicate ItemMasterIds
                // Sum QTY for reappearing items.
                var itemMasterIdDictionary = new Dictionary<int,int>();
                // Example: item 7 counted as 2 cases with CaseQuantity 12 and again as 5 each
                // gives 2 × 12 + 5 = 29 under key 7.
                foreach (var completebyItem in complete.Items)
                {
                    var item = Db.ItemMasters.Find(completebyItem.ItemMasterId);
                    if (itemMasterIdDictionary.ContainsKey(completebyItem.ItemMasterId))
                    {
                        int countInEach = completebyItem.Quantity;
                        if (completebyItem.UOM == Models.Enums.UOM.Case)
                            countInEach = completebyItem.Quantity * item.CaseQuantity.Value;
                        itemMasterIdDictionary[completebyItem.ItemMasterId] += countInEach;
                    }
                    else
                    {
                        int countInEach = completebyItem.Quantity;
                        if (completebyItem.UOM == Models.Enums.UOM.Case)
                            countInEach = completebyItem.Quantity * item.CaseQuantity.Value;
                        itemMasterIdDictionary.Add(completebyItem.ItemMasterId, countInEach);
                    }
                }

                // After merging, each item appears once and every quantity is in eaches.
                var newItemCompleteList = itemMasterIdDictionary.Select(i => new SmCycleCountItemComplete { 
                    ItemMasterId = i.Key, 
                    Quantity = i.Value,
                    UOM = Models.Enums.UOM.Each
                });

                foreach (var completeItem in newItemCompleteList)
                {
                    InventoryService.Db = Db;
                    // The quantity before the change is read first so the outgoing message can
                    // report old and new values.
                    var currentQty = InventoryService.GetInventoryQuantity(loc.Id, completeItem.ItemMasterId);

                    var currentLocationInventory = InventoryService.GetInventory(loc.Id,completeItem.ItemMasterId).FirstOrDefault();
                    if (currentLocationInventory != null)
                    {
                        // The tracked copy of this inventory row is detached before
                        // AdjustInventory runs, so the context does not hold it as a tracked
                        // entity during the adjustment.
                        Db.SetDetached(currentLocationInventory);
                    }

                    var itemMaster = Db.ItemMasters.Find(completeItem.ItemMasterId);

                    // The merged each quantity is passed as the new amount; a message is built and
                    // sent only when the adjustment reports true. The user id is null when the
                    // submitted user was not found.
                    if (InventoryService.AdjustInventory(loc.Id, completeItem.ItemMasterId, completeItem.Quantity, user == null ? null : (int?)user.Id, null))
                    {
                        var inv = InventoryService.GetInventory(loc.Id, completeItem.ItemMasterId).FirstOrDefault();

                        var cmpMessage = new Models.PushApiModels.CycleCountComplete
                        {
                            ItemNumber = itemMaster.ItemNumber,
                            ItemDescription = itemMaster.ItemDescription,
                            Location = loc.Name,
                            User = user == null ? null : user.UserName,
                            Device = dev.Data.Name,
                            OldQuantity = currentQty,
                            NewQuantity = completeItem.Quantity,
                            UOM = completeItem.UOM
                        };

                        var response = HostService.SendCycleCountComplete(cmpMessage);

                        // A failed push returns at once, so the remaining items, the
                        // uncounted-item pass and the final location update are skipped.
                        if (!response.Successful)
                        {
                            return Json(JsonResponse.Error(response.ErrorMessage));
                        }
                    }

                    // Snapshot rows for this item are detached too, so later queries get fresh
                    // data instead of the context's copies.
                    var locInvsByItem = locInvs.Where(i => i.ItemMasterId == completeItem.ItemMasterId).ToList();
                    locInvsByItem.ForEach(i => Db.SetDetached(i));
                }

                loc.CycleCountStatus = CycleCountStatus.None;
                Db.SaveChanges();
            }
            else
            {
                // new behavior: we must save the cycle counts now, and they must be approved on a different screen

                // first, we delete whatever cycle counts there are for this location.
                // It doesn't make sense to have multiple entries per location anyway, because
                // they're only going to be looking at the most recent cycle count entered.
                if (user == null)
                {
                    // A pending count must name a known user, because each stored row records
                    // UserId.
                    return Json(JsonResponse.Error("Invalid User"));
                }

                // A whole-location count replaces every stored count for the location. A by-item
                // count replaces only rows for the first line's item. Both deletions are saved
                // before new rows are added.
                if (!complete.ByItem)
                {
                    Db.CycleCounts.Where(c => c.LocationId == loc.Id).ToList().ForEach(c => Db.CycleCounts.Remove(c));
                    Db.SaveChanges();
                }
                else
                {
                    var firstItem = complete.Items.First();
                    Db.CycleCounts.Where(c => c.LocationId == loc.Id && c.ItemMasterId == firstItem.ItemMasterId).ToList().ForEach(c => Db.CycleCounts.Remove(c));
                    Db.SaveChanges();
                }

                // Removing any duplicate ItemMasterIds
                // Sum QTY for reappearing items.
                var itemMasterIdDictionary = new Dictionary<int, int>();
                foreach (var completebyItem in complete.Items)
                {
                    var item = Db.ItemMasters.Find(completebyItem.ItemMasterId);
                    if (itemMasterIdDictionary.ContainsKey(completebyItem.ItemMasterId))
                    {
                        int countInEach = completebyItem.Quantity;
                        if (completebyItem.UOM == Models.Enums.UOM.Case)
                            countInEach = completebyItem.Quantity * item.CaseQuantity.Value;
                        itemMasterIdDictionary[completebyItem.ItemMasterId] += countInEach;
                    }
                    else
                    {
                        int countInEach = completebyItem.Quantity;
                        if (completebyItem.UOM == Models.Enums.UOM.Case)
                            countInEach = completebyItem.Quantity * item.CaseQuantity.Value;
                        itemMasterIdDictionary.Add(completebyItem.ItemMasterId, countInEach);
                    }
                }

                var newItemCompleteList = itemMasterIdDictionary.Select(i => new SmCycleCountItemComplete
                {
                    ItemMasterId = i.Key,
                    Quantity = i.Value,
                    UOM = Models.Enums.UOM.Each
                });

                // save each of the counted items
                if (complete.Items.Count > 0)
                {
                    // Each merged item becomes one pending row holding the counted and the current
                    // quantity, so the approval screen can compare the two.
                    foreach (var cmp in newItemCompleteList)
                    {
                        var oldQty = InventoryService.GetInventoryQuantity(loc.Id, cmp.ItemMasterId);

                        int updatedCountInEach = cmp.Quantity;
                        if (cmp.UOM == Models.Enums.UOM.Case)
                        {
                            ItemMaster itemMaster = Db.ItemMasters.Find(cmp.ItemMasterId);
                            updatedCountInEach = cmp.Quantity * itemMaster.CaseQuantity.Value;
                        }

                        var cc = new CycleCount
                        {
                            ItemMasterId = cmp.ItemMasterId,
                            LocationId = loc.Id,
                            UserId = user.Id,
                            CountedDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(Settings.TimeZone)),
                            Quantity = updatedCountInEach,
                            UOM = cmp.UOM,
                            OldQuantity = oldQty,
                            ByItem = complete.ByItem
                        };

                        Db.CycleCounts.Add(cc);
                        var locInvsByItem = locInvs.Where(i => i.ItemMasterId == cmp.ItemMasterId).ToList();
                        locInvsByItem.ForEach(i => Db.SetDetached(i));
                    }
                }
                else
                {
                    // save a fake item as an "EMPTY" item if they used the empty location barcode
                    var cleanEmpty = Db.ItemMasters.FirstOrDefault(i => i.ItemNumber == "EMPTY");
                    // A count with no lines is stored as a zero row against an ItemMaster numbered
                    // "EMPTY". That item is created and saved the first time it is needed, so it
                    // has an Id.
                    if (cleanEmpty == null)
                    {
                        var i = new ItemMaster { ItemNumber = "EMPTY" };
                        Db.ItemMasters.Add(i);
                        Db.SaveChanges();
                        cleanEmpty = i;
                    }

                    var cc = new CycleCount
                    {
                        ItemMasterId = cleanEmpty.Id,
                        LocationId = loc.Id,
                        UserId = user.Id,
                        CountedDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(Settings.TimeZone)),
                        Quantity = 0,
                        OldQuantity = 0,
                        UOM = Models.Enums.UOM.Each,
                        ByItem = complete.ByItem
                    };
                    Db.CycleCounts.Add(cc);
                }

                loc.CycleCountStatus = CycleCountStatus.PendingApproval;
            }

            // Only whole-location counts treat missing items as counted at zero. The test uses the
            // raw lines, so an item on any line, in any unit, counts as present.
            if (!complete.ByItem)
            {
                // then create a 0 quantity cycle count record for each item that was in this location before the cycle count and was not counted
                foreach (var inv in locInvs.Where(i => !complete.Items.Any(c => c.ItemMasterId == i.ItemMasterId)))
                {
                    var oldQty = inv.Quantity;

                    var currentLocationInventory = InventoryService.GetInventory(inv.LocationId, inv.ItemMasterId).FirstOrDefault();
                    if (currentLocationInventory != null)
                    {
                        Db.SetDetached(currentLocationInventory);
                    }

                    if (autoApply)
                    {
                        // With auto-apply, the uncounted item's stock row is deleted for its full
                        // quantity, and on success a message reporting the change to 0 eaches is
                        // pushed.
                        if (InventoryService.DeleteInventory(inv.LocationId, inv.ItemMasterId, inv.Quantity, true))
                        {
                            var itemMaster = Db.ItemMasters.Find(inv.ItemMasterId);
                            var cmpMessage = new Models.PushApiModels.CycleCountComplete
                            {
                                ItemNumber = itemMaster.ItemNumber,
                                ItemDescription = itemMaster.ItemDescription,
                                Location = loc.Name,
                                User = user == null ? null : user.UserName,
                                Device = dev.Data.Name,
                                OldQuantity = oldQty,
                                NewQuantity = 0,
                                UOM = Models.Enums.UOM.Each
                            };

                            var response = HostService.SendCycleCountComplete(cmpMessage);

                            if (!response.Successful)
                            {
                                return Json(JsonResponse.Error(response.ErrorMessage));
                            }
                        }
                    }
                    else
                    {
                        // Without auto-apply, a pending zero row keeps the snapshot quantity as
                        // OldQuantity for approval.
                        var cc = new CycleCount
                        {
                            ItemMasterId = inv.ItemMasterId,
                            LocationId = loc.Id,
                            UserId = user.Id,
                            CountedDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(Settings.TimeZone)),
                            Quantity = 0,
                            OldQuantity = oldQty,
                            ByItem = complete.ByItem,
                            UOM = Models.Enums.UOM.Each,
                    };
                        Db.CycleCounts.Add(cc);
                    }
                }
            }

            // The count time is the server's current time converted into the zone named by
            // Settings.TimeZone; the same conversion is used for every CycleCount row.
            loc.LastCycleCountDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(Settings.TimeZone));
            loc.LastCycleCountUser = user;
            loc.CycleCountStatus = CycleCountStatus.None;
            // This save commits the new CycleCount rows, the location fields and any changes still
            // pending in the context; deletions and the EMPTY item were saved earlier.
            Db.SaveChanges();

            return Json(JsonResponse.Success());
        }

        /// <summary>
        /// Flags a location for a count. Devices at app version 3.3 or later go through the work
        /// queue; older ones set the location's status directly.
        /// </summary>
        [HttpPost]
        public ActionResult SetCountForLocation(string deviceKey, string macAddr, string locationName)
        {
            // Only the returned device is checked; an unknown device comes back as a "Device not
            // found" error.
            var dev = VerifyDevice(deviceKey, macAddr).Data;
            if (dev == null)
            {
                return Json(JsonResponse.Error("Device not found"), JsonRequestBehavior.AllowGet);
            }

            // The location name must match exactly, not ignoring case as zone names do elsewhere.
            var loc = Db.Locations.FirstOrDefault(l => l.Name == locationName);
            if (loc == null)
            {
                return Json(JsonResponse.Error(string.Format("Location {0} not found", locationName)));
            }

            // Same version gate as GetCycleCountLocations: 3.3 or 4.0 uses the queue, 3.2 does
            // not.
            if (dev.AppVersionMajor > 3 || (dev.AppVersionMajor == 3 && dev.AppVersionMinor >= 3))
            {
                // The work queue controller is given this controller's Logger and Db, so the queue
                // record is added through the same context.
                var workQueceController = new WorkQueueController(Logger, Db);
                var response = workQueceController.AddCycleCount(new ImportWorkQueueRecord { Location = loc.Name });

                if (response.ErrorCode == 0)
                {
                    return Json(JsonResponse.Success());
                }
                else if (response.ErrorCode == 2) // code for "already marked for count"
                {
                    return Json(JsonResponse.Error(string.Format("Location {0} is already marked for count", locationName)));
                }
                else
                {
                    return Json(JsonResponse.Error(response.Message));
                }
            }
            else
            {
                // Older devices keep the state on the location itself, so a location already
                // needing a count or awaiting approval is refused rather than flagged twice.
                if (loc.CycleCountStatus == CycleCountStatus.NeedsCount)
                {
                    return Json(JsonResponse.Error(string.Format("Location {0} is already marked for count", locationName)));
                }
                else if (loc.CycleCountStatus == CycleCountStatus.PendingApproval)
                {
                    return Json(JsonResponse.Error(string.Format("Location {0} is already pending count approval", locationName)));
                }

                loc.CycleCountStatus = CycleCountStatus.NeedsCount;
                Db.SaveChanges();
            }

            return Json(JsonResponse.Success());
        }
    }
}
