/*
 * Pairs an order header id with the cart compartment id assigned to it.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmBatchOrderAssignment
    {
        public int OrderHeaderId { get; set; }
        public int CompartmentId { get; set; }
    }
}
