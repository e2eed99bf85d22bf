/*
 * Gives access to queue records in the database of the site serving the current web request. The
 * constructor finds that site in the master database by host name and opens a long-lived context
 * behind QueueRecords. Delete, FindById and Update each open and dispose their own context on the
 * same connection string.
 */
namespace TabletDirector.Services.DataServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TabletDirector.Models;
    using TabletDirector.Models.DatabaseModels;
    using System.Configuration;
    using System.Data.Entity;

    public class QueueRepository : IQueueRepository<Queue>, IDisposable
    {
        DataContext Db;
        Site site;
        public QueueRepository()
        {
            var hostName = System.Web.HttpContext.Current.Request.Url.Host;
            var masterDataContext = new MasterDataContext();
            // With more than one site registered, the request host must match a site's HostName.
            // With exactly one site, that site is used whatever the host is.
            if (masterDataContext.Sites.Count() > 1)
            {
                site = masterDataContext.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    // An unknown host ends the request with status 500 and no body, and the
                    // constructor returns before any context is created.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = masterDataContext.Sites.FirstOrDefault();
            }

            // A standalone site takes its connection string from the DataContext entry in
            // configuration instead of its master record.
            if (site.IsStandalone)
            {
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            Db = new DataContext(site.ConnectionString);
        }

        public IEnumerable<Queue> QueueRecords
        {
            get
            {
                return Db.QueueRecords;
            }
        }

        public void Add(Queue entity)
        {
            using (var db = new DataContext(site.ConnectionString))
            {
            }
        }

        public void Delete(Queue entity)
        {
            using (var db = new DataContext(site.ConnectionString))
            {
                // Attaching lets this fresh context remove an entity it did not load.
                db.QueueRecords.Attach(entity);
                db.QueueRecords.Remove(entity);
                db.SaveChanges();
            }
        }

        public Queue FindById(int id)
        {
            using (var db = new DataContext(site.ConnectionString))
            {
                return db.QueueRecords.Find(id);
            }
        }

        public void Update(Queue entity)
        {
            using (var db = new DataContext(site.ConnectionString))
            {
                // The entity comes from outside this context, so it is attached before SetModified
                // and SaveChanges act on it.
                db.QueueRecords.Attach(entity);
                db.SetModified(entity);
                db.SaveChanges();
            }


        }

        /// <summary>
        /// Disposes only the long-lived context; per-call contexts close in their using blocks.
        /// </summary>
        public void Dispose()
        {
            Db.Dispose();
        }
    }

}
