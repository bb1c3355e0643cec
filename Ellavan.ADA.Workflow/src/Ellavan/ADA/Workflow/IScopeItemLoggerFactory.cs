/*
 * Declares a factory that returns a logger.
 */
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Workflow
{
    public interface IScopeItemLoggerFactory
    {
        ILogger GetLoger();
    }
}
