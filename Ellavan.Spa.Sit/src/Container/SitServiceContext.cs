namespace Ellavan.Spa.Sit.Container
{
    /// <summary>
    /// Written from its users (SitServiceManager, CollectItem.Task): the names under which the
    /// service-manager steps report to the task status. They stand beside 143's
    /// ContainerTaskManager.Context values, which the files named, but that enum (143) lacks them.
    /// </summary>
    internal enum SitServiceContext
    {
        Scanner,
        IScheduleCollect,
        IScheduleCollectItem,
        ICheckAvailableSnapshots,
        IUpdateConfiguration
    }

    /// <summary>
    /// Written from its one user, BackgroundTaskManager.GetLevel and its collect-status handler: the
    /// health level of an item from the collect status of its service host. Unknown leaves the item
    /// status as it is.
    /// </summary>
    internal enum Level
    {
        Unknown,
        None,
        Warning,
        Error
    }
}
