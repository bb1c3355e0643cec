/*
 * Builds an AuditRecord for a storage id and a domain controller, copying time and source from the
 * bookmark only when the bookmark carries a real date.
 */
using System;
using Ellavan.Common.Services;
using Ellavan.Auditing.Services;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;

internal sealed class AuditEntryFactory
{
    static internal AuditRecord CreateEntry(Guid sId, string sDomainController, Ellavan.ADA.ExchangeServer.MailboxAuditLog.SimpleStorage oStorage, EventBookmark oInputEventBookmark)
    {
        AuditRecord additionalData = new AuditRecord();
        string sStorageId = sId.ToString();
        additionalData.Id = sId;
        additionalData.Target = sDomainController;

        TraceHelper.TraceVerbose(StringLookup.GetString(-587399234) + sStorageId);

        // A bookmark date of DateTime.MinValue counts as empty, and Timestamp and Source then keep
        // their defaults. Otherwise the date is formatted with a looked-up pattern and parsed back
        // by Convert.ToDateTime under the current culture, so the record keeps only what that
        // pattern writes. A null bookmark throws here.
        string strActiveTime = String.Empty;
        if (oInputEventBookmark.EventDateTime != DateTime.MinValue)
        {
            strActiveTime = oInputEventBookmark.EventDateTime.ToString(StringLookup.GetString(-587401264));
            TraceHelper.TraceVerbose(String.Format("Storage {0} has bookmark that contains {1} value.", sId, strActiveTime));
        }

        if (!string.IsNullOrEmpty(strActiveTime))
        {
            additionalData.Timestamp = Convert.ToDateTime(strActiveTime);
            additionalData.Source = oInputEventBookmark.Identity;

            TraceHelper.TraceVerbose(
                string.Format(StringLookup.GetString(-587399328),
                additionalData.Timestamp, additionalData.Source)
                );
        }

        return additionalData;
    }
}
