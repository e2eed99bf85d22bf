/*
 * A user's operation on an item at a location, both given as text, with a quantity, its unit and a
 * location-empty flag.
 */
using TabletDirector.Models.Enums;

namespace TabletDirector.Models.ServiceModels
{
    public class SmOperation
    {
        public int UserId { get; set; }
        public string Item { get; set; }
        public string Location { get; set; }
        public int Quantity { get; set; }
        public UOM UOM { get; set; }
        public bool LocationEmpty { get; set; }
    }
}
