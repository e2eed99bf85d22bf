using System.Collections.Generic;
using System.Linq;
using TabletDirector.LocalServices;
using TabletDirector.Models;

namespace TabletDirector.Services.AllocationServices
{
    /// <summary>
    /// Allocates each line to its item's home location, whatever the stock there; a line whose
    /// item has no home location is parked on the dummy location.
    /// </summary>
    public class AllocationServiceHome : AllocationServiceBase
    {
        public AllocationServiceHome(ILoggerService logger, IPrePickService prePickService, DataContext db,
            IHttpContextWrapper requestContext, OrderService orderService) : base(logger, prePickService, db, requestContext, orderService)
        {
        }

        public override IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds)
        {
            Logger.Debug("AllocationAllOrderLines called for {0} ids", orderDetailIds.Count);
            var dummyLocid = GetDummyLocationId();
            var lines = Db.OrderDetails.Where(od => orderDetailIds.Contains(od.Id)
                                                    && (od.PickLocationId == null || od.PickLocation.DisplayName == DummylocationName)).ToList();
            foreach (var line in lines)
            {
                line.PickLocationId = line.ItemMaster.HomeLocationId ?? dummyLocid;
            }
            Db.SaveChanges();
            return lines.Select(l => l.Id).ToList();
        }
    }
}
