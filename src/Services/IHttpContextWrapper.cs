/*
 * Exposes an HTTP request and response pair through two get-only properties.
 */
using System.Web;

namespace TabletDirector.Services
{
    public interface IHttpContextWrapper
    {
        HttpRequest Request { get; }
        HttpResponse Response { get; }
    }
}
