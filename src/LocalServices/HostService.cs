/*
 * Connects the warehouse system to an external host system in two directions. Outbound event
 * objects are turned into CSV, JSON or XML and then either sent to a configured URL or written as
 * rows to a host message queue table. Pull requests fetch orders, items and users from the host
 * and store them locally. The constructor chooses an allocation strategy from app settings and
 * finds the current site from the request's host name; that site supplies both the database
 * connection and the ApiKey header used on every outbound call. Each public Send method hands its
 * object to SendHostMessage and turns the ServiceResponse into a HostServiceResponse, while the
 * Download methods use SendPullHostMessage and then pass the result to the API controllers for
 * storage.
 */
using System;
using System.Linq;
using System.Net;
using System.Web;
using TabletDirector.Controllers;
using TabletDirector.Helpers;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ImportModels;
using TabletDirector.Models.PushApiModels;
using NLog;
using RestSharp;
using TabletDirector.Services;
using TabletDirector.Services.AllocationServices;

namespace TabletDirector.LocalServices
{
    /// <summary>
    /// One instance is tied to one request: the site, the site database and the allocation service
    /// are all fixed when it is constructed.
    /// </summary>
    public class HostService
    {
        private ILoggerService Logger { get; set; }
        /// <summary>
        /// Site database, opened from the resolved site's connection string. It is separate from
        /// the db passed into the constructor, which is used only to choose the allocation method
        /// and to build OrderService and the strategy.
        /// </summary>
        private DataContext Db { get; set; }
        /// <summary>
        /// Chosen from AppSettings.AllocationMethod. The switch has no default, so a value matching
        /// none of its cases leaves this property null.
        /// </summary>
        public IAllocationService AllocationService { get; private set; }
        private IPrePickService PrePickService { get; set; }
        private IHttpContextWrapper RequestContext { get; set; }
        /// <summary>
        /// Site record from the master database that matches the request's host name; it supplies
        /// ConnectionString and the ApiKey sent to the host.
        /// </summary>
        private Site Site { get; set; }
        private OrderService OrderService { get; set; }

