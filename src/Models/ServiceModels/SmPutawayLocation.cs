/*
 * A candidate putaway location: id, names, zone, quantity on hand, putaway sequence, an optional
 * create time, and home, dedicated and conflict flags.
 */
using System;

namespace TabletDirector.Models.ServiceModels
{
    public class SmPutawayLocation
    {
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public string LocationDisplayName { get; set; }
        public string Zone { get; set; }
        public int Quantity { get; set; }
        public int PutawaySequence { get; set; }
        public DateTime? CreateDateTime { get; set; }
        public bool IsHomeLocation { get; set; }
        public bool IsDedicated { get; set; }
        public bool HasConflicts { get; set; }
    }
}
