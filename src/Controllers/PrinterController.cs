/*
 * Serves the web pages and JSON endpoints that manage printers, print stations and the queue of
 * stored print messages for one site. The constructor first resolves the site from the request's
 * host name through the master database, then opens that site's own DataContext. Every action
 * reads and writes through that context, and Dispose releases it. Uploaded files are stored as
 * base64 text in PrintMessages. The queue page loads its rows as JSON from PrinterQueueData, opens
 * single documents through ShowPdf, and sends bulk actions to SaveSelected, which runs each
 * selected id through Save.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Filters;
using TabletDirector.Services;

namespace TabletDirector.Controllers
{
    /// <summary>
    /// Each action works on the site database chosen in the constructor, so two hosts served by the
    /// same application see different printers and queues.
    /// </summary>
    public class PrinterController : Controller
    {
        private ILoggerService Logger { get; set; }
        /// <summary>
        /// Tenant context built in the constructor from the matched site's connection string; it
        /// lives for the whole request and is disposed in Dispose.
        /// </summary>
        private DataContext Db { get; set; }
        private ISecurity SecurityService { get; set; }
        /// <summary>
        /// Used by Save's "reprint" case, which pushes the reprint notice through it.
        /// </summary>
        private HostService HostService { get; set; }

        /// <summary>
        /// Picks the site for this request before any action runs, using the request's host name as
        /// the key into the master Sites table.
        /// </summary>
        public PrinterController(ILoggerService logger, DataContext _Db, ISecurity security, HostService hostService)
        {
            Logger = logger;
            HostService = hostService;
            // Only the host part of the request URL is taken, so the scheme, port and path play no
            // part in choosing a site.
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;

            // The master context is disposed when this block ends; only the tenant DataContext
            // built inside it outlives the constructor.
            using (var db = new MasterDataContext())
            {
                Site site;
                // The host name is checked only when more than one site exists; with a single
                // site, that site is used whatever host the request came in on.
                if (db.Sites.Count() > 1)
                {
                    site = db.Sites.FirstOrDefault(s => s.HostName == hostName);
                    if (site == null)
                    {
                        // An unknown host ends the request with status 500, a description naming
                        // the host and no body; the constructor then returns before Db and
                        // SecurityService are set.
                        System.Web.HttpContext.Current.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                        System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                        System.Web.HttpContext.Current.Response.SuppressContent = true;
                        System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                        return;
                    }
                }
                else
                {
                    site = db.Sites.FirstOrDefault();
                }

                // For a standalone site, the connection string named "DataContext" in the
                // application's own config replaces the stored one. The change is made on the
                // loaded entity only and is not saved to the master database.
                if (site.IsStandalone)
                {
                    site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
                }

                Db = new DataContext(site.ConnectionString);
            }

            this.SecurityService = security;
        }

        /// <summary>
        /// RolePermission decides whether the page opens at all; the lookup below decides only
        /// whether it opens editable. A user with a level other than Edit still sees the list, with
        /// CanEdit false.
        /// </summary>
        [RolePermission("PRINTER", "INDEX")]
        public ViewResult Index()
        {
            bool canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "PRINTER", "INDEX") == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            return View(Db.Printers.ToList());
        }

        /// <summary>
        /// Creating a printer is gated by the INDEX permission key, not a separate create key.
        /// </summary>
        [RolePermission("PRINTER", "INDEX")]
        public ActionResult Create()
        {
            return View();
        }

        [HttpPost]
        [RolePermission("PRINTER", "INDEX")]
        public ActionResult Create(Printer printer)
        {
            // On a valid model the printer is saved and the user goes back to the list; otherwise
            // the form is shown again with the values they entered.
            if (ModelState.IsValid)
            {
                Db.Printers.Add(printer);
                Db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(printer);
        }

        [RolePermission("PRINTER", "EDIT")]
        public ActionResult Edit(int id)
        {
            // Find returns null when no printer has this id, and the view then receives a null
            // model.
            Printer printer = Db.Printers.Find(id);

            bool canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "PRINTER", "EDIT") == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            return View(printer);
        }

        [HttpPost]
        [RolePermission("PRINTER", "EDIT")]
        public ActionResult Edit(Printer printer)
        {
            // The name check leaves out the printer's own Id, so saving a printer under its
            // current name passes. Renaming printer 3 to a name printer 5 already has is rejected.
            if (ModelState.IsValid)
            {
                //Make sure printer doesn't already exist
                var lookupStation = Db.Printers.Any(b => b.Name == printer.Name && b.Id != printer.Id);
                if (lookupStation)
                {
                    ModelState.AddModelError("ErrorMessage", "An Printer with the same name already exists");
                    return View(printer);
                }

                // Marking the whole entity Modified writes every scalar column from the posted
                // object, not just the fields that changed.
                Db.Entry(printer).State = EntityState.Modified;
                Db.SaveChanges();
                // Redirects to the GET Edit action after saving, so refreshing the page does not
                // post the form again.
                return RedirectToAction("Edit", new { id = printer.Id });
            }
            // ViewBag does not carry over from the GET request, so CanEdit is worked out again
            // before the invalid form is redisplayed.
            bool canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "PRINTER", "EDIT") == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            return View(printer);
        }

        public ActionResult CreatePrintQueueJob()
        {
            // The view gets every printer, for the printer choice on the job form.
            ViewBag.Printers = Db.Printers.ToList();
            return View();
        }

        public ActionResult CreatePrintStation()
        {
            ViewBag.Printers = Db.Printers.ToList();
            return View();
        }

        [HttpPost]
        public ActionResult CreatePrintStation(PrintStation station)
        {
            // After SaveChanges, Entity Framework has filled in station.Id with the generated key,
            // which the redirect below uses.
            if (ModelState.IsValid)
            {
                Db.PrintStations.Add(station);
                Db.SaveChanges();
                return RedirectToAction("EditPrintStation", new { id = station.Id });
            }
            // The printer list is loaded again because a POST starts with an empty ViewBag.
            ViewBag.Printers = Db.Printers.ToList();
            return View(station);
        }

        public ActionResult EditPrintStation(int id)
        {
            PrintStation station = Db.PrintStations.Find(id);
            ViewBag.Printers = Db.Printers.ToList();

            bool canEdit = false;
            var userId = User.Identity.GetUserId();
            // Print station pages use their own permission key, EDITPRINTSTATION, to decide
            // editability, and neither action carries a RolePermission attribute.
            if (SecurityService.GetSecurityLevel(userId, "PRINTER", "EDITPRINTSTATION") == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            return View(station);
        }

        [HttpPost]
        public ActionResult EditPrintStation(PrintStation station)
        {
            if (ModelState.IsValid)
            {
                //Make sure station doesn't already exist
                var lookupStation = Db.PrintStations.Any(b => b.Name == station.Name && b.Id != station.Id);
                if (lookupStation)
                {
                    ModelState.AddModelError("ErrorMessage", "An Printer with the same name already exists");
                    ViewBag.Printers = Db.Printers.ToList();
                    return View(station);
                }

                Db.Entry(station).State = EntityState.Modified;
                Db.SaveChanges();
                return RedirectToAction("EditPrintStation", new { id = station.Id });
            }
            ViewBag.Printers = Db.Printers.ToList();
            // On the invalid-model path, Printer1Id and Printer2Id are also set to the full
            // printer list, next to Printers.
            ViewBag.Printer1Id = Db.Printers.ToList();
            ViewBag.Printer2Id = Db.Printers.ToList();

            bool canEdit = false;
            var userId = User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "PRINTER", "EDITPRINTSTATION") == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            return View(station);
        }

        public ActionResult PrintStations()
        {
            return View(Db.PrintStations.ToList());
        }

        public ActionResult SuggestPrintStation(string term)
        {
            // Matches names containing the term in any letter case. The first ten matching rows
            // are taken, and only those ten are then sorted by name.
            var station = Db.PrintStations.Where(l => l.Name.ToLower().Contains(term.ToLower())).Take(10).OrderBy(l => l.Name);
            // Each match becomes a label/id pair, and the list is returned as JSON that GET
            // requests may read, for type-ahead station pickers.
            var models = station.Select(l => new { label = l.Name, id = l.Id });
            return Json(models, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Replies with JSON for a missing file, a rejected extension and a success. It redirects
        /// to Index when the file name has no extension or the model state is invalid.
        /// </summary>
        [HttpPost]
        public ActionResult Upload(HttpPostedFileBase file, string printerName, string customField, string refNumber, string station, 
            string connId)
        {
            var documentUtility = new DocumentServices.DocumentUtilities();
            if (ModelState.IsValid)
            {
                if (file == null)
                {
                    return Content(JsonConvert.SerializeObject(new { ErrorMessage = "ERROR Sending File", HasError = true }), "application/json");
                }
                // A file name with no extension gets a redirect rather than a JSON error, so the
                // caller receives a page instead of the error object.
                if (Path.GetExtension(file.FileName) == String.Empty)
                {
                    return RedirectToAction("Index");
                }

                // If no printer has exactly this name, printer is null and the message is saved
                // with no printer.
                var printer = Db.Printers.FirstOrDefault(p => p.Name == printerName);

                //extension check
                var fileinfo = new FileInfo(file.FileName);
                // Extensions are compared in lower case, so "Label.PDF" is accepted. Only .pdf,
                // .doc, .docx and .txt get past this check.
                if (fileinfo.Extension.ToLower() != ".pdf" && fileinfo.Extension.ToLower() != ".doc" && fileinfo.Extension.ToLower() != ".docx" && fileinfo.Extension.ToLower() != ".txt")
                {
                    Logger.Error("[{0}] is not a valid extenstion.  File extension should be: .pdf, .doc/docx, .txt", fileinfo);
                    var returnMessage = new StringBuilder();
                    returnMessage.AppendFormat("[{0}] is not a valid extenstion.  File extensions should be .pdf", fileinfo);
                    ViewBag.returnMessage = returnMessage;
                    return Content(JsonConvert.SerializeObject(new { ErrorMessage = returnMessage, HasError = true }), "application/json");
                }

                //convert and save
                var printFile = new PrintMessage();
                // The whole upload is buffered in memory and then base64 encoded, so the stored
                // text is about four thirds of the file size: a 300 KB file becomes roughly 400 KB
                // of text.
                MemoryStream target = new MemoryStream();
                file.InputStream.CopyTo(target);
                var fileData = Convert.ToBase64String(target.ToArray());
                var fileName = file.FileName;
                // The creation time is local server time. PrinterQueueData later matches this
                // value by calendar day.
                printFile.CreateDateTime = DateTime.Now;
                printFile.DocumentData = fileData;
                printFile.DocumentName = fileName;
                // Only .txt can reach the default case, because the check above has already
                // rejected every other extension.
                switch (fileinfo.Extension.ToLower())
                {
                    case ".pdf":
                        printFile.DocumentType = Models.Enums.DocumentType.PDF;
                        break;
                    case ".docx":
                    case ".doc":
                        printFile.DocumentType = Models.Enums.DocumentType.DOC;
                        break;
                    default:
                        printFile.DocumentType = Models.Enums.DocumentType.TXT;
                        break;
                }
                printFile.Printer = printer;
                // The station text is stored as given in Queue; it is not looked up in
                // PrintStations.
                printFile.Queue = station;
                printFile.ReferenceNumber = refNumber;
                printFile.CustomField1 = customField;

                // Once saved, the message shows in PrinterQueueData under the day it was created.
                Db.PrintMessages.Add(printFile);
                Db.SaveChanges();

                return Content(JsonConvert.SerializeObject(new { ErrorMessage = "Successful", HasError = false }), "application/json");
            }

            return RedirectToAction("Index");
        }

        // GET: /Printer/Delete/5
        [RolePermission("PRINTER", "INDEX")]
        public ActionResult Delete(int id)
        {
            Printer printer = Db.Printers.Find(id);
            return View(printer);
        }

        // POST: /Printer/Delete/5
        [HttpPost, ActionName("Delete")]
        [RolePermission("PRINTER", "INDEX")]
        public ActionResult DeleteConfirmed(int id)
        {
            Printer printer = Db.Printers.Find(id);
            Db.Printers.Remove(printer);
            Db.SaveChanges();
            return RedirectToAction("Index");
        }

        public ActionResult DeletePrintStation(int id)
        {
            PrintStation station = Db.PrintStations.Find(id);
            return View(station);
        }

        // POST: /Printer/DeletePrintStation/5
        [HttpPost, ActionName("DeletePrintStation")]
        public ActionResult DeletePrintStationConfirmed(int id)
        {
            PrintStation station = Db.PrintStations.Find(id);
            Db.PrintStations.Remove(station);
            Db.SaveChanges();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// The queue page is always editable. The page size comes from an AppSettings object stored
        /// in HttpContext.Items under "settings" by other code earlier in the request.
        /// </summary>
        public ActionResult PrinterQueue()
        {
            ViewBag.CanEdit = true;
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();
            ViewBag.Printers = Db.Printers.ToList();

            return View();
        }

        /// <summary>
        /// printed 0 selects Pending jobs and any other value selects every non-Pending status.
        /// With no date the day is today by server clock. Days are matched by year, month and day,
        /// so a job created at 23:59 is on its own day and one at 00:00 is on the next.
        /// </summary>
        public ActionResult PrinterQueueData(int printed = 0, DateTime? date = null)
        {
            var now = System.DateTime.Now;
            List<PrintJobDisplay> retVal = new List<PrintJobDisplay>();

            if (!date.HasValue)
            {
                // The status is compared as an int on both sides. Value repeats Id, and
                // DocumentData is never filled, so the JSON carries no document content; ShowPdf
                // fetches a document by id instead.
                retVal = printed == 0 ?
                    Db.PrintMessages.Where(p => p.CreateDateTime.Year == now.Year && p.CreateDateTime.Month == now.Month && p.CreateDateTime.Day == now.Day && ((int)p.PrintStatus) == (int)PrintMessageStatus.Pending)
                        .Select(p => new PrintJobDisplay()
                        {
                            Id = p.Id,
                            Printed = p.PrintStatus.ToString(),
                            Printer = p.Printer.Name,
                            DocumentType = p.DocumentType.ToString(),
                            DocumentName = p.DocumentName,
                            ReferenceNumber = p.ReferenceNumber,
                            eCommerceStore = p.eCommerceStore,
                            CreateDateTime = p.CreateDateTime,
                            CustomField1 = p.CustomField1,
                            CustomField2 = p.CustomField2,
                            CustomField3 = p.CustomField3,
                            CustomField4 = p.CustomField4,
                            CustomField5 = p.CustomField5,
                            Station = p.Queue,
                            Value = p.Id,
                            PrintedDateTime = p.PrintedDateTime
                        }).ToList()
                    : Db.PrintMessages.Where(p => p.CreateDateTime.Year == now.Year && p.CreateDateTime.Month == now.Month && p.CreateDateTime.Day == now.Day && ((int)p.PrintStatus) != (int)PrintMessageStatus.Pending)
                        .Select(p => new PrintJobDisplay()
                        {
                            Id = p.Id,
                            Printed = p.PrintStatus.ToString(),
                            Printer = p.Printer.Name,
                            DocumentType = p.DocumentType.ToString(),
                            DocumentName = p.DocumentName,
                            ReferenceNumber = p.ReferenceNumber,
                            eCommerceStore = p.eCommerceStore,
                            CreateDateTime = p.CreateDateTime,
                            CustomField1 = p.CustomField1,
                            CustomField2 = p.CustomField2,
                            CustomField3 = p.CustomField3,
                            CustomField4 = p.CustomField4,
                            CustomField5 = p.CustomField5,
                            Station = p.Queue,
                            Value = p.Id,
                            PrintedDateTime = p.PrintedDateTime
                        }).ToList();
            }
            else
            {
                // Same two queries as above, with the requested date's calendar day in place of
                // today.
                retVal = printed == 0 ?
                    Db.PrintMessages.Where(p => p.CreateDateTime.Year == date.Value.Year && p.CreateDateTime.Month == date.Value.Month && p.CreateDateTime.Day == date.Value.Day && ((int)p.PrintStatus) == (int)PrintMessageStatus.Pending)
                        .Select(p => new PrintJobDisplay()
                        {
                            Id = p.Id,
                            Printed = p.PrintStatus.ToString(),
                            Printer = p.Printer.Name,
                            DocumentType = p.DocumentType.ToString(),
                            DocumentName = p.DocumentName,
                            ReferenceNumber = p.ReferenceNumber,
                            eCommerceStore = p.eCommerceStore,
                            CreateDateTime = p.CreateDateTime,
                            CustomField1 = p.CustomField1,
                            CustomField2 = p.CustomField2,
                            CustomField3 = p.CustomField3,
                            CustomField4 = p.CustomField4,
                            CustomField5 = p.CustomField5,
                            Station = p.Queue,
                            Value = p.Id,
                            PrintedDateTime = p.PrintedDateTime
                        }).ToList()
                    : Db.PrintMessages.Where(p => p.CreateDateTime.Year == date.Value.Year && p.CreateDateTime.Month == date.Value.Month && p.CreateDateTime.Day == date.Value.Day && ((int)p.PrintStatus) != (int)PrintMessageStatus.Pending)
                        .Select(p => new PrintJobDisplay()
                        {
                            Id = p.Id,
                            Printed = p.PrintStatus.ToString(),
                            Printer = p.Printer.Name,
                            DocumentType = p.DocumentType.ToString(),
                            DocumentName = p.DocumentName,
                            ReferenceNumber = p.ReferenceNumber,
                            eCommerceStore = p.eCommerceStore,
                            CreateDateTime = p.CreateDateTime,
                            CustomField1 = p.CustomField1,
                            CustomField2 = p.CustomField2,
                            CustomField3 = p.CustomField3,
                            CustomField4 = p.CustomField4,
                            CustomField5 = p.CustomField5,
                            Station = p.Queue,
                            Value = p.Id,
                            PrintedDateTime = p.PrintedDateTime
                        }).ToList();
            }

            // The rows are serialized with Newtonsoft.Json and returned with an application/json
            // content type.
            return Content(JsonConvert.SerializeObject(retVal), "application/json");
        }

        /// <summary>
        /// Turns a stored message into something a browser can display. DOC and HTML become PDF
        /// through DocumentUtilities, ZPL is rendered to PDF by a remote label service, TXT is
        /// returned as text, and any other type is sent back as its raw stored string.
        /// </summary>
        public ActionResult ShowPdf(int id)
        {
            var documentUtility = new DocumentServices.DocumentUtilities();
            var doc = Db.PrintMessages.Find(id);
            List<Byte> displayThis = new List<Byte>();
            var mimeType = "";
            switch (doc.DocumentType)
            {
                case Models.Enums.DocumentType.DOC:
                    // The stored base64 is decoded to the original Word bytes before being
                    // converted to PDF.
                    displayThis.AddRange(documentUtility.ConvertWordDocumentToPdf(Convert.FromBase64String(doc.DocumentData)));
                    mimeType = "application/pdf";
                    break;
                case Models.Enums.DocumentType.PDF:
                    displayThis.AddRange(Convert.FromBase64String(doc.DocumentData));
                    mimeType = "application/pdf";
                    break;
                case Models.Enums.DocumentType.HTML:
                    // HTML is stored as base64 of UTF-8 text, so it is decoded to a string before
                    // the PDF conversion.
                    var docData = documentUtility.ConvertHtmlToPdfByteArray(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(doc.DocumentData)));
                    mimeType = "application/pdf";
                    displayThis.AddRange(docData);
                    break;
                case Models.Enums.DocumentType.ZPL:
                    Byte[] bytes = Convert.FromBase64String(doc.DocumentData);
                    // The rendering address comes from the LabelRenderingUrl app setting, with a
                    // built-in fallback when the setting is absent. The Accept header below picks
                    // the output format the service returns.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["LabelRenderingUrl"] ?? "http://api.labelary.com/v1/printers/8dpmm/labels/4x6/0/"); //<-------<< change according to desired output (printing or pdf) change also the accept attribute
                    request.Method = "POST";
                    request.Accept = "application/pdf"; //<-------<< change from pdf to image/png for image - see the api for further options <<<<<<<<
                    // The decoded ZPL bytes are written as the raw request body, and ContentLength
                    // must equal their count.
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = bytes.Length;
                    Stream requestStream = request.GetRequestStream();
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                    mimeType = "application/pdf";
                    // If the service call throws a WebException, nothing is added, and the
                    // response is a zero-length body labelled as PDF.
                    try
                    {
                        Stream responseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
                        MemoryStream memStream = new MemoryStream();
                        responseStream.CopyTo(memStream);
                        displayThis.AddRange(memStream.ToArray());
                    }
                    catch (System.Net.WebException)
                    {
                    }
                    break;
                // Text is decoded from base64 as UTF-8 and returned directly, skipping the File
                // result below.
                case Models.Enums.DocumentType.TXT: //just return the text contents
                    
                    var textBytes = Convert.FromBase64String(doc.DocumentData);
                    var text = System.Text.Encoding.UTF8.GetString(textBytes);
                    return Content(text, "text/plain");
                default:
                    // Here the stored base64 string is not decoded; its characters are written out
                    // as UTF-16 bytes under a text/plain type.
                    displayThis.AddRange(System.Text.Encoding.Unicode.GetBytes(doc.DocumentData));
                    mimeType = "text/plain";
                    break;
            }

            var result = File(displayThis.ToArray(), mimeType);
            return result;
        }

        /*
         * Data Posted from clicking on the button
         * Tied to the actionMethod buttons
         * changePrinter - Used to change one or more printer selected items in to a single printer.
         * changeStation - Used to change one or more Generic printer queue selected items in to a specific generic printer station
         * 
         */
        public class PrinterActionData
        {
            /// <summary>
            /// Ids of the queue rows the user selected; each one is handled in turn by Save.
            /// </summary>
            public int[] itemIds { get; set; }
            /// <summary>
            /// Must be one of "printed", "reprint", "changePrinter", "clearPrinter",
            /// "changeStation" or "delete"; any other value changes nothing.
            /// </summary>
            public string actionMethod { get; set; }
            /// <summary>
            /// Read only by the changeStation action.
            /// </summary>
            public string station { get; set; }
            /// <summary>
            /// Printer id read only by changePrinter; it is 0 when not posted, which normally finds
            /// no printer and gives "Printer not selected".
            /// </summary>
            public int printer { get; set; }
        }

        /// <summary>
        /// Each id is saved on its own, so items saved before a failing one stay changed. If three
        /// items fail with changePrinter, the message is "Printer not selected,Printer not
        /// selected,Printer not selected".
        /// </summary>
        public ActionResult SaveSelected(PrinterActionData data)
        {
            List<ErrorCheck> responses = new List<ErrorCheck>();
            foreach (var item in data.itemIds)
            {
                var response = Save(item, data.actionMethod, data.station, data.printer);
                responses.Add(response);
            }

            if (responses.Any(r => r.HasError == true))
            {
                string errorMessage = string.Join(",", responses.Where(r => r.HasError == true).Select(r => r.ErrorMessage));
                return Content(JsonConvert.SerializeObject(new { ErrorMessage = errorMessage, HasError = true }));
            }
            string errorMessageSuccess = "Success";
            return Content(JsonConvert.SerializeObject(new { ErrorMessage = errorMessageSuccess, HasError = false }));
        }

        /// <summary>
        /// One row of the queue grid, as filled by PrinterQueueData and serialized to JSON.
        /// </summary>
        public class PrintJobDisplay
        {
            public int Id { get; set; }
            /// <summary>
            /// Filled with the same value as Id.
            /// </summary>
            public int Value{ get; set; }
            public string Printed { get; set; }
            /// <summary>
            /// Not set by this controller, so it is false in every row it returns.
            /// </summary>
            public bool Selected { get; set; }
            public string DocumentName { get; set; }
            /// <summary>
            /// Left null in queue rows so the grid JSON stays small.
            /// </summary>
            public string DocumentData { get; set; }
            public string DocumentType { get; set; }
            public string ReferenceNumber { get; set; }
            public string Station { get; set; }
            public string Printer { get; set; }
            public string eCommerceStore { get; set; }
            public DateTime CreateDateTime { get; set; }
            public DateTime? PrintedDateTime { get; set; }
            public string CustomField1 { get; set; }
            public string CustomField2 { get; set; }
            public string CustomField3 { get; set; }
            public string CustomField4 { get; set; }
            public DateTime? CustomField5 { get; set; }
        }

        /// <summary>
        /// Each case loads the message by id and calls SaveChanges at once. An unknown actionMethod
        /// falls through the switch and still returns Success.
        /// </summary>
        private ErrorCheck Save(int id, string actionMethod, string station, int printer = 0)
        {
            switch (actionMethod)
            {
                case "printed":
                    var pm = Db.PrintMessages.Find(id);
                    pm.PrintStatus = PrintMessageStatus.Printed;
                    Db.SaveChanges();
                    break;
                // The status goes back to Pending and is saved before the host is notified. The
                // ReprintMessage copies the message's details but not its DocumentData.
                case "reprint":
                    var message = Db.PrintMessages.Find(id);
                    message.PrintStatus = PrintMessageStatus.Pending;
                    Db.SaveChanges();
                    var reprintModel = new ReprintMessage()
                    {
                        ReferenceNumber = message.ReferenceNumber,
                        CreateDateTime = message.CreateDateTime,
                        CustomField1 = message.CustomField1,
                        CustomField2 = message.CustomField2,
                        CustomField3 = message.CustomField3,
                        CustomField4 = message.CustomField4,
                        CustomField5 = message.CustomField5,
                        eCommerceStore = message.eCommerceStore,
                        DocumentType = message.DocumentType,
                        DocumentName = message.DocumentName,
                        PrintedDateTime = message.PrintedDateTime,
                        PrintQueue = message.Queue
                    };

                    //Find out if it has a printer 
                    if (message.Printer != null)
                    {
                        //Figure out if the printer has a host name, if not, the actual name will be fine. 
                        var printerMessaging = !String.IsNullOrEmpty(message.Printer.HostName) ? message.Printer.HostName : message.Printer.Name;
                        reprintModel.Printer = printerMessaging;
                    }
                    else
                    {
                        // An empty string, rather than null, stands for a message with no printer.
                        reprintModel.Printer = "";
                    }
                    reprintModel.Id = message.Id;
                    // Sent after the status change is already committed, so if this call fails the
                    // message stays Pending.
                    HostService.SendReprintMessage(reprintModel);
                    break;
                case "changePrinter":
                    // Checked before any message is loaded, so an invalid printer leaves the
                    // message unchanged and returns the error instead.
                    var printerData = Db.Printers.Find(printer);
                    if (printerData == null)
                    {
                        return ErrorCheck.Error("Printer not selected");
                    }
                    var item = Db.PrintMessages.Find(id);
                    item.Printer = printerData;
                    Db.SaveChanges();
                    break;
                case "clearPrinter":
                    var pData = Db.PrintMessages.Find(id);
                    // Both the navigation property and the foreign key are cleared, and
                    // SetModified is called on the context before saving.
                    pData.Printer = null;
                    pData.PrinterId = null;
                    Db.SetModified(pData);
                    Db.SaveChanges();
                    break;
                case "changeStation":
                    var lData = Db.PrintMessages.Find(id);
                    // The station text replaces Queue as given, with no lookup in PrintStations.
                    lData.Queue = station;
                    Db.SaveChanges();
                    break;
                case "delete":
                    var itm = Db.PrintMessages.Find(id);
                    Db.PrintMessages.Remove(itm);
                    Db.SaveChanges();
                    break;
            }
            return ErrorCheck.Success(); 
        }

        /// <summary>
        /// Disposes the tenant context opened in the constructor, then lets the base controller
        /// dispose its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Db.Dispose();
            base.Dispose(disposing);
        }
    }
}
