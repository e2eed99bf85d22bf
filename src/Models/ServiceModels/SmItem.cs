/*
 * An item's id, number, description, image and aliases, together with its stock as a sequence of
 * quantity and location pairs.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmItem
    {
        public int ItemMasterId { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string ImageUrl { get; set; }
        public IEnumerable<string> ItemAliases { get; set; }
        public IEnumerable<SmInventory> Inventories { get; set; }
    }
}
