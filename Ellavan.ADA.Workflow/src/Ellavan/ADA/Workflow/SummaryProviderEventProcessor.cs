/*
 * Runs the summary pass that hands event-log handlers and then audit-logging handlers to
 * processors taken from a factory. Each public method has two stages, each in its own try/catch,
 * so a failure in the event-entry stage is traced and logged as a service record but does not stop
 * the audit-logging stage. One overload takes a single pair of handlers and runs the injected
 * logon action first. The other gathers handlers from a list of change providers and can stop
 * between stages on cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Ellavan.Common.Services.Threading;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.Workflow
{
    public class SummaryProviderEventProcessor : IProviderEventProcessor
    {
        private readonly IEventProcessorsFactory eventProcessorsFactory;
        private readonly ILogger logger;
        private readonly string domainName;
        private readonly ICancellationToken cancellationToken;
        /// <summary>
        /// Only the single-handler overload of AddInformation calls this action, and it runs before
        /// either processor is requested from the factory.
        /// </summary>
        private readonly Action logonProcessor;

        // 015's Exchange collector hands no cancellation token.
        public SummaryProviderEventProcessor(IEventProcessorsFactory eventProcessorsFactory, ILogger logger, string domainName, Action logonProcessor)
            : this(eventProcessorsFactory, logger, domainName, logonProcessor, null)
        {
        }

        /// <summary>
        /// The four-argument constructor passes null here, so the cancellation check in the
        /// provider overload receives a null token.
        /// </summary>
        public SummaryProviderEventProcessor(IEventProcessorsFactory eventProcessorsFactory, ILogger logger, string domainName, Action logonProcessor, ICancellationToken cancellationToken)
        {
            this.eventProcessorsFactory = eventProcessorsFactory;
            this.logger = logger;
            this.domainName = domainName;
            this.cancellationToken = cancellationToken;
            this.logonProcessor = logonProcessor;
        }

        public void AddInformation(IEventEntryHandler eventHandler, IAuditLoggingEntryHandler aalHandler)
        {
            Trace.TraceInformation("SummaryProviderEventProcessor.ProcessEventEntries(eventHandler)");

            // AAL requres logon events to process "Success" eventlogs but AAL should be processed first to store interactive LogonSession's
            // so logon processing goes in between
            logonProcessor();

            // The logon action runs outside this try, so an exception it throws leaves the method
            // before either stage and is not logged here.
            try
            {
                IEventEntryProcessor eventProcessor = eventProcessorsFactory.GetEventEntryProcessor();
                // A factory that returns no processor makes the stage a silent no-op; only the
                // trace lines mark that it ran.
                if (eventProcessor != null)
                    eventProcessor.ProcessEventEntries(new List<IEventEntryHandler>() { eventHandler });
            }
            catch (Exception e)
            {
                Trace.TraceError("SummaryProviderEventProcessor.ProcessEventEntries(eventHandler) error: " + e.ToString());

                // The same record object is logged twice: first with the ADWS source, then with
                // its Source switched to EventLog, so both sources get the error.
                ServiceRecord record = new ServiceRecord(string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, e.Message), domainName, Status.Error, ChangeProviderType.ADWS.ToString());
                this.logger.LogRecord(record);
                record.Source = ChangeProviderType.EventLog.ToString();
                this.logger.LogRecord(record);
            }

            Trace.TraceInformation("SummaryProviderEventProcessor.ProcessEventEntries(eventHandler) done.");

            Trace.TraceInformation("SummaryProviderEventProcessor.ProcessAuditLoggingEntries(aalHandler)");

            // This stage runs whether or not the event-entry stage above threw, because each stage
            // catches its own exceptions.
            try
            {
                IAuditLoggingEntryProcessor eventProcessor = eventProcessorsFactory.GetAuditLoggingEntryProcessor();
                if (eventProcessor != null)
                    eventProcessor.ProcessAuditLoggingEntries(new List<IAuditLoggingEntryHandler>() { aalHandler });
            }
            catch (Exception e)
            {
                Trace.TraceError("SummaryProviderEventProcessor.ProcessAuditLoggingEntries(aalHandler) error: " + e.ToString());
                // Audit-logging failures are logged only under the EventLog source, unlike
                // event-entry failures.
                this.logger.LogRecord(new ServiceRecord(string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, e.Message), domainName, Status.Error, ChangeProviderType.EventLog.ToString()));
            }

            Trace.TraceInformation("SummaryProviderEventProcessor.ProcessAuditLoggingEntries(aalHandler) done.");
        }

        public void AddInformation(List<IChangeProvider> providers)
        {
            Trace.TraceInformation("SummaryProviderEventProcessor.ProcessEventEntries(List<IChangeProvider> providers)");

            try
            {
                // Providers that do not implement IEventEntryHandlerProvider are skipped. If none
                // match, the processor gets an empty list, and a null list makes OfType throw
                // inside this try.
                IEventEntryProcessor eventProcessor = eventProcessorsFactory.GetEventEntryProcessor();
                if (eventProcessor != null)
                    eventProcessor.ProcessEventEntries(providers.OfType<IEventEntryHandlerProvider>().Select(e => e.GetEventHandler()).ToList());
            }
            catch (Exception e)
            {
                Trace.TraceError("SummaryProviderEventProcessor.ProcessEventEntries(List<IChangeProvider> providers) error: " + e.ToString());

                ServiceRecord record = new ServiceRecord(string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, e.Message), domainName, Status.Error, ChangeProviderType.ADWS.ToString());
                this.logger.LogRecord(record);
                record.Source = ChangeProviderType.EventLog.ToString();
                this.logger.LogRecord(record);
            }

            Trace.TraceInformation("SummaryProviderEventProcessor.ProcessEventEntries(List<IChangeProvider> providers) done.");

            // Cancellation is checked only here, after the event stage and before the audit stage;
            // nothing interrupts a stage that is already running.
            if (CancellationToken.Canceled(cancellationToken))
                return;
            
            Trace.TraceInformation("SummaryProviderEventProcessor.ProcessAuditLoggingEntries(List<IChangeProvider> providers)");

            try
            {
                // The same provider list is filtered again by a different interface, so one
                // provider can contribute a handler to both stages.
                IAuditLoggingEntryProcessor eventProcessor = eventProcessorsFactory.GetAuditLoggingEntryProcessor();
                if (eventProcessor != null)
                    eventProcessor.ProcessAuditLoggingEntries(providers.OfType<IAuditLoggingEntryHandlerProvider>().Select
                        (e => e.GetAuditLoggingEventHandler()).ToList());
            }
            catch (Exception e)
            {
                Trace.TraceError("SummaryProviderEventProcessor.ProcessAuditLoggingEntries(List<IChangeProvider> providers) error: " + e.ToString());
                this.logger.LogRecord(new ServiceRecord(string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, e.Message), domainName, Status.Error, ChangeProviderType.EventLog.ToString()));
            }

            Trace.TraceInformation("SummaryProviderEventProcessor.ProcessAuditLoggingEntries(List<IChangeProvider> providers) done.");
        }
    }
}
