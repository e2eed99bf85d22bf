/*
 * Stores print messages in a per-site database and serves them to print clients over Web API.
 * Clients insert jobs, pull pending ones by queue, device, reference number or date, and report
 * each one as printed, failed or due for reprint. The constructor picks the site from the request
 * host and opens its data context and settings, which every action then shares through the db and
 * Settings properties. Status drives the flow: new and re-queued messages are Pending, queue
 * pickup moves them to InProgress, and clients close them as Printed or Error. Device-based calls
 * route each message to the General or ZPL printer of the device's print station and save that
 * routing back to the message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Http;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ImportModels;
using TabletDirector.Models.PushApiModels;
using PrinterType = TabletDirector.Models.DatabaseModels.PrinterType;
using DocumentType = TabletDirector.Models.Enums.DocumentType;

namespace TabletDirector.API
{
    public class PrintMessagesController : ApiController
    {
        private ILoggerService Logger { get; set; }
        /// <summary>
        /// Data context opened on the resolved site's connection string. Every action reads and
        /// writes through this one instance, so each SaveChanges commits all changes it is tracking
        /// at that moment.
        /// </summary>
        private DataContext db { get; set; }
        /// <summary>
        /// First AppSettings row of the site database. Its TimeZone value is used for the printed
        /// and picked-up timestamps.
        /// </summary>
        private AppSettings Settings { get; set; }
        /// <summary>
        /// Used only by MarkPrintJobForReprint, to announce a reprint to the host.
        /// </summary>
        private HostService HostService { get; set; }


        /// <summary>
        /// Runs for each request before any action and binds the controller to one site's database.
        /// </summary>
        public PrintMessagesController(ILoggerService logService, HostService hostService)
        {
            Logger = logService;
            HostService = hostService;

            // Deterimine the appropriate site using the host header.
            var hostName = HttpContext.Current.Request.Url.Host;
            var master = new MasterDataContext();

            Site site = null;

            // With more than one site, the request host must equal a site's HostName exactly. With
            // a single site, the host is not checked and that site serves every host.
            if (master.Sites.Count() > 1)
            {
                site = master.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    // Ends the request with a 500 and an empty body. The constructor returns
                    // before db and Settings are assigned.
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
                site = master.Sites.FirstOrDefault();
            }

            // A standalone site ignores its stored connection string and uses the application's
            // "DataContext" connection string from configuration. The change is made only on the
            // in-memory site object and is not saved to the master database here.
            if (site.IsStandalone)
            {
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            this.db = new DataContext(site.ConnectionString);

            // First throws InvalidOperationException when the AppSettings table is empty, so a
            // site needs at least one settings row.
            this.Settings = this.db.AppSettings.First();
        }


        /// <summary>
        /// Hands out the next batch of Pending messages for a queue and claims them, so repeated
        /// polls of the same queue do not return the same messages twice.
        /// </summary>
        public List<PrintJob> GetPrintMessagesByPrintQueue(string queue)
        {
            // Loads at most 10 Pending messages whose Queue equals the given name exactly.
            var messages = db.PrintMessages.Where(p => p.Queue == queue && p.PrintStatus == PrintMessageStatus.Pending).Take(10).ToList();
            
            // The jobs are built from the loaded messages before their status changes, so the
            // returned jobs still report Pending while the stored rows become InProgress. Printer
            // reports the host name when set, otherwise the printer name, otherwise an empty
            // string.
            var jobs = messages.Select(p => new PrintJob
            {
                PrintStatus = p.PrintStatus,
                DocumentName = p.DocumentName,
                DocumentData = p.DocumentData,
                DocumentType = p.DocumentType,
                ReferenceNumber = p.ReferenceNumber,
                PrintQueue = p.Queue,
                Printer = p.Printer != null ? (!String.IsNullOrEmpty(p.Printer.HostName) ? p.Printer.HostName : p.Printer.Name) : "",
                eCommerceStore = p.eCommerceStore,
                CreateDateTime = p.CreateDateTime,
                CustomField1 = p.CustomField1,
                CustomField2 = p.CustomField2,
                CustomField3 = p.CustomField3,
                CustomField4 = p.CustomField4,
                CustomField5 = p.CustomField5,
                Id = p.Id
            }).ToList();

            // PrintedDateTime here records pickup time. It is derived from UtcNow through
            // DateTimeHelper with the site settings.
            foreach (var message in messages)
            {
                message.PrintStatus = PrintMessageStatus.InProgress;
                message.PrintedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);
            }

            // A single save commits the status change for the whole batch.
            db.SaveChanges();

            return jobs;
        }

        /// <summary>
        /// Routes only Pending messages. PrintMessage(referenceNumber, device) uses the same
        /// routine with all set to true.
        /// </summary>
        public List<PrintJob> GetPrintMessagesByDeviceAndReference(string device, string referenceNumber)
        {
            return GetPrintMessagesByDeviceAndReferenceNumber(device, referenceNumber, false);
        }

        /// <summary>
        /// Sorts the device's station printers into a General slot and a ZPL slot and loads the
        /// messages for the reference. It then rewrites each message's queue and printer for that
        /// station and returns the jobs.
        /// </summary>
        private List<PrintJob> GetPrintMessagesByDeviceAndReferenceNumber(string device, string referenceNumber, bool all)
        {
            // Both sides are upper-cased, so the device name matches case-insensitively.
            var dev = db.Devices.FirstOrDefault(d => d.Name.ToUpper() == device.ToUpper());

            Models.DatabaseModels.Printer ZPLPrinter = null;
            Models.DatabaseModels.Printer GeneralPrinter = null;

            // With both printers set, Printer1 fills the slot for its type first and Printer2 only
            // fills a slot that is still empty. For example, two General printers give
            // GeneralPrinter = Printer1 and leave ZPLPrinter null.
            if (dev.PrintStation != null && dev.PrintStation.Printer1 != null && dev.PrintStation.Printer2 != null)
            {
                switch (dev.PrintStation.Printer1.PrinterType)
                {
                    case PrinterType.General:
                        GeneralPrinter = dev.PrintStation.Printer1;
                        break;
                    case PrinterType.ZPL:
                        ZPLPrinter = dev.PrintStation.Printer1;
                        break;
                }

                switch (dev.PrintStation.Printer2.PrinterType)
                {
                    case PrinterType.General:
                        if (GeneralPrinter == null)
                        {
                            GeneralPrinter = dev.PrintStation.Printer2;
                        }

                        break;
                    case PrinterType.ZPL:
                        if (ZPLPrinter == null)
                        {
                            ZPLPrinter = dev.PrintStation.Printer2;
                        }

                        break;
                }
            }
            else if (dev.PrintStation != null && dev.PrintStation.Printer1 != null && dev.PrintStation.Printer2 == null)
            {
                switch (dev.PrintStation.Printer1.PrinterType)
                {
                    case PrinterType.General:
                        GeneralPrinter = dev.PrintStation.Printer1;
                        break;
                    case PrinterType.ZPL:
                        ZPLPrinter = dev.PrintStation.Printer1;
                        break;
                }
            }
            else if (dev.PrintStation != null && dev.PrintStation.Printer1 == null && dev.PrintStation.Printer2 != null)
            {
                switch (dev.PrintStation.Printer2.PrinterType)
                {
                    case PrinterType.General:
                        GeneralPrinter = dev.PrintStation.Printer2;
                        break;
                    case PrinterType.ZPL:
                        ZPLPrinter = dev.PrintStation.Printer2;
                        break;
                }
            }

            List<PrintMessage> messages = new List<PrintMessage>();

            // When all is true, every status is included, Printed and Error too. Otherwise only
            // Pending messages are taken.
            if (all)
            {
                messages =
                    db.PrintMessages.Where(p => p.ReferenceNumber == referenceNumber).ToList();
            }
            else
            {
                messages =
                    db.PrintMessages.Where(p => p.ReferenceNumber == referenceNumber && p.PrintStatus == PrintMessageStatus.Pending).ToList();
            }

            var printJobs = new List<PrintJob>();
            foreach (var message in messages)
            {
                // When the device has a station, the message's queue is replaced by the station's
                // queue. This tracked change is committed by the save further down.
                message.Queue = dev.PrintStation != null ? dev.PrintStation.PrintQueue : message.Queue;

                var model = new PrintJob
                {
                    PrintStatus = message.PrintStatus,
                    DocumentName = message.DocumentName,
                    DocumentData = message.DocumentData,
                    DocumentType = message.DocumentType,
                    ReferenceNumber = message.ReferenceNumber,
                    PrintQueue = message.Queue,
                    eCommerceStore = message.eCommerceStore,
                    CreateDateTime = message.CreateDateTime,
                    CustomField1 = message.CustomField1,
                    CustomField2 = message.CustomField2,
                    CustomField3 = message.CustomField3,
                    CustomField4 = message.CustomField4,
                    CustomField5 = message.CustomField5,
                    Id = message.Id
                };

                // DOC, PDF, TXT and HTML use the General slot and ZPL uses the ZPL slot. Any other
                // type, or an empty slot, leaves the message's printer unchanged and the job's
                // Printer unassigned.
                switch (model.DocumentType)
                {
                    case DocumentType.DOC:
                    case DocumentType.PDF:
                    case DocumentType.TXT:
                    case DocumentType.HTML:
                        if (GeneralPrinter != null)
                        {

                            // The job reports the printer the message already had (host name
                            // before name) and falls back to the station printer only when the
                            // message had none. The message is then pointed at the station
                            // printer. For example, a PDF assigned to printer X, with station
                            // General printer Y, returns X in the job while the stored message now
                            // references Y.
                            model.Printer = message.Printer != null ? (!String.IsNullOrEmpty(message.Printer.HostName) ? message.Printer.HostName : message.Printer.Name) :
                                (String.IsNullOrEmpty(GeneralPrinter.HostName) ? GeneralPrinter.Name : GeneralPrinter.HostName);
                            message.Printer = GeneralPrinter;
                        }

                        break;
                    case DocumentType.ZPL:
                        if (ZPLPrinter != null)
                        {
                            model.Printer = message.Printer != null ? (!String.IsNullOrEmpty(message.Printer.HostName) ? message.Printer.HostName : message.Printer.Name) :
                                (String.IsNullOrEmpty(ZPLPrinter.HostName) ? ZPLPrinter.Name : ZPLPrinter.HostName);
                            message.Printer = ZPLPrinter;
                        }

                        break;
                }

                // Saved once per message, so the routing of earlier messages is already committed
                // if a later iteration throws.
                db.SaveChanges();

                printJobs.Add(model);
            }

            return printJobs;
        }

        /// <summary>
        /// Routes every Pending message for the reference to Printer1 of the device's station,
        /// whatever its document type.
        /// </summary>
        public List<PrintJob> GetPrintMessagesByDeviceAndReferencePrinter1(string device, string referenceNumber)
        {
            // Device name is matched case-insensitively by upper-casing both sides.
            var exisitng_dev = this.db.Devices.FirstOrDefault(d => d.Name.ToUpper() == device.ToUpper());

            // The device plays no part in the filter. Every Pending message with this reference
            // number is taken.
            var messages = db.PrintMessages.Where(p =>
                p.ReferenceNumber == referenceNumber && p.PrintStatus == PrintMessageStatus.Pending).ToList();

            // Built before the reassignment, so a job shows the message's existing printer.
            // Station Printer1 (host name, then name) is shown only when the message had no
            // printer.
            var printJobs = messages.Select(p => new PrintJob
            {
                PrintStatus = p.PrintStatus,
                DocumentName = p.DocumentName,
                DocumentData = p.DocumentData,
                DocumentType = p.DocumentType,
                ReferenceNumber = p.ReferenceNumber,
                PrintQueue = p.Queue,
                Printer = p.Printer != null ? (!String.IsNullOrEmpty(p.Printer.HostName) ? p.Printer.HostName : p.Printer.Name) :
                (!String.IsNullOrEmpty(exisitng_dev.PrintStation.Printer1.HostName) ? exisitng_dev.PrintStation.Printer1.HostName : exisitng_dev.PrintStation.Printer1.Name),
                eCommerceStore = p.eCommerceStore,
                CreateDateTime = p.CreateDateTime,
                CustomField1 = p.CustomField1,
                CustomField2 = p.CustomField2,
                CustomField3 = p.CustomField3,
                CustomField4 = p.CustomField4,
                CustomField5 = p.CustomField5,
                Id = p.Id
            }).ToList();

            // Sets both the foreign key and the navigation property to Printer1, so both agree
            // when saved.
            foreach (var message in messages)
            {
                message.PrinterId = exisitng_dev.PrintStation.Printer1Id;
                message.Printer = exisitng_dev.PrintStation.Printer1;
            }

            db.SaveChanges();

            return printJobs;
        }

        /// <summary>
        /// Same as the Printer1 variant, but every Pending message for the reference is routed to
        /// the station's Printer2.
        /// </summary>
        public List<PrintJob> GetPrintMessagesByDeviceAndReferencePrinter2(string device, string referenceNumber)
        {
            var exisitng_dev = db.Devices.FirstOrDefault(d => d.Name.ToUpper() == device.ToUpper());

            var messages = db.PrintMessages.Where(p =>
                p.ReferenceNumber == referenceNumber && p.PrintStatus == PrintMessageStatus.Pending).ToList();

            // Built before the reassignment, so a job shows the message's existing printer and
            // falls back to station Printer2 only when it had none.
            var printJobs = messages.Select(p => new PrintJob
            {
                PrintStatus = p.PrintStatus,
                DocumentName = p.DocumentName,
                DocumentData = p.DocumentData,
                DocumentType = p.DocumentType,
                ReferenceNumber = p.ReferenceNumber,
                PrintQueue = p.Queue,
                Printer = p.Printer != null ? (!String.IsNullOrEmpty(p.Printer.HostName) ? p.Printer.HostName : p.Printer.Name) :
                (!String.IsNullOrEmpty(exisitng_dev.PrintStation.Printer2.HostName) ? exisitng_dev.PrintStation.Printer2.HostName : exisitng_dev.PrintStation.Printer2.Name),
                eCommerceStore = p.eCommerceStore,
                CreateDateTime = p.CreateDateTime,
                CustomField1 = p.CustomField1,
                CustomField2 = p.CustomField2,
                CustomField3 = p.CustomField3,
                CustomField4 = p.CustomField4,
                CustomField5 = p.CustomField5,
                Id = p.Id
            }).ToList();

            // Points each message at Printer2 through both its foreign key and its navigation
            // property.
            foreach (var message in messages)
            {
                message.PrinterId = exisitng_dev.PrintStation.Printer2Id;
                message.Printer = exisitng_dev.PrintStation.Printer2;
            }

            db.SaveChanges();

            return printJobs;
        }

        /// <summary>
        /// Lists every Pending message without a limit and without changing status. Unlike queue
        /// pickup, repeated calls return the same rows.
        /// </summary>
        public List<PrintJob> GetPrintMessages()
        {
            // The projection is applied to the query before ToList, so the printer name fallback
            // is evaluated as part of the database query.
            return db.PrintMessages.Where(p => p.PrintStatus == PrintMessageStatus.Pending).Select(p => new PrintJob
            {
                PrintStatus = p.PrintStatus,
                DocumentName = p.DocumentName,
                DocumentData = p.DocumentData,
                DocumentType = p.DocumentType,
                ReferenceNumber = p.ReferenceNumber,
                PrintQueue = p.Queue,
                Printer = p.Printer != null ? (!String.IsNullOrEmpty(p.Printer.HostName) ? p.Printer.HostName : p.Printer.Name) : "",
                eCommerceStore = p.eCommerceStore,
                CreateDateTime = p.CreateDateTime,
                CustomField1 = p.CustomField1,
                CustomField2 = p.CustomField2,
                CustomField3 = p.CustomField3,
                CustomField4 = p.CustomField4,
                CustomField5 = p.CustomField5,
                Id = p.Id
            }).ToList();
        }

        /// <summary>
        /// Returns every message for the reference in any status, read-only.
        /// </summary>
        public List<PrintJob> GetPrintMessagesByReferenceNumber(string refNumber)
        {
            return db.PrintMessages.Where(p => p.ReferenceNumber == refNumber).Select(p => new PrintJob
            {
                PrintStatus = p.PrintStatus,
                DocumentName = p.DocumentName,
                DocumentData = p.DocumentData,
                DocumentType = p.DocumentType,
                ReferenceNumber = p.ReferenceNumber,
                PrintQueue = p.Queue,
                Printer = p.Printer != null ? (!String.IsNullOrEmpty(p.Printer.HostName) ? p.Printer.HostName : p.Printer.Name) : "",
                eCommerceStore = p.eCommerceStore,
                CreateDateTime = p.CreateDateTime,
                CustomField1 = p.CustomField1,
                CustomField2 = p.CustomField2,
                CustomField3 = p.CustomField3,
                CustomField4 = p.CustomField4,
                CustomField5 = p.CustomField5,
                Id = p.Id
            }).ToList();
        }

        /// <summary>
        /// Overwrites the custom fields and status of an existing message from the incoming job,
        /// and optionally its printer.
        /// </summary>
        public ImportResponse UpdatePrintMessage(PrintJob job)
        {
            // Find looks the message up by primary key, returning an already tracked instance when
            // there is one.
            var message = db.PrintMessages.Find(job.Id);

            message.CustomField1 = job.CustomField1;
            message.CustomField2 = job.CustomField2;
            message.CustomField3 = job.CustomField3;
            message.CustomField4 = job.CustomField4;
            message.CustomField5 = job.CustomField5;
            message.PrintStatus = job.PrintStatus;

            // A non-empty name is matched case-insensitively against printer Name only, not
            // HostName. An unknown name keeps the current printer, while a null or empty name
            // clears it.
            if (!String.IsNullOrEmpty(job.Printer))
            {
                var printer =
                    db.Printers.FirstOrDefault(p => p.Name.ToUpper() == job.Printer.ToUpper());

                if (printer != null)
                {
                    message.Printer = printer;
                }
            }
            else
            {
                message.Printer = null;
            }

            db.SaveChanges();

            // Success is returned once the save completes. Save errors are not caught in this
            // method.
            return ImportResponse.Success("Success");
        }

        /// <summary>
        /// Lists all printers of the site. AsNoTracking is used because nothing is changed, and
        /// ExternalId carries the printer's HostName.
        /// </summary>
        public List<Models.ImportModels.Printer> GetPrinters()
        {
            var printers = db.Printers.AsNoTracking();

            return printers.Select(p => new Models.ImportModels.Printer
            {
                Id = p.Id,
                Name = p.Name,
                ExternalId = p.HostName,
                PrinterType = p.PrinterType
            }).ToList();
        }

        public List<PrintJob> GetPrintMessagesByDate(DateTime date)
        {
            // Comparing year, month and day separately ignores both times of day, so any Pending
            // message created on the same calendar day as date matches.
            return db.PrintMessages.Where(p =>
                p.CreateDateTime.Year == date.Year && p.CreateDateTime.Month == date.Month && p.CreateDateTime.Day == date.Day && p.PrintStatus == PrintMessageStatus.Pending).
                Select(p => new PrintJob
            {
                PrintStatus = p.PrintStatus,
                DocumentName = p.DocumentName,
                DocumentData = p.DocumentData,
                DocumentType = p.DocumentType,
                ReferenceNumber = p.ReferenceNumber,
                PrintQueue = p.Queue,
                Printer = p.Printer != null ? (!String.IsNullOrEmpty(p.Printer.HostName) ? p.Printer.HostName : p.Printer.Name) : "",
                eCommerceStore = p.eCommerceStore,
                CreateDateTime = p.CreateDateTime,
                CustomField1 = p.CustomField1,
                CustomField2 = p.CustomField2,
                CustomField3 = p.CustomField3,
                CustomField4 = p.CustomField4,
                CustomField5 = p.CustomField5,
                Id = p.Id
            }).ToList();
        }

        /// <summary>
        /// Deletes the messages whose Id appears in ids. Ids with no row are skipped, and an empty
        /// list deletes nothing and still reports success.
        /// </summary>
        public ImportResponse RemovePrintJob(List<int> ids)
        {
            var printJobs = db.PrintMessages.Where(p => ids.Contains(p.Id)).ToList();

            db.PrintMessages.RemoveRange(printJobs);
            try
            {
                db.SaveChanges();
                return new ImportResponse
                {
                    ErrorCode = 0,
                    Message = "Success"
                };
            }
            catch (Exception ex)
            {
                // A failed save is reported as ErrorCode 1 with the exception text instead of
                // being thrown.
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = $"Error {ex.Message}"
                };
            }
        }


        /// <summary>
        /// Closes a message as Printed and stamps the print time in the site's time zone.
        /// </summary>
        public ImportResponse MarkPrintJobPrinted(int id)
        {
            var message = db.PrintMessages.Find(id);

            message.PrintStatus = PrintMessageStatus.Printed;
            // Uses the server's local DateTime.Now through ConvertToTimeZone. Queue pickup instead
            // passes UtcNow to DateTimeHelper.
            message.PrintedDateTime = ConvertToTimeZone(DateTime.Now);

            try
            {
                db.SaveChanges();
                // Each result is prefixed with the document name, so the combined report from
                // MarkMultiplePrintJobsPrinted shows which job each line belongs to.
                return new ImportResponse
                {
                    ErrorCode = 0,
                    Message = $"{message.DocumentName} - Success"
                };
            }
            catch (Exception ex)
            {
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = $"{message.DocumentName} - Error {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Closes a message as Error. The attempt time is stamped the same way as a successful
        /// print.
        /// </summary>
        public ImportResponse MarkPrintJobErrored(int id)
        {
            var message = db.PrintMessages.Find(id);

            message.PrintStatus = PrintMessageStatus.Error;
            message.PrintedDateTime = ConvertToTimeZone(DateTime.Now);

            try
            {
                db.SaveChanges();
                return new ImportResponse
                {
                    ErrorCode = 0,
                    Message = $"{message.DocumentName} - Success"
                };
            }
            catch (Exception ex)
            {
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = $"{message.DocumentName} - Error {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Puts a message back to Pending with no print time and then announces the reprint through
        /// the host service.
        /// </summary>
        public ImportResponse MarkPrintJobForReprint(int id)
        {
            var message = db.PrintMessages.Find(id);

            message.PrintStatus = PrintMessageStatus.Pending;
            message.PrintedDateTime = null;

            try
            {
                // The save happens before the host call. The message therefore stays Pending in
                // the database even when the host reports failure or throws, and the returned
                // error describes only the notification.
                db.SaveChanges();

                // The notification carries the printer's Name, not its HostName as in PrintJob
                // results, and a null PrintedDateTime because it was just cleared.
                var response = HostService.SendReprintMessage(new ReprintMessage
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
                    PrintQueue = message.Queue,
                    Printer = message.Printer != null ? message.Printer.Name : "",
                    Id = message.Id
                });

                // The host's Successful flag decides the error code, and its ErrorMessage is
                // appended to the document name on failure.
                if (response.Successful)
                {
                    return new ImportResponse
                    {
                        ErrorCode = 0,
                        Message = $"{message.DocumentName} - Success"
                    };
                }
                else
                {
                    return new ImportResponse
                    {
                        ErrorCode = 1,
                        Message = $"{message.DocumentName} - Error {response.ErrorMessage}"
                    };
                }
            }
            catch (Exception ex)
            {
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = $"{message.DocumentName} - Error {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Converts a server-local time into the zone named by Settings.TimeZone.
        /// FindSystemTimeZoneById throws when that id is not a zone known to the system, so the
        /// setting must hold a valid system time zone id.
        /// </summary>
        private DateTime ConvertToTimeZone(DateTime dateTime)
        {
            return TimeZoneInfo.ConvertTime(
                dateTime: dateTime,
                destinationTimeZone: TimeZoneInfo.FindSystemTimeZoneById(this.Settings.TimeZone));
        }

        /// <summary>
        /// Marks each id as printed in order. Each one saves on its own, so earlier successes stay
        /// committed when a later one fails. If any fails, the response is ErrorCode 1 and lists
        /// every result, successes included, one line per id as code-message. For example, ids 4
        /// and 7 with 7 failing give a line starting "0-" and a line starting "1-". An empty list
        /// returns success.
        /// </summary>
        public ImportResponse MarkMultiplePrintJobsPrinted(List<int> ids)
        {
            var errorResults = new List<ImportResponse>();

            foreach (var id in ids)
            {
                errorResults.Add(MarkPrintJobPrinted(id));
            }

            if (errorResults.Any(r => r.ErrorCode != 0))
            {
                var message = "";

                var errors = new ImportResponse();

                foreach (var error in errorResults)
                {
                    message += $"{error.ErrorCode}-{error.Message}\r\n";
                }

                errors.ErrorCode = 1;
                errors.Message = message;

                return errors;
            }
            return new ImportResponse
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        /// <summary>
        /// Inserts a single message
        /// </summary>
        public ImportResponse InsertPrintJob(PrintJob message)
        {
            var printMessage = new PrintMessage();

            // When a printer name is given, it must match a printer's Name case-insensitively. An
            // unknown name returns ErrorCode 1 before anything is added.
            if (!String.IsNullOrEmpty(message.Printer))
            {
                var printer =
                    db.Printers.FirstOrDefault(p => p.Name.ToUpper() == message.Printer.ToUpper());

                if (printer == null)
                {
                    return new ImportResponse
                    {
                        ErrorCode = 1,
                        Message = "Invalid Printer"
                    };
                }

                printMessage.Printer = printer;
            }

            // Status is taken from the caller as is; only Pending messages are served by queue
            // pickup and the device reads. job.Id and PrintedDateTime are not copied from the
            // incoming job.
            printMessage.PrintStatus = message.PrintStatus;
            printMessage.Queue = message.PrintQueue;
            printMessage.DocumentName = message.DocumentName;
            printMessage.DocumentData = message.DocumentData;
            printMessage.DocumentType = message.DocumentType;
            printMessage.ReferenceNumber = message.ReferenceNumber;
            printMessage.eCommerceStore = message.eCommerceStore;
            printMessage.CreateDateTime = message.CreateDateTime;
            printMessage.CustomField1 = message.CustomField1;
            printMessage.CustomField2 = message.CustomField2;
            printMessage.CustomField3 = message.CustomField3;
            printMessage.CustomField4 = message.CustomField4;
            printMessage.CustomField5 = message.CustomField5;

            db.PrintMessages.Add(printMessage);
            try
            {
                db.SaveChanges();
                return new ImportResponse
                {
                    ErrorCode = 0,
                    Message = $"{message.DocumentName} - Success"
                };
            }
            catch (Exception ex)
            {
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = $"{message.DocumentName} - Error {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Inserts each job in turn, with a separate save per job. Results are combined the same
        /// way as in MarkMultiplePrintJobsPrinted: one line per job when any fails, plain success
        /// otherwise.
        /// </summary>
        public ImportResponse InsertMultiplePrintJobs(List<PrintJob> jobs)
        {
            var errorResults = new List<ImportResponse>();

            foreach (var job in jobs)
            {
                errorResults.Add(InsertPrintJob(job));
            }

            if (errorResults.Any(r => r.ErrorCode != 0))
            {
                var message = "";

                var errors = new ImportResponse();

                foreach (var error in errorResults)
                {
                    message += $"{error.ErrorCode}-{error.Message}\r\n";
                }

                errors.ErrorCode = 1;
                errors.Message = message;

                return errors;
            }
            return new ImportResponse
            {
                ErrorCode = 0,
                Message = "Success"
            };
        }

        /// <summary>
        /// Re-queues every message for the reference that is not already Printed, including
        /// InProgress and Error ones, by setting it back to Pending with one save each. Always
        /// reports success.
        /// </summary>
        public ImportResponse PrintMessage(string referenceNumber)
        {
            var messages = db.PrintMessages.Where(p => p.ReferenceNumber == referenceNumber && p.PrintStatus != PrintMessageStatus.Printed).ToList();

            foreach (var message in messages)
            {
                Print(message.Id);
            }

            return ImportResponse.Success();
        }

        /// <summary>
        /// First routes every message for the reference to the device's station, in any status,
        /// rewriting its queue and printer. It then sets each routed message back to Pending,
        /// including ones already Printed.
        /// </summary>
        public ImportResponse PrintMessage(string referenceNumber, string device)
        {
            var printJobs = GetPrintMessagesByDeviceAndReferenceNumber(device, referenceNumber, true);

            foreach (var job in printJobs)
            {
               Print(job.Id);
            }

            return ImportResponse.Success();
        }

        /// <summary>
        /// Printing here means setting the message back to Pending, so that queue pickup hands it
        /// out again.
        /// </summary>
        private void Print(int id)
        {
            var printMessage = db.PrintMessages.Find(id);
            printMessage.PrintStatus = PrintMessageStatus.Pending;
            db.SaveChanges();
        }

        /// <summary>
        /// Inserts a message, then reloads all messages by the reference number and sends all print messages
        /// not just the one inserted into the message queue to be printed
        /// </summary>
        public ImportResponse InsertAndPrint(PrintJob job, string device)
        {
            // The reference's messages are re-queued only when the insert succeeded. Otherwise the
            // insert's message is returned as the error.
            var returnResult = InsertPrintJob(job);

            if (returnResult.ErrorCode == 0)
            {
                return PrintMessage(job.ReferenceNumber, device);
            }

            return ImportResponse.Error(returnResult.Message);
        }

        /// <summary>
        /// Returns one message by primary key, mapped the same way as the list queries, with the
        /// printer's host name, then its name, then an empty string.
        /// </summary>
        public PrintJob GetPrintJob(int id)
        {
            var p = db.PrintMessages.Find(id);

            return new PrintJob
            {
                PrintStatus = p.PrintStatus,
                DocumentName = p.DocumentName,
                DocumentData = p.DocumentData,
                DocumentType = p.DocumentType,
                ReferenceNumber = p.ReferenceNumber,
                PrintQueue = p.Queue,
                Printer = p.Printer != null ? (!String.IsNullOrEmpty(p.Printer.HostName) ? p.Printer.HostName : p.Printer.Name) : "",
                eCommerceStore = p.eCommerceStore,
                CreateDateTime = p.CreateDateTime,
                CustomField1 = p.CustomField1,
                CustomField2 = p.CustomField2,
                CustomField3 = p.CustomField3,
                CustomField4 = p.CustomField4,
                CustomField5 = p.CustomField5,
                Id = p.Id
            };
        }

        /// <summary>
        /// Always returns two entries: Printer1 of the device's station at index 0 and Printer2 at
        /// index 1. A missing printer or station leaves null in that slot. ExternalId carries the
        /// printer's HostName.
        /// </summary>
        public List<Models.ImportModels.Printer> GetPrintersByDevice(string device)
        {
            var dev = db.Devices.FirstOrDefault(d => d.Name.ToUpper() == device.ToUpper());

            Models.ImportModels.Printer printer1 = null;
            if (dev.PrintStation != null && dev.PrintStation.Printer1 != null)
            {
               var p = dev.PrintStation.Printer1;
                printer1 = new Models.ImportModels.Printer
                {
                    Name = p.Name,
                    Id = p.Id,
                    ExternalId = p.HostName,
                    PrinterType = p.PrinterType
                };
            }

            Models.ImportModels.Printer printer2 = null;
            if (dev.PrintStation != null && dev.PrintStation.Printer2 != null)
            {
               var p = dev.PrintStation.Printer2;
                printer2 = new Models.ImportModels.Printer
                {
                    Name = p.Name,
                    Id = p.Id,
                    ExternalId = p.HostName,
                    PrinterType = p.PrinterType
                };
            }

            return new List<Models.ImportModels.Printer>()
            {
                printer1,
                printer2
            };
        }
    }
}
