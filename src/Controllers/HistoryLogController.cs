/*
 * Serves the history log screen and its data: Index supplies the page size and an alphabetised
 * list of record types, and GetHistory turns optional date range, order, location, item and type
 * filters into one database query. GetHistory picks a base query by which of start, end and order
 * were given. It then narrows that query with substring and type filters, loads all matching rows
 * and maps them into display objects with dates formatted as text. The JSON reply holds those rows
 * plus a total taken from a second count query over the same filters.
 */
using System;
using System.Data.Entity.Validation;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using AutoMapper;
using DataAnnotationsExtensions;
using MvcPaging;
using Newtonsoft.Json;
using NLog;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ViewModels;
using Microsoft.AspNet.Identity;
using TabletDirector.Services;
using EntityFramework.Extensions;
using Kendo.DynamicLinq;
using CsvHelper;
using System.Net.Http;


namespace TabletDirector.Controllers
{
    public class HistoryLogController : Controller
    {
        private ILoggerService Logger { get; set; }
        private DataContext Db { get; set; }
        private ISecurity SecurityService { get; set; }

        public HistoryLogController(ILoggerService logger, DataContext _Db, ISecurity security)
        {
            Logger = logger;
            Db = _Db;
            SecurityService = security;
        }

        public ActionResult Index()
        {
            // Reads the AppSettings object placed in HttpContext.Items under "settings" and passes
            // its report page size to the view as a string; this fails if that entry is absent.
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();
            // Orders enum members by name, not by numeric value, so the view lists record types
            // alphabetically.
            ViewBag.Types = ((HistoryLogRecordType[])Enum.GetValues(typeof(HistoryLogRecordType))).OrderBy(x => x.ToString()).ToList();
            return View();
        }

        public ActionResult GetHistory(DateTime? start = null, DateTime? end = null, string order = null, string location = null, string item = null, string type = null)
        {
            //show all records
            IQueryable<HistoryLog> q = null;

            // This is the result when no branch below matches, which happens only when start, end
            // and order are all missing: every record, newest first.
            q = Db.HistoryLogs.OrderByDescending(h => h.RecordDateTime);

            // The branches cover each combination of start, end and order, and both date bounds
            // are inclusive. For example, start set, end null and order "A100" takes the second
            // branch and returns records on or after start for that order only.
            if (start.HasValue && end.HasValue && !string.IsNullOrEmpty(order))
            {
                q = Db.HistoryLogs.Where(h => h.RecordDateTime >= start.Value && h.RecordDateTime <= end.Value && h.OrderNumber == order).OrderByDescending(h => h.RecordDateTime);
            }
            else if (start.HasValue && !end.HasValue && !string.IsNullOrEmpty(order))
            {
                q = Db.HistoryLogs.Where(h => h.RecordDateTime >= start.Value && h.OrderNumber == order).OrderByDescending(h => h.RecordDateTime);
            }
            else if (!start.HasValue && end.HasValue && !string.IsNullOrEmpty(order))
            {
                q = Db.HistoryLogs.Where(h => h.RecordDateTime <= end.Value && h.OrderNumber == order).OrderByDescending(h => h.RecordDateTime);
            }
            else if (!start.HasValue && !end.HasValue && !string.IsNullOrEmpty(order))
            {
                q = Db.HistoryLogs.Where(h => h.OrderNumber == order).OrderByDescending(h => h.RecordDateTime);
            }
            else if (start.HasValue && end.HasValue && string.IsNullOrEmpty(order))
            {
                q = Db.HistoryLogs.Where(h => h.RecordDateTime >= start.Value && h.RecordDateTime <= end.Value).OrderByDescending(h => h.RecordDateTime);
            }
            else if (!start.HasValue && end.HasValue && string.IsNullOrEmpty(order))
            {
                q = Db.HistoryLogs.Where(h => h.RecordDateTime <= end.Value).OrderByDescending(h => h.RecordDateTime);
            }
            else if (start.HasValue && !end.HasValue && string.IsNullOrEmpty(order))
            {
                q = Db.HistoryLogs.Where(h => h.RecordDateTime >= start.Value).OrderByDescending(h => h.RecordDateTime);
            }

            // Location is a substring match against either location column, so "B1" also matches
            // "B12".
            if(!string.IsNullOrWhiteSpace(location)) q = q.Where(h => h.Location1.Contains(location) || h.Location2.Contains(location));
            if(!string.IsNullOrWhiteSpace(item)) q = q.Where(h => h.ItemNumber.Contains(item));
            if (!string.IsNullOrWhiteSpace(type)) {
                // The list is split on commas without trimming and compared to the upper-cased
                // type name, so entries must be upper case with no spaces around the commas to
                // match.
                string[] types = type.Split(',');
                q = q.Where(h => types.Contains(h.Type.ToString().ToUpper()));
            }

            // ToList runs the query, so the projection and the "G" formatting (general date and
            // long time in the current culture) happen in memory; a null DateTime1 becomes an
            // empty string.
            var ret = (from h in q.ToList()
                       select new HistoryLogDisplay {
                             Id = h.Id,
                             OrderNumber = h.OrderNumber,
                             Batch = h.Batch,
                             ItemNumber = h.ItemNumber,
                             Location1 = h.Location1,
                             Location2 = h.Location2,
                             DateTime = h.DateTime1 == null ? "" : h.DateTime1.Value.ToString("G"),
                             Qty1 = h.Qty1,
                             Qty2 = h.Qty2,
                             UOM = h.UOM,
                             User = h.User,
                             Device = h.Device,
                             Lot = h.Lot,
                             Serial = h.Serial,
                             BoxLabel = h.BoxLabel,
                             PoNumber = h.PoNumber,
                             BolNumber = h.BolNumber,
                             CartLabel = h.CartLabel,
                             RecordDateTime = h.RecordDateTime.ToString("G"),
                             Type1 = h.Type.ToString(),
                             ParentType1 = h.ParentType.ToString(),
                             CustomField1 = h.CustomField1,
                             CustomField2 = h.CustomField2,
                             CustomField3 = h.CustomField3,
                             CustomField4 = h.CustomField4,
                             CustomField5 = h.CustomField5,
                             ItemDescription = h.ItemDescription,
                             Notes = h.Notes,
                             Attributes = h.Attributes,
                             Status = h.Status
                             });

            // Count sends a separate query over the same filtered q; no paging is applied here, so
            // it matches the number of rows returned unless data changes between the two queries.
            var count = q.Count();
          
            // The result is serialized by hand with Json.NET into an object with total and rows.
            return Content(JsonConvert.SerializeObject(new { total = count, rows = ret }), "application/json");
        }
    }
}
