/*
 * Holds a completed verification of an order's picks and flattens it into CSV. Every row starts
 * with the quoted OrderNumber, BatchName, CartCompartment and CartType. Those are followed by the
 * columns of one PickComplete in fragment mode and, when the pick has details, one detail's
 * columns, so each detail gets its own row. ToHeaderCSV mirrors this shape using only the first
 * pick and that pick's first detail. CompletedShort, the host fields, the custom fields and
 * RecordedLPN are serialized but not exported.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ModelAttributes;

namespace TabletDirector.Models.PushApiModels
{
    [DataContract]
    public class VerifyComplete
    {
        [DataMember, SampleData("ORD123456")]
        public string OrderNumber { get; set; }
        [DataMember, SampleData("BATCH001")]
        public string BatchName { get; set; }
        [DataMember, SampleData("A1")]
        public string CartCompartment { get; set; }
        [DataMember, SampleData("Type01")]
        public string CartType { get; set; }
        [DataMember, SampleData("Joe")]
        public string UserId { get; set; }
        [DataMember, SampleData("iPad")]
        public string Device { get; set; }
        [DataMember, SampleData("#1001")]
        public string HostId { get; set; }
        [DataMember, SampleData("Shopify")]
        public string Host { get; set; }
        [DataMember, SampleData("#1001")]
        public string SystemDefinedField { get; set; }
        [DataMember]
        public bool CompletedShort { get; set; }

        [DataMember]
        public List<PickComplete> PickCompletes { get; set; }

        [DataMember, SampleData("1122334455")]
        public string CustomField1 { get; set; }
        [DataMember, SampleData("1122334455")]
        public string CustomField2 { get; set; }
        [DataMember, SampleData("1122334455")]
        public string CustomField3 { get; set; }
        [DataMember, SampleData("1122334455")]
        public string CustomField4 { get; set; }
        [DataMember]
        public DateTime? CustomField5 { get; set; }

        [DataMember, SampleData("Box123")]
        public string RecordedLPN { get; set; }

        public string ToCSV()
        {
            // These four prefix columns repeat on every row. A row with a detail has 4+12+3 = 19
            // columns, and a pick without details gives 16.
            string sItem = string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\"", OrderNumber, BatchName, CartCompartment, CartType);
            // With no picks, the result is a single four-column row followed by a newline.
            if (PickCompletes == null || PickCompletes.Count == 0)
            {
                return sItem + Environment.NewLine;
            }
            else
            {
                System.Text.StringBuilder sbReturn = new System.Text.StringBuilder();
                foreach (PickComplete p in PickCompletes)
                {
                    // Passing true returns only the twelve pick columns, with no newline, so the
                    // detail columns can follow on the same line.
                    string sPick = p.ToCSV(true);
                    if (p.Details == null || p.Details.Count == 0)
                    {
                        sbReturn.Append(sItem);
                        sbReturn.Append(",");
                        sbReturn.Append(sPick);
                        sbReturn.AppendLine("");
                    }
                    else
                    {
                        // One row per detail. For example, picks with 2 details and 0 details give
                        // 3 rows in total.
                        foreach (PickCompleteDetail d in p.Details)
                        {
                            sbReturn.Append(sItem);
                            sbReturn.Append(",");
                            sbReturn.Append(sPick);
                            sbReturn.Append(",");
                            sbReturn.Append(d.ToCSV());
                            sbReturn.AppendLine("");
                        }
                    }
                }

                return sbReturn.ToString();
            }
        }

        public string ToHeaderCSV()
        {
            string sItem = string.Format("{0},{1},{2},{3}", "OrderNumber", "BatchName", "CartCompartment", "CartType");
            if (PickCompletes == null || PickCompletes.Count == 0)
            {
                return sItem + Environment.NewLine;
            }
            else
            {
                System.Text.StringBuilder sbReturn = new System.Text.StringBuilder();
                // The header is built from the first pick only, so it fits rows whose picks have
                // the same detail presence as that first pick.
                PickComplete p = PickCompletes.First();

                string sPick = p.ToHeaderCSV(true);
                if (p.Details == null || p.Details.Count == 0)
                {
                    sbReturn.Append(sItem);
                    sbReturn.Append(",");
                    sbReturn.Append(sPick);
                    sbReturn.AppendLine("");
                }
                else
                {
                    // Calling First is safe because this branch needs at least one detail.
                    PickCompleteDetail d = p.Details.First();

                    sbReturn.Append(sItem);
                    sbReturn.Append(",");
                    sbReturn.Append(sPick);
                    sbReturn.Append(",");
                    sbReturn.Append(d.ToHeaderCSV());
                    sbReturn.AppendLine("");
                }

                return sbReturn.ToString();
            }
        }

    }
}
