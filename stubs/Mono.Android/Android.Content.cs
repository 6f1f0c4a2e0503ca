// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res and Android.Util (Mono.Android):
// Context (the app's package, data folder, assets, resources, system services, activities, receivers),
// Intent, IntentFilter, BroadcastReceiver, ContentResolver, PackageManager (reads the app's
// AndroidManifest.xml beside it, else its assembly version), Configuration, Resources, DisplayMetrics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    /// <summary>
    /// Plays the app's Android context on the desktop. Its folders map to
    /// AndroidHost.Phone.DataFolder, and assets and the manifest are read from beside the app.
    /// Receivers and resources are static, so every Context shares them. PackageName and
    /// GetPackageInfo each reread AppManifest, where AndroidManifest.xml attributes override
    /// defaults taken from the entry assembly's name and version.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
        static readonly Resources resources = new Resources();

        public string PackageName => AppManifest.Read().Package;
        public ApplicationInfo ApplicationInfo => new ApplicationInfo { PackageName = PackageName };
        public PackageManager PackageManager { get; } = new PackageManager();
        public AssetManager Assets { get; } = new AssetManager();
        public Resources Resources => resources;
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>The app's private files folder: the app data folder (SMARTCHECK_DATA).</summary>
        public Java.IO.File FilesDir => new Java.IO.File(AndroidHost.Phone.DataFolder);

        /// <summary>The app's external files folder: the app data folder, or its subfolder <paramref name="type"/>.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = type == null ? AndroidHost.Phone.DataFolder : Path.Combine(AndroidHost.Phone.DataFolder, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>
        /// Any name other than ConnectivityService gives null in this stub, where Android returns
        /// the matching system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == ConnectivityService ? Android.Net.ConnectivityManager.Instance : null;

        /// <summary>Starts the activity: it is created and runs OnCreate on the main thread once this call's work is done.</summary>
        public void StartActivity(Type type) => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => AndroidHost.Launcher.Launch(type));

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add((receiver, filter));
            // This is always null here, whereas Android returns the first sticky broadcast that
            // matches the filter, if there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
                if (receivers.RemoveAll(r => r.receiver == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action = null) { Action = action; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Android.OS.Bundle Extras { get; set; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }
        public string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>Content URIs here name files: a query gives one row with the file's path (column "_data").</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            File.Exists(uri.Path) ? new Android.Database.RowCursor(new Dictionary<string, string> { ["_data"] = uri.Path, ["_display_name"] = Path.GetFileName(uri.Path) }) : null;

        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
    }

    /// <summary>The app's package facts: from AndroidManifest.xml beside the app, else from its assembly.</summary>
    static class AppManifest
    {
        internal static (string Package, string VersionName, int VersionCode) Read()
        {
            var name = (AndroidHost.Launcher.App ?? Assembly.GetEntryAssembly())?.GetName();
            var version = name?.Version ?? new Version(1, 0, 0, 0);
            string package = (name?.Name ?? "app").ToLowerInvariant(), versionName = version.ToString(3);
            int versionCode = Math.Max(version.Revision, 0);
            var file = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (File.Exists(file))
            {
                XNamespace android = "http://schemas.android.com/apk/res/android";
                var root = XDocument.Load(file).Root;
                package = (string)root.Attribute("package") ?? package;
                versionName = (string)root.Attribute(android + "versionName") ?? versionName;
                versionCode = (int?)root.Attribute(android + "versionCode") ?? versionCode;
            }
            return (package, versionName, versionCode);
        }
    }
}

namespace Android.Content.PM
{
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenLayout = 256, ScreenSize = 1024 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
    [Flags] public enum PackageInfoFlags { Activities = 1 }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var app = AppManifest.Read();
            if (packageName != app.Package) throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = app.Package, VersionName = app.VersionName, VersionCode = app.VersionCode,
                ApplicationInfo = new ApplicationInfo { PackageName = app.Package },
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }
    }

    public class Resources : Java.Lang.Object
    {
        public Configuration Configuration { get; } = new Configuration { Locale = Java.Util.Locale.Default };
        public Android.Util.DisplayMetrics DisplayMetrics { get; private set; } = new Android.Util.DisplayMetrics();

        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics)
        {
            if (config?.Locale != null) Configuration.Locale = config.Locale;
            if (metrics != null) DisplayMetrics = metrics;
        }
    }

    /// <summary>The app's assets: the files of the Assets folder beside the app.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object { }
}
