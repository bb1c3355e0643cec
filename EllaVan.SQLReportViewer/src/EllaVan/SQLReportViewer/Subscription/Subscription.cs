/*
 * A data object for one report subscription. It holds the report, its recipients, its parameter
 * values, the output extension, the schedule, and the send-if-empty and enabled flags. The wizard
 * pages fill its fields. Two subscriptions count as the same when their Id values match, whatever
 * their other fields hold.
 */
using System;
using System.Collections.Generic;
using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib.Controls.Scheduler;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class Subscription
    {
        private Guid _id;

        private Report _report;
        /// <summary>
        /// Starts as an empty list, so StepTwo can Clear and AddRange on it without creating one.
        /// </summary>
        private List<MailAddress> _mailAddresses = new List<MailAddress>();
        private ReportParametersSet _parameters;
        private AvailableReportExtension _extension;
        private ScheduleInfo _scheduleInfo;
        /// <summary>
        /// StepThree stores here the hash code of the extension list that was offered when the
        /// subscription was edited.
        /// </summary>
        private string _extensionListId;
        private bool _sendIfEmpty;
        /// <summary>
        /// New subscriptions start enabled, and StepThree sets this to true again on Next.
        /// </summary>
        private bool _enabled = true;
        private string _name;
        private string _description;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public Report Report
        {
            get { return _report; }
            set { _report = value; }
        }

        public List<MailAddress> MailAddresses
        {
            get { return _mailAddresses; }
            set { _mailAddresses = value; }
        }

        public ReportParametersSet ReportParameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        public string ExtensionListId
        {
            get { return _extensionListId; }
            set { _extensionListId = value; }
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public AvailableReportExtension Extension
        {
            get { return _extension; }
            set { _extension = value; }
        }

        public ScheduleInfo ScheduleInfo
        {
            get { return _scheduleInfo; }
            set { _scheduleInfo = value; }
        }

        public bool SendIfEmpty
        {
            get { return _sendIfEmpty; }
            set { _sendIfEmpty = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Equality uses only Id. For example, two subscriptions never given an Id both hold
        /// Guid.Empty and so compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var subscription = obj as Subscription;
            if(null == subscription)
                return false;

            return subscription.Id == this.Id;
        }

        /// <summary>
        /// The hash comes from Id alone, matching Equals, so lookups in hash-based collections
        /// agree with equality.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Fills a localized template with six values in order: the schedule description, the
        /// current UTC time, the last run, the start date and time combined, the RunLosted result
        /// and the next run. Every time is converted to UTC. ScheduleInfo must be set, or this
        /// throws.
        /// </summary>
        public string SubscriptionScheduleInfo()
        {
            return string.Format(
                LocalizedStrings.GetLocalizedText05(),
                    ScheduleInfo.ScheduleDateInfo.ToString(),
                    DateTime.Now.ToUniversalTime(),
                    ScheduleInfo.LastRun.ToUniversalTime(),
                    DateInfoConverter.UniteDateTime(ScheduleInfo.StartDate, ScheduleInfo.StartTime).ToUniversalTime(),
                    ScheduleInfo.RunLosted(),
                    ScheduleInfo.NextRun().ToUniversalTime());
        }
    }
}
