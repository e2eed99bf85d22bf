/*
 * A candidate location for overriding an order line's pick location: id, names, zone, quantity
 * held and its unit, home and dedicated flags, type, and available quantity both in units and in
 * cases.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmOrderLineOverrideLocation
    {
        public int LocationId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Zone { get; set; }
        public decimal Quantity { get; set; }
        public string UOM { get; set; }
        public bool IsHome { get; set; }
        public bool IsDedicated { get; set; }
        public int LocationType { get; set; }
        public int AvailableQuantity { get; set; }
        public int AvailableQuantityCases { get; set; }
    }
}
