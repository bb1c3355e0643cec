/*
 * Matches AD changes against event log entries read back over a fixed time window, with no admin
 * audit log pass. The base class Match asks this type for an event log manager and a handler. Both
 * null-returning overrides turn off the admin audit phase, so only event log entries are fed to
 * the backward handler.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.ADCollectorEvents;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common;
using Ellavan.Auditing.Services;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.DirSyncMatcher
{
    public class ChangeBackwardEventMatcher : ChangeEventMatcher
    {
        /// <summary>
        /// The time span passed to the log manager factory to bound which event log entries are
        /// read for matching.
        /// </summary>
        private readonly TimeSpan m_matchingInterval;
        public ChangeBackwardEventMatcher(CollectorSettings collectorSettings, ActiveDirectoryCommonSettings settings
            , AdCollectorSettings adCollectorSettings, Repository repository, ILogger logger
            , TimeSpan matchingInterval, IEventEntryHandlerFactory eventEntryHandlerFactory)
            : base(collectorSettings, settings, adCollectorSettings, repository, logger, eventEntryHandlerFactory)
        {
            m_matchingInterval = matchingInterval;
        }

        protected override IEventLogManager GetEventLogManager(List<ADChangeElem> changes)
        {
            ScopeCommonSettings scopeSettings = settings.ScopeSettings;
            // The true flag and m_matchingInterval are what set this apart from the forward
            // matcher's log manager.
            return new EventLogManagerFactory(scopeSettings, repository, true).CreateLogManager(changes, m_matchingInterval);
        }

        protected override IAdminAuditLoggingManager GetAdminAuditLogManager()
        {
            // Null makes the base Match skip the whole admin audit log phase.
            return null;
        }

        protected override IEventEntryHandler GetEventLogHandler(List<ADChangeElem> changes)
        {
            return EventEntryHandlerFactory.GetBackwardEventHandler(changes);
        }

        protected override IAuditLoggingEntryHandler GetAdminAuditLogHandler(List<ADChangeElem> changes)
        {
            // Never reached while GetAdminAuditLogManager returns null, because the base class
            // asks for this handler only when a manager exists.
            return null;
        }
    }
}
