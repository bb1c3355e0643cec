/*
 * Satisfies IHealthLogger with methods that discard every message, so calls to it have no effect
 * and nothing is logged.
 */
using Ellavan.Spa.Common.Database;
using Ellavan.Spa.Common.Sit.Deprecated.Common;

namespace Ellavan.Spa.Common.Sit.Deprecated.Adapter
{
    class HealthLoggerStub : IHealthLogger
    {
        public void LogCommonError(string msg)
        { }

        public void LogCommonWarning(string msg)
        {}

        public void LogContainerError(string msg, string identifier)
        {}

        public void LogContainerWarning(string msg, string identifier)
        {}
    }
}
