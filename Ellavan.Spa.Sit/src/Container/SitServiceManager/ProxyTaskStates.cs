namespace Ellavan.Spa.Sit.Container.SitServiceManager
{
    /// <summary>
    /// Written from its one user, StateInTimeServiceProxy: the proxy's own view of the collect task
    /// on the service host, mapped from the host's InstanceTaskStates (Starting, Active and
    /// Canceling carry over; anything else, or no answer, is Unavailable).
    /// </summary>
    internal enum ProxyTaskStates
    {
        Unavailable,
        Starting,
        Active,
        Canceling
    }
}
