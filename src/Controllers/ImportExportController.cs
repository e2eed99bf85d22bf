/*
 * Serves the import/export page. It builds downloadable CSV files of inventory, items and
 * locations, plus a header-only order template, from the current site's database. It also accepts
 * uploaded CSV files, parses them with CsvHelper and hands them record by record to the item,
 * location, inventory or order API controllers. The constructor chooses the site database from the
 * request host name, and the actions work through the Db context and site connection string it
 * sets. Both long exports and imports report progress through ProgressHub to the client connection
 * id that the caller passes in. Upload checks the file and its type, then SendToApi does the
 * parsing and returns one combined ImportResponse.
 */
using CsvHelper;
using Microsoft.AspNet.Identity;
using TabletDirector.Filters;
using TabletDirector.Hubs;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ImportModels;
using TabletDirector.Services;
using Kendo.DynamicLinq;
using Unity;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.Description;
using System.Web.Mvc;
using TabletDirector.LocalServices;
using System.Data.Entity;
using System.Web.Security;
using System.Security.Principal;

namespace TabletDirector.Controllers
{
    /// <summary>
    /// MVC controller that gets its services through constructor injection but builds its own
    /// database context per request from the site resolved for the host name.
    /// </summary>
    public class ImportExportController : Controller
    {
       
