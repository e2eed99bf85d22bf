/*
 * Exposes Web API endpoints that add, remove, clear and query stock per item and location, and
 * that report available quantity after subtracting open order commitments. The constructor
 * resolves the site for the request's host, opens a DataContext on that site's connection string
 * and reads the first AppSettings row. Every action then works against that context and those
 * settings. The write actions resolve the location and item, hand the stock change to the injected
 * inventory service, and then start a background thread that writes a HistoryLog row through its
 * own context. The read actions either sum quantities in memory or ask the service, and wrap the
 * result in a response object carrying an error code and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ImportModels;
using TabletDirector.Controllers;
using System.Data.Entity;
using System.Configuration;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
    public class InventoryApiController: ApiController
    {
        /// <summary>
        /// Context opened in the constructor on the resolved site's connection string; every action
        /// except InventoryReport queries through it.
        /// </summary>
        private DataContext db { get; set; }
        private ILoggerService Logger { get; set; }
        private IInventoryService InventoryService { get; set; }

        /// <summary>
        /// Site resolved from the request host. Its connection string is also what the background
        /// history threads and InventoryReport use to open their own contexts.
        /// </summary>
        private Site Site { get; set; }
        /// <summary>
        /// First AppSettings row of the site database, read once per controller instance. It
        /// supplies the time zone for history timestamps and the MultipleUOM switch that adds case
        /// commitments to allocation.
        /// </summary>
        private AppSettings Settings { get; set; }

        public InventoryApiController(ILoggerService logService, DataContext _db, IInventoryService invService)
        {
            Logger = logService;

            // The host of the current request decides which site's database this controller
            // serves, so construction needs an active HttpContext.
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;
            using (MasterDataContext mdb = new MasterDataContext())
            {
                // With more than one site registered, the host must equal a site's HostName
                // exactly. With a single site, that site is used whatever the host is.
                if (mdb.Sites.Count() > 1)
                {
                    Site = mdb.Sites.FirstOrDefault(s => s.HostName == hostName);
                    if (Site == null)
                    {
                        // An unknown host ends the request with status 500, the message in the
                        // status description and no body. The constructor then returns before any
                        // context or settings are set up.
                        System.Web.HttpContext.Current.Response.StatusCode = 500;
                        System.Web.HttpContext.Current.Response.StatusDescription = $"This site [{hostName}] is not yet setup.  Contact your support administrator.";
                        System.Web.HttpContext.Current.Response.SuppressContent = true;
                        System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                        return;
                    }
                }
                else
                {
                    Site = mdb.Sites.FirstOrDefault();
                }
            }

            // A standalone site takes its connection string from the DataContext entry in the
            // application config. This replaces the value on the in-memory Site object, which the
            // background threads read later.
            if (Site.IsStandalone)
            {
                Site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            db = new DataContext(Site.ConnectionString);

            // First throws when the AppSettings table is empty, so a site database needs at least
            // one settings row.
            Settings = db.AppSettings.First();

            InventoryService = invService;
        }

        [HttpPost]
        public ImportResponse AddInventory(ImportInventory inv)
        {
            // A missing body binds to null; it is rejected before the database is touched.
            if (inv == null)
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = "Passed null data"
                };
            }

            // The location may be given by either its Name or its DisplayName. If several rows
            // match, the first one returned wins.
            var loc = db.Locations.Where(l => l.Name == inv.Location || l.DisplayName == inv.Location).FirstOrDefault();

            if (loc == null)
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = $"Location [{inv.Location}] not found."
                };
            }

            var itm = db.ItemMasters.Where(i => i.ItemNumber == inv.ItemNumber).FirstOrDefault();

            if (itm == null)
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = $"Item [{inv.ItemNumber}] not found."
                };
            }

            // Quantity is checked after both lookups, so a request with an unknown location and a
            // zero quantity reports the location error.
            if (inv.Quantity <= 0)
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = "Cannot add 0 or negative quantity"
                };
            }
            

            // The stock change is made synchronously; only the history record below is deferred.
            InventoryService.AddInventory(loc.Id, itm.Id, inv.Quantity, null, inv.ProductionDate);

            // The history write runs on a new thread that is never joined, so the response does
            // not wait for it. The closure captures inv, loc, itm and the controller's Settings.
            // Any exception, including an unknown time zone id, is only traced and never reaches
            // the caller.
            ThreadStart newThreadStart = new ThreadStart(() => {
                try
                {

                    // A fresh context is opened on the thread, so the log write does not share the
                    // controller's db with the request thread.
                    using (var newDb = new DataContext(Site.ConnectionString))
                    {
                        var hLog = new HistoryLog
                        {
                            Type = HistoryLogRecordType.ApiInventoryAdd,
                            Qty1 = inv.Quantity.ToString(),
                            Notes = inv.Notes,
                            Location1 = loc.Name,
                            ItemNumber = itm.ItemNumber,
                            Device = "API",
                            User = "API",
                            UOM = UOM.Each.ToUOMString(),
                            ItemDescription = itm.ItemDescription,
                            RecordDateTime = ConvertToTimeZone(DateTime.Now)
                        };

                        newDb.HistoryLogs.Add(hLog);
                        newDb.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });

            Thread updateHistoryThread = new Thread(newThreadStart);
            updateHistoryThread.Start();

            // SUCCESS is returned once the service call finishes, even if the history row later
            // fails to save.
            return new ImportResponse
            {
                ErrorCode = (int)ImportResponseType.OK,
                Message = "SUCCESS"
            };
        }

        /// <summary>
        /// DateTime.Now has Local kind, so ConvertTime treats the input as server local time and
        /// shifts it into the zone named by Settings.TimeZone; FindSystemTimeZoneById throws for an
        /// unknown id. For example, a server on UTC at 14:00 with a zone at UTC-5 yields 09:00.
        /// </summary>
        private DateTime ConvertToTimeZone(DateTime dateTime)
        {
            return TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById(Settings.TimeZone));
        }

        [HttpPost]
        public ImportResponse AddMultipleInventories(List<ImportInventory> invs)
        {
            if (invs == null)
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = "Passed null data"
                };
            }

            // Messages are kept distinct: every record is still processed, but an identical
            // failure is listed only once.
            List<string> errMessages = new List<string>();

            // Each record goes through AddInventory on its own. Records that succeed stay
            // committed even when a later record fails, and each success starts its own history
            // thread.
            foreach (var i in invs)
            {
                var resp = AddInventory(i);
                if(resp.ErrorCode != (int)ImportResponseType.OK && !errMessages.Contains(resp.Message))
                {
                    errMessages.Add(resp.Message);
                }
            }

            if(errMessages.Count() > 0)
            {
                // The first figure counts distinct messages, not failed records. For example, two
                // of five records naming the same missing location X give one message, so the text
                // reads 1/5.
                string message = $"Errors occurred on {errMessages.Count()}/{invs.Count()} inventory records.  Errors: {string.Join("|", errMessages)}";
                return ImportResponse.Error(message);
            }

            return ImportResponse.Success("Successfully imported {0} inventory records", invs.Count());
        }

        [HttpPost]
        public ImportResponse DeleteInventory(ImportInventory inv)
        {
            // The location and item resolve the same way as in AddInventory.
            var loc = db.Locations.Where(l => l.Name == inv.Location || l.DisplayName == inv.Location).FirstOrDefault();

            if (loc == null)
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = $"Location [{inv.Location}] not found."
                };
            }

            var itm = db.ItemMasters.Where(i => i.ItemNumber == inv.ItemNumber).FirstOrDefault();

            if (itm == null)
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = $"Item [{inv.ItemNumber}] not found."
                };
            }

            if (inv.Quantity <= 0)
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = "Cannot delete 0 or negative quantity"
                };
            }
            
            // A false result from the service ends the action with an error before any history row
            // is queued.
            if(!InventoryService.DeleteInventory(loc.Id, itm.Id, inv.Quantity, false))
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = "Could not delete.  There may not have been enough quantity."
                };
            }

            // Logged as ApiInventoryRemoved with the requested quantity, on a separate thread and
            // context, as in AddInventory.
            ThreadStart newThreadStart = new ThreadStart(() => {
                try
                {

                    using (var newDb = new DataContext(Site.ConnectionString))
                    {
                        var hLog = new HistoryLog
                        {
                            Type = HistoryLogRecordType.ApiInventoryRemoved,
                            Qty1 = inv.Quantity.ToString(),
                            Notes = inv.Notes,
                            Location1 = loc.Name,
                            Device = "API",
                            User = "API",
                            UOM = UOM.Each.ToUOMString(),
                            ItemNumber = itm.ItemNumber,
                            ItemDescription = itm.ItemDescription,
                            RecordDateTime = ConvertToTimeZone(DateTime.Now)
                        };

                        newDb.HistoryLogs.Add(hLog);
                        newDb.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });

            Thread updateHistoryThread = new Thread(newThreadStart);
            updateHistoryThread.Start();

            return new ImportResponse
            {
                ErrorCode = (int)ImportResponseType.OK,
                Message = "SUCCESS"
            };
        }

        [HttpPost]
        public ImportResponse DeleteAllInventory()
        {
            // Stock for every item and location is removed through a single service call, and no
            // history row is written for this action.
            if (!InventoryService.DeleteAllInventory())
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = "Could not delete all inventory."
                };
            }

            return new ImportResponse
            {
                ErrorCode = (int)ImportResponseType.OK,
                Message = "SUCCESS"
            };
        }

        [HttpPost]
        public ImportResponse ClearInventory(ImportInventoryItemLocation inv)
        {
            var loc = db.Locations.Where(l => l.Name == inv.Location || l.DisplayName == inv.Location).FirstOrDefault();

            if (loc == null)
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = $"Location [{inv.Location}] not found."
                };
            }

            var itm = db.ItemMasters.Where(i => i.ItemNumber == inv.ItemNumber).FirstOrDefault();

            if (itm == null)
            {
                return new ImportResponse
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = $"Item [{inv.ItemNumber}] not found."
                };
            }

            // The service gets only the location and item ids, so the history row below has no
            // Qty1 and reuses the ApiInventoryRemoved type.
            InventoryService.ClearInventory(loc.Id, itm.Id);
            
            ThreadStart newThreadStart = new ThreadStart(() => {
                try
                {
                
                    using (var newDb = new DataContext(Site.ConnectionString))
                    {
                        var hLog = new HistoryLog
                        {
                            Type = HistoryLogRecordType.ApiInventoryRemoved,
                            Notes = inv.Notes,
                            Location1 = loc.Name,
                            ItemNumber = itm.ItemNumber,
                            Device = "API",
                            User = "API",
                            UOM = UOM.Each.ToUOMString(),
                            ItemDescription = itm.ItemDescription,
                            RecordDateTime = ConvertToTimeZone(DateTime.Now)
                        };

                        newDb.HistoryLogs.Add(hLog);
                        newDb.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });

            Thread updateHistoryThread = new Thread(newThreadStart);
            updateHistoryThread.Start();

            return new ImportResponse
            {
                ErrorCode = (int)ImportResponseType.OK,
                Message = "SUCCESS"
            };
        }

        [HttpPost]
        public ImportInventoryQuantityResult GetInventoryQuantity(ImportInventoryItemLocation inv)
        {
            // Resolves the location and item as the write actions do, and returns the service's
            // quantity for that one pairing.
            var loc = db.Locations.Where(l => l.Name == inv.Location || l.DisplayName == inv.Location).FirstOrDefault();
            if (loc == null)
            {
                return new ImportInventoryQuantityResult
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = $"Location [{inv.Location}] not found."
                };
            }

            var itm = db.ItemMasters.Where(i => i.ItemNumber == inv.ItemNumber).FirstOrDefault();
            if (itm == null)
            {
                return new ImportInventoryQuantityResult
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = $"Item [{inv.ItemNumber}] not found."
                };
            }

            var qty = InventoryService.GetInventoryQuantity(loc.Id, itm.Id);

            return new ImportInventoryQuantityResult
            {
                ErrorCode = (int)ImportResponseType.OK,
                Message = "OK",
                ResultQuantity = qty
            };
        }

        [HttpPost]
        public ImportInventoryQuantityResult GetInventoryQuantity(string itemNumber)
        {
            int total = 0;

            // The item number match is case-insensitive because both sides are upper-cased; only
            // the first match is used.
            var itm = db.ItemMasters.Where(i => i.ItemNumber.ToUpper() == itemNumber.ToUpper()).FirstOrDefault();

            if (itm == null)
            {
                return new ImportInventoryQuantityResult
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = $"Item [{itemNumber}] not found"
                };
            }

            // Sums every inventory row of the item across all locations, hold locations included,
            // unlike the available-quantity actions below. An item with no rows totals 0.
            total = itm.Inventories.Sum(i => i.Quantity);

            return new ImportInventoryQuantityResult
            {
                ErrorCode = (int)ImportResponseType.OK,
                Message = "OK",
                ResultQuantity = total
            };
            
        }

        [HttpGet]
        public ImportInventoryListResult GetAllInventory()
        {
            // One entry per inventory row, projected inside the query, so an item stored in three
            // locations appears three times, each with its location's name.
            var data = from i in db.Inventories
                       select new ImportInventory
                       {
                           Location = i.Location.Name,
                           ItemNumber = i.ItemMaster.ItemNumber,
                           Quantity = i.Quantity
                       };

            return new ImportInventoryListResult
            {
                ErrorCode = (int)ImportResponseType.OK,
                Message = "OK",
                Inventories = data.ToList()
            };
        }

        [HttpGet]
        public ImportInventoryListResult GetAllInventorySummary()
        {
            // Loads every item with its inventory rows untracked, then sums per item in memory.
            // Items without stock are listed with quantity 0, hold locations are counted, and no
            // location is set on these entries.
            var items = db.ItemMasters.Include(i => i.Inventories).AsNoTracking().ToList();

            var data = items.Select(t => new ImportInventory
                                            {
                                                ItemNumber = t.ItemNumber,
                                                Quantity = t.Inventories.Sum(i => i.Quantity)
                        });
            return new ImportInventoryListResult
            {
                ErrorCode = (int)ImportResponseType.OK,
                Message = "OK",
                Inventories = data.ToList()
            };
        }

        [HttpGet]
        public ImportInventoryListResult GetAllAvailableInventorySummary()
        {
            var list = new List<ImportInventory>();
            // Loads all items with their order lines and inventory rows, untracked, and computes
            // for each one its non-hold stock minus its open commitments.
            var itemMasters = db.ItemMasters.Include(i => i.OrderDetails).Include(i => i.Inventories).AsNoTracking().ToList();

            foreach (var im in itemMasters)
            {
                // Commitments are order lines still Unfulfilled or InProcess. Lines in Each count
                // unit for unit; for example, lines of 5 and 3 give 8.
                int allocated = im.OrderDetails.Where(od => (od.Status == OrderDetailStatus.Unfulfilled || od.Status == OrderDetailStatus.InProcess) && od.UnitOfMeasure == UOM.Each)
                                                .Sum(s => s.Quantity);
                // With MultipleUOM on, open Case lines are converted to units by the item's
                // CaseQuantity and added; a null CaseQuantity skips the line. Continuing the
                // example, 2 cases of 12 add 24, for 32 allocated.
                if (Settings.MultipleUOM)
                {
                    foreach (var od in im.OrderDetails.Where(od => (od.Status == OrderDetailStatus.Unfulfilled || od.Status == OrderDetailStatus.InProcess) && od.UnitOfMeasure == UOM.Case).ToList())
                    {
                        if (od.ItemMaster.CaseQuantity != null)
                        {
                            allocated += (od.Quantity * od.ItemMaster.CaseQuantity.Value);
                        }
                    }
                }

                // Both branches yield total minus allocated, with total 0 when there are no rows,
                // so the result can go negative. For example, 10 units in a normal location plus 4
                // on hold, against 32 allocated, gives -22.
                if (im.Inventories.Any())
                {
                    int total = im.Inventories.Where(i => i.Location.LocType != LocationType.Hold).Sum(s => s.Quantity);

                    list.Add(new ImportInventory
                    {
                        ItemNumber = im.ItemNumber,
                        Quantity = total - allocated
                    });
                }
                else
                {
                    list.Add(new ImportInventory
                    {
                        ItemNumber = im.ItemNumber,
                        Quantity = 0 - allocated
                    });
                }
            }

            return new ImportInventoryListResult
            {
                ErrorCode = (int)ImportResponseType.OK,
                Message = "OK",
                Inventories = list
            };
        }

        [HttpGet]
        public ImportInventoryListResult GetAvailableInventorySummary(string itemNumber)
        {
            var list = new List<ImportInventory>();
            // The item is matched case-insensitively on ItemNumber, and only the first match is
            // used, so the result list holds a single entry.
            var im = db.ItemMasters.Include(i => i.OrderDetails).Include(i => i.Inventories).AsNoTracking().Where(i => i.ItemNumber.ToUpper() == itemNumber.ToUpper()).FirstOrDefault();
            
            if(im == null)
            {
                return new ImportInventoryListResult
                {
                    ErrorCode = (int)ImportResponseType.ERROR,
                    Message = $"Item [{itemNumber}] not found"
                };
            }
            // Allocation follows the same rule as GetAllAvailableInventorySummary: open Each lines
            // in units plus, with MultipleUOM on, open Case lines times CaseQuantity.
            int allocated = im.OrderDetails.Where(od => (od.Status == OrderDetailStatus.Unfulfilled || od.Status == OrderDetailStatus.InProcess) && od.UnitOfMeasure == UOM.Each)
                                                .Sum(s => s.Quantity);
            if (Settings.MultipleUOM)
            {
                foreach (var od in im.OrderDetails.Where(od => (od.Status == OrderDetailStatus.Unfulfilled || od.Status == OrderDetailStatus.InProcess) && od.UnitOfMeasure == UOM.Case).ToList())
                {
                    if (od.ItemMaster.CaseQuantity != null)
                    {
                        allocated += (od.Quantity * od.ItemMaster.CaseQuantity.Value);
                    }
                }
            }

            if (im.Inventories.Any())
            {
                //exclude hold inventory since it's how iOS correctly calculates
                int total = im.Inventories.Where(i => i.Location.LocType != LocationType.Hold)
                                        .Sum(s => s.Quantity);
                
                list.Add(new ImportInventory
                {
                    ItemNumber = im.ItemNumber,
                    Quantity = total - allocated
                });
            }
            else
            {
                list.Add(new ImportInventory
                {
                    ItemNumber = im.ItemNumber,
                    Quantity = 0 - allocated
                });
            }
            

            return new ImportInventoryListResult
            {
                ErrorCode = (int)ImportResponseType.OK,
                Message = "OK",
                Inventories = list
            };
        }

        /// <summary>
        /// Builds report rows per item with on-hand, hold, committed and available quantities. A
        /// null or empty item lists every item.
        /// </summary>
        [HttpGet]
        public List<ReportsController.InventoryDisplay> InventoryReport(string item = null)
        {
            var invs = new List<ReportsController.InventoryDisplay>();
            // This local db shadows the controller's field and is disposed at the end of the
            // block, so all rows are built inside the using block.
            using (var db = new DataContext(Site.ConnectionString))
            {
                IQueryable<ItemMaster> items = null;
                items = db.ItemMasters;
                if (!string.IsNullOrEmpty(item))
                {
                    // An exact case-insensitive item-number match is tried first. Only when
                    // nothing matches is the value treated as a pallet unit label, so an input
                    // matching neither yields an empty list.
                    items = items.Where(i => i.ItemNumber.ToUpper() == item.ToUpper());

                    //didn't find any, try pallet
                    if (!items.Any())
                    {
                        items = db.ItemMasters.Where(i => i.PalletUnitLabel.ToUpper() == item.ToUpper());
                    }
                }

                // Committed here means any order line that is neither Complete nor Packed, a wider
                // set of statuses than the summary actions use. Each-unit lines are summed per
                // item and keyed by an anonymous object holding the item id. Anonymous types with
                // the same property names and types compare by value, which lets the key built in
                // the loop find these entries.
                var commitsEA = db.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.UnitOfMeasure == UOM.Each).GroupBy(od => new { od.ItemMasterId })
                    .Select(g => new { itemMasterId = g.Key.ItemMasterId, allocated = g.Sum(od => od.Quantity) })
                    .ToDictionary(x => new { x.itemMasterId });

                // Case lines are grouped together with their ItemMaster, so CaseQuantity is at
                // hand when the case count is converted to units.
                var commitsCA = db.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.UnitOfMeasure == UOM.Case).GroupBy(od => new { od.ItemMasterId, od.ItemMaster })
                                        .Select(g => new { itemMasterId = g.Key.ItemMasterId, itemMaster = g.Key.ItemMaster, allocated = g.Sum(od => od.Quantity) })
                                        .ToDictionary(x => new { x.itemMasterId });


                foreach (var im in items.ToList())
                {
                    int allocated = 0;
                    var key = new { itemMasterId = im.Id };

                    if (commitsEA.ContainsKey(key))
                    {
                        allocated += commitsEA[key].allocated;
                    }

                    // Case commitments count only when MultipleUOM is on and CaseQuantity is
                    // known. Example: 6 each-units plus 2 cases of 10 give 26 committed.
                    if (Settings.MultipleUOM && commitsCA.ContainsKey(key) && commitsCA[key].itemMaster.CaseQuantity != null)
                    {
                        allocated += (commitsCA[key].allocated * commitsCA[key].itemMaster.CaseQuantity.Value);
                    }

                    var inv = im.Inventories.ToList();

                    if (inv.Any())
                    {
                        // Quantity excludes hold stock, which is reported separately. With 30
                        // units in normal locations and 5 on hold against 26 committed, the row
                        // shows 30, hold 5 and available 4.
                        int total = inv.Where(i => i.Location.LocType != LocationType.Hold).Sum(s => s.Quantity);
                        int hold = inv.Where(i => i.Location.LocType == LocationType.Hold).Sum(s => s.Quantity);

                        ReportsController.InventoryDisplay display = new ReportsController.InventoryDisplay
                        {
                            Quantity = total,
                            CommittedQuantity = allocated,
                            HoldQuantity = hold,
                            AvailableQuantity = total - allocated,
                            Item = im.ItemNumber,
                            ItemId = im.Id,
                            ItemDescription = im.ItemDescription
                        };
                        invs.Add(display);
                    }
                    else
                    {
                        // Items with no inventory rows still get a row, with available equal to
                        // minus the committed amount.
                        ReportsController.InventoryDisplay i = new ReportsController.InventoryDisplay
                        {
                            Quantity = 0,
                            CommittedQuantity = allocated,
                            HoldQuantity = 0,
                            AvailableQuantity = 0 - allocated,
                            Item = im.ItemNumber,
                            ItemId = im.Id,
                            ItemDescription = im.ItemDescription
                        };
                        invs.Add(i);
                    }

                }

                return invs;
            }
        }

    }
}
