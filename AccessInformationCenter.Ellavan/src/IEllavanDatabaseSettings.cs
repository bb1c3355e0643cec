/*
 * Read-only, COM-visible view of connection settings that the integration returns from
 * GetDatabaseConnection.
 */
using System.Runtime.InteropServices;

namespace AccessInformationCenter.Ellavan
{
    [Guid("4442e6e9-484e-44ce-9b4c-91d88749d093")]
    [ComVisible(true)]
    public interface IEllavanDatabaseSettings
    {
        string HostName { get; }

        string InstanceName { get; }

        string DatabaseName { get; }

        int Port { get; }
    }
}
