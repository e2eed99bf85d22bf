/*
 * Serves a tablet the list of locations it should cycle count. Once VerifyDevice accepts the
 * device, app version 3.3 or later takes the queue path: under a per-host lock it picks up to five
 * cycle-count queue records, marks them as claimed by this device and saves them. Older versions
 * instead get up to 50 locations flagged NeedsCount, read without tracking and limited to the
 * user's zones when any are assigned. Both paths can be narrowed to a named zone. A name that
 * matches no zone but resolves to a location through GetLocationByScan returns an empty list
 * instead of an error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Linq;
using System.Web.Mvc;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using MvcPaging;
using Newtonsoft.Json;
using TabletDirector.Filters;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ServiceModels;
using TabletDirector.Services;
using System.Web.Hosting;
using System.Security.Claims;
using RestSharp;
using TabletDirector.Models;
using Quartz.Util;
using Zone = TabletDirector.Models.DatabaseModels.Zone;
using QueueOperation = TabletDirector.Models.DatabaseModels.QueueOperation;
using QueueRecordState = TabletDirector.Models.DatabaseModels.QueueRecordState;
using QueueStatus = TabletDirector.Models.DatabaseModels.QueueStatus;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// The result is always JSON and GET is allowed: either a JsonResponse error or a list of
        /// SmCycleCountLocation, where each entry's counts come from the location's inventories.
        /// </summary>
        public ActionResult GetCycleCountLocations(string deviceKey, string macAddr, int userId, string zone = null)
        {
            var errChk = VerifyDevice(deviceKey, macAddr);
            // On a failed check the request ends here with no database reads, and device is taken
            // from errChk.Data only after that.
            if (errChk.HasError) return Json(JsonResponse.Error(errChk.ErrorMessage), JsonRequestBehavior.AllowGet);
            var device = errChk.Data;

            // Versions 3.3 and 4.0 both take the queue path, while 3.2 or 2.9 fall through to the
            // location path below.
            if (device.AppVersionMajor > 3 || (device.AppVersionMajor == 3 && device.AppVersionMinor >= 3))
            {
                List<Queue> queueRecords = null;
                RemoveQueueItemFromDevice(deviceKey, macAddr);

                // Choosing, claiming and saving the records all happen inside this lock, so two
                // requests for the same host cannot both read the same Available records before
                // either one is saved.
                lock (QueLockDictionary[Request.Url.Host])
                {
                    IQueryable<Queue> queueRecordQuery;
                    if (!string.IsNullOrEmpty(zone))
                    {
                        // The zone name is matched without regard to case by upper-casing both
                        // sides, and only Putaway or Pick zones qualify here.
                        var selectedZone = Db.Zones.FirstOrDefault(z => z.Name.ToUpper() == zone.ToUpper() && (z.Type == ZoneType.Putaway || z.Type == ZoneType.Pick));

                        if (selectedZone == null)
                        {
                            var foundLocation = GetLocationByScan(zone, null);

                            return Json(foundLocation == null ? (object)JsonResponse.Error("Zone/Location not found") : new List<SmCycleCountLocation>(), JsonRequestBehavior.AllowGet);
                        }

                        // A record is eligible when it is a cycle count, is unassigned or already
                        // belongs to this device, is not on hold, has status Assigned or
                        // Available, and sits in the chosen zone.
                        queueRecordQuery = Db.QueueRecords.Include(q => q.Location.Inventories).Where(q =>
                            q.Operation == QueueOperation.CycleCount &&
                            (q.DeviceId == device.Id || q.DeviceId == null) &&
                            !q.Hold &&
                            (q.Status == QueueStatus.Assigned || q.Status == QueueStatus.Available) &&
                            q.Location.ZoneId == selectedZone.Id);
                    }
                    else
                    {
                        queueRecordQuery = Db.QueueRecords.Include(q => q.Location.Inventories).Where(q =>
                            q.Operation == QueueOperation.CycleCount &&
                            (q.DeviceId == device.Id || q.DeviceId == null) &&
                            !q.Hold &&
                            (q.Status == QueueStatus.Assigned || q.Status == QueueStatus.Available));
                    }

                    var returnList = new List<SmCycleCountLocation>();
                    // The query runs here and loads each record's location and inventories in one
                    // go.
                    var eligibleQueueRecords = queueRecordQuery.ToList();

                    // When nothing is eligible the method returns before SaveChanges, so no record
                    // changes.
                    if (eligibleQueueRecords.Count <= 0)
                    {
                        return Json(JsonResponse.Error("No cycle counts available"), JsonRequestBehavior.AllowGet);
                    }

                    // Take(5) breaks cycle counts into batches of 5
                    queueRecords = eligibleQueueRecords.OrderBy(q => q.Priority).ThenByDescending(q => q.Status).ThenBy(q => q.Location.PickSequence).ToList().Take(5).ToList();

                    // The records above are ordered by ascending Priority, then Status descending,
                    // then location PickSequence, and the first five are kept. For example, seven
                    // eligible records give five, and the other two stay untouched for a later
                    // call.
                    if (queueRecords != null && queueRecords.Count > 0)
                    {
                        foreach (var queueRecord in queueRecords)
                        {
                            var returnItem = new SmCycleCountLocation();
                            returnItem.LocationId = queueRecord.LocationId.Value;
                            returnItem.LocationName = queueRecord.Location.Name;
                            returnItem.LocationDisplay = queueRecord.Location.DisplayName;
                            returnItem.LocationType = (int)queueRecord.Location.LocType;
                            // A record with no ItemMasterId counts the whole location, and its
                            // item fields are sent as 0 and empty strings.
                            returnItem.ByItem = queueRecord.ItemMasterId != null;
                            returnItem.ItemMasterId = queueRecord.ItemMasterId ?? 0;
                            returnItem.ItemNumber = queueRecord.ItemMaster != null ? queueRecord.ItemMaster.ItemNumber : "";
                            returnItem.ItemDescription = queueRecord.ItemMaster != null ? queueRecord.ItemMaster.ItemDescription : "";
                            returnItem.ImageUrl = queueRecord.ItemMaster != null ? queueRecord.ItemMaster.ImageUrl : "";
                            // Distinct item masters are counted, so inventories for items A, A and
                            // B give 2.
                            returnItem.ItemCount =
                                queueRecord.Location.Inventories.Select(inv => inv.ItemMasterId).Distinct().Count();
                            // A location with no inventory reports a TotalQuantity of 0.
                            returnItem.TotalQuantity = queueRecord.Location.Inventories.Any()
                                ? queueRecord.Location.Inventories.Sum(inv => inv.Quantity)
                                : 0;
                            returnItem.QueueId = queueRecord.Id;

                            returnList.Add(returnItem);
                            // Each returned record is claimed for this device and set to
                            // InProcess, and a later request then finds it through its DeviceId.
                            queueRecord.DeviceId = device.Id;
                            queueRecord.OnDevice = true;
                            queueRecord.State = QueueRecordState.InProcess;
                        }
                    }
                    // The claims are written before the lock is released, so the next request on
                    // this host sees them.
                    Db.SaveChanges();

                    return Json(returnList, JsonRequestBehavior.AllowGet);
                }
            }

            // This path reads no queue records and changes no data.
            var userZoneIds = Db.UserZones.Where(uz => uz.UserId == userId).Select(uz => uz.ZoneId).ToList();
            List<Location> locations = null;
            if (string.IsNullOrEmpty(zone)) { 
                if (userZoneIds.Count == 0)  {     // no specified UserZones, so all are valid
                    locations = Db.Locations.Include("Inventories")
                        .Include("Inventories.ItemMaster").Where(l => l.CycleCountStatus == CycleCountStatus.NeedsCount)
                        .OrderBy(l=>l.PickSequence).Take(50)
                        .AsNoTracking()
                        .ToList();
                }
                // Locations with no zone stay valid alongside the user's zones.
                if (userZoneIds.Count > 0)
                {
                    locations = Db.Locations.Include("Inventories")
                        .Include("Inventories.ItemMaster").Where(l => 
                            l.CycleCountStatus == CycleCountStatus.NeedsCount && 
                                (l.ZoneId == null || userZoneIds.Contains((int)l.ZoneId))                                
                            )
                        .OrderBy(l => l.PickSequence).Take(50)
                        .AsNoTracking()
                        .ToList();
                }
            } else {
                // Unlike the queue path, a zone of any type matches here.
                var foundzone = Db.Zones.FirstOrDefault(z => z.Name.ToUpper() == zone.ToUpper());
                if (foundzone == null)
                {
                    var foundLocation = GetLocationByScan(zone, null);

                    return Json(foundLocation != null ? (object)new List<SmCycleCountLocation>() : JsonResponse.Error("Error: No Zone found."), JsonRequestBehavior.AllowGet);
                }
                // The 50 locations with the lowest PickSequence in the zone that need a count are
                // returned.
                locations = Db.Locations.Include("Inventories")
                        .Include("Inventories.ItemMaster").Where(l => 
                            l.CycleCountStatus == CycleCountStatus.NeedsCount && 
                            l.ZoneId == foundzone.Id )
                        .OrderBy(l => l.PickSequence).Take(50)
                        .AsNoTracking()
                        .ToList();
            }

            // These entries carry no item fields or QueueId, and nothing is marked as taken.
            var locationList = locations
                .Select(l => new SmCycleCountLocation
                {
                    LocationId = l.Id,
                    LocationName = l.Name,
                    LocationDisplay = l.DisplayName,
                    LocationType = (int)l.LocType,
                    ItemCount = l.Inventories.Select(inv => inv.ItemMasterId).Distinct().Count(),
                    TotalQuantity =
                        l.Inventories.Any() ? l.Inventories.Sum(inv => inv.Quantity) : 0
                }).ToList();



            // An empty result becomes an error message, not an empty list.
            if (locationList.Count == 0)
                return Json(JsonResponse.Error("No Cycle Count Locations Found"), JsonRequestBehavior.AllowGet);
            
            return Json(locationList, JsonRequestBehavior.AllowGet);
        }
    }

    
}
