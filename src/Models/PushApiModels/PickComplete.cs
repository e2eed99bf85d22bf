/*
 * Describes one picked order line, with CSV output used on its own and as a fragment inside the
 * rows of PackOneComplete and VerifyComplete. It writes twelve pick columns, then, for each
 * PickCompleteDetail, that detail's lot, serial and quantity on a separate row. When
 * headerAttached is true, it returns only the twelve columns with no newline, so the parent can
 * append detail columns itself. OrderExternalId, LineNote, PickedDateTime, UOM and Device are
 * serialized but not exported.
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
    public class PickComplete
    {
        [DataMember, SampleData("ORD123456")]
        public string OrderNumber { get; set; }
        [DataMember, SampleData(1)]
        public int LineNumber { get; set; }
        [DataMember, SampleData("#12345")]
        public string OrderExternalId { get; set; }
        [DataMember, SampleData("ITM_ABCDEFG")]
        public string ItemNumber { get; set; }
        [DataMember, SampleData("Order Line Note")]
        public string LineNote { get; set; }
        [DataMember, SampleData("LOC001")]
        public string PickLocation { get; set; }
        [DataMember]
        public DateTime PickedDateTime { get; set; }
        [DataMember, SampleData(5)]
        public int Quantity { get; set; }
        [DataMember, SampleData(1)]
        public UOM UOM { get; set; }
        [DataMember, SampleData("CART01")]
        public string CartLabel { get; set; }
        [DataMember, SampleData(false)]
        public bool HasOverflow { get; set; }
        [DataMember, SampleData("joe")]
        public string UserId { get; set; }
        [DataMember, SampleData("iPad01")]
        public string Device { get; set; }
        [DataMember, SampleData("BATCH001")]
        public string BatchName { get; set; }
        [DataMember, SampleData("A1")]
        public string CartCompartment { get; set; }
        [DataMember, SampleData("Type01")]
        public string CartType { get; set; }

        [DataMember, SampleData(null)]
        public string HostId { get; set; }

        [DataMember]
        public List<PickCompleteDetail> Details { get; set; }

        public string ToCSV(bool headerAttached = false)
        {
            // LineNumber, Quantity and HasOverflow are unquoted; the bool is written as True or
            // False. A null string field such as HostId is formatted as empty text, which appears
            // as "".
            string sItem = string.Format("\"{0}\",{1},\"{2}\",{3},\"{4}\",{5},\"{6}\",\"{7}\",\"{8}\",\"{9}\",\"{10}\",\"{11}\""
                , OrderNumber
                , LineNumber
                , PickLocation
                , Quantity
                , CartLabel
                , HasOverflow
                , ItemNumber
                , UserId
                , BatchName
                , CartCompartment
                , CartType
                , HostId);

            // In fragment mode, the bare columns are returned even when details exist, because the
            // caller adds the detail columns itself.
            if ((Details == null || Details.Count == 0) || headerAttached)
            {
                if (headerAttached)
                {
                    return sItem;
                }
                else
                {
                    return sItem + Environment.NewLine;
                }
            }
            else
            {
                System.Text.StringBuilder sbReturn = new System.Text.StringBuilder();
                // Each detail gets its own row that repeats the pick columns. For example, 2
                // details give 2 rows of 12+3 = 15 columns.
                foreach (PickCompleteDetail d in Details)
                {
                    sbReturn.Append(sItem);
                    sbReturn.Append(",");
                    sbReturn.Append(d.ToCSV());
                    sbReturn.AppendLine("");
                }

                return sbReturn.ToString();
            }
        }

        public string ToHeaderCSV(bool headerAttached = false)
        {
            string sItem = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}"
                , "OrderNumber"
                , "LineNumber"
                , "PickLocation"
                , "Quantity"
                , "CartLabel"
                , "HasOverflow"
                , "ItemNumber"
                , "UserId"
                , "BatchName"
                , "CartCompartment"
                , "CartType"
                ,"HostId"
            );

            // This follows the same branching as ToCSV, so the header matches the row shape for
            // the same object and flag.
            if ((Details == null || Details.Count == 0) || headerAttached)
            {
                if (headerAttached)
                {
                    return sItem;
                }
                else
                {
                    return sItem + Environment.NewLine;
                }
            }
            else
            {
                System.Text.StringBuilder sbReturn = new System.Text.StringBuilder();
                // Detail header names do not depend on values, so the first detail is enough.
                // Calling First is safe because Count is above zero.
                PickCompleteDetail d = Details.First();

                sbReturn.Append(sItem);
                sbReturn.Append(",");
                sbReturn.Append(d.ToHeaderCSV());
                sbReturn.AppendLine("");

                return sbReturn.ToString();
            }
        }

    }
}
