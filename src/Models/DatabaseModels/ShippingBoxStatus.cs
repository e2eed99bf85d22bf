/*
 * Gives shipping box states. Here InProcess is 0 and Available is 1, unlike most other status
 * enums.
 */
namespace TabletDirector.Models.DatabaseModels
{
	public enum ShippingBoxStatus
	{
		InProcess = 0,
		Available = 1,
		Complete = 2
	}
}
