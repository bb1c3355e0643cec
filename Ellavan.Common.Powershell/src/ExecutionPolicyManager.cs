/*
 * Reads the execution policy of every scope by running "Get-ExecutionPolicy -List" as a script,
 * and turns each returned object's ExecutionPolicy and Scope strings into enum values.
 * SetExecutionPolicy uses that list to decide whether a runspace can run scripts. It takes the
 * effective policy from the two group-policy scopes only, with MachinePolicy winning over
 * UserPolicy. It throws when that policy forbids unsigned scripts. When neither scope is defined,
 * it runs a second pipeline that sets Bypass for the Process scope. A separate comparer ranks the
 * five scopes in a fixed order.
 */
using Microsoft.PowerShell;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Ellavan.Common.Powershell.Extensions;

namespace Ellavan.Common.Powershell
{
    public static class ExecutionPolicyManager
    {
        /// <summary>
        /// Gets execution policy list for each user group. Result is sorted like: MachinePolicy, UserPolicy, Process, CurrentUser, LocalMachine.
        /// </summary>
        /// <param name="powerShell">PowerShell instance to run the command in.</param>
        public static Collection<ExecutionPolicyLevel> GetExecutionPolicyByLevel(PowerShell powerShell)
        {
            // isScript makes PowerShell parse the text as a script, so "-List" is bound as a
            // parameter instead of being read as part of a command name.
            var policyCmd = new Command("Get-ExecutionPolicy -List", isScript: true);
            // This appends to any commands the instance already holds, so their output would also
            // reach the parser; callers should pass an instance with an empty command list.
            powerShell.Commands.AddCommand(policyCmd);

            return ParseGetExecutionPolicyResult(PowershellHelper.Invoke(powerShell));
        }

        /// <summary>
        /// Gets execution policy list for each user group. Result is sorted like: MachinePolicy, UserPolicy, Process, CurrentUser, LocalMachine.
        /// </summary>
        /// <param name="pipeline">Pipeline to run the command in.</param>
        public static Collection<ExecutionPolicyLevel> GetExecutionPolicyByLevel(Pipeline pipeline)
        {
            var policyCmd = new Command("Get-ExecutionPolicy -List", isScript: true);
            pipeline.Commands.Add(policyCmd);

            return ParseGetExecutionPolicyResult(PowershellHelper.Invoke(pipeline));
        }

        /// <summary>
        /// Builds one ExecutionPolicyLevel per result object, in output order; an empty result
        /// yields an empty collection. Enum.Parse throws if a property value is missing or is not a
        /// member name, and that exception ends the whole parse.
        /// </summary>
        private static Collection<ExecutionPolicyLevel> ParseGetExecutionPolicyResult(PowershellResponse response)
        {
            PSObject lastResult = null;
            var levels = new Collection<ExecutionPolicyLevel>();

            foreach (var obj in response.Result)
            {
                lastResult = obj;

                levels.Add(new ExecutionPolicyLevel
                {
                    Policy = (ExecutionPolicy)Enum.Parse(typeof(ExecutionPolicy), PSObjectHelper.GetAttribute(lastResult, "ExecutionPolicy")),
                    Scope = (ExecutionPolicyScope)Enum.Parse(typeof(ExecutionPolicyScope), PSObjectHelper.GetAttribute(lastResult, "Scope")),
                });
            }
            return levels;
        }

        /// <summary>
        /// Sets suitable execution policy.
        /// </summary>
        /// <param name="powerShell">PowerShell instance whose runspace is configured.</param>
        public static void SetExecutionPolicy(PowerShell powerShell)
        {
            SetExecutionPolicy(powerShell.Runspace);
        }

