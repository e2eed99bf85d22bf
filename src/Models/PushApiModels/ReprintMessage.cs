using System;
using TabletDirector.Models.Enums;

namespace TabletDirector.Models.PushApiModels
{
    /// <summary>
    /// Sent when a print message is marked to be printed again, with the printer it goes to.
    /// </summary>
    public class ReprintMessage
    {
        public int Id { get; set; }
        public string ReferenceNumber { get; set; }
        public string DocumentName { get; set; }
        public Enums.DocumentType DocumentType { get; set; }
        public string Printer { get; set; }
        public string PrintQueue { get; set; }
        public string eCommerceStore { get; set; }
        public DateTime CreateDateTime { get; set; }
        public DateTime? PrintedDateTime { get; set; }
        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
    }
}
