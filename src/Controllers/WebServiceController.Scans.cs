/*
 * Answers scanner requests: it lists empty storage locations, turns a scanned code into matching
 * items, and computes the weight and cube of packed and unpacked quantities. Case quantities
 * become eaches through the item's CaseQuantity before being multiplied by the per-unit ItemWeight
 * or ItemCube. The per-box totals add up the per-item totals. Item lookup tries, in order, an
 * exact item number, an alias, and then the first regex capture group, returning at the first step
 * that yields results.
 */
namespace TabletDirector.Controllers
{
	using System;
	using System.Collections.Generic;
	using System.Data.Entity;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Web;
	using System.Web.Mvc;
	using Microsoft.AspNet.Identity;
	using Models;
	using Models.DatabaseModels;
	using Models.Enums;
	using Models.ServiceModels;
	using Newtonsoft.Json;

	using Filters;
	using UOM = TabletDirector.Models.Enums.UOM;

	public partial class WebServiceController : Controller
	{
		public ActionResult GetEmptyLocations(string deviceKey, string macAddr, string zone = null)
		{
			var slotHeader = new SmSlotHeader();
			var slots = new List<SmSlot>();

			// Loads every Pick or Reserve location with no inventory rows, except the one named
			// "UNKNOWN", in PutawaySequence order. Zone and PutawayZone are eager-loaded so that
			// the projections below can read their names.
			List<Location> locations = Db.Locations
				.Include(l => l.Inventories)
				.Include(l => l.Zone)
				.Include(l => l.PutawayZone)
				.Where(l => l.Inventories.Count == 0 && (l.LocType == LocationType.Pick || l.LocType == LocationType.Reserve) && l.Name != "UNKNOWN")
				.OrderBy(l => l.PutawaySequence).ToList();



			if (!string.IsNullOrEmpty(zone))
			{
				// Zone names are compared case-insensitively by uppercasing both sides.
				Zone selectedZone = Db.Zones.Where(z => z.Name.ToUpper() == zone.ToUpper()).FirstOrDefault();
				if (selectedZone == null)
				{
					return Json(JsonResponse.Error("Zone not found."));
				}



				// Zone filtering runs in memory over the list already loaded, so the putaway order
				// is kept.
				slots = locations.Where(l => l.ZoneId == selectedZone.Id)
					.Select(l => new SmSlot
					{
						Location = l.Name,
						LocationDisplay = l.DisplayName,
						LocationType = (int)l.LocType,
						Zone = l.Zone.Name,
						PutawayZone = (l.PutawayZone != null) ? l.PutawayZone.Name : "",
						LocationId = l.Id
					}).ToList();
			}
			else
			{
				// Without a zone filter a location may have no Zone, so its name falls back to an
				// empty string.
				slots = locations
					.Select(l => new SmSlot
					{
						Location = l.Name,
						LocationDisplay = l.DisplayName,
						LocationType = (int)l.LocType,
						Zone = (l.Zone != null) ? l.Zone.Name: "",
						PutawayZone = (l.PutawayZone != null) ? l.PutawayZone.Name : "",
						LocationId = l.Id
					}).ToList();
			}


			// The cap of 50 applies after any zone filter, so a filtered request can still return
			// up to 50 slots of that zone.
			slotHeader.Slots = slots.Take(50).ToList();
			return Json(slotHeader, JsonRequestBehavior.AllowGet);

		}


