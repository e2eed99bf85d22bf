/*
 * Keeps per-site inventory records, one or more rows per (location, item) pair. It writes
 * HistoryLog entries as stock is added, removed, moved or adjusted, and builds restock and
 * zone-replenishment lists. The first constructor picks the site database from the request host
 * and loads the AppSettings row whose flags decide whether quantities are tracked, stored or
 * reported. Removals take stock from the oldest records first and save at once. When automatic
 * replenishment is on, they hand post-removal snapshots to AddRestockQueueRecord on a background
 * thread, and several removal paths also save their history on a separate thread with a fresh
 * DataContext. The restock queries load items, orders, inventories and locations without change
 * tracking, then apply per-location minimums or open-order demand in memory.
 */
#pragma warning disable 1591
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using TabletDirector.Helpers;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ServiceModels;
using TabletDirector.Services;
using EntityFramework.Extensions;
using System.Data.Entity;
using UOM = TabletDirector.Models.Enums.UOM;
using QueueOperation = TabletDirector.Models.DatabaseModels.QueueOperation;
using QueueStatus = TabletDirector.Models.DatabaseModels.QueueStatus;
using QueueRecordState = TabletDirector.Models.DatabaseModels.QueueRecordState;

namespace TabletDirector.LocalServices
{
    /// <summary>
    /// Mixes two ways of reaching the database. The Db property is one tracked context shared by
    /// every call on this instance. Other methods open a short-lived DataContext from
    /// site.ConnectionString for each call or thread. Changes pending on Db are saved by whichever
    /// Db.SaveChanges runs next, including the one inside GetDummyLocationId.
    /// </summary>
    public class InventoryService : IInventoryService
    {
        ILoggerService Logger { get; set; }
        /// <summary>
        /// Built by the first constructor from the chosen site's connection string. GetInventory,
        /// GetInventoryQuantity, the add/update/clear methods, MoveInventory's logging and
        /// GetDummyLocationId all go through this one context.
        /// </summary>
        public DataContext Db { get; set; }
        /// <summary>
        /// Name of the placeholder location that GetDummyLocationId finds or creates. In
        /// GetRestockItems, open order lines whose PickLocationId equals its Id are counted as
        /// UnknownAllocated.
        /// </summary>
        private const string DummylocationName = "UNKNOWN";

        /// <summary>
        /// The first AppSettings row, read once when the first constructor runs. Its
        /// TrackInventory, ReportInventoryQuantities, StoreInventoryRecords,
        /// EnableAutomaticReplenishmentTasks, AutoSetItemPutawayZone, MultipleUOM and
        /// ReplenishmentAlgorithm values choose the branches taken below.
        /// </summary>
        AppSettings Settings { get; set; }

        IHttpContextWrapper RequestContext { get; set; }

        /// <summary>
        /// Holds the connection string from which every per-call and per-thread DataContext in this
        /// class is opened.
        /// </summary>
        public Site site { get; set; }

