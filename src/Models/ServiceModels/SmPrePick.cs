/*
 * A pre-pick task for one order line: its home location and display name, the item's number,
 * description and aliases, the order number and customer, and notes.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmPrePick
    {
        public int OrderDetailId { get; set; }
        public string HomeLocation { get; set; }
        public string HomeLocationDisplay { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string OrderNumber { get; set; }
        public string CustomerName { get; set; }
        public List<string> ItemAliases { get; set; }
        public string Notes { get; set; }
    }
}
