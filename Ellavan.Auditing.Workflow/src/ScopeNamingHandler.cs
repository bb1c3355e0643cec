/*
 * By default the scope's own Name is returned unchanged, and a null settings object throws.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.Auditing.Workflow
{
    public class ScopeNamingHandler
    {
        public virtual string GetValidScopeName(ScopeCommonSettings scopeSettings)
        {
            return scopeSettings.Name;
        }
    }
}
