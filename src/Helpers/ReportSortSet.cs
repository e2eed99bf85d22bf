/*
 * Builds the clickable column headers of a sortable report, where each header is a link that asks
 * the server for the report again, sorted by that column. SortColumn reads the current sort column
 * and direction from the request's "sidx" and "sord" values. It then produces an anchor whose URL
 * carries the next sort state and whose data-ajax attributes have the unobtrusive Ajax script put
 * the response into the target element. One instance holds the action, target id and base route
 * values shared by every header on a page, and SortColumn is called once per column.
 */
using System;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace TabletDirector.Helpers
{
    public class ReportSortSet<TModel>
    {
        private readonly HtmlHelper<TModel> _htmlHelper;
        private readonly string _controllerAction;
        private readonly string _updateTargetId;
        private readonly RouteValueDictionary _routeValues;

        /// <summary>
        /// Both constructors store the same three settings and differ only in how base route values
        /// are given; this one keeps the caller's dictionary as-is, while the other builds one from
        /// an anonymous object's properties.
        /// </summary>
        public ReportSortSet(HtmlHelper<TModel> htmlHelper, string controllerAction, string updateTargetId, RouteValueDictionary routeValueDictionary)
        {
            _htmlHelper = htmlHelper;
            _controllerAction = controllerAction;
            _updateTargetId = updateTargetId;
            _routeValues = routeValueDictionary;
        }

        public ReportSortSet(HtmlHelper<TModel> htmlHelper, string controllerAction, string updateTargetId, object routeValues)
        {
            _htmlHelper = htmlHelper;
            _controllerAction = controllerAction;
            _updateTargetId = updateTargetId;
            _routeValues = new RouteValueDictionary(routeValues);
        }

        /// <summary>
        /// Returns the link followed, for the active column only, by an arrow span; the sort column
        /// match ignores case, so "name" in the request matches "Name".
        /// </summary>
        public MvcHtmlString SortColumn(string label, string orderByString)
        {
            string currSortCol = string.Empty;
            if (HttpContext.Current.Request["sidx"] != null)
            {
                currSortCol = HttpContext.Current.Request["sidx"];
            }

            // Copies the shared base values so that setting sidx and sord for one column does not
            // change the links built for later columns.
            var routeValues = new RouteValueDictionary(_routeValues);
            if (!routeValues.ContainsKey("sidx"))
            {
                routeValues.Add("sidx", orderByString);
            }
            else
            {
                routeValues["sidx"] = orderByString;
            }

            string currSortOrd = string.Empty;
            if (HttpContext.Current.Request["sord"] != null)
            {
                currSortOrd = HttpContext.Current.Request["sord"];
            }
            if (!routeValues.ContainsKey("sord"))
            {
                routeValues.Add("sord", string.Empty);
            }

            TagBuilder sortImageTag = null;
            // Worked case: a request with sidx=Name&sord=ASC, and SortColumn("Name", "Name"),
            // gives an up arrow and a link with sord=DESC; any other sord value gives a down arrow
            // and sord=ASC; a column that is not active gets no arrow and sord=ASC.
            if (currSortCol.Equals(orderByString, StringComparison.CurrentCultureIgnoreCase))
            {
                if (currSortOrd.Equals("ASC", StringComparison.CurrentCultureIgnoreCase))
                {
                    sortImageTag = new TagBuilder("span");
                    sortImageTag.InnerHtml = " &#9650;";
                    sortImageTag.Attributes.Add("style", "white-space: nowrap;");
                    routeValues["sord"] = "DESC";
                }
                else
                {
                    sortImageTag = new TagBuilder("span");
                    sortImageTag.InnerHtml = " &#9660;";
                    sortImageTag.Attributes.Add("style", "white-space: nowrap;");
                    routeValues["sord"] = "ASC";
                }
            }
            else
            {
                routeValues["sord"] = "ASC";
            }

            UrlHelper urlHelper = new UrlHelper(_htmlHelper.ViewContext.RequestContext);
            string url = urlHelper.Action(_controllerAction, routeValues);
            // The data-ajax, data-ajax-mode and data-ajax-update attributes are read by the
            // unobtrusive Ajax script, which fetches href and replaces the contents of the element
            // whose id is _updateTargetId.
            TagBuilder link = new TagBuilder("a");
            link.MergeAttribute("style", "text-decoration:underline;");
            link.MergeAttribute("data-ajax", "true");
            link.MergeAttribute("data-ajax-mode", "replace");
            link.MergeAttribute("data-ajax-update", "#" + _updateTargetId);
            link.MergeAttribute("href", url);
            link.InnerHtml = label;

            return new MvcHtmlString(link + (sortImageTag != null ? sortImageTag.ToString() : ""));
        }
    }
}
