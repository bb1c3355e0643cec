using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// Provides logger to the full collection scope item.
    /// It's need since we do not have interface like IScopeSettingsWrapper
    /// need to create LegacyLogger due to full collection subtasks having nothing to do with WorkPlans.
    /// </summary>
    public class FullCollectionScopeItemLoggerFactory : IScopeItemLoggerFactory
    {
        private readonly ILogger _internalLogger;
        private readonly ActiveDirectoryCommonSettings _settings;

        public FullCollectionScopeItemLoggerFactory(ILogger internalLogger, ActiveDirectoryCommonSettings settings)
        {
            _internalLogger = internalLogger;
            _settings = settings;
        }

        public ILogger GetLoger()
        {
            // The log lives under the scope's settings folder, built from the archive path plus
            // scope name and id, then the real-time and real-time-changes subfolders.
            LegacyLoggerManager ans = new LegacyLoggerManager(
                RepositoryHelper.ConstructSettingsPath(RepositoryHelper.ConstructStaPath(_settings.CommonSettings.AuditArchive), _settings.ScopeSettings.Name, _settings.ScopeSettings.Id)
                        .GetDirectoryName(UntranslatableRes.RealTimeDirectoryName).GetDirectoryName(
                            UntranslatableRes.RealTimeChangesDirectoryName),
                UntranslatableRes.ServiceMessagesLogFileName);

            // Each call builds a new legacy logger manager; records go to both the file logger and
            // the internal logger.
            return new Ellavan.Auditing.Services.EllavanLogging.CompositeLoger(ans.GetLogger(), _internalLogger);
        }
    }
}
