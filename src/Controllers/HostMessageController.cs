/*
 * Lets users list, bulk-edit and delete host messages in the database of the site that matches the
 * request's host name. The constructor resolves that site through the master database and opens a
 * DataContext on its connection string, and every action then works through Db. The list action
 * and the filtered update share the same filter rules: each list holds enum values as numeric
 * strings, and sort text passes through BuildOrderBy before dynamic ordering. The three write
 * actions first check for Edit level on the HOSTMESSAGE INDEX feature and answer 403 otherwise.
 */
using AutoMapper;
using EntityFramework.Extensions;
using Kendo.DynamicLinq;
using Microsoft.AspNet.Identity;
using MvcPaging;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Net.Http;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ViewModels;
using TabletDirector.Services;
using System.Configuration;
using CsvHelper;
using Newtonsoft.Json;

namespace TabletDirector.Controllers
{
    public class HostMessageController : Controller
    {
        // GET: HostMessage
        private DataContext Db { get; set; }
        private ILoggerService Logger { get; set; }
        private ISecurity SecurityService { get; set; }

        public HostMessageController(ILoggerService _logger, DataContext _db, ISecurity security)
        {
            Logger = _logger;
            // The host name of the current request is the key for choosing a site when the master
            // database lists more than one.
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;

            var mdc = new MasterDataContext();
            Site site;
            // With a single site the host name is ignored and that site serves every host.
            if (mdc.Sites.Count() > 1)
            {
                site = mdc.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    // An unknown host ends the request with status 500 and no body; the
                    // constructor returns early, so Db and SecurityService stay unset.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = String.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = mdc.Sites.FirstOrDefault();
            }

            // overwrite the connection string to be the application DB, not the master DB for standalone sites
            if (site.IsStandalone)
            {
                // Standalone sites use this application's own DataContext connection string from
                // configuration instead of the one stored for the site.
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            Db = new DataContext(site.ConnectionString);

            SecurityService = security;
        }

        [RolePermission()]
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult HostMessageListByFilter(int page = 1, string sidx = "CreateDateTime", string sord = "ASC",
            List<string> MessageType = null, List<string> DataFormat = null, List<string> WriteTo = null)
        {
            // Page size comes from the AppSettings stored in HttpContext.Items under "settings".
            int PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize;

            string orderByString = BuildOrderBy(sidx, sord);
            var query = Db.HostMessages.AsQueryable();
            if(MessageType != null)
            {
                // The filters compare the enum's numeric value as text, so a MessageType list of
                // "2" and "5" keeps messages whose MessageType is 2 or 5. A null list skips its
                // filter, while an empty list matches nothing.
                query = query.Where(hm => MessageType.Contains(((Int32)hm.MessageType).ToString()));
            }
            if (DataFormat != null)
            {
                query = query.Where(hm => DataFormat.Contains(((Int32)hm.DataFormat).ToString()));
            }
            if (WriteTo != null)
            {
                query = query.Where(hm => WriteTo.Contains(((Int32)hm.QueueWriteTo).ToString()));
            }
            // Dynamic LINQ ordering parses the string built by BuildOrderBy, such as
            // "CreateDateTime ASC".
            query = query.OrderBy(orderByString);

            // The client sends a 1-based page while ToPagedList takes a zero-based index, hence
            // page - 1.
            var messages = query.ToPagedList(page - 1, PageSize);

            // determine if current user has Edit rights to HostMessage feature
            string userId = HttpContext.User.Identity.GetUserId();
            bool CanEdit = false;
            // This repeats the check in CanEditHostMessages, and the result reaches the partial
            // view through ViewBag.
            if (SecurityService.GetSecurityLevel(userId, "HOSTMESSAGE", "INDEX") == SecurityLevel.Edit)
            {
                CanEdit = true;
            }

            ViewBag.CanEdit = CanEdit;

            return PartialView("_HostMessageList", messages);
        }

        [HttpPost]
        public ActionResult UpdateSelectedMessages(List<int> HostMessageId,
            HostTriggerQueueWriteTo? SetWriteTo, HostTriggerHttpMethod? SetHttpMethod, string SetUrl)
        {
            if (!CanEditHostMessages())
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.Forbidden);
            }
            // Only the chosen ids are loaded, and ids with no matching row are simply absent, so
            // the reported count is the number of messages actually found.
            List<HostMessage> messagesToUpdate = Db.HostMessages.Where(hm => HostMessageId.Contains(hm.Id)).ToList();
            foreach(var message in messagesToUpdate)
            {
                // A null setting or an empty URL leaves that field as it was, so one post can
                // change any subset of the three fields.
                message.QueueWriteTo = SetWriteTo ?? message.QueueWriteTo;
                message.HttpMethod = SetHttpMethod ?? message.HttpMethod;
                message.URL = string.IsNullOrEmpty(SetUrl) ? message.URL : SetUrl;
            }
            Db.SaveChanges();

