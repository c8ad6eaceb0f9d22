/*
 * Abstracts platform registration and unregistration for push notifications, returning nothing.
 */
namespace FenvoVex.Common.DependancyService
{
    public interface INotificationHelper
    {
        void RegisterForPushNotifications();

        void UnregisterForPushNotifications();
    }
}
