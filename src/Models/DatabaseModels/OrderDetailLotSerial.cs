namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Lot and serial number recorded for part of a picked order line.
    /// </summary>
    public class OrderDetailLotSerial
    {
        public int Id { get; set; }

        public virtual OrderDetail OrderDetail { get; set; }

        public string LotNumber { get; set; }

        public string SerialNumber { get; set; }

        public int Quantity { get; set; }
    }
}
