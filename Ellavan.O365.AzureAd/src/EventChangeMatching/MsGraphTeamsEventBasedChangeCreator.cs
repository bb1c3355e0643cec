// Lost from the tree; written from its caller (101's ProviderFactory.CreateMsGraphProvider): the
// changes that the Teams matching takes from the Azure AD activity feed. The filter (101's
// MicrosoftGraphEventFilter) drops the events it returns true for; the rest are turned into
// changes as the Azure AD collector does (MaapiBasedChangeCreator), with no licence list.
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    public class MsGraphTeamsEventBasedChangeCreator : IEventBasedChangeCreator<MaapiAzureAdEvent>
    {
        private readonly IFilter<MaapiAzureAdEvent> _filter;
        private readonly MaapiBasedChangeCreator _changeCreator = new MaapiBasedChangeCreator(new List<Sku>());

        public MsGraphTeamsEventBasedChangeCreator(Guid tenantId, string organizationName, IFilter<MaapiAzureAdEvent> filter)
        {
            _filter = filter;
        }

        public bool TryCreateEventBasedChange(MaapiAzureAdEvent evt, out AzureAdChange change)
        {
            change = null;
            if (_filter.Filter(evt))
                return false;

            change = _changeCreator.CreateChangeFromEvent(evt);
            return change != null;
        }
    }
}
