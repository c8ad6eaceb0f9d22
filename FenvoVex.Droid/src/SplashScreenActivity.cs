using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Firebase;
using Xamarin.Forms.Platform.Android;
using FenvoVex.Common.Utils;
using System.Diagnostics;
using FenvoVex.Controls;

namespace FenvoVex.Droid
{
	//By default, splash screen should be the entry point of the app
	[Activity(Label = "FenvoVex", Icon = "@drawable/ic_launcher", Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
	public class SplashScreenActivity : FormsAppCompatActivity
	{
		/// <summary>
		/// NoHistory drops this activity once MainActivity starts, so Back from the main screen
		/// does not return to the splash.
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			//ToolbarResource and TabLayoutResource must be set before the base.OnCreate() is called
			ToolbarResource = Resource.Layout.toolbarX;
			TabLayoutResource = Resource.Layout.tabbarX;
			base.OnCreate(savedInstanceState);

			//Launch the actual startup activity
			StartActivity(typeof(MainActivity));
		}
	}
}
