/*
 * This default never treats a repository as legacy, and subclasses can override the check.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.Auditing.Workflow
{
    public class LegacyRepositoryValidator
    {
        public virtual bool IsLegacyRepository(ScopeCommonSettings scopeSettings, CommonContainerConfiguration containerConfiguration)
        {
            return false;
        }
    }
}
