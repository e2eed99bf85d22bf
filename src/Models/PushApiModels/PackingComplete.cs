/*
 * Records the packing completion of one order and flattens it into CSV in the order, box, item
 * hierarchy. Each row is the quoted OrderNumber, then the box columns from PackingBoxComplete in
 * fragment mode, then one item's columns. A box with no items produces one shorter row. Null
 * entries in Boxes are skipped, and the header is taken from the first box and its first item
 * only.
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
    public class PackingComplete
    {
        [DataMember, SampleData("ORD78901")]
        public string OrderNumber { get; set; }
        [DataMember, SampleData("1001")]
        public string HostId { get; set; }
        [DataMember, SampleData("Shopify")]
        public string Host { get; set; }
        [DataMember, SampleData("1001")]
        public string SystemDefinedField { get; set; }

        [DataMember]
        public List<PackingBoxComplete> Boxes { get; set; }

        [DataMember]
        public bool PackedShort { get; set; }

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

        public string ToCSV()
        {
            // OrderNumber is the only field of this object that is exported. The host fields,
            // PackedShort and the custom fields are serialized only.
            string sItem = string.Format("\"{0}\"", OrderNumber);

            // With no boxes, the result is a single one-column row followed by a newline.
            if (Boxes == null || Boxes.Count == 0)
            {
                return sItem + Environment.NewLine;
            }
            else
            {
                System.Text.StringBuilder sbReturn = new System.Text.StringBuilder();
                foreach (PackingBoxComplete p in Boxes)
                {
                    // Null boxes are skipped. A Boxes list that holds only nulls therefore yields
                    // an empty string, not the one-column row that an empty list gives.
                    if (p != null)
                    {
                        // Passing true returns only the box's six columns, without its own
                        // per-item rows. That lets each item row here start with this order's
                        // prefix.
                        string sPacked = p.ToCSV(true);
                        if (p.Items == null || p.Items.Count == 0)
                        {
                            sbReturn.Append(sItem);
                            sbReturn.Append(",");
                            sbReturn.Append(sPacked);
                            sbReturn.AppendLine("");
                        }
                        else
                        {
                            // A full item row has 1+6+6 = 13 columns. A box without items gives a
                            // row of 7 columns.
                            foreach (PackingBoxItem d in p.Items)
                            {
                                sbReturn.Append(sItem);
                                sbReturn.Append(",");
                                sbReturn.Append(sPacked);
                                sbReturn.Append(",");
                                sbReturn.Append(d.ToCSV());
                                sbReturn.AppendLine("");
                            }
                        }
                    }
                }

                return sbReturn.ToString();
            }
        }

        public string ToHeaderCSV()
        {
            string sItem = string.Format("{0}", "OrderNumber");
            if (Boxes == null || Boxes.Count == 0)
            {
                return sItem + Environment.NewLine;
            }
            else
            {
                System.Text.StringBuilder sbReturn = new System.Text.StringBuilder();
                // The header is built from the first box alone. If that entry is null, the method
                // returns an empty string even when later boxes exist.
                PackingBoxComplete p = Boxes.First();

                if (p != null)
                {
                    string sPacked = p.ToHeaderCSV(true);
                    if (p.Items == null || p.Items.Count == 0)
                    {
                        sbReturn.Append(sItem);
                        sbReturn.Append(",");
                        sbReturn.Append(sPacked);
                        sbReturn.AppendLine("");
                    }
                    else
                    {
                        // Calling First is safe because this branch requires at least one item.
                        PackingBoxItem d = p.Items.First();

                        sbReturn.Append(sItem);
                        sbReturn.Append(",");
                        sbReturn.Append(sPacked);
                        sbReturn.Append(",");
                        sbReturn.Append(d.ToHeaderCSV());
                        sbReturn.AppendLine("");
                    }
                }

                return sbReturn.ToString();
            }
        }

    }
}
