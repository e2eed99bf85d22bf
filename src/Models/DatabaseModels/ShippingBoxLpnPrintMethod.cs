/*
 * Chooses when a shipping box LPN prints, with None (0) printing at neither point.
 */
namespace TabletDirector.Models.DatabaseModels
{
	public enum ShippingBoxLpnPrintMethod
	{
		None = 0,
		OnShippingBoxCreation = 1,
		OnShippingBoxClose = 2
	}
}
