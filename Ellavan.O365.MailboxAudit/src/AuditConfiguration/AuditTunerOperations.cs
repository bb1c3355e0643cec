/*
 * Runs per-mailbox work during a mailbox enumeration. Before enumeration it builds one multicast
 * delegate from three actions: the audit tuner check and configuration, the admin audit log
 * analyzer, and the new-mailbox scan, the last two throttled to once per 10 minutes. All three
 * share one verification error list. After enumeration the tuner status is saved as Error if that
 * list has any record, otherwise Success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.O365.MailboxAudit.AuditConfiguration
{
  using Ellavan.ADA.ExchangeServer;
  using Ellavan.Common.Powershell;
  using Ellavan.O365.ExchangeOnline;
  using Ellavan.O365.ExchangeOnline.Settings;
  using Ellavan.O365.ExchangeOnlineResources;
  using Ellavan.O365.ExchangeOnlineResources.CustomPowershell;
  using Ellavan.O365.MailboxAuditLog;

  internal class AuditTunerOperations : EnumeratorOperation<PSMailbox>
  {
    private readonly IPowershellConnection pw;
    private readonly IList<ServiceRecord> verificationErrors;
    private readonly string location;
    private readonly Guid auditSystemGuid;
    private readonly string permissionsServer;

    internal AuditTunerOperations(IPowershellConnection pw, IList<ServiceRecord> verificationErrors, string location, Guid auditSystemGuid, string permissionsServer)
    {
      this.pw = pw;
      this.verificationErrors = verificationErrors;
      this.location = location;
      this.auditSystemGuid = auditSystemGuid;
      this.permissionsServer = permissionsServer;
    }

    internal static readonly string[] AuditTunerCmdlets = new[]
                             {
                               AuditTuner.SetMailboxCmdlet
                             };

    private Action<PSMailbox> mAction;

    public override void BeforeEnumerationAction()
    {
      // Cleared first so a repeated enumeration does not stack delegates; the throttled runners
      // are rebuilt too, so both analyzers run again on the first mailbox.
      mAction = null;
      // Actions run in the order added; an exception escaping one stops the rest for that mailbox.
      mAction += GetAuditTunerAction(this.location, this.pw, this.verificationErrors);
      mAction += GetAalAnalyzerAction(this.auditSystemGuid, this.pw, this.verificationErrors, this.location);
      mAction += GetNewMailboxAuditAction(this.auditSystemGuid, this.pw, this.verificationErrors, this.location);
    }

    public override void EnumerationAction(PSMailbox mbx)
    {
      // BeforeEnumerationAction must run first, otherwise mAction is null here.
      this.mAction(mbx);
    }

    public override void AfterEnumerationAction()
    {
      SaveSettings(auditSystemGuid, verificationErrors);
    }

    /// <summary>
    /// Loads the stored settings before changing the status so values written by the analyzers
    /// during enumeration are kept when saving.
    /// </summary>
    internal void SaveSettings(Guid auditSystemGuid, IList<ServiceRecord> verificationErrors)
    {
      var uid = auditSystemGuid;
      var settingsManager = new AuditSettingsManager(uid, permissionsServer);

      settingsManager.Load();
      var settings = settingsManager.Settings;
      settings.AuditTunerStatus = verificationErrors.Any() ? MailboxAuditHealthStatus.Error : MailboxAuditHealthStatus.Success;
      
      settingsManager.Save();
    }
    /// <summary>
    /// Only MailboxAuditConfigurationException is turned into an Error record; other exceptions
    /// leave the action.
    /// </summary>
    internal static Action<PSMailbox> GetAuditTunerAction(string location, IPowershellConnection pw, IList<ServiceRecord> verificationErrors)
    {
      Action<PSMailbox> ac = (mbx) =>
      {
        try
        {
          AuditTuner.CheckAuditLogAgeLimit(mbx, verificationErrors, location);
          AuditTunerExceptionHelper.ConfigureAudit(mbx, pw);
        }
        catch (MailboxAuditConfigurationException ex)
        {
          verificationErrors.Add(new ServiceRecord() { Message = ex.Message, Location = location, Status = Status.Error, Source = CollectorResources.EventSource });
        }
      };

      return ac;
    }

    /// <summary>
    /// The caller passes location as the fourth argument, so the parameter named permissionsServer
    /// holds the location, while the field supplies the server.
    /// </summary>
    internal Action<PSMailbox> GetAalAnalyzerAction(Guid auditSystemGuid, IPowershellConnection pw, IList<ServiceRecord> verificationErrors, string permissionsServer)
    {
      var aalAnalyzer = new AdminAuditLogAnalyzer(auditSystemGuid, permissionsServer, this.permissionsServer);

      // Runs ProcessEvents on the first mailbox, then only when a later mailbox arrives at least
      // 10 minutes after the last run; with no mailboxes it never runs.
      var aalActionRunner = new TimedActionRunner(
        () => { aalAnalyzer.ProcessEvents(pw, verificationErrors); },
        TimeSpan.FromMinutes(10));

      Action<PSMailbox> ac = (mbx) =>
      {
        aalActionRunner.Invoke();
      };
      return ac;
    }
    internal Action<PSMailbox> GetNewMailboxAuditAction(Guid auditSystemGuid, IPowershellConnection pw, IList<ServiceRecord> verificationErrors, string permissionsServer)
    {
      var guid = auditSystemGuid;
      var serviceRecords = verificationErrors;
      var server = permissionsServer;

      var mailboxAuditRunner = new TimedActionRunner(
        () =>
        {
          // server holds the location passed by the caller; the result size is reread from
          // settings on each run.
          NewMailboxAnalyzer.SetNewMailboxAudit(guid, this.permissionsServer, pw, serviceRecords, server,
            ExchangeOnlineModuleSettingsManager.GetMailboxResultSize(guid));
        },
        TimeSpan.FromMinutes(10));

      Action<PSMailbox> ac = (mbx) =>
      {
        mailboxAuditRunner.Invoke();
      };
      return ac;
    }
  }
}
