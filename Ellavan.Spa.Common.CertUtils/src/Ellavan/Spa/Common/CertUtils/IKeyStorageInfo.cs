/*
 * Describes where a key lives: provider, provider type, container and scope.
 */
namespace Ellavan.Spa.Common.CertUtils
{
    public interface IKeyStorageInfo
    {
        bool UseMachineStore { get; }

        string ContainerName { get; }

        string KeyStorageProviderName { get; }

        int KeyStorageProviderType { get; }
    }
}
