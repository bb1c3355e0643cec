// Missing from the tree; written from NotificationsReaderBase, which implements it, and
// SmartNotificationManager, which saves the notifications file through it.
namespace Ellavan.CommonAPI.Diagnostics
{
    /// <summary>
    /// Saves the notifications to the file in the given folder.
    /// </summary>
    public interface INotificationsWriter
    {
        /// <summary>
        /// False when the write failed.
        /// </summary>
        bool TryWrite(NotificationsList notifications, string folderPath);
    }
}
