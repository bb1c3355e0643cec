/*
 * Base for facade handlers exposed as remoting objects. Subclasses supply Register and may replace
 * UnRegister.
 */
namespace UAVR.Facades.Handlers
{
    using System;
    using System.Runtime.Remoting;
    using UAVR.Facades.Interfaces;

    internal abstract class BaseHandler : MarshalByRefObject, IServerFacadeHandler
    {
        public abstract void Register();

        /// <summary>
        /// A null lease gives the remoting object an unlimited lifetime, so it stays reachable
        /// until it is disconnected.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public virtual void UnRegister()
        {
            RemotingServices.Disconnect(this);
        }
    }
}
