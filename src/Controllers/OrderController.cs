using System.Web.Mvc;
using TabletDirector.LocalServices;

namespace TabletDirector.Controllers
{
    public class OrderController : Controller
    {
        private OrderService OrderService { get; set; }

        public OrderController(OrderService orderService)
        {
            OrderService = orderService;
        }

        /// <summary>
        /// Turns the order's open each lines into whole cases, a remainder staying in eaches.
        /// </summary>
        public void ConvertOrderToCasesFromEaches(int id)
        {
            OrderService.ConvertEachesToCases(id);
        }
    }
}
