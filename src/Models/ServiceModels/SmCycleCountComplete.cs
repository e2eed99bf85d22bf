/*
 * Submission of a finished cycle count: the user, the location, whether it was counted by item,
 * and the counted quantity for each item.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmCycleCountComplete
    {
        public int UserId { get; set; }
        public int LocationId { get; set; }
        public bool ByItem { get; set; }
        public List<SmCycleCountItemComplete> Items { get; set; }
    }
}
