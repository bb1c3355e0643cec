/*
 * Plain data pair holding an execution policy scope and the policy set for it, with no validation.
 */
using Microsoft.PowerShell;

namespace Ellavan.Common.Powershell
{
    public class ExecutionPolicyLevel
    {
        private ExecutionPolicyScope _scope;
        private ExecutionPolicy _policy;

        public ExecutionPolicyScope Scope { get => _scope; set => _scope = value; }
        public ExecutionPolicy Policy { get => _policy; set => _policy = value; }
    }
}
