/*
 * Serves batch data to views: one action returns unlocked, available batches as JSON text/value
 * pairs for a drop-down. The other pages filtered batch-build orders into the _BatchBuildList
 * partial view, and it needs a cart type before it queries anything.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MvcPaging;
using TabletDirector.Models;
using Newtonsoft.Json;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ViewModels;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {
        public ActionResult GetAvailableBatchsForDropDown()
        {
            // A batch with no order headers still passes the All check, because All is true on an
            // empty set. The list is loaded before the projection into text/value pairs.
            var batches = Db.Batches
                .Include(b => b.OrderHeaders)
                .Where(b => !b.BatchLock && b.OrderHeaders.All(o => o.ChaosVerify) && b.Status == (int)BatchStatus.Available)
                .ToList()
                .Select(b => new { text = b.Name, value = b.Id})
                .ToList();

            return Content(JsonConvert.SerializeObject(batches), "application/json");
        }

        public ActionResult BatchBuildListByFilter(int page = 1, string sidx = "Sequence", string sord = "ASC",
            int? cartType = null, string orderNumber = null, List<string> zone = null, List<string> customer = null, List<string> shipMethod = null,
            List<string> country = null, decimal? minLines = null, decimal? maxLines = null, decimal? minCube = null,
            decimal? maxCube = null)
        {
            var pageSize = ((AppSettings) HttpContext.Items["settings"]).ReportPageSize;

            // Without a cart type, no database query runs and the view gets an empty page with a
            // prompt.
            if (!cartType.HasValue)
            {
                ViewBag.TableMessage = "Please select a cart type in filters";
                // The request page is one-based, so page 1 becomes index 0 for ToPagedList.
                var emptyPagedList = new List<ViewBatchBuild>().ToPagedList(page - 1, pageSize, null);
                return PartialView("_BatchBuildList", emptyPagedList);
            }

            ViewBag.Devices = Db.Devices.OrderBy(dev => dev.Name).ToList();
            var queryResult = GetBatchBuildOrders(sidx, sord, cartType, orderNumber, zone, customer, shipMethod, country, minLines, maxLines, minCube, maxCube);
            var model = queryResult.ToPagedList(page - 1, pageSize, null);
            return PartialView("_BatchBuildList", model);
        }
    }
}
