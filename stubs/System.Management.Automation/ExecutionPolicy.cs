// Stand-in for the Microsoft.PowerShell execution policy enums of System.Management.Automation, with
// PowerShell's own values (Default is the same value as Restricted).
namespace Microsoft.PowerShell
{
    public enum ExecutionPolicy
    {
        Unrestricted = 0,
        RemoteSigned = 1,
        AllSigned = 2,
        Restricted = 3,
        Default = 3,
        Bypass = 4,
        Undefined = 5
    }

    public enum ExecutionPolicyScope
    {
        Process = 0,
        CurrentUser = 1,
        LocalMachine = 2,
        UserPolicy = 3,
        MachinePolicy = 4
    }
}
