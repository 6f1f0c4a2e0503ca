using Xamarin.Forms;
namespace weldeLix.Services.AppVersion {
    /// <summary>
    /// Created in the static constructor, so IAppVersion must be registered before Instance is
    /// first touched. If it is not, the constructor throws and every later access fails with
    /// TypeInitializationException.
    /// </summary>
    public class AppVersionManager {
        static AppVersionManager() {
            Instance = new AppVersionManager();
        }

        public static AppVersionManager Instance { get; }

        private AppVersionManager() {
            var service = DependencyService.Get<IAppVersion>();
            this.AppVersion = service.GetVersionNumber();
            this.AppBuild = service.GetBuildNumber();
            this.AppName = service.GetAppName();
        }

        /// <summary>
        /// Displayed app version (x.x.x.x...). Only refreshed on app restart
        /// </summary>
        /// <value>The app version.</value>
        public string AppVersion { get; private set; }

        /// <summary>
        /// App build number/version. Only refreshed on app restart
        /// </summary>
        /// <value>The app build.</value>
        public string AppBuild { get; private set; }

        /// <summary>
        /// App name. Only refreshed on app restart
        /// </summary>
        /// <value>The name of the app.</value>
        public string AppName { get; private set; }
    }
}
