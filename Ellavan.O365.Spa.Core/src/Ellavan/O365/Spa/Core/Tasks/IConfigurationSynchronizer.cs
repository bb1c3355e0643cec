/*
 * Declares a single parameterless void step that synchronizes configuration.
 */
namespace Ellavan.O365.Spa.Core.Tasks
{
    public interface IConfigurationSynchronizer
    {
        void Synchronize();
    }
}
