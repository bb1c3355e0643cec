/*
 * Contract that makes a logger from archive settings, scope settings and an internal logger.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common
{
    public interface IServiceRecordsLoggerFactory
    {
        ILogger GetLoger(AuditArchiveSettings auditArchive, ScopeCommonSettings itemSettings, ILogger internalLogger);
    }
}
