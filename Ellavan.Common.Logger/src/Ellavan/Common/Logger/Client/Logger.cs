/*
 * Provides a static logging entry point that forwards every call to one LoggerCore held in a
 * static field, so all callers share its listeners, sources and levels. Most operations have
 * overloads of up to three shapes. One takes no source and uses the default listener or source,
 * one takes a TraceSourceId, and one takes a Guid key with a source, where the key is the one
 * given when a listener was added.
 */
using System;
using Ellavan.Common.Logger.ObjectModel;
using Ellavan.Common.Logger.ObjectModel.MessageFormatting;

namespace Ellavan.Common.Logger.Client
{
    public static class Logger
    {
        /// <summary>
        /// Created once by the static initializer when the class is first used and never
        /// reassigned, so every method below acts on the same core.
        /// </summary>
        private static readonly LoggerCore _loggerStub = new LoggerCore();

        public static void AddDirectoryListener() {
            _loggerStub?.AttachDefaultDirectoryListener();
        }

        /// <summary>
        /// Attaches the default listener like the parameterless overload, but also passes moName to
        /// the core.
        /// </summary>
        public static void AddDirectoryListenerForMo(string moName) {
            _loggerStub?.AttachDefaultDirectoryListener(moName);
        }

        public static void AddDirectoryListener(DirectoryListenerInfo info) {
            _loggerStub?.AttachDirectoryListener(info);
        }

        /// <summary>
        /// The key given here is the Guid that RemoveDirectoryListener(Guid) expects, and the other
        /// Guid overloads pass a key to the core the same way.
        /// </summary>
        public static void AddDirectoryListener(Guid key, DirectoryListenerInfo info) {
            _loggerStub?.AttachDirectoryListener(key, info);
        }

        /// <summary>
        /// filesCount and logSize go to the core unchanged with no check here, so zero or negative
        /// values reach the core as given.
        /// </summary>
        public static void UpdateDirectoryListener(int filesCount, int logSize) {
            _loggerStub?.ReattachDirectoryListenerToSplittedFile(filesCount, logSize);
        }

        public static void UpdateDirectoryListener(Guid key, int filesCount, int logSize) {
            _loggerStub?.ReattachDirectoryListenerToSplittedFile(key, filesCount, logSize);
        }

        /// <summary>
        /// Disable all listeners
        /// </summary>
        /// <remarks>Can be used in services</remarks>
        public static void RemoveDirectoryListener() {
            _loggerStub?.DetachDefaultDirectoryListener();
        }

        /// <summary>
        /// Disable selected listener
        /// </summary>
        /// <param name="key">Guid that was used to add file listener</param>
        public static void RemoveDirectoryListener(Guid key) {
            _loggerStub?.DetachDirectoryListener(key);
        }

        /// <summary>
        /// Sets the overall level without a key or source; per-source levels are set through
        /// AddOrUpdateSource with a level.
        /// </summary>
        public static void Update(TraceLevel level) {
            _loggerStub?.SetTracingLevel(level);
        }

        /// <summary>
        /// The queries call the core without the null-conditional operator, because `?.` on a
        /// TraceLevel or bool result would yield a nullable value that these return types cannot
        /// take.
        /// </summary>
        public static TraceLevel GetLevel(Guid key, TraceSourceId source) {
            return _loggerStub.GetTracingLevel(key, source);
        }

        public static TraceLevel GetLevel(TraceSourceId source) {
            return _loggerStub.GetTracingLevel(source);
        }

        public static TraceLevel GetLevel() {
            return _loggerStub.GetTracingLevel();
        }

        /// <summary>
        /// Asks the core whether level is enabled for source under the listener registered with
        /// key. IsDebug and IsVerbose below ask about one named level each.
        /// </summary>
        public static bool HasLevel(Guid key, TraceSourceId source, TraceLevel level) {
            return _loggerStub.IsTraceLevelEnabled(key, source, level);
        }

        public static bool HasLevel(TraceSourceId source, TraceLevel level) {
            return _loggerStub.IsTraceLevelEnabled(source, level);
        }

        public static bool HasLevel(TraceLevel level) {
            return _loggerStub.IsTraceLevelEnabled(level);
        }

        public static bool IsDebug(Guid key, TraceSourceId source) {
            return _loggerStub.IsTraceLevelDebugEnabled(key, source);
        }

        public static bool IsDebug(TraceSourceId source) {
            return _loggerStub.IsTraceLevelDebugEnabled(source);
        }

        public static bool IsDebug() {
            return _loggerStub.IsTraceLevelDebugEnabled();
        }

        public static bool IsVerbose(Guid key, TraceSourceId source) {
            return _loggerStub.IsTraceLevelVerboseEnabled(key, source);
        }

        public static bool IsVerbose(TraceSourceId source) {
            return _loggerStub.IsTraceLevelVerboseEnabled(source);
        }

        public static bool IsVerbose() {
            return _loggerStub.IsTraceLevelVerboseEnabled();
        }

        /// <summary>
        /// Without a level this calls the core's Open, while the overload with a level calls
        /// SetSourceLevel, so the two AddOrUpdateSource forms reach different core operations.
        /// </summary>
        public static void AddOrUpdateSource(TraceSourceId source) {
            _loggerStub?.Open(source);
        }

        public static void AddOrUpdateSource(TraceSourceId source, TraceLevel level) {
            _loggerStub?.SetSourceLevel(source, level);
        }

        public static void AddOrUpdateSource(Guid key, TraceSourceId source) {
            _loggerStub?.Open(key, source);
        }

        public static void AddOrUpdateSource(Guid key, TraceSourceId source, TraceLevel level) {
            _loggerStub?.SetSourceLevel(key, source, level);
        }

        public static void RemoveSource(TraceSourceId source) {
            _loggerStub?.Close(source);
        }

        public static void RemoveSource(Guid key, TraceSourceId source) {
            _loggerStub?.Close(key, source);
        }

        #region TraceWithDefaultSource

        /// <summary>
        /// These overloads take no source and go to the core's default-source logging methods.
        /// </summary>
        public static void TraceError(string message) {
            _loggerStub?.LogError(message);
        }

        public static void TraceWarning(string message) {
            _loggerStub?.LogWarning(message);
        }

        /// <summary>
        /// Information messages go to the core's Trace method rather than a method named after the
        /// level.
        /// </summary>
        public static void TraceInformation(string message) {
            _loggerStub?.Trace(message);
        }

        public static void TraceVerbose(string message) {
            _loggerStub?.LogVerbose(message);
        }

        public static void Debug(string message) {
            _loggerStub?.LogDebug(message);
        }

        #endregion

        public static void TraceError(TraceSourceId source, string message) {
            _loggerStub?.LogError(source, message);
        }

        public static void TraceWarning(TraceSourceId source, string message) {
            _loggerStub?.LogWarning(source, message);
        }

        public static void TraceInformation(TraceSourceId source, string message) {
            _loggerStub?.Trace(source, message);
        }

        public static void TraceVerbose(TraceSourceId source, string message) {
            _loggerStub?.LogVerbose(source, message);
        }

        public static void Debug(TraceSourceId source, string message) {
            _loggerStub?.LogDebug(source, message);
        }
    }
}
