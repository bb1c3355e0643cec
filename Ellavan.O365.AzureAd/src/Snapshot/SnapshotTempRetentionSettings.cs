using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// Identifies which temp scopes to trim and where the short-term archive lives.
    /// </summary>
    class SnapshotTempRetentionSettings
    {
        /// <summary>
        /// For tenant ScopeId for monitoring plan
        /// For Item ScopeId of Item
        /// </summary>
        public Guid ScopeItemId { get; set; }
       
        public string ShortTermArchivePath { get; set; }

        /// <summary>
        /// Also keys the tenant retention lock, so it has to match the OU the decompress path locks
        /// on.
        /// </summary>
        public string TenantName { get; set; }
    }
}
