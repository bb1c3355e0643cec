/*
 * Lets subclasses check and record, for each scope settings item, a yes-or-no initial completion
 * flag.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.Auditing.Workflow.InitialCompletionServices
{
    public abstract class InitialCompletionManager
    {
        public abstract bool IsInitialCompeleted(ScopeCommonSettings scopeItem);

        public abstract void SetInitialCompleted(ScopeCommonSettings scopeItem);
    }
}
