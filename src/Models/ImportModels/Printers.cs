/*
 * Plain data carriers for printing and outbound host messages: a printer record, a print job with
 * its document payload and custom fields, and a host message with its data format, write target,
 * URL and HTTP method.
 */
using System;
using TabletDirector.Models.Enums;

namespace TabletDirector.Models.ImportModels
{
    public class Printer
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ExternalId { get; set; }
        public DatabaseModels.PrinterType PrinterType { get; set; }
    }

    public class PrintJob
    {
        /// <summary>
        /// Stamps the job with local time (DateTime.Now), not UTC, at construction. The public
        /// setter lets a caller replace the value afterwards.
        /// </summary>
        public PrintJob()
        {
            this.CreateDateTime = DateTime.Now;
        }

        public int Id { get; set; }
        public Enums.PrintMessageStatus PrintStatus { get; set; }
        public string DocumentName { get; set; }
        public string DocumentData { get; set; }
        public string PrintQueue { get; set; }
        public Enums.DocumentType DocumentType { get; set; }
        public string ReferenceNumber { get; set; }
        public string Printer { get; set; }
        public string eCommerceStore { get; set; }
        public DateTime CreateDateTime { get; set; }
        public DateTime? PrintedDateTime { get; set; }

        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
        /// <summary>
        /// Unlike the four text custom fields, the fifth holds an optional date.
        /// </summary>
        public DateTime? CustomField5 { get; set; }
    }

    public class ExportHostMessage
    {
        public int MessageId { get; set; }
        public DatabaseModels.HostTriggerType MessageType { get; set; }
        public string MessageTypeDescription { get; set; }
        public string Message { get; set; }
        public DatabaseModels.HostTriggerDataFormat DataFormat { get; set; }
        public DateTime CreateDateTime { get; set; }
        public DatabaseModels.HostTriggerQueueWriteTo QueueWriteTo { get; set; }
        public string URL { get; set; }
        public DatabaseModels.HostTriggerHttpMethod HttpMethod { get; set; }
        public string eCommerceStore { get; set; }
    }
}
