/*
 * Sets one cart type on the order headers whose ids arrive as strings, leaving in-process and
 * complete orders unchanged, and replies with a JSON message. The ids are parsed in parallel into
 * a thread-safe bag, then one bulk update writes CartTypeId.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Mvc;
using EntityFramework.Extensions;
using Newtonsoft.Json;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {
        public ActionResult AssignCartTypeSelected(List<string> orderHeaderIds, int cartTypeId)
        {
            if (orderHeaderIds == null)
            {
                orderHeaderIds = new List<string>();
            }
            using (var db = new DataContext(Site.ConnectionString))
            {
                // First throws when no cart type has this id, so an unknown id fails before any
                // order changes.
                var typ = db.CartTypes.First(c => c.Id == cartTypeId);
                var ids = new ConcurrentBag<int>();
                Parallel.ForEach(orderHeaderIds, oId =>
                {
                    // Any non-numeric id makes int.Parse throw, failing the whole request.
                    ids.Add(int.Parse(oId));
                });

                var idList = ids.ToList();


                db.OrderHeaders.Where(o => idList.Contains(o.Id))
                    .Where(o =>
                        o.OrderStatus != OrderStatus.InProcess &&
                        o.OrderStatus != OrderStatus.Complete)
                    .Update(oh => new OrderHeader {CartTypeId = typ.Id});

                db.SaveChanges();
                // The count is of posted ids, not updated rows: three ids including one complete
                // order still report "Assigned 3".
                return Content(JsonConvert.SerializeObject(new { message = "Assigned " + orderHeaderIds.Count() + " orders to Cart Type: " + typ.Name }), "json/application");
            }

        }
    }
}
