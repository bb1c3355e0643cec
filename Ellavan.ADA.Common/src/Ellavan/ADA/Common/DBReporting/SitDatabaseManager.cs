/*
 * Abstract base for keeping sessions in a database. It lists the available sessions and the zero
 * session's time, uploads sessions from a file or from SessionInfo sets, and deletes single
 * sessions or the zero session. It also checks whether a zero session exists, either at all or for
 * a named item.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Common.DBReporting
{
    public abstract class SitDatabaseManager
    {
        public abstract DateTime GetZeroSessionDateTime();

        public abstract IList<IConfRepSession> GetAvailableSessionsDateTime();

        public abstract void DeleteSession(IConfRepSession session, ICancellationToken cancellationToken = null);

        public abstract void UploadSession(ScopeCommonSettings item, string sessionFilePath, ICancellationToken cancellationToken = null);

        /// <summary>
        /// Unlike the overload above, the caller supplies the session timestamp and the
        /// current-session flag.
        /// </summary>
        public abstract void UploadSession(ScopeCommonSettings item, string sessionFilePath, DateTime session, bool currentSession, ICancellationToken cancellationToken = null);

        /// <summary>
        /// Uploads from a SessionInfo sequence instead of a single file and scope.
        /// </summary>
        public abstract void UploadSession(IEnumerable<SessionInfo> sessions, DateTime session, bool currentSession, ICancellationToken cancellationToken = null);

        public abstract void DeleteZeroSession();

        public abstract bool ZeroSessionExists();

        /// <summary>
        /// Per-item counterpart of ZeroSessionExists, keyed by item name.
        /// </summary>
        public abstract bool ItemZeroSessionExists(string itemName);

        public abstract void InitializeDatabaseStoringSession();
    }
}
