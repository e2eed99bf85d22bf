/*
 * Exposes Web API actions that import, update, delete and list warehouse locations for one site's
 * database, returning an ImportResponse whose ErrorCode is 0 on success, 1 for bad or missing
 * input, and 2 when a name clashes. The constructor resolves the site from the request host and
 * opens that site's DataContext, which every action then shares. Adds go through AddWithUpdate,
 * which saves a bare location and then lets UpdateLocation fill in the remaining fields inside one
 * transaction. The batch actions call the single-item actions in order and stop at the first
 * failure. Cycle-count and delete-all actions use bulk Update/Delete extensions that run straight
 * against the database.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.Http;
using EntityFramework.Extensions;
using NLog;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ImportModels;
using ImportLocationType = TabletDirector.Models.ImportModels.ImportLocationType;
using LocationSize = TabletDirector.Models.DatabaseModels.LocationSize;

namespace TabletDirector.Controllers
{
    public class LocationApiController : ApiController
    {
        /// <summary>
        /// Logging service injected by the container; used for debug traces of import payloads and
        /// for entity validation errors.
        /// </summary>
        private ILoggerService Logger { get; set; }
        /// <summary>
        /// Per-request context for the resolved site's database, built in the constructor; every
        /// action reads and writes through it.
        /// </summary>
        private DataContext db { get; set; }

        public LocationApiController(ILoggerService logService, DataContext _db)
        {
            this.Logger = logService;

            // The request's host name selects which site's database this controller talks to.
            var hostName = HttpContext.Current.Request.Url.Host;
            MasterDataContext mDB = new MasterDataContext();
            Site site;

            // With more than one site the host must match a Site.HostName exactly; with a single
            // site that site is used whatever the host is.
            if (mDB.Sites.Count() > 1)
            {
                site = mDB.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    // An unknown host ends the request here with a 500 and the description text,
                    // and the constructor returns before the context is assigned.
                    HttpContext.Current.Response.StatusCode = 500;
                    HttpContext.Current.Response.StatusDescription =
                        $"This site [{hostName}] is not yet setup.  Contact your support administrator.";
                    HttpContext.Current.Response.SuppressContent = true;
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = mDB.Sites.FirstOrDefault();
            }

            // Standalone sites replace the stored connection string with the local "DataContext"
            // entry from configuration before the context is built.
            if (site.IsStandalone)
            {
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            db = new DataContext(site.ConnectionString);
        }

        [HttpPost]
        public ImportResponse AddLocation(ImportLocation location)
        {
            #region Validation

            // A body that fails to bind arrives as null and gets error 1.
            if (location == null)
            {
                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = "Passed null data"
                };
            }

            if (!this.ModelState.IsValid)
            {
                // Joins every model-binding error message, each followed by two spaces, into one
                // message for error 1.
                var errors = this.ModelState.Values.SelectMany(e => e.Errors);
                StringBuilder sb = new StringBuilder();
                foreach (var e in errors)
                {
                    sb.Append(e.ErrorMessage + "  ");
                }

                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = sb.ToString()
                };
            }

            #endregion

            // Logs the full import payload as JSON only when the LogImportData app setting is
            // true.
            if (bool.Parse(ConfigurationManager.AppSettings["LogImportData"]))
            {
                Logger.Debug("AddLocation called:\n{0}", JSONHelper.ToJSON(location));
            }

            if (String.IsNullOrWhiteSpace(location.Name))
            {
                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = "Location name cannot be blank"
                };
            }

            // Names and display names share one case-insensitive namespace, checked in both
            // directions: with an existing Name "A1", a new DisplayName "a1" is rejected with
            // error 2 just like a new Name "A1".
            if (db.Locations.Any(l => (l.Name.ToUpper() == location.Name.ToUpper()) ||
                                       l.DisplayName.ToUpper() == location.DisplayName.ToUpper()
                                       || l.DisplayName.ToUpper() == location.Name.ToUpper() ||
                                       l.Name.ToUpper() == location.DisplayName.ToUpper()))
            {
                ImportResponse resp = new ImportResponse();
                resp.ErrorCode = 2;
                resp.Message = "Location:" + location.Name + "/" + location.DisplayName +
                               " already exists as a location or a display name.";
                return resp;
            }

            // Only Name and DisplayName are set here; AddWithUpdate hands the rest of the fields
            // to UpdateLocation.
            Location newLocation = new Location()
            {
                Name = location.Name,
                DisplayName = location.DisplayName
            };

            return AddWithUpdate(newLocation, location);
        }

        /// <summary>Saves a new location and fills it from the import row; a failed update leaves no bare location.</summary>
        private ImportResponse AddWithUpdate(Location newLocation, ImportLocation location)
        {
            // The bare location must be saved first because UpdateLocation looks it up by Name in
            // the database. Commit happens only when the update reports success; disposing an
            // uncommitted transaction rolls the insert back, so no half-filled location is left
            // behind.
            using (var transaction = db.Database.BeginTransaction())
            {
                db.Locations.Add(newLocation);
                db.SaveChanges();

                var updateResponse = UpdateLocation(location);
                if (updateResponse.ErrorCode == 0)
                {
                    transaction.Commit();
                }

                return updateResponse;
            }
        }

        [HttpPost]
        public ImportResponse AddMultipleLocations(List<ImportLocation> importLocations)
        {
            if (importLocations == null)
            {
                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = "Passed null data"
                };
            }

            Logger.Debug("AddMultipleLocations called, locations count: " + importLocations.Count);

            // Locations are added one at a time, each in its own transaction, so a failure stops
            // the loop and returns that error while locations added before it stay saved.
            foreach (var il in importLocations)
            {
                var response = AddLocation(il);
                if (response.ErrorCode != 0)
                {
                    return response;
                }
            }

            return new ImportResponse()
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        /// <summary>
        /// Updates the location whose Name matches exactly; Name itself is never changed here, only
        /// the other fields. AddWithUpdate also calls this on a freshly saved location.
        /// </summary>
        [HttpPost]
        public ImportResponse UpdateLocation(ImportLocation location)
        {
            if (location == null)
            {
                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = "Passed null data"
                };
            }

            if (!this.ModelState.IsValid)
            {
                var errors = this.ModelState.Values.SelectMany(e => e.Errors);
                StringBuilder sb = new StringBuilder();
                foreach (var e in errors)
                {
                    sb.Append(e.ErrorMessage + "  ");
                }

                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = sb.ToString()
                };
            }

            if (bool.Parse(ConfigurationManager.AppSettings["LogImportData"]))
            {
                Logger.Debug("UpdateLocation called:\n{0}", JSONHelper.ToJSON(location));
            }


            // An exact Name match is required; a location that does not exist yields error 1
            // rather than being created.
            Location foundLocation = db.Locations.FirstOrDefault(l => l.Name == location.Name);
            if (foundLocation == null)
            {
                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = "Location:" + location.Name + " does not exist"
                };
            }

            #region Validation

            // Same cross-name, case-insensitive clash rule as AddLocation, but rows with the found
            // location's own Id are excluded, so a location can keep its own Name and DisplayName
            // and a just-inserted row does not clash with itself.
            if (db.Locations.Any(l => (l.Name.ToUpper() == location.Name.ToUpper() && l.Id != foundLocation.Id) ||
                                       l.DisplayName.ToUpper() == location.DisplayName.ToUpper() && l.Id != foundLocation.Id ||
                                       l.DisplayName.ToUpper() == location.Name.ToUpper() && l.Id != foundLocation.Id ||
                                       l.Name.ToUpper() == location.DisplayName.ToUpper() && l.Id != foundLocation.Id))
            {
                ImportResponse resp = new ImportResponse();
                resp.ErrorCode = 2;
                resp.Message = "Location:" + location.Name + "/" + location.DisplayName +
                               " already exists as a location or a display name.";
                return resp;
            }

            #endregion

            // Missing nullable import fields fall back to defaults: 0 for the type, size and
            // sequence numbers, true for MultipleItems, and false for PickLast and EnableRestock.
            // Group is copied even when it is null.
            foundLocation.DisplayName = location.DisplayName;
            foundLocation.LocType = (LocationType) (location.LocationType ?? 0);
            foundLocation.PickSequence = location.PickSequence ?? 0;
            foundLocation.AllocationSequence = location.AllocationSequence ?? 0;
            foundLocation.PutawaySequence = location.PutawaySequence ?? 0;
            foundLocation.MultipleItems = location.MultipleItems ?? true;
            foundLocation.PickLast = location.PickLast ?? false;
            foundLocation.EnableRestock = location.EnableReplenish ?? false;
            foundLocation.Size = (LocationSize) (location.LocationSize ?? 0);
            foundLocation.Group = location.Group;

            // A blank Zone leaves the existing pick zone alone. Otherwise the zone is looked up by
            // exact name with Pick type, and a new pick zone is created if none is found.
            if (!string.IsNullOrEmpty(location.Zone))
            {
                Zone zone = db.Zones.FirstOrDefault(z => z.Name == location.Zone && z.Type == ZoneType.Pick);
                if (zone == null)
                {
                    zone = new Zone()
                    {
                        Name = location.Zone,
                        Type = ZoneType.Pick
                    };
                    db.Zones.Add(zone);
                }
                else if (zone.Type != ZoneType.Pick)
                {
                    //Checks to make sure we have the correct type.  For some reason EF can't decipher between the two enum in the Expression above.
                    zone = new Zone()
                    {
                        Name = location.Zone,
                        Type = ZoneType.Pick
                    };
                    db.Zones.Add(zone);
                }

                foundLocation.Zone = zone;
            }

            // Areas match on name ignoring case and surrounding spaces, so " bulk " finds "BULK";
            // a missing area is created with the name as given.
            if (!string.IsNullOrEmpty(location.AreaName))
            {
                Area area = db.Areas.FirstOrDefault(z => z.Name.ToUpper().Trim() == location.AreaName.ToUpper().Trim());
                if (area == null)
                {
                    area = new Area()
                    {
                        Name = location.AreaName
                    };
                    db.Areas.Add(area);
                }

                foundLocation.Area = area;
            }

            // Putaway zone works like the pick zone but with Putaway type, and it is skipped when
            // the name is only whitespace.
            if (!string.IsNullOrWhiteSpace(location.PutawayZone))
            {
                Zone zone = db.Zones.FirstOrDefault(z => z.Name == location.PutawayZone && z.Type == ZoneType.Putaway);
                if (zone == null)
                {
                    zone = new Zone()
                    {
                        Name = location.PutawayZone,
                        Type = ZoneType.Putaway
                    };
                    db.Zones.Add(zone);
                }
                else if (zone.Type != ZoneType.Putaway)
                {
                    //Checks to make sure we have the correct type.  For some reason EF can't decipher between the two enum in the Expression above.
                    zone = new Zone()
                    {
                        Name = location.PutawayZone,
                        Type = ZoneType.Putaway
                    };
                    db.Zones.Add(zone);
                }

                foundLocation.PutawayZone = zone;
            }

            string allMessages = "";
            // Only entity validation failures are caught and turned into a message; any other save
            // exception propagates to the caller.
            try
            {
                db.SaveChanges();
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                foreach (var eve in ex.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        // Each validation error adds "Property: X Error: Y, " to the message and
                        // is also logged.
                        allMessages += String.Format("Property: {0} Error: {1}",
                                                ve.PropertyName,
                                                ve.ErrorMessage) + ", ";
                        Logger.Error("Property: {0} Error: {1}",
                            ve.PropertyName,
                            ve.ErrorMessage);
                    }
                }
            }

            // A non-empty message means the save failed validation, so error 1 is returned with
            // every collected error.
            if (!string.IsNullOrEmpty(allMessages))
            {
                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = allMessages
                };
            }

            return new ImportResponse()
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        [HttpPost]
        public ImportResponse UpdateMultipleLocations(List<ImportLocation> importLocations)
        {
            if (importLocations == null)
            {
                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = "Passed null data"
                };
            }

            Logger.Debug("UpdateMultipleLocations called, locations count: " + importLocations.Count);

            // Same stop-at-first-error rule as AddMultipleLocations; updates applied before the
            // failing item stay saved.
            foreach (var il in importLocations)
            {
                var response = UpdateLocation(il);
                if (response.ErrorCode != 0)
                {
                    return response;
                }
            }

            return new ImportResponse()
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        /// <summary>
        /// Routes on an exact Name match: a found location goes to UpdateLocation, otherwise the
        /// clash check runs and the location is added through AddWithUpdate.
        /// </summary>
        [HttpPost]
        public ImportResponse AddOrUpdateLocation(ImportLocation location)
        {
            #region Validation

            if (location == null)
            {
                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = "Passed null data"
                };
            }

            if (!this.ModelState.IsValid)
            {
                var errors = this.ModelState.Values.SelectMany(e => e.Errors);
                StringBuilder sb = new StringBuilder();
                foreach (var e in errors)
                {
                    sb.Append(e.ErrorMessage + "  ");
                }

                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = sb.ToString()
                };
            }

            #endregion

            if (bool.Parse(ConfigurationManager.AppSettings["LogImportData"]))
            {
                Logger.Debug("AddLocation called:\n{0}", JSONHelper.ToJSON(location));
            }

            if (String.IsNullOrWhiteSpace(location.Name))
            {
                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = "Location name cannot be blank"
                };
            }

            Location foundLocation = db.Locations.FirstOrDefault(l => l.Name == location.Name);
            if (foundLocation == null)
            {
                // This clash check runs only on the add path; the update path relies on
                // UpdateLocation's own check, which ignores the location's own row.
                if (db.Locations.Any(l => (l.Name.ToUpper() == location.Name.ToUpper()) ||
                                           l.DisplayName.ToUpper() == location.DisplayName.ToUpper()
                                           || l.DisplayName.ToUpper() == location.Name.ToUpper() ||
                                           l.Name.ToUpper() == location.DisplayName.ToUpper()))
                {
                    ImportResponse resp = new ImportResponse();
                    resp.ErrorCode = 2;
                    resp.Message = "Location:" + location.Name + "/" + location.DisplayName +
                                   " already exists as a location or a display name.";
                    return resp;
                }

                foundLocation = new Location()
                {
                    Name = location.Name,
                    DisplayName = location.DisplayName
                };

                return AddWithUpdate(foundLocation, location);
            }


            return UpdateLocation(location);
        }

        [HttpPost]
        public ImportResponse SetCycleCountLocations(List<string> locationNames)
        {
            int num;
            // Bulk update: only named locations whose status is None are moved to NeedsCount, and
            // num is the number of rows changed. For example, three names where one is already
            // NeedsCount and one does not exist give "1 Locations Set".
            num = db.Locations.Where(l => locationNames.Contains(l.Name) && l.CycleCountStatus == CycleCountStatus.None)
                .Update(l => new Location() {CycleCountStatus = CycleCountStatus.NeedsCount});
            return new ImportResponse()
            {
                ErrorCode = 0,
                Message = num.ToString() + " Locations Set"
            };
        }

        [HttpPost]
        public ImportResponse ClearCycleCountLocation(List<string> locationNames)
        {
            // Deletes the cycle-count records of the named locations before resetting their
            // status. Only locations in NeedsCount go back to None; any other status is left as it
            // is and is not counted.
            db.CycleCounts.Where(c => locationNames.Contains((c.Location.Name))).Delete();
            int num;
            num = db.Locations.Where(l => locationNames.Contains(l.Name) && l.CycleCountStatus == CycleCountStatus.NeedsCount)
                .Update(l => new Location() {CycleCountStatus = CycleCountStatus.None});
            return new ImportResponse()
            {
                ErrorCode = 0,
                Message = num.ToString() + " Locations Cleared"
            };
        }

        [HttpPost]
        public ImportResponse DeleteLocation(string id)
        {
            // The route id carries the location name, not a numeric key.
            string locationName = id;

            Logger.Debug("DeleteLocation/{0} called", locationName);

            Location foundLocation = db.Locations.FirstOrDefault(l => l.Name == locationName);
            // An unknown name still returns success, so deleting a missing location is a no-op.
            if (foundLocation != null)
            {
                // A location that still holds inventory is refused with error 1 and is not
                // removed.
                if (foundLocation.Inventories.Count > 0)
                {
                    return new ImportResponse()
                    {
                        ErrorCode = 1,
                        Message = "Location contains Inventory. Please remove inventory first."
                    };
                }
                else
                {
                    db.Locations.Remove(foundLocation);
                    db.SaveChanges();
                }
            }

            return new ImportResponse()
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        [HttpPost]
        public ImportResponse DeleteAllLocations()
        {
            Logger.Debug("DeleteAllLocations called");
            try
            {
                // Devices, order details and item masters have their location references cleared
                // before the bulk delete so no row still points at a location. Each bulk call runs
                // as its own statement, so a failure partway leaves the earlier clears in place,
                // and the exception text is returned as error 1.
                db.Devices.Where(d => d.LocationId != null).Update(d => new Device() { LocationId = null });
                db.OrderDetails.Where(od => od.PickLocationId != null || od.HomeLocationId != null).Update(od => new OrderDetail() { PickLocationId = null, HomeLocationId = null });
                db.ItemMasters.Where(im => im.HomeLocationId != null).Update(im => new ItemMaster() { HomeLocationId = null });
                db.Locations.Delete();
            }
            catch (Exception e)
            {
                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = "Error: " + e.Message
                };
            }

            return new ImportResponse()
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        /// <summary>
        /// Returns every location name in the site's database. It carries no HttpPost attribute,
        /// unlike the other actions.
        /// </summary>
        public List<string> GetLocationNames()
        {
            return db.Locations.Select(x => x.Name).ToList();
        }
    }
}
