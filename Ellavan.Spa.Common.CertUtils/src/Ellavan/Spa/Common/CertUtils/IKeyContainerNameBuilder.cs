/*
 * Single-method contract that returns a key container name string.
 */
namespace Ellavan.Spa.Common.CertUtils
{
    public interface IKeyContainerNameBuilder
    {
        string Build();
    }
}
