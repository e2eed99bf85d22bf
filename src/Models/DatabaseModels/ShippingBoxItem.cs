/*
 * One item line packed into a shipping box, with quantity, unit and lot or serial numbers;
 * ShippingBoxId and DeviceId are bare keys without navigation properties.
 */
namespace TabletDirector.Models.DatabaseModels
{
    public class ShippingBoxItem
    {
        public int Id { get; set; }

        public int ShippingBoxId { get; set; }

        public int OrderDetailId { get; set; }
        public virtual OrderDetail OrderDetail { get; set; }

        public int Quantity { get; set; }

        public Enums.UOM UOM { get; set; }

        public string LotNumber { get; set; }

        public string SerialNumber { get; set; }

        public int? DeviceId { get; set; }
    }
}
