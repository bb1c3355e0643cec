/*
 * Groups a batch of audited Exchange changes by the name on each change and sends one report email
 * per name, addressed only to that name. The batch reader is drained to its end while the last
 * item's bookmark is kept. Changes with an empty name, or whose name is not a checked entry in the
 * configured list, are dropped. Each kept change is turned into report nodes by the converter,
 * tagged with the system id, object id and object path. The bookmark is committed only after every
 * mail is sent, so an exception from sending leaves the batch uncommitted.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.IO;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.ExchangeOnlineResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Ellavan.O365.ExchangeReportingLibrary
{
    internal sealed class ExchangeChangeReportHandler : AuditDataHandler<Change>
    {
        /// <summary>
        /// A null list turns filtering off, so every non-empty name gets its own report.
        /// </summary>
        private readonly List<MailAddressInfo> _emails;
        private readonly string _objectPath;

        private Guid _auditSystemId;
        private Guid _auditObjectId;
        private IAuditDataToNodeConverter<Change> _nodeConverter;
        private readonly Ellavan.O365.ExchangeReportingLibrary.ReportingHandlerSettings _reportingSettings;

        public ExchangeChangeReportHandler(string objectPath, List<MailAddressInfo> emails,
            IAuditDataToNodeConverter<Change> nodeConverter, ReportingHandlerSettings reportingSettings, Guid auditSystemId, Guid auditObjectId)
        {
            _objectPath = objectPath;
            _emails = emails;
            _auditSystemId = auditSystemId;
            _auditObjectId = auditObjectId;
            _nodeConverter = nodeConverter;
            _reportingSettings = reportingSettings;
        }

        public override void Process(IBookmarkBasedBatch<Change> auditData)
        {
            Trace.TraceInformation(CommonResources.ProcessingPerRecipientLogs);

            // Keys are names exactly as read, with the default case-sensitive comparer, so "Ann@x"
            // and "ann@x" form two groups and two mails even though the filter matches ignoring
            // case.
            var who = new Dictionary<string, List<Change>>();
            Bookmark bookmark = null;

            while (!auditData.BatchReader.EndOfContext)
            {
                var item = auditData.BatchReader.Read();

                // Set for every item, skipped ones included, so after the loop it holds the
                // bookmark of the last item read.
                bookmark = item.Bookmark;
                string RecipientName = item.Item.Name;

                if (!string.IsNullOrEmpty(RecipientName))
                {
                    // A name passes only if some entry's Mail equals it ignoring case and that
                    // same entry is Checked.
                    if (_emails == null || _emails.Any(r => string.Compare(r.Mail, RecipientName, StringComparison.OrdinalIgnoreCase) == 0 && r.Checked))
                    {
                        List<Change> data = null;
                        if (who.ContainsKey(RecipientName))
                        {
                            data = who[RecipientName];
                        }
                        else
                        {
                            data = new List<Change>();
                            who[RecipientName] = data;
                        }
                        data.Add(item.Item);
                    }
                }
            }

            foreach (var recipient in who.Keys)
            {
                var recipientList = new List<String>() { recipient };
                // One sender per name, disposed at the end of each iteration, so every mail
                // carries only that recipient's changes.
                using (var sender = new MailSender(
                    XsltPack.XsltPackExchangePerRecipientLogs,
                    _auditObjectId,
                    _auditSystemId,
                    recipientList))
                    {
                    var reportInfo = new ReportMetaInfo
                    {
                        ProductCode = CollectorResources.ProductCode,
                        ProductDisplayName = ReportResources.GetProductName(),
                        ComputerFqdn = Ellavan.Common.Services.Net.NetworkHelper.ComputerFqdn(),
                        DaysLeft = 365,
                        LicenseType = Ellavan.AuditCoreHelpers.LicenseHelper.LicenseType.Trial.ToString(),
                        IsOutOfCompliance = new Ellavan.AuditCoreHelpers.LicenseHelper.LicenseVerifier().IsOutOfComplianceSafe(),
                        DisplayWorkstation = false,
                        ContainsChangesInAttachment = _reportingSettings.AttachCsv,
                        CompressAttachment = _reportingSettings.CompressCsv,
                        AttachmentFileName = _reportingSettings.CsvFileNamePrefix + Ellavan.Common.Services.Time.DateTimeFunctions.DateTimeToUnderscoreString(DateTime.Now)
                    };

                    sender.Init(reportInfo, ReportResources.GetSubjectLine(), false, global::Ellavan.Common.Reporting.MailNotification.Common.CollectionState.Collecting);

                    // With no converter the mail is still initialized and sent, just with no
                    // change nodes added.
                    if (this._nodeConverter != null)
                    {
                        foreach (Change data in who[recipient])
                        {
                            sender.AddChanges(this._nodeConverter.Convert(data, new ChangeMetadata { AuditSystemGuid = this._auditSystemId, ManagedObjectGuid = this._auditObjectId, ManagedObjectDisplayName = string.Empty, AuditItemType = string.Empty, AuditItemValue = this._objectPath }));
                        }
                    }
                    // Traces the count of grouped changes, which is logged even when the converter
                    // is null and none were added.
                    System.Diagnostics.Trace.TraceInformation("Sending emails for " + who[recipient].Count.ToString());
                    sender.Send();
                }
            }

            // An empty batch leaves the bookmark null, so nothing is committed.
            if (bookmark != null)
                auditData.BatchReader.Commit(bookmark);
        }
    }
}
