/*
 * Container-level workflow for Graph API logons: longCollect picks the long or regular subsystem
 * name, and only in long mode adds the scope process parameter LongCollect=True; otherwise it
 * passes null.
 */
using System;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Structures.Alert;
using Ellavan.O365.AzureAd.Resources;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class GraphApiLogonsContainerWorkflow : AzureAdContainerWorkflow
    {
        private readonly bool _longCollect;
        public GraphApiLogonsContainerWorkflow(Guid containerId, TimeSpan waitTimeout, bool longCollect)
            : base(containerId, longCollect ? TechnicalResources.GraphApiLogonsLongWorkflowSubsystem : TechnicalResources.GraphApiLogonsWorkflowSubsystem, waitTimeout)
        {
            _longCollect = longCollect;
        }

        protected override string GetAdditionalScopeProcessParameters()
        {
            return _longCollect ? "LongCollect=True" : null;
        }
    }
}
