/*
 * Creates SessionInfo values stamped with the local time of creation, using either a given id or a
 * new random Guid. It also exposes a helper that reads a node's binary attribute through
 * AuditNodeHelper.
 */
using System;
using Ellavan.ADA.StateInTimeDataProvider.CoreTransport;
using Ellavan.AuditCore;

internal sealed class SessionInfoFactory
{
    private readonly object sync = new object();

    public SessionInfo CreateSessionWithId(Guid id)
    {
        DateTime registered;
        // Reading the clock happens under a per-instance lock, so concurrent calls on one factory
        // take their timestamps one at a time.
        lock (sync)
        {
            registered = DateTime.Now;
        }

        return new SessionInfo(
            new SessionId(id),
            registered);
    }

    public  SessionInfo CreateSession()
    {
        return CreateSessionWithId(Guid.NewGuid());
    }

    /// <summary>
    /// Returns the helper's result unchanged, with nodeBytes set by the helper.
    /// </summary>
    public bool TryGetNodeBytes(IACNode node, out byte[] nodeBytes)
    {
        if (AuditNodeHelper.TryGetBinaryAttribute(node, out nodeBytes))
        {
            return true;
        }
        return false;
    }
}
