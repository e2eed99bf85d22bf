/*
 * Checks what reaches the host when batches are built and completed, and the pages and API that
 * handle host messages. A HostListener on a free loopback port records each request it gets.
 * Trigger points a trigger type at it or at the queue and restores the trigger's row when
 * disposed, and BuiltBatch makes a batch through the batch pages. Next returns requests in arrival
 * order, so a test takes the lock message from the build before the batch-complete one.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    /// <summary>Host messages sent to a host on 127.0.0.1, queued for the host API, and the host pages.</summary>
    [TestFixture]
    public class HostTests
    {
        /// <summary>A host started by the test: records each request as "METHOD path?query body" and answers a ServiceResponse (or the given answer).</summary>
        internal class HostListener : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Filled by the listener thread and drained by Next.
            /// </summary>
            public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();
            public readonly string Url;

            public HostListener(string answer = "{\"ErrorCode\":0,\"Message\":\"OK\"}")
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/host/";
                free.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // Blocks for the next request; once Dispose closes the listener this
                            // throws, and the empty catch ends the thread.
                            var c = listener.GetContext();
                            // The request is recorded before the reply is written, so a caller
                            // that has its reply can already find the request in Requests.
                            using (var reader = new StreamReader(c.Request.InputStream))
                                Requests.Add(c.Request.HttpMethod + " " + c.Request.Url.PathAndQuery + " " + reader.ReadToEnd());
                            // Every request gets the same answer, by default ErrorCode 0.
                            var bytes = System.Text.Encoding.UTF8.GetBytes(answer);
                            c.Response.ContentType = "application/json";
                            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            c.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public string Next()
            {
                string request;
                // Waits up to 10 seconds and fails the test with a message if nothing came.
                Assert.That(Requests.TryTake(out request, 10000), "the host received nothing");
                return request;
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        /// <summary>Sets the trigger of a type (status 1 = SendToURL, 2 = SendToQueue; JSON by POST) until disposed.</summary>
        internal static IDisposable Trigger(int type, int status, string url)
        {
            const string update = "UPDATE hosttriggers SET triggerstatus = @p0, url = @p1, dataformat = @p2, httpmethod = @p3 WHERE triggertype = @p4";
            // The old values are selected in the order of the update's parameters, so the same row
            // can be passed back to restore them; a trigger type with no row fails here at index
            // 0.
            var old = SiteRows.Rows("SELECT triggerstatus, url, dataformat, httpmethod, triggertype FROM hosttriggers WHERE triggertype = @p0", type)[0];
            // Exactly one row must change; data format 0 and HTTP method 1 are the JSON and POST
            // the summary names.
            Assert.That(Rows.Exec(update, new object[] { status, url, 0, 1, type }), Is.EqualTo(1));
            return new SiteRows.Restore(() => Rows.Exec(update, old));
        }

        static int BuiltBatch()
        {
            var order = BatchTests.Order(BatchTests.CartType(1), "HOST", BatchTests.Item());
            Web.Send("POST", "/Batch/BatchBuildSelected", "orderHeaderIds=" + order, SiteRows.Form, true);
            return (int)Rows.Scalar("SELECT batchid FROM orderheaders WHERE id = @p0", new { p0 = order });
        }

        [Test]
        public void CompleteBatchClosesItAndSendsBatchCompleteToTheHost()
        {
            // Usings are disposed in reverse order, so both triggers are restored before the host
            // is closed.
            using (var host = new HostListener())
            using (Trigger(105, 1, host.Url + "batch"))
            using (Trigger(109, 1, host.Url + "lock"))
            {
                var batch = BuiltBatch();
                // Building the batch already sends trigger 109 with LockStatus true; taking it
                // first leaves the batch-complete request as the next one.
                StringAssert.IsMatch("^POST /host/lock .*\"LockStatus\":true", host.Next());
                var name = (string)Rows.Scalar("SELECT name FROM batches WHERE id = @p0", new { p0 = batch });

                var r = Web.Send("GET", "/Batch/CompleteBatch/" + batch, null, null, true);

                Assert.That(r.Header("Location"), Does.Not.Contain("errorMessage"));
                // Completion sets status 2 on the batch and on its orders.
                Assert.That(Rows.Scalar("SELECT status FROM batches WHERE id = @p0", new { p0 = batch }), Is.EqualTo(2));
                Assert.That(Rows.Scalar("SELECT orderstatus FROM orderheaders WHERE batchid = @p0", new { p0 = batch }), Is.EqualTo(2));
                var sent = host.Next();
                StringAssert.StartsWith("POST /host/batch ", sent);
                StringAssert.Contains("\"BatchNumber\":\"" + name + "\"", sent);
            }
        }

        [Test]
        public void QueuedHostMessageIsListedAndConfirmedThroughTheHostQueueApi()
        {
            var batch = BuiltBatch();
            var name = (string)Rows.Scalar("SELECT name FROM batches WHERE id = @p0", new { p0 = batch });

            // With status 2 the message is queued instead of sent, and the trigger is restored
            // right after the request.
            using (Trigger(105, 2, ""))
                Web.Send("GET", "/Batch/CompleteBatch/" + batch, null, null, true);

            // The queued message is found by the batch name in its text.
            var id = (int)Rows.Scalar("SELECT id FROM hostmessages WHERE messagetype = 105 AND message LIKE @p0", new { p0 = "%" + name + "%" });
            StringAssert.Contains("value=\"" + id + "\"", Web.Send("GET", "/HostMessage/HostMessageListByFilter?MessageType=105&sidx=Id&sord=DESC", null, null, true).Body);
            StringAssert.Contains("\"MessageId\":" + id, Web.Send("GET", "/api/HostQueue/GetAllHostMessages", null, SiteRows.ApiKey()).Body);
            // The body is a JSON array of message ids; confirming deletes the row, as the count
            // shows.
            var confirmed = Web.Send("POST", "/api/HostQueue/ConfirmMessageDelivered", "[" + id + "]", SiteRows.ApiKey("application/json"));

            StringAssert.Contains("1 messages confirmed", confirmed.Body);
            Assert.That(Rows.Scalar("SELECT count(*) FROM hostmessages WHERE id = @p0", new { p0 = id }), Is.EqualTo(0L));
        }

        [Test]
        public void HostMessagesAreUpdatedAndDeletedFromTheirPage()
        {
            var a = Rows.Insert("hostmessages", new { messagetype = 105, message = "m1", url = "http://old/", createdatetime = DateTime.UtcNow });
            var b = Rows.Insert("hostmessages", new { messagetype = 105, message = "m2", url = "http://old/", createdatetime = DateTime.UtcNow });

            // Sets PUT and a new URL on message a only, then deletes b; the redirect's Location
            // carries the result text form-encoded, hence the unescaping below.
            var r = Web.Send("POST", "/HostMessage/UpdateSelectedMessages", "HostMessageId=" + a + "&SetHttpMethod=PUT&SetUrl=http%3A%2F%2F127.0.0.1%2Fnew", SiteRows.Form, true, Web.Admin);
            Web.Send("POST", "/HostMessage/DeleteMessages", "HostMessageId=" + b, SiteRows.Form, true, Web.Admin);

            StringAssert.Contains("Updated 1 Messages", Uri.UnescapeDataString(r.Header("Location")).Replace('+', ' '));
            // PUT is stored as 2.
            Assert.That(SiteRows.Rows("SELECT url, httpmethod FROM hostmessages WHERE id = @p0", a)[0], Is.EqualTo(new object[] { "http://127.0.0.1/new", 2 }));
            Assert.That(Rows.Scalar("SELECT count(*) FROM hostmessages WHERE id = @p0", new { p0 = b }), Is.EqualTo(0L));

            // An empty SetUrl keeps the stored URL, while POST is stored as 1.
            Web.Send("POST", "/HostMessage/UpdateSelectedMessages", "HostMessageId=" + a + "&SetHttpMethod=POST&SetUrl=", SiteRows.Form, true, Web.Admin);
            Assert.That(SiteRows.Rows("SELECT url, httpmethod FROM hostmessages WHERE id = @p0", a)[0], Is.EqualTo(new object[] { "http://127.0.0.1/new", 1 }));
        }

        [Test]
        public void HostTriggerPagesRenderTheTriggerAndItsSamples()
        {
            // Uses the existing trigger row for type 105.
            var id = (int)Rows.Scalar("SELECT id FROM hosttriggers WHERE triggertype = 105");

            StringAssert.Contains("name=\"URL\"", Web.Send("GET", "/HostTrigger/Edit/" + id, null, null, true).Body);
            var details = Web.Send("GET", "/HostTrigger/Details/" + id, null, null, true).Body;
            StringAssert.Contains("BatchComplete is sent once an entire batch has been picked.", details);
            StringAssert.Contains("BatchNumber", details);
        }
    }
}
