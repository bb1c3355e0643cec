/*
 * Contract with one method, Continue, returning whether the worker goes on.
 */
namespace Ellavan.ADA.AicIntegration
{
    public interface IWorkerController
    {
        bool Continue();
    }
}
