/*
 * Adds three MVC filters that apply to every action: the standard HandleErrorAttribute, then
 * LicenseCheckAttribute and AlertAttribute, in that order.
 */
using System.Web.Mvc;
using TabletDirector.Filters;

namespace TabletDirector
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
            filters.Add(new LicenseCheckAttribute());
            filters.Add(new AlertAttribute());
        }
    }
}
