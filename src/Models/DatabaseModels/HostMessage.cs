/*
 * Holds one host message record: its payload, related order number and store, plus the same type,
 * data format, queue, URL and HTTP method fields that HostTrigger has.
 */
using System;

namespace TabletDirector.Models.DatabaseModels
{
    public class HostMessage
    {
        /// <summary>
        /// The constructor stamps CreateDateTime with UTC time, not local time.
        /// </summary>
        public HostMessage()
        {
            CreateDateTime = DateTime.UtcNow;
        }

        public int Id { get; set; }

        public HostTriggerType MessageType { get; set; }

        public string MessageTypeDescription { get; set; }

        public string Message { get; set; }

        public string OrderNumber { get; set; }

        public string eCommerceStore { get; set; }

        public HostTriggerDataFormat DataFormat { get; set; }

        public HostTriggerQueueWriteTo QueueWriteTo { get; set; }

        public string URL { get; set; }

        public HostTriggerHttpMethod HttpMethod { get; set; }

        public DateTime CreateDateTime { get; set; }
    }
}
