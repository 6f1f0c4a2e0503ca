// weldeLix.Droid's Android services doing weldeLix's jobs: each job reaches them through DependencyService
// (their [assembly: Dependency] lines), on the Mono.Android stand-in with the head's AndroidManifest.xml.
using System;
using System.IO;
using weldeLix.Services.AppVersion;
using weldeLix.Services.InternetConnection;
using weldeLix.Services.Language;
using Xunit;

namespace SmartCheck.Tests.Droid
{
    /// <summary>They switch the phone's network and locale: run alone, after the others.</summary>
    [CollectionDefinition("Droid", DisableParallelization = true)] public class DroidCollection { }

    /// <summary>
    /// These tests change the phone's network and locale, so they must not run alongside other
    /// tests.
    /// </summary>
    [Collection("Droid")]
    public class DroidServicesTests
    {
        /// <summary>Before any test: one data folder for this run (unless SMARTCHECK_DATA names one), and
        /// weldeLix.Droid loaded, as the phone loads the app's assemblies, so DependencyService sees its lines.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            // A folder named by SMARTCHECK_DATA is kept. Otherwise each run gets a new temp
            // folder, named with a 32-digit Guid without hyphens.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SMARTCHECK_DATA")))
                Environment.SetEnvironmentVariable("SMARTCHECK_DATA", Path.Combine(Path.GetTempPath(), "smartcheck-" + Guid.NewGuid().ToString("N")));
            // Loaded by name because no type from weldeLix.Droid is referenced here.
            System.Reflection.Assembly.Load("weldeLix.Droid");
        }

        [Fact]
        public void Version_comes_from_the_manifest()
        {
            Assert.Equal(("1.0", "1", "com.smartcheck.android"),
                (AppVersionManager.Instance.AppVersion, AppVersionManager.Instance.AppBuild, AppVersionManager.Instance.AppName));
        }

        [Fact]
        public void Connection_follows_the_network()
        {
            bool? heard = null;
            // Keeps the last value the event sent, so the check can tell the event fired with
            // false.
            InternetConnectionManager.OnConnectionChanged listener = c => heard = c;
            InternetConnectionManager.Instance.OnConnectionChangedEvent += listener;
            try
            {
                Assert.True(InternetConnectionManager.Instance.Connected);
                AndroidHost.Phone.Online = false;
                Assert.Equal((false, false), (InternetConnectionManager.Instance.Connected, heard));
            }
            finally
            {
                // The network is restored even if an assert fails, so later tests start online.
                AndroidHost.Phone.Online = true;
                InternetConnectionManager.Instance.OnConnectionChangedEvent -= listener;
            }
            Assert.True(InternetConnectionManager.Instance.Connected);
        }

        [Fact]
        public void Language_change_sets_the_locale()
        {
            CurrentLanguageManager.Instance.ChangeLanguage("es-ES");
            // The Android locale is written with an underscore, so "es-ES" reads back as "es_ES".
            Assert.Equal("es_ES", Android.App.Application.Context.Resources.Configuration.Locale.ToString());
        }
    }
}
