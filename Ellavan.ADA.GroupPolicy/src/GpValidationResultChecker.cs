/*
 * Group Policy variant of ValidationResultChecker that passes all constructor arguments to the
 * base unchanged and only sets the initial and collector health-check component names it reports
 * under.
 */
namespace Ellavan.ADA.GroupPolicy
{
    using System;
    using Ellavan.ADA.Common.Validation;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

    public class GpValidationResultChecker : ValidationResultChecker
    {
        public GpValidationResultChecker(Guid containerId, Guid asId, string shortTermPath, ScopeCommonSettings settings)
            : base(containerId, asId, shortTermPath, settings)
        {
            this.InitialComponentName = "GPOA Collect Initial Health check";
            this.SummaryCollectorComponentName = "GPOA Collector Health check";            
        }
    }
}
