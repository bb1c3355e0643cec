/*
 * Collects mailbox audit events on a background thread and writes them to compressed data files,
 * each paired with a stat file. Read first merges the saved stat files into one storage, then
 * polls the static EventBatchQueue for batches. It drops some events, appends the rest to a
 * temporary XML file, and records each mailbox's latest access in the storage. NeedSave hands the
 * temp file to ProcessCollectedData whenever the event count passes the partition size, and once
 * more on stop. Start and Stop share the stop flag under _sync, and Stop joins the thread so that
 * final save finishes.
 */
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit.EventWriter;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

internal sealed class MailboxAuditLogWorker
{
    /// <summary>
    /// Supplies the paths for stat, temp and result files, and the stat files merged at startup.
    /// </summary>
    private readonly MailboxAuditLogRepositoryManager _repository;
    private Thread _thread;
    private readonly object _sync = new object();
    /// <summary>
    /// Written by the caller's thread in Start and Stop and read by the worker thread, so it is
    /// only touched under _sync.
    /// </summary>
    private bool _isStopRequested;
    private readonly int _selectedUsersSessionPartitionSize;
    /// <summary>
    /// Optional; when null, only owner logons and AccessDenied results are dropped.
    /// </summary>
    private readonly IMailboxAuditEventFilter _eventFilter;

    public MailboxAuditLogWorker(MailboxAuditLogRepositoryManager repository, int selectedUsersSessionPartitionSize, IMailboxAuditEventFilter eventFilter = null)
    {
        _selectedUsersSessionPartitionSize = selectedUsersSessionPartitionSize;
        _repository = repository;
        _eventFilter = eventFilter;
    }

    public void Start(MailboxAuditLogCollectorSettings fileSettings)
    {
        // Stop never clears _thread, so an instance can be started once; a second Start always
        // throws.
        if (_thread != null)
            throw new Exception();
        SetIsListeningInterupted(false);
        _thread = new Thread(Read);
        // The settings are passed as Read's state argument, but Read does not use them.
        _thread.Start(fileSettings);
        Trace.TraceInformation("Collector for MailboxAuditLog started");
    }

    private void SetIsListeningInterupted(bool val)
    {
        lock (_sync) { _isStopRequested = val; }
    }

    private bool GetIsListeningInterupted()
    {
        lock (_sync)
        {
            return _isStopRequested;
        }
    }

    public void Stop()
    {
        // The flag is set before joining so the worker's polling loop can notice it and leave; if
        // Start was never called there is nothing to join.
        SetIsListeningInterupted(true);

        if (_thread != null)
        {
            _thread.Join();
        }
    }

    /// <summary>
    /// Widens the given range in place: callers start min at DateTime.MaxValue and max at
    /// DateTime.MinValue, so an empty sequence leaves both untouched.
    /// </summary>
    private static void GetLastAccessedTime(IEnumerable<MailboxAuditLogEvent> rawData,
        ref DateTime minLastAccessedTime,
        ref DateTime maxLastAccessedTime)
    {
        foreach (var item in rawData)
        {
            if (item.LastAccessed > maxLastAccessedTime)
                maxLastAccessedTime = item.LastAccessed;

            if (item.LastAccessed < minLastAccessedTime)
                minLastAccessedTime = item.LastAccessed;
        }
    }

    /// <summary>
    /// Overwrites the stored login and time only if no login is stored, no time is stored, the
    /// stored time fails to parse, or the stored time is not later than lastAccessed. A newer
    /// stored value is therefore never replaced by an older batch.
    /// </summary>
    private void SetLastStatForMailbox(SimpleStorage stat, string mailboxId, string userLogin, DateTime lastAccessed)
    {
        if (!String.IsNullOrEmpty(stat.GetData(MailboxAuditLogStorageNames.DataSection, mailboxId, MailboxAuditLogStorageNames.UserLogin)))
        {
            var lastAccessedStr = stat.GetData(MailboxAuditLogStorageNames.DataSection, mailboxId, MailboxAuditLogStorageNames.LastAccessed);
            if (!String.IsNullOrEmpty(lastAccessedStr))
            {
                try
                {
                    var lastAccessedParsed = Convert.ToDateTime(lastAccessedStr);
                    if (lastAccessedParsed > lastAccessed)
                        return;
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception while parsing stat LastAccessed field : " + ex.ToString());
                }
            }
        }
        stat.AddData(MailboxAuditLogStorageNames.DataSection, mailboxId, MailboxAuditLogStorageNames.UserLogin, userLogin);
        // Stored in UTC with the "u" format so the string can be parsed back by Convert.ToDateTime
        // on a later call.
        stat.AddData(MailboxAuditLogStorageNames.DataSection, mailboxId, MailboxAuditLogStorageNames.LastAccessed, lastAccessed.ToUniversalTime().ToString("u"));
    }

