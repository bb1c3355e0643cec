/*
 * Lock levels that DatabaseContextLockProvider ranks: NoLock, then MonitorLock, then MutextLock.
 */
namespace Ellavan.Common.Sit.Database.Configuration
{
    public enum LockStatus
    {
        NoLock,
        MonitorLock,
        MutextLock
    }
}
