/*
 * Changes only the order in which stock is drawn: the inherited AllocateAllOrderLines takes the
 * first entry of the list OrderToPick returns, so using pick sequence instead of stock age as the
 * tie-break changes which location fills a line first. Grouping by item, splitting and the
 * dummy-location fallback all stay as inherited.
 */
using System.Collections.Generic;
using System.Linq;
using TabletDirector.LocalServices;
using TabletDirector.Models;

namespace TabletDirector.Services.AllocationServices
{
    /// <summary>
    /// Allocates as AllocationServiceInventory_Threaded does, but after the allocation sequence by the
    /// location's pick sequence (reversed with LIFO).
    /// </summary>
    public class AllocationServiceInventoryPickSequence_Threaded : AllocationServiceInventory_Threaded
    {
        public AllocationServiceInventoryPickSequence_Threaded(ILoggerService logger, IPrePickService prePickService, DataContext db,
            IHttpContextWrapper requestContext, OrderService orderService) : base(logger, prePickService, db, requestContext, orderService)
        {
        }

        /// <summary>
        /// Allocation sequence still sorts first, and pick sequence only breaks ties: stocks with
        /// allocation sequence 1 at pick sequences 30 and 10 come out 10 first, or 30 first with
        /// lifo; stock creation time plays no part.
        /// </summary>
        protected override List<AvailableInventory> OrderToPick(IEnumerable<AvailableInventory> inventories, bool lifo)
        {
            return lifo
                ? inventories.OrderBy(i => i.AllocationSequence).ThenByDescending(i => i.Location.PickSequence).ToList()
                : inventories.OrderBy(i => i.AllocationSequence).ThenBy(i => i.Location.PickSequence).ToList();
        }
    }
}
