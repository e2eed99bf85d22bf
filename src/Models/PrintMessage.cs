/*
 * Describes a document queued for printing: its name, data and type, its queue and optional
 * printer, a reference number, a store, a status, creation and print times, and five generic
 * custom fields.
 */
using System;
using System.Collections.Generic;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;

namespace TabletDirector.Models
{
    public class PrintMessage
    {
        public PrintMessage()
        {
            // Creation is stamped with local server time, not UTC.
            CreateDateTime = DateTime.Now;
        }

        public int Id { get; set; }
        public PrintMessageStatus PrintStatus { get; set; }

        public string DocumentName { get; set; }
        public string DocumentData { get; set; }
        public Enums.DocumentType DocumentType { get; set; }

        public string ReferenceNumber { get; set; }
        public string Queue { get; set; }

        /// <summary>
        /// Nullable, so a message need not name a printer.
        /// </summary>
        public int? PrinterId { get; set; }
        public virtual Printer Printer { get; set; }

        public string eCommerceStore { get; set; }

        public DateTime CreateDateTime { get; set; }
        /// <summary>
        /// Nullable, left empty until a print time is recorded.
        /// </summary>
        public DateTime? PrintedDateTime { get; set; }

        //custom fields

        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }

        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }

        public DateTime? CustomField5 { get; set; }

    }
}
