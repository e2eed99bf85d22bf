/*
 * A pushed order-completion message: the order's identity, cart and batch details, a
 * CompletedShort flag, four text custom fields and a nullable date in CustomField5, and the
 * per-line PickCompletes. The type has no constructor, so PickCompletes stays null until it is
 * assigned.
 */
using System;
using System.Collections.Generic;

namespace TabletDirector.Models.PushApiModels
{
    /// <summary>
    /// Sent once an entire order has been picked, with one PickComplete per line.
    /// </summary>
    public class OrderComplete
    {
        public string OrderNumber { get; set; }
        public string HostId { get; set; }
        public string SystemDefinedField { get; set; }
        public string Host { get; set; }
        public string Cart { get; set; }
        public string BatchName { get; set; }
        public string CartCompartment { get; set; }
        public string CartType { get; set; }
        public bool CompletedShort { get; set; }
        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
        public List<PickComplete> PickCompletes { get; set; }
    }
}