    private void Read(object state)
    {
        SimpleStorage resultStat = null;

        // Every listed stat file is read; the first becomes the base storage and each later one is
        // merged into it.
        var dataFileCount = _repository.GetLastStatFilesNames();
        if (dataFileCount != null && dataFileCount.Any())
        {
            foreach (var statFile in dataFileCount)
            {
                var readedStat = SimpleStorage.ReadFromXml(statFile);
                if (resultStat == null)
                {
                    resultStat = readedStat;
                    continue;
                }

                resultStat.MergeStorage(readedStat);
            }
        }
        else
        {
            resultStat = new SimpleStorage();
        }

        // Leftover temp files are removed before the temp path is built, so the new temp file
        // starts empty.
        _repository.RemoveTempFiles();

        var tempDataFilePath = _repository.ConstructTempDataFilePath();
        var eventCount = 0;
        {
            {
                var minLastAccessedTime = DateTime.MaxValue;
                var maxLastAccessedTime = DateTime.MinValue;
                var nonOwnerMb = false;
                MailboxAuditLogXmlWriter xmlWriter = null;
                try
                {
                    while (!GetIsListeningInterupted())
                    {
                        // After NeedSave disposes and nulls the writer, a new one is opened on the
                        // same temp path here.
                        xmlWriter = xmlWriter ?? new MailboxAuditLogXmlWriter(tempDataFilePath);
                        while (EventBatchQueue.HasNoBatches())
                        {
                            // Polls every 20 ms and checks the stop flag each time; that break
                            // only leaves this wait loop, and the check below leaves the outer
                            // loop.
                            Thread.Sleep(20);
                            if (GetIsListeningInterupted())
                                break;
                        }

                        if (GetIsListeningInterupted())
                            break;

                        var rawData = EventBatchQueue.DequeueBatch().ToList();
                        if (CollectionHelper.HasItems(rawData))
                        {
                            var first = rawData.First();

                            // A batch of exactly one event with an empty LogonType writes no
                            // events. It still updates the stat, and it sets the flag that forces
                            // a save even when no events were counted.
                            var nonOwnerMb0 = rawData.Count() == 1 && String.IsNullOrEmpty(first.LogonType);
                            nonOwnerMb = nonOwnerMb || nonOwnerMb0;

                            // The stat entry comes from the batch's first event, and it is
                            // recorded before any events are dropped.
                            SetLastStatForMailbox(resultStat, first.Mailbox.Id.ToString(), first.Identity, first.LastAccessed);
                            if (!nonOwnerMb0)
                            {
                                var prev = rawData.Count;
                                // The query is lazy and is evaluated again by each later use: the
                                // range update, both Count calls and Write.
                                var readedEvents = rawData.Where(m => !m.OperationResult.Equals("AccessDenied", StringComparison.OrdinalIgnoreCase))
                                                          .Where(this.NeedReadEvent);
                                GetLastAccessedTime(readedEvents, ref minLastAccessedTime, ref maxLastAccessedTime);

                                // The difference is every dropped event, AccessDenied, owner and
                                // filtered alike. For example, 10 events with 7 kept logs "3 same
                                // events skipped".
                                prev -= readedEvents.Count();

                                if (prev != 0)
                                {
                                    Trace.TraceInformation(prev + " same events skipped");
                                }
                                eventCount += readedEvents.Count();
                                xmlWriter.Write(readedEvents);
                            }

                            // With a partition size of 500, a count of 501 triggers a save and the
                            // counter goes back to 0; at 500 the events keep accumulating.
                            eventCount = NeedSave(eventCount, _selectedUsersSessionPartitionSize, ref xmlWriter, nonOwnerMb,
                                tempDataFilePath, resultStat, minLastAccessedTime, maxLastAccessedTime);
                        }
                    }

                    // A threshold of -1 makes any count, even 0, pass. So whatever was written
                    // since the last save is processed on stop, provided a writer is open.
                    NeedSave(eventCount, -1, ref xmlWriter, nonOwnerMb, tempDataFilePath, resultStat, minLastAccessedTime, maxLastAccessedTime);
                }
                catch (Exception ex)
                {
                    // Any exception ends the thread: the temp file is discarded and the exception
                    // is rethrown.
                    xmlWriter?.Dispose();
                    FileHelper.DeleteFileSafe(tempDataFilePath);
                    Trace.TraceError("MailboxAuditLog thread exception occured : " + ex.ToString());
                    throw;
                }
            }
        }
    }

