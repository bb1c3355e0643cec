// Written from their callers (171 StoreEventsTask, SynchronizationTaskHelper): the collect of one kind of
// SharePoint events of the audited site collections. GetFilters makes one filter per audited site
// collection of the instance's audit-item tree, from the time of the last event read; StoreEvents reads
// the events of a filter from the SharePoint-side data service, hands them on (the event processor, the
// security or view event writer), and moves the site collection's last event time on, which the caller
// then stores with the audit configuration.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    public abstract class EventStorageManager<TEvent, TCustomEvent, TFilter>
        where TEvent : class
        where TCustomEvent : CustomSharePointEvent
        where TFilter : AuditEventFilter
    {
        protected EventStorageManager(IManagedObjectConfiguration configuration, IDataSetWriter<LogEventInfo> healthLog, ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> dataServiceFactory, ICancellationToken cancellationToken)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            HealthLog = healthLog;
            DataServiceFactory = dataServiceFactory ?? throw new ArgumentNullException(nameof(dataServiceFactory));
            CancellationToken = cancellationToken ?? Ellavan.Common.Sit.Cancellation.CancellationToken.None;
        }

        protected IManagedObjectConfiguration Configuration { get; }
        protected IDataSetWriter<LogEventInfo> HealthLog { get; }
        protected ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> DataServiceFactory { get; }
        protected ICancellationToken CancellationToken { get; }

        /// <summary>Whether the instance collects this kind of events (its common settings).</summary>
        public abstract bool IsCollectEventEnabled();

        /// <summary>One filter per audited site collection, from the last event read.</summary>
        public HashSet<TFilter> GetFilters(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> dataServiceCreationPolicy)
        {
            var farm = Configuration.ExecuteWithLock(() => Configuration.AuditConfiguration.MonitoredConfiguration.Farm?.Clone());
            var result = new HashSet<TFilter>();
            if (farm == null)
                return result;
            foreach (var pair in farm.ToList().Sites.Where(_ => _.Value.IsAudited()))
                result.Add(CreateFilter(pair.Key, GetLastEventTime(pair.Value)));
            return result;
        }

        /// <summary>
        /// Reads and hands on the events of the filter; true in isConfigurationChanged when the last
        /// event time moved. Returns true once the filter's events are stored (171 StoreEventsTask
        /// folds it into its collected flag).
        /// </summary>
        public bool StoreEvents(TFilter filter, ref bool isConfigurationChanged)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            CancellationToken.ThrowIfCancellationRequested();
            List<TEvent> events;
            using (var dataService = DataServiceFactory.Create().Create())
                events = ReadEvents(dataService.Get(), filter).ToList();
            if (events.Count == 0)
                return true;
            WriteEvents(events);
            var last = events.Max(GetOccurred);
            isConfigurationChanged |= Configuration.ExecuteWithLock(() => SetLastEventTime(filter.SiteKey, last));
            return true;
        }

        protected abstract TFilter CreateFilter(SiteKey siteKey, DateTime startTime);

        protected abstract IEnumerable<TEvent> ReadEvents(ISharePointDataService dataService, TFilter filter);

        protected abstract void WriteEvents(IEnumerable<TEvent> events);

        protected abstract DateTime GetOccurred(TEvent sharePointEvent);

        private bool SetLastEventTime(SiteKey siteKey, DateTime last)
        {
            var site = Configuration.AuditConfiguration.MonitoredConfiguration.Farm?.ToList().Sites.TryGetValue(siteKey, null);
            if (site == null || GetLastEventTime(site) >= last)
                return false;
            SetLastEventTime(site, last);
            return true;
        }

        /// <summary>The last read event time of this kind of events; each kind keeps its own.</summary>
        protected abstract DateTime GetLastEventTime(SiteAuditItem site);

        protected abstract void SetLastEventTime(SiteAuditItem site, DateTime last);
    }

    /// <summary>The content events, handed to the event processor.</summary>
    public class AuditStorageManager : EventStorageManager<Event, CustomSharePointEvent, AuditEventFilter>
    {
        private readonly IEventProcessor<Event> eventProcessor;

        public AuditStorageManager(IManagedObjectConfiguration configuration, IEventProcessor<Event> eventProcessor, IDataSetWriter<LogEventInfo> healthLog, ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> dataServiceFactory, ICancellationToken cancellationToken)
            : base(configuration, healthLog, dataServiceFactory, cancellationToken)
        {
            this.eventProcessor = eventProcessor ?? throw new ArgumentNullException(nameof(eventProcessor));
        }

        public override bool IsCollectEventEnabled() => Configuration.ExecuteWithLock(() => Configuration.CommonConfiguration.AuditContentEvents);

        protected override AuditEventFilter CreateFilter(SiteKey siteKey, DateTime startTime) => new AuditEventFilter { SiteKey = siteKey, StartTime = startTime };

        protected override DateTime GetLastEventTime(SiteAuditItem site) => site.LastAuditEventTime;

        protected override void SetLastEventTime(SiteAuditItem site, DateTime last) => site.LastAuditEventTime = last;

        protected override IEnumerable<Event> ReadEvents(ISharePointDataService dataService, AuditEventFilter filter) => dataService.GetAuditEvents(filter)?.Events ?? Enumerable.Empty<Event>();

        protected override void WriteEvents(IEnumerable<Event> events)
        {
            foreach (var sharePointEvent in events)
                eventProcessor.ProcessEvent(sharePointEvent);
        }

        protected override DateTime GetOccurred(Event sharePointEvent) => sharePointEvent.Occurred;
    }

    /// <summary>The security events, written to the security event file.</summary>
    public class SecurityStorageManager : EventStorageManager<SecurityEvent, CustomSharePointEvent, SecurityEventFilter>
    {
        private readonly IDataSetWriter<SecurityEvent> writer;

        public SecurityStorageManager(IManagedObjectConfiguration configuration, ICacheDataManager cacheDataManager, IDataSetWriter<SecurityEvent> writer, IDataSetWriter<LogEventInfo> healthLog, ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> dataServiceFactory, ICancellationToken cancellationToken)
            : base(configuration, healthLog, dataServiceFactory, cancellationToken)
        {
            this.writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public override bool IsCollectEventEnabled() => Configuration.ExecuteWithLock(() => Configuration.CommonConfiguration.AuditSecurityEvents);

        protected override SecurityEventFilter CreateFilter(SiteKey siteKey, DateTime startTime) => new SecurityEventFilter { SiteKey = siteKey, StartTime = startTime };

        protected override DateTime GetLastEventTime(SiteAuditItem site) => site.LastSecurityEventTime;

        protected override void SetLastEventTime(SiteAuditItem site, DateTime last) => site.LastSecurityEventTime = last;

        protected override IEnumerable<SecurityEvent> ReadEvents(ISharePointDataService dataService, SecurityEventFilter filter) => dataService.GetSecurityEvents(filter)?.Events ?? Enumerable.Empty<SecurityEvent>();

        protected override void WriteEvents(IEnumerable<SecurityEvent> events)
        {
            foreach (var sharePointEvent in events)
                writer.AppendRecord(sharePointEvent);
            writer.Flush();
        }

        protected override DateTime GetOccurred(SecurityEvent sharePointEvent) => sharePointEvent.Occurred;
    }

    /// <summary>The view events, written to the view event file.</summary>
    public class ViewEventStorageManager : EventStorageManager<ViewEvent, CustomSharePointEvent, ViewEventFilter>
    {
        private readonly ISharePointEventWriter<ViewEvent, CustomSharePointEvent> writer;
        private readonly IDateTimeProvider dateTimeProvider;

        public ViewEventStorageManager(IManagedObjectConfiguration configuration, ISharePointEventWriter<ViewEvent, CustomSharePointEvent> writer, IDataSetWriter<LogEventInfo> healthLog, ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> dataServiceFactory, IDateTimeProvider dateTimeProvider, ICancellationToken cancellationToken)
            : base(configuration, healthLog, dataServiceFactory, cancellationToken)
        {
            this.writer = writer ?? throw new ArgumentNullException(nameof(writer));
            this.dateTimeProvider = dateTimeProvider ?? throw new ArgumentNullException(nameof(dateTimeProvider));
        }

        public override bool IsCollectEventEnabled() => Configuration.ExecuteWithLock(() => Configuration.CommonConfiguration.ViewConfiguration.Enabled);

        /// <summary>A site collection first read for views starts now (its older views are not collected).</summary>
        protected override ViewEventFilter CreateFilter(SiteKey siteKey, DateTime startTime) => new ViewEventFilter { SiteKey = siteKey, StartTime = startTime == DateTime.MinValue ? dateTimeProvider.Now : startTime };

        protected override DateTime GetLastEventTime(SiteAuditItem site) => site.LastViewEventTime;

        protected override void SetLastEventTime(SiteAuditItem site, DateTime last) => site.LastViewEventTime = last;

        protected override IEnumerable<ViewEvent> ReadEvents(ISharePointDataService dataService, ViewEventFilter filter) => dataService.GetViewEvents(filter)?.Events ?? Enumerable.Empty<ViewEvent>();

        protected override void WriteEvents(IEnumerable<ViewEvent> events)
        {
            foreach (var sharePointEvent in events)
                writer.EventWriter.AppendRecord(sharePointEvent);
            writer.EventWriter.Flush();
        }

        protected override DateTime GetOccurred(ViewEvent sharePointEvent) => sharePointEvent.Occurred;
    }
}
