/*
 * Builds the data series for the cart staging graphs, taken from carts that currently hold order
 * details. Each method optionally limits the query to carts with a staging location and keeps only
 * carts holding exactly one distinct order. Cart rows are turned into GraphData points in
 * parallel, collected in a ConcurrentBag, then sorted and laid out serially. StagingByOrder stacks
 * carts by order number, and StagingByLocation places them on a grid of lettered columns and
 * numbered rows, filling empty cells with placeholders. Both then pad the column count up to a
 * multiple of columns with placeholder points.
 */
namespace TabletDirector.Controllers
{
	#region Usings

	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Web;
	using System.Web.Mvc;

	using AutoMapper;

	using BarCodeGenerator;



	using Models;
	using Models.DatabaseModels;

	#endregion

	public partial class HomeController : Controller
	{
        #region Methods

        #region Graph
        /// <summary>
        /// Each distinct order number becomes one column. A point's value is its stacking slot (0
        /// to rows-1), and extraData1 holds the order's total cart count.
        /// </summary>
        private IEnumerable<GraphData> StagingByOrder(bool staged = true, int rows = 5, int columns = 5)
        {
            var now = ConvertToTimeZone(DateTime.Now, true);
            var yesterday = now.AddDays(-2);
            now = ConvertToTimeZone(DateTime.Now, true);
            var tomorrow = now.AddDays(1);
            var graphData = new ConcurrentBag<GraphData>();
            using (var cont = new DataContext(site.ConnectionString)) {
                // With staged set, carts without a StagingLocation are excluded. Both branches
                // require at least one current order detail, so the FirstOrDefault in the
                // projection always has a detail to read.
                var dbQuery = staged ? Db.Carts.AsNoTracking().Where(c => !string.IsNullOrEmpty(c.StagingLocation) && c.CurrentCartOrderDetails.Any()) : Db.Carts.AsNoTracking().Where(c => c.CurrentCartOrderDetails.Any());
                // Get all of the unique location data
                var carts = dbQuery.Select(g => new {
                    amountOfOrders = g.CurrentCartOrderDetails.Select(x => x.OrderHeaderId).Distinct().Count(),
                    location = g.StagingLocation,
                    cartLabel = g.Label,
                    orderNumber = g.CurrentCartOrderDetails.FirstOrDefault().OrderHeader.OrderNumber,
                    status = g.CurrentCartOrderDetails.All(s => s.OrderHeader.OrderStatus == OrderStatus.Complete)
                }).ToList();

                // Points are added from several threads, so they go into a ConcurrentBag. Its
                // order is unspecified, which is why the sort below decides the output order.
                Parallel.ForEach(carts, cart => {
                    // Carts mixing orders are dropped. amountOfOrders counts distinct
                    // OrderHeaderId values, so several details of one order still count as 1.
                    if (cart.amountOfOrders == 1) {
                        GraphData data = new GraphData {
                            name = cart.location,
                            group = cart.cartLabel,
                            value = 0,
                            coordinate = cart.orderNumber,
                            accent = cart.status

                        };

                        graphData.Add(data);
                    }
                });
            }
            // Sort by location, ascending
            var dataMap = graphData.OrderBy(g => g.coordinate).ThenByDescending(g => g.name);
            // List to create final set to pass to view
            var graphDataOutput = new List<GraphData>();


            var traysUsed = new Dictionary<string, int>();

            var areas = new List<string>();
            var currentArea = string.Empty;

            // The distinct order numbers found here give the number of columns drawn, which the
            // padding at the end uses.
            foreach (var cart in graphData) {
                if (!areas.Contains(cart.coordinate)) {
                    areas.Add(cart.coordinate);
                }
            }


            // For each data series item:
            // - if the current location is found, increment the number of trays
            // - if the location is not found, add to the tray & set name/tray #
            foreach (var sortedMap in dataMap) {
                // The first cart of an order is stored with count 0 and keeps value 0. Later carts
                // get 1, 2, … and are kept only while below rows. With rows 5 and 7 carts on one
                // order, 5 points are output and the tally ends at 6.
                if (traysUsed.ContainsKey(sortedMap.coordinate)) {
                    var newVal = traysUsed[sortedMap.coordinate];
                    newVal++;
                    traysUsed[sortedMap.coordinate] = newVal;
                    if (newVal < rows) {
                        sortedMap.value = newVal;
                        graphDataOutput.Add(sortedMap);
                    }
                } else {
                    traysUsed.Add(sortedMap.coordinate, 0);
                    graphDataOutput.Add(sortedMap);
                }

            }
            // For each output data point
            // - get the count of occurrences for the coordinate
            // - update the tray tally
            foreach (var d in graphDataOutput) {
                // The tally ends one below the order's cart count, so adding 1 gives every cart,
                // including those cut off by rows. In the example above, extraData1 becomes "7".
                var totalTrays = traysUsed[d.coordinate];
                d.extraData1 = (totalTrays + 1).ToString();
            }

            //add extra bars if required
            var remainder = areas.Count % columns;
            // columns must be non-zero, or the modulo throws. With 7 order columns and columns 5,
            // remainder is 2, so hide2, hide3 and hide4 are added, giving 10 columns.
            if (remainder > 0) {
                //we need extra bars but we don't want to render them
                for (var i = remainder; i < columns; i++) {
                    var data = new GraphData() {
                        coordinate = "hide" + i,
                        name = "hide" + i,
                        group = "hide" + i,
                        extraData1 = "hidden"
                    };
                    graphDataOutput.Add(data);
                }
            }
            // Ready to output for graph dataset
            return graphDataOutput;
        }

