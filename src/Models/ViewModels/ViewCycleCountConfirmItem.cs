/*
 * One item in a cycle count confirmation: the count id, the item entity, and its new and old
 * quantities.
 */
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Models.ViewModels
{
    public class ViewCycleCountConfirmItem
    {
        public int CycleCountId { get; set; }
        public ItemMaster Item { get; set; }
        public int NewQuantity { get; set; }
        public int OldQuantity { get; set; }
    }
}
