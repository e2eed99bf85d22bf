/*
 * Describes one cycle-count task: the location's id, names and type, whether it is counted by
 * item, the item's id, number, description and image, the item count and total quantity, and a
 * queue id.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmCycleCountLocation
    {
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public string LocationDisplay { get; set; }
        public int LocationType { get; set; }
        public bool ByItem { get; set; }
        public int ItemMasterId { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string ImageUrl { get; set; }
        public int ItemCount { get; set; }
        public int TotalQuantity { get; set; }
        public int QueueId { get; set; }
    }
}
