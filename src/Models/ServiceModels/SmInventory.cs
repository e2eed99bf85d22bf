/*
 * Quantity of stock held at one location, paired with that location's details.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmInventory
    {
        public int Quantity { get; set; }
        public SmLocation Location { get; set; }
    }
}
