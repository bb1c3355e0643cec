namespace Ellavan.Common.DatabaseServices.StateInTime
{
    using System;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
    
    /// <summary>
    /// Describes a StateInTime session.
    /// </summary>
    public class SessionInfo<T>
    {
        /// <summary>
        /// The snapshot type T is chosen by the caller. Nothing here constrains it.
        /// </summary>
        private readonly ScopeCommonSettings scopeSettings;
        private readonly T snapshot;
        /// <summary>
        /// This is the session timestamp that the snapshot belongs to. It is stored exactly as
        /// given.
        /// </summary>
        private readonly DateTime session;

        /// <summary>
        /// Initializes a new instance of the SessionInfo class
        /// </summary>
        public SessionInfo(ScopeCommonSettings settings, DateTime session, T snapshot)
        {
            this.scopeSettings = settings;
            this.session = session;
            this.snapshot = snapshot;
        }

        /// <summary>
        /// Gets the scope common settings.
        /// </summary>
        public ScopeCommonSettings ScopeSettings
        {
            get { return this.scopeSettings; }
        }

        /// <summary>
        /// Gets the snapshot.
        /// </summary>
        public T Snapshot
        {
            get { return this.snapshot; }
        }

        /// <summary>
        /// Gets the session.
        /// </summary>
        public DateTime Session
        {
            get { return this.session; }
        }
    }
}
