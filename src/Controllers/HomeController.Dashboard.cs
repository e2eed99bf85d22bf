/*
 * Builds the data behind the home dashboard. Index checks access to the Home feature, turns the
 * user's saved date filter into a start and end date, and precomputes hourly averages from the
 * history log. Two dispatchers then walk setting values 0 through 7. For each value the user has
 * chosen, they call a builder that queries the database and appends one titled list of GraphData
 * points to a shared list. Both lists are serialized to JSON into the ViewBag for the view to
 * draw, and UpdateHomePageSettings saves the choices that Index reads back. Several builders fill
 * a ConcurrentBag from Parallel.ForEach, so point order within a list is not fixed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Security;
using TabletDirector.Models.Views;
using TabletDirector.Services;

namespace TabletDirector.Controllers
{
	[HandleError]
	public partial class HomeController : Controller
	{
		/// <summary>
		///		This action uses a sequence of helper functions to figure out what graphs the 
		///		system should generate by which roles and user rights the person browsing the
		///		home page has and their preferences.
		/// </summary>
		/// <returns>
		///		A view with all the data or an error redirect if the user does not have enough permissions.
		/// </returns>
		public ActionResult Index()
		{
			// Without the Home feature the user is redirected to the Forbidden error page, with a
			// query naming that feature and an HTML response format.
			if (Roles.AccessFeature(LicenseFeature.Feature.Home) == false)
				return RedirectToAction("Forbidden", "Error", new { sec = new UserAccessQuery { Feature = LicenseFeature.Feature.Home, Format = RequestFormat.Html } });

			//We are getting the settings for each possible graph and putting them into two
			//arrays that we will pass to the view as part of the bag.

			var dashSettings = getSettings(Roles.UsersPreferences.HomePageGraphs);
			var queueSettings = getSettings(Roles.UsersPreferences.HomePageQueues);

			getSysDefs();


			//These two lists hold the data of the dashboard graphs and of the queue graphs.
			var graphPassQu = new List<KeyValuePair<string, List<GraphData>>>();
			// Each entry pairs a graph title with its points, and builders append in the order the
			// dispatchers call them.
			var graphPass = new List<KeyValuePair<string, List<GraphData>>>();
			
			// Counts history log rows per hour of day and record type over the whole table, not
			// only the chosen range, and divides by 30. The key is the string "hour,type": 60 rows
			// at hour 9 of type 5 give key "9,5" and value 2.
			var hourAvgProdType = Db.HistoryLog.GroupBy(x => x.LogDate.Hour + "," + x.Type).Select(cl => new
			{
				Hour = cl.Key,
				Value = (decimal)cl.Count() / 30,
			}).ToList();

			// Regroups by the hour part before the comma and keeps the highest per-type value,
			// rounded up. With values 2 and 0.5 for hour 9 this gives 2, while the next query,
			// taking the lowest, gives 1.
			var hourAvgProdAggresive = hourAvgProdType.GroupBy(x => x.Hour.Substring(0, x.Hour.IndexOf(","))).Select(cl => new
			{
				Hour = cl.Key,
				Value = (int)Math.Ceiling(cl.Max(x => x.Value)),
			}).ToList();

			// Same grouping with the smallest per-type value, so for any hour this figure is never
			// above the one from the previous query.
			var hourAvgProdTypeSupportive = hourAvgProdType.GroupBy(x => x.Hour.Substring(0, x.Hour.IndexOf(","))).Select(cl => new
			{
				Hour = cl.Key,
				Value = (int)Math.Ceiling(cl.Min(x => x.Value)),
			}).ToList();


			// Both ends start at the current time in the user's zone. If the saved filter matches
			// none of the cases below, the range stays that single moment.
			var startDate = ConvertToTimeZone(DateTime.Now, true);
			var endDate = ConvertToTimeZone(DateTime.Now, true);
			// Midnight on the first day of the current month, the anchor for the month-based
			// filters.
			var thisMon = new DateTime(endDate.Year, endDate.Month, 1, 0, 0, 0);

			// Each rolling filter moves only the start back by its number of days and leaves the
			// end at now; Last30Days gives the 30 days up to the current moment.
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.PastDay)
			{
				startDate = startDate.AddDays(-1);
			}
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.PastWeek)
			{
				startDate = startDate.AddDays(-7);
			}
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.PastTwoWeeks)
			{
				startDate = startDate.AddDays(-14);
			}
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.Last30Days)
			{
				startDate = startDate.AddDays(-30);
			}
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.Last45Days)
			{
				startDate = startDate.AddDays(-45);
			}
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.Last60Days)
			{
				startDate = startDate.AddDays(-60);
			}
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.Last90Days)
			{
				startDate = startDate.AddDays(-90);
			}
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.ThisMonth)
			{
				// ThisMonth runs from midnight on the first of the month up to now.
				startDate = thisMon;
			}
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.ThisYear)
			{
				startDate = new DateTime(endDate.Year, 1, 1, 0, 0, 0);
			}
			// Whole previous month: in March the range runs from 1 February to the day before 1
			// March, both at midnight.
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.PastMonth)
			{
				startDate = thisMon.AddMonths(-1);
				endDate = thisMon.AddDays(-1);
			}
			// Past3Month in May runs from 1 February to 30 April, again ending at midnight of the
			// last day.
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.Past3Month)
			{
				startDate = thisMon.AddMonths(-3);
				endDate = thisMon.AddDays(-1);
			}
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.Past6Month)
			{
				startDate = thisMon.AddMonths(-6);
				endDate = thisMon.AddDays(-1);
			}
			// Previous calendar year, from 1 January at midnight to 31 December at 23:59:59.
			if (Roles.UsersPreferences.HomePageDateFilter == (int)UserPreferences.DateFilter.PastYear)
			{
				startDate = new DateTime(endDate.Year - 1, 1, 1, 0, 0, 0);
				endDate = new DateTime(endDate.Year - 1, 12, 31, 23, 59, 59);
			}



			//this function will loop through the requested graphs and execute the ones that the user prefers.
			mapGraphPreference(dashSettings, startDate, endDate, hourAvgProdType, hourAvgProdTypeSupportive, hourAvgProdAggresive, graphPass);
			// Queue graphs get the same range but fill their own list, which reaches the view as
			// GraphDataQu.
			mapGraphPreferenceQueue(queueSettings, startDate, endDate, graphPassQu);

			// The 150 activities with the highest IDs, in descending ID order.
			ViewBag.Activity = Db.Activities.OrderByDescending(x => x.ID).Take(150).ToList();
			ViewBag.SelectedDashSettings = dashSettings;
			ViewBag.SelectedDashQueueSettings = queueSettings;
			// Serialized with Newtonsoft, so GraphData property names reach the view's script
			// exactly as declared.
			ViewBag.GraphData = Newtonsoft.Json.JsonConvert.SerializeObject(graphPass);
			ViewBag.GraphDataQu = Newtonsoft.Json.JsonConvert.SerializeObject(graphPassQu);
			// Total hours of the requester's UTC offset, so a zone at UTC+05:30 comes out as 5.5.
			ViewBag.TimeZoneOffsetHours = UserPreferences.GetUserUtcOffset(ControllerContext.HttpContext.Request).TotalHours;
			//Send the bag to the view to be rendered.
			return View();
		}

		/// <summary>
		/// Puts the license feature list and the home-page history record types into the ViewBag.
		/// The record types go in twice: as a JSON string for script and as the object itself for
		/// server-side use.
		/// </summary>
		private void getSysDefs()
		{
			ViewBag.SysFeatures = LicenseFeature.Features;


			var sAllHistoryLogrecordTypes = Newtonsoft.Json.JsonConvert.SerializeObject(ConfigurationManager.AllHistoryLogRecordTypesHome);
			ViewBag.AllHistoryLogRecortTypes = sAllHistoryLogrecordTypes;
			ViewBag.AllHistoryLogRecortTypesObject = ConfigurationManager.AllHistoryLogRecordTypesHome;
		}

		/// <summary>
		/// Saves dashboard choices into the user's preferences. Blank graph or queue strings keep
		/// the stored value, while the date filter and single-stack order are written on every
		/// call, even when zero or null. Owin.SaveChanges then persists them, and the result is
		/// allowed on GET requests.
		/// </summary>
		public JsonResult UpdateHomePageSettings(string dashGraphs, string dashQueue, int dashDateFilter, Dictionary<string, List<HistoryLogRecordType>> singleStackOrder)
		{
			if (string.IsNullOrWhiteSpace(dashGraphs) == false)
				Roles.UsersPreferences.HomePageGraphs = dashGraphs;
			if (string.IsNullOrWhiteSpace(dashQueue) == false)
				Roles.UsersPreferences.HomePageQueues = dashQueue;

			Roles.UsersPreferences.HomePageDateFilter = dashDateFilter;
			Roles.UsersPreferences.HomePageSingleStack = singleStackOrder;
			Owin.SaveChanges();
			return Json(new { success = true }, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		///		this function loops through all of the possible graps that could be returned to the
		///		browser and runs the ones that the user has enabled.
		/// </summary>
		private void mapGraphPreferenceQueue(List<ChartSettings> queueSettings, DateTime startDate, DateTime endDate, List<KeyValuePair<string, List<GraphData>>> graphPassQu)
		{
			// Only setting values 0 through 7 are checked. The variable setting is i itself when
			// ConfigurationManager lists that value, otherwise the default.
			for (int i = 0; i < 8; i++)
			{
				var setting = ConfigurationManager.AllHomeGraphSettings.Where(x => x.Value == i).Select(x => x.Value).FirstOrDefault();

				// A builder runs only if the user's saved queue settings include this value. Each
				// matching builder appends one entry, so entries follow ascending setting value.
				if (queueSettings.Any(x => x.Value == i))
				{


					if (setting != null && (setting == (int)UserPreferences.GraphList.HomeSingleStackQueue))
					{
						singleStackQueue(startDate, graphPassQu);
					}


					// Both rack variants use the same builder, which titles its entry with the
					// plain rack-queue description.
					if (setting != null && (setting == (int)UserPreferences.GraphList.HomeRackQueue || setting == (int)UserPreferences.GraphList.HomeRackQueueAdvanced))
					{
						rackQueue(startDate, graphPassQu);
					}


					if (setting != null && setting == (int)UserPreferences.GraphList.HomeCartQueue)
					{
						cartQueue(startDate, graphPassQu);
					}

					// The floor pallet, pallet and shipping queues share one builder that derives
					// the pallet type from the setting.
					if (setting != null && (setting == (int)UserPreferences.GraphList.HomeFloorPalletQueue || setting == (int)UserPreferences.GraphList.HomePalletQueue || setting == (int)UserPreferences.GraphList.HomeShippingQueue))
					{
						palletQueue(startDate, graphPassQu, setting);
					}

					if (setting != null && setting == (int)UserPreferences.GraphList.HomeAssetQueue)
					{
						assetQueue(startDate, graphPassQu);
					}

					if (setting != null && setting == (int)UserPreferences.GraphList.HomeCartPutawayQueue)
					{
						cartPutawayQueue(startDate, graphPassQu);
					}
				}


			}
		}

		/// <summary>
		///		this function loops through all of the possible graps that could be returned to the
		///		browser and runs the ones that the user has enabled.
		/// </summary>
		private void mapGraphPreference(List<ChartSettings> dashSettings, DateTime startDate, DateTime endDate, 
			IEnumerable<dynamic> hourAvgProdType, IEnumerable<dynamic> hourAvgProdTypeSupportive, IEnumerable<dynamic> hourAvgProdAggresive, 
			List<KeyValuePair<string, List<GraphData>>> graphPass)
		{
			for (int i = 0; i < 8; i++)
			{
				var setting = ConfigurationManager.AllHomeGraphSettings.Where(x => x.Value == i).Select(x => x.Value).FirstOrDefault();

				// Same dispatch as the queue version, driven by the user's dashboard settings and
				// appending to graphPass.
				if (dashSettings.Any(x => x.Value == i))
				{


					// All nine pick settings share picksWOW. It varies only the step between
					// series and, for PicksThisLastWeek, the range.
					if (setting != null && (setting == (int)UserPreferences.GraphList.PicksWOW || setting == (int)UserPreferences.GraphList.PicksWeekToDate || setting == (int)UserPreferences.GraphList.PicksThisLastWeek ||
						setting == (int)UserPreferences.GraphList.PicksMOM || setting == (int)UserPreferences.GraphList.PicksQuarterly || setting == (int)UserPreferences.GraphList.PicksWeeklyAveragesProTrend ||
						setting == (int)UserPreferences.GraphList.PicksWeeklyHourlyAverages || setting == (int)UserPreferences.GraphList.PicksDaily || setting == (int)UserPreferences.GraphList.PicksMonthly))
					{
						picksWOW(startDate, endDate, graphPass, setting);
					}


					if (setting != null && (setting == (int)UserPreferences.GraphList.ActivitesThisWeek || setting == (int)UserPreferences.GraphList.ActivitesQuarterly || setting == (int)UserPreferences.GraphList.ActivitesMonthlyOverview))
					{
						// All three activity settings build the same top-five breakdown under the
						// same title.
						activitesThisWeek(startDate, endDate, graphPass, setting);
					}

					if (setting != null && setting == (int)UserPreferences.GraphList.ActivitesProductivity)
					{
						activitesProductivity(startDate, hourAvgProdType, hourAvgProdTypeSupportive, hourAvgProdAggresive, graphPass);
					}

					if (setting != null && (setting == (int)UserPreferences.GraphList.Orders || setting == (int)UserPreferences.GraphList.OrdersQuarterly || setting == (int)UserPreferences.GraphList.OrderPackRatesHourly))
					{
						// OrdersQuarterly is redirected inside orders to the monthly builder.
						orders(startDate, endDate, graphPass, setting);
					}

					if (setting != null && setting == (int)UserPreferences.GraphList.AdvancedReceiving)
					{
						receivingAdvanced(startDate, endDate, graphPass);
					}

					if (setting != null && setting == (int)UserPreferences.GraphList.ReceivingHourly)
					{
						// Hourly receiving takes no range and covers only today.
						receivingHourly(graphPass);
					}

					if (setting != null && setting == (int)UserPreferences.GraphList.Date)
					{
						// Covers the past year up to now, whatever range the filter chose.
						inventoryDate(ref graphPass);
					}

					if (setting != null && setting == (int)UserPreferences.GraphList.Inventory)
					{
						currentInventory(endDate, graphPass);
					}

					if (setting != null && (setting == (int)UserPreferences.GraphList.OrderMafia || setting == (int)UserPreferences.GraphList.OrderMafiaFull))
					{
						// Both order settings add an empty list under the OrderMafia title.
						orderMafia(startDate, endDate, graphPass);
					}
				}
				
				
			}

		}
		/// <summary>
		/// Turns daily pick counts into one or more seven-day series. The query counts PickComplete
		/// rows per calendar day within the filter range. The range is then converted to the user's
		/// zone, widened by a day and walked, emitting one seven-day series per step. The step is
		/// seven days for week settings, one month for month settings and one day for the rest.
		/// Daily settings therefore yield overlapping weeks, and days outside the queried range
		/// show zero.
		/// </summary>
		private void picksWOW(DateTime startDate, DateTime endDate, List<KeyValuePair<string, List<GraphData>>> graphPass, int setting)
		{
			//this query will get the picks per day, per month, per year. 
			var picks = Db.HistoryLog.Where(h => h.LogDate >= startDate).
				Where(h => h.LogDate <= endDate).
				Where(x => x.Type == (int)HistoryLogRecordType.PickComplete).
				OrderBy(x => x.LogDate).GroupBy(x => DbFunctions.TruncateTime(x.LogDate)).Select(x => new DailyCount
				{
					day = x.Key.HasValue ? x.Key.Value.Day : 0,
					month = x.Key.HasValue ? x.Key.Value.Month : 0,
					year = x.Key.HasValue ? x.Key.Value.Year : 0,
					value = x.Count()
				}).ToList();


			//Set Start and end dates
			startDate = ConvertToTimeZone(startDate, true);
			endDate = ConvertToTimeZone(endDate, true);
			// Only the first series is marked active, which weeklyPicksChart uses to choose its
			// title.
			bool active = true;

			if (setting == (int)UserPreferences.GraphList.PicksThisLastWeek)
			{
				// Replaces the range with the week before the current one, Monday through Sunday,
				// counted from the server clock.
				startDate = DateTime.Now.StartOfWeek(DayOfWeek.Monday).AddDays(-7);
				endDate = DateTime.Now.EndOfWeek(DayOfWeek.Sunday).AddDays(-7);
			}

			// The extra day lets the loop run when start and end fall on the same day. With a
			// seven-day step, an eight-day span runs twice.
			endDate = endDate.AddDays(1);

			while (startDate < endDate)
			{
				weeklyPicksChart(picks, startDate, graphPass, active);

				if (setting == (int)UserPreferences.GraphList.PicksWOW || setting == (int)UserPreferences.GraphList.PicksWeekToDate)
				{
					startDate = startDate.AddDays(7);
				}
				if (setting == (int)UserPreferences.GraphList.PicksMOM || setting == (int)UserPreferences.GraphList.PicksMonthly || setting == (int)UserPreferences.GraphList.PicksWeeklyAveragesProTrend)
				{
					startDate = startDate.AddMonths(1);
				}
				if (setting == (int)UserPreferences.GraphList.PicksThisLastWeek || setting == (int)UserPreferences.GraphList.PicksDaily || setting == (int)UserPreferences.GraphList.PicksQuarterly || setting == (int)UserPreferences.GraphList.PicksWeeklyHourlyAverages)
				{
					startDate = startDate.AddDays(1);
				}


				active = false;
			}
		}

		/// <summary>
		///		This function does bin location graph data work.
		/// </summary>
		private void singleStackQueue(DateTime startDate, List<KeyValuePair<string, List<GraphData>>> graphPassQu)
		{
			// Keeps only bin-location rows whose amountOfOrders is exactly 1. Each becomes a point
			// with the location as name, cart label as group and order number as coordinate.
			// Points are added from parallel threads, hence the ConcurrentBag.
			var carts = Db.databaseService.GetBinLocationMetricQuery();


			var graphData = new ConcurrentBag<GraphData>();

			Parallel.ForEach(carts, cart =>
			{

				if (cart.amountOfOrders == 1)
				{
					var gd = new GraphData
					{
						name = cart.location,
						group = cart.cartLabel,
						value = 0,
						coordinate = cart.orderNumber,
						accent = cart.status

					};
					graphData.Add(gd);
				}

			});


			graphPassQu.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.HomeSingleStackQueue.GetDescription(), graphData.ToList()));

		}

		private void rackQueue(DateTime startDate, List<KeyValuePair<string, List<GraphData>>> graphPassQu)
		{
			// Takes the rack from the first character of the location and the level from the
			// second: "b3..." gives coordinate "B" and value 2, since the level is made
			// zero-based. Only rows with exactly one order are used.
			var carts = Db.databaseService.GetBinLocationMetricQuery();


			var graphData = new ConcurrentBag<GraphData>();

			Parallel.ForEach(carts, cart =>
			{

				if (cart.amountOfOrders == 1)
				{
					// A null location, or one shorter than two characters, throws inside the try
					// and that row is dropped. A non-digit level is skipped by TryParse.
					try
					{
						string location = cart.location.Substring(0, 1);
						string level = cart.location.Substring(1, 1);

						int lev = 0;
						if (Int32.TryParse(level, out lev))
						{
							GraphData gd = new GraphData
							{
								name = cart.orderNumber,
								group = cart.cartLabel,
								value = (int.Parse(level) - 1),
								coordinate = location.ToUpper()
							};

							graphData.Add(gd);
						}

					}
					catch (Exception)
					{

					}
				}

			});


			graphPassQu.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.HomeRackQueue.GetDescription(), graphData.ToList()));
		}

		private void cartQueue(DateTime startDate, List<KeyValuePair<string, List<GraphData>>> graphPassQu)
		{
			// Copies each dashboard-cart row straight into a point: row as name, group as group,
			// cart as value.
			var data = Db.databaseService.getDashboardCarts();

			var graphData = new List<GraphData>();

			foreach (var row in data)
			{
				var gd = new GraphData
				{
					name = row.row,
					group = row.group,
					value = row.cart
				};

				graphData.Add(gd);
			}


			graphPassQu.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.HomeCartQueue.GetDescription(), graphData.ToList()));

		}

		private void palletQueue(DateTime startDate, List<KeyValuePair<string, List<GraphData>>> graphPassQu, int graphSetting)
		{
			// Maps the queue setting to pallet type 1 for floor, 2 for pallet and 3 otherwise, and
			// takes the title from the same setting. Any other value falls to the shipping case.
			var type = 0;
			var title = "";

			if (graphSetting == (int)UserPreferences.GraphList.HomeFloorPalletQueue)
			{
				type = 1;
				title = UserPreferences.GraphList.HomeFloorPalletQueue.GetDescription();
			}
			else if (graphSetting == (int)UserPreferences.GraphList.HomePalletQueue)
			{
				type = 2;
				title = UserPreferences.GraphList.HomePalletQueue.GetDescription();
			}
			else
			{
				type = 3;
				title = UserPreferences.GraphList.HomeShippingQueue.GetDescription();
			}

			// Selects pallets of that type whose status is not 7, 8 or 9, ordered by code. A
			// pallet counts as replenishment when any of its putaway orders has ReplenType true
			// and a PlacementPolicy other than 8. That gives a group such as "2Replen" instead of
			// "2".
			var pallets = (
					from h in Db.Pallets
					where h.Type == type && h.Status != 7 && h.Status != 8 && h.Status != 9
					let palletGroup = (from p in h.PalletPutawayOrders where p.ReplenType.HasValue && p.ReplenType.Value && p.PlacementPolicy != 8 select p).Count() > 0 ? h.Type + "Replen" : h.Type.ToString()
				select new
				{
					row = h.Code,
					@group = palletGroup,
					value = (h.ShippingOrder != null) ? h.ShippingOrder.OrderNumber : "",
					extraData1 = palletGroup + h.Status.ToString()
				}).OrderBy(x => x.row);

			
			var graphData = new List<GraphData>();

			foreach (var row in pallets)
			{
				// The name is the shipping order number, or empty when the pallet has none; the
				// pallet code goes in coordinate.
				GraphData gd = new GraphData
				{
					name = (row.value == null) ? "" : row.value,
					group = row.group,
					value = 0,
					coordinate = row.row
				};

				graphData.Add(gd);
			}


			graphPassQu.Add(new KeyValuePair<string, List<GraphData>>(title, graphData.ToList()));
		}

		private void cartPutawayQueue(DateTime startDate, List<KeyValuePair<string, List<GraphData>>> graphPassQu)
		{
			// Adds the title with no points, so the view still receives an entry for this queue.
			graphPassQu.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.HomeCartPutawayQueue.GetDescription(), new List<GraphData>()));
		}

		private void assetQueue(DateTime startDate, List<KeyValuePair<string, List<GraphData>>> graphPassQu)
		{
			// Produces one point per distinct StackHeader, used as name, group and coordinate,
			// with value set to 0.
			var data = Db.assetPickStacks.GroupBy(x => x.StackHeader).Select(x => new
			{
				StackHeader = x.Key,
				Value = x.Count()
			}).ToList();

			var graphData = new List<GraphData>();

			foreach (var row in data)
			{
				var gd = new GraphData
				{
					name = row.StackHeader,
					group = row.StackHeader,
					value = 0,
					coordinate = row.StackHeader
				};

				graphData.Add(gd);
			}


			graphPassQu.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.HomeAssetQueue.GetDescription(), graphData.ToList()));
		}

		private void activitesThisWeek(DateTime startDate, DateTime endDate, List<KeyValuePair<string, List<GraphData>>> graphPass, int setting)
		{
			var dic = new Dictionary<string, int>();
			var graphData = new ConcurrentBag<GraphData>();


			// Counts Put, Pull, Move and Pick completions in the range per user and keeps the five
			// users with the most such rows. Each user's total is then split by type.
			var logs = Db.HistoryLog.Where(h => h.LogDate >= startDate).
				Where(h => h.LogDate <= endDate).
				Where(h => (h.Type == (int)HistoryLogRecordType.PutComplete ||
				h.Type == (int)HistoryLogRecordType.PullComplete ||
				h.Type == (int)HistoryLogRecordType.MoveComplete ||
				h.Type == (int)HistoryLogRecordType.PickComplete)).
				GroupBy(p => p.AppUserID).
				OrderByDescending(p => p.Count()).
				Take(5).
				Select(x => new
				{
					Person = x.Key,
					Put = x.Where(h => h.Type == (int)HistoryLogRecordType.PutComplete).Count(),
					Pull = x.Where(h => h.Type == (int)HistoryLogRecordType.PullComplete).Count(),
					Move = x.Where(h => h.Type == (int)HistoryLogRecordType.MoveComplete).Count(),
					Pick = x.Where(h => h.Type == (int)HistoryLogRecordType.PickComplete).Count(),
					Total = x.Count(),
				}).OrderByDescending(x => x.Total).ToList();

			foreach (var hl in logs)
			{
				// Four keys per user, such as "Pick/" followed by the AppUserID, so at most 20
				// points come out.
				dic["Put/" + hl.Person] = hl.Put;
				dic["Pull/" + hl.Person] = hl.Pull;
				dic["Move/" + hl.Person] = hl.Move;
				dic["Pick/" + hl.Person] = hl.Pick;
			}

			Parallel.ForEach(dic.Keys, r =>
			{
				string label = r;
				bool accent = false;
				// Labels longer than nine characters are cut to eight plus an ellipsis:
				// "Move/12345" becomes "Move/123...", while "Pick/1234" stays whole.
				if (r.Length > 9)
				{
					label = label.Substring(0, 8) + "...";
				}

				if (label == "Locations")
				{
					accent = true;
				}

				GraphData gd = new GraphData
				{
					name = label,
					group = label,
					value = dic[r],
					accent_alt = accent
				};

				graphData.Add(gd);
			});
			// The entry takes the ActivitesThisWeek title whichever of the three activity settings
			// routed here.
			graphPass.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.ActivitesThisWeek.GetDescription(), graphData.ToList()));
		}
		private void activitesProductivity(DateTime startDate, IEnumerable<dynamic> hourAvgProdType, IEnumerable<dynamic> hourAvgProdTypeSupportive, IEnumerable<dynamic> hourAvgProdAggresive, List<KeyValuePair<string, List<GraphData>>> graphPass)
		{
			// Per-hour goals. An hour without one gets 0 from FirstOrDefault, which turns the
			// below-goal flag off.
			var goals = Db.databaseService.GetGoalLines();
			var graphData = new ConcurrentBag<GraphData>();

			// The configured view mode picks the hourly figures: the per-hour maximum for
			// "Aggresive", the minimum for "Supportive", or a per-type breakdown otherwise.
			if (ConfigurationManager.ActivityProductivityGraphView == "Aggresive")
			{
				foreach (var r in Enumerable.Range(0, 24).ToList())
				{
					var hour = r;
					var goal = goals.Where(x => x.Hour == r).Select(x => x.Goal).FirstOrDefault();

					// One point per hour 0 to 23, named by the hour. accent_alt is set when a goal
					// exists and the hour's value is below it: with goal 5 and value 3 the flag is
					// true, with goal 0 it is false.
					GraphData gd = new GraphData
					{
						name = hour.ToString(),
						group = "Put",
						value = (hourAvgProdAggresive.Any(g => g.Hour == hour.ToString())) ? hourAvgProdAggresive.First(g => g.Hour == hour.ToString()).Value : 0,
						accent_alt = (goal != 0) ? ((hourAvgProdAggresive.Any(g => g.Hour == hour.ToString())) ? hourAvgProdAggresive.First(g => g.Hour == hour.ToString()).Value : 0) < goal : false,
						label = Server.HtmlEncode("; SKU volume goal " + goal),
						dateCoordinate = TimeHelpers.ToUserDate(startDate, ControllerContext.HttpContext.Request),
						dateTimeInfo = new DateInfo(startDate)
					};

					graphData.Add(gd);
				}
			}
			else if (ConfigurationManager.ActivityProductivityGraphView == "Supportive")
			{
				foreach (var r in Enumerable.Range(0, 24).ToList())
				{
					var hour = r;
					var goal = goals.Where(x => x.Hour == r).Select(x => x.Goal).FirstOrDefault();

					// Same point layout as the branch above, fed from the per-hour minimum instead
					// of the maximum.
					GraphData gd = new GraphData
					{
						name = hour.ToString(),
						group = "Put",
						value = (hourAvgProdTypeSupportive.Any(g => g.Hour == hour.ToString())) ? hourAvgProdTypeSupportive.First(g => g.Hour == hour.ToString()).Value : 0,
						accent_alt = (goal != 0) ? ((hourAvgProdTypeSupportive.Any(g => g.Hour == hour.ToString())) ? hourAvgProdTypeSupportive.First(g => g.Hour == hour.ToString()).Value : 0) < goal : false,
						label = Server.HtmlEncode("; SKU volume goal " + goal),
						dateCoordinate = TimeHelpers.ToUserDate(startDate, ControllerContext.HttpContext.Request),
						dateTimeInfo = new DateInfo(startDate)
					};

					graphData.Add(gd);
				}
			}
			else
			{
				// The breakdown dates its points from midnight today in the user's zone plus the
				// hour.
				var today = ConvertToTimeZone(DateTime.Now, true).Date;

				// Splits the "hour,type" key back apart, so "14,5" gives hour 14 and record type
				// 5, and rounds the average up.
				var result = hourAvgProdType.Select(row => new
				{
					h = int.Parse(((string)row.Hour).Split(',')[0]),
					t = (HistoryLogRecordType)int.Parse(((string)row.Hour).Split(',')[1]),
					value = (int)Math.Ceiling((decimal)row.Value)
				}).ToList();

				Parallel.ForEach(Enumerable.Range(0, 24), x =>
				{
					int put = 0;
					int pull = 0;
					int move = 0;

					// Each hour gets three points, Put, Pull and Move, with 0 for a type that has
					// no rows in that hour. Other record types in the averages are ignored.
					foreach (var row in result)
					{
						if (row.h == x)
						{
							if (row.t == HistoryLogRecordType.PutComplete)
							{
								put = row.value;
							}
							else if (row.t == HistoryLogRecordType.PullComplete)
							{
								pull = row.value;
							}
							else if (row.t == HistoryLogRecordType.MoveComplete)
							{
								move = row.value;
							}
						}
					}

					var hourOffset = new TimeSpan(x, 0, 0);

					GraphData gdPut = new GraphData
					{
						name = x + "PUT",
						group = "Put",
						value = put,
						dateCoordinate = today + hourOffset,
						dateTimeInfo = new DateInfo(today + hourOffset)
					};

					graphData.Add(gdPut);

					GraphData gdPull = new GraphData
					{
						name = x + "PULL",
						group = "Pull",
						value = pull,
						dateCoordinate = today + hourOffset,
						dateTimeInfo = new DateInfo(today + hourOffset)
					};

					graphData.Add(gdPull);

					GraphData gdMove = new GraphData
					{
						name = x + "MOVE",
						group = "Move",
						value = move,
						dateCoordinate = today + hourOffset,
						dateTimeInfo = new DateInfo(today + hourOffset)
					};

					graphData.Add(gdMove);
				});
			}

			graphPass.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.ActivitesProductivity.GetDescription(), graphData.ToList()));
		}

		private void orders(DateTime startDate, DateTime endDate, List<KeyValuePair<string, List<GraphData>>> graphPass, int setting)
		{
			// OrdersQuarterly is built per month by ordersMonthly instead.
			if (setting == (int)UserPreferences.GraphList.OrdersQuarterly)
			{
				ordersMonthly(startDate, endDate, graphPass);
				return;
			}

			var graphData = new ConcurrentBag<GraphData>();

			// A point's name carries the string 1 to 4 for its type, while its group carries the
			// type's description.
			var displayOrder = new Dictionary<HistoryLogRecordType, string>
			{
				{ HistoryLogRecordType.OrderCreated, "1" },
				{ HistoryLogRecordType.OrderComplete, "2" },
				{ HistoryLogRecordType.VerifyComplete, "3" },
				{ HistoryLogRecordType.PackingComplete, "4" }
			};
			var translation = displayOrder.Keys.ToDictionary(x => x, x => x.GetDescription());

			var logs = Db.HistoryLog.Where(h =>
				(h.LogDate >= startDate) && (h.LogDate <= endDate) && (
					h.Type == (int)HistoryLogRecordType.OrderCreated ||
					h.Type == (int)HistoryLogRecordType.OrderComplete ||
					h.Type == (int)HistoryLogRecordType.VerifyComplete ||
					h.Type == (int)HistoryLogRecordType.PackingComplete));

			// Grouped by year, month, day and type in the database. ToList runs the query once, so
			// the parallel loop below only reads memory.
			var results = (
				from h in logs
				group h by new
				{
					h.LogDate.Year,
					h.LogDate.Month,
					h.LogDate.Day,
					h.Type
				} into g
				select new
				{
					type = g.Key.Type,
					day = g.Key.Day,
					month = g.Key.Month,
					year = g.Key.Year,
					count = g.Count()
				}).ToList();

			var days = new List<DateTime>();
			// Days run from the start date at midnight through endDate inclusive. A range from the
			// 1st at 08:00 to the 3rd at 10:00 yields three days and twelve points.
			for (var day = startDate.Date; day <= endDate; day = day.AddDays(1))
				days.Add(day);

			Parallel.ForEach(days, day =>
			{
				// Every day starts at zero for all four types, so days without log rows still show
				// four points.
				var counts = new Dictionary<HistoryLogRecordType, int>();
				counts.Add(HistoryLogRecordType.OrderCreated, 0);
				counts.Add(HistoryLogRecordType.OrderComplete, 0);
				counts.Add(HistoryLogRecordType.PackingComplete, 0);
				counts.Add(HistoryLogRecordType.VerifyComplete, 0);

				foreach (var c in results)
				{
					if (c.day == day.Day && c.month == day.Month && c.year == day.Year)
					{
						// The cast is a key that exists, since the query filtered to these four
						// types.
						counts[(HistoryLogRecordType)c.type] = c.count;
					}
				}

				foreach (HistoryLogRecordType type in counts.Keys.ToList())
				{
					GraphData gd = new GraphData
					{
						name = displayOrder[type],
						group = translation[type],
						value = counts[type],
						dateCoordinate = new DateTime(day.Year, day.Month, day.Day),
						dateTimeInfo = new DateInfo(new DateTime(day.Year, day.Month, day.Day))
					};

					graphData.Add(gd);
				}
			});

			// Titled with the description of the setting that requested it.
			graphPass.Add(new KeyValuePair<string, List<GraphData>>(((UserPreferences.GraphList)setting).GetDescription(), graphData.ToList()));
		}

		private void ordersMonthly(DateTime startDate, DateTime endDate, List<KeyValuePair<string, List<GraphData>>> graphPass)
		{
			var graphData = new ConcurrentBag<GraphData>();

			var logs = Db.HistoryLog.Where(h => h.LogDate >= startDate && h.LogDate <= endDate);

			var completeOrders = logs.Where(h => h.Type == (int)HistoryLogRecordType.OrderComplete).
				GroupBy(h => new { h.LogDate.Year, h.LogDate.Month }).
				Select(g => new { month = g.Key.Month, year = g.Key.Year, count = g.Count() }).ToList();

			var createdOrders = logs.Where(h => h.Type == (int)HistoryLogRecordType.OrderCreated).
				GroupBy(h => new { h.LogDate.Year, h.LogDate.Month }).
				Select(g => new { month = g.Key.Month, year = g.Key.Year, count = g.Count() }).ToList();

			var months = new List<DateTime>();
			// Months run from the first of the start month through endDate. 15 January to 2 March
			// gives January, February and March, six points in all.
			for (var month = new DateTime(startDate.Year, startDate.Month, 1); month <= endDate; month = month.AddMonths(1))
				months.Add(month);

			Parallel.ForEach(months, month =>
			{
				int completed = 0;
				// Each month has at most one grouped row per list, so the loop stops at the first
				// match.
				foreach (var row in completeOrders)
				{
					if (row.month == month.Month && row.year == month.Year)
					{
						completed = row.count;
						break;
					}
				}

				GraphData gdCompleted = new GraphData
				{
					name = "Completed",
					group = "Completed",
					dateCoordinate = new DateTime(month.Year, month.Month, 1),
					dateTimeInfo = new DateInfo(new DateTime(month.Year, month.Month, 1)),
					value = completed
				};

				graphData.Add(gdCompleted);

				int created = 0;
				foreach (var row in createdOrders)
				{
					if (row.month == month.Month && row.year == month.Year)
					{
						created = row.count;
						break;
					}
				}

				GraphData gdCreated = new GraphData
				{
					name = "Created",
					group = "Created",
					dateCoordinate = new DateTime(month.Year, month.Month, 1),
					dateTimeInfo = new DateInfo(new DateTime(month.Year, month.Month, 1)),
					value = created
				};

				graphData.Add(gdCreated);
			});

			graphPass.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.OrdersQuarterly.GetDescription(), graphData.ToList()));
		}

		private void receivingAdvanced(DateTime startDate, DateTime endDate, List<KeyValuePair<string, List<GraphData>>> graphPass)
		{
			var graphData = new ConcurrentBag<GraphData>();

			// Loads undeleted POs created in the range together with their details, receipts and
			// putaways in one query. The parallel loop then works only on objects already loaded.
			var result = Db.PoHeader.Where(x => x.DeleteDateTime == null).Include(x => x.PoDetails.Select(y => y.PoDetailReceipts.Select(z => z.Putaways))).Where(x => x.CreateDateTime >= startDate).Where(x => x.CreateDateTime <= endDate).ToList();
			var poHeaderRows = from p in result.AsEnumerable() select p;

			Parallel.ForEach(poHeaderRows, ph =>
			{
				int expected = 0;
				int putaway = 0;
				int received = 0;

				// Expected sums every detail. A receipt adds its putaway quantities when in
				// Putaway status, or its received quantity when in Received status, and adds to
				// neither in any other status.
				foreach (PoDetail detail in ph.PoDetails)
				{
					expected += detail.ExpectedQuantity;

					foreach (PoDetailReceipt receipt in detail.PoDetailReceipts)
					{
						if (receipt.Status == PoDetailReceiptStatus.Putaway)
						{
							putaway += receipt.Putaways.Sum(p => p.Quantity);
						}
						else if (receipt.Status == PoDetailReceiptStatus.Received)
						{
							received += receipt.ReceivedQuantity;
						}
					}
				}

				// Each PO gets three points sharing the PO number as coordinate, with fixed colors
				// in extraData1. A missing creation date falls back to now in the user's zone.
				GraphData gdTotal = new GraphData
				{
					accent = false,
					coordinate = ph.PoNumber,
					group = "total",
					name = ph.PoNumber + "total",
					value = expected,
					extraData1 = "#3366cc",
					dateCoordinate = ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now, true),
					dateTimeInfo = new DateInfo(ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now, true))
				};

				GraphData gdReceived = new GraphData
				{
					accent = false,
					coordinate = ph.PoNumber,
					group = "received",
					name = ph.PoNumber + "recived",
					value = received,
					extraData1 = "#ff9900",
					dateCoordinate = ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now, true),
					dateTimeInfo = new DateInfo(ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now, true))
				};

				GraphData gdPutaway = new GraphData
				{
					accent = false,
					coordinate = ph.PoNumber,
					group = "putaway",
					name = ph.PoNumber + "putaway",
					value = putaway,
					extraData1 = "#109618",
					dateCoordinate = ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now, true),
					dateTimeInfo = new DateInfo(ph.CreateDateTime ?? ConvertToTimeZone(DateTime.Now, true))
				};

				// POs with nothing received and nothing put away are left out entirely.
				if (gdPutaway.value > 0 || gdReceived.value > 0)
				{
					graphData.Add(gdPutaway);
					graphData.Add(gdReceived);
					graphData.Add(gdTotal);
				}
			});

			graphPass.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.AdvancedReceiving.GetDescription(), graphData.ToList()));
		}

		private void receivingHourly(List<KeyValuePair<string, List<GraphData>>> graphPass)
		{
			// Counts receive and putaway completions since midnight today in the user's zone,
			// grouped by hour. It emits two points for each of the 24 hours, with zero where no
			// rows exist.
			var today = ConvertToTimeZone(DateTime.Now, true).Date;
			var graphData = new ConcurrentBag<GraphData>();

			var result = Db.HistoryLog.Where(h => h.LogDate >= today).
				Where(h => h.Type == (int)HistoryLogRecordType.PoRecieveComplete || h.Type == (int)HistoryLogRecordType.PoPutawayComplete).
				GroupBy(h => new { h.LogDate.Hour, h.Type }).
				Select(g => new { hour = g.Key.Hour, type = g.Key.Type, value = g.Count() }).ToList();

			Parallel.ForEach(Enumerable.Range(0, 24), x =>
			{
				var hourOffset = new TimeSpan(x, 0, 0);
				string hourLabel = formatHour(x);
				int receive = 0;
				int putaway = 0;

				foreach (var row in result)
				{
					if (row.hour == x)
					{
						if (row.type == (int)HistoryLogRecordType.PoRecieveComplete)
						{
							receive = row.value;
						}
						else if (row.type == (int)HistoryLogRecordType.PoPutawayComplete)
						{
							putaway = row.value;
						}
					}
				}

				GraphData gdReceive = new GraphData
				{
					name = "Receive " + hourLabel,
					group = "Receive",
					value = receive,
					dateCoordinate = today + hourOffset,
					dateTimeInfo = new DateInfo(today + hourOffset)
				};

				graphData.Add(gdReceive);

				GraphData gdPutaway = new GraphData
				{
					name = "Putaway " + hourLabel,
					group = "Putaway",
					value = putaway,
					dateCoordinate = today + hourOffset,
					dateTimeInfo = new DateInfo(today + hourOffset)
				};

				graphData.Add(gdPutaway);
			});

			graphPass.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.ReceivingHourly.GetDescription(), graphData.ToList()));
		}

		private void currentInventory(DateTime endDate, List<KeyValuePair<string, List<GraphData>>> graphPass)
		{
			// One point per inventory row returned for these arguments, all dated at the range
			// end.
			var vals = Db.databaseService.GetInventoryByGroupZoneWarehouseQuery(9999, -1);
			var graphData = new List<GraphData>();

			foreach (InventoryByGroupZoneWarehouseQuery row in vals)
			{
				var gd = new GraphData
				{
					name = row.name,
					group = row.group,
					value = row.amount,
					dateCoordinate = endDate,
					dateTimeInfo = new DateInfo(endDate)
				};

				graphData.Add(gd);
			}
			graphPass.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.Inventory.GetDescription(), graphData.ToList()));
		}

		private void orderMafia(DateTime startDate, DateTime endDate, List<KeyValuePair<string, List<GraphData>>> graphPass)
		{
			// Adds the OrderMafia title with no points.
			var graphData = new List<GraphData>();

			graphPass.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.OrderMafia.GetDescription(), graphData.ToList()));
		}

		private void inventoryDate(ref List<KeyValuePair<string, List<GraphData>>> graphPass)
		{
			var graphData = new List<GraphData>();

			// Walks every day from one year ago to now in the user's zone. For each day it sums
			// the positive quantities from the expiry query whose cd date is that day. Days with
			// no such rows get no point, so the series can have gaps.
			var start = ConvertToTimeZone(DateTime.Now.AddYears(-1), true);
			var end = ConvertToTimeZone(DateTime.Now, true);

			var expDate = Db.databaseService.GetExpireDateQuery();
			while (start <= end)
			{
				var dates = expDate.Where(x => x.cd.Date == start.Date).Where(x => x.qty > 0).ToList();

				if (dates.Count > 0)
				{
					var gd = new GraphData
					{
						name = start.Month + "/" + start.Day,
						group = "Picks",
						value = dates.Sum(x => x.qty),
						dateCoordinate = new DateTime(start.Year, start.Month, start.Day),
						dateTimeInfo = new DateInfo(new DateTime(start.Year, start.Month, start.Day))
					};

					graphData.Add(gd);
				}

				start = start.AddDays(1);
			}

			graphPass.Add(new KeyValuePair<string, List<GraphData>>(UserPreferences.GraphList.Date.GetDescription(), graphData.ToList()));
		}

		/// <summary>
		/// One chart point as the view's script receives it. Property names are serialized as
		/// written, so renaming one changes the JSON the view reads.
		/// </summary>
		private class GraphData
		{
			public string name { get; set; }
			public string group { get; set; }
			public int value { get; set; }
			public string label { get; set; }
			public string label2 { get; set; }

			//override with color picker in string format, e.g. #FFFFFF
			public string extraData1 { get; set; }
			public string extraData2 { get; set; }

			//controls color overrided with accent color in ConfigurationManager
			public bool accent { get; set; }
			public bool accent_alt { get; set; }

			//used for respeciting orders of graph databars and coordinates
			public string coordinate { get; set; }
			public string coordinate2 { get; set; }
			public string coordinate3 { get; set; }

			/// <summary>
			/// The day or hour the point belongs to; builders that don't set it leave it null.
			/// </summary>
			public DateTime? dateCoordinate { get; set; }

			//this data is for the mouseover customization options.
			public DateInfo dateTimeInfo { get; set; }
		}

		/// <summary>
		/// A calendar date split into parts plus a count, as projected by the picks query.
		/// </summary>
		private class DailyCount
		{
			public int day { get; set; }
			public int month { get; set; }
			public int year { get; set; }
			public int value { get; set; }
		}



		/// <summary>
		/// Emits seven points, one per day from startDate, named "month/day". Each takes its count
		/// from the first matching DailyCount, or 0. The first series of a picksWOW call is titled
		/// with the PicksWOW description and every later one "Last Week".
		/// </summary>
		private void weeklyPicksChart(List<DailyCount> picks, DateTime startDate, List<KeyValuePair<string, List<GraphData>>> graphPass, bool active)
		{
			var graphData = new ConcurrentBag<GraphData>();

			Parallel.ForEach(Enumerable.Range(0, 7).Select(dayOffset => startDate.AddDays(dayOffset)), day =>
			{
				int dataPoint = 0;
				foreach (var pick in picks)
				{
					if (pick.day == day.Day && pick.month == day.Month && pick.year == day.Year)
					{
						dataPoint = pick.value;
						break;
					}
				}

				var gd = new GraphData
				{
					name = day.Month + "/" + day.Day,
					group = "Picks",
					value = dataPoint,
					dateCoordinate = new DateTime(day.Year, day.Month, day.Day),
					dateTimeInfo = new DateInfo(new DateTime(day.Year, day.Month, day.Day))
				};

				graphData.Add(gd);
			});

			graphPass.Add(new KeyValuePair<string, List<GraphData>>((active ? UserPreferences.GraphList.PicksWOW.GetDescription() : "Last Week"), graphData.ToList())); // if active this is this weeks data, otherwise it is last weeks. So instead of using complicated logic we juse put the actives last in the function.
		}
	}

}
