/*
 * Matches order details to free prepick locations and later completes those matches.
 * BuildAvailablePrePicks flags locations as PrePickAllocated and moves Required details to
 * InProcess. CompleteAllPrePicks pairs each InProcess detail with an allocated location under its
 * item's home and clears the flag. ResetPrePicks wipes this shared state with raw SQL.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.LocalServices
{
    public class PrePickService : IPrePickService
    {
        private ILoggerService Logger { get; set; }
        private DataContext db { get; set; }

        public PrePickService(ILoggerService logger, DataContext _db)
        {
            Logger = logger;
            db = _db;
        }

        /// <summary>
        /// True only when the item's home location exists and lists at least one prepick location.
        /// od.ItemMaster must be non-null, or the first access throws.
        /// </summary>
        public bool NeedsPrePick(OrderDetail od)
        {
            if (od.ItemMaster.HomeLocation != null
                && od.ItemMaster.HomeLocation.PrePickLocations != null
                && od.ItemMaster.HomeLocation.PrePickLocations.Count > 0)
            {
                return true;
            }
            return false;
        }


        public void ResetPrePicks()
        {
            Logger.Debug("ResetPrePicks Called");

            //Reset allocation on all prepick locations
            string sql = string.Format("UPDATE Locations SET PrePickAllocated = 0");
            // ExecuteSqlCommand bypasses change tracking, so entities already loaded in this
            // context keep their old values.
            db.Database.ExecuteSqlCommand(sql);

            //Delete the inventory records for the prepick locations
            sql = string.Format("DELETE FROM Inventories WHERE LocationId IN (SELECT Id FROM Locations WHERE LocType = {0})", 1);
            // The literal values are formatted straight into the SQL text, so none of these
            // statements take parameters.
            db.Database.ExecuteSqlCommand(sql);

            //Reset the order detail prepick status of all open order details back to required
            sql = string.Format("UPDATE OrderDetails SET PickLocationId = null, PrePickStatus = {0} WHERE PrePickStatus <> {1} AND Status <> {2}", 1, 0, 2);
            // Clearing PickLocationId undoes what CompleteAllPrePicks writes, for every detail
            // that passes both status filters.
            db.Database.ExecuteSqlCommand(sql);


        }

        /// <summary>
        /// A null list widens to all zones or all items. An empty itemIds matches no location, so
        /// nothing changes. An empty zoneIds still admits unzoned locations.
        /// </summary>
        public void BuildAvailablePrePicks(List<int> zoneIds, List<int> itemIds)
        {
            //if no zoneIds -> load all zones
            if (zoneIds == null)
            {
                zoneIds = db.Zones.Select(z => z.Id).ToList();
            }
            //if no item ids -> load all items
            if (itemIds == null)
            {
                itemIds = db.ItemMasters.Select(i => i.Id).ToList();
            }

            db.ItemMasters
                .Where(im => itemIds.Contains(im.Id))
                .ToList();

            // A location qualifies when its home serves a requested item, it has no pick details
            // other than Complete ones, it is unallocated, and it is unzoned or in a requested
            // zone.
            var emptyPrePickLocations = db.Locations
                .Where(l => l.HomeLocation != null && l.HomeLocation.HomeForItems.Any(im => itemIds.Contains(im.Id)))
                .Where(l => l.PickOrderDetails.Count == 0 || l.PickOrderDetails.All(od => od.Status == OrderDetailStatus.Complete))
                .Where(l => l.PrePickAllocated == false)
                .Where(l => l.ZoneId == null || zoneIds.Contains((int)l.ZoneId))
                .ToList();

            Logger.Debug("{0} empty prepick locs found", emptyPrePickLocations.Count);

            List<OrderDetail> allNeededPrePicks = new List<OrderDetail>();
            if (emptyPrePickLocations.Count > 0)
            {
                //Load ALL PrePicks Required with itemId in... ok to pre-allocate even if that zone is being blocked out.
                allNeededPrePicks = db.OrderDetails
                    .Where(od => od.PrePickStatus == OrderDetailPrePickStatus.Required
                                && od.HomeLocationId != null
                                && (od.HomeLocation.ZoneId == null || zoneIds.Contains((int)od.HomeLocation.ZoneId))
                                && itemIds.Contains(od.ItemMasterId))
                    .OrderBy(od => od.OrderHeader.Sequence)
                    .ThenBy(od => od.Sequence)
                    .ToList();
            }

            var createdCount = 0;
            foreach (var loc in emptyPrePickLocations)
            {
                // Only the first item homed at this home location is matched. Other items there
                // get no prepick from this loop.
                ItemMaster item = loc.HomeLocation.HomeForItems.FirstOrDefault();

                if (item != null)
                {
                    // Re-checking Required matters because earlier iterations flip chosen details
                    // to InProcess in memory. With two free locations under one home and details
                    // for item X at header sequences 1 and 2, the first location takes 1 and the
                    // second takes 2.
                    OrderDetail od = allNeededPrePicks.Where(d => d.ItemMasterId == item.Id && d.PrePickStatus == OrderDetailPrePickStatus.Required).OrderBy(d => d.OrderHeader.Sequence).ThenBy(d => d.Sequence).FirstOrDefault();
                    if (od != null)
                    {
                        //Set OrderDetail status to indicate we've got a prepick staged for it
                        od.PrePickStatus = OrderDetailPrePickStatus.InProcess;

                        //set the location to prepick allocated - which allows us to find it
                        loc.PrePickAllocated = true;

                        createdCount++;

                    }

                }
            }

            // One call persists both the location flags and the detail statuses.
            db.SaveChanges();

            Logger.Debug("created {0} prepicks created", createdCount);

        }

        public void CompleteAllPrePicks()
        {
            // Ordering by home pick sequence and then header sequence lets earlier details claim
            // allocated locations first.
            var prePicksInProcess = db.OrderDetails
                .Where(od => od.PrePickStatus == OrderDetailPrePickStatus.InProcess)
                .OrderBy(od => od.HomeLocation.PickSequence)
                .ThenBy(od => od.OrderHeader.Sequence)
                .ToList();

            foreach (OrderDetail od in prePicksInProcess)
            {
                //find prepick loc
                Location loc = od.ItemMaster.HomeLocation.PrePickLocations.FirstOrDefault(pp => pp.PrePickAllocated);
                // Clearing the flag stops a later detail from reusing this location. A detail that
                // finds no allocated location stays InProcess.
                if (loc != null)
                {
                    od.PrePickStatus = OrderDetailPrePickStatus.Complete;
                    od.PickLocationId = loc.Id;
                    loc.PrePickAllocated = false;
                }
            }
            db.SaveChanges();
        }

    }
}
