/*
 * Holds fixed context labels that identify which refresh step a status entry belongs to.
 */
namespace Ellavan.Spa.Sit.Host.Refresh
{
    public static class TaskContext
    {
        #region Public properties
        private static readonly string _refreshConfiguration = "refresh configuration";
        public static string RefreshConfiguration { get { return _refreshConfiguration; } }

        /// <summary>
        /// Refresher passes this label and the two storage labels to AddCommonSucceeded and
        /// AddCommonFailed.
        /// </summary>
        private static readonly string _refreshHolder = "refresh holder";
        public static string RefreshHolder { get { return _refreshHolder; } }

        private static readonly string _refreshLocalStorage = "refresh local storage";
        public static string RefreshLocalStorage { get { return _refreshLocalStorage; } }

        private static readonly string _refreshRemoteStorage = "refresh remote storage";
        public static string RefreshRemoteStorage { get { return _refreshRemoteStorage; } }
        #endregion
    }
}
