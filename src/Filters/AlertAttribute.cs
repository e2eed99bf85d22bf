/*
 * Before each action runs, copies the optional request values alertMsg, alertError and successMsg
 * into ViewBag.Alert, ViewBag.AlertError and ViewBag.Success, so a view can show messages passed
 * in the query string or form.
 */
using System.Web.Mvc;

namespace TabletDirector.Filters
{
    public class AlertAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var alert = filterContext.RequestContext.HttpContext.Request.Params.Get("alertMsg");
            // A missing parameter leaves that ViewBag entry unset.
            if (alert != null)
            {
                filterContext.Controller.ViewBag.Alert = alert;
            }

            var alertError = filterContext.RequestContext.HttpContext.Request.Params.Get("alertError");
            if (alertError != null)
            {
                filterContext.Controller.ViewBag.AlertError = alertError;
            }

            var success = filterContext.RequestContext.HttpContext.Request.Params.Get("successMsg");
            if (success != null)
            {
                filterContext.Controller.ViewBag.Success = success;
            }
        }
    }
}