        /// <summary>
        /// Resolves which site database to use, then opens Db and loads Settings. With several Site
        /// rows, the one whose HostName matches the request URL host is chosen. With fewer, the
        /// first row is used. If no Site row has that host, the response is ended with status 500
        /// and the constructor returns at once, leaving Db and Settings unset.
        /// </summary>
        public InventoryService(
            ILoggerService logger,
            DataContext db,
            IHttpContextWrapper requestContext
        )
        {
            #region Determine DataContext

            Logger = logger;
            RequestContext = requestContext;

            // Only the host part of the request URL is compared, so two requests that differ only
            // in port or path resolve to the same site.
            var HostName = RequestContext.Request.Url.Host;
            MasterDataContext masterDb = new MasterDataContext();

            // Host matching runs only when the master table has more than one site, so a
            // single-site install serves any host name.
            if (masterDb.Sites.Count() > 1)
            {
                site = masterDb.Sites.FirstOrDefault(s => s.HostName == HostName);

                if (site == null)
                {
                    // Answers the request with status 500 and a description naming the host. It
                    // suppresses the body and completes the request, so the pipeline skips the
                    // rest of its processing.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", HostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = masterDb.Sites.FirstOrDefault();
            }
            if (site.IsStandalone)
            {
                // A standalone site ignores its stored connection string and uses the
                // "DataContext" entry from the application configuration. masterDb is not saved
                // afterwards, so the override lives only on this instance's site object.
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            Db = new DataContext(site.ConnectionString);

            #endregion

            // First() throws InvalidOperationException when the site database has no AppSettings
            // row. Every method that reads Settings relies on this row having been loaded here.
            Settings = Db.AppSettings.First();
        }

        /// <summary>
        /// Sets only site. Logger, Db and Settings keep their default values, so only members that
        /// read nothing but site can be used on an instance built this way. GetZoneReplenishment is
        /// one example.
        /// </summary>
        public InventoryService(string connectionString)
        {
            site = new Site() { ConnectionString = connectionString };
        }

        /// <summary>
        /// When false, AddInventory, AddInventoryMove and UpdateInventory store a quantity of 0.
        /// The delete methods then skip the quantity check and remove whole records, subject to
        /// IsQuantityReported.
        /// </summary>
        public bool IsQuantityTracked()
        {
            return Settings.TrackInventory;
        }

        /// <summary>
        /// Read only when quantities are not tracked. In that case, a true value makes
        /// DeleteInventory and DeleteInventoryMove remove records only when their emptyLocation
        /// argument is set.
        /// </summary>
        public bool IsQuantityReported()
        {
            return Settings.ReportInventoryQuantities;
        }

        /// <summary>
        /// When false, AddInventory, AddInventoryMove and UpdateInventory write no inventory or
        /// history rows and still return true.
        /// </summary>
        public bool IsInventoryStored()
        {
            return Settings.StoreInventoryRecords;
        }

        /// <summary>
        /// Filters on whichever ids are given; for example, only a locationId returns every item at
        /// that location. With both ids null it returns an empty list rather than the whole table.
        /// The rows come from the shared Db, so they are tracked by it.
        /// </summary>
        public List<Inventory> GetInventory(int? locationId, int? itemMasterId)
        {
            if (locationId != null && itemMasterId != null)
            {
                return Db.Inventories.Where(i => i.ItemMasterId == itemMasterId && i.LocationId == locationId).ToList();
            }
            else if (locationId != null)
            {
                return Db.Inventories.Where(i => i.LocationId == locationId).ToList();
            }
            else if (itemMasterId != null)
            {
                return Db.Inventories.Where(i => i.ItemMasterId == itemMasterId).ToList();
            }
            else
            {
                return new List<Inventory>();
            }
        }

        /// <summary>
        /// Adds up all records for the pair. The cast to int? lets the database Sum return null
        /// when no rows match, instead of throwing, and that null becomes 0. For example, records
        /// of 3 and 5 give 8, and no records give 0.
        /// </summary>
        public int GetInventoryQuantity(int locationId, int itemMasterId)
        {
            var qty = Db.Inventories
                .Where(i => i.ItemMasterId == itemMasterId && i.LocationId == locationId)
                .Sum(i => (int?)i.Quantity);

            return qty ?? 0;
        }

        /// <summary>
        /// Removes stock from one (location, item) pair and returns false only when tracked stock
        /// is short. Reading and removal use a private _db. The shortage check goes through
        /// GetInventoryQuantity, which uses the shared Db. History entries are built while records
        /// are consumed. In the tracked branch they are saved on a background thread, so the caller
        /// gets true before the history is stored.
        /// </summary>
        public bool DeleteInventory(int locationId, int itemMasterId, int quantity, bool emptyLocation = false)
        {
            using (var _db = new DataContext(site.ConnectionString))
            {
                var histLogList = new List<HistoryLog>();
                // Tracked quantities are taken record by record. Untracked quantities, in the else
                // branch, remove whole records regardless of the quantity argument.
                if (IsQuantityTracked())
                {
                    // Checks the total across all records up front, so the loop below never has to
                    // handle a partial removal. For example, 8 in stock and a request for 9
                    // returns false with nothing changed.
                    if (GetInventoryQuantity(locationId, itemMasterId) < quantity)
                        return false;

                    Logger.Debug("DeleteInventory - LocId: {0} ItemId: {1} QTY: {2}", locationId, itemMasterId, quantity);

                    var q = quantity;
                    // Ordered by CreateDateTime so the oldest stock is used first. For example,
                    // records of 4 (oldest) and 5 with a request for 6: the 4 is removed and q
                    // becomes 2, then the 5 drops to 3 and q becomes 0.
                    var inventoryRecords = _db.Inventories.Where(i => i.ItemMasterId == itemMasterId && i.LocationId == locationId).OrderBy(i => i.CreateDateTime).ToList();

                    var queRecordsList = new List<Inventory>();

                    foreach (var inventoryRecord in inventoryRecords)
                    {
                        // Qty1 records q as it stands before this record is used, which is the
                        // amount still to remove rather than the amount taken from it. In the 4/5
                        // example above the entries read 6 and 2, and any later record gets "0".
                        var hlr = new HistoryLog()
                        {
                            Type = HistoryLogRecordType.InventoryRemoved,
                            ItemNumber = inventoryRecord.ItemMaster.ItemNumber,
                            ItemDescription = inventoryRecord.ItemMaster.ItemDescription,
                            DateTime1 = DateTime.Now,
                            Location1 = inventoryRecord.Location.Name,
                            Qty1 = q.ToString(),
                            UOM = UOM.Each.ToUOMString(),
                            RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                        };

                        histLogList.Add(hlr);

                        if (Settings.EnableAutomaticReplenishmentTasks)
                        {
                            // Snapshot of the record as it will stand after this step, with its
                            // quantity floored at 0. For example, a record of 5 with q of 2 gives
                            // 3, and a record of 4 with q of 6 gives 0. It is a new Inventory that
                            // is not added to _db. It carries the tracked Location and ItemMaster
                            // because AddRestockQueueRecord reads their restock flags, size and
                            // minimums.
                            var replRec = new Inventory()
                            {
                                Location = inventoryRecord.Location,
                                LocationId = inventoryRecord.LocationId,
                                ItemMaster = inventoryRecord.ItemMaster,
                                ItemMasterId = inventoryRecord.ItemMasterId,
                                Quantity = (inventoryRecord.Quantity - q) > 0 ? (inventoryRecord.Quantity - q) : 0
                            };
                            queRecordsList.Add(replRec);
                        }

                        // Remove Inventory Record if all stock is removed
                        if (inventoryRecord.Quantity <= q)
                        {
                            // Removing the whole record lowers q by its full quantity. A record of
                            // 0 also lands here, because 0 <= q holds even after q has reached 0.
                            q -= inventoryRecord.Quantity;
                            _db.Inventories.Remove(inventoryRecord);
                        }
                        // Remove only part of stock from Inventory Record
                        else
                        {
                            // Takes only what is still owed. The loop then continues with q at 0,
                            // so each later record takes this branch unchanged except for a new
                            // UpdatedDateTime.
                            inventoryRecord.Quantity -= q;
                            q = 0;
                            inventoryRecord.UpdatedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);

                        }
                    }
                    // Removals and partial updates are saved in one call before any thread starts.
                    // This way, the stock check inside AddRestockQueueRecord queries data that
                    // already reflects the removal.
                    _db.SaveChanges();
                    if (Settings.EnableAutomaticReplenishmentTasks)
                    {
                        // Queues restock checks off the request thread, one AddRestockQueueRecord
                        // call per snapshot. The method does not wait for the thread, and an
                        // exception stops the remaining snapshots and is only written to the
                        // trace.
                        Thread worker1 = new Thread(
                        () => 
                        {
                            try
                            {
                                foreach (var rep in queRecordsList)
                                {
                                    AddRestockQueueRecord(rep);
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.TraceError(ex.ToString());
                            }
                        });
                        worker1.Start();
                    }

                    // Saves the history entries through a fresh DataContext on another thread,
                    // because _db is disposed once the method returns. The entries were never
                    // added to _db, so only histDb inserts them. A failed save is traced, and the
                    // caller has already received true.
                    Thread worker = new Thread(
                        () => {
                            try
                            {
                                using (var histDb = new DataContext(site.ConnectionString))
                                {
                                    foreach (var hlr in histLogList)
                                    {
                                        histDb.HistoryLogs.Add(hlr);
                                    }
                                    histDb.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.TraceError(ex.ToString());
                            }
                        });
                    worker.Start();
                    
                }
                else
                {
                    // Equivalent to not reported or emptyLocation. When quantities are reported
                    // and emptyLocation is false, nothing is removed and control falls through to
                    // the final return true.
                    if (!IsQuantityReported() || (IsQuantityReported() && emptyLocation))
                    {
                        Logger.Debug("DeleteInventory - LocId: {0} ItemId: {1} QTY: ALL", locationId, itemMasterId);

                        var inventoryRecords = _db.Inventories.Where(i => i.ItemMasterId == itemMasterId && i.LocationId == locationId).ToList();
                        foreach (var inventoryRecord in inventoryRecords)
                        {
                            var hlr = new HistoryLog()
                            {
                                Type = HistoryLogRecordType.InventoryRemoved,
                                ItemNumber = inventoryRecord.ItemMaster.ItemNumber,
                                ItemDescription = inventoryRecord.ItemMaster.ItemDescription,
                                DateTime1 = DateTime.Now,
                                Location1 = inventoryRecord.Location.Name,
                                Qty1 = inventoryRecord.Quantity.ToString(),
                                UOM = UOM.Each.ToUOMString(),
                                RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            };

                            histLogList.Add(hlr);
                            // In this branch the history is added to _db itself, so it commits in
                            // the same SaveChanges as the removals. No thread is used here.
                            _db.HistoryLogs.Add(hlr);

                            _db.Inventories.Remove(inventoryRecord);
                        }
                        _db.SaveChanges();
                        return true;
                    }
                }
            }
            // Also reached when the untracked branch removed nothing, so a true result does not
            // mean any stock left the location.
            return true;
        }

        /// <summary>
        /// Follows the same checks, oldest-first removal and restock snapshots as DeleteInventory,
        /// but builds no HistoryLog entries. MoveInventory writes one InventoryMoved entry for the
        /// whole move instead.
        /// </summary>
        public bool DeleteInventoryMove(int locationId, int itemMasterId, int quantity, bool emptyLocation = false)
        {
            using (var _db = new DataContext(site.ConnectionString))
            {
                if (IsQuantityTracked())
                {
                    if (GetInventoryQuantity(locationId, itemMasterId) < quantity)
                        return false;

                    Logger.Debug("DeleteInventory - LocId: {0} ItemId: {1} QTY: {2}", locationId, itemMasterId, quantity);

                    var q = quantity;
                    var inventoryRecords = _db.Inventories.Where(i => i.ItemMasterId == itemMasterId && i.LocationId == locationId).OrderBy(i => i.CreateDateTime).ToList();

                    var queRecordsList = new List<Inventory>();

                    foreach (var inventoryRecord in inventoryRecords)
                    {
                        
                        // The snapshot quantity is computed with q as it stands before this record
                        // is used. That is the same max(Quantity - q, 0) rule as in
                        // DeleteInventory.
                        if (Settings.EnableAutomaticReplenishmentTasks)
                        {
                            var replRec = new Inventory()
                            {
                                Location = inventoryRecord.Location,
                                LocationId = inventoryRecord.LocationId,
                                ItemMaster = inventoryRecord.ItemMaster,
                                ItemMasterId = inventoryRecord.ItemMasterId,
                                Quantity = (inventoryRecord.Quantity - q) > 0 ? (inventoryRecord.Quantity - q) : 0
                            };
                            queRecordsList.Add(replRec);
                        }

                        // Remove Inventory Record if all stock is removed
                        if (inventoryRecord.Quantity <= q)
                        {
                            q -= inventoryRecord.Quantity;
                            _db.Inventories.Remove(inventoryRecord);
                        }
                        // Remove only part of stock from Inventory Record
                        else
                        {
                            inventoryRecord.Quantity -= q;
                            q = 0;
                            inventoryRecord.UpdatedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);

                        }
                    }
                    // Saved before the restock thread starts, so the background checks query the
                    // reduced stock.
                    _db.SaveChanges();
                    if (Settings.EnableAutomaticReplenishmentTasks)
                    {
                        Thread worker1 = new Thread(
                        () =>
                        {
                            try
                            {
                                foreach (var rep in queRecordsList)
                                {
                                    AddRestockQueueRecord(rep);
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.TraceError(ex.ToString());
                            }
                        });
                        worker1.Start();
                    }

                }
                else
                {
                    // Same rule as DeleteInventory: untracked records are removed whole unless
                    // quantities are reported and emptyLocation is false.
                    if (!IsQuantityReported() || (IsQuantityReported() && emptyLocation))
                    {
                        Logger.Debug("DeleteInventory - LocId: {0} ItemId: {1} QTY: ALL", locationId, itemMasterId);

                        var inventoryRecords = _db.Inventories.Where(i => i.ItemMasterId == itemMasterId && i.LocationId == locationId).ToList();
                        foreach (var inventoryRecord in inventoryRecords)
                        {
                            _db.Inventories.Remove(inventoryRecord);
                        }
                        _db.SaveChanges();
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Empties the whole inventory table through the shared Db, building one InventoryRemoved
        /// entry per record with that record's full quantity. Removals are saved at once. History
        /// is saved on a background thread with its own context, and the method returns true as
        /// soon as that thread starts.
        /// </summary>
        public bool DeleteAllInventory()
        {
            Logger.Debug("DeleteAllInventory");

            var histLogList = new List<HistoryLog>();

            // Loads every inventory row into memory. Each row's ItemMaster and Location are read
            // in the loop to fill the history entry.
            var inventoryRecords = Db.Inventories.ToList();
            foreach (var inventoryRecord in inventoryRecords)
            {
                var hlr = new HistoryLog()
                {
                    Type = HistoryLogRecordType.InventoryRemoved,
                    ItemNumber = inventoryRecord.ItemMaster.ItemNumber,
                    ItemDescription = inventoryRecord.ItemMaster.ItemDescription,
                    DateTime1 = DateTime.Now,
                    Location1 = inventoryRecord.Location.Name,
                    Qty1 = inventoryRecord.Quantity.ToString(),
                    UOM = UOM.Each.ToUOMString(),
                    RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                };

                histLogList.Add(hlr);
                Db.Inventories.Remove(inventoryRecord);
            }
            // This save also commits anything already pending on the shared Db from earlier calls
            // on this instance.
            Db.SaveChanges();
            Thread worker = new Thread(
                () => {
                    try
                    {
                        using (var _db = new DataContext(site.ConnectionString))
                        {
                            foreach (var hlr in histLogList)
                            {
                                _db.HistoryLogs.Add(hlr);
                            }
                            _db.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                    }
                });
            worker.Start();
            return true;
        }

        public bool ClearInventory(int locationId, int itemMasterId)
        {
            Logger.Debug("ClearInventory - LocId: {0} ItemId: {1}", locationId, itemMasterId);

            // Flushes changes pending on Db first. The query below reads the database, which does
            // not return entities still waiting to be inserted, so a record added earlier on this
            // instance would otherwise be missed.
            Db.SaveChanges();
            var inventoryRecords = Db.Inventories.Where(i => i.ItemMasterId == itemMasterId && i.LocationId == locationId).ToList();

            var histLogList = new List<HistoryLog>();
            foreach (var inventoryRecord in inventoryRecords)
            {
                var hlr = new HistoryLog()
                {
                    Type = HistoryLogRecordType.InventoryRemoved,
                    ItemNumber = inventoryRecord.ItemMaster.ItemNumber,
                    ItemDescription = inventoryRecord.ItemMaster.ItemDescription,
                    DateTime1 = DateTime.Now,
                    Location1 = inventoryRecord.Location.Name,
                    Qty1 = inventoryRecord.Quantity.ToString(),
                    UOM = UOM.Each.ToUOMString(),
                    RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                };

                histLogList.Add(hlr);

                Db.Inventories.Remove(inventoryRecord);
            }
            Db.SaveChanges();

            // History goes through a separate context on a background thread, as in
            // DeleteAllInventory. The removals were already saved above, so a failed history save
            // leaves the stock cleared with no log entries.
            Thread worker = new Thread(
                () => {
                    try
                    {
                        using (var _db = new DataContext(site.ConnectionString))
                        {
                            foreach (var hlr in histLogList)
                            {
                                _db.HistoryLogs.Add(hlr);
                            }
                            _db.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                    }
                });
            worker.Start();

            return true;
        }

        /// <summary>
        /// Adds quantity to the first record found for the pair, or creates a record when none
        /// exists. One InventoryAdd entry is written in the same save. It returns false only when
        /// that final save throws; a putaway-zone update or lookup that throws is not caught here.
        /// </summary>
        public bool AddInventory(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime)
        {
            // Copies the location's putaway zone onto the item before stock is stored. Single()
            // throws when locationId matches no location. The Update call from
            // EntityFramework.Extensions sends one set-based update for the matching item row,
            // outside change tracking.
            if (Settings.AutoSetItemPutawayZone)
            {
                int? zoneId = Db.Locations.Where(l => l.Id == locationId).Select(l => l.PutawayZoneId).Single();
                if (zoneId.HasValue)
                {
                    Db.ItemMasters.Where(im => im.Id == itemMasterId)
                        .Update(im => new ItemMaster() { PutawayZoneId = zoneId.Value });
                    Db.SaveChanges();
                }
            }
            if (IsInventoryStored())
            {
                // With tracking off, a record is still written or touched so the item shows at the
                // location, but its quantity and the logged quantity are 0.
                if (!IsQuantityTracked())
                    quantity = 0;

                Logger.Debug("AddInventory - LocId: {0} ItemId: {1} QTY: {2}", locationId, itemMasterId, quantity);

                // Only the first matching record receives the added stock. Other records for the
                // same pair keep their quantities, and DeleteInventory later consumes all of them
                // oldest first.
                var inventoryRecord = Db.Inventories.FirstOrDefault(i => i.ItemMasterId == itemMasterId && i.LocationId == locationId);
                if (inventoryRecord != null)
                {
                    // Keeps the pre-change amount. For example, an existing 7 plus 3 leaves
                    // OldQuantity 7 and Quantity 10.
                    inventoryRecord.OldQuantity = inventoryRecord.Quantity;
                    inventoryRecord.Quantity += quantity;
                    inventoryRecord.UserId = userId;
                    // A supplied date replaces CreateDateTime only for items that require a
                    // production date. Because DeleteInventory orders by CreateDateTime, this
                    // changes which record it empties first.
                    if (inventoryRecord.ItemMaster.RequireProductionDate && createDateTime.HasValue)
                    {
                        inventoryRecord.CreateDateTime = createDateTime.Value;
                    }
                    inventoryRecord.UpdatedDateTime = DateTime.UtcNow;

                    var historyLog = new HistoryLog()
                    {
                        Type = HistoryLogRecordType.InventoryAdd,
                        ItemNumber = inventoryRecord.ItemMaster.ItemNumber,
                        ItemDescription = inventoryRecord.ItemMaster.ItemDescription,
                        DateTime1 = DateTime.Now,
                        Location1 = inventoryRecord.Location.Name,
                        Qty1 = quantity.ToString(),
                        UOM = UOM.Each.ToUOMString(),
                        RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                    };

                    Db.HistoryLogs.Add(historyLog);
                }
                else
                {
                    inventoryRecord = new Inventory()
                    {
                        LocationId = locationId,
                        ItemMasterId = itemMasterId,
                        Quantity = quantity,
                        OldQuantity = 0,
                        UserId = userId,
                        CreateDateTime = createDateTime ?? DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                        UpdatedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                    };

                    // The new record has no navigation properties loaded, so item and location are
                    // fetched by key to fill the history entry's number, description and location
                    // name.
                    var im = Db.ItemMasters.Find(itemMasterId);
                    var loc = Db.Locations.Find(locationId);

                    var historyLog = new HistoryLog()
                    {
                        Type = HistoryLogRecordType.InventoryAdd,
                        ItemNumber = im.ItemNumber,
                        ItemDescription = im.ItemDescription,
                        DateTime1 = DateTime.Now,
                        Location1 = loc.Name,
                        Qty1 = quantity.ToString(),
                        UOM = UOM.Each.ToUOMString(),
                        RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                    };

                    Db.HistoryLogs.Add(historyLog);
                    Db.Inventories.Add(inventoryRecord);
                }
                // A save failure is written to the console, and the method returns false.
                try
                {
                    Db.SaveChanges();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return false;
                }
                
            }
            

            // Also returned when IsInventoryStored is false, in which case nothing beyond the
            // optional putaway-zone update was written.
            return true;
        }

        /// <summary>
        /// Same steps as AddInventory but with no HistoryLog entry. MoveInventory calls it and
        /// writes a single InventoryMoved entry instead.
        /// </summary>
        public bool AddInventoryMove(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime)
        {
            if (Settings.AutoSetItemPutawayZone)
            {
                // Same putaway-zone copy as AddInventory. The destination location's putaway zone
                // becomes the item's zone.
                int? zoneId = Db.Locations.Where(l => l.Id == locationId).Select(l => l.PutawayZoneId).Single();
                if (zoneId.HasValue)
                {
                    Db.ItemMasters.Where(im => im.Id == itemMasterId)
                        .Update(im => new ItemMaster() { PutawayZoneId = zoneId.Value });
                    Db.SaveChanges();
                }
            }
            if (IsInventoryStored())
            {
                if (!IsQuantityTracked())
                    quantity = 0;

                Logger.Debug("AddInventory - LocId: {0} ItemId: {1} QTY: {2}", locationId, itemMasterId, quantity);

                var inventoryRecord = Db.Inventories.FirstOrDefault(i => i.ItemMasterId == itemMasterId && i.LocationId == locationId);
                if (inventoryRecord != null)
                {
                    inventoryRecord.OldQuantity = inventoryRecord.Quantity;
                    inventoryRecord.Quantity += quantity;
                    inventoryRecord.UserId = userId;
                    if (inventoryRecord.ItemMaster.RequireProductionDate && createDateTime.HasValue)
                    {
                        inventoryRecord.CreateDateTime = createDateTime.Value;
                    }
                    // Changes to the existing record, or the new one added below, are saved only
                    // by the guarded SaveChanges that follows.
                    inventoryRecord.UpdatedDateTime = DateTime.UtcNow;
                }
                else
                {
                    inventoryRecord = new Inventory()
                    {
                        LocationId = locationId,
                        ItemMasterId = itemMasterId,
                        Quantity = quantity,
                        OldQuantity = 0,
                        UserId = userId,
                        CreateDateTime = createDateTime ?? DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                        UpdatedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                    };
                    Db.Inventories.Add(inventoryRecord);
                }
                try
                {
                    Db.SaveChanges();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return false;
                }

            }


            return true;
        }

        /// <summary>
        /// Sets the pair's quantity to an absolute value, not an increment, on the first matching
        /// record, creating one when needed. A HistoryLog entry records the direction and size of
        /// the change. Unlike AddInventory, save exceptions are not caught here.
        /// </summary>
        public bool UpdateInventory(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime = null)
        {
            if (Settings.AutoSetItemPutawayZone)
            {
                int? zoneId = Db.Locations.Where(l => l.Id == locationId).Select(l => l.PutawayZoneId).Single();
                if (zoneId.HasValue)
                {
                    Db.ItemMasters.Where(im => im.Id == itemMasterId)
                        .Update(im => new ItemMaster() { PutawayZoneId = zoneId.Value });
                    Db.SaveChanges();
                }
            }
            if (IsInventoryStored())
            {
                if (!IsQuantityTracked())
                    quantity = 0;

                Logger.Debug("UpdateInventory - LocId: {0} ItemId: {1} QTY: {2}", locationId, itemMasterId, quantity);

                var inventoryRecord = Db.Inventories.FirstOrDefault(i => i.ItemMasterId == itemMasterId && i.LocationId == locationId);
                if (inventoryRecord != null)
                {
                    var historyLog = new HistoryLog();

                    var qty = 0;

                    // The log type follows the direction of change, and equal values log
                    // InventoryRemoved with 0. For example, 10 to 4 logs Removed 6, 10 to 15 logs
                    // Add 5, and 10 to 10 logs Removed 0.
                    if (quantity > inventoryRecord.Quantity)
                    {
                        historyLog.Type = HistoryLogRecordType.InventoryAdd;
                        qty = quantity - inventoryRecord.Quantity;
                    }
                    else
                    {
                        historyLog.Type = HistoryLogRecordType.InventoryRemoved;
                        qty = inventoryRecord.Quantity - quantity;
                    }

                    // OldQuantity keeps the overwritten value, so 10 set to 4 leaves OldQuantity
                    // 10 and Quantity 4.
                    inventoryRecord.OldQuantity = inventoryRecord.Quantity;
                    inventoryRecord.Quantity = quantity;
                    inventoryRecord.UserId = userId;
                    if (inventoryRecord.ItemMaster.RequireProductionDate && createDateTime.HasValue)
                    {
                        inventoryRecord.CreateDateTime = createDateTime.Value;
                    }
                    inventoryRecord.UpdatedDateTime = DateTime.UtcNow;

                    historyLog.ItemNumber = inventoryRecord.ItemMaster.ItemNumber;
                    historyLog.ItemDescription = inventoryRecord.ItemMaster.ItemDescription;
                    historyLog.DateTime1 = DateTime.Now;
                    historyLog.Location1 = inventoryRecord.Location.Name;
                    historyLog.Qty1 = qty.ToString();
                    historyLog.UOM = UOM.Each.ToUOMString();
                    historyLog.RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);

                    Db.HistoryLogs.Add(historyLog);
                }
                else
                {
                    inventoryRecord = new Inventory()
                    {
                        LocationId = locationId,
                        ItemMasterId = itemMasterId,
                        Quantity = quantity,
                        OldQuantity = 0,
                        UserId = userId,
                        CreateDateTime = createDateTime ?? TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(Db.AppSettings.First().TimeZone)),
                        UpdatedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                    };

                    var im = Db.ItemMasters.Find(itemMasterId);
                    var loc = Db.Locations.Find(locationId);

                    var historyLog = new HistoryLog()
                    {
                        Type = HistoryLogRecordType.InventoryAdd,
                        ItemNumber = im.ItemNumber,
                        ItemDescription = im.ItemDescription,
                        DateTime1 = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                        Location1 = loc.Name,
                        Qty1 = quantity.ToString(),
                        UOM = UOM.Each.ToUOMString(),
                        RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                    };

                    Db.HistoryLogs.Add(historyLog);
                    Db.Inventories.Add(inventoryRecord);
                    Db.SaveChanges();
                }
                // In the existing-record branch this is the only save; it commits both the record
                // change and its history entry.
                Db.SaveChanges();
            }

            return true;
        }

        public bool MoveInventory(int fromLocationId, int toLocationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, bool emptyFromLocation = false)
        {
            Logger.Debug("MoveInventory - FromLocId: {0} ToLocId: {1} ItemId: {2} QTY: {3}", fromLocationId, toLocationId, itemMasterId, quantity);
            // The source record is read before the removal, which may delete it, because its
            // ItemMaster is needed for the move log. Without a record, the item is looked up
            // directly.
            var inventory = GetInventory(fromLocationId, itemMasterId).FirstOrDefault();
            // These lookups go through the shared Db before any removal, so the names used in the
            // move entry are available even if the source record is deleted.
            var itemMaster = inventory != null ? inventory.ItemMaster : Db.ItemMasters.Find(itemMasterId);
            var fromLocation = Db.Locations.Find(fromLocationId);
            var toLocation = Db.Locations.Find(toLocationId);
            // Removal runs first and returns false before anything changes when tracked stock at
            // the source is short. DeleteInventoryMove saves through its own context, so if
            // AddInventoryMove then returns false, the source has already been reduced.
            if (!DeleteInventoryMove(fromLocationId, itemMasterId, quantity, emptyFromLocation))
                return false;

            if (AddInventoryMove(toLocationId, itemMasterId, quantity, userId, createDateTime))
            {
                // One InventoryMoved entry records both location names and the requested quantity.
                // It is written only when both the removal and the add succeed.
                var historyLog = new HistoryLog()
                {
                    Type = HistoryLogRecordType.InventoryMoved,
                    RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                    Location1 = fromLocation.Name,
                    Location2 = toLocation.Name,
                    ItemNumber = itemMaster.ItemNumber,
                    ItemDescription = itemMaster.ItemDescription,
                    Qty1 = quantity.ToString(),
                    UOM = UOM.Each.ToUOMString(),
                    DateTime1 = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                };
                Db.HistoryLogs.Add(historyLog);
                Db.SaveChanges();
                return true;
            }

            return false;
        }

        public bool AdjustInventory(int locationId, int itemMasterId, int newQuantity, int? userId, DateTime? createDateTime)
        {
            Logger.Debug("AdjustInventory - LocId: {0} ItemId: {1} NewQTY: {2}", locationId, itemMasterId, newQuantity);

            var invList = GetInventory(locationId, itemMasterId);
            // The current total across every record decides the branch below. Equal totals take
            // the AddInventory branch with 0. For example, 6 to 6 adds 0, which still resets
            // OldQuantity, UserId and UpdatedDateTime on an existing record and logs an
            // InventoryAdd of 0.
            var oldQty = invList.Count == 0 ? 0 : invList.Sum(i => i.Quantity);

            // 0 clears every record. A rise adds the difference through AddInventory. A drop
            // removes the difference FIFO; for example, 10 to 4 removes 6 from the oldest records.
            // The result is always true.
            if (newQuantity == 0)
                ClearInventory(locationId, itemMasterId);
            else if (newQuantity >= oldQty)
                AddInventory(locationId, itemMasterId, newQuantity - oldQty, userId, createDateTime);
            else if (newQuantity < oldQty)
                DeleteInventory(locationId, itemMasterId, oldQty - newQuantity);

            return true;
        }

        /// <summary>
        /// Lists (item, location) slots to restock for every restock-enabled item, in three passes
        /// per item. The passes cover the home location, then dedicated locations, then any other
        /// location holding the item. A slot qualifies when its stock is at or below the size
        /// minimum and some non-hold location elsewhere still holds stock. Results are sorted by
        /// PickSequence.
        /// </summary>
        public List<RestockLocation> GetRestockItems()
        {
            string numOfCores = ConfigurationManager.AppSettings["NumberOfCores"];
            int num;
            if (!String.IsNullOrEmpty(numOfCores))
            {
                num = Int32.Parse(numOfCores);
            }

            using (var _db = new DataContext(site.ConnectionString))
            {
                // A ConcurrentBag does not enumerate in insertion order. The OrderBy at the end is
                // what fixes the output order, and it keeps the bag's order among equal
                // PickSequence values.
                var ret = new ConcurrentBag<TabletDirector.Models.ServiceModels.RestockLocation>();

                // May insert the placeholder location through the shared Db and save it, so this
                // call can write even though the rest of the method only reads.
                var unknownId = GetDummyLocationId();

                // Loads every restock-enabled item with its order lines, inventories and each
                // inventory's location, home location and zone, putaway zone, and dedicated
                // locations with their inventories. The string Include paths load the nested
                // collections. AsNoTracking returns detached objects, so nothing read here is
                // saved back.
                var itemMasters = _db.ItemMasters
                    .Include(i => i.OrderDetails)
                    .Include(i => i.Inventories)
                    .Include("Inventories.Location")
                    .Include(i => i.HomeLocation)
                    .Include(i => i.HomeLocation.Zone)
                    .Include(i => i.PutawayZone)
                    .Include(i => i.DedicatedLocations)
                    .Include("DedicatedLocations.Inventories")
                    .Where(i => i.EnableRestock)
                    .Distinct()
                    .AsNoTracking()
                    .ToList();

                var allLocations = _db.Locations
                    .Include(i => i.Zone)
                    .AsNoTracking()
                    .ToList();

                var restockLocations = allLocations.Where(l => l.EnableRestock && l.LocType != LocationType.Hold).Select(l => l.Id).ToList();
                // Ids of every location whose type is not Hold. Back stock is only counted at
                // these locations, so stock at a hold location never triggers a restock.
                var nonHoldLocations = allLocations.Where(l => l.LocType != LocationType.Hold).Select(l => l.Id).ToList();

                var concurrentRestockLocations = new ConcurrentBag<int>(restockLocations);
                var concurrentNonHoldLocations = new ConcurrentBag<int>(nonHoldLocations);
                var concurrentAllLocations = new ConcurrentBag<Location>(allLocations);
                
                foreach (var itemMaster in itemMasters)
                {
                    
                    var invList = itemMaster.Inventories.ToList();
                    // Order demand excludes Complete and Packed lines. For example, open lines of
                    // 5 (picked from location 12), 3 (picked from the placeholder) and 2 (no pick
                    // location) give qty 10, qty2 3 and qty3 2. qty4, computed later, counts every
                    // line with a pick location, which here is 8 including the placeholder line.
                    int qty = itemMaster.OrderDetails.Where(od => (od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed)).Sum(od => od.Quantity);
                    int qty2 = itemMaster.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.PickLocationId == unknownId).Sum(od => od.Quantity);
                    int qty3 = itemMaster.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && !od.PickLocationId.HasValue).Sum(od => od.Quantity);

                    //Home Location Logic
                    if (itemMaster.HomeLocationId.HasValue)
                    {
                        // The home slot is restocked only if the location record exists and has
                        // EnableRestock set.
                        var homeLocation = allLocations.FirstOrDefault(l => l.Id == itemMaster.HomeLocationId);
                        if (homeLocation != null && homeLocation.EnableRestock)
                        {
                            int qty4 = itemMaster.OrderDetails.Where(od => (od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.PickLocationId != null)).Sum(od => od.Quantity);
                            //Home Location
                            var homeLoc = invList.FirstOrDefault(l => l.LocationId == itemMaster.HomeLocationId);
                            if (homeLoc != null)
                            {

                                var homeStockQty = homeLoc.Quantity;
                                // Back stock is the item's quantity at every other non-hold
                                // location. A restock entry is made only when this is above 0, so
                                // there is somewhere to take stock from.
                                var backStockQty = itemMaster.Inventories.Where(i => i.LocationId != homeLoc.LocationId && concurrentNonHoldLocations.Contains(i.LocationId)).Sum(i => i.Quantity);
                                int minQty = 0;
                                // S1 slots use MinSlotQuantity and S2 slots use MinSlotQuantityM.
                                // Any other size leaves the minimum at 0, so such a slot qualifies
                                // only when empty or negative.
                                switch (homeLocation.Size)
                                {
                                    case LocationSize.S1:
                                        minQty = itemMaster.MinSlotQuantity;
                                        break;
                                    case LocationSize.S2:
                                        minQty = itemMaster.MinSlotQuantityM;
                                        break;
                                }
                                // The test is inclusive. For example, with a minimum of 5 and back
                                // stock of 20, a home quantity of 5 is listed and 6 is not.
                                if (homeStockQty <= minQty && backStockQty > 0)
                                {
                                    ret.Add(new RestockLocation()
                                    {
                                        ItemNumber = itemMaster.ItemNumber,
                                        ItemMasterId = itemMaster.Id,
                                        ItemDescription = itemMaster.ItemDescription,
                                        LocationId = itemMaster.HomeLocationId.Value,
                                        LocationDisplay = itemMaster.HomeLocation.DisplayName,
                                        LocationName = itemMaster.HomeLocation.Name,
                                        LocationSize = (int)itemMaster.HomeLocation.Size,
                                        Quantity = (decimal)(homeLocation.Size == TabletDirector.Models.DatabaseModels.LocationSize.S1 ? itemMaster.RestockQuantity : itemMaster.RestockQuantityM),
                                        Zone = itemMaster.HomeLocation.Zone != null ? itemMaster.HomeLocation.Zone.Name : "",
                                        ZoneId = itemMaster.HomeLocation.ZoneId != null ? itemMaster.HomeLocation.ZoneId.Value : 0,
                                        ImageUrl = itemMaster.ImageUrl,
                                        PutawayZone = homeLocation.PutawayZone != null ? homeLocation.PutawayZone.Name : "",
                                        PickSequence = itemMaster.HomeLocation.PickSequence,
                                        QtyNotComplete = qty,
                                        Allocated = qty4,
                                        NotAllocated = qty3,
                                        UnknownAllocated = qty2,
                                        IsHomeLocation = true,
                                        LocationType = (int)itemMaster.HomeLocation.LocType,
                                        CaseQuantity = itemMaster.CaseQuantity,
                                    });
                                }

                            }
                            else
                            {
                                // An item with no record at its home location is listed whenever
                                // any other non-hold location holds stock, regardless of minimums.
                                if (itemMaster.Inventories.Where(i => i.LocationId != homeLocation.Id && !(i.Location.LocType == LocationType.Hold)).Sum(i => i.Quantity) > 0)
                                {
                                    ret.Add(new RestockLocation()
                                    {
                                        ItemNumber = itemMaster.ItemNumber,
                                        ItemMasterId = itemMaster.Id,
                                        ItemDescription = itemMaster.ItemDescription,
                                        LocationId = itemMaster.HomeLocationId.Value,
                                        LocationDisplay = itemMaster.HomeLocation.DisplayName,
                                        LocationSize = (int)itemMaster.HomeLocation.Size,
                                        ImageUrl = itemMaster.ImageUrl,
                                        LocationName = itemMaster.HomeLocation.Name,
                                        Quantity = (decimal)(homeLocation.Size == TabletDirector.Models.DatabaseModels.LocationSize.S1 ? itemMaster.RestockQuantity : itemMaster.RestockQuantityM),
                                        Zone = itemMaster.HomeLocation.Zone != null ? itemMaster.HomeLocation.Zone.Name : "",
                                        ZoneId = itemMaster.HomeLocation.ZoneId != null ? itemMaster.HomeLocation.ZoneId.Value : 0,
                                        PutawayZone = homeLocation.PutawayZone != null ? homeLocation.PutawayZone.Name : "",
                                        PickSequence = itemMaster.HomeLocation.PickSequence,
                                        QtyNotComplete = qty,
                                        Allocated = qty4,
                                        NotAllocated = qty3,
                                        UnknownAllocated = qty2,
                                        IsHomeLocation = true,
                                        LocationType = (int)itemMaster.HomeLocation.LocType,
                                        CaseQuantity = itemMaster.CaseQuantity,
                                    });
                                }
                            }
                        }
                    }

                    //Dedicated Logic 
                    if (itemMaster.DedicatedLocations != null)
                    {
                        if (itemMaster.DedicatedLocations.Count > 0)
                        {
                            foreach (var dedicatedLocation in itemMaster.DedicatedLocations)
                            {
                                if (dedicatedLocation.EnableRestock)
                                {
                                    int qty4 = itemMaster.OrderDetails.Where(od => (od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.PickLocationId != null)).Sum(od => od.Quantity);
                                    // Only records of this item at the dedicated location count.
                                    // Other items stored there are ignored.
                                    var existingDedicated = dedicatedLocation.Inventories.Where(i => i.ItemMasterId == itemMaster.Id).ToList();
                                    if (existingDedicated.Count == 0)
                                    {
                                        // An empty dedicated slot is listed when non-hold stock
                                        // exists anywhere else, as with an empty home location.
                                        if (itemMaster.Inventories.Where(i => i.LocationId != dedicatedLocation.Id && !(i.Location.LocType == LocationType.Hold)).Sum(i => i.Quantity) > 0)
                                        {
                                            ret.Add(new RestockLocation()
                                            {
                                                ItemNumber = itemMaster.ItemNumber,
                                                ItemMasterId = itemMaster.Id,
                                                ItemDescription = itemMaster.ItemDescription,
                                                LocationId = dedicatedLocation.Id,
                                                LocationDisplay = dedicatedLocation.DisplayName,
                                                LocationSize = (int)dedicatedLocation.Size,
                                                ImageUrl = itemMaster.ImageUrl,
                                                LocationName = dedicatedLocation.Name,
                                                Quantity = (decimal)(dedicatedLocation.Size == TabletDirector.Models.DatabaseModels.LocationSize.S1 ? itemMaster.RestockQuantity : itemMaster.RestockQuantityM),
                                                Zone = dedicatedLocation.Zone != null ? dedicatedLocation.Zone.Name : "",
                                                ZoneId = dedicatedLocation.ZoneId != null ? dedicatedLocation.ZoneId.Value : 0,
                                                PutawayZone = dedicatedLocation.PutawayZone != null ? dedicatedLocation.PutawayZone.Name : "",
                                                PickSequence = dedicatedLocation.PickSequence,
                                                QtyNotComplete = qty,
                                                Allocated = qty4,
                                                NotAllocated = qty3,
                                                UnknownAllocated = qty2,
                                                IsHomeLocation = false,
                                                IsDedicatedLocation = true,
                                                LocationType = (int)dedicatedLocation.LocType,
                                                CaseQuantity = itemMaster.CaseQuantity,
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // Each record at the dedicated location is checked on its
                                        // own. Several short records at the same location can each
                                        // add an entry.
                                        foreach (var dedicated in existingDedicated)
                                        {
                                            int minQty = 0;
                                            switch (dedicatedLocation.Size)
                                            {
                                                case LocationSize.S1:
                                                    minQty = itemMaster.MinSlotQuantity;
                                                    break;
                                                case LocationSize.S2:
                                                    minQty = itemMaster.MinSlotQuantityM;
                                                    break;
                                            }
                                            // Strictly below the minimum here, unlike the
                                            // inclusive home and pickable checks. For example,
                                            // with a minimum of 5, a dedicated quantity of 5 is
                                            // not listed and 4 is.
                                            if (dedicated.Quantity < minQty)
                                            {
                                                if (itemMaster.Inventories.Where(i => i.LocationId != dedicatedLocation.Id && !(i.Location.LocType == LocationType.Hold)).Sum(i => i.Quantity) > 0)
                                                {
                                                    ret.Add(new RestockLocation()
                                                    {
                                                        ItemNumber = itemMaster.ItemNumber,
                                                        ItemMasterId = itemMaster.Id,
                                                        ItemDescription = itemMaster.ItemDescription,
                                                        LocationId = dedicatedLocation.Id,
                                                        LocationDisplay = dedicatedLocation.DisplayName,
                                                        LocationSize = (int)dedicatedLocation.Size,
                                                        ImageUrl = itemMaster.ImageUrl,
                                                        LocationName = dedicatedLocation.Name,
                                                        Quantity = (decimal)(dedicatedLocation.Size == TabletDirector.Models.DatabaseModels.LocationSize.S1 ? itemMaster.RestockQuantity : itemMaster.RestockQuantityM),
                                                        Zone = dedicatedLocation.Zone != null ? dedicatedLocation.Zone.Name : "",
                                                        ZoneId = dedicatedLocation.ZoneId != null ? dedicatedLocation.ZoneId.Value : 0,
                                                        PutawayZone = dedicatedLocation.PutawayZone != null ? dedicatedLocation.PutawayZone.Name : "",
                                                        PickSequence = dedicatedLocation.PickSequence,
                                                        QtyNotComplete = qty,
                                                        Allocated = qty4,
                                                        NotAllocated = qty3,
                                                        UnknownAllocated = qty2,
                                                        IsHomeLocation = false,
                                                        IsDedicatedLocation = true,
                                                        LocationType = (int)dedicatedLocation.LocType,
                                                        CaseQuantity = itemMaster.CaseQuantity,
                                                    });
                                                }
                                               
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }



                    //Pickable Location Logic
                    foreach (var inv in invList)
                    {
                        var location = allLocations.First(l => l.Id == inv.LocationId);
                        // Skips a location that an earlier pass already listed for this item, so a
                        // home or dedicated slot is not added a second time. Only the location's
                        // EnableRestock flag is checked, not its type.
                        if (location.EnableRestock && !ret.Where(l => l.LocationId == inv.LocationId && l.ItemMasterId == itemMaster.Id).Any())
                        {
                            
                            
                            var invQty = inv.Quantity;
                            int qty4 = itemMaster.OrderDetails.Where(od => (od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.PickLocationId != null)).Sum(od => od.Quantity);
                            int minQty2 = 0;
                            switch (location.Size)
                            {
                                case LocationSize.S1:
                                    minQty2 = itemMaster.MinSlotQuantity;
                                    break;
                                case LocationSize.S2:
                                    minQty2 = itemMaster.MinSlotQuantityM;
                                    break;
                            }
                            // Same inclusive test as the home slot: at or below the size minimum,
                            // with 0 for sizes other than S1 and S2.
                            if (invQty <= minQty2)
                            {
                                //Check Backstock
                                if (itemMaster.Inventories.Where(i => concurrentNonHoldLocations.Contains(i.LocationId) && i.LocationId != inv.LocationId).Sum(i => i.Quantity) > 0)
                                {
                                    ret.Add(new RestockLocation()
                                    {
                                        ItemMasterId = itemMaster.Id,
                                        ItemNumber = itemMaster.ItemNumber,
                                        ItemDescription = itemMaster.ItemDescription,
                                        LocationId = inv.LocationId,
                                        LocationDisplay = location.DisplayName,
                                        LocationSize = (int)location.Size,
                                        ImageUrl = itemMaster.ImageUrl,
                                        LocationName = location.Name,
                                        Quantity = (decimal)(location.Size == TabletDirector.Models.DatabaseModels.LocationSize.S1 ? itemMaster.RestockQuantity : itemMaster.RestockQuantityM),
                                        Zone = location.Zone != null ? location.Zone.Name : "",
                                        ZoneId = location.ZoneId != null ? location.ZoneId.Value : 0,
                                        PickSequence = location.PickSequence,
                                        QtyNotComplete = qty,
                                        Allocated = qty4,
                                        NotAllocated = qty3,
                                        UnknownAllocated = qty2,
                                        PutawayZone = location.PutawayZone != null ? location.PutawayZone.Name : "",
                                        IsHomeLocation = false,
                                        IsDedicatedLocation = false,
                                        LocationType = (int)location.LocType,
                                        CaseQuantity = itemMaster.CaseQuantity,
                                    });
                                }
                            }
                        }
                    }
                }
                // Lowest PickSequence first. The placeholder location's int.MaxValue sequence
                // places any entry for it last.
                return ret.OrderBy(r => r.PickSequence).ToList();
            }
        }

        /// <summary>
        /// Zone-limited variant of GetRestockItems. Only stock at restock-enabled, non-hold
        /// locations whose ZoneId or PutawayZoneId equals zoneId is examined. The home location
        /// must be in that zone, and dedicated locations are not checked. Items are processed in
        /// parallel and the entries are gathered in the ConcurrentBag.
        /// </summary>
        public List<RestockLocation> GetRestockItems(int zoneId)
        {
            using (var _db = new DataContext(site.ConnectionString))
            {
                var ret = new ConcurrentBag<TabletDirector.Models.ServiceModels.RestockLocation>();

                var unknownId = GetDummyLocationId();

                var itemMasters = _db.ItemMasters
                    .Include(i => i.OrderDetails)
                    .Include(i => i.Inventories)
                    .Include(i => i.HomeLocation)
                    .Include(i => i.HomeLocation.Zone)
                    .Include(i => i.PutawayZone)
                    .Where(i => i.EnableRestock)
                    .Distinct()
                    .AsNoTracking()
                    .ToList();

                var allLocations = _db.Locations
                    .Include(i => i.Zone)
                    .Include(i => i.PutawayZone)
                    .AsNoTracking()
                    .ToList();

                // A location belongs to the zone when either its pick zone or its putaway zone
                // matches, so one location can belong to two zones.
                var restockLocations = allLocations
                    .Where(l => {
                        if (l.EnableRestock && l.LocType != LocationType.Hold)
                        {
                            if (l.PutawayZoneId == zoneId || l.ZoneId == zoneId)
                            {
                                return true;
                            }
                        }
                        return false;
                    })
                    .Select(l => l.Id).ToList();
                var nonHoldLocations = allLocations.Where(l => l.LocType != LocationType.Hold).Select(l => l.Id).ToList();

                var concurrentRestockLocations = new ConcurrentBag<int>(restockLocations);
                var concurrentNonHoldLocations = new ConcurrentBag<int>(nonHoldLocations);
                var concurrentAllLocations = new ConcurrentBag<Location>(allLocations);

                // Each item's body can run on a different thread at the same time. Entries reach
                // the shared ret bag, which is only ordered after all bodies finish.
                System.Threading.Tasks.Parallel.ForEach(itemMasters, itemMaster =>
                {
                    // Only inventory at in-zone restock locations is considered, so both the home
                    // lookup and the pickable pass see nothing outside the zone.
                    var invList = itemMaster.Inventories.Where(i => concurrentRestockLocations.Contains(i.LocationId)).ToList();
                    int qty = itemMaster.OrderDetails.Where(od => (od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed)).Sum(od => od.Quantity);
                    int qty2 = itemMaster.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.PickLocationId == unknownId).Sum(od => od.Quantity);
                    int qty3 = itemMaster.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && !od.PickLocationId.HasValue).Sum(od => od.Quantity);
                    //Home Location Logic
                    if (itemMaster.HomeLocationId.HasValue)
                    {
                        var homeLocation = allLocations.FirstOrDefault(l => l.Id == itemMaster.HomeLocationId);
                        if (homeLocation != null && 
                            (homeLocation.PutawayZoneId == zoneId || homeLocation.ZoneId == zoneId) && 
                            homeLocation.EnableRestock)
                        {
                            int qty4 = itemMaster.OrderDetails.Where(od => (od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.PickLocationId != null)).Sum(od => od.Quantity);
                            //Home Location
                            var homeLoc = invList.FirstOrDefault(l => l.LocationId == itemMaster.HomeLocationId);
                            if (homeLoc != null)
                            {

                                var homeStockQty = homeLoc.Quantity;
                                // Back stock here is still counted across all non-hold locations,
                                // inside or outside the zone.
                                var backStockQty = itemMaster.Inventories.Where(i => i.LocationId != homeLoc.LocationId && concurrentNonHoldLocations.Contains(i.LocationId)).Sum(i => i.Quantity);
                                int minQty = 0;
                                switch (homeLocation.Size)
                                {
                                    case LocationSize.S1:
                                        minQty = itemMaster.MinSlotQuantity;
                                        break;
                                    case LocationSize.S2:
                                        minQty = itemMaster.MinSlotQuantityM;
                                        break;
                                }
                                if (homeStockQty <= minQty && backStockQty > 0)
                                {
                                    ret.Add(new RestockLocation()
                                    {
                                        ItemNumber = itemMaster.ItemNumber,
                                        ItemMasterId = itemMaster.Id,
                                        ItemDescription = itemMaster.ItemDescription,
                                        LocationId = itemMaster.HomeLocationId.Value,
                                        LocationDisplay = itemMaster.HomeLocation.DisplayName,
                                        ImageUrl = itemMaster.ImageUrl,
                                        LocationName = itemMaster.HomeLocation.Name,
                                        Quantity = (decimal)(homeLocation.Size == TabletDirector.Models.DatabaseModels.LocationSize.S1 ? itemMaster.RestockQuantity : itemMaster.RestockQuantityM),
                                        Zone = itemMaster.HomeLocation.Zone != null ? itemMaster.HomeLocation.Zone.Name : "",
                                        ZoneId = itemMaster.HomeLocation.ZoneId != null ? itemMaster.HomeLocation.ZoneId.Value : 0,
                                        PutawayZone = homeLocation.PutawayZone != null ? homeLocation.PutawayZone.Name : "",
                                        PickSequence = itemMaster.HomeLocation.PickSequence,
                                        QtyNotComplete = qty,
                                        Allocated = qty4,
                                        NotAllocated = qty3,
                                        UnknownAllocated = qty2,
                                        IsHomeLocation = true,
                                    });
                                }

                            }
                            else
                            {
                                // With no stock at the home slot, the item is listed when it has
                                // any record at another in-zone restock location. The unfiltered
                                // overload instead checks for non-hold stock anywhere.
                                if (invList.Count > 0)
                                {
                                    ret.Add(new RestockLocation()
                                    {
                                        ItemNumber = itemMaster.ItemNumber,
                                        ItemMasterId = itemMaster.Id,
                                        ItemDescription = itemMaster.ItemDescription,
                                        LocationId = itemMaster.HomeLocationId.Value,
                                        LocationDisplay = itemMaster.HomeLocation.DisplayName,
                                        ImageUrl = itemMaster.ImageUrl,
                                        LocationName = itemMaster.HomeLocation.Name,
                                        Quantity = (decimal)(homeLocation.Size == TabletDirector.Models.DatabaseModels.LocationSize.S1 ? itemMaster.RestockQuantity : itemMaster.RestockQuantityM),
                                        Zone = itemMaster.HomeLocation.Zone != null ? itemMaster.HomeLocation.Zone.Name : "",
                                        ZoneId = itemMaster.HomeLocation.ZoneId != null ? itemMaster.HomeLocation.ZoneId.Value : 0,
                                        PutawayZone = homeLocation.PutawayZone != null ? homeLocation.PutawayZone.Name : "",
                                        PickSequence = itemMaster.HomeLocation.PickSequence,
                                        QtyNotComplete = qty,
                                        Allocated = qty4,
                                        NotAllocated = qty3,
                                        UnknownAllocated = qty2,
                                        IsHomeLocation = true,
                                    });
                                }
                            }
                        }
                    }

                    //Pickable Location Logic
                    foreach (var inv in invList)
                    {
                        var location = allLocations.First(l => l.Id == inv.LocationId);
                        if (location.EnableRestock && !ret.Where(l => l.LocationId == inv.LocationId && l.ItemMasterId == itemMaster.Id).Any())
                        {
                            var invQty = inv.Quantity;
                            int qty4 = itemMaster.OrderDetails.Where(od => (od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.PickLocationId != null)).Sum(od => od.Quantity);
                            int minQty2 = 0;
                            switch (location.Size)
                            {
                                case LocationSize.S1:
                                    minQty2 = itemMaster.MinSlotQuantity;
                                    break;
                                case LocationSize.S2:
                                    minQty2 = itemMaster.MinSlotQuantityM;
                                    break;
                            }
                            // Inclusive minimum test by slot size, as in the unfiltered overload.
                            // The backstock check below again spans all non-hold locations.
                            if (invQty <= minQty2)
                            {
                                //Check Backstock
                                if (itemMaster.Inventories.Where(i => concurrentNonHoldLocations.Contains(i.LocationId) && i.LocationId != inv.LocationId).Sum(i => i.Quantity) > 0)
                                {
                                    ret.Add(new RestockLocation()
                                    {
                                        ItemMasterId = itemMaster.Id,
                                        ItemNumber = itemMaster.ItemNumber,
                                        ItemDescription = itemMaster.ItemDescription,
                                        LocationId = inv.LocationId,
                                        LocationDisplay = location.DisplayName,
                                        ImageUrl = itemMaster.ImageUrl,
                                        LocationName = location.Name,
                                        Quantity = (decimal)(location.Size == TabletDirector.Models.DatabaseModels.LocationSize.S1 ? itemMaster.RestockQuantity : itemMaster.RestockQuantityM),
                                        Zone = location.Zone != null ? location.Zone.Name : "",
                                        ZoneId = location.ZoneId != null ? location.ZoneId.Value : 0,
                                        PickSequence = location.PickSequence,
                                        QtyNotComplete = qty,
                                        Allocated = qty4,
                                        NotAllocated = qty3,
                                        UnknownAllocated = qty2,
                                        PutawayZone = location.PutawayZone != null ? location.PutawayZone.Name : "",
                                        CaseQuantity = itemMaster.CaseQuantity,
                                    });
                                }
                            }
                        }
                    }
                }
                );
                return ret.OrderBy(r => r.PickSequence).ToList();
            }
        }
        /// <summary>
        /// Queues one Replenishment task for a slot after a removal. All of these must hold: the
        /// algorithm is Location; item and location both have restock enabled; the item has
        /// inventory at some other location of any type; the slot's quantity is at or below its
        /// size minimum; and no Replenishment record exists yet for the pair. For example, an S1
        /// slot with minimum 5 and snapshot quantity 3 queues RestockQuantity. It opens its own
        /// context so the removal threads can call it.
        /// </summary>
        public void AddRestockQueueRecord(Inventory inventory)
        {
            if (Settings.ReplenishmentAlgorithm == ReplenishmentAlgorithm.Location && 
                inventory.ItemMaster.EnableRestock && 
                inventory.Location.EnableRestock)
            {
                using (var db = new DataContext(site.ConnectionString))
                {
                    bool processReplenishmentRecord = false;
                    // Checks that some other location holds any record of the item, whether hold
                    // or not and whatever its quantity, so there is a source for the
                    // replenishment.
                    if (db.Inventories.Any(i => i.ItemMasterId == inventory.ItemMasterId && i.LocationId != inventory.LocationId))
                    {

                        // Only S1 and S2 slots can be queued. Any other size leaves
                        // processReplenishmentRecord false.
                        switch (inventory.Location.Size)
                        {
                            case LocationSize.S1:
                                if (inventory.Quantity <= inventory.ItemMaster.MinSlotQuantity)
                                {
                                    processReplenishmentRecord = true;
                                }
                                break;
                            case LocationSize.S2:
                                if (inventory.Quantity <= inventory.ItemMaster.MinSlotQuantityM)
                                {
                                    processReplenishmentRecord = true;
                                }
                                break;
                        }

                        if (processReplenishmentRecord)
                        {
                            // The duplicate check ignores Status and State, so an existing
                            // Replenishment record for the pair blocks a new one at any stage of
                            // progress.
                            if (!db.QueueRecords.Any(q => (q.LocationId == inventory.LocationId &&
                                                     q.ItemMasterId == inventory.ItemMasterId &&
                                                     q.Operation == QueueOperation.Replenishment)))
                            {
                                var queRecord = new Queue();
                                queRecord.LocationId = inventory.LocationId;
                                queRecord.ItemMasterId = inventory.ItemMasterId;
                                queRecord.Operation = QueueOperation.Replenishment;
                                queRecord.Status = QueueStatus.Available;

                                // The queued amount is RestockQuantityM for an S2 slot and
                                // RestockQuantity otherwise.
                                queRecord.Qty = inventory.Location.Size == LocationSize.S2 ? inventory.ItemMaster.RestockQuantityM : inventory.ItemMaster.RestockQuantity;

                                queRecord.State = QueueRecordState.NotStarted;
                                // Both timestamps use server local time without the Settings
                                // conversion applied elsewhere.
                                queRecord.RecordDateTime = DateTime.Now;
                                queRecord.ModifiedDateTime = DateTime.Now;
                                queRecord.UOM = UOM.Each;

                                db.QueueRecords.Add(queRecord);
                                db.SaveChanges();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one zone-level restock line per item with a replenishment zone. The item's
        /// non-hold stock inside that zone must be below the minimum for the zone's
        /// ReplenishmentSize, and non-hold stock must exist outside it. The database query already
        /// requires restock enabled, a restock quantity above 0, and a positive record somewhere.
        /// The list is ordered by description.
        /// </summary>
        public List<RestockLocation> GetZoneReplenishment()
        {
            using (var _db = new DataContext(site.ConnectionString))
            {
                var ret = new List<RestockLocation>();

                var itemMasters = _db.ItemMasters
                    .Include(i => i.Inventories)
                    .Include(i => i.ReplenishmentZone)
                    .Where(i => i.Inventories.Any(inv => inv.Quantity > 0) && i.EnableRestock && (i.RestockQuantity > 0 || i.RestockQuantityM > 0))
                    .Where(i => (i.ReplenishmentZoneId != null))
                    .OrderBy(i => i.ItemDescription)
                    .ToList();

                foreach (var item in itemMasters)
                {
                    if (item.EnableRestock && item.ReplenishmentZone != null && item.ReplenishmentZone.EnableReplenishment)
                    {
                        // Counts stock at non-hold locations whose pick zone or putaway zone is
                        // the item's replenishment zone.
                        var zoneQty = (item.Inventories.Where(i =>
                               ((i.Location.ZoneId == item.ReplenishmentZoneId) ||
                                (i.Location.PutawayZoneId == item.ReplenishmentZoneId)) &&
                                (i.Location.LocType != LocationType.Hold)).Sum(i => i.Quantity));
                        // Stock outside the zone must be at non-hold locations whose pick zone and
                        // putaway zone both differ from the replenishment zone. Without such stock
                        // nothing is listed.
                        if (item.Inventories.Where(i =>
                               ((i.Location.ZoneId != item.ReplenishmentZoneId) &&
                                (i.Location.PutawayZoneId != item.ReplenishmentZoneId)) &&
                                (i.Location.LocType != LocationType.Hold)).Sum(i => i.Quantity) > 0)
                        {
                            var rl = new RestockLocation()
                            {
                                ItemNumber = item.ItemNumber,
                                ItemDescription = item.ItemDescription,
                                Allocated = item.OrderDetails.Where(d => d.PickLocationId != null).Sum(d => d.Quantity),
                                CaseQuantity = (decimal)(item.CaseQuantity != null ? item.CaseQuantity : 0),
                                ImageUrl = item.ImageUrl,
                                ItemMasterId = item.Id,
                                LocationSize = (int)item.ReplenishmentZone.ReplenishmentSize,
                                NotAllocated = item.OrderDetails.Where(d => d.PickLocationId == null).Sum(d => d.Quantity),
                                UOM = UOM.Each.ToUOMString(),
                                Zone = item.ReplenishmentZone.Name,
                                ZoneId = item.ReplenishmentZone.Id,
                                PutawayZone = item.PutawayZone != null ? item.PutawayZone.Name : "",
                            };
                            // The zone's ReplenishmentSize picks both the minimum and the amount.
                            // For example, S1 with MinSlotQuantity 10, zone stock 4 and stock
                            // outside gives a line of RestockQuantity. A size is either S1 or S2,
                            // so a line is added at most once.
                            if (item.ReplenishmentZone.ReplenishmentSize == LocationSize.S1 && zoneQty < item.MinSlotQuantity)
                            {
                                rl.Quantity = item.RestockQuantity;
                                ret.Add(rl);

                            }
                            if (item.ReplenishmentZone.ReplenishmentSize == LocationSize.S2 && zoneQty < item.MinSlotQuantityM)
                            {

                                rl.Quantity = item.RestockQuantityM;
                                ret.Add(rl);

                            }
                        }
                    }
                }
                return ret;

            }
        }

        /// <summary>
        /// Single-item form of GetZoneReplenishment for itemId. It returns an empty list when the
        /// item is missing or does not qualify. Unlike the list form, zone stock here includes hold
        /// locations. It also does not require a positive record or a restock quantity above 0.
        /// </summary>
        public List<RestockLocation> GetZoneReplenishment(int itemId)
        {
            var ret = new List<RestockLocation>();
            using (var _db = new DataContext(site.ConnectionString))
            {
                var item = _db.ItemMasters
                    .Include(i => i.Inventories)
                    .Include(i => i.ReplenishmentZone)
                    .FirstOrDefault(i => i.Id == itemId);
                if (item == null) return ret;
                if (item.EnableRestock && item.ReplenishmentZone != null && item.ReplenishmentZone.EnableReplenishment)
                {
                    // Zone stock sums every record whose location's pick zone or putaway zone
                    // matches, with no location-type filter.
                    var zoneQty = (item.Inventories.Where(i =>
                           ((i.Location.ZoneId == item.ReplenishmentZoneId) ||
                            (i.Location.PutawayZoneId == item.ReplenishmentZoneId))).Sum(i => i.Quantity));
                    // A location counts as outside when neither its ZoneId nor its PutawayZoneId
                    // matches the replenishment zone. Hold locations are included.
                    if (item.Inventories.Where(i =>
                           ((i.Location.ZoneId != item.ReplenishmentZoneId) &&
                            (i.Location.PutawayZoneId != item.ReplenishmentZoneId))).Sum(i => i.Quantity) > 0)
                    {
                        var rl = new RestockLocation()
                        {
                            ItemNumber = item.ItemNumber,
                            ItemDescription = item.ItemDescription,
                            Allocated = item.OrderDetails.Where(d => d.PickLocationId != null).Sum(d => d.Quantity),
                            CaseQuantity = item.CaseQuantity,
                            ImageUrl = item.ImageUrl,
                            ItemMasterId = item.Id,
                            LocationSize = (int)item.ReplenishmentZone.ReplenishmentSize,
                            NotAllocated = item.OrderDetails.Where(d => d.PickLocationId == null).Sum(d => d.Quantity),
                            UOM = UOM.Each.ToUOMString(),
                            Zone = item.ReplenishmentZone.Name,
                            ZoneId = item.ReplenishmentZone.Id,
                            PutawayZone = item.PutawayZone != null ? item.PutawayZone.Name : "",
                        };
                        // Uses the same size rules as the list form: S1 compares with
                        // MinSlotQuantity, S2 with MinSlotQuantityM, and the matching restock
                        // quantity is used.
                        if (item.ReplenishmentZone.ReplenishmentSize == LocationSize.S1 && zoneQty < item.MinSlotQuantity)
                        {
                            rl.Quantity = item.RestockQuantity;
                            ret.Add(rl);

                        }
                        if (item.ReplenishmentZone.ReplenishmentSize == LocationSize.S2 && zoneQty < item.MinSlotQuantityM)
                        {

                            rl.Quantity = item.RestockQuantityM;
                            ret.Add(rl);

                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Demand-based variant of GetZoneReplenishment. An item qualifies when its demand from
        /// order lines not yet Complete is at least its non-hold stock inside the replenishment
        /// zone. Non-hold stock must also exist outside the zone, and zone stock must be below the
        /// size minimum. An exception while handling one item is logged and the loop moves on to
        /// the next.
        /// </summary>
        public List<RestockLocation> GetZoneReplenishmentWithSoftAllocation()
        {
            using (var _db = new DataContext(site.ConnectionString))
            {
                var ret = new List<RestockLocation>();


                var itemMasters = _db.ItemMasters
                    .Include(i => i.Inventories)
                    .Include(i => i.ReplenishmentZone)
                    .Where(i => i.Inventories.Any(inv => inv.Quantity > 0) && i.EnableRestock && (i.RestockQuantity > 0 || i.RestockQuantityM > 0))
                    .Where(i => (i.ReplenishmentZoneId != null))
                    .OrderBy(i => i.ItemDescription)
                    .ToList();

                foreach (var item in itemMasters)
                {
                    try
                    {
                        if (item.EnableRestock && item.ReplenishmentZone != null && item.ReplenishmentZone.EnableReplenishment)
                        {
                            var itemIds = item.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete).ToList();
                            // With MultipleUOM, Case lines are multiplied by CaseQuantity (0 when
                            // null) and Each lines are added as they are. For example, 2 cases of
                            // 12 plus 5 each gives 29. Packed lines count as demand here, and
                            // lines in other units are left out. Without MultipleUOM the raw
                            // quantities are summed.
                            var allocated = Settings.MultipleUOM ? (itemIds.Where(d => d.UnitOfMeasure == UOM.Case).Sum(d => d.Quantity) * (item.CaseQuantity ?? 0) + itemIds.Where(d => d.UnitOfMeasure == UOM.Each).Sum(d => d.Quantity)) : (itemIds.Sum(d => d.Quantity));
                            var invQty = item.Inventories.Where(it =>
                               ((it.Location.ZoneId == item.ReplenishmentZoneId) ||
                                (it.Location.PutawayZoneId == item.ReplenishmentZoneId)) &&
                                (it.Location.LocType != LocationType.Hold)).Sum(it => it.Quantity);
                            // Demand at or above zone stock makes the item a candidate. For
                            // example, demand 29 against zone stock 20 passes, and the size
                            // minimum below then decides whether a line is added.
                            if (allocated >= invQty)
                            {
                                if (item.Inventories.Where(it =>
                                   !((it.Location.ZoneId == item.ReplenishmentZoneId) ||
                                    (it.Location.PutawayZoneId == item.ReplenishmentZoneId)) &&
                                    (it.Location.LocType != LocationType.Hold)).Sum(it => it.Quantity) > 0)
                                {
                                    var rl = new RestockLocation()
                                    {
                                        ItemNumber = item.ItemNumber,
                                        ItemDescription = item.ItemDescription,
                                        Allocated = item.OrderDetails.Where(d => d.PickLocationId != null).Sum(d => d.Quantity),
                                        CaseQuantity = (decimal)(item.CaseQuantity != null ? item.CaseQuantity : 0),
                                        ImageUrl = item.ImageUrl,
                                        ItemMasterId = item.Id,
                                        LocationSize = (int)item.ReplenishmentZone.ReplenishmentSize,
                                        NotAllocated = item.OrderDetails.Where(d => d.PickLocationId == null).Sum(d => d.Quantity),
                                        UOM = UOM.Each.ToUOMString(),
                                        Zone = item.ReplenishmentZone.Name,
                                        ZoneId = item.ReplenishmentZone.Id,
                                        PutawayZone = item.PutawayZone != null ? item.PutawayZone.Name : "",
                                    };
                                    if (item.ReplenishmentZone.ReplenishmentSize == LocationSize.S1 && invQty < item.MinSlotQuantity)
                                    {
                                        rl.Quantity = item.RestockQuantity;
                                        ret.Add(rl);

                                    }
                                    if (item.ReplenishmentZone.ReplenishmentSize == LocationSize.S2 && invQty < item.MinSlotQuantityM)
                                    {

                                        rl.Quantity = item.RestockQuantityM;
                                        ret.Add(rl);

                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.ErrorException("Not sure...", e);
                    }

                }
                return ret;
            }
        }

        /// <summary>
        /// Demand-based replenishment limited to orders shipping in a window. Items come from Open
        /// or InProcess lines on orders that are not Complete and whose ShipDateTime is null or
        /// between start and end, both ends included. Each qualifying item gets a line for its
        /// shortfall, demand minus non-hold zone stock, when stock outside the zone exists. No size
        /// minimum is applied.
        /// </summary>
        public List<RestockLocation> GetZoneReplenishmentWithSoftAllocation(DateTime start, DateTime end)
        {
            using (var _db = new DataContext(site.ConnectionString))
            {
                var ret = new List<RestockLocation>();

                // The order filter runs in the database. After the first ToList, the line-status
                // filter, Distinct and the restock and zone checks run in memory on the loaded
                // objects.
                var itemsOnOrders = _db.OrderHeaders
                    .Where(o => o.OrderStatus != OrderStatus.Complete && (o.ShipDateTime == null || (o.ShipDateTime >= start && o.ShipDateTime <= end)))
                    .SelectMany(o => o.OrderDetails)
                    .ToList()
                    .Where(d => (d.Status == OrderDetailStatus.Open || d.Status == OrderDetailStatus.InProcess))
                    .Select(d => d.ItemMaster)
                    .Distinct()
                    .ToList()
                    .Where(i => i.EnableRestock && i.ReplenishmentZoneId != null)
                    .ToList();

                // The batch count is derived from every item on orders, matching the paging
                // below. For example, 1200 such items gives
                // 1200 / 500 + 1 = 3 batches of up to 500.
                int num = (itemsOnOrders.Count / 500) + 1;


                for (int index = 0; index < num; index++)
                {
                    // Each pass sorts the full list by description and takes the next 500, so
                    // batches follow description order.
                    var itemMasters = itemsOnOrders
                    .OrderBy(i => i.ItemDescription)
                    .Skip(index * 500)
                    .Take(500)
                    .ToList();



                    foreach (var item in itemMasters)
                    {
                        try
                        {
                            if (item.ReplenishmentZone != null &&
                                item.ReplenishmentZone.EnableReplenishment)
                            {
                                // Only Open and InProcess lines count as demand. The date filter
                                // is applied again per line through each line's OrderHeader.
                                var itemIds = item.OrderDetails.Where(d =>
                                    (d.Status == OrderDetailStatus.Open || d.Status == OrderDetailStatus.InProcess))
                                    .ToList();
                                var allocated = 0;
                                var inRange = itemIds.Where(d =>
                                    d.OrderHeader.ShipDateTime == null ||
                                    (d.OrderHeader.ShipDateTime >= start && d.OrderHeader.ShipDateTime <= end));
                                if (Settings.MultipleUOM)
                                {
                                    // With MultipleUOM and no CaseQuantity, allocated stays 0. The
                                    // shortfall test below then fails, so the item produces no
                                    // line.
                                    if (item.CaseQuantity.HasValue)
                                    {
                                        allocated = inRange.Where(d => d.UnitOfMeasure == UOM.Case).Sum(d => d.Quantity)*
                                                    item.CaseQuantity.Value +
                                                    inRange.Where(d => d.UnitOfMeasure == UOM.Each).Sum(d => d.Quantity);
                                    }
                                }
                                else
                                {
                                    allocated = inRange.Sum(d => d.Quantity);
                                }
                                var invQty = item.Inventories.Where(it =>
                                    ((it.Location.ZoneId == item.ReplenishmentZoneId) ||
                                     (it.Location.PutawayZoneId == item.ReplenishmentZoneId)) &&
                                    (it.Location.LocType != LocationType.Hold)).Sum(it => it.Quantity);
                                if (allocated >= invQty)
                                {
                                    if (item.Inventories.Where(it =>
                                        !((it.Location.ZoneId == item.ReplenishmentZoneId) ||
                                          (it.Location.PutawayZoneId == item.ReplenishmentZoneId)) &&
                                        (it.Location.LocType != LocationType.Hold)).Sum(it => it.Quantity) > 0)
                                    {
                                        var rl = new RestockLocation()
                                        {
                                            ItemNumber = item.ItemNumber,
                                            ItemDescription = item.ItemDescription,
                                            Allocated =
                                                item.OrderDetails.Where(d => d.PickLocationId != null)
                                                    .Sum(d => d.Quantity),
                                            CaseQuantity = item.CaseQuantity,
                                            ImageUrl = item.ImageUrl,
                                            ItemMasterId = item.Id,
                                            LocationSize = (int) item.ReplenishmentZone.ReplenishmentSize,
                                            NotAllocated =
                                                item.OrderDetails.Where(d => d.PickLocationId == null)
                                                    .Sum(d => d.Quantity),
                                            UOM = UOM.Each.ToUOMString(),
                                            Zone = item.ReplenishmentZone.Name,
                                            ZoneId = item.ReplenishmentZone.Id,
                                            PutawayZone = item.PutawayZone != null ? item.PutawayZone.Name : "",
                                        };
                                        // Equal demand and stock pass the earlier check but are
                                        // excluded here. For example, demand 29 and zone stock 20
                                        // give a Quantity of 9, while 20 and 20 add nothing.
                                        if (invQty < allocated)
                                        {
                                            rl.Quantity = (decimal) (allocated - invQty);
                                            ret.Add(rl);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.ErrorException("Not sure...", e);
                        }

                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns the Id of the placeholder location, inserting it on first use through the shared
        /// Db. A new one gets PickSequence int.MaxValue, so it sorts after every other location.
        /// The save that assigns its Id also commits anything else pending on Db.
        /// </summary>
        private int GetDummyLocationId()
        {
            var location = Db.Locations.FirstOrDefault(l => l.Name == DummylocationName);
            if (location == null)
            {
                location = new Location()
                {
                    Name = DummylocationName,
                    DisplayName = DummylocationName,
                    PickSequence = int.MaxValue,
                };
                Db.Locations.Add(location);
                Db.SaveChanges();
            }
            return location.Id;
        }
    }
}
