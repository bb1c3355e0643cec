using System;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.Auditing.Workflow
{
    using AuditCore;

    /// <summary>
    /// Provides factory method for instantiating AuditCore compatible <see cref="AuditDataHandler{T}"/> instances.
    /// </summary>
    public static class AuditDataHandlerFactory
    {
        /// <summary>
        /// Upload limits are read from the audited system's configuration on every call, so
        /// configuration changes apply to new handlers.
        /// </summary>
        public static AuditDataHandler<IACNode> CreateAuditArchiveHandler(String handlerName, Session session)
        {
            return AuditUploadFactory.CreateDataHandler(handlerName, session, GetAuditArchiveUploadSettings(session.AuditSystem));
        }

        /// <summary>
        /// Same as above for audit data that the converter turns into nodes (102's and 114's
        /// realtime workflows).
        /// </summary>
        public static AuditDataHandler<T> CreateAuditArchiveHandler<T>(String handlerName, Session session, IAuditDataToNodeConverter<T> converter)
        {
            return AuditUploadFactory.CreateDataHandler(handlerName, converter, session, GetAuditArchiveUploadSettings(session.AuditSystem));
        }

        /// <summary>
        /// Gets the audit archive upload settings.
        /// </summary>
        /// <returns>Audit archive upload settings.</returns>
        private static AuditArchiveUploadSettings GetAuditArchiveUploadSettings(Guid auditSystemGuid)
        {
            // Retry count, delay and delay multiplier for archive copies, plus records per bulk,
            // all come from this loader.
            var confLoader = new MetaConfigurationLoader(ConfigServerFactory.GetInstance(), auditSystemGuid);

            var settings = new AuditArchiveUploadSettings
            {
                TimeoutSettings =
                {
                    AuditCoreCopyRetryCount = confLoader.AuditCoreCopyRetryCount,
                    AuditCoreCopyRetryDelayMilliseconds = confLoader.AuditCoreCopyRetryDelayMilliseconds,
                    AuditCoreCopyRetryDelayMultiplier = confLoader.AuditCoreCopyRetryDelayMultiplier
                },
                BatchSize = confLoader.ActivityRecordUploadBatchSize
            };
            return settings;
        }
    }
}
