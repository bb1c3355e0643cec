/*
 * Static hub for health errors: internal code raises OnTrace with a container id, container name,
 * error code and detail strings, turning the Guid id into text, and nothing happens when no
 * handler is attached.
 */
using System;

namespace Ellavan.Common.SitLib.Management.Utils
{
    public static class HealthLogTracer
    {
        public delegate void EventLogged(string containerId, string containerName, ErrorCode errorCode, params string[] exc);

        public enum ErrorCode : int
        {
            FAILED_TO_SYNCRONIZE_SESSIONS_STATE,
            FAILED_SYNCRONIZE_SESSIONS,

            FAILED_TO_SYNCRONIZE_ZERO_SESSIONS,
            FAILED_STORE_SESSION_TO_LTA,
            FAILED_TO_DELETE_DATABASE_SESSION,
            FAILED_TO_CLEAR_LTA_SESSIONS
        }

        #region Events

        public static event EventLogged OnTrace;

        internal static void RaiseEventLogged(Guid containerId, string containerName, ErrorCode code, string[] exc)
        {
            // Copying the event to a local before the null check keeps an unsubscribe on another
            // thread from causing a call on null.
            var eventHandler = OnTrace;
            if (eventHandler == null)
            {
                return;
            }

            eventHandler(containerId.ToString(), containerName, code, exc);
        }

        #endregion        
    }
}
