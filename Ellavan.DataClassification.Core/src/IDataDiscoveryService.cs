/*
 * Contract with parameterless Start and Stop methods, both returning nothing.
 */
namespace Ellavan.DataClassification.Core
{
    public interface IDataDiscoveryService
    {
        void Start();

        void Stop();
    }
}
