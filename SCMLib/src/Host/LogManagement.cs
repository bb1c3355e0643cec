// Part of SCMLib, missing from the tree and written from its callers (166 DcsShim, 168 Ellavan.WSA.Host).
using System;
using System.Diagnostics;
using System.Globalization;
using Ellavan.Common.Logger.ObjectModel;
using Microsoft.Win32;
using SCMLib.LogManagement;

namespace SCMLib.LogManagement
{
    /// <summary>An event for the application event log: id, category, type and its insertion strings.</summary>
    public sealed class GeneralEvent
    {
        public GeneralEvent(int eventId, int category, EventLogEntryType entryType, params string[] parameters)
        {
            EventId = eventId;
            Category = category;
            EntryType = entryType;
            Parameters = parameters;
        }

        public int EventId { get; }
        public int Category { get; }
        public EventLogEntryType EntryType { get; }
        public string[] Parameters { get; }
    }

    public static class GeneralEvents
    {
        private const int ErrorCategory = 1;
        private const int ErrorNoTargetId = 1000;
        private const int ErrorDataLossWoMpId = 1001;

        /// <summary>An error of a collection for a site (the target), with its message.</summary>
        public static GeneralEvent ErrorNoTarget(string siteName, string message)
        {
            return new GeneralEvent(ErrorNoTargetId, ErrorCategory, EventLogEntryType.Error, siteName ?? string.Empty, message);
        }

        /// <summary>An error that loses data and belongs to no monitoring plan.</summary>
        public static GeneralEvent ErrorDataLossWoMp(string message)
        {
            return new GeneralEvent(ErrorDataLossWoMpId, ErrorCategory, EventLogEntryType.Error, message);
        }
    }

    /// <summary>Writes events to the application event log under a source (the process's name when none is given).</summary>
    public class EventLogWrapper
    {
        protected readonly string eventLogSource;

        public EventLogWrapper() : this(null)
        {
        }

        public EventLogWrapper(string source)
        {
            eventLogSource = string.IsNullOrEmpty(source) ? Funcs.GetProcessFileName() : source;
        }

        public void WriteGeneralEvent(GeneralEvent generalEvent)
        {
            WriteEvent(generalEvent.EventId, generalEvent.Category, generalEvent.EntryType, generalEvent.Parameters);
        }

        public virtual void WriteEvent(int eventId, int category, EventLogEntryType entryType, string[] parameters)
        {
            EventLog.WriteEvent(eventLogSource, new EventInstance(eventId, category, entryType), (object[])parameters);
        }
    }
}

namespace SCMLib
{
    /// <summary>
    /// The process's trace: writes through Ellavan.Common.Logger to the directory listeners the
    /// process has added. Init adds the default listener, which is ignored when the process has
    /// added its own first.
    /// </summary>
    public static class Tracer
    {
        public static void Init(uint value)
        {
            Ellavan.Common.Logger.Client.Logger.AddDirectoryListener();
        }

        public static void TraceInfo(string message)
        {
            Ellavan.Common.Logger.Client.Logger.TraceInformation(message);
        }

        public static void TraceFormatInfo(string format, params object[] args)
        {
            TraceInfo(args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>Sends the trace source to the listener added under the key.</summary>
        public static void BindTraceSourceIdToDirectoryListener(Guid listenerKey, TraceSourceId source)
        {
            Ellavan.Common.Logger.Client.Logger.AddOrUpdateSource(listenerKey, source);
        }
    }

    /// <summary>
    /// Size limits of the trace files of each listener, read from the application server's key
    /// (values "&lt;listener&gt;FilesCount" and "&lt;listener&gt;LogSizeMB"); defaults where unset.
    /// </summary>
    public static class LoggerSettingReader
    {
        public enum WellKnownDirectoryListener
        {
            Host,
            Event,
            State,
            WrnDbData,
            WrnPrepareData
        }

        private const string SettingsKey = @"Software\Wow6432Node\Ellavan\Auditor\ApplicationServer";
        private const int DefaultFilesCount = 10;
        private const int DefaultFileSizeMB = 10;

        public static int GetFileCount(WellKnownDirectoryListener listener)
        {
            return ReadInt(listener + "FilesCount", DefaultFilesCount);
        }

        public static int GetFileSizeMB(WellKnownDirectoryListener listener)
        {
            return ReadInt(listener + "LogSizeMB", DefaultFileSizeMB);
        }

        private static int ReadInt(string valueName, int defaultValue)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SettingsKey))
                {
                    object value = key?.GetValue(valueName);
                    return value is int number && number > 0 ? number : defaultValue;
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Unable to read {0}\\{1}: {2}", SettingsKey, valueName, ex.Message);
                return defaultValue;
            }
        }
    }
}
