/*
 * Contract that processes one AD object.
 */
namespace Ellavan.ADA.Common
{
    public interface IADObjectHandler
    {
        void Process(ADObject confObject);
    }
}
