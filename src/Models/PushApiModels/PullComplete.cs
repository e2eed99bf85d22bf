/*
 * DataContract payloads for the push API that describe completed warehouse events (PO receipt,
 * putaway, put, pull and move), plus a service reply and a tablet user. Each event type pairs
 * ToHeaderCSV with ToCSV, built by hand with string.Format, so the column order is fixed by
 * placeholder index and not by property order. The header line and the data line must be edited
 * together. Text columns are wrapped in double quotes and numeric columns are written bare. Only a
 * subset of members is exported; UOM, ItemDescription and Device never appear in any CSV here.
 */
using System.Runtime.Serialization;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ModelAttributes;

namespace TabletDirector.Models.PushApiModels
{
    /// <summary>
    /// A purchase-order receipt line with its lot, serial, location and cart, plus the user and
    /// device recorded with it.
    /// </summary>
    [DataContract]
    public class PoReceive
    {
        [DataMember, SampleData("PO1234")]
        public string PoNumber { get; set; }
        [DataMember, SampleData("BOL998855")]
        public string BolNumber { get; set; }
        [DataMember, SampleData(1)]
        public int LineNumber { get; set; }
        [DataMember, SampleData("ITEM01")]
        public string ItemNumber { get; set; }
        [DataMember, SampleData("Red Apple")]
        public string ItemDescription { get; set; }
        [DataMember, SampleData(4)]
        public int Quantity { get; set; }
        [DataMember, SampleData(1)]
        public UOM UOM { get; set; }
        [DataMember, SampleData("LOT0001")]
        public string LotNumber { get; set; }
        [DataMember, SampleData("99887766")]
        public string SerialNumber { get; set; }
        [DataMember, SampleData("RECV01")]
        public string Location { get; set; }
        [DataMember, SampleData("CART01")]
        public string Cart { get; set; }
        [DataMember, SampleData("joe")]
        public string User { get; set; }
        [DataMember, SampleData("iPad")]
        public string Device { get; set; }
        [DataMember, SampleData("#12345")]
        public string HostId { get; set; }
        /// <summary>
        /// Holds all attributes as one free-text string; the sample shows comma-separated
        /// name:value pairs. It is not written to CSV.
        /// </summary>
        [DataMember, SampleData("Att:Val, Attr:Val")]
        public string Attributes { get; set;  }

        public string ToCSV()
        {
            return string.Format("\"{0}\",\"{1}\",{2},\"{3}\",{4},\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\",\"{10}\"{11}",
                PoNumber, BolNumber, LineNumber, ItemNumber, Quantity, LotNumber, SerialNumber, Location, Cart, User, HostId, System.Environment.NewLine);
        }

