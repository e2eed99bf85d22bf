/*
 * Two action filters, one for Web API and one for MVC, check a request's ApiKey header against the
 * site found in the master database for the request's host name. Both take the first Sites row
 * that either matches the host or is marked standalone, and a standalone site skips the key check
 * entirely. If no site is found or the key differs, each filter sets a response so the action
 * never runs. The Web API filter returns an ImportResponse with ErrorCode 1, and the MVC filter
 * returns a JSON error that is allowed on GET.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ImportModels;
using TabletDirector.Models.ServiceModels;
using ActionFilterAttribute=System.Web.Http.Filters.ActionFilterAttribute;

namespace TabletDirector.Filters
{
    public class ApiKeyCheckFilterAttribute:ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            IEnumerable<string> apiKeyHeaderValues;
            
            // TryGetValues leaves the out value null when the header is absent, hence the null
            // check below; if several ApiKey headers are sent, only the first is compared.
            actionContext.Request.Headers.TryGetValues("ApiKey", out apiKeyHeaderValues);
            
            string apiKey = ""; 
            if (apiKeyHeaderValues != null)
            {
                apiKey = apiKeyHeaderValues.FirstOrDefault();
            }
            
            string hostName = actionContext.Request.RequestUri.Host;

            MasterDataContext context = new MasterDataContext();
            // Because the predicate also accepts any standalone row, which row comes first when
            // several match depends on the database's ordering.
            Site site = context.Sites.FirstOrDefault(s=>s.HostName == hostName || s.IsStandalone);
            if (site == null)
            {
                // Setting Response short-circuits the pipeline: the action is skipped and this
                // body is returned instead.
                actionContext.Response = actionContext.Request.CreateResponse(new ImportResponse
                {
                    ErrorCode = 1,
                    Message = "no hostname found in master database:" + hostName
                });
                return;
            }

            if (site.IsStandalone)
            {
                return;
            }

            if (site.ApiKey != apiKey)
            {
                actionContext.Response = actionContext.Request.CreateResponse(new ImportResponse
                {
                    ErrorCode = 1,
                    Message = "ApiKey was not given or does not match sites ApiKey: " + hostName
                });
                return;
            }
        }
    }

    public class ApiKeyMvcCheckFilterAttribute : System.Web.Mvc.ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The MVC header indexer gives null for a missing header, so it falls back to an empty
            // string as in the Web API filter.
            var apiKey = filterContext.HttpContext.Request.Headers["ApiKey"] ?? "";
            string hostName = filterContext.HttpContext.Request.Url.Host;
            MasterDataContext context = new MasterDataContext();
            Site site = context.Sites.FirstOrDefault(s => s.HostName == hostName || s.IsStandalone);
            if (site == null)
            {
                JsonResult response = new JsonResult();

                response.Data = JsonResponse.Error(string.Format("No hostname found in master database: {0}", hostName));
                // AllowGet is required because MVC's JsonResult otherwise refuses to send JSON in
                // reply to a GET request.
                response.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
                filterContext.Result = response;
                return;
            }

            if (site.IsStandalone)
            {
                return;
            }

            if (site.ApiKey != apiKey)
            {
                JsonResult response = new JsonResult();


                response.Data = JsonResponse.Error(string.Format("ApiKey was not given or does not match sites ApiKey: {0}", hostName));
                response.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
                filterContext.Result = response;
                return;
            }
        }
    }
}
