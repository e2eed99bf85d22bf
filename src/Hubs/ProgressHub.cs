using Microsoft.AspNet.SignalR;

namespace TabletDirector.Hubs
{
    /// <summary>
    /// Tells the browser that started an upload how far its import has got.
    /// </summary>
    public class ProgressHub : Hub
    {
        public static void SendProgress(string progressMessage, int progressCount, int totalItems, string connectionId)
        {
            var hubContext = GlobalHost.ConnectionManager.GetHubContext<ProgressHub>();
            var percentage = totalItems == 0 ? 0 : progressCount * 100 / totalItems;
            hubContext.Clients.Client(connectionId).AddProgress(progressMessage, percentage + "%");
        }
    }
}
