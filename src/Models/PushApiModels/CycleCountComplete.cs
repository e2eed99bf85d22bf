/*
 * A cycle count result pushed to a host, serialized as a data contract and also writable as CSV.
 * Every property carries DataMember and a SampleData example; the two CSV methods are not data
 * members.
 */
using System.Runtime.Serialization;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ModelAttributes;

namespace TabletDirector.Models.PushApiModels
{
    [DataContract]
    public class CycleCountComplete
    {
        [DataMember, SampleData("ITEM01")]
        public string ItemNumber { get; set; }
        [DataMember, SampleData("Red Apple")]
        public string ItemDescription { get; set; }
        [DataMember, SampleData("LOC001")]
        public string Location { get; set; }
        [DataMember, SampleData("joe")]
        public string User { get; set; }
        [DataMember, SampleData("iPad")]
        public string Device { get; set; }
        [DataMember, SampleData(5)]
        public int OldQuantity { get; set; }
        [DataMember, SampleData(4)]
        public int NewQuantity { get; set; }
        [DataMember, SampleData(UOM.Each)]
        public UOM UOM { get; set; }

        /// <summary>
        /// With the sample values this gives "ITEM01","Red Apple","LOC001","joe",5,4 and a newline;
        /// text fields are quoted, quantities are not, and Device and UOM are left out.
        /// </summary>
        public string ToCSV()
        {
            return string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",{4},{5}{6}",
                ItemNumber, ItemDescription, Location, User, OldQuantity, NewQuantity, System.Environment.NewLine);
        }

        /// <summary>
        /// The column order must stay in step with ToCSV.
        /// </summary>
        public string ToHeaderCSV()
        {
            return string.Format("{0},{1},{2},{3},{4},{5}{6}",
                "ItemNumber", "ItemDescription", "Location", "User", "OldQuantity", "NewQuantity", System.Environment.NewLine);
        }
    }
}
