// Missing from the tree: written from its caller (MainService).
using UAVR.Facades.Interfaces;

namespace UAVRServer.Facades
{
    /// <summary>Registers the server's handlers (its services) and unregisters them, in order.</summary>
    internal class WcfServerFacade
    {
        private readonly IServerFacadeHandler[] handlers;

        public WcfServerFacade(IServerFacadeHandler[] handlers)
        {
            this.handlers = handlers;
        }

        public void StartListening()
        {
            foreach (var handler in handlers)
                handler.Register();
        }

        public void StopListening()
        {
            foreach (var handler in handlers)
                handler.UnRegister();
        }
    }
}
