/*
 * Checks whether a mailbox's auditing is on with the default admin and delegate action lists,
 * warns when its audit log age limit is under 7, and enables auditing by running a Set-Mailbox
 * script over PowerShell. The default lists come from comma-separated resource strings and are
 * compared without regard to order or case. Enabling by mailbox first rewrites its distinguished
 * name with ExcludeValidation, then hands it to the string overload, which escapes quotes and runs
 * the command; any failure there propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.Auditing.Services.Arbiters;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;

namespace Ellavan.O365.MailboxAudit.AuditConfiguration
{
  using System.Diagnostics;

  using Ellavan.ADA.ExchangeServer;
  using Ellavan.Common.Powershell;
  using Ellavan.O365.ExchangeOnline;
  using Ellavan.O365.ExchangeOnline.Settings;
  using Ellavan.O365.ExchangeOnlineResources;
  using Ellavan.O365.ExchangeOnlineResources.CustomPowershell;
  using Ellavan.O365.MailboxAudit.Resources;

  internal class AuditTuner
  {
    internal const string SetMailboxCmdlet = "Set-Mailbox";

    /// <summary>
    /// Split only on commas with no trimming, so any spaces around a comma stay part of an entry
    /// and must also appear in the mailbox values to match.
    /// </summary>
    private static readonly string[] AuditAdminActions = MailboxAudit.Resources.Resources.DefaultAuditAdmin
      .Split(new[] { ',' });

    private static readonly string[] AuditDelegateActions = MailboxAudit.Resources.Resources.DefaultAuditDelegate
      .Split(new[] { ',' });

    /// <summary>
    /// Check if audit for mailbox enabled with enough fields
    /// </summary>
    public static bool IsValidMailboxAuditSettings(PSMailbox mailbox)
    {
      // Settings count as valid only when auditing is enabled and both action lists match; the
      // Set-Mailbox command below only sets AuditEnabled.
      if (!mailbox.AuditEnabled || !AreValueListsEqual(mailbox.AuditAdmin, AuditAdminActions))
      {
        return false;
      }

      if (!AreValueListsEqual(mailbox.AuditDelegate, AuditDelegateActions))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Two nulls are equal and one null is not; otherwise the lengths must match and each item of
    /// list1 must be found in list2 ignoring case, so ["Update","Move"] equals ["move","update"].
    /// </summary>
    private static bool AreValueListsEqual(string[] list1, string[] list2)
    {
      if ((list1 == null && list2 != null) || (list1 != null && list2 == null))
      {
        return false;
      }

      if (list1 == null && list2 == null)
      {
        return true;
      }

      if (list1.Length != list2.Length)
      {
        return false;
      }

      var comparer = new CIStringComparer();
      foreach (var item in list1)
      {
        if (!list2.Contains(item, comparer))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Case-insensitive string comparison using the current culture; GetHashCode lowercases so
    /// strings differing only by case hash alike.
    /// </summary>
    internal class CIStringComparer : IEqualityComparer<string>
    {
      public bool Equals(string x, string y)
      {
        return string.Compare(x, y, true) == 0;
      }

      public int GetHashCode(string obj)
      {
        return obj.ToLower().GetHashCode();
      }
    }

    /// <summary>
    /// A warning added here is enough for AuditTunerOperations.SaveSettings to record the Error
    /// status, because it checks whether the list has any records.
    /// </summary>
    public static void CheckAuditLogAgeLimit(PSMailbox mbx, IList<ServiceRecord> verificationErrors, string location)
    {
      if (mbx.AuditLogAgeLimit < 7)
      {
        Trace.TraceWarning("AuditTuner.CheckAuditLogAgeLimit: Audit log age limit for mailbox {0} is {1} which is below minimal requried value", mbx.ToString(), mbx.AuditLogAgeLimit.ToString());
        var msg = string.Format(Resources.AuditTunerRes.WarningAuditLogAgeLimit, mbx.Identity, mbx.AuditLogAgeLimit.ToString());
        verificationErrors.Add(new ServiceRecord() { Message = msg, Location = location, Status = Status.Warning, Source = CollectorResources.EventSource });
      }
    }

    /// <summary>
    /// Enable audit in mailbox
    /// </summary>
    public static void EnableAudit(IPowershellConnection pw, PSMailbox mailbox)
    {
      EnableAudit(pw, ExcludeValidation(mailbox.DistinguishedName));
    }

    /// <summary>
    /// Replaces every occurrence of EllavanAccountRelativeDN in the distinguished name with
    /// EllavanAccountRelativeDNPlusOneCharCN; names without it pass through unchanged.
    /// </summary>
    private static string ExcludeValidation(string dn)
    {
      var value = dn;
      value = value.Replace(EllavanAccountUtils.EllavanAccountRelativeDN, EllavanAccountUtils.EllavanAccountRelativeDNPlusOneCharCN);
      return value;
    }

    /// <summary>
    /// Enable audit in mailbox by distinguishedName
    /// </summary>
    public static void EnableAudit(IPowershellConnection pw, string dn)
    {
      // The name is embedded in a single-quoted PowerShell literal, so its quote characters must
      // be doubled first.
      string cmd = string.Format("Set-Mailbox -Identity '{0}' -AuditEnabled $true", EscapeSingleQuotes(dn));
      using (var pCmd = pw.CreateCommand())
      {
        pCmd.CommandText = cmd;
        pCmd.IsScript = true;
        pCmd.Execute();

        // Reached only when Execute returns without throwing.
        Trace.TraceInformation("AuditTuner.EnableAudit Succeffuly configured audit for mailbox {0}", dn);
      }
    }

    /// <summary>
    /// Doubles the ASCII apostrophe and the four Unicode single-quote marks, all of which
    /// PowerShell treats as quotes inside single-quoted strings; for example O'Brien becomes
    /// O''Brien. Null returns null.
    /// </summary>
    private static string EscapeSingleQuotes(string value)
    {
      if (value == null)
      {
        return null;
      }

      var builder = new StringBuilder(value.Length);
      foreach (var c in value)
      {
        if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B')
        {
          builder.Append(c);
        }

        builder.Append(c);
      }

      return builder.ToString();
    }
  }
}
