/*
 * Keeps the latest DateTime seen for each string key and writes them out as a packed file.
 * RecordLatest keeps the greater time per key; SaveAndPack writes one line per key to a temporary
 * text file, packs it with ADDumperClass.PackFile and deletes the text file. AcquireLock and
 * ReleaseLock wrap an instance Mutex, which neither RecordLatest nor SaveAndPack takes themselves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Ellavan.ADA.Common;

/// <summary>
/// Keeps the latest time recorded for each key and saves them to a packed file.
/// </summary>
sealed class TimestampLedger
{
    private readonly bool traceEnabled;
    private int lockOwnerThreadId;
    private readonly Dictionary<string, DateTime> latestTimes = new Dictionary<string, DateTime>();
    private readonly Mutex ledgerMutex = new Mutex();

    private TimestampLedger()
    {
    }

    public TimestampLedger(bool traceEnabled) : this()
    {
        this.traceEnabled = traceEnabled;
    }

    public void AcquireLock()
    {
        ledgerMutex.WaitOne();
        // Records which managed thread holds the mutex; ReleaseLock resets it to 0.
        lockOwnerThreadId = Thread.CurrentThread.ManagedThreadId;
    }

    public void ReleaseLock()
    {
        lockOwnerThreadId = 0;
        // A Mutex must be released by the thread that acquired it, so this call belongs on the
        // same thread as the matching AcquireLock.
        ledgerMutex.ReleaseMutex();
    }

    public void RecordLatest(string key, DateTime time)
    {
        DateTime current;
        if (latestTimes.TryGetValue(key, out current))
        {
            // Equal or earlier times are ignored, so a key keeps its first time among ties.
            if (time > current)
            {
                latestTimes.Remove(key);
                latestTimes.Add(key, time);
            }
        }
        else
        {
            latestTimes.Add(key, time);
        }
    }

    public void SaveAndPack(string packedFileName)
    {
        string textFileName = packedFileName + ResourceStrings.GetString(-1403088323);
        if (traceEnabled)
        {
            Trace.TraceInformation(ResourceStrings.GetString(-1403087924) + textFileName);
        }
        // The text file sits beside the packed file, named from it with a resource suffix, and is
        // replaced if it already exists.
        StreamWriter writer = File.CreateText(textFileName);
        foreach (KeyValuePair<string, DateTime> entry in latestTimes)
        {
            writer.WriteLine(entry.Key + ResourceStrings.GetString(-1403018663) + entry.Value.ToString(ResourceStrings.GetString(-1403091919)));
        }
        writer.Close();
        if (traceEnabled)
        {
            Trace.TraceInformation(ResourceStrings.GetString(-1403087896));
        }
        ADDumperClass.PackFile(textFileName, packedFileName);
        if (traceEnabled)
        {
            Trace.TraceInformation(ResourceStrings.GetString(-1403087996));
        }
        // Deleted only after PackFile returns, so an exception during packing leaves the text file
        // in place.
        File.Delete(textFileName);
        if (traceEnabled)
        {
            Trace.TraceInformation(ResourceStrings.GetString(-1403087965));
        }
    }
}
