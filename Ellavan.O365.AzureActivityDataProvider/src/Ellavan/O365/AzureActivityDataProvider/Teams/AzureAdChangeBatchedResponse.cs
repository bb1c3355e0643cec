/*
 * Holds one batch of Azure AD changes together with a MoreData flag; the change collection starts
 * as an empty list rather than null.
 */
using Ellavan.O365.AzureAdAuditDataModel;
using System.Collections.Generic;

namespace Ellavan.O365.AzureActivityDataProvider.Teams {
    public class AzureAdChangeBatchedResponse {
        bool _moreData;
        ICollection<AzureAdChange> _changes = new List<AzureAdChange>();
        public ICollection<AzureAdChange> Changes { get => _changes; set => _changes = value; }
        public bool MoreData { get => _moreData; set => _moreData = value; }

        public AzureAdChangeBatchedResponse() {
        }
    }
}
