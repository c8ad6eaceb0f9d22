// Stand-in for Xamarin.Firebase.Messaging and Xamarin.GooglePlayServices.Tasks: the phone's push token, kept in its preferences file.
using System;
using System.Security.Cryptography;
using Microsoft.Maui.ApplicationModel;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    /// <summary>A Play services task that has finished (they finish quickly here); listeners are called on the main thread.</summary>
    public class Task : Java.Lang.Object
    {
        private readonly Java.Lang.Object _result;

        internal Task(Java.Lang.Object result)
        {
            _result = result;
        }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            MainThread.BeginInvokeOnMainThread(() => listener.OnSuccess(_result));
            return this;
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        private const string Store = "com.google.firebase.messaging";
        private const string TokenKey = "token";

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>The app instance's registration token: made once, at random, and kept until deleted.</summary>
        public Android.Gms.Tasks.Task GetToken()
        {
            lock (this)
            {
                string token = Android.App.DevicePreferences.Instance.Get<string>(TokenKey, null, Store);
                if (token == null)
                {
                    token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(105)).Replace('+', '-').Replace('/', '_');
                    Android.App.DevicePreferences.Instance.Set(TokenKey, token, Store);
                }
                return new Android.Gms.Tasks.Task(new Java.Lang.Boxed(token));
            }
        }

        public Android.Gms.Tasks.Task DeleteToken()
        {
            lock (this)
            {
                Android.App.DevicePreferences.Instance.Remove(TokenKey, Store);
                return new Android.Gms.Tasks.Task(null);
            }
        }
    }
}
