/*
 * Picks RWLock (0) or Mutex (1) as the synchronization kind.
 */
namespace Ellavan.ADA.Common.LogonEventsStorage
{
    public enum SynchronizationContextType
    {
        RWLock = 0,
        Mutex = 1
    }
}
