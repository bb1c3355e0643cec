/*
 * Worker controller whose Continue check always returns true.
 */
using Ellavan.Auditing.Services.Utilities;

namespace Ellavan.ADA.AicIntegration
{
    class AicUploaderWorkerController : IWorkerController
    {
        public bool Continue()
        {
            return true;
        }
    }
}
