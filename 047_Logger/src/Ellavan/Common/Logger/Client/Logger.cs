using System;
using Ellavan.Common.Logger.ObjectModel;
using Ellavan.Common.Logger.ObjectModel.MessageFormatting;

namespace Ellavan.Common.Logger.Client
{
    /// <summary>
    /// Static front end over one LoggerCore created once for the process; every overload forwards
    /// to it.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// The field is never null after type initialization, so the null checks below never skip a
        /// call.
        /// </summary>
        private static readonly LoggerCore _loggerStub = new LoggerCore();

        public static void AddDirectoryListener() {
            _loggerStub?.AddDirectoryListener();
        }

        public static void AddDirectoryListenerForMo(string moName) {
            _loggerStub?.AddDirectoryListenerForModule(moName);
        }

        public static void AddDirectoryListener(DirectoryListenerInfo info) {
            _loggerStub?.AddDirectoryListener(info);
        }

        /// <summary>
        /// The key identifies the listener later in UpdateDirectoryListener, AddOrUpdateSource,
        /// RemoveSource, GetLevel and RemoveDirectoryListener(Guid).
        /// </summary>
        public static void AddDirectoryListener(Guid key, DirectoryListenerInfo info) {
            _loggerStub?.AddDirectoryListener(key, info);
        }

        /// <summary>
        /// Both limits are always passed together, so changing one means passing the other's
        /// current value again.
        /// </summary>
        public static void UpdateDirectoryListener(int filesCount, int logSize) {
            _loggerStub?.UpdateDirectoryListener(filesCount, logSize);
        }

        public static void UpdateDirectoryListener(Guid key, int filesCount, int logSize) {
            _loggerStub?.UpdateDirectoryListener(key, filesCount, logSize);
        }

        /// <summary>
        /// Disable all listeners
        /// </summary>
        /// <remarks>Can be used in services</remarks>
        public static void RemoveDirectoryListener() {
            _loggerStub?.RemoveDirectoryListener();
        }

        /// <summary>
        /// Disable selected listener
        /// </summary>
        /// <param name="key">Guid that was used to add file listener</param>
        public static void RemoveDirectoryListener(Guid key) {
            _loggerStub?.RemoveDirectoryListener(key);
        }

        public static void Update(TraceLevel level) {
            _loggerStub?.Update(level);
        }

        /// <summary>
        /// Query methods call the core directly rather than through the null check used by the void
        /// methods, because they must return a value.
        /// </summary>
        public static TraceLevel GetLevel(Guid key, TraceSourceId source) {
            return _loggerStub.GetLevel(key, source);
        }

        public static TraceLevel GetLevel(TraceSourceId source) {
            return _loggerStub.GetLevel(source);
        }

        public static TraceLevel GetLevel() {
            return _loggerStub.GetLevel();
        }

        public static bool HasLevel(Guid key, TraceSourceId source, TraceLevel level) {
            return _loggerStub.HasLevel(key, source, level);
        }

        public static bool HasLevel(TraceSourceId source, TraceLevel level) {
            return _loggerStub.HasLevel(source, level);
        }

        public static bool HasLevel(TraceLevel level) {
            return _loggerStub.HasLevel(level);
        }

        public static bool IsDebug(Guid key, TraceSourceId source) {
            return _loggerStub.IsDebug(key, source);
        }

        public static bool IsDebug(TraceSourceId source) {
            return _loggerStub.IsDebug(source);
        }

        public static bool IsDebug() {
            return _loggerStub.IsDebug();
        }

        public static bool IsVerbose(Guid key, TraceSourceId source) {
            return _loggerStub.IsVerbose(key, source);
        }

        public static bool IsVerbose(TraceSourceId source) {
            return _loggerStub.IsVerbose(source);
        }

        public static bool IsVerbose() {
            return _loggerStub.IsVerbose();
        }

        /// <summary>
        /// Overloads without a level leave the choice of level to LoggerCore; the key overloads
        /// target only the listener added with that key.
        /// </summary>
        public static void AddOrUpdateSource(TraceSourceId source) {
            _loggerStub?.AddOrUpdateSource(source);
        }

        public static void AddOrUpdateSource(TraceSourceId source, TraceLevel level) {
            _loggerStub?.AddOrUpdateSource(source, level);
        }

        public static void AddOrUpdateSource(Guid key, TraceSourceId source) {
            _loggerStub?.AddOrUpdateSource(key, source);
        }

        public static void AddOrUpdateSource(Guid key, TraceSourceId source, TraceLevel level) {
            _loggerStub?.AddOrUpdateSource(key, source, level);
        }

        public static void RemoveSource(TraceSourceId source) {
            _loggerStub?.RemoveSource(source);
        }

        public static void RemoveSource(Guid key, TraceSourceId source) {
            _loggerStub?.RemoveSource(key, source);
        }

        #region TraceWithDefaultSource

        /// <summary>
        /// These overloads take no source and write through the default TraceSource, which depends
        /// on HasDefaultSource of the listener.
        /// </summary>
        public static void TraceError(string message) {
            _loggerStub?.TraceError(message);
        }

        public static void TraceWarning(string message) {
            _loggerStub?.TraceWarning(message);
        }

        public static void TraceInformation(string message) {
            _loggerStub?.TraceInformation(message);
        }

        public static void TraceVerbose(string message) {
            _loggerStub?.TraceVerbose(message);
        }

        public static void Debug(string message) {
            _loggerStub?.Debug(message);
        }

        #endregion

        public static void TraceError(TraceSourceId source, string message) {
            _loggerStub?.TraceError(source, message);
        }

        public static void TraceWarning(TraceSourceId source, string message) {
            _loggerStub?.TraceWarning(source, message);
        }

        public static void TraceInformation(TraceSourceId source, string message) {
            _loggerStub?.TraceInformation(source, message);
        }

        public static void TraceVerbose(TraceSourceId source, string message) {
            _loggerStub?.TraceVerbose(source, message);
        }

        public static void Debug(TraceSourceId source, string message) {
            _loggerStub?.Debug(source, message);
        }
    }
}
