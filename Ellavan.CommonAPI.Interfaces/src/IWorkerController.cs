/*
 * Declares a single boolean check that tells a worker whether to continue.
 */
namespace Ellavan.CommonAPI.Interfaces
{
    public interface IWorkerController
    {
        bool Continue();
    }
}
