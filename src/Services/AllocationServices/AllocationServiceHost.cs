using System.Collections.Generic;
using System.Linq;
using TabletDirector.LocalServices;
using TabletDirector.Models;

namespace TabletDirector.Services.AllocationServices
{
    /// <summary>
    /// The host system defines the pick locations: lines keep the location their order was
    /// imported with, and a line that came without one is parked on the dummy location.
    /// </summary>
    public class AllocationServiceHost : AllocationServiceBase
    {
        public AllocationServiceHost(ILoggerService logger, IPrePickService prePickService, DataContext db,
            IHttpContextWrapper requestContext, OrderService orderService) : base(logger, prePickService, db, requestContext, orderService)
        {
        }

        public override IEnumerable<int> AllocateAllOrderLines(List<int> orderDetailIds)
        {
            Logger.Debug("AllocationAllOrderLines called for {0} ids", orderDetailIds.Count);
            var dummyLocid = GetDummyLocationId();
            var lines = Db.OrderDetails.Where(od => orderDetailIds.Contains(od.Id) && od.PickLocationId == null).ToList();
            foreach (var line in lines)
            {
                line.PickLocationId = dummyLocid;
            }
            Db.SaveChanges();
            return lines.Select(l => l.Id).ToList();
        }
    }
}
