/*
 * Holds a completed pack-one event for serialization and flattens it into CSV. ToCSV writes one
 * row for each PickCompleteDetail of each PickComplete, or one row for each pick that has no
 * details. Each row starts with the quoted OrderNumber and BatchName, then the pick's own columns,
 * then the detail's columns. ToHeaderCSV builds a single matching header line from the first pick
 * and that pick's first detail. Of this object's own fields, only OrderNumber and BatchName reach
 * the CSV; the others are serialized but not exported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ModelAttributes;

namespace TabletDirector.Models.PushApiModels
{
    [DataContract]
    public class PackOneComplete
    {
        [DataMember, SampleData("ORD123456")]
        public string OrderNumber { get; set; }
        [DataMember, SampleData("BATCH001")]
        public string BatchName { get; set; }
        [DataMember, SampleData("123456")]
        public string Item { get; set; }
        [DataMember, SampleData("Banana")]
        public string ItemDescription { get; set; }
        [DataMember, SampleData(1)]
        public int RequestedQty { get; set; }
        [DataMember, SampleData(1)]
        public int PickedQty { get; set; }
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
        [DataMember, SampleData(2)]
        public int Status { get; set; }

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
            // This prefix is repeated at the start of every row, so each row carries the order and
            // batch without needing the rows around it.
            string sItem = string.Format("\"{0}\",\"{1}\"", OrderNumber, BatchName);
            // With no picks, the result is a single two-column row followed by a newline.
            if (PickCompletes == null || PickCompletes.Count == 0)
            {
                return sItem + Environment.NewLine;
            }
            else
            {
                System.Text.StringBuilder sbReturn = new System.Text.StringBuilder();
                foreach (PickComplete p in PickCompletes)
                {
                    // Passing true makes the pick return only its twelve columns, with no newline
                    // and no details, so the detail columns can be appended to the same row here.
                    string sPick = p.ToCSV(true);
                    // A pick without details still gets its own row, which has twelve pick columns
                    // but no detail columns.
                    if (p.Details == null || p.Details.Count == 0)
                    {
                        sbReturn.Append(sItem);
                        sbReturn.Append(",");
                        sbReturn.Append(sPick);
                        sbReturn.AppendLine("");
                    }
                    else
                    {
                        // One row per detail. For example, a pick with 3 details and a pick with
                        // none produce 4 rows: three rows of 2+12+3 = 17 columns and one row of 14
                        // columns.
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
            string sItem = string.Format("{0},{1}", "OrderNumber", "BatchName");
            if (PickCompletes == null || PickCompletes.Count == 0)
            {
                return sItem + Environment.NewLine;
            }
            else
            {
                System.Text.StringBuilder sbReturn = new System.Text.StringBuilder();
                // The header's columns come only from the first pick. If later picks differ from
                // it in whether they have details, their rows have a different column count than
                // this header.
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
                    // Calling First is guarded here, because the branch is only reached when
                    // Details has at least one entry.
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
