/*
 * Declares a way for an object to hand out another interface of a requested reference type.
 */
namespace Ellavan.Common.DcLib.Ixdevo
{
    public interface ICustomInterface
    {
        T GetInterface<T>() where T : class;
    }
}
