/*
 * Wraps an action that returns a T and is run through PerformAction.
 */
namespace Ellavan.ADA.Common.Threading
{
    public interface IThreadRunable<T>
    {
        T PerformAction();
    }
}
