/*
 * Reports a finished putaway: the receipt, the user, the target location by name, the quantity,
 * and a production date kept as text.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmPutawayComplete
    {
        public int PoDetailReceiptId { get; set; }
        public int UserId { get; set; }
        public string ToLocationName { get; set; }
        public int Quantity { get; set; }
        public string ProductionDate { get; set; }
    }
}
