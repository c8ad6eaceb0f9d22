/*
 * Both public methods ask Firebase for the instance ID asynchronously and attach the same success
 * listener. That listener then deletes the instance ID on a new background thread. Failures at
 * either stage are logged through the shared logger and never reach the caller.
 */
using System;
using FenvoVex.Common.DependancyService;
using Firebase.Iid;
using Xamarin.Forms;

namespace FenvoVex.Droid.DependancyObjects
{
    public class NotificationHelper : INotificationHelper
    {
        public void RegisterForPushNotifications()
        {
            try
            {
                // GetInstanceId returns a task, and the listener fires only if that task succeeds,
                // so nothing further happens when the request fails.
                FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(new FirebaseOnSuccessListener());
            }
            catch (Exception ex)
            {
                FenvoVex.Common.Utils.Logger.LogException(ex, "RegisterForPushNotifications", typeof(NotificationHelper).ToString(), "");
            }
        }

        public void UnregisterForPushNotifications()
        {
            try
            {
                Firebase.Iid.FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(new FirebaseOnSuccessListener());
            }
            catch (Exception ex)
            {
                FenvoVex.Common.Utils.Logger.LogException(ex, "UnregisterForPushNotifications", typeof(NotificationHelper).ToString(), "");
            }
        }
    }

    internal class FirebaseOnSuccessListener : Java.Lang.Object, Android.Gms.Tasks.IOnSuccessListener
    {

        void Android.Gms.Tasks.IOnSuccessListener.OnSuccess(Java.Lang.Object result)
        {
            // DeleteInstanceId is a blocking call, so it runs on a freshly started thread and not
            // on the callback thread. The result object passed in is not used.
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                try
                {
                    FirebaseInstanceId.Instance.DeleteInstanceId();
                }
                catch (global::System.Exception e)
                {
                    FenvoVex.Common.Utils.Logger.LogException(e, "IOnSuccessListener.OnSuccess", typeof(NotificationHelper).ToString(), "");
                }
            })).Start();
        }
    }
}