        /// <summary>
        /// Column names in the same positional order as ToCSV. Adding a column means changing both
        /// format strings and both argument lists, keeping the indexes aligned.
        /// </summary>
        public string ToHeaderCSV()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}{11}",
                "PoNumber", "BolNumber", "LineNumber", "ItemNumber", "Quantity", "LotNumber", "SerialNumber", "Location", "Cart", "User", "HostId", System.Environment.NewLine);
        }
    }

    /// <summary>
    /// A putaway of a received PO line into a location, carrying the item's four custom fields and
    /// an optional production date.
    /// </summary>
    [DataContract]
    public class PoPutaway
    {
        [DataMember, SampleData("PO1234")]
        public string PoNumber { get; set; }
        [DataMember, SampleData("BOL9998")]
        public string BolNumber { get; set; }
        [DataMember, SampleData(1)]
        public int LineNumber { get; set; }
        [DataMember, SampleData("ITEM01")]
        public string ItemNumber { get; set; }
        [DataMember, SampleData("Red Apple")]
        public string ItemDescription { get; set; }
        [DataMember, SampleData("Custom Field 1 Apple")]
        public string ItemCustomField1 { get; set; }
        [DataMember, SampleData("Custom Field 2 Banana")]
        public string ItemCustomField2 { get; set; }
        [DataMember, SampleData("Custom Field 3 Orange")]
        public string ItemCustomField3 { get; set; }
        [DataMember, SampleData("Custom Field 4 Kiwi")]
        public string ItemCustomField4 { get; set; }
        [DataMember, SampleData(3)]
        public int Quantity { get; set; }
        [DataMember, SampleData(1)]
        public UOM UOM { get; set; }
        [DataMember, SampleData("LOT9901")]
        public string LotNumber { get; set; }
        [DataMember, SampleData("9944661133")]
        public string SerialNumber { get; set; }
        [DataMember, SampleData("LOC001")]
        public string Location { get; set; }
        [DataMember, SampleData("joe")]
        public string User { get; set; }
        [DataMember, SampleData("iPad")]
        public string Device { get; set; }
        [DataMember]
        public System.DateTime? ProductionDate { get; set; }
        [DataMember, SampleData("#12345")]
        public string HostId { get; set; }

        /// <summary>
        /// Writes fourteen columns: the PoReceive columns without Cart, then the four item custom
        /// fields at the end, even though they are declared earlier in the class. ProductionDate is
        /// not written. LineNumber and Quantity, in the third and fifth positions, are the only
        /// unquoted values.
        /// </summary>
        public string ToCSV()
        {
            return string.Format("\"{0}\",\"{1}\",{2},\"{3}\",{4},\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\",\"{10}\",\"{11}\",\"{12}\",\"{13}\"{14}",
                PoNumber, BolNumber, LineNumber, ItemNumber, Quantity, LotNumber, SerialNumber, Location, User, HostId, ItemCustomField1, ItemCustomField2, ItemCustomField3, ItemCustomField4, System.Environment.NewLine);
        }

        /// <summary>
        /// Must list the same fourteen names in the same order as ToCSV, with the custom fields
        /// last.
        /// </summary>
        public string ToHeaderCSV()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13}{14}",
                "PoNumber", "BolNumber", "LineNumber", "ItemNumber", "Quantity", "LotNumber", "SerialNumber", "Location", "User", "HostId", "ItemCustomField1", "ItemCustomField2", "ItemCustomField3", "ItemCustomField4", System.Environment.NewLine);
        }
    }

    /// <summary>
    /// A reply carrying a numeric error code, a message and a string field named DataInt. The
    /// sample pairs code 1 with a failure message.
    /// </summary>
    [DataContract]
    public class ServiceResponse
    {
        [DataMember, SampleData(1)]
        public int ErrorCode { get; set; }
        [DataMember, SampleData("Could not process Host Message")]
        public string Message { get; set; }
        [DataMember, SampleData("")]
        public string DataInt { get; set; }

        public ServiceResponse() { }
    }

    /// <summary>
    /// A completed put into a location. It carries both the location code and its display form, the
    /// PO number and the item custom fields.
    /// </summary>
    [DataContract]
    public class PutComplete
    {
        [DataMember, SampleData("ITEM01")]
        public string ItemNumber { get; set; }
        [DataMember, SampleData("ITEM01")]
        public string ItemDescription { get; set; }
        [DataMember, SampleData("Custom Field 1 Apple")]
        public string ItemCustomField1 { get; set; }
        [DataMember, SampleData("Custom Field 2 Banana")]
        public string ItemCustomField2 { get; set; }
        [DataMember, SampleData("Custom Field 3 Orange")]
        public string ItemCustomField3 { get; set; }
        [DataMember, SampleData("Custom Field 4 Kiwi")]
        public string ItemCustomField4 { get; set; }
        [DataMember, SampleData("LOC001")]
        public string Location { get; set; }
        [DataMember, SampleData("LOC 001")]
        public string DisplayLocation { get; set; }
        [DataMember, SampleData(5)]
        public int Quantity { get; set; }
        [DataMember, SampleData(UOM.Each)]
        public UOM UOM { get; set; }
        [DataMember, SampleData("PO#123456")]
        public string PoNumber { get; set; }
        [DataMember, SampleData("Joe")]
        public string User { get; set; }
        [DataMember, SampleData("iPad")]
        public string Device { get; set; }
        [DataMember]
        public System.DateTime? ProductionDate { get; set; }

        /// <summary>
        /// Writes nine columns, with Quantity second and the only unquoted one. Example: ITEM01, 5,
        /// LOC001, LOC 001 produce "ITEM01",5,"LOC001","LOC 001", followed by the quoted PoNumber
        /// and the four custom fields.
        /// </summary>
        public string ToCSV()
        {
            return string.Format("\"{0}\",{1},\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\"{9}",
                ItemNumber, Quantity, Location, DisplayLocation, PoNumber, ItemCustomField1, ItemCustomField2, ItemCustomField3, ItemCustomField4, System.Environment.NewLine);
        }

        /// <summary>
        /// Header names in the same order as the nine ToCSV columns, PoNumber fifth.
        /// </summary>
        public string ToHeaderCSV()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}{9}",
                "ItemNumber", "Quantity", "Location", "DisplayLocation", "PoNumber", "ItemCustomField1", "ItemCustomField2", "ItemCustomField3", "ItemCustomField4", System.Environment.NewLine);
        }
    }

    /// <summary>
    /// A completed pull from a location. It has the same core fields as PutComplete, without the PO
    /// number and production date, and adds a free-text Attributes string.
    /// </summary>
    [DataContract]
    public class PullComplete
    {
        [DataMember, SampleData("ITEM01")]
        public string ItemNumber { get; set; }
        [DataMember, SampleData("ITEM01")]
        public string ItemDescription { get; set; }
        [DataMember, SampleData("Custom Field 1 Apple")]
        public string ItemCustomField1 { get; set; }
        [DataMember, SampleData("Custom Field 2 Banana")]
        public string ItemCustomField2 { get; set; }
        [DataMember, SampleData("Custom Field 3 Orange")]
        public string ItemCustomField3 { get; set; }
        [DataMember, SampleData("Custom Field 4 Kiwi")]
        public string ItemCustomField4 { get; set; }
        [DataMember, SampleData("LOC001")]
        public string Location { get; set; }
        [DataMember, SampleData("LOC 001")]
        public string DisplayLocation { get; set; }
        [DataMember, SampleData(5)]
        public int Quantity { get; set; }
        [DataMember, SampleData(UOM.Each)]
        public UOM UOM { get; set; }
        [DataMember, SampleData("Joe")]
        public string User { get; set; }
        [DataMember, SampleData("iPad")]
        public string Device { get; set; }
        [DataMember, SampleData("iPad")]
        public string Attributes { get; set; }

        /// <summary>
        /// Writes eight columns in PutComplete's order with PoNumber removed. Quantity stays
        /// unquoted in second place, and Attributes is not exported.
        /// </summary>
        public string ToCSV()
        {
            return string.Format("\"{0}\",{1},\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\"{8}",
                ItemNumber, Quantity, Location, DisplayLocation, ItemCustomField1, ItemCustomField2, ItemCustomField3, ItemCustomField4, System.Environment.NewLine);
        }

        /// <summary>
        /// Header names matching the eight ToCSV columns position for position.
        /// </summary>
        public string ToHeaderCSV()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7}{8}",
                "ItemNumber", "Quantity", "Location", "DisplayLocation", "ItemCustomField1", "ItemCustomField2", "ItemCustomField3", "ItemCustomField4", System.Environment.NewLine);
        }
    }

    /// <summary>
    /// A completed stock move between two locations, with the item custom fields and an optional
    /// production date.
    /// </summary>
    [DataContract]
    public class MoveComplete
    {
        [DataMember, SampleData("ITEM01")]
        public string ItemNumber { get; set; }
        [DataMember, SampleData("ITEM01")]
        public string ItemDescription { get; set; }
        [DataMember, SampleData("Custom Field 1 Apple")]
        public string ItemCustomField1 { get; set; }
        [DataMember, SampleData("Custom Field 2 Banana")]
        public string ItemCustomField2 { get; set; }
        [DataMember, SampleData("Custom Field 3 Orange")]
        public string ItemCustomField3 { get; set; }
        [DataMember, SampleData("Custom Field 4 Kiwi")]
        public string ItemCustomField4 { get; set; }
        [DataMember, SampleData(5)]
        public int Quantity { get; set; }
        [DataMember, SampleData(UOM.Each)]
        public UOM UOM { get; set; }
        [DataMember, SampleData("LOC001")]
        public string FromLocation { get; set; }
        [DataMember, SampleData("LOC002")]
        public string ToLocation { get; set; }
        [DataMember, SampleData("Joe")]
        public string User { get; set; }
        [DataMember, SampleData("iPad")]
        public string Device { get; set; }
        [DataMember]
        public System.DateTime? ProductionDate { get; set; }

        /// <summary>
        /// FromLocation and ToLocation take the third and fourth places that Location and
        /// DisplayLocation hold in PullComplete's output. The two exports have the same
        /// eight-column width, but those two columns mean different things.
        /// </summary>
        public string ToCSV()
        {
            return string.Format("\"{0}\",{1},\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\"{8}",
                ItemNumber, Quantity, FromLocation, ToLocation, ItemCustomField1, ItemCustomField2, ItemCustomField3, ItemCustomField4, System.Environment.NewLine);
        }

        /// <summary>
        /// Header names matching the eight ToCSV columns, with the from and to locations in third
        /// and fourth place.
        /// </summary>
        public string ToHeaderCSV()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7}{8}",
                "ItemNumber", "Quantity", "FromLocation", "ToLocation", "ItemCustomField1", "ItemCustomField2", "ItemCustomField3", "ItemCustomField4", System.Environment.NewLine);
        }
    }

    /// <summary>
    /// A tablet login identity: user name, full name and passkey.
    /// </summary>
    [DataContract]
    public class TabletUser
    {
        [DataMember, SampleData("joe")]
        public string UserName { get; set; }
        [DataMember, SampleData("Joe User")]
        public string FullName { get; set; }
        /// <summary>
        /// The passkey is a plain string data member and is included in the contract like any other
        /// field.
        /// </summary>
        [DataMember, SampleData("1234")]
        public string Passkey { get; set; }
    }
}
