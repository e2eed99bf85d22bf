/*
 * Accepts replenishment and cycle-count work records over Web API, checks them against the site's
 * locations and item masters, and inserts Queue rows. The constructor resolves the site from the
 * request host through the master database, opens that site's DataContext and loads its first
 * AppSettings row; both actions rely on db and Settings being set there. Each action returns an
 * ImportResponse with ErrorCode 0 on success and 1 on any rejection, with the reason in Message.
 * Cycle counts are checked for duplicates by location and item, and an item-only request expands
 * to every location holding the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using AutoMapper;
using CsvHelper;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ImportModels;
using TabletDirector.Models.Enums;
using UOM = TabletDirector.Models.Enums.UOM;
using QueueOperation = TabletDirector.Models.DatabaseModels.QueueOperation;
using QueueStatus = TabletDirector.Models.DatabaseModels.QueueStatus;
using QueueRecordState = TabletDirector.Models.DatabaseModels.QueueRecordState;

namespace TabletDirector.API
{
    /// <summary>
    /// Manages the work queue imports for Cycle Count and Replenishment
    /// </summary>
    public class WorkQueueController : ApiController
    {
        private ILoggerService Logger { get; set;}
	    /// <summary>
	    /// Per-site context built in the constructor from the resolved site's connection string,
	    /// and used by both actions.
	    /// </summary>
	    private DataContext db { get; set; }
        /// <summary>
        /// First AppSettings row of the site database; its MultipleUOM flag gates case quantities
        /// in replenishments.
        /// </summary>
        private AppSettings Settings { get; set; }

        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="logService"></param>
        /// <param name="_db"></param>
        public WorkQueueController(ILoggerService logService, DataContext _db)
        {
            Logger = logService;
            // The host name of the current request picks the site when more than one site is
            // configured.
            var host = System.Web.HttpContext.Current.Request.Url.Host;
            MasterDataContext masterDb = new MasterDataContext();
            Site site;
            // With several sites the host must match a site's HostName; with a single site that
            // site is used whatever the host.
            if (masterDb.Sites.Count() > 1)
            {
                site = masterDb.Sites.FirstOrDefault(s => s.HostName == host);
                if (site == null)
                {
                    // An unknown host ends the request with a 500 status, a descriptive status
                    // text and no body, returning before db and Settings are set.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription =
                        $"This site [{host}] is not yet setup.  Contact your support administrator.";
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = masterDb.Sites.FirstOrDefault();
            }

            // Standalone sites use the "DataContext" connection string from the application
            // configuration instead of the one stored on the site row.
            if (site.IsStandalone)
                site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"]
                    .ConnectionString;

            db = new DataContext(site.ConnectionString);
            Settings = db.AppSettings.First();
        }

        /// <summary>
        /// Add a Replenishment
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPost]
        public ImportResponse AddRepelenishment(ImportWorkQueueRecord record)
        {
            if (record == null)
                return new ImportResponse() {ErrorCode = 1, Message = "Null data passed."};

            // The location is matched case-insensitively on Name first, then on DisplayName, so
            // "a-01" finds Name "A-01" before any DisplayName is tried.
            var r = db.Locations.FirstOrDefault(l => l.Name.ToUpper() == record.Location.ToUpper());
            if (r == null)
                r = db.Locations.FirstOrDefault(l => l.DisplayName.ToUpper() == record.Location.ToUpper());
            if (r == null)
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = "Location not found."
                };

            // Item numbers are compared as given, without the upper-casing used for locations.
            var item = db.ItemMasters.FirstOrDefault(i => i.ItemNumber == record.ItemNumber);
            if (item == null)
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = "Item Master not found."
                };

            // A case unit of measure is refused unless the MultipleUOM setting is on.
            if (!Settings.MultipleUOM && record.UOM == UOM.Case)
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = "System not configured for cases."
                };

            // A new replenishment starts Available and NotStarted, with both timestamps set to
            // now; both the foreign keys and the navigation properties are filled.
            var whr = new Queue
            {
                Operation = QueueOperation.Replenishment,
                Hold = record.Hold,
                Qty = record.Qty,
                Priority = record.Priority,
                LocationId = r.Id,
                Location = r,
                ItemMasterId = item.Id,
                ItemMaster = item,
                Status = QueueStatus.Available,
                State = QueueRecordState.NotStarted,
                RecordDateTime = DateTime.Now,
                ModifiedDateTime = DateTime.Now,
                UOM = record.UOM
            };
            // Saved at once; replenishments get no duplicate check, so repeated calls queue
            // repeated records.
            db.QueueRecords.Add(whr);
            db.SaveChanges();

            return new ImportResponse()
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }


        /// <summary>
        /// Add a Cycle Count
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPost]
        public ImportResponse AddCycleCount(ImportWorkQueueRecord record)
        {
            if (record == null)
                return new ImportResponse() { ErrorCode = 1, Message = "Null data passed." };

            // At least one of location or item is required, giving three cases: location only,
            // location with item, and item only.
            if (String.IsNullOrEmpty(record.Location) && String.IsNullOrEmpty(record.ItemNumber))
                return new ImportResponse { ErrorCode = 1, Message = "Location Or Item must be supplied" };

            Location location = null;
            if (!String.IsNullOrEmpty(record.Location))
            {
                location = db.Locations.FirstOrDefault(l => l.Name.ToUpper() == record.Location.ToUpper());
                if (location == null)
                    location = db.Locations.FirstOrDefault(l => l.DisplayName.ToUpper() == record.Location.ToUpper());
                if (location == null)
                    return new ImportResponse { ErrorCode = 1, Message = "Location not found." };
            }

            ItemMaster item = null;
            if (!String.IsNullOrEmpty(record.ItemNumber))
            {
                item = db.ItemMasters.FirstOrDefault(i => i.ItemNumber == record.ItemNumber);
                if (item == null)
                    return new ImportResponse { ErrorCode = 1, Message = "Item Master not found." };
            }

            if (location != null)
            {
                var dup = false;
                // A location-only count is a duplicate of any existing cycle count at that
                // location with no item; otherwise it must match both location and item. Status
                // and state are not considered.
                if (item == null)
                    dup = db.QueueRecords.Any(q =>
                        (int) q.Operation == (int) QueueOperation.CycleCount &&
                        q.LocationId == location.Id &&
                        q.ItemMasterId == null);
                else
                    dup = db.QueueRecords.Any(q =>
                        (int) q.Operation == (int) QueueOperation.CycleCount &&
                        q.LocationId == location.Id &&
                        q.ItemMasterId == item.Id);

                if (!dup)
                {
                    var whr = new Queue()
                    {
                        Operation = QueueOperation.CycleCount,
                        Hold = record.Hold,
                        Priority = record.Priority,
                        LocationId = location.Id,
                        Location = location
                    };
                    // The item link is left empty for a location-only count, meaning the whole
                    // location is counted.
                    if (item != null)
                    {
                        whr.ItemMasterId = item.Id;
                        whr.ItemMaster = item;
                    }

                    whr.Status = QueueStatus.Available;
                    whr.State = QueueRecordState.NotStarted;
                    whr.RecordDateTime = DateTime.Now;
                    whr.ModifiedDateTime = DateTime.Now;
                    db.QueueRecords.Add(whr);
                    db.SaveChanges();
                }
                else
                {
                    return new ImportResponse {ErrorCode = 1, Message = "Duplicate Record"};
                }
            }
            else //no location, item only
            {
                // Item only: one cycle count per inventory row of the item. For example, with
                // stock at A and B and an existing count at B, A is queued and B is reported.
                var invs = item.Inventories;
                var failedInvs = new List<string>();
                foreach (var inv in invs)
                {
                    // The same location-and-item duplicate test as above, applied to each
                    // inventory location.
                    var dup = db.QueueRecords.Any(q =>
                        (int) q.Operation == (int) QueueOperation.CycleCount &&
                        q.LocationId == inv.LocationId &&
                        q.ItemMasterId == item.Id);
                    if (!dup)
                    {
                        var whr = new Queue()
                        {
                            Location = inv.Location,
                            LocationId = inv.LocationId,
                            ItemMaster = item,
                            ItemMasterId = item.Id,
                            Hold = record.Hold,
                            Priority = record.Priority,
                            Operation = QueueOperation.CycleCount,
                            RecordDateTime = DateTime.Now,
                            ModifiedDateTime = DateTime.Now,
                            Status = QueueStatus.Available,
                            State = QueueRecordState.NotStarted
                        };
                        db.QueueRecords.Add(whr);
                    }
                    else
                    {
                        // Each skipped record is reported as ItemNumber-LocationName.
                        var itm = $"{inv.ItemMaster.ItemNumber}-{inv.Location.Name}";
                        failedInvs.Add(itm);
                    }
                }

                // One save covers all new records, so non-duplicates are kept even when duplicates
                // are reported; an item with no inventory adds nothing and still returns success.
                db.SaveChanges();

                if (failedInvs.Count > 0)
                {
                    // Joined with commas, for example "Duplicate Records:X1-A,X1-B", with
                    // ErrorCode 1 even though other records were saved.
                    var strIvs = String.Join(",", failedInvs);
                    return new ImportResponse
                    {
                        ErrorCode = 1,
                        Message = "Duplicate Records:" + strIvs.TrimEnd(',')
                    };
                }
            }

            // Reached after a saved location count, or after an item-only pass with no duplicates.
            return new ImportResponse {ErrorCode = 0, Message = "Success"};
        }
    }
}