        // GET: ImportExport
        #region Properties & Constructors
        private DataContext Db { get; set; }
        private ILoggerService Logger { get; set; }
        private HostService HostService { get; set; }
        private IAllocationService AllocationService { get; set; }
        private ISecurity SecurityService { get; set; }
        private IInventoryService InventoryService { get; set; }
        private LicenseService LicenseService { get; set; }
        /// <summary>
        /// Site record chosen in the constructor. The item export opens extra contexts from its
        /// ConnectionString, so it must already hold the resolved connection string, including the
        /// one copied from Web.config in standalone mode.
        /// </summary>
        private Site site { get; set; }
        public ImportExportController(DataContext db, ILoggerService logger, HostService hostService, 
            IAllocationService allocationService, ISecurity security, IInventoryService invService,
            LicenseService licenseService)
        {
            // LicenseService is assigned before the site lookup, so it is the only property
            // already set if the constructor returns early for an unknown host.
            LicenseService = licenseService;

            // Get the HostName of the current request
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;

            //Get the collection of all sites
            MasterDataContext mDb = new MasterDataContext();

            // If there are 0 or 1 then we are in standalone mode.  There's no need to switch Db's
            if (mDb.Sites.Count() > 1)
            {
                // Pull the site info (including connectionstring) from the Master Db
                 site = mDb.Sites.FirstOrDefault(s => s.HostName == hostName);

                // If the site is null, then it's not setup, send the "friendly" error
                if (site == null)
                {
                    // In multi-site mode an unknown host ends the request with status 500, an
                    // empty body and the description below. CompleteRequest skips the rest of the
                    // pipeline, and the early return leaves Db, Logger and the other services
                    // unassigned.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription =
                        $"This site [{hostName}] is not yet setup.  Contact your support administrator.";
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                // With only one site row, that row is used whatever the host name of the request
                // is.
                site = mDb.Sites.FirstOrDefault();
            }

            // If this is standalone, pull the connection string from the Web.Config
            if (site.IsStandalone)
            {
                // Standalone sites replace the connection string in memory with the DataContext
                // entry from Web.config, and Db and the extra contexts opened in Download then use
                // that value.
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            // Db is built from the site connection string rather than taken from the injected db
            // argument, so each request works against the database of its own host.
            Db = new DataContext(site.ConnectionString);
            Logger = logger;
            HostService = hostService;
            AllocationService = allocationService;
            SecurityService = security;
            InventoryService = invService;
        }
        #endregion

        #region Index & Actions


        /// <summary>
        /// GET - Index.  Simply return the View - Anything needed by Kendo is done through WebAPI on the client side
        /// </summary>
        /// <returns></returns>
        [RolePermission]
        public ActionResult Index()
        {
            // CanEdit starts false and becomes true only when the user's level for
            // IMPORTEXPORT/INDEX is exactly Edit.
            bool CanEdit = false;
            string userId = User.Identity.GetUserId();
            // Any other level returned by GetSecurityLevel for this user, page and action leaves
            // CanEdit false and leads to the redirect below.
            if (SecurityService.GetSecurityLevel(userId, "IMPORTEXPORT", "INDEX") == SecurityLevel.Edit)
            {
                CanEdit = true;
            }
            ViewBag.CanEdit = CanEdit;

            if (!CanEdit)
            {
                // Users without Edit rights are sent to the home page with a message instead of
                // the view, so ViewBag.CanEdit is only ever rendered as true.
                return RedirectToAction("Index", "Home",
                new {message = "You do not have privileges to use this function."});
            }

            return View();
        }
        #endregion

        #region Download & Upload
        /// <summary>
        /// Builds a CSV download for dataType Inventory, Item, Location or Order, matched
        /// case-sensitively. withData false gives a header-only template, and connId selects the
        /// client that receives progress messages. Unknown types and any exception thrown inside
        /// the try lead back to Index, and the exception is logged.
        /// </summary>
        public ActionResult Download(string dataType, bool withData = true, string connId = "")
        {
            try
            {
                if (dataType == "Inventory")
                {
                    ImportInventory importInventory = new ImportInventory();
                    string headers = importInventory.ToHeaderCSV();
                    string data = string.Empty;
                    // Blank template name, kept when withData is false so the file holds only the
                    // header line.
                    string fileName = "BlankInventory.csv";
                    if (withData)
                    {

                        // The timestamp is written as year, day, unpadded month, then hours,
                        // minutes and seconds of local server time.
                        fileName = "Inventory" + System.DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".csv";

                        // Only take 500 records at a time because of the memory requirements, figure out how many passes we need
                        int totalRecords = Db.Inventories.Count();
                        // Worked case: 1,234 rows gives 1234 / 500 = 2 and then 3 passes at skips
                        // 0, 500 and 1000. With exactly 1,000 rows there are also 3 passes, and
                        // the last one returns no rows.
                        int runs = totalRecords / 500;
                        runs++; //always add 1, because integer division will make it exlude remainders, adding 1 will ensure we get the last few records
                        // progressTotal is the number of passes plus one final step. With 3 passes
                        // the client sees step 0, then steps 1 to 3 after each page, then 4 once
                        // the CSV text is built.
                        int progressTotal = runs + 1;

                        //Send back a status message
                        ProgressHub.SendProgress("Exporting Inventory...", 0, progressTotal, connId);
                        // Every page is kept in this list, so all inventory rows are held in
                        // memory before the CSV text is produced.
                        List<ImportInventory> invList = new List<ImportInventory>();
                        for (int x = 0; x < runs; x++)
                        {
                            // Pass x starts at row x * 500, so pass 2 reads rows 1000 to 1499 in
                            // Id order.
                            int skip = x * 500;

                            // Ordering by Id gives Skip/Take a stable order so pages neither
                            // overlap nor miss rows. The projection runs in the database and reads
                            // the location name and item number through navigation properties
                            // without tracking entities.
                            var inventoryList = Db.Inventories.OrderBy(inv => inv.Id)
                                .Skip(skip).Take(500)
                                .AsNoTracking()
                                .Select(inv => new ImportInventory
                                {
                                    Location =  inv.Location.Name,
                                    ItemNumber = inv.ItemMaster.ItemNumber,
                                    Quantity = inv.Quantity,
                                    ProductionDate = inv.CreateDateTime
                                }).ToList();
                            // Rows from each page are appended in Id order, so the inventory file
                            // keeps that order.
                            invList.AddRange(inventoryList);

                            //Send back a status message every 500 records
                            ProgressHub.SendProgress("Exporting Inventory...", x+1, progressTotal, connId);
                        }

                        //Iterate over all the records and turn them into CSV lines
                        foreach (ImportInventory s in invList)
                        {
                            // Lines whose CSV text is empty or whitespace are dropped, and each
                            // kept line is appended to data with no separator added here.
                            string returnString = s.ToCSV();
                            if (!String.IsNullOrWhiteSpace(returnString))
                            {
                                data += returnString;
                            }
                        }

                        // Final progress message marks the CSV building step as finished, after
                        // the last page has been loaded.
                        ProgressHub.SendProgress("Exporting Inventory...", progressTotal, progressTotal, connId);
                    }


                    // The header line always comes first, and with withData false data is empty so
                    // only the headers are returned.
                    string csvData = headers + data;
                    // The CSV text is encoded as UTF-8 bytes and returned with the text/csv
                    // content type under the chosen file name.
                    return File(new UTF8Encoding().GetBytes(csvData), "text/csv", fileName);
                }

                if (dataType == "Item")
                {
                    // A separate context opened from the site connection string is used for the
                    // count and disposed when this branch returns, while the page queries below go
                    // through Db.
                    using (DataContext _db = new DataContext(site.ConnectionString))
                    {
                        ImportItemMaster importItem = new ImportItemMaster();

                        string headers = importItem.ToHeaderCSV();
                        string data = string.Empty;
                        string fileName = "BlankItems.csv";
                        if (withData)
                        {
                            fileName = "Items" + System.DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".csv";

                            // Only take 5000 records at a time because of the memory requirements, figure out how many passes we need
                            int totalRecords = _db.ItemMasters.Count();
                            // Same pass arithmetic as the inventory export with pages of 5000:
                            // 12,000 items gives 2 + 1 = 3 passes at skips 0, 5000 and 10000.
                            int runs = totalRecords / 5000;
                            runs++; //always add 1, because integer division will make it exlude remainders, adding 1 will ensure we get the last few records
                            int progressTotal = runs + 1;

                            //Send back a status message
                            ProgressHub.SendProgress("Exporting Items...", 0, progressTotal, connId);
                            // ConcurrentBag collects CSV lines from the parallel workers. It keeps
                            // no insertion order, so item rows in the file need not follow Id
                            // order.
                            ConcurrentBag<string> items = new ConcurrentBag<string>();

                            for (int x = 0; x < runs; x++)
                            {
                                // Pass x starts at item x * 5000 in Id order.
                                int skip = x * 5000;

                                // Use a Parallel ForEach to go really fast
                                Parallel.ForEach(Db.ItemMasters
                                    .Include(at => at.HomeLocation)
                                    .Include(at => at.HomeLocation.Zone)
                                    .Include(at => at.Zones)
                                    .Include(at => at.ItemMetadataList)
                                    .Include(at => at.PutawayZone)
                                    .OrderBy(it => it.Id)
                                    .Skip(skip).Take(5000).AsNoTracking().ToList(), it =>
                                    {
                                        // An exception for one item is logged and that item is
                                        // left out of the file, while the other items and passes
                                        // go on.
                                        try
                                        {
                                            ImportItemMaster i = new ImportItemMaster()
                                            {
                                                ItemNumber = it.ItemNumber,
                                                ItemDescription = it.ItemDescription,
                                                ItemWeight = (float)it.ItemWeight,
                                                ItemCube = (float)it.ItemCube,
                                                ImageUrl = it.ImageUrl,
                                                Department = it.Department
                                            };

                                            // A missing home location gives empty HomeLocation and
                                            // Zone values, and a home location without a zone
                                            // gives an empty Zone.
                                            i.HomeLocation = it.HomeLocation != null ? it.HomeLocation.Name : "";
                                            i.Zone = it.HomeLocation != null ? (it.HomeLocation.Zone != null ? it.HomeLocation.Zone.Name : "")  : "";
                                            // RestrictToZones holds only the names of the included
                                            // Zones collection.
                                            i.RestrictToZones = it.Zones.Select(zone => zone.Name).ToList();
                                            i.RequireLotNumber = it.RequireLotNumber;
                                            i.RequireSerialNumber = it.RequireSerialNumber;

                                            i.PutawayZone = it.PutawayZone != null ? it.PutawayZone.Name : "";
                                            i.RequireProuctionDate = it.RequireProductionDate;

                                            i.EnableReplenish = it.EnableRestock;
                                            i.MinQuantity = it.MinSlotQuantity;
                                            i.ReplenishQuantity = it.RestockQuantity;
                                            // A null CaseQuantity is exported as 0.
                                            i.CaseQuantity = it.CaseQuantity ?? 0;

                                            // Items with a null or empty metadata list export no
                                            // alias values.
                                            if (it.ItemMetadataList != null && it.ItemMetadataList.Any())
                                            {
                                                foreach (var meta in it.ItemMetadataList)
                                                {
                                                    // Each metadata entry opens its own short-lived
                                                    // context because workers run in parallel and an
                                                    // Entity Framework context is not meant for use by
                                                    // several threads at once.
                                                    using (DataContext db = new DataContext(site.ConnectionString))
                                                    {
                                                        var description = meta.Description;
                                                        var aliasId = meta.ItemAliasId;
                                                        // When the alias id exists in ItemAliases, the entry
                                                        // is exported with a null Value and the metadata
                                                        // description. Otherwise it is exported only if its
                                                        // description is not blank, so an entry with an
                                                        // unknown alias and an empty description is skipped.
                                                        if (db.ItemAliases.AsNoTracking().FirstOrDefault(a => a.Id == aliasId) != null)
                                                        {
                                                            ItemAliasImport itemAlias = new ItemAliasImport()
                                                            {
                                                                Value = null,
                                                                Description = description
                                                            };
                                                            i.ItemAliasValues.Add(itemAlias);
                                                        }
                                                        else if (!string.IsNullOrWhiteSpace(description))
                                                        {
                                                            ItemAliasImport itemAlias = new ItemAliasImport()
                                                            {
                                                                Description = description
                                                            };
                                                            i.ItemAliasValues.Add(itemAlias);
                                                        }
                                                    }
                                                }
                                            }

                                            // Each finished item becomes one CSV string before it
                                            // is added to the shared bag.
                                            string returnString = i.ToCSV();

                                            items.Add(returnString);
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.ErrorException("Error exporting in threaded", e);
                                        }
                                    }
                                );

                                //Send back a status message every 5000
                                ProgressHub.SendProgress("Exporting Items...", x + 1, progressTotal, connId);
                            }

                            // The lines are joined with no separator, so rows are divided only by
                            // whatever each ToCSV result itself contains.
                            data = String.Join("", items);
                            ProgressHub.SendProgress("Exporting Items...", progressTotal, progressTotal, connId);
                        }

                        string csvData = headers + data;
                        return File(new UTF8Encoding().GetBytes(csvData), "text/csv", fileName);
                    }
                }

                if (dataType == "Location")
                {
                    ImportLocation importLocation = new ImportLocation();
                    // Headers are taken from an empty ImportLocation, so the template exists even
                    // when no locations are read.
                    var headers = importLocation.ToHeaderCSV();
                    string data = string.Empty;
                    string fileName = "BlankLocations.csv";
                    if (withData)
                    {
                        // Same timestamp format as the other exports.
                        fileName = "Locations" + System.DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".csv";
                        // Only take 5000 records at a time because of the memory requirements, figure out how many passes we need
                        int totalRecords = Db.Locations.Count();
                        // Location paging matches the item export: 5000 per pass plus one extra
                        // pass, e.g. 4,999 rows gives 0 + 1 = 1 pass.
                        int runs = totalRecords / 5000;
                        runs++; //always add 1, because integer division will make it exlude remainders, adding 1 will ensure we get the last few records
                        int progressTotal = runs + 1;

                        //Send back a status message
                        ProgressHub.SendProgress("Exporting Locations...", 0, progressTotal, connId);
                        List<ImportLocation> locList = new List<ImportLocation>();
                        for (int x = 0; x < runs; x++)
                        {
                            int skip = x * 5000;
                            // ToList runs the page query, and the Select after it is deferred
                            // until AddRange enumerates it. It reads Zone, PutawayZone and Area
                            // from the loaded entities; a null zone or putaway zone gives null and
                            // a null area gives an empty name. LocType and Size are cast by
                            // numeric value into the import enums.
                            var locations = Db.Locations.OrderBy(it => it.Id).Skip(skip).Take(5000).AsNoTracking().ToList().Select(l =>
                            {
                                return new ImportLocation
                                {
                                    Name = l.Name,
                                    DisplayName = l.DisplayName,
                                    LocationType = (ImportLocationType) l.LocType,
                                    Zone = l.Zone != null ? l.Zone.Name : null,
                                    PickSequence = l.PickSequence,
                                    AllocationSequence = l.AllocationSequence,
                                    PutawaySequence = l.PutawaySequence,
                                    MultipleItems = l.MultipleItems,
                                    PickLast = l.PickLast,
                                    EnableReplenish = l.EnableRestock,
                                    PutawayZone = l.PutawayZone != null ? l.PutawayZone.Name : null,
                                    LocationSize = (ImportLocationSize) l.Size,
                                    AreaName = l.Area != null ? l.Area.Name : ""
                                };
                            });

                            // Enumerating the deferred Select here builds the ImportLocation
                            // objects for this page.
                            locList.AddRange(locations);

                            //Send back a status message every 5000 records
                            ProgressHub.SendProgress("Exporting Locations...", x + 1, progressTotal, connId);
                        }

                        System.Collections.Concurrent.ConcurrentBag<string> locBag =
                            new System.Collections.Concurrent.ConcurrentBag<string>();

                        // CSV conversion runs in parallel into a bag, so location lines may appear
                        // in the file in any order.
                        Parallel.ForEach(locList, loc =>
                        {
                            locBag.Add(loc.ToCSV());
                        });

                        
                        // Joined with no separator, as in the item export.
                        data = String.Join("", locBag);

                        ProgressHub.SendProgress("Exporting Locations...", progressTotal, progressTotal, connId);
                    }

                    string csvData = headers + data;
                    return File(new UTF8Encoding().GetBytes(csvData), "text/csv", fileName);
                }

                if (dataType == "Order")
                {
                    // Orders export only a header template: withData is ignored and no rows are
                    // read from the database.
                    ImportOrderHeader importOrder = new ImportOrderHeader();
                    
                    var headers = importOrder.ToHeaderCSV();
                    string data = string.Empty;
                    string fileName = "BlankOrders.csv";

                        string csvData = headers + data;
                        return File(new UTF8Encoding().GetBytes(csvData), "text/csv", fileName);
                }
                    else
                    {
                        // Any dataType other than the four exact names above, including ones in
                        // different letter case, returns to Index without a file.
                        return RedirectToAction("Index");
                    }
                }
            catch (Exception e)
            {
                // Any exception inside the export is logged, and the user is sent back to Index
                // rather than receiving a partial file.
                Logger.ErrorException("Error Exporting", e);
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// Accepts a posted CSV, checks that it has a .csv extension and that dataType names a
        /// MessageType, reads it into a string and passes it to SendToApi. Results go back as JSON
        /// with message and isError, except for a name without an extension or an invalid model
        /// state, which redirect to Index. RolePermission requires Edit on IMPORTEXPORT/INDEX.
        /// </summary>
        [HttpPost]
        [RolePermission("IMPORTEXPORT", "INDEX", SecurityLevel.Edit)]
        public ActionResult Upload(HttpPostedFileBase file, string dataType, string connId)
        {
            if (ModelState.IsValid)
            {
                if (file == null)
                { 
                    // A missing file part returns a JSON error instead of a redirect, so the
                    // client can show it.
                    return Content(JsonConvert.SerializeObject(
                new { message = "ERROR Sending File", isError = true }), "application/json");

                }
                else
                {
                    // A file name with no extension redirects to Index instead of returning JSON,
                    // so a client expecting JSON receives the page instead.
                    if (Path.GetExtension(file.FileName) == string.Empty)
                    {
                        return RedirectToAction("Index");
                    }
                }

                String fileName = file.FileName;

                // FileInfo is built only to read the extension of the client-supplied name, which
                // is lowercased so that .CSV is accepted too.
                FileInfo fi = new FileInfo(file.FileName);

                //Only accept CSV's
                if (fi.Extension.ToLower() != ".csv")
                {
                    Logger.Error("[{0}] is not a valid extenstion.  File extension should be .csv", fi);

                    var returnMessage = new StringBuilder();
                    returnMessage.AppendFormat("[{0}] is not a valid extenstion.  File extensions should be .csv", fi);
                    ViewBag.returnMessage = returnMessage;
                    return Content(JsonConvert.SerializeObject(
                new { message = returnMessage, isError = true }), "application/json");
                }

                //Check to make sure it's the kind of import we support
                MessageType messageType;
                // dataType must match a MessageType name exactly, because this overload is
                // case-sensitive: ImportItemMaster works but Item, as used by Download, does not.
                // Numeric strings also parse, so "2" becomes ImportInventory, and an undefined
                // number such as "9" parses and reaches the default case in SendToApi.
                if (!Enum.TryParse(dataType, out messageType))
                {
                    Logger.Error("[{0}] is not a valid message type.  Check the documentation for a list of valid types", dataType);

                    var returnMessage = new StringBuilder();
                    returnMessage.AppendFormat("[{0}] is not a valid message type.  Check the documentation for a list of valid types", dataType);
                    ViewBag.returnMessage = returnMessage;
                    return Content(JsonConvert.SerializeObject(
                new { message = returnMessage, isError = true }), "application/json");

                }

                // Convert the file to a string to pass to ImportApiController
                var data = new StreamReader(file.InputStream).ReadToEnd();

                // SendToApi does the parsing and the per-record calls, and ErrorCode 0 means every
                // record was accepted.
                var result = SendToApi(messageType, data, connId, fileName);
                if (result.ErrorCode != 0)
                {
                    Logger.Error("Error Importing Data. [{0}]", result.Message);
                    // On failure the message may hold the comma-joined errors of every rejected
                    // record.
                    ViewBag.returnMessage = result.Message;

                    return Content(JsonConvert.SerializeObject(
                new { message = result.Message, isError = true }), "application/json");
                }
                else
                {
                    return Content(JsonConvert.SerializeObject(
                new { message = result.Message, isError = false }), "application/json");
                }
            }

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Takes some data and tries to import it as Items, Locations, Inventory or Orders
        /// </summary>
        /// <param name="messageType">Type of import to run</param>
        /// <param name="csvdata">Data we've pulled from the CSV</param>
        /// <returns></returns>
        private ImportResponse SendToApi(MessageType messageType, String csvdata, string connId, string fileName)
        {
            // Having to use CSV helper
            CsvReader csv = new CsvReader(new StringReader(csvdata));
            // A header row is required, and headers are matched after trimming and lowercasing, so
            // letter case and surrounding spaces in column names do not matter.
            csv.Configuration.HasHeaderRecord = true;
            csv.Configuration.PrepareHeaderForMatch = header => header.Trim().ToLower();
            // Field values are trimmed of surrounding whitespace before they are converted.
            csv.Configuration.TrimOptions = CsvHelper.Configuration.TrimOptions.Trim;
            // Setting these handlers to null makes missing columns and unmatched headers
            // non-fatal, so absent fields keep their default values instead of throwing.
            csv.Configuration.MissingFieldFound = null;
            csv.Configuration.HeaderValidated = null;
            // Counter and responses are used by whichever case runs. Counter counts processed
            // records for progress, and responses keeps only the responses of failed records.
            int Counter = 0;
            List<ImportResponse> responses = new List<ImportResponse>();
            switch (messageType)
            {
                case MessageType.ImportItemMaster:
                    // Convert the string into a list of Item Masters
                    List<FlatImportItem> items;
                    try
                    {
                        // ToList forces the whole file to be read inside the try, so malformed
                        // data fails here and becomes a translation error that names the file.
                        items = csv.GetRecords<FlatImportItem>().ToList();
                    }
                    catch (Exception)
                    {
                        return new ImportResponse()
                        {
                            ErrorCode = 1,
                            Message = "Could not translate file (" + fileName + ") to Item(s)"
                        };
                    }
                    // Flat rows are converted into ImportItemMaster objects, and the count checked
                    // and reported below is that of the converted items, not of the CSV rows.
                    var importItems = FlatImportItem.CreateImportItems(items);

                    // A file that has a header but produces no items ends here with Error Reading
                    // File.
                    if (importItems.Count < 1)
                    {
                        return new ImportResponse()
                        {
                            ErrorCode = 1,
                            Message = "Error Reading File"
                        };
                    }
                    else
                    {
                        // Add or Update the ItemMaster via the WebAPI
                        ItemApiController ctrl = DependencyResolver.Current.GetService<ItemApiController>();
                        // Each item is sent to the API controller on its own, so a failing record
                        // does not stop the loop and is only collected for the final message.
                        foreach (ImportItemMaster i in importItems)
                        {
                            ImportResponse response = ctrl.AddOrUpdateItem(i);
                            if (response.ErrorCode != 0)
                            {
                                responses.Add(response);
                            }
                            Counter++;

                            //Send back a status message every record
                            ProgressHub.SendProgress("Uploading Items...", Counter, importItems.Count, connId);
                        }

                        // Worked case: 10 items with 3 failures skips this branch, logs Imported 7
                        // Items, Errors with 3, and returns ErrorCode 1 with the three messages
                        // joined by commas.
                        if (responses.Count == 0)
                        {
                            Logger.Debug("Successfully delivered {0} Items to Tablet Director, Error Count {1}", 
                                importItems.Count() - responses.Count, responses.Count);
                            return new ImportResponse() { ErrorCode = 0, Message = "Success" };
                        }
                        else
                        {
                            Logger.Debug("Imported {0} Items, Errors with {1}", importItems.Count() - responses.Count, responses.Count);
                            var errorString =
                                String.Join(",",
                                    responses.Select(e => e.Message));
                            return new ImportResponse() { ErrorCode = 1, Message = errorString };
                        }
                    }
                case MessageType.ImportLocation:
                    // Convert the string into Import Locations
                    List<ImportLocation> locations;
                    try
                    {
                        // Location rows map directly onto ImportLocation, with no flat-to-nested
                        // conversion step.
                        locations = csv.GetRecords<ImportLocation>().ToList();
                    }
                    catch (Exception)
                    {
                        return new ImportResponse()
                        {
                            ErrorCode = 1,
                            Message = "Could not translate file (" + fileName + ") to Location(s)"
                        };
                    }

                    // A header-only location file ends here with Error Reading File.
                    if (locations.Count < 1)
                    {
                        return new ImportResponse()
                        {
                            ErrorCode = 1,
                            Message = "Error Reading File"
                        };
                    }
                    else
                    {
                        // Add or Update the Location via the WebAPI
                        LocationApiController ctrl = DependencyResolver.Current.GetService<LocationApiController>();
                        // Locations are added or updated one at a time, and progress is sent after
                        // each one with the location count as the total.
                        foreach (ImportLocation i in locations)
                        {
                            ImportResponse response = ctrl.AddOrUpdateLocation(i);
                            if (response.ErrorCode != 0)
                            {
                                responses.Add(response);
                            }
                            Counter++;

                            //Send back a status message every record
                            ProgressHub.SendProgress("Uploading Locations...", Counter, locations.Count, connId);
                        }

                        if (responses.Count == 0)
                        {
                            Logger.Debug("Successfully delivered {0} Locations to Tablet Director, Error Count {1}", locations.Count() - responses.Count, responses.Count);
                            return new ImportResponse() { ErrorCode = 0, Message = "Success" };
                        }
                        else
                        {
                            Logger.Debug("Imported {0} Locations, Errors with {1}", locations.Count() - responses.Count, responses.Count);
                            var errorString =
                                String.Join(",",
                                    responses.Select(e => e.Message));
                            return new ImportResponse() { ErrorCode = 1, Message = errorString };
                        }
                    }
                case MessageType.ImportInventory:
                    // Convert the string into Inventory Items
                    List<ImportInventory> inventory;
                    try
                    {
                        // Inventory rows map directly onto ImportInventory.
                        inventory = csv.GetRecords<ImportInventory>().ToList();
                    }
                    catch (Exception)
                    {
                        return new ImportResponse()
                        {
                            ErrorCode = 1,
                            Message = "Could not translate file (" + fileName + ") to Inventory"
                        };
                    }

                    // A header-only inventory file ends here with Error Reading File.
                    if (inventory.Count < 1)
                    {
                        return new ImportResponse()
                        {
                            ErrorCode = 1,
                            Message = "Error Reading File"
                        };
                    }
                    else
                    {
                        // Add the Inventory via the WebAPI
                        InventoryApiController ctrl = DependencyResolver.Current.GetService<InventoryApiController>();
                        // Each inventory row is added through AddInventory, and failures are
                        // collected without stopping the loop.
                        foreach (ImportInventory i in inventory)
                        {
                            ImportResponse response = ctrl.AddInventory(i);
                            if (response.ErrorCode != 0)
                            {
                                responses.Add(response);
                            }
                            Counter++;

                            //Send back a status message every record
                            ProgressHub.SendProgress("Uploading Inventory...", Counter, inventory.Count, connId);
                        }

                        if (responses.Count == 0)
                        {
                            Logger.Debug("Successfully delivered {0} Inventory Items to Tablet Director, Error Count {1}", inventory.Count() - responses.Count, responses.Count);
                            return new ImportResponse() { ErrorCode = 0, Message = "Success" };
                        }
                        else
                        {
                            Logger.Debug("Imported {0} Inventory, Errors with {1}", inventory.Count() - responses.Count, responses.Count);
                            var errorString =
                                String.Join(",",
                                    responses.Select(e => e.Message));
                            return new ImportResponse() { ErrorCode = 1, Message = errorString };
                        }
                    }
                case MessageType.ImportOrder:
                    List<ImportOrderHeader> orders;
                    try
                    {
                        // Converting flat rows into order headers happens inside the try, so a
                        // failure in that step is also reported as Could not translate file.
                        orders = FlatImportOrder.CreateImportOrderHeaders(csv.GetRecords<FlatImportOrder>().ToList());
                    }
                    catch (Exception)
                    {
                        return new ImportResponse()
                        {
                            ErrorCode = 1,
                            Message = "Could not translate file (" + fileName + ") to Orders"
                        };
                    }
                    // The empty check counts converted order headers, not CSV rows.
                    if (orders.Count < 1)
                    {
                        return new ImportResponse()
                        {
                            ErrorCode = 1,
                            Message = "Error Reading File"
                        };
                    }
                    else
                    {
                        // Add the Orders via the WebAPI
                        OrderApiController ctrl = DependencyResolver.Current.GetService<OrderApiController>();
                        // Progress totals for orders use the number of order headers, so several
                        // rows for one order count as one step.
                        foreach (ImportOrderHeader o in orders)
                        {
                            ImportResponse response = ctrl.AddOrder(o);
                            if (response.ErrorCode != 0)
                            {
                                responses.Add(response);
                            }
                            Counter++;

                            //Send back a status message every record
                            ProgressHub.SendProgress("Uploading Orders...", Counter, orders.Count, connId);
                        }

                        if (responses.Count == 0)
                        {
                            // This success log passes only the order count, unlike the other
                            // cases, which also log an error count of zero.
                            Logger.Debug("Successfully delivered {0} Orders to Tablet Director", orders.Count());
                            return new ImportResponse() { ErrorCode = 0, Message = "Success" };
                        }
                        else
                        {
                            Logger.Debug("Imported {0} Orders, Errors with {1}", orders.Count - responses.Count, responses.Count);
                            var errorString =
                                String.Join(",",
                                    responses.Select(e => e.Message));
                            return new ImportResponse() { ErrorCode = 1, Message = errorString };
                        }
                    }
                // If we didn't get a recognized message type, return the error.
                default:
                    // Reached only by a MessageType value outside the four named members, such as
                    // an undefined numeric string parsed by Enum.TryParse in Upload.
                    return new ImportResponse() { ErrorCode = 1, Message = "Error Determining Type." };
            }
        }

        /// <summary>
        /// Enum for the supported import types
        /// </summary>
        private enum MessageType
        {
            /// <summary>
            /// Member names are the dataType strings that Upload accepts, and their values run from
            /// 0 in declaration order, which is also what numeric dataType strings map to.
            /// </summary>
            ImportItemMaster,
            ImportLocation,
            ImportInventory,
            ImportOrder
        }

        #endregion
    }
}
