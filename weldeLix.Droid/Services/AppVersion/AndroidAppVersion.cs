/*
 * Android service registered with Xamarin.Forms DependencyService; it reads the app's package info
 * once at construction and answers version name, version code and package name from that stored
 * snapshot.
 */
using Android.Content;
using weldeLix.Services.AppVersion;

[assembly: Xamarin.Forms.Dependency(typeof(weldeLix.Droid.Services.AppVersion.AndroidAppVersion))]
namespace weldeLix.Droid.Services.AppVersion
{
    public class AndroidAppVersion : weldeLix.Services.AppVersion.IAppVersion
    {
        private Android.Content.PM.PackageInfo _appInfo;
        public AndroidAppVersion()
        {
            var context = Android.App.Application.Context;
            _appInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }
        public string GetVersionNumber()
        {
            return _appInfo.VersionName;
        }

        public string GetBuildNumber()
        {
            return _appInfo.VersionCode.ToString();
        }

        public string GetAppName()
        {
            // The "app name" returned here is the package identifier, not a display label.
            return _appInfo.ApplicationInfo.PackageName;
        }
    }
}
