// Part of Ellavan.DDC.Diagnostic, missing from the tree; written from its callers (084
// DataSourceProvider: the throttling notification manager of each data source).
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.CommonAPI.Diagnostics
{
    /// <summary>
    /// The throttling notifications sent, "Throttling.Notifications.xml" (name chosen here: the tree
    /// names none), written empty from the template when missing.
    /// </summary>
    public class ThrottlingNotificationsReader : NotificationsReaderBase
    {
        public ThrottlingNotificationsReader(ILogWriter logWriter)
            : base("Throttling.Notifications.xml", "<DDCNotifications />", logWriter)
        {
        }
    }
}
