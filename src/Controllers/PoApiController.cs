/*
 * Web API controller through which an external host imports purchase orders and manages them
 * afterwards. The constructor matches the request's host name to a site in the master database,
 * opens that site's DataContext and loads its first AppSettings row, which AddPo reads. AddPo
 * validates the payload, rejects duplicate PO numbers, creates missing vendors and item masters,
 * and writes the header and lines in one transaction. The other actions mark POs complete, delete
 * them by number, status, vendor or in bulk, or list PO numbers. The write actions answer with an
 * ImportResponse in which ErrorCode 0 means success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.Http;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ImportModels;
using System.Configuration;
using UOM = TabletDirector.Models.Enums.UOM;


namespace TabletDirector.Controllers
{
    public class PoApiController : ApiController
    {
        private ILoggerService Logger { get; set; }
        private IAllocationService AllocationService { get; set; }
        /// <summary>
        /// Per-site context built in the constructor from the resolved site's connection string,
        /// not from the injected DataContext argument; every action queries through it.
        /// </summary>
        private DataContext db { get; set; }
        /// <summary>
        /// First AppSettings row of the site database; AddPo reads MultipleUOM from it.
        /// </summary>
        private AppSettings Settings { get; set; }

        public PoApiController(ILoggerService logService, IAllocationService allocService, DataContext _db)
        {
            Logger = logService;
            AllocationService = allocService;

            var hostName = HttpContext.Current.Request.Url.Host;
            MasterDataContext mdb = new MasterDataContext();

            Site c;
            // With several sites the host name must match a HostName exactly; with a single site
            // that row is used whatever the host is.
            if (mdb.Sites.Count() > 1)
            {
                c = mdb.Sites.FirstOrDefault(s => s.HostName == hostName);
                // An unknown host ends the request with a bare 500 and returns before db and
                // Settings are assigned.
                if (c == null)
                {
                    HttpContext.Current.Response.StatusCode = 500;
                    HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    HttpContext.Current.Response.SuppressContent = true;
                    HttpContext.Current.ApplicationInstance.CompleteRequest();

                    return;
                }
            }
            else
            {
                c = mdb.Sites.FirstOrDefault();
            }
            // A standalone site ignores its stored connection string and uses the local
            // "DataContext" connection string from configuration.
            if (c.IsStandalone)
            {
                c.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            db = new DataContext(c.ConnectionString);
            Settings = db.AppSettings.First();
        }

        [HttpPost]
        public ImportResponse AddPo(ImportPoHeader poHeader)
        {
            // A missing or unparsable body binds to null and is answered with ErrorCode 1 before
            // ModelState is consulted.
            if (poHeader == null)
            {
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = "Passed null data"
                };
            }

            if (!ModelState.IsValid)
            {
                // All validation messages are joined into one string, each followed by two spaces.
                var errors = ModelState.Values.SelectMany(e => e.Errors);
                var sb = new StringBuilder();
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

            // When the site does not allow multiple units of measure, one line expecting cases
            // rejects the whole PO.
            if (Settings.MultipleUOM == false)
            {
                if (poHeader.PoDetails.Any(p => p.ExpectedQuantityUOM == UOM.Case))
                    return new ImportResponse
                    {
                        ErrorCode = 1,
                        Message = "System not configured for cases."
                    };
            }

            String message = "";
            // Boolean.Parse throws when the LogImportData setting is absent or not "true"/"false",
            // so that setting must exist.
            if (Boolean.Parse(ConfigurationManager.AppSettings["LogImportData"]))
            {
                Logger.Debug("AddPo called:\n" + JSONHelper.ToJSON(poHeader));
            }

            PoHeader ph = null;
           
            // PO numbers are compared case-insensitively, so "po-1" collides with an existing
            // "PO-1" and gets ErrorCode 2.
            ph = db.PoHeaders.FirstOrDefault(p => p.PoNumber.ToUpper() == poHeader.PoNumber.ToUpper());
            if (ph != null)
            {
                return new ImportResponse
                {
                    ErrorCode = 2,
                    Message = "Po already exists"
                };
            }

            // The duplicate check runs first, so an empty PO whose number already exists reports
            // "Po already exists".
            if (poHeader.PoDetails.Count == 0)
            {
                return new ImportResponse
                {
                    ErrorCode = 2,
                    Message = "No Po Lines in Order"
                };
            }



            // The default creation time is the server's current time converted into the site's
            // configured time zone; FindSystemTimeZoneById throws if that id is unknown.
            ph = new PoHeader
            {
                PoNumber = poHeader.PoNumber,
                BolNumber = poHeader.BolNumber,
                HostId = poHeader.ExternalId,
                CreateDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(db.AppSettings.First().TimeZone))
            };

            if (poHeader.CreateDateTime != null)
            {
                // 1753-01-01 is the lowest value a SQL Server datetime column holds, so a date
                // such as 1700-05-01 is rejected here instead of failing on save.
                if (poHeader.CreateDateTime < new DateTime(1753, 1, 1))
                {
                    return ImportResponse.Error("CreateDateTime is out of range.  Needs to be >= than 1753-01-01");

                }
                ph.CreateDateTime = poHeader.CreateDateTime;
            }



            if (!string.IsNullOrEmpty(poHeader.VendorName))
            {
                // Vendors are matched by exact name; a new one is only added to the context and is
                // written by the first SaveChanges that follows.
                var vendor = db.Vendors.FirstOrDefault(v => v.VendorName == poHeader.VendorName);

                if (vendor == null)
                {
                    vendor = new Vendor
                    {
                        VendorName = poHeader.VendorName
                    };
                    db.Vendors.Add(vendor);
                }
                ph.Vendor = vendor;
            }

            // The transaction spans both the per-item saves inside the loop and the final save, so
            // they are committed together or not at all.
            var tx = db.Database.BeginTransaction();
            try
            {
                db.PoHeaders.Add(ph);
                Logger.Debug("Adding " + poHeader.PoDetails.Count + " Lines for Po: " + poHeader.PoNumber);
                foreach (var ipd in poHeader.PoDetails)
                {
                    var pd = new PoDetail
                    {
                        PoHeader = ph,
                        LineNumber = ipd.LineNumber,
                        HostId = ipd.ExternalId,
                        ExpectedQuantity = ipd.ExpectedQuantity,
                        UOM = ipd.ExpectedQuantityUOM
                    };
                    // A line without an item number is dropped: its PoDetail is built but never
                    // added, and no error is reported.
                    if (ipd.ItemNumber == null) continue;
                    var im = db.ItemMasters.FirstOrDefault(i => i.ItemNumber == ipd.ItemNumber);
                    if (im == null)
                    {
                        Logger.Debug("Creating new ItemMaster for: " + ipd.ItemNumber);
                        im = new ItemMaster
                        {
                            ItemNumber = ipd.ItemNumber,
                            ItemDescription = ipd.ItemDescription,
                            RequireLotNumber = ipd.ItemRequireLotNumber,
                            RequireSerialNumber = ipd.ItemRequireSerialNumber,
                            RequireProductionDate = ipd.ItemRequiresProductionDate,
                            CaseQuantity = ipd.ItemCaseQuantity
                        };

                        db.ItemMasters.Add(im);
                        // Saving at once makes the new item visible to the database query above,
                        // so a later line with the same item number reuses it instead of adding a
                        // second one. This save also writes the header and vendor added so far.
                        db.SaveChanges();
                    }
                    else
                    {
                        // correct these just in case they changed
                        if (ipd.ItemDescription != null)
                        {
                            im.ItemDescription = ipd.ItemDescription;
                        }
                        // For an existing item the three requirement flags are always overwritten
                        // from the incoming line, while the description changes only when one is
                        // sent and CaseQuantity is left as stored.
                        im.RequireLotNumber = ipd.ItemRequireLotNumber;
                        im.RequireSerialNumber = ipd.ItemRequireSerialNumber;
                        im.RequireProductionDate = ipd.ItemRequiresProductionDate;
                    }
                    pd.ItemMaster = im;
                    db.PoDetails.Add(pd);
                }
                Logger.Debug("Saving");
                db.SaveChanges();
                // Commit is reached only when every save succeeded; on any exception the finally
                // block disposes the transaction uncommitted, which rolls back the earlier saves.
                tx.Commit();
            }
            catch (DbEntityValidationException dr)
            {
                // Validation failures are collected into the message, logged and answered with
                // ErrorCode 1. Other exceptions are not caught here and leave the action after the
                // rollback.
                foreach (var eve in dr.EntityValidationErrors)
                {
                    foreach (var ve in eve.ValidationErrors)
                    {
                        message += string.Format("Property: {0} Error: {1}",
                                ve.PropertyName, ve.ErrorMessage) + ", ";
                        Logger.Error("Property: {0} Error: {1}", ve.PropertyName, ve.ErrorMessage);
                    }
                }
            }
            finally
            {
                tx.Dispose();
            }
            Logger.Debug("Done Saving");
            if (!string.IsNullOrEmpty(message))
            {
                return new ImportResponse()
                {
                    ErrorCode = 1,
                    Message = message
                };
            }

            return new ImportResponse
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        [HttpPost]
        public ImportResponse CompletePo(string id)
        {
            var poNumber = id;
            Logger.Debug("CompletePo/{0} called", poNumber);
            // Same case-insensitive match as AddPo; an unknown PO number still returns Success.
            var po = db.PoHeaders.FirstOrDefault(p => p.PoNumber.ToUpper() == poNumber.ToUpper());
            if (po != null)
            {
                po.Status = PoHeaderStatus.Complete;
                db.SaveChanges();
            }

            return new ImportResponse
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        [HttpPost]
        public ImportResponse DeletePo(string id)
        {
            var poNumber = id;
            Logger.Debug("DeletePo/{0} called", poNumber);
            // Deleting an unknown PO number is not an error and also returns Success.
            var po = db.PoHeaders.FirstOrDefault(p => p.PoNumber.ToUpper() == poNumber.ToUpper());
            if (po != null)
            {
                db.PoHeaders.Remove(po);
                db.SaveChanges();
            }


            return new ImportResponse
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        [HttpPost]
        public ImportResponse DeleteCompletedPos()
        {
            Logger.Debug("DeleteCompletedPos called");
            // Matching headers are loaded and marked for removal one by one, then deleted in a
            // single SaveChanges.
            var pos = db.PoHeaders.Where(p => p.Status == PoHeaderStatus.Complete).ToList();
            foreach (var po in pos)
            {
                db.PoHeaders.Remove(po);
            }
            db.SaveChanges();

            return new ImportResponse
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        [HttpPost] // this is a post because the url contains characters that IIS won't accept in a route.
        public ImportResponse DeleteVendorPos(string id)
        {
            var vendorName = id;
            Logger.Debug("DeleteVendorPos called");
            // The vendor name arrives as the id and must match exactly; an unknown vendor gives
            // ErrorCode 1, unlike the PO-number actions.
            var vnd = db.Vendors.FirstOrDefault(v => v.VendorName == vendorName);
            if (vnd == null)
            {
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = "Vendor does not exist: " + vendorName
                };
            }


            // Every PO of the vendor is removed regardless of status.
            var pos = db.PoHeaders.Where(p => p.VendorId == vnd.Id).ToList();
            foreach (var po in pos)
            {
                db.PoHeaders.Remove(po);
            }
            db.SaveChanges();

            return new ImportResponse
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        [HttpPost] // this is a post because the route name contains characters that IIS won't accept in a route.
        public ImportResponse DeleteCompletedVendorPos(string id)
        {
            var vendorName = id;
            Logger.Debug("DeleteCompletedVendorPos called");
            var vnd = db.Vendors.FirstOrDefault(v => v.VendorName == vendorName);
            if (vnd == null)
            {
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = "Vendor does not exist: " + vendorName
                };
            }


            // Only the vendor's completed POs are removed; open ones are kept.
            var pos = db.PoHeaders.Where(p => p.VendorId == vnd.Id && p.Status == PoHeaderStatus.Complete).ToList();
            foreach (var po in pos)
            {
                db.PoHeaders.Remove(po);
            }
            db.SaveChanges();

            return new ImportResponse
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        [HttpPost]
        public ImportResponse DeleteAllPos()
        {
            Logger.Debug("DeleteAllPos called");
            try
            {
                // Raw SQL deletes every header in one statement without loading entities. Any
                // database error, such as a failing constraint, is returned as ErrorCode 1 with
                // the exception message.
                var recs = db.Database.ExecuteSqlCommand("DELETE FROM PoHeaders");
            }
            catch (Exception ex)
            {
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = "Error: " + ex.Message
                };
            }

            return new ImportResponse
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        public List<string> GetPoNumbers()
        {
            // Returns the number of every PO whatever its status, in the order the database yields
            // them.
            return db.PoHeaders.Select(ph => ph.PoNumber).ToList(); ;
        }
    }
}
