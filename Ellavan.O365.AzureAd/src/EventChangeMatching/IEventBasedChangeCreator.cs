/*
 * Builds an AzureAdChange from one audit log event; the bool reports whether a change was
 * produced.
 */
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    public interface IEventBasedChangeCreator<T> where T : AuditLogEvent
    {
        bool TryCreateEventBasedChange(T evt, out AzureAdChange change);
    }
}
