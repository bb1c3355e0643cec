/*
 * Reads the last stored status of the validation workflow for a container and turns a missing or
 * failed status into an exception. A caller that runs it as an IValidator therefore sees a failed
 * account check as a thrown exception.
 */
using System;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.Common.ComponentStatus;
using Ellavan.O365.ExchangeAuditServices.Validation;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline
{
    public class ExchangeAccountStatusValidator : IValidator
    {
        private readonly ScopeCommonSettings _settings;
        private Guid _containerId;
        private string _shortTermPath;

        public ExchangeAccountStatusValidator(Guid containerId, ScopeCommonSettings settings, string shortTermPath)
        {
            _containerId = containerId;
            _settings = settings;
            _shortTermPath = shortTermPath;
        }

        public void Validate()
        {
            ComponentStatus status = StatusHelper.GetLastValidStatus(_containerId,
                _settings,
                _shortTermPath,
                CollectorResources.ValidationWorkflowSubsystem);

            // When no stored status is found, the dedicated not-found exception type is thrown,
            // which keeps this case apart from the generic exception used for a failed state.
            if (status == null)
            {
                throw new ExchangeAccountStatusNotFoundException(p.da(-2100827930));
            }

            // Only the Failed state throws, and the stored description becomes the exception
            // message; every other state passes.
            if (status.State == ComponentExecutionState.Failed)
            {
                throw new Exception(status.Description);
            }
        }
    }
}
