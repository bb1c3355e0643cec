/*
 * Wraps AuditTuner so callers only see MailboxAuditConfigurationException: ConfigureAudit leaves
 * mailboxes with valid settings alone and otherwise enables auditing. A failure is traced in full,
 * then rethrown with a localized message built from the mailbox identity and the error text.
 */
namespace Ellavan.O365.MailboxAudit.AuditConfiguration
{
  using System;
  using System.Diagnostics;

  using Ellavan.ADA.ExchangeServer;
  using Ellavan.Common.Powershell;
  using Ellavan.Common.Services;
  using Ellavan.O365.MailboxAudit.Resources;

  internal static class AuditTunerExceptionHelper
  {
    public static void ConfigureAudit(PSMailbox mailbox, IPowershellConnection pw)
    {
      if (AuditTuner.IsValidMailboxAuditSettings(mailbox))
      {
        TraceHelper.TraceVerbose("TuneAuditingAction for mailbox '" + mailbox.DisplayName + "' has valid auditing settings");
      }
      else
      {
        EnableAudit(mailbox, pw);
      }
    }

    public static void EnableAudit(PSMailbox mailbox, IPowershellConnection pw)
    {
      try
      {
        AuditTuner.EnableAudit(pw, mailbox);
      }
      catch (Exception ex)
      {
        string errMsg = string.Format(MailboxAudit.Resources.Resources.ConfigureMailboxAuditError,
          mailbox.Identity, ex.Message);
        Trace.TraceError("AuditTuner: Error configure audit for mailbox {0}: {1}", mailbox.Identity,
          ex.ToString());
        // Only the message is kept, not the original exception; callers catch this type and log
        // its message as a service record.
        throw new MailboxAuditConfigurationException(errMsg);
      }
    }

  }
}
