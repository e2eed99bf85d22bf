/*
 * MVC controller for tags; Index renders the view matching its action name, with no model.
 */
using System.Web.Mvc;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Controllers {
    public class TagsController : Controller {
        // GET: Tags
        public ActionResult Index() {
            return View();
        }

        public ActionResult Edit(int id) {
            return null;
        }
    }
}
