/*
 * A single hook for applying a server configuration, which ReconfigurationTask calls once per
 * item.
 */
using Ellavan.UAVR.ServerLib.Configuration;

namespace UAVRServer.ManagedObjectManagement
{
    public interface IConfigurableItem
    {
        void PerformReconfiguration(UavrServerConfiguration uavrServerConfiguration);
    }
}
