namespace Ellavan.Spa.Common.Sit.Deprecated.SnapshotSync
{
    using Ellavan.Spa.Common.Sit.Deprecated.Common.Threading;

    /// <summary>
    /// Class for cluster synchronization.
    /// </summary>
    public static class SitConfigurationSync
    {
        /// <summary>
        /// Helper for inter process synchronization.
        /// </summary>
        /// <param name="auditedSystemId">Data source id.</param>
        /// <returns>Handle for synchronization.</returns>
        public static SingleInstance CreateSitSyncHandle(System.Guid auditedSystemId)
        {
            // The handle name joins the shared mutex name with the audited system id, so each
            // audited system gets its own handle and snapshot work for one system cannot run in
            // two processes at once, while different systems do not block each other.
            return new SingleInstance(string.Format(General.addStr(",_%ykx\\)o(A,`&HG+C{\"x3Y1m,LU(Zg)MVPS*%#)scW9vp/?T.B3<f^C\\k+UyHXC:[*B%K"), SitAdapterConstants.SnapshotSyncMutex, auditedSystemId));
        }
    }
}
