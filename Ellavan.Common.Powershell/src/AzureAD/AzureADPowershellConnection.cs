/*
 * Factory for AzureAD connections. Each Create builds a new credential runspace, wraps it in a
 * PowershellConnection and then in an AzureADConnection. The connection is returned unopened, so
 * callers must call Open.
 */
namespace Ellavan.Common.Powershell.AzureAD;

public static class AzureADPowershellConnection
{
    public static IPowershellConnection Create(string username, string password)
    {
        // Default options give three connection attempts, no callbacks and no command tracing.
        return new AzureADConnection(new PowershellConnection(GetRunspace(username, password)), new AzureADConnectionOptions(), new AzureADCommandOptions());
    }

    public static IPowershellConnection Create(string username, string password, AzureADConnectionOptions connectionOptions, AzureADCommandOptions commandOptions)
    {
        return new AzureADConnection(new PowershellConnection(GetRunspace(username, password)), connectionOptions, commandOptions);
    }

    private static IPowershellRunspace GetRunspace(string username, string password)
    {
        return new AzureADPowershellRunspace(username, password);
    }

    /// <summary>
    /// Passes the check straight to the runspace class; the flag selects the extended module.
    /// </summary>
    public static bool IsMsOnlineModuleInstalled(bool bExtendedModule = false)
    {
        return AzureADPowershellRunspace.IsMsOnlineModuleInstalled(bExtendedModule);
    }
}