		/// <summary>
		/// Gives the weight that is picked but not yet boxed: picked eaches minus boxed eaches,
		/// times ItemWeight. For example, 3 each picks plus 2 case picks with CaseQuantity 12 make
		/// 27 picked; 1 boxed case makes 12 boxed; with weight 0.5 the result is (27 - 12) * 0.5 =
		/// 7.5.
		/// </summary>
		public decimal TotalUnpackedWeight(OrderDetail od)
		{
			// With multiple UOM on and no case quantity, case lines cannot be turned into eaches,
			// so the result is 0.
			if (!od.ItemMaster.CaseQuantity.HasValue && Settings.MultipleUOM)
			{
				return 0;
			}
			var eachPickQty = od.OrderDetailPicks.Where(p => p.UOM == UOM.Each).Sum(p => p.Quantity);
			var eachBoxedQty = od.ShippingBoxItems.Where(b => b.UOM == UOM.Each).Sum(b => b.Quantity);

			var casePicks = od.OrderDetailPicks.Where(p => p.UOM == UOM.Case);
			var caseBoxItems = od.ShippingBoxItems.Where(b => b.UOM == UOM.Case);

			foreach (OrderDetailPick p in casePicks)
			{
				int eachPickQtyForCase = p.Quantity*p.OrderDetail.ItemMaster.CaseQuantity.Value;
				eachPickQty += eachPickQtyForCase;
			}

			foreach (ShippingBoxItem b in caseBoxItems)
			{
				int caseEachQtyForCase = b.Quantity*b.OrderDetail.ItemMaster.CaseQuantity.Value;
				eachBoxedQty += caseEachQtyForCase;
			}

			decimal totalPick = eachPickQty*od.ItemMaster.ItemWeight;
			decimal totalBoxed = eachBoxedQty*od.ItemMaster.ItemWeight;
			return totalPick - totalBoxed;
		}

		/// <summary>
		/// Same calculation as TotalUnpackedWeight, with ItemCube in place of ItemWeight.
		/// </summary>
		public decimal TotalUnpackedCube(OrderDetail od)
		{
			if (!od.ItemMaster.CaseQuantity.HasValue && Settings.MultipleUOM)
			{
				return 0;
			}
			var eachPickQty = od.OrderDetailPicks.Where(p => p.UOM == UOM.Each).Sum(p => p.Quantity);
			var eachBoxedQty = od.ShippingBoxItems.Where(b => b.UOM == UOM.Each).Sum(b => b.Quantity);

			var casePicks = od.OrderDetailPicks.Where(p => p.UOM == UOM.Case);
			var caseBoxItems = od.ShippingBoxItems.Where(b => b.UOM == UOM.Case);

			foreach (OrderDetailPick p in casePicks)
			{
				int eachPickQtyForCase = p.Quantity * p.OrderDetail.ItemMaster.CaseQuantity.Value;
				eachPickQty += eachPickQtyForCase;
			}

			foreach (ShippingBoxItem b in caseBoxItems)
			{
				int caseEachQtyForCase = b.Quantity * b.OrderDetail.ItemMaster.CaseQuantity.Value;
				eachBoxedQty += caseEachQtyForCase;
			}

			decimal totalPick = eachPickQty * od.ItemMaster.ItemCube;
			decimal totalBoxed = eachBoxedQty * od.ItemMaster.ItemCube;
			return totalPick - totalBoxed;
		}

		/// <summary>
		/// Weight of one boxed line. Eaches multiply directly; cases convert only when multiple UOM
		/// is on and the item has a CaseQuantity. For example, 2 cases of 6 at weight 1.5 give 12 *
		/// 1.5 = 18. Every other case gives 0.
		/// </summary>
		public decimal TotalPackedWeight(ShippingBoxItem sbi)
		{
			if (sbi.UOM == UOM.Each)
			{
				return ((decimal)sbi.Quantity) * sbi.OrderDetail.ItemMaster.ItemWeight;
			}

			if (sbi.UOM == UOM.Case)
			{
				if (Settings.MultipleUOM)
				{
					if (sbi.OrderDetail.ItemMaster.CaseQuantity.HasValue)
					{
						return (sbi.Quantity*sbi.OrderDetail.ItemMaster.CaseQuantity.Value)*sbi.OrderDetail.ItemMaster.ItemWeight;
					}
				}
			}

			return 0;
		}

      
		/// <summary>
		/// Cube counterpart of TotalPackedWeight for one boxed line, with the same UOM rules.
		/// </summary>
		public decimal TotalPackedCube(ShippingBoxItem sbi)
		{
			if (sbi.UOM == UOM.Each)
			{
				return ((decimal)sbi.Quantity) * sbi.OrderDetail.ItemMaster.ItemCube;
			}

			if (sbi.UOM == UOM.Case)
			{
				if (Settings.MultipleUOM)
				{
					if (sbi.OrderDetail.ItemMaster.CaseQuantity.HasValue)
					{
						return (sbi.Quantity * sbi.OrderDetail.ItemMaster.CaseQuantity.Value) * sbi.OrderDetail.ItemMaster.ItemCube;
					}
				}
			}

			return 0;
		}


