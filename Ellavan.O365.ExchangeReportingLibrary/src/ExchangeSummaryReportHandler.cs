/*
 * Turns a batch of audit changes into one summary email. It reads every item from the batch
 * reader, converts each through the injected converter into report nodes added to a MailSender,
 * sends the message, and only then commits the bookmark of the last item read. Recipients,
 * subject, attachment options and state come from the reporting settings, and license details fill
 * the report header. Any failure is rethrown as a ReportingHandlerException, and EraseBatchOnError
 * returns true.
 */
using System;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Net;
using Ellavan.Common.Services.Time;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.ExchangeOnlineResources;
using Ellavan.O365.ExchangeReportingLibrary;
using System.Diagnostics;

internal sealed class ExchangeSummaryReportHandler : AuditDataHandler<Change>
{
    private readonly ReportingHandlerSettings _reportingHandlerSettings;
    private readonly LicenseManager _licenseManager;
    private XsltPack _xsltPack;
    private Guid _auditArchive;
    private Guid _summaryDataGuid;
    private IAuditDataToNodeConverter<Change> _changeNodeConverter;

    private readonly string _emailWorkingPath;
    public ExchangeSummaryReportHandler(ReportingHandlerSettings reportingHandlerSettings,
        LicenseManager licenseManager,
        IAuditDataToNodeConverter<Change> changeNodeConverter,
        Guid auditArchive,
        Guid summaryDataGuid,
        XsltPack xsltPack,
        string emailWorkingPath)
    {
        _reportingHandlerSettings = reportingHandlerSettings;
        _licenseManager = licenseManager;
        _changeNodeConverter = changeNodeConverter;
        _auditArchive = auditArchive;
        _summaryDataGuid = summaryDataGuid;
        _xsltPack = xsltPack;
        _emailWorkingPath = emailWorkingPath;
    }

    public override void Process(IBookmarkBasedBatch<Change> items)
    {
        Trace.TraceInformation("Data ready for reporting");

        try
        {
            // Only recipients whose Checked flag is set are mailed; the Where/Select query is lazy
            // and is evaluated each time it is enumerated.
            var mailAddressInfo = _reportingHandlerSettings.SummaryReportRecipients.Where(mail => mail.Checked).Select(mail => mail.Mail);
            // Stays null when the batch is empty, in which case nothing is committed.
            Bookmark lastBookmark = null;

            using (var mailSender = new MailSender(_xsltPack, _summaryDataGuid, _auditArchive, mailAddressInfo, _emailWorkingPath))
            {
                // The attachment name is the configured prefix followed by the local time from
                // DateTimeToUnderscoreString, so each send gets a time-stamped file name.
                var metaInfo = new ReportMetaInfo
                {
                    ProductCode = CollectorResources.ProductCode,
                    ProductDisplayName = ReportResources.GetProductName(),
                    ComputerFqdn = NetworkHelper.ComputerFqdn(),
                    DaysLeft = _licenseManager.GetDaysLeft,
                    LicenseType = _licenseManager.Type,
                    IsOutOfCompliance = new LicenseVerifier().IsOutOfComplianceSafe(),
                    DisplayWorkstation = false,
                    ContainsChangesInAttachment = _reportingHandlerSettings.AttachCsv,
                    CompressAttachment = _reportingHandlerSettings.CompressCsv,
                    AttachmentFileName = _reportingHandlerSettings.CsvFileNamePrefix + DateTimeFunctions.DateTimeToUnderscoreString(DateTime.Now)
                };
                // Header data and subject are set up here, before any changes are added in the
                // loop.
                mailSender.Init(metaInfo, _reportingHandlerSettings.MailSubject, false, _reportingHandlerSettings.State);

                int itemsCount = 0;
                while (!items.BatchReader.EndOfContext)
                {
                    var nextItem = items.BatchReader.Read();
                    // Overwritten on every read, so after the loop it holds the bookmark of the
                    // final item.
                    lastBookmark = nextItem.Bookmark;
                    ++itemsCount;

                    // With a null converter the item is read but adds no changes to the report.
                    if (_changeNodeConverter == null)
                        continue;

                    // Each item is tagged with the audit archive and summary data GUIDs, and its
                    // ItemName becomes the audit item value; display name and item type stay
                    // empty.
                    mailSender.AddChanges(_changeNodeConverter.Convert(nextItem.Item, new ChangeMetadata
                    {
                        AuditSystemGuid = _auditArchive,
                        ManagedObjectGuid = _summaryDataGuid,
                        ManagedObjectDisplayName = string.Empty,
                        AuditItemType = string.Empty,
                        AuditItemValue = nextItem.Item.ItemName,
                    }));
                }

                Trace.TraceInformation("Items to process: " + itemsCount);
                mailSender.Send();
            }

            // The commit comes after Send and outside the using block, so if sending or disposing
            // throws, the bookmark is not committed and the exception is wrapped by the catch
            // below.
            if (lastBookmark != null)
                items.BatchReader.Commit(lastBookmark);
        }
        catch (Exception e)
        {
            // Every exception, including one from the commit, is wrapped with the original kept as
            // the inner exception.
            throw new ReportingHandlerException($"Can't send email. Error: {e.Message}", e);
        }
    }

    public override bool EraseBatchOnError => true;
}
