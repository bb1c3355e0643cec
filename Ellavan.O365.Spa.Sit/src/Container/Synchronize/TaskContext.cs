namespace Ellavan.O365.Spa.Sit.Container.Synchronize
{
    /// <summary>
    /// Holds the event names that signal settings and session changes; subscribers and publishers
    /// must use these same strings, so changing a value breaks matching between them.
    /// </summary>
    internal static class TaskContext
    {
        /// <summary>
        /// Event to trigger non blocking local queue synchronization within the container.
        /// </summary>
        private static readonly string synchronizeConfiguration = "O365EreConfigChanged";
        /// <summary>
        /// Event to trigger local sessions refresh.
        /// </summary>
        private static readonly string refreshLocalSessionsProvider = "O365LocalSessionsProviderRefresh";
        /// <summary>
        /// Event to trigger remote session refresh.
        /// </summary>
        private static readonly string refreshRemoteSessionProvider = "O365RemoteSessionsProviderRefresh";
        /// <summary>
        /// Event to trigger handling of config changes
        /// </summary>
        private static readonly string handleConfigurations = "O365HandleConfigurations";

        /// <summary>
        /// Read-only accessors keep the names fixed at runtime; the backing fields are static
        /// readonly and assigned once.
        /// </summary>
        public static string SynchronizeConfiguration => synchronizeConfiguration;
        public static string RefreshLocalSessionsProvider => refreshLocalSessionsProvider;
        public static string RefreshRemoteSessionProvider => refreshRemoteSessionProvider;
        public static string HandleConfiguration => handleConfigurations;
    }
}
