/*
 * A quantity put away to a location by a user; its time is nullable.
 */
using System;

namespace TabletDirector.Models.DatabaseModels
{
    public class Putaway
    {
        public int Id { get; set; }

        public int Quantity { get; set; }

        public DateTime? PutawayDateTime { get; set; }

        public virtual Location PutawayLocation { get; set; }

        public virtual User PutawayUser { get; set; }
    }
}