		/// <summary>
		/// Box cube is the sum of its lines, so lines the per-line rules cannot convert add 0.
		/// </summary>
		public decimal TotalPackedCube(ShippingBox box)
		{
			decimal totalCube = 0;

			foreach (ShippingBoxItem si in box.ShippingBoxItems)
			{
				totalCube += TotalPackedCube(si);
			}
			return totalCube;
		}

		public decimal TotalPackedWeight(ShippingBox box)
		{
			decimal totalWeight = 0;

			foreach (ShippingBoxItem si in box.ShippingBoxItems)
			{
				totalWeight += TotalPackedWeight(si);
			}
			return totalWeight;
		}

		/// <summary>
		/// Returns null both for empty input and for text that DateTime.TryParse rejects under the
		/// current culture. The initial DateTime.Now is always overwritten by TryParse.
		/// </summary>
		private DateTime? ConvertDateTime(string date)
		{
			if (String.IsNullOrEmpty(date))
			{
				return null;
			}

			DateTime dt = DateTime.Now;
			if (DateTime.TryParse(date, out dt))
			{
				return dt;
			}

			return null;
		}

		/// <summary>
		/// Joins the detail's lot numbers with commas. The loop puts a comma before every lot, so
		/// lots A1 and B2 build ",A1,B2", which TrimStart turns into "A1,B2". Any exception yields
		/// an empty string.
		/// </summary>
		private string GetLots(OrderDetail od)
		{
			try
			{
				string itemLots = "";
				if (od.OrderDetailLotSerials != null && od.OrderDetailLotSerials.Any())
				{
					foreach (var lot in od.OrderDetailLotSerials)
					{
						itemLots = itemLots + "," + lot.LotNumber;
					}
				}
				itemLots = itemLots.TrimStart(',');
				itemLots = itemLots.Trim();
				return itemLots;
			}
			catch (Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// The one-second timeout bounds costly patterns. A timeout returns Match.Empty, whose
		/// Success is false, so callers treat it as no match.
		/// </summary>
		private static Match MatchScan(string pattern, string scan)
		{
			try
			{
				return new Regex(pattern, RegexOptions.None, TimeSpan.FromSeconds(1)).Match(scan);
			}
			catch (RegexMatchTimeoutException)
			{
				return Match.Empty;
			}
		}

		/// <summary>
		/// Resolves a scan to a single item by exact item number, or else by item number taken from
		/// regex group 1. Returns null when neither finds one.
		/// </summary>
		private ItemMaster GetItemByScan_Old(string scan, string regex = null)
		{
			var itemMaster = Db.ItemMasters.FirstOrDefault(im => im.ItemNumber == scan);

			if (itemMaster != null)
			{
				return itemMaster;
			}

			var alias = Db.ItemAliases.FirstOrDefault(a => a.Value == scan);

			if (Settings.EnableItemRegex && !string.IsNullOrEmpty(regex))
			{
				var regexMatch = MatchScan(regex, scan);
				if (regexMatch.Success && regexMatch.Groups.Count > 1)
				{
					var itemNumber = regexMatch.Groups[1].Value;
					itemMaster = Db.ItemMasters.FirstOrDefault(im => im.ItemNumber == itemNumber);
					if (itemMaster != null)
					{
						return itemMaster;
					}
				}
			}

			return null;
		}

		public ActionResult GetItemFromScan(string scan, string regex = null)
		{

			// The scan is uppercased before lookup, so item numbers and aliases are matched
			// against the uppercase form. The result list is serialized with Json.NET.
			string settings = JsonConvert.SerializeObject(GetItemByScan(scan.ToUpper(), regex));

			return Content(settings,"application/json");
		}

		private List<ItemDetails> GetItemByScan(string scan, string regex = null)
		{
			var itemDetails = new List<ItemDetails>();
		
			var itemMaster = Db.ItemMasters.FirstOrDefault(im => im.ItemNumber == scan);
			if (itemMaster != null)
			{
				var item = new ItemDetails { ItemId = itemMaster.Id, ItemUrl = itemMaster.ImageUrl, ItemNumber = itemMaster.ItemNumber, ItemDescription = itemMaster.ItemDescription};
				itemDetails.Add(item);
				return itemDetails;
			}

			// An alias adds one entry for each metadata row of each linked item. An item with no
			// metadata rows adds nothing, and the search then falls through to the regex step.
			var alias = Db.ItemAliases.FirstOrDefault(a => a.Value == scan);
			if (alias != null)
			{
				foreach (var itemMasterAlias in alias.ItemMasters)
				{
					foreach (ItemMetadata itemMetaData in itemMasterAlias.ItemMetadataList.Where(m => m.ItemMasterId == itemMasterAlias.Id))
					{
						ItemDetails id = new ItemDetails { ItemId = itemMasterAlias.Id, ItemNumber = itemMasterAlias.ItemNumber, ItemDescription = itemMasterAlias.ItemDescription, ItemUrl = itemMasterAlias.ImageUrl, AliasValue = alias.Value, AliasDescription = itemMetaData.Description};
						itemDetails.Add(id);
					}

				}

				if (itemDetails.Any())
				{
					// Results are sorted by item number, then description, before returning.
					itemDetails = itemDetails.OrderBy(x => x.ItemNumber).ThenBy(x => x.ItemDescription).ToList();
					return itemDetails;
				}
			}

			if (Settings.EnableItemRegex && !string.IsNullOrEmpty(regex))
			{
				var regexMatch = MatchScan(regex, scan);
				// The pattern needs at least one capturing group. Group 1 is taken as the code to
				// look up.
				if (regexMatch.Success && regexMatch.Groups.Count > 1)
				{
					var scanRegex = regexMatch.Groups[1].Value;
                    // Unlike the first step, this step returns every item whose number matches the
                    // captured value.
                    var items = Db.ItemMasters.Where(im => im.ItemNumber == scanRegex).ToList();
					foreach (var item in items)
					{
						ItemDetails id = new ItemDetails { ItemId = item.Id, ItemUrl = item.ImageUrl, ItemNumber = item.ItemNumber, ItemDescription = item.ItemDescription };
						itemDetails.Add(id);
					}

					if (itemDetails.Any())
					{
						itemDetails = itemDetails.OrderBy(x => x.ItemNumber).ThenBy(x => x.ItemDescription).ToList();
						return itemDetails;
					}
					else
					{
						// If no item number matches, the captured value is tried as an alias, with
						// the same per-metadata expansion as before.
						alias = Db.ItemAliases.FirstOrDefault(a => a.Value == scanRegex);
						if (alias != null)
						{
							foreach (var itemMasterAlias in alias.ItemMasters)
							{
								foreach (ItemMetadata itemMetaData in itemMasterAlias.ItemMetadataList.Where(m => m.ItemMasterId == itemMasterAlias.Id))
								{
									ItemDetails id = new ItemDetails { ItemId = itemMasterAlias.Id, ItemNumber = itemMasterAlias.ItemNumber, ItemDescription = itemMasterAlias.ItemDescription, ItemUrl = itemMasterAlias.ImageUrl, AliasValue = alias.Value, AliasDescription = itemMetaData.Description};
									itemDetails.Add(id);
								}

							}

							if (itemDetails.Any())
							{
								itemDetails = itemDetails.OrderBy(x => x.ItemNumber).ThenBy(x => x.ItemDescription).ToList();
								return itemDetails;
							}
						}
					}

				}
			}

			// Every step that adds entries returns early, so the list is empty here and the caller
			// receives an empty JSON array.
			itemDetails = itemDetails.OrderBy(x => x.ItemNumber).ThenBy(x => x.ItemDescription).ToList();
			return itemDetails;
		}

    }
}
