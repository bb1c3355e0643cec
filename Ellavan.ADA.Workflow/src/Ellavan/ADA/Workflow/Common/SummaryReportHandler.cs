/*
 * Sends one summary mail per Process call: it gathers license and host details into a
 * ReportMetaInfo, initializes a MailSender with the subject, collection flag and state, converts
 * each change to nodes when a converter is present, and sends. The using block disposes the sender
 * whether or not sending succeeds. Unlike the dump saver, exceptions here are not caught and reach
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.Net;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.Workflow.Common
{
    public class SummaryReportHandler : IChangeHandler
    {
        private readonly ReportingHandlerSettings reportingSettings;
        private readonly XsltPack xsltPack;
        private readonly IChangeToNodeConverter converter;
        private readonly CollectorInfo collectorInfo;
        private readonly CollectionState state;
        private readonly string workingDirectory;

        public SummaryReportHandler(ReportingHandlerSettings reportingSettings, IChangeToNodeConverter converter, XsltPack xsltPack, CollectorInfo collectorInfo, CollectionState state, string workingDirectory)
        {
            this.reportingSettings = reportingSettings;
            this.xsltPack = xsltPack;
            this.converter = converter;
            this.collectorInfo = collectorInfo;
            this.state = state;
            this.workingDirectory = workingDirectory;
        }

        /// <summary>
        /// A null changes argument still produces a mail, built only from the metadata and state.
        /// </summary>
        public void Process(IEnumerable<IChange> changes = null)
        {
            Trace.TraceInformation("Summary processing started");
            var licenseManager = new LicenseManager(reportingSettings.AuditedSystemId);
            using (var mailSender = new MailSender(xsltPack, reportingSettings.ContainerId, reportingSettings.AuditedSystemId, reportingSettings.Recipients, workingDirectory))
            {
                var metaInfo = new ReportMetaInfo();
                metaInfo.ProductCode = collectorInfo.ProductCode;
                metaInfo.ProductDisplayName = reportingSettings.ReportingDisplayName;
                metaInfo.ComputerFqdn = NetworkHelper.ComputerFqdn();
                metaInfo.DaysLeft = licenseManager.GetDaysLeft;
                metaInfo.LicenseType = licenseManager.Type.ToString();
                metaInfo.IsOutOfCompliance = new LicenseVerifier().IsOutOfComplianceSafe();
                metaInfo.DisplayWorkstation = reportingSettings.IncludeOrigination;
                metaInfo.ContainsChangesInAttachment = reportingSettings.AttachCsv;
                metaInfo.CompressAttachment = reportingSettings.CompressCsv;
                // Uses local time, unlike the UTC used for dump file names, so the name follows
                // the server's time zone.
                metaInfo.AttachmentFileName = "Ellavan_Auditor_Changes_" + DateTimeFunctions.DateTimeToUnderscoreString(DateTime.Now);

                // Init runs before any AddChanges or Send, so the sender has its metadata and
                // state before changes arrive.
                mailSender.Init(metaInfo, reportingSettings.MailSubject, reportingSettings.InitialDataCollection, state);
                if (changes != null)
                {
                    foreach (IChange change in changes)
                    {
                        // Checked per change; a null converter makes the loop run without adding
                        // anything, yet the sequence is still enumerated.
                        if (converter != null)
                        {
                            // The container serves as managed object, the change's ItemName as
                            // audit item value, and the item type stays empty.
                            var metadata = new ChangeMetadata
                            {
                                AuditSystemGuid = reportingSettings.AuditedSystemId,
                                ManagedObjectGuid = reportingSettings.ContainerId,
                                ManagedObjectDisplayName = reportingSettings.ContainerName,
                                AuditItemType = string.Empty,
                                AuditItemValue = change.ItemName,
                            };
                            mailSender.AddChanges(converter.Convert(change, metadata));
                        }
                    }
                }
                // Runs even when no change was added.
                mailSender.Send();
            }
        }
    }
}
