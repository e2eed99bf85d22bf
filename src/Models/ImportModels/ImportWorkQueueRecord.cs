/*
 * One work-queue row for import: item, location, quantity with its unit of measure, a hold flag,
 * and a priority that defaults to 5.
 */
using TabletDirector.Models.Enums;

namespace TabletDirector.Models.ImportModels
{
    public class ImportWorkQueueRecord
    {
        public virtual string Location { get; set; }
        public virtual string ItemNumber { get; set; }
        public virtual int Qty { get; set; }
        public virtual bool Hold { get; set; }
        public virtual UOM UOM { get; set; }
        public virtual int Priority { get; set; } = 5;
    }
}
