/*
 * Exposes a single lookup that returns a named property's raw value as a string.
 */
namespace UAVR
{
    public interface IServerEngineConfigurationProvider
    {
        string GetRawData(string propertyName);
    }
}
