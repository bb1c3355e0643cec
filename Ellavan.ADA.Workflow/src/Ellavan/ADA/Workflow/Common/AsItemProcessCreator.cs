/*
 * Creates the start info for a child process that runs a scope item. The process is either the
 * given application or, by default, the current executable, with arguments from the optional
 * builder.
 */
using System.Diagnostics;

using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Workflow.Common
{
    public class AsItemProcessCreator : IProcessInfoCreator
    {
        private readonly ScopeCommonSettings scope;
        private readonly IArgumentsBuilder argumentsBuilder;
        private readonly string applicationName = null;

        public AsItemProcessCreator( ScopeCommonSettings scope, IArgumentsBuilder argumentsBuilder, string applicationName = null )
        {
            this.scope = scope;
            this.argumentsBuilder = argumentsBuilder;
            this.applicationName = applicationName;
        }

        public ProcessStartInfo Create()
        {
            string application;

            var currentProcess = Process.GetCurrentProcess();

            if ( string.IsNullOrEmpty( this.applicationName ) )
            {
                // With no application name given, the current process's own executable is launched
                // again.
                application = currentProcess.MainModule.FileName;
            }
            else
            {
                application = this.applicationName;
            }

            // A null builder, or a null result from it, gives an empty argument line.
            var arguments = this.argumentsBuilder?.BuildArguments() ?? string.Empty;
            // Domain, user name and password are copied from the current process's start info.
            // UseShellExecute must be false for those credentials to be applied.
            return new ProcessStartInfo( application, arguments )
            {
                UseShellExecute = false,
                Domain = currentProcess.StartInfo.Domain,
                UserName = currentProcess.StartInfo.UserName,
                Password = currentProcess.StartInfo.Password,
            };
        }
    }
}
