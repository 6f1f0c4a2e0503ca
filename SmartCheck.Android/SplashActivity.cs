/*
 * Launcher entry shown with the splash theme; it immediately starts MainActivity, and NoHistory
 * keeps it off the back stack.
 */
using Android.App;
using Android.Content.PM;

namespace SmartCheck.Droid
{
	[Activity(Theme = "@style/Theme.Splash",MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
	public class SplashActivity : Activity
	{
		protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			StartActivity(typeof(MainActivity));
		}
	}
}
