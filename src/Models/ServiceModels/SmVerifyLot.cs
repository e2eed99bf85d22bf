/*
 * Quantity recorded against one lot number for verification.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmVerifyLot
    {
        public string LotNumber { get; set; }
        public int Quantity { get; set; }
    }
}
