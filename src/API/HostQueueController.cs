/*
 * Serves a site's queued host messages and history logs through Web API, choosing the site's
 * database for each request. The constructor matches the request host against the master list of
 * sites; with more than one site it needs an exact host match or ends the request with a 500
 * status, and with one site it takes that site. A standalone site uses the local DataContext
 * connection string instead of its stored one. Callers read messages oldest first with Base64
 * bodies, then post back the delivered ids so those rows are deleted. History logs are read
 * separately by time range.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ImportModels;
using System.Web.Http;
using System.Net.Http;
using System.Net.Http.Headers;
using EntityFramework.Extensions;
using System.Data.Entity;

namespace TabletDirector.API
{
    public class HostQueueController : ApiController
    {
        private ILoggerService Logger { get; set; }
        private DataContext db { get; set; }

        public HostQueueController(ILoggerService logService, DataContext _db)
        {
            
            this.Logger = logService;

            // The host comes from the current request's URL, so this controller can only be built
            // while an HTTP request is in progress.
            var hostName = System.Web.HttpContext.Current.Request.Url.Host;

            MasterDataContext masterDb = new MasterDataContext();
            Site site;
            // Host-name matching is used only when several sites exist; a single-site master
            // database serves any host name.
            if (masterDb.Sites.Count() > 1)
            {
                site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    // The response is ended here with no body and only a status description, and
                    // the constructor returns before a database context is created.
                    HttpContext.Current.Response.StatusCode = Convert.ToInt32(HttpStatusCode.InternalServerError);
                    HttpContext.Current.Response.StatusDescription = $"This site [{hostName}] is not yet setup.  Contact your support administrator.";
                    HttpContext.Current.Response.SuppressContent = true;
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            } 
            else
            {
                site = masterDb.Sites.FirstOrDefault();
            }

            // A standalone site's stored connection string is replaced in memory by the one named
            // DataContext in the application's config.
            if (site.IsStandalone)
            {
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            this.db = new DataContext(site.ConnectionString);
        }

        public List<ExportHostMessage> GetHostMessagesByType(HostTriggerType type)
        {
            // Ordering by creation time gives messages in the order they were queued.
            List<HostMessage> messages = db.HostMessages.Where(m => m.MessageType == type).OrderBy(m => m.CreateDateTime).ToList();
            var exportMessages = new List<ExportHostMessage>();
            foreach(var m in messages) 
            {
                ExportHostMessage msg = new ExportHostMessage
                {
                    MessageId = m.Id,
                    MessageType = m.MessageType,
                    MessageTypeDescription = m.MessageTypeDescription,
                    DataFormat = m.DataFormat,
                    CreateDateTime = m.CreateDateTime,
                    QueueWriteTo = m.QueueWriteTo,
                    URL = m.URL,
                    HttpMethod = m.HttpMethod
                };
                // The body is UTF-8 encoded and then Base64 encoded, so "hi" becomes the bytes
                // 0x68 0x69 and then "aGk=".
                msg.Message = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(m.Message));
                exportMessages.Add(msg);
            }
            return exportMessages;
        }

        public List<ExportHostMessage> GetAllHostMessages()
        {
            List<HostMessage> messages = db.HostMessages.OrderBy(m => m.CreateDateTime).ToList();
            var exportMessages = new List<ExportHostMessage>();
            foreach(var m in messages) 
            {
                // A message whose copy or encoding throws is left out of the result, and the rest
                // are still returned.
                try {
                    ExportHostMessage msg = new ExportHostMessage
                    {
                        MessageId = m.Id,
                        MessageType = m.MessageType,
                        MessageTypeDescription = m.MessageTypeDescription,
                        DataFormat = m.DataFormat,
                        CreateDateTime = m.CreateDateTime,
                        QueueWriteTo = m.QueueWriteTo,
                        URL = m.URL,
                        HttpMethod = m.HttpMethod
                    };
                    msg.Message = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(m.Message));
                    exportMessages.Add(msg);
                }
                catch (Exception)
                {
                }
            }
            return exportMessages;
        }

        [HttpPost]
        public ImportResponse ConfirmMessageDelivered(List<int> confirmedIds)
        {
            // An empty id list returns error code 1 without touching the database.
            if (confirmedIds.Count() == 0)
            {
                return new ImportResponse
                {
                    ErrorCode = 1,
                    Message = "No ids passed"
                };
            }
            // The delete runs as one batch statement without loading entities. Ids with no row are
            // ignored, so posting [3, 4, 9] when 9 is already gone reports 2.
            var count = BatchExtensions.Delete(db.HostMessages.Where(h => confirmedIds.Contains(h.Id)));
            return new ImportResponse
            {
                ErrorCode = 0,
                Message = $"Success: {count} messages confirmed"
            };
        }

        /// <summary>
        /// Both bounds are inclusive, and results are not tracked by the context because they are
        /// only read.
        /// </summary>
        public List<HistoryLog> GetHistoryLogRecords(DateTime startDateTime, DateTime enDateTime, HistoryLogRecordType? recordType = null)
        {
            // A null record type returns logs of every type within the range.
            if(recordType != null) { 
                return db.HistoryLogs
                    .Where(h => h.Type == recordType
                        && h.RecordDateTime >= startDateTime
                        && h.RecordDateTime <= enDateTime)
                    .AsNoTracking().ToList();
            } 
            else 
            {
                
                return db.HistoryLogs
                    .Where(h => h.RecordDateTime >= startDateTime
                        && h.RecordDateTime <= enDateTime)
                    .AsNoTracking().ToList();
            }
        }
    }
}
