/*
 * Holds the message for a box being added to an order during packing, together with a one-line CSV
 * rendering and its matching header.
 */
using System;
using System.Runtime.Serialization;
using System.Web;
using TabletDirector.Models.ModelAttributes;

namespace TabletDirector.Models.PushApiModels
{
    [DataContract]
    public class PackingBoxAdded
    {
        [DataMember, SampleData("ORD78901")]
        public string OrderNumber { get; set; }
        [DataMember, SampleData("SHIP01")]
        public string ShippingLocation { get; set; }
        [DataMember, SampleData(1)]
        public int BoxNumber { get; set; }
        [DataMember, SampleData("ORD78901-001")]
        public string Label { get; set; }
        [DataMember, SampleData("iPad")]
        public string Device { get; set; }
        [DataMember, SampleData("John")]
        public string User { get; set; }

        public string ToCSV()
        {
            // BoxNumber is written as a bare number and the string fields are quoted. The trailing
            // newline makes each call produce exactly one complete line.
            string sItem = string.Format("\"{0}\",\"{1}\",{2},\"{3}\",\"{4}\",\"{5}\"{6}"
                , OrderNumber
                , ShippingLocation
                , BoxNumber
                , Label
                , Device
                , User, Environment.NewLine
                );

            return sItem;

        }

        public string ToHeaderCSV()
        {
            // The column order here must match ToCSV position for position, because the two
            // outputs are read together as one file.
            string sItem = string.Format("{0},{1},{2},{3},{4},{5}{6}"
                , "OrderNumber"
                , "ShippingLocation"
                , "BoxNumber"
                , "Label"
                , "Device"
                , "User", Environment.NewLine
                );

            return sItem;

        }

    }
}
