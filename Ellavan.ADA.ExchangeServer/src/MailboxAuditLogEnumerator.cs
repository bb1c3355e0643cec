/*
 * Reads mailbox audit events in sequence from a list of compressed log files. Each file is opened
 * through CompressedFile as a UTF-8 stream, and events are read with a MailboxAuditLogXmlReader
 * over its base stream. fItemIndex marks the file being read, which CurrentFile returns. MoveNext
 * opens the first file lazily, and a null event moves reading to the next file until the last one
 * is exhausted. Each switch closes the previous stream and reader before opening the next, so only
 * one file is open at a time.
 */
using System;
using System.IO;
using System.Text;
using Ellavan.ADA.ExchangeServer;
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

/// <summary>
/// Represents a forward-only enumerator of mailbox audit events read from compressed log files.
/// </summary>
internal sealed class MailboxAuditLogEnumerator : System.Collections.Generic.IEnumerator<MailboxAuditLogEvent>
{
    public MailboxAuditLogEnumerator(System.Collections.Generic.IEnumerable<AuditLogEventFile> items)
    {
        fItems.AddRange(items);
    }

    public MailboxAuditLogEvent Current => fCurrent;

    private void SetCurrent(MailboxAuditLogEvent value)
    {
        fCurrent = value;
    }

    public void Dispose()
    {
        CloseCurrentXmlReader();
    }

    object System.Collections.IEnumerator.Current => Current;

    private void ResetXmlReader()
    {
        CloseCurrentXmlReader();

        // Opens the file at fItemIndex. Callers move the index only within the list before calling
        // this.
        var file = new CompressedFile(fItems[fItemIndex].FileName);
        fSource = file.BeginUsingStreamReader(Encoding.UTF8);
        fXmlReader = new MailboxAuditLogXmlReader(fSource.BaseStream);
    }

    private MailboxAuditLogEvent ReadEvent()
    {
        return fXmlReader.ReadEvent();
    }

    // return false if there are no more events
    public bool MoveNext()
    {
        if (!fItems.HasItems())
        {
            return false;
        }

        if (fSource == null)
        {
            ResetXmlReader();
        }

        SetCurrent(ReadEvent());
        // A null event ends the current file. Reading advances so empty files are skipped, and the
        // method returns false after the last file.
        while (Current == null)
        {
            if (!TryNextFile())
            {
                return false;
            }
            SetCurrent(ReadEvent());
        }
        return true;
    }

    public AuditLogEventFile CurrentFile()
    {
        return fItems[fItemIndex];
    }

    public void Reset()
    {
        // Reopens the first file at once rather than waiting for the next MoveNext.
        fItemIndex = 0;
        ResetXmlReader();
    }

    private bool TryNextFile()
    {
        // fItemIndex is the open file, so this returns false once that file is the last one.
        if (fItemIndex + 1 == fItems.Count)
        {
            return false;
        }

        fItemIndex++;
        ResetXmlReader();
        return true;
    }

    private void CloseCurrentXmlReader()
    {
        if (fSource != null)
        {
            fSource.Close();
            fSource.Dispose();
            fSource = null;
        }

        if (fXmlReader != null)
        {
            fXmlReader.Dispose();
        }
    }

    private System.IO.StreamReader fSource;
    private MailboxAuditLogXmlReader fXmlReader;
    private System.Collections.Generic.List<AuditLogEventFile> fItems = new System.Collections.Generic.List<AuditLogEventFile>();
    private int fItemIndex;
    private MailboxAuditLogEvent fCurrent;

}
