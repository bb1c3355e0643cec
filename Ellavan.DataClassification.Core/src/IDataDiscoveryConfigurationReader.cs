/*
 * Contract with one method that returns a DataDiscoveryConfiguration without arguments.
 */
namespace Ellavan.DataClassification.Core
{
    public interface IDataDiscoveryConfigurationReader
    {
        DataDiscoveryConfiguration ReadConfiguration();
    }
}