        /// <summary>
        /// Column letters run from the first character of columnStart to that of columnEnd (default
        /// A to Z). Row indexes run from rowStart-1 up to, but not including, rowEnd. Every cell
        /// gets either its carts or a "hideBox" placeholder.
        /// </summary>
        private IEnumerable<GraphData> StagingByLocation(bool staged, int rows, int columns, string rowStart, string rowEnd, string columnStart, string columnEnd)
        {
            char columnSt = 'A';
            if (!string.IsNullOrWhiteSpace(columnStart)) {
                columnSt = columnStart[0];
            }
            char columnEn;
            if (string.IsNullOrWhiteSpace(columnEnd)) {
                columnEn = 'Z';
            } else {
                columnEn = columnEnd[0];
            }

            int rowSt = 0;
            if (!string.IsNullOrWhiteSpace(rowStart)) {
                try {
                    // rowStart is 1-based and converted to a 0-based index. Text that fails to
                    // parse falls back to 0.
                    rowSt = int.Parse(rowStart) - 1;
                } catch {
                    rowSt = 0;
                }
            }

            int rowEn;
            if (!string.IsNullOrWhiteSpace(rowEnd)) {
                try {
                    // rowEnd is used unchanged as an exclusive bound on 0-based indexes. So
                    // rowStart "3" and rowEnd "6" cover indexes 2 to 5, i.e. rows 3 to 6.
                    rowEn = int.Parse(rowEnd);
                } catch {
                    rowEn = rowSt + rows;
                }
            } else {
                rowEn = rowSt + rows;
            }

            var graphData = new ConcurrentBag<GraphData>();
            using (var cont = new DataContext(site.ConnectionString)) {
                var dbQuery = staged ? Db.Carts.AsNoTracking().Where(c => !string.IsNullOrEmpty(c.StagingLocation) && c.CurrentCartOrderDetails.Any()) : Db.Carts.AsNoTracking().Where(c => c.CurrentCartOrderDetails.Any());
                // Get all of the unique location data
                var carts = dbQuery.Select(g => new {
                    amountOfOrders = g.CurrentCartOrderDetails.Select(x => x.OrderHeaderId).Distinct().Count(),
                    location = g.StagingLocation,
                    cartLabel = g.Label,
                    orderNumber = g.CurrentCartOrderDetails.FirstOrDefault().OrderHeader.OrderNumber,
                    status = g.CurrentCartOrderDetails.All(s => s.OrderHeader.OrderStatus == OrderStatus.Complete)
                }).ToList();

                Parallel.ForEach(carts, cart => {
                    if (cart.amountOfOrders == 1) {
                        try {
                            // Substring throws when the location is null or shorter than two
                            // characters, and the catch below then skips the cart. Only the second
                            // character is read, so "B12" gives numeric "1".
                            string alpha = cart.location.Substring(0, 1);
                            string numeric = cart.location.Substring(1, 1);
                            int number;
                            if (int.TryParse(numeric, out number)) {
                                var data = new GraphData {
                                    name = cart.orderNumber,
                                    group = cart.cartLabel,
                                    value = int.Parse(numeric) - 1,
                                    coordinate = alpha.ToUpper()
                                };
                                graphData.Add(data);
                            }
                        } catch (Exception) {
                        }
                    }
                });
            }
            // Sort by location, ascending
            var dataMap = graphData.OrderBy(g => g.coordinate).ThenByDescending(g => g.value);
            // List to create final set to pass to view
            var graphDataOutput = new List<GraphData>();

            var count = 0;
            // count records how many columns are drawn for the padding below. If columnSt is after
            // columnEn, nothing is added and no padding follows.
            for (char x = columnSt; x <= columnEn; x++) {
                count++;
                var sortedArea = x.ToString();
                for (int y = rowSt; y < rowEn; y++) {
                    var wasFound = false;
                    // dataMap is a deferred query, so every cell re-enumerates and re-sorts the
                    // bag. All carts sharing one cell are added.
                    foreach (var sortedName in dataMap) {
                        if (sortedName.coordinate == sortedArea && sortedName.value == y) {
                            wasFound = true;
                            graphDataOutput.Add(sortedName);
                        }
                    }
                    // An empty cell still gets a point, so every column carries one entry per row
                    // index. extraData1 "hideBox" marks it apart from real carts.
                    if (!wasFound) {
                        //draw some fake bars
                        var row = new GraphData {
                            coordinate = sortedArea,
                            name = y.ToString(),
                            group = sortedArea,
                            extraData1 = "hideBox",
                            value = y
                        };
                        graphDataOutput.Add(row);
                    }
                }
            }

            //add extra bars if required
            var remainder = count % columns;
            // With columns A to G (7 columns) and columns 5, remainder is 2, so max is 3 and 10
            // columns result. A zero columns value makes the modulo throw.
            if (remainder > 0) {
                //we need extra bars but we don't want to render them
                var max = columns - remainder;
                for (int x = 0; x < max; x++) {
                    // Padding points take value rowSt, the first row drawn, and are marked with
                    // extraData1 "hidden", unlike the "hideBox" cell placeholders.
                    var data = new GraphData() {
                        coordinate = "hidden" + x,
                        name = "",
                        group = "",
                        extraData1 = "hidden",
                        value = rowSt
                    };
                    graphDataOutput.Add(data);
                }
            }
            // Ready to output for graph dataset
            return graphDataOutput;
        }
        #endregion
        #endregion
    }
}
