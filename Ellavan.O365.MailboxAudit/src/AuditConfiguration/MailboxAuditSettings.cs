/*
 * XML-serialized analyzer state under the AuditAnalyzerSettings root, loaded and saved through
 * AuditSettingsManager: the last processed admin audit log event, when the new-mailbox scan last
 * started, and the status written by AuditTunerOperations.SaveSettings.
 */
namespace Ellavan.O365.MailboxAudit.AuditConfiguration
{
  using System;
  using System.Xml.Serialization;

  [XmlRoot("AuditAnalyzerSettings")]
  public class MailboxAuditSettings
  {
    private string lastAalEventIdentity;
    private DateTime lastAalEventDate;
    /// <summary>
    /// DateTime.MinValue means no scan has run yet; NewMailboxAnalyzer then looks back one day.
    /// </summary>
    private DateTime lastMailboxCreationCheckerStart;

    private MailboxAuditHealthStatus auditTunerStatus;

    public string LastAalEventIdentity
    {
      get { return this.lastAalEventIdentity; }
      set { this.lastAalEventIdentity = value; }
    }

    public DateTime LastAalEventDate
    {
      get { return this.lastAalEventDate; }
      set { this.lastAalEventDate = value; }
    }

    public DateTime LastMailboxCreationCheckerStart
    {
      get { return this.lastMailboxCreationCheckerStart; }
      set { this.lastMailboxCreationCheckerStart = value; }
    }

    public MailboxAuditHealthStatus AuditTunerStatus
    {
      get { return this.auditTunerStatus; }
      set { this.auditTunerStatus = value; }
    }

  }
}
