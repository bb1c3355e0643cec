/*
 * Finds mailboxes created since the previous scan and configures auditing on each through
 * AuditTunerExceptionHelper. The start of each scan is stored in the audit settings so the next
 * call continues from it.
 */
namespace Ellavan.O365.MailboxAudit.AuditConfiguration
{
  using System;
  using System.Collections.Generic;

  using Ellavan.ADA.ExchangeServer;
  using Ellavan.Auditing.Services.EllavanLogging;
  using Ellavan.Common.Exceptions;
  using Ellavan.Common.Powershell;
  using Ellavan.O365.ExchangeOnline.Settings;
  using Ellavan.O365.ExchangeOnlineResources;
  using Ellavan.O365.ExchangeOnlineResources.CustomPowershell;

  internal class NewMailboxAnalyzer
  {
    /// <summary>
    /// Enable audit for new created mailboxes and automtically configure them.
    /// </summary>
    /// <param name="auditSystemGuid">Audit system guid</param>
    /// <param name="permissionsServer">Permissions server</param>
    /// <param name="pw">Powershell connection for running Set-mailbox -AuditEnabled $true</param>
    /// <param name="verificationErrors">List of errors to log</param>
    /// <param name="location">Auditsystem name</param>
    /// <param name="mailboxResultSize">Result size for the mailbox enumerator</param>
    public static void SetNewMailboxAudit(Guid auditSystemGuid, string permissionsServer, IPowershellConnection pw, IList<ServiceRecord> verificationErrors, string location, uint mailboxResultSize)
    {
      var uid = auditSystemGuid;
      var settings = new AuditSettingsManager(uid, permissionsServer);
      settings.Load();
      new NombaOnlineSettingsManager(permissionsServer).Load();

      // On the first run the stored value is MinValue, so the scan covers the last 24 hours.
      DateTime lastMailboxCreationAnalyzeStart = settings.Settings.LastMailboxCreationCheckerStart != DateTime.MinValue
        ? settings.Settings.LastMailboxCreationCheckerStart
        : DateTime.Now.AddDays(-1);

      // Stamped before enumerating, so mailboxes created during this scan fall inside the next
      // window too.
      settings.Settings.LastMailboxCreationCheckerStart = DateTime.Now;

      var enumerator = MailboxEnumeratorFactory.CreateMailboxEnumerator(mailboxResultSize);
      // The local start time is converted to UTC and formatted with CustomCmdlets.DateFormat; -ge
      // includes mailboxes created at that exact time.
      enumerator.SetFilterExpr(string.Format("WhenCreated -ge '{0}'", lastMailboxCreationAnalyzeStart.ToUniversalTime().ToString(CustomCmdlets.DateFormat)));

      Action<PSMailbox> mailboxAction = (mbx) =>
      {
        try
        {
          AuditTunerExceptionHelper.ConfigureAudit(mbx, pw);
        }
        catch (MailboxAuditConfigurationException ex)
        {
          // A failure is recorded as an Error and the enumeration moves on to the next mailbox.
          verificationErrors.Add(new ServiceRecord() { Message = ex.Message, Status = Status.Error, Location = location, Source = CollectorResources.EventSource });
        } 
      };
      enumerator.AddAction(mailboxAction);

      enumerator.ProcessMailboxes(pw);
      // Saved only after ProcessMailboxes returns; if it throws, the new start time is lost and
      // the same window is scanned again.
      settings.Save();
    }
  }
}
