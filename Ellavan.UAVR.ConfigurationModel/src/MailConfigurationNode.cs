/*
 * Wraps the summary notification settings node, renaming it to SummaryNotification and filling
 * four missing attributes with defaults on construction. The properties then read and write those
 * attributes, converting the start time between a TimeSpan and a whole number of seconds.
 */
using System;
using System.Security;
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
    public class MailConfigurationNode : IACNodeCompatible, IDisposable
    {
        private readonly IACNode configNode;
        public const string MailConfigurationRoot = "SummaryNotification";

        public MailConfigurationNode(IACNode node)
        {
            configNode = node;
            InitializeDefaults();
        }

        private void InitializeDefaults()
        {
            if (!configNode.Name.Equals("SummaryNotification"))
            {
                configNode.Name = "SummaryNotification";
            }

            if (configNode.CheckAttribute("ReportPeriodHours") == null)
            {
                // The report period is kept in hours, and neither this default nor the
                // ReportPeriod setter enforces a range.
                configNode.SetAttribute("ReportPeriodHours", 24);
            }

            if (configNode.CheckAttribute("ReportStartTimeSeconds") == null)
            {
                // Seven hours becomes 25200 stored seconds.
                configNode.SetAttribute("ReportStartTimeSeconds", (int)GetDefaultReportStartTime().TotalSeconds);
            }

            if (configNode.CheckAttribute("AttachDetailsAsCSV") == null)
            {
                configNode.SetAttribute("AttachDetailsAsCSV", false);
            }

            if (configNode.CheckAttribute("CompressByBroker") == null)
            {
                configNode.SetAttribute("CompressByBroker", false);
            }
        }

        public int ReportPeriod
        {
            get { return configNode.GetAttributeInt32("ReportPeriodHours"); }
            set { configNode.SetAttribute("ReportPeriodHours", value); }
        }

        private static TimeSpan GetDefaultReportStartTime()
        {
            return TimeSpan.FromHours(7);
        }

        public TimeSpan ReportStartTime
        {
            // Reads whole seconds back, so a stored 25200 becomes a TimeSpan of 7 hours.
            get { return TimeSpan.FromSeconds(configNode.GetAttributeInt32("ReportStartTimeSeconds")); }
            // The cast drops any fraction: 7 h 30 min 0.9 s is 27000.9 seconds and is stored as
            // 27000. Spans whose seconds exceed the int range do not fit.
            set { configNode.SetAttribute("ReportStartTimeSeconds", (int)value.TotalSeconds); }
        }

        public bool AttachDetailsAsCSV
        {
            get { return configNode.GetAttributeBool("AttachDetailsAsCSV"); }
            set { configNode.SetAttribute("AttachDetailsAsCSV", value); }
        }

        /// <summary>
        /// The public name differs from the stored attribute, CompressByBroker.
        /// </summary>
        public bool CompressAttachments
        {
            get { return configNode.GetAttributeBool("CompressByBroker"); }
            set { configNode.SetAttribute("CompressByBroker", value); }
        }

        public IACNode GetNode()
        {
            return configNode.CloneNode(true);
        }

        public void Dispose()
        {
            if (configNode != null)
            {
                configNode.Dispose();
            }
        }
    }
}
