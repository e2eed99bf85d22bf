/*
 * One counted item in a finished cycle count: the item id and a quantity in its unit of measure.
 */
using TabletDirector.Models.Enums;

namespace TabletDirector.Models.ServiceModels
{
    public class SmCycleCountItemComplete
    {
        public int ItemMasterId { get; set; }
        public int Quantity { get; set; }
        public UOM UOM { get; set; }
    }
}
