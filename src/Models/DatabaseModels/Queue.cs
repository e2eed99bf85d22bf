/*
 * Holds one queued work record: its operation, status, state, priority, hold and on-device flags,
 * its quantity in a unit, and its record and modified times. Location, item, zone and device keys
 * are nullable, so a record may leave any of them unset, while OrderDetailId is a non-nullable int
 * with no navigation property.
 */
using System;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A work queue record (cycle count or replenishment task) for a location and item.
    /// </summary>
    public class Queue : IEntity
    {
        public QueueOperation Operation { get; set; }

        public QueueStatus Status { get; set; }

        public QueueRecordState State { get; set; }

        public int Priority { get; set; }

        public bool Hold { get; set; }

        public bool OnDevice { get; set; }

        public int Qty { get; set; }

        public Enums.UOM UOM { get; set; }

        public DateTime RecordDateTime { get; set; }

        public DateTime ModifiedDateTime { get; set; }

        public int? LocationId { get; set; }
        public virtual Location Location { get; set; }

        public int? ItemMasterId { get; set; }
        public virtual ItemMaster ItemMaster { get; set; }

        public int? ZoneId { get; set; }
        public virtual Zone Zone { get; set; }

        public int? DeviceId { get; set; }
        public virtual Device Device { get; set; }

        public int OrderDetailId { get; set; }
    }
}
