// Stand-in for Microsoft.AspNet.Identity.Core (not served here): the user manager, its store contract
// and reading the signed-in user's id.
using System;
using System.Security.Claims;
using System.Security.Principal;

namespace Microsoft.AspNet.Identity
{
    public interface IUser
    {
        string Id { get; }

        string UserName { get; set; }
    }

    public interface IUserStore<TUser> where TUser : class, IUser
    {
        TUser FindById(string userId);
    }

    public class UserManager<TUser> where TUser : class, IUser
    {
        public UserManager(IUserStore<TUser> store)
        {
            if (store == null) throw new ArgumentNullException("store");
            Store = store;
        }

        protected IUserStore<TUser> Store { get; private set; }

        public TUser FindById(string userId)
        {
            return Store.FindById(userId);
        }
    }

    public static class IdentityExtensions
    {
        public static string GetUserId(this IIdentity identity)
        {
            if (identity == null) throw new ArgumentNullException("identity");
            var claims = identity as ClaimsIdentity;
            var claim = claims == null ? null : claims.FindFirst(ClaimTypes.NameIdentifier);
            // Falls back to the identity's name when no NameIdentifier claim exists, where ASP.NET
            // Identity returns null.
            return claim != null ? claim.Value : identity.Name;
        }
    }
}
