/*
 * Converts PowerShell result objects into PSMailbox records and collects them for a paginator.
 * PutObjects passes each object to PutObject, which maps it through FromPSObject and appends it.
 * GetMailboxes then hands back the accumulated list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation;
using Ellavan.Powershell.PowershellHelpers;
using Ellavan.Powershell.PowershellHelpers.PowershellGuidPaginator.Interfaces;
using NOMBA.PowershellHelpers;

internal sealed class MailboxResultHolder : IPowershellPaginatorResultHolder
{
    /// <summary>
    /// GetMailboxes returns this list itself, so mailboxes added after a caller obtained it also
    /// appear in that caller's list.
    /// </summary>
    private List<PSMailbox> _resultMailboxes = new List<PSMailbox>();

    public MailboxResultHolder()
    {
    }

    public List<PSMailbox> GetMailboxes()
    {
        return _resultMailboxes;
    }

    /// <summary>
    /// Appends in arrival order with no duplicate check, so the same mailbox put twice is stored
    /// twice.
    /// </summary>
    public void PutObject(PSObject mailbox)
    {
        PSMailbox psmailbox = FromPSObject(mailbox);
        _resultMailboxes.Add(psmailbox);
    }

    public void PutObjects(IEnumerable<PSObject> mailboxes)
    {
        foreach (var mailbox in mailboxes)
            PutObject(mailbox);
    }

    /// <summary>
    /// Reads each PSMailbox field from a looked-up attribute name. The GUIDs and the audit flag use
    /// the typed GetAttribute overloads, the two audit lists use the array reader, and the log age
    /// limit uses its own helper.
    /// </summary>
    private static PSMailbox FromPSObject(PSObject mailboxObj)
    {
        PSMailbox mailbox = new PSMailbox();
        mailbox.Guid = Ellavan.Powershell.PowershellHelpers.PSObjectHelper.GetAttribute<Guid>(mailboxObj, StringLookup.Lookup(-2060006738));
        mailbox.ArchiveGuid = Ellavan.Powershell.PowershellHelpers.PSObjectHelper.GetAttribute<Guid>(mailboxObj, StringLookup.Lookup(-2060005970));
        mailbox.Identity = PSObjectHelper.GetAttribute(mailboxObj, StringLookup.Lookup(-2060008868));
        mailbox.DisplayName = PSObjectHelper.GetAttribute(mailboxObj, StringLookup.Lookup(-2060008883));
        mailbox.PrimarySmtpAddress = PSObjectHelper.GetAttribute(mailboxObj, StringLookup.Lookup(-2060008837));
        // When the first address attribute is null or empty, a second looked-up attribute is read
        // instead and the fallback is traced.
        if (string.IsNullOrEmpty(mailbox.PrimarySmtpAddress))
        {
            mailbox.PrimarySmtpAddress = PSObjectHelper.GetAttribute(mailboxObj, StringLookup.Lookup(-2060008942));
            Trace.TraceInformation(StringLookup.Lookup(-2060008950));
        }

        mailbox.AuditEnabled = PSObjectHelper.GetAttribute<bool>(mailboxObj, StringLookup.Lookup(-2060008767));
        mailbox.DistinguishedName = PSObjectHelper.GetAttribute<string>(mailboxObj, StringLookup.Lookup(-2060008706));
        mailbox.AuditDelegate = PSObjectHelper.GetArrAttribute(mailboxObj, StringLookup.Lookup(-2060008810));
        mailbox.AuditAdmin = PSObjectHelper.GetArrAttribute(mailboxObj, StringLookup.Lookup(-2060008830));
        mailbox.AuditLogAgeLimit = PSObjectHelper.GetAuditLogAgeLimitAttribute(mailboxObj);
        Trace.TraceInformation(StringLookup.Lookup(-2060008783), mailbox.ToString());
        return mailbox;
    }
}
