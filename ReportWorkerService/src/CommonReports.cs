// Part of EllaVan.CommonReports, missing from the tree; written from its callers in this part
// (RequestProcessor, SubscriptionDataReader, CommandMapper, ActionEventLogger), with only the
// members they use. The report engine's rendering is not in the tree: a report run here takes
// the subscription's window from the command, runs it through the subscription reader and
// answers with the data interval it covers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.CommonReports
{
    public sealed class SubscriptionDateTimeInterval
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }

    public sealed class SubscriptionModel
    {
        public Guid Id { get; set; }
        public SubscriptionDateTimeInterval DateTimeRange { get; set; }
    }

    /// <summary>The subscriptions the worker has run, in order.</summary>
    public sealed class SubscriptionsRoot
    {
        public List<SubscriptionModel> Subscriptions { get; } = new List<SubscriptionModel>();
    }

    public interface ISubscriptionDataReader
    {
        SubscriptionDateTimeInterval ReadDataInterval(SubscriptionModel sub);
        bool RunLosted(SubscriptionModel sub);
        bool Enabled(SubscriptionModel sub);
        void Update(SubscriptionsRoot subscriptions, SubscriptionModel sub, DateTime nextDate);
        bool SendErrorsByEmail { get; }
    }

    public interface IReportService
    {
        void Start();
        void Stop();
        /// <summary>Runs the subscription for the window; null when the reader skips it.</summary>
        SubscriptionDateTimeInterval Run(TimedRecord window);
    }

    internal sealed class ReportService : IReportService
    {
        private readonly ISubscriptionDataReader reader = new SubscriptionDataReader();
        private readonly IEventLogger log = new ActionEventLogger((message, e) => Trace.TraceError(message));
        private SubscriptionsRoot subscriptions;

        public void Start()
        {
            subscriptions = new SubscriptionsRoot();
        }

        /// <summary>Ends the run that Start began: the subscriptions run since are let go, and a
        /// run before the next Start fails as one before the first Start does.</summary>
        public void Stop()
        {
            subscriptions = null;
        }

        public SubscriptionDateTimeInterval Run(TimedRecord window)
        {
            var sub = new SubscriptionModel
            {
                Id = window.GetRecordId(),
                DateTimeRange = new SubscriptionDateTimeInterval { From = window.GetValidFrom(), To = window.GetValidUntil() },
            };
            try
            {
                if (!reader.Enabled(sub) || !reader.RunLosted(sub))
                    return null;
                var interval = reader.ReadDataInterval(sub);
                lock (subscriptions)
                    subscriptions.Subscriptions.Add(sub);
                reader.Update(subscriptions, sub, interval.To);
                return interval;
            }
            catch (Exception e)
            {
                log.LogError("Report for subscription {0} failed: {1}", sub.Id, e.Message);
                throw;
            }
        }
    }
}
