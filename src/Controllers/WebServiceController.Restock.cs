/*
 * Serves replenishment work to verified handheld devices as JSON. GetRestockItems first releases
 * whatever the device already holds through RemoveQueueItemFromDevice. Then, under a per-host
 * lock, it picks up to five open replenishment queue records, marks them in process on that device
 * and saves. MarkQueueItemComplete deletes a finished record, and GetRestockItemsByZone filters
 * the inventory service's restock list by zone names, converting quantities to cases for
 * display-case users. Claiming uses the shared Db context, while release and completion each open
 * their own DataContext on the site's connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ServiceModels;
using QueueOperation = TabletDirector.Models.DatabaseModels.QueueOperation;
using QueueRecordState = TabletDirector.Models.DatabaseModels.QueueRecordState;
using QueueStatus = TabletDirector.Models.DatabaseModels.QueueStatus;
using UOM = TabletDirector.Models.Enums.UOM;


namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// Returns the next batch of replenishment work for a device, optionally limited to one
        /// zone given by name.
        /// </summary>
        public ActionResult GetRestockItems(string deviceKey, string macAddr, string zone = null)
        {
            List<RestockLocation> restockItems = new List<RestockLocation>();

            var device = VerifyDevice(deviceKey, macAddr).Data;
            if (device == null)
            {
                return Json(JsonResponse.Error("Device not found"), JsonRequestBehavior.AllowGet);
            }

            IQueryable<Queue> queue;
            List<Queue> records = null;

            // Returns records this device claimed on an earlier call to the pool before the new
            // selection is made; that method saves in its own context before the query below runs,
            // and its result is ignored here.
            RemoveQueueItemFromDevice(deviceKey, macAddr);

            // The lock is keyed by the request's host name, so requests to the same host select
            // and claim records one at a time; otherwise two devices could read the same Available
            // record before either one saves its claim.
            lock (QueLockDictionary[Request.Url.Host])
            {
                if (!string.IsNullOrEmpty(zone))
                {
                    // The name match ignores case and only Putaway or Pick zones qualify, so a
                    // matching zone of another type yields "Zone not found".
                    var selectedZone = Db.Zones.FirstOrDefault(z => z.Name.ToUpper() == zone.ToUpper() && (z.Type == ZoneType.Putaway || z.Type == ZoneType.Pick));
                    if (selectedZone == null)
                    {
                        return Json(JsonResponse.Error("Zone not found"), JsonRequestBehavior.AllowGet);
                    }
                    // Candidates are replenishment records that belong to this device or to no
                    // device, are not on hold, are Assigned or Available, and sit in the chosen
                    // zone.
                    queue = Db.QueueRecords.Where(q => q.Operation == QueueOperation.Replenishment &&
                                                        (q.DeviceId == device.Id || q.DeviceId == null) && q.Hold == false &&
                                                       (q.Status == QueueStatus.Assigned || q.Status == QueueStatus.Available) &&
                                                        q.Location.ZoneId == selectedZone.Id);
                }
                else
                {
                    queue = Db.QueueRecords.Where(q => q.Operation == QueueOperation.Replenishment &&
                                                       (q.DeviceId == device.Id || q.DeviceId == null) && q.Hold == false &&
                                                       (q.Status == QueueStatus.Assigned || q.Status == QueueStatus.Available));
                }

                // Sorts by priority, then status descending, then the location's pick sequence;
                // all matches are loaded before Take(5), so the five-record cap is applied in
                // memory.
                records = queue.OrderBy(q => q.Priority).ThenByDescending(q => q.Status).ThenBy(q => q.Location.PickSequence).ToList().Take(5).ToList();

                // Display-case conversion stays off when no user is found for the device's last
                // user name.
                var useDisplayCases = false;

                var user = GetUserByDevice(device);
                if (user != null)
                {
                    useDisplayCases = user.Group.ManageInventoryDisplayCase;
                }

                if (records != null && records.Count > 0)
                {
                    foreach (Queue i in records)
                    {
                        // Records without a Location fall back to their zone: the display name
                        // becomes the zone name, the size becomes the zone's replenishment size,
                        // and LocationId becomes 0. ItemMasterId.Value requires every record to
                        // carry an item master.
                        var restockItem = new RestockLocation()
                        {
                            ZoneId = i.Location == null ? (i.ZoneId ?? 0) : (i.Location.ZoneId ?? 0),
                            CaseQuantity = i.ItemMaster.CaseQuantity == null ? (decimal?)null : i.ItemMaster.CaseQuantity,
                            ImageUrl = i.ItemMaster.ImageUrl,
                            IsDedicatedLocation = i.Location != null ? i.ItemMaster.DedicatedLocations.Contains(i.Location) : false,
                            IsHomeLocation = i.LocationId != null && (i.ItemMaster.HomeLocationId == i.LocationId),
                            ItemDescription = i.ItemMaster.ItemDescription,
                            ItemNumber = i.ItemMaster.ItemNumber,
                            ItemMasterId = i.ItemMasterId.Value,
                            LocationDisplay = i.Location != null ? i.Location.DisplayName : i.Zone.Name,
                            LocationId = i.LocationId ?? 0,
                            LocationSize = (int)(i.Location != null ? i.Location.Size : i.Zone.ReplenishmentSize),
                            LocationName = i.Location != null ? i.Location.Name : "",
                            LocationType = i.Location != null ? (int)i.Location.LocType : (int)LocType.Undefined,
                            Zone = i.Location != null ? (i.Location.Zone != null ? i.Location.Zone.Name : "") : ""
                        };

                        // Case conversion applies only when multiple units of measure are enabled
                        // and the user's group manages display cases; otherwise the record's own
                        // quantity and unit pass through.
                        if (Settings.MultipleUOM && useDisplayCases)
                        {
                            if ((int)i.UOM == (int)UOM.Case)
                            {
                                restockItem.UOM = UOM.Case.ToUOMString();
                                // The case quantity is computed by GetCaseQty, and CaseQuantity is
                                // overwritten with that same value.
                                restockItem.Quantity = GetCaseQty(i.ItemMaster, (decimal)i.Qty);
                                restockItem.CaseQuantity = GetCaseQty(i.ItemMaster, (decimal)i.Qty);
                            }
                            else
                            {
                                restockItem.UOM = i.UOM.ToUOMString();
                                restockItem.Quantity = (decimal)i.Qty;
                            }
                        }
                        else
                        {
                            restockItem.UOM = i.UOM.ToUOMString();
                            restockItem.Quantity = (decimal)i.Qty;
                        }

                        restockItem.RecordId = i.Id;

                        // These three fields mark the record as claimed by this device;
                        // RemoveQueueItemFromDevice clears them on the device's next request.
                        i.DeviceId = device.Id;
                        i.OnDevice = true;
                        i.State = QueueRecordState.InProcess;

                        restockItems.Add(restockItem);
                    }
                    // A single save inside the lock persists every claim before another request
                    // can select records.
                    Db.SaveChanges();
                }
            }
            // The list is wrapped in a "d" property and is empty when nothing matched.
            return Content(JsonConvert.SerializeObject(new { d = restockItems }), "application/json");
        }

        /// <summary>
        /// Deletes the queue record with the given id once its work is done; the device must
        /// verify, but the record is not checked against that device.
        /// </summary>
        public ActionResult MarkQueueItemComplete(string deviceKey, string macAddr, int id)
        {
            var device = VerifyDevice(deviceKey, macAddr).Data;
            if (device == null)
            {
                return Json(JsonResponse.Error("Device not found"), JsonRequestBehavior.AllowGet);
            }
            using (var db = new DataContext(site.ConnectionString))
            {
                var queue = db.QueueRecords.Find(id);
                db.QueueRecords.Remove(queue);
                db.SaveChanges();
            }
            return Content(JsonConvert.SerializeObject(JsonResponse.Success()), "application/json");
        }

        /// <summary>
        /// Releases every record currently on the device, resetting its state to NotStarted.
        /// </summary>
        public ActionResult RemoveQueueItemFromDevice(string deviceKey, string macAddr)
        {
            var device = VerifyDevice(deviceKey, macAddr);
            if (device.HasError)
                return Json(JsonResponse.Error(device.ErrorMessage), JsonRequestBehavior.AllowGet);

            using (var db = new DataContext(site.ConnectionString))
            {
                var queue = db.QueueRecords.Where(q => q.DeviceId == device.Data.Id && q.OnDevice);
                foreach (var item in queue)
                {
                    item.State = QueueRecordState.NotStarted;
                    // Assigned records keep their device link, so they stay reserved for that
                    // device, which GetRestockItems still accepts. Other records lose the link and
                    // become free for any device.
                    if (item.Status != QueueStatus.Assigned)
                    {
                        item.DeviceId = null;
                        item.Device = null;
                    }
                    item.OnDevice = false;
                }
                db.SaveChanges();
            }

            return Content(JsonConvert.SerializeObject(JsonResponse.Success()), "application/json");
        }

        /// <summary>
        /// Zone ids are turned into zone names, because restock items are matched on their Zone
        /// name.
        /// </summary>
        public ActionResult GetRestockItemsByZone(string deviceKey, string macAddr, int[] zoneId)
        {
            var zone = Db.Zones.Where(z => zoneId.Contains(z.Id)).Select(z => z.Name).ToList();
            var items = InventoryService.GetRestockItems().Where(i => zone.Contains(i.Zone));

            var device = VerifyDevice(deviceKey, macAddr).Data;
            // A device that fails verification still gets the list, only without case conversion.
            if (device != null)
            {
                var user = Db.Users.FirstOrDefault(d => d.UserName == device.LastUserName);
                if (user != null && user.Group.ManageInventoryDisplayCase)
                {
                    foreach (var item in items)
                    {
                        var itemMaster = Db.ItemMasters.Find(item.ItemMasterId);
                        // Items with no item master or no case quantity keep their original units.
                        if (itemMaster == null || itemMaster.CaseQuantity == null)
                        {
                            continue;
                        }
                        // For example, a quantity of 24 with a case quantity of 12 becomes 2
                        // cases.
                        item.Quantity = item.Quantity / itemMaster.CaseQuantity.Value;
                        item.UOM = UOM.Case.ToUOMString();
                    }
                }
            }
            return Content(JsonConvert.SerializeObject(items), "application/json");
        }

        /// <summary>
        /// Looks up the user by the device's last user name, returning null when there is none.
        /// </summary>
        private User GetUserByDevice(Device device)
        {
            var user = Db.Users.FirstOrDefault(d => d.UserName == device.LastUserName);
            if (user != null)
            {
                return user;
            }
            return null;
        }
    }
}
