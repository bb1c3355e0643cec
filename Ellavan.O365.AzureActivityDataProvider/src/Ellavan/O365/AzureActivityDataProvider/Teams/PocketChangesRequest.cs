/*
 * Carries two change lists, general audit changes and Graph changes, as settable collections.
 */
using System.Collections.Generic;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class PocketChangesRequest
    {
        /// <summary>
        /// Both start as empty lists, so readers see an empty collection rather than null unless a
        /// setter assigns null.
        /// </summary>
        private ICollection<AzureAdChange> _auditGeneralChanges = new List<AzureAdChange>();
        private ICollection<AzureAdChange> _graphChanges = new List<AzureAdChange>();

        public PocketChangesRequest()
        {
        }

        public ICollection<AzureAdChange> AuditGeneralChanges
        {
            get { return _auditGeneralChanges; }
            set { _auditGeneralChanges = value; }
        }

        public ICollection<AzureAdChange> GraphChanges
        {
            get { return _graphChanges; }
            set { _graphChanges = value; }
        }
    }
}
