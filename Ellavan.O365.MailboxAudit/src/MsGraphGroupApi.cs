// Lost from the tree; written from its caller (MailboxPermissionsWorkflowManager): reads the
// Microsoft 365 (unified) groups of the tenant through Microsoft Graph. Here (no Microsoft 365 over
// the internet) the request fails at run time and the caller's error path runs.
using System.Collections.Generic;
using Ellavan.Common.AzureApi;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.MailboxAudit
{
    internal class MsGraphGroupApi : MsGraphObjectsApi<MsGraphGroup>
    {
        /// <summary>Every group whose groupTypes hold "Unified", all pages.</summary>
        public IEnumerable<MsGraphGroup> GetAllUnifiedGroups(IGraphApiConnection connection)
        {
            return GetAll(connection, "$filter=groupTypes/any(c:c eq 'Unified')", false);
        }
    }
}
