/*
 * Turns captured SQL trace events into audit activity records for one monitored object. A caller
 * first runs Configure to supply the filter, buffer, server and item context. ProcessEvent then
 * screens each event through the subclass check and the optional filter, and hands it to the
 * buffer. It returns records only when the buffer releases a finished older set, and
 * GetBufferedEvents drains what is still in the current set. Each released event and its merge
 * count go to the subclass BuildChange, wrapped so that a failing build is logged and skipped,
 * while the protected helpers supply the shared record details.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.Common.Logger.Client;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.Event.Filters;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors
{
    using Trace = System.Diagnostics.Trace;

    /// <summary>
    /// Subclasses decide which trace events they accept, how the trace is set up and how one event
    /// becomes a record; this base class owns the filtering order, buffering and conversion.
    /// </summary>
    public abstract class EventProcessor :
        IEventProcessor
    {
        /// <summary>
        /// Fixed identifier handed to every built record through CollectorGuid.
        /// </summary>
        private readonly Guid _collectorGuid = new Guid("{9B758F00-07F2-46BC-8607-0C5C6D6DF974}");
        private TraceInitInfo _initInfo;

        private bool _enabled;

        public abstract EventType EventType { get; }

        private Guid _moGuid;
        private IServer _server;
        private string _moName;
        private IItemInfo _itemInfo;

        private IEventFilter _eventFilter;
        private IEventBuffer _buffer;
        private int _mergeInterval;

        public TraceInitInfo InitInfo
        {
            // Built on first read and cached; GetInitInfo runs again only if it returned null.
            get { return _initInfo ?? (_initInfo = GetInitInfo()); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        protected abstract TraceInitInfo GetInitInfo();
        protected abstract bool ReadEventFilter(SqlEvent sqlEvent);

        protected abstract IReadOnlyActivityRecord BuildChange(SqlEvent sqlEvent, int count, string where, string auditItemValue, string auditItemType);

        /// <summary>
        /// Returns true only when this event completed an earlier set. The current event stays
        /// buffered, so a true result reports older events, not this one. Configure must have run
        /// first, since _buffer is used without a check.
        /// </summary>
        public bool ProcessEvent(SqlEvent sqlEvent, TracePosition tracePosition, out ActivityInfo activityInfo)
        {
            activityInfo = null;
            if (sqlEvent == null)
                return false;

            // The subclass check runs before the configured filter, so events the processor cannot
            // handle never reach that filter.
            if (!ReadEventFilter(sqlEvent))
                return false;
            
            if (!ApplyFilter(sqlEvent))
                return false;

            // The tag is set before buffering, so the stored event already carries it.
            sqlEvent.OperationTag = GetEventOperationTag(sqlEvent);

            _buffer.AddEvent(sqlEvent, tracePosition);

            IEventSet set;
            // False here is the usual case: events keep landing in the same window until one
            // crosses into a new window.
            if (!_buffer.GetOldBufferedEvents(out set))
                return false;

            activityInfo = ToActivityInfo(set);

            return true;
        }

        public bool GetBufferedEvents(out ActivityInfo activityInfo)
        {
            activityInfo = null;

            IEventSet set;
            // Reads the current set without removing it; only the old set is reset when read.
            if (!_buffer.GetCurrentBufferdEvents(out set))
                return false;

            activityInfo = ToActivityInfo(set);
            return true;
        }

        /// <summary>
        /// A zero mergeInterval turns off the count note that CreateCountDetail adds.
        /// </summary>
        public void Configure(
            Guid moGuid,
            IEventFilter eventFilter, IEventBuffer eventBuffer,
            IServer server, string moName, IItemInfo itemInfo, int mergeInterval)
        {
            _eventFilter = eventFilter;
            _buffer = eventBuffer;
            _mergeInterval = mergeInterval;

            SetMoGuid(moGuid);
            SetServer(server);
            SetMoName(moName);
            SetItemInfo(itemInfo);
        }

        protected Guid CollectorGuid
        {
            get { return _collectorGuid; }
        }

        protected Guid MoGuid
        {
            get { return _moGuid; }
        }

        private void SetMoGuid(Guid moGuid)
        {
            _moGuid = moGuid;
        }

        protected IServer Server
        {
            get { return _server; }
        }

        private void SetServer(IServer server)
        {
            _server = server;
        }

        protected string MoName
        {
            get { return _moName; }
        }

        private void SetMoName(string moName)
        {
            _moName = moName;
        }

        protected IItemInfo ItemInfo
        {
            get { return _itemInfo; }
        }

        private void SetItemInfo(IItemInfo itemInfo)
        {
            _itemInfo = itemInfo;
        }

        protected virtual string GetEventOperationTag(SqlEvent ev)
        {
            return null;
        }

        private ActivityInfo ToActivityInfo(IEventSet set)
        {
            // Each entry pairs an event with how many equal events were merged into it. The query
            // is deferred, so records are built when it is enumerated, and failed builds come back
            // null and are dropped.
            var activities =
                from x in set.GetEvents()
                let activity = BuildChange(x)
                where activity != null
                select activity;

            return new ActivityInfo(activities, set.Position);
        }

        private IReadOnlyActivityRecord TryBuildChange(SqlEvent sqlEvent, int count, string where, string auditItemValue, string auditItemType)
        {
            try
            {
                return BuildChange(sqlEvent, count, where, auditItemValue, auditItemType);
            }
            catch (Exception ex)
            {
                // The failure is traced with the event type and sequence number, and only this
                // event yields no record instead of the whole set failing.
                var message = Resources.Traces.ERR_BUILD_EVENT.F(EventType, sqlEvent?.EventSequence, ex);
                Trace.TraceWarning(message);
                return null;
            }
        }

        protected virtual string GetObjectPath(SqlEvent sqlEvent)
        {
            string dbName = sqlEvent.DatabaseName;
            if (string.IsNullOrEmpty(dbName))
                dbName = Resources.Traces.LB_DB + Resources.Traces.LB_ID.F(sqlEvent.DatabaseID.ToString());

            return Resources.Traces.LB_OBJECT + dbName;
        }

        protected IEnumerable<NetworkInfo> GetNetworkInfo(SqlEvent sqlEvent)
        {
            // Host names are lower-cased, so differing case gives one value; a missing host
            // becomes the unknown label.
            string host = sqlEvent.HostName == null ? Resources.Traces.LB_UNKNOWN : sqlEvent.HostName.ToLower();
            return new[]
            {
                new NetworkInfo {Workstation = host}
            };
        }

        protected IEnumerable<T> GetDetails<T>(params T[] args)
        {
            // Returns empty only when every argument is null; if at least one is set, the array
            // comes back as is, nulls included.
            if (args == null || !args.Any(x => x != null))
                return Enumerable.Empty<T>();

            return args;
        }

        protected PropertyNameValue CreateCountDetail(int count)
        {
            // A single event, or buffering with no merge interval, gets no count note.
            if (count < 2 || _mergeInterval == 0)
                return null;

            var detail = new PropertyNameValue { Name = Resources.Traces.LB_COMMENT, InternalName = Resources.Traces.LB_COMMENT };

            detail.Value = CountStr(count, _mergeInterval);

            return detail;
        }

        protected PropertyNameValue CreateOperationDetail(string operation)
        {
            if (string.IsNullOrEmpty(operation))
                return null;

            var detail = new PropertyNameValue {Name = Resources.Traces.LB_OPERATION, InternalName = Resources.Traces.LB_OPERATION};

            detail.Value = operation;

            return detail;
        }

        protected PropertyNameValue CretateAgNameDetail()
        {
            if (ItemInfo.ItemType != ItemType.AvailabilityGroup)
                return null;

            var detail = new PropertyNameValue { Name = Resources.Traces.LB_AGNAME, InternalName = Resources.Traces.LB_AGNAME };
            detail.Value = ItemInfo.AgName;

            return detail;
        }

        private String CountStr(int count, int mergeInterval)
        {
            string intervalStr;
            // Example: 500 uses the S_MS form, 1500 gives 1 in S_SEC, and 90000 gives 1 in S_MIN,
            // since integer division drops the remainder.
            if (mergeInterval < 1000)
                intervalStr = Resources.Traces.S_MS.F(mergeInterval);
            else if (mergeInterval < (1000 * 60))
                intervalStr = Resources.Traces.S_SEC.F(mergeInterval / 1000);
            else
                intervalStr = Resources.Traces.S_MIN.F(mergeInterval / (1000 * 60));

            return Resources.Traces.S_NUM_INT.F(count, intervalStr);
        }

        protected PropertyNameValue CreateAppNameDetail(SqlEvent sqlEvent)
        {
            var appName = sqlEvent.ApplicationName;
            if (appName==null)
                appName=string.Empty;
            var detail = new PropertyNameValue {Name = Resources.Traces.LB_APPLICATION_NAME, InternalName = Resources.Traces.LB_APPLICATION_NAME};
            detail.Value = appName;

            return detail;
        }

        protected PropertyErrorCauseMessage CreateErrorDetail(SqlEvent sqlEvent)
        {
            // Only an event with both Error and State at zero yields no detail.
            if ((sqlEvent.Error == 0) && (sqlEvent.State == 0))
                return null;

            var detail = new PropertyErrorCauseMessage();
            detail.ErrorId = Ellavan.SQLA.Common.Resources.GetString("MMC_MSG_CODE").F(sqlEvent.Error, sqlEvent.State);

            return detail;
        }

        private bool ApplyFilter(SqlEvent sqlEvent)
        {
            if (_eventFilter != null)
                return _eventFilter.FilterEvent(sqlEvent);

            return true;
        }

        private IReadOnlyActivityRecord BuildChange(KeyValuePair<SqlEvent, int> x)
        {
            var sqlEvent = x.Key;
            int count = x.Value;

            // Every record gets the configured server name as its where value, along with the
            // item's name and type description.
            string server = Server.Name;
            var change = TryBuildChange(sqlEvent, count, server, ItemInfo.Name, ItemInfo.ItemTypeDescription);
            return change;
        }
    }
}
