/*
 * Lists, shows and updates host trigger records in a per-host database, and describes each trigger
 * type from the attributes on its enum member. The constructor finds the site for the request's
 * host name in the master database and opens a DataContext on that site's connection string.
 * Index, Edit and Details all read through that Db, and Dispose releases it. Editing is tied to
 * the HOSTTRIGGER/EDIT security level. The level is checked when the form is shown and again when
 * it is posted.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Models;
using System.Data.Entity;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.LocalServices;
using TabletDirector.Services;
using TabletDirector.Filters;
using TabletDirector.Models.ModelAttributes;
using DataAnnotationsExtensions;
using System.Reflection;
using TabletDirector.Models.ViewModels;
using System.Configuration;
using Microsoft.AspNet.Identity;

namespace TabletDirector.Controllers
{
    public class HostTriggerController : Controller
    {
        private ILoggerService Logger { get; set; }
        private DataContext Db { get; set; }
        private ISecurity SecurityService { get; set; }

        // Constructor
        public HostTriggerController(ILoggerService logger, DataContext _db, ISecurity security)
        {
            Logger = logger;

            // The request host is matched exactly against Site.HostName to choose which database
            // this controller works on.
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;
            //Get the connection string for our site from the Master Database..
            MasterDataContext masterDb = new MasterDataContext();
            Site thissite;
            // With more than one site the host must match a row. With one site or none, the host
            // name is ignored and FirstOrDefault takes whatever row exists.
            if (masterDb.Sites.Count() > 1)
            {
                thissite = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (thissite == null)
                {
                    // An unknown host ends the request with a 500 that has no body and a status
                    // description naming the host. Returning here leaves Db and SecurityService
                    // unset.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
                thissite = masterDb.Sites.FirstOrDefault(); //No specifiec host name so just use the first..

            if (thissite.IsStandalone)
            {
                // Standalone sites replace the stored connection string with the configured
                // "DataContext" entry. Only the in-memory Site is changed, because masterDb is
                // never saved.
                thissite.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            Db = new DataContext(thissite.ConnectionString);
            SecurityService = security;
        }

        [RolePermission(SecurityModule.HostTrigger)]
        public ActionResult Index()
        {
            // Sorting by Id descending lists the newest triggers first.
            return View(Db.HostTriggers.OrderByDescending(t=>t.Id).ToList());
        }

        public ActionResult Edit(int? id)
        {
            // A missing id gives 400 and an id with no row gives 404, before any security lookup.
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            HostTrigger hosttrigger = Db.HostTriggers.Find(id);
            if (hosttrigger == null)
            {
                return HttpNotFound();
            }
            
            //See if we have edit security..
            bool canEdit = false;
            string userid = HttpContext.User.Identity.GetUserId();

            // Only the exact SecurityLevel.Edit level sets canEdit. Any other level still returns
            // the form, with CanEdit false.
            if (SecurityService.GetSecurityLevel(userid, "HOSTTRIGGER", "EDIT") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;

            return View(hosttrigger);
        }

        /// <summary>
        /// The POST repeats the permission check and answers 403, because the GET only reports
        /// CanEdit to the view. Bind limits which posted fields reach the entity.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include="Id,TriggerStatus,TriggerType,QueueWriteTo,URL,HttpMethod,DataFormat")]HostTrigger hosttrigger)
        {
            string userid = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userid, "HOSTTRIGGER", "EDIT") != SecurityLevel.Edit)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.Forbidden);
            }

            if (ModelState.IsValid)
            {
                // Marking the posted entity Modified attaches it without loading it first, so
                // SaveChanges issues an update keyed on its Id.
                Db.Entry(hosttrigger).State = EntityState.Modified;
                Db.SaveChanges();
                // Redirecting to the GET Edit after a successful save reloads the stored row.
                return RedirectToAction("Edit", new { id = hosttrigger.Id });
            }

            // On validation failure the posted values are shown again; ViewBag.CanEdit is not set
            // on this path.
            return View(hosttrigger);
        }

        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.BadRequest);
            }
            HostTrigger hosttrigger = Db.HostTriggers.Find(id);
            if (hosttrigger == null)
            {
                return HttpNotFound();
            }

            Type triggerTypeInfo = typeof(HostTriggerType);
            // TriggerType.ToString() gives the enum member's name, and GetMember uses that name to
            // reach the enum field so its attributes can be read.
            MemberInfo[] memberInfo = triggerTypeInfo.GetMember(hosttrigger.TriggerType.ToString());

            // Attributes are read without inheritance and only the first of each kind is used.
            // Each block below is skipped when the member lacks that attribute, so those model
            // fields stay unset.
            object[] attributes = memberInfo[0].GetCustomAttributes(typeof(TriggerDescriptionAttribute), false);
            object[] attributes2 = memberInfo[0].GetCustomAttributes(typeof(TriggerModelSendTypeAttribute), false);
            object[] attributes3 = memberInfo[0].GetCustomAttributes(typeof(TriggerModelGetParameterAttribute), false);
            object[] attributes4 = memberInfo[0].GetCustomAttributes(typeof(TriggerModelReceiveTypeAttribute), false);

            ViewHostTriggerDetail model = new ViewHostTriggerDetail()
            {
                TriggerName = hosttrigger.TriggerType.ToString()
            };

            if (attributes != null && attributes.Count() > 0)
            {
                model.Description = ((TriggerDescriptionAttribute)attributes[0]).Description;
            }

            if (attributes3 != null && attributes3.Count() > 0)
            {
                TriggerModelGetParameterAttribute att3 = (TriggerModelGetParameterAttribute)attributes3[0];
                model.UrlParameterName = att3.Name;
                model.UrlParameterDescription = att3.Description;
            }

            // One generator builds the sample objects for both the send type and the receive type.
            TabletDirector.Areas.HelpPage.HelpPageSampleGenerator helpPageSampleGenerator = new TabletDirector.Areas.HelpPage.HelpPageSampleGenerator();
            if (attributes2 != null && attributes2.Count() > 0)
            {
                Type sampleObjectType = ((TriggerModelSendTypeAttribute)attributes2[0]).SendType;
                model.SendTypeName = sampleObjectType.Name;
                object sampleObject = helpPageSampleGenerator.GetSampleObject(sampleObjectType);
                model.SendTypeJsonSample = Helpers.JSONHelper.ToJSON(sampleObject);
                model.SendTypeXmlSample = Helpers.JSONHelper.ToXML(sampleObject);
                // The CSV sample is the header text from ToHeaderCSV followed directly by the data
                // from ToCSV, with nothing added between them.
                model.SendTypeCsvSample = Helpers.JSONHelper.ToHeaderCSV(sampleObject) + Helpers.JSONHelper.ToCSV(sampleObject);
            }

            if (attributes4 != null && attributes4.Count() > 0)
            {
                Type sampleObjectType2 = ((TriggerModelReceiveTypeAttribute)attributes4[0]).ReceiveType;
                model.ReceiveTypeName = sampleObjectType2.Name;
                object sampleObject2 = helpPageSampleGenerator.GetSampleObject(sampleObjectType2);
                model.ReceiveTypeJsonSample = Helpers.JSONHelper.ToJSON(sampleObject2);
                model.ReceiveTypeXmlSample = Helpers.JSONHelper.ToXML(sampleObject2);
                model.ReceiveTypeCsvSample = Helpers.JSONHelper.ToHeaderCSV(sampleObject2) + Helpers.JSONHelper.ToCSV(sampleObject2);
            }

            return View(model);
        }

        protected override void Dispose(bool disposing)
        {
            // Db is null when the constructor returned early for an unknown host, so it is only
            // disposed when it was created.
            if (disposing && Db != null)
            {
                Db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
