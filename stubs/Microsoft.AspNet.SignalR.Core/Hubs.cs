// Stand-in for Microsoft.AspNet.SignalR (not served here, nor the Owin host it needs), so no client
// can connect: hubs and hub contexts exist, and every call made to clients is accepted and dropped.
using System.Dynamic;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;

namespace Microsoft.AspNet.SignalR
{
    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public abstract class Hub
    {
        protected Hub()
        {
            Clients = new HubConnectionContext();
        }

        public IHubConnectionContext<dynamic> Clients { get; private set; }
    }

    public static class GlobalHost
    {
        private static readonly IConnectionManager Manager = new ConnectionManager();

        public static IConnectionManager ConnectionManager
        {
            get { return Manager; }
        }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubConnectionContext<T>
    {
        T All { get; }

        T Client(string connectionId);
    }

    // dynamic is object to the runtime, so this serves as IHubConnectionContext<dynamic>.
    internal class HubConnectionContext : IHubConnectionContext<object>
    {
        public object All
        {
            get { return new NoClients(); }
        }

        public object Client(string connectionId)
        {
            return new NoClients();
        }
    }

    // With no connected client a call reaches nobody: it completes at once.
    internal class NoClients : DynamicObject
    {
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = Task.FromResult<object>(null);
            return true;
        }
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    internal class ConnectionManager : IConnectionManager
    {
        public IHubContext GetHubContext<T>() where T : Hub
        {
            return new HubContext();
        }

        private class HubContext : IHubContext
        {
            public HubContext()
            {
                Clients = new HubConnectionContext();
            }

            public IHubConnectionContext<dynamic> Clients { get; private set; }
        }
    }
}