    private int NeedSave(int origNumber, int thresHold, ref MailboxAuditLogXmlWriter xmlWriter, bool nonOwnerMb, string tmpFileName,
        SimpleStorage stat, DateTime minLastAccessedTime, DateTime maxLastAccessedTime)
    {
        // Returns the count unchanged when nothing is saved, so the caller keeps accumulating.
        if (origNumber > thresHold && xmlWriter != null)
        {
            xmlWriter.Dispose();
            xmlWriter = null;
            ProcessCollectedData(origNumber, nonOwnerMb, tmpFileName, stat, minLastAccessedTime, maxLastAccessedTime);
            return 0;
        }

        return origNumber;
    }

    private bool FilterMailboxAuditLogEvent(MailboxAuditLogEvent x)
    {
        // True from the filter means the event is excluded, as NeedReadEvent negates it.
        if (_eventFilter == null)
            return false;

        return _eventFilter.Filter(x);
    }

    private void ProcessCollectedData(int eventCount, bool nonOwnerMb, string tempDataFilePath, SimpleStorage stat, DateTime from, DateTime to)
    {
        DateTime fileCreateDateTime = DateTime.Now;

        var consoleMessage = "Saving events : " + eventCount;
        Trace.TraceInformation(consoleMessage);

        // With no events and no flagged batch, the temp file is deleted and no stat file is
        // written.
        if (eventCount == 0 && nonOwnerMb == false)
        {
            FileHelper.DeleteFileSafe(tempDataFilePath);

            Trace.TraceInformation("User's session collected data removed");
            return;
        }

        string resultDataPath = string.Empty;
        string resultStatPath = string.Empty;
        try
        {
            resultDataPath = _repository.ConstructDataFilePath(from, to, fileCreateDateTime);

            // Adds one second to the creation time until the data name is unused. The stat path
            // below uses the adjusted time, so both files share one timestamp.
            while (System.IO.File.Exists(resultDataPath))
            {
                fileCreateDateTime = fileCreateDateTime.AddSeconds(1);
                resultDataPath = this._repository.ConstructDataFilePath(from, to, fileCreateDateTime);
            }

            resultStatPath = _repository.ConstructStatFilePath(from, to, fileCreateDateTime);
            // The stat is saved before compression; if compression then fails, both result files
            // are deleted.
            stat.SaveToXml(resultStatPath);
        }
        catch (Exception ex)
        {
            // Failures while building paths or saving the stat are rethrown and reach Read's
            // catch, which stops the worker.
            FileHelper.DeleteFileSafe(tempDataFilePath);
            FileHelper.DeleteFileSafe(resultStatPath);
            Trace.TraceError("An exception occurred during saving temp data file : " + ex.ToString());
            throw;
        }

        if (System.IO.File.Exists(tempDataFilePath))
        {
            try
            {
                FileHelper.DeleteFileSafe(resultDataPath);
                Trace.TraceInformation("Compressing collected data file : from " + tempDataFilePath + "to " + resultDataPath);
                CompressedFile.Compress(tempDataFilePath, resultDataPath);
                Trace.TraceInformation("Collected data file saved");
            }
            catch (Exception ex)
            {
                FileHelper.DeleteFileSafe(resultStatPath);
                FileHelper.DeleteFileSafe(resultDataPath);
                Trace.TraceError("Exception occured during compressing data file : " + ex.ToString());
            }

            // Deleted whether compression succeeded or not, so a failed compression loses that
            // partition's events.
            FileHelper.DeleteFileSafe(tempDataFilePath);
        }
        else
        {
            Trace.TraceWarning("Temp data file " + tempDataFilePath + " does not exist. Collected data file will not be saved.");
            FileHelper.DeleteFileSafe(resultStatPath);
        }
    }

    private bool NeedReadEvent(MailboxAuditLogEvent x)
    {
        var mailboxAuditLogEvent = x;
        // Owner logons are never written; the event filter is only consulted for other logon
        // types.
        if (mailboxAuditLogEvent.LogonType.Equals("Owner", StringComparison.OrdinalIgnoreCase))
            return false;

        return !FilterMailboxAuditLogEvent(x);
    }
}
