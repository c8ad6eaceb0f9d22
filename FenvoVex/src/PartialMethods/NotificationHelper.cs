/*
 * Registration and unregistration both ask Firebase Messaging for the current token and attach a
 * success listener. The listener type decides what happens with the token, and the result arrives
 * asynchronously after the call returns.
 */
using Firebase.Messaging;

namespace FenvoVex.PartialMethods
{
    public static class NotificationHelper
    {
        public static void RegisterForPushNotifications()
        {
            try
            {
                // This catch covers only starting the token request; a later failure of the task
                // is not seen here.
                FirebaseMessaging.Instance.GetToken().AddOnSuccessListener(new FirebaseOnSuccessListener());
            }
            catch(System.Exception ex)
            {
                FenvoVex.Common.Util.Logger.LogException(ex, nameof(RegisterForPushNotifications), typeof(NotificationHelper).ToString());
            }
        }

        public static void UnregisterForPushNotifications()
        {
            try
            {
                FirebaseMessaging.Instance.GetToken().AddOnSuccessListener(new DeleteFirebaseOnSuccessListener());
            }
            catch (System.Exception ex)
            {
                FenvoVex.Common.Util.Logger.LogException(ex, nameof(UnregisterForPushNotifications), typeof(NotificationHelper).ToString());
            }
        }

        public static void UpdateNotificationCount(int number)
        {
        }
    }
}
