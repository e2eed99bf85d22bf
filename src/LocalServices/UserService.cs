/*
 * Returns the current membership user's provider key as a string.
 */
using System.Web.Security;

namespace TabletDirector.LocalServices
{
    public class UserService
    {
        public static string GetLoggedInUser()
        {
            var provider = System.Web.Security.Membership.GetUser();
            return provider.ProviderUserKey.ToString();
        }
    }
}
