/*
 * Holds the lot, serial and quantity breakdown of a pick. PickComplete, PackOneComplete and
 * VerifyComplete append it as three CSV columns after the pick columns. HostId is serialized but
 * not written to CSV.
 */
using System.Runtime.Serialization;
using System.Web;
using TabletDirector.Models.ModelAttributes;


namespace TabletDirector.Models.PushApiModels
{
    [DataContract]
    public class PickCompleteDetail
    {
        [DataMember, SampleData("LOT987654")]
        public string LotNumber { get; set; }
        [DataMember, SampleData("9988776655")]
        public string SerialNumber { get; set; }
        [DataMember, SampleData(1)]
        public int DetailQuantity { get; set; }
        [DataMember, SampleData(0)]
        public long HostId { get; set; }

        public string ToCSV()
        {
            // LotNumber and SerialNumber are quoted, and DetailQuantity is bare. No newline is
            // added, because the callers end the line.
            return string.Format("\"{0}\",\"{1}\",{2}"
                , LotNumber
                , SerialNumber
                , DetailQuantity
                );
        }

        public string ToHeaderCSV()
        {
            // The header names follow the same three-column order as ToCSV.
            return string.Format("{0},{1},{2}"
                , "LotNumber"
                , "SerialNumber"
                , "DetailQuantity"
                );
        }

    }
}