        /// <summary>
        /// Sets suitable execution policy.
        /// </summary>
        /// <param name="runspace">Runspace to configure.</param>
        public static void SetExecutionPolicy(Runspace runspace)
        {
            ExecutionPolicyLevel minPolicy;
            // The query pipeline is disposed before any second pipeline is created on the same
            // runspace.
            using (var pipeline = runspace.CreatePipeline())
                minPolicy = GetMinPolicy(GetExecutionPolicyByLevel(pipeline));


            // Only the group-policy outcome is tested here, because GetMinPolicy ignores the
            // Process, CurrentUser and LocalMachine scopes. Other defined policies, such as
            // RemoteSigned or Unrestricted, leave the runspace unchanged.
            if (minPolicy.Policy == ExecutionPolicy.Restricted ||
                minPolicy.Policy == ExecutionPolicy.AllSigned)
            {
                throw new ExecutionPolicyValidationException(string.Format(
                    Ellavan.Common.Powershell.Properties.Resources.InvalidPolicyException,
                    minPolicy.Policy, minPolicy.Scope));
            }
            else if (minPolicy.Policy == ExecutionPolicy.Undefined)
            {
                // Undefined here means neither group-policy scope is set, so a Process-scope
                // Bypass applies to this runspace's process only and changes no persisted setting.
                using (var pipeline = runspace.CreatePipeline())
                {
                    var setPolicyCmd = new Command("Set-ExecutionPolicy -ExecutionPolicy Bypass -Scope Process ", isScript: true);
                    pipeline.Commands.Add(setPolicyCmd);
                    PowershellHelper.Invoke(pipeline);
                }
            }
        }

        /// <summary>
        /// Starts from Undefined/Process and lets a defined UserPolicy and then a defined
        /// MachinePolicy overwrite it, so MachinePolicy takes precedence. Example:
        /// UserPolicy=RemoteSigned with MachinePolicy=AllSigned gives AllSigned/MachinePolicy,
        /// which makes SetExecutionPolicy throw. If both are Undefined, the result is
        /// Undefined/Process. FirstOrDefault uses the first entry for each scope.
        /// </summary>
        private static ExecutionPolicyLevel GetMinPolicy(IEnumerable<ExecutionPolicyLevel> source)
        {
            var comparer = new ExecutionPolicyComparer();

            var minPolicy = new ExecutionPolicyLevel { Policy = ExecutionPolicy.Undefined, Scope = ExecutionPolicyScope.Process };

            var userPolicy = source.FirstOrDefault(x => x.Scope == ExecutionPolicyScope.UserPolicy);
            if (userPolicy != null)
                if (userPolicy.Policy != ExecutionPolicy.Undefined)
                {
                    minPolicy.Policy = userPolicy.Policy;
                    minPolicy.Scope = ExecutionPolicyScope.UserPolicy;
                }

            var machinePolicy = source.FirstOrDefault(x => x.Scope == ExecutionPolicyScope.MachinePolicy);
            if (machinePolicy != null && machinePolicy.Policy != ExecutionPolicy.Undefined)
            {
                minPolicy.Policy = machinePolicy.Policy;
                minPolicy.Scope = ExecutionPolicyScope.MachinePolicy;
            }

            return minPolicy;
        }
    }

    /// <summary>
    /// Orders scopes MachinePolicy, UserPolicy, Process, CurrentUser, LocalMachine by comparing
    /// their ranks 1 to 5. Compare returns a negative value when x ranks earlier, and a value
    /// missing from the table throws KeyNotFoundException.
    /// </summary>
    public class ExecutionPolicyScopeComparer : IComparer<ExecutionPolicyScope>
    {
        private static Dictionary<ExecutionPolicyScope, int> _order = new Dictionary<ExecutionPolicyScope, int>
        {
            { ExecutionPolicyScope.MachinePolicy, 1},
            { ExecutionPolicyScope.UserPolicy, 2},
            { ExecutionPolicyScope.Process, 3},
            { ExecutionPolicyScope.CurrentUser, 4},
            { ExecutionPolicyScope.LocalMachine, 5},
        };

        public int Compare(ExecutionPolicyScope x, ExecutionPolicyScope y)
        {
            return  _order[x].CompareTo(_order[y]);
        }
    }
}
