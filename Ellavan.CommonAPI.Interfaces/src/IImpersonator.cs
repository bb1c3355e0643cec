/*
 * Declares a pair of calls that start impersonation and undo it.
 */
namespace Ellavan.CommonAPI.Interfaces
{
    public interface IImpersonator
    {
        void Impersonate();
        
        void Undo();
    }
}
