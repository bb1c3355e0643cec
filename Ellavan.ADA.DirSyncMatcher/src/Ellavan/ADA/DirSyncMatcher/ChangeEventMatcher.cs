/*
 * Runs a template-method matching pass for a list of AD changes. Match first gets an event log
 * manager from the subclass and feeds every entry it yields to the subclass's handler. Then it
 * does the same with an admin audit log manager and its handler. Each phase sits in its own try
 * block, so a failure in the event log phase still lets the audit phase run. Any exception is
 * traced and written to the logger as a Failure service record for the scope. The same list
 * instance passed in is returned, and the handlers get that list from the factory methods.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.ADCollectorEvents;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.EventAnalysis;
using static Ellavan.ADA.Common.Exchange2010.AALResult;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common.Settings;
using System.Diagnostics;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.DirSyncMatcher
{
    public abstract class ChangeEventMatcher : IChangeEventMatcher
    {
        protected readonly ActiveDirectoryCommonSettings settings;
        protected readonly CollectorSettings collectorSettings;
        protected readonly AdCollectorSettings adCollectorSettings;
        protected readonly Repository repository;
        private readonly ILogger m_logger;
        private IEventEntryHandlerFactory m_eventEntryHandlerFactory;

        /// <summary>
        /// Returning null skips the event log phase entirely.
        /// </summary>
        protected abstract IEventLogManager GetEventLogManager(List<ADChangeElem> changes);

        /// <summary>
        /// Returning null skips the admin audit log phase entirely, and the handler factory method
        /// for it is then never called.
        /// </summary>
        protected abstract IAdminAuditLoggingManager GetAdminAuditLogManager();

        /// <summary>
        /// May return null, in which case entries are still enumerated but nothing processes them.
        /// </summary>
        protected abstract IEventEntryHandler GetEventLogHandler(List<ADChangeElem> changes);

        protected abstract IAuditLoggingEntryHandler GetAdminAuditLogHandler(List<ADChangeElem> changes);

        protected ChangeEventMatcher(CollectorSettings collectorSettings, ActiveDirectoryCommonSettings settings, AdCollectorSettings adCollectorSettings, Repository repository, ILogger logger, IEventEntryHandlerFactory eventEntryHandlerFactory)
        {
            this.settings = settings;
            this.collectorSettings = collectorSettings;
            this.adCollectorSettings = adCollectorSettings;
            this.repository = repository;
            m_logger = logger;
            EventEntryHandlerFactory = eventEntryHandlerFactory;
        }

        protected IEventEntryHandlerFactory EventEntryHandlerFactory
        {
            get
            {
                return m_eventEntryHandlerFactory;
            }
            set
            {
                m_eventEntryHandlerFactory = value;
            }
        }
        /// <summary>
        /// The list is passed to each factory method and returned as is, so callers see any changes
        /// the handlers made to its elements or contents.
        /// </summary>
        public List<ADChangeElem> Match(List<ADChangeElem> changes)
        {
            Trace.TraceInformation("Start Search event for each change in forest.");

            IEventLogManager eventLogMngr;
            try
            {
                // The manager is created inside the try, so an exception while building it is
                // handled the same way as one during enumeration.
                eventLogMngr = GetEventLogManager(changes);
                if (eventLogMngr != null)
                {
                    IEventEntryHandler handler = GetEventLogHandler(changes);

                    foreach (ELEntry e in eventLogMngr.GetEntries())
                    {
                        // The null check sits inside the loop, so GetEntries is fully enumerated
                        // even when there is no handler.
                        if (handler != null)
                        {
                            handler.ProcessEvent(e);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Partially processed entries stay as they are. The exception ends only this
                // phase, and control moves on to the admin audit log block.
                HandleError(ex, string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, ex.Message));
            }

            // Kept separate from the first try so an event log failure does not stop admin audit
            // matching.
            try
            {
                IAdminAuditLoggingManager adminAuditLogMngr = GetAdminAuditLogManager();
                if (adminAuditLogMngr != null)
                {
                    IAuditLoggingEntryHandler adminAuditLogHandler = GetAdminAuditLogHandler(changes);
                    foreach (_Event e in adminAuditLogMngr.GetEntries())
                    {
                        if (adminAuditLogHandler != null)
                        {
                            adminAuditLogHandler.ProcessEvent(e);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, ex.Message));
            }

            Trace.TraceInformation("Change and event matching finished.");

            return changes;
        }

        /// <summary>
        /// Both phases share this handler, so the trace text mentions Windows event logs even for
        /// admin audit log failures. The logged record uses the scope name from settings.
        /// </summary>
        private void HandleError(Exception actualException, string description)
        {
            Trace.TraceError("Failed to get Windows event logs. This may cause some changes to be reported without audit file details available. Check the error details and fix it correspondiently. " + actualException);

            m_logger.LogRecord(
                new ServiceRecord(
                    description, settings.ScopeSettings.Name,
                    Status.Failure, ChangeProviderType.ADCR.ToString()));
        }
    }
}
