using System;
using Ellavan.Common.ComponentStatus;

namespace Ellavan.ADA.Common.Validation
{
    /// <summary>
    /// The other half of ValidationResultChecker (lost): validation fails when the initial or the summary
    /// collector health check of this scope last ended Failed, with that check's description.
    /// </summary>
    public partial class ValidationResultChecker
    {
        public void Validate()
        {
            var reader = new DirectoryComponentStatusReader(containerId, new[] { scopeSettings }, shortTermPath);
            foreach (string componentName in new[] { InitialComponentName, SummaryCollectorComponentName })
            {
                foreach (ItemStatus status in reader.GetStatus(componentName).ScopeStatuses)
                {
                    if (status.ItemId == scopeId && status.State == ComponentExecutionState.Failed)
                    {
                        throw new ValidationFailedException(status.Description);
                    }
                }
            }
        }
    }
}
