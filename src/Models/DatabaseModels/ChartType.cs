namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Dashboard chart types
    /// </summary>
    public enum ChartType
    {
        /// <summary>
        /// Bar chart
        /// </summary>
        barChart = 0,

        /// <summary>
        /// Vertical chart
        /// </summary>
        vertChart = 1,

        /// <summary>
        /// Alternate bar chart
        /// </summary>
        barChart2 = 2,

        /// <summary>
        /// Pie chart
        /// </summary>
        pieChart = 3,

        /// <summary>
        /// Line chart
        /// </summary>
        lineChart = 4,

        /// <summary>
        /// Block chart
        /// </summary>
        blockChart = 5,

        /// <summary>
        /// Grouped bar chart
        /// </summary>
        groupedBarChart = 6
    }
}
