/*
 * Looks up a user's SecurityLevel for a controller and method pair, and fetches an ApplicationUser
 * by user string.
 */
using System.Web;

using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Services
{
	public interface ISecurity
	{
		SecurityLevel GetSecurityLevel(string user, string controller, string method);
		ApplicationUser GetApplicationUser(string user);
	}
}
