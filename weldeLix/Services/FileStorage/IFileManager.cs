using System.Threading.Tasks;

namespace weldeLix.Services.FileStorage {
    /// <summary>
    /// Platform: the app's files folder and its assets (implemented on Android by weldeLix.Droid)
    /// </summary>
    public interface IFileManager {
        string GetPlatformDefaultPassphrase();
        /// <summary>
        /// A null filename gives the folder itself.
        /// </summary>
        string GetPlatformFilePath(string filename);
        string GetPlatformAbsoluteFilePath();
        /// <summary>
        /// Retries while the file can't be read, and throws when it doesn't exist.
        /// </summary>
        Task<string> ReadAsString(string filename);
        Task<string> ReadFromAssets(string filename);
    }
}
