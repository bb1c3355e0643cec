/*
 * Keeps a set of file-backed trace listeners, keyed by Guid, and routes log messages to them.
 * Attach builds a RepositoryTraceListener over a FileLogRepository, stores it in the map and
 * registers it with the registry. Every Trace and Log call writes to that registry. One listener
 * can be the default, held in _defaultListenerGuid; overloads without a Guid act on it and, when
 * none is set, do nothing or report TraceLevel.Off. Map changes and lookups run under _locker,
 * while writes go straight to the registry; attach, reattach, detach and level changes each log a
 * message through the same path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Logger.ObjectModel;

internal sealed class LoggerCore
{
    /// <summary>
    /// Guards _traceListeners and _defaultListenerGuid so their checks and updates happen as one
    /// step.
    /// </summary>
    private readonly object _locker = new object();

    private readonly Dictionary<Guid, TraceListenerBase> _traceListeners =
        new Dictionary<Guid, TraceListenerBase>();

    private readonly object _tracerSwitch = new object();

    /// <summary>
    /// Every message goes through this registry, so a listener receives output only between its
    /// AddListener in Attach and its RemoveListener in Detach.
    /// </summary>
    private TraceListenerRegistry _listenerRegistry = new TraceListenerRegistry();

    private readonly LoggerConfiguration _configuration = new LoggerConfiguration();
    /// <summary>
    /// Guid.Empty means no default listener; Detach resets it to this value when the default is
    /// removed.
    /// </summary>
    private Guid _defaultListenerGuid = Guid.Empty;

    public void AttachDefaultDirectoryListener()
    {
        var directoryListenerInfo = new DirectoryListenerInfo();
        AttachDirectoryListener(directoryListenerInfo);
    }

    public void AttachDefaultDirectoryListener(string fileExtension)
    {
        // Joins the configured log path and the argument as a child path segment, then attaches it
        // as the default listener.
        string path = Path.Combine(_configuration.GetLogFilePath(), fileExtension);

        DirectoryListenerInfo directoryListenerInfo = new DirectoryListenerInfo { Path = path };
        AttachDirectoryListener(directoryListenerInfo);
    }

    public void AttachDirectoryListener(DirectoryListenerInfo info)
    {
        lock (_locker)
        {
            // Only one default can exist: a second call returns without attaching, even with
            // different info, until DetachDefaultDirectoryListener clears the Guid.
            if (_defaultListenerGuid != Guid.Empty)
                return;

            // The Guid is assigned before Attach, so other default-based calls see it as soon as
            // the lock is released.
            _defaultListenerGuid = Guid.NewGuid();

            Attach(_defaultListenerGuid, info);

        }
    }


    public void AttachDirectoryListener(Guid listenerGuid, DirectoryListenerInfo info)
    {
        lock (_locker)
        {
            Attach(listenerGuid, info);
        }
    }

    /// <summary>
    /// Callers must hold _locker. A Guid already in the map is ignored, and the existing listener
    /// and its settings stay as they are.
    /// </summary>
    private void Attach(Guid listenerGuid, DirectoryListenerInfo info)
    {
        if (_traceListeners.ContainsKey(listenerGuid))
            return;

        var listener = new RepositoryTraceListener<long, int>(new FileLogRepository(info.Name, info.Path, info.HeaderOptions), info.Level, info.HasDefaultSource, new LongComparer());

        // The formatter and size limits are set before the listener joins the registry, so its
        // first write uses them.
        listener.SetMessageFormatter(info.Formatter);
        // LogSize is scaled by 1024*1024 in int arithmetic; for example, LogSize 10 gives a limit
        // of 10485760.
        listener.UpdateState(info.LogSize*1024*1024, info.FilesCount);
        _traceListeners.Add(listenerGuid, listener);
        _listenerRegistry.AddListener(listener);

        // This logs after registration, so the new listener is already in the registry when the
        // message is written.
        Trace(String.Format(ResourceStringCache.GetString(-1205225419), listenerGuid, info));
    }

    public void ReattachDirectoryListenerToSplittedFile(Guid listenerGuid, int fileCount, int logSize)
    {
        lock (_locker)
        {
            ReattachToSplittedFile(listenerGuid, fileCount, logSize);
        }
    }

    public void ReattachDirectoryListenerToSplittedFile(int fileCount, int logSize)
    {
        lock (_locker)
        {
            if (_defaultListenerGuid == Guid.Empty)
                return;

            ReattachToSplittedFile(_defaultListenerGuid, fileCount, logSize);
        }
    }

    /// <summary>
    /// Callers must hold _locker. Unknown Guids and listeners of another type are skipped silently,
    /// with no log message.
    /// </summary>
    private void ReattachToSplittedFile(Guid listenerGuid, int fileCount, int logSize)
    {
        if (_traceListeners.ContainsKey(listenerGuid))
        {
            var listener = _traceListeners[listenerGuid];
            if (listener is RepositoryTraceListener<long, int>)
            {
                ((RepositoryTraceListener<long, int>) listener).UpdateState(logSize*1024L*1024L, fileCount);
                Trace(String.Format(ResourceStringCache.GetString(-1205225462), listenerGuid, fileCount, logSize));
            }
        }
    }

    public void DetachDefaultDirectoryListener()
    {
        lock (_locker)
        {
            if (_defaultListenerGuid == Guid.Empty)
                return;

            Detach(_defaultListenerGuid);
        }
    }

    public void DetachDirectoryListener(Guid listenerGuid)
    {
        lock (_locker)
        {
            Detach(listenerGuid);
        }
    }

    /// <summary>
    /// The listener leaves the registry before it is disposed and removed from the map. The detach
    /// message is written afterwards, so it reaches only the listeners still registered.
    /// </summary>
    private void Detach(Guid listenerGuid)
    {
        if (_traceListeners.ContainsKey(listenerGuid))
        {
            var listener = _traceListeners[listenerGuid];
            if (listener is RepositoryTraceListener<long, int>)
            {
                _listenerRegistry.RemoveListener(listener);
                listener.Dispose();
                _traceListeners.Remove(listenerGuid);
                // Detaching the default by its explicit Guid also clears the default slot, which
                // lets a later AttachDirectoryListener(info) create a new one.
                if (listenerGuid == _defaultListenerGuid)
                    _defaultListenerGuid = Guid.Empty;
                Trace(String.Format(ResourceStringCache.GetString(-1205225002), listenerGuid));
            }
        }
    }

    public void SetTracingLevel(TraceLevel value)
    {
        lock (_locker)
        {
            // Applies the level to every attached listener; with none attached, only the message
            // below is written.
            foreach (TraceListenerBase listener in _traceListeners.Values)
            {
                listener.SetDefaultLevel(value);
            }
        }

        // This runs after the lock is released, and like every Trace call here it writes through
        // the registry without taking _locker.
        Trace(String.Format(ResourceStringCache.GetString(-1205225048), value));
    }

    public TraceLevel GetTracingLevel(Guid listenerGuid, TraceSourceId traceSourceId)
    {

        lock (_locker)
        {
            if (_traceListeners.ContainsKey(listenerGuid))
                return _traceListeners[listenerGuid].GetTraceLevel(traceSourceId);

            // An unknown Guid, including Guid.Empty when no default exists, reports Off instead of
            // throwing.
            return TraceLevel.Off;
        }
    }

    public TraceLevel GetTracingLevel(TraceSourceId traceSourceId)
    {
        return GetTracingLevel(_defaultListenerGuid, traceSourceId);
    }

    public TraceLevel GetTracingLevel()
    {
        return GetTracingLevel(TraceSourceId.Default);
    }


    public bool IsTraceLevelEnabled(Guid listenerGuid, TraceSourceId traceSourceId, TraceLevel traceLevel)
    {
        TraceLevel currentLevel = GetTracingLevel(listenerGuid, traceSourceId);
        // A level is enabled when its numeric value does not exceed the listener's current level,
        // so the enum order sets which levels pass.
        return (int)traceLevel <= (int)currentLevel;
    }

    public bool IsTraceLevelEnabled(TraceSourceId traceSourceId, TraceLevel traceLevel)
    {
            TraceLevel currentLevel = GetTracingLevel(traceSourceId);
            return (int)traceLevel <= (int)currentLevel;
    }



    public bool IsTraceLevelEnabled(TraceLevel traceLevel)
    {
        TraceLevel currentLevel = GetTracingLevel();
        return (int) traceLevel <= (int) currentLevel;
    }

    public bool IsTraceLevelDebugEnabled(Guid traceId, TraceSourceId traceSourceId)
    {
        return IsTraceLevelEnabled(traceId, traceSourceId, TraceLevel.Debug);
    }

    public bool IsTraceLevelDebugEnabled(TraceSourceId traceSourceId)
    {
        return IsTraceLevelEnabled(traceSourceId, TraceLevel.Debug);
    }

    public bool IsTraceLevelDebugEnabled()
    {
        return IsTraceLevelEnabled(TraceLevel.Debug);
    }

    public bool IsTraceLevelVerboseEnabled(Guid listenerGuid, TraceSourceId traceSourceId)
    {
        return IsTraceLevelEnabled(listenerGuid, traceSourceId, TraceLevel.Verbose);
    }


    public bool IsTraceLevelVerboseEnabled(TraceSourceId traceSourceId)
    {
        return IsTraceLevelEnabled(traceSourceId, TraceLevel.Verbose);
    }

    public bool IsTraceLevelVerboseEnabled()
    {
        return IsTraceLevelEnabled(TraceLevel.Verbose);
    }


    public void Open(TraceSourceId traceSourceId)
    {
        // With no default listener, the call is ignored.
        if (_defaultListenerGuid == Guid.Empty)
            return;

        OpenSource(_defaultListenerGuid, traceSourceId);
    }

    public void Open(Guid listenerGuid, TraceSourceId traceSourceId)
    {
        OpenSource(listenerGuid, traceSourceId);
    }

    private void OpenSource(Guid listenerGuid, TraceSourceId traceSourceId)
    {
        lock (_locker)
        {
            if (_traceListeners.ContainsKey(listenerGuid))
                _traceListeners[listenerGuid].OpenSource(traceSourceId);
        }
    }

    public void SetSourceLevel(TraceSourceId traceSourceId, TraceLevel traceLevel)
    {
        // With no default listener, the call is ignored.
        if (_defaultListenerGuid == Guid.Empty)
            return;

        UpdateSourceLevel(_defaultListenerGuid, traceSourceId, traceLevel);
    }

    public void SetSourceLevel(Guid listenerGuid, TraceSourceId traceSourceId, TraceLevel traceLevel)
    {
        UpdateSourceLevel(listenerGuid, traceSourceId, traceLevel);
    }

    private void UpdateSourceLevel(Guid listenerGuid, TraceSourceId traceSourceId, TraceLevel traceLevel)
    {
        lock (_locker)
        {
            if (_traceListeners.ContainsKey(listenerGuid))
                _traceListeners[listenerGuid].SetSourceLevel(traceSourceId, traceLevel);
        }
    }

    public void Close(TraceSourceId traceSourceId)
    {
        // With no default listener, the call is ignored.
        if (_defaultListenerGuid == Guid.Empty)
            return;

        CloseSource(_defaultListenerGuid, traceSourceId);
    }

    public void Close(Guid listenerGuid, TraceSourceId traceSourceId)
    {
        CloseSource(listenerGuid, traceSourceId);
    }

    private void CloseSource(Guid listenerGuid, TraceSourceId traceSourceId)
    {
        lock (_locker)
        {
            if (_traceListeners.ContainsKey(listenerGuid))
                _traceListeners[listenerGuid].CloseSource(traceSourceId);
        }
    }

    public void LogError(string message)
    {
        Trace(TraceLevel.Error, TraceSourceId.Default, message);
    }

    public void LogWarning(string message)
    {
        Trace(TraceLevel.Warning, TraceSourceId.Default, message);
    }

    /// <summary>
    /// Trace without a level writes at Info to the default source, the same level used for this
    /// class's own status messages.
    /// </summary>
    public void Trace(string message)
    {
        Trace(TraceLevel.Info, TraceSourceId.Default, message);
    }

    public void LogVerbose(string message)
    {
        Trace(TraceLevel.Verbose, TraceSourceId.Default, message);
    }

    public void LogDebug(string message)
    {
        Trace(TraceLevel.Debug, TraceSourceId.Default, message);
    }

    public void LogError(TraceSourceId traceSourceId, string message)
    {
        Trace(TraceLevel.Error, traceSourceId, message);
    }

    public void LogWarning(TraceSourceId traceSourceId, string message)
    {
        Trace(TraceLevel.Warning, traceSourceId, message);
    }

    public void Trace(TraceSourceId traceSourceId, string message)
    {
        Trace(TraceLevel.Info, traceSourceId, message);
    }

    public void LogVerbose(TraceSourceId traceSourceId, string message)
    {
        Trace(TraceLevel.Verbose, traceSourceId, message);
    }

    public void LogDebug(TraceSourceId traceSourceId, string message)
    {
        Trace(TraceLevel.Debug, traceSourceId, message);
    }

    /// <summary>
    /// All logging overloads end here; the registry decides which listeners accept the level and
    /// source.
    /// </summary>
    private void Trace(TraceLevel traceLevel, TraceSourceId traceSourceId, string message)
    {
        _listenerRegistry.Write(traceLevel, traceSourceId, message);
    }
}
