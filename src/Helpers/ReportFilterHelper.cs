/*
 * Adds an HtmlHelper extension that builds a ReportFilterSet for the view's model type from a
 * results action, controller and target div id.
 */
using System.Web.Mvc;
using System.Web.Mvc.Html;

namespace TabletDirector.Helpers
{
    public static class ReportFilterHelper
    {
        public static ReportFilterSet<TModel> CreateReportFilterSet<TModel>(this HtmlHelper<TModel> htmlHelper,string resultsActionName,string resultsControllerName,string targetDivId)
        {
            return new ReportFilterSet<TModel>(htmlHelper,resultsActionName,resultsControllerName,targetDivId);
        }
    }
}