        /// <summary>
        /// Needs HttpContext.Current and a request URL, because the site is chosen from the
        /// request's host name.
        /// </summary>
        public HostService(ILoggerService logger, DataContext db, IPrePickService prePickService, IHttpContextWrapper requestContext)
        {
            // OrderService is built first and is given this instance, together with the injected
            // db. At that point Site, Db and AllocationService are not yet assigned.
            OrderService = new OrderService(db, requestContext, this, logger);

            Logger = logger;
            // Only the first AppSettings row is read, and First throws if the table is empty.
            // Every strategy receives the same OrderService instance and the injected db, not the
            // site database opened further down.
            switch (db.AppSettings.First().AllocationMethod)
            {
                case AllocationMethod.HomeLocation:
                    AllocationService = new AllocationServiceHome(logger, prePickService, db, requestContext, OrderService);break;

                case AllocationMethod.HostDefined:
                    AllocationService = new AllocationServiceHost(logger, prePickService, db, requestContext, OrderService); break;

                case AllocationMethod.Inventory:
                    AllocationService = new AllocationServiceInventory_Threaded(logger, prePickService, db, requestContext, OrderService); break;

                case AllocationMethod.MinimumGrabs:
                    AllocationService = new AllocationServiceMinGrab_Threaded(logger, prePickService, db, requestContext, OrderService); break;

                case AllocationMethod.Area:
                    AllocationService = new AllocationServiceZone_Threaded(logger, prePickService, db, requestContext, OrderService); break;

                case AllocationMethod.InventoryPickSequence:
                    AllocationService = new AllocationServiceInventoryPickSequence_Threaded(logger, prePickService, db, requestContext, OrderService); break;

                case AllocationMethod.AreaPickSequence:
                    AllocationService = new AllocationServiceZonePickSequence_Threaded(logger, prePickService, db, requestContext, OrderService); break;

                case AllocationMethod.Inventory_Cases:
                    AllocationService = new AllocationServiceInventoryCases(logger, prePickService, db, requestContext, OrderService); break;

                case AllocationMethod.Area_Cases:
                    AllocationService = new AllocationServiceZoneCases(logger, prePickService, db, requestContext, OrderService); break;

                case AllocationMethod.AreaFullPalletHomeLocation:
                    AllocationService = new AllocationServiceInvntryTailoredPackaging(logger, prePickService, db, requestContext, OrderService); break;
            }

            RequestContext = requestContext;
            // The host part of the URL the client used, for example the name in front of the path,
            // picks the site when more than one site exists.
            string hostName = RequestContext.Request.Url.Host;

            MasterDataContext masterDb = new MasterDataContext();

            // With only one site the host name is ignored, and that site is used whatever URL was
            // requested. With more than one site, the host name must match a site's HostName
            // exactly.
            if (masterDb.Sites.Count() > 1)
            { 
                Site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);

                if (Site == null)
                {
                    // An unknown host ends the request with status 500 and a status description
                    // that names the host. The constructor then returns before Db and
                    // PrePickService are assigned.
                    HttpContext.Current.Response.StatusCode = 500;
                    HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    HttpContext.Current.Response.SuppressContent = true;
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                Site = masterDb.Sites.FirstOrDefault();
            }

            // A standalone site uses the application's own DataContext connection string instead
            // of the one stored in the master database. The change is made only on the in-memory
            // Site object, because masterDb is never saved.
            if (Site.IsStandalone)
            {
                Site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            // All later reads and writes in this class go to this site database.
            Db = new DataContext(Site.ConnectionString);
            PrePickService = prePickService;
        }

        /// <summary>
        /// Serialises objectToSend in the format of the trigger configured for triggerType, then
        /// acts on TriggerStatus. None returns ErrorCode 0 without sending anything. SendToURL
        /// sends the body and returns the host's own ServiceResponse. SendToQueue stores a
        /// HostMessage row. Failures return ErrorCode 1: a missing trigger, a type with no CSV
        /// output, a non-200 reply, an unreadable reply or an exception. Any other status ends in a
        /// null return.
        /// </summary>
        private ServiceResponse SendHostMessage(HostTriggerType triggerType, object objectToSend)
        {
            // If several rows share a trigger type, only the first match is used.
            var hostTrigger = Db.HostTriggers.FirstOrDefault(ht => ht.TriggerType == triggerType);
            if (hostTrigger == null)
            {
                //There is no configured Triger so we cannot send
                var msg = string.Format("Host Trigger: {0} is not yet configured.", triggerType.ToString());
                Logger.Error(msg);
                return new ServiceResponse() { ErrorCode = 1, Message = msg };
            }

            // SendPickComplete compares against this exact message text to tell a disabled trigger
            // apart from a real send, so changing the text changes that method's behaviour.
            if (hostTrigger.TriggerStatus == HostTriggerStatus.None)
            {
                // Trigger is not enabled so do nothing
                return new ServiceResponse() { ErrorCode = 0, Message = "Trigger is not enabled" };
            }

            // If DataFormat matches none of the three cases, both values stay empty, and an empty
            // body is sent or queued.
            string dataBody = "";
            string requestBodyType = "";

            switch (hostTrigger.DataFormat)
            {
                case HostTriggerDataFormat.CSV:
                    requestBodyType = "text/csv";
                    var headerCSV = objectToSend.ToHeaderCSV();
                    var bodyCSV = objectToSend.ToCSV();

                    // ToHeaderCSV and ToCSV return null for types that cannot be written as CSV.
                    // Both must succeed, and the header text is placed directly in front of the
                    // data rows with no separator added here.
                    if (headerCSV == null || bodyCSV == null)
                    {
                        Logger.Error("object has no CSV output method: {0}", objectToSend.GetType().Name);
                        return new ServiceResponse() { ErrorCode = 1, Message = "object has no CSV output method" };
                    }
                    else
                    {
                        dataBody = headerCSV + bodyCSV;
                    }
                    break;

                case HostTriggerDataFormat.JSON:
                    requestBodyType = "application/json";
                    dataBody = objectToSend.ToJSON();
                    break;

                case HostTriggerDataFormat.XML:
                    requestBodyType = "application/xml";
                    dataBody = objectToSend.ToXML();
                    break;
            }

            if (hostTrigger.TriggerStatus == HostTriggerStatus.SendToURL)
            {
                try
                {
                    // Transport failures usually show up in the response's StatusCode rather than
                    // as exceptions. The catch covers exceptions thrown while building or
                    // executing the request, such as a malformed URL.
                    var client = new RestClient(hostTrigger.URL);
                    var request = new RestRequest();

                    // Any HttpMethod other than POST, PUT or DELETE keeps RestRequest's default
                    // method, GET.
                    switch (hostTrigger.HttpMethod)
                    {
                        case HostTriggerHttpMethod.POST:
                            request.Method = Method.POST;
                            break;

                        case HostTriggerHttpMethod.PUT:
                            request.Method = Method.PUT;
                            break;

                        case HostTriggerHttpMethod.DELETE:
                            request.Method = Method.DELETE;
                            break;
                    }

                    request.AddHeader("ApiKey", Site.ApiKey);
                    // The content type is passed as the parameter name, because RestSharp uses the
                    // name of a RequestBody parameter as the body's Content-Type.
                    request.AddParameter(requestBodyType, dataBody, ParameterType.RequestBody);

                    // The host's reply body is deserialised into ServiceResponse, so the host
                    // decides the ErrorCode, Message and DataInt that the callers see.
                    var response = client.Execute<ServiceResponse>(request);
                    // Only 200 counts as success, so a 201 or 204 from the host is reported as an
                    // error.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Logger.Error("An HTTP Error Occurred: {0} For: {1}", response.StatusCode, hostTrigger.TriggerType);
                        return new ServiceResponse() { ErrorCode = 1, Message = string.Format("Could not send {0} to host, error: {1}", hostTrigger.TriggerType, response.StatusCode) };
                    }

                    // Returns whatever the host deserialized into ServiceResponse; if the body is
                    // empty or does not parse, Data can be null even with a 200 status, which is
                    // reported as a failure.
                    if (response.Data == null)
                    {
                        Logger.Error("An empty or unreadable host response was received For: {0}", hostTrigger.TriggerType);
                        return new ServiceResponse() { ErrorCode = 1, Message = string.Format("Could not read host response for {0}", hostTrigger.TriggerType) };
                    }

                    return response.Data;
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("An error occurred while sending host message", ex);
                    return new ServiceResponse() { ErrorCode = 1, Message = "An error occurred while sending host message" };
                }
            }
            else
            {
                // Queue path: this section takes a reference number and a store name from the
                // message for the HostMessage row. The checks compare exact runtime types, so a
                // subclass of a listed type matches none of them. Types not listed here, such as
                // PrintOrder, StageItem and WeightCalculated, are queued with both fields empty.
                var objectType = objectToSend.GetType();
                string orderNumber = string.Empty;
                string ecomStore = string.Empty;

                if (typeof(AllocationStatus) == objectType)
                {
                    AllocationStatus msg = (AllocationStatus)objectToSend;
                    orderNumber = msg.OrderNumber;
                    ecomStore = msg.ExternalSystem;
                }

                if (typeof(OrderComplete) == objectType)
                {
                    OrderComplete msg = (OrderComplete)objectToSend;
                    orderNumber = msg.OrderNumber;
                    ecomStore = msg.Host;
                }

                if (typeof(PackingComplete) == objectType)
                {
                    PackingComplete msg = (PackingComplete)objectToSend;
                    orderNumber = msg.OrderNumber;
                    ecomStore = msg.Host;
                }

                if (typeof(PickComplete) == objectType)
                {
                    PickComplete msg = (PickComplete)objectToSend;
                    orderNumber = msg.OrderNumber;
                    ecomStore = msg.OrderNumber;
                }

                if (typeof(VerifyComplete) == objectType)
                {
                    VerifyComplete msg = (VerifyComplete)objectToSend;
                    orderNumber = msg.OrderNumber;
                    ecomStore = msg.Host;
                }

                // For purchase order, inventory, batch and print messages, the OrderNumber column
                // holds whatever reference identifies the message. For example, a PoReceive with
                // PoNumber PO100 is queued with OrderNumber PO100 and an empty store.
                if (typeof(PoReceive) == objectType)
                {
                    PoReceive msg = (PoReceive)objectToSend;
                    orderNumber = msg.PoNumber;
                    ecomStore = string.Empty;
                }

                if (typeof(PoPutaway) == objectType)
                {
                    PoPutaway msg = (PoPutaway)objectToSend;
                    orderNumber = msg.PoNumber;
                    ecomStore = string.Empty;
                }

                if (typeof(PutComplete) == objectType)
                {
                    PutComplete msg = (PutComplete)objectToSend;
                    orderNumber = msg.ItemNumber;
                    ecomStore = string.Empty;
                }

                if (typeof(PullComplete) == objectType)
                {
                    PullComplete msg = (PullComplete)objectToSend;
                    orderNumber = msg.ItemNumber;
                    ecomStore = string.Empty;
                }

                if (typeof(MoveComplete) == objectType)
                {
                    MoveComplete msg = (MoveComplete)objectToSend;
                    orderNumber = msg.ItemNumber;
                    ecomStore = string.Empty;
                }

                if (typeof(CycleCountComplete) == objectType)
                {
                    CycleCountComplete msg = (CycleCountComplete)objectToSend;
                    orderNumber = msg.ItemNumber;
                    ecomStore = string.Empty;
                }

                if (typeof(PackingBoxAdded) == objectType)
                {
                    PackingBoxAdded msg = (PackingBoxAdded)objectToSend;
                    orderNumber = msg.OrderNumber;
                    ecomStore = string.Empty;
                }

                if (typeof(PackingBoxComplete) == objectType)
                {
                    PackingBoxComplete msg = (PackingBoxComplete)objectToSend;
                    orderNumber = msg.OrderNumber;
                    ecomStore = string.Empty;
                }

                if (typeof(BatchComplete) == objectType)
                {
                    BatchComplete msg = (BatchComplete)objectToSend;
                    orderNumber = msg.BatchNumber;
                    ecomStore = string.Empty;
                }

                if (typeof(PoComplete) == objectType)
                {
                    PoComplete msg = (PoComplete)objectToSend;
                    orderNumber = msg.PoNumber;
                    ecomStore = string.Empty;
                }
                if (typeof(ReprintMessage) == objectType)
                {
                    ReprintMessage msg = (ReprintMessage)objectToSend;
                    orderNumber = msg.ReferenceNumber;
                    ecomStore = string.Empty;
                }

                if (typeof(OrderLock) == objectType)
                {
                    OrderLock msg = (OrderLock)objectToSend;
                    orderNumber = msg.ReferenceNumber;
                    ecomStore = string.Empty;
                }
                if (typeof(PackOneComplete) == objectType)
                {
                    PackOneComplete msg = (PackOneComplete)objectToSend;
                    orderNumber = msg.OrderNumber;
                    ecomStore = string.Empty;
                }

                // Reached for every status other than None and SendToURL; only SendToQueue writes
                // a row.
                if (hostTrigger.TriggerStatus == HostTriggerStatus.SendToQueue)
                {
                    HostMessage message = new HostMessage();
                    message.DataFormat = hostTrigger.DataFormat;
                    message.MessageType = triggerType;
                    message.MessageTypeDescription = triggerType.ToString();
                    message.QueueWriteTo = hostTrigger.QueueWriteTo;
                    message.URL = hostTrigger.URL;
                    message.HttpMethod = hostTrigger.HttpMethod;
                    message.Message = dataBody;

                    // CreateDateTime is the server's local time converted into the zone named in
                    // AppSettings.TimeZone. For example, 14:00 on a server at UTC+0 becomes 09:00
                    // for a zone at UTC-5. FindSystemTimeZoneById throws for an unknown id, and
                    // nothing here catches it.
                    TimeZoneInfo userTimeZone = TimeZoneInfo.FindSystemTimeZoneById(Db.AppSettings.First().TimeZone);
                    message.CreateDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, userTimeZone);

                    message.OrderNumber = orderNumber;
                    message.eCommerceStore = ecomStore;

                    Db.HostMessages.Add(message);
                    // SaveChanges writes the queued row at once, together with any other pending
                    // changes tracked by Db.
                    Db.SaveChanges();

                    return new ServiceResponse() { ErrorCode = 0, Message = "Host message queued" };
                }

                // A trigger status other than the three handled above returns null here.
                return null;
            }
        }

