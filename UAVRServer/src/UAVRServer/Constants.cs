// Missing from the tree: the UAVR server's own constants, written from its caller (MainService).
namespace UAVRServer
{
    public static class Constants
    {
        /// <summary>The service's name (other products look the service up by it).</summary>
        public const string UavrControlServiceName = "UAVRServer";

        public const string ServerErrUnhandledException = "Unhandled exception in the UAVR server";

        public const string ServerErrUpdatedManagedObjectStateFailed = "Unable to update the state of the managed objects";
    }
}
