/*
 * A static logging facade sends each message to one writer: the calling thread's writer, a named
 * writer, or else a process-wide default writer. Each writer is either a directory listener that
 * writes log files or a trace source attached to such a listener by its id. The static constructor
 * takes the level, file size and file count from App.config. Init then loads these settings from a
 * settings file, unless App.config changed them, and replaces the default writer. Register and
 * AddWriter copy the current listener id, plan id and settings, so they should be called after
 * Init. When no writer applies, log calls write nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ellavan.Common.DataPathResolver;
using Ellavan.Common.Logger;
using Ellavan.Common.Logger.Client;
using Ellavan.Common.Logger.ObjectModel;
using Ellavan.Common.Logger.ObjectModel.HeaderFormatting;
using Ellavan.O365.Teams.Common.Utils;
using ILogWriter = Ellavan.O365.Teams.Common.Logging.ILogWriter;
using TraceLevel = Ellavan.Common.Logger.ObjectModel.TraceLevel;
using ClientLogger = Ellavan.Common.Logger.Client.Logger;

namespace Ellavan.O365.Teams.Common.Logging
{
    public static class Logger
    {
        /// <summary>
        /// Maps a managed thread id to the writer created by Register. Writers looks up the calling
        /// thread here, and an entry stays until DisposeWriter removes it.
        /// </summary>
        private static readonly ConcurrentDictionary<int, ILogWriter> s_threadMapper = new ConcurrentDictionary<int, ILogWriter>();
        /// <summary>
        /// Starts with the defaults Info, 100 MB and 2 files. It is replaced by App.config values
        /// or by the settings Init loads. Register and AddWriter copy its values at the moment they
        /// create a writer.
        /// </summary>
        private static TraceSettings s_traceSettings = new TraceSettings();
        /// <summary>
        /// Set when App.config holds at least one value that differs from the defaults. In that
        /// case Init keeps those values and does not read the settings file.
        /// </summary>
        private static bool s_appSettingsUpdated = false;
        /// <summary>
        /// Empty until Init assigns a new Guid. A writer created by Register or AddWriter before
        /// Init is attached to Guid.Empty, and one created before a later Init keeps the earlier
        /// id.
        /// </summary>
        private static Guid s_directoryListenerId = Guid.Empty;
        private static string s_monitoringPlanId = string.Empty;
        private static ILogWriter s_defaultLogger;
        /// <summary>
        /// Keys compare by name without regard to case, so calling AddWriter again with an equal
        /// name replaces the entry.
        /// </summary>
        private static readonly ConcurrentDictionary<NamedWriterId, ILogWriter> s_namedWriters = new ConcurrentDictionary<NamedWriterId, ILogWriter>();

        static Logger()
        {
            // A key that is missing or fails to parse keeps the current default, e.g.
            // LogFileSizeMb set to "abc" leaves 100.
            var appSettings = new TraceSettings
            {
                Level = Enum.TryParse(ConfigurationManager.AppSettings.Get(nameof(TraceSettings.Level)), out TraceLevel level) ? level : s_traceSettings.Level,
                LogFileSizeMb = int.TryParse(ConfigurationManager.AppSettings.Get(nameof(TraceSettings.LogFileSizeMb)), out int size) ? size : s_traceSettings.LogFileSizeMb,
                LogFileCount = int.TryParse(ConfigurationManager.AppSettings.Get(nameof(TraceSettings.LogFileCount)), out int count) ? count : s_traceSettings.LogFileCount
            };

            // Only a difference from the defaults sets the flag. An App.config that restates Info,
            // 100 and 2 leaves it false, so Init still reads the settings file.
            s_appSettingsUpdated = appSettings.Level != s_traceSettings.Level
                      || appSettings.LogFileSizeMb != s_traceSettings.LogFileSizeMb
                      || appSettings.LogFileCount != s_traceSettings.LogFileCount;

            if (s_appSettingsUpdated)
            {
                Trace.TraceInformation("Log config was updated in App.config and will be used to initialize all processes.");
                s_traceSettings = appSettings;
            }

            // Init reads the entry assembly's name, so it runs here only when there is an entry
            // assembly. Called with no plan id, it makes the default writer log under the TestLog
            // folder.
            if (Assembly.GetEntryAssembly() != null)
            {
               Init(null);
            }
        }

        private static ILogWriter GetDefaultLogger()
        {
            return s_defaultLogger;
        }

        /// <summary>
        /// Write-only; Init uses it to swap in each new default writer.
        /// </summary>
        public static ILogWriter DefaultLogger
        {
            set
            {
                s_defaultLogger = value;
            }
        }

        /// <summary>
        /// May be called again, e.g. once a plan id is known. Each call creates a new listener id
        /// and a new default writer.
        /// </summary>
        public static void Init(string monitoringPlanId, string taskIdSuffix = null)
        {
            s_monitoringPlanId = monitoringPlanId;
            s_directoryListenerId = Guid.NewGuid();
            if (!s_appSettingsUpdated)
            {
                // With a plan id, the file in the plan's subfolder is tried first and then the one
                // in the shared logger folder. If neither loads, the defaults are written to the
                // shared folder and used.
                s_traceSettings = TraceSettings.LoadOrCreate(RegistryDataPathResolver.CreateInstance().ResolveDataPath(WellKnownDataPath.ShortTerm + Constants.LoggerDataPath), monitoringPlanId);
            }

            // Keeps the last dot-separated segment of the name, e.g. "A.B.Worker" with
            // taskIdSuffix "7" gives "Worker-7".
            string name = (Assembly.GetEntryAssembly().GetName().Name.Split('.').Last() ?? string.Empty);
            if (!string.IsNullOrEmpty(taskIdSuffix))
            {
                name += "-" + taskIdSuffix;
            }

            // The new writer is installed before the old one is disposed, so the default is never
            // left unset during the swap. Disposing the old writer removes its directory listener,
            // which was registered under the previous id.
            var oldWriter = GetDefaultLogger();
            DefaultLogger = new EllavanWriter(s_directoryListenerId, monitoringPlanId, name, s_traceSettings.Level,
                true, s_traceSettings.LogFileSizeMb, s_traceSettings.LogFileCount);
            oldWriter?.Dispose();
        }

        /// <summary>
        /// Adds new write inside this thread.
        /// </summary>
        public static void Register(string name)
        {
            // A thread that registers again replaces its entry. The writer is a trace source on
            // the current directory listener, not a listener of its own.
            s_threadMapper[Thread.CurrentThread.ManagedThreadId] = new EllavanWriter(s_directoryListenerId, s_monitoringPlanId,
                name, s_traceSettings.Level, false, s_traceSettings.LogFileSizeMb, s_traceSettings.LogFileCount);
        }

        /// <summary>
        /// Logs error message.
        /// </summary>
        /// <param name="msg">Error message.</param>
        public static void Error(string msg)
        {
            // Writers yields at most one writer, so the message goes to a single target.
            foreach (var writer in Writers())
                writer.Error(msg);
        }

        /// <summary>
        /// Logs error exception.
        /// </summary>
        /// <param name="ex">Error exception.</param>
        public static void Error(Exception ex)
        {
            // ex.ToString() includes the exception type, message and stack trace.
            foreach (var writer in Writers())
                writer.Error(ex.ToString());
        }

        /// <summary>
        /// Logs error message and error exception.
        /// </summary>
        /// <param name="msg">Error message.</param>
        /// <param name="ex">Error exception.</param>
        public static void Error(string msg, Exception ex)
        {
            // Trailing colons are trimmed so the separator is not doubled, e.g. "Failed:" becomes
            // "Failed:", a newline, then the exception text.
            foreach (var writer in Writers())
                writer.Error((msg.TrimEnd(':')) + ":" + Environment.NewLine + ex.ToString());
        }

        /// <summary>
        /// Logs warning message.
        /// </summary>
        /// <param name="msg">Warning message.</param>
        public static void Warning(string msg)
        {
            foreach (var writer in Writers())
                writer.Warning(msg);
        }

        /// <summary>
        /// Logs warning message and error exception.
        /// </summary>
        /// <param name="msg">Warning message.</param>
        /// <param name="ex">Warning exception.</param>
        public static void Warning(string msg, Exception ex)
        {
            // The warning carries only the exception message. The full text with its stack trace
            // goes out at Debug level.
            foreach (var writer in Writers())
            {
                writer.Warning(msg + ": " + ex.Message);
                writer.Debug(ex.ToString());
            }
        }

        /// <summary>
        /// Logs info message.
        /// </summary>
        /// <param name="msg">Info message.</param>
        public static void Info(string msg)
        {
            foreach (var writer in Writers())
                writer.Info(msg);
        }

        /// <summary>
        /// Checks whether verbose messages are logged.
        /// </summary>
        public static bool IsEnabledForVerbose()
        {
            // Assumes larger TraceLevel values mean more detail. It checks the shared settings,
            // not any level held by a writer.
            return s_traceSettings.Level >= TraceLevel.Verbose;
        }

        /// <summary>
        /// Logs verbose message.
        /// </summary>
        /// <param name="msg">Verbose message.</param>
        public static void Verbose(string msg)
        {
            foreach (var writer in Writers())
                writer.Verbose(msg);
        }

        /// <summary>
        /// Checks whether debug messages are logged.
        /// </summary>
        public static bool IsEnabledForDebug()
        {
            // Uses the same ordering assumption as IsEnabledForVerbose.
            return s_traceSettings.Level >= TraceLevel.Debug;
        }

        /// <summary>
        /// Logs debug message.
        /// </summary>
        /// <param name="msg">Debug message.</param>
        public static void Debug(string msg)
        {
            foreach (var writer in Writers())
                writer.Debug(msg);
        }

        public static void DisposeWriter()
        {
            // Removes only the calling thread's writer; the default writer stays in place.
            DisposeWriter(Thread.CurrentThread.ManagedThreadId);
        }

        /// <summary>
        /// Lets one thread dispose another thread's writer. An unknown id is ignored.
        /// </summary>
        public static void DisposeWriter(int threadId)
        {
            if (s_threadMapper.TryRemove(threadId, out ILogWriter writer))
            {
                writer.Dispose();
            }
        }

        /// <summary>
        /// Manages calling all writers.
        /// </summary>
        static IEnumerable<ILogWriter> Writers()
        {
            // A thread-specific writer takes priority, and the default is used only when the
            // thread has none. This is an iterator, so the lookup happens when the caller
            // enumerates it.
            if (s_threadMapper.TryGetValue(Thread.CurrentThread.ManagedThreadId, out ILogWriter localWriter))
            {
                yield return localWriter;
            }
            else if (GetDefaultLogger() != null)
            {
                yield return GetDefaultLogger();
            }
        }

        /// <summary>
        /// Returns the key for the NamedWriterId overloads. Names compare without regard to case,
        /// so "Sync" and "sync" share one entry.
        /// </summary>
        public static NamedWriterId AddWriter(string name)
        {
            var id = new NamedWriterId(name);
            s_namedWriters[id] = new EllavanWriter(s_directoryListenerId, s_monitoringPlanId,
                name, s_traceSettings.Level, false, s_traceSettings.LogFileSizeMb, s_traceSettings.LogFileCount);

            return id;
        }

        /// <summary>
        /// Manages calling all writers with given name.
        /// </summary>
        public static IEnumerable<ILogWriter> GetWriters(NamedWriterId namedWriterId)
        {
            // Same fallback as Writers. An unknown or already disposed name logs to the default
            // writer.
            if (s_namedWriters.TryGetValue(namedWriterId, out ILogWriter localWriter))
            {
                yield return localWriter;
            }
            else if (GetDefaultLogger() != null)
            {
                yield return GetDefaultLogger();
            }
        }

        /// <summary>
        /// An unknown name is ignored. Later calls with this id fall back to the default writer.
        /// </summary>
        public static void DisposeWriter(NamedWriterId name)
        {
            if (s_namedWriters.TryRemove(name, out ILogWriter writer))
            {
                writer.Dispose();
            }
        }

        /// <summary>
        /// These overloads write through GetWriters, so each message reaches the named writer or,
        /// failing that, the default.
        /// </summary>
        public static void Error(NamedWriterId writerName, string msg)
        {
            foreach (var writer in GetWriters(writerName))
                writer.Error(msg);
        }

        public static void Warning(NamedWriterId writerName, string msg)
        {
            foreach (var writer in GetWriters(writerName))
                writer.Warning(msg);
        }

        public static void Info(NamedWriterId writerName, string msg)
        {
            foreach (var writer in GetWriters(writerName))
                writer.Info(msg);
        }

        public static void Verbose(NamedWriterId writerName, string msg)
        {
            foreach (var writer in GetWriters(writerName))
                writer.Verbose(msg);
        }

        public static void Debug(NamedWriterId writerName, string msg)
        {
            foreach (var writer in GetWriters(writerName))
                writer.Debug(msg);
        }
    }

    /// <summary>
    /// Identity is the name compared case-insensitively, so equal names act as the same key in the
    /// named-writer map.
    /// </summary>
    public class NamedWriterId
    {
        private readonly string m_name;

        public NamedWriterId(string name)
        {
            m_name = name;
        }

        public override bool Equals(object other)
        {
            var id = other as NamedWriterId;
            // ToString on the other id returns its name, so this compares the two names.
            return id != null && m_name.Equals(id.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Hashes the name without regard to case, matching Equals.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(m_name);
        }

        public override string ToString()
        {
            return m_name.ToString();
        }
    }

    /// <summary>
    /// Works in one of two modes: as a directory listener that owns log files, used for the default
    /// writer, or as a trace source attached to an existing listener.
    /// </summary>
    public class EllavanWriter : ILogWriter, IDisposable
    {
        private readonly Guid m_directoryListenerId;
        private readonly TraceSourceId m_traceSource;
        private readonly string m_name;

        public EllavanWriter(Guid directoryListenerId, string monitoringPlanId, string name, TraceLevel level, bool isDirectoryListener,
                             int logFileSizeMb = 100, int logFileCount = 2)
        {
            m_directoryListenerId = directoryListenerId;
            // The name is prefixed with the listener id, e.g. "<guid> [Worker]".
            m_name = $"{directoryListenerId} [{name}]";

            if (isDirectoryListener)
            {
                m_traceSource = null;

                // Plan id "42" gives the folder Logs\MonitoringPlans\42. A null or empty id gives
                // Logs\TestLog.
                string workflowSubfolder = !(string.IsNullOrEmpty(monitoringPlanId)) ? ("MonitoringPlans\\" + monitoringPlanId) : "TestLog";

                var dirListenerSettings = new DirectoryListenerInfo
                {
                    Path = RegistryDataPathResolver.CreateInstance().ResolveDataPath(WellKnownDataPath.Logs + "\\" + workflowSubfolder),
                    Name = name,
                    Level = level,
                    LogSize = logFileSizeMb,
                    FilesCount = logFileCount,
                    HeaderOptions = new HeaderOptions(HeaderConditions.HiddenProcess, new DefaultHeaderMessageProvider())
                };

                // The listener is registered under directoryListenerId, and Dispose removes it by
                // that same id.
                ClientLogger.AddDirectoryListener(directoryListenerId, dirListenerSettings);
            }
            else
            {
                // The source is attached to the listener with the given id, so its messages go to
                // that listener's files.
                m_traceSource = new TraceSourceId(name);
                ClientLogger.AddOrUpdateSource(directoryListenerId, m_traceSource);
            }
        }

        public string Name
        {
            get { return m_name; }
        }

        TraceSourceId TraceSource
        {
            // A directory-listener writer has no source of its own and writes through
            // TraceSourceId.Default.
            get { return m_traceSource ?? TraceSourceId.Default; }
        }

        #region ILogWriter Members

        public void Debug(string msg)
        {
            ClientLogger.Debug(TraceSource, msg);
        }

        public void Error(string msg)
        {
            ClientLogger.TraceError(TraceSource, msg);
        }

        public void Info(string msg)
        {
            ClientLogger.TraceInformation(TraceSource, msg);
        }

        public void Verbose(string msg)
        {
            ClientLogger.TraceVerbose(TraceSource, msg);
        }

        public void Warning(string msg)
        {
            ClientLogger.TraceWarning(TraceSource, msg);
        }

        /// <summary>
        /// Whether m_traceSource was set at construction decides which mode is torn down.
        /// </summary>
        public void Dispose()
        {
            if (m_traceSource != null)
            {
                ClientLogger.RemoveSource(m_traceSource);
            }
            else
            {
                ClientLogger.RemoveDirectoryListener(m_directoryListenerId);
            }
        }

        #endregion
    }

    /// <summary>
    /// Stored as XML through XmlSerializer, which uses the public parameterless constructor and the
    /// public read/write properties.
    /// </summary>
    public class TraceSettings
    {
        TraceLevel m_level = TraceLevel.Info;
        int m_logFileSizeMb = 100;
        int m_logFileCount  = 2;

        public TraceSettings()
        {
        }

        public int LogFileCount
        {
            get
            {
                return m_logFileCount;
            }
            set
            {
                m_logFileCount = value;
            }
        }

        public int LogFileSizeMb
        {
            get
            {
                return m_logFileSizeMb;
            }
            set
            {
                m_logFileSizeMb = value;
            }
        }

        public TraceLevel Level
        {
            get
            {
                return m_level;
            }
            set
            {
                m_level = value;
            }
        }

        /// <summary>
        /// Load settings or save default ones when doesn't exist.
        /// </summary>
        /// <param name="subFolder">optional folder, in which we look first</param>
        public static TraceSettings LoadOrCreate(string workingFolder,
                                                       string subFolder = null)
        {
            TraceSettings settings = null;

            // With a subfolder, its file is tried first with messages, then the working folder's
            // file silently. Without a subfolder, only the working folder is tried, silently.
            if (subFolder == null ||
                !TryLoad(Path.Combine(workingFolder, subFolder), out settings, false))
            {
                if (!TryLoad(workingFolder, out settings, subFolder == null))
                {
                    // Save default settings

                    Trace.TraceInformation("TraceSettings.xml not found");
                    // The defaults are returned whether or not saving them succeeds.
                    settings = new TraceSettings();
                    string file = Path.Combine(workingFolder, Constants.LoggerFileName);

                    // Save settings
                    try
                    {
                        // Creates the working folder before the file is written in it.
                        FileUtil.EnsureFolder(workingFolder, false);

                        using (StreamWriter s = new StreamWriter(Path.Combine(workingFolder, Constants.LoggerFileName)))
                        {
                            new System.Xml.Serialization.XmlSerializer(typeof(TraceSettings)).Serialize(s, settings);
                            Trace.TraceInformation("Default trace settings saved to " + file);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceInformation("Failed to save default trace settings to " + file + "Error: " + e.Message + ". Logging will be disabled.");
                    }
                }
            }

            return settings;
        }

        /// <summary>
        /// Returns true only when the file exists and deserializes. A missing file or any exception
        /// gives false with settings null, and silent suppresses the trace messages.
        /// </summary>
        public static bool TryLoad(string folder, out TraceSettings settings, bool silent)
        {
            settings = null;
            string file = Path.Combine(folder, Constants.LoggerFileName);
            if (System.IO.File.Exists(file))
            {
                try
                {
                    using (StreamReader s = new StreamReader(file))
                    {
                        settings = new System.Xml.Serialization.XmlSerializer(typeof(TraceSettings)).Deserialize(s) as TraceSettings;
                        if (!silent)
                            Trace.TraceInformation("Trace settings read from " + file + ".");
                        return true;
                    }
                }
                catch (Exception e)
                {
                    if (!silent)
                        Trace.TraceInformation("Failed to load trace settings: " + e.Message + ".");
                }
            }

            return false;
        }

    }
}
