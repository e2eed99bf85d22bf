/*
 * Names the dashboard data sources. The 24 members take the values 0 to 23 in declaration order,
 * from AvailableOrders through CustomChart, so inserting a member anywhere but at the end shifts
 * every value after it.
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum Source
    {
        AvailableOrders,
        AvailableOrdersBreakDown,
        PicksPerHourBreakDown,
        AvailableOrdersByPickZone,
        OrderStatusBreakdown,
        PicksTodayUser,
        PutawaysTodayUser,
        PutsToday,
        InventoryManagmentByHour,
        OutstandingReplenisments,
        OutstandingCycleCounts,
        RecivingPutaways,
        PicksPerDayBreakDown,
        PickedPackedVerifiedLast7Days,
        OrdersCreatedCompletedByMonth,
        Visualizationdata,
        VisualizationdataLineChart,
        PicksTodayUserByHour,
        ReplenishmentsUserHour,
        StagingByOrder,
        EnRouteByOrder,
        PoPutawayDetails,
        StagingByLocation,
        CustomChart
    }
}
