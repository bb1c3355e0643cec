/*
 * Holds the settings for a reporting handler as a plain property bag, with no validation and no
 * defaults. Reference members start null, and both CSV flags start false.
 */
namespace Ellavan.O365.ExchangeReportingLibrary
{
  using System.Collections.Generic;
  using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
  using Ellavan.Common.Reporting.MailNotification.Common;

  public class ReportingHandlerSettings
  {
    private string mailSubject;
    private CollectionState state;
    private EmailNotificationsSettings emailNotificationSettings;
    private IEnumerable<MailAddressInfo> summaryReportRecipients;
    private bool attachCsv;
    private bool compressCsv;
    private string csvFileNamePrefix;

    public string MailSubject { get { return this.mailSubject; } set { this.mailSubject = value; } }

    public CollectionState State { get { return this.state; } set { this.state = value; } }

    public EmailNotificationsSettings EmailNotificationsSettings { get { return this.emailNotificationSettings; } set { this.emailNotificationSettings = value; } }

    /// <summary>
    /// The sequence reference is stored as given, so a lazily evaluated sequence is not
    /// materialized when it is set.
    /// </summary>
    public IEnumerable<MailAddressInfo> SummaryReportRecipients { get { return this.summaryReportRecipients; } set { this.summaryReportRecipients = value; } }

    public bool AttachCsv { get { return this.attachCsv; } set { this.attachCsv = value; } }

    /// <summary>
    /// CompressCsv is independent of AttachCsv here; nothing in this class ties the two flags
    /// together.
    /// </summary>
    public bool CompressCsv { get { return this.compressCsv; } set { this.compressCsv = value;} }

    public string CsvFileNamePrefix { get { return this.csvFileNamePrefix; } set { this.csvFileNamePrefix = value;} }
  }
}
