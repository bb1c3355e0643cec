/*
 * Holds two mailbox audit events and picks the one with the earlier or later LastAccessed. When
 * the times are equal, Earliest returns the previous event and Latest returns the current one.
 */
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;

internal sealed class MailboxEventPair
{
    private readonly MailboxAuditLogEvent firstReceived;
    private readonly MailboxAuditLogEvent secondReceived;

    public MailboxEventPair(MailboxAuditLogEvent previousEvent, MailboxAuditLogEvent currentEvent)
    {
        firstReceived = previousEvent;
        secondReceived = currentEvent;
    }

    public MailboxAuditLogEvent Earliest()
    {
        return secondReceived.LastAccessed < firstReceived.LastAccessed ? secondReceived : firstReceived;
    }
    
    public MailboxAuditLogEvent Latest()
    {
        return firstReceived.LastAccessed > secondReceived.LastAccessed ? firstReceived : secondReceived;
    }
}
