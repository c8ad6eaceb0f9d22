using System.Threading.Tasks;
using Android.Content;

namespace FenvoVex.PartialMethods
{
    public static class OpenAppStoreHelper
    {
        public static Task<bool> Launch()
        {
            try
            {
                var intent = new Intent(Intent.ActionView);
                // NewTask lets the intent start as its own task.
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetData(Android.Net.Uri.Parse("market://details?id=" + "com.Brisaro.Fires"));
                var activity = MainActivity.Instance;
                activity.StartActivity(intent);

                return Task.FromResult(true);
            }
            catch (System.Exception ex)
            {
                FenvoVex.Common.Util.Logger.LogException(ex, nameof(Launch), nameof(OpenAppStoreHelper));
                return Task.FromResult(false);
            }
        }
    }
}
