/*
 * Identifies one cart compartment by id and name and places it by row and column.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmCartCompartment
    {
        public int CompartmentId { get; set; }
        public string CompartmentName { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
    }
}