        /// <summary>
        /// Fetches one object of type T from the host's pull endpoint and returns what RestSharp
        /// deserialised into Data. The HTTP status code is not checked, so the result is whatever
        /// Data holds. A missing or disabled trigger, a non-pull trigger type and an exception all
        /// return default(T), which is null for the class types the Download methods ask for.
        /// </summary>
        private T SendPullHostMessage<T>(HostTriggerType triggerType, string urlParams = "") where T : new()
        {
            var hostTrigger = Db.HostTriggers.FirstOrDefault(ht => ht.TriggerType == triggerType);
            if (hostTrigger == null)
            {
                //There is no configured Trigger so we cannot send
                var msg = string.Format("Host Trigger: {0} is not yet configured.", triggerType.ToString());
                Logger.Error(msg);
                return default(T);
            }

            if (hostTrigger.TriggerStatus == HostTriggerStatus.None)
            {
                // Trigger is not enabled so do nothing
                Logger.Debug("Host Interface is disabled");
                return default(T);
            }

            // Only PullItem, PullOrder and PullUser are accepted, so a push trigger's URL is never
            // fetched from here.
            if (triggerType != HostTriggerType.PullItem && triggerType != HostTriggerType.PullOrder && triggerType != HostTriggerType.PullUser)
            {
                Logger.Error("Trigger is not a PULL type");
                return default(T);
            }

            // urlParams becomes a query string on the trigger URL. For example, itemNumber=A1 is
            // requested as the trigger URL followed by ?itemNumber=A1, and an empty or blank value
            // leaves the URL unchanged.
            if (!string.IsNullOrWhiteSpace(urlParams))
            {
                urlParams = "?" + urlParams;
            }

            try
            {
                var client = new RestClient(hostTrigger.URL);
                var request = new RestRequest(urlParams);

                // Same method mapping as the push path. No body is added, and anything other than
                // POST, PUT or DELETE stays GET.
                switch (hostTrigger.HttpMethod)
                {
                    case HostTriggerHttpMethod.POST:
                        request.Method = Method.POST;
                        break;

                    case HostTriggerHttpMethod.PUT:
                        request.Method = Method.PUT;
                        break;

                    case HostTriggerHttpMethod.DELETE:
                        request.Method = Method.DELETE;
                        break;
                }

                // The site's ApiKey is the only credential sent, and it relies on the constructor
                // having resolved Site.
                request.AddHeader("ApiKey", Site.ApiKey);

                var response = client.Execute<T>(request);

                return response.Data;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("An error occurred while sending host message", ex);
                return default(T);
            }
        }