            return RedirectToAction("Index", new { StatusMessage = "Updated " + messagesToUpdate.Count().ToString() + " Messages" });
        }

        [HttpPost]
        public ActionResult UpdateFilteredMessages(HostTriggerQueueWriteTo? SetWriteTo, HostTriggerHttpMethod? SetHttpMethod, string SetUrl,
            string sidx = "CreateDateTime", string sord = "ASC",
            List<string> MessageType = null, List<string> DataFormat = null, List<string> WriteTo = null)
        {
            if (!CanEditHostMessages())
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.Forbidden);
            }
            // Ordering has no effect on which rows change. The filters mirror
            // HostMessageListByFilter but without paging, so every matching message is updated,
            // not just the visible page.
            string orderByString = BuildOrderBy(sidx, sord);
            var query = Db.HostMessages.AsQueryable();
            if (MessageType != null)
            {
                query = query.Where(hm => MessageType.Contains(((Int32)hm.MessageType).ToString()));
            }
            if (DataFormat != null)
            {
                query = query.Where(hm => DataFormat.Contains(((Int32)hm.DataFormat).ToString()));
            }
            if (WriteTo != null)
            {
                query = query.Where(hm => WriteTo.Contains(((Int32)hm.QueueWriteTo).ToString()));
            }
            query = query.OrderBy(orderByString);

            // Enumerating the query loads tracked entities, and the single SaveChanges below
            // writes all their changes together.
            foreach (var message in query)
            {
                message.QueueWriteTo = SetWriteTo ?? message.QueueWriteTo;
                message.HttpMethod = SetHttpMethod ?? message.HttpMethod;
                message.URL = string.IsNullOrEmpty(SetUrl) ? message.URL : SetUrl;
            }
            Db.SaveChanges();
            // Count runs a new query after saving, so it counts rows that match the filters with
            // their updated values.
            return RedirectToAction("Index", new { StatusMessage = "Updated " + query.Count().ToString() + " Messages" });
        }
        
        [HttpPost]
        public ActionResult DeleteMessages(List<int> HostMessageId)
        {
            if (!CanEditHostMessages())
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.Forbidden);
            }
            // The EntityFramework.Extensions Delete runs one batch delete in the database without
            // loading entities and returns the number of rows removed.
            var deleted = Db.HostMessages.Where(hm => HostMessageId.Contains(hm.Id)).Delete();
            return RedirectToAction("Index", new { StatusMessage = "Deleted " + deleted.ToString() + " Messages" });
        }

        /// <summary>
        /// Edit level on HOSTMESSAGE/INDEX is required before any of the three write actions
        /// proceeds.
        /// </summary>
        private bool CanEditHostMessages()
        {
            string userId = HttpContext.User.Identity.GetUserId();
            return SecurityService.GetSecurityLevel(userId, "HOSTMESSAGE", "INDEX") == SecurityLevel.Edit;
        }

        // only allow sorting by a known column and direction
        private static string BuildOrderBy(string sidx, string sord)
        {
            // Matches sidx case-insensitively against the public instance properties of
            // HostMessage and uses the property's real name, so sidx "url" with sord "desc" yields
            // "URL DESC". A blank or unknown sidx falls back to CreateDateTime, and any sord other
            // than DESC becomes ASC.
            PropertyInfo property = string.IsNullOrEmpty(sidx) ? null : typeof(HostMessage).GetProperty(sidx, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            string column = property != null ? property.Name : "CreateDateTime";
            string direction = string.Equals(sord, "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
            return column + " " + direction;
        }
    }
}
