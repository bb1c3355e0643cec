// Missing from the tree; written from NotificationsReaderBase, which implements it, and
// SmartNotificationManager, which reads the notifications file through it.
namespace Ellavan.CommonAPI.Diagnostics
{
    /// <summary>
    /// Reads the saved notifications from the file in the given folder.
    /// </summary>
    public interface INotificationsReader
    {
        /// <summary>
        /// False when nothing could be read; the out list is then empty, never null.
        /// </summary>
        bool TryRead(out NotificationsList notifications, string folderPath);
    }
}
