/*
 * A name/value pair attached to imported inventory, with a flag that marks whether the pair holds
 * a lot number.
 */
using TabletDirector.Models.ModelAttributes;

namespace TabletDirector.Models.ImportModels
{
    public class ImportInventoryAttribute
    {
        [SampleData("Lot Number")]
        public string Name { get; set; }
        [SampleData("Lot123456")]
        public string Value { get; set; }
        [SampleData(true)]
        public bool IsLotNumber { get; set; }
    }
}
