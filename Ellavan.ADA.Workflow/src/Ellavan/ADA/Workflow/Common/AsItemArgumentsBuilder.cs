/*
 * Builds the argument line that identifies a container, an audited system and a scope for a
 * launched process.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Workflow.Common
{
    public class AsItemArgumentsBuilder : IArgumentsBuilder
    {
        private readonly ScopeCommonSettings scope;
        private readonly CommonContainerConfiguration commonContainerConfiguration;
        private readonly string argSuffix;

        public AsItemArgumentsBuilder( ScopeCommonSettings scope, CommonContainerConfiguration commonContainerConfiguration, string argSuffix = null )
        {
            this.scope = scope;
            this.commonContainerConfiguration = commonContainerConfiguration;
            this.argSuffix = argSuffix;
        }

        public string BuildArguments()
        {
            // For a scope named Sales, this yields
            // ContainerId=…&AuditedSystemId=…&ScopeId=…&ScopeName="Sales", with each id written as
            // its ToString gives it.
            var args = string.Format(
                "ContainerId={0}&AuditedSystemId={1}&ScopeId={2}&ScopeName=\"{3}\"",
                this.commonContainerConfiguration.Id,
                this.commonContainerConfiguration.AuditSystemSettings.Id,
                this.scope.Id,
                this.scope.Name
                );
            if ( !string.IsNullOrEmpty( this.argSuffix ) )
            {
                // Appended with no separator, so a suffix meant as a further pair must begin with
                // its own '&'.
                args += this.argSuffix;
            }
            return args;
        }
    }
}