        /// <summary>
        /// Same pattern as every Send wrapper below. A disabled trigger comes back with ErrorCode 0
        /// and is reported as success; only a nonzero ErrorCode becomes Successful false, carrying
        /// the message from SendHostMessage.
        /// </summary>
        public HostServiceResponse SendPackOneComplete(PackOneComplete message)
        {
            var result = SendHostMessage(HostTriggerType.PackOneComplete, message);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent ReprintMessage to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendReprintMessage(ReprintMessage message)
        {
            var result = SendHostMessage(HostTriggerType.ReprintMessage, message);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent ReprintMessage to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendOrderLock(OrderLock message)
        {
            var result = SendHostMessage(HostTriggerType.OrderLock, message);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent OrderLock to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendPoComplete(PoComplete poComplete)
        {
            var result = SendHostMessage(HostTriggerType.PoComplete, poComplete);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent PoComplete to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendBatchComplete(BatchComplete batchComplete)
        {
            var result = SendHostMessage(HostTriggerType.BatchComplete, batchComplete);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent BatchComplete to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendOrderComplete(OrderComplete orderComplete)
        {
            var result = SendHostMessage(HostTriggerType.OrderComplete, orderComplete);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent OrderComplete to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        /// <summary>
        /// orderDetailId is used only after a real send: the host's DataInt, if it has one, is
        /// stored on that order detail as HostId, linking the picked line to the host's record.
        /// </summary>
        public HostServiceResponse SendPickComplete(PickComplete pickComplete, int orderDetailId)
        {
            var result = SendHostMessage(HostTriggerType.PickComplete, pickComplete);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            };

            // Matches the exact text returned for a disabled trigger, so nothing is written to the
            // database in that case.
            if (result.Message == "Trigger is not enabled")
            {
                return new HostServiceResponse()
                {
                    Successful = true
                };
            }

            // Both URL and queue sends reach this point. A queued send returns no DataInt, so
            // HostId keeps its old value, although SaveChanges still runs.
            var detail = Db.OrderDetails.Find(orderDetailId);
            if (!string.IsNullOrEmpty(result.DataInt))
            {
                detail.HostId = result.DataInt;
            }
            Db.SaveChanges();

            Logger.Debug("Successfully sent PickComplete to host");
            return new HostServiceResponse()
            {
                Successful = true,
            };
        }

        public HostServiceResponse SendOrderVerified(VerifyComplete verifyComplete)
        {
            var result = SendHostMessage(HostTriggerType.VerifyComplete, verifyComplete);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent OrderVerified to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendPutComplete(PutComplete putComplete)
        {
            var result = SendHostMessage(HostTriggerType.PutComplete, putComplete);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent PutawayComplete to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendPullComplete(PullComplete pullComplete)
        {
            var result = SendHostMessage(HostTriggerType.PullComplete, pullComplete);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent SendPullComplete to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendMoveComplete(MoveComplete moveComplete)
        {
            var result = SendHostMessage(HostTriggerType.MoveComplete, moveComplete);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent SendMoveComplete to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendCycleCountComplete(CycleCountComplete cycleCountComplete)
        {
            var result = SendHostMessage(HostTriggerType.CycleCountComplete, cycleCountComplete);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent SendCycleCountComplete to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendPoReceive(PoReceive poReceive)
        {
            var result = SendHostMessage(HostTriggerType.PoRecieve, poReceive);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent PoReceive to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendPoPutaway(PoPutaway poPutaway)
        {
            var result = SendHostMessage(HostTriggerType.PoPutaway, poPutaway);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent PoPutaway to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        /// <summary>
        /// Goes through the PackingOrderComplete trigger, so that trigger's configuration governs
        /// this message.
        /// </summary>
        public HostServiceResponse SendPackingComplete(PackingComplete packingComplete)
        {
            var result = SendHostMessage(HostTriggerType.PackingOrderComplete, packingComplete);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent PackingComplete to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendPackingBoxAdded(PackingBoxAdded packingBoxAdded)
        {
            var result = SendHostMessage(HostTriggerType.PackingBoxAdded, packingBoxAdded);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent PackingBoxAdded to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendPackingBoxComplete(PackingBoxComplete packingBoxComplete)
        {
            var result = SendHostMessage(HostTriggerType.PackingBoxComplete, packingBoxComplete);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent PackingBoxComplete to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        /// <summary>
        /// PrintOrder is not among the types the queue path recognises, so a queued print message
        /// has an empty order number and store.
        /// </summary>
        public HostServiceResponse SendOrderDetailPrint(PrintOrder printOrderDetails)
        {
            var result = SendHostMessage(HostTriggerType.PrintOrderDetailLabels, printOrderDetails);

            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent PrintOrderDetails to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        /// <summary>
        /// When queued, the AllocationStatus's ExternalSystem value is stored as the row's store
        /// name.
        /// </summary>
        public HostServiceResponse SendAllocationStatus(AllocationStatus status)
        {
            var result = SendHostMessage(HostTriggerType.AllocationStatus, status);
            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent PrintOrderDetails to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendStagedItem(StageItem item)
        {
            var result = SendHostMessage(HostTriggerType.StagedItem, item);
            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent PrintOrderDetails to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        public HostServiceResponse SendWeightCalculated(WeightCalculated item)
        {
            var result = SendHostMessage(HostTriggerType.WeightCalculated, item);
            if (result.ErrorCode != 0)
            {
                return new HostServiceResponse()
                {
                    Successful = false,
                    ErrorMessage = result.Message
                };
            }

            Logger.Debug("Successfully sent WeightCalculated to host");
            return new HostServiceResponse()
            {
                Successful = true
            };
        }

        /// <summary>
        /// Re-imports an order from the host. The pulled order replaces a local copy only while
        /// that copy is untouched, and it is then added through OrderApiController.AddOrder.
        /// Returns the stored OrderHeader, or null when the host returns nothing, when the order
        /// has no lines, or when AddOrder reports an error.
        /// </summary>
        public OrderHeader DownloadOrder(string orderNumber)
        {
            var message = SendPullHostMessage<ImportOrderHeader>(HostTriggerType.PullOrder, "orderNumber=" + orderNumber);
            if (message == null)
            {
                Logger.Debug("Order [{0}] not found", orderNumber);
                return null;
            }

            var order = Db.OrderHeaders.FirstOrDefault(o => o.OrderNumber == message.OrderNumber);
            if (order != null)
            {
                // An existing order is deleted only when it is Available or on Hold and every
                // detail is still Available. An order with any detail in another status stays, and
                // AddOrder's handling then decides the outcome.
                if ((order.OrderStatus == OrderStatus.Available || order.OrderStatus == OrderStatus.Hold) && order.OrderDetails.All(od => od.Status == OrderDetailStatus.Available))
                {
                    Db.OrderHeaders.Remove(order);
                    Db.SaveChanges();
                }
            }

            // This check comes after the deletion above, so an untouched local order has already
            // been removed when the host returns the same order with no lines.
            if (message.OrderDetails.Count == 0)
            {
                Logger.Debug("Order [{0}] had no lines", orderNumber);
                return null;
            }

            // The controller shares this service's Db, services and this instance, so the order it
            // adds is visible to the query at the end of this method.
            OrderApiController controller = new OrderApiController(Logger, PrePickService, Db, AllocationService, OrderService, this);
            var response = controller.AddOrder(message);

            if (response.ErrorCode != 0)
            {
                Logger.Debug("Order [{0}] not added", orderNumber);
                return null;
            }

            // The lookup uses the requested orderNumber rather than message.OrderNumber, so if the
            // host returns a different number this finds nothing.
            return Db.OrderHeaders.FirstOrDefault(o => o.OrderNumber == orderNumber);
        }

        /// <summary>
        /// Pulls an item and adds or updates it through ItemApiController. The controller's result
        /// is ignored, so a failed update shows up only as a null or unchanged ItemMaster from the
        /// final lookup.
        /// </summary>
        public ItemMaster DownloadItem(string itemNumber)
        {
            var message = SendPullHostMessage<ImportItemMaster>(HostTriggerType.PullItem, "itemNumber=" + itemNumber);
            if (message == null)
            {
                Logger.Debug("Item [{0}] not found", itemNumber);
                return null;
            }

            ItemApiController controller = new ItemApiController(Logger, AllocationService, Db);
            controller.AddOrUpdateItem(message);

            return Db.ItemMasters.FirstOrDefault(o => o.ItemNumber == itemNumber);
        }

        /// <summary>
        /// An existing user is returned exactly as stored, without applying the host's data; only
        /// an unknown user is created.
        /// </summary>
        public User DownloadUser(string userId)
        {
            var message = SendPullHostMessage<TabletUser>(HostTriggerType.PullUser, "userId=" + userId);
            if (message == null)
            {
                return null;
            }

            var user = Db.Users.FirstOrDefault(u => u.UserName == userId);
            if (user == null)
            {
                //User is new
                var group = Db.Groups.FirstOrDefault();
                // The new record takes the host's UserName, while the lookup above matched on
                // userId; if the two differ, a later call with the same userId will not find this
                // user.
                user = new User()
                {
                    UserName = message.UserName,
                    Passkey = message.Passkey,
                    Group = group
                };
                Db.Users.Add(user);

                var zone = Db.Zones.FirstOrDefault();
                var uz = new UserZone()
                {
                    User = user,
                    Zone = zone,
                    Sequence = 0
                };
                Db.UserZones.Add(uz);

                // The new User and its UserZone are written together in one SaveChanges.
                Db.SaveChanges();
            }

            return user;
        }
    }
}
