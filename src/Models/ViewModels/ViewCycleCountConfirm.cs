/*
 * Confirmation of a cycle count: the location and user as database entities, whether it was
 * counted by item, when it was counted, and the old and new quantity of each item.
 */
using System;
using System.Collections.Generic;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Models.ViewModels
{
    public class ViewCycleCountConfirm
    {
        public Location Location { get; set; }
        public User User { get; set; }
        public bool ByItem { get; set; }
        public DateTime CountedDateTime { get; set; }
        public IEnumerable<ViewCycleCountConfirmItem> Items { get; set; }
    }
}
