/*
 * Declares a limit check for error-message notifications and a call to record a notification.
 */
namespace Ellavan.CommonAPI.Interfaces
{
    public interface INotificationManager
    {
        bool NotificationLimitExceeded(string errorMessage);

        void SaveNotification(string errorMessage);
    }
}
