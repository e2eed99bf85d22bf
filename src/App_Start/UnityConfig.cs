/*
 * Builds the Unity container at startup and sets it as the dependency resolver for both MVC and
 * Web API, so controllers receive their services and database contexts through their constructors.
 * Each DataContext is created for the current request's site, found in HttpContext.Items["site"],
 * and falls back to the configured connection string. UnityResolver adapts the container to both
 * resolver interfaces. For types it cannot build it returns null, so the frameworks use their own
 * defaults, except for controllers, whose build failures are rethrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Mvc;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;
using Unity;
using Unity.Injection;

namespace TabletDirector
{
    /// <summary>
    /// The container that builds every controller and service the constructors ask for.
    /// </summary>
    public static class UnityConfig
    {
        /// <summary>
        /// Null until RegisterComponents has run.
        /// </summary>
        public static IUnityContainer Container { get; private set; }

        /// <summary>
        /// Must run before the first request is handled, since it installs the resolver that every
        /// controller is built through.
        /// </summary>
        public static void RegisterComponents()
        {
            var container = new UnityContainer();
            // The empty InjectionConstructor makes Unity use LoggerService's parameterless
            // constructor.
            container.RegisterType<ILoggerService, LoggerService>(new InjectionConstructor());
            container.RegisterType<IHttpContextWrapper, Services.HttpContextWrapper>();
            // A factory rather than a type registration, so the connection string is read each
            // time a context is resolved inside a request, not once at startup.
            container.RegisterFactory<DataContext>(c => new DataContext(SiteConnectionString()));
            container.RegisterFactory<MasterDataContext>(c => new MasterDataContext());
            container.RegisterType<IPrePickService, PrePickService>();
            container.RegisterType<IInventoryService, InventoryService>();
            container.RegisterType<IBatchService, BatchService>();
            container.RegisterType<ISecurity, SecurityService>();
            // HostService picks the allocation service by the site's AppSettings.AllocationMethod.
            container.RegisterFactory<IAllocationService>(c => c.Resolve<HostService>().AllocationService);
            Container = container;

            var resolver = new UnityResolver(container);
            DependencyResolver.SetResolver(resolver);
            // The same resolver object serves MVC and Web API, so both draw from one container.
            GlobalConfiguration.Configuration.DependencyResolver = resolver;
        }

        /// <summary>
        /// The request's site database (HttpContext.Items["site"]), else the configured "DataContext".
        /// </summary>
        public static string SiteConnectionString()
        {
            // The as cast also gives null when the stored item is not a Site, which falls back to
            // the configured string.
            var site = HttpContext.Current == null ? null : HttpContext.Current.Items["site"] as Site;
            return site != null ? site.ConnectionString : ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
        }
    }

    public class UnityResolver : System.Web.Mvc.IDependencyResolver, System.Web.Http.Dependencies.IDependencyResolver
    {
        private readonly IUnityContainer container;

        public UnityResolver(IUnityContainer container)
        {
            this.container = container;
        }

        public object GetService(Type serviceType)
        {
            // Unity cannot build an unregistered interface or abstract class, so null is returned
            // at once instead of throwing. Concrete types such as OrderService are built without
            // any registration.
            if ((serviceType.IsInterface || serviceType.IsAbstract) && !container.IsRegistered(serviceType))
            {
                return null;
            }
            try
            {
                return container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                // A failed controller build is rethrown so the real error surfaces. For any other
                // type, null lets MVC or Web API fall back to its default.
                if (typeof(IController).IsAssignableFrom(serviceType) || typeof(IHttpController).IsAssignableFrom(serviceType))
                {
                    throw;
                }
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            // Gives an empty sequence when the type is not registered, rather than asking the
            // container.
            return container.IsRegistered(serviceType) ? container.ResolveAll(serviceType) : Enumerable.Empty<object>();
        }

        public System.Web.Http.Dependencies.IDependencyScope BeginScope()
        {
            // There is no child container: a scope is this same resolver, and Dispose does
            // nothing, so ending a scope releases nothing.
            return this;
        }

        public void Dispose()
        {
        }
    }
}
