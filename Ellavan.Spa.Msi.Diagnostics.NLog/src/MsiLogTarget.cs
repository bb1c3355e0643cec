/*
 * Renders each NLog event with its layout and passes the text to the Windows Installer session set
 * through SetCurrentSession, which all target instances share. Events that arrive while no session
 * is set are dropped.
 */
using Microsoft.Deployment.WindowsInstaller;
using NLog;
using NLog.Common;
using NLog.Targets;

namespace Ellavan.Spa.Msi.Diagnostics.NLog
{
    [Target("MsiLog")]
    public class MsiLogTarget : TargetWithLayout
    {
        public const string TargetName = "MsiLog";

        public MsiLogTarget()
        { }

        /// <summary>
        /// Static and volatile, so every instance sees the latest session set from any thread.
        /// </summary>
        private static volatile Session currentSession;
        private static volatile LogLevel currentLogLevel;

        public static Session SetCurrentSession(Session session)
        {
            _ = currentSession;
            // under the new session one - now logging events will be written here
            currentSession = session;
            return session;
        }

        protected override void Write(LogEventInfo logEvent)
        {
            if (logEvent == null) { throw new System.ArgumentNullException("logEvent"); }
            try
            {
                // Copied to a local so a concurrent swap cannot land between the null check and
                // Log.
                var session = currentSession;
                if (session != null)
                {
                    var minLevel = currentLogLevel;
                    // With no stored level every event passes; otherwise only events at or below
                    // the stored level are written.
                    if (minLevel == null || minLevel.CompareTo(logEvent.Level) >= 0)
                    {
                        string logMessage = Layout.Render(logEvent);
                        session.Log(logMessage);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Recorded in NLog's internal log, then rethrown to the caller.
                InternalLogger.Error("Error when writing to Msi: {0}", ex);
                throw;
            }
        }
    }
}
