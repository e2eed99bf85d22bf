/*
 * Describes a finished packing box and the items in it, and renders it to CSV either on its own or
 * as a fragment inside a parent's row. On its own, a box writes its six identifying columns, then
 * one row for each PackingBoxItem, with the box columns repeated on every row. PackingComplete
 * calls both methods with headerAttached set to true, gets back only the box columns, and appends
 * the item columns itself. Weight, Cube and the box's HostId are serialized but never written to
 * CSV.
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
    public class PackingBoxComplete
    {
        [DataMember, SampleData("ORD78901")]
        public string OrderNumber { get; set; }
        [DataMember, SampleData("SHIP01")]
        public string ShippingLocation { get; set; }
        [DataMember, SampleData(1)]
        public int BoxNumber { get; set; }
        [DataMember, SampleData("ORD78901-01")]
        public string Label { get; set; }
        [DataMember, SampleData("iPad")]
        public string Device { get; set; }
        [DataMember, SampleData("John")]
        public string User { get; set; }

        [DataMember]
        public decimal Weight { get; set; }
        [DataMember]
        public decimal Cube { get; set; }

        [DataMember, SampleData("1001")]
        public string HostId { get; set; }

        [DataMember]
        public List<PackingBoxItem> Items { get; set; }


        /// <summary>
        /// When headerAttached is true, only the six box columns are returned, with no newline and
        /// no items, so the caller can continue the same line.
        /// </summary>
        public string ToCSV(bool headerAttached = false)
        {
            string sItem = string.Format("\"{0}\",\"{1}\",{2},\"{3}\",\"{4}\",\"{5}\""
                , OrderNumber
                , ShippingLocation
                , BoxNumber
                , Label
                , Device
                , User);

            // Fragment mode takes priority even when items exist. A standalone box with no items
            // gives one six-column line.
            if ((Items == null || Items.Count == 0) || headerAttached)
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
                // Each item gets its own row that repeats the box prefix. For example, 2 items
                // give 2 lines of 6+6 = 12 columns each.
                foreach (PackingBoxItem d in Items)
                {
                    sbReturn.Append(sItem);
                    sbReturn.Append(",");
                    sbReturn.Append(d.ToCSV());
                    sbReturn.AppendLine("");
                }

                return sbReturn.ToString();
            }
        }

        /// <summary>
        /// The headerAttached flag has the same meaning as in ToCSV, so the header and row shapes
        /// stay aligned in both modes.
        /// </summary>
        public string ToHeaderCSV(bool headerAttached = false)
        {
            string sItem = string.Format("{0},{1},{2},{3},{4},{5}"
                , "OrderNumber"
                , "ShippingLocation"
                , "BoxNumber"
                , "Label"
                , "Device"
                , "User"
            );

            if ((Items == null || Items.Count == 0) || headerAttached)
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
                // Item header text does not depend on the item's values, so the first item is
                // enough. Calling First is safe because Count is above zero here.
                PackingBoxItem d = Items.First();

                sbReturn.Append(sItem);
                sbReturn.Append(",");
                sbReturn.Append(d.ToHeaderCSV());
                sbReturn.AppendLine("");

                return sbReturn.ToString();
            }
        }

    }

    /// <summary>
    /// Represents one line item inside a packed box. It supplies the six trailing columns of a box
    /// row.
    /// </summary>
    [DataContract]
    public class PackingBoxItem
    {
        [DataMember, SampleData(1)]
        public int LineNumber { get; set; }
        [DataMember, SampleData("ITEMAAA")]
        public string ItemNumber { get; set; }
        [DataMember, SampleData(2)]
        public int Quantity { get; set; }
        [DataMember, SampleData("LOT00001")]
        public string LotNumber { get; set; }
        [DataMember, SampleData("8764837")]
        public string SerialNumber { get; set; }
        [DataMember, SampleData("")]
        public string HostId { get; set; }
        [DataMember]
        [SampleData(1)]
        public UOM UOM { get; set; }

        public string ToCSV()
        {
            // LineNumber, Quantity and HostId are written without quotes; HostId is unquoted even
            // though it is a string. UOM is serialized but left out of the CSV, and no newline is
            // added, so the caller ends the line.
            return string.Format("{0},\"{1}\",{2},\"{3}\",\"{4}\",{5}"
                , LineNumber
                , ItemNumber
                , Quantity
                , LotNumber
                , SerialNumber
                , HostId
                );
        }

        public string ToHeaderCSV()
        {
            return string.Format("{0},{1},{2},{3},{4},{5}"
                , "LineNumber"
                , "ItemNumber"
                , "Quantity"
                , "LotNumber"
                , "SerialNumber"
                , "HostId"
                );
        }
    }
}
