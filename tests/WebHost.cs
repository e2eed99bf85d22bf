/*
 * Carries one request from the test AppDomain into the hosted ASP.NET AppDomain and back.
 * WebRequest and WebResponse are serializable, so they cross the boundary as copies, while Host is
 * a MarshalByRefObject called through a proxy. Host.Process hands a Worker to
 * HttpRuntime.ProcessRequest and waits for it to finish. Worker answers ASP.NET's questions from
 * the WebRequest and fills the WebResponse with the status, headers and body. TestUserModule turns
 * the X-Test-User header into the request's user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;

namespace TabletDirector.Tests
{
    /// <summary>
    /// Serialized across the AppDomain boundary, so changes made in the hosted domain reach the
    /// caller only through the response that Process returns.
    /// </summary>
    [Serializable]
    public class WebRequest
    {
        public string Method = "GET";
        public string Url = "/";
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public byte[] Body = new byte[0];
        public bool WithoutLicenseGate;
    }

    [Serializable]
    public class WebResponse
    {
        public int Status;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public string Body = "";

        /// <summary>
        /// Matches names case-insensitively and returns the last value when a header was sent more
        /// than once, or null when it is absent.
        /// </summary>
        public string Header(string name)
        {
            return Headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).LastOrDefault();
        }
    }

    /// <summary>Lives in the hosted web application's AppDomain; runs one request at a time.</summary>
    public class Host : MarshalByRefObject
    {
        /// <summary>
        /// Returning null gives the proxy an unlimited lease, so Web.Host stays usable however long
        /// the run sits idle between requests.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public WebResponse Process(WebRequest request)
        {
            var response = new WebResponse();
            // The filter is found by type name; if none is registered, gate stays null and the
            // request runs with every filter.
            var gate = request.WithoutLicenseGate
                ? GlobalFilters.Filters.FirstOrDefault(f => f.Instance.GetType().Name == "LicenseCheckAttribute")
                : null;
            // GlobalFilters belongs to the whole hosted AppDomain, so the removal lasts until the
            // finally block adds the filter back, even if processing throws.
            if (gate != null) GlobalFilters.Filters.Remove(gate.Instance);
            try
            {
                var worker = new Worker(request, response);
                HttpRuntime.ProcessRequest(worker);
                // ProcessRequest can return before the response is complete, so this waits up to
                // 60 seconds for EndOfRequest. On timeout the response is returned as filled so
                // far, which can still be status 0 with an empty body.
                worker.Done.Wait(60000);
            }
            finally
            {
                if (gate != null) GlobalFilters.Filters.Add(gate.Instance);
            }
            return response;
        }
    }

    /// <summary>
    /// The test host's stand-in for the sign-in the program leaves to its host: the request runs as the user id in
    /// its X-Test-User header. Only the tests' copy of Web.config registers it.
    /// </summary>
    public class TestUserModule : IHttpModule
    {
        public void Init(HttpApplication app)
        {
            app.PostAuthenticateRequest += (sender, e) =>
            {
                var id = app.Request.Headers["X-Test-User"];
                // Without the header the user is left as the earlier pipeline stages set it; with
                // it, the user has the given id, the authentication type "Test" and no roles.
                if (id != null) app.Context.User = new GenericPrincipal(new GenericIdentity(id, "Test"), new string[0]);
            };
        }

        public void Dispose()
        {
        }
    }

    class Worker : SimpleWorkerRequest
    {
        readonly WebRequest request;
        readonly WebResponse response;
        readonly MemoryStream body = new MemoryStream();
        readonly string path, query;
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

        /// <summary>
        /// The base class receives the page path without its leading slash and the query without
        /// "?", with output sent to TextWriter.Null because the overrides below capture it;
        /// "/api/x?item=A" gives the page "api/x" and the query "item=A".
        /// </summary>
        public Worker(WebRequest request, WebResponse response)
            : base("/", HttpRuntime.AppDomainAppPath, request.Url.Split('?')[0].TrimStart('/'), request.Url.Contains("?") ? request.Url.Substring(request.Url.IndexOf('?') + 1) : "", TextWriter.Null)
        {
            this.request = request;
            this.response = response;
            path = request.Url.Split('?')[0];
            query = request.Url.Contains("?") ? request.Url.Substring(request.Url.IndexOf('?') + 1) : "";
        }

        public override string GetHttpVerbName() { return request.Method; }
        public override string GetHttpVersion() { return "HTTP/1.0"; }
        public override string GetRawUrl() { return request.Url; }
        public override string GetUriPath() { return path; }
        public override string GetFilePath() { return path; }
        public override string GetPathInfo() { return ""; }
        public override string GetQueryString() { return query; }
        public override string GetAppPath() { return "/"; }
        public override string GetAppPathTranslated() { return HttpRuntime.AppDomainAppPath; }
        public override string GetFilePathTranslated() { return MapPath(path); }
        /// <summary>
        /// Strips leading "~" and "/" before joining the application root, so "~/Views/a" maps to
        /// Views\a under the copied root.
        /// </summary>
        public override string MapPath(string virtualPath) { return Path.Combine(HttpRuntime.AppDomainAppPath, (virtualPath ?? "").TrimStart('~', '/')); }
        public override string GetServerName() { return "localhost"; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override string GetRemoteAddress() { return "127.0.0.1"; }
        public override int GetLocalPort() { return 80; }

        public override string GetKnownRequestHeader(int index)
        {
            // A non-empty body always sets Content-Length from its byte count, overriding any
            // header the test gave. The header lookup uses the dictionary's case-sensitive
            // comparer, so names must match ASP.NET's spelling, such as "Content-Type".
            if (index == HeaderContentLength && request.Body.Length > 0) return request.Body.Length.ToString();
            string value;
            return request.Headers.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : null;
        }

        public override string GetUnknownRequestHeader(string name)
        {
            string value;
            return request.Headers.TryGetValue(name, out value) ? value : null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            // Headers that have a known index are left out here because ASP.NET reads them through
            // GetKnownRequestHeader.
            return request.Headers.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();
        }

        /// <summary>
        /// The whole body is reported as preloaded, so ReadEntityBody has nothing left to return
        /// and gives 0.
        /// </summary>
        public override byte[] GetPreloadedEntityBody() { return request.Body; }
        public override int GetPreloadedEntityBodyLength() { return request.Body.Length; }
        public override int GetTotalEntityBodyLength() { return request.Body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription) { response.Status = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { response.Headers.Add(new KeyValuePair<string, string>(GetKnownResponseHeaderName(index), value)); }
        public override void SendUnknownResponseHeader(string name, string value) { response.Headers.Add(new KeyValuePair<string, string>(name, value)); }
        /// <summary>
        /// Output is buffered as bytes and decoded only once at the end, so a multi-byte UTF-8
        /// character split across writes is still decoded whole.
        /// </summary>
        public override void SendResponseFromMemory(byte[] data, int length) { body.Write(data, 0, length); }

        public override void FlushResponse(bool finalFlush)
        {
            // Only the final flush completes the request; earlier flushes leave the output
            // buffered.
            if (finalFlush) EndOfRequest();
        }

        public override void EndOfRequest()
        {
            response.Body = Encoding.UTF8.GetString(body.ToArray());
            // Setting Done releases the wait in Host.Process, which then returns the filled
            // response.
            Done.Set();
        }
    }
}
