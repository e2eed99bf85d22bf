/*
 * Carries one record's fields as public get/set auto-properties with no logic, validation or
 * initial values, so any caller can read or overwrite each field.
 */
using System;

namespace TabletDirector.Controllers
{
    public class QueueDisplay
    {
        public int Id { get; set; }
        /// <summary>
        /// Nothing here assigns a value, so unset string properties stay null and numeric and bool
        /// properties stay zero or false.
        /// </summary>
        public string Status { get; set; }
        public string Operation { get; set; }
        public string State { get; set; }
        public string Device { get; set; }
        public string Location { get; set; }
        public string Item { get; set; }
        public string ItemDescription { get; set; }
        public string UOM { get; set; }
        public string Zone { get; set; }
        public string ReplenishZone { get; set; }
        public decimal Qty { get; set; }
        /// <summary>
        /// Both timestamps stay DateTime.MinValue until set, and no order between them is enforced.
        /// </summary>
        public DateTime RecordDateTime { get; set; }
        public DateTime LastUpdated { get; set; }
        public bool Selected { get; set; }
        public int Value { get; set; }
        public int Priority { get; set; }
        public bool OnDevice { get; set; }
        public bool Hold { get; set; }
        public int PickSequence { get; set; }
        public string PutawayZone { get; set; }
    }
}
