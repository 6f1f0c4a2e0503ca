// Stand-in for Android.App (Mono.Android): Activity with the lifecycle calls the head uses (created and
// driven by AndroidHost.Launcher on the main thread), ActivityAttribute, Application (its Context is
// the running app's) and Result.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        /// <summary>The running app's context.</summary>
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; internal set; }
        internal int RequestCode = -1;

        internal void Create(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void Destroy() => OnDestroy();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        /// <summary>The back key: by default the activity ends.</summary>
        public virtual void OnBackPressed() => Finish();

        /// <summary>Ends this activity (OnDestroy on the main thread); when none is left the app stops.</summary>
        public void Finish()
        {
            IsFinishing = true;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => AndroidHost.Launcher.Finish(this));
        }

        /// <summary>Ends the activity this one started for the result <paramref name="requestCode"/>, if it still runs.</summary>
        public void FinishActivity(int requestCode)
        {
            foreach (var started in AndroidHost.Launcher.Activities)
                if (started.RequestCode == requestCode) started.Finish();
        }
    }
}
