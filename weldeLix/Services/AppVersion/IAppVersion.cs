namespace weldeLix.Services.AppVersion {
    /// <summary>
    /// Platform: the installed app's version, build and name (implemented on Android by weldeLix.Droid)
    /// </summary>
    public interface IAppVersion {
        string GetVersionNumber();
        /// <summary>
        /// Build number as text; on Android this is the version code.
        /// </summary>
        string GetBuildNumber();
        string GetAppName();
    }
}
