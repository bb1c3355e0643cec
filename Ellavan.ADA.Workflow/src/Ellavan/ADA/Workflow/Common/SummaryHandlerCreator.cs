/*
 * Builds SummaryReportHandler instances for a container, turning its audit system settings into
 * ReportingHandlerSettings and a per-container working directory. The change report uses the
 * injected node converter and the ActiveDirectory XSLT pack; the license report passes no
 * converter and uses the LicenseExpiration pack, with initial collection fixed to false. Both
 * share the subject, recipient filter and directory layout, and derived types can change the
 * subject or set the display name through the protected members.
 */
using System.IO;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Resources;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.Common.Reporting.MailNotification.Common;

namespace Ellavan.ADA.Workflow.Common
{
    public class SummaryHandlerCreator
    {
        private IChangeToNodeConverter converter;
        private CollectorInfo collectorInfo;
        /// <summary>
        /// Never set by the constructor, so it stays null unless a derived type assigns
        /// ReportingDisplayName.
        /// </summary>
        private string reportingDisplayName;
        private string workingFolderName;
        public SummaryHandlerCreator(IChangeToNodeConverter nodeConverter, CollectorInfo collectorInfo, string workingFolderName)
        {
            NodeConverter = nodeConverter;
            CollectorInfo = collectorInfo;
            WorkingFolderName = workingFolderName;
        }

        protected IChangeToNodeConverter NodeConverter
        {
            get
            {
                return converter;
            }
            set
            {
                converter = value;
            }
        }

        protected CollectorInfo CollectorInfo
        {
            get
            {
                return collectorInfo;
            }
            set
            {
                collectorInfo = value;
            }
        }

        protected string ReportingDisplayName
        {
            get
            {
                return reportingDisplayName;
            }
            set
            {
                reportingDisplayName = value;
            }
        }

        protected string WorkingFolderName
        {
            get
            {
                return workingFolderName;
            }
            set
            {
                workingFolderName = value;
            }
        }

        /// <summary>
        /// Virtual so derived creators can build a different subject; the base combines the
        /// container name with ReportingDisplayName.
        /// </summary>
        protected virtual string GetSubject(AuditSystemCommonSettings auditSystemSettings)
        {
            return ReportHelper.GetSubject(auditSystemSettings.ContainerName, ReportingDisplayName);
        }

        /// <summary>
        /// Builds baseDirectory\&lt;EMailDataDirectory&gt;\&lt;container id&gt;\WorkingFolderName,
        /// with the Guid in "B" format, i.e. the hyphenated digits in braces such as
        /// {1b4e28ba-2fa1-11d2-883f-0016d3cca427}. A null WorkingFolderName makes Path.Combine
        /// throw ArgumentNullException.
        /// </summary>
        protected string GetWorkingDirectory(string baseDirectory, System.Guid containerId)
        {
            return Path.Combine(
                Path.Combine(baseDirectory, UntranslatableRes.EMailDataDirectory),
                containerId.ToString("B"), WorkingFolderName);
        }

        public SummaryReportHandler CreateSummaryHandler(AuditSystemCommonSettings auditSystemSettings, CollectionState state, bool initialDataCollection, string baseDirectory)
        {
            // Recipients is a deferred LINQ query: only entries with Checked set contribute their
            // Mail, and the filter runs each time the sequence is enumerated, so it reflects the
            // settings list at that moment.
            var settings = new ReportingHandlerSettings
            {
                MailSubject = GetSubject(auditSystemSettings),
                ReportingDisplayName = ReportingDisplayName,
                State = state,
                Recipients = auditSystemSettings.SummaryReportRecipients.Where(r => r.Checked).Select(r => r.Mail),
                AttachCsv = auditSystemSettings.AttachDetailsAsCSV,
                CompressCsv = auditSystemSettings.CompressAttachments,
                InitialDataCollection = initialDataCollection,
                IncludeOrigination = auditSystemSettings.Logon,
                AuditedSystemId = auditSystemSettings.Id,
                ContainerId = auditSystemSettings.ContainerId,
                ContainerName = auditSystemSettings.ContainerName
            };

            return new SummaryReportHandler(settings, NodeConverter, XsltPack.ActiveDirectory, CollectorInfo, state, GetWorkingDirectory(baseDirectory, auditSystemSettings.ContainerId));
        }

        public SummaryReportHandler CreateLicenseSummaryHandler(AuditSystemCommonSettings auditSystemSettings, CollectionState state, string baseDirectory)
        {
            // Same mapping as CreateSummaryHandler except InitialDataCollection, which is fixed to
            // false here.
            var settings = new ReportingHandlerSettings
            {
                MailSubject = GetSubject(auditSystemSettings),
                ReportingDisplayName = ReportingDisplayName,
                State = state,
                Recipients = auditSystemSettings.SummaryReportRecipients.Where(r => r.Checked).Select(r => r.Mail),
                AttachCsv = auditSystemSettings.AttachDetailsAsCSV,
                CompressCsv = auditSystemSettings.CompressAttachments,
                InitialDataCollection = false,
                IncludeOrigination = auditSystemSettings.Logon,
                AuditedSystemId = auditSystemSettings.Id,
                ContainerId = auditSystemSettings.ContainerId,
                ContainerName = auditSystemSettings.ContainerName
            };

            // With a null converter, SummaryReportHandler.Process skips every change, so this
            // report carries only the metadata it builds.
            return new SummaryReportHandler(settings, null, XsltPack.LicenseExpiration, CollectorInfo, state, GetWorkingDirectory(baseDirectory, auditSystemSettings.ContainerId));
        }
    }
}
