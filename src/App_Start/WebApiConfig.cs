using System.Web.Http;
using TabletDirector.Filters;

namespace TabletDirector
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Every Web API action goes through the API key filter.
            config.Filters.Add(new ApiKeyCheckFilterAttribute());
            // The action name is part of the route, so API methods are chosen by name under each
            // controller.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
