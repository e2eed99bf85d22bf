/*
 * Lets derived controllers look up Identity users by id. The lookup goes through a UserManager
 * built in the constructor over a new ApplicationDbContext.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Controllers
{
    public class BaseController : Controller
    {
        private readonly UserManager<ApplicationUser> _userManager;

        public BaseController()
        {
            _userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new ApplicationDbContext()));
        }

        /// <summary>
        /// Returns the matching ApplicationUser using the synchronous FindById call.
        /// </summary>
        public ApplicationUser GetUser(string id)
        {
            return _userManager.FindById(id);
        }
    }
}
