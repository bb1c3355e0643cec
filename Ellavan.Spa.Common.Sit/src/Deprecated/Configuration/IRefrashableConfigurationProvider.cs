/*
 * Extends the configuration provider with a Refresh method that callers can invoke on demand.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration
{
    public interface IRefrashableConfigurationProvider :  IConfigurationProvider
    {
        void Refresh();
    }
}
