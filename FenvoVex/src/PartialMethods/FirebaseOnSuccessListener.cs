/*
 * Handles Firebase task success callbacks on Android. FirebaseOnSuccessListener turns the result
 * into a string token and broadcasts it as a push registration message through the weak-reference
 * messenger. DeleteFirebaseOnSuccessListener ignores its result and deletes the device's Firebase
 * messaging token. Both run their work on a new thread started inside the callback, and both log
 * and swallow any exception rather than letting it propagate.
 */
using Android.Gms.Tasks;
using Android.Runtime;
using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;

namespace FenvoVex.PartialMethods
{
    public class FirebaseOnSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        void IOnSuccessListener.OnSuccess(Java.Lang.Object result)
        {
            Thread thread = new(new ThreadStart(() =>
            {
                try
                {
                    // The token comes from the result's ToString, so a null result throws here and
                    // lands in the catch below.
                    string? token = result.ToString();
                    SendRegistrationToServer(token);
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, this, "", "OnSuccess");
                }
            }));

            thread.Start();
        }

        private void SendRegistrationToServer(string? token)
        {
            try
            {
                // Only recipients registered on the default messenger for this message type get
                // the token.
                WeakReferenceMessenger.Default.Send(new MessengerTypes.PushNotificationRegistrationMessage(token));
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, this, "", "SendRegistrationToServer");
            }
        }
    }

    public class DeleteFirebaseOnSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        void IOnSuccessListener.OnSuccess(Java.Lang.Object result)
        {
            Thread thread = new(new ThreadStart(() =>
            {
                //Delete devices firebase token
                try
                {
                    Firebase.Messaging.FirebaseMessaging? firebaseMessagingInstance = Firebase.Messaging.FirebaseMessaging.Instance;
                    firebaseMessagingInstance.DeleteToken();
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, this, "", "OnSuccess");
                }
            }));

            thread.Start();
        }
    }
}
