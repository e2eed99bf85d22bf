/*
 * Exposes the current ASP.NET request and response, reading HttpContext.Current on every property
 * access.
 */
using System.Web;

namespace TabletDirector.Services
{
    public class HttpContextWrapper :IHttpContextWrapper
    {
        public HttpRequest Request
        {
            get { return HttpContext.Current.Request; }
        }

        public HttpResponse Response
        {
            get { return HttpContext.Current.Response;  }
        }
    }
}
