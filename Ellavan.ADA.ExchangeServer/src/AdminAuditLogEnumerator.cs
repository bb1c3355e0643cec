/*
 * Reads administrator audit log events one at a time from a list of event files, opening an
 * AdminAuditLoggingEventXmlReader for each file in turn and moving on when the open file yields a
 * null event. The file list is copied at construction. fItemIndex marks the next file to open, and
 * fSource holds the reader in use. Files that no longer exist on disk are traced and skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.ExchangeServer;
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.Common.Services;

/// <summary>
/// Represents a forward-only enumerator of AdminAuditLogging Events using the exchange xml format. 
/// </summary>
internal sealed class AdminAuditLogEnumerator : IEnumerator<AdminAuditLogEvent>
{
    public AdminAuditLogEnumerator(IEnumerable<AuditLogEventFile> items)
    {
        fItems.AddRange(items);
    }

    public AdminAuditLogEvent Current => fCurrent;

    private void SetCurrent(AdminAuditLogEvent value)
    {
        fCurrent = value;
    }

    public void Dispose()
    {
        fSource?.Dispose();

        fIsDisposed = true;
    }

    object IEnumerator.Current => Current;

    public bool MoveNext()
    {
        // Once Dispose has set the flag, MoveNext goes through ThrowHelper instead of reading on.
        ThrowHelper.ThrowIfDisposed(fIsDisposed, GetType().Name);

        if (!fItems.HasItems())
        {
            return false;
        }

        // No reader is open on the first call, so the first existing file is opened here. The call
        // returns false if none exist.
        if (fSource == null && !TryBeginUsingNextAvailableFile())
        {
            return false;
        }

        //Set Current with the first ReadEvent
        SetCurrent(fSource.ReadEvent());
        // A null event means the open file is exhausted. Reading advances until an event is found
        // or no files remain, so empty files are passed over.
        while (Current == null)
        {
            if (!TryBeginUsingNextAvailableFile())
            {
                return false;
            }

            SetCurrent(fSource.ReadEvent());
        }
        return true;
    }

    public void Reset()
    {
        fSource?.Dispose();
        fItemIndex = 0;
        fSource = null;
    }

    /// <summary>
    /// Example: with three files where the second is missing, the first call opens file 0 and sets
    /// fItemIndex to 1. The next call traces file 1 as missing, opens file 2 and sets fItemIndex to
    /// 3. Any call after that returns false.
    /// </summary>
    private bool TryBeginUsingNextAvailableFile()
    {
        if (fItemIndex == fItems.Count)
        {
            return false;
        }

        fSource?.Dispose(); // dispose last file

        while (!File.Exists(fItems[fItemIndex].FileName))
        {
            Trace.TraceError("Audit log file is missing: " + fItems[fItemIndex].FileName);
            if (++fItemIndex == fItems.Count)
            {
                return false;
            }
        }

        Trace.TraceInformation("Reading audit log file: " + fItems[fItemIndex].FileName);
        fSource = new AdminAuditLoggingEventXmlReader(fItems[fItemIndex].FileName);
        fItemIndex++;
        return true;
    }

    private AdminAuditLoggingEventXmlReader fSource;
    private List<AuditLogEventFile> fItems = new List<AuditLogEventFile>();
    private int fItemIndex;
    private bool fIsDisposed;

    private AdminAuditLogEvent fCurrent;
}
