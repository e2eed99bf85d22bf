using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;

namespace TabletDirector.Filters
{
    /// <summary>
    /// Lets the request through only when the user's role has at least Level for the page: the
    /// given controller and permission, or else the route's controller and action. Others are sent
    /// to Home/Error. Like an authorization filter, it lets [AllowAnonymous] actions and controllers through.
    /// </summary>
    public class RolePermissionAttribute : ActionFilterAttribute
    {
        public string Controller { get; set; }
        public string Permission { get; set; }
        public SecurityLevel Level { get; set; }

        public RolePermissionAttribute() : this(null, null, SecurityLevel.View)
        {
        }

        public RolePermissionAttribute(string controller) : this(controller, null, SecurityLevel.View)
        {
        }

        public RolePermissionAttribute(SecurityModule module) : this(module.ToString(), null, SecurityLevel.View)
        {
        }

        public RolePermissionAttribute(string controller, string permission) : this(controller, permission, SecurityLevel.View)
        {
        }

        public RolePermissionAttribute(string controller, string permission, SecurityLevel level)
        {
            Controller = controller;
            Permission = permission;
            Level = level;
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (filterContext.ActionDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true)
                || filterContext.ActionDescriptor.ControllerDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true))
            {
                return;
            }
            var controller = (Controller ?? filterContext.ActionDescriptor.ControllerDescriptor.ControllerName).ToUpper();
            var method = (Permission ?? filterContext.ActionDescriptor.ActionName).ToUpper();
            var userId = filterContext.HttpContext.User.Identity.GetUserId();
            var security = DependencyResolver.Current.GetService<ISecurity>();
            if (security.GetSecurityLevel(userId, controller, method) < Level)
            {
                filterContext.Result = new RedirectResult("~/Home/Error?alertError=You do not have permission to this page");
            }
        }
    }
}
