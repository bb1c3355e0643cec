/*
 * Declares a typed configuration store with a non-throwing TryRead, a direct Read, and Write.
 */
namespace Ellavan.DataClassification
{
    public interface IDdcConfigurationProvider<TConfigurationType> where TConfigurationType : class
    {
        bool TryRead(out TConfigurationType configuration);
        TConfigurationType Read();
        void Write(TConfigurationType dcs);
    }
}
