/*
 * Matches AD changes against saved event files and the admin audit log, and enables both phases of
 * the base Match. Event log entries come from a configuration-based manager over the repository
 * directory and the last saved event files, wrapped in a user filter for the scope. Admin audit
 * entries come from a configuration-based manager and go to an AuditLogEventHandler built over the
 * same change list.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ADCollectorEvents;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.DirSyncMatcher
{
    public class ChangeForwardEventMatcher : ChangeEventMatcher
    {
        public ChangeForwardEventMatcher(CollectorSettings collectorSettings, ActiveDirectoryCommonSettings settings
            , AdCollectorSettings adCollectorSettings, Repository repository, ILogger logger
            , IEventEntryHandlerFactory eventEntryHandlerFactory)
            : base(collectorSettings, settings, adCollectorSettings, repository, logger, eventEntryHandlerFactory)
        {
        }

        protected override IEventLogManager GetEventLogManager(List<ADChangeElem> changes)
        {
            // The inner manager reads the files listed in collectorSettings.LastSavedAdevtFiles
            // under repository.BaseDirectory. The outer EventLogUserFilter wraps it for the scope
            // name, so the changes argument is not used here.
            var userFilterEventsMngr = new EventLogUserFilter(settings.ScopeSettings.Name, new ConfigurationBasedEventLogManager(settings.ScopeSettings.Name, repository.BaseDirectory, collectorSettings.LastSavedAdevtFiles));
            return userFilterEventsMngr;
        }

        protected override IAdminAuditLoggingManager GetAdminAuditLogManager()
        {
            // A non-null manager makes the base class run the admin audit phase and then call
            // GetAdminAuditLogHandler.
            return new ConfigurationBasedAdminAuditLoggingManager(settings, collectorSettings);
        }

        protected override IEventEntryHandler GetEventLogHandler(List<ADChangeElem> changes)
        {
            return EventEntryHandlerFactory.GetForwardEventHandler(changes);
        }

        protected override IAuditLoggingEntryHandler GetAdminAuditLogHandler(List<ADChangeElem> changes)
        {
            // The handler gets the same list that Match returns, tied to the current scope name.
            return new AuditLogEventHandler(settings.ScopeSettings.Name, changes);
        }
    }
}
