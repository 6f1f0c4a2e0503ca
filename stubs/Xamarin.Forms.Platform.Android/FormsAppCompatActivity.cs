// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and Forms.Init: the activity shows
// the loaded Application's pages (there is no renderer: it prints each page change to the console,
// "Page: <MainPage> [location] > <page on screen>"), starts the app, and sends the back key to it.
using System;
using System.Linq;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        string shown;

        /// <summary>Makes the app the current one and shows its pages; it starts (OnStart) once OnCreate is done.</summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            ShowPage();
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () => { ShowPage(); return !IsFinishing; });
            Device.BeginInvokeOnMainThread(application.SendStart);
        }

        void ShowPage()
        {
            var main = application.MainPage;
            var visible = application.VisiblePage;
            var text = (main?.GetType().Name ?? "(none)") + (main is Shell shell ? " " + shell.CurrentState : "")
                + (visible != null && visible != main ? " > " + visible.GetType().Name : "");
            if (text == shown || IsFinishing) return;
            shown = text;
            Console.WriteLine("Page: " + text);
        }

        /// <summary>The back key: the top modal page or the main page handles it (a modal page is closed,
        /// a navigation stack pops); else the activity ends.</summary>
        public override void OnBackPressed()
        {
            var modal = application?.MainPage?.Navigation.ModalStack.LastOrDefault();
            if (modal != null) { if (!modal.SendBackButtonPressed()) application.MainPage.Navigation.PopModalAsync(); }
            else if (application?.MainPage?.SendBackButtonPressed() != true) base.OnBackPressed();
        }

        /// <summary>The activity passes through OnPause/OnStop before it ends: the app sleeps.</summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            application?.SendSleep();
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, Bundle bundle) => IsInitialized = true;
    }
}
