/*
 * One compartment's share of a batch line: the order and order line it serves, its quantity, and
 * the compartment's name and row and column.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmBatchLineCompartment
    {
        public int OrderDetailId { get; set; }
        public string OrderNumber { get; set; }
        public int LineNumber { get; set; }
        public int Quantity { get; set; }
        public string CompartmentName { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
    }
}
