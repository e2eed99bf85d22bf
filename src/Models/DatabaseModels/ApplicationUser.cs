using Microsoft.AspNet.Identity.EntityFramework;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A web login; RoleId is the Role whose RolePages set what the user may see and edit.
    /// </summary>
    public class ApplicationUser : IdentityUser
    {
        public int RoleId { get; set; }
    }
}
